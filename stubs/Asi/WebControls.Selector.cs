// Stand-in for the host SDK's members that wvSelector calls: a titled panel of the settings editor
// (PanelTemplateControl), the host's required-field validator, the two halves of a StringPair and the
// prompt of a query parameter.
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Asi
{
    public partial class StringPair
    {
        /// <summary>The first value given to the constructor.</summary>
        public string First => Text;
        /// <summary>The second value given to the constructor.</summary>
        public string Second => Value;
    }
}

namespace Asi.Parameters
{
    public partial class CommonParameter
    {
        /// <summary>The text shown to the user for the parameter.</summary>
        public string Prompt => Caption ?? Name;
    }
}

namespace Asi.Web.UI.WebControls
{
    /// <summary>A panel with a title over its content.</summary>
    public class PanelTemplateControl : Panel
    {
        public string TemplateTitle { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(TemplateTitle))
                writer.Write("<h3 class=\"PanelTitle\">" + HttpUtility.HtmlEncode(TemplateTitle) + "</h3>");
            base.RenderContents(writer);
        }
    }

    /// <summary>The host's required-field validator.</summary>
    public class AsiRequiredFieldValidator : RequiredFieldValidator { }
}
