/*
 * Editing page for the grid variant. It reports its component name, hands the page to the shared
 * helper during initialization and, on load, shows version information in a label.
 */
using System;
using Asi.Web.UI.WebControls;
using System.Web.UI.WebControls;
using IXREMEX.wvSuite.Models;


namespace IXREMEX.wvMultiInstance_Grid
{
    public class ConfigPage : iPartEditBase
    {
        protected SmartControl sc_PagePart;
        protected SmartControl sc_SectionTitle;
        protected SmartControl sc_SimpleMode;
        protected Label VersionDisplay;

        public override string AtomComponentName
        {
            get
            {
                return "IXREMEX.wvMultiInstance_Grid";
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Runs after base initialization, during OnInit, which comes before OnLoad fills the
            // version label.
            Helper.Init(this.Page);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            VersionDisplay.Text = wvSuite.Models.Helper.VersionInformation();
        }
    }
}
