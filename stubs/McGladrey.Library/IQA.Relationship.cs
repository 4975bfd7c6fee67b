// Replacement of the maker's query helpers (McGladrey.Library.IQA), the search folder of a part: the
// folder setting is edited as multi-line text, so the folder searched is its first non-blank line.
using System;
using System.Linq;

namespace McGladrey.Library
{
    public static partial class IQA
    {
        /// <summary>The folder path named by the setting: its first non-blank line, as a document path
        /// ("Lookups/People" or "$/Lookups/People/" gives "$/Lookups/People"); empty when none.</summary>
        public static string ChooseSearchFolder(string folderSetting)
        {
            string path = ((folderSetting ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "").TrimEnd('/');
            return path.Length == 0 || path.StartsWith("$") ? path : "$/" + path.TrimStart('/');
        }
    }
}
