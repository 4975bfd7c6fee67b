using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Asi.Web.UI.WebControls;
using IXREMEX.wvActivity;
using McGladrey.Library;
using Telerik.Web.UI;
using Xunit;

namespace wvSuite.Tests
{
    /// <summary>
    /// The "db" collection turns off parallel runs. Tests that read the newest SEQN or delete rows
    /// therefore never interleave with other database tests.
    /// </summary>
    [Collection("db")]
    public class ActivityTests
    {
        /// <summary>
        /// This is Form's ReturnURL with the page's ID=101 appended, since Form sets
        /// IncludeIdOnUrl, and with port 80 written out. Save, Delete and Cancel are expected to
        /// redirect here on success.
        /// </summary>
        private const string Back = "http://localhost:80/Activities.aspx?ID=101";

        /// <summary>A posted-back activity form for contact 101, behind the licence check.</summary>
        private static PartHarness<DisplayClass> Form(string signedIn, int seqn = 0, bool postBack = true)
        {
            // Writing the private _isLicensed field gets the part past its licence check without
            // running it. postBack defaults to true, so handlers see a postback.
            var h = new PartHarness<DisplayClass>(signedIn, "http://localhost/Part.aspx?ID=101", postBack).Set("_isLicensed", true);
            h.Part.ReturnURL = "http://localhost/Activities.aspx";
            h.Part.IncludeIdOnUrl = true;
            // SEQN in view state selects the Activity row the form works on. The default 0 stands
            // for an unsaved activity, which Delete refuses with "Activity has not been saved
            // yet."
            State(h)["SEQN"] = seqn;
            return h;
        }

