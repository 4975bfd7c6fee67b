/*
 * Renders a field that holds several codes as one comma-separated string and checks them against
 * the lookup table named by FieldConfiguration.ValidationTable. In read-only mode
 * GenerateValueControl adds a label whose text comes from ReadOnlyFormat. In edit mode it adds a
 * multi-select ListBox built from the table's entries, with the stored codes preselected.
 * ReadOnlyFormat turns each stored code into its table description.
 */
using System.Collections.Generic;
using System.Text;
using System.Web.Security.AntiXss;
using System.Web.UI;
using System.Web.UI.WebControls;
using McGladrey.Library;

namespace IXREMEX.wvSuite.Models
{
    /// <summary>
    /// Form field object to handle multi-select fields.
    /// </summary>
    public class FormFieldMultiSelect : FormField
    {
        /// <summary>
        /// Return the control asscoiated with editing, then append it to the container control.
        /// </summary>
        /// <param name="container">The container control</param>
        /// <param name="fieldValueObject">Value of the field being displayed</param>
        /// <param name="readOnly">if set to <c>true</c>, display the field read only.</param>
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            // The stored value is a comma-separated list of codes, and SplitTrim breaks it into
            // the list that decides which entries start selected.
            string fieldValue = fieldValueObject.ToString();
            GenTable validValues = Lookups.Lookup(FieldConfiguration.ValidationTable);
            var values = new List<string>(fieldValue.SplitTrim(','));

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
                        // The tooltip keeps the raw codes while the label text shows their
                        // descriptions.
                        resultLabel.ToolTip = fieldValue;
                    }

                    container.Controls.Add(resultLabel);
                }

                return null;
            }

            var listBox = new ListBox
            {
                ID = FieldConfiguration.FieldName,
                SelectionMode = ListSelectionMode.Multiple
            };

            foreach (var option in validValues.Items)
            {
                // Each table entry becomes an item with the description as its text and the code
                // as its value, so the posted selection carries codes.
                var item = new ListItem(option.Value, option.Key);

                // List.Contains compares strings exactly, so a stored code that differs in case
                // from the table key is not preselected.
                if (values.Contains(option.Key))
                {
                    item.Selected = true;
                }

                listBox.Items.Add(item);
            }

            // The visible height follows the number of options, passed through Constrain with 2
            // and 8 as bounds.
            listBox.Rows = listBox.Items.Count.Constrain(2, 8);

            if (FieldConfiguration.IsRequired)
            {
                listBox.Attributes.Add("aria-required", "true");
            }

            container.Controls.Add(listBox);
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
            var fieldValue = fieldValueObject.ToString();

            if (fieldValue.IsNullOrEmpty())
            {
                return EmptyMessage;
            }

            var validValues = Lookups.Lookup(FieldConfiguration.ValidationTable);
            bool separatorDue = false;
            var displayStr = new StringBuilder();

            foreach (var key in new List<string>(fieldValue.SplitTrim(',')))
            {
                // A separator goes before every key except the first, so a single code produces no
                // comma.
                if (separatorDue)
                {
                    displayStr.Append(", ");
                }

                // A code found in the table shows its description and any other code shows as
                // stored; with A mapped to Alpha and no entry for Z, "A,Z" yields "Alpha, Z".
                displayStr.Append(validValues.Items.ContainsKey(key) ? validValues.Items[key] : key);
                separatorDue = true;
            }

            return displayStr.ToString();
        }
    }
}
