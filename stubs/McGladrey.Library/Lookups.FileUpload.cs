// Replacement of the maker's filtered activity lookup (McGladrey.Library.Lookups.LookupActivityFiltered):
// the codes of lookup "{activity type}/{table}" in dbo.Gen_Tables that begin "{filter}.", listed
// after an empty item under the rest of their code.
using System;
using System.Web.UI.WebControls;

namespace McGladrey.Library
{
    public static partial class Lookups
    {
        public static void LookupActivityFiltered(ListControl list, string activityType, string tableName, string filter)
        {
            list.Items.Clear();
            list.Items.Add(new ListItem("", ""));
            string prefix = filter + ".";
            foreach (var item in Lookup(string.Format("{0}/{1}", activityType, tableName).ToUpper()).Items)
                if (item.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    list.Items.Add(new ListItem(item.Value, item.Key.Substring(prefix.Length)));
        }
    }
}
