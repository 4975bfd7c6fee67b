namespace IXREMEX.wvHeader
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Text;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Web.Security;
	using Asi.Business.ContentManagement;
	using Asi.Web.UI.WebControls;
	using IXREMEX.wvSuite.Models;
	using McGladrey.Library;
	using AntiXss = System.Web.Security.AntiXss.AntiXssEncoder;

/// <summary>
/// wvHeader7 DisplayPage
/// </summary>
/// <remarks>
/// DisplayPage is part of wvSuite 20.2
/// </remarks>
public partial class DisplayPage : iPartDisplayBase
{

	private bool _isLicensed;
	
	/// <summary>
	/// Returns the page's primary table only when that table has a SELECTOR_SINGLE column, which
	/// QueryFindParentSelector filters on.
	/// </summary>
	private const string QueryFindPrimaryTable =
		@"
select gt.SUBSTITUTE
    from dbo.Gen_Tables gt
    join dbo.UD_Field uf
        on uf.TABLE_NAME = gt.SUBSTITUTE
    where gt.TABLE_NAME = 'CCW_PAGEPRIMARYTABLE'
        and gt.CODE = @pageCode
        and uf.FIELD_NAME = 'SELECTOR_SINGLE';
";

	/// <summary>
	/// The table name cannot be a SQL parameter, so {0} is filled by string.Format with the table
	/// found by QueryFindPrimaryTable; the bracket quoting is the only protection around that name.
	/// </summary>
	private const string QueryFindParentSelector =
		@"
declare @nselector nvarchar(50), @selector varchar(50);
select @nselector = dbo.fr_wv_SeqnToSelector(@currentPageKey, @pageCode);
set @selector = convert(varchar(50), @nselector);
select SELECTOR_PARENT
from dbo.[{0}]
where ID = @selectedId
and SELECTOR_SINGLE = @selector;
";

	private const string QueryFindParentPageKey =
		@"
select dbo.fr_wv_SelectorToSeqn(@parentSelector, @returnPageCode, @selectedId);
";

	private const string QueryFindActivityParentSelector = @"
select PAY_METHOD from dbo.Activity where SEQN = @currentPageKey;
";

