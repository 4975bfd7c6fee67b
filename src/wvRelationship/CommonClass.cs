using System;
using System.Runtime.Serialization;
using Asi.Business.ContentManagement;
using Asi.Business.ContentManagement.ContentType;
using Asi.Atom;
using McGladrey.Library;

namespace IXREMEX.wvRelationship
{
    /// <summary>
    /// CommonClass instantiated by the webpart deserialization framework.
    /// </summary>
    [DataContract(Name = "CommonClass", Namespace = "http://schemas.example/2010/07/DataContracts/wvRelationship")]
    public class CommonClass : iPartCommonBase
    {
        #region Ctor(s)...
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CommonClass() :
            base()
        {
            // Logging happens after the base constructor, so the base setup has already run when
            // this entry is written.
            Log.WriteLog(LogLevel.Debug, "Instantiating new wvRelationship with default constructor.");
        }

        /// <summary>
        /// Constructor based on existing content model instance.
        /// </summary>
        /// <param name="contentKey">The content key of an existing content type instance.</param>
        public CommonClass(Guid contentKey)
            : base(contentKey)
        {
            Log.WriteLog(LogLevel.Debug, "Instantiating new wvRelationship for ContentKey {0}", contentKey);
        }
        #endregion

        #region Public Properties...

        /// <summary>
        /// Gets the unique key of this content type.
        /// </summary>
        public override Guid ContentTypeKey
        {
            // The key is fixed so every instance and stored copy of this part resolve to the same
            // content type; changing it would detach settings already saved under the old key.
            get { return new Guid("A567A251-C1E7-4b73-AB1E-712D0A525008"); }
        }

        /// <summary>
        /// Gets the portal product keyword associated with this content type.
        /// </summary>
        public static string ProductKeyword
        {
            get { return "wvRelationship"; }
        }

        /// <summary>
        /// Redirect URL
        /// </summary>
        [DataMember(Name = "ReturnURL")]
        public string ReturnURL { get; set; }

        /// <summary>
        /// AllowOneSided
        /// </summary>
        [DataMember(Name = "AllowOneSided")]
        public bool AllowOneSided { get; set; }

        /// <summary>
        /// IQAFolder
        /// </summary>
        [DataMember(Name = "IQAFolder")]
        public string IQAFolder { get; set; }

        /// <summary>
        /// Include ID on Redirect Url
        /// </summary>
        [DataMember(Name = "IncludeIdOnUrl")]
        public bool IncludeIdOnUrl { get; set; }
        #endregion

        #region Overrides...
        /// <summary>
        /// Returns a set of content parameters with their current values.
        /// </summary>
        /// <returns>
        /// A ContentParameterCollection with the current values.
        /// </returns>
        public override ContentParameterCollection GetCurrentParameterValues()
        {
            ContentParameterCollection parameters = base.GetCurrentParameterValues();

            // Null strings are sent as empty so the settings screen always gets a value; the names
            // here must match the DataMember names and the cases in ConfigureAtomProperty, or the
            // caption and editor settings will not apply.
            parameters.Add("ReturnURL", ReturnURL ?? string.Empty);
            // Booleans need no null guard; an unset flag is reported as false.
            parameters.Add("AllowOneSided", AllowOneSided);
            parameters.Add("IQAFolder", IQAFolder ?? string.Empty);
            parameters.Add("IncludeIdOnUrl", IncludeIdOnUrl);

            return parameters;
        }

        /// <summary>
        /// Provides hook to customize Atom properties.
        /// </summary>
        /// <param name="ap">
        /// The current AtomProperty.
        /// </param>
        /// <remarks>
        /// Override this method to customize Atom properties.  Set standard properties for
        /// all your parameters.  The ap.Name parameter tells you what Atom is going to be
        /// displayed.  You should not override for Atoms that you did not add to your
        /// parameter collection, which means you want to set the Caption for all the Atoms
        /// you added to the parameter collection from within the method that adds the Atoms.
        /// </remarks>
        public override void ConfigureAtomProperty(AtomProperty ap)
        {
            base.ConfigureAtomProperty(ap);

            // Names not matched here keep whatever the base class set, so parameters added by the
            // base are left untouched.
            switch (ap.Name)
            {
                case "ReturnURL":
                    ap.Caption = "Return URL";
                    ap.Required = true;
                    ap.HIControlType = AtomHIControlType.Url;
                    break;

                case "AllowOneSided":
                    ap.Caption = "Allow one-sided relationships";
                    ap.Required = false;
                    // The default control type is used for both flags instead of naming an editor
                    // explicitly.
                    ap.HIControlType = default(AtomHIControlType);
                    break;

                case "IQAFolder":
                    ap.Caption = "IQA folder";
                    ap.Required = true;
                    // The folder is edited as multi-line text, not as a URL, even though it is
                    // required.
                    ap.HIControlType = AtomHIControlType.MultiText;
                    break;

                // Required is not set here, so this flag keeps the value chosen by the base call
                // above.
                case "IncludeIdOnUrl":
                    ap.Caption = "Include ID on URL";
                    ap.HIControlType = default(AtomHIControlType);
                    break;
            }
        }
        #endregion
    }
}
