/*
 * Lets a user attach a file to the selected contact as an Activity row of the configured activity
 * type, or edit and delete such a row. OnInit runs the license check, and OnLoad builds the form
 * on the first request from the ProductType prompts, keyword access and role settings. If the
 * pagekey URL parameter names an existing row, OnLoad loads that row; otherwise it sets defaults
 * for a new one. OnLoad stores the row key in ViewState["SEQN"], and UploadClick, CancelClick and
 * DeleteClick read it to choose insert or update and to find the row. Each handler ends by
 * redirecting to ReturnURL with a page key resolved from the row's parent selector.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Security.AntiXss;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Asi.Business.ContentManagement;
using Asi.iBO;
using Asi.iBO.ContactManagement;
using Asi.Web.UI.WebControls;
using McGladrey.Library;
using Telerik.Web.UI;
using System.Data;
using Extensions = McGladrey.Library.Extensions;
using Transform = McGladrey.Library.Transform;

namespace IXREMEX.wvFileUpload
{
    public class DisplayPage : iPartDisplayBase
    {
        /// <summary>
        /// Set in OnInit on every request rather than kept in view state. OnLoad and each button
        /// handler read it, so when the license check fails they stop before doing any work.
        /// </summary>
        private bool _isLicensed;
        protected Label lblLicenseError;
        protected Panel wvFileUploadForm;
        protected Label lbl_transactionDate;
        protected RadDatePicker dtp_transactionDate;
        protected Label lblCategory;
        protected DropDownList ddlCategory;
        protected Label lblAttachmentType;
        protected DropDownList ddlAttachmentType;
        protected HtmlTableRow row_UF_1_PROMPT;
        protected Label lblEffectiveYear;
        protected DropDownList ddlEffectiveYear;
        protected HtmlTableRow row_UF_6_PROMPT;
        protected Label lblEffectiveDate;
        protected RadDatePicker dtp_EffectiveDate;
        protected HtmlTableRow row_UF_7_PROMPT;
        protected Label lblThroughDate;
        protected RadDatePicker dtp_ThroughDate;
        protected HtmlTableRow row_DESCRIPTION_PROMPT;
        protected Label lblDescription;
        protected TextBox txtDescription;
        protected HtmlTableRow AttachmentReq;
        protected Label lblAttachment;
        protected FileUpload uplUpload;
        protected HtmlTableRow lblViewAttachment;
        protected HyperLink lnkAttachment;
        protected Label lblMessage;
        protected StyledLabel ConfigDisplay;
        protected HtmlTableRow Buttons;
        protected Button btnUpload;
        protected Button btnCancel;
        protected Button btnDelete;
        /// <summary>
        /// Rebuilt from ActivityType in OnLoad on every request, before OnLoad's early return.
        /// Postback handlers run after Load and HideFields runs in PreRender, so both can read the
        /// prompts from it. It is null before OnLoad runs.
        /// </summary>
        private IXREMEX.wvSuite.Models.ProductType _productType;

        /// <summary>
        /// Gives the base iPart class its content item: a CommonClass that carries this part's
        /// ContentItemKey.
        /// </summary>
        public override ContentItem CreateContentItem()
        {
            return new CommonClass()
            {
                ContentItemKey = ContentItemKey
            };
        }

        /// <summary>
        /// Convert.ToString turns a missing entry into an empty string, so both a missing and an
        /// empty value give "UPLOAD". For example, an unset part reads "UPLOAD", while a part set
        /// to "CERT" reads "CERT".
        /// </summary>
        public string ActivityType
        {
            get
            {
                object storedType = ViewState["ActivityType"];
                return Convert.ToString(storedType).IsNullOrEmpty() ? "UPLOAD" : (string) storedType;
            }

            set => ViewState["ActivityType"] = value;
        }

        public string ReturnURL
        {
            set => ViewState["ReturnURL"] = value;
            get => ViewState["ReturnURL"] as string ?? string.Empty;
        }

        /// <summary>
        /// The nullable cast makes a missing ViewState entry read as false, while a stored bool is
        /// returned as stored. EnableLogging below follows the same pattern.
        /// </summary>
        public bool IncludeIdOnUrl
        {
            set => ViewState["IncludeIdOnUrl"] = value;
            get => (bool?) ViewState["IncludeIdOnUrl"] ?? false;
        }

        public string ReturnPageCode
        {
            set => ViewState["ReturnPageCode"] = value;
            get => ViewState["ReturnPageCode"] as string ?? string.Empty;
        }

        public bool EnableLogging
        {
            set => ViewState["EnableLogging"] = value;
            get => (bool?) ViewState["EnableLogging"] ?? false;
        }

        /// <summary>
        /// Role strings are passed to Helper.UserHasRole for the button checks and to
        /// Helper.RolesAsList for the design-mode display. An unset value reads as an empty string.
        /// </summary>
        public string AllowedUploadRoles
        {
            set => ViewState["AllowedUploadRoles"] = value;
            get => ViewState["AllowedUploadRoles"] as string ?? string.Empty;
        }

        public string AllowedDeleteRoles
        {
            set => ViewState["AllowedDeleteRoles"] = value;
            get => ViewState["AllowedDeleteRoles"] as string ?? string.Empty;
        }

        /// <summary>
        /// Prompts are HTML-encoded with named entities before being placed in labels. This runs
        /// only on the first, non-postback load, once the user is logged in, the iBO connection
        /// succeeds and ActivityType is set. After that the labels keep their text across postbacks
        /// through view state.
        /// </summary>
        private void SetLabels()
        {
            lblCategory.Text = AntiXssEncoder.HtmlEncode(_productType.SubtypePrompt, true);
            lblAttachmentType.Text = AntiXssEncoder.HtmlEncode(_productType.SourcePrompt, true);
            lblEffectiveYear.Text = AntiXssEncoder.HtmlEncode(_productType.Uf1Prompt, true);
            lblDescription.Text = AntiXssEncoder.HtmlEncode(_productType.DescriptionPrompt, true);
            lblAttachment.Text = AntiXssEncoder.HtmlEncode(_productType.Uf2Prompt, true);
            lblEffectiveDate.Text = AntiXssEncoder.HtmlEncode(_productType.Uf6Prompt, true);
            lblThroughDate.Text = AntiXssEncoder.HtmlEncode(_productType.Uf7Prompt, true);
        }

        /// <summary>
        /// Each optional row is shown only when its ProductType prompt is non-empty, and a row
        /// control that is null is skipped. Because this runs from OnPreRender, it applies on
        /// postbacks too, after OnLoad has rebuilt _productType.
        /// </summary>
        private void HideFields()
        {
            if (row_UF_1_PROMPT != null)
                row_UF_1_PROMPT.Visible = !Extensions.IsNullOrEmpty(_productType.Uf1Prompt);
            if (row_DESCRIPTION_PROMPT != null)
                row_DESCRIPTION_PROMPT.Visible = !Extensions.IsNullOrEmpty(_productType.DescriptionPrompt);
            if (row_UF_6_PROMPT != null)
                row_UF_6_PROMPT.Visible = !Extensions.IsNullOrEmpty(_productType.Uf6Prompt);
            if (row_UF_7_PROMPT == null)
                return;
            row_UF_7_PROMPT.Visible = !Extensions.IsNullOrEmpty(_productType.Uf7Prompt);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            HideFields();
        }

        /// <summary>
        /// Attaches the category change handler. OnLoad calls EnsureChildControls before it touches
        /// the dropdowns, so the handler is wired up before any code reads the category. OnLoad
        /// also calls the handler directly after it sets a category in code.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            ddlCategory.SelectedIndexChanged += CategorySelectedIndexChanged;
        }

        /// <summary>
        /// Maintenance, helper setup and script registration run before the license check. When the
        /// check fails, the message is shown and logged, and every control in the form and button
        /// areas is disabled. _isLicensed stays false, so OnLoad and the click handlers return
        /// early.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            IXREMEX.wvSuite.Models.Maintenance.CheckAndRun(Application);
            IXREMEX.wvSuite.Models.Helper.Init(Page);
            MWeb.EnsureJavascript(Page, "~/iParts/McGladrey/wvSuite/wvFileUpload.Display.js");
            License license = new License(CommonClass.ProductKeyword);
            _isLicensed = license.VerifyLicense();
            if (_isLicensed)
                return;
            lblLicenseError.Text = license.UnlicensedMessage();
            lblLicenseError.Visible = true;
            Log.WriteLog(LogLevel.Error, "{0} license check failed (OnInit)", CommonClass.ProductKeyword);
            MWeb.DisableAllChildControls(wvFileUploadForm);
            MWeb.DisableAllChildControls(Buttons);
        }

        /// <summary>
        /// All three pickers share the range 1900-01-01 to 2099-12-31 23:59:59. The range is set
        /// only on the first load.
        /// </summary>
        private void SetDatePickerOptions()
        {
            DateTime minDate = new DateTime(1900, 1, 1);
            DateTime maxDate = new DateTime(2099, 12, 31, 23, 59, 59);
            dtp_EffectiveDate.MinDate = minDate;
            dtp_EffectiveDate.MaxDate = maxDate;
            dtp_ThroughDate.MinDate = minDate;
            dtp_ThroughDate.MaxDate = maxDate;
            dtp_transactionDate.MinDate = minDate;
            dtp_transactionDate.MaxDate = maxDate;
        }

        /// <summary>
        /// In content design mode, this shows the part's configuration as HTML lines, with each
        /// role list joined by ", ", followed by version details. Outside design mode the display
        /// is hidden. It runs on every load.
        /// </summary>
        private void ShowConfigurationInfo()
        {
            if (!IsContentDesignMode)
            {
                ConfigDisplay.Visible = false;
            }
            else
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendFormat("ActivityType: {0}<br/>", ActivityType);
                stringBuilder.AppendFormat("Return URL: {0}<br/>", ReturnURL);
                stringBuilder.AppendFormat("Return pagecode: {0}<br/>", ReturnPageCode);
                stringBuilder.AppendFormat("Include ID on URL: {0}<br/>", IncludeIdOnUrl);
                stringBuilder.AppendFormat("Log changes: {0}<br/>", EnableLogging);
                stringBuilder.AppendFormat("Roles allowed to upload: {0}<br/>", IXREMEX.wvSuite.Models.Helper.RolesAsList(AllowedUploadRoles, ", "));
                stringBuilder.AppendFormat("Roles allowed to delete: {0}<br/>", IXREMEX.wvSuite.Models.Helper.RolesAsList(AllowedDeleteRoles, ", "));
                stringBuilder.Append(IXREMEX.wvSuite.Models.Helper.VersionInformation());
                ConfigDisplay.Text = stringBuilder.ToString();
                ConfigDisplay.Visible = true;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
            ShowConfigurationInfo();
            // Built before the return below, so that postbacks also get the prompts that their
            // handlers and ValidateFields use.
            _productType = new IXREMEX.wvSuite.Models.ProductType(ActivityType);
            // Everything after this point runs once, on the first request of a licensed page
            // outside design mode. On postbacks, the form's values come back through view state.
            if (IsContentDesignMode || IsPostBack || !_isLicensed)
                return;
            SetDatePickerOptions();
            btnDelete.Enabled = false;
            // Returning the confirm result from onclick cancels the postback when the user answers
            // No.
            btnCancel.Attributes.Add("onclick", "return confirm('All changes will be lost.  Are you sure you want to Cancel?')");
            btnDelete.Attributes.Add("onclick", "return confirm('Are you sure you want to delete this File Upload?')");
            // A missing or non-numeric pagekey parses to 0. For example, "abc" gives 0 and "1234"
            // gives 1234.
            int pageKey = Transform.ToType<int>(MWeb.GetUrlParam(Request, "pagekey", "0"), 0);
            // SEQN is "" for a new upload and the Activity key for an existing one. UploadClick
            // tests it for emptiness, and DeleteClick converts it back to an int, where 0 means
            // not uploaded.
            if (pageKey == 0)
            {
                Log.WriteLog(LogLevel.Info, "wvActivity: pagekey missing or not an int");
                ViewState["SEQN"] = "";
            }
            else
            {
                ViewState["SEQN"] = pageKey;
            }

            // selectedId is the contact whose Activity rows are read and written. The logged-in ID
            // gates access to the page and is checked against selectedId by
            // UserCanEditTargetRecord.
            string loggedInId = IMIS.GetLoggedInID();
            string selectedId = IMIS.GetSelectedID(Request);
            if (Extensions.IsNullOrEmpty(loggedInId))
            {
                lblMessage.Visible = true;
                lblMessage.Text = "You have to login to access this page!";
            }
            else
            {
                string outIboAuthenticateMessage;
                // The connection is requested here only for its message: a non-empty message is
                // shown in encoded form and stops the form setup.
                IMIS.GetIboConnection(out outIboAuthenticateMessage);
                if (!Extensions.IsNullOrEmpty(outIboAuthenticateMessage))
                {
                    lblMessage.Visible = true;
                    lblMessage.Text = AntiXssEncoder.HtmlEncode(outIboAuthenticateMessage, true);
                }
                else if (Extensions.IsNullOrEmpty(ActivityType))
                {
                    lblMessage.Visible = true;
                    lblMessage.Text = "No activity type configured.";
                }
                else
                {
                    SetLabels();
                    // Only the Edit access level enables Upload, fills the category lookup and
                    // fills the year list. Any other level shows the refusal message and disables
                    // Upload.
                    AccessControl.Level userUploadAccess = GetUserUploadAccess(_productType.UploadKeywords);
                    if (IsContentDesignMode)
                        userUploadAccess = AccessControl.Level.View;
                    if (userUploadAccess != AccessControl.Level.Edit)
                    {
                        lblMessage.Visible = true;
                        lblMessage.Text = "You are not permitted to Upload or Edit.";
                        btnUpload.Enabled = false;
                    }
                    else
                    {
                        lblMessage.Visible = false;
                        lblMessage.Text = "";
                        btnUpload.Enabled = true;
                        // The lookup name joins ActivityType and the upper-cased subtype prompt.
                        // For example, "UPLOAD" and "Category" give "UPLOAD/CATEGORY".
                        MWeb.PopulateLookup(ddlCategory, String.Format("{0}/{1}", ActivityType, _productType.SubtypePrompt.ToUpper()), true);
                        LoadEffectiveYear();
                    }

                    if (pageKey != 0)
                    {
                        // If the logged-in user cannot edit the selected contact, the record is
                        // shown read-only with every button hidden. Otherwise the role checks
                        // decide whether Delete and Upload are shown, and any button that fails
                        // its check keeps the state set earlier.
                        if (!IXREMEX.wvSuite.Models.Helper.UserCanEditTargetRecord(loggedInId, selectedId))
                        {
                            btnDelete.Visible = false;
                            btnDelete.Enabled = false;
                            btnUpload.Visible = false;
                            btnUpload.Enabled = false;
                            btnCancel.Visible = false;
                            btnCancel.Enabled = false;
                            ddlAttachmentType.Enabled = false;
                            ddlEffectiveYear.Enabled = false;
                            dtp_EffectiveDate.Enabled = false;
                            dtp_ThroughDate.Enabled = false;
                            txtDescription.ReadOnly = true;
                        }
                        else
                        {
                            if (UserMayDelete())
                            {
                                btnDelete.Visible = true;
                                btnDelete.Enabled = true;
                            }

                            if (UserMayUpload())
                            {
                                btnUpload.Visible = true;
                                btnUpload.Enabled = true;
                            }

                            btnCancel.Visible = true;
                            btnCancel.Enabled = true;
                            ddlAttachmentType.Enabled = true;
                            ddlEffectiveYear.Enabled = true;
                            dtp_EffectiveDate.Enabled = true;
                            dtp_ThroughDate.Enabled = true;
                            txtDescription.ReadOnly = false;
                        }

                        // Both combos start on their first item before the stored values are
                        // applied.
                        ddlCategory.SelectedIndex = 0;
                        ddlAttachmentType.SelectedIndex = 0;
                        try
                        {
                            // The query filters on SEQN, activity type and the selected contact. A
                            // pagekey that belongs to another contact or type therefore returns no
                            // row, and the method returns with the form left in the state set
                            // above.
                            using (DataTable dataTable = McGladrey.Library.MData.ReadQuery("-- wvFileUpload retrieve Activity\r\nselect TRANSACTION_DATE, PRODUCT_CODE, DESCRIPTION, SOURCE_CODE, UF_1, UF_2, UF_3, UF_6, UF_7\r\n\tfrom dbo.Activity\r\n\twhere SEQN = @pagekey\r\n\t\tand ACTIVITY_TYPE = @ActivityType\r\n\t\tand ID = @id;", CommandType.Text, McGladrey.Library.MData.NewSqlParameter("@pagekey", SqlDbType.Int, pageKey), McGladrey.Library.MData.NewSqlParameter("@ActivityType", SqlDbType.VarChar, 10, ActivityType), McGladrey.Library.MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, selectedId)))
                            {
                                if (dataTable.Rows.Count <= 0)
                                    return;
                                DataRow dataRow = dataTable.Rows[0];
                                MWeb.SetComboToValue(ddlCategory, Transform.ColumnToType(dataRow, "PRODUCT_CODE", "", 31));
                                // Once an existing row supplies a category, that category is
                                // locked. The handler is called before SOURCE_CODE is applied, so
                                // the attachment type list is already filtered for that category
                                // when its stored value is selected.
                                if (!ddlCategory.SelectedValue.IsNullOrEmpty())
                                {
                                    ddlCategory.Enabled = false;
                                    CategorySelectedIndexChanged(this, e);
                                }

                                MWeb.SetComboToValue(ddlAttachmentType, Transform.ColumnToType(dataRow, "SOURCE_CODE", "", 40));
                                MWeb.SetComboToValue(ddlEffectiveYear, Transform.ColumnToType(dataRow, "UF_1", "", 255));
                                IXREMEX.wvSuite.Models.Helper.DateFromIbo(dataRow["TRANSACTION_DATE"], dtp_transactionDate);
                                txtDescription.Text = Transform.ColumnToType(dataRow, "DESCRIPTION", "", 255);
                                IXREMEX.wvSuite.Models.Helper.DateFromIbo(dataRow["UF_6"], dtp_EffectiveDate);
                                IXREMEX.wvSuite.Models.Helper.DateFromIbo(dataRow["UF_7"], dtp_ThroughDate);
                                // An existing row cannot have its file replaced. The upload
                                // controls are hidden and the button becomes Save, and the update
                                // path in UploadClick writes only metadata.
                                lnkAttachment.Visible = false;
                                lblViewAttachment.Visible = false;
                                AttachmentReq.Visible = false;
                                lblAttachment.Visible = false;
                                uplUpload.Visible = false;
                                btnUpload.Text = "Save";
                                // UF_3 holds the virtual path written at insert time, which is the
                                // virtual folder plus the safe file name. UF_2 holds the name the
                                // file had when it was uploaded. Without a stored path, no
                                // attachment link is shown.
                                string virtualFile = Transform.ColumnToType(dataRow, "UF_3", "", 255);
                                if (virtualFile.IsNullOrEmpty())
                                    return;
                                string fileName = Transform.ColumnToType(dataRow, "UF_2", "", 255);
                                string physicalFile = Server.MapPath(virtualFile);
                                // Server.MapPath converts the stored virtual path to a disk path.
                                // When that file exists, the link opens it in a new window. When
                                // it is missing, the name is shown with "(removed or archived)",
                                // no URL, and a Trace log entry.
                                if (File.Exists(physicalFile))
                                {
                                    lnkAttachment.Text = fileName;
                                    lnkAttachment.NavigateUrl = virtualFile;
                                    lnkAttachment.ToolTip = "Click to Review " + fileName;
                                    lnkAttachment.Target = "_blank";
                                }
                                else
                                {
                                    lnkAttachment.Text = string.Format("{0} (removed or archived)", fileName);
                                    lnkAttachment.NavigateUrl = null;
                                    lnkAttachment.ToolTip = "";
                                    Log.WriteLog(LogLevel.Trace, "{0} activity ({1}) physical file is missing: {2}", ActivityType, pageKey, physicalFile);
                                }

                                lnkAttachment.Visible = true;
                                lblViewAttachment.Visible = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog(LogLevel.Error, "Error Retrieving Upload Attachment Data: {0}", ex.Message);
                            lblMessage.Visible = true;
                            lblMessage.Text = "Error retrieving File Upload. See log for details.";
                        }
                    }
                    else
                    {
                        // New-record defaults: today's transaction date is set. A category list
                        // with exactly one item is auto-selected and its attachment types are
                        // loaded. Otherwise the combos are set to "".
                        dtp_transactionDate.SelectedDate = DateTime.Today;
                        if (ddlCategory.Items.Count == 1)
                        {
                            ddlCategory.SelectedIndex = 0;
                            CategorySelectedIndexChanged(this, e);
                        }
                        else
                            MWeb.SetComboToValue(ddlCategory, "");

                        if (ddlAttachmentType.Items.Count == 1)
                            ddlAttachmentType.SelectedIndex = 0;
                        else
                            MWeb.SetComboToValue(ddlAttachmentType, "");
                        MWeb.SetComboToValue(ddlEffectiveYear, "");
                    }
                }
            }
        }

        /// <summary>
        /// Logs the user's keywords and the required keywords at Trace level. It then asks
        /// AccessControl.KeywordAccess for the page-level access these keywords grant.
        /// </summary>
        private static AccessControl.Level GetUserUploadAccess(string uploadKeywords)
        {
            List<string> userKeywords = IXREMEX.wvSuite.Models.Helper.UserKeywords();
            Log.WriteLog(LogLevel.Trace, "FileUpload user keywords ({0}), required keywords ({1})", string.Join(",", userKeywords), uploadKeywords);
            return AccessControl.KeywordAccess(userKeywords, uploadKeywords, AccessControl.TargetArea.Page);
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
        /// Keeps the attachment type when possible. The current item is captured, the list is
        /// reloaded for the new category, and the old item is reselected if the new list holds one
        /// equal to it. ListItem equality compares both Value and Text. For example, a selected
        /// INV/"Invoice" survives only if the new category also lists INV/"Invoice"; otherwise the
        /// combo is set to "". If nothing was selected, nothing is restored.
        /// </summary>
        private void CategorySelectedIndexChanged(object sender, EventArgs e)
        {
            bool hadSelection = false;
            ListItem previousItem = new ListItem();
            if (ddlAttachmentType.Items.Count > 0 && ddlAttachmentType.SelectedIndex >= 0)
            {
                previousItem = ddlAttachmentType.SelectedItem;
                hadSelection = true;
            }

            string category = ddlCategory.SelectedValue;
            Lookups.LookupActivityFiltered(ddlAttachmentType, ActivityType, "ATTACHMENTTYPE", category);
            if (!hadSelection)
                return;
            if (ddlAttachmentType.Items.Contains(previousItem))
                ddlAttachmentType.SelectedValue = previousItem.Value;
            else
                MWeb.SetComboToValue(ddlAttachmentType, "");
        }

        protected void UploadClick(object sender, EventArgs e)
        {
            if (!_isLicensed || IsContentDesignMode)
                return;
            string parentSelector = "";
            int pageKeyFromPageSelector = 0;
            string selectedId = IMIS.GetSelectedID(Request);
            // An empty SEQN means the page was opened without a valid pagekey, so this submit
            // inserts a new row; any other value updates that row.
            bool isNew = ViewState["SEQN"].ToString().Trim().IsNullOrEmpty();
            // ValidateFields writes its own messages to lblMessage, so a failed check just
            // returns.
            if (!ValidateFields(isNew))
                return;
            // When the year prompt is empty, its row is hidden and the current year is used
            // instead. The year is used for the folder path as well as UF_1. A description is
            // stored only when its prompt is configured.
            var effectiveYear = _productType.Uf1Prompt.IsNullOrEmpty() ? DateTime.Today.Year.ToString() : ddlEffectiveYear.SelectedValue;
            string description = _productType.DescriptionPrompt.IsNullOrEmpty() ? string.Empty : txtDescription.Text;
            DateTime effectiveDate;
            // A date is saved only when its prompt is configured and a date was picked; otherwise
            // Helper.IboNullDateTime is stored. ThroughDate below follows the same rule.
            if (!_productType.Uf6Prompt.IsNullOrEmpty() && dtp_EffectiveDate.SelectedDate.HasValue)
                effectiveDate = dtp_EffectiveDate.SelectedDate.Value;
            else
                effectiveDate = IXREMEX.wvSuite.Models.Helper.IboNullDateTime;
            DateTime throughDate;
            if (!_productType.Uf7Prompt.IsNullOrEmpty() && dtp_ThroughDate.SelectedDate.HasValue)
                throughDate = dtp_ThroughDate.SelectedDate.Value;
            else
                throughDate = IXREMEX.wvSuite.Models.Helper.IboNullDateTime;
            string outIboAuthenticateMessage;
            // The login result message is only logged here, at Info level.
            IiMISUser iiMisUser = IMIS.GetIboConnection(out outIboAuthenticateMessage);
            Log.WriteLog(LogLevel.Info, "iBO login results: {0}", outIboAuthenticateMessage);
            if (isNew)
            {
                try
                {
                    // The name as uploaded is stored in UF_2 for display. The SafeFilename version
                    // is used both on disk and in the UF_3 path.
                    string fileName = uplUpload.PostedFile.FileName;
                    string safeFileName = IXREMEX.wvSuite.Models.Helper.SafeFilename(fileName);
                    // The virtual folder is the configured virtual root plus
                    // year/category/contact/. For example, root "~/Uploads", category "TAX" and
                    // contact "123" give "~/Uploads/<year>/TAX/123/". The physical path built
                    // below mirrors this layout with backslashes.
                    string virtualFolder = string.Format("{0}{1}/{2}/{3}/", VirtualPath(), effectiveYear, ddlCategory.SelectedItem.Value, selectedId);
                    // The contact record supplies the member type and company ID. OtherContactId
                    // records who uploaded the file.
                    ContactDetails contact = ContactDetails.GetContact(selectedId, false);
                    CActivity newActivity = new CActivity(iiMisUser, ActivityType, selectedId)
                    {
                        TransactionDate = DateTime.Today,
                        ProductCode = ddlCategory.SelectedItem.Value,
                        SourceCode = ddlAttachmentType.SelectedValue,
                        Description = description,
                        UserField1 = effectiveYear,
                        UserField2 = fileName,
                        UserField3 = virtualFolder + safeFileName,
                        UserField6 = effectiveDate,
                        UserField7 = throughDate,
                        OtherContactId = IMIS.GetLoggedInID(),
                        CustomerTypeCode = contact.MemberType,
                        InstituteContactId = contact.CompanyId
                    };
                    // A parentkey in the URL links the upload to a selector detail row. Its parent
                    // selector is stored in PayMethod, and its PAGE_KEY becomes the return page
                    // key. If a parentkey is given but no selector is found, the upload stops
                    // before any file is written.
                    Guid parentKey = Transform.ToType<Guid>(MWeb.GetUrlParam(Request, "parentkey", ""), Guid.Empty);
                    if (parentKey != Guid.Empty)
                    {
                        using (DataTable dataTable = McGladrey.Library.MData.ReadQuery("\r\nselect dbo.fr_wv_SeqnToSelector(PAGE_KEY, PAGE_CODE) 'PARENT_SELECTOR', PAGE_KEY\r\n\tfrom dbo.tr_wv_SelectorDetail \r\n\twhere DETAIL_KEY = @parentKey;", CommandType.Text, McGladrey.Library.MData.NewSqlParameter("@parentKey", SqlDbType.UniqueIdentifier, parentKey)))
                        {
                            if (dataTable != null && dataTable.Rows.Count > 0)
                            {
                                parentSelector = Transform.ColumnToType(dataTable.Rows[0], "PARENT_SELECTOR", "", 50);
                                pageKeyFromPageSelector = Transform.ColumnToType<int>(dataTable.Rows[0], "PAGE_KEY", 0);
                            }
                        }

                        if (Extensions.IsNullOrEmpty(parentSelector))
                        {
                            Log.WriteLog(LogLevel.Error, "Error inserting Activity: Unable to retrieve parent selector");
                            lblMessage.Visible = true;
                            lblMessage.Text = "Error inserting Activity: Unable to retrieve parent selector";
                            return;
                        }

                        newActivity.PayMethod = parentSelector;
                    }

                    // The folder is created and the file written before the row is validated and
                    // saved. If either step fails, the file is deleted so that no file is left
                    // without a row. Because of the &&, Save is not attempted when Validate fails,
                    // and the iBO errors are logged after each step.
                    string path = string.Format("{0}{1}\\{2}\\{3}", PhysicalPath(), effectiveYear, ddlCategory.SelectedItem.Value, selectedId);
                    McGladrey.Library.MFile.EnsurePath(path);
                    uplUpload.PostedFile.SaveAs(path + "\\" + safeFileName);
                    bool saved = newActivity.Validate();
                    IXREMEX.wvSuite.Models.ImisObjects.LogIboErrors("newActivity.Validate", newActivity);
                    saved = saved && newActivity.Save();
                    IXREMEX.wvSuite.Models.ImisObjects.LogIboErrors("newActivity.Save", newActivity);
                    if (!saved)
                    {
                        File.Delete(path + "\\" + safeFileName);
                        lblMessage.Text = "There was a problem saving your upload. Please try again later.";
                        lblMessage.Visible = true;
                        return;
                    }
                    // pageKeyFromPageSelector is the parent's PAGE_KEY, or 0 when no parentkey was
                    // given.
                    MWeb.Redirect(IXREMEX.wvSuite.Models.Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, selectedId, pageKeyFromPageSelector));
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LogLevel.Error, "Error inserting Activity: {0}", ex.Message);
                    lblMessage.Text = "There was a problem saving your upload. Please try again later.";
                    lblMessage.Visible = true;
                }
            }
            else
            {
                try
                {
                    // Loads the existing row by SEQN and overwrites only the editable fields; the
                    // category and file fields stay as stored.
                    CActivity updActivity = new CActivity(iiMisUser, Convert.ToInt32(ViewState["SEQN"]))
                    {
                        Description = txtDescription.Text,
                        SourceCode = ddlAttachmentType.SelectedValue,
                        UserField1 = effectiveYear,
                        UserField6 = effectiveDate,
                        UserField7 = throughDate
                    };
                    // The loaded row must belong to the selected contact. A SEQN that points at
                    // another contact's row is never validated or saved.
                    if (updActivity.ContactId != selectedId)
                    {
                        lblMessage.Visible = true;
                        lblMessage.Text = "File Upload not found for this contact.";
                        return;
                    }
                    // PayMethod holds the parent selector written at insert time, and it is used
                    // after saving to find the return page. LogUpdates runs before Validate and
                    // Save, so it records the submitted values even if the save then fails.
                    parentSelector = updActivity.PayMethod;
                    LogUpdates(ViewState["SEQN"].ToString());
                    bool saved = updActivity.Validate();
                    IXREMEX.wvSuite.Models.ImisObjects.LogIboErrors("updActivity.Validate", updActivity);
                    saved = saved && updActivity.Save();
                    IXREMEX.wvSuite.Models.ImisObjects.LogIboErrors("updActivity.Save", updActivity);
                    if (!saved)
                    {
                        lblMessage.Visible = true;
                        lblMessage.Text = "Error updating Activity. See log for details.";
                        return;
                    }
                    // The page key comes from the SQL selector-to-key function, and a row without
                    // a parent selector gives 0.
                    pageKeyFromPageSelector = GetPageKeyFromPageSelector(parentSelector, selectedId);
                    MWeb.Redirect(IXREMEX.wvSuite.Models.Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, selectedId, pageKeyFromPageSelector));
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LogLevel.Error, "Error updating Activity: {0}", ex.Message);
                    lblMessage.Visible = true;
                    lblMessage.Text = "Error updating Activity. See log for details.";
                }
            }
        }

        /// <summary>
        /// Trims the configured upload root and adds a trailing backslash if none is present. For
        /// example, "D:\Uploads " becomes "D:\Uploads\", and "D:\Uploads\" is left as it is.
        /// VirtualPath below does the same with "/".
        /// </summary>
        private static string PhysicalPath()
        {
            var config = McGladrey.Library.IMIS.GetSystemConfig("IXREMEX.wvFileUpload.UploadPath", true);
            return config.Trim() + (config.Trim().EndsWith("\\", StringComparison.Ordinal) ? "" : "\\");
        }

        private static string VirtualPath()
        {
            var config = McGladrey.Library.IMIS.GetSystemConfig("IXREMEX.wvFileUpload.UploadVirtualPath", true);
            return config.Trim() + (config.Trim().EndsWith("/", StringComparison.Ordinal) ? "" : "/");
        }

        /// <summary>
        /// Collects every failed check into one message, rather than stopping at the first.
        /// Category is required only for new uploads, because it is locked on edit. Attachment type
        /// is always required. Year is required only when its prompt exists. A file is required
        /// only for new uploads. lblMessage is hidden when all checks pass.
        /// </summary>
        private bool ValidateFields(bool isNew)
        {
            bool isValid = true;
            StringBuilder stringBuilder = new StringBuilder();
            if (isNew && ddlCategory.SelectedValue.IsNullOrEmpty())
            {
                isValid = false;
                stringBuilder.AppendLineFormat("{0} is required.", _productType.SubtypePrompt);
            }

            if (ddlAttachmentType.SelectedValue.IsNullOrEmpty())
            {
                isValid = false;
                stringBuilder.AppendLineFormat("{0} is required.", _productType.SourcePrompt);
            }

            if (!_productType.Uf1Prompt.IsNullOrEmpty() && ddlEffectiveYear.SelectedValue.IsNullOrEmpty())
            {
                isValid = false;
                stringBuilder.AppendLineFormat("{0} is required.", _productType.Uf1Prompt);
            }

            if (isNew && uplUpload.PostedFile.FileName.IsNullOrEmpty())
            {
                isValid = false;
                stringBuilder.AppendLineFormat("{0} is required.", _productType.Uf2Prompt);
            }

            if (isNew && !uplUpload.PostedFile.FileName.IsNullOrEmpty())
            {
                // The blacklist config is upper-cased and split into trimmed entries.
                // Path.GetExtension keeps the leading dot, so only entries written with the dot
                // match. For example, ".EXE" blocks "setup.exe", while "EXE" does not.
                var extensionBlacklist = McGladrey.Library.IMIS.GetSystemConfig("IXREMEX.wvFileUpload.ExtensionBlacklist", true).ToUpper();
                List<string> blockedExtensions = extensionBlacklist.SplitTrim();
                string extension = Path.GetExtension(uplUpload.PostedFile.FileName);
                if (blockedExtensions.Contains(extension.ToUpper()))
                {
                    isValid = false;
                    stringBuilder.AppendLine("Policy prevents uploading attachments of this type.");
                }
            }

            lblMessage.Visible = !isValid;
            lblMessage.Text = MWeb.TextToHtml(stringBuilder.ToString());
            return isValid;
        }

        /// <summary>
        /// Saves nothing and only works out where to return. For an existing row, it reads
        /// PAY_METHOD by SEQN and maps it through GetPageKeyFromPageSelector. For a new row, it
        /// uses the parentkey's PAGE_KEY directly, which matches the key the insert path would
        /// redirect to.
        /// </summary>
        protected void CancelClick(object sender, EventArgs e)
        {
            if (!_isLicensed || IsContentDesignMode)
                return;
            int pageKeyFromPageSelector = 0;
            string selectedId = IMIS.GetSelectedID(Request);
            if (!ViewState["SEQN"].ToString().Trim().IsNullOrEmpty())
            {
                SqlParameter[] parameterArray = new SqlParameter[1]
                {
                    McGladrey.Library.MData.NewSqlParameter("@pagekey", SqlDbType.Int, ViewState["SEQN"])
                };
                string parentSelector = Transform.ToType<string>(McGladrey.Library.MData.ExecuteScalar("select PAY_METHOD from dbo.Activity where SEQN = @pagekey;", CommandType.Text, parameterArray), "");
                pageKeyFromPageSelector = GetPageKeyFromPageSelector(parentSelector, selectedId);
            }
            else
            {
                Guid parentKey = Transform.ToType<Guid>(MWeb.GetUrlParam(Request, "parentkey", ""), Guid.Empty);
                if (parentKey != Guid.Empty)
                {
                    using (DataTable dataTable = McGladrey.Library.MData.ReadQuery("select PAGE_KEY from dbo.tr_wv_SelectorDetail where DETAIL_KEY = @parentKey;", CommandType.Text, McGladrey.Library.MData.NewSqlParameter("@parentKey", SqlDbType.UniqueIdentifier, parentKey)))
                    {
                        if (dataTable != null && dataTable.Rows.Count > 0)
                            pageKeyFromPageSelector = Transform.ColumnToType<int>(dataTable.Rows[0], "PAGE_KEY", 0);
                    }
                }
            }

            MWeb.Redirect(IXREMEX.wvSuite.Models.Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, selectedId, pageKeyFromPageSelector));
        }

        /// <summary>
        /// Delete runs only for an existing SEQN and a user who passes the delete role check;
        /// otherwise a message is shown.
        /// </summary>
        protected void DeleteClick(object sender, EventArgs e)
        {
            if (!_isLicensed || IsContentDesignMode)
                return;
            string id = IMIS.GetSelectedID(Request);
            int plPageKey = Transform.ToType<int>(ViewState["SEQN"], 0);
            if (plPageKey == 0)
            {
                lblMessage.Text = "File has not been uploaded yet.";
                lblMessage.Visible = true;
            }
            else if (!UserMayDelete())
            {
                lblMessage.Text = "You are not permitted to Delete.";
                lblMessage.Visible = true;
            }
            else
            {
                try
                {
                    SqlParameter[] selectorParameters = new SqlParameter[3]
                    {
                        McGladrey.Library.MData.NewSqlParameter("@pagekey", SqlDbType.Int, plPageKey),
                        McGladrey.Library.MData.NewSqlParameter("@ActivityType", SqlDbType.VarChar, 10, ActivityType),
                        McGladrey.Library.MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, id)
                    };
                    // The PAY_METHOD lookup also checks the activity type and the selected
                    // contact. A null result is treated as no matching row, so another contact's
                    // SEQN is refused before anything is deleted.
                    object payMethod = McGladrey.Library.MData.ExecuteScalar("select PAY_METHOD from dbo.Activity where SEQN = @pagekey and ACTIVITY_TYPE = @ActivityType and ID = @id;", CommandType.Text, selectorParameters);
                    if (payMethod == null)
                    {
                        lblMessage.Text = "File Upload not found for this contact.";
                        lblMessage.Visible = true;
                        return;
                    }
                    string parentSelector = Transform.ToType<string>(payMethod, "");
                    // The return page key is resolved before the stored procedure runs. The
                    // procedure receives the row key, the logged-in ID, the activity type and the
                    // EnableLogging flag.
                    var pageKeyFromPageSelector = GetPageKeyFromPageSelector(parentSelector, id);
                    SqlParameter[] deleteParameters = new SqlParameter[4]
                    {
                        McGladrey.Library.MData.NewSqlParameter("@plPagekey", SqlDbType.Int, plPageKey),
                        McGladrey.Library.MData.NewSqlParameter("@psImisId", SqlDbType.VarChar, IMIS.GetLoggedInID()),
                        McGladrey.Library.MData.NewSqlParameter("@psActivityType", SqlDbType.VarChar, 10, ActivityType),
                        McGladrey.Library.MData.NewSqlParameter("@pbEnableLogging", SqlDbType.Bit, EnableLogging)
                    };
                    McGladrey.Library.MData.ExecuteNonQuery("pr_wv_DeleteAndLogUpload", CommandType.StoredProcedure, deleteParameters);
                    MWeb.Redirect(IXREMEX.wvSuite.Models.Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, id, pageKeyFromPageSelector));
                }
                catch (Exception ex)
                {
                    // Unlike the other handlers, this logs the full exception text, not just its
                    // message.
                    Log.WriteLog(LogLevel.Error, "Unable to Delete File Upload: {0}", ex.ToString());
                    lblMessage.Text = "Unable to delete File Upload. See log for details.";
                    lblMessage.Visible = true;
                }
            }
        }

        /// <summary>
        /// Fills the year list in descending order, from next year down to five years back, which
        /// is seven entries. For example, with current year Y the list runs Y+1, Y, …, Y-5. Years
        /// are formatted with the invariant culture.
        /// </summary>
        private void LoadEffectiveYear()
        {
            ddlEffectiveYear.Items.Clear();
            int year = DateTime.Today.Year + 1;
            while (year >= DateTime.Today.Year - 5)
            {
                ddlEffectiveYear.Items.Add(year.ToString(CultureInfo.InvariantCulture));
                --year;
            }
        }

        /// <summary>
        /// An empty selector returns 0 without querying. Otherwise the SQL function maps the
        /// selector, ReturnPageCode and contact ID to a page key, and a null or non-integer result
        /// becomes 0. The update, cancel and delete paths use this; the insert path takes PAGE_KEY
        /// directly.
        /// </summary>
        private int GetPageKeyFromPageSelector(string parentSelector, string id)
        {
            if (parentSelector.IsNullOrEmpty())
                return 0;
            SqlParameter[] parameterArray = new SqlParameter[3]
            {
                McGladrey.Library.MData.NewSqlParameter("@parentSelector", SqlDbType.NVarChar, 50, parentSelector),
                McGladrey.Library.MData.NewSqlParameter("@returnPageCode", SqlDbType.NVarChar, 30, ReturnPageCode),
                McGladrey.Library.MData.NewSqlParameter("@id", SqlDbType.NVarChar, 10, id)
            };
            return Transform.ToType<int>(
                McGladrey.Library.MData.ExecuteScalar("select dbo.fr_wv_SelectorToSeqn(@parentSelector, @returnPageCode, @id);", CommandType.Text, parameterArray),
                0);
        }

        /// <summary>
        /// Both role checks pass the configured role string to Helper.UserHasRole, and its rules
        /// decide the result.
        /// </summary>
        private bool UserMayUpload()
        {
            return IXREMEX.wvSuite.Models.Helper.UserHasRole(AllowedUploadRoles);
        }

        private bool UserMayDelete()
        {
            return IXREMEX.wvSuite.Models.Helper.UserHasRole(AllowedDeleteRoles);
        }

        /// <summary>
        /// Does nothing unless EnableLogging is set. It passes the submitted control values,
        /// including the raw nullable picker dates, rather than the IboNullDateTime substitution
        /// that UploadClick applies to the row.
        /// </summary>
        private void LogUpdates(string seqn)
        {
            if (!EnableLogging)
                return;
            SqlParameter[] parameterArray = new SqlParameter[8];
            parameterArray[0] = McGladrey.Library.MData.NewSqlParameter("@plPageKey", SqlDbType.Int, Transform.ToType<int>(seqn, 0));
            parameterArray[1] = McGladrey.Library.MData.NewSqlParameter("@psImisId", SqlDbType.VarChar, 10, IMIS.GetLoggedInID());
            parameterArray[2] = McGladrey.Library.MData.NewSqlParameter("@psSourceCode", SqlDbType.VarChar, 40, ddlAttachmentType.SelectedValue);
            parameterArray[3] = McGladrey.Library.MData.NewSqlParameter("@psDescription", SqlDbType.VarChar, 255, txtDescription.Text);
            parameterArray[4] = McGladrey.Library.MData.NewSqlParameter("@psUf1", SqlDbType.VarChar, 255, ddlEffectiveYear.SelectedValue);
            parameterArray[5] = McGladrey.Library.MData.NewSqlParameter("@psActivityType", SqlDbType.VarChar, 10, ActivityType);
            parameterArray[6] = McGladrey.Library.MData.NewSqlParameter("@pxEffectiveDate", SqlDbType.DateTime, dtp_EffectiveDate.SelectedDate, ParameterDirection.Input, true, 0, 0);
            parameterArray[7] = McGladrey.Library.MData.NewSqlParameter("@pxThroughDate", SqlDbType.DateTime, dtp_ThroughDate.SelectedDate, ParameterDirection.Input, true, 0, 0);
            McGladrey.Library.MData.ExecuteNonQuery("pr_wv_LogUploadUpdates", CommandType.StoredProcedure, parameterArray);
        }
    }
}
