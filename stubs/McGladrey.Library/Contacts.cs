// Replacement of the maker's contact and access helpers (ContactDetails, AccessControl, IMIS,
// GeneralCache, Common, License, MFile): contacts, users, roles and keywords are read from the
// stand-in database; the signed-in user is the one the host's sign-in stand-in set on the request.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using Asi.iBO;

namespace McGladrey.Library
{
    public partial class ContactDetails
    {
        public enum UserClasses { None, Member, Staff, Supervisor, Admin }

        public string ID { get; private set; } = "";
        public string RecordName { get; private set; } = "";
        public string WebLogin { get; private set; } = "";
        public string MemberType { get; private set; } = "";
        public string CompanyId { get; private set; } = "";
        public UserClasses UserClass { get; private set; }
        public List<string> EditTypes { get; private set; } = new List<string>();
        public List<string> AccessKeywords { get; } = new List<string>();
        /// <summary>Role name to role key.</summary>
        public Dictionary<string, Guid> Roles { get; } = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Company ID to company name, for the companies this user administers.</summary>
        public Dictionary<string, string> CompanyAdministratorFor { get; } = new Dictionary<string, string>();

        public static ContactDetails GetContact(string id) => GetContact(id, true);

        /// <summary>The contact with its user settings; an unknown ID gives an empty contact.</summary>
        public static ContactDetails GetContact(string id, bool useCache)
        {
            var c = new ContactDetails { ID = id ?? "" };
            if (id.IsNullOrEmpty()) return c;
            var pid = MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, id);
            using (var t = MData.ReadQuery(
                "select n.FULL_NAME, n.MEMBER_TYPE, n.CO_ID, u.WebLogin, u.UserClass, u.EditTypes from dbo.Name n left join dbo.UserMain u on u.UserId = n.ID where n.ID = @id",
                CommandType.Text, pid))
            {
                if (t.Rows.Count == 0) return c;
                var r = t.Rows[0];
                c.RecordName = r.ColumnToType("FULL_NAME", "", 255);
                c.MemberType = r.ColumnToType("MEMBER_TYPE", "", 10);
                c.CompanyId = r.ColumnToType("CO_ID", "", 10);
                c.WebLogin = r.ColumnToType("WebLogin", "", 60);
                c.UserClass = Transform.ToType(r["UserClass"], UserClasses.None);
                c.EditTypes = r.ColumnToType("EditTypes", "", 255).SplitTrim();
            }
            using (var t = MData.ReadQuery("select r.RoleName, r.RoleKey from dbo.UserRole ur join dbo.RoleMain r on r.RoleKey = ur.RoleKey where ur.UserId = @id",
                       CommandType.Text, MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, id)))
                foreach (DataRow r in t.Rows)
                    c.Roles[r.ColumnToType("RoleName", "", 60)] = Transform.ToType(r["RoleKey"], Guid.Empty);
            using (var t = MData.ReadQuery("select Keyword from dbo.UserKeyword where UserId = @id",
                       CommandType.Text, MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, id)))
                foreach (DataRow r in t.Rows)
                    c.AccessKeywords.Add(r.ColumnToType("Keyword", "", 60));
            using (var t = MData.ReadQuery("select a.CompanyId, n.FULL_NAME from dbo.CompanyAdministrator a left join dbo.Name n on n.ID = a.CompanyId where a.UserId = @id",
                       CommandType.Text, MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, id)))
                foreach (DataRow r in t.Rows)
                    c.CompanyAdministratorFor[r.ColumnToType("CompanyId", "", 10)] = r.ColumnToType("FULL_NAME", "", 255);
            return c;
        }
    }

    public static partial class AccessControl
    {
        public enum Level { None = 0, NoAccess = 0, View = 1, ReadOnly = 1, Edit = 2, Editable = 2, RW = 2, ReadWrite = 2 }

        public enum TargetArea { None, Page, ActivityType, ActivityTracking, Relationships }

        /// <summary>Edit when the item names no keywords or the user holds one of them, else None.</summary>
        public static Level KeywordAccess(List<string> userKeywords, string itemKeywords, TargetArea area)
        {
            var required = itemKeywords.SplitTrim();
            if (required.Count == 0) return Level.Edit;
            return required.Any(k => userKeywords.Contains(k, StringComparer.OrdinalIgnoreCase)) ? Level.Edit : Level.None;
        }

        /// <summary>Read-write when no edit role is required or the user holds one; read-only likewise for view roles.</summary>
        public static Level RoleAccess(string id, List<string> viewRoles, List<string> editRoles)
        {
            var roles = ContactDetails.GetContact(id).Roles;
            if (editRoles.Count == 0 || editRoles.Any(roles.ContainsKey)) return Level.RW;
            if (viewRoles.Count == 0 || viewRoles.Any(roles.ContainsKey)) return Level.ReadOnly;
            return Level.NoAccess;
        }

        /// <summary>A licence check of the host: the host's licence cannot be read here, so it refuses.</summary>
        public static bool ImisLicenseContains(string module) => false;
    }

    public static partial class IMIS
    {
        /// <summary>The ID the host's sign-in set on the request, or empty.</summary>
        public static string GetLoggedInID()
        {
            var user = HttpContext.Current?.User;
            return user != null && user.Identity.IsAuthenticated ? user.Identity.Name : "";
        }

        /// <summary>The URL's ID, else the signed-in ID.</summary>
        public static string GetSelectedID(HttpRequest request)
        {
            string id = request?.QueryString["ID"];
            return id.IsNullOrEmpty() ? GetLoggedInID() : id;
        }

        /// <summary>A system setting of dbo.SystemConfig; empty when it is not set.</summary>
        public static string GetSystemConfig(string name, bool logIfMissing)
        {
            var value = MData.ExecuteScalar("select ParameterValue from dbo.SystemConfig where ParameterName = @name",
                CommandType.Text, MData.NewSqlParameter("@name", SqlDbType.VarChar, 100, name));
            if (value == null && logIfMissing) Log.WriteLog(LogLevel.Warn, "System setting {0} is not set.", name);
            return Transform.ToType(value, "");
        }

        /// <summary>The business-object connection for the signed-in user.</summary>
        public static IiMISUser GetIboConnection(out string message)
        {
            message = "";
            return new CiMISUser(GetLoggedInID());
        }

        public static string GetDocumentPathNamebyKey(string documentKey) =>
            Asi.Business.Common.DocumentController.Document(documentKey)?.Path ?? "";
    }

    public static partial class GeneralCache
    {
        public static object CacheGet(string name) => HttpRuntime.Cache.Get(name);
        public static void CacheInsert(string name, object value) =>
            HttpRuntime.Cache.Insert(name, value, null, DateTime.Now.AddMinutes(20), Cache.NoSlidingExpiration);
        public static void CacheRemove(string name) => HttpRuntime.Cache.Remove(name);
    }

    public static partial class Common
    {
        public static string CommonAssemblyFileVersion() =>
            typeof(Common).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? "";
        public static string CommonAssemblyDescription() =>
            typeof(Common).Assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? "";
    }

    /// <summary>The maker's licence check. The maker's licence service cannot be had, so every check refuses.</summary>
    public class License
    {
        private readonly string _product;
        public License(string productKeyword) { _product = productKeyword; }
        public bool VerifyLicense() => false;
        public string UnlicensedMessage() => $"{_product} is not licensed for this site. Please contact your administrator.";
    }

    public static partial class MFile
    {
        /// <summary>Creates the folder and its parents when missing.</summary>
        public static void EnsurePath(string path) { Directory.CreateDirectory(path); }
    }
}
