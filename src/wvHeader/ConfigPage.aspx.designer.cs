namespace IXREMEX.wvHeader
{
	public partial class ConfigPage
	{
		protected global::Asi.Web.UI.WebControls.SmartControl sc_SectionTitle;
		protected global::Asi.Web.UI.WebControls.SmartControl Ex_PageCode;
		protected global::Asi.Web.UI.WebControls.SmartControl Ex_JumpLinks;
		protected global::Asi.Web.UI.WebControls.SmartControl sc_ReturnURL;
		protected global::Asi.Web.UI.WebControls.SmartControl sc_IncludeIdOnUrl;
		protected global::Asi.Web.UI.WebControls.SmartControl sc_ReturnPageCode;
		protected global::Asi.Web.UI.WebControls.SmartControl sc_ActionButtonLabel;
		protected global::Asi.Web.UI.WebControls.SmartControl sc_ActionButtonRequiredRole;
		protected global::Asi.Web.UI.WebControls.SmartControl sc_ActionButtonProcedure;
		protected global::System.Web.UI.WebControls.Label VersionDisplay;
	}
}
