/*
 * Chooses the FormField subclass for a field from its computed FieldType, gives it the part's
 * matching empty-value message, and attaches the field configuration last.
 */
namespace IXREMEX.wvSuite.Models
{
    public static class FormFieldFactory
    {
        public static FormField CreateFormField(FieldConfig config, PartConfigurations partConfig)
        {
            FormField ffield;
            // FieldType is evaluated once here; for lookups it calls Lookups, so the choice
            // reflects the lookup data at creation time.
            switch (config.FieldType)
            {
                case FieldType.Calculation:
                    // Calculation fields take the date empty message, which FormFieldCalculation
                    // passes on only to its date-based formatters.
                    ffield = new FormFieldCalculation {EmptyMessage = partConfig.EmptyMessageDate};
                    break;
                case FieldType.FindId:
                    ffield = new FormFieldId { EmptyMessage = partConfig.EmptyMessageLookupId };
                    break;
                case FieldType.Upload:
                    ffield = new FormFieldUpload { EmptyMessage = partConfig.EmptyMessageUpload };
                    break;
                case FieldType.MultiSelect:
                    ffield = new FormFieldMultiSelect { EmptyMessage = partConfig.EmptyMessageLookupMulti };
                    break;
                case FieldType.SingleSelect:
                    ffield = new FormFieldSingleSelect { EmptyMessage = partConfig.EmptyMessageLookupSingle };
                    break;
                case FieldType.Date:
                    ffield = new FormFieldDate {EmptyMessage = partConfig.EmptyMessageDate};
                    break;
                case FieldType.Time:
                    ffield = new FormFieldTime {EmptyMessage = partConfig.EmptyMessageDate};
                    break;
                case FieldType.DateTime:
                    ffield = new FormFieldDateTime {EmptyMessage = partConfig.EmptyMessageDate};
                    break;
                case FieldType.Checkbox:
                    // Checkbox and numeric fields are created without an EmptyMessage.
                    ffield = new FormFieldCheckbox();
                    break;
                case FieldType.Number:
                case FieldType.Int:
                case FieldType.Money:
                    ffield = new FormFieldNumeric();
                    break;
                case FieldType.Text:
                    ffield = new FormFieldChar {EmptyMessage = partConfig.EmptyMessageFreeForm };
                    break;
                // Undefined and any other type fall back to free-form text, the same as Text.
                default:
                    ffield = new FormFieldChar { EmptyMessage = partConfig.EmptyMessageFreeForm };
                    break;
            }
            // Set after the switch so every branch, including the fallback, gets the
            // configuration.
            ffield.FieldConfiguration = config;
            return ffield;
        }
    }
}
