// Replacement of the Telerik input controls, built on System.Web controls: a picker renders a text
// input and parses the posted text back into its date; a numeric box keeps its value within its
// bounds; a combo box renders a select; an async upload gives the files posted under its name.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum RenderMode { Classic, Lightweight, Auto }

    public class DateInputSettings { public string DateFormat { get; set; } = "d"; }

    public class CalendarSettings
    {
        public short TabIndex { get; set; }
        public bool EnableAriaSupport { get; set; }
        public bool EnableKeyboardNavigation { get; set; }
    }

    public class TimeViewSettings
    {
        public short TabIndex { get; set; }
        public bool UseAccessibleHeader { get; set; }
    }

    /// <summary>A text input named by its UniqueID that shows the control's text and reads its posted value.</summary>
    public abstract class PostedTextInput : WebControl
    {
        protected PostedTextInput() : base(HtmlTextWriterTag.Input) { }

        protected abstract string ShownText { get; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, ShownText);
            base.AddAttributesToRender(writer);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page?.RegisterRequiresPostBack(this);
        }
    }

    /// <summary>A date picker: a text input whose posted text is parsed into SelectedDate within MinDate..MaxDate.</summary>
    public class RadDatePicker : PostedTextInput, IPostBackDataHandler
    {

        public DateTime MinDate { get; set; } = new DateTime(1980, 1, 1);
        public DateTime MaxDate { get; set; } = new DateTime(2099, 12, 31);
        public DateInputSettings DateInput { get; } = new DateInputSettings();
        public CalendarSettings Calendar { get; } = new CalendarSettings();
        public TimeViewSettings TimeView { get; } = new TimeViewSettings();
        public bool EnableAriaSupport { get; set; }
        /// <summary>
        /// EnableTyping is stored but never read in this stub, so the input always renders
        /// editable, unlike Telerik, where false makes the date input read-only and a date can only
        /// be picked.
        /// </summary>
        public bool EnableTyping { get; set; } = true;
        public event EventHandler SelectedDateChanged;

        /// <summary>Text posted that could not be read as a date within the bounds.</summary>
        public string InvalidTextBoxValue
        {
            get { return (string)ViewState["InvalidText"] ?? ""; }
            private set { ViewState["InvalidText"] = value; }
        }

        public DateTime? SelectedDate
        {
            get { return (DateTime?)ViewState["SelectedDate"]; }
            set
            {
                if (value.HasValue && (value < MinDate || value > MaxDate))
                    throw new ArgumentOutOfRangeException(nameof(value), "The date is outside MinDate..MaxDate.");
                ViewState["SelectedDate"] = value;
            }
        }

        public object DbSelectedDate
        {
            get { return SelectedDate; }
            set { SelectedDate = value == null || value is DBNull ? (DateTime?)null : Convert.ToDateTime(value); }
        }

        public string Text => SelectedDate?.ToString(DateInput.DateFormat, CultureInfo.CurrentCulture) ?? "";
        protected override string ShownText => Text;

        /// <summary>Parses text as this picker's kind of value; null when empty, unreadable or out of bounds.</summary>
        protected virtual DateTime? Parse(string text)
        {
            if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var d)) return null;
            return d < MinDate || d > MaxDate ? (DateTime?)null : d;
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            var posted = postCollection[postDataKey];
            if (posted == null) return false;
            var old = SelectedDate;
            ViewState["SelectedDate"] = Parse(posted.Trim());
            InvalidTextBoxValue = SelectedDate.HasValue ? "" : posted;
            return old != SelectedDate;
        }

        public void RaisePostDataChangedEvent() { SelectedDateChanged?.Invoke(this, EventArgs.Empty); }
    }

    public class RadDateTimePicker : RadDatePicker
    {
        public RadDateTimePicker() { DateInput.DateFormat = "g"; }
    }

    /// <summary>A time picker keeps the time of day on 1900-01-01.</summary>
    public class RadTimePicker : RadDatePicker
    {
        public RadTimePicker() { DateInput.DateFormat = "t"; MinDate = new DateTime(1900, 1, 1); MaxDate = new DateTime(1900, 1, 1, 23, 59, 59); }

        protected override DateTime? Parse(string text)
        {
            if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var d)) return null;
            return base.Parse(new DateTime(1900, 1, 1).Add(d.TimeOfDay).ToString("s"));
        }
    }

    public class NumberFormat
    {
        public bool AllowRounding { get; set; } = true;
        /// <summary>
        /// KeepNotRoundedValue is never read in this stub, so Value itself is rounded whenever
        /// AllowRounding is true, unlike Telerik, where true keeps the full value in Value and
        /// rounds only the shown text.
        /// </summary>
        public bool KeepNotRoundedValue { get; set; }
        public int DecimalDigits { get; set; } = 2;
        public string GroupSeparator { get; set; } = ",";
    }

    public class IncrementSettings
    {
        public double Step { get; set; } = 1;
        public bool InterceptArrowKeys { get; set; }
        public bool InterceptMouseWheel { get; set; }
    }

    /// <summary>A numeric box: its posted text becomes Value, rounded to DecimalDigits and kept within MinValue..MaxValue.</summary>
    public class RadNumericTextBox : PostedTextInput, IPostBackDataHandler, ITextControl
    {

        public double MinValue { get; set; } = -70368744177664;
        public double MaxValue { get; set; } = 70368744177664;
        public NumberFormat NumberFormat { get; } = new NumberFormat();
        public IncrementSettings IncrementSettings { get; } = new IncrementSettings();
        public bool EnableAriaSupport { get; set; }
        public bool AllowOutOfRangeAutoCorrect { get; set; } = true;
        /// <summary>
        /// ShowSpinButtons and IncrementSettings only hold values here: no spin buttons are
        /// rendered and neither arrow keys nor the mouse wheel change the value, unlike Telerik,
        /// which renders the buttons and steps the value by Step.
        /// </summary>
        public bool ShowSpinButtons { get; set; }
        public event EventHandler TextChanged;

        public double? Value
        {
            get { return (double?)ViewState["Value"]; }
            set { ViewState["Value"] = Normalize(value); }
        }

        public object DbValue
        {
            get { return Value; }
            set { Value = value == null || value is DBNull ? (double?)null : Convert.ToDouble(value); }
        }

        public string Text
        {
            get { return Value?.ToString("F" + NumberFormat.DecimalDigits, CultureInfo.InvariantCulture) ?? ""; }
            set { Value = double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : (double?)null; }
        }

        protected override string ShownText => Text;

        private double? Normalize(double? v)
        {
            if (!v.HasValue) return null;
            double d = Math.Max(MinValue, Math.Min(MaxValue, v.Value));
            return NumberFormat.AllowRounding ? Math.Round(d, NumberFormat.DecimalDigits, MidpointRounding.AwayFromZero) : d;
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            var posted = postCollection[postDataKey];
            if (posted == null) return false;
            var old = Value;
            bool read = double.TryParse(posted.Replace(NumberFormat.GroupSeparator, "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var d);
            // out of range: corrected into the bounds, or refused
            Value = !read || (!AllowOutOfRangeAutoCorrect && (d < MinValue || d > MaxValue)) ? (double?)null : d;
            return old != Value;
        }

        public void RaisePostDataChangedEvent() { TextChanged?.Invoke(this, EventArgs.Empty); }
    }

    public class RadComboBoxItem
    {
        public RadComboBoxItem() { }
        public RadComboBoxItem(string text) : this(text, text) { }
        public RadComboBoxItem(string text, string value) { Text = text; Value = value; }
        public string Text { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
    }

    public class RadComboBoxItemCollection : List<RadComboBoxItem>
    {
        public RadComboBoxItem FindItemByValue(string value) => Find(i => i.Value == value);
        public RadComboBoxItem FindItemByText(string text) => Find(i => i.Text == text);
    }

    public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
    {
        public RadComboBoxSelectedIndexChangedEventArgs(string text, string oldText, string value, string oldValue)
        {
            Text = text; OldText = oldText; Value = value; OldValue = oldValue;
        }
        public string Text { get; }
        public string OldText { get; }
        public string Value { get; }
        public string OldValue { get; }
    }

    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);

    /// <summary>A drop-down of items; the posted value selects the item, and a change raises SelectedIndexChanged.</summary>
    public class RadComboBox : WebControl, IPostBackDataHandler
    {
        public RadComboBox() : base(HtmlTextWriterTag.Select) { }

        public RadComboBoxItemCollection Items { get; } = new RadComboBoxItemCollection();
        public bool AutoPostBack { get; set; }
        /// <summary>
        /// AllowCustomText has no effect in this stub: Text always comes from an item and a posted
        /// value that matches no item is ignored, unlike Telerik, where typed text that matches no
        /// item becomes the combo box's Text.
        /// </summary>
        public bool AllowCustomText { get; set; }
        public bool NoWrap { get; set; }
        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged;

        public int SelectedIndex
        {
            // with no item chosen, the first item is the one shown (and posted) as selected
            get { return Items.Count == 0 ? -1 : Math.Max(Items.FindIndex(i => i.Selected), 0); }
            set { for (int i = 0; i < Items.Count; i++) Items[i].Selected = i == value; }
        }

        public RadComboBoxItem SelectedItem => SelectedIndex < 0 ? null : Items[SelectedIndex];
        public string SelectedValue => SelectedItem?.Value ?? (Items.Count > 0 ? Items[0].Value : "");
        public string Text => SelectedItem?.Text ?? (Items.Count > 0 ? Items[0].Text : "");

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), Items.Select(i => new[] { i.Text, i.Value, i.Selected ? "1" : "" }).ToArray());
        }

        protected override void LoadViewState(object savedState)
        {
            var pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            Items.Clear();
            foreach (var a in (string[][])pair.Second) Items.Add(new RadComboBoxItem(a[0], a[1]) { Selected = a[2] == "1" });
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (AutoPostBack && Page != null)
                writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, ""));
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int selected = Math.Max(SelectedIndex, 0);
            for (int i = 0; i < Items.Count; i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Items[i].Value);
                if (i == selected) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(Items[i].Text);
                writer.RenderEndTag();
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            var posted = postCollection[postDataKey];
            if (posted == null) return false;
            int old = SelectedIndex;
            int index = Items.FindIndex(i => i.Value == posted);
            if (index < 0 || index == Math.Max(old, 0) && old >= 0) return false;
            var oldItem = SelectedItem;
            SelectedIndex = index;
            _oldText = oldItem?.Text; _oldValue = oldItem?.Value;
            return true;
        }

        private string _oldText, _oldValue;

        public void RaisePostDataChangedEvent()
        {
            SelectedIndexChanged?.Invoke(this, new RadComboBoxSelectedIndexChangedEventArgs(Text, _oldText, SelectedValue, _oldValue));
        }
    }

    public static class AsyncUpload
    {
        public enum MultipleFileSelection { Disabled, Automatic }
    }

    /// <summary>A file posted through an upload control.</summary>
    public class UploadedFile
    {
        private readonly HttpPostedFile _file;
        public UploadedFile(HttpPostedFile file) { _file = file; }
        public string FileName => _file.FileName;
        public int ContentLength => _file.ContentLength;
        public string ContentType => _file.ContentType;
        public System.IO.Stream InputStream => _file.InputStream;
        public string GetName() => _file.FileName.Split('\\', '/').Last();
        public string GetExtension() => System.IO.Path.GetExtension(_file.FileName);
        public void SaveAs(string path) { _file.SaveAs(path); }
    }

    public class UploadLocalization
    {
        public string Select { get; set; } = "Select";
        public string DropZone { get; set; } = "";
    }

    /// <summary>An upload: a file input whose posted files become UploadedFiles.</summary>
    public class RadAsyncUpload : WebControl
    {
        public RadAsyncUpload() : base(HtmlTextWriterTag.Input) { }

        public RenderMode RenderMode { get; set; }
        public int MaxFileInputsCount { get; set; }
        public AsyncUpload.MultipleFileSelection MultipleFileSelection { get; set; }
        public string[] DropZones { get; set; }
        public string[] AllowedFileExtensions { get; set; }
        public string OnClientFilesUploaded { get; set; }
        public string OnClientFileUploadRemoved { get; set; }
        public UploadLocalization Localization { get; } = new UploadLocalization();

        /// <summary>
        /// AllowedFileExtensions and MaxFileInputsCount are ignored in this stub: every non-empty
        /// named file posted under this control's name is listed, unlike Telerik, which leaves
        /// files with other extensions out of UploadedFiles.
        /// </summary>
        public List<UploadedFile> UploadedFiles
        {
            get
            {
                var files = new List<UploadedFile>();
                var posted = Page?.Request.Files;
                if (posted == null) return files;
                for (int i = 0; i < posted.Count; i++)
                    if (posted.GetKey(i) == UniqueID && posted[i].ContentLength > 0 && !string.IsNullOrEmpty(posted[i].FileName))
                        files.Add(new UploadedFile(posted[i]));
                return files;
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page?.Form != null) Page.Form.Enctype = "multipart/form-data";
        }
    }
}
