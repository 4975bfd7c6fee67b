using System.Web.UI;
using System.Web.UI.WebControls;
using McGladrey.Library;

namespace IXREMEX.wvSuite.Models
{
    /// <summary>
    /// Form field object to handle checkbox control.
    /// </summary>
    /// <seealso cref="IXREMEX.wvSuite.Models.FormField" />
    public class FormFieldCheckbox : FormField
    {
        /// <summary>
        /// Return the control asscoiated with editing, then append it to the container control.
        /// </summary>
        /// <param name="container">The container control.</param>
        /// <param name="fieldValueObject">Value of the field being displayed</param>
        /// <param name="readOnly">if set to <c>true</c>, display the field read only.</param>
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            // A value that cannot be read as true is shown unchecked.
            var isChecked = Transform.ToType(fieldValueObject, false);

            using (var control = new CheckBox
            {
                ID = FieldConfiguration.FieldName,
                Checked = isChecked
            })
            {
                if (readOnly)
                {
                    // Read-only shows the same checkbox disabled rather than a label, so no empty
                    // style applies.
                    control.Enabled = false;
                }
                else if (FieldConfiguration.IsRequired)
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
            var isChecked = Transform.ToType(fieldValueObject, false);
            // Read-only text is always "Yes" or "No"; an empty value reads as "No", never as
            // EmptyMessage.
            return !isChecked ? "No" : "Yes";
        }
    }
}