	private const string QueryFindFileUploadPageKey = @"
select PAGE_KEY from dbo.tr_wv_SelectorDetail where DETAIL_KEY = @key;
";


#region Web Form Designer generated code

#region Common Part

// Create a new instance of the object that implements the Common Part
public override ContentItem CreateContentItem()
{
	// The content key ties the settings object to this content item.
	CommonClass commonClass = new CommonClass();
	commonClass.ContentItemKey = ContentItemKey;
	return commonClass;
}

#endregion

#region Additional Configuration Properties

// The default string name
public string SectionTitle {
	get { return (string) ViewState["SectionTitle"] ?? string.Empty; }
	set { ViewState["SectionTitle"] = value; } 
}

// A page or web address
public string ReturnURL {
	get { return (string) ViewState["ReturnURL"] ?? string.Empty; }
	set { ViewState["ReturnURL"] = value; } 
}

// Send the current IMIS ID as a query string parameter
public bool IncludeIdOnUrl {
	get { return ((bool?) ViewState["IncludeIdOnUrl"]).GetValueOrDefault(); }
	set { ViewState["IncludeIdOnUrl"] = value; } 
}

// Optional return page code
public string ReturnPageCode {
	get { return (string) ViewState["ReturnPageCode"] ?? string.Empty; }
	set { ViewState["ReturnPageCode"] = value; } 
}

// Associated page code
public string PageCode {
	get { return (string) ViewState["PageCode"] ?? string.Empty; }
	set { ViewState["PageCode"] = value; } 
}

// Setting to enable JumpLinks
public CommonClass.JumpLinkMode JumpLinks {
	get { return ((CommonClass.JumpLinkMode?) ViewState["JumpLinks"]).GetValueOrDefault(); }
	set { ViewState["JumpLinks"] = value; } 
}

// Optional custom button label
public string ActionButtonLabel {
	get { return (string) ViewState["ActionButtonLabel"] ?? string.Empty; }
	set { ViewState["ActionButtonLabel"] = value; } 
}

// Optional custom button required role
public string ActionButtonRequiredRole {
	get { return (string) ViewState["ActionButtonRequiredRole"] ?? string.Empty; }
	set { ViewState["ActionButtonRequiredRole"] = value; } 
}

// Optional custom button procedure name
public string ActionButtonProcedure {
	get { return (string) ViewState["ActionButtonProcedure"] ?? string.Empty; }
	set { ViewState["ActionButtonProcedure"] = value; } 
}

#endregion

protected override void CreateChildControls()
{
	base.CreateChildControls();
}

#endregion

// OnInit event
protected override void OnInit(EventArgs e)
{
	base.OnInit(e);
	
	Maintenance.CheckAndRun(Application);
	Helper.Init(Page);
	
	// ensure we have a valid license
	License license = new License(CommonClass.ProductKeyword);
	_isLicensed = license.VerifyLicense();
	if (!_isLicensed)
	{
		lblLicenseError.Text = license.UnlicensedMessage();
		lblLicenseError.Visible = true;
		Log.WriteLog(LogLevel.Error, "{0} license check failed (OnInit)", CommonClass.ProductKeyword);
		// Child controls are disabled so the unlicensed header takes no input.
		MWeb.DisableAllChildControls(TheHeader);
	}
}

// Method to display configuration info when in contentDesignMode.
private void ShowConfigurationInfo()
{
	// Configuration text is shown only to page designers.
	if (!IsContentDesignMode)
	{
		ConfigDisplay.Visible = false;
		return;
	}
	
	StringBuilder sb = new StringBuilder();
	sb.AppendFormat("Section title: {0}<br/>", SectionTitle);
	sb.AppendFormat("Page code: {0}<br/>", PageCode);
	sb.AppendFormat("Jump links: {0}<br/>", JumpLinks);
	sb.AppendFormat("Return URL: {0}<br/>", ReturnURL);
	sb.AppendFormat("Include ID on URL: {0}<br/>", IncludeIdOnUrl);
	sb.AppendFormat("Return pagecode: {0}<br/>", ReturnPageCode);
	sb.AppendFormat("Action button: \"{0}\" -> {1}<br/>", ActionButtonLabel, ActionButtonProcedure);
	sb.Append(Helper.VersionInformation());

	ConfigDisplay.Text = sb.ToString();
	ConfigDisplay.Visible = true;
}

// OnLoad event
protected override void OnLoad(EventArgs e)
{
	base.OnLoad(e);
	
	EnsureChildControls();

	ShowConfigurationInfo();

	// Without a license, the config text is still shown but no header content is built.
	if (!_isLicensed) { return; }
	
	DisplaySelectedName();
	DisplayJumpLinks();
	DisplayCustomButton();
	
	ShowPanelHeader = false;
}

// Determine if custom button should be displayed.  It should be displayed only if the current user has a required role.
private void DisplayCustomButton()
{
	// The button shows only with a non-empty label and the required role; an empty label hides it
	// whatever the role.
	if (!string.IsNullOrEmpty(ActionButtonLabel) && Helper.UserHasRole(ActionButtonRequiredRole))
	{
		btnCustom.Text = ActionButtonLabel;
		btnCustom.Visible = true;
	}
	else
	{
		btnCustom.Visible = false;
	}
}

// OnPreRender method - check validity of URL state
protected override void OnPreRender(EventArgs e)
{
	// Requirement checks run at PreRender, after postback event handlers have run.
	base.OnPreRender(e);
	
	CheckRequirements();
}

// Determine if we should show the 'Requirement Missing' message instead of the Return button.
private void CheckRequirements()
{
	if (PageCode.IsNullOrEmpty()) { return; }
	
	string loginId = IMIS.GetLoggedInID(), selectedImisId = IMIS.GetSelectedID(Request);
	bool newRecord = MWeb.GetUrlParam(Request, "new");
	// A missing or non-numeric pagekey becomes 0.
	int currentPageKey = Transform.ToType<int>(MWeb.GetUrlParam(Request, "pagekey", "0"), 0);

	bool unmet = Helper.HasUnmetRequirements(loginId, selectedImisId, PageCode, currentPageKey, newRecord);
	bool accessAllowed = Helper.CheckPageAccess(_isLicensed, currentPageKey, PageCode, loginId);

	// The missing-requirements message replaces the Return button only when the user may access
	// the page; otherwise Return is always shown.
	if (accessAllowed && unmet)
	{
		btnReturn.Visible = false;
		lblMissingRequirements.Visible = true;
	}
	else
	{
		btnReturn.Visible = true;
		lblMissingRequirements.Visible = false;
	}
}

// Method to display jump links above the page header when requested
private void DisplayJumpLinks()
{
	JumpLinkPanel.Visible = false;
	
	// With no validators on the page there is nothing to link to, so the panel stays hidden even
	// in Always mode.
	if (JumpLinks == CommonClass.JumpLinkMode.Never || Page.Validators.Count == 0) { return; }
	// OnError mode needs a submitted form, since validation results only mean something after a
	// postback.
	if (JumpLinks == CommonClass.JumpLinkMode.OnError && !IsPostBack) { return; }

	var groupResults = new Dictionary<string, bool>();
	bool allGroupsValid = true;
	foreach (BaseValidator validator in this.Page.Validators)
	{
		// Groups containing "__Sheet" belong to panel tabs and get no link.
		if (validator.ValidationGroup.Contains("__Sheet"))
		{
			// Panel tabs don't have a need for JumpLinks.
			continue;
		}
		// Each group is validated once, on first sight; later validators in the same group only
		// read the IsValid already set.
		if (!groupResults.ContainsKey(validator.ValidationGroup))
		{
			groupResults.Add(validator.ValidationGroup, true);
			Page.Validate(validator.ValidationGroup);
		}

		if (!validator.IsValid)
		{
			groupResults[validator.ValidationGroup] = false;
			allGroupsValid = false;
		}
	}

	// Only Always mode shows the panel when every group passed.
	if (allGroupsValid && JumpLinks != CommonClass.JumpLinkMode.Always) { return; }

	JumpLinkPanel.Visible = true;

	string websiteRoot = MWeb.GetWebsiteRoot(Request);
	string pathAndQuery = Page.Request.Url.PathAndQuery;
	string fullUrl = string.Concat(websiteRoot, pathAndQuery);
	GenTable pageParts = Lookups.Lookup("CCW_PAGEPART");
	
	var uri = new UriBuilder(fullUrl);
	if ((uri.Scheme == "http" && uri.Port == 80) || (uri.Scheme == "https" && uri.Port == 443))
	{
		uri.Port = -1;// remove the port because it is not needed
	}
	foreach (KeyValuePair<string, bool> item in groupResults)
	{
	    HtmlGenericControl container = new HtmlGenericControl("div");
	    // The validation group name doubles as the fragment, so each link jumps to the anchor of
	    // that group on this same page.
	    uri.Fragment = item.Key;
	    HyperLink groupLink = new HyperLink()
	    {
	        Text = pageParts.Items.Lookup(item.Key, item.Key), // Lookup text for tab, if available
	        NavigateUrl = uri.ToString()
	    };
	    container.Controls.Add(groupLink);
	
	    HtmlGenericControl dash = new HtmlGenericControl("span") { InnerText = " - " };
	    HtmlGenericControl statusText = new HtmlGenericControl("span");
	    if (item.Value == false)
	    {
	        // Group is not valid
	        container.Controls.Add(dash);
	        statusText.InnerText = "required fields missing";
	        statusText.Attributes["class"] = "wvHeaderJumpText";
	        container.Controls.Add(statusText);
	    }
	    else if (IsPostBack)
	    {
	        // Group is valid
	        container.Controls.Add(dash);
	        statusText.InnerText = "OK";
	        container.Controls.Add(statusText);
	    }
	
	    JumpLinkPanel.Controls.Add(container);
	}
}

// Method to display the LastName (FirstName) in the Title
private void DisplaySelectedName()
{
	// The name is set on first load only and kept across postbacks through the label's state.
	if (IsPostBack) { return; }

	string selectedImisId = IMIS.GetSelectedID(Request);

	// Encode the name to prevent XSS attacks
	string selectedName = string.Format(SectionTitle, ContactDetails.GetContact(selectedImisId, false).RecordName);
	lblName.Text = AntiXss.HtmlEncode(selectedName, true);
}

// Public function to execute when DataBinding event is called.
public override void DataBind()
{
	base.DataBind();
}

#region User Interface

protected void ReturnClick(object sender, EventArgs e)
{
	if (!_isLicensed || IsContentDesignMode) { return; }

	// Get parameters and redirect to the page designated as the return page.
	string selectedImisId = IMIS.GetSelectedID(Request);
	int currentPageKey = Transform.ToType<int>(MWeb.GetUrlParam(Request, "pagekey", "0"), 0);

	MWeb.Redirect(GetReturnUrl(selectedImisId, currentPageKey));
}

protected void CustomClick(object sender, EventArgs e)
{
	if (!_isLicensed || IsContentDesignMode) { return; }

	// Get parameters and use them to call the stored procedure defined in the ActionButtonProcedure field.  If the call succeeds, redirect to the URL specified in the Return URL field.
	string loginId = IMIS.GetLoggedInID();
	string selectedImisId = IMIS.GetSelectedID(Request);
	int currentPageKey = Transform.ToType<int>(MWeb.GetUrlParam(Request, "pagekey", "0"), 0);
	// The return URL is built before the procedure runs, so it reflects the record state before
	// the action.
	string url = GetReturnUrl(selectedImisId, currentPageKey);

	using (SqlCommand cmd = new SqlCommand())
	{
		cmd.CommandType = CommandType.StoredProcedure;
		cmd.CommandText = ActionButtonProcedure;
		cmd.Parameters.Add(MData.NewSqlParameter("@pageKey", SqlDbType.Int, currentPageKey, ParameterDirection.Input, false, 0, 0));
		cmd.Parameters.Add(MData.NewSqlParameter("@iMISID", SqlDbType.VarChar, 10, loginId, ParameterDirection.Input, false));
		// One hour, because the configured procedure may run long work.
		cmd.CommandTimeout = 3600;

		using (DataTable dt = MData.ReadQuery(cmd))
		{
			// A procedure returning no rows leaves the user on the page with no message and no
			// redirect.
			if (dt.Rows.Count == 0) { return; }

			var row = dt.Rows[0];
			// A missing RETURN_VALUE counts as -1, which is treated as failure.
			int result = Transform.ColumnToType<int>(row, "RETURN_VALUE", -1);
			string resultMessage = Transform.ColumnToType(row, "RETURN_MESSAGE", "", 255);

			// Negative results show the procedure's message, capped at 255 characters, and stay on
			// the page; zero or positive redirects.
			if (result < 0)
			{
				lblResultSP.Text = AntiXss.HtmlEncode(resultMessage, true);
				return;
			}

			MWeb.Redirect(url);
		}
	}
}

// Method to assemble the URL of the next page from parameters in the config.
private string GetReturnUrl(string selectedImisId, int currentPageKey)
{
	int returnPageKey = 0;

	// Are we returning to a page with a supporting record set?
	if (ReturnPageCode.IsNullOrEmpty())
	{
		return Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, selectedImisId, 0, "", false, "");
	}

