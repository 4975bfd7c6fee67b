/*
 * Builds and runs a configurable editing grid for one page part: its columns, and the SQL that
 * reads, inserts, updates and deletes its rows, are all derived from the page part's cached
 * configuration. On the first, non-design, non-postback request, OnInit checks the license and
 * login, composes the four SQL commands, saves them in view state and adds the grid columns. On
 * licensed, non-design loads, OnLoad puts those commands back on the grid's data source and
 * recreates the lookup data sources that the drop-down columns point at. The insert and update
 * event handlers then add the per-request parameters that the composed SQL refers to. SimpleMode
 * decides whether rows are further scoped by a selector value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Asi.Web.UI.WebControls;
using McGladrey.Library;
using IXREMEX.wvSuite.Models;
using Telerik.Web.UI;
using Control = System.Web.UI.Control;
using HyperLink = System.Web.UI.WebControls.HyperLink;
using Label = System.Web.UI.WebControls.Label;
using Panel = System.Web.UI.WebControls.Panel;
using PlaceHolder = System.Web.UI.WebControls.PlaceHolder;
using SqlDataSource = System.Web.UI.WebControls.SqlDataSource;

namespace IXREMEX.wvMultiInstance_Grid
{
	public class DisplayPage : iPartDisplayBase
	{
		/// <summary>
		/// Set by the license check in OnInit, which runs on every request before the postback
		/// early return, so later steps read the current result; while false OnLoad skips all data
		/// source setup.
		/// </summary>
		private bool _isLicensed = false;

		#region Query Templates

		const string QueryInsertWithSelector = @"-- wvMultiInstance_Grid InsertWithSelector
declare @seqn int;
exec @seqn = dbo.pr_wv_CreateMultiInstance @id, @pagepart, @selector, 0, @loggedInId;

if @seqn > 0
begin
{0}
end
";

		/// <summary>
		/// SimpleMode variant: rows are scoped only by ID, so the procedure gets no selector
		/// argument.
		/// </summary>
		const string QueryInsertWithoutSelector = @"-- wvMultiInstance_Grid InsertWithoutSelector
declare @seqn int;
exec @seqn = dbo.pr_wv_CreateSimpleMultiInstance @id, @pagepart, 0, @loggedInId;

if @seqn > 0
begin
{0}
end
";

		const string QueryGridLookupOptional = @"
-- wvMultiInstance_Grid lookup query for {0} [{1}] optional
	select '' 'CODE', '' 'DESCRIPTION'
	union
	select CODE, DESCRIPTION from dbo.Gen_Tables where TABLE_NAME = @validationTable
	order by DESCRIPTION, CODE;";

		/// <summary>
		/// Required lookups omit the blank row, so every choice is a real code.
		/// </summary>
		const string QueryGridLookupRequired = @"
-- wvMultiInstance_Grid lookup query for {0} [{1}] required
	select CODE, DESCRIPTION from dbo.Gen_Tables where TABLE_NAME = @validationTable
	order by DESCRIPTION, CODE;";
		#endregion

		#region Designer controls

		protected StyledLabel ConfigDisplay;
		protected HyperLink     bookmark;
		protected Label         lblLicenseError;
		protected Panel         panContent;
		/// <summary>
		/// Its data columns are added in code by GenerateGridColumn; the edit and delete command
		/// columns are looked up by unique name in GenerateFormAndQueries.
		/// </summary>
		protected RadGrid       RADGrid;
		/// <summary>
		/// Holds the per-field lookup SqlDataSource controls created in OnLoad; their IDs ("ds_" +
		/// field name) are what the drop-down columns use as DataSourceID.
		/// </summary>
		protected PlaceHolder   PlaceHolder1;
		/// <summary>
		/// Its four commands are composed in BuildGridScripts and reassigned from view state in
		/// OnLoad.
		/// </summary>
		protected SqlDataSource GridDS;

		#endregion
		#region Designer Implementation

		public override Asi.Business.ContentManagement.ContentItem CreateContentItem()
		{
			return new CommonClass() { ContentItemKey = ContentItemKey };
		}

		/// <summary>
		/// Kept in view state and read as an empty string when never set. It selects the
		/// configuration, names the bookmark anchor and is passed to the selector lookup and to the
		/// insert and update parameters.
		/// </summary>
		public string PagePart
		{
			get
			{
				return (string) (ViewState["PagePart"] ?? string.Empty);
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
				// The stored title wins; otherwise "Section " plus the raw PagePart value, so
				// PagePart "12" gives "Section 12", and an empty string when neither is set.
				// GenerateFormAndQueries uses the result as a format string.
				var value = (string) ViewState["SectionTitle"];
				if (value != null)
				{
					return value;
				}

				value = (string) ViewState["PagePart"];
				return value == null ? string.Empty : "Section " + value;
			}
			set
			{
				ViewState["SectionTitle"] = value;
			}
		}

		/// <summary>
		/// False when unset. When true, the select has no SELECTOR_MULTI filter, and the insert
		/// uses the procedure without a selector argument.
		/// </summary>
		public bool SimpleMode
		{
			get
			{
				return (bool?) ViewState["SimpleMode"] ?? false;
			}
			set
			{
				ViewState["SimpleMode"] = value;
			}
		}
		#endregion
		#region iPart Lifecycle Methods

		protected override void CreateChildControls()
		{
			base.CreateChildControls();
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			Maintenance.CheckAndRun(Application);
			Helper.Init(Page);

			// Check the license
			var lic = new License(CommonClass.ProductKeyword);
			_isLicensed = lic.VerifyLicense();
			if (!_isLicensed)
			{
				lblLicenseError.Text = lic.UnlicensedMessage();
				lblLicenseError.Visible = true;
				Log.WriteLog(LogLevel.Error, "{0} license check failed", CommonClass.ProductKeyword);
				MWeb.DisableAllChildControls(panContent);
				return;
			}

			// Grab id for pretty much everything
			var imisId = IMIS.GetLoggedInID();
			// Without a logged-in ID nothing is built, so no commands reach view state for OnLoad
			// to restore.
			if (imisId.IsNullOrEmpty())
			{
				Log.WriteLog(LogLevel.Error, "wvMIG.OnInit: You must be logged in to access this page!");
				return;
			}

			//Are we in a data binding context?
			if (IsContentDesignMode || IsPostBack)
			{
				return;
			}

			// Setup bookmarks
			AddBookmark();

			// Generate form
			GenerateFormAndQueries(imisId);
		}

		/// <summary>
		/// In design mode, shows the part's settings and version text; otherwise hides the label.
		/// OnLoad calls this before its license check, so the design view shows it even when
		/// unlicensed.
		/// </summary>
		private void ShowConfigurationInfo()
		{
			if (!IsContentDesignMode)
			{
				ConfigDisplay.Visible = false;
				return;
			}

			var sb = new StringBuilder();
			sb.AppendFormat("PagePart: {0}<br/>", PagePart);
			sb.AppendFormat("Section Title: {0}<br/>", SectionTitle);
			sb.AppendFormat("Simple mode: {0}<br/>", SimpleMode);
			sb.Append(Helper.VersionInformation());
			ConfigDisplay.Text = sb.ToString();
			ConfigDisplay.Visible = true;
		}
		#endregion
		#region Core Form Generators

		/// <summary>
		/// The anchor's name attribute becomes PagePart, so a URL fragment with that value scrolls
		/// to this section.
		/// </summary>
		private void AddBookmark()
		{
			bookmark.Attributes["name"] = PagePart;
		}

		/// <summary>
		/// Loads the configuration, builds the SQL through BuildGridScripts, adds a column per
		/// named field, then shows the add, edit and delete commands only when at least one column
		/// accepts input and the user has page access. Any exception is logged and swallowed,
		/// leaving whatever was built so far.
		/// </summary>
		private void GenerateFormAndQueries(string imisId)
		{
			var pageKey = RetrievePageKey();
			// Page access gates both the whole table view and the command buttons below.
			var pageAccess = Helper.CheckPageAccess(_isLicensed, pageKey, PagePart, imisId);
			Log.WriteLog(LogLevel.Debug, "wvMI GenerateFormsAndQueries Page Access: {0}", pageAccess.ToString(CultureInfo.InvariantCulture));

			try
			{
				// Retrieve meta data for this pagePart
				var wvConfig = ConfigurationCache.GetPagePartConfig(PagePart);

				// With no display fields, only a message is added and no SQL is stored.
				if (wvConfig.DisplayFields.Count == 0)
				{
					panContent.Controls.Add(new LiteralControl("No columns defined for this PagePart."));
					return;
				}
				panContent.Attributes["data-wvMI-pagepart"] = wvConfig.PagePart;
				panContent.Attributes["data-wvMI-parttype"] = wvConfig.PartType.ToString();
				panContent.Controls.Add(new LiteralControl($"<!-- KBT wvMI-Grid pagepart {wvConfig.PagePart} type {wvConfig.PartType} -->"));

				// Build fixed SqlDataSource scripts
				GridDS.ConnectionString = MData.GetConnectionString();
				// Rows belong to the selected record, not necessarily the logged-in user; this ID
				// becomes @id in every command.
				var selectedId = IMIS.GetSelectedID(Request);
				var recordName = ContactDetails.GetContact(selectedId).RecordName;

				BuildGridScripts(wvConfig, pageKey, selectedId);

				// Build dynamic elements (column setup)
				Title = string.Format(SectionTitle, recordName); // TFS 27557
				ShowTitle = true;
				RADGrid.MasterTableView.Enabled = pageAccess;
				RADGrid.EnableAriaSupport = true;

				// OR-accumulated: one writable column is enough to turn the grid commands on.
				var addedInputs = false;
				foreach (var fieldConfig in wvConfig.DisplayFields.Values)
				{
					if (fieldConfig.FieldName.IsNullOrEmpty())
						continue;

					addedInputs |= GenerateGridColumn(fieldConfig, wvConfig.SqlTable);
				}

				// Make grid commands visible
				var delColumn = RADGrid.Columns.FindByUniqueName("DeleteCommandColumn");
				var edtColumn = RADGrid.Columns.FindByUniqueName("EditCommandColumn");
				if (addedInputs && pageAccess)
				{
					RADGrid.MasterTableView.CommandItemDisplay = GridCommandItemDisplay.Top;

					delColumn.Display = true;
					delColumn.ItemStyle.Width = 20;

					edtColumn.Display = true;
					edtColumn.ItemStyle.Width = 20;

					RADGrid.MasterTableView.CommandItemSettings.ShowAddNewRecordButton = true;
				}
				else
				{
					RADGrid.MasterTableView.CommandItemDisplay = GridCommandItemDisplay.None;

					delColumn.Display = false;
					edtColumn.Display = false;

					RADGrid.MasterTableView.CommandItemSettings.ShowAddNewRecordButton = false;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(LogLevel.Error, "GenerateFormAndQueries Error retrieving Config Values: {0}", ex.Message);
				Log.WriteLog(LogLevel.Debug, "GenerateFormAndQueries Error retrieving Config Values detail: {0}", ex);
			}
		}

		/// <summary>
		/// Composes the select, update, insert and delete text, assigns it to GridDS and saves each
		/// under the SQLDS keys that OnLoad reads back, then applies the calculation update to
		/// existing rows. Only select parameters are added here; insert and update parameters come
		/// per request from the grid event handlers.
		/// </summary>
		private void BuildGridScripts(PageConfig wvConfig, int pageKey, string selectedId)
		{
			// Run from OnInit, before the control tracks its view state: tracked from here, the
			// scripts written below are saved for OnLoad on the postback.
			TrackViewState();
			// @id is the selected record ID, sized to 10 like the ID parameters in the handlers.
			var paraId = new Parameter("id", DbType.AnsiString, selectedId) { Size = 10 };
			// Computed even in SimpleMode, because UpdateAllCalculations takes it as an argument.
			var selector = Helper.GetSelector(pageKey, PagePart);

			GridDS.SelectParameters.Add(paraId);

			if (!SimpleMode)
			{
				var paraSelector = new Parameter("selector", DbType.AnsiString, selector) { Size = 50 };
				GridDS.SelectParameters.Add(paraSelector);
			}

			// At this point the number of DisplayFields is non-zero and at least one
			// of wvConfig's label_ or control_ fields is populated.

			var calculationUpdate = wvConfig.GetCalculationUpdateQuery();

			// Retrieve form settings
			var isNew = MWeb.GetUrlParam(Request, "new");

			// Build select query
			var selectQuery = ComposeSelectCommand(wvConfig, isNew);
			GridDS.SelectCommand = selectQuery;
			ViewState["SQLDSSelect"] = selectQuery;
			Log.WriteLog(LogLevel.Trace, "Grid Select: {0}", selectQuery);

			// Build update query
			var updateQuery = ComposeUpdateCommand(wvConfig, isNew, calculationUpdate);
			// The same update text serves the update command and, wrapped, the insert command.
			// When the "new" URL parameter is set, it is built from AccessNew levels instead of
			// AccessEdit.
			GridDS.UpdateCommand = updateQuery;
			ViewState["SQLDSUpdate"] = updateQuery;
			Log.WriteLog(LogLevel.Trace, "Grid Update: {0}", updateQuery);

			// Build insert query (to insert a new row)
			// Calculation fields with INSERT trigger
			string insertQuery = string.Format(SimpleMode
				? QueryInsertWithoutSelector
				: QueryInsertWithSelector
				, updateQuery);
			// For example, "update dbo.[T] set [A] = @A where SEQN = @seqn;" lands inside the
			// begin/end block, so the created row is filled in the same batch with the SEQN the
			// procedure returned.
			GridDS.InsertCommand = insertQuery;
			ViewState["SQLDSInsert"] = insertQuery;
			Log.WriteLog(LogLevel.Trace, "Grid Insert: {0}", insertQuery);

			// Build delete command
			var deleteQuery = $"delete from dbo.[{wvConfig.SqlTable}] where SEQN = @seqn;";
			// Deletes a single row by its SEQN key; the ID and selector are not checked.
			GridDS.DeleteCommand = deleteQuery;
			ViewState["SQLDSDelete"] = deleteQuery;
			Log.WriteLog(LogLevel.Trace, "Grid Delete: {0}", deleteQuery);

			// Update any calculations after pageload
			UpdateAllCalculations(wvConfig, selectedId, selector, calculationUpdate);
		}

		private static void UpdateAllCalculations(PageConfig wvConfig, string selectedId, string selectorValue, string calculationUpdate)
		{
			if (calculationUpdate.IsNullOrEmpty()) return;

			var sb = new StringBuilder(2000);
			sb.AppendLineFormat(@"
declare @seqn int
declare row_cursor cursor fast_forward for
    select SEQN 
    from dbo.{0} 
    where ID = @id", wvConfig.SqlTable);

			if (wvConfig.PartType == MultiInstanceType.Grid)
				sb.AppendLine("    and SELECTOR_MULTI = @selector");

			// A @@fetch_status of -1 ends the loop; -2, a row gone since the cursor opened, is
			// skipped by the inner check instead of being calculated.
			sb.AppendLine(@"    order by SEQN;
open row_cursor;
fetch next from row_cursor into @seqn;
while @@fetch_status <> -1
begin
    if @@fetch_status = 0
    begin
--")
			.AppendLine(calculationUpdate)
			.AppendLine(@"--
    end;
    fetch next from row_cursor into @seqn;
end;
close row_cursor;
deallocate row_cursor;");

			// Both are bound as varchar, sized like the grid parameters: 10 for the ID and 50 for
			// the selector.
			MData.ExecuteNonQuery(sb.ToString(),
				CommandType.Text,
				MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, selectedId, ParameterDirection.Input),
				MData.NewSqlParameter("@selector", SqlDbType.VarChar, 50, selectorValue, ParameterDirection.Input));
		}

		private string ComposeSelectCommand(PageConfig wvConfig, bool isNew)
		{
			var selectQuery = new StringBuilder(); //Don't create Parameter objects here or else we'll double up on declarations and mess everything up
			selectQuery.AppendLine("select");
			foreach (var fieldConfig in wvConfig.DisplayFields.Values)
			{
				if (fieldConfig.FieldName.IsNullOrEmpty())
					continue;

				if ((isNew ? fieldConfig.AccessNew : fieldConfig.AccessEdit) == AccessControl.Level.None && !fieldConfig.ShowInGrid)
					continue;

				selectQuery.AppendLineFormat(" [{0}],", fieldConfig.FieldName);
			}

			//Tack on SEQN for indexing
			selectQuery.AppendLine("[SEQN]");

			//Formulate the rest of the select statement
			selectQuery.AppendLineFormat(" from dbo.[{0}]", wvConfig.SqlTable);
			selectQuery.AppendLine(" where ID = @id");

			if (!SimpleMode)
				selectQuery.AppendLine(" and SELECTOR_MULTI = @selector");

			return selectQuery.ToString();
		}

		private static string ComposeUpdateCommand(PageConfig wvConfig, bool isNew, string calculationUpdate)
		{
			// Build update query
			var updateQuery = new StringBuilder(); //Don't wrap these in Parameter() because otherwise it will double up the declarations of @parameters
			updateQuery.AppendLineFormat("update dbo.[{0}]", wvConfig.SqlTable);
			updateQuery.AppendLine("set");

			// Iterate through fields adding them to the SQL
			// Each statement must be of the form "[nnnn] = @nnnn" !!!
			int fieldsWithUpdateRights = 0;
			foreach (var fieldConfig in wvConfig.DisplayFields.Values)
			{
				if (fieldConfig.FieldName.IsNullOrEmpty()) continue;

				// look for edit fields to set the update fields
				if ((isNew ? fieldConfig.AccessNew : fieldConfig.AccessEdit) != AccessControl.Level.Editable
					|| fieldConfig.IsCalculation || fieldConfig.IsFindId || fieldConfig.IsUpload || fieldConfig.MultiSelectASI) continue; // TFS 27272: Ignore Multi-Select fields

				// Each assignment after the first is preceded by a comma, so the list never ends
				// with one.
				if (fieldsWithUpdateRights > 0)
					updateQuery.AppendLine(",");
				var colUpdate = string.Format(" [{0}] = @{0}", fieldConfig.FieldName); // default update
				// Each type shapes the bound value for its column. A Char field of length 30
				// becomes left(@F, 30); Money is rounded to 4 places, Number to
				// DecimalPositionsASI places, and Int to a whole number. Date, time and checkbox
				// values bind unchanged.
				switch (fieldConfig.FieldTypeASI) // TFS 27267: Avoid formatting nulls as empty strings
				{
					case "Int":
						colUpdate = string.Format("[{0}] = convert(int, round(@{0}, 0))", fieldConfig.FieldName);
						break;
					case "Char":
						colUpdate = string.Format("[{0}] = left(@{0}, {1})", fieldConfig.FieldName, fieldConfig.FieldLengthASI);
						break;

					// TFS 27306: Fix updating of money/numeric fields
					case "Money":
						colUpdate = string.Format("[{0}] = convert(money, round(@{0}, 4))", fieldConfig.FieldName);
						break;
					case "Number":
						colUpdate = string.Format("[{0}] = convert(float, round(@{0}, {1}))", fieldConfig.FieldName, fieldConfig.DecimalPositionsASI);
						break;
					case "Date":
					case "DateTime":
					case "Time":
					case "CheckBox":
						break; // no changes
					default:
						// An unknown type assigns the column to itself, changing nothing, but
						// still counts as an updated field.
						colUpdate = string.Format("[{0}] = [{0}] /* error */", fieldConfig.FieldName);
						Log.WriteLog(LogLevel.Warn, "wvMultiInstance_Grid.ComposeUpdateCommand: field {0}.{1} is an unrecognized datatype ({2}), configuration item {3}", wvConfig.SqlTable, fieldConfig.FieldName, fieldConfig.FieldTypeASI, fieldConfig.ConfigurationSourceKey);
						break;
				}

				updateQuery.Append(colUpdate);

				fieldsWithUpdateRights++;
			}

			// Editing with nothing writable yields a comment only, with no calculation or
			// post-update text.
			if (fieldsWithUpdateRights == 0 && !isNew)
				return "-- No accessible fields to update";

			// For a new row with nothing writable, the assignments are dropped, yet the
			// calculation and post-update text still follow, so the insert template still runs
			// them for the created row.
			if (fieldsWithUpdateRights == 0)
			{
				updateQuery.Clear();
				updateQuery.AppendLine("-- No accessible fields to insert");
			}
			else
			{
				// Audit columns are appended only when there are assignments; they take the
				// editor's ID from @loggedInId and the server's current time.
				if (wvConfig.HasUpdatedBy)
				{
					updateQuery.AppendLine(",");
					updateQuery.Append(" [WV_UPDATED_BY] = @loggedInId");
				}

				if (wvConfig.HasUpdatedDate)
				{
					updateQuery.AppendLine(",");
					updateQuery.Append(" [WV_UPDATED_DATE] = getdate()");
				}

				updateQuery.AppendLine();
				updateQuery.AppendLine(" where SEQN = @seqn;");
			}

			// Fold in any extra updates
			updateQuery.AppendLine(calculationUpdate);

			// Fold in any post update procedure
			updateQuery.AppendLine(wvConfig.GetPostUpdateProcedure());

			return updateQuery.ToString();
		}

		/// <summary>
		/// Adds one column for a field and returns true only if that column accepts input. Upload
		/// fields and unknown types add no column and return false. FindID, calculation and
		/// multi-select Char fields are forced read-only, matching their exclusion from the update
		/// text. Fields with access None, or not shown in the grid, still get a column, made
		/// invisible.
		/// </summary>
		private bool GenerateGridColumn(FieldConfig field, string sqlTable)
		{
			// Setup field constraints
			if (field.IsUpload)
			{
				Log.WriteLog(LogLevel.Warn, "Upload fields are not supported in wvMultiInstance_Grid ({0} {1})", PagePart, field.FieldName);
				return false;
			}

			GridEditableColumn col;
			bool readOnly;
			bool displayField;

			//Apply form-specific access attributes
			var access = MWeb.GetUrlParam(Request, "new") ? field.AccessNew : field.AccessEdit; //TFS#27574 - Reflect access correctly
			// The "new" URL parameter selects AccessNew over AccessEdit, the same choice the
			// select and update composers make.
			switch (access)
			{
				case AccessControl.Level.Editable:
					//Field is fully exposed to capture input
					readOnly = false;
					displayField = true;
					break;
				case AccessControl.Level.ReadOnly:
					//Field is exposed, but not editable
					readOnly = true;
					displayField = true;
					break;
				default:
					//Field is completely hidden.
					readOnly = true;
					displayField = false;
					break;
			}

			// FindID and calculation fields are excluded from the update, so the column must not
			// accept input.
			if (field.IsFindId || field.IsCalculation)
			{
				Log.WriteLog(LogLevel.Warn, "FindID and calculation fields are read-only in wvMultiInstance_Grid ({0} {1})", PagePart, field.FieldName);
				readOnly = true;
			}

			if (field.FieldTypeASI == "Char" && field.MultiSelectASI)
			{
				Log.WriteLog(LogLevel.Warn, "Multi-select lookup fields are read-only in wvMultiInstance_Grid ({0} {1})", PagePart, field.FieldName);
				readOnly = true;
			}

			if (!field.ShowInGrid)
				displayField = false;

			switch (field.FieldTypeASI)
			{
				case "CheckBox":
					col = AddCheckboxColumn(field.FieldName);
					break;
				case "Date":
					col = AddDateColumn(field.FieldName);
					break;
				case "DateTime":
					col = AddDateTimeColumn(field.FieldName);
					break;
				case "Time":
					col = AddTimeColumn(field.FieldName);
					break;
				case "Int":
					col = AddIntColumn(field.FieldName);
					break;
				case "Money":
					col = AddMoneyColumn(field.FieldName);
					break;
				case "Number":
					col = AddNumericColumn(field.FieldName, field.DecimalPositionsASI);
					break;
				case "Char":
					// Single-value lookups become drop-downs fed by their ds_ data source;
					// multi-select and free Char fields use a text column limited to the field
					// length.
					if (field.IsLookup && !field.MultiSelectASI) // TFS 27344: Wrong lookup for MULTI_SELECT_LOOKUP field
					{
						col = AddStringColumnGenTable(field.FieldName);
					}
					else
					{
						col = AddStringColumnGeneral(field.FieldName, field.FieldLengthASI);
					}
					break;
				default:
					Log.WriteLog(LogLevel.Warn, "wvMultiInstance_Grid.GenerateGridColumn: field {0}.{1} is an unrecognized datatype ({2})", sqlTable, field.FieldName, field.FieldTypeASI);
					return false;
			}

			SetCommonColumnAttributes(col, readOnly, displayField, field);

			return !readOnly;
		}

		/// <summary>
		/// Reads the "pagekey" URL parameter, with "0" when absent and 0 as the conversion
		/// fallback.
		/// </summary>
		private int RetrievePageKey()
		{
			return Transform.ToType(MWeb.GetUrlParam(Request, "pagekey", "0"), 0);
		}
		#endregion
		#region Column configurators

		/// <summary>
		/// Each configurator adds its column to the master table view before setting its
		/// properties, and returns it for SetCommonColumnAttributes.
		/// </summary>
		private GridEditableColumn AddStringColumnGeneral(string fieldName, int fieldLength)
		{
			var col = new GridBoundColumn();
			RADGrid.MasterTableView.Columns.Add(col);

			col.DataField = fieldName;
			col.DataType = Type.GetType("System.String");
			col.EmptyDataText = "";
			col.ConvertEmptyStringToNull = false;
			col.MaxLength = fieldLength;

			return col;
		}

		/// <summary>
		/// DataSourceID must equal the ID of a SqlDataSource that OnLoad places in PlaceHolder1.
		/// CODE is stored and DESCRIPTION shown, the two columns both lookup queries return.
		/// </summary>
		private GridEditableColumn AddStringColumnGenTable(string fieldName)
		{
			// configure lookup source
			var col = new GridDropDownColumn();
			RADGrid.MasterTableView.Columns.Add(col);

			col.DataField = fieldName;
			col.DataType = Type.GetType("System.String");
			col.DataSourceID = "ds_" + fieldName;
			col.ListTextField = "DESCRIPTION";
			col.ListValueField = "CODE";
			col.ConvertEmptyStringToNull = false;
			col.DropDownControlType = GridDropDownColumnControlType.DropDownList;

			return col;
		}

		private GridEditableColumn AddNumericColumn(string fieldName, int decimalPositions)
		{
			var col = new GridNumericColumn();
			RADGrid.MasterTableView.Columns.Add(col);

			col.DataField = fieldName;
			col.DataType = Type.GetType("System.Double");
			col.DecimalDigits = decimalPositions;
			col.NumericType = NumericType.Number;
			// The doubled braces escape to literal ones: 2 decimal positions give "{0:N2}".
			col.DataFormatString = string.Format("{{0:N{0}}}", decimalPositions.ToString(CultureInfo.InvariantCulture));
			col.ConvertEmptyStringToNull = false;

			return col;
		}

		private GridEditableColumn AddMoneyColumn(string fieldName)
		{
			var col = new GridNumericColumn();
			RADGrid.MasterTableView.Columns.Add(col);

			col.DataField = fieldName;
			col.DataType = Type.GetType("System.Double");
			col.NumericType = NumericType.Currency;
			col.DataFormatString = "{0:N4}"; // We are using N4 here because the db supports 4 digits after the decimal.
			col.ConvertEmptyStringToNull = false;

			return col;
		}

		private GridEditableColumn AddIntColumn(string fieldName)
		{
			var col = new GridNumericColumn();
			RADGrid.MasterTableView.Columns.Add(col);

			col.DataField = fieldName;
			col.DataType = Type.GetType("System.Int32");
			col.DecimalDigits = 0;
			col.NumericType = NumericType.Number;
			col.DataFormatString = "{0:N0}";
			col.ConvertEmptyStringToNull = false;

			return col;
		}

		/// <summary>
		/// Date, date-time and time columns share the 1900-01-01 to 2099-12-31 picker range and
		/// turn an empty entry into null, unlike the other column types.
		/// </summary>
		private GridEditableColumn AddDateColumn(string fieldName)
		{
			var col = new GridDateTimeColumn();
			RADGrid.MasterTableView.Columns.Add(col);
			col.DataField = fieldName;
			col.DataType = Type.GetType("System.DateTime");
			col.PickerType = GridDateTimeColumnPickerType.DatePicker;
			col.DataFormatString = "{0:d}";
			col.EditDataFormatString = "d";
			col.ConvertEmptyStringToNull = true;
			col.MinDate = new DateTime(1900, 1, 1);
			col.MaxDate = new DateTime(2099, 12, 31);
			return col;
		}

		private GridEditableColumn AddDateTimeColumn(string fieldName)
		{
			var col = new GridDateTimeColumn();
			RADGrid.MasterTableView.Columns.Add(col);

			col.DataField = fieldName;
			col.DataType = Type.GetType("System.DateTime");
			col.PickerType = GridDateTimeColumnPickerType.DateTimePicker;
			col.DataFormatString = "{0:g}";
			col.EditDataFormatString = "g";
			col.ConvertEmptyStringToNull = true;
			col.MinDate = new DateTime(1900, 1, 1);
			col.MaxDate = new DateTime(2099, 12, 31);

			return col;
		}

		private GridEditableColumn AddTimeColumn(string fieldName)
		{
			var col = new GridDateTimeColumn();
			RADGrid.MasterTableView.Columns.Add(col);

			col.DataField = fieldName;
			col.DataType = Type.GetType("System.DateTime");
			col.PickerType = GridDateTimeColumnPickerType.TimePicker;
			col.DataFormatString = "{0:t}";
			col.EditDataFormatString = "t";
			col.ConvertEmptyStringToNull = true;
			col.MinDate = new DateTime(1900, 1, 1);
			col.MaxDate = new DateTime(2099, 12, 31);

			return col;
		}

		private GridEditableColumn AddCheckboxColumn(string fieldName)
		{
			var col = new GridCheckBoxColumn();
			RADGrid.MasterTableView.Columns.Add(col);

			col.DataField = fieldName;
			col.DataType = Type.GetType("System.Boolean");
			col.ConvertEmptyStringToNull = false;

			return col;
		}

		/// <summary>
		/// Headers longer than 22 characters are cut to 20 plus "...". A 30-character prompt shows
		/// 23 characters, while a 22-character prompt stays whole. The edit form always shows the
		/// full prompt with a colon, and UniqueName is the field name.
		/// </summary>
		private static void SetCommonColumnAttributes(GridEditableColumn col, bool readOnly, bool displayField, FieldConfig field)
		{
			if (field.Prompt.Length > 22)
				col.HeaderText = field.Prompt.Left(20) + "...";
			else
				col.HeaderText = field.Prompt;
			col.EditFormHeaderTextFormat = field.Prompt + ":";
			col.UniqueName = field.FieldName;
			col.ItemStyle.VerticalAlign = VerticalAlign.Middle;
			col.Visible = displayField;
			col.ReadOnly = readOnly;

			// TFS 27367: Headers should have tooltips; add some useful text
			if (col is GridBoundColumn)
			{
				col.HeaderTooltip = MWeb.HtmlToTooltip(field.Prompt + " (Click to Sort)");
				(col as GridBoundColumn).AllowSorting = true;
			}
			else
			{
				col.HeaderTooltip = MWeb.HtmlToTooltip(field.Prompt);
			}
		}
		#endregion
		#region UI Lifecycle Methods

		/// <summary>
		/// On licensed, non-design requests, re-attaches the insert and update handlers, restores
		/// the four SQL commands saved by BuildGridScripts, and rebuilds one lookup data source per
		/// lookup field. The three steps sit in separate try blocks, so a failure in one is logged
		/// without stopping the next.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			EnsureChildControls();

			ShowConfigurationInfo();

			// If unlicensed, bail out before setting data sources.
			if (!_isLicensed)
				return;

			if (IsContentDesignMode)
			{
				RADGrid.Visible = false;
				return;
			}

			try
			{
				RefreshForm();
			}
			catch (Exception ex)
			{
				Log.WriteLog(LogLevel.Error, "wvMIG.OnLoad 1: {0}", ex.ToString());
			}

			var connectionStr = MData.GetConnectionString();

			try
			{
				//Reset the SqlDataSource properties using the values we built in the form generation step
				GridDS.ConnectionString = connectionStr;
				// An entry that was never stored makes ToString throw, which the catch below logs.
				GridDS.SelectCommand = ViewState["SQLDSSelect"].ToString();
				GridDS.DeleteCommand = ViewState["SQLDSDelete"].ToString();
				GridDS.InsertCommand = ViewState["SQLDSInsert"].ToString();
				GridDS.UpdateCommand = ViewState["SQLDSUpdate"].ToString();
			}
			catch (Exception ex)
			{
				Log.WriteLog(LogLevel.Error, "wvMIG.OnLoad 2: {0}", ex.ToString());
			}

			// Reattach pick list data sources
			var wvConfig = ConfigurationCache.GetPagePartConfig(PagePart);
			try
			{
				foreach (var fieldConfig in wvConfig.DisplayFields.Values)
				{
					if (fieldConfig.IsLookup)
					{
						var sqlDs = new SqlDataSource {
							ID = "ds_" + fieldConfig.FieldName,
							EnableViewState = true,
							ConnectionString = connectionStr,
							SelectCommand = string.Format(fieldConfig.IsRequired ? QueryGridLookupRequired : QueryGridLookupOptional, PagePart, fieldConfig.FieldName)
						};
						// The validation table name is bound as @validationTable instead of being
						// written into the SQL.
						sqlDs.SelectParameters.Add(new Parameter("validationTable", DbType.AnsiString, fieldConfig.ValidationTable));

						PlaceHolder1.Controls.Add(sqlDs);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(LogLevel.Error, "wvMIG.OnLoad 3: {0}", ex.ToString());
			}
		}

		public override void DataBind()
		{
			// Besides binding, this also attaches the insert and update handlers; design mode then
			// forces a rebind.
			base.DataBind();

			try
			{
				RefreshForm();
			}
			catch (Exception ex)
			{
				Log.WriteLog(LogLevel.Error, "wvMIG Refresh error: {0}; Stack: {1}", ex.Message, ex.StackTrace);
			}

			if (!IsContentDesignMode)
				return;

			Log.WriteLog(LogLevel.Trace, "Forcing rebind for design mode");

			// Recreating the sources at 13.1 broke design-mode data binding with:
			//      System.Web.HttpException: DataBinding: 'System.Data.DataRowView' does not contain a property with the name 'xxxxxxx'.
			RADGrid.DataSource = null;
			RADGrid.Rebind();
		}

		private void RefreshForm()
		{
			// iPart, Telerik, and gridview initialization need to be done on <E>each</E> postback!!
			RADGrid.InsertCommand += RadGridInsertCommand;
			RADGrid.UpdateCommand += RadGridUpdateCommand;
		}

		private void RadGridInsertCommand(object source, GridCommandEventArgs e)
		{
			var loggedInId = IMIS.GetLoggedInID();
			// The contact's WebLogin, bound as @byUser with a size of 60.
			var byUser = ContactDetails.GetContact(loggedInId).WebLogin;

			var pagekey = RetrievePageKey();
			var selector = String.Empty;
			if (SimpleMode == false)
			{
				selector = Helper.GetSelector(pagekey, PagePart);
			}

			GridDS.InsertParameters.Add(new Parameter("id", DbType.AnsiString, IMIS.GetSelectedID(Request)) { Size = 10 });
			GridDS.InsertParameters.Add(new Parameter("loggedInId", DbType.AnsiString, loggedInId) { Size = 10 });
			GridDS.InsertParameters.Add(new Parameter("byUser", DbType.AnsiString, byUser) { Size = 60 });
			GridDS.InsertParameters.Add(new Parameter("pagekey", DbType.Int32, pagekey.ToString(CultureInfo.InvariantCulture)));
			GridDS.InsertParameters.Add(new Parameter("pagePart", DbType.AnsiString, PagePart) { Size = 30 });
			GridDS.InsertParameters.Add(new Parameter("selector", DbType.AnsiString, selector) { Size = 50 });
		}

		private void RadGridUpdateCommand(object source, GridCommandEventArgs e)
		{
			var loggedInId = IMIS.GetLoggedInID();
			var byUser = ContactDetails.GetContact(loggedInId).WebLogin;

			var pagekey = RetrievePageKey();
			var selector = String.Empty;
			if (SimpleMode == false)
			{
				selector = Helper.GetSelector(pagekey, PagePart);
			}

			var editItem = (GridEditableItem)e.Item;
			// The row's SEQN key value (the grid's DataKeyNames) becomes @seqn. Anything
			// unparsable becomes 0.
			var seqn = Transform.ToType(editItem.OwnerTableView.DataKeyValues[editItem.ItemIndex]["SEQN"], 0);

			GridDS.UpdateParameters.Add(new Parameter("id", DbType.AnsiString, IMIS.GetSelectedID(Request)) { Size = 10 });
			GridDS.UpdateParameters.Add(new Parameter("loggedInId", DbType.AnsiString, loggedInId) { Size = 10 });
			GridDS.UpdateParameters.Add(new Parameter("byUser", DbType.AnsiString, byUser) { Size = 60 });
			GridDS.UpdateParameters.Add(new Parameter("seqn", DbType.Int32, seqn.ToString(CultureInfo.InvariantCulture)));
			GridDS.UpdateParameters.Add(new Parameter("pagekey", DbType.Int32, pagekey.ToString(CultureInfo.InvariantCulture)));
			GridDS.UpdateParameters.Add(new Parameter("pagePart", DbType.AnsiString, PagePart) { Size = 30 });
			GridDS.UpdateParameters.Add(new Parameter("selector", DbType.AnsiString, selector) { Size = 50 });
		}
		#endregion
	}
}
