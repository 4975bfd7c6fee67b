/*
 * Edit page for the header part: it reports a fixed Atom component name, sets up the shared helper
 * during init and shows the suite's version text on load.
 */
namespace IXREMEX.wvHeader
{
	using System;

	using System.ComponentModel;

	using Asi.Common;
	using Asi.Web.UI.WebControls;

	using Atom = Asi.Atom;

	/// <summary>
	/// wvHeader7 ConfigPage
	/// </summary>
	/// <remarks>
	/// ConfigPage is part of wvSuite 20.2
	/// </remarks>
	public partial class ConfigPage : iPartEditBase
	{

		#region Web Form Designer Methods

		public override string AtomComponentName
		{
		    get { return "IXREMEX.wvHeader"; }
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Runs after the base initialization has finished.
			IXREMEX.wvSuite.Models.Helper.Init(Page);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			VersionDisplay.Text = IXREMEX.wvSuite.Models.Helper.VersionInformation();
		}
		#endregion

	}
}
