namespace IXREMEX.wvHeader
{
	public partial class DisplayPage
	{
		protected global::Asi.Web.UI.WebControls.StyledLabel ConfigDisplay;
		protected global::System.Web.UI.WebControls.Label lblLicenseError;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl TheHeader;
		protected global::System.Web.UI.WebControls.Label lblName;
		protected global::System.Web.UI.WebControls.Button btnCustom;
		protected global::System.Web.UI.WebControls.Label lblResultSP;
		protected global::System.Web.UI.WebControls.Button btnReturn;
		protected global::System.Web.UI.WebControls.Label lblMissingRequirements;
		protected global::System.Web.UI.WebControls.Panel JumpLinkPanel;
	}
}
