using System.Web.UI.WebControls;
using McGladrey.Library;

namespace IXREMEX.wvSuite.Models {
    /// <summary>
    /// Blank or whitespace-only values and the InitialValue text all fail validation.
    /// </summary>
    public class NumberValidator : RequiredFieldValidator {

        /// <summary>
        /// Overridden validation function.  Rejects empty values and the initial value.
        /// </summary>
        /// <returns></returns>
        protected override bool EvaluateIsValid() {
            string value = GetControlValidationValue(ControlToValidate);
            if (value == null || value.Trim().IsNullOrEmpty() || value == InitialValue) {
                return false;
            }
            return true;
        }
    }
}
