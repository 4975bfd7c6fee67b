// Stand-in for the host's content-management SDK (Asi.Business.ContentManagement, Asi.Atom, Asi):
// a content item is a part's settings object, stored by the host stand-in under its content key.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Asi
{
    /// <summary>A caption and the value it stands for, as a settings editor lists them.</summary>
    [Serializable]
    public partial class StringPair
    {
        public StringPair() { }
        public StringPair(string text, string value) { Text = text; Value = value; }
        public string Text { get; set; }
        public string Value { get; set; }
        public string Key => Value;
    }
}

namespace Asi.Atom
{
    public enum AtomHIControlType
    {
        TextBox, TextBoxSingleLine, TextArea, Text, MultiText, RichText, CheckBox, Boolean, Hyperlink, Url,
        DropDownList, Dropdown, List, ListBox, SmallNumber, Expression, DocumentLookup
    }

    /// <summary>How a settings editor shows one property of a content item.</summary>
    public class AtomProperty
    {
        public AtomProperty(string name) { Name = name; }
        public string Name { get; }
        public string Caption { get; set; }
        public bool Required { get; set; }
        public AtomHIControlType HIControlType { get; set; }
        public string ToolTip { get; set; }
        public Asi.StringPair[] ValueList { get; set; }
        public bool Paintable { get; set; }
        public bool MultipleSelect { get; set; }
        public Guid StartingPathDocumentVersionKey { get; set; }
    }

    public class AtomResult
    {
        public AtomResult(bool isSuccessful, string message) { IsSuccessful = isSuccessful; Message = message; }
        public bool IsSuccessful { get; }
        public string Message { get; }
    }
}

namespace Asi.Business.ContentManagement.ContentType
{
    /// <summary>Named values of a content item, as the host reads them.</summary>
    public class ContentParameterCollection : Dictionary<string, object>
    {
        public new void Add(string name, object value) { this[name] = value; }
    }
}

namespace Asi.Business.ContentManagement
{
    using Asi.Atom;
    using Asi.Business.ContentManagement.ContentType;

    [DataContract(Namespace = "http://schemas.vendor.example/2010/07/DataContracts/Content")]
    public abstract class ContentItem
    {
        public Guid ContentItemKey { get; set; }
        public abstract Guid ContentTypeKey { get; }
    }

    [DataContract(Namespace = "http://schemas.vendor.example/2010/07/DataContracts/Content")]
    public abstract class iPartCommonBase : ContentItem
    {
        protected iPartCommonBase() { }
        protected iPartCommonBase(Guid contentKey) { ContentItemKey = contentKey; }

        public virtual ContentParameterCollection GetCurrentParameterValues()
        {
            return new ContentParameterCollection();
        }

        public virtual void ConfigureAtomProperty(AtomProperty ap) { }

        public virtual AtomResult Validate() { return new AtomResult(true, ""); }
    }
}
