using System.Collections.Generic;
using System.Data;
using System.Linq;
using McGladrey.Library;

namespace IXREMEX.wvSuite.Models {
    /// <summary>
    /// Maps each page part to one user-defined table.
    /// </summary>
    public class MultiInstanceTypes {
        // maps page part name to simple, expanded, grid table name
        public readonly Dictionary<string, PagePartInfo> Tables;

        /// <summary>
        /// Load the user-defined tables from imis into a dictionary mapping page part to table information.
        /// </summary>
        /// <param name="multiInstanceTables"></param>
        public MultiInstanceTypes(DataTable multiInstanceTables) {
            Tables = new Dictionary<string, PagePartInfo>();
            foreach (DataRow row in multiInstanceTables.Rows) {
                // read the subpage information, including the table name from imis
                string pagepart = row.ColumnToType("PAGEPART", "", 30);
                string tableType = row.ColumnToType("TABLE_TYPE", "", 30);
                MultiInstanceType multiInstanceType;
                // Any value other than Expanded or Grid, including an empty one, is treated as
                // Simple.
                switch (tableType) {
                case "Expanded":
                    multiInstanceType = MultiInstanceType.Expanded;
                    break;
                case "Grid":
                    multiInstanceType = MultiInstanceType.Grid;
                    break;
                default:
                    multiInstanceType = MultiInstanceType.Simple;
                    break;
                }
                PagePartInfo partInfo = new PagePartInfo {
                    TableName = row.ColumnToType("TABLE_NAME", "", 30),
                    TableType = multiInstanceType,
                    PostSaveProcedure = row.ColumnToType("POSTSAVE", "", 255),
                    EditTypes = row.ColumnToType("EDIT_TYPES", "", 100),
                };
                // On a duplicate page part the first row wins and later rows are only logged.
                if (Tables.ContainsKey(pagepart)) {
                    Log.WriteLog(LogLevel.Warn, @"PagePart {0} is associated with more than one iMIS user-defined table, which is not allowed.", pagepart);
                } else {
                    Tables.Add(pagepart, partInfo);
                }
            }
        }
    }
}
