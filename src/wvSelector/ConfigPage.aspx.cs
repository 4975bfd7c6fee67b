/*
 * Edits the stored settings of a query-driven selector part: it checks the query text in
 * sc_IQAQuery, then builds four sections of controls at runtime (query parameters, output column
 * checkboxes, per-column navigation links and per-column display formats), with control IDs
 * prefixed by a parameter index or column order. OnLoad parses stored settings on the first
 * request and calls FormRefresh on every load. PreCommit finds those controls again by ID, turns
 * each section into a separator-delimited string, and writes back only the strings that changed,
 * marking the item dirty. On postbacks OnPreRender switches which value inputs are visible and
 * applies a document picked in a popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security.AntiXss;

using Asi;
using Asi.Business.ContentManagement;
using Asi.Web;
using Asi.Web.UI.WebControls;
using Telerik.Web.UI;
using McGladrey.Library;
using IXREMEX.wvSelector;
using Models = IXREMEX.wvSuite.Models;

namespace IXREMEX.wvSelector
{
    public class ConfigPage : iPartEditBase
    {
        protected System.Web.UI.UpdatePanel update1;
        protected Asi.Web.UI.WebControls.SmartControl sc_SectionTitle;
        protected Asi.Web.UI.WebControls.SmartControl sc_Instructions;
        protected Asi.Web.UI.WebControls.SmartControl sc_CurrentPageCode;
        protected Asi.Web.UI.WebControls.SmartControl sc_LockWithParent;
        protected Asi.Web.UI.WebControls.SmartControl sc_TargetPage;
        protected Asi.Web.UI.WebControls.SmartControl sc_ChildPageType;
        protected Asi.Web.UI.WebControls.SmartControl sc_IncludeIdOnUrl;
        protected Asi.Web.UI.WebControls.SmartControl sc_AllowAdd;
        protected Asi.Web.UI.WebControls.SmartControl sc_UserAssignSelector;
        protected Asi.Web.UI.WebControls.SmartControl sc_AddTooltip;
        protected Asi.Web.UI.WebControls.SmartControl sc_EnableLogging;
        protected Asi.Web.UI.WebControls.SmartControl sc_MaxPrivilege;
        protected Asi.Web.UI.WebControls.SmartControl sc_MaxUnprivilege;
        protected Asi.Web.UI.WebControls.SmartControl sc_MaxItemsText;
        protected Asi.Web.UI.WebControls.SmartControl sc_IQAQuery;
        protected System.Web.UI.WebControls.Button btnGo;
        protected System.Web.UI.HtmlControls.HtmlTableRow panIQAErr;
        protected System.Web.UI.WebControls.Label lblIQAError;
        protected System.Web.UI.WebControls.Panel panSettings;
        protected Asi.Web.UI.WebControls.PanelTemplateControl lblSettings;
        protected System.Web.UI.WebControls.Table tblSettings;
        protected Asi.Web.UI.WebControls.PanelTemplateControl lblFiltering;
        protected System.Web.UI.WebControls.CheckBoxList chkColumns;
        protected Asi.Web.UI.WebControls.PanelTemplateControl lblNavigation;
        protected System.Web.UI.WebControls.Table tblNavigation;
        protected Asi.Web.UI.WebControls.PanelTemplateControl lblFormats;
        protected System.Web.UI.WebControls.Table tblFormats;
        protected System.Web.UI.WebControls.HiddenField hdnParamsCount;
        protected System.Web.UI.WebControls.HiddenField SelectedDocumentKey;
        protected System.Web.UI.WebControls.Label VersionDisplay;

        /// <summary>
        /// FilterSettings parsed from the stored IQASettings, matched by Index when parameter rows
        /// are built. It is filled only on the first request, so on postbacks new rows start from
        /// type "0" and an empty value.
        /// </summary>
        private ArrayList _valuesList = new ArrayList();
        /// <summary>
        /// NavigationSettings parsed from the stored NavigationURLs, matched to columns by
        /// UniqueName. Like _valuesList it is filled only on the first request.
        /// </summary>
        private ArrayList _navigationList = new ArrayList();
        /// <summary>
        /// Splits SelectedDocumentKey, whose value has the form "columnOrder|documentKey", for
        /// example "3|k" for the column with Order 3.
        /// </summary>
        private readonly string[] _helperSep = { "|" };
        #region Properties & Overrides

        public override string AtomComponentName
        {
            get { return "IXREMEX.wvSelector"; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Models.Helper.Init(this.Page);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs on every load, postbacks included, so the version label is always filled.
            VersionDisplay.Text = Models.Helper.VersionInformation();
            // Stored strings are parsed only on the first request. On postbacks the lists stay
            // empty, and the generators rely on the controls instead.
            if (!IsPostBack)
            {
                #region Populate Stored Widget Parameters
                //Initialize the Query Settings
                if (!String.IsNullOrEmpty(((CommonClass)ContentItem).IQASettings))
                {
                    // Each parsed entry carries Index, TypeValue and Value, which is the layout
                    // PreCommit writes.
                    this._valuesList = IQA.ParseQuerySettingstoArrayList(((CommonClass)ContentItem).IQASettings);
                }
                //Initialize the Navigation Setting
                if (!String.IsNullOrEmpty(((CommonClass)ContentItem).NavigationURLs))
                {
                    this._navigationList = IQA.ParseNavigationSettingstoArrayList(((CommonClass)ContentItem).NavigationURLs);
                }
                #endregion Populate Stored Widget Parameters
            }
            // Runs on every load. FormRefresh stops early when the query fails verification or
            // when tblSettings already has rows.
            this.FormRefresh();
        }

        /// <summary>
        /// Persist any changes to the control.
        /// </summary>
        /// <param name="e"></param>
        public override void PreCommit(Asi.Web.UI.PreCommitArgs e)
        {
            // Records whether any of the four sections changed. IsDirty is set to true only at the
            // end, and only when this flag is set.
            Boolean dirtyCheck = false;

            #region Exit if Changes are being Canceled
            // On cancel nothing is read from the controls or stored, but base.PreCommit still runs
            // below.
            if (e.CancellationRequest)
            {
                IsDirty = false;
            }
            #endregion Exit if Changes are being Canceled
            else
            {
                #region Build Current Params
                 // Build Collection of Filter Settings
                ArrayList currentParams = new ArrayList();
                #endregion Build Current Params

                #region IQA Query Params
                // Hold on to our settings
                string currentParamString;
                // Starts at "" so that a null stored value equals an empty current string and does
                // not count as a change.
                string storedParamString = "";

                if (((CommonClass)ContentItem).IQASettings != null)
                {
                    storedParamString = ((CommonClass)this.ContentItem).IQASettings;
                }

                //Check if there are any fields to go through. 
                if (hdnParamsCount.Value == "0")
                {
                    // A count of "0" is left by FormRefresh and GenerateQuerySettingsSection when
                    // the query takes no input, so nothing is stored.
                    currentParamString = "";
                }
                else
                {
                    // The hidden field holds the parameter count written by
                    // GenerateQuerySettingsSection, and 0 is the fallback passed in. Each index
                    // from 0 to count-1 matches the "{i}_..." IDs built there.
                    int paramCount = Transform.ToType<int>(hdnParamsCount.Value, 0);

                    #region Extract Controls into Parameter Settings
                    // go through all fields
                    for (int i = 0; i < paramCount; i++)
                    {
                        // These defaults are used when a row's controls cannot be found.
                        var filterParam = new IQA.FilterSettings
                        {
                            Index = i,
                            TypeValue = "0", // Default Value,
                            Value = ""
                        };

                        // The ID "{i}_Type" matches the dropdown made by
                        // GenerateDropDownList("Type", i, ...).
                        if (FindControl(i + "_Type") != null)
                        {
                            var filterType = (DropDownList)FindControl(i + "_Type");
                            filterParam.TypeValue = filterType.SelectedItem.Value;
                        }

                        // Types "0" and "1" take their value from the "{i}_ValueBox" textbox. Any
                        // other type (the list offers "2") takes its value from the
                        // "{i}_ValueList" dropdown.
                        if (filterParam.TypeValue == "0" || filterParam.TypeValue == "1")
                        {
                            // Textboxes
                            if (FindControl(i + "_ValueBox") != null)
                            {
                                var filterValueBox = (TextBox)FindControl(i + "_ValueBox");
                                filterParam.Value = filterValueBox.Text.Trim();
                            }
                        }
                        else
                        {
                            // Dropdown lists
                            if (FindControl(i + "_ValueList") != null)
                            {
                                var filterValueList = (DropDownList)FindControl(i + "_ValueList");
                                // The dropdown values are "1", "0" or "90", as built in the VALUE
                                // case of GenerateDropDownList.
                                filterParam.Value = filterValueList.SelectedItem.Value.Trim();
                            }
                        }

                        currentParams.Add(filterParam);
                    }
                    #endregion Extract Controls into Parameter Settings

                    #region Building Settings String
                    var stbParams = new StringBuilder();

                    foreach (IQA.FilterSettings result in currentParams)
                    {
                        // Each parameter becomes Index, TypeValue and Value joined by the item
                        // separator, followed by a line separator. For example, parameter 0 with
                        // fixed value ABC gives "0{item}1{item}ABC{line}".
                        stbParams.AppendFormat("{1}{0}{2}{0}{3}{4}",
                            IQA.ItemsSeparators[0],
                            result.Index,
                            result.TypeValue, result.Value,
                            IQA.LinesSeparators[0]
                            );
                    }

                    currentParamString = stbParams.ToString();
                    #endregion Building Settings String
                }
                // Check if the values have changed
                if (storedParamString != currentParamString)
                {
                    // Logs the old and new strings before the new one is stored.
                    Log.WriteLog(LogLevel.Debug, "wvSelector.Config PreCommit: QuerySettings{2}Old:{2}{0}{2}New:{2}{1}", storedParamString, currentParamString, Environment.NewLine);
                    dirtyCheck = true;
                    ((CommonClass)this.ContentItem).IQASettings = currentParamString;
                }
                #endregion IQA Query Params

                #region Output Columns
                // Hold on to our settings
                storedParamString = "";
                // Resets both strings so the column comparison does not inherit values from the
                // query parameter section.
                currentParamString = "";

                if (((CommonClass)this.ContentItem).FilterColumns != null)
                {
                    storedParamString = ((CommonClass)this.ContentItem).FilterColumns;
                }

                // With no checkboxes the stored columns become "", so any earlier non-empty value
                // counts as a change.
                if (chkColumns.Items.Count == 0)
                {
                    currentParamString = "";
                }
                else
                {
                    #region Extract Controls into Parameter Settings
                    foreach (ListItem column in chkColumns.Items)
                    {
                        if (column.Selected)
                        {
                            // Selected UniqueNames are stored in checkbox order, each followed by
                            // the item separator. Selecting A and B gives "A{item}B{item}", with a
                            // trailing separator.
                            currentParamString += column.Value + IQA.ItemsSeparators[0];
                        }
                    }
                    #endregion Extract Controls into Parameter Settings
                }

                // Check if the values have changed
                if (currentParamString != storedParamString)
                {
                    // Logs the old and new column lists before storing.
                    Log.WriteLog(LogLevel.Debug, "wvSelector.Config PreCommit: FilterColumns{2}Old:{2}{0}{2}New:{2}{1}", storedParamString, currentParamString, Environment.NewLine);
                    dirtyCheck = true;
                    ((CommonClass)this.ContentItem).FilterColumns = currentParamString;
                }
                #endregion Output Columns

                #region Navigation URL Settings
                // Hold on to our settings
                storedParamString = "";

                if (((CommonClass)this.ContentItem).NavigationURLs != null)
                {
                    storedParamString = ((CommonClass)this.ContentItem).NavigationURLs;
                }

                // Build our Query Fields list
                ArrayList columnsList = IQA.GetQueryColumnsDetails(sc_IQAQuery.Text);
                // The columns are read again from the current query text and, unlike in
                // FormRefresh, are not sorted. This same list also drives the format section
                // below.
                ArrayList navigationItems = new ArrayList();

                // When the query has no columns, no navigation is stored.
                if (columnsList == null || columnsList.Count == 0)
                {
                    currentParamString = "";
                }
                else
                {
                    #region Extract Controls into Parameter Settings
                    
                    // The controls for each column are found by its Order, the same prefix
                    // GenerateNavigationSection used for the IDs.
                    foreach (IQA.QueryColumn field in columnsList)
                    {
                        // These defaults are kept for any control that cannot be found.
                        var item = new IQA.NavigationSettings
                        {
                            Index = field.Order, UniqueName = field.UniqueName, 
                            URL = "", URLParams = "", NewWindow = "0", ValueType = "0"
                        };

                        // The invariant-culture string matches the IDs built in
                        // GenerateNavigationSection.
                        string strIndex = item.Index.ToString(CultureInfo.InvariantCulture);
                        var textbox = FindControl(strIndex + "_URL") as TextBox;
                        if (textbox != null) { item.URL = textbox.Text.Trim(); }
                        textbox = FindControl(strIndex + "_URLParams") as TextBox;
                        if (textbox != null) { item.URLParams = textbox.Text.Trim(); }
                        var checkbox = FindControl(strIndex + "_URLNewWindow") as CheckBox;
                        // The checkbox is stored as "1" or "0", which GenerateNavigationSection
                        // compares against "1".
                        if (checkbox != null) { item.NewWindow = checkbox.Checked ? "1" : "0"; }
                        var dropdown = FindControl(strIndex + "_URLValue") as DropDownList;
                        // ValueType is "0{ColumnValuesSeparator}0" for no value, or
                        // "1{ColumnValuesSeparator}UniqueName" for a column, as built in the
                        // URLVALUE case.
                        if (dropdown != null) { item.ValueType = dropdown.SelectedValue.Trim(); }
                        navigationItems.Add(item);
                    }
                    { // Convert Parameter Settings into String
                        
                        var stbParams = new StringBuilder();

                        foreach (IQA.NavigationSettings result in navigationItems)
                        {
                            // Each line is UniqueName, URL, URLParams, NewWindow and ValueType
                            // joined by the item separator, then a line separator. Index is not
                            // written, so the stored settings are keyed by UniqueName only.
                            stbParams.AppendFormat("{1}{0}{2}{0}{3}{0}{4}{0}{5}{6}",
                                IQA.ItemsSeparators[0],
                                result.UniqueName,
                                result.URL, 
                                result.URLParams,
                                result.NewWindow,
                                result.ValueType,
                                IQA.LinesSeparators[0]
                            );
                        }

                        currentParamString = stbParams.ToString();
                    }
#endregion Extract Controls into Parameter Settings
                }

                // Check if the values have changed
                if (storedParamString != currentParamString)
                {
                    // Logs the old and new navigation strings before storing.
                    Log.WriteLog(LogLevel.Debug, "wvSelector.Config PreCommit: NavSettings{2}Old:{2}{0}{2}New:{2}{1}", storedParamString, currentParamString, Environment.NewLine);
                    dirtyCheck = true;
                    ((CommonClass)this.ContentItem).NavigationURLs = currentParamString;
                }
                #endregion Navigation URL Settings

                #region Column Format Settings
                // Hold on to our settings
                storedParamString = "";
                // Resets both strings before the format section is compared.
                currentParamString = "";

                if (((CommonClass)this.ContentItem).ColumnFormats != null)
                {
                    storedParamString = ((CommonClass)this.ContentItem).ColumnFormats;
                }

                if (columnsList == null || columnsList.Count == 0)
                {
                    // When the query has no columns, no formats are stored.
                    currentParamString = "";
                }
                else
                {
                    #region Extract Controls into Parameter Settings

                    // Every column adds a line that starts with its UniqueName, even when no
                    // format dropdown is found, in which case the line is just the name.
                    foreach (IQA.QueryColumn field in columnsList)
                    {
                        var formatSettings = new StringBuilder("");
                        formatSettings.Append(field.UniqueName);

                        if (FindControl(field.Order + "_FormatType") != null)
                        {
                            var formatList = (DropDownList)FindControl(field.Order + "_FormatType");
                            // For a preset format, the selected value is parsed and used as an
                            // index into IQA.DateFormats. Fields 0 and 2 of that entry's ';'-split
                            // text are stored, giving a three-item line.
                            if (formatList.SelectedValue != "99" && formatList.SelectedValue != null)
                            {
                                int formatIndex = Transform.ToType<int>(formatList.SelectedValue, 0);
                                string[] arrFormats = IQA.DateFormats[formatIndex].Split(';');
                                formatSettings.AppendFormat("{0}{1}{0}{2}", IQA.ItemsSeparators[0], arrFormats[0], arrFormats[2]);
                            }
                            else if (FindControl(field.Order + "_CustomFormat") != null)
                            {
                                var customFormat = (TextBox)FindControl(field.Order + "_CustomFormat");
                                // The doubled braces write a literal "{0:...}". A custom "yyyy-MM"
                                // gives "Name{item}99{item}{0:yyyy-MM}", which
                                // GenerateFormattingSection unwraps again.
                                formatSettings.AppendFormat("{0}99{0}{{0:{1}}}", IQA.ItemsSeparators[0], customFormat.Text.Trim());
                            }
                            else
                            {
                                // Gives only two items, "Name{item}{0:}". On the next first load
                                // the Length != 3 check in GenerateFormattingSection skips such a
                                // line, so the defaults are shown.
                                formatSettings.AppendFormat("{0}{{0:}}", IQA.ItemsSeparators[0]);
                            }
                        }
                        // Every column line ends with the first line separator, the same one
                        // GenerateFormattingSection splits on.
                        currentParamString += formatSettings + IQA.LinesSeparators[0].ToString();
                    }
                    #endregion Extract Controls into Parameter Settings
                }

                // Check if the values have changed
                if (currentParamString != storedParamString)
                {
                    // Logs the old and new format strings before storing.
                    Log.WriteLog(LogLevel.Debug, "wvSelector.Config PreCommit: FormatSettings{2}Old:{2}{0}{2}New:{2}{1}", storedParamString, currentParamString, Environment.NewLine);
                    dirtyCheck = true;
                    ((CommonClass)this.ContentItem).ColumnFormats = currentParamString;
                }
                #endregion Column Format Settings
            }

            // When nothing changed, IsDirty keeps its current value rather than being reset to
            // false.
            if (dirtyCheck)
            {
                this.IsDirty = true;
            }

            // Runs after all four strings are written to the content item, and also after a
            // cancellation.
            base.PreCommit(e);
        }
        #endregion Properties & Overrides

        protected void GoClick(object sender, EventArgs e)
        {
            // Within a request FormRefresh may return early because tblSettings already has rows
            // from OnLoad.
            this.FormRefresh();
        }

        #region Generate Config Tables
        private void FormRefresh()
        {
            // Every section below is derived from this query text.
            string queryContent = sc_IQAQuery.Text;
            
            // Clear Parameters Sets and Field Count, unless the Settings Table has been generated (it keeps its count)
            if (tblSettings.Rows.Count == 0) hdnParamsCount.Value = "0";

            // VerifyQuery returns an error message, and an empty result means the query is usable.
            // The line above resets hdnParamsCount only while tblSettings is still empty, so an
            // existing count is kept.
            string iqaError = IQA.VerifyQuery(queryContent);

            if (iqaError.IsNullOrEmpty())
            {
                this.panIQAErr.Visible = false;
                // If tblSettings already has rows in this request, the method stops here.
                // GenerateQuerySettingsSection never clears that table, so building it a second
                // time would add duplicate rows.
                this.panSettings.Visible = true;

                // If the Settings Table has been generated then continue to Config Filters
                if (tblSettings.Rows.Count > 0) return;
            }
            else
            {
                this.panSettings.Visible = false;
                this.panIQAErr.Visible = true;
                // The message is HTML-encoded before being placed in the label.
                this.lblIQAError.Text = AntiXssEncoder.HtmlEncode(iqaError, true);
                // Clearing the checkboxes means GenerateFilterSection rebuilds them once a valid
                // query is entered.
                this.chkColumns.Items.Clear();
                return;
            }

            // Build our Query Fields list for the other settings
            ArrayList columnsDetailList = IQA.GetQueryColumnsDetails(queryContent);
            // Sorted by the default comparison of IQA.QueryColumn. The filter, navigation and
            // format sections then all list the columns in this order.
            columnsDetailList.Sort();

            // The query parameter section is built from the raw query text. The other three
            // sections use the sorted column list.
            this.GenerateQuerySettingsSection(queryContent);
            this.GenerateFilterSection(columnsDetailList);
            this.GenerateNavigationSection(columnsDetailList);
            this.GenerateFormattingSection(columnsDetailList);
        }

        private void GenerateQuerySettingsSection(string iqaQuery)
        {
            this.lblSettings.TemplateTitle = "IQA Query settings.";

            TableRow row;
            TableCell col;

            // A query without user input gets a single information row, and hdnParamsCount stays
            // "0".
            if (!IQA.HasUserInput(iqaQuery))
            {
                row = new TableRow();
                col = new TableCell { CssClass = "Info", Text = "Your query doesn't require any additional input parameters to run" };
                row.Cells.Add(col);
                this.tblSettings.Rows.Add(row);
            }
            else
            {
                // Header row for the number, required marker, prompt, type and value columns.
                row = new TableRow { EnableViewState = true };
                col = new TableCell { CssClass = "PanelTablePrompt", Text = "#", Width = Unit.Percentage(5) };
                row.Cells.Add(col);
                col = new TableCell { CssClass = "PanelTablePrompt", Text = "&nbsp;", Width = Unit.Percentage(5) };
                row.Cells.Add(col);
                col = new TableCell { CssClass = "PanelTablePrompt", Text = "Display Name", Width = Unit.Percentage(40) };
                row.Cells.Add(col);
                col = new TableCell { CssClass = "PanelTablePrompt", Text = "Display Type", Width = Unit.Percentage(25) };
                row.Cells.Add(col);
                col = new TableCell { CssClass = "PanelTablePrompt", Text = "Value", Width = Unit.Percentage(25) };
                row.Cells.Add(col);
                this.tblSettings.Rows.Add(row);

                Asi.Parameters.CommonParameterCollection parameterList = IQA.GetQueryParams(iqaQuery);

                // The count tells PreCommit and OnPreRender how many "{i}_Type", "{i}_ValueBox"
                // and "{i}_ValueList" controls to look for.
                this.hdnParamsCount.Value = parameterList.Count.ToString(CultureInfo.InvariantCulture);

                for (int i = 0; i < parameterList.Count; i++)
                {
                    string type = "0";
                    string value = "";

                    // Looks up the stored setting for index i, and a later duplicate index
                    // overrides an earlier one. With no match the row keeps type "0" and an empty
                    // value.
                    foreach (IQA.FilterSettings par in this._valuesList)
                    {
                        if (par.Index != i) continue;
                        type = par.TypeValue;
                        value = par.Value;
                    }

                    row = new TableRow();
                    // The number shown starts at 1, while the control IDs use the zero-based i.
                    col = new TableCell { Text = (i + 1).ToString(CultureInfo.InvariantCulture) };
                    row.Cells.Add(col);
                    col = new TableCell { CssClass = "Required", Text = "&nbsp;" };
                    row.Cells.Add(col);
                    col = new TableCell { Text = parameterList[i].Prompt };
                    row.Cells.Add(col);
                    col = new TableCell();
                    col.Controls.Add(this.GenerateDropDownList("Type", i, type));
                    row.Cells.Add(col);
                    col = new TableCell();
                    // The value cell always holds both a textbox and a dropdown. The type decides
                    // which one is visible, and OnPreRender sets that again on postbacks.
                    col.Controls.Add(GenerateTextBox(i, value, type));
                    col.Controls.Add(this.GenerateDropDownList("Value", i, value, type));
                    row.Cells.Add(col);

                    this.tblSettings.Rows.Add(row);
                }
            }
        }

        private void GenerateFilterSection(IList columnsList)
        {
            #region Check List
            // The existing checkboxes are discarded when their count no longer matches the columns
            // or when there are no columns.
            if ((this.chkColumns.Items.Count != columnsList.Count) || columnsList.Count == 0)
            {
                this.chkColumns.Items.Clear();
            }
            else if (this.chkColumns.Items.Count == columnsList.Count)
            {
                // Items are compared to columns position by position, by UniqueName. The existing
                // items, and the choices on them, survive only if the column list is unchanged.
                for (int i = 0; i < columnsList.Count; i++)
                {
                    if (((IQA.QueryColumn)columnsList[i]).UniqueName != this.chkColumns.Items[i].Value)
                    {
                        this.chkColumns.Items.Clear();
                        break;
                    }
                }
            }
            #endregion Check List

            string[] arrFilters = null;

            // Check if set already
            if (!IsPostBack && !string.IsNullOrEmpty(((CommonClass)ContentItem).FilterColumns))
            {
                // Only on the first request are the stored selections used. The trailing separator
                // PreCommit writes leaves an empty last element here.
                arrFilters = ((CommonClass)ContentItem).FilterColumns.Split(IQA.ItemsSeparators);
            }

            // Generate Checkboxes if there are Columns!
            if (this.chkColumns.Items.Count != 0) return;

            // This point is reached only when the list is empty, so every column adds a checkbox,
            // marked selected when its UniqueName is among the stored filters.
            foreach (IQA.QueryColumn column in columnsList)
            {
                var item = new ListItem
                {
                    Value = column.UniqueName, Text = column.Name
                };

                if (arrFilters != null)
                {
                    foreach (string filter in arrFilters)
                    {
                        if (filter != column.UniqueName) continue;
                        item.Selected = true;
                    }
                }

                this.chkColumns.Items.Add(item);
            }
        }


        /// <summary>
        /// Generates the Navigation Credentials Setting Section.
        /// </summary>
        /// <param name="columnsList">List of Columns returned by the specified IQA.</param>
        private void GenerateNavigationSection(IEnumerable columnsList)
        {
            // Unlike tblSettings, this table is cleared and rebuilt on every call.
            lblNavigation.TemplateTitle = "Navigation by Column";

            if (this.tblNavigation.Rows.Count != 0)
            {
                this.tblNavigation.Rows.Clear();
            }

            // Genreate Headers
            TableRow row = new TableRow();

            // Header row of six cells, matched by the six cells of each column row and of the note
            // row.
            TableCell col = new TableCell
            {
                CssClass = "PanelTablePrompt",
                Text = "#",
                Width = Unit.Percentage(5), 
                EnableViewState = true
            };
            row.Cells.Add(col);
            col = new TableCell
            {
                CssClass = "PanelTablePrompt",
                Text = "Display Name",
                Width = Unit.Percentage(25), 
                EnableViewState = true
            };
            row.Cells.Add(col);

            col = new TableCell
            {
                CssClass = "PanelTablePrompt",
                Text = "URL",
                Width = Unit.Percentage(35), 
                EnableViewState = true
            };
            row.Cells.Add(col);
            col = new TableCell
            {
                CssClass = "PanelTablePrompt",
                Text = "URL Params",
                Width = Unit.Percentage(25), 
                EnableViewState = true
            };
            row.Cells.Add(col);
            col = new TableCell
            {
                CssClass = "PanelTablePrompt",
                Text = "New Window",
                Width = Unit.Percentage(5), 
                EnableViewState = true
            };
            row.Cells.Add(col);
            col = new TableCell
            {
                CssClass = "PanelTablePrompt",
                Text = "Value",
                Width = Unit.Percentage(15), 
                EnableViewState = true
            };
            row.Cells.Add(col);
            row.EnableViewState = true;

            this.tblNavigation.Rows.Add(row);

            foreach (IQA.QueryColumn column in columnsList)
            {
                row = new TableRow();

                string urlValue;
                // The invariant Order string is both the shown number and the prefix of every
                // control ID in the row.
                string columnIndex = column.Order.ToString(CultureInfo.InvariantCulture);
                col = new TableCell { Text = columnIndex };
                row.Cells.Add(col);

                col = new TableCell { Text = column.Name };
                row.Cells.Add(col);

                // URL Column
                Func<IQA.NavigationSettings, bool> matchesColumn = x => x.UniqueName == column.UniqueName;
                // Guards against a null list so the lookups below become empty sequences.
                IEnumerable<IQA.NavigationSettings> navigationSettings = this._navigationList != null
                    ? this._navigationList.Cast<IQA.NavigationSettings>()
                    : Enumerable.Empty<IQA.NavigationSettings>();

                // Takes the URL of the first stored setting with the same UniqueName, or "" when
                // there is none.
                urlValue = navigationSettings.Where(matchesColumn)
                    .Select(par => par.URL)
                    .DefaultIfEmpty("")
                    .First();

                // When SelectedDocumentKey holds "order|key" and the order equals this column's,
                // the stored URL is replaced by the document path looked up from the key.
                if (!string.IsNullOrEmpty(SelectedDocumentKey.Value)
                    && SelectedDocumentKey.Value.Split(_helperSep, StringSplitOptions.None).Length == 2
                    && columnIndex == SelectedDocumentKey.Value.Split(_helperSep, StringSplitOptions.None)[0])
                {
                    urlValue = IMIS.GetDocumentPathNamebyKey(SelectedDocumentKey.Value.Split(_helperSep, StringSplitOptions.None)[1]);
                }

                var urlField = new TextBox()
                {
                    ID = columnIndex + "_URL", // This control is accessible in the postback by this URL
                    Text = urlValue,
                    EnableViewState = true
                };
                col = new TableCell();
                col.Controls.Add(urlField);
                // The client-side picker gets the column index so the chosen document can be sent
                // back for this row's URL box.
                var selectButton = new LinkButton()
                {
                    Text = "select",
                    OnClientClick = "SelectDocumentObject('TypeFilter=NAV&DocumentPath=~', '" + columnIndex + "'); return cancelEvent(); "
                };
                selectButton.Style.Add("margin-left", "2px;");
                col.Controls.Add(selectButton);
                row.Cells.Add(col);

                // URLParams
                urlValue = navigationSettings.Where(matchesColumn)
                    .Select(par => par.URLParams)
                    .DefaultIfEmpty("")
                    .First();
                
                col = new TableCell();
                var paramsField = new TextBox()
                {
                    ID = columnIndex + "_URLParams", // This control is accessible in the postback by this URL
                    EnableViewState = true,
                    Text = urlValue
                };
                col.Controls.Add(paramsField);
                row.Cells.Add(col);

                col = new TableCell();
                // NewWindow defaults to "0", so the checkbox starts unchecked.
                urlValue = navigationSettings.Where(matchesColumn)
                        .Select(par => par.NewWindow)
                        .DefaultIfEmpty("0")
                        .First();

                var urlCheck = new CheckBox()
                {
                    EnableViewState = true,
                    ID = columnIndex + "_URLNewWindow",
                    Text = "Yes"
                };
                // Only "1" checks the box, matching what PreCommit writes.
                if (urlValue == "1")
                {
                    urlCheck.Checked = true;
                }
                col.Controls.Add(urlCheck);
                row.Cells.Add(col);


                col = new TableCell();

                urlValue = navigationSettings.Where(matchesColumn)
                    .Select(par => par.ValueType)
                    .DefaultIfEmpty("")
                    .First();

                // Preselects the stored ValueType. When nothing is stored it passes "", which
                // matches none of the built values.
                col.Controls.Add(this.GenerateDropDownList("URLValue", column.Order, urlValue));
                row.Cells.Add(col);

                this.tblNavigation.Rows.Add(row);
            }

            // Note row with six cells, so it lines up with the header.
            row = new TableRow();
            row.Cells.Add(new TableCell { Text = "&nbsp;" });
            row.Cells.Add(new TableCell { Text = "&nbsp;" });
            row.Cells.Add(new TableCell { CssClass = "Info", Text = "Note: wvSelector automatically creates a link on Column 2 using data from Column 1" });
            row.Cells.Add(new TableCell { Text = "&nbsp;" });
            row.Cells.Add(new TableCell { Text = "&nbsp;" });
            row.Cells.Add(new TableCell { Text = "&nbsp;" });
            this.tblNavigation.Rows.Add(row);
        }

        private void GenerateFormattingSection(IEnumerable columnsList)
        {
            lblFormats.TemplateTitle = "Formatting Options";

            string[] formats = null;
            // Check if already set
            if (!IsPostBack && !string.IsNullOrEmpty(((CommonClass)ContentItem).ColumnFormats))
            {
                // On the first request, the stored formats are split into one line per column. On
                // postbacks formats stays null and the controls start empty.
                formats = ((CommonClass)ContentItem).ColumnFormats.Split(IQA.LinesSeparators);
            }

            // Clear the Table
            if (this.tblFormats.Rows.Count != 0)
            {
                // Cleared so repeated calls do not stack rows.
                this.tblFormats.Rows.Clear();
            }

            // Header row of four cells.
            TableRow row = new TableRow { EnableViewState = true };
            {
                row.Cells.Add(new TableCell
                {
                    CssClass = "PanelTablePrompt",
                    Text = "#",
                    Width = Unit.Percentage(5),
                    EnableViewState = true
                });
                row.Cells.Add(new TableCell
                {
                    CssClass = "PanelTablePrompt",
                    Text = "Display Name",
                    Width = Unit.Percentage(20),
                    EnableViewState = true
                });
                row.Cells.Add(new TableCell
                {
                    CssClass = "PanelTablePrompt",
                    Text = "Data Type",
                    Width = Unit.Percentage(20),
                    EnableViewState = true
                });
                row.Cells.Add(new TableCell
                {
                    CssClass = "PanelTablePrompt",
                    Text = "Format",
                    Width = Unit.Percentage(55),
                    EnableViewState = true
                });
            }

            this.tblFormats.Rows.Add(row);

            foreach (IQA.QueryColumn column in columnsList)
            {
                string columnIndex = column.Order.ToString(CultureInfo.InvariantCulture);

                // show control only when format option is custom
                row = new TableRow();
                row.Cells.AddRange(new [] { 
                    new TableCell { Text = columnIndex },
                    new TableCell { Text = column.Name },
                    new TableCell { Text = column.DataType }
                });

                // Check if set already
                var lastCell = new TableCell();
                var columnType = "";
                var columnValue = "";
                // Finds the stored line whose first item equals this column's UniqueName. A
                // matching line without exactly three items ends the search and leaves the
                // defaults.
                if (formats != null)
                {
                    foreach (string line in formats)
                    {
                        var columnFormat = line.Split(IQA.ItemsSeparators);
                        if (columnFormat[0] != column.UniqueName)
                        {
                            continue;
                        }

                        if (columnFormat.Length != 3)
                        {
                            break;
                        }

                        columnType = columnFormat[1].Trim();
                        columnValue = columnFormat[2].Trim();

                        // A custom line stores "{0:fmt}". Substring(3, Length - 4) strips "{0:"
                        // and "}", so "{0:yyyy-MM}" (11 characters) gives "yyyy-MM". "{0:}" has
                        // length 4, so it fails the check and the value is cleared.
                        if (columnType == "99" && columnValue.Length > 4)
                        {
                            columnValue = columnValue.Substring(3, columnValue.Length - 4);
                            break;
                        }

                        // For a preset format only the type is kept, because the dropdown alone
                        // shows it.
                        columnValue = "";
                        break;
                    }
                }
                
                // Preselects the stored format type. When nothing is stored it passes "".
                lastCell.Controls.Add(this.GenerateDropDownList("FormatType", column.Order, columnType));
                
                var textField = new TextBox { ID = columnIndex + "_CustomFormat", EnableViewState = true };
                textField.Style.Add("margin-left", "10px");
                // The custom format box is visible only when "99" (custom) is the stored type.
                if (columnType == "99")
                {
                    textField.Text = columnValue;
                    textField.Style.Add("Display", "inline");
                }
                else
                {
                    textField.Style.Add("Display", "none");
                }
                lastCell.Controls.Add(textField);

                row.Cells.Add(lastCell);
                this.tblFormats.Rows.Add(row);
            }

            // Note row with the same four-cell layout as the header.
            row = new TableRow();
            row.Cells.AddRange(new [] { 
                new TableCell { Text = "&nbsp;" },
                new TableCell { Text = "&nbsp;" },
                new TableCell { Text = "&nbsp;" },
                new TableCell { CssClass = "Info PanelFieldValue", Text = "Note: Custom format accepts any format strings supported by .NET Framework." },
            });
            this.tblFormats.Rows.Add(row);
        }
        #endregion Generate Config Tables
        
        #region WebControl Generators
        /// <summary>
        /// Generates a DropDownlist based on settings.
        /// </summary>
        /// <param name="listType"></param>
        /// <param name="controlIndex"></param>
        /// <param name="currentValue"></param>
        /// <param name="typeValue"></param>
        /// <returns></returns>
        private DropDownList GenerateDropDownList(string listType, int controlIndex, string currentValue, string typeValue = "")
        {
            using (var ddl = new DropDownList())
            {
                // The list type is matched without regard to case or surrounding spaces. An
                // unmatched type gives a dropdown with no ID and no items.
                switch (listType.Trim().ToUpper())
                {
                    case "TYPE":
                        // The ID "{index}_Type" is what PreCommit and OnPreRender look up.
                        ddl.ID = controlIndex.ToString(CultureInfo.InvariantCulture) + "_Type";
                        ddl.Items.Add(
                            new ListItem {
                                Text = "User Input", 
                                Value = "0" });
                        ddl.Items.Add(
                            new ListItem {
                                Text = "Fixed Value", 
                                Value = "1" });
                        ddl.Items.Add(
                            new ListItem {
                                Text = "Auto Assign",
                                Value = "2" });
                        // On change, the client script TypeChanged gets this control's ClientID
                        // joined to the dropdown's ClientID, plus the index.
                        ddl.Attributes.Add("onchange",
                            String.Format("javascript: TypeChanged ('{0}_{1}', {2});",
                                this.ClientID, ddl.ClientID, controlIndex));
                        break;
                    case "VALUE":
                        // The ID "{index}_ValueList" is read in PreCommit when the type is "2".
                        ddl.ID = controlIndex.ToString(CultureInfo.InvariantCulture) + "_ValueList";
                        ddl.Items.Add(
                            new ListItem {
                                Text = "Selected iMIS ID", 
                                Value = "1" });
                        ddl.Items.Add(
                            new ListItem {
                                Text = "Logged in iMIS ID", 
                                Value = "0" });
                        ddl.Items.Add(new ListItem {
                            Text = "Page selector", 
                            Value = "90" });
                        
                        // Types "0" and "1" use the textbox, so the list is hidden. Any other
                        // type, including the default "", shows the list.
                        switch (typeValue)
                        {
                            case "0":
                            case "1":
                                ddl.Style.Add("display", "none");
                                break;
                            default:
                                ddl.Style.Add("display", "block");
                                break;
                        }
                        break;
                    case "URLVALUE":
                        ddl.ID = controlIndex.ToString(CultureInfo.InvariantCulture) + "_URLValue";

                        // The "No Value" option's value has the same "flag, separator, item"
                        // layout as the column options below.
                        ddl.Items.Add(
                            new ListItem { Text = "No Value", 
                                Value = String.Format("0{0}0", IQA.ColumnValuesSeparator)
                            });

                        // The query is parsed again on every call, which means once per navigation
                        // row.
                        ArrayList columnsDetailList = IQA.GetQueryColumnsDetails(sc_IQAQuery.Text);

                        // Without columns the list offers only "No Value".
                        if (columnsDetailList == null || columnsDetailList.Count == 0)
                        {
                            break;
                        }

                        columnsDetailList.Sort();

                        foreach (IQA.QueryColumn item in columnsDetailList)
                        {
                            // Each column option's value is "1{ColumnValuesSeparator}UniqueName",
                            // which PreCommit stores as ValueType.
                            ddl.Items.Add(
                                new ListItem
                                {
                                    Text = String.Format("Column '{0}' Value ", item.Name),
                                    Value = String.Format("1{0}{1}", IQA.ColumnValuesSeparator, item.UniqueName)
                                });
                        }
                        break;
                    case "FORMATTYPE":
                        ddl.ID = controlIndex.ToString(CultureInfo.InvariantCulture) + "_FormatType";
                        // Each DateFormats entry is ';'-separated. Field 0 is the option value and
                        // field 1 its text.
                        foreach (string dateFormat in IQA.DateFormats)
                        {
                            string[] format = dateFormat.Split(';');
                            ddl.Items.Add(new ListItem { Value = format[0], Text = format[1] });
                        }
                        // On change, the client script FormatChanged gets the combined ClientIDs
                        // and the column index.
                        ddl.Attributes.Add("onchange",
                            String.Format("javascript: FormatChanged ('{0}_{1}', {2});",
                                this.ClientID, ddl.ClientID, controlIndex));
                        break;
                }
                // Selection is made by value, so currentValue preselects an item only when it
                // equals one of the values built above.
                ddl.SelectedValue = currentValue;
                ddl.EnableViewState = true;

                return ddl;
            }
        }

        /// <summary>
        /// Generates a textbox based on settings.
        /// </summary>
        /// <param name="controlIndex"></param>
        /// <param name="currentValue"></param>
        /// <param name="typeValue"></param>
        /// <returns>A Textbox.</returns>
        private static TextBox GenerateTextBox(int controlIndex, string currentValue, string typeValue)
        {
            // The ID "{index}_ValueBox" is what PreCommit and OnPreRender look up.
            var textBox = new TextBox
            {
                ID = controlIndex.ToString(CultureInfo.InvariantCulture) + "_ValueBox",
                Text = currentValue,
                EnableViewState = true
            };

            using (textBox)
            {
                // Show this type on Postback only when user input & fixed value are selected
                if (typeValue == "0" || typeValue == "1")
                {
                    textBox.Style.Add("display", "block");
                }
                else
                {
                    textBox.Style.Add("display", "none");
                }
                return textBox;
            }
        }
        #endregion WebControl Generators

        #region Events
        protected void QueryChanged(object sender, SmartControlDataChangeEventArgs e)
        { }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // On the first request the visibility set by the generators is left as it is.
            if (!IsPostBack) return;

            #region Query Settings
            // Show our controls (on postback only)
            int paramCount = Transform.ToType<int>(hdnParamsCount.Value, 0);
            // Walks the parameter count from the hidden field. Types other than "2" show the
            // textbox and hide the list, and type "2" does the reverse. An error is logged if any
            // of the three controls is missing.
            for (int i = 0; i < paramCount; i++)
            {
                var dropdownType = (DropDownList)FindControl(i + "_Type");
                var textBoxValue = (TextBox)FindControl(i + "_ValueBox");
                var dropdownValue = (DropDownList)FindControl(i + "_ValueList");

                if (dropdownType == null || textBoxValue == null || dropdownValue == null)
                {
                    Log.WriteLog(LogLevel.Error, "Could not find ValueBox, ValueList or Type for field {0}.", i);
                }
                else if (dropdownType.SelectedValue != "2")
                {
                    textBoxValue.Style.Add("display", "block");
                    dropdownValue.Style.Add("display", "none");
                }
                else
                {
                    textBoxValue.Style.Add("display", "none");
                    dropdownValue.Style.Add("display", "block");
                }
            }
            #endregion Query Settings

            // Checks for the Key/Value (separated by '|')
            //HiddenField SelectedDocumentKey - a key value pair that is returned from the DocumentSelection popup form.
            if (!string.IsNullOrEmpty(SelectedDocumentKey.Value) && SelectedDocumentKey.Value.Split(_helperSep, StringSplitOptions.None).Length == 2)
            {
                // The key after "|" is turned into a document path. It is written into the
                // "{order}_URL" box only when the path is non-empty and that box exists.
                string documentPath = IMIS.GetDocumentPathNamebyKey(SelectedDocumentKey.Value.Split(_helperSep, StringSplitOptions.None)[1]);
                if (!documentPath.IsNullOrEmpty())
                {
                    if (this.FindControl(SelectedDocumentKey.Value.Split(_helperSep, StringSplitOptions.None)[0] + "_URL") != null)
                    {
                        var urlTextbox = (TextBox)this.FindControl(SelectedDocumentKey.Value.Split(_helperSep, StringSplitOptions.None)[0] + "_URL");
                        urlTextbox.Text = documentPath;
                    }
                }

            }
            // Cleared on every postback so a picked document is applied once.
            // GenerateNavigationSection reads this value earlier in the same request.
            SelectedDocumentKey.Value = "";


            #region Format Settings

            // Walks column orders 1, 2, 3 and so on, stopping at the first order with no
            // "_FormatType" control.
            var columnOrder = 1;
            while (FindControl(columnOrder + "_FormatType") != null)
            {
                var dropdownValue = (DropDownList)FindControl(columnOrder + "_FormatType");
                var textBoxValue = (TextBox)FindControl(columnOrder + "_CustomFormat");

                if (dropdownValue == null || textBoxValue == null)
                {
                    Log.WriteLog(LogLevel.Error, "Could not find FormatType or CustomFormat for field {0}", columnOrder);
                }
                else
                {
                    // Only the custom option "99" shows the custom format textbox, inline next to
                    // the dropdown.
                    if (dropdownValue.SelectedValue == "99")
                    {
                        textBoxValue.Style.Add("display", "inline");
                    }
                    else
                    {
                        textBoxValue.Style.Add("display", "none");
                    }

                    columnOrder++;
                }
            }
            #endregion Format Settings
        }
        #endregion Events
    }
}
