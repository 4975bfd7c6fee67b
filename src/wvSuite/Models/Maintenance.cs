using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;

using McGladrey.Library;

namespace IXREMEX.wvSuite.Models {
    public static class Maintenance {
        /// <summary>
        /// Minutes after process start before maintenance may run.
        /// </summary>
        private const int MaintenanceStartupDelay = 3;
        private static DateTime maintStart;

        /// <summary>
        /// Check the application maintenance interval, and perform maintenance if the interval has expired.
        /// This function does not wait for maintenance to complete.
        /// </summary>
        /// <param name="appState"></param>
        public static void CheckAndRun(HttpApplicationState appState) {
            // is maintenance enabled
            int interval = IMIS.GetSystemConfig("IXREMEX.wvUtility.MaintenanceInterval", false).ToType(240);
            // Zero or negative turns maintenance off; the default is 240 minutes.
            if (interval <= 0) {
                // maintenance turned off
                return;
            }

            // check if maintenance needed
            DateTime? lastRun = appState["wvSuite_Maintenance"].ToType<DateTime?>();
            // Example: last run at 10:00 with interval 240 means nothing runs before 14:00.
            if (lastRun.HasValue && (lastRun.Value.AddMinutes(interval) > DateTime.Now)) {
                // interval not yet reached
                return;
            }

            // give this process some time to start execution
            DateTime startTime = Process.GetCurrentProcess().StartTime;
            // Process start time in the same local clock as DateTime.Now, so a process started at
            // 9:00 skips maintenance until 9:03.
            if (DateTime.Now < startTime.AddMinutes(MaintenanceStartupDelay)) {
                // wait before performing maintenance
                return;
            }

            // go
            appState["wvSuite_Maintenance"] = DateTime.Now;
            // Returns once the command is started; the callback finishes the work and closes the
            // connection.
            PerformMaintenance();
        }

        private static void PerformMaintenance() {
            // connection string must include Asynchronous Processing=true
            SqlConnection connection = new SqlConnection {
                ConnectionString = MData.GetConnectionString() + ";Asynchronous Processing=true"
            };
            connection.Open();

            SqlCommand command = new SqlCommand {
                Connection = connection,
                CommandType = CommandType.StoredProcedure,
                CommandText = "pr_wv_Maintenance"
            };
            command.Parameters.Add(MData.NewSqlParameter("@rv", SqlDbType.Int, 0, ParameterDirection.ReturnValue, false, 0, 0));

            // Static, so a second run overlapping this one would overwrite the start time used for
            // the duration.
            maintStart = DateTime.Now;
            command.BeginExecuteNonQuery(HandleMaintenanceCallback, command);
        }

        private static void HandleMaintenanceCallback(IAsyncResult result) {
            SqlCommand command = (SqlCommand)result.AsyncState;
            // EndExecuteNonQuery throws if the procedure failed; the failure is logged here, on the
            // background thread, and the connection is closed either way.
            try {
                int rowsAffected = command.EndExecuteNonQuery(result);
                int retVal = command.Parameters["@rv"].Value.ToType<int>(-1);

                TimeSpan duration = DateTime.Now.Subtract(maintStart);
                // only log if something changed, or an error occured
                if ((retVal > 0) || (rowsAffected != -1)) {
                    Log.WriteLog(LogLevel.Trace, "wvSuite maintenance complete, {0} indexes added, {1} rows added, duration {2:g}",
                        retVal, rowsAffected, duration);
                }
            } catch (Exception ex) {
                Log.WriteLog(LogLevel.Error, "wvSuite maintenance failed: {0}", ex.Message);
            } finally {
                // cleanup
                SqlConnection connection = command.Connection;
                connection?.Close();
                command.Dispose();
            }
        }
    }
}
