using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Asi.Web.UI.WebControls;
using IXREMEX.wvMultiInstance_Expanded;
using IXREMEX.wvSuite.Models;
using McGladrey.Library;
using Telerik.Web.UI;
using Xunit;

namespace wvSuite.Tests
{
    /// <summary>
    /// Page part PROJECT (stubs/db/16_expanded_data.sql): Bob's record 1 of page key 3. The part's
    /// select and save batches begin with T-SQL declare, which MariaDB refuses, so the tests hand the
    /// form the record row the select would return, and read the save batch the part builds.
    /// </summary>
    [Collection("db")]
    public class ExpandedTests
    {
        /// <summary>
        /// ID names the contact and pagekey the record; both reappear in the upload folder 101/3
        /// and the activity's PAY_METHOD "PROJECT.3".
        /// </summary>
        private const string Url = "http://localhost/Part.aspx?ID=101&pagekey=3";

        private static PartHarness<DisplayPage> Form(string user, bool logging = false)
        {
            // Writing _isLicensed skips the licence check. The user string picks the role: 100
            // edits every field, while 101 has restricted ones.
            var h = new PartHarness<DisplayPage>(user, Url).Set("_isLicensed", true);
            h.Part.PagePart = "PROJECT";
            h.Part.EnableLogging = logging;
            var p = h.Part;
            // The private _partConfig is filled from the part's own EmptyMsg settings before the
            // form is built.
            h.Set("_partConfig", new PartConfigurations
            {
                EmptyMessageFreeForm = p.EmptyMsgFreeform, EmptyMessageLookupSingle = p.EmptyMsgLookupSingle,
                EmptyMessageLookupMulti = p.EmptyMsgLookupMulti, EmptyMessageLookupId = p.EmptyMsgLookupId,
                EmptyMessageDate = p.EmptyMsgDate, EmptyMessageUpload = p.EmptyMsgUpload
            });
            // SEQN 1 is the record that the part's own select would have returned for page key 3.
            var row = MData.ReadQuery("select * from wv_Project where SEQN = 1");
            // the display's calculation refresh is T-SQL (declare, begin try): it fails after noting the table
            bool refused = false;
            try { h.Call("GenerateQueries", Config(), "101"); } catch (Exception) { refused = true; }
            // The assertion makes sure the query still fails, so the form below is built only from
            // the handed-in row.
            Assert.True(refused);
            h.Call("GenerateForm", Config(), row.Rows[0], true);
            return h;
        }

        /// <summary>
        /// The PROJECT configuration is fetched from ConfigurationCache on each call, both for
        /// building the form and for building the save command.
        /// </summary>
        private static PageConfig Config() => ConfigurationCache.GetPagePartConfig("PROJECT");

        private static T Find<T>(PartHarness<DisplayPage> h, string id) where T : Control => (T)h.Part.FindControl(id);

        /// <summary>
        /// The command is returned, not executed, because its batch starts with T-SQL MariaDB would
        /// refuse.
        /// </summary>
        private static SqlCommand Save(PartHarness<DisplayPage> h) => (SqlCommand)h.Call("BuildUpdateQuery", "101", Config());

        /// <summary>
        /// The fragment is passed as the failure message, so a failed check names the text that was
        /// missing.
        /// </summary>
        private static void Has(string text, string part) => Assert.True(text.Contains(part), part);

        private static object Param(SqlCommand cmd, string name) => cmd.Parameters[name].Value;

        [Fact]
        public void ShowsConfiguredFormWithValuesByRole()
        {
            var h = Form("101");
            Assert.Equal("River survey", Find<TextBox>(h, "TITLE").Text);
            Assert.Equal(1500.5, Find<RadNumericTextBox>(h, "BUDGET").Value);
            Assert.Equal(new DateTime(2026, 3, 1), Find<RadDatePicker>(h, "START_DATE").SelectedDate);
            Assert.Equal("RES", Find<DropDownList>(h, "CATEGORY").SelectedValue);
            // TAGS is a multi-select list; only its selected items are compared.
            Assert.Equal(new[] { "A", "C" }, Find<ListBox>(h, "TAGS").Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value));
            // The lookup's display label shows the looked-up text for the stored contact ID.
            Assert.Equal("Other (Carol)", Find<Label>(h, "CONTACT_ID_wvSuiteDisplay").Text);
            Assert.IsType<RadAsyncUpload>(h.Part.FindControl("DOCUMENT"));
            // Bob may view APPROVED only and not see INTERNAL_NOTE; a calculation is never editable
            Assert.False(Find<CheckBox>(h, "APPROVED").Enabled);
            Assert.Null(h.Part.FindControl("INTERNAL_NOTE"));
            Assert.IsType<Label>(h.Part.FindControl("DAYS_OPEN"));
            var html = Texts(h.Control<Panel>("wvFormWrapper"));
            Has(html, "Project title");
            Has(html, "About the project");
            Has(html, "The working title");
            Has(html, "wvColumn wvColumn3");
            // The save row must appear exactly once in the whole rendered tree.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(html, "wvSaveRow"));
            // Validators are found by prefix and field name: rfv_ for a required field, rv_ for a
            // range.
            Assert.NotNull(h.Part.FindControl("rfv_TITLE"));
            Assert.NotNull(h.Part.FindControl("rv_STAFF_COUNT"));
        }

