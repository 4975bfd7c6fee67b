using System;
using System.Runtime.Serialization;
using Asi.Atom;
using Asi.Business.ContentManagement;
using Asi.Business.ContentManagement.ContentType;
using McGladrey.Library;
using IXREMEX.wvSuite.Models;


namespace IXREMEX.wvHeader
{
    /// <summary>
    /// This class represents the common settings specified in a portlet configuration form for the wvHeader.
    /// </summary>
    [DataContract(Name = "CommonClass", Namespace = "http://schemas.vendor.example/2010/07/DataContracts/wvHeader")]
    public class CommonClass : iPartCommonBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonClass" /> class.
        /// </summary>
        public CommonClass()
            : base()
        {
            Log.WriteLog(LogLevel.Debug, "Instantiating new wvHeader with default constructor.");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonClass" /> class.
        /// </summary>
        /// <param name="contentKey">The content key.</param>
        public CommonClass(Guid contentKey)
            : base(contentKey)
        {
            Log.WriteLog(LogLevel.Debug, "Instantiating new wvHeader for ContentKey {0}", contentKey);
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
            get { return new Guid("6a2cd643-f499-494c-9bc1-8958fd6658c1"); }
        }

        /// <summary>
        /// Gets the product keyword, which is used for product identification.
        /// </summary>
        /// <value>
        /// The product keyword.
        /// </value>
        public static string ProductKeyword
        {
            // This part uses the keyword "wvUtility", not its own name, unlike the file upload
            // part.
            get { return "wvUtility"; }
        }

        /// <summary>
        /// the display title of this page
        /// </summary>
        [DataMember(Name = "SectionTitle")]
        public string SectionTitle { get; set; }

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
        /// The PageCode of this page
        /// </summary>
        [DataMember(Name = "PageCode")]
        public string PageCode { get; set; }


        /// <summary>
        /// The configuration for the jump links
        /// </summary>
        [DataMember(Name = "JumpLinks")]
        public JumpLinkMode JumpLinks { get; set; }
        /// <summary>
        /// Mode for jump links
        /// </summary>
        public enum JumpLinkMode
        {
            /// <summary>
            /// never show the list
            /// </summary>
            Never,
            /// <summary>
            /// if an error occurs then show the list
            /// </summary>
            OnError,
            /// <summary>
            /// always show the list
            /// </summary>
            Always
        }

        /// <summary>
        /// The label for the custom action button
        /// </summary>
        [DataMember(Name = "ActionButtonLabel")]
        public string ActionButtonLabel { get; set; }

        /// <summary>
        /// allowed to perform the button action
        /// </summary>
        [DataMember(Name = "ActionButtonRequiredRole")]
        public string ActionButtonRequiredRole { get; set; }

        /// <summary>
        /// The stored procedure run by the custom action button
        /// </summary>
        [DataMember(Name = "ActionButtonProcedure")]
        public string ActionButtonProcedure { get; set; }

        /// <summary>
        /// Returns the content type parameter values for this instance.
        /// </summary>
        /// <returns>
        /// Parameter values.
        /// </returns>
        public override ContentParameterCollection GetCurrentParameterValues()
        {
            ContentParameterCollection parameters = base.GetCurrentParameterValues();

            // Null strings are stored as empty strings; the enum value is stored as it stands, and
            // Never is its default when nothing is set.
            parameters.Add("SectionTitle", (SectionTitle ?? string.Empty));
            parameters.Add("ReturnURL", (ReturnURL ?? string.Empty));
            parameters.Add("IncludeIdOnUrl", IncludeIdOnUrl);
            parameters.Add("ReturnPageCode", ReturnPageCode ?? string.Empty);
            parameters.Add("PageCode", PageCode ?? string.Empty);
            // Adding, removing or reordering members changes how saved values map to modes if they
            // are stored by number.
            parameters.Add("JumpLinks", JumpLinks);
            parameters.Add("ActionButtonLabel", ActionButtonLabel ?? string.Empty);
            parameters.Add("ActionButtonRequiredRole", ActionButtonRequiredRole ?? string.Empty);
            parameters.Add("ActionButtonProcedure", ActionButtonProcedure ?? string.Empty);
            return parameters;
        }

        /// <summary>
        /// Configures the atom property.
        /// </summary>
        /// <param name="ap">The ap.</param>
        public override void ConfigureAtomProperty(AtomProperty ap)
        {
            base.ConfigureAtomProperty(ap);
            switch (ap.Name)
            {
                case "SectionTitle":
                    ap.Caption = "Section Title";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.TextArea;
                    // The {0} placeholder in the title is filled with the name of the selected
                    // record.
                    ap.ToolTip = "Include {0} where you want the name of the selected record to appear (optional).";
                    break;
                case "ReturnURL":
                    ap.Caption = "URL of the parent page";
                    ap.Required = true;
                    // Unlike the file upload part, this return URL is marked paintable.
                    ap.Paintable = true;
                    ap.HIControlType = AtomHIControlType.Hyperlink;
                    break;
                case "IncludeIdOnUrl":
                    ap.Caption = "Include ID on URL?";
                    ap.HIControlType = AtomHIControlType.CheckBox;
                    break;
                case "ReturnPageCode":
                    ap.Caption = "PageCode of the parent page";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.TextBox;
                    // Leaving this blank is only valid when no selector page above filters the
                    // parent page.
                    ap.ToolTip = "Required if the parent page is filtered by a selector page above it.";
                    ap.ValueList = ConfigurationCache.KnownPageCodes(false);
                    break;

                case "PageCode":
                    ap.Caption = "PageCode for this page:";
                    ap.Required = true;
                    ap.HIControlType = AtomHIControlType.TextBox;
                    // Passing true here and false for ReturnPageCode selects a different set of
                    // known page codes.
                    ap.ValueList = ConfigurationCache.KnownPageCodes(true);
                    break;
                case "JumpLinks":
                    ap.Caption = "Display jump links";
                    ap.Required = true;
                    // The enum is edited with a plain text box and no value list, so the entered
                    // text has to match a mode name.
                    ap.HIControlType = AtomHIControlType.TextBox;
                    break;

                case "ActionButtonLabel":
                    ap.Caption = "Button text";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.TextArea;
                    // A blank label turns the action button off, so the role and procedure fields
                    // have no effect without it.
                    ap.ToolTip = "Blank to disable";
                    break;

                case "ActionButtonRequiredRole":
                    ap.Caption = "Role required for access";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.TextBox;
                    // Only one role can be picked, unlike the multi-role lists in the file upload
                    // part.
                    ap.ValueList = Helper.KnownRoles();
                    break;
                case "ActionButtonProcedure":
                    ap.Caption = "Action (stored procedure)";
                    ap.Required = false;
                    ap.HIControlType = AtomHIControlType.TextArea;
                    ap.ToolTip = "See help for syntax example";
                    break;
            }
        }

        /// <summary>
        /// validate putting common validation checks here
        /// </summary>
        /// <returns>
        /// result
        /// </returns>
        public override AtomResult Validate()
        {
            // A page must not name itself as its parent. A blank parent code skips the check, so
            // two blank codes pass. The comparison is case sensitive, so "Home" and "home" count
            // as different codes.
            if(!string.IsNullOrEmpty(this.ReturnPageCode) && this.ReturnPageCode == this.PageCode)
            {
                return new AtomResult(false, "Page Code and Parent Page Code must not match.");
            }
            // Base validation runs only when this check passes, so a matching page code is
            // reported on its own.
            return base.Validate();
        }
    }
}
