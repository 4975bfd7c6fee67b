using System;
using IXREMEX.wvHeader;
using Xunit;

namespace wvSuite.Tests
{
    [Collection("db")]
    public class HeaderTests
    {
        private static PartHarness<DisplayPage> Header(string url, string section = "Case for {0}")
        {
            var h = new PartHarness<DisplayPage>("100", url).Set("_isLicensed", true);
            h.Part.SectionTitle = section;
            h.Part.PageCode = "CASE";
            h.Part.ReturnURL = "~/Default.aspx";
            h.Part.IncludeIdOnUrl = true;
            return h;
        }

        [Fact]
        public void ShowsSelectedRecordName()
        {
            var h = Header("http://localhost/Part.aspx?ID=101");
            h.Call("DisplaySelectedName");
            Assert.Equal("Case for Member (Bob)", h.Control<System.Web.UI.WebControls.Label>("lblName").Text);
        }
    }
}
