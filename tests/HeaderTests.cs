/*
 * Exercises the wvHeader display part through PartHarness against the shared test database. It
 * covers the title built from SectionTitle's {0} placeholder, the Return and custom-action
 * redirects, the role-gated custom button, jump links built from page validators, the
 * unmet-requirements rule and settings validation. Each test builds its part with Header, which
 * signs in user 100, forces the licence flag and sets page code CASE with a return to
 * ~/Default.aspx carrying the ID. Activity rows a test needs are inserted by NewActivity and
 * removed in a finally block by DeleteActivity, so the shared table is left as the other tests
 * expect.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using IXREMEX.wvHeader;
using IXREMEX.wvSuite.Models;
using McGladrey.Library;
using Xunit;

namespace wvSuite.Tests
{
    [Collection("db")]
    public class HeaderTests
    {
        /// <summary>
        /// Signs in user 100 and forces _isLicensed to true. The harness cannot pass the part's own
        /// licence check, so without this no header logic would run. postBack marks the page as
        /// posted back; only the jump-link test asks for it.
        /// </summary>
        private static PartHarness<DisplayPage> Header(string url, bool postBack = false)
        {
            var h = new PartHarness<DisplayPage>("100", url, postBack).Set("_isLicensed", true);
            // {0} is filled with the selected record's display name, as the first test asserts for
            // ID=101.
            h.Part.SectionTitle = "Case for {0}";
            h.Part.PageCode = "CASE";
            h.Part.ReturnURL = "~/Default.aspx";
            // Makes redirects to ReturnURL carry the selected record's ID, which every redirect
            // assertion below expects.
            h.Part.IncludeIdOnUrl = true;
            return h;
        }

        /// <summary>
        /// Inserts an Activity row and returns its new SEQN, read back in the same batch through
        /// last_insert_id(). The caller owns the row and must delete it.
        /// </summary>
        private static int NewActivity(string id, string type, string payMethod) =>
            Transform.ToType(MData.ExecuteScalar(
                "insert into dbo.Activity (ID, ACTIVITY_TYPE, PAY_METHOD) values (@id, @type, @pay); select last_insert_id();",
                CommandType.Text, MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, id), MData.NewSqlParameter("@type", SqlDbType.VarChar, 10, type),
                MData.NewSqlParameter("@pay", SqlDbType.VarChar, 50, payMethod)), 0);

        private static void DeleteActivity(int seqn) =>
            MData.ExecuteNonQuery("delete from dbo.Activity where SEQN = @seqn", CommandType.Text, MData.NewSqlParameter("@seqn", SqlDbType.Int, seqn));

        [Fact]
        public void ShowsSelectedRecordNameInTheTitle()
        {
            var h = Header("http://localhost/Part.aspx?ID=101");
            // Calls the private method directly; no page lifecycle runs in the harness.
            h.Call("DisplaySelectedName");
            Assert.Equal("Case for Member (Bob)", h.Control<Label>("lblName").Text);
        }

        [Fact]
        public void ReturnGoesToTheParentPageWithItsKey()
        {
            // an upload filed under the parent record PROFILE.7: wvFileUpload keeps the parent's selector in PAY_METHOD
            int upload = NewActivity("101", "UPLOAD", "PROFILE.7");
            try
            {
                // pagekey is the SEQN of the upload row inserted above.
                var h = Header($"http://localhost/Part.aspx?ID=101&pagekey={upload}");
                h.Part.PageCode = "FileUpload";
                h.Part.ReturnPageCode = "PROFILE";
                h.Click("ReturnClick");
                // Expected: the return URL is made absolute on the request's host, and ID=101 is
                // kept. pagekey becomes 7, the part after the dot of the upload's PAY_METHOD
                // PROFILE.7, because ReturnPageCode PROFILE matches its prefix.
                Assert.Equal("http://127.0.0.1:80/Default.aspx?ID=101&pagekey=7", h.RedirectLocation);
            }
            finally { DeleteActivity(upload); }
        }

        [Fact]
        public void ReturnWithoutParentPageCodeKeepsOnlyTheId()
        {
            // With no ReturnPageCode set, the current page's pagekey=12 must not be passed on.
            var h = Header("http://localhost/Part.aspx?ID=101&pagekey=12");
            h.Click("ReturnClick");
            Assert.Equal("http://127.0.0.1:80/Default.aspx?ID=101", h.RedirectLocation);
        }

        [Fact]
        public void CustomActionShowsTheProcedureMessageOrRedirects()
        {
            // Without pagekey, the procedure answers with a message that is shown in lblResultSP,
            // and the part stays on the page. With pagekey=12, the same procedure lets the part go
            // to the return URL.
            var refused = Header("http://localhost/Part.aspx?ID=101");
            refused.Part.ActionButtonProcedure = "pr_wv_SampleSubmitCase";
            refused.Click("CustomClick");
            Assert.Equal("No case is selected.", refused.Control<Label>("lblResultSP").Text);
            Assert.Null(refused.RedirectLocation);

            var done = Header("http://localhost/Part.aspx?ID=101&pagekey=12");
            done.Part.ActionButtonProcedure = "pr_wv_SampleSubmitCase";
            done.Click("CustomClick");
            Assert.Equal("http://127.0.0.1:80/Default.aspx?ID=101", done.RedirectLocation);
        }

        [Fact]
        public void CustomButtonNeedsItsLabelAndRole()
        {
            // User 100 holds the role given by this key and sees the button. User 101, built below
            // without Header, lacks it, so the button stays hidden.
            var h = Header("http://localhost/Part.aspx");
            h.Part.ActionButtonLabel = "Submit case";
            h.Part.ActionButtonRequiredRole = "9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e01";
            h.Call("DisplayCustomButton");
            Assert.True(h.Control<Button>("btnCustom").Visible);

            var member = new PartHarness<DisplayPage>("101", "http://localhost/Part.aspx").Set("_isLicensed", true);
            member.Part.ActionButtonLabel = "Submit case";
            member.Part.ActionButtonRequiredRole = "9a0d3c2e-5b7f-4c11-9d2a-0a1b2c3d4e01";
            member.Call("DisplayCustomButton");
            Assert.False(member.Control<Button>("btnCustom").Visible);
        }

        [Fact]
        public void JumpLinksListEachValidationGroupWithItsState()
        {
            var h = Header("http://localhost/Part.aspx?ID=101", postBack: true);
            h.Part.JumpLinks = CommonClass.JumpLinkMode.OnError;
            var empty = new TextBox { ID = "empty" };
            var filled = new TextBox { ID = "filled", Text = "x" };
            h.Part.Controls.Add(empty);
            h.Part.Controls.Add(filled);
            // Profile fails because its target is empty, and Contacts passes. The group ending in
            // __Sheet0 is expected to be left out of the links, which is why the panel holds two
            // entries, not three.
            foreach (var v in new[]
                     {
                         new RequiredFieldValidator { ID = "v1", ControlToValidate = "empty", ValidationGroup = "Profile" },
                         new RequiredFieldValidator { ID = "v2", ControlToValidate = "filled", ValidationGroup = "Contacts" },
                         new RequiredFieldValidator { ID = "v3", ControlToValidate = "empty", ValidationGroup = "x__Sheet0" }
                     })
            {
                h.Part.Controls.Add(v);
                // ControlToValidate is resolved within the validator's naming container, so
                // validators and text boxes are all added to the part. Validators normally
                // register in Page.Validators during their own init, which the harness never runs,
                // so they are added here by hand.
                h.Page.Validators.Add(v);
            }
            h.Call("DisplayJumpLinks");

            var panel = h.Control<Panel>("JumpLinkPanel");
            Assert.True(panel.Visible);
            Assert.Equal(2, panel.Controls.Count);
            // In each entry, the link is child 0 and the state text is child 2. The Profile link
            // shows a label rather than the group name, and its URL ends with the group as an
            // anchor.
            var profile = (HyperLink)panel.Controls[0].Controls[0];
            Assert.Equal("Member profile", profile.Text);
            Assert.EndsWith("#Profile", profile.NavigateUrl);
            Assert.Equal("required fields missing", ((System.Web.UI.HtmlControls.HtmlGenericControl)panel.Controls[0].Controls[2]).InnerText);
            Assert.Equal("OK", ((System.Web.UI.HtmlControls.HtmlGenericControl)panel.Controls[1].Controls[2]).InnerText);
        }

        [Fact]
        public void RequirementsAreUnmetUntilTheRequiredUploadIsFiled()
        {
            // CheckRequirements also asks CheckPageAccess, whose given SQL (if exists/exec) MariaDB
            // cannot run: the gate's rule is checked here through Helper.HasUnmetRequirements.
            new PartHarness<DisplayPage>("100");
            // Constructing the harness only sets HttpContext.Current as user 100 for Helper's
            // calls. With pagekey 12 the requirement is unmet, passing true as the last argument
            // clears it, and pagekey 0 has nothing to require. An UPLOAD Activity whose PAY_METHOD
            // is CASE.12 satisfies it.
            Assert.True(Helper.HasUnmetRequirements("100", "101", "CASE", 12, false));
            Assert.False(Helper.HasUnmetRequirements("100", "101", "CASE", 12, true));
            Assert.False(Helper.HasUnmetRequirements("100", "101", "CASE", 0, false));
            int upload = NewActivity("101", "UPLOAD", "CASE.12");
            try { Assert.False(Helper.HasUnmetRequirements("100", "101", "CASE", 12, false)); }
            finally { DeleteActivity(upload); }
        }

        [Fact]
        public void SettingsRefuseAParentPageCodeEqualToThePageCode()
        {
            // Validate refuses a ReturnPageCode equal to PageCode. An empty value passes, and so
            // does "case", so the comparison is case-sensitive.
            var settings = new CommonClass { PageCode = "CASE", ReturnPageCode = "CASE" };
            Assert.False(settings.Validate().IsSuccessful);
            settings.ReturnPageCode = "";
            Assert.True(settings.Validate().IsSuccessful);
            settings.ReturnPageCode = "case";
            Assert.True(settings.Validate().IsSuccessful);
        }
    }
}
