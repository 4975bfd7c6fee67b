/*
 * Loads every relationship type from Relationship_Types into a dictionary keyed by type code and
 * keeps it in GeneralCache. RelateType holds one row's description, reciprocal code and title/date
 * flags. Later reads return the cached dictionary without querying.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using McGladrey.Library;

namespace IXREMEX.wvSuite.Models {
    /// <summary>
    /// Immutable: every value is set once in the constructor.
    /// </summary>
    public struct RelateType {
        public string Description { get; }
        public string ReciprocalType { get; }
        public bool UseTitle { get; }
        public bool UseDates { get; }
        public RelateType(string description, string reciprocalType, bool useTitle, bool useDates) : this() {
            Description = description;
            ReciprocalType = reciprocalType;
            UseTitle = useTitle;
            UseDates = useDates;
        }
    }

    public static class RelateTypes {
        private const string QryGetRelationshipTypes = "-- wvRelationship LoadRelationshipTypes\r\nselect RELATION_TYPE, DESCRIPTION, RECIPROCAL_TYPE, USE_TITLE, USE_DATES\r\n\tfrom dbo.Relationship_Types\r\n\torder by RELATION_TYPE;";

        private const string CacheKey = "wvSuite|RelationshipTypes";
        /// <summary>
        /// Each read checks the cache first, so the query only runs when the entry is missing.
        /// </summary>
        public static Dictionary<string, RelateType> Types {
            get {
                Dictionary<string, RelateType> retVal =
                    (Dictionary<string, RelateType>)GeneralCache.CacheGet(CacheKey);
                // A cache hit returns the same dictionary instance the cache holds.
                if (retVal != null) {
                    return retVal;
                }
                retVal = new Dictionary<string, RelateType>();
                using (SqlCommand cmd = new SqlCommand {
                    CommandText = QryGetRelationshipTypes
                }) {
                    var results = MData.ReadQuery(cmd);
                    foreach (DataRow row in results.Rows) {
                        // Rows with an empty type code are skipped rather than added under an
                        // empty key.
                        string key = row.ColumnToType("RELATION_TYPE", "", 10);
                        if (!key.IsNullOrEmpty()) {
                            // Add throws on a repeated code, which aborts loading and skips the
                            // cache insert below.
                            retVal.Add(key, new RelateType(
                                row.ColumnToType("DESCRIPTION", "", 60),
                                row.ColumnToType("RECIPROCAL_TYPE", "", 10),
                                row.ColumnToType("USE_TITLE", false),
                                row.ColumnToType("USE_DATES", false)));
                        }
                    }
                }
                // The dictionary is only cached after every row has been read, so a failed load
                // leaves the cache empty and the next read tries again.
                GeneralCache.CacheInsert(CacheKey, retVal);
                return retVal;
            }
        }
    }
}
