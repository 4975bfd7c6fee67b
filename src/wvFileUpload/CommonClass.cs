using System;
using System.Runtime.Serialization;
using Asi.Atom;
using Asi.Business.ContentManagement;
using Asi.Business.ContentManagement.ContentType;
using McGladrey.Library;
using IXREMEX.wvSuite.Models;

namespace IXREMEX.wvFileUpload
{
    /// <summary>
    /// This class represents the common settings specified in a portlet configuration form for the wvFileUpload.
    /// </summary>
    [DataContract(Name = "CommonClass", Namespace = "http://schemas.vendor.example/2010/07/DataContracts/wvFileUpload")]
    public class CommonClass : iPartCommonBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonClass" /> class.
        /// </summary>
        public CommonClass()
            : base()
        {
            Log.WriteLog(LogLevel.Debug, "Instantiating new wvFileUpload with default constructor.");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonClass" /> class.
        /// </summary>
        /// <param name="contentKey">The content key.</param>
        public CommonClass(Guid contentKey)
            : base(contentKey)
        {
            Log.WriteLog(LogLevel.Debug, "Instantiating new wvFileUpload for ContentKey {0}", contentKey);
        }

        /// <summary>
        /// Gets the ASI-assigned ID for this content type.
        /// </summary>
        /// <value>
        /// The content type key.
        /// </value>
        public override Guid ContentTypeKey
        {
            // This key identifies the stored content type, so changing it detaches every existing
            // instance of this part from its saved settings.
            get { return new Guid("7378a7d8-1441-4aaa-94a3-43c331117fb8"); }
        }

        /// <summary>
        /// Gets the product keyword, which is used for product identification.
        /// </summary>
        /// <value>
        /// The product keyword.
        /// </value>
        public static string ProductKeyword
        {
            // Product identification keyword for this part.
            get { return "wvFileUpload"; }
        }

        /// <summary>
        /// the activity type
        /// </summary>
        [DataMember(Name = "ActivityType")]
        public string ActivityType
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the URL to return to.
        /// </summary>
        /// <value>
        /// The URL to return to.
        /// </value>
        [DataMember(Name = "ReturnURL")]
        public string ReturnURL { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [include identifier on URL].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [include identifier on URL]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IncludeIdOnUrl")]
        public bool IncludeIdOnUrl { get; set; }

        /// <summary>
        /// The PageCode of the parent page that will receive the event
        /// </summary>
        [DataMember(Name = "ReturnPageCode")]
        public string ReturnPageCode { get; set; }

        /// <summary>
        /// Whether to log the change
        /// </summary>
        [DataMember(Name = "EnableLogging")]
        public bool EnableLogging { get; set; }

        /// <summary>
        /// list of allowed upload roles
        /// </summary>
        [DataMember(Name = "AllowedUploadRoles")]
        public string[] AllowedUploadRoles { get; set; }

        /// <summary>
        /// list of allowed delete roles
        /// </summary>
        [DataMember(Name = "AllowedDeleteRoles")]
        public string[] AllowedDeleteRoles { get; set; }

        /// <summary>
        /// Returns the content type parameter values for this instance.
        /// </summary>
        /// <returns>
        /// Parameter values.
        /// </returns>
        public override ContentParameterCollection GetCurrentParameterValues()
        {
            ContentParameterCollection parameters = base.GetCurrentParameterValues();

            // Null strings are stored as empty strings and null role arrays as empty arrays, so
            // readers of these parameters never see null.
            parameters.Add("ActivityType", (ActivityType ?? string.Empty));
            parameters.Add("ReturnURL", (ReturnURL ?? string.Empty));
            // Parameter names must match the DataMember names and the ConfigureAtomProperty cases,
            // or the saved value and its editor field will not line up.
            parameters.Add("IncludeIdOnUrl", IncludeIdOnUrl);
            parameters.Add("ReturnPageCode", ReturnPageCode ?? string.Empty);
            parameters.Add("EnableLogging", EnableLogging);
            parameters.Add("AllowedUploadRoles", AllowedUploadRoles ?? new string[] { });
            parameters.Add("AllowedDeleteRoles", AllowedDeleteRoles ?? new string[] { });
            return parameters;
        }

        /// <summary>
        /// Configures the atom property.
        /// </summary>
        /// <param name="ap">The ap.</param>
        public override void ConfigureAtomProperty(AtomProperty ap)
        {
            base.ConfigureAtomProperty(ap);
            // Each case sets up the editor field for one parameter; names without a case keep only
            // the base settings.
            switch (ap.Name)
            {
                case "ActivityType":
                    ap.Caption = "Activity Type";
                    ap.Required = true;
                    ap.HIControlType = AtomHIControlType.TextBox;
                    // Offers the known upload types as choices while staying a text box, so a
                    // value outside the list can still be entered.
                    ap.ValueList = Helper.KnownUploadTypes();
                    break;
                case "ReturnURL":
                    ap.Caption = "URL to return to";
                    // Required fields must be filled before the configuration can be saved.
                    ap.Required = true;
                    ap.HIControlType = AtomHIControlType.Hyperlink;
                    break;
                case "IncludeIdOnUrl":
                    ap.Caption = "Include ID on URL";
                    ap.HIControlType = AtomHIControlType.CheckBox;
                    break;
                case "ReturnPageCode":
                    ap.Caption = "PageCode of the parent page";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.TextBox;
                    // Passing false here and true for PageCode in the header part selects a
                    // different set of known page codes.
                    ap.ValueList = ConfigurationCache.KnownPageCodes(false);
                    break;
                case "EnableLogging":
                    ap.Caption = "Log changes";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.CheckBox;
                    break;
                case "AllowedUploadRoles":
                    ap.Caption = "Allowed upload roles";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.ListBox;
                    // Multiple selection lets this field hold several roles, which matches its
                    // string array type.
                    ap.MultipleSelect = true;
                    ap.ValueList = Helper.KnownRoles();
                    break;
                case "AllowedDeleteRoles":
                    ap.Caption = "Allowed delete roles";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.ListBox;
                    ap.MultipleSelect = true;
                    // Upload and delete roles are chosen separately from the same role list, so a
                    // role can be allowed one action without the other.
                    ap.ValueList = Helper.KnownRoles();
                    break;
            }
        }
    }
}
