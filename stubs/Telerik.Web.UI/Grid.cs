// Replacement of Telerik's RadGrid, built on System.Web controls: the grid selects the rows of its
// data source (DataSourceID) or DataSource, renders them through its columns, shows an edit form for
// the edited or inserted row (editors from Inputs.cs), and inserts, updates and deletes through its
// data source view, raising InsertCommand/UpdateCommand/DeleteCommand first. Columns, including
// those added in code, and the rows' data keys are kept in view state across postbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum GridCommandItemDisplay { None, Top, Bottom, TopAndBottom }
    public enum GridDropDownColumnControlType { RadComboBox, DropDownList }
    public enum GridDateTimeColumnPickerType { None, DatePicker, DateTimePicker, TimePicker }
    public enum NumericType { Number, Currency, Percent }

    public class GridCommandItemSettings
    {
        public bool ShowAddNewRecordButton { get; set; } = true;
        public string AddNewRecordText { get; set; } = "Add new record";
    }

    /// <summary>A column; its settings live in State so that they survive postbacks.</summary>
    public partial class GridColumn
    {
        internal Hashtable State = new Hashtable();
        protected T Get<T>(string key, T fallback) => State.ContainsKey(key) ? (T)State[key] : fallback;
        protected void Set(string key, object value) => State[key] = value;

        public string UniqueName { get => Get("UniqueName", ""); set => Set("UniqueName", value); }
        public string HeaderText { get => Get("HeaderText", ""); set => Set("HeaderText", value); }
        public string HeaderTooltip { get => Get("HeaderTooltip", ""); set => Set("HeaderTooltip", value); }
        /// <summary>False hides the column's cells but keeps the column.</summary>
        public bool Display { get => Get("Display", true); set => Set("Display", value); }
        public bool Visible { get => Get("Visible", true); set => Set("Visible", value); }
        public TableItemStyle ItemStyle { get; } = new TableItemStyle();

        /// <summary>
        /// Display false leaves the column's header and cells out of the markup, just as Visible
        /// false does. RadGrid still renders a column whose Display is false and hides it in the
        /// browser with a display:none style.
        /// </summary>
        internal bool Shown => Visible && Display;
        internal virtual bool Editable => false;
    }

    public partial class GridEditableColumn : GridColumn
    {
        public bool ReadOnly { get => Get("ReadOnly", false); set => Set("ReadOnly", value); }
        public string DataField { get => Get("DataField", ""); set => Set("DataField", value); }
        public Type DataType
        {
            get => Type.GetType(Get("DataType", "System.String"));
            set => Set("DataType", value?.FullName);
        }
        public bool ConvertEmptyStringToNull { get => Get("ConvertEmptyStringToNull", true); set => Set("ConvertEmptyStringToNull", value); }
        public string EditFormHeaderTextFormat { get => Get("EditFormHeaderTextFormat", "{0}:"); set => Set("EditFormHeaderTextFormat", value); }

        internal override bool Editable => !ReadOnly && Visible;

        /// <summary>The cell's text (HTML-encoded) for a row's value.</summary>
        internal virtual string CellHtml(object value, RadGrid grid) =>
            HttpUtility.HtmlEncode(Convert.ToString(value, CultureInfo.CurrentCulture));

        internal virtual Control CreateEditor() => new TextBox();
        internal virtual void FillEditor(Control editor, object value, RadGrid grid) =>
            ((TextBox)editor).Text = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
        internal virtual object EditorValue(Control editor)
        {
            var text = ((TextBox)editor).Text;
            return text.Length == 0 && ConvertEmptyStringToNull ? null : text;
        }
    }

    public partial class GridBoundColumn : GridEditableColumn
    {
        public string EmptyDataText { get => Get("EmptyDataText", "&nbsp;"); set => Set("EmptyDataText", value); }
        public int MaxLength { get => Get("MaxLength", 0); set => Set("MaxLength", value); }
        public string DataFormatString { get => Get("DataFormatString", "{0}"); set => Set("DataFormatString", value); }
        public bool AllowSorting { get => Get("AllowSorting", true); set => Set("AllowSorting", value); }

        /// <summary>
        /// The formatted value is always HTML-encoded here. RadGrid's GridBoundColumn has an
        /// HtmlEncode property that defaults to false, and it then writes the formatted value into
        /// the cell as is.
        /// </summary>
        internal override string CellHtml(object value, RadGrid grid) => value == null
            ? EmptyDataText
            : HttpUtility.HtmlEncode(string.Format(CultureInfo.CurrentCulture, DataFormatString, value));

        internal override Control CreateEditor() => new TextBox { MaxLength = MaxLength };
    }

    public partial class GridNumericColumn : GridBoundColumn
    {
        public int DecimalDigits { get => Get("DecimalDigits", -1); set => Set("DecimalDigits", value); }
        public NumericType NumericType { get => Get("NumericType", NumericType.Number); set => Set("NumericType", value); }

        internal override Control CreateEditor()
        {
            var box = new RadNumericTextBox();
            if (DecimalDigits >= 0) box.NumberFormat.DecimalDigits = DecimalDigits;
            else if (NumericType == NumericType.Currency) box.NumberFormat.DecimalDigits = 4;
            return box;
        }
        internal override void FillEditor(Control editor, object value, RadGrid grid) => ((RadNumericTextBox)editor).DbValue = value;
        internal override object EditorValue(Control editor) => ((RadNumericTextBox)editor).Value;
    }

    public partial class GridDateTimeColumn : GridBoundColumn
    {
        public GridDateTimeColumnPickerType PickerType { get => Get("PickerType", GridDateTimeColumnPickerType.DatePicker); set => Set("PickerType", value); }
        public string EditDataFormatString { get => Get("EditDataFormatString", "d"); set => Set("EditDataFormatString", value); }
        public DateTime MinDate { get => Get("MinDate", new DateTime(1900, 1, 1)); set => Set("MinDate", value); }
        public DateTime MaxDate { get => Get("MaxDate", new DateTime(2099, 12, 31)); set => Set("MaxDate", value); }

        internal override Control CreateEditor()
        {
            RadDatePicker picker;
            switch (PickerType)
            {
                case GridDateTimeColumnPickerType.TimePicker: picker = new RadTimePicker(); break;
                case GridDateTimeColumnPickerType.DateTimePicker: picker = new RadDateTimePicker(); break;
                default: picker = new RadDatePicker(); break;
            }
            // a time picker keeps its own one-day bounds
            if (PickerType != GridDateTimeColumnPickerType.TimePicker)
            {
                picker.MinDate = MinDate;
                picker.MaxDate = MaxDate;
            }
            picker.DateInput.DateFormat = EditDataFormatString;
            return picker;
        }
        internal override void FillEditor(Control editor, object value, RadGrid grid)
        {
            var picker = (RadDatePicker)editor;
            if (value == null) return;
            var d = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            // a time picker shows the time of day on its own day
            picker.SelectedDate = picker is RadTimePicker ? picker.MinDate.Date + d.TimeOfDay : d;
        }
        internal override object EditorValue(Control editor) => ((RadDatePicker)editor).SelectedDate;
    }

    public partial class GridCheckBoxColumn : GridBoundColumn
    {
        internal override string CellHtml(object value, RadGrid grid) =>
            "<input type=\"checkbox\" disabled=\"disabled\"" + (ToBool(value) ? " checked=\"checked\"" : "") + " />";
        internal override Control CreateEditor() => new CheckBox();
        internal override void FillEditor(Control editor, object value, RadGrid grid) => ((CheckBox)editor).Checked = ToBool(value);
        internal override object EditorValue(Control editor) => ((CheckBox)editor).Checked;
        private static bool ToBool(object value) => value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
    }

    /// <summary>Shows the text of the code from its list data source; edits with a drop-down list.</summary>
    public partial class GridDropDownColumn : GridEditableColumn
    {
        public string DataSourceID { get => Get("DataSourceID", ""); set => Set("DataSourceID", value); }
        public string ListTextField { get => Get("ListTextField", ""); set => Set("ListTextField", value); }
        public string ListValueField { get => Get("ListValueField", ""); set => Set("ListValueField", value); }
        public GridDropDownColumnControlType DropDownControlType { get => Get("DropDownControlType", GridDropDownColumnControlType.RadComboBox); set => Set("DropDownControlType", value); }

        private List<ListItem> ListItems(RadGrid grid) =>
            grid.SelectFrom(DataSourceID).Cast<object>()
                .Select(i => new ListItem(Convert.ToString(DataBinder.Eval(i, ListTextField)), Convert.ToString(DataBinder.Eval(i, ListValueField))))
                .ToList();

        internal override string CellHtml(object value, RadGrid grid)
        {
            var code = Convert.ToString(value, CultureInfo.InvariantCulture);
            var item = ListItems(grid).FirstOrDefault(i => i.Value == code);
            return HttpUtility.HtmlEncode(item?.Text ?? code);
        }
        /// <summary>
        /// A plain DropDownList is always created here, whatever DropDownControlType holds. RadGrid
        /// builds a RadComboBox editor when the setting is RadComboBox, which is its default.
        /// </summary>
        internal override Control CreateEditor() => new DropDownList();
        internal override void FillEditor(Control editor, object value, RadGrid grid)
        {
            var list = (DropDownList)editor;
            list.Items.Clear();
            list.Items.AddRange(ListItems(grid).ToArray());
            var selected = list.Items.FindByValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (selected != null) selected.Selected = true;
        }
        internal override object EditorValue(Control editor)
        {
            var v = ((DropDownList)editor).SelectedValue;
            return v.Length == 0 && ConvertEmptyStringToNull ? null : v;
        }
    }

    /// <summary>The Edit link of each row.</summary>
    public partial class GridEditCommandColumn : GridColumn
    {
        public string EditText { get => Get("EditText", "Edit"); set => Set("EditText", value); }
    }

    /// <summary>A link raising its command (Delete) for its row.</summary>
    public partial class GridButtonColumn : GridColumn
    {
        public string CommandName { get => Get("CommandName", ""); set => Set("CommandName", value); }
        public string Text { get => Get("Text", ""); set => Set("Text", value); }
        public string ConfirmText { get => Get("ConfirmText", ""); set => Set("ConfirmText", value); }
    }

    public class GridColumnCollection : List<GridColumn>
    {
        public GridColumn FindByUniqueName(string uniqueName) => Find(c => c.UniqueName == uniqueName);
    }

    /// <summary>The data key values of the rows as last shown, by row index.</summary>
    public class GridDataKeyArray
    {
        private readonly GridTableView _view;
        internal GridDataKeyArray(GridTableView view) { _view = view; }
        public int Count => _view.Keys.Count;
        public GridDataKey this[int index] => new GridDataKey(_view.DataKeyNames, (object[])_view.Keys[index]);
    }

    public class GridDataKey
    {
        private readonly string[] _names;
        private readonly object[] _values;
        internal GridDataKey(string[] names, object[] values) { _names = names; _values = values; }
        /// <summary>The value of the named key; null for a name that is not a data key.</summary>
        public object this[string name] => Array.IndexOf(_names, name) is int i && i >= 0 ? _values[i] : null;
        internal IOrderedDictionary ToDictionary()
        {
            var d = new OrderedDictionary();
            for (int i = 0; i < _names.Length; i++) d[_names[i]] = _values[i];
            return d;
        }
    }

    public partial class GridTableView
    {
        internal GridTableView(RadGrid owner) { OwnerGrid = owner; DataKeyValues = new GridDataKeyArray(this); }
        public RadGrid OwnerGrid { get; }
        public bool Enabled { get; set; } = true;
        public GridCommandItemDisplay CommandItemDisplay { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridCommandItemSettings CommandItemSettings { get; } = new GridCommandItemSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] DataKeyNames { get; set; } = new string[0];
        public GridDataKeyArray DataKeyValues { get; }
        internal ArrayList Keys = new ArrayList();
    }

    public class GridItem
    {
        internal GridItem(GridTableView view, int index) { OwnerTableView = view; ItemIndex = index; }
        public GridTableView OwnerTableView { get; }
        public int ItemIndex { get; }
    }

    public class GridEditableItem : GridItem
    {
        internal GridEditableItem(GridTableView view, int index) : base(view, index) { }
        /// <summary>Whether this is the row being inserted.</summary>
        public bool IsInInsertMode => ItemIndex < 0;
    }

    public class GridCommandEventArgs : EventArgs
    {
        public GridCommandEventArgs(GridItem item, string commandName) { Item = item; CommandName = commandName; }
        public GridItem Item { get; }
        public string CommandName { get; }
        public bool Canceled { get; set; }
    }

    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);

    [ParseChildren(true), PersistChildren(false)]
    public partial class RadGrid : WebControl, INamingContainer, IPostBackEventHandler
    {
        public RadGrid() : base(HtmlTextWriterTag.Div) { MasterTableView = new GridTableView(this); }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridTableView MasterTableView { get; }
        public GridColumnCollection Columns => MasterTableView.Columns;
        public string DataSourceID { get; set; } = "";
        public object DataSource { get; set; }
        /// <summary>
        /// This is stored but never read, so no columns are generated from the data here. In
        /// RadGrid, AutoGenerateColumns defaults to true, and it then adds a column for each field
        /// of the data source alongside any declared columns.
        /// </summary>
        public bool AutoGenerateColumns { get; set; } = true;
        public bool AllowAutomaticInserts { get; set; }
        public bool AllowAutomaticUpdates { get; set; }
        public bool AllowAutomaticDeletes { get; set; }
        public bool EnableAriaSupport { get; set; }

        public event GridCommandEventHandler InsertCommand;
        public event GridCommandEventHandler UpdateCommand;
        public event GridCommandEventHandler DeleteCommand;

        /// <summary>Index of the row in the edit form; -1 for none.</summary>
        public int EditIndex { get => (int?)ViewState["EditIndex"] ?? -1; private set => ViewState["EditIndex"] = value; }
        public bool IsInserting { get => (bool?)ViewState["Inserting"] ?? false; private set => ViewState["Inserting"] = value; }

        private List<object> _rows;
        private bool _fillEditors;
        private bool InEditForm => EditIndex >= 0 || IsInserting;

        /// <summary>Drops the rows read so far; they are read again for the next rendering.</summary>
        public void Rebind() { _rows = null; OnRebind(); }

        /// <summary>Binding of a grid without DataSourceID (Grid.Selector.cs).</summary>
        partial void OnRebind();

        /// <summary>The view of the data source control with the given ID, found as a DataBoundControl finds it.</summary>
        private DataSourceView View(string dataSourceId)
        {
            Control found = null;
            for (Control c = this; found == null && c != null; c = c.NamingContainer)
                found = (c.NamingContainer ?? Page)?.FindControl(dataSourceId);
            if (!(found is IDataSource source))
                throw new HttpException($"RadGrid '{ID}': no data source control with ID '{dataSourceId}'.");
            return source.GetView("");
        }

        internal IEnumerable SelectFrom(string dataSourceId)
        {
            IEnumerable result = null;
            var view = View(dataSourceId);
            // .NET's SqlDataSourceView selects nothing without a command; Mono's opens the connection.
            if (view is SqlDataSourceView sql && string.IsNullOrEmpty(sql.SelectCommand)) return new object[0];
            view.Select(DataSourceSelectArguments.Empty, data => result = data);
            return result ?? new object[0];
        }

        private void EnsureRows()
        {
            if (_rows != null) return;
            var data = DataSource as IEnumerable ?? (DataSourceID.Length > 0 ? SelectFrom(DataSourceID) : new object[0]);
            _rows = data.Cast<object>().ToList();
            MasterTableView.Keys = new ArrayList(_rows
                .Select(r => (object)MasterTableView.DataKeyNames.Select(k => DataBinder.Eval(r, k)).ToArray()).ToList());
        }

        private IEnumerable<GridEditableColumn> EditorColumns => Columns.OfType<GridEditableColumn>().Where(c => c.Editable);

        /// <summary>The edit form's editors, one per editable column, named e_ and the column's UniqueName.</summary>
        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (!InEditForm) return;
            foreach (var col in EditorColumns)
            {
                var editor = col.CreateEditor();
                editor.ID = "e_" + col.UniqueName;
                Controls.Add(editor);
            }
        }

        private void FillEditors()
        {
            EnsureChildControls();
            EnsureRows();
            var row = EditIndex >= 0 && EditIndex < _rows.Count ? _rows[EditIndex] : null;
            foreach (var col in EditorColumns)
            {
                var value = row == null ? null : DataBinder.Eval(row, col.DataField);
                col.FillEditor(FindControl("e_" + col.UniqueName), value is DBNull ? null : value, this);
            }
            _fillEditors = false;
        }

        private IOrderedDictionary EditorValues()
        {
            EnsureChildControls();
            var values = new OrderedDictionary();
            foreach (var col in EditorColumns)
                values[col.DataField] = col.EditorValue(FindControl("e_" + col.UniqueName));
            return values;
        }

        private void EnterEditForm(int editIndex, bool inserting)
        {
            EditIndex = editIndex;
            IsInserting = inserting;
            ChildControlsCreated = false;
            _fillEditors = inserting || editIndex >= 0;
        }

        /// <summary>Commands: Edit$i, InitInsert, Update, PerformInsert, Delete$i, Cancel.</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            var parts = eventArgument.Split('$');
            int index = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : EditIndex;
            var item = new GridEditableItem(MasterTableView, IsInserting && parts[0] == "PerformInsert" ? -1 : index);
            GridCommandEventArgs args;
            switch (parts[0])
            {
                // Edit, InitInsert and Cancel only change the edit state here and raise no event.
                // RadGrid raises ItemCommand for every command, including Update, PerformInsert
                // and Delete. It also raises EditCommand for Edit and CancelCommand for Cancel,
                // and a handler can cancel them.
                case "Edit":
                    EnterEditForm(index, false);
                    break;
                case "InitInsert":
                    EnterEditForm(-1, true);
                    break;
                case "Cancel":
                    EnterEditForm(-1, false);
                    break;
                case "Update":
                    var values = EditorValues();
                    args = new GridCommandEventArgs(item, "Update");
                    UpdateCommand?.Invoke(this, args);
                    if (args.Canceled) return;
                    // No ItemUpdated, ItemInserted or ItemDeleted event follows the automatic
                    // operations here. A data source error is not handled, because the callback
                    // returns false for it. RadGrid raises those events after the operation and
                    // passes on any exception, so a handler can mark it handled or keep the item
                    // in edit or insert mode.
                    if (AllowAutomaticUpdates)
                        View(DataSourceID).Update(MasterTableView.DataKeyValues[index].ToDictionary(), values, null, (n, ex) => ex == null);
                    EnterEditForm(-1, false);
                    break;
                case "PerformInsert":
                    var newValues = EditorValues();
                    args = new GridCommandEventArgs(item, "PerformInsert");
                    InsertCommand?.Invoke(this, args);
                    if (args.Canceled) return;
                    if (AllowAutomaticInserts)
                        View(DataSourceID).Insert(newValues, (n, ex) => ex == null);
                    EnterEditForm(-1, false);
                    break;
                case "Delete":
                    args = new GridCommandEventArgs(item, "Delete");
                    DeleteCommand?.Invoke(this, args);
                    if (args.Canceled) return;
                    if (AllowAutomaticDeletes)
                        View(DataSourceID).Delete(MasterTableView.DataKeyValues[index].ToDictionary(), null, (n, ex) => ex == null);
                    EnterEditForm(-1, false);
                    break;
            }
            Rebind();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // the rows' data keys are read before view state is saved, for the next postback's commands
            if (DataSourceID.Length > 0) EnsureRows();
            if (_fillEditors) FillEditors();
        }

        #region view state: settings, columns (by type, so that columns added in code come back) and data keys

        protected override object SaveViewState()
        {
            var columns = new ArrayList();
            foreach (var col in Columns)
            {
                col.State["_width"] = col.ItemStyle.Width.ToString(CultureInfo.InvariantCulture);
                col.State["_valign"] = col.ItemStyle.VerticalAlign;
                columns.Add(new Pair(col.GetType().AssemblyQualifiedName, col.State));
            }
            var view = MasterTableView;
            return new object[] { base.SaveViewState(), columns, view.Keys, view.Enabled, view.CommandItemDisplay, view.CommandItemSettings.ShowAddNewRecordButton };
        }

        protected override void LoadViewState(object savedState)
        {
            var state = (object[])savedState;
            base.LoadViewState(state[0]);
            var columns = (ArrayList)state[1];
            for (int i = 0; i < columns.Count; i++)
            {
                var pair = (Pair)columns[i];
                if (i >= Columns.Count) Columns.Add((GridColumn)Activator.CreateInstance(Type.GetType((string)pair.First)));
                var col = Columns[i];
                col.State = (Hashtable)pair.Second;
                col.ItemStyle.Width = Unit.Parse((string)col.State["_width"], CultureInfo.InvariantCulture);
                col.ItemStyle.VerticalAlign = (VerticalAlign)col.State["_valign"];
            }
            var view = MasterTableView;
            view.Keys = (ArrayList)state[2];
            view.Enabled = (bool)state[3];
            view.CommandItemDisplay = (GridCommandItemDisplay)state[4];
            view.CommandItemSettings.ShowAddNewRecordButton = (bool)state[5];
        }

        #endregion

        #region rendering

        private string PostBack(string argument) =>
            Page == null ? "#" : Page.ClientScript.GetPostBackClientHyperlink(this, argument);

        private void Link(HtmlTextWriter w, string argument, string text, string confirm = "")
        {
            w.AddAttribute(HtmlTextWriterAttribute.Href, PostBack(argument));
            if (confirm.Length > 0) w.AddAttribute(HtmlTextWriterAttribute.Onclick, $"return confirm('{HttpUtility.JavaScriptStringEncode(confirm)}');");
            w.RenderBeginTag(HtmlTextWriterTag.A);
            w.WriteEncodedText(text);
            w.RenderEndTag();
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            EnsureRows();
            if (_fillEditors) FillEditors();
            var view = MasterTableView;
            var shown = Columns.Where(c => c.Shown).ToList();
            bool enabled = view.Enabled && Enabled;

            if (enabled && view.CommandItemDisplay != GridCommandItemDisplay.None && view.CommandItemSettings.ShowAddNewRecordButton)
            {
                w.AddAttribute(HtmlTextWriterAttribute.Class, "rgCommandRow");
                w.RenderBeginTag(HtmlTextWriterTag.Div);
                Link(w, "InitInsert", view.CommandItemSettings.AddNewRecordText);
                w.RenderEndTag();
            }
            if (IsInserting) RenderEditForm(w);

            w.AddAttribute(HtmlTextWriterAttribute.Class, "rgMasterTable");
            w.RenderBeginTag(HtmlTextWriterTag.Table);
            w.RenderBeginTag(HtmlTextWriterTag.Thead);
            w.RenderBeginTag(HtmlTextWriterTag.Tr);
            foreach (var col in shown)
            {
                if (col.HeaderTooltip.Length > 0) w.AddAttribute(HtmlTextWriterAttribute.Title, col.HeaderTooltip);
                w.AddAttribute("scope", "col");
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.WriteEncodedText(col.HeaderText);
                w.RenderEndTag();
            }
            w.RenderEndTag();
            w.RenderEndTag();
            w.RenderBeginTag(HtmlTextWriterTag.Tbody);
            if (_rows.Count == 0)
            {
                w.RenderBeginTag(HtmlTextWriterTag.Tr);
                w.AddAttribute(HtmlTextWriterAttribute.Colspan, Math.Max(1, shown.Count).ToString(CultureInfo.InvariantCulture));
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write("No records to display.");
                w.RenderEndTag();
                w.RenderEndTag();
            }
            for (int i = 0; i < _rows.Count; i++)
            {
                w.AddAttribute(HtmlTextWriterAttribute.Class, i % 2 == 0 ? "rgRow" : "rgAltRow");
                w.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (var col in shown)
                {
                    col.ItemStyle.AddAttributesToRender(w);
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    if (col is GridEditableColumn bound)
                    {
                        var value = DataBinder.Eval(_rows[i], bound.DataField);
                        w.Write(bound.CellHtml(value is DBNull ? null : value, this));
                    }
                    else if (enabled && col is GridEditCommandColumn edit)
                        Link(w, "Edit$" + i, edit.EditText);
                    else if (enabled && col is GridButtonColumn button)
                        Link(w, button.CommandName + "$" + i, button.Text.Length > 0 ? button.Text : button.CommandName, button.ConfirmText);
                    w.RenderEndTag();
                }
                w.RenderEndTag();
                if (i == EditIndex)
                {
                    w.RenderBeginTag(HtmlTextWriterTag.Tr);
                    w.AddAttribute(HtmlTextWriterAttribute.Colspan, shown.Count.ToString(CultureInfo.InvariantCulture));
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    RenderEditForm(w);
                    w.RenderEndTag();
                    w.RenderEndTag();
                }
            }
            w.RenderEndTag();
            w.RenderEndTag();
        }

        private void RenderEditForm(HtmlTextWriter w)
        {
            EnsureChildControls();
            w.AddAttribute(HtmlTextWriterAttribute.Class, "rgEditForm");
            w.RenderBeginTag(HtmlTextWriterTag.Div);
            foreach (var col in EditorColumns)
            {
                var editor = FindControl("e_" + col.UniqueName);
                w.AddAttribute(HtmlTextWriterAttribute.For, editor.ClientID);
                w.RenderBeginTag(HtmlTextWriterTag.Label);
                w.WriteEncodedText(string.Format(CultureInfo.CurrentCulture, col.EditFormHeaderTextFormat, col.HeaderText));
                w.RenderEndTag();
                editor.RenderControl(w);
                w.WriteBreak();
            }
            Link(w, IsInserting ? "PerformInsert" : "Update", IsInserting ? "Insert" : "Update");
            w.Write(" ");
            Link(w, "Cancel", "Cancel");
            w.RenderEndTag();
        }

        #endregion
    }
}
