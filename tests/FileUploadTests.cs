/*
 * Exercises the file-upload part against the test database. Each test builds a DisplayPage harness
 * through Open, which licenses the part, applies the settings a stored content item would give and
 * runs OnLoad as the first request. PostBack then marks the page as posted back and, when a file
 * name is given, injects an HttpPostedFile through System.Web's non-public members so the
 * FileUpload control sees it. Choose and Click drive the part's event handlers in the order a
 * browser would. Assertions read control state, the redirect target, files on disk and Activity
 * and wv_UploadLog rows, and tests that insert rows delete them again, several in finally blocks.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Asi.Web.UI.WebControls;
using IXREMEX.wvFileUpload;
using McGladrey.Library;
using Xunit;

namespace wvSuite.Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel, so these tests and any other class in
    /// the db collection take turns on the shared Activity and wv_UploadLog rows.
    /// </summary>
    [Collection("db")]
    public class FileUploadTests
    {
        /// <summary>
        /// Role key the part gets as its delete roles; across these tests user 100 may delete and
        /// user 101 may not.
        /// </summary>
        private const string Admin = "9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e01";
        /// <summary>
        /// Parent key put on the URL of new uploads; the upload saved with it records PAY_METHOD
        /// CASE.7, and the part returns to pagekey 7.
        /// </summary>
        private const string ParentKey = "0b6f5e2a-3c4d-4e5f-8a9b-000000003007";
        /// <summary>
        /// Read once when the class is first used, so the year lists and upload paths the tests
        /// expect follow the current calendar year.
        /// </summary>
        private static readonly int Year = DateTime.Today.Year;

        /// <summary>The part as the stored content item configures it, its first request run.</summary>
        private static PartHarness<DisplayPage> Open(string user, string query)
        {
            // _isLicensed is set directly so the part passes its licence check.
            var h = new PartHarness<DisplayPage>(user, "http://localhost/Part.aspx?" + query).Set("_isLicensed", true);
            h.Part.ActivityType = "UPLOAD";
            h.Part.ReturnURL = "~/Default.aspx";
            h.Part.IncludeIdOnUrl = true;
            h.Part.ReturnPageCode = "CASE";
            h.Part.EnableLogging = true;
            // Only the Admin role may delete; AllowedUploadRoles stays unset here.
            h.Part.AllowedDeleteRoles = Admin;
            // OnLoad runs before any test step, so lists, the loaded record, button states and
            // messages are already in place when Open returns.
            h.Call("OnLoad", EventArgs.Empty);
            return h;
        }

        /// <summary>The next request is a postback of the same form, with the file (if any) posted.</summary>
        private static void PostBack(PartHarness<DisplayPage> h, string fileName = null, string content = "")
        {
            // Page keeps its postback flag in a private field; setting it makes IsPostBack true
            // for the handlers the test clicks next.
            typeof(Page).GetField("isPostBack", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(h.Page, true);
            // With no file name nothing is posted, which is how edits, deletes and cancels are
            // sent.
            if (fileName == null) return;
            var bytes = Encoding.UTF8.GetBytes(content);
            // HttpPostedFile has no public constructor. The arguments are the name, content type,
            // a stream over the UTF-8 bytes, offset 0 and length, so "hello" gives 5 bytes. An
            // empty name with empty content still adds an entry.
            var file = (HttpPostedFile)Activator.CreateInstance(typeof(HttpPostedFile), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { fileName, "text/plain", new MemoryStream(bytes), 0L, (long)bytes.Length }, null);
            // Files are keyed by the FileUpload's UniqueID, the form field name the control reads
            // its posted file from.
            typeof(HttpFileCollection).GetMethod("AddFile", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(h.Context.Request.Files, new object[] { h.Control<FileUpload>("uplUpload").UniqueID, file });
        }

        /// <summary>
        /// The category handler is clicked before the type is set, because it rebuilds
        /// ddlAttachmentType for the new category; a null type keeps whatever selection the handler
        /// left.
        /// </summary>
        private static void Choose(PartHarness<DisplayPage> h, string category, string type)
        {
            h.Control<DropDownList>("ddlCategory").SelectedValue = category;
            h.Click("CategorySelectedIndexChanged");
            if (type != null) h.Control<DropDownList>("ddlAttachmentType").SelectedValue = type;
        }

        private static object Scalar(string sql, int seqn) =>
            MData.ExecuteScalar(sql, CommandType.Text, MData.NewSqlParameter("@seqn", SqlDbType.Int, seqn));

        /// <summary>A fresh upload of Bob's filed under case 7, to edit or delete.</summary>
        private static int NewUpload() => Convert.ToInt32(MData.ExecuteScalar(
            "insert into Activity (ID, ACTIVITY_TYPE, PRODUCT_CODE, SOURCE_CODE, DESCRIPTION, PAY_METHOD, UF_1, UF_2, UF_3) " +
            "values ('101', 'UPLOAD', 'LEGAL', 'CONTRACT', 'Draft', 'CASE.7', '2024', 'a.txt', '~/Uploads/2024/LEGAL/101/a.txt'); select last_insert_id();",
            CommandType.Text));

        private static void AssertBackToCase7(PartHarness<DisplayPage> h) =>
            Assert.Equal("http://127.0.0.1:80/Default.aspx?ID=101&pagekey=7", h.RedirectLocation);

        /// <summary>
        /// Item values in list order, the empty first item included, so assertions check order as
        /// well as content.
        /// </summary>
        private static string[] Values(ListControl list) => list.Items.Cast<ListItem>().Select(i => i.Value).ToArray();

        [Fact]
        public void NewFormIsLabelledByTheTypePrompts()
        {
            var h = Open("100", "ID=101");
            // Open runs only OnLoad; this test also runs OnPreRender before reading labels and row
            // visibility.
            h.Call("OnPreRender", EventArgs.Empty);
            Assert.Equal("Category", h.Control<Label>("lblCategory").Text);
            Assert.Equal("Document type", h.Control<Label>("lblAttachmentType").Text);
            Assert.Equal(new[] { "", "FINANCE", "LEGAL" }, Values(h.Control<DropDownList>("ddlCategory")));
            var years = Values(h.Control<DropDownList>("ddlEffectiveYear"));
            // Only the ends of the year list are checked: the first entry is next year and the
            // last is five years back.
            Assert.Equal(new[] { (Year + 1).ToString(), (Year - 5).ToString() }, new[] { years.First(), years.Last() });
            Assert.True(h.Control<HtmlTableRow>("row_UF_6_PROMPT").Visible);
            Assert.False(h.Control<HtmlTableRow>("row_UF_7_PROMPT").Visible);
            Assert.True(h.Control<Button>("btnUpload").Enabled);
            // A new upload's transaction date starts at today.
            Assert.Equal(DateTime.Today, h.Control<Telerik.Web.UI.RadDatePicker>("dtp_transactionDate").SelectedDate);
        }

        [Fact]
        public void UserWithoutTheTypeKeywordCannotUpload()
        {
            // The same user 101 may still edit an existing upload of his own, as
            // ExistingUploadRightsFollowTargetRecordAndRoles shows, so this refusal is about the
            // new form.
            var h = Open("101", "ID=101");
            Assert.Equal("You are not permitted to Upload or Edit.", h.Control<Label>("lblMessage").Text);
            Assert.False(h.Control<Button>("btnUpload").Enabled);
            Assert.Empty(h.Control<DropDownList>("ddlCategory").Items);
        }

        [Fact]
        public void CategoryFiltersAttachmentTypesKeepingAChoiceStillListed()
        {
            var h = Open("100", "ID=101");
            Choose(h, "LEGAL", "LETTER");
            var types = h.Control<DropDownList>("ddlAttachmentType");
            Assert.Equal(new[] { "", "CONTRACT", "LETTER" }, Values(types));
            // LETTER is listed under both categories, so switching to FINANCE keeps it selected.
            Choose(h, "FINANCE", null);
            Assert.Equal(new[] { "", "INVOICE", "LETTER" }, Values(types));
            Assert.Equal("LETTER", types.SelectedValue);
            Choose(h, "FINANCE", "INVOICE");
            // INVOICE is FINANCE only, so switching back to LEGAL drops the choice to the empty
            // item.
            Choose(h, "LEGAL", null);
            Assert.Equal("", types.SelectedValue);
        }

        [Fact]
        public void UploadSavesTheFileAndTheActivityUnderTheParent()
        {
            var h = Open("100", "ID=101&parentkey=" + ParentKey);
            // The file is posted in the same request that then chooses category, type, year and
            // description.
            PostBack(h, "My notes.txt", "hello");
            Choose(h, "LEGAL", "LETTER");
            h.Control<DropDownList>("ddlEffectiveYear").SelectedValue = Year.ToString();
            h.Control<TextBox>("txtDescription").Text = "Meeting notes";
            h.Click("UploadClick");
            AssertBackToCase7(h);
            // The space in the posted name becomes an underscore on disk and in UF_3, while UF_2
            // below is queried by the name as posted; the file is read from
            // /tmp/wvsuite-fileupload, where the row's path reads ~/Uploads.
            string file = $"/tmp/wvsuite-fileupload/{Year}/LEGAL/101/My_notes.txt";
            Assert.Equal("hello", File.ReadAllText(file));
            File.Delete(file);
            // Newest matching row first, so an older row with the same UF_2 is not picked.
            using (var t = MData.ReadQuery("select * from Activity where UF_2 = 'My notes.txt' order by SEQN desc"))
            {
                var r = t.Rows.Cast<DataRow>().First();
                // OTHER_ID is the uploading user 100 while ID stays the contact 101 from the URL.
                Assert.Equal(new object[] { "101", "UPLOAD", "LEGAL", "LETTER", "Meeting notes", "CASE.7", Year.ToString(), $"~/Uploads/{Year}/LEGAL/101/My_notes.txt", "100", "200", "M" },
                    new[] { "ID", "ACTIVITY_TYPE", "PRODUCT_CODE", "SOURCE_CODE", "DESCRIPTION", "PAY_METHOD", "UF_1", "UF_3", "OTHER_ID", "CO_ID", "MEMBER_TYPE" }.Select(c => r[c]).ToArray());
                Scalar("delete from Activity where SEQN = @seqn", Convert.ToInt32(r["SEQN"]));
            }
        }

        [Fact]
        public void UploadRefusesMissingFieldsAndBlacklistedExtensions()
        {
            var h = Open("100", "ID=101");
            // An empty name posts an empty file and no category or type is chosen, so all three
            // required-field messages appear in this order, each ending in <br />.
            PostBack(h, "");
            h.Click("UploadClick");
            Assert.Equal("Category is required.<br />Document type is required.<br />Attachment is required.<br />",
                h.Control<Label>("lblMessage").Text);

            h = Open("100", "ID=101");
            // A fresh part with every required field filled, so only the extension check can
            // refuse; the upper-case EXE is refused.
            PostBack(h, "setup.EXE");
            Choose(h, "LEGAL", "LETTER");
            h.Control<DropDownList>("ddlEffectiveYear").SelectedValue = Year.ToString();
            h.Click("UploadClick");
            Assert.Equal("Policy prevents uploading attachments of this type.<br />", h.Control<Label>("lblMessage").Text);
            // A refusal keeps the user on the form: no redirect is set.
            Assert.Null(h.RedirectLocation);
        }

        [Fact]
        public void ExistingUploadIsShownWithItsFileAndDeleteRight()
        {
            // A separate harness only maps the stored virtual path to a physical file, which is
            // written so the part links it without the removed-or-archived note.
            string file = new PartHarness<DisplayPage>("100").Context.Server.MapPath("~/Uploads/2024/LEGAL/101/Contract_2024.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "pdf");
            // The file is checked while OnLoad runs inside Open, so it can be deleted straight
            // after.
            var h = Open("100", "ID=101&pagekey=3001");
            File.Delete(file);
            Assert.Equal("LEGAL", h.Control<DropDownList>("ddlCategory").SelectedValue);
            // A saved upload's category is shown but locked.
            Assert.False(h.Control<DropDownList>("ddlCategory").Enabled);
            Assert.Equal("CONTRACT", h.Control<DropDownList>("ddlAttachmentType").SelectedValue);
            Assert.Equal("2024", h.Control<DropDownList>("ddlEffectiveYear").SelectedValue);
            Assert.Equal("Signed service contract", h.Control<TextBox>("txtDescription").Text);
            Assert.Equal(new DateTime(2024, 4, 1), h.Control<Telerik.Web.UI.RadDatePicker>("dtp_EffectiveDate").SelectedDate);
            var link = h.Control<HyperLink>("lnkAttachment");
            // The link text shows a space where the stored path has an underscore.
            Assert.Equal(new[] { "Contract 2024.pdf", "~/Uploads/2024/LEGAL/101/Contract_2024.pdf" }, new[] { link.Text, link.NavigateUrl });
            // An existing upload takes no new file, and its main button reads Save.
            Assert.False(h.Control<FileUpload>("uplUpload").Visible);
            var delete = h.Control<Button>("btnDelete");
            // User 100 holds the Admin delete role, so Delete is both visible and enabled.
            Assert.True(delete.Visible && delete.Enabled);
            Assert.Equal("Save", h.Control<Button>("btnUpload").Text);
        }

        [Fact]
        public void ExistingUploadRightsFollowTargetRecordAndRoles()
        {
            // Carol may not edit Bob's record: no buttons, read-only fields; the missing file is reported.
            var h = Open("102", "ID=101&pagekey=3001");
            Assert.False(h.Control<Button>("btnUpload").Visible || h.Control<Button>("btnCancel").Visible || h.Control<Button>("btnDelete").Visible);
            Assert.True(h.Control<TextBox>("txtDescription").ReadOnly);
            // Nothing writes the file in this test, unlike
            // ExistingUploadIsShownWithItsFileAndDeleteRight, so the link carries the suffix.
            Assert.Equal("Contract 2024.pdf (removed or archived)", h.Control<HyperLink>("lnkAttachment").Text);
            // Bob edits his own upload but lacks the delete role.
            h = Open("101", "ID=101&pagekey=3001");
            Assert.False(h.Control<Button>("btnDelete").Enabled);
            Assert.False(h.Control<TextBox>("txtDescription").ReadOnly);
        }

        [Fact]
        public void SavingAnEditLogsTheChangedFieldsAndUpdatesTheRow()
        {
            // A new row with its own SEQN, so no seeded row is edited; it is deleted at the end.
            int seqn = NewUpload();
            var h = Open("100", "ID=101&pagekey=" + seqn);
            // Posted back without a file: the edit keeps the stored attachment.
            PostBack(h);
            h.Control<DropDownList>("ddlAttachmentType").SelectedValue = "LETTER";
            h.Control<TextBox>("txtDescription").Text = "Final";
            h.Click("UploadClick");
            AssertBackToCase7(h);
            // UF_1 stays 2024 from the inserted row, as the edit leaves ddlEffectiveYear alone.
            Assert.Equal("LETTER|Final|2024", Scalar("select concat(SOURCE_CODE, '|', DESCRIPTION, '|', UF_1) from Activity where SEQN = @seqn", seqn));
            // One log row per changed field as FIELD:old>new, sorted by field name; unchanged
            // fields add nothing, and CHANGED_BY records the editor.
            Assert.Equal("DESCRIPTION:Draft>Final,SOURCE_CODE:CONTRACT>LETTER", Scalar(
                "select group_concat(concat(FIELD_NAME, ':', OLD_VALUE, '>', NEW_VALUE) order by FIELD_NAME) from wv_UploadLog where SEQN = @seqn and CHANGED_BY = '100'", seqn));
            Scalar("delete from Activity where SEQN = @seqn", seqn);
        }

        [Fact]
        public void DeleteRemovesAndLogsTheUploadThenReturnsToTheParent()
        {
            int seqn = NewUpload();
            var h = Open("100", "ID=101&pagekey=" + seqn);
            PostBack(h);
            // The handler removes the row itself, so no cleanup follows; the log keeps the UF_3
            // path under the (deleted) marker.
            h.Click("DeleteClick");
            AssertBackToCase7(h);
            Assert.Equal(0L, Scalar("select count(*) from Activity where SEQN = @seqn", seqn));
            Assert.Equal("~/Uploads/2024/LEGAL/101/a.txt", Scalar("select OLD_VALUE from wv_UploadLog where SEQN = @seqn and FIELD_NAME = '(deleted)'", seqn));
        }

        [Fact]
        public void UploadOfAnotherContactIsNeitherShownNorSavedNorDeleted()
        {
            // Carol's upload, its key put on Bob's page
            int seqn = Convert.ToInt32(MData.ExecuteScalar(
                "insert into Activity (ID, ACTIVITY_TYPE, PRODUCT_CODE, SOURCE_CODE, DESCRIPTION, UF_1, UF_2, UF_3) " +
                "values ('102', 'UPLOAD', 'LEGAL', 'CONTRACT', 'Carol''s', '2024', 'c.txt', '~/Uploads/2024/LEGAL/102/c.txt'); select last_insert_id();",
                CommandType.Text));
            // The foreign row is removed in finally even when an assertion fails.
            try
            {
                // The key names a row with ID 102 on a page for 101, so nothing loads into the
                // fields.
                var h = Open("100", "ID=101&pagekey=" + seqn);
                Assert.Equal("", h.Control<TextBox>("txtDescription").Text);
                Assert.Equal("", h.Control<HyperLink>("lnkAttachment").Text);

                PostBack(h);
                Choose(h, "LEGAL", "LETTER");
                h.Control<DropDownList>("ddlEffectiveYear").SelectedValue = Year.ToString();
                h.Control<TextBox>("txtDescription").Text = "Overwritten";
                // A complete, valid save on the foreign key is refused with the not-found message
                // and no redirect.
                h.Click("UploadClick");
                Assert.Null(h.RedirectLocation);
                Assert.Equal("File Upload not found for this contact.", h.Control<Label>("lblMessage").Text);

                // Reopened so the delete runs on a fresh part.
                h = Open("100", "ID=101&pagekey=" + seqn);
                PostBack(h);
                h.Click("DeleteClick");
                Assert.Null(h.RedirectLocation);
                Assert.Equal("File Upload not found for this contact.", h.Control<Label>("lblMessage").Text);
                // Description and type are still Carol's after both attempts.
                Assert.Equal("Carol's|CONTRACT", Scalar("select concat(DESCRIPTION, '|', SOURCE_CODE) from Activity where SEQN = @seqn", seqn));
            }
            finally { Scalar("delete from Activity where SEQN = @seqn", seqn); }
        }

        [Fact]
        public void DeleteWithoutTheDeleteRoleIsRefused()
        {
            // Bob's own upload; he is no administrator, so his Delete button stays disabled
            int seqn = NewUpload();
            try
            {
                // DeleteClick is called directly, past the disabled button, so this checks that
                // the handler itself tests the role.
                var h = Open("101", "ID=101&pagekey=" + seqn);
                PostBack(h);
                h.Click("DeleteClick");
                Assert.Null(h.RedirectLocation);
                Assert.Equal("You are not permitted to Delete.", h.Control<Label>("lblMessage").Text);
                Assert.Equal(1L, Scalar("select count(*) from Activity where SEQN = @seqn", seqn));
            }
            finally { Scalar("delete from Activity where SEQN = @seqn", seqn); }
        }

        [Fact]
        public void UploadThatTheActivityRefusesIsNotReportedAsSaved()
        {
            // opened signed in on a page without ID; the session ends before the upload is posted
            var h = Open("100", "");
            PostBack(h, "Late.txt", "late");
            Choose(h, "LEGAL", "LETTER");
            h.Control<DropDownList>("ddlEffectiveYear").SelectedValue = Year.ToString();
            // The user is cleared after the form is filled, so the save runs with no signed-in
            // user.
            h.Context.User = null;
            // The URL had no ID, so any file written lands under LEGAL with no ID folder;
            // File.Delete does nothing if it is absent.
            try
            {
                h.Click("UploadClick");
                Assert.Null(h.RedirectLocation);
                Assert.Equal("There was a problem saving your upload. Please try again later.", h.Control<Label>("lblMessage").Text);
            }
            finally { File.Delete($"/tmp/wvsuite-fileupload/{Year}/LEGAL/Late.txt"); }
        }

        [Fact]
        public void PartWithoutAnActivityTypeSettingUsesUpload()
        {
            // Same setup as Open but ActivityType is left unset, and the UPLOAD categories still
            // load.
            var h = new PartHarness<DisplayPage>("100", "http://localhost/Part.aspx?ID=101").Set("_isLicensed", true);
            h.Call("OnLoad", EventArgs.Empty);
            Assert.Equal("Category", h.Control<Label>("lblCategory").Text);
            Assert.Equal(new[] { "", "FINANCE", "LEGAL" }, Values(h.Control<DropDownList>("ddlCategory")));
        }

        [Fact]
        public void CancelReturnsToTheParentPage()
        {
            var h = Open("100", "ID=101&parentkey=" + ParentKey);
            PostBack(h);
            // Cancel needs only a postback without a file and returns to the same address as a
            // save.
            h.Click("CancelClick");
            AssertBackToCase7(h);
        }

        [Fact]
        public void SettingsEditorSavesAndShowsTheSettingsAgain()
        {
            var item = new CommonClass();
            // A blank content item; Editor binds each SmartControl to its property before OnLoad.
            var h = Editor(item);
            h.Control<SmartControl>("sc_ReturnPageCode").Text = "CASE";
            h.Control<SmartControl>("sc_EnableLogging").Text = "True";
            h.Control<SmartControl>("sc_AllowedUploadRoles").Text = Admin + ",9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e02";
            // Commit splits the comma-separated role text into an array of keys; the untouched
            // delete roles come back as an empty array, not null.
            Assert.True(h.Part.Commit().IsSuccessful);
            Assert.Equal(new[] { Admin, "9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e02" }, item.AllowedUploadRoles);
            Assert.Empty(item.AllowedDeleteRoles);

            var stored = new MemoryStream();
            // Serialized with DataContractSerializer and read back from position 0, so the second
            // editor works on a copy.
            new DataContractSerializer(typeof(CommonClass)).WriteObject(stored, item);
            stored.Position = 0;
            h = Editor((CommonClass)new DataContractSerializer(typeof(CommonClass)).ReadObject(stored));
            Assert.Equal("CASE", h.Control<SmartControl>("sc_ReturnPageCode").Text);
            Assert.Equal("True", h.Control<SmartControl>("sc_EnableLogging").Text);
            Assert.Equal(Admin + ",9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e02", h.Control<SmartControl>("sc_AllowedUploadRoles").Text);
            // VersionDisplay is filled during the OnLoad that Editor runs.
            Assert.StartsWith("wvSuite version", h.Control<Label>("VersionDisplay").Text);
        }

        /// <summary>The settings editor over the item, its SmartControls bound as the markup binds them.</summary>
        private static PartHarness<ConfigPage> Editor(CommonClass item)
        {
            var h = new PartHarness<ConfigPage>("100");
            h.Part.ContentItem = item;
            // Only ReturnUrl differs from its property name, which is ReturnURL.
            foreach (var name in new[] { "ActivityType", "ReturnUrl", "ReturnPageCode", "IncludeIdOnUrl", "EnableLogging", "AllowedUploadRoles", "AllowedDeleteRoles" })
                h.Control<SmartControl>("sc_" + name).BoundPropertyName = name == "ReturnUrl" ? "ReturnURL" : name;
            h.Call("OnLoad", EventArgs.Empty);
            return h;
        }
    }
}
