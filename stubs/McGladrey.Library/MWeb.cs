// Replacement of the maker's web helpers (McGladrey.Library.MWeb): URL parameters, redirects, lookup
// lists and small page helpers, on System.Web.
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace McGladrey.Library
{
    public static partial class MWeb
    {
        /// <summary>True when the URL has the parameter, with or without a value ("?new").</summary>
        public static bool GetUrlParam(HttpRequest request, string name)
        {
            var qs = request.QueryString;
            if (qs[name] != null) return true;
            var bare = qs.GetValues(null);
            return bare != null && bare.Any(v => string.Equals(v, name, StringComparison.OrdinalIgnoreCase));
        }

        public static string GetUrlParam(HttpRequest request, string name, string fallback) => request.QueryString[name] ?? fallback;

        /// <summary>Scheme, host and port of the request, without a trailing slash.</summary>
        public static string GetWebsiteRoot(HttpRequest request) => request.Url.GetLeftPart(UriPartial.Authority);

        public static string GetTildeExpansion(string url) => HttpContext.Current.Request.GetTildeExpansion(url);

        /// <summary>Sends the browser to the URL; the page's remaining events still run.</summary>
        public static void Redirect(string url)
        {
            HttpContext.Current.Response.Redirect(url, false);
            HttpContext.Current.ApplicationInstance?.CompleteRequest();
        }

        public static void RedirectAfterPost(string url) => Redirect(url);

        /// <summary>Disables the control and every web control inside it.</summary>
        public static void DisableAllChildControls(Control root)
        {
            if (root is WebControl wc) wc.Enabled = false;
            if (root is HtmlControl hc) hc.Disabled = true;
            foreach (Control c in root.Controls) DisableAllChildControls(c);
        }

        /// <summary>Adds a script reference to the page once.</summary>
        public static void EnsureJavascript(Page page, string url)
        {
            page.ClientScript.RegisterClientScriptInclude(typeof(MWeb), url, page.ResolveClientUrl(url));
        }

        public static string EnsureCssClass(string classes, string cssClass, bool present) => classes.EnsureCssClass(cssClass, present);

        /// <summary>Tooltip text: markup removed, entities decoded.</summary>
        public static string HtmlToTooltip(string html) =>
            HttpUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(html ?? "", "<[^>]*>", "")).Trim();

        /// <summary>Plain text as HTML: encoded, line breaks as br.</summary>
        public static string TextToHtml(string text) =>
            HttpUtility.HtmlEncode(text ?? "").Replace("\r\n", "\n").Replace("\n", "<br />");

        /// <summary>Selects the item with that value; an unknown value clears the selection.</summary>
        public static void SetComboToValue(ListControl list, string value)
        {
            list.ClearSelection();
            var item = list.Items.FindByValue(value ?? "");
            if (item != null) item.Selected = true;
        }

        /// <summary>Fills the list with the lookup's codes, optionally after an empty item.</summary>
        public static void PopulateLookup(ListControl list, string tableName, bool addEmpty)
        {
            list.Items.Clear();
            if (addEmpty) list.Items.Add(new ListItem("", ""));
            foreach (var item in Lookups.Lookup(tableName).Items)
                list.Items.Add(new ListItem(item.Value, item.Key));
        }
    }
}
