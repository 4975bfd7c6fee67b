// Replacement of the maker's activity-field lookup (McGladrey.Library.MWeb.PopulateLookup by activity
// type and prompt): the field's codes are the lookup "<activity type>/<PROMPT>" of dbo.Gen_Tables.
using System.Web.UI.WebControls;

namespace McGladrey.Library
{
    public static partial class MWeb
    {
        /// <summary>Fills the list with the codes of the activity type's lookup for that prompt, after an empty item.</summary>
        public static void PopulateLookup(ListControl list, string activityType, string prompt) =>
            PopulateLookup(list, activityType + "/" + prompt.ToUpperInvariant(), true);
    }
}
