/*
 * Required-field validator for RadAsyncUpload controls in the naming container. The field counts
 * as filled when an earlier activity is recorded in view state, when an existing attachment is
 * flagged, or when files were uploaded in this request.
 */
using System.Web.UI.WebControls;
using McGladrey.Library;
using Telerik.Web.UI;

namespace IXREMEX.wvSuite.Models
{
    public class FileUploadValidator : RequiredFieldValidator
    {
        protected override bool ControlPropertiesValid()
        {
            return NamingContainer.FindControl(ControlToValidate) is RadAsyncUpload;
        }

        protected override bool EvaluateIsValid()
        {
            var control = (RadAsyncUpload)NamingContainer.FindControl(ControlToValidate);
            if (control == null)
            {
                return false;
            }

            // Get our ViewState entries
            string activitySeqnEntry = control.ID + "_ActivitySeqn";
            string existingAttribute = string.Empty;
            var parentDiv = (System.Web.UI.HtmlControls.HtmlGenericControl)FindControl("tcUpload_" + control.ID);
            if (parentDiv != null)
            {
                existingAttribute = parentDiv.Attributes["data-existing"];
            }
            // The attachment counts as existing only when the element found as "tcUpload_" plus
            // the control ID has data-existing equal to "2"; if no element is found, the attribute
            // stays empty.
            bool existingAttachment = existingAttribute == "2";

            Log.WriteLog(LogLevel.Debug, "FileUploadValidator:  upload.ID {0}, ViewState entry name {1}, ViewState value {2}, As int {3}, existingAttribute {4}",
                control.ID, activitySeqnEntry, 
                ViewState[activitySeqnEntry], Transform.ToType(ViewState[activitySeqnEntry], 0), existingAttribute);

            // The view state entry is the control ID plus "_ActivitySeqn", converted to an int
            // with 0 as the fallback; any positive value passes.
            int seqnActivity = Transform.ToType(ViewState[activitySeqnEntry], 0);
            return
                seqnActivity > 0 | existingAttachment ||
                (control.UploadedFiles != null && control.UploadedFiles.Count > 0);
        }
    }
}
