// Replacement of the maker's module access check (McGladrey.Library.AccessControl.ModuleAccess):
// the signed-in user's authority level in a host module, kept in dbo.UserModuleAccess.
using System.Data;

namespace McGladrey.Library
{
    public static partial class AccessControl
    {
        public enum Module { Activity }

        /// <summary>The signed-in user's authority level in the module (higher grants more); 0 when none is set.</summary>
        public static int ModuleAccess(Module module) =>
            Transform.ToType(MData.ExecuteScalar("select AccessLevel from dbo.UserModuleAccess where UserId = @id and Module = @module",
                CommandType.Text, MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, IMIS.GetLoggedInID()),
                MData.NewSqlParameter("@module", SqlDbType.VarChar, 30, module.ToString())), 0);
    }
}
