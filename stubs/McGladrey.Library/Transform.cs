// Replacement of the maker's conversion helpers (McGladrey.Library.Transform and Extensions):
// values from the database, view state and the URL are converted to a type with a fallback.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace McGladrey.Library
{
    public static partial class Transform
    {
        /// <summary>Converts a value to T; null, DBNull, empty text or an unconvertible value gives the fallback.</summary>
        public static T ToType<T>(object value, T fallback)
        {
            if (value == null || value is DBNull) return fallback;
            if (value is T t) return t;
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                string text = value as string;
                if (text != null)
                {
                    text = text.Trim();
                    if (text.Length == 0) return target == typeof(string) ? (T)(object)"" : fallback;
                    if (target == typeof(Guid)) return (T)(object)new Guid(text);
                    if (target == typeof(bool))
                    {
                        if (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("on", StringComparison.OrdinalIgnoreCase)) return (T)(object)true;
                        if (text == "0" || text.Equals("false", StringComparison.OrdinalIgnoreCase) || text.Equals("off", StringComparison.OrdinalIgnoreCase)) return (T)(object)false;
                        return fallback;
                    }
                    if (target.IsEnum) return (T)Enum.Parse(target, text, true);
                }
                if (target == typeof(string)) return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
                if (target.IsEnum) return (T)Enum.ToObject(target, value);
                var converter = TypeDescriptor.GetConverter(target);
                if (text != null && converter.CanConvertFrom(typeof(string)))
                    return (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);
                return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        public static T ToType<T>(object value) { return ToType(value, default(T)); }

        /// <summary>Text of the value, trimmed and cut to maxLength characters.</summary>
        public static string ToType(object value, string fallback, int maxLength)
        {
            string s = ToType(value, fallback) ?? fallback;
            s = s.Trim();
            return s.Length > maxLength ? s.Substring(0, maxLength) : s;
        }

        /// <summary>A column of the row converted to T; a missing column gives the fallback.</summary>
        public static T ColumnToType<T>(DataRow row, string column, T fallback)
        {
            if (row == null || !row.Table.Columns.Contains(column)) return fallback;
            return ToType(row[column], fallback);
        }

        /// <summary>A text column, trimmed and cut to maxLength characters.</summary>
        public static string ColumnToType(DataRow row, string column, string fallback, int maxLength) =>
            ToType(row != null && row.Table.Columns.Contains(column) ? row[column] : null, fallback, maxLength);
    }

    public static partial class Extensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static T ToType<T>(this object value) => Transform.ToType(value, default(T));
        public static T ToType<T>(this object value, T fallback) => Transform.ToType(value, fallback);

        public static T ColumnToType<T>(this DataRow row, string column, T fallback) => Transform.ColumnToType(row, column, fallback);
        public static string ColumnToType(this DataRow row, string column, string fallback, int maxLength) => Transform.ColumnToType(row, column, fallback, maxLength);

        public static bool IsIn<T>(this T value, params T[] values) => values.Contains(value);

        public static bool IsGuid(this string value) => Guid.TryParse(value, out _);

        public static string Left(string value, int length) => value == null ? null : value.Length <= length ? value : value.Substring(0, length);
        public static string Right(string value, int length) => value == null ? null : value.Length <= length ? value : value.Substring(value.Length - length);
        public static string Left(this string value, int length, bool _ = false) => Left(value, length);

        public static T Constrain<T>(this T value, T min, T max) where T : IComparable<T> =>
            value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;

        public static DateTime Midnight(this DateTime value) => value.Date;

        /// <summary>Splits a list (comma or semicolon by default) into trimmed, non-empty items.</summary>
        public static List<string> SplitTrim(this string value, params char[] separators) =>
            (value ?? "").Split(separators.Length == 0 ? new[] { ',', ';' } : separators)
                .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();

        /// <summary>The enum member named by the text (any case), else the fallback.</summary>
        public static T ToEnum<T>(this string value, T fallback) where T : struct =>
            Enum.TryParse(value, true, out T result) && Enum.IsDefined(typeof(T), result) ? result : fallback;

        public static StringBuilder AppendLineFormat(this StringBuilder sb, string format, params object[] args) =>
            sb.AppendFormat(format, args).AppendLine();

        public static string Lookup(this IDictionary<string, string> items, string key, string fallback) =>
            key != null && items.TryGetValue(key, out var v) ? v : fallback;

        /// <summary>Adds name=value to the query of the URL.</summary>
        public static void AppendParamToUrl(this UriBuilder builder, string name, object value)
        {
            string pair = HttpUtility.UrlEncode(name) + (value == null || Convert.ToString(value, CultureInfo.InvariantCulture) == ""
                ? "" : "=" + HttpUtility.UrlEncode(Convert.ToString(value, CultureInfo.InvariantCulture)));
            string query = builder.Query.TrimStart('?');
            builder.Query = query.Length == 0 ? pair : query + "&" + pair;
        }

        /// <summary>Resolves a leading ~ against the request's application path into an absolute URL.</summary>
        public static string GetTildeExpansion(this HttpRequest request, string url)
        {
            url = url ?? "";
            if (url.StartsWith("~"))
                url = VirtualPathUtility.ToAbsolute(url, request.ApplicationPath);
            return Uri.IsWellFormedUriString(url, UriKind.Absolute) ? url : new Uri(request.Url, url).ToString();
        }

        /// <summary>Adds a stylesheet link to the page head once.</summary>
        public static void EnsureCss(this Page page, string url, bool last)
        {
            if (page.Header == null || page.Items["css:" + url] != null) return;
            page.Items["css:" + url] = true;
            var link = new HtmlLink { Href = page.ResolveUrl(url) };
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            if (last) page.Header.Controls.Add(link); else page.Header.Controls.AddAt(0, link);
        }

        /// <summary>Adds or removes one class in a space-separated class list.</summary>
        public static string EnsureCssClass(this string classes, string cssClass, bool present)
        {
            var list = (classes ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(c => c != cssClass).ToList();
            if (present) list.Add(cssClass);
            return string.Join(" ", list);
        }
    }
}
