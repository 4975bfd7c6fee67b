/*
 * Edit page for the wvActivity iPart, with SmartControls for the ReturnURL and IncludeIdOnUrl
 * values and a label for version text. Helper.Init runs on the page during init, before load fills
 * that label.
 */
using System;
using Asi.Web.UI.WebControls;
using Asi.BusinessRules;
using Asi.Content;
using Asi.UserInterface;
using Telerik.Web.UI;
using System.Data.SqlClient;
using IXREMEX.wvSuite.Models;

namespace IXREMEX.wvActivity
{
    public class ConfigClass : iPartEditBase
    {
        protected SmartControl sc_ReturnUrl;
        protected SmartControl sc_IncludeIdOnUrl;
        protected System.Web.UI.WebControls.Label VersionDisplay;

        public override string AtomComponentName
        {
            get
            {
                return "IXREMEX.wvActivity";
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Helper.Init(this.Page);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // This runs on every load, postbacks included.
            VersionDisplay.Text = Helper.VersionInformation();

        }
    }
}
