using System;
using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.WebControls;
using McGladrey.Library;
using Telerik.Web.UI;

namespace IXREMEX.wvSuite.Models
{
    /// <summary>
    /// Form field object to handle time fields.
    /// </summary>
    public class FormFieldTime : FormField
    {
        /// <summary>
        /// Return the control associated with editing, then append it to the container control.
        /// </summary>
        /// <param name="container">The container control.</param>
        /// <param name="fieldValueObject">Value of the field being displayed</param>
        /// <param name="readOnly">if set to <c>true</c>, display the field read only.</param>
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            // Only the time part is used; the stored date is ignored.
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
                        label.CssClass = "wvNoDataMessage";
                    }

                    container.Controls.Add(label);
                }

                return null;
            }

            using (var control = new RadTimePicker
            {
                ID = FieldConfiguration.FieldName,
                DateInput = { DateFormat = "t" },
                MinDate = new DateTime(1900, 1, 1, 0, 0, 0),
                MaxDate = new DateTime(1900, 1, 1, 23, 59, 59),
                TimeView = { TabIndex = 0 },
                TabIndex = 0,
                EnableAriaSupport = true,
                EnableTyping = true
            })
            {
                if (fieldValue.HasValue)
                {
                    // The time is moved onto the same fixed date so it falls inside the picker's
                    // range.
                    control.SelectedDate = new DateTime(1900, 1, 1, fieldValue.Value.Hour, fieldValue.Value.Minute, fieldValue.Value.Second);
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
            // Short time in the current culture, for example 2:30 PM under en-US.
            return !fieldValue.HasValue ? EmptyMessage : string.Format("{0:t}", fieldValue);
        }

        /// <summary>
        /// Gets a value indicating whether to provide a unique ID to the field enabling the label to focus the control.
        /// </summary>
        public override bool FixLabelAssociation => true;
    }
}
