/*
 * Drives the wvRelationship display and settings editor through PartHarness against the shared
 * database's dbo.Relationship rows. Open reproduces the host's start-up: it adds an initialised
 * server form, sets the part's settings, runs OnInit (whose licence check refuses), forces
 * _isLicensed, then runs InitializeFormAndQueries and OnLoad. Rows a test needs are inserted with
 * NewRow or inline SQL and removed in finally through Remove, while rows a save creates are found
 * and deleted by Saved. Tests then call event handlers by name and check controls, redirects and
 * stored rows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Web.UI.WebControls;
using Asi.Web.UI.WebControls;
using IXREMEX.wvRelationship;
using McGladrey.Library;
using Xunit;

namespace wvSuite.Tests
{
    [Collection("db")]
    public class RelationshipTests
    {
        private const string Url = "http://localhost/Part.aspx?ID=101";

        /// <summary>The display as the host runs it: OnInit's licence checks refuse, the test sets
        /// _isLicensed, then the rest of OnInit (InitializeFormAndQueries) and OnLoad run.</summary>
        private static PartHarness<DisplayPage> Open(string url = Url, bool oneSided = false, string folder = "$/wvRelationship/Find Contact")
        {
            // User 100 is signed in. The URL's ID names the selected contact and its pagekey the
            // opened row.
            var h = new PartHarness<DisplayPage>("100", url);
            // the host's page has a server form, which Focus() needs
            var form = new System.Web.UI.HtmlControls.HtmlForm();
            h.Page.Controls.Add(form);
            // Control.OnInit is protected, so it is invoked through reflection. Reflection
            // dispatches virtually, so HtmlForm's override runs and the page learns of its form.
            typeof(System.Web.UI.Control).GetMethod("OnInit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(form, new object[] { EventArgs.Empty });
            h.Part.IQAFolder = folder;
            h.Part.ReturnURL = "/Default.aspx";
            h.Part.IncludeIdOnUrl = true;
            h.Part.AllowOneSided = oneSided;
            h.Call("OnInit", EventArgs.Empty);
            // Confirms the refused licence check ran before it is bypassed.
            Assert.True(h.Control<Label>("lblLicenseError").Visible);
            // Set returns the harness, so the rest of initialisation can be chained onto it.
            h.Set("_isLicensed", true).Call("InitializeFormAndQueries");
            h.Call("OnLoad", EventArgs.Empty);
            return h;
        }

        /// <summary>
        /// Returns the row with that SEQN, or null if there is none. SingleOrDefault throws if more
        /// than one row matches.
        /// </summary>
        private static DataRow Row(object seqn) =>
            MData.ReadQuery("select * from dbo.Relationship where SEQN = @k", CommandType.Text,
                MData.NewSqlParameter("@k", SqlDbType.Int, seqn)).Rows.Cast<DataRow>().SingleOrDefault();

        /// <summary>
        /// Stores contact 102 as MENTOR of 101, with 101 as MENTEE, and returns the new SEQN.
        /// Callers remove it in finally.
        /// </summary>
        private static int NewRow() => Convert.ToInt32(MData.ExecuteScalar(
            "insert into dbo.Relationship (ID, TARGET_ID, RELATION_TYPE, TARGET_RELATION_TYPE) values ('102', '101', 'MENTOR', 'MENTEE'); select last_insert_id();",
            CommandType.Text));

        private static void Remove(object seqn) =>
            MData.ExecuteNonQuery("delete from dbo.Relationship where SEQN = @k", CommandType.Text, MData.NewSqlParameter("@k", SqlDbType.Int, seqn));

        /// <summary>The one row a test saved, removed from the table.</summary>
        private static DataRow Saved(string condition)
        {
            // Every matching row is deleted before Single checks that there was exactly one, so
            // even a failing test leaves the table clean.
            var rows = MData.ReadQuery("select * from dbo.Relationship where " + condition).Rows.Cast<DataRow>().ToList();
            rows.ForEach(r => Remove(r["SEQN"]));
            return rows.Single();
        }

        /// <summary>
        /// Selects a list entry by value, as a posted-back choice would.
        /// </summary>
        private static void Choose(ListControl list, string value) => MWeb.SetComboToValue(list, value);

        [Fact]
        public void OpensNewRelationshipWithTypesLookupsAndQueries()
        {
            var h = Open();
            // A new form lists the five relationship types and the same five as reciprocals. The
            // title list starts with a blank, status defaults to A, and the folder's two queries
            // appear as search types. No target is set yet.
            Assert.Equal(new[] { "EMPLOYEE", "EMPLOYER", "MENTEE", "MENTOR", "SPOUSE" },
                h.Control<DropDownList>("ddlRelationships").Items.Cast<ListItem>().Select(i => i.Value));
            Assert.Equal(5, h.Control<DropDownList>("ddlReciprocal").Items.Count);
            Assert.Equal(new[] { "", "DIR", "MGR" }, h.Control<DropDownList>("ddlRelTitle").Items.Cast<ListItem>().Select(i => i.Value));
            Assert.Equal("Sales", h.Control<DropDownList>("ddlFunctionalTitle").Items[2].Text);
            Assert.Equal("A", h.Control<DropDownList>("ddlStatus").SelectedValue);
            Assert.Equal(3, h.Control<DropDownList>("ddlGroupCode").Items.Count);
            Assert.Equal(new[] { "By Company", "By Last Name" },
                h.Control<Telerik.Web.UI.RadComboBox>("ddlSearchTypes").Items.Select(i => i.Text));
            Assert.Equal("", h.Control<HiddenField>("txtTargetId").Value);
        }

        [Fact]
        public void OpensExistingRelationshipFromTheSelectedContactsSide()
        {
            // row 2 is Carol (102) mentor of Bob (101); opened for Bob it shows Bob as mentee of Carol
            var h = Open(Url + "&pagekey=2");
            // Row 2 stores 102 as ID. Opened for 101, the sides are swapped: 102 becomes the
            // target, and the two types are read reversed.
            Assert.Equal("102", h.Control<HiddenField>("txtTargetId").Value);
            Assert.Equal("Other (Carol)", h.Control<Label>("txtTargetIdName").Text);
            Assert.Equal("MENTEE", h.Control<DropDownList>("ddlRelationships").SelectedValue);
            Assert.Equal("MENTOR", h.Control<DropDownList>("ddlReciprocal").SelectedValue);
            // A mentee type hides the title row but shows the thru-date row with its stored date.
            // A missing last-update date shows "(none)", and the updater comes from the row.
            Assert.False(h.Control<TableRow>("rowRelTitle").Visible);
            Assert.True(h.Control<TableRow>("rowThruDate").Visible);
            Assert.Equal(new DateTime(2023, 5, 1), h.Control<Telerik.Web.UI.RadDatePicker>("txtThruDate").SelectedDate);
            Assert.Equal("(none)", h.Control<Label>("txtLastUpdated").Text);
            Assert.Equal("alice", h.Control<Label>("txtBy").Text);
        }

        [Fact]
        public void OneSidedRelationshipShowsTheTypedNameOnlyWhenAllowed()
        {
            // Row 3 has only a typed name. With AllowOneSided, the name row shows together with
            // the stored status I. Without it, the row is hidden and the name box is left empty.
            var h = Open(Url + "&pagekey=3", oneSided: true);
            Assert.True(h.Control<TableRow>("rowContactName").Visible);
            Assert.Equal("Dan Outside", h.Control<TextBox>("txtContactName").Text);
            Assert.Equal("I", h.Control<DropDownList>("ddlStatus").SelectedValue);

            h = Open(Url + "&pagekey=3");
            Assert.False(h.Control<TableRow>("rowContactName").Visible);
            Assert.Equal("", h.Control<TextBox>("txtContactName").Text);
        }

        [Fact]
        public void TypeChangeSetsReciprocalAndShowsTitleAndDateRows()
        {
            var h = Open();
            var types = h.Control<DropDownList>("ddlRelationships");
            Choose(types, "EMPLOYER");
            // No postback raises the event, so the handler is called directly after each choice.
            h.Call("RelationshipsSelectedIndexChanged", types, EventArgs.Empty);
            // EMPLOYER sets the reciprocal to EMPLOYEE and shows the functional-title and
            // from-date rows. SPOUSE is its own reciprocal and hides the title and date rows.
            Assert.Equal("EMPLOYEE", h.Control<DropDownList>("ddlReciprocal").SelectedValue);
            Assert.True(h.Control<TableRow>("rowFunctionalTitle").Visible);
            Assert.True(h.Control<TableRow>("rowFromDate").Visible);

            Choose(types, "SPOUSE");
            h.Call("RelationshipsSelectedIndexChanged", types, EventArgs.Empty);
            Assert.Equal("SPOUSE", h.Control<DropDownList>("ddlReciprocal").SelectedValue);
            Assert.False(h.Control<TableRow>("rowRelTitle").Visible);
            Assert.False(h.Control<TableRow>("rowFromDate").Visible);
        }

        [Fact]
        public void FindsTargetContactThroughTheChosenQuery()
        {
            var h = Open();
            h.Click("IdLookupClick");
            Assert.True(h.Control<Panel>("pnlLookup").Visible);
            // Opening the lookup shows its panel and disables the form until OK or Cancel.
            Assert.False(h.Control<Panel>("wvRelForm").Enabled);

            var searches = h.Control<Telerik.Web.UI.RadComboBox>("ddlSearchTypes");
            // Index 1 is the second query. After RefreshForm its parameter sheet row shows and the
            // first one is hidden.
            searches.SelectedIndex = 1; // By Last Name
            h.Call("SearchTypesSelectedIndexChanged", searches, EventArgs.Empty);
            h.Call("RefreshForm");
            Assert.True(h.Part.FindControl("SheetRow1").Visible);
            Assert.False(h.Part.FindControl("SheetRow0").Visible);

            var sheet = (ParameterSheet2)h.Part.FindControl("Sheet1");
            sheet.Parameters[0].Value = "Oth";
            // Setting the sheet's first parameter and raising its changed event runs the query.
            // "Oth" matches only contact 102, listed as "ID - name".
            h.Call("SheetParametersChanged", sheet, new ParameterSheetChangedEventArgs(sheet.Query));
            var results = h.Control<ListBox>("lbSearchResults");
            Assert.Equal("102", results.Items.Cast<ListItem>().Single().Value);
            Assert.StartsWith("102 - Other (Carol)", results.Items[0].Text);

            results.SelectedIndex = 0;
            // OK copies the selected result into the target ID and name, closes the panel and
            // re-enables the form.
            h.Click("PopOkClick");
            Assert.Equal("102", h.Control<HiddenField>("txtTargetId").Value);
            Assert.Equal("Other (Carol)", h.Control<Label>("txtTargetIdName").Text);
            Assert.False(h.Control<Panel>("pnlLookup").Visible);
            Assert.True(h.Control<Panel>("wvRelForm").Enabled);
        }

        [Fact]
        public void FolderSettingWrittenAsAPathGetsTheParameterSheetsOfTheListedQueries()
        {
            // A folder written without the leading $/ and with a trailing slash still finds both
            // queries, and each query gets a sheet holding its own parameters.
            var h = Open(folder: "wvRelationship/Find Contact/");
            Assert.Equal(new[] { "By Company", "By Last Name" },
                h.Control<Telerik.Web.UI.RadComboBox>("ddlSearchTypes").Items.Select(i => i.Text));
            Assert.Equal("Company", ((ParameterSheet2)h.Part.FindControl("Sheet0")).Parameters[0].Name);
            Assert.NotNull(h.Part.FindControl("Sheet1"));
        }

        [Fact]
        public void CancelClosesTheLookupPanel()
        {
            var h = Open();
            h.Click("IdLookupClick");
            // Cancel closes the lookup and re-enables the form without setting a target.
            h.Click("PopCancelClick");
            Assert.False(h.Control<Panel>("pnlLookup").Visible);
            Assert.True(h.Control<Panel>("wvRelForm").Enabled);
            Assert.Equal("", h.Control<HiddenField>("txtTargetId").Value);
        }

        [Fact]
        public void SavesNewRelationshipAndGoesBack()
        {
            var h = Open();
            h.Control<HiddenField>("txtTargetId").Value = "102";
            Choose(h.Control<DropDownList>("ddlRelationships"), "SPOUSE");
            Choose(h.Control<DropDownList>("ddlReciprocal"), "SPOUSE");
            Choose(h.Control<DropDownList>("ddlGroupCode"), "STAFF");
            h.Control<TextBox>("txtNote").Text = "Married";
            // The save must redirect back with the contact's ID before the stored row is checked.
            h.Click("SaveClick");
            Assert.EndsWith("/Default.aspx?ID=101", h.RedirectLocation);
            var row = Saved("NOTE = 'Married'");
            // The ID comes from the URL's contact, and status defaults to A. UPDATED_BY holds the
            // login recorded for user 100, and an unchosen title is stored as an empty string
            // rather than null.
            Assert.Equal(new object[] { "101", "102", "SPOUSE", "A", "alice", "STAFF", "" },
                new[] { row["ID"], row["TARGET_ID"], row["RELATION_TYPE"], row["STATUS"], row["UPDATED_BY"], row["GROUP_CODE"], row["TITLE"] });
        }

        [Fact]
        public void SaveUpdatesTheOpenedRowFromTheSelectedSide()
        {
            // The row is stored from 102's side. Saving it from 101 must rewrite it from 101's
            // side rather than insert a new one.
            int key = NewRow();
            try
            {
                var h = Open(Url + "&pagekey=" + key);
                h.Control<Telerik.Web.UI.RadDatePicker>("txtFromDate").SelectedDate = new DateTime(2024, 2, 3);
                h.Click("SaveClick");
                Assert.NotNull(h.RedirectLocation);
                var row = Row(key);
                // After the save, 101 is the ID, the types are swapped to MENTEE/MENTOR, the
                // picked from-date is stored as EFFECTIVE_DATE, and unset title, functional title
                // and group are stored as empty strings.
                Assert.Equal(new object[] { "101", "102", "MENTEE", "MENTOR", new DateTime(2024, 2, 3), "", "", "" },
                    new[] { row["ID"], row["TARGET_ID"], row["RELATION_TYPE"], row["TARGET_RELATION_TYPE"], row["EFFECTIVE_DATE"],
                            row["TITLE"], row["FUNCTIONAL_TITLE"], row["GROUP_CODE"] });
            }
            finally { Remove(key); }
        }

        [Fact]
        public void SaveShowsTheErrorCodeAndStays()
        {
            var h = Open(Url + "&pagekey=9999"); // no such row: the procedure answers -1
            h.Control<HiddenField>("txtTargetId").Value = "102";
            h.Click("SaveClick");
            // The procedure's -1 appears in the message, the page stays, and no row appears under
            // key 9999.
            Assert.Null(h.RedirectLocation);
            Assert.Equal("Error -1 saving Relationship.", h.Control<Label>("lblMessage").Text);
            Assert.Null(Row(9999));
        }

        [Fact]
        public void RelationshipOfOtherContactsIsNeitherShownNorSavedOver()
        {
            // Carol works for Acme: Bob is neither side of it
            int key = Convert.ToInt32(MData.ExecuteScalar(
                "insert into dbo.Relationship (ID, TARGET_ID, RELATION_TYPE, TARGET_RELATION_TYPE) values ('102', '200', 'EMPLOYEE', 'EMPLOYER'); select last_insert_id();",
                CommandType.Text));
            try
            {
                // A row between 102 and 200 is not loaded for contact 101, so the target is empty.
                var h = Open(Url + "&pagekey=" + key);
                Assert.Equal("", h.Control<HiddenField>("txtTargetId").Value);
                h.Control<HiddenField>("txtTargetId").Value = "102";
                Choose(h.Control<DropDownList>("ddlRelationships"), "SPOUSE");
                Choose(h.Control<DropDownList>("ddlReciprocal"), "SPOUSE");
                h.Click("SaveClick");
                Assert.Null(h.RedirectLocation);
                // The save is refused with this message, and the stored row keeps its original
                // parties and type.
                Assert.Equal("Relationship not saved.  It is not a relationship of this contact.", h.Control<Label>("lblMessage").Text);
                var row = Row(key);
                Assert.Equal(new object[] { "102", "200", "EMPLOYEE" }, new[] { row["ID"], row["TARGET_ID"], row["RELATION_TYPE"] });
            }
            finally { Remove(key); }
        }

        [Fact]
        public void SaveRequiresTargetIdUnlessOneSidedGivesAName()
        {
            var h = Open();
            h.Control<TextBox>("txtContactName").Text = "Eve Outside";
            h.Click("SaveClick");
            Assert.Null(h.RedirectLocation);
            // Without AllowOneSided, a typed name does not stand in for the target ID.
            Assert.Equal("Target ID is required.<br />", h.Control<Label>("lblMessage").Text);

            h = Open(oneSided: true);
            h.Click("SaveClick");
            // With AllowOneSided, either value is enough; supplying a name then saves and returns.
            Assert.Equal("Either Target ID or Contact Name is required.<br />", h.Control<Label>("lblMessage").Text);

            h.Control<TextBox>("txtContactName").Text = "Eve Outside";
            h.Click("SaveClick");
            Assert.NotNull(h.RedirectLocation);
            var row = Saved("TARGET_NAME = 'Eve Outside'");
            // A name-only save stores an empty TARGET_ID.
            Assert.Equal("", row["TARGET_ID"]);
        }

        [Fact]
        public void DeleteRunsGivenSqlThatMariaDbRefuses()
        {
            // "delete dbo.Relationship where ..." has no FROM: SQL Server takes it, MariaDB does not.
            int key = NewRow();
            try
            {
                var h = Open(Url + "&pagekey=" + key);
                Exception ex = null;
                try { h.Click("DeleteClick"); } catch (Exception e) { ex = e; }
                // If no exception is thrown, ex is null, so the condition is null and Assert.True
                // fails. The test expects a syntax error, no redirect, and the row still present.
                Assert.True(ex?.Message.Contains("SQL syntax"), ex?.ToString());
                Assert.Null(h.RedirectLocation);
                Assert.NotNull(Row(key));
            }
            finally { Remove(key); }
        }

        [Fact]
        public void DeleteWithoutOpenedRowSaysNotDeleted()
        {
            var h = Open();
            h.Click("DeleteClick");
            // Without a pagekey there is no opened row, so delete refuses with this message and
            // stays.
            Assert.Equal("Relationship not deleted.  Your session may have ended.", h.Control<Label>("lblMessage").Text);
            Assert.Null(h.RedirectLocation);
        }

        [Fact]
        public void CancelGoesBack()
        {
            var h = Open(Url + "&pagekey=1");
            h.Click("CancelClick");
            // Cancel returns with the contact's ID and leaves row 1 as stored.
            Assert.EndsWith("/Default.aspx?ID=101", h.RedirectLocation);
            Assert.Equal("EMPLOYEE", Row(1)["RELATION_TYPE"]);
        }

        [Fact]
        public void SettingsEditorSavesAndShowsSettingsAgain()
        {
            // Each SmartControl is bound to its CommonClass property, with the ReturnUrl control
            // bound to ReturnURL. The content item is set before OnInit and OnLoad, which fill the
            // controls from it.
            PartHarness<ConfigPage> Editor(CommonClass item)
            {
                var e = new PartHarness<ConfigPage>("100");
                foreach (var f in new[] { "AllowOneSided", "IQAFolder", "ReturnUrl", "IncludeIdOnUrl" })
                    e.Control<SmartControl>("sc_" + f).BoundPropertyName = f == "ReturnUrl" ? "ReturnURL" : f;
                e.Part.ContentItem = item;
                e.Call("OnInit", EventArgs.Empty);
                e.Call("OnLoad", EventArgs.Empty);
                return e;
            }
            var h = Editor(new CommonClass());
            Assert.NotEmpty(h.Control<Label>("VersionDisplay").Text);
            // The boolean setting is rendered with a CheckBox as the control's second child.
            Assert.IsType<CheckBox>(h.Control<SmartControl>("sc_AllowOneSided").Controls[1]);
            h.Control<SmartControl>("sc_AllowOneSided").Text = "True";
            h.Control<SmartControl>("sc_IQAFolder").Text = "$/wvRelationship/Find Contact";
            h.Control<SmartControl>("sc_ReturnUrl").Text = "~/Contacts.aspx";
            h.Control<SmartControl>("sc_IncludeIdOnUrl").Text = "True";
            // Commit must succeed with the four values typed into the controls.
            Assert.True(h.Part.Commit().IsSuccessful);

            // The committed item is round-tripped through DataContractSerializer, and a fresh
            // editor built from the copy must show the same four values.
            var ser = new DataContractSerializer(typeof(CommonClass));
            var ms = new MemoryStream();
            ser.WriteObject(ms, h.Part.ContentItem);
            ms.Position = 0;
            var again = Editor((CommonClass)ser.ReadObject(ms));
            Assert.Equal(new[] { "True", "$/wvRelationship/Find Contact", "~/Contacts.aspx", "True" },
                new[] { "AllowOneSided", "IQAFolder", "ReturnUrl", "IncludeIdOnUrl" }.Select(f => again.Control<SmartControl>("sc_" + f).Text));
        }
    }
}
