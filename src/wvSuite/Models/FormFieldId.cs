using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.WebControls;
using McGladrey.Library;

namespace IXREMEX.wvSuite.Models
{
    /// <summary>
    /// Form field object for ID type contact.
    /// </summary>
    public class FormFieldId : FormField
    {
        /// <summary>
        /// Return the control asscoiated with editing, then append it to the container control.
        /// </summary>
        /// <param name="container">The container control.</param>
        /// <param name="fieldValueObject">Value of the field being displayed</param>
        /// <param name="readOnly">if set to <c>true</c>, display the field read only.</param>
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            // The lookup holds a contact ID in a text field, so anything not Char of length 10 or
            // more gets a message instead of an editor.
            if (FieldConfiguration.FieldTypeASI != "Char" || FieldConfiguration.FieldLengthASI < 10)
            {
                using (var resultLabel = new Label
                {
                    Text = "FindID fields must be Char 10 or longer.",
                    CssClass = "wvNoDataMessage"
                })
                {
                    container.Controls.Add(resultLabel);
                }

                return null;
            }

            // A null value (no ID saved) reads as empty.
            string fieldValue = fieldValueObject?.ToString();

            // The name label shows in both modes; the ID itself never appears as visible text.
            using (var displayLabel = new Label
            {
                ID = FieldConfiguration.FieldName + "_wvSuiteDisplay",
                Text = AntiXssEncoder.HtmlEncode(ReadOnlyFormat(fieldValueObject), true)
            })
            {
                if (fieldValue.IsNullOrEmpty())
                {
                    displayLabel.CssClass = "wvNoDataMessage";
                }

                container.Controls.Add(displayLabel);
            }

            if (readOnly)
            {
                return null;
            }

            // The editable ID is a Char text box that is made hidden, so the value still posts
            // back while users see only the name.
            var fieldToControl = new FormFieldChar { FieldConfiguration = this.FieldConfiguration };
            fieldToControl.GenerateValueControl(container, fieldValue, false);
            // This relies on FormFieldChar adding exactly one control last to the container.
            container.Controls[container.Controls.Count - 1].Visible = false;

            using (var imageButton = new ImageButton
            {
                ID = FieldConfiguration.FieldName + "_wvSuiteIDLookup",
                ImageUrl = "~/iParts/McGladrey/wvSuite/find_id.png",
                ImageAlign = ImageAlign.Middle,
                ToolTip = "Click to Search",
                AlternateText = "Search",
                Visible = true,
                Enabled = true
            })
            {
                container.Controls.Add(imageButton);

                // The returned button lets the caller wire up the search action; this is the only
                // field type shown that returns one.
                return imageButton;
            }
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
            string fieldValue = fieldValueObject?.ToString();

            if (fieldValue.IsNullOrEmpty())
            {
                return this.EmptyMessage;
            }

            var contact = ContactDetails.GetContact(fieldValue, false);

            // The ID must come back unchanged; any other result is reported as an invalid contact.
            if (string.Equals(contact.ID, fieldValue))
            {
                return contact.RecordName;
            }

            return string.Format("Invalid contact {0}", fieldValue);
        }
    }
}
