// Stand-in for a member of the host's iPart display base (Asi.Web.UI.WebControls.iPartDisplayBase)
// that wvMultiInstance_Expanded uses: the CSS classes the host puts on the part's frame.
namespace Asi.Web.UI.WebControls
{
    public abstract partial class iPartDisplayBase
    {
        public string CssClass { get; set; } = "";
    }
}
