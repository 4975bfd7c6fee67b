/*
 * Holds the saved settings of one content item: a page part choice, a section title, a logging
 * switch, save button texts and positions, and the messages shown for empty values of several
 * field kinds. GetCurrentParameterValues turns these settings into a parameter collection and puts
 * built-in defaults in place of blank strings. ConfigureAtomProperty sets, by property name, how
 * each setting appears in the editor. Both methods call the base implementation first and then add
 * to or override its result.
 */
using System;
using System.Linq;
using Asi.Web.UI.WebControls;
using System.Runtime.Serialization;
using Asi.Business.ContentManagement;
using Asi.Atom;
using Asi.Business.ContentManagement.ContentType;
using McGladrey.Library;
using Asi.Web.UI;
using Asi.Business.ContentManagement.Utility;
using IXREMEX.wvSuite.Models;

namespace IXREMEX.wvMultiInstance_Expanded
{
    /// <summary>
    /// The contract name and namespace are part of the serialized form, so stored instances depend
    /// on them staying the same.
    /// </summary>
    [DataContract(Name = "CommonClass", Namespace = "http://schemas.example/2010/07/DataContracts/wvMultiInstance/Expanded")]
    public class CommonClass : iPartCommonBase
    {
        public CommonClass() : base()
        {
            Log.WriteLog(LogLevel.Info, "Instantiating new wvMultiInstance_Expanded with default constructor.");
        }

        public CommonClass(Guid contentKey) : base(contentKey)
        {
            Log.WriteLog(LogLevel.Info, "Instantiating new wvMultiInstance_Expanded for ContentKey {0}", contentKey);
        }

        /// <summary>
        /// A new Guid is built from a fixed literal on every read, so every instance reports the
        /// same content type key.
        /// </summary>
        public override Guid ContentTypeKey
        {
            get { return new Guid("0f9bc83a-8d11-4167-9ca1-f0929a0c70bd"); }
        }

        /// <summary>
        /// Because of `new`, this hides any base member with the same name, so callers get this
        /// value only when they access it through CommonClass.
        /// </summary>
        public static new string ProductKeyword
        {
            get { return "wvMultiInstance"; }
        }

        #region Parameters

        /// <summary>
        /// Only members marked DataMember are serialized. Each parameter in this region also has an
        /// entry in GetCurrentParameterValues and a case in ConfigureAtomProperty.
        /// </summary>
        [DataMember()]
        public string PagePart { get; set; }

        [DataMember()]
        public string SectionTitle { get; set; }

        [DataMember()]
        public bool EnableLogging { get; set; }

        [DataMember()]
        public string SaveButtonText { get; set; }

        [DataMember()]
        public string SavingButtonText { get; set; }

        [DataMember()]
        public SaveButtonPositions SaveButtonPosition { get; set; }

        /// <summary>
        /// Enum values follow declaration order, so Bottom is 0 and is the value of an unset
        /// property.
        /// </summary>
        public enum SaveButtonPositions
        {
            Bottom,
            Top,
            Both
        }

        [DataMember()]
        public PositionsAfterSave PositionAfterSave { get; set; }

        /// <summary>
        /// Page is 0, so it is the value when nothing has been saved.
        /// </summary>
        public enum PositionsAfterSave
        {
            Page,
            PagePart
        }

        [DataMember()]
        public string EmptyMsgFreeform { get; set; }

        [DataMember()]
        public string EmptyMsgLookupSingle { get; set; }

        [DataMember()]
        public string EmptyMsgLookupMulti { get; set; }

        [DataMember()]
        public string EmptyMsgLookupId { get; set; }

        [DataMember()]
        public string EmptyMsgDate { get; set; }

        [DataMember()]
        public string EmptyMsgUpload { get; set; }

        #endregion Parameters

