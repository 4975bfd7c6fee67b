using System;
using System.Globalization;
using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.WebControls;
using McGladrey.Library;
using Telerik.Web.UI;

namespace IXREMEX.wvSuite.Models
{
    /// <summary>
    /// Form field object to handle a date field.
    /// </summary>
    public class FormFieldDate : FormField
    {
        /// <summary>
        /// Return the control associated with editing, then append it to the container control.
        /// </summary>
        /// <param name="container">The container control.</param>
        /// <param name="fieldValueObject">Value of the field being displayed</param>
        /// <param name="readOnly">if set to <c>true</c>, display the field read only.</param>
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            // A missing or unreadable value becomes null and the picker is left without a
            // selection.
            var fieldValue = Transform.ToType<DateTime?>(fieldValueObject, null);

            if (readOnly)
            {
                using (var label = new Label
                {
                    ID = FieldConfiguration.FieldName
                })
                {
                    // Formatted before the empty check so the text and the empty style come from
                    // the same conversion.
                    var displayValue = ReadOnlyFormat(fieldValueObject);

                    if (!fieldValue.HasValue)
                    {
                        label.CssClass = "wvNoDataMessage";
                    }

                    label.Text = AntiXssEncoder.HtmlEncode(displayValue, true);
                    container.Controls.Add(label);
                }

                return null;
            }

            using (var control = new RadDatePicker
            {
                ID = FieldConfiguration.FieldName,
                DateInput = { DateFormat = "d" },
                MinDate = FieldConfiguration.MinDate,
                MaxDate = FieldConfiguration.MaxDate,
                Calendar = { TabIndex = 0, EnableAriaSupport = true, EnableKeyboardNavigation = true },
                TabIndex = 0,
                EnableAriaSupport = true,
                EnableTyping = true
            })
            {
                if (fieldValue.HasValue)
                {
                    // Only the date part is selected; any time of day in the stored value is
                    // dropped.
                    control.SelectedDate = fieldValue.Value.Date;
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
            var fieldValue = Transform.ToType<DateTime?>(fieldValueObject, null);
            // Short date in the current culture, for example 3/14/2024 under en-US.
            return !fieldValue.HasValue ? EmptyMessage : string.Format("{0:d}", fieldValue);
        }

        /// <summary>
        /// Gets a value indicating whether to provide a unique ID to the field enabling the label to focus the control.
        /// </summary>
        public override bool FixLabelAssociation => true;
    }
}
