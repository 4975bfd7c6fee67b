/*
 * Renders a date-and-time field either as an encoded label or as a Telerik RadDateTimePicker
 * limited to the configured date range. Both paths, and ReadOnlyFormat, convert the raw value to a
 * nullable DateTime. A value that converts to null shows EmptyMessage in the label and leaves the
 * picker without a selected date.
 */
using System;
using System.Web.Security.AntiXss;
using System.Web.UI.WebControls;
using McGladrey.Library;
using Telerik.Web.UI;

namespace IXREMEX.wvSuite.Models
{
    public class FormFieldDateTime : FormField
    {
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            var fieldValue = Transform.ToType<DateTime?>(fieldValueObject, null);
            if (readOnly)
            {
                using (var label = new Label
                {
                    ID = FieldConfiguration.FieldName,
                    Text = AntiXssEncoder.HtmlEncode(ReadOnlyFormat(fieldValueObject), true)
                }) 
                {
                    if (!fieldValue.HasValue)
                    {
                        // Marks the empty message with its own CSS class so it can be styled apart
                        // from real dates.
                        label.CssClass = "wvNoDataMessage";
                    }
                    container.Controls.Add(label);
                }
            }
            else
            {
                using (var control = new RadDateTimePicker
                {
                    ID = FieldConfiguration.FieldName,
                    MinDate = FieldConfiguration.MinDate.Midnight(),
                    MaxDate = FieldConfiguration.MaxDate.Midnight().AddHours(23).AddMinutes(59).AddSeconds(59),
                    TabIndex = 0,
                    EnableAriaSupport = true,
                    EnableTyping = true
                })
                {
                    // "g" is the culture's short date and short time pattern, the same one
                    // ReadOnlyFormat uses.
                    control.DateInput.DateFormat = "g";
                    control.Calendar.TabIndex = 0;
                    control.Calendar.EnableKeyboardNavigation= true;
                    control.TimeView.TabIndex = 0;
                    control.TimeView.UseAccessibleHeader = true;
                    if (fieldValue.HasValue)
                    {
                        control.SelectedDate = fieldValue;
                    }
                    // Required fields are announced to assistive technology through aria-required.
                    if (FieldConfiguration.IsRequired) control.Attributes.Add("aria-required", "true");
                    container.Controls.Add(control);
                }
            }
            return null;
        }

        public override string ReadOnlyFormat(object fieldValueObject)
        {
            var fieldValue = Transform.ToType<DateTime?>(fieldValueObject, null);
            // A null value gives EmptyMessage; otherwise the value is formatted with the "g"
            // pattern.
            return !fieldValue.HasValue ? EmptyMessage : $"{fieldValue:g}";
        }

        public override bool FixLabelAssociation => true;
    }
}
