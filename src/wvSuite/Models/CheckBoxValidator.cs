/*
 * Required-field validator for checkboxes: the target must be a CheckBox in the validator's naming
 * container, and validation passes only when that box is found and checked.
 */
using System.Web.UI.WebControls;

namespace IXREMEX.wvSuite.Models
{
    public class CheckBoxValidator : RequiredFieldValidator
    {
        protected override bool ControlPropertiesValid()
        {
            return NamingContainer.FindControl(ControlToValidate) is CheckBox;
        }

        protected override bool EvaluateIsValid()
        {
            var control = (CheckBox) NamingContainer.FindControl(ControlToValidate);
            return control != null && control.Checked;
        }
    }
}
