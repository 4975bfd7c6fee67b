/*
 * Shows a decimal field either as formatted text or as a Telerik numeric text box whose decimal
 * places, range and spin step come from FieldConfiguration. GenerateValueControl and
 * ReadOnlyFormat both read the stored value with Transform.ToType, using decimal.Zero as the
 * default. Both also pick decimal places from FieldTypeASI in the same way, so for Number, Int and
 * Money an edited value and its read-only text show the same precision.
 */
using System.Globalization;
using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.WebControls;
using McGladrey.Library;
using Telerik.Web.UI;

namespace IXREMEX.wvSuite.Models
{
    /// <summary>
    /// Form field object to handle numeric field.
    /// </summary>
    public class FormFieldNumeric : FormField
    {
        /// <summary>
        /// Return the control associated with editing, then append it to the container control.
        /// </summary>
        /// <param name="container">The container control</param>
        /// <param name="fieldValueObject">Value of the field being displayed</param>
        /// <param name="readOnly">if set to <c>true</c>, display the field read only.</param>
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            var fieldValue = Transform.ToType(fieldValueObject, decimal.Zero);

            if (readOnly)
            {
                using (var resultLabel = new Label
                {
                    ID = FieldConfiguration.FieldName,
                    Text = AntiXssEncoder.HtmlEncode(ReadOnlyFormat(fieldValueObject), true)
                })
                {
                    container.Controls.Add(resultLabel);
                }

                return null;
            }

            using (var control = new RadNumericTextBox
            {
                ID = FieldConfiguration.FieldName,
                CssClass = "wvInputNumber",
                Value = (double)fieldValue
            })
            {
                // Rounding to DecimalDigits is allowed and the unrounded value is not kept, so the
                // value posted back has the displayed precision.
                control.NumberFormat.AllowRounding = true;
                control.NumberFormat.KeepNotRoundedValue = false;

                control.MinValue = (double)FieldConfiguration.MinNumeric;
                control.MaxValue = (double)FieldConfiguration.MaxNumeric;
                // The bounds come from MinNumeric and MaxNumeric; with auto-correct off, an
                // out-of-range entry is not moved to the nearest bound.
                control.AllowOutOfRangeAutoCorrect = false;

                // Money always gets four decimal places. A type other than the three listed leaves
                // the control's default digits, while ReadOnlyFormat shows such a value with none.
                switch (FieldConfiguration.FieldTypeASI)
                {
                    case "Number":
                        control.NumberFormat.DecimalDigits = FieldConfiguration.DecimalPositionsASI;
                        break;

                    case "Int":
                        control.NumberFormat.DecimalDigits = 0;
                        break;

                    case "Money":
                        control.NumberFormat.DecimalDigits = 4;
                        break;
                }

                // A zero increment hides the spin buttons; any other value becomes the step used
                // by the buttons, the arrow keys and the mouse wheel.
                if (FieldConfiguration.NumericIncrement != decimal.Zero)
                {
                    control.ShowSpinButtons = true;
                    control.IncrementSettings.Step = (double)FieldConfiguration.NumericIncrement;
                    control.IncrementSettings.InterceptArrowKeys = true;
                    control.IncrementSettings.InterceptMouseWheel = true;
                }
                else
                {
                    control.ShowSpinButtons = false;
                }

                if (FieldConfiguration.IsRequired)
                {
                    control.Attributes.Add("aria-required", "true");
                }

                container.Controls.Add(control);
            }

            return null;
        }

        /// <summary>
        /// Display the value as read-only by itself.
        /// </summary>
        /// <param name="fieldValueObject">Object</param>
        /// <returns>Read Only Display</returns>
        public override string ReadOnlyFormat(object fieldValueObject)
        {
            string format;

            switch (FieldConfiguration.FieldTypeASI)
            {
                case "Number":
                    // Doubled braces survive string.Format as literal braces, so a
                    // DecimalPositionsASI of 2 yields "{0:N2}", and 1234.5 then reads as 1,234.50
                    // under a culture with comma grouping and a dot decimal.
                    format = string.Format("{{0:N{0}}}", FieldConfiguration.DecimalPositionsASI.ToString(CultureInfo.InvariantCulture));
                    break;

                case "Int":
                    format = "{0:N0}";
                    break;

                case "Money":
                    format = "{0:N4}";
                    break;

                default:
                    format = "{0:N0}";
                    break;
            }

            // The N formats group digits and choose separators by the current culture.
            var numVal = Transform.ToType(fieldValueObject, decimal.Zero);
            return string.Format(format, numVal);
        }
    }
}
