// Stand-in for System.Web.Security.AntiXss.AntiXssEncoder, which Mono's System.Web lacks:
// HtmlEncode through HttpUtility.
namespace System.Web.Security.AntiXss
{
    public static class AntiXssEncoder
    {
        public static string HtmlEncode(string input, bool useNamedEntities) => HttpUtility.HtmlEncode(input);
    }
}
