using System;
using System.Web.UI;

namespace IXREMEX.wvFileUpload
{
    /// <summary>
    /// Presentation class for the portlet configuration page
    /// </summary>
    /// <seealso cref="Asi.Web.UI.WebControls.iPartEditBase" />
    public class ConfigPage : Asi.Web.UI.WebControls.iPartEditBase
    {
        /// <summary>
        /// These fields are bound by name to controls declared in the page markup, so renaming one
        /// here breaks the binding.
        /// </summary>
        protected Asi.Web.UI.WebControls.SmartControl sc_ActivityType;
        protected Asi.Web.UI.WebControls.SmartControl sc_ReturnUrl;
        protected Asi.Web.UI.WebControls.SmartControl sc_ReturnPageCode;
        protected Asi.Web.UI.WebControls.SmartControl sc_IncludeIdOnUrl;
        protected Asi.Web.UI.WebControls.SmartControl sc_EnableLogging;
        protected Asi.Web.UI.WebControls.SmartControl sc_AllowedUploadRoles;
        protected Asi.Web.UI.WebControls.SmartControl sc_AllowedDeleteRoles;
        protected System.Web.UI.WebControls.Label VersionDisplay;

        /// <summary>
        /// Gets the name of the atom component.
        /// </summary>
        /// <value>
        /// The name of the atom component.
        /// </value>
        public override string AtomComponentName
        {
            get { return "IXREMEX.wvFileUpload"; }
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        /// <param name="e">Inherited from CLR.</param>
        protected override void OnInit(EventArgs e)
        {
            // Base initialization runs first so the page is set up before the suite helper is
            // initialized against it.
            base.OnInit(e);
            wvSuite.Models.Helper.Init(this.Page);
        }


        /// <summary>
        /// Shows the suite version on the configuration page; runs after the base load so the label
        /// control is already wired from markup.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            VersionDisplay.Text = wvSuite.Models.Helper.VersionInformation();
        }
    }
}
