/*
 * Code-behind for a configuration editing page that declares its setting controls and a version
 * label, hands the page to a helper at init, and shows version text on load.
 */
using Asi.Web.UI.WebControls;
using IXREMEX.wvSuite.Models;
using System;
using System.Web.UI.WebControls;

namespace IXREMEX.wvMultiInstance_Expanded
{
    public class ConfigPage : iPartEditBase
    {
        public override string AtomComponentName
        {
            get
            {
                return "IXREMEX.wvMultiInstance_Expanded";
            }
        }
        /// <summary>
        /// These protected fields are filled by ASP.NET from markup controls whose IDs match the
        /// field names.
        /// </summary>
        protected SmartControl sc_PagePart;
        protected SmartControl sc_SectionTitle;
        protected SmartControl sc_EnableLogging;
        protected SmartControl sc_SaveButtonText;
        protected SmartControl sc_SavingButtonText;
        protected SmartControl sc_SaveButtonPosition;
        protected SmartControl sc_PositionAfterSave;
        protected SmartControl sc_EmptyMsgFreeform;
        protected SmartControl sc_EmptyMsgLookupSingle;
        protected SmartControl sc_EmptyMsgLookupMulti;
        protected SmartControl sc_EmptyMsgLookupId;
        protected SmartControl sc_EmptyMsgDate;
        protected SmartControl sc_EmptyMsgUpload;
        protected Label VersionDisplay;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Helper.Init is called only after base.OnInit returns, so the helper receives a page
            // whose base initialization is done.
            Helper.Init(Page);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs on every load, postbacks included, so the label shows the current
            // VersionInformation result.
            VersionDisplay.Text = Helper.VersionInformation();
        }
    }
}
