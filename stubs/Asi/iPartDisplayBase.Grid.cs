// Stand-in for a member of the host's iPart display base (Asi.Web.UI.WebControls.iPartDisplayBase)
// that wvMultiInstance_Grid uses: the title the part sets for its panel header.
namespace Asi.Web.UI.WebControls
{
    public abstract partial class iPartDisplayBase
    {
        public string Title { get; set; }
    }
}
