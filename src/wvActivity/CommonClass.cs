/*
 * Holds the wvActivity iPart's settings, a return URL and an ID-on-URL flag, and passes them to
 * the host as named content parameters. The constructors start empty or from a stored content key
 * through the base class, logging at debug level either way. When the editor is built,
 * ConfigureAtomProperty sets the captions and input controls for these two names.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using Asi.Atom;
using Asi.BusinessRules;
using Asi.Business.ContentManagement;
using ContentType = Asi.Business.ContentManagement.ContentType;
using Asi.WebCSF;
using McGladrey.Library;
using Telerik.Web.UI;
using System.Data.SqlClient;



namespace IXREMEX.wvActivity
{
    /// <summary>
    /// The contract name and namespace fix the serialized form, so renaming them changes how stored
    /// values map back onto these members.
    /// </summary>
    [DataContract(Name = "CommonClass", Namespace = "http://schemas.galsatec.com/2010/07/DataContracts/wvActivity")]
    public class CommonClass : iPartCommonBase
    {
        // Default Constructor
        public CommonClass() : base()
        {
            McGladrey.Library.Log.WriteLog(LogLevel.Debug, "Instantiating new wvActivity with default constructor.");
        }

        // Constructor taking a content key to initialize this iPart from database
        public CommonClass(Guid contentKey) : base(contentKey)
        {
            McGladrey.Library.Log.WriteLog(LogLevel.Debug, "Instantiating new wvActivity for ContentKey {0}", contentKey);
        }

        // This is the key of our content type.
        public override Guid ContentTypeKey
        {
            // A new Guid is parsed on every read, but the text is constant, so every instance
            // reports the same content type.
            get { return new Guid("2e44b136-c776-460b-97b2-db3e7aa0b7e1"); }
        }

        public static string ProductKeyword
        {
            get { return "wvActivity"; }
        }

        // Carry our iPart value
        [DataMember(Name = "ReturnURL")]
        public string ReturnURL { get; set; }

        // Carry our iPart value
        [DataMember(Name = "IncludeIdOnUrl")]
        public bool IncludeIdOnUrl { get; set; }        

        // Fill with our current parameter values from the data members
        public override ContentType.ContentParameterCollection GetCurrentParameterValues()
        {
            var contentParameterCollection = base.GetCurrentParameterValues();
            // A null return URL is stored as an empty string, not as null.
            contentParameterCollection.Add("ReturnURL", ReturnURL ?? string.Empty);
            contentParameterCollection.Add("IncludeIdOnUrl", IncludeIdOnUrl);            
            return contentParameterCollection;
        }

        public override void ConfigureAtomProperty(AtomProperty ap)
        {
            base.ConfigureAtomProperty(ap);

            // Names not matched below keep whatever the base call set.
            switch (ap.Name)
            {
                case "ReturnURL":
                    ap.Caption = "URL to return to";
                    // Only the return URL is marked required; the checkbox has no such flag.
                    ap.Required = true;
                    ap.HIControlType = AtomHIControlType.TextBoxSingleLine;
                    break;
                case "IncludeIdOnUrl":
                    ap.Caption = "Include ID on URL";
                    ap.HIControlType = AtomHIControlType.CheckBox;
                    break;
            }
        }

    }
}
