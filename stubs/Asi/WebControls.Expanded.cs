// Stand-in for members of the host's iPart display base (Asi.Web.UI.WebControls.iPartDisplayBase)
// that wvMultiInstance_Expanded uses: whether the host shows the part's title, and the CSS classes
// the host puts on the part's frame.
namespace Asi.Web.UI.WebControls
{
    public abstract partial class iPartDisplayBase
    {
        public bool ShowTitle { get; set; }
        public string CssClass { get; set; } = "";
    }
}
