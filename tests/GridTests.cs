using System;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Asi.Web.UI.WebControls;
using IXREMEX.wvMultiInstance_Grid;
using IXREMEX.wvSuite.Models;
using McGladrey.Library;
using Telerik.Web.UI;
using Xunit;

namespace wvSuite.Tests
{
    [Collection("db")]
    public class GridTests
    {
        /// <summary>The display part with the grid as its markup declares it, its data sources on the host's provider.</summary>
        private static PartHarness<DisplayPage> Part(string signedIn, string url, string pagePart = "AWARDS", bool simple = false, bool postBack = false)
        {
            var h = new PartHarness<DisplayPage>(signedIn, url, postBack).Set("_isLicensed", true);
            h.Part.PagePart = pagePart;
            h.Part.SimpleMode = simple;
            var grid = Grid(h);
            grid.DataSourceID = "GridDS";
            grid.AllowAutomaticInserts = grid.AllowAutomaticUpdates = grid.AllowAutomaticDeletes = true;
            grid.MasterTableView.DataKeyNames = new[] { "SEQN" };
            grid.Columns.Add(new GridEditCommandColumn { UniqueName = "EditCommandColumn" });
            grid.Columns.Add(new GridButtonColumn { UniqueName = "DeleteCommandColumn", CommandName = "Delete" });
            var gridDs = new MariaDbDataSource { ID = "GridDS" };
            h.Part.Controls.Remove(h.Control<SqlDataSource>("GridDS"));
            h.Part.Controls.Add(gridDs);
            h.Set("GridDS", gridDs);
            h.Page.EnableEventValidation = false;   // the harness renders outside the page's own Render
            var form = new System.Web.UI.HtmlControls.HtmlForm { ID = "form1" };
            h.Page.Controls.Remove(h.Part);
            form.Controls.Add(h.Part);
            h.Page.Controls.Add(form);
            return h;
        }

        /// <summary>A SqlDataSource on MariaDB: under Mono one without a provider name always uses SqlClient.</summary>
        private class MariaDbDataSource : SqlDataSource
        {
            protected override System.Data.Common.DbProviderFactory GetDbProviderFactory() => MySqlConnector.MySqlConnectorFactory.Instance;
        }

        private static RadGrid Grid(PartHarness<DisplayPage> h) => h.Control<RadGrid>("RADGrid");

        /// <summary>The first load past the page-access check (whose given SQL MariaDB cannot run): scripts, columns, then OnLoad.</summary>
        private static PartHarness<DisplayPage> Shown(string signedIn, string url = "http://localhost/Part.aspx?ID=101&pagekey=3", string pagePart = "AWARDS", bool simple = false)
        {
            var h = Part(signedIn, url, pagePart, simple);
            ScriptsAndColumns(h, pagePart);
            h.Call("OnLoad", EventArgs.Empty);
            var holder = h.Control<PlaceHolder>("PlaceHolder1");
            foreach (var lookup in holder.Controls.OfType<SqlDataSource>().ToList())
            {
                var onMariaDb = new MariaDbDataSource { ID = lookup.ID, ConnectionString = lookup.ConnectionString, SelectCommand = lookup.SelectCommand };
                foreach (Parameter p in lookup.SelectParameters) onMariaDb.SelectParameters.Add(p);
                holder.Controls.Remove(lookup);
                holder.Controls.Add(onMariaDb);
            }
            return h;
        }

        /// <summary>What OnInit does past its licence and page-access checks: the data source's scripts and the grid's columns.</summary>
        private static void ScriptsAndColumns(PartHarness<DisplayPage> h, string pagePart)
        {
            var config = ConfigurationCache.GetPagePartConfig(pagePart);
            h.Call("BuildGridScripts", config, 3, IMIS.GetSelectedID(h.Context.Request));
            foreach (var field in config.DisplayFields.Values)
                h.Call("GenerateGridColumn", field, config.SqlTable);
        }

        /// <summary>The grid as its page shows it, in the page's form.</summary>
        private static string Html(RadGrid grid)
        {
            var text = new StringWriter();
            Control form = grid;
            while (!(form is System.Web.UI.HtmlControls.HtmlForm)) form = form.Parent;
            form.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }

