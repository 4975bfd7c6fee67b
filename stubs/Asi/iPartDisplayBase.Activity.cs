// Stand-in for the host's display-part title (Asi.Web.UI.WebControls.iPartDisplayBase.Title,
// ShowTitle): the title the part sets for its panel header (PartTitle under another name), and
// whether the header shows it.
namespace Asi.Web.UI.WebControls
{
    public abstract partial class iPartDisplayBase
    {
        public string Title { get => PartTitle; set => PartTitle = value; }
        public bool ShowTitle { get; set; }
    }
}
