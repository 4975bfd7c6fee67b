// Stand-in for the host's document system and query engine (IQA): query documents and their
// folders are rows of dbo.DocumentMain in the stand-in database (path, name, type, status, the
// query's SQL and its parameter names); a ParameterSheet2 shows one input per query parameter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using MySqlConnector;

namespace Asi
{
    public enum ComparisonType { EqualTo, NotEqualTo }
}

namespace Asi.Security
{
    public enum AclPermissionType { Read, Edit, Delete }

    public class AppIdentity
    {
        public Guid OrganizationKey { get; set; }
    }

    /// <summary>The signed-in principal; every user of the stand-in belongs to one organization.</summary>
    public class AppPrincipal
    {
        public static readonly Guid DefaultOrganizationKey = new Guid("11111111-2222-3333-4444-555555555555");
        public AppIdentity AppIdentity { get; } = new AppIdentity { OrganizationKey = DefaultOrganizationKey };
        /// <summary>
        /// In this stub CurrentPrincipal is one fixed, shared instance whose organization is always
        /// DefaultOrganizationKey, whatever the request; the host's current principal is the
        /// signed-in user of the request.
        /// </summary>
        public static AppPrincipal CurrentPrincipal { get; } = new AppPrincipal();
    }
}

namespace Asi.Business
{
    public enum ComparisonType { Equal, NotEqual }

    public class BusinessContainer { }

    /// <summary>A property = value condition on the documents listed.</summary>
    public class BusinessFilter
    {
        public BusinessFilter(string propertyName, ComparisonType comparison, object value)
        {
            PropertyName = propertyName; Negate = comparison == ComparisonType.NotEqual; Value = value;
        }
        public BusinessFilter(string propertyName, Asi.ComparisonType comparison, object value)
        {
            PropertyName = propertyName; Negate = comparison == Asi.ComparisonType.NotEqualTo; Value = value;
        }
        public string PropertyName { get; }
        public bool Negate { get; }
        public object Value { get; }

        internal bool Matches(Asi.Business.Common.Document doc)
        {
            var prop = typeof(Asi.Business.Common.Document).GetProperty(PropertyName);
            bool equal = string.Equals(Convert.ToString(prop?.GetValue(doc)), Convert.ToString(Value), StringComparison.OrdinalIgnoreCase);
            return equal != Negate;
        }
    }
}

namespace Asi.Business.Common
{
    using Asi.Business;
    using Asi.Security;

    /// <summary>Document status codes; a published query is stored as Active.</summary>
    public static class DocumentStatus
    {
        public const string Active = "Active";
        public const string Publish = "Active";
    }

    public class Document
    {
        public Guid DocumentKey { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string FolderPath { get; set; }
        public string DocumentTypeCode { get; set; }
        public string DocumentStatusCode { get; set; }
        public Guid OrganizationKey { get; set; }
        /// <summary>The query's SQL; its parameters are written @name in the order of ParameterNames.</summary>
        public string QuerySql { get; set; }
        public string[] ParameterNames { get; set; } = new string[0];

        /// <summary>
        /// This stub grants every permission on every document to everyone; the host checks the
        /// document's access rights for the signed-in user.
        /// </summary>
        public bool HasPermission(AclPermissionType permission) { return true; }
    }

    public static class DocumentSystem
    {
        /// <summary>The key of the document at the path, or Guid.Empty.</summary>
        public static Guid DocumentKeyByPath(string path) => DocumentController.Document(path)?.DocumentKey ?? Guid.Empty;
    }

    public static class DocumentController
    {
        private const string Select =
            "select DocumentKey, Name, Path, FolderPath, DocumentTypeCode, DocumentStatusCode, OrganizationKey, QuerySql, ParameterNames from DocumentMain ";

        /// <summary>The document at a path ("$/Folder/Name"), or with that key; null when there is none.</summary>
        public static Document Document(string pathOrKey)
        {
            bool isKey = Guid.TryParse(pathOrKey, out var key);
            return Read(Select + (isKey ? "where DocumentKey = @p" : "where Path = @p"), isKey ? key.ToString() : pathOrKey).FirstOrDefault();
        }

        public static Document Document(Guid documentKey) { return Document(documentKey.ToString()); }