        /// <summary>Runs a step of System.Web's own page lifecycle on a control.</summary>
        private static object Lifecycle(Control control, string step, params object[] args) =>
            typeof(Control).GetMethod(step, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(control, args);

        private static GridEditableColumn Column(PartHarness<DisplayPage> h, string name) =>
            (GridEditableColumn)Grid(h).Columns.FindByUniqueName(name);

        private static object Scalar(string sql) => MData.ExecuteScalar(sql, System.Data.CommandType.Text);

        [Fact]
        public void ShowsTheSelectedContactsRowsThroughTheConfiguredColumns()
        {
            var h = Shown("100");
            var html = Html(Grid(h));
            Assert.True(html.Contains("Best paper"), "Best paper");
            Assert.False(html.Contains("Other page"), "Other page");     // another selector
            Assert.False(html.Contains("Carol"), "Carol");          // another contact
            Assert.True(html.Contains("1,234.50"), "1,234.50");             // Number with 2 decimals
            Assert.True(html.Contains(">Gold<"), ">Gold<");               // lookup text of code GOLD
            Assert.True(html.Contains("Verified by the awar..."), "Verified by the awar...");
            Assert.IsType<GridDropDownColumn>(Column(h, "AWARD_LEVEL"));
            Assert.Equal(GridDateTimeColumnPickerType.TimePicker, ((GridDateTimeColumn)Column(h, "STARTS_AT")).PickerType);
            Assert.True(Column(h, "AMOUNT").ReadOnly);
            Assert.False(Column(h, "VERIFIED").ReadOnly);
        }

        [Fact]
        public void ColumnsEditableOnlyWithTheRequiredRole()
        {
            var bob = Shown("101");
            Assert.True(Column(bob, "VERIFIED").ReadOnly);
            Assert.False(Column(bob, "AWARD_NAME").ReadOnly);
        }

        [Fact]
        public void WithoutPageAccessNoEditDeleteOrAdd()
        {
            // CheckPageAccess refuses without a licence, so this reaches the refused branch.
            var h = Part("100", "http://localhost/Part.aspx?ID=101&pagekey=3").Set("_isLicensed", false);
            h.Call("GenerateFormAndQueries", "100");
            var grid = Grid(h);
            Assert.False(grid.Columns.FindByUniqueName("EditCommandColumn").Display);
            Assert.False(grid.Columns.FindByUniqueName("DeleteCommandColumn").Display);
            Assert.Equal(GridCommandItemDisplay.None, grid.MasterTableView.CommandItemDisplay);
            Assert.NotNull(grid.Columns.FindByUniqueName("AWARD_NAME"));
        }

        [Fact]
        public void EditsTheRowOfItsSeqn()
        {
            var h = Shown("100");
            var grid = Grid(h);
            grid.RaisePostBackEvent("Edit$1");
            Assert.True(Html(grid).Contains("Update"), "Update");
            ((TextBox)grid.FindControl("e_AWARD_NAME")).Text = "Poster prize (2025)";
            ((DropDownList)grid.FindControl("e_AWARD_LEVEL")).SelectedValue = "GOLD";
            grid.RaisePostBackEvent("Update");
            Assert.Equal("Poster prize (2025)", Scalar("select AWARD_NAME from wv_Award where SEQN = 2"));
            Assert.Equal("GOLD", Scalar("select AWARD_LEVEL from wv_Award where SEQN = 2"));
            Assert.Equal("100", Scalar("select WV_UPDATED_BY from wv_Award where SEQN = 2"));
            Assert.Equal("Best paper", Scalar("select AWARD_NAME from wv_Award where SEQN = 1"));
            Assert.True(Html(grid).Contains("Poster prize (2025)"), "Poster prize (2025)");
        }

        [Fact]
        public void DeletesTheRow()
        {
            // The first request as the page runs it: the part's controls initialized (and so tracking
            // view state), the part's OnInit past its licence and page-access checks, then its own
            // tracking, OnLoad, PreRender, and its view state saved.
            const string url = "http://localhost/Part.aspx?ID=102&pagekey=3";
            var first = Part("100", url);
            foreach (Control c in first.Part.Controls.Cast<Control>().ToList())
                Lifecycle(c, "InitRecursive", first.Part);
            ScriptsAndColumns(first, "AWARDS");
            Lifecycle(first.Part, "TrackViewState");
            first.Call("OnLoad", EventArgs.Empty);
            Lifecycle(first.Part, "PreRenderRecursiveInternal");
            var saved = Lifecycle(first.Part, "SaveViewStateRecursive");

            // The postback: OnInit stops there, the saved view state comes back, and Delete is
            // clicked straight after the page loaded.
            var h = Part("100", url, postBack: true);
            Lifecycle(h.Part, "InitRecursive", (Control)null);
            h.Set("_isLicensed", true);   // the licence refused in OnInit; the test begins behind it
            var ds = h.Control<SqlDataSource>("GridDS");   // made before view state loads, as the host's page does for Mono
            _ = new[] { ds.SelectParameters, ds.InsertParameters, ds.UpdateParameters, ds.DeleteParameters };
            Lifecycle(h.Part, "LoadViewStateRecursive", saved);
            h.Call("OnLoad", EventArgs.Empty);
            Grid(h).RaisePostBackEvent("Delete$0");
            Assert.Equal(0L, Convert.ToInt64(Scalar("select count(*) from wv_Award where SEQN = 4")));
            Assert.Equal(3L, Convert.ToInt64(Scalar("select count(*) from wv_Award")));
        }

        [Theory]
        [InlineData("AWARDS", false)]
        [InlineData("CERTS", true)]
        public void AddReachesTheDatabaseWhereTheGivenInsertCannotRun(string pagePart, bool simple)
        {
            // The insert (declare @seqn int; exec @seqn = pr_wv_Create...) is T-SQL that MariaDB cannot run.
            var h = Shown("100", pagePart: pagePart, simple: simple);
            var grid = Grid(h);
            grid.RaisePostBackEvent("InitInsert");
            Html(grid);
            string error = "";
            try { grid.RaisePostBackEvent("PerformInsert"); } catch (Exception e) { error = e.Message; }
            Assert.True(error.Contains("@seqn"), error);   // the T-SQL variable of "declare @seqn int"
            Assert.Equal(6, h.Control<SqlDataSource>("GridDS").InsertParameters.Count);
        }

        private static PartHarness<ConfigPage> Editor(CommonClass item)
        {
            var h = new PartHarness<ConfigPage>("100");
            h.Part.ContentItem = item;
            foreach (var name in new[] { "PagePart", "SectionTitle", "SimpleMode" })
                h.Control<SmartControl>("sc_" + name).BoundPropertyName = name;   // as the markup binds them
            return h;
        }

        [Fact]
        public void SettingsEditorListsGridAndSimplePartsAndStoresTheSettings()
        {
            var item = new CommonClass();
            var h = Editor(item);
            h.Control<SmartControl>("sc_PagePart").Text = "CERTS";
            var parts = h.Control<SmartControl>("sc_PagePart").Property.ValueList.Select(p => p.Value).ToList();
            Assert.True(parts.Contains("AWARDS"), "AWARDS");
            Assert.True(parts.Contains("CERTS"), "CERTS");
            Assert.False(parts.Contains("PROJECT"), "PROJECT");   // an Expanded part
            h.Control<SmartControl>("sc_SectionTitle").Text = "Certificates of {0}";
            h.Control<SmartControl>("sc_SimpleMode").Text = "True";
            h.Part.Commit();
            Assert.Equal(("CERTS", "Certificates of {0}", true), (item.PagePart, item.SectionTitle, item.SimpleMode));

            var again = Editor(item);
            Assert.Equal("CERTS", again.Control<SmartControl>("sc_PagePart").Text);
            Assert.Equal("True", again.Control<SmartControl>("sc_SimpleMode").Text);
            again.Call("OnLoad", EventArgs.Empty);
            Assert.True(again.Control<Label>("VersionDisplay").Text.Contains("wvSuite version"));
        }
    }
}
