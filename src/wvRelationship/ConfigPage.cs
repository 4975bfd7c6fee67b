/*
 * Settings editor page for the IXREMEX.wvRelationship component, built on iPartEditBase. It
 * declares four SmartControl fields and a version label. OnInit runs the base initialisation
 * before Helper.Init on the page, and OnLoad, after the base load, writes
 * Helper.VersionInformation() into VersionDisplay.
 */
using System;
using System.Web.UI.WebControls;
using Asi.Web.UI.WebControls;
using McGladrey.Library;
using IXREMEX.wvSuite.Models;

namespace IXREMEX.wvRelationship
{
    public class ConfigPage : iPartEditBase
    {
        protected Asi.Web.UI.WebControls.SmartControl sc_AllowOneSided;
        protected Asi.Web.UI.WebControls.SmartControl sc_IQAFolder;
        protected Asi.Web.UI.WebControls.SmartControl sc_ReturnUrl;
        protected Asi.Web.UI.WebControls.SmartControl sc_IncludeIdOnUrl;
        protected Label VersionDisplay;

        public override string AtomComponentName => "IXREMEX.wvRelationship";

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Helper.Init(Page);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            VersionDisplay.Text = Helper.VersionInformation();
        }
    }
}