        /// <summary>The documents of a folder that pass every filter, sorted by the named property.</summary>
        public static Document[] DocumentsInFolder(string folderPath, Guid organizationKey, bool includeSubfolders,
            string sortProperty, BusinessContainer container, BusinessFilter[] filters)
        {
            var docs = Read(Select + (includeSubfolders ? "where FolderPath = @p or FolderPath like concat(@p, '/%')" : "where FolderPath = @p"), folderPath ?? "")
                .Where(d => d.OrganizationKey == organizationKey || d.OrganizationKey == Guid.Empty)
                .Where(d => filters == null || filters.All(f => f.Matches(d)));
            var prop = typeof(Document).GetProperty(sortProperty ?? "Name") ?? typeof(Document).GetProperty("Name");
            return docs.OrderBy(d => Convert.ToString(prop.GetValue(d)), StringComparer.OrdinalIgnoreCase).ToArray();
        }

        private static List<Document> Read(string sql, string p)
        {
            var list = new List<Document>();
            using (var cn = HostDatabase.Open())
            using (var cmd = new MySqlCommand(sql, cn))
            {
                cmd.Parameters.AddWithValue("@p", p);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        list.Add(new Document
                        {
                            DocumentKey = r.GetGuid(0),
                            Name = r.GetString(1),
                            Path = r.GetString(2),
                            FolderPath = r.IsDBNull(3) ? "" : r.GetString(3),
                            DocumentTypeCode = r.GetString(4),
                            DocumentStatusCode = r.GetString(5),
                            OrganizationKey = r.IsDBNull(6) ? Guid.Empty : r.GetGuid(6),
                            QuerySql = r.IsDBNull(7) ? "" : r.GetString(7),
                            ParameterNames = r.IsDBNull(8) || r.GetString(8).Length == 0 ? new string[0] : r.GetString(8).Split(',')
                        });
            }
            return list;
        }
    }
}

namespace Asi.Parameters
{
    public partial class CommonParameter
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A query's parameters; it is Ready when each has a value.</summary>
    public class CommonParameterCollection : List<CommonParameter>
    {
        public enum ReadyStatus { NotReady, Ready }
        public ReadyStatus Ready => this.All(p => !string.IsNullOrEmpty(p.Value)) ? ReadyStatus.Ready : ReadyStatus.NotReady;
    }
}

namespace Asi.QueryBuilder
{
    using Asi.Business.Common;
    using Asi.Parameters;

    public class Query
    {
        public Document Document { get; private set; }
        public CommonParameterCollection ParameterCollection { get; } = new CommonParameterCollection();

        public static Query NewQuery(Document document)
        {
            var q = new Query { Document = document };
            foreach (var name in document.ParameterNames)
                q.ParameterCollection.Add(new CommonParameter { Name = name, Caption = name });
            return q;
        }
    }
}

namespace Asi.Web.UI.WebControls
{
    using Asi.Parameters;
    using Asi.QueryBuilder;

    public class ParameterSheetChangedEventArgs : EventArgs
    {
        public ParameterSheetChangedEventArgs(Query query) { Query = query; }
        public Query Query { get; }
    }

    public delegate void ParameterSheetChangedEventHandler(object sender, ParameterSheetChangedEventArgs e);

    /// <summary>One text input per parameter of its query; a change of any posts back and raises ParametersChanged.</summary>
    public class ParameterSheet2 : CompositeControl
    {
        public Query Query { get; set; }
        public event ParameterSheetChangedEventHandler ParametersChanged;
        public CommonParameterCollection Parameters => Query?.ParameterCollection ?? new CommonParameterCollection();

        protected override void CreateChildControls()
        {
            int i = 0;
            foreach (var p in Parameters)
            {
                var box = new TextBox { ID = "p" + i++, Text = p.Value, AutoPostBack = true };
                var parameter = p;
                box.TextChanged += (s, e) =>
                {
                    parameter.Value = ((TextBox)s).Text;
                    ParametersChanged?.Invoke(this, new ParameterSheetChangedEventArgs(Query));
                };
                Controls.Add(new Label { Text = p.Caption, AssociatedControlID = box.ID });
                Controls.Add(box);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
            // values posted back are read into the parameters before any handler uses them
            int i = 0;
            foreach (var p in Parameters)
            {
                var box = (TextBox)FindControl("p" + i++);
                if (box != null) p.Value = box.Text;
            }
        }
    }
}
