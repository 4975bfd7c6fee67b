/*
 * Range validator for a Telerik RadDateTimePicker that takes the picker's selected date, or else
 * its typed text, and checks it against MinimumValue and MaximumValue after applying Midnight to
 * every side.
 */
namespace IXREMEX.wvSuite.Models {
	using System;

	using Telerik.Web.UI;

	using McGladrey.Library;

    public class RadDateTimeRangeValidator : System.Web.UI.WebControls.RangeValidator {
        /// <summary>
        /// Only a RadDateTimePicker counts as a valid target, because EvaluateIsValid casts the
        /// control to that type.
        /// </summary>
        protected override bool ControlPropertiesValid() {
            return NamingContainer.FindControl(ControlToValidate) is RadDateTimePicker;
        }

        protected override bool EvaluateIsValid() {
            RadDateTimePicker picker = (RadDateTimePicker)NamingContainer.FindControl(ControlToValidate);
            DateTime dateTime;

            if (!picker.SelectedDate.HasValue) {
                string invalidValue = picker.InvalidTextBoxValue;
                // Blank or whitespace-only text counts as valid.
                if (invalidValue.Trim().Length == 0) {
                    return true;
                }
                // If parsing fails, TryParse leaves dateTime as DateTime.MinValue, and that value
                // is then compared.
                DateTime.TryParse(invalidValue, out dateTime);
            } else {
                dateTime = picker.SelectedDate.Value;
            }
            dateTime = dateTime.Midnight();

            // The SqlDateTime limits are passed to ToType along with each bound, and both ends of
            // the range are inclusive.
            DateTime minDate = MinimumValue.ToType<DateTime>((DateTime)System.Data.SqlTypes.SqlDateTime.MinValue).Midnight();
            DateTime maxDate = MaximumValue.ToType<DateTime>((DateTime)System.Data.SqlTypes.SqlDateTime.MaxValue).Midnight();
            return DateTime.Compare(dateTime, minDate) >= 0 && DateTime.Compare(dateTime, maxDate) <= 0;
        }
    }
}
