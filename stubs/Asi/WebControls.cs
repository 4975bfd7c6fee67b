// Stand-in for the host's iPart base classes and editor controls (Asi.Web.UI.WebControls):
// a display part and a settings editor are user controls; each SmartControl edits the property of
// the editor's content item named by BoundPropertyName, as that item's ConfigureAtomProperty says.
using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Asi.Atom;
using Asi.Business.ContentManagement;

namespace Asi.Web.UI
{
    public class PreCommitArgs : EventArgs
    {
        public bool CancellationRequest { get; set; }
    }
}

namespace Asi.Web.UI.WebControls
{
    /// <summary>A part's display control; the host sets its settings and design mode.</summary>
    public abstract partial class iPartDisplayBase : UserControl
    {
        public Guid ContentItemKey { get; set; }
        public bool IsContentDesignMode { get; set; }
        public bool ShowPanelHeader { get; set; } = true;
        public string PartTitle { get; set; }
        public virtual ContentItem CreateContentItem() { return null; }
    }

    /// <summary>A part's settings editor; the host hands it the content item and stores it after Save.</summary>
    public abstract partial class iPartEditBase : UserControl
    {
        public ContentItem ContentItem { get; set; }
        public abstract string AtomComponentName { get; }
        public bool IsDirty { get; set; }

        public virtual void PreCommit(Asi.Web.UI.PreCommitArgs e) { }

        /// <summary>The editor's SmartControls, in page order.</summary>
        public SmartControl[] SmartControls() { return SmartControl.Within(this).ToArray(); }

        /// <summary>Copies every SmartControl's value onto its property, runs PreCommit and Validate.</summary>
        public AtomResult Commit()
        {
            foreach (var sc in SmartControls()) sc.WriteTo(ContentItem);
            PreCommit(new Asi.Web.UI.PreCommitArgs());
            return ((iPartCommonBase)ContentItem).Validate();
        }
    }

    public class SmartControlDataChangeEventArgs : EventArgs { }

    /// <summary>Edits one property of the content item: a caption and an editor chosen by its AtomProperty.</summary>
    public class SmartControl : CompositeControl
    {
        private ListControl _list;
        private TextBox _text;
        private CheckBox _check;

        public string BoundPropertyName { get; set; }
        public bool AutoPostBack { get; set; }
        public event EventHandler<SmartControlDataChangeEventArgs> DataChange;
        public AtomProperty Property { get; private set; }

        internal static System.Collections.Generic.IEnumerable<SmartControl> Within(Control root)
        {
            foreach (Control c in root.Controls)
            {
                if (c is SmartControl sc) yield return sc;
                foreach (var inner in Within(c)) yield return inner;
            }
        }

        private ContentItem Item()
        {
            for (Control c = Parent; c != null; c = c.Parent)
                if (c is iPartEditBase edit) return edit.ContentItem;
            return null;
        }

        private PropertyInfo BoundProperty(ContentItem item) =>
            item?.GetType().GetProperty(BoundPropertyName ?? "");

        protected override void CreateChildControls()
        {
            var item = Item();
            Property = new AtomProperty(BoundPropertyName);
            (item as iPartCommonBase)?.ConfigureAtomProperty(Property);
            Controls.Add(new Label { Text = Property.Caption ?? BoundPropertyName, CssClass = "Caption",
                ToolTip = Property.ToolTip, AssociatedControlID = "value" });
            var prop = BoundProperty(item);
            object current = prop?.GetValue(item);
            // The default control type goes by the property's type: a bool is a check box, and a
            // drop-down of an enum with no value list of its own lists the enum's members.
            Type type = prop?.PropertyType;
            if (Property.ValueList == null && type != null && type.IsEnum &&
                (Property.HIControlType == AtomHIControlType.DropDownList || Property.HIControlType == AtomHIControlType.Dropdown))
                Property.ValueList = Enum.GetNames(type).Select(n => new Asi.StringPair(n, n)).ToArray();
            if (Property.HIControlType == AtomHIControlType.CheckBox || Property.HIControlType == AtomHIControlType.Boolean
                || (Property.HIControlType == default(AtomHIControlType) && type == typeof(bool)))
            {
                _check = new CheckBox { ID = "value", Checked = current is bool b && b };
                Controls.Add(_check);
            }
            else if (Property.ValueList != null)
            {
                _list = Property.MultipleSelect ? (ListControl)new ListBox { ID = "value", SelectionMode = ListSelectionMode.Multiple }
                                                : new DropDownList { ID = "value" };
                if (!Property.Required && !Property.MultipleSelect) _list.Items.Add(new ListItem("", ""));
                foreach (var pair in Property.ValueList) _list.Items.Add(new ListItem(pair.Text, pair.Value));
                var chosen = current is string[] many ? many : new[] { Convert.ToString(current) };
                foreach (ListItem li in _list.Items) li.Selected = chosen.Contains(li.Value);
                _list.AutoPostBack = AutoPostBack;
                _list.SelectedIndexChanged += (s, e) => DataChange?.Invoke(this, new SmartControlDataChangeEventArgs());
                Controls.Add(_list);
            }
            else
            {
                _text = new TextBox { ID = "value", Text = Convert.ToString(current), AutoPostBack = AutoPostBack };
                if (Property.HIControlType == AtomHIControlType.TextArea || Property.HIControlType == AtomHIControlType.MultiText)
                    _text.TextMode = TextBoxMode.MultiLine;
                _text.TextChanged += (s, e) => DataChange?.Invoke(this, new SmartControlDataChangeEventArgs());
                Controls.Add(_text);
            }
        }

        /// <summary>The edited value as text; a multiple choice is comma-joined.</summary>
        public string Text
        {
            get
            {
                EnsureChildControls();
                if (_check != null) return _check.Checked.ToString();
                if (_list != null) return string.Join(",", _list.Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value));
                return _text.Text;
            }
            set
            {
                EnsureChildControls();
                if (_check != null) _check.Checked = bool.TryParse(value, out var b) && b;
                else if (_list != null) foreach (ListItem li in _list.Items) li.Selected = (value ?? "").Split(',').Contains(li.Value);
                else _text.Text = value;
            }
        }

        /// <summary>Sets the bound property from the edited value, converted to its type.</summary>
        internal void WriteTo(ContentItem item)
        {
            var prop = BoundProperty(item);
            if (prop == null || !prop.CanWrite) return;
            string text = Text;
            Type t = prop.PropertyType;
            object value;
            if (t == typeof(string[])) value = text.Length == 0 ? new string[0] : text.Split(',');
            else if (t.IsEnum) value = Enum.Parse(t, text.Length == 0 ? Enum.GetNames(t)[0] : text, true);
            else if (t == typeof(string)) value = text;
            else if (text.Length == 0) value = t.IsValueType ? Activator.CreateInstance(t) : null;
            else value = Convert.ChangeType(text, Nullable.GetUnderlyingType(t) ?? t, System.Globalization.CultureInfo.InvariantCulture);
            prop.SetValue(item, value);
        }
    }

    /// <summary>A label with the host's styling.</summary>
    public class StyledLabel : Label { }
}
