using System;
using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.WebControls;
using McGladrey.Library;

namespace IXREMEX.wvSuite.Models
{
    /// <summary>
    /// Form field object for character data
    /// </summary>
    public class FormFieldChar : FormField
    {
        /// <summary>
        /// Return the control asscoiated with editing, then append it to the container control.
        /// </summary>
        /// <param name="container">The container control.</param>
        /// <param name="fieldValueObject">Value of the field being displayed</param>
        /// <param name="readOnly">if set to <c>true</c>, display the field read only.</param>
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            // Converts the value to a string cut to the configured field length, so the text box
            // starts within its MaxLength.
            string fieldValue = Transform.ToType(fieldValueObject, "", FieldConfiguration.FieldLengthASI);

            if (readOnly)
            {
                using (var resultLabel = new Label
                {
                    ID = FieldConfiguration.FieldName,
                    Text = AntiXssEncoder.HtmlEncode(ReadOnlyFormat(fieldValueObject), true)
                })
                {
                    // The raw value decides the empty style, while the label text comes from
                    // ReadOnlyFormat and shows EmptyMessage when empty.
                    if (fieldValue.IsNullOrEmpty())
                    {
                        resultLabel.CssClass = "wvNoDataMessage";
                    }

                    container.Controls.Add(resultLabel);
                }

                return null;
            }

            using (var txtBox = new TextBox
            {
                ID = FieldConfiguration.FieldName,
                MaxLength = FieldConfiguration.FieldLengthASI,
                Text = fieldValue
            })
            {
                // Fields of 100 characters or fewer render as one line; longer ones become a
                // four-row wrapping text area.
                if (FieldConfiguration.FieldLengthASI <= 100)
                {
                    txtBox.CssClass = "wvSingleLineText";
                }
                else
                {
                    txtBox.TextMode = TextBoxMode.MultiLine;
                    txtBox.Rows = 4;
                    txtBox.Wrap = true;
                    txtBox.CssClass = "wvMultilineText";
                }

                if (FieldConfiguration.AllowMarkup)
                {
                    // Only fields configured to allow markup skip ASP.NET request validation for
                    // this box; all others keep it.
                    typeof(Control).GetProperty("ValidateRequestMode")?.SetValue(txtBox, ValidateRequestMode.Disabled); // absent from Mono's System.Web
                }

                if (FieldConfiguration.IsRequired)
                {
                    txtBox.Attributes.Add("aria-required", "true");
                }

                container.Controls.Add(txtBox);
            }

            // Character fields never supply a button, so the caller always gets null.
            return null;
        }

        /// <summary>
        /// Display the value as read-only by itself.
        /// </summary>
        /// <param name="fieldValueObject">Object</param>
        /// <returns>
        /// Read Only Display
        /// </returns>
        public override string ReadOnlyFormat(object fieldValueObject)
        {
            var fieldValue = Transform.ToType(fieldValueObject, "", FieldConfiguration.FieldLengthASI);
            return fieldValue.IsNullOrEmpty() ? EmptyMessage : fieldValue;
        }
    }
}
