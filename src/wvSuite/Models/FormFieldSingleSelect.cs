/*
 * Renders a field holding one code from the lookup table named by
 * FieldConfiguration.ValidationTable. In edit mode GenerateValueControl fills a DropDownList from
 * that table and selects the stored code. When the lookup yields no items, it falls back to a
 * plain text box sized by FieldLengthASI. ReadOnlyFormat maps the code to its table description,
 * and the read-only label shows that text with the raw code as its tooltip.
 */
using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.WebControls;
using McGladrey.Library;

namespace IXREMEX.wvSuite.Models
{
    /// <summary>
    /// Form field object to handle single-select lookups.
    /// </summary>
    public class FormFieldSingleSelect : FormField
    {
        /// <summary>
        /// Return the control associated with editing, then append it to the container control.
        /// </summary>
        /// <param name="container">The container control</param>
        /// <param name="fieldValueObject">Value of the field being displayed</param>
        /// <param name="readOnly">if set to <c>true</c>, display the field read only.</param>
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            // The value is read as a string with FieldLengthASI passed along, the same way
            // ReadOnlyFormat reads it.
            string fieldValue = Transform.ToType(fieldValueObject, "", FieldConfiguration.FieldLengthASI);

            if (readOnly)
            {
                using (var resultLabel = new Label
                {
                    ID = FieldConfiguration.FieldName,
                    Text = AntiXssEncoder.HtmlEncode(ReadOnlyFormat(fieldValueObject), true)
                })
                {
                    if (fieldValue.IsNullOrEmpty())
                    {
                        resultLabel.CssClass = "wvNoDataMessage";
                    }
                    else
                    {
                        resultLabel.ToolTip = fieldValue;
                    }

                    container.Controls.Add(resultLabel);
                }

                return null;
            }

            using (var combo = new DropDownList
            {
                ID = FieldConfiguration.FieldName
            })
            {
                bool addEmpty;

                // Blank item for optional fields, and for required ones still empty.
                if (FieldConfiguration.IsRequired)
                {
                    combo.Attributes.Add("aria-required", "true");
                    // A required field that already has a value gets no blank entry, so once it is
                    // set it cannot be cleared from the list.
                    addEmpty = fieldValue.IsNullOrEmpty();
                }
                else
                {
                    addEmpty = true;
                }

                MWeb.PopulateLookup(combo, FieldConfiguration.ValidationTable, addEmpty);

                // An empty list means the table gave no entries; the combo is then dropped, and
                // the text box below takes its place with the same ID.
                if (combo.Items.Count != 0)
                {
                    // The selection is reset first so that the choice comes only from
                    // SetComboToValue matching the stored code.
                    combo.SelectedIndex = -1;
                    MWeb.SetComboToValue(combo, fieldValue);

                    container.Controls.Add(combo);
                    return null;
                }
            }

            using (var txtBox = new TextBox
            {
                ID = FieldConfiguration.FieldName,
                MaxLength = FieldConfiguration.FieldLengthASI,
                Text = fieldValue
            })
            {
                // Lengths up to 100 get a single-line box; a longer one, say 250, gets a four-row
                // wrapping multi-line box.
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
                    // GetProperty returns null where the property is missing, and the ?. operator
                    // then skips the call instead of throwing.
                    typeof(Control).GetProperty("ValidateRequestMode")?.SetValue(txtBox, ValidateRequestMode.Disabled); // absent from Mono's System.Web
                }

                if (FieldConfiguration.IsRequired)
                {
                    txtBox.Attributes.Add("aria-required", "true");
                }

                container.Controls.Add(txtBox);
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
            var fieldValue = Transform.ToType(fieldValueObject, "", FieldConfiguration.FieldLengthASI);

            if (fieldValue.IsNullOrEmpty())
            {
                return this.EmptyMessage;
            }

            // Without the table the stored code is shown as it is, and no lookup is attempted.
            if (!Lookups.GenTableFound(FieldConfiguration.ValidationTable))
            {
                return fieldValue;
            }

            var validValues = Lookups.Lookup(FieldConfiguration.ValidationTable);

            // A code that is not in the table also shows raw.
            return validValues.ContainsCode(fieldValue) ? validValues.Items[fieldValue] : fieldValue;
        }
    }
}