        /// <summary>The texts, tooltips and classes of a control tree, as the page would show them.</summary>
        private static string Texts(Control c)
        {
            // The walk is depth-first and puts a '|' after each piece. For example, a Label with
            // CssClass "x" and no tooltip adds "x||", and a literal "Hi" adds "Hi|".
            var sb = new System.Text.StringBuilder();
            if (c is LiteralControl l) sb.Append(l.Text).Append('|');
            if (c is WebControl w) sb.Append(w.CssClass).Append('|').Append(w.ToolTip).Append('|');
            foreach (Control child in c.Controls) sb.Append(Texts(child));
            return sb.ToString();
        }

        [Fact]
        public void AdministratorEditsEveryFieldButCalculations()
        {
            var h = Form("100");
            // User 100 gets INTERNAL_NOTE as a control and APPROVED as a CheckBox; only their
            // types are checked here.
            Assert.IsType<TextBox>(h.Part.FindControl("INTERNAL_NOTE"));
            Assert.IsType<CheckBox>(h.Part.FindControl("APPROVED"));
            Assert.IsType<Label>(h.Part.FindControl("DAYS_OPEN"));
        }

        [Fact]
        public void SaveWritesChangedFieldsLogsAndRunsCalculationsAndPostSave()
        {
            var h = Form("101", logging: true);
            Find<TextBox>(h, "TITLE").Text = "Flood survey";
            // HOURS is Number(10, 2), so 7.125 goes out as @wv3 with value 7.13, which the
            // assertion compares to six digits.
            Find<RadNumericTextBox>(h, "HOURS").Value = 7.125;
            var cmd = Save(h);
            var sql = cmd.CommandText;
            Has(sql, "insert dbo.Name_Log");
            Has(sql, "update dbo.[wv_Project] set TITLE = @wv1");
            Has(sql, "WV_UPDATED_BY = @byUser, WV_UPDATED_DATE = getdate() where SEQN = @seqn;");
            Has(sql, "@calc_13 = dbo.fr_wv_SampleDaysOpen(SEQN)");
            Has(sql, "exec pr_wv_SampleProjectSaved @id, @seqn");
            // Fields the user may only view are left out of the update's set list.
            Assert.False(sql.Contains("APPROVED ="), "APPROVED =");
            Assert.Equal("Flood survey", Param(cmd, "@wv1"));
            Assert.Equal(7.13, (double)Param(cmd, "@wv3"), 6);
        }

        /// <summary>
        /// A Number field whose value comes as text (a text box or a lookup) is bound as a decimal of
        /// the field's length and decimal count; what the server takes is the value at that precision
        /// and scale. HOURS is Number(10, 2).
        /// </summary>
        [Fact]
        public void NumberFromTextKeepsItsFractionAndDigits()
        {
            var config = Config();
            var hours = config.DisplayFields[config.UniqueFields["HOURS"]];
            var cmd = new SqlCommand();
            // The private static method is called directly with the command, the HOURS field, the
            // text and the parameter name, and adds that parameter.
            typeof(DisplayPage).GetMethod("UpdateForTextAndLookups", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { cmd, hours, "1234.567", "@wv3" });
            var p = cmd.Parameters["@wv3"];
            // 1234.567 at scale 2 becomes 1234.57. Converting again to the parameter's own
            // precision and scale leaves it unchanged, so the server would store the same value.
            Assert.Equal(1234.57m, (decimal)p.Value);
            Assert.Equal(1234.57m, System.Data.SqlTypes.SqlDecimal.ConvertToPrecScale((decimal)p.Value, p.Precision, p.Scale).Value);
        }

