// Replacement of the maker's lookup tables (McGladrey.Library.Lookups, GenTable): a lookup is the
// codes of one TABLE_NAME in dbo.Gen_Tables; ":RoleMain" lists the roles, ":Users" the users and
// "::Index" the lookup table names.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace McGladrey.Library
{
    public class GenTable
    {
        public GenTable(string name) { Name = name; }
        public string Name { get; }
        /// <summary>Code to description, in code order.</summary>
        public Dictionary<string, string> Items { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public bool ContainsCode(string code) => code != null && Items.ContainsKey(code);
    }

    public static partial class Lookups
    {
        public static GenTable Lookup(string tableName)
        {
            string query;
            switch (tableName)
            {
                case ":RoleMain":
                    query = "select RoleKey 'CODE', RoleName 'DESCRIPTION' from dbo.RoleMain order by RoleName";
                    break;
                case ":Users":
                    query = "select u.UserId 'CODE', n.FULL_NAME 'DESCRIPTION' from dbo.UserMain u join dbo.Name n on n.ID = u.UserId order by n.FULL_NAME";
                    break;
                case "::Index":
                    query = "select distinct TABLE_NAME 'CODE', TABLE_NAME 'DESCRIPTION' from dbo.Gen_Tables order by TABLE_NAME";
                    break;
                default:
                    query = "select CODE, DESCRIPTION from dbo.Gen_Tables where TABLE_NAME = @table order by CODE";
                    break;
            }
            var table = new GenTable(tableName);
            using (var rows = MData.ReadQuery(query, CommandType.Text, MData.NewSqlParameter("@table", SqlDbType.VarChar, 60, tableName)))
                foreach (DataRow row in rows.Rows)
                {
                    string code = Transform.ColumnToType(row, "CODE", "", 255);
                    if (!table.Items.ContainsKey(code))
                        table.Items.Add(code, Transform.ColumnToType(row, "DESCRIPTION", "", 255));
                }
            return table;
        }

        public static bool GenTableFound(string tableName) => Lookup("::Index").ContainsCode(tableName);

        /// <summary>Notes that an owner needs a lookup; a lookup that has no codes is logged.</summary>
        public static void RequireRule(string tableName, string owner)
        {
            try
            {
                if (Lookup(tableName).Items.Count == 0)
                    Log.WriteLog(LogLevel.Warn, "{0} requires lookup {1}, which has no values.", owner, tableName);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "{0} could not read lookup {1}: {2}", owner, tableName, ex.Message);
            }
        }
    }
}
