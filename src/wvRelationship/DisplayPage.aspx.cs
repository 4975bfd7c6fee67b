/*
 * Implements an editor for one relationship record between the selected contact and a target
 * contact. OnInit checks two licenses and builds one hidden parameter-sheet panel per published
 * query in the configured folder. On the first request, OnLoad fills the dropdowns and, when the
 * pagekey URL parameter is non-zero, loads that row. A lookup panel lets the user pick a query,
 * fill in its parameters and choose a result whose value becomes the target ID. Save and Delete
 * act on the row only when the selected contact is one of its two sides. State is shared through
 * ViewState (settings, SEQN, IQADocKey), and sheet panel n must line up with query n and with
 * dropdown index n.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Asi.Business;
using Asi.Business.Common;
using Asi.Web.UI.WebControls;
using McGladrey.Library;
using IXREMEX.wvSuite;
using IXREMEX.wvSuite.Models;

namespace IXREMEX.wvRelationship
{
    public class DisplayPage : iPartDisplayBase
    {
        /// <summary>
        /// Set in OnInit only after both license checks pass. Every action handler returns early
        /// when it is false. It is not kept in ViewState, so it is worked out again on each
        /// request.
        /// </summary>
        private bool _isLicensed;
        protected StyledLabel ConfigDisplay;
        protected Label lblLicenseError;
        /// <summary>
        /// Root container that is disabled as a whole when either license check fails.
        /// </summary>
        protected HtmlGenericControl wvRelContainer;
        /// <summary>
        /// Lookup popup. IdLookupClick shows it, and PopOkClick or PopCancelClick hides it again.
        /// </summary>
        protected Panel pnlLookup;
        protected RadComboBox ddlSearchTypes;
        /// <summary>
        /// Holds the SheetRow{n} panels that InitializeFormAndQueries rebuilds on every request.
        /// </summary>
        protected Panel pnlSearchParameters;
        protected Label lblResultsPrompt;
        /// <summary>
        /// Each item's text joins a result row's columns, and its value is the ID that
        /// FetchContactFromSearchResults copies into txtTargetId.
        /// </summary>
        protected ListBox lbSearchResults;
        protected Button btnPopOk;
        protected Button btnPopCancel;
        /// <summary>
        /// Disabled while the lookup panel is open so the form cannot be submitted alongside the
        /// search.
        /// </summary>
        protected Panel wvRelForm;
        protected Table RelationshipTable;
        protected TableRow rowTargetId;
        protected Label lblID;
        protected Label txtTargetIdName;
        protected ImageButton btnIdLookup;
        protected TableRow rowContactName;
        protected Label lblContactName;
        protected TextBox txtContactName;
        protected TableRow rowRelationship;
        protected Label lblRelationship;
        protected DropDownList ddlRelationships;
        protected TableRow rowReciprocal;
        protected Label lblReciprocal;
        protected DropDownList ddlReciprocal;
        protected TableRow rowRelTitle;
        protected Label lblRelTitle;
        protected DropDownList ddlRelTitle;
        protected TableRow rowFunctionalTitle;
        protected Label lblFunctionalTitle;
        protected DropDownList ddlFunctionalTitle;
        protected TableRow rowStatus;
        protected Label lblStatus;
        protected DropDownList ddlStatus;
        protected TableRow rowFromDate;
        protected Label lblFromDate;
        protected RadDatePicker txtFromDate;
        protected TableRow rowThruDate;
        protected Label lblThruDate;
        protected RadDatePicker txtThruDate;
        protected TableRow rowGroupCode;
        protected Label lblGroupCode;
        protected DropDownList ddlGroupCode;
        protected TableRow rowNote;
        protected Label lblNote;
        protected TextBox txtNote;
        protected Table RelationDates;
        protected Label lblDateAdded;
        protected Label txtDateAdded;
        protected Label lblLastUpdated;
        protected Label txtLastUpdated;
        protected Label lblBy;
        protected Label txtBy;
        protected Label lblMessage;
        protected Table ActionButtons;
        protected Button btnSave;
        protected Button btnCancel;
        protected Button btnDelete;
        protected HiddenField hdnHelper;
        protected HiddenField txtTargetId;
        protected Panel panHelper;

        /// <summary>
        /// Returns a CommonClass carrying this part's ContentItemKey.
        /// </summary>
        public override Asi.Business.ContentManagement.ContentItem CreateContentItem()
        {
            return new CommonClass { ContentItemKey = this.ContentItemKey };
        }

        /// <summary>
        /// Kept in ViewState, and empty when unset. After a save, cancel or delete, it is passed to
        /// Helper.BuildUrl to build the redirect target.
        /// </summary>
        public string ReturnURL
        {
            get { return (this.ViewState["ReturnURL"] as string) ?? String.Empty; }
            set { this.ViewState["ReturnURL"] = value; }
        }

        /// <summary>
        /// Passed to Helper.BuildUrl together with the selected contact ID on every redirect; false
        /// when unset.
        /// </summary>
        public bool IncludeIdOnUrl
        {
            get { return (this.ViewState["IncludeIdOnUrl"] as bool?) ?? false; }
            set { this.ViewState["IncludeIdOnUrl"] = value; }
        }

        /// <summary>
        /// When true, the contact-name row is shown and a free-text name can replace a target ID.
        /// The name is sent to the database only while this is true.
        /// </summary>
        public bool AllowOneSided
        {
            get { return (this.ViewState["AllowOneSided"] as bool?) ?? false; }
            set { this.ViewState["AllowOneSided"] = value; }
        }

        /// <summary>
        /// Passed through IQA.ChooseSearchFolder to resolve the folder whose queries feed the
        /// lookup.
        /// </summary>
        public string IQAFolder
        {
            get { return (this.ViewState["IQAFolder"] as string) ?? String.Empty; }
            set { this.ViewState["IQAFolder"] = value; }
        }

        /// <summary>
        /// Wired in InitializeFormAndQueries, so it fires on postbacks after the search type
        /// changes.
        /// </summary>
        void SearchTypesSelectedIndexChanged(object sender, EventArgs e)
        {
            ShowChosenSearch();
        }
        /// <summary>
        /// Shows only the sheet panel whose position matches the selected search type. The query
        /// list is fetched again with the same arguments InitializeFormAndQueries used, so index i
        /// here is the index that produced panel SheetRow{i}. Example: with three queries and
        /// SelectedIndex 1, SheetRow1 is shown and enabled, while SheetRow0 and SheetRow2 are
        /// hidden and disabled.
        /// </summary>
        private void ShowChosenSearch()
        {
            // With nothing selected, the panels keep their current state, which is hidden and
            // disabled as created.
            if (ddlSearchTypes.SelectedValue.IsNullOrEmpty())
            {
                return;
            }

            string folderName = IQA.ChooseSearchFolder(IQAFolder);

            Guid orgKey = Asi.Security.AppPrincipal.CurrentPrincipal.AppIdentity.OrganizationKey;
            // Only documents with type code IQD and published status are listed; this must match
            // the filter in InitializeFormAndQueries or the indexes drift apart.
            List<BusinessFilter> filters = new List<BusinessFilter>
            {
                new BusinessFilter("DocumentTypeCode", Asi.ComparisonType.EqualTo, "IQD"),
                new BusinessFilter("DocumentStatusCode", Asi.ComparisonType.EqualTo, DocumentStatus.Publish)
            };

            Document[] queries = DocumentController.DocumentsInFolder(folderName, orgKey, true,
                "Name", new Asi.Business.BusinessContainer(), filters.ToArray());

            // Walk through the list of queries, matching their order to the order of the list
            for (int i = 0; i < queries.Length; i++)
            {
                // A missing panel means InitializeFormAndQueries returned early or created fewer
                // panels than there are queries now; that query is logged and skipped.
                Panel sheetPanel = (Panel)this.FindControl(String.Format("SheetRow{0}", i));
                if (null == sheetPanel)
                {
                    Log.WriteLog(LogLevel.Info, "couldn't find panel for query {0}", ddlSearchTypes.SelectedValue);
                    continue;
                }
                // The panel is disabled as well as hidden whenever it is not the chosen one.
                if (ddlSearchTypes.SelectedIndex == i)
                {
                    sheetPanel.Enabled = true;
                    sheetPanel.Visible = true;
                }
                else
                {
                    sheetPanel.Enabled = false;
                    sheetPanel.Visible = false;
                }
            }
        }


        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

        /// <summary>
        /// Runs in the order base init, maintenance, helper setup, title, then the license checks.
        /// The parameter sheets are created here rather than in Load because dynamically added
        /// controls must exist early in the lifecycle to take part in view state and postback data
        /// loading.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Maintenance.CheckAndRun(Application);
            Helper.Init(Page);
            this.PartTitle = "Relationship Detail";

            // Product license check. On failure the whole container is disabled and the method
            // returns before any sheets are built, so the lookup has nothing to show.
            License license = new License(CommonClass.ProductKeyword);
            _isLicensed = license.VerifyLicense();
            if (!_isLicensed)
            {
                lblLicenseError.Text = license.UnlicensedMessage();
                lblLicenseError.Visible = true;
                Log.WriteLog(LogLevel.Error, "{0} license check failed", CommonClass.ProductKeyword);
                MWeb.DisableAllChildControls(wvRelContainer);
                return;
            }


            // Second check: the host license must include RELATION. _isLicensed is reset to false
            // here because the first check had set it true.
            if (!AccessControl.ImisLicenseContains("RELATION"))
            {
                _isLicensed = false;
                lblLicenseError.Text = "iMIS license validation failed." +
                                       "<br />wvRelationship requires the iMIS Relationships module.";
                lblLicenseError.Visible = true;
                Log.WriteLog(LogLevel.Error, "{0} license check failed", CommonClass.ProductKeyword);
                MWeb.DisableAllChildControls(wvRelContainer);
                return;
            }

            // In design mode no sheets are built; OnLoad shows the configuration summary instead.
            if (IsContentDesignMode)
            {
                return;
            }
            InitializeFormAndQueries();

        }

        /// <summary>
        /// Shows the part's settings only in content design mode and hides the label otherwise. It
        /// is called from OnLoad before the license gate, so it appears even when unlicensed.
        /// </summary>
        private void ShowConfigurationInfo()
        {
            if (!this.IsContentDesignMode)
            {
                this.ConfigDisplay.Visible = false;
                return;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Allow one-sided relationships: {0}<br/>", AllowOneSided);
            sb.AppendFormat("Folder for queries to find target ID: {0}<br/>", IQAFolder);
            sb.AppendFormat("Return URL: {0}<br/>", ReturnURL);
            sb.AppendFormat("Include ID on URL: {0}<br/>", IncludeIdOnUrl);

            // Version details from Helper are appended after the four settings.
            sb.Append(Helper.VersionInformation());

            this.ConfigDisplay.Text = sb.ToString();
            this.ConfigDisplay.Visible = true;


        }
        ///<summary>
        /// Walk the list of documents in the selected IQA folder.  Create a panel for
        /// each document containing a parameter sheet to capture user choices for filters.
        /// Record the order that the sheets are created so we  know what document corresponds
        /// with which sheet panel.
        ///</summary>
        private void InitializeFormAndQueries()
        {
            // Handlers added in code are not remembered between requests, so they are attached
            // again on every Init before any postback events are raised.
            ddlRelationships.SelectedIndexChanged += RelationshipsSelectedIndexChanged;

            ddlSearchTypes.SelectedIndexChanged += SearchTypesSelectedIndexChanged;

            Document folder = null;

            string folderName = IQA.ChooseSearchFolder(IQAFolder);

            // A failed lookup is logged and then handled the same way as a missing folder.
            try
            {
                folder = DocumentController.Document(folderName);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "Error requesting document {0}. Details:<br />{1}", folderName, ex.ToString());
            }
            if (null == folder)
            {
                Log.WriteLog(LogLevel.Error, "Document {0} does not exist or is not accessible.", folderName);
                return;
            }

            // Only a document with type code FOL is accepted; anything else stops here and leaves
            // no sheets.
            if (folder.DocumentTypeCode != "FOL")
            {
                Log.WriteLog(LogLevel.Error, "Document {0} is not a folder.", folderName);
                return;
            }

            //Clear any sheets left in pnlSearchParameters by an earlier PageInit
            pnlSearchParameters.Controls.Clear();

            //Cool trick to add a bunch of parameter sheets and have each one do something interesting.
            //Create a panel for each sheet so we can capture OnChanged events.  If the event came from the
            //selected query, use the filters, otherwise ignore them.
            int sheetCount = 0;

            Guid orgKey = Asi.Security.AppPrincipal.CurrentPrincipal.AppIdentity.OrganizationKey;
            List<BusinessFilter> filters = new List<BusinessFilter>
            {
                new BusinessFilter("DocumentTypeCode", Asi.ComparisonType.EqualTo, "IQD"),
                new BusinessFilter("DocumentStatusCode", Asi.ComparisonType.EqualTo, DocumentStatus.Publish )
            };

            Document[] queries = DocumentController.DocumentsInFolder(folderName, orgKey, true, "Name", new Asi.Business.BusinessContainer(), filters.ToArray());

            foreach (var document in queries)
            {
                // Every panel starts hidden and disabled; ShowChosenSearch reveals at most one.
                var sheetPanel = new Panel
                {
                    ID = String.Format("SheetRow{0}", sheetCount),
                    CssClass = "ParameterSheet",
                    Visible = false,
                    Enabled = false
                };

                // The ID Sheet{n} is what GetSheetFilterParams looks up by dropdown index.
                var sheet = new ParameterSheet2
                {
                    ID = String.Format("Sheet{0}", sheetCount),
                    Query = Asi.QueryBuilder.Query.NewQuery(document)
                };

                // All sheets share one handler. It ignores which sheet raised the event and reads
                // parameters from the sheet that matches the current dropdown selection.
                sheet.ParametersChanged += SheetParametersChanged;
                sheetPanel.Controls.Add(sheet);
                pnlSearchParameters.Controls.Add(sheetPanel);

                sheetCount++;
            }
        }


        /// <summary>
        /// Runs the selected query and fills lbSearchResults once its parameters are complete or it
        /// has none. The query key comes from ViewState["IQADocKey"], which RefreshForm stores at
        /// the end of every OnLoad.
        /// </summary>
        void SheetParametersChanged(object sender, ParameterSheetChangedEventArgs e)
        {
            // Ready means the parameter collection reports itself ready; a query with zero
            // parameters is run without waiting.
            if (e.Query.ParameterCollection.Ready == Asi.Parameters.CommonParameterCollection.ReadyStatus.Ready ||
                    e.Query.ParameterCollection.Count == 0)
            {
                Guid iqaDocKey = new Guid(ViewState["IQADocKey"].ToString());

                try
                {
                    // Ignoring any sheets other than the one we care about, these are the parameters we want to pass to the query
                    string[] parameters = GetSheetFilterParams();

                    //This is the query data we're interested in.
                    using (DataTable dt = IQA.GetTableData(iqaDocKey, parameters).ToTable())
                    {
                        // Results replace the list rather than adding to it.
                        lbSearchResults.Items.Clear();
                        foreach (DataRow row in dt.Rows)
                        {
                            //Build a string from all the data we got back
                            StringBuilder searchResult = new StringBuilder();
                            //Store our header
                            string workingSectionHeader = "";

                            foreach (DataColumn dc in row.Table.Columns)
                            {
                                //Get the column name
                                string key = dc.ToString();
                                //No nothing with these
                                if (row[key] == DBNull.Value || key.Contains("key")) continue;
                                // A column whose upper-cased name contains IMIS is moved to the
                                // front of the text and becomes the item value. Example: columns
                                // iMISId=101, FullName=Ann Lee, City=Ames produce text "101 - Ann
                                // Lee    Ames    " with value "101". If several columns match,
                                // each is prepended and the last one becomes the value.
                                if (key.ToUpper().Contains("IMIS"))
                                {
                                    //Save the value as our header and put it in the result string.
                                    workingSectionHeader = row[key].ToString();
                                    searchResult.Insert(0, workingSectionHeader + " - ");
                                }
                                else if (!row[key].ToString().IsNullOrEmpty())
                                {
                                    //Just write what we found to the string
                                    searchResult.Append(row[key] + "    ");
                                }
                            }

                            //Create our list item
                            ListItem item = new ListItem(searchResult.ToString(), workingSectionHeader);
                            lbSearchResults.Items.Add(item);
                        }
                    }



                }
                catch (Exception ex)
                {
                    Log.WriteLog(LogLevel.Error
                        , "Exception in wvRelationship.DisplayPage.sheet_ParametersChanged{2}Details: {0}; Full exception:{2}{1}"
                        , ex.Message
                        , ex.ToString()
                        , Environment.NewLine);
                    return;
                }
            }
            else
            {
                // Logs only the parameter count; the list is left unchanged.
                Log.WriteLog(LogLevel.Info, "Parameter Sheet not ready: {0}", e.Query.ParameterCollection.Count);
            }
        }

        /// <summary>
        /// Runs in this order: EnsureChildControls, the configuration display, the license gate,
        /// then one-time setup on the first request, and RefreshForm on every licensed request.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
            ShowConfigurationInfo();

            if (!_isLicensed)
            {
                return;
            }

            // Setup runs only on the first request. On postbacks the controls restore their own
            // values from view state.
            if (!IsPostBack)
            {
                // Double check to make sure that there isn't a login error for this page
                ddlRelationships.Items.Clear();

                bool allowPage = true;
                // Without a logged-in ID, a message is shown and setup is skipped, but SEQN is
                // still stored below.
                if (IMIS.GetLoggedInID().IsNullOrEmpty())
                {
                    // no login here
                    lblMessage.Visible = true;
                    lblMessage.Text = "You have to login to access this page!";
                    allowPage = false;
                }
                // A missing or non-numeric pagekey becomes 0, which means a new relationship.
                int seqn = Transform.ToType(MWeb.GetUrlParam(Request, "pagekey", "0"), 0);
                if(seqn == 0)
                {
                    Log.WriteLog(LogLevel.Info, "wvRelationship: pagekey missing or not an int" );
                }
                // Kept for SaveChanges and DeleteRelationship, which run on later postbacks
                // without the URL parameter.
                ViewState["SEQN"] = seqn;
                if (allowPage)
                {
                    // Types must be loaded before LoadFromExisting or AdjustVisibleFields select
                    // values in these lists.
                    LoadRelationshipTypes();
                    // The client-side confirm returns false when the user declines, which stops
                    // the postback.
                    btnCancel.Attributes.Add("onclick", "return confirm('All changes will be lost.  Are you sure you want to Cancel?')");
                    btnDelete.Attributes.Add("onclick", "return confirm('Are you sure you want to DELETE this Relationship?')");

                    // For a new record the name row is shown up front; LoadFromExisting may hide
                    // it again for a two-sided row.
                    if (AllowOneSided)
                    {
                        rowContactName.Visible = true;
                    }

                    MWeb.PopulateLookup(ddlRelTitle, "TITLE", true);
                    MWeb.PopulateLookup(ddlFunctionalTitle, "FUNC_TITLE", true);
                    MWeb.PopulateLookup(ddlStatus, "MEMBER_STATUS", false);
                    MWeb.PopulateLookup(ddlGroupCode, "GROUP_CODE", true);

                    //Default status is "Active" if that code is present
                    for (int i = 0; i < ddlStatus.Items.Count; i++)
                    {
                        string statusCode = ddlStatus.Items[i].Value;
                        if (statusCode.IsNullOrEmpty()) continue;
                        if (statusCode[0] == 'A')
                        {
                            ddlStatus.SelectedIndex = i;
                            break;
                        }
                    }


                    // Loading happens after the defaults, so stored values override them.
                    if (seqn != 0)
                    {

                        LoadFromExisting(seqn);
                    }
                    else
                    {
                        // A new record starts with empty selections everywhere except status,
                        // which keeps the default chosen above.
                        MWeb.SetComboToValue(ddlRelationships, "");
                        MWeb.SetComboToValue(ddlReciprocal, "");
                        MWeb.SetComboToValue(ddlFunctionalTitle, "");
                        MWeb.SetComboToValue(ddlGroupCode, "");
                        MWeb.SetComboToValue(ddlRelTitle, "");
                    }

                    // The search dropdown is filled from the same folder as the sheets.
                    // ShowChosenSearch then reveals the panel for whatever item ends up selected,
                    // if any.
                    string folderName = IQA.ChooseSearchFolder(IQAFolder);
                    ddlSearchTypes.Items.Clear();
                    ddlSearchTypes.Items.AddRange(ComboBoxItems(IQA.QueriesInFolder(folderName)));
                    ShowChosenSearch();
                }
            }
            // Stores the current query key for SheetParametersChanged and verifies it on every
            // licensed request, postbacks included.
            RefreshForm();
        }

        /// <summary>
        /// Turns a key-to-name map into combo items with the name as text and the Guid string as
        /// value; RefreshForm parses that value back into a Guid.
        /// </summary>
        private static IEnumerable<RadComboBoxItem> ComboBoxItems(Dictionary<Guid, string> items)
        {
            List<RadComboBoxItem> rv = new List<RadComboBoxItem>();

            foreach (var kvp in items)
            {
                rv.Add(new RadComboBoxItem(kvp.Value, kvp.Key.ToString()));
            }

            return rv;
        }

        /// <summary>
        /// Fills the form from the row with this SEQN, provided the selected contact is on either
        /// side of it. A pagekey belonging to other contacts returns no rows and leaves the form at
        /// its defaults.
        /// </summary>
        private void LoadFromExisting(int seqn)
        {
            if (!_isLicensed)
            {
                return;
            }

            TimeSpan midnight = new TimeSpan(0, 0, 0);
            try
            {
                string sql =
                    "-- RelationshipEditor LoadFromExisting" + Environment.NewLine +
                    "select ID, TARGET_ID, RELATION_TYPE, TARGET_RELATION_TYPE, TARGET_NAME, TITLE, FUNCTIONAL_TITLE, " + Environment.NewLine +
                    "\t\tSTATUS, EFFECTIVE_DATE, THRU_DATE, NOTE, GROUP_CODE, DATE_ADDED, LAST_UPDATED, UPDATED_BY" + Environment.NewLine +
                    "\tfrom dbo.Relationship" + Environment.NewLine +
                    "\twhere SEQN = @pagekey" + Environment.NewLine +
                    "\t\tand (ID = @id or TARGET_ID = @id);";

                SqlParameter[] parms = { MData.NewSqlParameter("@pagekey", SqlDbType.Int, seqn, ParameterDirection.Input, false, 0, 0),
                                         MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, IMIS.GetSelectedID(Request), ParameterDirection.Input, false) };
                using (DataTable dt = MData.ReadQuery(sql, CommandType.Text, parms))
                {


                    // If several rows match, each overwrites the form in turn and the last one
                    // remains.
                    foreach (DataRow row in dt.Rows)
                    {
                        //Update the relationship type pointed at the person/org that was loaded
                        string thisId = IMIS.GetSelectedID(Request);
                        string rowId = Transform.ColumnToType(row, "ID", "", 10);
                        string remoteId = Transform.ColumnToType(row, "TARGET_ID", "", 10);
                        string relationType = Transform.ColumnToType(row, "RELATION_TYPE", "", 10);
                        string targetRelationType = Transform.ColumnToType(row, "TARGET_RELATION_TYPE", "", 10);
                        string oneSidedTarget = Transform.ColumnToType(row, "TARGET_NAME", "", 60);

                        // A row stored from the other contact's side is flipped so the form always
                        // reads from the selected contact's view. Example: selected 100, row
                        // ID=200, TARGET_ID=100, RELATION_TYPE=CHILD, TARGET_RELATION_TYPE=PARENT
                        // gives target 200, type PARENT and reciprocal CHILD.
                        if (rowId != thisId && remoteId == thisId)
                        {
                            remoteId = rowId;
                            string swap = relationType;
                            relationType = targetRelationType;
                            targetRelationType = swap;
                        }

                        txtTargetId.Value = remoteId;

                        // Enable the contact name entry blocks when a two sided relationship is added w/ no matching contact
                        if (remoteId.IsNullOrEmpty() && AllowOneSided)
                        {
                            rowContactName.Visible = true;
                            txtContactName.Text = oneSidedTarget;

                        }
                        else
                        {
                            rowContactName.Visible = false;
                            txtContactName.Text = "";
                            txtTargetIdName.Text =
                                System.Web.Security.AntiXss.AntiXssEncoder.HtmlEncode(ContactDetails.GetContact(remoteId, false).RecordName, true);

                        }


                        // The type is set before AdjustVisibleFields, which presets the reciprocal
                        // from the type's definition. The stored reciprocal is applied after it,
                        // so the saved value wins over that preset.
                        MWeb.SetComboToValue(ddlRelationships, relationType);

                        AdjustVisibleFields();

                        MWeb.SetComboToValue(ddlReciprocal,
                                             targetRelationType);
                        MWeb.SetComboToValue(ddlRelTitle,
                                             Transform.ColumnToType(row, "TITLE", "", 80));
                        MWeb.SetComboToValue(ddlFunctionalTitle,
                                             Transform.ColumnToType(row, "FUNCTIONAL_TITLE", "", 50));
                        MWeb.SetComboToValue(ddlStatus,
                                             Transform.ColumnToType(row, "STATUS", "", 5));

                        // Null dates clear the pickers.
                        txtFromDate.SelectedDate =
                                Transform.ColumnToType<DateTime?>(row, "EFFECTIVE_DATE", default(DateTime?));
                        txtThruDate.SelectedDate =
                                Transform.ColumnToType<DateTime?>(row, "THRU_DATE", default(DateTime?));
                        txtNote.Text = Transform.ColumnToType<string>(row, "NOTE", "");
                        MWeb.SetComboToValue(ddlGroupCode, Transform.ColumnToType(row, "GROUP_CODE", "", 30));
                        DateTime? dateValue;
                        dateValue = Transform.ColumnToType<DateTime?>(row, "DATE_ADDED", default(DateTime?));
                        // Shows "(none)" when there is no value, the short date alone when the
                        // time is exactly midnight, and the general date and time otherwise, using
                        // the current culture.
                        if (dateValue == null)
                        {
                            txtDateAdded.Text = "(none)";
                        }
                        else if (dateValue.Value.TimeOfDay == midnight)
                        {
                            txtDateAdded.Text = String.Format("{0:d}", dateValue);
                        }
                        else
                        {
                            txtDateAdded.Text = String.Format("{0:G}", dateValue);
                        }

                        dateValue = Transform.ColumnToType<DateTime?>(row, "LAST_UPDATED", default(DateTime?));
                        if (dateValue == null)
                        {
                            txtLastUpdated.Text = "(none)";
                        }
                        else if (dateValue.Value.TimeOfDay == midnight)
                        {
                            txtLastUpdated.Text = String.Format("{0:d}", dateValue);
                        }
                        else
                        {
                            txtLastUpdated.Text = String.Format("{0:G}", dateValue);
                        }

                        // Encoded because the label renders its text as markup.
                        txtBy.Text = System.Web.Security.AntiXss.AntiXssEncoder.HtmlEncode(Transform.ColumnToType(row, "UPDATED_BY", "", 60), true);

                    }
                }
            }
            catch (SqlException sqlDbException)
            {
                Log.WriteLog(LogLevel.Error, "Error Retrieving Relationship Data: {0}", sqlDbException.Message);
            }
        }

        /// <summary>
        /// Both type lists receive the same items in the dictionary's enumeration order, with the
        /// description as text and the type code as value.
        /// </summary>
        private void LoadRelationshipTypes()
        {
            ddlRelationships.Items.Clear();
            ddlReciprocal.Items.Clear();
            Dictionary<string, RelateType> rt = RelateTypes.Types;

            foreach (KeyValuePair<string, RelateType> pair in rt)
            {
                ddlRelationships.Items.Add(new ListItem(pair.Value.Description, pair.Key));
                ddlReciprocal.Items.Add(new ListItem(pair.Value.Description, pair.Key));
            }
        }

        /// <summary>
        /// Binding also refreshes the stored query key.
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();
            RefreshForm();
        }

        /// <summary>
        /// Parses the selected search item as a Guid, the value ComboBoxItems set, and stores it
        /// for SheetParametersChanged. A non-empty verification result is only logged and does not
        /// clear the key.
        /// </summary>
        private void RefreshForm()
        {
            if (ddlSearchTypes.SelectedValue.IsNullOrEmpty())
            {
                return;
            }
            Guid queryKey = new Guid(ddlSearchTypes.SelectedValue);
            ViewState["IQADocKey"] = queryKey;
            string verifyResult = IQA.VerifyQuery(queryKey);
            if(!verifyResult.IsNullOrEmpty())
            {
                Log.WriteLog(LogLevel.Error, "Error Verifying Query: {0}", verifyResult);
            }
        }

        /// <summary>
        /// Checks every rule rather than stopping at the first failure, and joins the messages one
        /// per line, converted to HTML. The message label is hidden when all checks pass.
        /// </summary>
        private bool ValidateFields()
        {
            bool result = true;
            StringBuilder message = new StringBuilder();
            // Target ID is required

            if (AllowOneSided)
            {
                // With one-sided relationships allowed, either a target ID or a contact name that
                // is not blank after trimming is enough.
                if (txtTargetId.Value.IsNullOrEmpty() &&
                    txtContactName.Text.Trim().IsNullOrEmpty())
                {
                    result = false;
                    message.AppendLine("Either Target ID or Contact Name is required.");
                }
            }
            else if (txtTargetId.Value.IsNullOrEmpty())
            {
                result = false;
                message.AppendLine("Target ID is required.");
            }
            // Relationship type is required
            if (ddlRelationships.SelectedValue.IsNullOrEmpty())
            {
                result = false;
                message.AppendLine("Relationship Type is required.");
            }

            // Reciprocal relationship type is required
            if (ddlReciprocal.SelectedValue.IsNullOrEmpty())
            {
                result = false;
                message.AppendLine("Reciprocal Type is required.");
            }

            lblMessage.Visible = !result;
            lblMessage.Text = MWeb.TextToHtml(message.ToString());

            return result;
        }

        void RelationshipsSelectedIndexChanged(object sender, EventArgs e)
        {
            AdjustVisibleFields();
        }

        /// <summary>
        /// Looks up the selected type's definition. It presets the reciprocal only when the
        /// definition names a type that exists in the list, then toggles the title rows and date
        /// rows by the type's flags. Hiding a row does not clear its controls, and SaveChanges
        /// still sends their values.
        /// </summary>
        private void AdjustVisibleFields()
        {
            Dictionary<string, RelateType> rt = RelateTypes.Types;
            RelateType relationshipInfo = rt[ddlRelationships.SelectedValue];
            if (!relationshipInfo.ReciprocalType.IsNullOrEmpty() && rt.ContainsKey(relationshipInfo.ReciprocalType))
            {
                ddlReciprocal.SelectedValue = relationshipInfo.ReciprocalType;
            }

            if (relationshipInfo.UseTitle)
            {
                rowRelTitle.Visible = true;
                rowFunctionalTitle.Visible = true;
            }
            else
            {
                rowRelTitle.Visible = false;
                rowFunctionalTitle.Visible = false;
            }
            if (relationshipInfo.UseDates)
            {
                rowFromDate.Visible = true;
                rowThruDate.Visible = true;
            }
            else
            {
                rowFromDate.Visible = false;
                rowThruDate.Visible = false;
            }
        }

        protected void SaveClick(object sender, EventArgs e)
        {
            SaveChanges();
        }

        /// <summary>
        /// Runs in this order: license, field validation, design mode, ownership check, stored
        /// procedure, then a redirect on success. The validation message is therefore shown even in
        /// design mode.
        /// </summary>
        private void SaveChanges()
        {
            if (!_isLicensed)
            {
                return;
            }

            if (!ValidateFields())
            {
                return;
            }
            if (IsContentDesignMode)
            {
                return;
            }

            try
            {
                string loggedIn = IMIS.GetLoggedInID();

                string thisId = IMIS.GetSelectedID(Request);
                // The logged-in contact's web login is sent as @sUser, which has a 15-character
                // limit.
                string loginName = ContactDetails.GetContact(loggedIn, false).WebLogin;

                // SEQN 0 is passed to the procedure for a new relationship.
                int key = 0;
                if (!ViewState["SEQN"].ToString().Trim().IsNullOrEmpty())
                {
                    key = Convert.ToInt32(ViewState["SEQN"].ToString());
                }

                // A relationship of another contact is not saved over
                SqlParameter[] owner = { MData.NewSqlParameter("@pagekey", SqlDbType.Int, key, ParameterDirection.Input, false, 0, 0),
                                         MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, thisId, ParameterDirection.Input, false) };
                // Refuses to save over an existing row when neither side is the selected contact.
                // Example: selected 100 and SEQN 57 holding ID 200 with TARGET_ID 300 gives a
                // count of 1, so nothing is saved. A SEQN with no row counts 0 and goes ahead.
                if (key != 0 && Convert.ToInt32(MData.ExecuteScalar("select count(*) from dbo.Relationship where SEQN = @pagekey and not (ID = @id or TARGET_ID = @id);", CommandType.Text, owner)) > 0)
                {
                    lblMessage.Visible = true;
                    lblMessage.Text = "Relationship not saved.  It is not a relationship of this contact.";
                    return;
                }

                // The procedure's return value is read from this parameter after execution.
                SqlParameter result = MData.NewSqlParameter("@lReturnValue", SqlDbType.Int, 0, ParameterDirection.ReturnValue, false, 0, 0);
                
                SqlParameter[] parms = new[]
                                          {
                                            MData.NewSqlParameter("@lSeqn", SqlDbType.Int, key, ParameterDirection.Input, false, 0, 0),
                                            MData.NewSqlParameter("@sId", SqlDbType.VarChar, 10, thisId, ParameterDirection.Input, false),
                                            MData.NewSqlParameter("@sRelationType", SqlDbType.VarChar, 10, ddlRelationships.SelectedValue, ParameterDirection.Input, false),
                                            MData.NewSqlParameter("@sTargetId", SqlDbType.VarChar, 10, txtTargetId.Value, ParameterDirection.Input, false),
                                            MData.NewSqlParameter("@sTargetName", SqlDbType.VarChar, 60, (!txtContactName.Text.IsNullOrEmpty() && AllowOneSided) ? txtContactName.Text : "", ParameterDirection.Input, false),
                                            MData.NewSqlParameter("@sTargetRelationType", SqlDbType.VarChar, 10, ddlReciprocal.SelectedValue, ParameterDirection.Input, false),
                                            MData.NewSqlParameter("@sTitle", SqlDbType.VarChar, 80, ddlRelTitle.SelectedValue, ParameterDirection.Input, false),
                                            MData.NewSqlParameter("@sFunctionalTitle", SqlDbType.VarChar, 50, ddlFunctionalTitle.SelectedValue, ParameterDirection.Input, false),
                                            MData.NewSqlParameter("@sStatus", SqlDbType.VarChar, 5, ddlStatus.SelectedValue, ParameterDirection.Input, false),
                                            MData.NewSqlParameter("@xEffectiveDate", SqlDbType.DateTime, txtFromDate.SelectedDate.HasValue ? txtFromDate.SelectedDate.Value : (object)DBNull.Value, ParameterDirection.Input, true, 0, 0),
                                            MData.NewSqlParameter("@xThruDate", SqlDbType.DateTime, (txtThruDate.SelectedDate.HasValue ? txtThruDate.SelectedDate.Value : (object)DBNull.Value), ParameterDirection.Input, true, 0, 0),
                                            MData.NewSqlParameter("@tNote", SqlDbType.Text, int.MaxValue, txtNote.Text, ParameterDirection.Input, true),
                                            MData.NewSqlParameter("@sGroupCode", SqlDbType.VarChar, 30, ddlGroupCode.SelectedValue, ParameterDirection.Input, false),
                                            MData.NewSqlParameter("@sUser", SqlDbType.VarChar, 15, loginName, ParameterDirection.Input, false),
                                            result
                                         };
                MData.ExecuteNonQuery("pr_wv_SaveRelationship", CommandType.StoredProcedure, parms);
                int returnValue = Convert.ToInt32(result.Value);
                // A positive return value counts as success and leads to the redirect; zero or a
                // negative value is shown to the user as an error number.
                if (returnValue > 0)
                {
                    lblMessage.Text = "Relationship saved successfully";
                    MWeb.Redirect(Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, thisId, 0, "", false, ""));
                }
                else
                {
                    lblMessage.Visible = true;
                    lblMessage.Text = String.Format("Error {0} saving Relationship.", returnValue);
                }
            }
            catch (SqlException sqlException)
            {
                // The full exception goes to the log, while the user sees only a short message.
                Log.WriteLog(LogLevel.Error, "Exception saving Relationship: {0}", sqlException);
                lblMessage.Text = "Exception saving Relationship. See log for details.";
                lblMessage.Visible = true;
            }
        }

        /// <summary>
        /// Leaves without saving. The browser confirm attached in OnLoad has already asked the
        /// user.
        /// </summary>
        protected void CancelClick(object sender, EventArgs e)
        {
            if (!_isLicensed)
            {
                return;
            }

            if (IsContentDesignMode)
            {
                return;
            }
            MWeb.Redirect(Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, IMIS.GetSelectedID(Request), 0, "", false, ""));

        }

        protected void DeleteClick(object sender, EventArgs e)
        {
            DeleteRelationship();
        }

        /// <summary>
        /// Deletes the row only when the selected contact is on either side. A SEQN for other
        /// contacts deletes nothing but still redirects. A SEQN of 0 means nothing was loaded or
        /// view state was lost, so the user is told instead.
        /// </summary>
        private void DeleteRelationship()
        {
            if (!_isLicensed)
            {
                return;
            }

            if (IsContentDesignMode)
            {
                return;
            }
            // ViewState["SEQN"] is converted back to an int, and 0 is used when that fails.
            int seqn = Transform.ToType<int>(ViewState["SEQN"], 0);
            if (seqn == 0)
            {
                Log.WriteLog(LogLevel.Info, "wvRelationship: ViewState[\"SEQN\"] value ({0}) could not be parsed as an int", ViewState["SEQN"]);
                lblMessage.Text = "Relationship not deleted.  Your session may have ended.";
                lblMessage.Visible = true;
                return;
            }
            try
            {
                string sql =
                    "-- RelationshipEditor Delete_Click" + Environment.NewLine +
                    "delete dbo.Relationship" + Environment.NewLine +
                    "\twhere SEQN = @pagekey" + Environment.NewLine +
                    "\t\tand (ID = @id or TARGET_ID = @id);";

                SqlParameter[] parms = { MData.NewSqlParameter("@pagekey", SqlDbType.Int, seqn, ParameterDirection.Input, false, 0, 0),
                                         MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, IMIS.GetSelectedID(Request), ParameterDirection.Input, false) };
                MData.ExecuteNonQuery(sql, CommandType.Text, parms);
                MWeb.Redirect(Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, IMIS.GetSelectedID(Request), 0, "", false, ""));
            }
            catch (SqlException sqlDbException)
            {
                Log.WriteLog(LogLevel.Error, "Unable to Delete Relationship: {0}", sqlDbException.ToString());
                lblMessage.Text = "Unable to delete Relationship. See log for details.";
                lblMessage.Visible = true;
            }
        }

        /// <summary>
        /// Opens the lookup and disables the form so the two cannot be used at the same time.
        /// </summary>
        protected void IdLookupClick(object sender, EventArgs e)
        {
            if (!_isLicensed)
            {
                return;
            }

            if (IsContentDesignMode)
            {
                return;
            }
            //Enable and show the lookup panel
            pnlLookup.Enabled = true;
            pnlLookup.Visible = true;
            wvRelForm.Enabled = false;
            ddlSearchTypes.Focus();
        }

        protected void PopOkClick(object sender, EventArgs e)
        {
            FetchContactFromSearchResults();
        }

        /// <summary>
        /// Copies the chosen result's value into the target ID. With nothing selected, the ID
        /// becomes "" and the name label keeps its old text. The lookup then closes and the form is
        /// enabled again.
        /// </summary>
        private void FetchContactFromSearchResults()
        {
            if (!_isLicensed)
            {
                return;
            }

            if (IsContentDesignMode)
            {
                return;
            }
            //Grab the id of the selected contact and place it into the hidden txtTargetId hidden control
            txtTargetId.Value = lbSearchResults.SelectedValue;
            if (!txtTargetId.Value.IsNullOrEmpty())
            {
                txtTargetIdName.Text =
                    System.Web.Security.AntiXss.AntiXssEncoder.HtmlEncode(ContactDetails.GetContact(txtTargetId.Value, false).RecordName, true);
            }

            //Hide the lookup panel
            pnlLookup.Enabled = false;
            pnlLookup.Visible = false;
            wvRelForm.Enabled = true;
            ddlRelationships.Focus();
        }

        /// <summary>
        /// Closes the lookup without changing the target.
        /// </summary>
        protected void PopCancelClick(object sender, EventArgs e)
        {
            if (!_isLicensed)
            {
                return;
            }

            if (IsContentDesignMode)
            {
                return;
            }

            //Hide the lookup panel
            pnlLookup.Enabled = false;
            pnlLookup.Visible = false;

            wvRelForm.Enabled = true;
            ddlRelationships.Focus();
        }

        /// <summary>
        /// Reads the values of the sheet matching the dropdown index, in the sheet's parameter
        /// order. Example: SelectedIndex 2 finds Sheet2. When the sheet is not found, the failure
        /// is logged and an empty array is returned.
        /// </summary>
        private string[] GetSheetFilterParams()
        {
            // Invariant culture keeps the index as plain digits so the ID matches the Sheet{n} IDs
            // created in InitializeFormAndQueries.
            ParameterSheet2 sheet = (ParameterSheet2)FindControl("Sheet" + ddlSearchTypes.SelectedIndex.ToString(CultureInfo.InvariantCulture));
            if (null != sheet)
            {
                string[] parameters = new string[sheet.Parameters.Count];
                for (int i = 0; i < sheet.Parameters.Count; i++)
                {
                    parameters[i] = sheet.Parameters[i].Value;
                }

                return parameters;
            }
            Log.WriteLog(LogLevel.Error, "Error retrieving Find Id Parameters");
            return new string[0];
        }


    }
}