        /// <summary>
        /// Adds every setting under its property name to the collection built by the base class. A
        /// null or empty string is replaced by a default; for example, an empty SaveButtonText is
        /// sent as "Save Section". The property itself is left unchanged.
        /// </summary>
        public override ContentParameterCollection GetCurrentParameterValues()
        {
            ContentParameterCollection parms = base.GetCurrentParameterValues();
            // PagePart has no meaningful default, so a null value becomes an empty string instead.
            parms.Add("PagePart", PagePart ?? string.Empty);
            // The default title keeps the {0} placeholder, which the SectionTitle tooltip
            // describes as the spot where the selected record's name appears.
            parms.Add("SectionTitle", SectionTitle.IsNullOrEmpty() ? "Items for {0}" : SectionTitle);
            // The bool and the two enums are passed as they are, with no fallback, because their
            // default values are already valid choices.
            parms.Add("EnableLogging", EnableLogging);
            parms.Add("SaveButtonText", SaveButtonText.IsNullOrEmpty() ? "Save Section" : SaveButtonText);
            parms.Add("SavingButtonText", SavingButtonText.IsNullOrEmpty() ? "Saving..." : SavingButtonText);
            parms.Add("SaveButtonPosition", SaveButtonPosition);
            parms.Add("PositionAfterSave", PositionAfterSave);
            parms.Add("EmptyMsgFreeform", EmptyMsgFreeform.IsNullOrEmpty() ? "blank" : EmptyMsgFreeform);
            parms.Add("EmptyMsgLookupSingle", EmptyMsgLookupSingle.IsNullOrEmpty() ? "none selected" : EmptyMsgLookupSingle);
            parms.Add("EmptyMsgLookupMulti", EmptyMsgLookupMulti.IsNullOrEmpty() ? "none selected" : EmptyMsgLookupMulti);
            parms.Add("EmptyMsgLookupId", EmptyMsgLookupId.IsNullOrEmpty() ? "none selected" : EmptyMsgLookupId);
            parms.Add("EmptyMsgDate", EmptyMsgDate.IsNullOrEmpty() ? "no date selected" : EmptyMsgDate);
            parms.Add("EmptyMsgUpload", EmptyMsgUpload.IsNullOrEmpty() ? "no file" : EmptyMsgUpload);
            return parms;
        }

        /// <summary>
        /// Runs once per property. The base configuration is applied first so the captions and
        /// control types set here take precedence; a property name with no matching case passes
        /// through unchanged.
        /// </summary>
        public override void ConfigureAtomProperty(AtomProperty ap)
        {
            base.ConfigureAtomProperty(ap);

            switch (ap.Name)
            {
                case "PagePart":
                    ap.Caption = "PagePart to display here";
                    ap.Required = true;
                    ap.HIControlType = AtomHIControlType.DropDownList;
                    // If loading the page part list throws, the error is logged and rethrown with
                    // `throw;`, which keeps the original stack trace. The caller sees the failure
                    // instead of getting a drop-down with no values.
                    try
                    {
                        ap.ValueList = ConfigurationCache.KnownPageParts(true, false, false);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(LogLevel.Error, "WV Duplicate page parts, exception {0}", ex);
                        throw;
                    }
                    break;
                case "SectionTitle":
                    ap.Caption = "Section title";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.TextBox;
                    ap.ToolTip = "Include {0} where you want the name of the selected record to appear (optional).";
                    break;
                case "EnableLogging":
                    ap.Caption = "Log changes";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.CheckBox;
                    break;
                case "SaveButtonText":
                    ap.Caption = "Save button text";
                    ap.Required = true;
                    ap.HIControlType = AtomHIControlType.TextBox;
                    break;
                case "SavingButtonText":
                    ap.Caption = "Save button text while saving";
                    ap.Required = true;
                    ap.HIControlType = AtomHIControlType.TextBox;
                    break;
                case "SaveButtonPosition":
                    ap.Caption = "Save button position";
                    ap.Required = true;
                    ap.HIControlType = AtomHIControlType.DropDownList;
                    break;
                case "PositionAfterSave":
                    ap.Caption = "Scroll position of the page after Save";
                    ap.Required = true;
                    ap.HIControlType = AtomHIControlType.DropDownList;
                    break;
                // The empty-message cases set no Required flag, so whatever the base configuration
                // set remains. A blank value is still covered by the defaults in
                // GetCurrentParameterValues.
                case "EmptyMsgFreeform":
                    ap.Caption = "Free-form text";
                    ap.HIControlType = AtomHIControlType.TextBox;
                    break;
                case "EmptyMsgLookupSingle":
                    ap.Caption = "Single-value lookup";
                    ap.HIControlType = AtomHIControlType.TextBox;
                    break;
                case "EmptyMsgLookupMulti":
                    ap.Caption = "Multi-value lookup";
                    ap.HIControlType = AtomHIControlType.TextBox;
                    break;
                case "EmptyMsgLookupId":
                    ap.Caption = "ID Lookup";
                    ap.HIControlType = AtomHIControlType.TextBox;
                    break;
                case "EmptyMsgDate":
                    ap.Caption = "Date";
                    ap.HIControlType = AtomHIControlType.TextBox;
                    break;
                case "EmptyMsgUpload":
                    ap.Caption = "Upload";
                    ap.HIControlType = AtomHIControlType.TextBox;
                    break;
            }
        }
    }
}
