/*
 * Renders an editable form for one configured section of a single source-table row and saves the
 * user's changes back. OnInit checks the license, stops in design mode, then InitializePartAndForm
 * checks the page key and login, loads the cached PageConfig, runs any calculation update, and
 * reads exactly one row. GenerateForm then builds field groups in columns, with their validators
 * and save buttons. The table name, the editable column list and the row SEQN are kept in
 * ViewState, so that on postback SaveClick can run one SQL batch of change-log inserts, the
 * update, calculations and a post-update procedure, and then redirect. A Find ID pane fills a
 * lookup field from IQA results; its controls are found by IDs built from the field name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Asi.Business.Common;
using Asi.Business.ContentManagement;
using Asi.Parameters;
using Asi.Web.UI.WebControls;
using McGladrey.Library;
using IXREMEX.wvSuite.Models;
using Telerik.Web.UI;
using ListItem = System.Web.UI.WebControls.ListItem;
using ValidationDataType = System.Web.UI.WebControls.ValidationDataType;

namespace IXREMEX.wvMultiInstance_Expanded
{
    /// <summary>
    /// Part display control whose settings live in ViewState-backed properties. Because the form is
    /// rebuilt on every request, the handlers below can find the controls they need by ID.
    /// </summary>
    public class DisplayPage : iPartDisplayBase
    {
        /// <summary>
        /// Set in OnInit on every request, postbacks included, so SaveClick and IdLookupClick read
        /// the value computed for the current request. It is also passed to each
        /// Helper.CheckPageAccess call.
        /// </summary>
        private bool _isLicensed;
        /// <summary>
        /// Holds the empty-value messages that each field gets through FormFieldFactory. It is
        /// built only after the license and design-mode checks pass, so it stays null whenever no
        /// form is generated.
        /// </summary>
        private PartConfigurations _partConfig;

        protected Label lblLicenseError;
        protected Label lblErrorForUser;
        protected StyledLabel ConfigDisplay;
        protected PlaceHolder holder;
        protected HtmlGenericControl fieldsetLegend;
        protected Panel wvFormWrapper;
        protected Panel valmsg;

        /// <summary>
        /// CreateContentItem for the custom iPart object
        /// </summary>
        /// <returns>The ContentItem</returns>
        public override ContentItem CreateContentItem()
        {
            // The new content item carries this part's ContentItemKey and nothing else.
            return new CommonClass {ContentItemKey = ContentItemKey};
        }

        /// <summary>
        /// PagePart identifies the configured section shown by this part; it is also the validation group.
        /// </summary>
        public string PagePart
        {
            get
            {
                // An unset value reads as an empty string, so the bookmark name, the validation
                // group and the IDs built from it never see null.
                return ((string) ViewState["PagePart"]) ?? string.Empty;
            }
            set
            {
                ViewState["PagePart"] = value;
            }
        }

        public string SectionTitle
        {
            get
            {
                // An explicit title wins. Otherwise the title is built from PagePart, so PagePart
                // "A1" gives "Section A1". With neither set, the title is an empty string. OnLoad
                // uses the result as a format string.
                object result = ViewState["SectionTitle"];
                if (result != null) { return (string)result; }

                result = ViewState["PagePart"];
                return result == null ? string.Empty : "Section " + (string)result;
            }
            set
            {
                ViewState["SectionTitle"] = value;
            }
        }

        public bool EnableLogging
        {
            get
            {
                // An unset value reads as false, so change logging is off until it is configured.
                return (bool) (ViewState["EnableLogging"] ?? false);
            }
            set
            {
                ViewState["EnableLogging"] = value;
            }
        }

        public string SaveButtonText
        {
            get
            {
                var val = ViewState["SaveButtonText"];
                // A null or empty setting falls back to "Save Section". The other text properties
                // below follow the same pattern, so clearing a setting restores its default.
                return val == null || val.ToString().IsNullOrEmpty() ? "Save Section" : (string)val;
            }
            set
            {
                ViewState["SaveButtonText"] = value;
            }
        }

        public string SavingButtonText
        {
            get
            {
                var val = ViewState["SavingButtonText"];
                return val == null || val.ToString().IsNullOrEmpty() ? "Saving..." : (string)val;
            }
            set
            {
                ViewState["SavingButtonText"] = value;
            }
        }

        public CommonClass.SaveButtonPositions SaveButtonPosition
        {
            get
            {
                // An unset value reads as the enum's zero value.
                return (CommonClass.SaveButtonPositions) (ViewState["SaveButtonPosition"] ?? default(CommonClass.SaveButtonPositions));
            }
            set
            {
                ViewState["SaveButtonPosition"] = value;
            }
        }

        public CommonClass.PositionsAfterSave PositionAfterSave
        {
            get
            {
                return (CommonClass.PositionsAfterSave) (ViewState["PositionAfterSave"] ?? default(CommonClass.PositionsAfterSave));
            }
            set
            {
                ViewState["PositionAfterSave"] = value;
            }
        }

        public string EmptyMsgFreeform
        {
            get
            {
                var val = ViewState["EmptyMsgFreeform"];
                // This and the next five messages are copied into _partConfig in OnInit and handed
                // to FormFieldFactory for every field. Each falls back to its built-in text when
                // unset or empty.
                return val == null || val.ToString().IsNullOrEmpty() ? "blank" : (string) val;
            }
            set
            {
                ViewState["EmptyMsgFreeform"] = value;
            }
        }

        public string EmptyMsgLookupSingle
        {
            get
            {
                var val = ViewState["EmptyMsgLookupSingle"];
                return val == null || val.ToString().IsNullOrEmpty() ? "none selected" : (string) val;
            }
            set
            {
                ViewState["EmptyMsgLookupSingle"] = value;
            }
        }

        public string EmptyMsgLookupMulti
        {
            get
            {
                var val = ViewState["EmptyMsgLookupMulti"];
                return val == null || val.ToString().IsNullOrEmpty() ? "none selected" : (string) val;
            }
            set
            {
                ViewState["EmptyMsgLookupMulti"] = value;
            }
        }

        public string EmptyMsgLookupId
        {
            get
            {
                var val = ViewState["EmptyMsgLookupId"];
                return val == null || val.ToString().IsNullOrEmpty() ? "none selected" : (string) val;
            }
            set
            {
                ViewState["EmptyMsgLookupId"] = value;
            }
        }

        public string EmptyMsgDate
        {
            get
            {
                var val = ViewState["EmptyMsgDate"];
                return val == null || val.ToString().IsNullOrEmpty() ? "no date selected" : (string) val;
            }
            set
            {
                ViewState["EmptyMsgDate"] = value;
            }
        }

        public string EmptyMsgUpload
        {
            get
            {
                var val = ViewState["EmptyMsgUpload"];
                return val == null || val.ToString().IsNullOrEmpty() ? "no file" : (string) val;
            }
            set
            {
                ViewState["EmptyMsgUpload"] = value;
            }
        }

        /// <summary>
        /// The page key comes from the "pagekey" URL parameter
        /// </summary>
        private int ThisPageKey
        {
            get
            {
                // A missing or unparseable parameter converts to 0. InitializePartAndForm treats 0
                // as "no page" and builds no form.
                return MWeb.GetUrlParam(Request, "pagekey", "0").ToType(0);
            }
        }

        /// <summary>
        /// SEQN of the source table row being edited; captured when the form is built.
        /// </summary>
        private int SourceTableKey
        {
            get
            {
                // The value is stored as an invariant-culture string and converted back on read.
                // It reads as 0 when absent, which SaveClick treats as nothing to save.
                return ViewState["SourceTableKey"].ToType(0);
            }
            set
            {
                ViewState["SourceTableKey"] = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // maintenance, part setup
            Maintenance.CheckAndRun(Application);
            // Per-request setup runs before the license check, so the script below is registered
            // even for unlicensed parts.
            Helper.Init(Page);
            MWeb.EnsureJavascript(Page, "~/iParts/McGladrey/wvSuite/wvMultiInstance_Expanded.Display.js");

            // license checking
            var license = new License(CommonClass.ProductKeyword);
            // The license is verified again on every request, postbacks included.
            _isLicensed = license.VerifyLicense();
            if (!_isLicensed)
            {
                // When unlicensed, the message is shown, everything in wvFormWrapper is disabled,
                // and no form is built. SaveClick also returns early in this case.
                lblLicenseError.Text = license.UnlicensedMessage();
                lblLicenseError.Visible = true;
                Log.WriteLog(LogLevel.Error, "{0} license check failed (OnInit)", CommonClass.ProductKeyword);
                MWeb.DisableAllChildControls(wvFormWrapper);
                return;
            }

            // editmode - stop here!
            if (IsContentDesignMode) { return; }

            //// configure defaults (up here rather than in the aspx for inheritance)
            _partConfig = new PartConfigurations
            {
                EmptyMessageFreeForm = EmptyMsgFreeform,
                EmptyMessageLookupSingle = EmptyMsgLookupSingle,
                EmptyMessageLookupMulti = EmptyMsgLookupMulti,
                EmptyMessageLookupId = EmptyMsgLookupId,
                EmptyMessageDate = EmptyMsgDate,
                EmptyMessageUpload = EmptyMsgUpload
            };

            // view mode initialization
            AddBookmark();
            // The form is built during Init rather than Load. Dynamically created controls must
            // exist before view state and posted values are restored, so that their values come
            // back, Click events fire, and SaveClick can find them with FindControl.
            InitializePartAndForm();
        }

        private void AddBookmark()
        {
            var bMark = new HyperLink();
            bMark.Attributes.Add("name", PagePart);
            // The empty anchor, named after PagePart, is inserted at index 0 of holder so it sits
            // above the form. The post-save redirect can use PagePart as its fragment to scroll
            // back to it.
            holder.Controls.AddAt(0, bMark);
        }

        /// <summary>
        /// Show debug information for the current configuration
        /// </summary>
        private void ShowConfigurationInfo()
        {
            // Configuration details appear only in design mode. In view mode the label is hidden.
            if (!IsContentDesignMode)
            {
                ConfigDisplay.Visible = false;
                return;
            }
            var sb = new StringBuilder();
            sb.AppendFormat("PagePart: {0}<br/>", PagePart);
            sb.AppendFormat("Section Title: {0}<br/>", SectionTitle);
            sb.AppendFormat("Enable logging: {0}<br/>", EnableLogging);
            sb.AppendFormat("Save button text: {0} -> {1}<br/>", SaveButtonText, SavingButtonText);
            sb.AppendFormat("Save button position: {0}<br/>", SaveButtonPosition);
            sb.AppendFormat("Position after save: {0}<br/>", PositionAfterSave);
            sb.AppendFormat("Blank messages: {0}, {1}, {2}, {3}, {4}, {5}<br/>",
                            EmptyMsgFreeform, EmptyMsgLookupSingle, EmptyMsgLookupMulti,
                            EmptyMsgLookupId, EmptyMsgDate, EmptyMsgUpload);
            // Version details from Helper are appended after the settings.
            sb.Append(Helper.VersionInformation());
            ConfigDisplay.Text = sb.ToString();
            ConfigDisplay.Visible = true;
        }

        private void InitializePartAndForm()
        {
            // check page key
            if (ThisPageKey == 0)
            {
                // A missing page key is logged as a warning only for real page views, not in
                // design mode and not for requests to the publishing helper URL. Either way, the
                // method stops.
                if (!IsContentDesignMode && !Request.Url.ToString().Contains("ContentManagement/ContentDesigner/SearchPublishHelper"))
                {
                    Log.WriteLog(LogLevel.Warn,"wvMIE: pageKey is 0 or missing for PagePart {0}, URL {1}", PagePart, Request.Url);
                }
                return;
            }

            // is the user logged in?
            var username = IMIS.GetLoggedInID();
            // A WebLogin of "GUEST" counts the same as no login, and the form is replaced by the
            // login message.
            var weblogin = ContactDetails.GetContact(username).WebLogin;
            if (username.IsNullOrEmpty() || weblogin.IsNullOrEmpty() || weblogin == "GUEST")
            {
                lblErrorForUser.Text = "You must be logged in to access this page.";
                lblErrorForUser.Visible = true;
                return;
            }

            // get configuration
            PageConfig wvConfig = ConfigurationCache.GetPagePartConfig(PagePart);
            // When the configuration has no display fields, nothing is rendered and only a debug
            // line is logged. The user sees no error.
            if (wvConfig.DisplayFields.Count == 0)
            {
                Log.WriteLog(LogLevel.Debug, "wvMIE: No fields in pagepart {0} are visible to user {1}. URL {2}", PagePart, weblogin, Request.Url);
                return;
            }

            // get data
            var idSelection = IMIS.GetSelectedID(Request);
            // prepare query; calculated columns are refreshed before the row is read
            GenerateQueries(wvConfig, idSelection);
            // Null means zero rows or more than one row came back; both cases are logged inside
            // GetSelectedRowFromUdt. The user sees only a generic message.
            var existingData = GetSelectedRowFromUdt(idSelection, wvConfig, "IPAF");
            if (existingData == null)
            {
                lblErrorForUser.Text = "There was a problem retrieving data for this form.";
                lblErrorForUser.Visible = true;
                return;
            }

            // page settings
            var pageAccess = Helper.CheckPageAccess(_isLicensed, ThisPageKey, PagePart, username);

            // generate form
            GenerateForm(wvConfig, existingData, pageAccess);
        }

        private void GenerateQueries(PageConfig wvConfig, string selectedId)
        {
            // The table name is kept in ViewState because BuildUpdateQuery reads it from there on
            // postback rather than from the configuration.
            ViewState["SQLTable"] = wvConfig.SqlTable;

            // help the javascript in the display page client
            wvFormWrapper.Attributes["data-wvMI-pagePart"] = wvConfig.PagePart;
            // The part type is exposed as a data attribute on the wrapper, next to the page part.
            wvFormWrapper.Attributes["data-wvMI-partType"] = wvConfig.PartType.ToString();
            // This HTML comment is inserted at index 0 after AddBookmark has run, so it renders
            // ahead of the bookmark anchor.
            holder.Controls.AddAt(0, new LiteralControl(string.Format("<!-- CCW pagepart {0} type {1} -->", wvConfig.PagePart, wvConfig.PartType)));

            // The calculation update runs only when the configuration has calculations. The same
            // query is appended again to the save batch in BuildUpdateQuery.
            if (wvConfig.HasCalculations())
            {
                var parameters = new[]
                {
                    MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, selectedId, ParameterDirection.Input, false),
                    MData.NewSqlParameter("@selector", SqlDbType.VarChar, 50, Helper.GetSelector(ThisPageKey, PagePart), ParameterDirection.Input, false)
                };
                // The calculation query is bound to the selected ID and the selector for this page
                // key and part.
                MData.ExecuteNonQuery(wvConfig.GetCalculationUpdateQuery(), CommandType.Text, parameters);
            }
        }

        /// <summary>
        /// GenerateForm builds the form for each displayed field, in the order of their configuration,
        /// then adds the validation summary and the save buttons where needed.
        /// </summary>
        private void GenerateForm(PageConfig wvConfig, DataRow existingData, bool bPageAccess)
        {
            // This is the SEQN of the row being edited, or 0 when the column is missing. SaveClick
            // refuses to save while it is 0.
            SourceTableKey = existingData.ColumnToType("SEQN", 0);

            // is this a new row?
            var isNew = MWeb.GetUrlParam(Request, "new");
            
            // set when any editable field is added
            wvConfig.NeedsSaveButtonRow = false;

            // add fields to the form
            AddFieldsToForm(wvConfig, isNew, bPageAccess, existingData);

            // add validation summary if any validators were created
            if (wvConfig.NeedsValidationSummary)
            {
                // The summary goes into valmsg, outside wvFormWrapper, so it is not moved by the
                // save rows inserted at the top of the wrapper.
                AddValidationSummary();
            }

            // AddFieldsToForm sets this flag only when at least one field is editable, so fully
            // read-only sections get no save button.
            if (wvConfig.NeedsSaveButtonRow)
            {
                // add save buttons in the required place
                AddSaveButtonRows();
            }
        }

        /// <summary>
        /// Go through all fields in the configuration, filter out
        /// non-displayable fields for this situation, and add the remainder
        /// </summary>
        /// <param name="wvConfig">Entire form configuration</param>
        /// <param name="isNew">whether this is a new record</param>
        /// <param name="bPageAccess">whether page-level settings suggest the page is open for editing or read-only</param>
        /// <param name="sourceTableRow">row of the SourceTable with all field values exposed</param>
        private void AddFieldsToForm(PageConfig wvConfig, bool isNew, bool bPageAccess, DataRow sourceTableRow)
        {
            // Maps each editable column name to its SQL parameter name. The insertion order
            // becomes the order of the SET list and of the log statements. ContainsKey keeps a
            // column that appears twice from being updated twice.
            var sqlUpdateColumns = new Dictionary<string, string>(wvConfig.DisplayFields.Count);
            // Column numbers start at 1 and produce classes such as "wvColumn wvColumn2".
            var columnNumber = 1;
            var isFirstField = true;

            // Trace: fields A, B (StartNewColumn) and C put A in wvColumn1 and put B and C in
            // wvColumn2. StartNewColumn on the first shown field is ignored, so no empty first
            // column is created.
            var divColumn = new Panel {CssClass = string.Format("wvColumn wvColumn{0}", columnNumber)};
            foreach (var field in wvConfig.DisplayFields.Values)
            {
                // determine editability
                bool prefillOnly, formVisible;
                // New records use each field's AccessNew level, and existing ones use AccessEdit.
                var accessLevel = isNew ? field.AccessNew : field.AccessEdit;
                // ReadOnly is shown but not editable, ReadWrite is shown and editable, and any
                // other level hides the field entirely.
                switch (accessLevel)
                {
                    case AccessControl.Level.ReadOnly:
                        prefillOnly = true;
                        formVisible = true;
                        break;
                    case AccessControl.Level.ReadWrite:
                        prefillOnly = false;
                        formVisible = true;
                        break;
                    default:
                        prefillOnly = true;
                        formVisible = false;
                        break;
                }

                // When page-level access is closed, editable fields are downgraded to read-only
                // but still shown.
                if(! bPageAccess && prefillOnly == false)
                {
                    prefillOnly = true;
                }

                if (formVisible)
                {
                    // editable fields go into the list of fields to post, and need the save button
                    if (!prefillOnly && !sqlUpdateColumns.ContainsKey(field.FieldName))
                    {
                        // Only fields that are both shown and editable reach the update list, so
                        // fields that were hidden or read-only at render time are never written on
                        // save.
                        sqlUpdateColumns.Add(field.FieldName, field.ParameterName);
                        wvConfig.NeedsSaveButtonRow = true;
                    }

                    if (!isFirstField && field.StartNewColumn)
                    {
                        // The finished column is added to the wrapper before the next one starts,
                        // so columns render in configuration order.
                        wvFormWrapper.Controls.Add(divColumn);
                        columnNumber++;
                        divColumn = new Panel {CssClass = string.Format("wvColumn wvColumn{0}", columnNumber)};
                    }
                    isFirstField = false;

                    // Example classes for a read-only field of an existing row: "wvFieldGroup
                    // <BaseCss> wvDisabled wvEditRecord".
                    var divField = new Panel
                    {
                        // "wvFieldGroup" + shared css + specific css + add class for prefill only + first time/edit
                        CssClass = "wvFieldGroup " + field.BaseCss + (prefillOnly ? " wvDisabled" : "") + (isNew ? " wvNewRecord" : " wvEditRecord")
                    };
                    // The field type is exposed as a data attribute for the page's script.
                    divField.Attributes["data-wvMI-type"] = field.FieldType.ToString();

                    // help the javascript in the display page client
                    divField.Controls.Add(new LiteralControl(string.Format("<!-- CCW pagekey {0} sort {1} -->", field.ConfigurationSourceKey, field.SortPosition)));

                    // The "before" description goes above the input row and the "after"
                    // description below it. Each is skipped when empty.
                    AddDescriptionRow(divField, field, false);

                    if (field.IsUpload)
                    {
                        // For uploads, the column holds the key of an attachment row. That key is
                        // kept in ViewState under "<field>_ActivitySeqn" so the save can update
                        // the same row. A value of 0 means there is no attachment yet.
                        ViewState[field.FieldName + "_ActivitySeqn"] = sourceTableRow.ColumnToType<int>(field.FieldName, 0);
                        Log.WriteLog(LogLevel.Trace, "FileUploadValidator @ GQAF ID:{2} - expected {0} actual {1}", sourceTableRow.ColumnToType<int>(field.FieldName, 0), ViewState[field.FieldName + "_ActivitySeqn"], field.FieldName);
                    }

                    // add the row itself:  a DIV containing a PROMPT column and an INPUT column
                    AddInputRow(divField, sourceTableRow[field.FieldName], field, prefillOnly);

                    AddDescriptionRow(divField, field, true);

                    // The field group joins the current column, which is added to the wrapper only
                    // when it closes.
                    divColumn.Controls.Add(divField);
                }
            }
            // The last column is always added, even when no field was visible in it.
            wvFormWrapper.Controls.Add(divColumn);

            // Stored in ViewState so the postback save sees the same set of editable columns that
            // was rendered, in the same order.
            ViewState["SQLUpdateColumns"] = sqlUpdateColumns;
        }

        /// <summary>
        /// The summary lists messages from every validator in the PagePart group. Validators are
        /// created with Display None, so this summary is the only place their messages appear.
        /// </summary>
        private void AddValidationSummary()
        {
            // PagePart is the default validation group name
            var vs = new ValidationSummary
            {
                DisplayMode = ValidationSummaryDisplayMode.List,
                ID = "valsum_" + PagePart.Replace('.', '$'),
                ShowSummary = true,
                ShowMessageBox = false,
                ValidationGroup = PagePart,
                CssClass = "Error",
            };
            valmsg.Controls.Add(vs);
        }

        private void AddSaveButtonRows()
        {
            // With Both, one row is inserted at index 0, above the first column, and another is
            // appended after the last.
            if (SaveButtonPosition.IsIn(CommonClass.SaveButtonPositions.Both, CommonClass.SaveButtonPositions.Top))
            {
                wvFormWrapper.Controls.AddAt(0, NewSaveButtonRow());
            }

            if (SaveButtonPosition.IsIn(CommonClass.SaveButtonPositions.Both, CommonClass.SaveButtonPositions.Bottom))
            {
                wvFormWrapper.Controls.Add(NewSaveButtonRow());
            }
        }

        private Panel NewSaveButtonRow()
        {
            // A fresh panel and button are built for each position, so with Both two independent
            // save buttons exist and share the SaveClick handler.
            var pnl = new Panel { CssClass = "wvSaveRow" };

            // build button
            var saveButton = new Button
            {
                Text = SaveButtonText,
                Enabled = true,
                ValidationGroup = PagePart,
                // add class from foundation or similar css frameworks if needed
                CssClass = "TextButton",
                UseSubmitBehavior = false,
                OnClientClick = "this.disabled = true; this.value = jQuery(this).attr('data-wvOnClickText');"
            };
            // The client script reads this attribute to swap the button text while the post is
            // running. With UseSubmitBehavior false, the post is made by script after
            // OnClientClick, so disabling the button does not stop it.
            saveButton.Attributes["data-wvOnClickText"] = SavingButtonText;
            // The handler is attached on every request because the buttons are rebuilt in OnInit.
            // ASP.NET validates the PagePart group before Click is raised.
            saveButton.Click += SaveClick;

            pnl.Controls.Add(saveButton);
            return pnl;
        }

        private DataRow GetSelectedRowFromUdt(string selectedimisid, PageConfig wvConfig, string calledBy)
        {
            // The select query is bound to the selected ID, the page key and the page part.
            var sqlComm = wvConfig.GetSelectQuery();

            var parameters = new[]
            {
                MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, selectedimisid, ParameterDirection.Input, false),
                MData.NewSqlParameter("@pagekey", SqlDbType.Int, ThisPageKey, ParameterDirection.Input, false),
                MData.NewSqlParameter("@pagepart", SqlDbType.VarChar, 30, PagePart, ParameterDirection.Input, false)
            };

            using (var table = MData.ReadQuery(sqlComm, CommandType.Text, parameters))
            {
                // Exactly one row is the only accepted result. Zero or several rows both end in
                // null.
                if (table.Rows.Count == 1)
                {
                    // (1) this is what we expect - a single row from the UDT
                    return table.Rows[0];
                }
                else if (table.Rows.Count == 0)
                {
                    // (2) no rows
                    Log.WriteLog(LogLevel.Warn, "No data retrieved for ID {0}, pagekey {1}, pagepart {2}", selectedimisid, ThisPageKey, PagePart);
                }
                else
                {
                    // (3) multiple rows
                    var sb = new StringBuilder();
                    // For each extra row, the log shows its SEQN and SELECTOR_ANY, using -1 and
                    // "<column missing>" when a column is absent.
                    sb.AppendLineFormat("Received multiple rows for ID {0}, pagekey {1}, pagepart {2}", selectedimisid, ThisPageKey, PagePart);
                    foreach (DataRow row in table.Rows)
                    {
                        sb.AppendLineFormat("   SEQN {0}, Selector \"{1}\"", row.ColumnToType<int>("SEQN", -1), row.ColumnToType<string>("SELECTOR_ANY", "<column missing>"));
                    }
                    Log.WriteLog(LogLevel.Error, sb.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a row with the prompt and the value control for one field.
        /// </summary>
        /// <param name="container">existing field group</param>
        /// <param name="fieldValue">value from table, stored as an object</param>
        /// <param name="fieldConfig">PagePart configuration</param>
        /// <param name="readOnly">whether the field should be filled in as read-only</param>
        private void AddInputRow(Panel container, object fieldValue, FieldConfig fieldConfig, bool readOnly)
        {
            // Each input row is a prompt column followed by a value column.
            var divRow = new Panel
                             {
                                 // add class from foundation or similar css frameworks if needed
                                 CssClass = "wvData PanelField"
                             };

            AddPromptColumn(divRow, fieldConfig);
            
            AddValueColumn(divRow, fieldConfig, readOnly, fieldValue);

            container.Controls.Add(divRow);
        }

        private static void AddPromptColumn(Panel container, FieldConfig fieldConfig)
        {
            var divLabel = new Panel
            {
                // add class from foundation or similar css frameworks if needed
                CssClass = "PanelFieldLabel wvExpPrompt"
            };

            //// labels and inputs
            var lblPrompt = new Label
            {
                AssociatedControlID = fieldConfig.FieldName,
            };
            // The prompt is converted with TextToHtml. The trailing space separates it from the
            // optional tooltip icon.
            lblPrompt.Controls.Add(new LiteralControl(fieldConfig.Prompt.TextToHtml() + " "));

            // prepare tooltips
            if (!string.IsNullOrEmpty(fieldConfig.ToolTip))
            {
                // The tooltip text is set both as the hover title and as the alternate text of the
                // icon.
                var image = new Image
                                {
                                    ImageUrl = "~/iParts/McGladrey/wvSuite/tooltip.png",
                                    ToolTip = fieldConfig.ToolTip,
                                    AlternateText = fieldConfig.ToolTip
                                };
                lblPrompt.Controls.Add(image);
            }

            divLabel.Controls.Add(lblPrompt);
            container.Controls.Add(divLabel);
        }

        private void AddValueColumn(Panel tRow, FieldConfig fieldConfig, bool readOnly, object fieldValue)
        {
            var divValue = new Panel
            {
                // add class from foundation or similar css frameworks if needed
                CssClass = "PanelFieldValue wvExpInput"
            };

            FormField formField;
            // A field of undefined type becomes a text field showing "** unknown field type
            // <FieldTypeASI>". It is forced read-only, so it gets no validators and no Find ID
            // pane.
            if (fieldConfig.FieldType == FieldType.Undefined)
            {
                // unknown field types are shown read-only as text
                formField = new FormFieldChar {FieldConfiguration = fieldConfig};
                fieldValue = "** unknown field type " + fieldConfig.FieldTypeASI;
                readOnly = true;
            }
            else
            {
                // FormFieldFactory picks the field implementation from the configuration and
                // passes on the empty-value messages.
                formField = FormFieldFactory.CreateFormField(fieldConfig, _partConfig);
            }

            if (formField.FixLabelAssociation)
            {
                // This flag marks the row for the client script when the field's label association
                // needs adjusting.
                tRow.Attributes["data-wvMI-adjustLabel"] = "1";
            }

            // validators only for editable, non-calculated fields
            if (!readOnly && !fieldConfig.IsCalculation)
            {
                // Validators are skipped for read-only and calculated fields. Their
                // ControlToValidate is the field name, which relies on the value control having
                // that ID; FindControl(fieldName) in the save path relies on the same ID.
                AddValidators(fieldConfig, divValue, fieldValue);
            }

            // GenerateValueControl adds the input to divValue and returns a button, or null when
            // the field has none.
            var button = formField.GenerateValueControl(divValue, fieldValue, readOnly);

            // A Find ID button gets its click handler and a hidden search pane only when the field
            // is editable.
            if (fieldConfig.IsFindId && !readOnly && button != null)
            {
                button.Click += IdLookupClick;
                AddFindIdForm(fieldConfig, divValue);
            }

            tRow.Controls.Add(divValue);
        }

        private void AddDescriptionRow(Panel container, FieldConfig fieldConfig, bool isAfter)
        {
            var desc = isAfter ? fieldConfig.DescriptionAfter : fieldConfig.DescriptionBefore;
            // The description is converted before the emptiness check, so text that converts to
            // empty adds nothing.
            desc = desc.TextToHtml();
            if (string.IsNullOrEmpty(desc)) { return; }

            var divDesc = new Panel
            {
                CssClass = isAfter ? "wvDescriptionAfter" :"wvDescriptionBefore" 
            };
            container.Controls.Add(divDesc);

            var table = new Panel
            {
                Enabled = true,
                Visible = true,
                HorizontalAlign = HorizontalAlign.Left
            };
            // The converted description is added as a literal, so its HTML is rendered as is.
            var row = new LiteralControl {Text = desc};
            table.Controls.Add(row);
            divDesc.Controls.Add(table);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // OnLoad runs on every request, postbacks included, before button events. It sets the
            // title and the locked styling.
            EnsureChildControls();

            ShowConfigurationInfo();

            var idSelection = IMIS.GetSelectedID(Request);
            // SectionTitle is used as a format string, with {0} replaced by the selected contact's
            // record name. For example, "Details for {0}" becomes "Details for " followed by the
            // record name.
            var title = string.Format(SectionTitle, ContactDetails.GetContact(idSelection).RecordName);
            var pageAccess = false;
            // Outside view mode, or without a page key, pageAccess stays false and the section is
            // styled as locked.
            if (!IsContentDesignMode && ThisPageKey != 0)
            {
                var username = IMIS.GetLoggedInID();
                pageAccess = Helper.CheckPageAccess(_isLicensed, ThisPageKey, PagePart, username);
            }

            PartTitle = title;
            ShowTitle = true;
            fieldsetLegend.InnerText = title;

            // mark the section as locked when the page is not open for editing
            CssClass = CssClass.EnsureCssClass("wvLockedSection", !pageAccess);
        }

        /// <summary>
        /// SaveClick is a button event that saves the current values to the source table.
        /// </summary>
        /// <param name="sender">The SaveButton  (button on Form)</param>
        /// <param name="e">Passed from Sender</param>
        private void SaveClick(object sender, EventArgs e)
        {
            // license checking
            if (!_isLicensed)
            {
                // An unlicensed postback is logged and ignored. The form was disabled in OnInit
                // anyway.
                Log.WriteLog(LogLevel.Error, "{0} license check failed (SaveClick)", CommonClass.ProductKeyword);
                return;
            }

            // editmode - stop here!
            if (IsContentDesignMode) { return; }

            // determine that we have what we need
            if (SourceTableKey == 0)
            {
                // With no row key, nothing is saved. This also covers postbacks where the form was
                // never built.
                Log.WriteLog(LogLevel.Info, "wvMIE.SaveClick: SourceTableKey is 0 or invalid, pagepart {0}, referrer {1}",
                             PagePart, Request.UrlReferrer);
                return;
            }

            // variables
            var username = IMIS.GetLoggedInID();
            var selectedid = IMIS.GetSelectedID(Request);
            // Access is checked before and after the save so the log can show whether saving
            // changed it.
            var pageAccess = Helper.CheckPageAccess(_isLicensed, ThisPageKey, PagePart, username);

            var isValidationOk = true;
            // Only validators in this part's group are checked, because other parts on the page
            // use their own groups.
            foreach (BaseValidator validator in Page.Validators)
            {
                if (validator.ValidationGroup == PagePart && !validator.IsValid) { isValidationOk = false; }
            }

            if (!isValidationOk) { return; } // validation handles it

            try
            {
                int columnsChanged;
                var webLogin = ContactDetails.GetContact(username).WebLogin;
                // BuildUpdateQuery adds the per-field parameters. The shared parameters the batch
                // refers to are appended next, and both sets must be present before execution.
                using (var cmd = BuildUpdateQuery(selectedid, ConfigurationCache.GetPagePartConfig(PagePart)))
                {
                    cmd.Parameters.AddRange(new[]    // Add Parameters to Command
                    {
                        MData.NewSqlParameter("@seqn", SqlDbType.Int, SourceTableKey, ParameterDirection.Input, false), // the row to update
                        MData.NewSqlParameter("@byUser", SqlDbType.VarChar, 60, webLogin, ParameterDirection.Input, false),
                        MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, selectedid, ParameterDirection.Input, false),
                        MData.NewSqlParameter("@pagepart", SqlDbType.VarChar, 30, PagePart, ParameterDirection.Input, false),
                        MData.NewSqlParameter("@pagekey", SqlDbType.Int, ThisPageKey, ParameterDirection.Input, false),
                        MData.NewSqlParameter("@selector", SqlDbType.VarChar, 50, Helper.GetSelector(ThisPageKey,PagePart), ParameterDirection.Input, false),
                    });

                    // Execute SQL Query with a number of parameters listed above
                    columnsChanged = MData.ExecuteScalar(cmd).ToType(0);
                }
                var newPageAccess = Helper.CheckPageAccess(_isLicensed, ThisPageKey, PagePart, username);

                Log.WriteLog(LogLevel.Debug, "wvMIE save result:  pagekey={0}, byUser={1}, lookups changed={2}, page access changed={3}", ThisPageKey, webLogin, columnsChanged, newPageAccess != pageAccess);

                // The cached configuration is refreshed after a successful save and before the
                // redirect.
                ConfigurationCache.RefreshPageConfig();

                // The fragment is PagePart only when the part is configured to return to it.
                var redirectUrl = new UriBuilder(Request.Url);
                if (PositionAfterSave == CommonClass.PositionsAfterSave.PagePart)
                {
                    redirectUrl.Fragment = PagePart;
                }
                // Redirecting after the post means a browser refresh reloads the page instead of
                // resubmitting the form.
                MWeb.RedirectAfterPost(redirectUrl.ToString());
            }
            catch (Exception ex)
            {
                // Any failure while building or running the batch is logged with the full
                // exception, and the user sees a generic message.
                Log.WriteLog(LogLevel.Error, "Error updating PagePart {0}: {1}", PagePart, ex);
                lblErrorForUser.Text = "There was a problem saving this form.";
                lblErrorForUser.Visible = true;
            }
        }

        private SqlCommand BuildUpdateQuery(string selectedID, PageConfig wvConfig)
        {
            var cmd = new SqlCommand();
            var sqlUpdateColumns = (Dictionary<string, string>) ViewState["SQLUpdateColumns"];
            // The batch order matters. The log inserts run first, so they still compare the old
            // column values with the new parameters. The update follows, then the calculation
            // refresh, then the post-update procedure.
            var sqlTable = ViewState["SQLTable"].ToString();

            var query = new StringBuilder();
            // This part always declares @requiredLookupNowPopulated, even with logging off,
            // because the update part selects it.
            query.AppendLine(LogAnyChangedFields(sqlTable, sqlUpdateColumns));
            query.AppendLine(UpdateAnyChangedFields(sqlTable, sqlUpdateColumns, cmd, selectedID));
            // Calculations run after the update so calculated columns reflect the saved values.
            query.AppendLine(wvConfig.GetCalculationUpdateQuery());
            query.AppendLine(wvConfig.GetPostUpdateProcedure());
            Log.WriteLog(LogLevel.Debug, "Save SQLUpdate: {0}", query.ToString());
            cmd.CommandText = query.ToString();
            return cmd;
        }

        /// <summary>
        /// For each field to update, find its control and add its value to the update query as a parameter.
        /// </summary>
        private string UpdateAnyChangedFields(string sqlTable, Dictionary<string, string> sqlUpdateColumns, SqlCommand cmd, string selectedID)
        {
            // The configuration is read from the cache again here, not from ViewState.
            var wvConfig = ConfigurationCache.GetPagePartConfig(PagePart);

            var query = new StringBuilder();
            var fieldListStarted = false;
            // The table name is bracketed into the statement. Field values are passed only as
            // parameters.
            query.AppendFormat("update dbo.[{0}] set ", sqlTable);

            foreach (var kvp in sqlUpdateColumns)
            {
                var fieldName = kvp.Key;
                var parameterName = kvp.Value;

                // only fields that belong to this pagepart may be updated
                if (!wvConfig.UniqueFields.ContainsKey(fieldName))
                {
                    Log.WriteLog(LogLevel.Warn, "Warning: attempt to update field {0} which is not included in the {1} pagepart.", fieldName, PagePart);
                    continue;
                }

                // UniqueFields maps a column name to its key in DisplayFields.
                var fieldConfig = wvConfig.DisplayFields[wvConfig.UniqueFields[fieldName]];
                var ctrl = FindControl(fieldName);
                // A column whose control cannot be found gets neither a SET entry nor a parameter.
                if (ctrl == null) { continue; }

                var typeOfControl = ctrl.GetType().ToString();
                
                // A Label means the field was rendered read-only, so its value is not written.
                if(typeOfControl == "System.Web.UI.WebControls.Label")
                {
                    // pre-filled data, no updating required
                    continue;
                }

                // A comma goes in front of every entry except the first, for example "A = @A, B =
                // @B".
                if (fieldListStarted)
                {
                    query.Append(", ");
                }
                else
                { 
                    fieldListStarted = true; 
                }

                var updateSucceeded = true;
                switch (typeOfControl)
                {
                    case "System.Web.UI.WebControls.TextBox":
                        // Text box values are converted by the field's FieldTypeASI in
                        // UpdateForTextAndLookups.
                        updateSucceeded = UpdateForTextAndLookups(cmd, fieldConfig, ((TextBox)ctrl).Text, parameterName);
                        break;
                    case "System.Web.UI.WebControls.DropDownList":
                        updateSucceeded = UpdateForTextAndLookups(cmd, fieldConfig, ((DropDownList)ctrl).SelectedValue, parameterName);
                        break;
                    case "System.Web.UI.WebControls.ListBox":
                        // A list box's selections are combined into one string by Helper before
                        // conversion.
                        updateSucceeded = UpdateForTextAndLookups(cmd, fieldConfig, Helper.ListBoxToListString((ListBox)ctrl), parameterName);
                        break;
                    case "System.Web.UI.WebControls.CheckBox":
                        cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.Bit, ((CheckBox) ctrl).Checked, ParameterDirection.Input, false));
                        break;
                    case "Telerik.Web.UI.RadNumericTextBox":
                        // An empty numeric box counts as 0. Money is rounded to 4 places, so
                        // 12.345678 becomes 12.3457. Math.Round on a double rounds halves to even,
                        // so for Int 2.5 becomes 2 and 3.5 becomes 4. Number uses the configured
                        // decimal count.
                        var val = ((RadNumericTextBox) ctrl).Value ?? 0;
                        switch (fieldConfig.FieldType)
                        {

                            case FieldType.Money:
                                cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.Money, Math.Round(val, 4), ParameterDirection.Input, false));
                                break;
                            case FieldType.Number:
                                cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.Float, Math.Round(val, fieldConfig.DecimalPositionsASI), ParameterDirection.Input, false));
                                break;
                            case FieldType.Int:
                                cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.Int, Math.Round(val, 0), ParameterDirection.Input, false));
                                break;
                            default:
                                // A numeric control on any other field type falls through to the
                                // "unchanged" branch below.
                                updateSucceeded = false;
                                break;
                        }
                        break;
                    case "Telerik.Web.UI.RadDatePicker":
                        var datePickerVal = ((RadDatePicker) ctrl).SelectedDate;
                        if (datePickerVal != null)
                            cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.Date, ((DateTime) datePickerVal).Date, ParameterDirection.Input, true));
                        else
                            cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.Date, null, ParameterDirection.Input, true));
                        break;
                    case "Telerik.Web.UI.RadTimePicker":
                        var timePickerVal = ((RadTimePicker) ctrl).SelectedDate;
                        if (timePickerVal != null)
                            cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.Time, ((DateTime) timePickerVal).TimeOfDay, ParameterDirection.Input, true));
                        else
                            cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.Time, null, ParameterDirection.Input, true));
                        break;
                    case "Telerik.Web.UI.RadDateTimePicker":
                        var dateTimePickerVal = ((RadDateTimePicker) ctrl).SelectedDate;
                        if (dateTimePickerVal != null)
                            cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.DateTime, (DateTime) dateTimePickerVal, ParameterDirection.Input, true));
                        else
                            cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.DateTime, null, ParameterDirection.Input, true));
                        break;
                    case "Telerik.Web.UI.RadAsyncUpload":
                        // This control type redefines seqn to the Attachment row key
                        var uploadSeqn = ViewState[fieldConfig.FieldName + "_ActivitySeqn"].ToType(0);

                        Log.WriteLog(LogLevel.Trace, "FileUploadValidator @ UpdateAnyChangedFields ID: {2} - expected {0} actual {1}",
                                     ViewState[fieldConfig.FieldName + "_ActivitySeqn"], uploadSeqn, fieldConfig.FieldName);

                        // try to save the file to the disk
                        uploadSeqn = SaveUploadToFile(selectedID, fieldConfig, uploadSeqn, ctrl, fieldName);

                        // and finally save the new seqn to the database
                        cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.Int, uploadSeqn, ParameterDirection.Input, false));
                        break;
                    default:
                        // unknown controltype
                        updateSucceeded = false;
                        break;
                }

                if (updateSucceeded)
                {
                    query.AppendFormat("{0} = {1}", fieldName, parameterName);
                }
                else
                {
                    query.AppendFormat("{0} = {0} /* field {0} type {1} control type {2} */", fieldName, fieldConfig.FieldTypeASI, typeOfControl);
                    Log.WriteLog(LogLevel.Error, "Could not interpret field type and control type on PagePart {0}: field {1} type {2} control type {3}",
                                 PagePart, fieldName, fieldConfig.FieldTypeASI, typeOfControl);
                    // since the parameters need to line up, add this parameter anyway
                    cmd.Parameters.Add(MData.NewSqlParameter(parameterName, SqlDbType.Variant, "", ParameterDirection.Input, false));
                }
            }
            if (wvConfig.HasUpdatedBy)
            {
                // The audit assignments start with a comma because they always follow at least one
                // field entry. When there is none, the whole text is replaced below.
                query.Append(", WV_UPDATED_BY = @byUser");
            }
            if (wvConfig.HasUpdatedDate)
            {
                query.Append(", WV_UPDATED_DATE = getdate()");
            }
            query.AppendLine(" where SEQN = @seqn;");
            query.AppendLine("select @requiredLookupNowPopulated as 'REFRESH_LOOKUPS';");
            
            // With no field entries, the whole update, including the REFRESH_LOOKUPS select,
            // becomes a SQL comment. A full example is "update dbo.[T] set CITY = @CITY where SEQN
            // = @seqn;" followed by the select.
            return fieldListStarted ? query.ToString() : "/* No fields to update */";
        }

        private int SaveUploadToFile(string selectedID, FieldConfig fieldConfig, int activityKey, Control ctrl, string fieldName)
        {
            // determine the activity type
            var activityType = fieldConfig.ValidationTable;
            
            var uploadControl = (RadAsyncUpload) ctrl;
            // When no file is posted, the existing attachment key is kept, so re-saving the form
            // does not remove the attachment.
            if (uploadControl == null || uploadControl.UploadedFiles.Count <= 0) { return activityKey; }

            // Get the uploaded file
            var myFile = uploadControl.UploadedFiles[0];
            var fileName = myFile.GetName();
            var safeFileName = Helper.SafeFilename(fileName);
            var selector = Helper.GetSelector(ThisPageKey, PagePart);

            // Both paths are built from ID, page key and field. For ID 123, page key 45 and field
            // DOC, the URL is "<virtual>123/45/DOC" and the file goes under
            // "<physical>123\45\DOC\".
            var configurationUrl = string.Format(@"{0}{1}/{2}/{3}", VirtualPath(), selectedID, ThisPageKey, fieldName);
            var absolutePath = string.Format(@"{0}{1}\{2}\{3}", PhysicalPath(), selectedID, ThisPageKey, fieldName);
            MFile.EnsurePath(absolutePath);
            
            // The buffer is sized from the reported content length.
            var buffer = new byte[myFile.ContentLength];
            using (var mFileStream = myFile.InputStream)
            {
                // A single Read may return fewer bytes than requested, so reading goes on until the
                // buffer is full or the stream ends.
                int bytesRead = 0, count;
                while (bytesRead < buffer.Length && (count = mFileStream.Read(buffer, bytesRead, buffer.Length - bytesRead)) > 0) { bytesRead += count; }
                // WriteAllBytes replaces any existing file with the same safe name in that folder.
                File.WriteAllBytes(absolutePath + @"\" + safeFileName, buffer);
            }

            // The existing key is passed in, so the same activity row can be updated; the returned
            // key is what the column stores.
            activityKey = ImisObjects.AddOrUpdateActivity(selectedID, activityType, fileName, safeFileName, configurationUrl, activityKey, selector);

            return activityKey;
        }

        /// <summary>
        /// Adds a parameter of the field's type for a text or lookup control value;
        /// returns false when the field type is not handled.
        /// </summary>
        /// <param name="cmd">command being built</param>
        /// <param name="fieldConfig">field configuration</param>
        /// <param name="stringValue">control value</param>
        /// <param name="paramName">@NAME</param>
        /// <returns></returns>
        private static bool UpdateForTextAndLookups(SqlCommand cmd, FieldConfig fieldConfig, string stringValue, string paramName)
        {
            // The branch is chosen by the field's type name string, not by the FieldType enum.
            switch (fieldConfig.FieldTypeASI)
            {
                case "Char":
                    // we have to be able to update with nulls if text boxes are deleted
                    if (fieldConfig.FieldLengthASI > 255 && stringValue.IsNullOrEmpty())
                    {
                        cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.VarChar, fieldConfig.FieldLengthASI, null, ParameterDirection.Input, true));
                    }
                    else
                    {
                        cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.VarChar, fieldConfig.FieldLengthASI, stringValue.Left(fieldConfig.FieldLengthASI), ParameterDirection.Input, false));
                    }
                    break;
                case "Int":
                    // prepare parameter
                    var intValue = Math.Round(stringValue.ToType(0m), 0);
                    cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.Int, intValue, ParameterDirection.Input, false));
                    break;
                case "Number":
                    // prepare parameter
                    var numberValue = Math.Round(stringValue.ToType(0m), fieldConfig.DecimalPositionsASI);
                    // Precision is the configured field length, and scale the configured decimal count.
                    cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.Decimal, numberValue, ParameterDirection.Input, false, fieldConfig.FieldLengthASI.ToType((Byte) 0), fieldConfig.DecimalPositionsASI.ToType((Byte) 0)));
                    break;
                case "Money":
                    // prepare parameter
                    var moneyValue = Math.Round(stringValue.ToType(0m), 4);
                    cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.Money, moneyValue, ParameterDirection.Input, false));
                    break;
                case "Date":
                    // prepare parameter
                    var dateValue = stringValue.ToType<DateTime?>(null);
                    if(dateValue != null)
                        cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.Date, ((DateTime) dateValue).Date, ParameterDirection.Input, true));
                    else
                        cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.Date, null, ParameterDirection.Input, true));
                    break;
                case "Time":
                    // prepare parameter
                    var timeValue = stringValue.ToType<DateTime?>(null);
                    if (timeValue != null)
                        cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.Time, ((DateTime) timeValue).TimeOfDay, ParameterDirection.Input, true));
                    else
                        cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.Time, null, ParameterDirection.Input, true));
                    break;
                case "DateTime":
                    // prepare parameter
                    var dateTimeValue = stringValue.ToType<DateTime?>(null);
                    if (dateTimeValue != null)
                        cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.DateTime, (DateTime) dateTimeValue, ParameterDirection.Input, true));
                    else
                        cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.DateTime, null, ParameterDirection.Input, true));
                    break;
                case "CheckBox":
                    // Text that does not parse as a boolean becomes false.
                    var bitValue = stringValue.ToType(false);
                    cmd.Parameters.Add(MData.NewSqlParameter(paramName, SqlDbType.Bit, bitValue, ParameterDirection.Input, false));
                    break;
                default:
                    // Any other type name returns false, and the caller then writes "FIELD =
                    // FIELD".
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the SQL that writes the old and new value of each changed field to Name_Log.
        /// Labels are skipped because they hold pre-filled data that is not saved.
        /// </summary>
        /// <param name="sqlTable">relevant data table (e.g. Name_UDT)</param>
        /// <param name="sqlUpdateColumns">matching dictionary for the fields</param>
        /// <returns></returns>
        private string LogAnyChangedFields(string sqlTable, Dictionary<string, string> sqlUpdateColumns)
        {
            var sqlInsert = new StringBuilder();

            // start a counter of required lookup fields that are now set (of any type)
            sqlInsert.AppendLine("declare @requiredLookupNowPopulated int;");
            sqlInsert.AppendLine("set @requiredLookupNowPopulated = 0;");

            // skip the rest if we're not logging
            if (!EnableLogging) { return sqlInsert.ToString(); }

            var wvConfig = ConfigurationCache.GetPagePartConfig(PagePart);

            // fragment used by most sql statements, here to make this more readable
            var lookupSearch = string.Format(" from dbo.[{0}]\r\n where SEQN = @seqn\r\n and ",sqlTable);

            foreach (var kvp in sqlUpdateColumns)
            {
                var fieldName = kvp.Key;
                var parameterName = kvp.Value;
                // The description looks like "Name_UDT.CITY (42)", using the table, the column and
                // the row key.
                var logDescription = string.Format("{0}.{1} ({2})", sqlTable, fieldName, SourceTableKey);

                var ctrl = FindControl(fieldName);
                if (ctrl == null) { continue; }

                var type = ctrl.GetType().ToString();
                // Labels and missing controls are skipped exactly as in UpdateAnyChangedFields, so
                // the log covers the same columns as the update.
                if (type == "System.Web.UI.WebControls.Label") { continue; } // nothing to log under pre-filled data

                var fieldConfig = wvConfig.DisplayFields[wvConfig.UniqueFields[fieldName]];

                switch (type)
                {
                    case "System.Web.UI.WebControls.TextBox":
                        // expected types, Char
                        sqlInsert.Append("insert dbo.Name_Log (DATE_TIME, LOG_TYPE, SUB_TYPE, USER_ID, ID, LOG_TEXT)\r\n select getdate(), 'CHANGE', 'CHANGE', @byUser, ID, ");
                        // Old and new values are converted to varchar(100), with null shown as
                        // 'null', so the log reads for example "... : Springfield -> Shelbyville".
                        sqlInsert.AppendLineFormat("'{0}: ' + isnull(convert(varchar(100), {1}), 'null') + ' -> ' + isnull(convert(varchar(100), {2}), 'null')",
                                                   logDescription, fieldName, parameterName);
                        sqlInsert.Append(lookupSearch);
                        sqlInsert.AppendLineFormat("({0} != {1} or ({0} is null and {1} is not null) or ({0} is not null and {1} is null));", fieldName, parameterName);
                        break;
                    case "System.Web.UI.WebControls.DropDownList":
                        // expected types, Char
                        sqlInsert.Append("insert dbo.Name_Log (DATE_TIME, LOG_TYPE, SUB_TYPE, USER_ID, ID, LOG_TEXT)\r\n select getdate(), 'CHANGE', 'CHANGE', @byUser, ID, ");
                        // The null checks let a change to or from null still write a log row, as
                        // for text boxes.
                        sqlInsert.AppendLineFormat("'{0}: ' + isnull(convert(varchar(100), {1}), 'null') + ' -> ' + isnull(convert(varchar(100), {2}), 'null')", logDescription, fieldName, parameterName);
                        sqlInsert.Append(lookupSearch);
                        sqlInsert.AppendLineFormat("({0} != {1} or ({0} is null and {1} is not null) or ({0} is not null and {1} is null));", fieldName, parameterName);

                        // The counter step applies only to required lookups that now have a value.
                        if (!fieldConfig.IsRequired || ((DropDownList) ctrl).SelectedValue.IsNullOrEmpty()) break;

                        //// if this is a required lookup, and the old value was null but the new value is assigned, increment a counter
                        sqlInsert.AppendLineFormat("select @requiredLookupNowPopulated = @requiredLookupNowPopulated + 1");
                        sqlInsert.Append(lookupSearch);
                        // Because this runs before the update, the counter goes up when the stored
                        // value is still null or empty, that is, when a required lookup goes from
                        // blank to set.
                        sqlInsert.AppendLineFormat("isnull({0}, '') = '';", fieldName);
                        break;
                    case "System.Web.UI.WebControls.CheckBox":
                        // expected types, Bit
                        sqlInsert.Append("insert dbo.Name_Log (DATE_TIME, LOG_TYPE, SUB_TYPE, USER_ID, ID, LOG_TEXT)\r\n select getdate(), 'CHANGE', 'CHANGE', @byUser, ID, ");
                        sqlInsert.AppendLineFormat("'{0}: '  + convert(char(1), {1})  + ' -> ' + convert(char(1), {2})", logDescription, fieldName, parameterName);
                        sqlInsert.Append(lookupSearch);
                        // Checkbox values are shown as 0 or 1 and compared directly.
                        sqlInsert.AppendLineFormat("{0} != {1};", fieldName, parameterName);
                        break;
                    case "Telerik.Web.UI.RadNumericTextBox":
                    // Numeric and upload controls share one statement that converts both values to
                    // varchar(30).
                    case "Telerik.Web.UI.RadAsyncUpload":
                        // expected types, Int
                        sqlInsert.Append("insert dbo.Name_Log (DATE_TIME, LOG_TYPE, SUB_TYPE, USER_ID, ID, LOG_TEXT)\r\n select getdate(), 'CHANGE', 'CHANGE', @byUser, ID, ");
                        sqlInsert.AppendLineFormat("'{0}: '  + convert(varchar(30), {1})  + ' -> ' + convert(varchar(30), {2})", logDescription, fieldName, parameterName);
                        sqlInsert.Append(lookupSearch);
                        sqlInsert.AppendLineFormat("{0} != {1};", fieldName, parameterName);
                        break;
                    case "Telerik.Web.UI.RadDatePicker":
                        // expected types, Date
                        sqlInsert.Append("insert dbo.Name_Log (DATE_TIME, LOG_TYPE, SUB_TYPE, USER_ID, ID, LOG_TEXT)\r\n select getdate(), 'CHANGE', 'CHANGE', @byUser, ID, ");
                        sqlInsert.AppendLineFormat("'{0}: '  + isnull(convert(varchar(30), {1}), 'null')  + ' -> ' + isnull(convert(varchar(30), {2}), 'null')", logDescription, fieldName, parameterName);
                        sqlInsert.Append(lookupSearch);
                        // Dates are compared as dates, so a difference only in the time part
                        // writes no log row.
                        sqlInsert.AppendLineFormat("(convert(date, {0}) != convert(date, {1}) or ({0} is null and {1} is not null) or ({0} is not null and {1} is null));", fieldName, parameterName);
                        break;
                    case "Telerik.Web.UI.RadTimePicker":
                        // expected types, Time
                        sqlInsert.Append("insert dbo.Name_Log (DATE_TIME, LOG_TYPE, SUB_TYPE, USER_ID, ID, LOG_TEXT)\r\n select getdate(), 'CHANGE', 'CHANGE', @byUser, ID, ");
                        sqlInsert.AppendLineFormat("'{0}: '  + isnull(convert(varchar(30), {1}), 'null')  + ' -> ' + isnull(convert(varchar(30), {2}), 'null')", logDescription, fieldName, parameterName);
                        sqlInsert.Append(lookupSearch);
                        // Times are compared as times.
                        sqlInsert.AppendLineFormat("(convert(time, {0}) != convert(time, {1}) or ({0} is null and {1} is not null) or ({0} is not null and {1} is null));", fieldName, parameterName);
                        break;
                    case "Telerik.Web.UI.RadDateTimePicker":
                        // expected types, DateTime
                        sqlInsert.Append("insert dbo.Name_Log (DATE_TIME, LOG_TYPE, SUB_TYPE, USER_ID, ID, LOG_TEXT)\r\n select getdate(), 'CHANGE', 'CHANGE', @byUser, ID, ");
                        sqlInsert.AppendLineFormat("'{0}: '  + isnull(convert(varchar(30), {1}), 'null')  + ' -> ' + isnull(convert(varchar(30), {2}), 'null')", logDescription, fieldName, parameterName);
                        sqlInsert.Append(lookupSearch);
                        // Date-times are compared in full.
                        sqlInsert.AppendLineFormat("({0} != {1} or ({0} is null and {1} is not null) or ({0} is not null and {1} is null));", fieldName, parameterName);
                        break;
                    case "System.Web.UI.WebControls.ListBox":
                        // expected types, Key[10]
                        sqlInsert.Append("insert dbo.Name_Log (DATE_TIME, LOG_TYPE, SUB_TYPE, USER_ID, ID, LOG_TEXT)\r\n select getdate(), 'CHANGE', 'CHANGE', @byUser, ID, ");
                        sqlInsert.AppendLineFormat("'{0}: ' + convert(varchar(100), {1}) + ' -> ' + convert(varchar(100), {2})", logDescription, fieldName, parameterName);
                        sqlInsert.Append(lookupSearch);
                        // List boxes compare the combined selection string with the stored value.
                        sqlInsert.AppendLineFormat("{0} != {1};", fieldName, parameterName);

                        // The counter rule for required lookups is the same as for drop-down
                        // lists.
                        if (!fieldConfig.IsRequired || ((ListBox) ctrl).SelectedValue.IsNullOrEmpty()) break;

                        //// if this is a required lookup, and the old value was null but the new value is assigned, increment a counter
                        sqlInsert.AppendLineFormat("select @requiredLookupNowPopulated = @requiredLookupNowPopulated + 1");
                        sqlInsert.Append(lookupSearch);
                        sqlInsert.AppendLineFormat("isnull({0}, '') = '';", fieldName);
                        break;
                    default:
                        // An unrecognized control type is logged, and a SQL comment marks the
                        // column in the batch.
                        Log.WriteLog(LogLevel.Error, "Unrecognized control type in LogAnyChangedFields: {0} for field {1}", type, kvp);
                        sqlInsert.AppendLineFormat("-- Could not log field {0} from control type {1}", kvp, ctrl.GetType());
                        break;
                }
                sqlInsert.AppendLine();
            }
            return sqlInsert.ToString();
        }

        /// <summary>
        /// Adds the required and range validators for an editable field.
        /// </summary>
        /// <param name="fieldConfig">field configuration</param>
        /// <param name="tCell">container</param>
        /// <param name="fieldValueObject">current value of this field</param>
        private void AddValidators(FieldConfig fieldConfig, Panel tCell, object fieldValueObject)
        {
            // The required check is added first and the range check second. Both use Display None,
            // so their messages appear only in the summary.
            NewRequiredValidator(fieldConfig, tCell, fieldValueObject);

            NewRangeValidator(fieldConfig, tCell);
        }

        /// <summary>
        /// Adds a required validator of the kind that suits the field type.
        /// </summary>
        /// <param name="fieldConfig">field configuration</param>
        /// <param name="tCell">container</param>
        /// <param name="fieldValueObject">current value of this field</param>
        private void NewRequiredValidator(FieldConfig fieldConfig, Control tCell, object fieldValueObject)
        {
            // only add if required
            if (!fieldConfig.IsRequired) { return; }

            // This stays false for every field type except uploads.
            var hasPreExistingAttachment = false;
            RequiredFieldValidator validator;
            switch (fieldConfig.FieldType)
            {
                case FieldType.Upload:
                    // An upload field already has an attachment when its stored key is greater
                    // than 0.
                    hasPreExistingAttachment = fieldValueObject.ToType(0) > 0;
                    // This validator just requires that there is 1 attachment
                    validator = new FileUploadValidator();
                    break;

                case FieldType.Number:
                case FieldType.Int:
                case FieldType.Money:
                    // With InitialValue "0", an entry of 0 counts as empty, so a required number
                    // field holding 0 fails.
                    validator = new NumberValidator {InitialValue = "0"};
                    break;

                case FieldType.Checkbox:
                    validator = new CheckBoxValidator();
                    break;

                default:
                    // For other types, an empty value fails the check.
                    validator = new RequiredFieldValidator {InitialValue = ""};
                    break;
            }

            // Validator IDs follow "rfv_<field>", so each field can have only one required
            // validator.
            validator.ID = "rfv_" + fieldConfig.FieldName;
            validator.ControlToValidate = fieldConfig.FieldName;
            validator.Display = ValidatorDisplay.None;
            validator.ValidationGroup = PagePart;
            validator.ErrorMessage = string.Format("\"{0}\" is required.", fieldConfig.Prompt);

            // If we are validating an upload field with a pre-existing upload, then don't add this validator
            if (!fieldConfig.IsUpload || (fieldConfig.IsUpload && !hasPreExistingAttachment))
            {
                tCell.Controls.Add(validator);
            }
            
            // HasValidator is set even when the upload validator was not added.
            fieldConfig.HasValidator = true;
        }

        private void NewRangeValidator(FieldConfig fieldConfig, Control tCell)
        {
            // upload fields get no range
            if (fieldConfig.IsUpload)
            {
                // Uploads get no range check but are still marked as validated.
                fieldConfig.HasValidator = true;
                return;
            }

            // Invariant values let the minimum and maximum strings below parse the same way
            // whatever the page culture.
            var validator = new RangeValidator
                                {
                                    ID = "rv_" + fieldConfig.FieldName,
                                    ControlToValidate = fieldConfig.FieldName,
                                    Display = ValidatorDisplay.None,
                                    ValidationGroup = PagePart,
                                    CultureInvariantValues = true
                                };

            switch (fieldConfig.FieldTypeASI)
            {
                case "Int":
                    // Integer bounds come from MinNumeric and MaxNumeric, and the message shows
                    // the same numbers.
                    validator.Type = ValidationDataType.Integer;
                    validator.MinimumValue = fieldConfig.MinNumeric.ToString(CultureInfo.InvariantCulture);
                    validator.MaximumValue = fieldConfig.MaxNumeric.ToString(CultureInfo.InvariantCulture);
                    validator.ErrorMessage = string.Format("\"{0}\" must be between {1} and {2}.", fieldConfig.Prompt, fieldConfig.MinNumeric,
                                                           fieldConfig.MaxNumeric);
                    break;
                case "Money":
                    validator.Type = ValidationDataType.Double;
                    // Money and Number bounds are checked as configured, the same limits the
                    // message shows.
                    validator.MinimumValue = fieldConfig.MinNumeric.ToString(CultureInfo.InvariantCulture);
                    validator.MaximumValue = fieldConfig.MaxNumeric.ToString(CultureInfo.InvariantCulture);
                    validator.ErrorMessage = string.Format("\"{0}\" must be between {1} and {2}.", fieldConfig.Prompt, fieldConfig.MinNumeric,
                                                           fieldConfig.MaxNumeric);
                    break;
                case "Number":
                    validator.Type = ValidationDataType.Double;
                    validator.MinimumValue = fieldConfig.MinNumeric.ToString(CultureInfo.InvariantCulture);
                    validator.MaximumValue = fieldConfig.MaxNumeric.ToString(CultureInfo.InvariantCulture);
                    validator.ErrorMessage = string.Format("\"{0}\" must be between {1} and {2}.", fieldConfig.Prompt, fieldConfig.MinNumeric,
                                                           fieldConfig.MaxNumeric);
                    break;
                case "Date":
                    validator.Type = ValidationDataType.Date;
                    // Date bounds use a year-first format, for example 2020-01-31.
                    validator.MinimumValue = fieldConfig.MinDate.ToString("yyyy-MM-dd");
                    validator.MaximumValue = fieldConfig.MaxDate.ToString("yyyy-MM-dd");
                    validator.ErrorMessage = string.Format("\"{0}\" must be between {1:d} and {2:d}.", fieldConfig.Prompt, fieldConfig.MinDate,
                                                           fieldConfig.MaxDate);
                    break;
                case "DateTime":
                    // Date-times are compared as strings, with bounds in a fixed-width year-first
                    // form such as 2020-01-31-08-05-00.
                    validator.Type = ValidationDataType.String;
                    validator.MinimumValue = fieldConfig.MinDate.ToString("yyyy-MM-dd-HH-mm-ss");
                    validator.MaximumValue = fieldConfig.MaxDate.ToString("yyyy-MM-dd-HH-mm-ss");
                    validator.ErrorMessage = string.Format("\"{0}\" must be between {1:g} and {2:g}.", fieldConfig.Prompt, fieldConfig.MinDate,
                                                           fieldConfig.MaxDate);
                    break;
                default:
                    // Other types get no range validator, and HasValidator is left as it was.
                    return;
            }
            tCell.Controls.Add(validator);
            fieldConfig.HasValidator = true;
        }

        private void AddFindIdForm(FieldConfig fieldConfig, Control tCell)
        {
            // The pane ID "<field>_wvSuiteLookupPane" is what IdLookupClick and HideFindIdForm
            // look up. Every control in the pane is named "<field>_wvSuite..." so
            // FieldNameFromSearchId can recover the field.
            var panel = new Panel
                            {
                                // add class from foundation or similar css frameworks if needed
                                CssClass = "wvExpFindId",
                                ID = fieldConfig.FieldName + "_wvSuiteLookupPane"
                            };

            var header = new Label
                             {
                                 Text = fieldConfig.Prompt,
                                 // add class from foundation or similar css frameworks if needed
                                 CssClass = "wvExpFindIdTitle"
                             };
            panel.Controls.Add(header);

            // each lookup searches the documents of one IQA folder
            var folder = IQA.ChooseSearchFolder(fieldConfig.ValidationTable);
            // The folder is kept per field so SearchTypesSelectedIndexChanged can list the same
            // documents on postback.
            ViewState["IQAFolder_" + fieldConfig.FieldName] = folder;

            // add the search type and all its sheets (may be none)
            // and have it repopulate the Results box on change or entering parameters
            var searchTypes = ImisObjects.AddSearchOptionsAndParameters(fieldConfig, folder, panel, SheetParametersChanged);
            searchTypes.SelectedIndexChanged += SearchTypesSelectedIndexChanged;

            // Search results are listed here. Each item's value is the ID that PopOkClick copies
            // into the field.
            var results = new ListBox
                              {
                                  ID = fieldConfig.FieldName + "_wvSuiteSearchResults",
                                  EnableViewState = true,
                                  Enabled = true,
                                  Width = Unit.Percentage(99.0)
                              };
            panel.Controls.Add(results);
            var popOk = new Button
                            {
                                Text = @"  Ok  ",
                                ID = fieldConfig.FieldName + "_wvSuitePopUpOk",
                                // add class from foundation or similar css frameworks if needed
                                CssClass = "TextButton"
                            };
            popOk.Click += PopOkClick;
            panel.Controls.Add(popOk);
            var popCancel = new Button
                                {
                                    Text = "Cancel",
                                    ID = fieldConfig.FieldName + "_wvSuitePopCancel",
                                    CssClass = "TextButton"
                                };
            popCancel.Click += PopCancelClick;
            panel.Controls.Add(popCancel);
            // The pane is built hidden. Only IdLookupClick shows it.
            panel.Visible = false;

            tCell.Controls.Add(panel);
        }

        private static string FieldNameFromSearchId(string ctrlId)
        {
            // Everything before "_wvSuite" is returned, so "CITY_wvSuitePopUpOk" gives "CITY". An
            // ID that starts with "_wvSuite" gives an empty string.
            var indexOfIdPart = ctrlId.IndexOf("_wvSuite", StringComparison.Ordinal);
            return indexOfIdPart == 0 ? "" : ctrlId.Substring(0, indexOfIdPart);
        }

        private static string FieldNameFromParameterSheetId(string ctrlId)
        {
            // Everything before the first "__" is returned, so "CITY__Sheet0" gives "CITY".
            var indexOfIdPart = ctrlId.IndexOf("__", StringComparison.Ordinal);
            return indexOfIdPart == 0 ? "" : ctrlId.Substring(0, indexOfIdPart);
        }

        private void SheetParametersChanged(object sender, ParameterSheetChangedEventArgs e)
        {
            //// extract the fieldname from the sheet id
            var fieldName = FieldNameFromParameterSheetId(((ParameterSheet2) sender).ID);
            var lbox = (ListBox) FindControl(fieldName + "_wvSuiteSearchResults");

            // The query runs once every parameter is ready, or straight away when the sheet has no
            // parameters.
            if (e.Query.ParameterCollection.Ready == CommonParameterCollection.ReadyStatus.Ready
                || e.Query.ParameterCollection.Count == 0)
            {
                // This is the document key saved by SearchTypesSelectedIndexChanged, so a search
                // type must have been selected before results can load.
                var lqdocKey = new Guid(ViewState["IQADocKey"].ToString());
                
                try
                {
                    var dparams = GetSheetFilterParams(fieldName);
                    using (var dt = IQA.GetTableData(lqdocKey, dparams).ToTable()) 
                    {
                        // Earlier results are cleared before the new rows are added.
                        lbox.Items.Clear();
                        foreach (DataRow dr in dt.Rows)
                        {
                            var sbDisplay = new StringBuilder();
                            var lboxKey = "";

                            foreach (var col in dr.Table.Columns)
                            {
                                var colName = col.ToString();
                                // Columns whose names contain lowercase "key" are left out of the
                                // display. This check is case-sensitive.
                                if (colName.Contains("key")) { continue; }

                                if (colName.ToUpper().Contains("IMIS"))
                                {
                                    lboxKey = dr[colName].ToString();
                                    // A column whose name contains "IMIS", in any case, supplies
                                    // the item value and is moved to the front of the text.
                                    // Columns ImisId=101 and City=Springfield give the text "101 -
                                    // Springfield    " and the value "101", whatever the column
                                    // order.
                                    sbDisplay.Insert(0, lboxKey + " - ");
                                }
                                else if (dr[colName] != DBNull.Value && !string.IsNullOrEmpty(dr[colName].ToString().Trim()))
                                {
                                    // Null and blank values are left out of the display text.
                                    sbDisplay.Append(dr[colName] + @"    ");
                                }
                            }
                            var lboxItem = new ListItem(sbDisplay.ToString(), lboxKey);
                            lbox.Items.Add(lboxItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed query is logged and leaves the list cleared or partly filled.
                    Log.WriteLog(LogLevel.Error, "Exception in wvMultiInstance_Expanded.DisplayPage.SheetParametersChanged: {0}; Full exception:{2}{1}",
                                 ex.Message, ex.ToString(), Environment.NewLine);
                }
            }
            else
            {
                Log.WriteLog(LogLevel.Info, "Parameter Sheet not ready: {0}", e.Query.ParameterCollection.Count);
            }
        }

        /// <summary>
        /// Find ID starts the process by displaying the appropriate Parameter sheet
        /// </summary>
        private void IdLookupClick(object sender, EventArgs e)
        {
            // license checking
            if (!_isLicensed)
            {
                Log.WriteLog(LogLevel.Error, "{0} license check failed (IdLookupClick)", CommonClass.ProductKeyword);
                return;
            }

            // editmode - stop here!
            if (IsContentDesignMode) { return; }

            // The clicked control's ID starts with the field name, which is used to find the pane
            // and combo for that field.
            var sourceFieldName = FieldNameFromSearchId(((ImageButton) sender).ID);

            //// we should be able to assume that for a fieldName F, the id will be F_wvSuiteLookupPane
            var findIdPanel = (Panel) FindControl(sourceFieldName + "_wvSuiteLookupPane");
            findIdPanel.Visible = true;
            findIdPanel.Enabled = true;

            var searchTypes = (RadComboBox) FindControl(sourceFieldName + "_wvSuiteSearchTypes");
            searchTypes.Enabled = true;

            //// this sets the viewstate and sheets for the selected search
            SearchTypesSelectedIndexChanged(searchTypes, null);
            searchTypes.Focus();
        }

        /// <summary>
        /// set up the lookup values
        /// </summary>
        private void SearchTypesSelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            var searchTypes = (RadComboBox) sender;
            var sourceFieldName = FieldNameFromSearchId(searchTypes.ID);

            //// initial setting or the empty row - we need it so we don't keep hitting postback
            if (searchTypes.SelectedValue.IsNullOrEmpty()) { return; }

            var docKeyString = searchTypes.SelectedValue; // documentKey is stored in the value (used to call parameters)

            //// Get LQDoc key from the selected value
            var lqdocKey = new Guid(docKeyString);
            // The key is stored once for the whole part, not per field, so the last selection is
            // the one the results use.
            ViewState["IQADocKey"] = lqdocKey;
            Log.WriteLog(LogLevel.Debug, "Selected Query: {0}", docKeyString);

            //// be smart about errors
            var iqaError = IQA.VerifyQuery(lqdocKey);
            // When the query fails verification, the sheets are left as they were and the error is
            // logged.
            if (!iqaError.IsNullOrEmpty())
            {
                Log.WriteLog(LogLevel.Error, "Error Verifying Query: {0}", iqaError);
                return;
            }

            // Make the corresponding sheet visible or not
            var ctr = 0;
            // Sheet n is matched to combo index n by position in the folder's document list. Only
            // the selected document's sheet is shown and enabled.
            var filteredDocs = ImisObjects.DocumentsInFolder(ViewState["IQAFolder_" + sourceFieldName].ToString());
            foreach (Document document in filteredDocs)
            {
                var parameterId = string.Format("{0}__Sheet{1}", sourceFieldName, ctr);

                //// some documents probably don't have parameters - if they don't, we skip them
                var parameterSheet = (ParameterSheet2) FindControl(parameterId);
                if (parameterSheet != null)
                {
                    if (searchTypes.SelectedIndex == ctr)
                    {
                        parameterSheet.Enabled = true;
                        parameterSheet.Visible = true;
                    }
                    else
                    {
                        parameterSheet.Enabled = false;
                        parameterSheet.Visible = false;
                    }
                }
                else
                {
                    // A document without a sheet is only logged, and the counter still advances so
                    // later positions stay aligned.
                    Log.WriteLog(LogLevel.Info, "couldn't find ParameterSheet {0} for document {1}", parameterId, document.Name);
                }
                ctr++;
            }
        }

        private void PopOkClick(object sender, EventArgs e)
        {
            var sourceFieldName = FieldNameFromSearchId(((Button) sender).ID);

            var display = (Label) FindControl(sourceFieldName + "_wvSuiteDisplay");
            var sourceBox = (TextBox) FindControl(sourceFieldName);
            var searchResults = (ListBox) FindControl(sourceFieldName + "_wvSuiteSearchResults");
            // The selected result's value replaces the field's text. With no selection, the field
            // is cleared.
            sourceBox.Text = searchResults.SelectedValue;

            if (!sourceBox.Text.IsNullOrEmpty())
            {
                // The display label shows the encoded record name for the chosen ID. It is left
                // unchanged when the selection is empty.
                display.Text = AntiXssEncoder.HtmlEncode(ContactDetails.GetContact(sourceBox.Text).RecordName, true);
            }
            HideFindIdForm(sourceFieldName);
        }

        private void PopCancelClick(object sender, EventArgs e)
        {
            var closeButton = (Button) sender;
            HideFindIdForm(FieldNameFromSearchId(closeButton.ID));
        }

        private void HideFindIdForm(string fieldName)
        {
            var findIdPanel = (Panel) FindControl(fieldName + "_wvSuiteLookupPane");
            findIdPanel.Visible = false;
            findIdPanel.Enabled = false;
            // Focus goes back to the field's "<field>_wvSuiteIDLookup" control after the pane
            // closes.
            FindControl(fieldName + "_wvSuiteIDLookup").Focus();
        }

        private string[] GetSheetFilterParams(string fieldName)
        {
            var parameterId = fieldName + "_wvSuiteSearchTypes";
            var searchTypes = (RadComboBox) FindControl(parameterId);
            // The sheet is chosen by the combo's selected index, using the same position rule as
            // SearchTypesSelectedIndexChanged.
            var sheetId = string.Format("{0}__Sheet{1}", fieldName, searchTypes.SelectedIndex);
            var sheet = (ParameterSheet2) FindControl(sheetId);
            if (sheet != null)
            {
                var dparams = new string[sheet.Parameters.Count];
                for (var i = 0; i < sheet.Parameters.Count; i++)
                {
                    // Values are returned in the sheet's parameter order.
                    dparams[i] = sheet.Parameters[i].Value;
                }
                return dparams;
            }
            Log.WriteLog(LogLevel.Error, "Error retrieving parameters for Find ID field {0}", fieldName);
            // A missing sheet is logged and gives an empty array, so the query runs with no
            // parameters.
            return new string[]{};
        }

        private static string[] GetUploadAttachmentData(int activityKey, string activityType)
        {
            var r = new string[2]; // initialize - never return a null 
            try
            {
                var parameters = new[]
                {
                    MData.NewSqlParameter("@seqn", SqlDbType.Int, activityKey, ParameterDirection.Input, false),
                    MData.NewSqlParameter("@ActivityType", SqlDbType.VarChar, 10, activityType, ParameterDirection.Input, false)
                };

                using (var table = MData.ReadQuery("select UF_2, UF_3 from dbo.Activity where SEQN = @seqn and ACTIVITY_TYPE = @ActivityType;", CommandType.Text, parameters))
                {
                    // When no activity row matches both the key and the type, the method returns
                    // null.
                    if (table.Rows.Count <= 0) { return null; }

                    var foundRow = table.Rows[0];
                    // On success the array holds UF_3 first and UF_2 second, each converted with a
                    // limit of 255. A query error is logged and the array of two null entries is
                    // returned.
                    r[0] = foundRow.ColumnToType("UF_3", "", 255); // identifier is the UF_3 (current document name)
                    r[1] = foundRow.ColumnToType("UF_2", "", 255); // legacy name is the UF_2 (original document name)
                    return r;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, "GetUploadAttachmentData-Error Retrieving Upload Attachment Data: {0}", e.Message);
            }
            return r;
        }

        private static string PhysicalPath()
        {
            // The configured upload path is trimmed and given a trailing backslash if it lacks
            // one, so "D:\Uploads" becomes "D:\Uploads\".
            return IMIS.GetSystemConfig("IXREMEX.wvFileUpload.UploadPath", true).Trim() + (IMIS.GetSystemConfig("IXREMEX.wvFileUpload.UploadPath", true).Trim().EndsWith(@"\", StringComparison.Ordinal) ? "" : @"\");
        }

        private static string VirtualPath()
        {
            // The virtual path gets a trailing slash in the same way, so "/uploads" becomes
            // "/uploads/".
            return IMIS.GetSystemConfig("IXREMEX.wvFileUpload.UploadVirtualPath", true).Trim() + (IMIS.GetSystemConfig("IXREMEX.wvFileUpload.UploadVirtualPath", true).Trim().EndsWith(@"/", StringComparison.Ordinal) ? "" : @"/");
        }
    }
}
