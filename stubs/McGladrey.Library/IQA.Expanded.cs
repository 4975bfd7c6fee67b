// Stand-in for the maker's query helper (McGladrey.Library.IQA.ChooseSearchFolder) that
// wvMultiInstance_Expanded uses: the query folder a find-ID field names, as a document folder path.
namespace McGladrey.Library
{
    public static partial class IQA
    {
        /// <summary>"Lookups/People" or "$/Lookups/People/" gives "$/Lookups/People".</summary>
        public static string ChooseSearchFolder(string folder)
        {
            var path = (folder ?? "").Trim().TrimEnd('/');
            return path.StartsWith("$/") || path == "$" ? path : "$/" + path.TrimStart('/');
        }
    }
}