        [Fact]
        public void SaveWithoutLoggingWritesNoLog()
        {
            // Logging is off by default in Form, so the batch holds the update but no Name_Log
            // insert.
            var sql = Save(Form("101")).CommandText;
            Assert.False(sql.Contains("Name_Log"), "Name_Log");
            Has(sql, "update dbo.[wv_Project] set");
        }

        [Fact]
        public void UploadStoresFileMakesActivityAndFieldKeepsItsKey()
        {
            var h = Form("101");
            var upload = Find<RadAsyncUpload>(h, "DOCUMENT");
            PostFile(h.Context.Request, upload.UniqueID, "C:\\docs\\plan v1.txt", new byte[] { 65, 66, 67 });
            // Building the save command is enough to store the file and insert the activity, and
            // the field's parameter then holds that activity's SEQN.
            var cmd = Save(h);
            int key = (int)Param(cmd, "@wv12");
            Assert.True(key > 0);
            var act = MData.ReadQuery($"select * from Activity where SEQN = {key}").Rows[0];
            Assert.Equal("PROJDOC", act["ACTIVITY_TYPE"]);
            Assert.Equal("101", act["ID"]);
            Assert.Equal("PROJECT.3", act["PAY_METHOD"]);
            // UF_2 keeps the file's name without its folder. The stored name and UF_3 have the
            // space replaced by an underscore, under Uploads/contact/page key/field.
            Assert.Equal("plan v1.txt", act["UF_2"]);
            Assert.Equal("~/Uploads/101/3/DOCUMENT/plan_v1.txt", act["UF_3"]);
            // the code joins the folder's parts with backslashes; Mono (MONO_IOMAP=all) reads them as separators
            Assert.Equal("ABC", File.ReadAllText("/tmp/wvsuite-fileupload/101/3/DOCUMENT/plan_v1.txt"));
        }

        [Fact]
        public void RequiredUploadRefusesEmptySave()
        {
            var h = Form("101");
            var validator = Find<BaseValidator>(h, "rfv_DOCUMENT");
            // With no file posted, the required-upload validator fails. It passes once the request
            // carries a file under the upload's UniqueID.
            validator.Validate();
            Assert.False(validator.IsValid);
            PostFile(h.Context.Request, Find<RadAsyncUpload>(h, "DOCUMENT").UniqueID, "a.txt", new byte[] { 1 });
            validator.Validate();
            Assert.True(validator.IsValid);
        }

