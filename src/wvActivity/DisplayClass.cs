/*
 * Lets a logged-in user add, edit or delete one Activity row for the selected contact, as an iMIS
 * content part. OnInit checks the product license and disables the form when the check fails. On
 * the first request only, OnLoad fills the activity-type dropdown from Product_Type and, when the
 * URL carries a pagekey, loads that Activity row into the inputs. Choosing a type runs
 * ActivityTypesSelectedIndexChanged, which reads the per-type prompts cached in ViewState and
 * shows, hides, relabels and fills each field row. SaveClick copies the inputs into a CActivity
 * and inserts or updates it, depending on the SEQN kept in ViewState. DeleteClick removes the row
 * by SEQN and contact ID, and each successful action redirects to ReturnURL.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.WebControls;

using McGladrey.Library;

using Asi.Business.ContentManagement;
using Asi.iBO;
using Asi.iBO.ContactManagement;
using Asi.iBO.Errors;
using Asi.Web.UI.WebControls;

using IXREMEX.wvSuite.Models;

using Telerik.Web.UI;

namespace IXREMEX.wvActivity
{
   /// <summary>
   /// None of the protected control fields below is assigned in this class. They are only used
   /// after EnsureChildControls, which runs CreateChildControls and its base call first.
   /// </summary>
   public class DisplayClass : iPartDisplayBase
   {
      #region Private fields

      /// <summary>
      /// Result of the license check made in OnInit. It is not kept in ViewState, so it is
      /// recomputed on every request before OnLoad and the click handlers read it.
      /// </summary>
      private bool _isLicensed;

      protected StyledLabel ConfigDisplay;
      protected Label lblLicenseError;

      /// <summary>
      /// wvActivityForm and Buttons are the two containers that are disabled as a whole when the
      /// license check fails.
      /// </summary>
      protected Panel wvActivityForm;
      protected Table ActivityTable;

      /// <summary>
      /// Each field follows one pattern: a table row, a cell holding its prompt label and a cell
      /// holding its input, all toggled together by ShowField.
      /// </summary>
      protected TableRow tr_ActivityType;
      protected TableCell tc_lbl_activityType;
      protected Label lbl_activityType;
      protected TableCell tc_ddlActivityTypes;
      protected DropDownList ddlActivityTypes;

      protected TableRow tr_TransactionDate;
      protected TableCell tc_lbl_transactionDate;
      protected Label lbl_transactionDate;
      protected TableCell tc_dtp_transactionDate;
      protected RadDatePicker dtp_transactionDate;

      protected TableRow tr_EffDate;
      protected TableCell tc_lbl_effDate;
      protected Label lbl_effDate;
      protected TableCell tc_dtp_effDate;
      protected RadDatePicker dtp_effDate;

      protected TableRow tr_ThruDate;
      protected TableCell tc_lbl_thruDate;
      protected Label lbl_thruDate;
      protected TableCell tc_dtp_thruDate;
      protected RadDatePicker dtp_thruDate;

      protected TableRow tr_SubType;
      protected TableCell tc_lbl_subType;
      protected Label lbl_subType;
      protected TableCell tc_dd_subType;
      /// <summary>
      /// Lookup-capable fields have both a dropdown and a free-text box. ShowField decides which
      /// one is visible, and GetFieldValue reads from the visible one.
      /// </summary>
      protected DropDownList dd_subType;
      protected TextBox txt_subType;

      protected TableRow tr_Description;
      protected TableCell tc_lbl_description;
      protected Label lbl_description;
      protected TableCell tc_txt_description;
      protected TextBox txt_description;

      protected TableRow tr_Note;
      protected TableCell tc_lbl_note;
      protected Label lbl_note;
      protected TableCell tc_txt_note;
      protected TextBox txt_note;

      protected TableRow tr_FollowUp;
      protected TableCell tc_lbl_followUp;
      protected Label lbl_followUp;
      protected TableCell tc_txt_followUp;
      protected TextBox txt_followUp;

      protected TableRow tr_Source;
      protected TableCell tc_lbl_source;
      protected Label lbl_source;
      protected TableCell tc_dd_source;
      protected DropDownList dd_source;
      protected TextBox txt_source;

      protected TableRow tr_Tickler;
      protected TableCell tc_lbl_tickler;
      protected Label lbl_tickler;
      protected TableCell tc_dtp_tickler;
      protected RadDatePicker dtp_tickler;

      protected TableRow tr_CEUType;
      protected TableCell tc_lbl_ceuType;
      protected Label lbl_ceuType;
      protected TableCell tc_dd_ceuType;
      protected DropDownList dd_ceuType;
      protected TextBox txt_ceuType;

      protected TableRow tr_Amount;
      protected TableCell tc_lbl_amount;
      protected Label lbl_amount;
      protected TableCell tc_num_amount;
      protected RadNumericTextBox num_amount;

      protected TableRow tr_Action;
      protected TableCell tc_lbl_action;
      protected Label lbl_action;
      protected TableCell tc_dd_action;
      protected DropDownList dd_action;
      protected TextBox txt_action;

      protected TableRow tr_Units;
      protected TableCell tc_lbl_units;
      protected Label lbl_units;
      protected TableCell tc_num_units;
      protected RadNumericTextBox num_units;

      protected TableRow tr_UF1;
      protected TableCell tc_lbl_uf1;
      protected Label lbl_uf1;
      protected TableCell tc_dd_uf1;
      protected DropDownList dd_uf1;
      protected TextBox txt_uf1;

      protected TableRow tr_UF2;
      protected TableCell tc_lbl_uf2;
      protected Label lbl_uf2;
      protected TableCell tc_dd_uf2;
      protected DropDownList dd_uf2;
      protected TextBox txt_uf2;

      protected TableRow tr_UF3;
      protected TableCell tc_lbl_uf3;
      protected Label lbl_uf3;
      protected TableCell tc_dd_uf3;
      protected DropDownList dd_uf3;
      protected TextBox txt_uf3;

      protected TableRow tr_UF4;
      protected TableCell tc_lbl_uf4;
      protected Label lbl_uf4;
      protected TableCell tc_num_uf4;
      protected RadNumericTextBox num_uf4;

      protected TableRow tr_UF5;
      protected TableCell tc_lbl_uf5;
      protected Label lbl_uf5;
      protected TableCell tc_num_uf5;
      protected RadNumericTextBox num_uf5;

      protected TableRow tr_UF6;
      protected TableCell tc_lbl_uf6;
      protected Label lbl_uf6;
      protected TableCell tc_dtp_uf6;
      protected RadDatePicker dtp_uf6;

      protected TableRow tr_UF7;
      protected TableCell tc_lbl_uf7;
      protected Label lbl_uf7;
      protected TableCell tc_dtp_uf7;
      protected RadDatePicker dtp_uf7;

      protected TableRow tr_OtherCode;
      protected TableCell tc_lbl_otherCode;
      protected Label lbl_otherCode;
      protected TableCell tc_dd_otherCode;
      protected DropDownList dd_otherCode;
      protected TextBox txt_otherCode;

      protected TableRow tr_COID;
      protected TableCell tc_lbl_coId;
      protected Label lbl_coId;
      protected TableCell tc_txt_coId;
      protected TextBox txt_coId;

      /// <summary>
      /// tc_lblMessage is shown and hidden together with lblMessage when the access-denied message
      /// is displayed.
      /// </summary>
      protected TableCell tc_lblMessage;
      protected Label lblMessage;

      protected TableRow Buttons;
      protected Button btnSave;
      protected Button btnCancel;
      protected Button btnDelete;

      #endregion

      #region iPartDisplayBase override methods

      /// <summary>
      /// Supplies the content item that carries this part's settings, keyed by the current
      /// ContentItemKey.
      /// </summary>
      public override ContentItem CreateContentItem()
      {
         return new CommonClass
         {
            ContentItemKey = ContentItemKey
         };
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Target of the redirect after a save, cancel or delete. It is kept in ViewState so it
      /// survives postbacks, and it reads as an empty string when unset.
      /// </summary>
      public string ReturnURL
      {
         get => (string)ViewState["ReturnURL"] ?? string.Empty;
         set => ViewState["ReturnURL"] = value;
      }

      /// <summary>
      /// Passed to Helper.BuildUrl together with the selected contact ID when the redirect address
      /// is built. It reads as false when ViewState has no entry.
      /// </summary>
      public bool IncludeIdOnUrl
      {
         get => (bool?)ViewState["IncludeIdOnUrl"] ?? false;
         set => ViewState["IncludeIdOnUrl"] = value;
      }

      #endregion

      #region WebControl Event Overrides

      /// <summary>
      /// The handler is attached here so it is wired whenever the child controls exist. OnInit
      /// forces this through EnsureChildControls, before postback events are raised.
      /// </summary>
      protected override void CreateChildControls()
      {
         base.CreateChildControls();
         ddlActivityTypes.SelectedIndexChanged += ActivityTypesSelectedIndexChanged;
      }

      #endregion

      #region Event Handlers

      /// <summary>
      /// Runs before OnLoad and the click handlers on every request, so the license flag and the
      /// date ranges are ready for them.
      /// </summary>
      protected override void OnInit(EventArgs e)
      {
         base.OnInit(e);

         Maintenance.CheckAndRun(Application);

         Helper.Init(Page);

         // The child controls must exist before the date pickers and the license label below are
         // touched.
         EnsureChildControls();
         SetDatePickerOptions();

         var lic = new License(CommonClass.ProductKeyword);
         _isLicensed = lic.VerifyLicense();

         // Nothing more is done when licensed. The unlicensed path shows the message and disables
         // the form.
         if (_isLicensed)
            return;

         lblLicenseError.Text = lic.UnlicensedMessage();
         lblLicenseError.Visible = true;
         Log.WriteLog(LogLevel.Error, "{0} license check failed (OnInit)", CommonClass.ProductKeyword);

         // Both the field panel and the button row are disabled. The click handlers also test
         // _isLicensed themselves.
         MWeb.DisableAllChildControls(wvActivityForm);
         MWeb.DisableAllChildControls(Buttons);
      }

      /// <summary>
      /// Gives all six date pickers the same accepted range, from 1 Jan 1900 to 31 Dec 2099
      /// 23:59:59.
      /// </summary>
      private void SetDatePickerOptions()
      {
         var minDate = new DateTime(1900, 1, 1);
         var maxDate = new DateTime(2099, 12, 31, 23, 59, 59);

         dtp_transactionDate.MinDate = minDate;
         dtp_transactionDate.MaxDate = maxDate;

         dtp_effDate.MinDate = minDate;
         dtp_effDate.MaxDate = maxDate;

         dtp_thruDate.MinDate = minDate;
         dtp_thruDate.MaxDate = maxDate;

         dtp_tickler.MinDate = minDate;
         dtp_tickler.MaxDate = maxDate;

         dtp_uf6.MinDate = minDate;
         dtp_uf6.MaxDate = maxDate;

         dtp_uf7.MinDate = minDate;
         dtp_uf7.MaxDate = maxDate;
      }

      /// <summary>
      /// Shows the part's settings and version text only while the page is in content design mode;
      /// on normal pages the label is hidden.
      /// </summary>
      private void ShowConfigurationInfo()
      {
         if (!IsContentDesignMode)
         {
            ConfigDisplay.Visible = false;
            return;
         }

         var content = new StringBuilder();
         content.AppendFormat("Return URL: {0}<br/>", ReturnURL);
         content.AppendFormat("Include ID on URL: {0}<br/>", IncludeIdOnUrl);

         content.Append(Helper.VersionInformation());

         ConfigDisplay.Text = content.ToString();
         ConfigDisplay.Visible = true;
      }

      /// <summary>
      /// Builds the initial form only on a first, licensed, non-design request. Later postbacks
      /// rely on the SEQN, ActivityType and ACTIVITYDICT entries that this method leaves in
      /// ViewState.
      /// </summary>
      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);
         EnsureChildControls();

         ShowConfigurationInfo();

         if (!_isLicensed)
            Log.WriteLog(LogLevel.Error, "{0} license check failed (OnLoad)", CommonClass.ProductKeyword);

         if (Page.IsPostBack || !_isLicensed || IsContentDesignMode)
            return;

         // Starts empty so the title lookup on the edit path still has a dictionary when the type
         // query is skipped or returns no rows.
         var activityDict = new StringDictionary(); // used to hold labels and metatadata for activity types
         // Delete stays disabled for a new activity. It is enabled below only when a pagekey
         // points at an existing row.
         btnDelete.Enabled = false;
         // Each confirm dialog returns false when the user answers No, which stops the browser
         // from posting the click back.
         btnCancel.Attributes.Add("onclick", "return confirm('All changes will be lost.  Are you sure you want to Cancel?')");
         btnDelete.Attributes.Add("onclick", "return confirm('Are you sure you want to delete this Activity?')");
         // A missing or non-numeric pagekey converts to 0, which means a new activity.
         var seqn = Transform.ToType(MWeb.GetUrlParam(Request, "pagekey", "0"), 0);
         if (seqn == 0)
            Log.WriteLog(LogLevel.Info, "wvActivity: pagekey missing or not an int");
         // SaveClick and DeleteClick read SEQN on later postbacks: 0 means insert, and any other
         // value names the row to update or delete.
         ViewState["SEQN"] = seqn;
         ddlActivityTypes.Items.Clear();
         ViewState["ActivityType"] = "";

         var hasError = false;
         // loggedInId only gates access to the page. selectedId is the contact whose Activity rows
         // are read, saved and deleted.
         var loggedInId = IMIS.GetLoggedInID();
         var selectedId = IMIS.GetSelectedID(Request);

         // Without a login the method stops here, leaving the type dropdown empty.
         if (loggedInId.IsNullOrEmpty())
         {
            lblMessage.Visible = true;
            lblMessage.Text = "You have to login to access this page!";
            return;
         }

         string strWarning;
         // Only the warning text is used here. A non-empty warning skips loading the type list,
         // but the pagekey step below still runs.
         IMIS.GetIboConnection(out strWarning);

         if (!strWarning.IsNullOrEmpty())
         {
            lblMessage.Visible = true;
            // The warning is HTML-encoded because the label renders its text as markup.
            lblMessage.Text = AntiXssEncoder.HtmlEncode(strWarning, useNamedEntities: true);
            hasError = true;
         }

         // get a list of all keywords assigned to user
         if (!hasError)
         {
            // These keywords are checked against each type's ACCESS_KEYWORDS value to decide which
            // types are offered.
            var keywords = Helper.UserKeywords();

            // Loads the activity type dropdown
            var blacklist = IMIS.GetSystemConfig("IXREMEX.wvActivity.TypesBlacklist", true);
            // The blacklist setting is a single delimited string. The query splits it with
            // dbo.fr_ListToRows, trims each entry and excludes matching PROD_TYPE values.
            var blacklistTypesParm = MData.NewSqlParameter("@blacklistTypes", SqlDbType.VarChar, 8000, blacklist, ParameterDirection.Input, true);

            // Column order matters: the loop below stores row[0] to row[23] under
            // ActivityLabels[0] to [23], so any column added, removed or moved here must be
            // mirrored in that array. Only types with USER_EDIT = 1 that are not blacklisted come
            // back, ordered by description and then by type code.
            const string sql = @"-- wvActivity Activity type definitions
declare @tBlacklist table
(
	VALUE varchar(10)
)
insert @tBlacklist(VALUE)
	select ltrim(rtrim(ltr.VALUE))
	from dbo.fr_ListToRows(@blacklistTypes) ltr
select PROD_TYPE, SUBTYPE_PROMPT, DESCRIPTION_PROMPT, EFF_DATE_PROMPT, THRU_DATE_PROMPT, SOURCE_PROMPT, AMOUNT_PROMPT,
	TICKLER_PROMPT, ACTION_PROMPT, CEU_TYPE_PROMPT, UNITS_PROMPT, FOLLOW_UP_PROMPT, NOTE_PROMPT, UF_1_PROMPT,
	UF_2_PROMPT, UF_3_PROMPT, UF_4_PROMPT, UF_5_PROMPT, UF_6_PROMPT, UF_7_PROMPT, CO_ID_PROMPT, OTHER_CODE_PROMPT,
	ACCESS_KEYWORDS, DESCRIPTION
from dbo.Product_Type
where USER_EDIT = 1
	and PROD_TYPE not in (select VALUE from @tBlacklist)
order by DESCRIPTION, PROD_TYPE;";

            ddlActivityTypes.Items.Clear();
            // The blank first item means no type is chosen. ValidateFields and the change handler
            // both treat index 0 as that state.
            ddlActivityTypes.Items.Add("");
            ViewState["ActivityType"] = "";

            using (var dr = MData.ReadQuery(sql, CommandType.Text, blacklistTypesParm))
            {
               // When no rows come back, ACTIVITYDICT is never set. The dropdown then holds only
               // the blank item, so the change handler returns at index 0 before it reads the
               // dictionary.
               if (dr.Rows.Count > 0)
               {
                  activityDict = new StringDictionary();

                  foreach (DataRow row in dr.Rows)
                  {
                     // Types without Edit-level access are left out, so the dropdown lists only
                     // editable types. The edit path below relies on this when it checks
                     // FindByValue.
                     if (AccessControl.KeywordAccess(keywords, row.ColumnToType("ACCESS_KEYWORDS", "", 255), AccessControl.TargetArea.ActivityType) != AccessControl.Level.Edit)
                        continue; // No access to this type, do not put in drop down.
                     
                     // Type codes are upper-cased so that dropdown values compare cleanly in the
                     // change handler, which lower-cases both sides.
                     string activityType = row.ColumnToType("PROD_TYPE", "", 10).ToUpper();
                     ddlActivityTypes.Items.Add(activityType);
                     // For a type X this adds 24 entries keyed "X|PROD_TYPE" through
                     // "X|_ACTIVITY_DESCRIPTION". StringDictionary lower-cases its keys and throws
                     // on Add if the same type code is read twice.
                     for (var i = 0; i <= 23; i++)
                     {
                        // create a dict with the type|label as key and the prompt as value
                        activityDict.Add(activityType + "|" + ActivityLabels[i], row[i].ToString());
                     }
                  }
                  // Stored in ViewState because the change handler runs on later postbacks, where
                  // this query is not repeated.
                  ViewState["ACTIVITYDICT"] = activityDict;
               }
            }
         }

         // if pagekey is valid, show it for editing
         if (seqn != 0)
         {
            // Editing an existing row makes Delete available. The handler call below may enable or
            // disable it again according to module access.
            btnDelete.Enabled = true;

            // select the 0-th item.  Do this before all other code.
            ddlActivityTypes.SelectedIndex = 0;

            try
            {
               // Matching on both SEQN and the selected contact ID stops a pagekey that belongs to
               // another contact's activity from loading.
               const string sqlByPage = @"select * from dbo.Activity where SEQN = @pagekey and ID = @id;";

               // @pagekey, @id
               var conParams = new[] { MData.NewSqlParameter("@pagekey", SqlDbType.Int, seqn),
            MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, selectedId)};
               using (var dr = MData.ReadQuery(sqlByPage, CommandType.Text, conParams))
               {
                  foreach (DataRow dataRow in dr.Rows)
                  {
                     var activityType = dataRow.ColumnToType("ACTIVITY_TYPE", "", 10);

                     if (!activityType.IsNullOrEmpty())
                     {
                        // The type of an existing row cannot be changed here, so the dropdown is
                        // locked as soon as a type is found.
                        ddlActivityTypes.Enabled = false;
                        // The dropdown lists only editable types, so a missing value means the
                        // user lacks Edit access. The row's fields are then left unfilled and both
                        // Save and Delete are disabled.
                        if (ddlActivityTypes.Items.FindByValue(activityType) == null)
                        {
                           // Not offered in the drop down: this type may not be edited here
                           ShowControl(lblMessage, true);
                           lblMessage.Text = "You are not permitted to edit this type of Activity.";
                           ShowControl(tc_lblMessage, true);
                           btnSave.Enabled = false;
                           btnDelete.Enabled = false;
                           continue;
                        }
                        ddlActivityTypes.SelectedValue = activityType;
                        // Lays out the fields and loads the lookups for this type before any value
                        // is set. The dropdown overload of SetFieldValue searches the items
                        // PopulateLookup just loaded, and ShowControl would clear any value
                        // already placed in a field it hides.
                        ActivityTypesSelectedIndexChanged(this, e);
                        // Overwrites the title the handler just set. The upper-case key still
                        // finds the entry because StringDictionary lookups ignore case.
                        Title = string.Format("{0} Activity - {1}", activityType, activityDict[activityType + "|_ACTIVITY_DESCRIPTION"]);
                        ShowTitle = true;
                     }
                     // Date columns are passed as raw objects so that Helper.DateFromIbo handles
                     // DBNull and date values. Text and numeric columns are turned into strings
                     // first.
                     SetFieldValue(dataRow["TRANSACTION_DATE"], dtp_transactionDate);
                     SetFieldValue(dataRow["EFFECTIVE_DATE"], dtp_effDate);
                     SetFieldValue(dataRow["THRU_DATE"], dtp_thruDate);
                     // For a lookup field, this selects the matching item, appends the stored
                     // value when it is absent, or falls back to the text box when the lookup is
                     // empty.
                     SetFieldValue(dataRow["PRODUCT_CODE"].ToString(), dd_subType, txt_subType);
                     SetFieldValue(dataRow["DESCRIPTION"].ToString(), txt_description);
                     SetFieldValue(dataRow["NOTE"].ToString(), txt_note);
                     SetFieldValue(dataRow["NOTE_2"].ToString(), txt_followUp);
                     SetFieldValue(dataRow["TICKLER_DATE"], dtp_tickler);
                     SetFieldValue(dataRow["SOURCE_CODE"].ToString(), dd_source, txt_source);
                     SetFieldValue(dataRow["CATEGORY"].ToString(), dd_ceuType, txt_ceuType);
                     SetFieldValue(dataRow["UNITS"].ToString(), num_units);
                     SetFieldValue(dataRow["AMOUNT"].ToString(), num_amount);
                     SetFieldValue(dataRow["ACTION_CODES"].ToString(), dd_action, txt_action);
                     SetFieldValue(dataRow["UF_1"].ToString(), dd_uf1, txt_uf1); 
                     SetFieldValue(dataRow["UF_2"].ToString(), dd_uf2, txt_uf2);
                     SetFieldValue(dataRow["UF_3"].ToString(), dd_uf3, txt_uf3);
                     SetFieldValue(dataRow["UF_4"].ToString(), num_uf4);
                     SetFieldValue(dataRow["UF_5"].ToString(), num_uf5);
                     SetFieldValue(dataRow["UF_6"], dtp_uf6);
                     SetFieldValue(dataRow["UF_7"], dtp_uf7);
                     SetFieldValue(dataRow["OTHER_CODE"].ToString(), dd_otherCode, txt_otherCode);
                     SetFieldValue(dataRow["CO_ID"].ToString(), txt_coId);
                  }
               }
            }
            catch (Exception exception)
            {
               // Only the exception message is logged. Controls filled before the failure keep
               // their values.
               Log.WriteLog(LogLevel.Error, "Error Retrieving Activity Data: {0}", exception.Message);
            }
         }
         else
         {
            // A new activity starts with today's date, which already satisfies the required-date
            // check in ValidateFields.
            dtp_transactionDate.SelectedDate = DateTime.Today;
         }
      }

      /// <summary>
      /// An empty value leaves the text box as it is instead of blanking it.
      /// </summary>
      private static void SetFieldValue(string value, TextBox ctl)
      {
         if (value.IsNullOrEmpty())
            return;
         ctl.Text = value;
      }

      /// <summary>
      /// Used for the numeric inputs, whose Text is set from the column's string form. An empty
      /// value leaves the control untouched.
      /// </summary>
      private static void SetFieldValue(string value, ITextControl ctl)
      {
         if (value.IsNullOrEmpty())
            return;
         ctl.Text = value;
      }

      /// <summary>
      /// Conversion of the date column, including any null handling, is left to Helper.DateFromIbo.
      /// </summary>
      private static void SetFieldValue(object value, RadDatePicker ctl)
      {
         Helper.DateFromIbo(value, ctl);
      }
      
      /// <summary>
      /// Puts a stored code into a lookup field. With one item or none, the lookup counts as empty
      /// and the value goes to the text box. Otherwise items are compared by Value from index 1.
      /// For items "", "A", "B" and value "B", index 2 is selected. Value "C" is appended and
      /// selected, so a code missing from the lookup is still shown and saved back.
      /// </summary>
      private static void SetFieldValue(string value, ListControl lookup, ITextControl other)
      {
         if (lookup.Items.Count <= 1)
         {
            other.Text = value;
            return ;
         }

         for (var i = 1; i < lookup.Items.Count; i++)
         {
            if (lookup.Items[i].Value != value) continue;

            lookup.SelectedIndex = i;
            return ;
         }
         
         lookup.Items.Add(value);
         lookup.SelectedValue = value;
      }

      public override void DataBind()
      {
         base.DataBind();
         RefreshForm();
      }

      private static void RefreshForm()
      {
      }

      /// <summary>
      /// Checks the two required inputs, collects one line per failure, shows them in lblMessage
      /// and returns false if either is missing. The label text is replaced on every call, so a
      /// passing check clears earlier messages.
      /// </summary>
      private bool ValidateFields()
      {
         var validationOkay = true;
         var validationMessage = new StringBuilder();

         // Index 0 is the blank entry, and -1 means nothing is selected.
         if (ddlActivityTypes.SelectedIndex <= 0)
         {
            validationOkay = false;
            validationMessage.AppendLine("Activity Type is required.");
         }

	     if (!dtp_transactionDate.SelectedDate.HasValue)
         {
            validationOkay = false;
            validationMessage.AppendLine("Date is required.");
	     }

	     if (!validationOkay)
         {
            Log.WriteLog(LogLevel.Trace, "wvActivity ValidateFields - {0}", validationMessage);
            lblMessage.Visible = true;
         }
         else
         {
            lblMessage.Visible = false;
         }

         // The newline-separated messages go through MWeb.TextToHtml before being displayed.
         lblMessage.Text = MWeb.TextToHtml(validationMessage.ToString());

         return validationOkay;
      }


      // Retrieves the selected column's metainformation and Adds/Removes/Populates the necessary fields
      private void ActivityTypesSelectedIndexChanged(object sender, EventArgs e)
      {
         // The chosen type is kept in ViewState because SaveClick builds a new CActivity from it
         // on insert.
         ViewState["ActivityType"] = ddlActivityTypes.SelectedValue;
         // Read back from ViewState because OnLoad fills the dictionary only on the first request.
         var dict = (StringDictionary)ViewState["ACTIVITYDICT"];
         var keywords = Helper.UserKeywords();

         // Returning here leaves the previous type's layout unchanged.
         if (ddlActivityTypes.SelectedIndex == 0)
            return; // nothing is selected

         var activityType = ddlActivityTypes.SelectedValue;

         // Loop on every activity label for this Activity type
         foreach (DictionaryEntry entry in dict)
         {
            // Keys come back lower-cased, so an entry added as "ABC|NOTE_PROMPT" enumerates as
            // "abc|note_prompt". Both halves are therefore compared in lower case, and enumeration
            // order is not fixed, so each entry is handled on its own.
            var keyParts = entry.Key.ToString().Split('|');
            if (keyParts[0] != activityType.ToLower())
               continue; // not one of our activity types

            var value = entry.Value.ToString();
            // An empty prompt hides the field's row and clears its input.
            var hasPrompt = !value.IsNullOrEmpty(); // whether any prompt is indicated

            // The "prod_type" entry has no case and is ignored. Fields that can be lookups use the
            // overload that takes activityType, so their list is loaded for that type.
            switch (keyParts[1])
            {
               case "subtype_prompt":
                  ShowField(lbl_subType, value, txt_subType, hasPrompt, activityType, dd_subType, tc_lbl_subType, tc_dd_subType, tr_SubType);
                  break;
               case "description_prompt":
                  ShowField(lbl_description, value, txt_description, hasPrompt, tc_lbl_description, tc_txt_description, tr_Description);
                  break;
               case "eff_date_prompt":
                  ShowField(lbl_effDate, value, dtp_effDate, hasPrompt, tc_lbl_effDate, tc_dtp_effDate, tr_EffDate);
                  break;
               case "thru_date_prompt":
                  ShowField(lbl_thruDate, value, dtp_thruDate, hasPrompt, tc_lbl_thruDate, tc_dtp_thruDate, tr_ThruDate);
                  break;
               case "source_prompt":
                  ShowField(lbl_source, value, txt_source, hasPrompt, activityType, dd_source, tc_lbl_source, tc_dd_source, tr_Source);
                  break;
               case "amount_prompt":
                  ShowField(lbl_amount, value, num_amount, hasPrompt, tc_lbl_amount, tc_num_amount, tr_Amount);
                  break;
               case "tickler_prompt":
                  ShowField(lbl_tickler, value, dtp_tickler, hasPrompt, tc_lbl_tickler, tc_dtp_tickler, tr_Tickler);
                  break;
               case "action_prompt":
                  ShowField(lbl_action, value, txt_action, hasPrompt, activityType, dd_action, tc_lbl_action, tc_dd_action, tr_Action);
                  break;
               case "ceu_type_prompt":
                  ShowField(lbl_ceuType, value, txt_ceuType, hasPrompt, activityType, dd_ceuType, tc_lbl_ceuType, tc_dd_ceuType, tr_CEUType);
                  break;
               case "units_prompt":
                  ShowField(lbl_units, value, num_units, hasPrompt, tc_lbl_units, tc_num_units, tr_Units);
                  break;
               case "follow_up_prompt":
                  ShowField(lbl_followUp, value, txt_followUp, hasPrompt, tc_lbl_followUp, tc_txt_followUp, tr_FollowUp);
                  break;
               case "note_prompt":
                  ShowField(lbl_note, value, txt_note, hasPrompt, tc_lbl_note, tc_txt_note, tr_Note);
                  break;
               case "uf_1_prompt":
                  ShowField(lbl_uf1, value, txt_uf1, hasPrompt, activityType, dd_uf1, tc_lbl_uf1, tc_dd_uf1, tr_UF1);
                  break;
               case "uf_2_prompt":
                  ShowField(lbl_uf2, value, txt_uf2, hasPrompt, activityType, dd_uf2, tc_lbl_uf2, tc_dd_uf2, tr_UF2);
                  break;
               case "uf_3_prompt":
                  ShowField(lbl_uf3, value, txt_uf3, hasPrompt, activityType, dd_uf3, tc_lbl_uf3, tc_dd_uf3, tr_UF3);
                  break;
               case "uf_4_prompt":
                  ShowField(lbl_uf4, value, num_uf4, hasPrompt, tc_lbl_uf4, tc_num_uf4, tr_UF4);
                  break;
               case "uf_5_prompt":
                  ShowField(lbl_uf5, value, num_uf5, hasPrompt, tc_lbl_uf5, tc_num_uf5, tr_UF5);
                  break;
               case "uf_6_prompt":
                  ShowField(lbl_uf6, value, dtp_uf6, hasPrompt, tc_lbl_uf6, tc_dtp_uf6, tr_UF6);
                  break;
               case "uf_7_prompt":
                  ShowField(lbl_uf7, value, dtp_uf7, hasPrompt, tc_lbl_uf7, tc_dtp_uf7, tr_UF7);
                  break;
               case "other_code_prompt":
                  ShowField(lbl_otherCode, value, txt_otherCode, hasPrompt, activityType, dd_otherCode, tc_lbl_otherCode, tc_dd_otherCode, tr_OtherCode);
                  break;
               case "co_id_prompt":
                  ShowField(lbl_coId, value, txt_coId, hasPrompt, tc_lbl_coId, tc_txt_coId, tr_COID);
                  break;
               case "access_keywords":
                  // Module access decides Delete: level 4 or above enables it, the same threshold
                  // that DeleteClick checks.
                  var moduleAccess = AccessControl.ModuleAccess(AccessControl.Module.Activity);
                  // Re-checks Edit access for the chosen type. The field cases never touch the
                  // buttons, so this case alone sets Save and Delete, whatever the enumeration
                  // order.
                  if (AccessControl.KeywordAccess(keywords, entry.Value.ToString(), AccessControl.TargetArea.ActivityType) != AccessControl.Level.Edit)
                  {
                     ShowControl(lblMessage, true);
                     lblMessage.Text = "You are not permitted to edit this type of Activity.";
                     ShowControl(tc_lblMessage, true);
                     btnSave.Enabled = false;
                     btnDelete.Enabled = false;
                  }
                  else
                  {
                     ShowControl(lblMessage, false);
                     ShowControl(tc_lblMessage, false);
                     btnSave.Enabled = true;
                     btnDelete.Enabled = moduleAccess >= 4;
                  }
                  break;
               case "_activity_description":
                  // Shown as "description (TYPE activity)". OnLoad replaces it with its own format
                  // on the edit path.
                  this.Title = string.Format("{0} ({1} activity)", value, activityType);
                  this.ShowTitle = true;
                  break;
            }
         }
      }

      /// <summary>
      /// Sets Visible and Enabled together. Hiding a date picker, numeric box or text box also
      /// resets its value, so the old input of a hidden field is not saved. Dropdowns and labels
      /// match none of the cases and keep their values.
      /// </summary>
      private static void ShowControl(WebControl ctl, bool makeVisible)
      {
         ctl.Visible = makeVisible;
         ctl.Enabled = makeVisible;
         if (makeVisible)
            return;

         // Clear out the value of the control before hiding it 
         switch (ctl)
         {
            case RadDatePicker datePicker:
               datePicker.SelectedDate = null;
               break;
            case RadNumericTextBox numericTextBox:
               numericTextBox.Value = 0.0;
               break;
            case TextBox textBox:
               textBox.Text = "";
               break;
         }
      }

      /// <summary>
      /// Lays out a field that has a single input. The prompt cell, input cell, label, input and
      /// row all share one visibility, and hiding clears the input through ShowControl.
      /// </summary>
      private static void ShowField(Label prompt, string promptText, WebControl input, bool makeVisible, WebControl tcprompt, WebControl tcfield, Control tr)
      {
         ShowControl(tcprompt, makeVisible);
         ShowControl(tcfield, makeVisible);
         ShowControl(prompt, makeVisible);
         // The prompt text comes from Product_Type data and is HTML-encoded because the label
         // renders markup.
         prompt.Text = AntiXssEncoder.HtmlEncode(promptText, useNamedEntities: true);
         ShowControl(input, makeVisible);
         tr.Visible = makeVisible;
      }

      /// <summary>
      /// Lays out a field that can be a lookup or free text. Hiding skips the cells because the
      /// whole row is hidden anyway. Showing reloads the lookup for this type and prompt on every
      /// call.
      /// </summary>
      private static void ShowField(Label prompt, string promptText, WebControl input, bool makeVisible, string activityType, DropDownList inputSelect, WebControl tcprompt, WebControl tcfield, Control tr)
      {
         if (!makeVisible)
         {
            ShowControl(prompt, false);
            ShowControl(input, false);
            ShowControl(inputSelect, false);
            tr.Visible = false;
            return;
         }

         ShowControl(tcprompt, true);
         ShowControl(tcfield, true);
         ShowControl(prompt, true);
         prompt.Text = AntiXssEncoder.HtmlEncode(promptText, useNamedEntities: true);

         // A source prompt reading "Assigned To", in any letter case, loads the ":Users" lookup
         // instead of the type's own lookup.
         if ((promptText.ToUpper() == "ASSIGNED TO") && (prompt.ID == "lbl_source"))
            MWeb.PopulateLookup(inputSelect, ":Users", false);
         else
            MWeb.PopulateLookup(inputSelect, activityType, promptText);

         Log.WriteLog(LogLevel.Debug, "....showField lookup for {0} has {1} rows", promptText, inputSelect.Items.Count);

         // Two or more items show the dropdown; one item or none shows the free-text box, which
         // GetFieldValue then reads.
         if (inputSelect.Items.Count < 2)
         {
            ShowControl(input, true);
            ShowControl(inputSelect, false);
         }
         else
         {
            ShowControl(input, false);
            ShowControl(inputSelect, true);
         }
         tr.Visible = true;
      }

      // Save the data in activity fields
      protected void SaveClick(object sender, EventArgs e)
      {
         // bizId is the contact the activity belongs to. It is used for the insert, for the
         // ownership check on update and for the redirect.
         string bizId = IMIS.GetSelectedID(Request);

         if (!_isLicensed)
            Log.WriteLog(LogLevel.Error, "{0} license check failed (SaveClick)", CommonClass.ProductKeyword);

         // ValidateFields is evaluated first, so its messages appear even when the license or
         // design-mode check then stops the save.
         if (!ValidateFields() || !_isLicensed || IsContentDesignMode)
            return;

         // required by Constructor.  Second parameter is not required
         var CSLconn = IMIS.GetIboConnection(out string _);
         // SEQN 0, from a missing pagekey on the first request, inserts a new row; any other value
         // updates that row.
         if (Transform.ToType(ViewState["SEQN"], 0) == 0) // insert
         {
            try
            {
               // The type comes from ViewState, where the change handler stored it, and is trimmed
               // before use.
               var thisActivity = new CActivity(CSLconn, ViewState["ActivityType"].ToString().Trim(), bizId);
               PopulateCActivity(thisActivity);
               // Save is tried only after Validate succeeds. saved ends false if either step
               // fails, and LogIboErrors records which step failed.
               var saved = thisActivity.Validate();
               if (!saved)
                  LogIboErrors(thisActivity, "Insert/Validate");
               else if (!(saved = thisActivity.Save()))
                  LogIboErrors(thisActivity, "Insert/Save");
               if (!saved)
               {
                  lblMessage.Text = "Error inserting Activity. See logs for details.";
                  lblMessage.Visible = true;
                  return;
               }
               // SequenceNumber is read after Save for the confirmation message.
               var seqn = thisActivity.SequenceNumber;
               lblMessage.Text = $"Activity {seqn} successfully inserted.";
               lblMessage.Visible = true;
               // Helper.BuildUrl receives the IncludeIdOnUrl setting and the contact ID to build
               // the return address.
               MWeb.Redirect(Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, bizId));
            }
            catch (Exception exception)
            {
               Log.WriteLog(LogLevel.Error, "Error Inserting Activity: {0}", exception.Message);
               lblMessage.Text = "Error inserting Activity. See logs for details.";
               lblMessage.Visible = true;
            }
         }
         else // update
         {
            try
            {
               // Loads the existing row by SEQN alone. The contact check below stops a SEQN from
               // ViewState from updating another contact's activity.
               var thisActivity = new CActivity(CSLconn, Convert.ToInt32(ViewState["SEQN"]));
               if (thisActivity.ContactId != bizId)
               {
                  lblMessage.Text = "Activity not found for this contact.";
                  lblMessage.Visible = true;
                  return;
               }
               PopulateCActivity(thisActivity);
               var saved = thisActivity.Validate();
               if (!saved)
                  LogIboErrors(thisActivity, "Update/Validate");
               else if (!(saved = thisActivity.Save()))
                  LogIboErrors(thisActivity, "Update/Save");
               if (!saved)
               {
                  lblMessage.Text = "Error updating Activity. See log for details.";
                  lblMessage.Visible = true;
                  return;
               }
               lblMessage.Text = "Activity successfully updated";
               lblMessage.Visible = true;
               MWeb.Redirect(Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, bizId));
            }
            catch (Exception exception)
            {
               Log.WriteLog(LogLevel.Error, "Error Updating Activity: {0}{2}Full exception: {1}", exception.Message, exception.ToString(), Environment.NewLine);
               lblMessage.Text = "Error updating Activity. See log for details.";
               lblMessage.Visible = true;
            }
         }
      }

      /// <summary>
      /// Writes one log entry with the step name, the error count and each iBO error's category and
      /// message on its own line.
      /// </summary>
      private static void LogIboErrors(iboBase activity, string source)
      {
         var sb = new StringBuilder();
         sb.AppendLineFormat("iBO error saving Activity, source: {0}, count {1}", source, activity.ErrorsCount);
         foreach (CError oneError in activity.Errors)
            sb.AppendLineFormat("   Category {0}: {1}", oneError.Category, oneError.Message);

         Log.WriteLog(LogLevel.Error, sb.ToString());
      }

      // Save the activity data in the bean
      private void PopulateCActivity(CActivity theActivity)
      {
         // Lookup fields read whichever of the dropdown or text box ShowField left visible. Blank
         // dates become Helper.IboNullDateTime and blank numbers become 0.
         theActivity.ProductCode = GetFieldValue(dd_subType, txt_subType);
         theActivity.Description = txt_description.Text;
         theActivity.Note = GetFieldValue(txt_note);
         theActivity.Note2 = GetFieldValue(txt_followUp);
         theActivity.SourceCode = GetFieldValue(dd_source, txt_source);
         theActivity.CategoryCode = GetFieldValue(dd_ceuType, txt_ceuType);
         theActivity.Amount = GetFieldValue(num_amount);
         theActivity.ActionCodes = GetFieldValue(dd_action, txt_action);
         theActivity.Units = GetFieldValue(num_units);
         theActivity.UserField1 = GetFieldValue(dd_uf1, txt_uf1);
         theActivity.UserField2 = GetFieldValue(dd_uf2, txt_uf2);
         theActivity.UserField3 = GetFieldValue(dd_uf3, txt_uf3);
         theActivity.UserField4 = GetFieldValue(num_uf4);
         theActivity.UserField5 = GetFieldValue(num_uf5);
         theActivity.OtherCode = GetFieldValue(dd_otherCode, txt_otherCode);
         // Description and OtherContactId are copied straight from Text, without going through
         // GetFieldValue.
         theActivity.OtherContactId = txt_coId.Text;
         theActivity.TransactionDate = dtp_transactionDate.SelectedDate ?? Helper.IboNullDateTime;
         theActivity.EffectiveDate = dtp_effDate.SelectedDate ?? Helper.IboNullDateTime;
         theActivity.ThruDate = dtp_thruDate.SelectedDate ?? Helper.IboNullDateTime;
         theActivity.TicklerDate = dtp_tickler.SelectedDate ?? Helper.IboNullDateTime;
         theActivity.UserField6 = dtp_uf6.SelectedDate ?? Helper.IboNullDateTime;
         theActivity.UserField7 = dtp_uf7.SelectedDate ?? Helper.IboNullDateTime;
      }

      /// <summary>
      /// Chooses by the dropdown's Visible flag, which ShowField sets when it lays out the field.
      /// </summary>
      private static string GetFieldValue(ListControl dd, ITextControl txt)
      {
         return !dd.Visible ? txt.Text : dd.SelectedItem.Value;
      }

      /// <summary>
      /// Returns the text, or the string form of DBNull.Value when the box is empty.
      /// </summary>
      private static string GetFieldValue(ITextControl txt)
      {
         return !txt.Text.IsNullOrEmpty() ? txt.Text : DBNull.Value.ToString(CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// An empty numeric box is saved as 0.
      /// </summary>
      private static decimal GetFieldValue(RadNumericTextBox num)
      {
         return !num.Value.HasValue ? 0M : Convert.ToDecimal(num.Value);
      }

      /// <summary>
      /// Returns to ReturnURL without saving; the browser confirm added in OnLoad runs before this
      /// postback.
      /// </summary>
      protected void CancelClick(object sender, EventArgs e)
      {
         if (!_isLicensed || IsContentDesignMode)
            return;

         MWeb.Redirect(Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, IMIS.GetSelectedID(Request)));
      }

      /// <summary>
      /// Runs the checks in order: license, design mode, unsaved activity and module access, before
      /// the SQL delete.
      /// </summary>
      protected void DeleteClick(object sender, EventArgs e)
      {
         if (!_isLicensed)
         {
            Log.WriteLog(LogLevel.Error, "{0} license check failed (DeleteClick)", CommonClass.ProductKeyword);
            return;
         }

         if (IsContentDesignMode)
            return;

         // SEQN is 0 for a new activity. The change handler can enable Delete for one, so this
         // check is what stops the delete.
         var seqn = Transform.ToType(ViewState["SEQN"], 0);

         // Must save before we can delete
         if (seqn == 0)
         {
            lblMessage.Text = "Activity has not been saved yet.";
            lblMessage.Visible = true;
            return;
         }

         // Same rule as the Delete button's
         if (AccessControl.ModuleAccess(AccessControl.Module.Activity) < 4)
         {
            lblMessage.Text = "You are not permitted to delete this Activity.";
            lblMessage.Visible = true;
            return;
         }

         try
         {
            // @pagekey, @id
            string sql = "delete from dbo.Activity where SEQN = @pagekey and ID = @id;";
            // The delete matches both SEQN and the selected contact ID, so it removes nothing when
            // the row belongs to another contact. The redirect follows in either case.
            var conParams = new[] {MData.NewSqlParameter("@pagekey", SqlDbType.Int, seqn),
            MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, IMIS.GetSelectedID(Request)) };
            MData.ExecuteNonQuery(sql, CommandType.Text, conParams);
            MWeb.Redirect(Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, IMIS.GetSelectedID(Request)));
         }
         catch (Exception exception)
         {
            Log.WriteLog(LogLevel.Error, "wvActivity: unable to delete: {0}", exception.ToString());
            lblMessage.Text = "Error deleting Activity. See logs for details.";
            lblMessage.Visible = true;
         }
      }

      #endregion

      #region Constants

      /// <summary>
      /// Label names in the same order as the columns of the Product_Type query, so index i names
      /// column i. The last entry stores the type's DESCRIPTION under a name distinct from
      /// DESCRIPTION_PROMPT.
      /// </summary>
      private static readonly string[] ActivityLabels =
      {
		// Used by ActivityTypesSelectedIndexChanged as keys in a dictionary (with the activity type key being the first element) against each of the Product_Type table rows
		"PROD_TYPE", "SUBTYPE_PROMPT", "DESCRIPTION_PROMPT", "EFF_DATE_PROMPT", "THRU_DATE_PROMPT", "SOURCE_PROMPT",
		"AMOUNT_PROMPT", "TICKLER_PROMPT", "ACTION_PROMPT", "CEU_TYPE_PROMPT", "UNITS_PROMPT", "FOLLOW_UP_PROMPT",
		"NOTE_PROMPT", "UF_1_PROMPT", "UF_2_PROMPT", "UF_3_PROMPT", "UF_4_PROMPT", "UF_5_PROMPT", "UF_6_PROMPT",
		"UF_7_PROMPT", "CO_ID_PROMPT", "OTHER_CODE_PROMPT", "ACCESS_KEYWORDS", "_ACTIVITY_DESCRIPTION"
	};

      #endregion
   }
}