	string parentSelector = "";

	// some custom PAGE_CODE processing
	switch (PageCode)
	{
		case "FileUpload":
			// The inbound pageKey should never be 0.  If it is 0, we'll get it from the file upload key parameter.
			if (currentPageKey > 0)
			{
				parentSelector = Transform.ToType<string>(MData.ExecuteScalar(
					QueryFindActivityParentSelector,
					CommandType.Text,
					MData.NewSqlParameter("@currentPageKey", SqlDbType.Int, currentPageKey, ParameterDirection.Input, false, 0, 0)),
					""
				);
			}
			else
			{
				// Get the PAGE_KEY for the file upload.
				Guid parentKey = Transform.ToType<Guid>(MWeb.GetUrlParam(Request, "parentkey", ""), Guid.Empty);
				if (parentKey != Guid.Empty)
				{
					using (DataTable dt = MData.ReadQuery(
						QueryFindFileUploadPageKey,
						CommandType.Text,
						MData.NewSqlParameter("@key", SqlDbType.UniqueIdentifier, parentKey, ParameterDirection.Input, false, 0, 0))
					)
					{
						if (dt != null && dt.Rows.Count > 0)
						{
							returnPageKey = Transform.ColumnToType<int>(dt.Rows[0], "PAGE_KEY", 0);
						}
					}
				}
			}
			break;

		// Activity and Relationships do no parent lookup and return with page key 0.
		case "Activity":
		case "Relationships":
			break;

		default:
			if (!PageCode.IsNullOrEmpty())
			{
				string pageTable = Transform.ToType<string>(MData.ExecuteScalar(
					QueryFindPrimaryTable,
					CommandType.Text,
					MData.NewSqlParameter("@pageCode", SqlDbType.VarChar, 60, PageCode, ParameterDirection.Input, false)),
					""
				);

				// If pageTable came back empty, the formatted query names dbo.[] and the lookup
				// fails.
				parentSelector = Transform.ToType<string>(MData.ExecuteScalar(
					string.Format(QueryFindParentSelector, pageTable),
					CommandType.Text,
					MData.NewSqlParameter("@selectedId", SqlDbType.VarChar, 10, selectedImisId, ParameterDirection.Input, false),
					MData.NewSqlParameter("@currentPageKey", SqlDbType.Int, currentPageKey, ParameterDirection.Input, false, 0, 0),
					MData.NewSqlParameter("@pageCode", SqlDbType.VarChar, 60, PageCode, ParameterDirection.Input, false)),
					""
				);
			}
			break;
	}

	// The parent's page key is resolved only when a selector was found; an empty selector keeps
	// any key already set.
	if (!parentSelector.IsNullOrEmpty())
	{
		returnPageKey = Transform.ToType<int>(MData.ExecuteScalar(
			QueryFindParentPageKey,
			CommandType.Text,
			MData.NewSqlParameter("@parentSelector", SqlDbType.NVarChar, 50, parentSelector, ParameterDirection.Input, false),
			MData.NewSqlParameter("@returnPageCode", SqlDbType.NVarChar, 30, ReturnPageCode, ParameterDirection.Input, false),
			MData.NewSqlParameter("@selectedId", SqlDbType.VarChar, 10, selectedImisId, ParameterDirection.Input, false)),
			0
		);
	}
	return Helper.BuildUrl(ReturnURL, IncludeIdOnUrl, selectedImisId, returnPageKey, "", false, "");
}

#endregion
}
}
