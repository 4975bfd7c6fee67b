// Stand-in for the host's database connection: the host's SQL Server is replaced by MariaDB
// (database dbo), reached through MySqlConnector. The connection string is the setting
// "DataSource.iMIS.Connection" of the site's web.config, else the WVSUITE_DB environment variable.
using System;
using System.Configuration;
using MySqlConnector;

namespace Asi
{
    public static class HostDatabase
    {
        public const string SettingName = "DataSource.iMIS.Connection";

        public static string ConnectionString
        {
            get
            {
                var setting = ConfigurationManager.ConnectionStrings[SettingName];
                return setting?.ConnectionString
                       ?? Environment.GetEnvironmentVariable("WVSUITE_DB")
                       ?? "Server=127.0.0.1;Port=3307;Database=dbo;User ID=wvsuite;Password=wvsuite";
            }
        }

        /// <summary>Opens a new connection to the stand-in database.</summary>
        public static MySqlConnection Open()
        {
            var cn = new MySqlConnection(ConnectionString + ";Allow User Variables=true");
            cn.Open();
            return cn;
        }
    }
}
