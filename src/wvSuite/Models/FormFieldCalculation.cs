/*
 * Displays calculated field values, which are never editable. GenerateValueControl adds an encoded
 * label whatever readOnly says and returns no button. ReadOnlyFormat picks a formatter by the
 * field's stored data type and borrows it from a temporary FormField of that type that shares this
 * field's configuration.
 */
using System;
using System.Web;
using System.Web.Security.AntiXss;
using System.Web.UI.WebControls;
using Asi;
using McGladrey.Library;

namespace IXREMEX.wvSuite.Models
{
    public class FormFieldCalculation : FormField
    {

        /// <summary>
        /// readOnly is not consulted; the result is always a label, so callers get null and no
        /// button control.
        /// </summary>
        public override IButtonControl GenerateValueControl(Panel container, object fieldValueObject, bool readOnly)
        {
            // The formatted value is text, so it is HTML-encoded like the other read-only labels.
            using (var label = new Label
            {
                ID = FieldConfiguration.FieldName,
                Text = AntiXssEncoder.HtmlEncode(ReadOnlyFormat(fieldValueObject), true)
            })
            {
                container.Controls.Add(label);
            }

            return null;
        }

        public override string ReadOnlyFormat(object fieldValueObject)
        {
            string fieldValue;
            switch (FieldConfiguration.FieldTypeASI)
            {
                case "Number":
                case "Int":
                case "Money":
                    // Only the date-based formatters below also receive this field's EmptyMessage;
                    // the numeric, Char and CheckBox ones are created without one.
                    fieldValue = new FormFieldNumeric { FieldConfiguration = FieldConfiguration }.ReadOnlyFormat(fieldValueObject);
                    break;
                case "Char":
                    fieldValue = new FormFieldChar { FieldConfiguration = FieldConfiguration }.ReadOnlyFormat(fieldValueObject);
                    break;
                case "CheckBox":
                    fieldValue = new FormFieldCheckbox { FieldConfiguration = FieldConfiguration }.ReadOnlyFormat(fieldValueObject);
                    break;
                case "Date":
                    fieldValue = new FormFieldDate { FieldConfiguration = FieldConfiguration, EmptyMessage = EmptyMessage }.ReadOnlyFormat(fieldValueObject);
                    break;
                case "Time":
                    fieldValue = new FormFieldTime { FieldConfiguration = FieldConfiguration, EmptyMessage = EmptyMessage }.ReadOnlyFormat(fieldValueObject);
                    break;
                case "DateTime":
                    fieldValue = new FormFieldDateTime { FieldConfiguration = FieldConfiguration, EmptyMessage = EmptyMessage }.ReadOnlyFormat(fieldValueObject);
                    break;
                default:
                    // Types with no matching formatter show this fixed text instead of the value.
                    fieldValue = "(type does not support calculations)";
                    break;
            }
            return fieldValue;
        }

    }
}
