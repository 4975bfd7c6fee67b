// Replacement of the maker's query helpers (McGladrey.Library.IQA) over the host stand-in's query
// documents (Asi.Business.Common.DocumentController): a query is named by its path or key, and runs
// its SQL with the values given for its parameters, in order.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Asi.Business;
using Asi.Business.Common;
using Asi.Parameters;
using Asi.QueryBuilder;
using Asi.Security;
using MySqlConnector;

namespace McGladrey.Library
{
    public static partial class IQA
    {
        /// <summary>The published queries of a folder: key to name, by name.</summary>
        public static Dictionary<Guid, string> QueriesInFolder(string folderPath)
        {
            var filters = new[]
            {
                new BusinessFilter("DocumentTypeCode", ComparisonType.Equal, "IQD"),
                new BusinessFilter("DocumentStatusCode", ComparisonType.Equal, DocumentStatus.Active)
            };
            return DocumentController.DocumentsInFolder(folderPath, AppPrincipal.CurrentPrincipal.AppIdentity.OrganizationKey,
                    false, "Name", new BusinessContainer(), filters)
                .ToDictionary(d => d.DocumentKey, d => d.Name);
        }

        /// <summary>Empty when the path or key names a query, else why not.</summary>
        public static string VerifyQuery(string query)
        {
            var doc = DocumentController.Document(query ?? "");
            if (doc == null) return $"Query \"{query}\" was not found.";
            return doc.DocumentTypeCode == "IQD" ? "" : $"\"{query}\" is not a query.";
        }

        public static string VerifyQuery(Guid queryKey) => VerifyQuery(queryKey.ToString());

        /// <summary>The query's parameters, without values.</summary>
        public static CommonParameterCollection GetQueryParams(string query)
        {
            var doc = DocumentController.Document(query ?? "");
            return doc == null ? new CommonParameterCollection() : Query.NewQuery(doc).ParameterCollection;
        }

        public static bool HasUserInput(string query) => GetQueryParams(query).Count > 0;

        /// <summary>Runs the query with the values of its parameters, in order; a missing or empty value is null.</summary>
        public static DataView GetTableData(string query, string[] parameterValues)
        {
            var doc = DocumentController.Document(query ?? "");
            var table = new DataTable();
            if (doc == null) return table.DefaultView;
            using (var cn = Asi.HostDatabase.Open())
            using (var cmd = new MySqlCommand(doc.QuerySql, cn))
            {
                for (int i = 0; i < doc.ParameterNames.Length; i++)
                {
                    string v = parameterValues != null && i < parameterValues.Length ? parameterValues[i] : null;
                    cmd.Parameters.AddWithValue("@" + doc.ParameterNames[i], string.IsNullOrEmpty(v) ? (object)DBNull.Value : v);
                }
                using (var r = cmd.ExecuteReader())
                    table.Load(r);
                // a column's unique name in the query is its name in the SQL
                foreach (DataColumn c in table.Columns) c.ExtendedProperties["UniqueName"] = c.ColumnName;
            }
            return table.DefaultView;
        }

        public static DataView GetTableData(Guid queryKey, string[] parameterValues) => GetTableData(queryKey.ToString(), parameterValues);
    }
}