        /// <summary>
        /// ViewState is protected on Control, so it is reached by reflection. Tests seed the same
        /// bag the part reads back on a postback.
        /// </summary>
        private static StateBag State(PartHarness<DisplayClass> h) =>
            (StateBag)typeof(Control).GetProperty("ViewState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(h.Part);

        /// <summary>
        /// What the type-list query (which MariaDB cannot run) leaves for these permitted types: the
        /// drop-down's items and the type|label dictionary of their Product_Type rows.
        /// </summary>
        private static void Offer(PartHarness<DisplayClass> h, params string[] types)
        {
            // The query selects the first 23 labels plus DESCRIPTION as row columns. Each key
            // pairs the type with a label; for type CALL and a label L it is "CALL|L". Rows[0]
            // throws if a type has no Product_Type row, so every offered type must exist in the
            // fixture data.
            var labels = (string[])typeof(DisplayClass).GetField("ActivityLabels", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var dict = new StringDictionary();
            var ddl = h.Control<DropDownList>("ddlActivityTypes");
            // The blank first item leaves no type selected until Choose is called, which
            // Save_WithoutTypeOrDate relies on for "Activity Type is required."
            ddl.Items.Add("");
            foreach (var type in types)
            {
                ddl.Items.Add(type);
                var row = MData.ReadQuery($"select {string.Join(", ", labels.Take(23))}, DESCRIPTION from dbo.Product_Type where PROD_TYPE = @t",
                    CommandType.Text, MData.NewSqlParameter("@t", SqlDbType.VarChar, 10, type)).Rows[0];
                for (int i = 0; i < labels.Length; i++) dict.Add(type + "|" + labels[i], row[i].ToString());
            }
            State(h)["ACTIVITYDICT"] = dict;
        }

        private static void Choose(PartHarness<DisplayClass> h, string type)
        {
            // Setting SelectedValue raises no event here, so the handler is called by hand. It
            // then shows the rows, lookups and button states for the chosen type.
            h.Control<DropDownList>("ddlActivityTypes").SelectedValue = type;
            h.Call("ActivityTypesSelectedIndexChanged", h.Part, EventArgs.Empty);
        }

        /// <summary>
        /// FirstOrDefault gives null once the row is gone, which is what the delete tests assert.
        /// </summary>
        private static DataRow Stored(int seqn) =>
            MData.ReadQuery("select * from dbo.Activity where SEQN = @s", CommandType.Text, MData.NewSqlParameter("@s", SqlDbType.Int, seqn))
                .Rows.Cast<DataRow>().FirstOrDefault();

        // Jobs 1 and 3 (new form, edit by pagekey) both pass through the type-list query first: its
        // table variable and dbo.fr_ListToRows are SQL Server only, so MariaDB refuses it. What comes
        // before it runs: the confirmations of Cancel and Delete are set, Delete starts disabled.
        [Fact]
        public void OpeningTheForm_StopsAtTheTypeListQuery()
        {
            var h = Form("100", postBack: false);
            Exception error = null;
            // The exception is kept so the test can check both that the query failed and that the
            // steps run before it took effect.
            try { h.Call("OnLoad", EventArgs.Empty); } catch (Exception e) { error = e; }
            Assert.IsAssignableFrom<DbException>(error);
            Assert.StartsWith("You have an error in your SQL syntax", error.Message);
            Assert.StartsWith("return confirm('Are you sure you want to delete", h.Control<Button>("btnDelete").Attributes["onclick"]);
            Assert.StartsWith("return confirm('All changes will be lost.", h.Control<Button>("btnCancel").Attributes["onclick"]);
            Assert.False(h.Control<Button>("btnDelete").Enabled);
        }

        [Fact]
        public void ChoosingAType_ShowsExactlyItsPromptedFields()
        {
            var h = Form("100");
            Offer(h, "CALL", "MEETING");
            Choose(h, "MEETING");
            // Every private TableRow field named tr_ is resolved to its control and kept if
            // visible. Names are sorted so the comparison does not depend on field order.
            var shown = typeof(DisplayClass).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.FieldType == typeof(TableRow) && f.Name.StartsWith("tr_") && h.Control<TableRow>(f.Name).Visible)
                .Select(f => f.Name).OrderBy(n => n);
            Assert.Equal(new[] { "tr_ActivityType", "tr_Description", "tr_EffDate", "tr_Note", "tr_Source", "tr_SubType", "tr_Tickler", "tr_TransactionDate", "tr_UF4" }, shown);
            Assert.Equal("Meeting type", h.Control<Label>("lbl_subType").Text);
            // a prompt with a lookup gets its codes; "Assigned to" on the source lists the users
            Assert.Equal(new[] { "", "BOARD", "COMMITTEE" }, h.Control<DropDownList>("dd_subType").Items.Cast<ListItem>().Select(i => i.Value));
            Assert.False(h.Control<TextBox>("txt_subType").Visible);
            Assert.Equal(new[] { "100", "101", "102" }, h.Control<DropDownList>("dd_source").Items.Cast<ListItem>().Select(i => i.Value));
            Assert.True(h.Control<TextBox>("txt_description").Visible);
            // Signed in as user 100, both buttons end up enabled for MEETING. The next test shows
            // user 101 without Delete.
            Assert.True(h.Control<Button>("btnSave").Enabled && h.Control<Button>("btnDelete").Enabled);
        }

        [Fact]
        public void TypeAccess_FollowsKeywordsAndModuleLevel()
        {
            // User 101 sees different controls and rights than user 100 for the same offered
            // types. This is driven by the type's prompts, the user's keywords and the module
            // level.
            var h = Form("101");
            Offer(h, "CALL", "MEETING");
            Choose(h, "CALL");
            // no lookup for "Caller": a text box; Bob may save but his module level does not allow delete
            Assert.True(h.Control<TextBox>("txt_source").Visible);
            Assert.False(h.Control<DropDownList>("dd_source").Visible);
            Assert.True(h.Control<DropDownList>("dd_action").Visible);
            Assert.True(h.Control<Button>("btnSave").Enabled);
            Assert.False(h.Control<Button>("btnDelete").Enabled);
            // MEETING needs the STAFF keyword
            Choose(h, "MEETING");
            Assert.Equal("You are not permitted to edit this type of Activity.", h.Control<Label>("lblMessage").Text);
            Assert.False(h.Control<Button>("btnSave").Enabled);
        }

        [Fact]
        public void Activity_IsCreatedEditedAndDeletedThroughTheHandlers()
        {
            var h = Form("100");
            Offer(h, "MEETING");
            Choose(h, "MEETING");
            h.Control<RadDatePicker>("dtp_transactionDate").SelectedDate = new DateTime(2024, 5, 1);
            h.Control<TextBox>("txt_description").Text = "Board review";
            h.Control<DropDownList>("dd_subType").SelectedValue = "BOARD";
            h.Control<DropDownList>("dd_source").SelectedValue = "102";
            h.Control<RadNumericTextBox>("num_uf4").Value = 7;
            // The new row's SEQN is only known after the insert, so it is read back below as the
            // highest SEQN for this contact and type. The db collection keeps other tests from
            // inserting in between.
            h.Click("SaveClick");
            Assert.Equal(Back, h.RedirectLocation);
            int seqn = Convert.ToInt32(MData.ExecuteScalar("select max(SEQN) from dbo.Activity where ID = '101' and ACTIVITY_TYPE = 'MEETING'", CommandType.Text));
            Assert.Equal($"Activity {seqn} successfully inserted.", h.Control<Label>("lblMessage").Text);
            var row = Stored(seqn);
            // UF_4 comes back from the database as a decimal, hence 7m for the 7 typed into the
            // number box.
            Assert.Equal(new object[] { "Board review", "BOARD", "102", 7m, new DateTime(2024, 5, 1) },
                new[] { row["DESCRIPTION"], row["PRODUCT_CODE"], row["SOURCE_CODE"], row["UF_4"], row["TRANSACTION_DATE"] });

            // Each harness starts with empty controls, so the edit form is offered and given its
            // type again before the fields are changed. The SEQN in view state makes Save update
            // instead of insert.
            var edit = Form("100", seqn);
            Offer(edit, "MEETING");
            Choose(edit, "MEETING");
            edit.Control<RadDatePicker>("dtp_transactionDate").SelectedDate = new DateTime(2024, 5, 2);
            edit.Control<TextBox>("txt_description").Text = "Board review (revised)";
            edit.Click("SaveClick");
            Assert.Equal("Activity successfully updated", edit.Control<Label>("lblMessage").Text);
            Assert.Equal(Back, edit.RedirectLocation);
            Assert.Equal("Board review (revised)", Stored(seqn)["DESCRIPTION"]);
            // The update keeps the row on contact 101; the ID column is not rewritten from the
            // form.
            Assert.Equal("101", Stored(seqn)["ID"]);

            // Delete needs only the SEQN and the signed-in user, so no type is offered or chosen.
            var delete = Form("100", seqn);
            delete.Click("DeleteClick");
            Assert.Equal(Back, delete.RedirectLocation);
            Assert.Null(Stored(seqn));
        }

        [Fact]
        public void ActivityOfAnotherContact_IsNeitherUpdatedNorDeleted()
        {
            // Carol's activity, opened by key on Bob's page
            int seqn = Convert.ToInt32(MData.ExecuteScalar(
                "insert into dbo.Activity (ID, ACTIVITY_TYPE, TRANSACTION_DATE, DESCRIPTION) values ('102', 'MEETING', '2024-01-02', 'Carol''s meeting'); select last_insert_id();",
                CommandType.Text));
            // The row belongs to contact 102 but is opened by SEQN on contact 101's page. The
            // finally block removes it whether the assertions pass or not.
            try
            {
                var edit = Form("100", seqn);
                Offer(edit, "MEETING");
                Choose(edit, "MEETING");
                edit.Control<RadDatePicker>("dtp_transactionDate").SelectedDate = new DateTime(2024, 5, 2);
                edit.Control<TextBox>("txt_description").Text = "Overwritten";
                edit.Click("SaveClick");
                // No redirect means Save stopped before reaching the return URL.
                Assert.Null(edit.RedirectLocation);
                Assert.Equal("Activity not found for this contact.", edit.Control<Label>("lblMessage").Text);
                Assert.Equal("Carol's meeting", Stored(seqn)["DESCRIPTION"]);

                // Delete gives no message worth checking here; the row still existing is the proof
                // it was refused.
                Form("100", seqn).Click("DeleteClick");
                Assert.NotNull(Stored(seqn));
            }
            finally
            {
                MData.ExecuteNonQuery("delete from dbo.Activity where SEQN = @s", CommandType.Text, MData.NewSqlParameter("@s", SqlDbType.Int, seqn));
            }
        }

        [Fact]
        public void Delete_BelowTheModuleLevelOfTheDeleteButton_IsRefused()
        {
            // Bob's own activity; his module level does not enable Delete
            int seqn = Convert.ToInt32(MData.ExecuteScalar("select SEQN from dbo.Activity where ID = '101' and ACTIVITY_TYPE = 'CALL'", CommandType.Text));
            // ExecuteScalar takes the first CALL row of contact 101 from the fixture data. User
            // 101 owns it, so only the module level can block the delete.
            var h = Form("101", seqn);
            h.Click("DeleteClick");
            Assert.Null(h.RedirectLocation);
            Assert.Equal("You are not permitted to delete this Activity.", h.Control<Label>("lblMessage").Text);
            Assert.NotNull(Stored(seqn));
        }

        [Fact]
        public void Save_RefusedByTheActivity_IsNotReportedAsInserted()
        {
            // signed out (the session ended) on a page without ID: the activity has no contact
            var h = new PartHarness<DisplayClass>(null, "http://localhost/Part.aspx", true).Set("_isLicensed", true);
            h.Part.ReturnURL = "http://localhost/Activities.aspx";
            // Form is bypassed here, so SEQN 0 is set by hand to make Save attempt an insert.
            State(h)["SEQN"] = 0;
            Offer(h, "CALL");
            Choose(h, "CALL");
            h.Control<RadDatePicker>("dtp_transactionDate").SelectedDate = new DateTime(2024, 5, 1);
            h.Click("SaveClick");
            Assert.Null(h.RedirectLocation);
            // The insert failed, and the message must say so rather than report success.
            Assert.Equal("Error inserting Activity. See logs for details.", h.Control<Label>("lblMessage").Text);
        }

        [Fact]
        public void Save_WithoutTypeOrDate_IsRefused()
        {
            var h = Form("100");
            Offer(h, "CALL");
            h.Click("SaveClick");
            // Each failed check appends its own message and a line break, type before date. After
            // a type is chosen, only the date message is left.
            Assert.Equal("Activity Type is required.<br />Date is required.<br />", h.Control<Label>("lblMessage").Text);
            Choose(h, "CALL");
            h.Click("SaveClick");
            Assert.Equal("Date is required.<br />", h.Control<Label>("lblMessage").Text);
            Assert.Null(h.RedirectLocation);
        }

        [Fact]
        public void Delete_OfAnUnsavedActivity_IsRefused()
        {
            var h = Form("100");
            h.Click("DeleteClick");
            // The default SEQN 0 from Form counts as never saved.
            Assert.Equal("Activity has not been saved yet.", h.Control<Label>("lblMessage").Text);
            Assert.Null(h.RedirectLocation);
        }

        [Fact]
        public void Cancel_ReturnsToTheReturnUrl()
        {
            var h = Form("100");
            h.Click("CancelClick");
            Assert.Equal(Back, h.RedirectLocation);
        }

        [Fact]
        public void SettingsEditor_SavesAndShowsAgain()
        {
            // The editor edits the given CommonClass item. Commit writes the controls back into
            // its properties, and a fresh Editor shows the saved values again.
            var item = new CommonClass { ReturnURL = "~/Old.aspx" };
            var h = Editor(item);
            Assert.Equal("~/Old.aspx", h.Control<SmartControl>("sc_ReturnUrl").Text);
            h.Control<SmartControl>("sc_ReturnUrl").Text = "~/Activities.aspx";
            h.Control<SmartControl>("sc_IncludeIdOnUrl").Text = "True";
            Assert.True(h.Part.Commit().IsSuccessful);
            Assert.Equal("~/Activities.aspx", item.ReturnURL);
            Assert.True(item.IncludeIdOnUrl);
            Assert.Equal("True", Editor(item).Control<SmartControl>("sc_IncludeIdOnUrl").Text);
        }

        /// <summary>
        /// Each SmartControl must know which item property it edits before OnLoad loads values.
        /// OnLoad is called directly because the harness does not run the page life cycle.
        /// </summary>
        private static PartHarness<ConfigClass> Editor(CommonClass item)
        {
            var h = new PartHarness<ConfigClass>("100");
            h.Control<SmartControl>("sc_ReturnUrl").BoundPropertyName = "ReturnURL";
            h.Control<SmartControl>("sc_IncludeIdOnUrl").BoundPropertyName = "IncludeIdOnUrl";
            h.Part.ContentItem = item;
            h.Call("OnLoad", EventArgs.Empty);
            // The editor also fills its version label on load, checked here for every editor
            // opened.
            Assert.StartsWith("wvSuite version", h.Control<Label>("VersionDisplay").Text);
            return h;
        }
    }
}
