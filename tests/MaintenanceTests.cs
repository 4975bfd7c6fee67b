/*
 * Checks the interval gate of Maintenance.CheckAndRun against a fresh application state. With the
 * configured interval at 0, no last-run time is recorded. With 240 minutes, a last run ten minutes
 * old is left untouched, so nothing ran. The finally block sets the interval back to 0 so later
 * tests see maintenance off.
 */
using System;
using System.Data;
using System.Web;
using IXREMEX.wvSuite.Models;
using McGladrey.Library;
using Xunit;

namespace wvSuite.Tests
{
    [Collection("db")]
    public class MaintenanceTests
    {
        /// <summary>
        /// HttpApplicationState has no public constructor, so it is created through its non-public
        /// one.
        /// </summary>
        private static HttpApplicationState AppState() => (HttpApplicationState)Activator.CreateInstance(typeof(HttpApplicationState), true);

        private static void Interval(string minutes) =>
            MData.ExecuteNonQuery("update dbo.SystemConfig set ParameterValue = @v where ParameterName = 'IXREMEX.wvUtility.MaintenanceInterval'",
                CommandType.Text, MData.NewSqlParameter("@v", SqlDbType.VarChar, 10, minutes));

        [Fact]
        public void IntervalRulesDecideWhetherMaintenanceRuns()
        {
            new PartHarness<System.Web.UI.UserControl>("100");
            var state = AppState();
            Maintenance.CheckAndRun(state);
            Assert.Null(state["wvSuite_Maintenance"]);          // interval 0: turned off

            Interval("240");
            try
            {
                var lastRun = DateTime.Now.AddMinutes(-10);
                state["wvSuite_Maintenance"] = lastRun;
                Maintenance.CheckAndRun(state);                 // interval not yet reached
                Assert.Equal(lastRun, state["wvSuite_Maintenance"]);
            }
            finally { Interval("0"); }
        }
    }
}
