// Stand-in for the maker's text helper (McGladrey.Library.Extensions.TextToHtml) that
// wvMultiInstance_Expanded uses for prompts and descriptions: text encoded for HTML, line breaks kept.
using System.Web;

namespace McGladrey.Library
{
    public static partial class Extensions
    {
        public static string TextToHtml(this string text) =>
            string.IsNullOrEmpty(text) ? "" : HttpUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br />");
    }
}
