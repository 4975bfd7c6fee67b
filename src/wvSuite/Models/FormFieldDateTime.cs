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
            // A null or unconvertible value becomes null and is shown as the empty message.
            var fieldValue = Transform.ToType<DateTime?>(fieldValueObject, null);
            if (readOnly)
            {
                // Disposing right after adding is fine; the container holds the reference and
                // renders it later.
                using (var l = new Label
                {
                    ID = FieldConfiguration.FieldName,
                    Text = AntiXssEncoder.HtmlEncode(ReadOnlyFormat(fieldValueObject), true)
                }) 
                {
                    // Empty values get a distinct CSS class so styling can tell them from real
                    // dates.
                    if (!fieldValue.HasValue)
                    {
                        l.CssClass = "wvNoDataMessage";
                    }
                    container.Controls.Add(l);
                }
            }
            else
            {
                using (var i = new RadDateTimePicker
                {
                    ID = FieldConfiguration.FieldName,
                    MinDate = FieldConfiguration.MinDate.Midnight(),
                    MaxDate = FieldConfiguration.MaxDate.Midnight().AddHours(23).AddMinutes(59).AddSeconds(59),
                    TabIndex = 0,
                    EnableAriaSupport = true,
                    EnableTyping = true
                })
                {
                    // "g" is the culture's short date plus short time, matching ReadOnlyFormat so
                    // edit and display agree.
                    i.DateInput.DateFormat = "g";
                    i.Calendar.TabIndex = 0;
                    i.Calendar.EnableKeyboardNavigation= true;
                    i.TimeView.TabIndex = 0;
                    i.TimeView.UseAccessibleHeader = true;
                    if (fieldValue.HasValue)
                    {
                        i.SelectedDate = fieldValue;
                    }
                    if (FieldConfiguration.IsRequired) i.Attributes.Add("aria-required", "true");
                    container.Controls.Add(i);
                }
            }
            // Date-time fields supply no default button.
            return null;
        }

        public override string ReadOnlyFormat(object fieldValueObject)
        {
            var fieldValue = Transform.ToType<DateTime?>(fieldValueObject, null);
            // Example: 5 March 2024 14:30 in en-US becomes "3/5/2024 2:30 PM".
            return !fieldValue.HasValue ? EmptyMessage : $"{fieldValue:g}";
        }

        public override bool FixLabelAssociation => true;
    }
}