        [Fact]
        public void FindIdSearchesFolderQueryAndOkPutsIdAndName()
        {
            var h = Form("101");
            // the host's page has a server form, which Focus() needs
            typeof(Page).GetField("_form", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(h.Page, new System.Web.UI.HtmlControls.HtmlForm());
            // The click handler is invoked directly with the lookup's image button as sender,
            // which opens the lookup pane and its parameter sheet.
            h.Call("IdLookupClick", Find<ImageButton>(h, "CONTACT_ID_wvSuiteIDLookup"), EventArgs.Empty);
            Assert.True(Find<Panel>(h, "CONTACT_ID_wvSuiteLookupPane").Visible);
            var sheet = Find<ParameterSheet2>(h, "CONTACT_ID__Sheet0");
            Assert.True(sheet.Visible);
            sheet.Parameters[0].Value = "Mem";
            // Changing the sheet's parameter to "Mem" reruns the folder query; only contact 101
            // matches.
            h.Call("SheetParametersChanged", sheet, new ParameterSheetChangedEventArgs(sheet.Query));
            var results = Find<ListBox>(h, "CONTACT_ID_wvSuiteSearchResults");
            Assert.Equal(new[] { "101" }, results.Items.Cast<ListItem>().Select(i => i.Value));
            results.SelectedIndex = 0;
            // OK copies the selected ID into the field's text box, shows its display text, and
            // closes the pane.
            h.Call("PopOkClick", Find<Button>(h, "CONTACT_ID_wvSuitePopUpOk"), EventArgs.Empty);
            Assert.Equal("101", Find<TextBox>(h, "CONTACT_ID").Text);
            Assert.Equal("Member (Bob)", Find<Label>(h, "CONTACT_ID_wvSuiteDisplay").Text);
            Assert.False(Find<Panel>(h, "CONTACT_ID_wvSuiteLookupPane").Visible);
        }

        [Fact]
        public void NoFormWithoutPageKeyOrSignIn()
        {
            // Without a pagekey in the URL the part builds no form, leaving the wrapper with no
            // controls.
            var h = new PartHarness<DisplayPage>("101", "http://localhost/Part.aspx?ID=101").Set("_isLicensed", true);
            h.Part.PagePart = "PROJECT";
            h.Call("InitializePartAndForm");
            Assert.True(h.Control<Panel>("wvFormWrapper").Controls.Count == 0);
            // An empty user string counts as signed out, and the part shows the login message
            // instead of a form.
            var anon = new PartHarness<DisplayPage>("", Url).Set("_isLicensed", true);
            anon.Part.PagePart = "PROJECT";
            anon.Call("InitializePartAndForm");
            Assert.Equal("You must be logged in to access this page.", anon.Control<Label>("lblErrorForUser").Text);
        }

        [Fact]
        public void SettingsEditorListsExpandedPartsAndSavesSettings()
        {
            var item = new CommonClass();
            var h = Editor(item);
            var part = h.Control<SmartControl>("sc_PagePart");
            // Each choice is joined as value=text; PROJECT must be the only expanded part offered.
            var parts = string.Join(";", part.Property.ValueList.Select(p => p.Value + "=" + p.Text));
            Assert.Equal("PROJECT=PROJECT - Project details (Expanded)", parts);
            part.Text = "PROJECT";
            h.Control<SmartControl>("sc_SectionTitle").Text = "Project of {0}";
            h.Control<SmartControl>("sc_EnableLogging").Text = "True";
            // The position choices are exactly the enum's names, in declaration order.
            Assert.Equal(Enum.GetNames(typeof(CommonClass.SaveButtonPositions)),
                h.Control<SmartControl>("sc_SaveButtonPosition").Property.ValueList.Select(p => p.Value));
            h.Control<SmartControl>("sc_SaveButtonPosition").Text = "Both";
            // A blank empty-date message is saved as "no date selected", as read back below.
            h.Control<SmartControl>("sc_EmptyMsgDate").Text = "";
            Assert.True(h.Part.Commit().IsSuccessful);
            Assert.Equal("PROJECT", item.PagePart);
            Assert.True(item.EnableLogging);
            Assert.Equal(CommonClass.SaveButtonPositions.Both, item.SaveButtonPosition);
            Assert.Equal("no date selected", item.GetCurrentParameterValues()["EmptyMsgDate"]);
            var again = Editor(item);
            Assert.Equal("PROJECT", again.Control<SmartControl>("sc_PagePart").Text);
            Assert.Equal("Project of {0}", again.Control<SmartControl>("sc_SectionTitle").Text);
            Assert.Equal("Both", again.Control<SmartControl>("sc_SaveButtonPosition").Text);
        }

        /// <summary>
        /// Each SmartControl is bound to the property named by its ID after the three-character
        /// prefix, so sc_PagePart edits PagePart.
        /// </summary>
        private static PartHarness<ConfigPage> Editor(CommonClass item)
        {
            var h = new PartHarness<ConfigPage>("100");
            h.Part.ContentItem = item;
            foreach (Control c in h.Part.Controls) if (c is SmartControl sc) sc.BoundPropertyName = sc.ID.Substring(3);
            h.Call("OnLoad", EventArgs.Empty);
            // The Text of every smart control is read once after loading, before the test reads or
            // sets any of them.
            foreach (var sc in h.Part.SmartControls()) { var _ = sc.Text; }
            return h;
        }

        /// <summary>Posts a file under the given field name with the request, as a multipart form would.</summary>
        private static void PostFile(HttpRequest request, string key, string name, byte[] data)
        {
            // HttpFileCollection and HttpPostedFile have non-public constructors and AddFile is
            // not public, so all three are reached by reflection.
            const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            var files = (HttpFileCollection)Activator.CreateInstance(typeof(HttpFileCollection), true);
            var file = (HttpPostedFile)Activator.CreateInstance(typeof(HttpPostedFile), any, null,
                new object[] { name, "text/plain", new MemoryStream(data), 0L, (long)data.Length }, null);
            typeof(HttpFileCollection).GetMethod("AddFile", any).Invoke(files, new object[] { key, file });
            // The request's files field is replaced outright, so each call leaves only the one
            // file it posted.
            typeof(HttpRequest).GetField("files", any).SetValue(request, files);
        }
    }
}
