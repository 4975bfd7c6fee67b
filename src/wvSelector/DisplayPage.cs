/*
 * Runs a configured query, shows its rows in a paged grid with a click-through link on each row,
 * can render input fields for the query's user parameters, and lets permitted users create a new
 * record through stored procedures. All configuration sits in ViewState-backed properties that
 * fall back to empty, false or 0 when nothing is stored. OnInit checks the license, then OnLoad
 * calls RefreshForm on every request; RefreshForm computes the page lock, wires the grid's
 * NeedDataSource, ColumnCreated and ItemDataBound handlers and rebuilds the parameter inputs.
 * OnPreRender runs ShowOrHideAddNew again and forces a rebind. During that rebind NeedDataSource
 * collects filter values through GetFilterParams, and ItemDataBound reads the _pageLocked flag
 * that RefreshForm set earlier in the same request.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.WebControls;
using Asi;
using Asi.Business.ContentManagement;
using Asi.Parameters;
using Asi.Web.UI.WebControls;
using McGladrey.Library;
using static McGladrey.Library.AccessControl;
using static McGladrey.Library.IQA;
using IXREMEX.wvSuite.Models;
using Telerik.Web.UI;
using Debug = System.Diagnostics.Debug;
using List = System.Collections.Generic.List<string>;
using Models = IXREMEX.wvSuite.Models;

namespace IXREMEX.wvSelector
{
	/// <summary>
	/// Display page for wvSelector.
	/// </summary>
	public class DisplayPage : iPartDisplayBase
	{
		/// <summary>
		/// Set in OnInit from the license check; OnLoad, DataBind, RefreshForm, FilterClick and
		/// AddClick all stop or hide content when it is false.
		/// </summary>
		private bool _isLicensed;
		/// <summary>
		/// Recomputed by RefreshForm on each load; ItemDataBound and ShowOrHideAddNew treat the
		/// page as locked only when this and LockWithParent are both true.
		/// </summary>
		private bool _pageLocked;

		// Controls
		protected StyledLabel ConfigDisplay;
		protected Label lblLicenseError;
		protected Label lblMissingRequirements;
		protected Panel panContent;
		protected Label lblSelect;
		protected Panel panParams;
		protected Panel panAddNew;
		protected ImageButton btnAdd;
		protected Label lblNewSelector;
		protected TextBox txtNewSelector;
		protected Label lblCreateNewMsg;
		protected Panel panError;
		protected Label lblErrTitle;
		protected Label lblError;
		protected RadGrid radDataTable;

		/// <summary>
		/// Builds the content item for this part, keyed by this part's own ContentItemKey.
		/// </summary>
		public override ContentItem CreateContentItem()
		{
			return new CommonClass { ContentItemKey = this.ContentItemKey };
		}
		#region Properties

		/// <summary>
		/// RefreshForm uses this value as a composite format string, with {0} replaced by the
		/// selected contact's record name; for example "Tables for {0}" becomes "Tables for "
		/// followed by that name, or by nothing if the lookup fails.
		/// </summary>
		public string SectionTitle
		{
			get
			{
				return (string)this.ViewState["SectionTitle"] ?? string.Empty;
			}
			set
			{
				this.ViewState["SectionTitle"] = value;
			}
		}
		public string Instructions
		{
			get
			{
				return (string)this.ViewState["Instructions"] ?? string.Empty;
			}
			set
			{
				this.ViewState["Instructions"] = value;
			}
		}
		/// <summary>
		/// Name of the query the grid runs. GenerateParameterFields checks it first, and
		/// NeedDataSource and GetFilterParams read its parameters.
		/// </summary>
		public string IQAQuery
		{
			get
			{
				return (string)this.ViewState["IQAQuery"] ?? string.Empty;
			}
			set
			{
				this.ViewState["IQAQuery"] = value;
			}
		}
		/// <summary>
		/// Serialized per-parameter settings, parsed by IQA.ParseQuerySettingstoArrayList in
		/// NeedDataSource, GenerateParameterFields and GetFilterParams.
		/// </summary>
		public string IQASettings
		{
			get
			{
				return (string)this.ViewState["IQASettings"] ?? string.Empty;
			}
			set
			{
				this.ViewState["IQASettings"] = value;
			}
		}
		/// <summary>
		/// Column unique names split on IQA.ItemsSeparators; only columns listed here get grid
		/// filtering, and an empty value turns the grid's filter row off.
		/// </summary>
		public string FilterColumns
		{
			get
			{
				return (string)this.ViewState["FilterColumns"] ?? string.Empty;
			}
			set
			{
				this.ViewState["FilterColumns"] = value;
			}
		}
		/// <summary>
		/// Lines split on IQA.LinesSeparators, each with three items split on IQA.ItemsSeparators,
		/// where the first item is a column unique name and the third is its DataFormatString.
		/// </summary>
		public string ColumnFormats
		{
			get
			{
				return (string)this.ViewState["ColumnFormats"] ?? string.Empty;
			}
			set
			{
				this.ViewState["ColumnFormats"] = value;
			}
		}
		/// <summary>
		/// Navigation settings parsed per row in ItemDataBound; when empty, no row gets a
		/// click-through link.
		/// </summary>
		public string NavigationURLs
		{
			get
			{
				return (string)this.ViewState["NavigationURLs"] ?? string.Empty;
			}
			set
			{
				this.ViewState["NavigationURLs"] = value;
			}
		}
		/// <summary>
		/// Page that row links and newly created records redirect to; row links tilde-expand it
		/// first.
		/// </summary>
		public string TargetPage
		{
			get
			{
				return (string)this.ViewState["TargetPage"] ?? string.Empty;
			}
			set
			{
				this.ViewState["TargetPage"] = value;
			}
		}
		/// <summary>
		/// Code of the page this part sits on. It is used to look up the parent selector and lock
		/// state, and it forms the prefix of export file names.
		/// </summary>
		public string CurrentPageCode
		{
			get
			{
				return (string)this.ViewState["CurrentPageCode"] ?? string.Empty;
			}
			set
			{
				this.ViewState["CurrentPageCode"] = value;
			}
		}
		/// <summary>
		/// When true, a locked page (see _pageLocked) hides row edit links and the add-new panel.
		/// </summary>
		public bool LockWithParent
		{
			get
			{
				return (bool?)this.ViewState["LockWithParent"] ?? false;
			}
			set
			{
				this.ViewState["LockWithParent"] = value;
			}
		}
		public bool AllowAdd
		{
			get
			{
				return (bool?)this.ViewState["AllowAdd"] ?? false;
			}
			set
			{
				this.ViewState["AllowAdd"] = value;
			}
		}
		/// <summary>
		/// Selects behaviour in several places. "Activity" and "FileUpload" enable row-level
		/// keyword filtering, those two plus "Relationships" use the parent-selector path in
		/// AddClick, and any other non-empty value uses the create-instance stored procedures.
		/// </summary>
		public string ChildPageType

		{
			get
			{
				return (string)this.ViewState["ChildPageType"] ?? string.Empty;
			}
			set
			{
				this.ViewState["ChildPageType"] = value;
			}
		}
		public bool IncludeIdOnUrl
		{
			get
			{
				return (bool?)this.ViewState["IncludeIdOnUrl"] ?? false;
			}
			set
			{
				this.ViewState["IncludeIdOnUrl"] = value;
			}
		}
		public string AddTooltip
		{
			get
			{
				return (string)this.ViewState["AddTooltip"] ?? string.Empty;
			}
			set
			{
				this.ViewState["AddTooltip"] = value;
			}
		}
		/// <summary>
		/// When true, the user types the new selector value and AddClick calls
		/// pr_wv_CreateInstance; otherwise pr_wv_CreateInstanceAutoSelector is called.
		/// </summary>
		public bool UserAssignSelector
		{
			get
			{
				return (bool?) this.ViewState["UserAssignSelector"] ?? false;
			}
			set
			{
				this.ViewState["UserAssignSelector"] = value;
			}
		}
		public bool EnableLogging
		{
			get
			{
				return (bool?)this.ViewState["EnableLogging"] ?? false;
			}
			set
			{
				this.ViewState["EnableLogging"] = value;
			}
		}
		/// <summary>
		/// These two limits go to Models.Helper.NotMetMaxOpenItem to decide whether another item
		/// may be opened.
		/// </summary>
		public int MaxPrivilege
		{
			get
			{
				return (int?) this.ViewState["MaxPrivilege"] ?? 0;
			}
			set
			{
				this.ViewState["MaxPrivilege"] = value;
			}
		}
		public int MaxUnprivilege
		{
			get
			{
				return (int?)this.ViewState["MaxUnprivilege"] ?? 0;
			}
			set
			{
				this.ViewState["MaxUnprivilege"] = value;
			}
		}
		/// <summary>
		/// Shown in place of the add controls when the open-item limit is reached.
		/// </summary>
		public string MaxItemsText
		{
			get
			{
				return (string) this.ViewState["MaxItemsText"] ?? string.Empty;
			}
			set
			{
				this.ViewState["MaxItemsText"] = value;
			}
		}
		#endregion
		#region Methods

		/// <summary>
		/// Runs for each grid item: it hides the edit link where access or lock rules forbid
		/// editing and builds the navigation link in the ordinal-1 column.
		/// </summary>
		private void RadDataTableItemDataBound(object source, GridItemEventArgs e)
		{
			// Filled from the ordinal-0 column. Table columns are enumerated in ordinal order, so
			// the key is read before the ordinal-1 column builds its URL.
			int key = 0;
			string subkey = null;
			// Only process on bound rows.
			if (!(e.Item is GridDataItem) || NavigationURLs.IsNullOrEmpty()) { return; }
			GridDataItem dataBoundItem = (GridDataItem)e.Item;

			// Apply access control restrictions.
			List userKeywords = Models.Helper.UserKeywords();
			ArrayList navSettings = IQA.ParseNavigationSettingstoArrayList(NavigationURLs);
			// No parsed navigation settings means no links, so there is nothing to enforce either.
			if (navSettings == null || navSettings.Count == 0) { return; }
			// Maps ChildPageType to the access area used when checking keywords, for example
			// "Relationships" maps to TargetArea.Relationships.
			TargetArea targetArea = this.TargetAreaFromChildPageType();
			foreach (DataColumn col in ((DataRowView) dataBoundItem.DataItem).Row.Table.Columns)
			{
				if (col.Caption == "ACCESSKEYWORDS")
				{
					// The cell text is HTML, where an empty value shows as "&nbsp;"; removing it
					// leaves an empty keyword string.
					string tableKeywords = dataBoundItem[col.ColumnName].Text.Trim();
					tableKeywords = tableKeywords.Replace("&nbsp;", "");
					// If the user doesn't have edit access, remove their ability to click through to this table.
					if (AccessControl.KeywordAccess(userKeywords, tableKeywords, targetArea) != AccessControl.Level.Edit || this._pageLocked && this.LockWithParent)
					{
						// Find out which one is actually the edit column
						foreach (DataColumn col2 in ((DataRowView)dataBoundItem.DataItem).Row.Table.Columns)
						{
							// The edit link always lives in the ordinal-1 column. When the keyword
							// column comes later in ordinal order, this clears a link already
							// added earlier in this loop.
							if (col2.Ordinal == 1)
							{
								string editcolname = col2.ColumnName;
								dataBoundItem[editcolname].Controls.Clear();
								break;
							}
						}
					}
				}
				if (col.Caption == "USEREDIT")
				{
					var userEdit = dataBoundItem[col.ColumnName].Text;
					// The cell holds a boolean rendered as text, so only the exact text "False"
					// removes the edit link.
					if (userEdit == "False")
					{
						// Find out which one is actually the edit column
						foreach (DataColumn col2 in ((DataRowView) dataBoundItem.DataItem).Row.Table.Columns)
						{
							if (col2.Ordinal == 1)
							{
								string editcolname = col2.ColumnName;
								dataBoundItem[editcolname].Controls.Clear();
								break;
							}
						}
					}
				}
				if (col.Ordinal == 0)
				{
					// Non-numeric text falls back to 0 through Transform.ToType.
					key = Transform.ToType(dataBoundItem[col.ColumnName].Text, 0);
				}
				// Only the ordinal-1 column, and only when it carries a UniqueName from the query,
				// becomes the link column.
				if (col.Ordinal == 1 && col.ExtendedProperties["UniqueName"] != null)
				{
					if (((DataRowView) dataBoundItem.DataItem).Row.Table.Columns.Contains("SUBKEY"))
					{
						// SUBKEY is optional; when the column is absent, subkey stays null.
						subkey = dataBoundItem["SUBKEY"].Text;
					}
					// The URL carries the selected record ID, this row's key and the optional
					// subkey.
					string url = Models.Helper.BuildUrl(MWeb.GetTildeExpansion(this.TargetPage), this.IncludeIdOnUrl, IMIS.GetSelectedID(this.Request), key, "", false, subkey);
					this.ApplyNavigationSettings(navSettings, col, dataBoundItem, url);
				}
			}
		}

		/// <summary>
		/// Adds a link to the cell for the navigation setting whose UniqueName matches the column.
		/// </summary>
		private void ApplyNavigationSettings(ArrayList navSettings, DataColumn col, GridDataItem item, string url)
		{
			foreach (IQA.NavigationSettings navSetting in navSettings)
			{
				if (navSetting.UniqueName != col.ExtendedProperties["UniqueName"].ToString()) { continue; }
				// Once one link is added the cell has controls, so only the first matching setting
				// produces a link; later matches are skipped.
				if (item[col.ColumnName].Controls.Count != 0) { continue; }
				var link = new LinkButton
				{
					EnableViewState = true,
					PostBackUrl = ""
				};
				// A cell showing "&nbsp;" or nothing still gets a "(blank)" link styled as a
				// no-data message, so the row can still be opened.
				string linkText = item[col.ColumnName].Text.Trim();
				// The grid renders empty cells as "&nbsp;". Such rows still get a clickable
				// "(blank)" link so they can be opened.
				if (linkText.IsNullOrEmpty() || linkText == "&nbsp;")
				{
					link.Text = "(blank)";
					link.CssClass = "wvNoDataMessage";
				}
				else
				{
					link.Text = linkText;
				}
				// NewWindow is parsed as a boolean with false as the fallback, so a missing or
				// unparsable value opens the link in the same window.
				if (Transform.ToType(navSetting.NewWindow, false))
				{
					link.ToolTip = "Click to edit or review in a new window.";
					// The link is handled entirely on the client; the trailing "return
					// cancelEvent();" keeps the LinkButton from posting back.
					link.OnClientClick = "NewWindowNavigate('" + url + "'); return cancelEvent();";
				}
				else
				{
					link.ToolTip = "Click to edit or review.";
					link.OnClientClick = "WindowNavigate('" + url + "'); return cancelEvent();";
				}
				item[col.ColumnName].Controls.Add(link);

			}
		}

		/// <summary>
		/// Only three child types map to an access area; any other value, including empty, maps to
		/// TargetArea.None.
		/// </summary>
		private TargetArea TargetAreaFromChildPageType()
		{
			switch (ChildPageType)
			{
				// Activity and FileUpload share the activity-tracking area, matching the row
				// filtering in RadDataTableNeedDataSource.
				case "Activity": return TargetArea.ActivityTracking;
				case "FileUpload": return TargetArea.ActivityTracking;
				case "Relationships": return TargetArea.Relationships;
			}
			return TargetArea.None;
		}
		/// <summary>
		/// Supplies the grid's data whenever it rebinds, and decides whether filter values come
		/// from the input controls or from stored settings.
		/// </summary>
		private void RadDataTableNeedDataSource(object source, GridNeedDataSourceEventArgs e)
		{
			try
			{
				// Determine whether we need to autoassign subkeys.
				var settings = IQA.PopulateCombinedList(IQA.ParseQuerySettingstoArrayList(this.IQASettings), this.IQAQuery, true);
				bool hasUserParams = false;
				bool paramsReady = false;
				string[] filterParams = null;
				DataView tableData;

				// A query with no combined settings runs unfiltered, with filterParams left null.
				if (settings == null || settings.Count == 0)
				{
					// If no params, don't filter.
					paramsReady = true;
				}
				else
				{
					foreach (CombinedSettings setting in settings)
					{
						// SettingsType "0" marks a user-entered parameter; GenerateParameterFields
						// builds input controls only for these.
						if (setting.SettingsType == "0")
						{
							hasUserParams = true;
							break;
						}
					}
					if (hasUserParams)
					{
						// With user parameters, data loads only on postback, so the first visit
						// shows an empty grid until the user submits Find.
						if (this.IsPostBack)
						{
							filterParams = this.GetFilterParams(true);
							paramsReady = true;
						}
					}
					else
					{
						// With no user parameters, the values come from settings and ViewState
						// instead of controls.
						filterParams = this.GetFilterParams(false);
						paramsReady = true;
					}
				}
				if (!paramsReady) { return; }
				tableData = IQA.GetTableData(this.IQAQuery, filterParams);
				if (tableData.Table.Columns.Contains("ACCESSKEYWORDS"))
				{
					// Access control:  remove data that user can't access.
					if ((ChildPageType == "Activity") || (ChildPageType == "FileUpload"))
					{
						List userKeywords = Models.Helper.UserKeywords();
						int ordinal = tableData.Table.Columns["ACCESSKEYWORDS"].Ordinal;
						foreach (DataRowView dataRow in tableData)
						{
							string tableKeywords = dataRow[ordinal].ToString().Trim();
							tableKeywords = tableKeywords.Replace("&nbsp;", "");
							// Only rows with no access at all are removed. Rows the user can see
							// but not edit stay, and ItemDataBound later removes their edit link.
							if (AccessControl.KeywordAccess(userKeywords, tableKeywords, TargetArea.ActivityTracking) == AccessControl.Level.None)
							{
								dataRow.Delete();
							}
						}
					}
				}
				this.radDataTable.DataSource = tableData;
			}
			catch (Exception ex)
			{
				// On failure the error is logged and the grid is left without a new data source.
				Log.WriteLog(LogLevel.Error, "Error in radDataTable_NeedDataSource {0}", ex);
			}
		}

		/// <summary>
		/// Sets up the grid's export options and starts an export chosen by the trigger's
		/// CommandName. An unmatched command name exports nothing.
		/// </summary>
		private void HandleExport(RadGrid grid, object exportTrigger)
		{
			//Choosing this ensures that the row groupings are not in the export
			grid.ExportSettings.ExportOnlyData = true;
			grid.ExportSettings.OpenInNewWindow = true;
			// File name is the current page code, an underscore, and the UTC time written as
			// year-month-day_hour-minute-second; each case below adds its extension.
			string fileName = $"{CurrentPageCode}_{DateTime.UtcNow:yyyy-MM-dd_HH-mm-ss}";

			//Show all the data
			grid.ExportSettings.IgnorePaging = true;

			switch (((IButtonControl)exportTrigger).CommandName)
			{
				case "ExportWord":
					{
						grid.ExportSettings.FileName = fileName + ".docx";
						grid.MasterTableView.ExportToWord();
						break;
					}
				case "ExportExcel":
					{
						grid.ExportSettings.FileName = fileName + ".xlsx";
						grid.ExportCellFormatting += ExcelExportCellFormatting;
						grid.MasterTableView.ExportToExcel();
						break;
					}
				case "ExportPDF":
					{
						grid.ExportSettings.FileName = fileName + ".pdf";
						grid.ExportSettings.Pdf.Author = "example.org";
						grid.ExportSettings.Pdf.Creator = "example.org";
						grid.ExportSettings.Pdf.AllowAdd = true;
						grid.ExportSettings.Pdf.AllowCopy = true;
						grid.ExportSettings.Pdf.AllowModify = false;
						grid.ExportSettings.Pdf.AllowPrinting = true;
						grid.MasterTableView.ExportToPdf();
						break;
					}
				case "ExportCSV":
					{
						grid.ExportSettings.FileName = fileName + ".csv";
						// CSV export turns ExportOnlyData back off and hides SelectColumn, so that
						// column does not appear in the file.
						grid.ExportSettings.ExportOnlyData = false;
						grid.MasterTableView.GetColumn("SelectColumn").Visible = false;
						grid.MasterTableView.ExportToCSV();
						break;
					}
			}
		}

		protected static void ExcelExportCellFormatting(object source, ExportCellFormattingEventArgs e)
		{
			// Setting mso-number-format to \@ makes each exported Excel cell text, so values such
			// as leading-zero codes are not turned into numbers.
			e.Cell.Style["mso-number-format"] = @"\@";
		}

		private void RadDataTableColumnCreated(object sender, GridColumnCreatedEventArgs e)
		{
			string colUniqueName = "";

			// Always check to be sure that Header Text is set.
			// If Hide Columns check Text to hide by "" stated in the query.
			var dv = ((DataView) e.OwnerTableView.DataSource);
			{
				var dc = dv?.Table.Columns[e.Column.UniqueName];
				{
					if (dc != null)
					{
						// The DataColumn caption holds the query's display name, so it becomes the
						// header text.
						e.Column.HeaderText = dc.Caption;
						// The ordinal-0 column is the row key used in link URLs; it stays in the
						// data but is not displayed.
						if (dc.Ordinal == 0) { e.Column.Display = false; }
						if (dc.Ordinal == 1)
						{
							// The ordinal-1 caption labels the new-selector input, for example
							// "New Project:". It is HTML-encoded here, which is why AddClick and
							// SaveParentSelector decode it before reusing it.
							lblNewSelector.Text = AntiXssEncoder.HtmlEncode(
								$"New {dc.Caption}:", true);
						}
						// Helper columns read by ItemDataBound and AddClick stay bound but are not
						// displayed.
						if (dc.Caption.IsIn("USEREDIT", "ACCESSKEYWORDS", "SUBKEY"))
						{
							e.Column.Display = false;
						}
						if (dc.ExtendedProperties["UniqueName"] != null)
						{
							colUniqueName = dc.ExtendedProperties["UniqueName"].ToString();
						}
					}
				}
			}

			// Set AllowFilering and DataFormatString
			if (!(e.Column is GridBoundColumn) || colUniqueName.IsNullOrEmpty()) { return; }
			var boundColumn = (GridBoundColumn)e.Column;
			if (!string.IsNullOrEmpty(this.ColumnFormats))
			{
				// The format is reset first, so a column with no matching line renders
				// unformatted. If several lines match, the last one wins.
				boundColumn.DataFormatString = "";  // clear the string
				foreach (var line in this.ColumnFormats.Split(IQA.LinesSeparators))
				{
					var pieces = line.Split(IQA.ItemsSeparators);
					// A format must be longer than four characters: "{0:d}" (five) is applied,
					// while "{0}" (three) is ignored.
					if ((pieces.Length == 3)
						&& (pieces[0] == colUniqueName)
						&& (pieces[2].Length > 4))
					{
						boundColumn.DataFormatString = pieces[2];
					}
				} 
			}
			// Filtering is off by default and turned on only for columns listed in FilterColumns.
			boundColumn.AllowFiltering = false;
			if (string.IsNullOrEmpty(this.FilterColumns)) { return; }
			var filterColumns = FilterColumns.Split(IQA.ItemsSeparators);
			if (filterColumns.Contains(colUniqueName))
			{
				boundColumn.AllowFiltering = true;
			}
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// This has to happen before we check the license.
			Maintenance.CheckAndRun(this.Application);
			// Initialization that runs before the license check.
			Helper.Init(this.Page);

			MWeb.EnsureJavascript(this.Page, "~/iParts/McGladrey/wvSuite/wvSelector.Display.js");
			Log.WriteLog(LogLevel.Debug, "wvSelector OnInit ({0} -> {1})", this.CurrentPageCode, this.ChildPageType);
			var license = new License(CommonClass.ProductKeyword);
			// The license result is stored for the later lifecycle steps. When it fails, the
			// message is shown and every child control in the content panel is disabled.
			this._isLicensed = license.VerifyLicense();
			if (this._isLicensed) { return; }
			this.lblLicenseError.Text = license.UnlicensedMessage();
			this.lblLicenseError.Visible = true;
			MWeb.DisableAllChildControls(this.panContent);
		}

		/// <summary>
		/// In content design mode, writes a summary of all settings to the configuration label;
		/// otherwise it hides that label.
		/// </summary>
		private void ShowConfigurationInfo()
		{
			if (!this.IsContentDesignMode)
			{
				this.ConfigDisplay.Visible = false;
				return;
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Section Title: {0}<br/>", this.SectionTitle);
			// Long texts are cut to 50 characters with "..." appended; an 80-character instruction
			// shows its first 50 characters plus "...".
			sb.AppendFormat("Instructions: {0}{1}<br/>", Instructions.Left(50), Instructions.Length > 50 ? "..." : "");
			sb.AppendFormat("Current page code: {0}<br/>", this.CurrentPageCode);
			sb.AppendFormat("Lock with parent: {0}<br/>", this.LockWithParent);
			sb.AppendFormat("IQA Query: {0}<br/>", this.IQAQuery);
			sb.AppendFormat("Target page: {0}<br/>", this.TargetPage);
			sb.AppendFormat("Child page type: {0}<br/>", this.ChildPageType);
			sb.AppendFormat("Include ID on URL: {0}<br/>", this.IncludeIdOnUrl);
			sb.AppendFormat("Allow adding new items: {0}<br/>", this.AllowAdd);
			sb.AppendFormat("User assigns new selector value: {0}<br/>", this.UserAssignSelector);
			sb.AppendFormat("Tooltip on Create New button: {0}<br/>", this.AddTooltip);
			sb.AppendFormat("Enable logging: {0}<br/>", this.EnableLogging);
			sb.AppendFormat("Maximum open items for privileged users: {0}<br/>", this.MaxPrivilege);
			sb.AppendFormat("Maximum open items for unprivileged users: {0}<br/>", this.MaxUnprivilege);
			sb.AppendFormat("Message to display when maximum reached: {0}{1}<br/>", MaxItemsText.Left(50), this.MaxItemsText.Length > 50 ? "..." : "");
			sb.Append(Models.Helper.VersionInformation());
			this.ConfigDisplay.Text = sb.ToString();
			this.ConfigDisplay.Visible = true;
		}
		/// <summary>
		/// Raises the OnLoad event.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> that contains the event data.</param> 
		protected override void OnLoad(EventArgs e)
		{
			// Child controls must exist before RefreshForm and the button setup touch the declared
			// controls.
			base.OnLoad(e);
			this.EnsureChildControls();
			this.ShowConfigurationInfo();

			// In design mode or without a license, only the notice is shown and the grid stays
			// hidden.
			if (this.IsContentDesignMode || !this._isLicensed)
			{
				// Just show notice if in content designer or license is not valid.
				this.radDataTable.Visible = false;
				return;						// Nothing more to do here
			}
			try
			{
				// RefreshForm runs on every load, including postbacks, so the grid handlers and
				// parameter inputs exist before postback events fire.
				this.RefreshForm();
				// The add button's handler, tooltip and alternate text are set only on the first
				// load.
				if (this.IsPostBack) { return; }
				this.btnAdd.Click += this.AddClick;
				this.btnAdd.ToolTip = this.AddTooltip;
				if (this.AddTooltip.IsNullOrEmpty())
				{
					this.btnAdd.AlternateText = "Add";
				}
				else
				{
					this.btnAdd.AlternateText = this.AddTooltip;
				}
					
			}
			catch (Exception ex)
			{
				Log.WriteLog(LogLevel.Error, "Onload error: {0}", ex);
			}
		}
		/// <summary>
		/// Re-evaluates the add-new panel and forces a fresh bind after all control events have run
		/// in this request.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Log.WriteLog(LogLevel.Debug, "wvSelector OnPreRender ({0} -> {1})", this.CurrentPageCode, this.ChildPageType);
			this.ShowOrHideAddNew(IMIS.GetLoggedInID(), IMIS.GetSelectedID(this.Request));
			// Clearing the data source before Rebind makes the grid raise NeedDataSource again, so
			// it reflects the filter values posted in this request.
			this.radDataTable.DataSource = null;
			this.radDataTable.Rebind();
		}
		/// <summary>
		/// Binds the control to its data source
		/// </summary>
		public override void DataBind()
		{
			// Unlicensed parts skip binding entirely. Design mode also forces a rebind so the grid
			// has data to show there.
			if (!this._isLicensed) { return; }
			base.DataBind();
			if (!this.IsContentDesignMode) return;  // not in Content Designer, bail out
			Log.WriteLog(LogLevel.Debug, "Forcing rebind for design mode");
			this.radDataTable.DataSource = null;
			this.radDataTable.Rebind();
		}
		/// <summary>
		/// Shows or hides the content for the selected record, computes the page lock, configures
		/// the grid and rebuilds the parameter fields. Any query error is shown in the error panel.
		/// </summary>
		private void RefreshForm()
		{
			Log.WriteLog(LogLevel.Debug, "RefreshForm()");
			string errMsg = "";
			string imisid = IMIS.GetLoggedInID();
			string selectedimisid = IMIS.GetSelectedID(this.Request);
			// "new" and "pagekey" come from the URL; a missing or non-numeric pagekey becomes 0.
			bool isNew = MWeb.GetUrlParam(this.Request, "new");
			int pageKey =Transform.ToType(MWeb.GetUrlParam(this.Request, "pagekey", "0"), 0);

			bool hasUnmetRequirements = Models.Helper.HasUnmetRequirements(imisid, selectedimisid, this.CurrentPageCode, pageKey, isNew);
			this._pageLocked = false;
			if (!this.CurrentPageCode.IsNullOrEmpty())
			{
				// The page is locked only when a page code is set, LockWithParent is on, and the
				// access check for this page key fails.
				if ((this.LockWithParent) && (!Models.Helper.CheckPageAccess(this._isLicensed, pageKey, CurrentPageCode, imisid)))
				{
					this._pageLocked = true;
				}
			}
			if (!_isLicensed)
			{
				this.panContent.Visible = false;
			}
			else if(hasUnmetRequirements)
			{
				this.lblMissingRequirements.Visible = true;
				this.panContent.Visible = false;
			}
			else
			{
				this.lblMissingRequirements.Visible = false;
				this.panContent.Visible = true;
				string title = "";
				try
				{
					// If the contact lookup throws, the title stays empty and the section title is
					// formatted with an empty name.
					title = ContactDetails.GetContact(selectedimisid, false).RecordName;
				}
				catch (Exception ex)
				{
					Log.WriteLog(LogLevel.Error, "Exception retrieving contact for wvSelector section title: {0}", ex.Message);
				}
				// string.Format throws if SectionTitle has braces that don't match one argument,
				// such as "{1}"; OnLoad's catch then logs it.
				this.PartTitle = string.Format(this.SectionTitle, title);
				this.ShowTitle = true;
				// Adds or removes the wvLockedSection class depending on the lock, so the styling
				// follows each request's lock state.
				this.CssClass = MWeb.EnsureCssClass(this.CssClass, "wvLockedSection", this._pageLocked);
				if (!this.Instructions.IsNullOrEmpty())
				{
					this.lblSelect.Visible = true;
					this.lblSelect.Text = this.Instructions;
				}
				else
				{
					this.lblSelect.Visible = false;
				}
				// Determine whether we need to show (or hide) the add new section
				this.ShowOrHideAddNew(imisid, selectedimisid);
				
				// The handlers are attached on each request because RefreshForm runs on every
				// load, postbacks included.
				this.radDataTable.NeedDataSource += this.RadDataTableNeedDataSource;
				this.radDataTable.ColumnCreated += this.RadDataTableColumnCreated;
				this.radDataTable.ItemDataBound += this.RadDataTableItemDataBound;
				this.radDataTable.PageSize = 100;
				this.radDataTable.AllowPaging = true;
				// The grid's filter row appears only when FilterColumns is set;
				// RadDataTableColumnCreated then enables individual columns.
				this.radDataTable.AllowFilteringByColumn = !string.IsNullOrEmpty(FilterColumns);
				this.radDataTable.PagerStyle.Mode = GridPagerMode.NextPrevAndNumeric;
				this.radDataTable.PagerStyle.Position = GridPagerPosition.Bottom;
				this.radDataTable.PagerStyle.HorizontalAlign = HorizontalAlign.Right;

				// Now the filter query
				errMsg = this.GenerateParameterFields();
			}

			// errMsg is set only by GenerateParameterFields; it is HTML-encoded before display.
			if (!errMsg.IsNullOrEmpty())
			{
				Log.WriteLog(LogLevel.Error, "Error loading query:  {0}", errMsg);
				this.panError.Visible = true;
				this.lblError.Text = AntiXssEncoder.HtmlEncode(errMsg, true);
			}
			else
			{
				this.panError.Visible = false;
			}
			Log.WriteLog(LogLevel.Trace, "wvSelector RefreshForm:  CurrentPageCode={0}, targetPage={1}, childPageType={2}, req={3}, new={4}, pageLocked={5}", 
				this.CurrentPageCode, this.TargetPage, this.ChildPageType, hasUnmetRequirements, isNew, this._pageLocked);
		}

		/// <summary>
		/// Shows the add-new panel only when every condition holds, and otherwise explains why
		/// entry is blocked where a message applies.
		/// </summary>
		private void ShowOrHideAddNew(string imisid, string selectedimisid)
		{
			string currentSelector = string.Empty;
			// Check whether user is allowed to edit this record
			bool userCanEdit = Models.Helper.UserCanEditTargetRecord(imisid, selectedimisid);

			// Check that the target record can have tables added
			bool tableAllowed = Models.Helper.TargetRecordCanHaveTable(selectedimisid, this.ChildPageType);

			// Check that we haven't opened too many items?
			int pageKey = Transform.ToType(MWeb.GetUrlParam(this.Request, "pagekey", "0"), 0);
			// Without a page key or page code, currentSelector stays empty when the open-item
			// limit is checked.
			if (pageKey != 0)
			{
				if (!CurrentPageCode.IsNullOrEmpty())
				{
					currentSelector = Models.Helper.GetSelector(pageKey, this.CurrentPageCode);
				}
			}

			bool notMetMaxOpenItem = Models.Helper.NotMetMaxOpenItem(selectedimisid, this.ChildPageType, MaxUnprivilege,
				MaxPrivilege,
				currentSelector);

			// Also check if this user is allowed to change this record.
			bool okToEdit = this.AllowAdd && userCanEdit && tableAllowed
			                && (!this._pageLocked || !this.LockWithParent)
			                && notMetMaxOpenItem;

			Log.WriteLog(LogLevel.Debug, "notMetMaxOpenItem: {0}; okToEdit: {1}; MaxItemsText: {2}",
						notMetMaxOpenItem, okToEdit, this.MaxItemsText);

			this.panAddNew.Visible = okToEdit;
			// Only generic child types can show the selector input, and only when the user assigns
			// the selector; the three special types never show it.
			if (okToEdit && !string.IsNullOrEmpty(ChildPageType) && ChildPageType != "Activity" &&
				ChildPageType != "FileUpload" && ChildPageType != "Relationships")
			{
				this.lblNewSelector.Visible = this.UserAssignSelector;
				this.txtNewSelector.Visible = this.UserAssignSelector;
			}
			else
			{
				// Messages are checked in order. A blocked record type wins over the open-item
				// limit, and when the panel is hidden for another reason, such as no edit rights,
				// no message is shown.
				if (!tableAllowed)
				{
					this.lblCreateNewMsg.Text = "Entry is not permitted for this type of record.";
					this.lblCreateNewMsg.Visible = true;
				}
				else if (!notMetMaxOpenItem)
				{
					this.lblCreateNewMsg.Text = MaxItemsText;
					this.lblCreateNewMsg.Visible = true;
				}
				else
				{
					this.lblCreateNewMsg.Visible = false;
				}

				this.lblNewSelector.Visible = false;
				this.txtNewSelector.Visible = false;
			}
		}

		/// <summary>
		/// Checks the query and rebuilds one input per user parameter plus a Find button. It
		/// returns an error message, or empty when the query is usable.
		/// </summary>
		private string GenerateParameterFields()
		{
			// First do a sanity check.
			string errMsg = IQA.VerifyQuery(this.IQAQuery);
			if (!errMsg.IsNullOrEmpty())
			{
				return errMsg;
			}

			// Clear parameter fields ready to be rebuilt.
			this.panParams.Visible = false;
			// The panel is cleared and rebuilt on each load so its controls are not added twice.
			this.panParams.Controls.Clear();

			// Check whether query actually has parameters.
			if (!IQA.HasUserInput(IQAQuery)) { return ""; }
			
			// Get the settings.
			var settings = new ArrayList();
			if (!IQASettings.IsNullOrEmpty())
			{
				settings = IQA.ParseQuerySettingstoArrayList(IQASettings);
			}
			var combinedSettings = IQA.PopulateCombinedList(settings, this.IQAQuery, true);
			bool hasUserParams = false;
			foreach (CombinedSettings setting in combinedSettings)
			{
				if (setting.SettingsType == "0")
				{
					hasUserParams = true;
					break;
				}
			}
			
			// If there are no user parameters, bail.
			if (!hasUserParams) {return ""; }
			
			this.panParams.Visible = true;
			// i advances for every setting, skipped ones included, so each control's suffix is the
			// setting's position. With settings of types "1" then "0", the only input gets the
			// suffix 1, and GetFilterParams looks controls up by that same position.
			int i = 0;
			foreach (CombinedSettings setting in combinedSettings)
			{
				if (setting.SettingsType != "0")
				{
					i++;
					continue;
				}
				this.panParams.Controls.Add(this.GenerateParameterFieldControls(setting, i));
				i++;
			}

			// Add the filter button.
			var btn = new Button
			{
				ID = "btnFilter",
				Text = "Find",
				CssClass = "TextButton",
				UseSubmitBehavior = false,
				OnClientClick = "this.disabled = true; this.value = jQuery(this).attr('data-wvOnClickText');"
			};
			{
				btn.Attributes["data-wvOnClickText"] = "Finding...";
				btn.Click += this.FilterClick;
				this.panParams.Controls.Add(btn);
			}
			// Pressing Enter inside the parameter panel triggers the Find button.
			this.panParams.DefaultButton = "btnFilter";

			return "";
		}

		/// <summary>
		/// Builds a labelled field for one parameter: a multi-select list, a drop-down or a text
		/// box, plus a required validator when the parameter is required.
		/// </summary>
		private Panel GenerateParameterFieldControls(CombinedSettings combinedSettings, int i)
		{
			// First, determine what kind of input field we need.
			string inputId;
			Control inputControl;
			if (combinedSettings.HasValueList && combinedSettings.MultiSelect)
			{
				inputId = $"lstIQAparam_{i}";
				inputControl = this.ParameterFieldAsListBox(combinedSettings, inputId);
			}
			else if (combinedSettings.HasValueList)
			{
				// Drop-downs share the lstIQAparam_ prefix with list boxes; GetFilterParams tells
				// them apart by their runtime type.
				inputId = $"lstIQAparam_{i}";
				inputControl = this.ParameterFieldAsDropDownList(combinedSettings, inputId);
			}
			else
			{
				inputId = $"txtIQAparam_{i}";
				inputControl = this.ParameterFieldAsTextBox(combinedSettings, inputId);
			}

			var pnlParameter = new Panel {CssClass = "PanelField"};
			var lblParameter = new Label
			{
				Text = combinedSettings.ParamPrompt,
				CssClass = combinedSettings.ParamRequired ? "Required" : "",
				AssociatedControlID = inputId
			};
			pnlParameter.Controls.Add(lblParameter);
			var pnlParameterValue = new Panel {CssClass = "PanelFieldValue"};
			pnlParameterValue.Controls.Add(inputControl);
			if (combinedSettings.ParamRequired)
			{
				var rfvParameter = new AsiRequiredFieldValidator
				{
					ID = $"valIQAParm_{i}",
					ErrorMessage = "A value is required",
					Display = ValidatorDisplay.Dynamic,
					ControlToValidate = inputId
				};
				pnlParameterValue.Controls.Add(rfvParameter);
			}
			pnlParameter.Controls.Add(pnlParameterValue);
			return pnlParameter;
		}

		/// <summary>
		/// List values come in as first/second pairs: the first is the submitted value and the
		/// second is the shown text.
		/// </summary>
		private ListBox ParameterFieldAsListBox(CombinedSettings combinedSettings, string inputId)
		{
			// Multiple select list box
			var inputControl = new ListBox {ID = inputId, Rows = 5, SelectionMode = ListSelectionMode.Multiple};
			foreach (StringPair vL in combinedSettings.ValueList)
			{
				inputControl.Items.Add(new ListItem {Value = vL.First, Text = vL.Second});
			}
			// Defaults are applied only on the first load, so selections posted back are not
			// overwritten.
			if (!combinedSettings.SettingsValue.IsNullOrEmpty() && !this.Page.IsPostBack)
			{
				// The default holds several values split on IQA.CommaSeparators. They pass through
				// RemoveEnclosingQuotes before being matched against item values.
				string[] settingsValues = combinedSettings.SettingsValue.Split(IQA.CommaSeparators);
				if (settingsValues.Length != 0)
				{
					Models.Helper.RemoveEnclosingQuotes(settingsValues);
					foreach (ListItem liItem in inputControl.Items)
					{
						foreach (var sValue in settingsValues)
						{
							if (liItem.Value != sValue) continue;
							liItem.Selected = true;
							break;
						}
					}
				}
			}

			return inputControl;
		}

		private DropDownList ParameterFieldAsDropDownList(CombinedSettings combinedSettings, string inputId)
		{
			// Dropdown list
			var inputControl = new DropDownList {ID = inputId};
			// Optional parameters get a leading "(Any)" item whose value is empty, so an empty
			// string is sent when it is chosen.
			if (!combinedSettings.ParamRequired)
			{
				inputControl.Items.Add(new ListItem {Value = "", Text = "(Any)"});
			}
			foreach (StringPair vL in combinedSettings.ValueList)
			{
				inputControl.Items.Add(new ListItem {Value = vL.First, Text = vL.Second});
			}
			if (!combinedSettings.SettingsValue.IsNullOrEmpty() && !this.Page.IsPostBack)
			{
				// Only the first item whose value exactly matches the stored default is selected.
				foreach (ListItem liItem in inputControl.Items)
				{
					if (liItem.Value != combinedSettings.SettingsValue) continue;
					liItem.Selected = true;
					break;
				}
			}
			return inputControl;
		}

		private TextBox ParameterFieldAsTextBox(CombinedSettings combinedSettings, string inputId)
		{
			// Free-form text.
			var inputControl = new TextBox {ID = inputId};
			// Integer and decimal parameters get a numeric CSS class; the text itself is not
			// validated here.
			if (combinedSettings.ParamDataType == "System.Decimal"
				|| combinedSettings.ParamDataType == "System.Int16"
				|| combinedSettings.ParamDataType == "System.Int32"
				|| combinedSettings.ParamDataType == "System.Int64")
			{
				inputControl.CssClass = "wvSelectorQueryInputNumeric";
			}
			if (!combinedSettings.SettingsValue.IsNullOrEmpty() && !this.Page.IsPostBack)
			{
				inputControl.Text = combinedSettings.SettingsValue;
			}

			return inputControl;
		}


		/// <summary>
		/// Forces the grid to rebind so NeedDataSource reads the newly posted filter values.
		/// </summary>
		private void FilterClick(object sender, EventArgs e)
		{
			if (!_isLicensed || this.IsContentDesignMode) { return; }
			// Strangely enough, you need to call NeedDataSource in order for the databind to happen, but not rely on it.
			this.radDataTable.DataSource = null;
			this.radDataTable.Rebind();
		}
		/// <summary>
		/// Creates a new record, either through SaveParentSelector for parent and special child
		/// types or through a create-instance stored procedure, then redirects to TargetPage on
		/// success.
		/// </summary>
		protected void AddClick(object sender, EventArgs e)
		{
			int newKey = 0;
			string newGuid = "";
			if (!this._isLicensed || this.IsContentDesignMode) return;
			string imisid = IMIS.GetSelectedID(this.Request);
			int parentKey = Transform.ToType(MWeb.GetUrlParam(this.Request, "pagekey", "0"), 0);

			// If this is the parent table, or a child relies on parent, just add a record to parent table and redirect;
			// autoselector assignment is handled in the table's DAL trigger.
			if (ChildPageType.IsNullOrEmpty() || ChildPageType.Equals("Activity") ||
				ChildPageType.Equals("FileUpload") || ChildPageType.Equals("Relationships"))
			{
				// On this path the method passes the parent page key, an empty guid, 0 as the key
				// and the selected record ID.
				SaveParentSelector(parentKey, newGuid, newKey, imisid);
			}
			else
			{
				// Assign the selector if necessary.
				// Call stored procedures to do the work.
				string userName = ContactDetails.GetContact(IMIS.GetLoggedInID(), false).WebLogin;
				int insertLogging = EnableLogging ? 1 : 0;
				// The typed selector is used only when the user assigns it; an empty entry then
				// stops with a required-field message.
				string newSelector = UserAssignSelector ? this.txtNewSelector.Text.Trim() : "";
				if (newSelector.IsNullOrEmpty() && UserAssignSelector)
				{
					this.panError.Visible = true;
					this.lblError.Text =
						AntiXssEncoder.HtmlEncode(
							string.Format("{0} is required.", System.Web.HttpUtility.HtmlDecode(this.lblNewSelector.Text)), true);
					return;
				}
				else
				{
					try
					{
						int resultCode;
						// The procedure's return value is the new page key, read back through this
						// ReturnValue parameter.
						var parReturn = MData.NewSqlParameter("@pagekey", SqlDbType.Int, 0, ParameterDirection.ReturnValue, false, 0, 0);
						if (UserAssignSelector)
						{
							// The parameter widths are fixed: ID 10 characters, page part 30,
							// selector 50, page code 30, user 60.
							var parameters = new[]
							{
								MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, imisid,
									ParameterDirection.Input, false),
								MData.NewSqlParameter("@pagePart", SqlDbType.VarChar, 30,
									this.ChildPageType, ParameterDirection.Input, false),
								MData.NewSqlParameter("@newSelector", SqlDbType.VarChar, 50,
									newSelector, ParameterDirection.Input, false),
								MData.NewSqlParameter("@currentPageKey", SqlDbType.Int, parentKey, ParameterDirection.Input, false, 0, 0),
								MData.NewSqlParameter("@currentPageCode", SqlDbType.VarChar,
									30,
									this.CurrentPageCode, ParameterDirection.Input, false),
								MData.NewSqlParameter("@debug", SqlDbType.Bit, 0, ParameterDirection.Input, false, 0, 0),
								MData.NewSqlParameter("@byUser", SqlDbType.VarChar, 60, userName, ParameterDirection.Input, false),
								MData.NewSqlParameter("@insertLogging", SqlDbType.Bit, insertLogging, ParameterDirection.Input, false,
									0, 0),
								parReturn
							};
							resultCode = MData.ExecuteNonQuery("pr_wv_CreateInstance", CommandType.StoredProcedure,
								parameters);
							newKey = Convert.ToInt32(parReturn.Value);
						}
						else    // autoassigned selector
						{
							// Same call without @newSelector; the procedure assigns the selector
							// itself.
							var parameters = new[]
							{
								MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, imisid,
									ParameterDirection.Input, false),
								MData.NewSqlParameter("@pagePart", SqlDbType.VarChar, 30,
									this.ChildPageType, ParameterDirection.Input, false),
								MData.NewSqlParameter("@currentPageKey", SqlDbType.Int, parentKey, ParameterDirection.Input, false, 0, 0),
								MData.NewSqlParameter("@currentPageCode", SqlDbType.VarChar,
									30,
									this.CurrentPageCode, ParameterDirection.Input, false),
								MData.NewSqlParameter("@debug", SqlDbType.Bit, 0, ParameterDirection.Input, false, 0, 0),
								MData.NewSqlParameter("@byUser", SqlDbType.VarChar, 60, userName, ParameterDirection.Input, false),
								MData.NewSqlParameter("@insertLogging", SqlDbType.Bit, insertLogging, ParameterDirection.Input, false,
									0, 0),
								parReturn
							};
							resultCode = MData.ExecuteNonQuery("pr_wv_CreateInstanceAutoSelector", CommandType.StoredProcedure,
								parameters);
							newKey = Convert.ToInt32(parReturn.Value);
						}
						Log.WriteLog(LogLevel.Debug, "Return value from CreateInstance({0}) = {1}", UserAssignSelector, resultCode);
					}
					catch (Exception ex)
					{
						Log.WriteLog(LogLevel.Error, "Exception adding instance: {0}, {1}, {2}, {3}, {4}, {5}:  {6}", imisid, ChildPageType,
							newSelector, parentKey, CurrentPageCode, UserAssignSelector, ex.ToString());
						// If the call throws, the error is logged and no message is shown to the
						// user.
						return;
					}
					// Any key of 1 or more is a created record. The record's page is then opened
					// with IncludeIdOnUrl, the new key and an empty subkey.
					if (newKey >= 1)    // insert was successful
					{
						MWeb.Redirect(Models.Helper.BuildUrl(this.TargetPage, this.IncludeIdOnUrl, imisid, newKey, "", true, ""));
					}
					else
					{
						this.panError.Visible = true;
						string errorMsg;
						// Zero and negative return codes map to messages; for example -20 means
						// the typed selector already exists, and an unlisted code such as -5 is
						// reported by its number.
						switch (newKey)
						{
							case -10:
								errorMsg = (string.Format("An error occurred creating a new {0}. Unable to retrieve the primary table.",
									this.ChildPageType));
								break;
							case -15:
								errorMsg = (string.Format("An error occurred creating a new {0}. Unable to retrieve the parent selector.",
									this.ChildPageType));
								break;
							case -20:
								errorMsg = (string.Format("An error occurred creating a new {0}.  New selector is not unique.", ChildPageType));
								break;
							case 0:
								errorMsg = (string.Format("An error occurred creating a new {0}.  No pagekey assigned.", ChildPageType));
								break;
							default:
								errorMsg = (string.Format("An error occurred creating a new {0}.  Error number {1}", ChildPageType, newKey));
								break;
						}
						this.lblError.Text = AntiXssEncoder.HtmlEncode(errorMsg, true);
						Log.WriteLog(LogLevel.Error, "Add New Instance error ({1}): {0}", errorMsg, newKey);
					}
				}
			}
		}

		/// <summary>
		/// With a parent page key, inserts a selector-detail row and redirects with the guid it
		/// returns; with no page key, it redirects directly.
		/// </summary>
		private void SaveParentSelector(int currentPageKey, string currentGuid, int pageKey, string imisid)
		{
			if (currentPageKey > 0)
			{
				// As pagekey exists, insert a record with this guid.
				try
				{
					using (SqlCommand cmd = new SqlCommand("pr_wv_InsertSelectorDetail"))
					{
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.Parameters.Add(MData.NewSqlParameter("@plPageKey", SqlDbType.Int, currentPageKey, ParameterDirection.Input, false, 0, 0));
						cmd.Parameters.Add(MData.NewSqlParameter("@psPageCode", SqlDbType.VarChar, 30, CurrentPageCode, ParameterDirection.Input, false));
						// The stored procedure's scalar result is taken as the guid; a null result
						// becomes an empty string.
						currentGuid = Transform.ToType(MData.ExecuteScalar(cmd), "");
					}
				}
				catch (Exception ex)
				{
					// When the insert throws, currentGuid stays empty, so the else branch below
					// sets lblError again with the parent-key message.
					this.panError.Visible = true;
					this.lblError.Text = AntiXssEncoder.HtmlEncode(
						string.Format("An error occurred while inserting a {0}", System.Web.HttpUtility.HtmlDecode(this.lblNewSelector.Text)), true);
					Log.WriteLog(LogLevel.Error, "wvSelector New Instance error ({1}): {0}", ex, pageKey);
				}
			}

			// A page key of 0 always redirects. A positive key redirects only when a guid came
			// back; otherwise the error branch runs.
			if (currentPageKey == 0 ||
				(currentPageKey > 0 && !currentGuid.IsNullOrEmpty()))
			{
				// Force re-initialization on the next page.
				MWeb.Redirect(Models.Helper.BuildUrl(TargetPage, IncludeIdOnUrl, imisid, pageKey, currentGuid, true, ""));
			}
			else
			{
				panError.Visible = true;
				lblError.Text = "An error occurred while inserting a new record.  Unable to retrieve the parent key.";
				Log.WriteLog(LogLevel.Error, "Add New Instance error: {0}", lblError.Text);
			}
		}

		/// <summary>
		/// Returns one value per query parameter, in query order, taken from the matching setting's
		/// type: a literal value, the logged-in or selected ID, the parent selector, or a user
		/// entry. Indices with no matching setting stay null.
		/// </summary>
		private string[] GetFilterParams(bool formValues)
		{
			var settings = IQA.ParseQuerySettingstoArrayList(this.IQASettings);
			CommonParameterCollection queryParams = IQA.GetQueryParams(this.IQAQuery);
			var filterParams = new string[queryParams.Count];

			// Create param for load info tables if this is a regular page
			for (int i = 0; i < queryParams.Count; i++)
			{
				bool autoAssigned = false;

				if (settings.Count != 0)
				{
					foreach (FilterSettings setting in settings)
					{
						// Settings are matched to parameters by their Index, not by list order.
						if (i != setting.Index) continue;
						// Get the appropriate filter value as related to its type.
						string autoType = setting.TypeValue;
						switch (autoType)
						{
							// Type "0" means the user enters the value, so it is read below from
							// the controls or from ViewState.
							case "0":
								autoAssigned = true;
								break;
							case "1":
								filterParams[i] = setting.Value;
								break;
							case "2":
								switch (setting.Value)
								{
									case "0":
										filterParams[i] = IMIS.GetLoggedInID();
										break;
									case "1":
										filterParams[i] = IMIS.GetSelectedID(this.Request);
										break;
									// "90" is the current page's selector, or "0" when there is no
									// page key or no page code.
									case "90":
										// get the selector of the current page
										string parentSelector = "0";
										int pageKey =
											Transform.ToType(MWeb.GetUrlParam(this.Request, "pagekey", "0"), 0);
										if (pageKey != 0)
										{
											if (!CurrentPageCode.IsNullOrEmpty())
											{
												parentSelector = Models.Helper.GetSelector(pageKey, CurrentPageCode);
											}
										}
										filterParams[i] = parentSelector;
										break;
								}
								break;
							default:
								// Unknown types are treated as user input, with a warning logged.
								autoAssigned = true;
								Log.WriteLog(LogLevel.Warn, "Unexpected autoassign type processing query.");
								break;
						}
					}
				}

				// If item has not been auto-assigned, pick it up from the form or viewstate
				if (!autoAssigned) continue;
				// formValues is true only on postback from NeedDataSource, when the posted
				// controls hold the current entry.
				if (formValues)
				{
					string inputType = "";

					// Depending on the input type, handle fetching the SelectedValue a little differently.
					var inputControl = this.FindControl("txtIQAparam_" + i);
					if (inputControl != null)
					{
						inputType = "TEXT";
					}
					else
					{
						inputControl = this.FindControl("lstIQAparam_" + i);
						if (inputControl != null)
						{
							inputType = "LIST";
						}
					}

					if (inputControl == null)
					{
						// Shouldn't get here
						filterParams[i] = "";
					}
					else
					{
						switch (inputType)
						{
							case "LIST":
								// ParseSettings sets multiselect's control to ListBox (not similarly named other controls)
								if (inputControl.GetType().FullName == "System.Web.UI.WebControls.ListBox")
								{
									var sb = new StringBuilder();
									//get the selected values from the list
									foreach (ListItem li in ((ListBox)inputControl).Items)
									{
										if (li.Selected)
										{
											// Each selected value is wrapped in double quotes and
											// followed by the first IQA.CommaSeparators entry, and
											// the final character is removed afterwards. Values A
											// and B give "A" and "B" joined by that separator.
											sb.AppendFormat("\"{0}\"{1}", li.Value, IQA.CommaSeparators[0] );
										}
									}
									if (sb.Length > 0)
									{
										//delete last comma
										sb.Remove(sb.Length - 1, 1);
									}

									filterParams[i] = sb.ToString();
								}
								else
								{
									// if the control isn't a ListBox, it's a DropDownList
									filterParams[i] = ((DropDownList)inputControl).SelectedValue;
								}
								// Each value is cached in ViewState under its control ID so a
								// later call with formValues false can reuse it.
								this.ViewState["lstIQAparam_" + i] = filterParams[i];
								break;
							case "TEXT":
								{
									var txtBox = (TextBox) inputControl;
									filterParams[i] = txtBox.Text;
									this.ViewState["txtIQAparam_" + i] = filterParams[i];
									break;
								}
							default:
								filterParams[i] = "";
								break;
						}
					}
				}
				else if (this.ViewState["lstIQAparam_" + i] != null)
				{
					filterParams[i] = this.ViewState["lstIQAparam_" + i].ToString();
				}
				else if (this.ViewState["txtIQAparam_" + i] != null)
				{
					filterParams[i] = this.ViewState["txtIQAparam_" + i].ToString();
				}
				else
				{
					filterParams[i] = "";
				}
			}

			return filterParams;
		}

		#endregion
	}
}
