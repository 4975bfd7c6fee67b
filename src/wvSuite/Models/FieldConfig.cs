/*
 * Holds one field's configuration, built from a single data row, and derives from it how the field
 * is rendered and expressed in SQL. The constructor reads the columns and clamps lengths and value
 * ranges by the stored data type. It also builds the CSS class string and, for calculation fields,
 * rewrites ValidationTable into a function call. FieldType ranks the validation type above the
 * stored data type, and the SQL helpers return a parameter name, a parameter type and a change
 * test, all keyed by ConfigurationSourceKey.
 */
using McGladrey.Library;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Web;

namespace IXREMEX.wvSuite.Models
{
    public class FieldConfig
    {
        public readonly int ConfigurationSourceKey;
        public readonly string FieldName;
        public readonly bool IsRequired;
        public readonly string BaseCss;
        public readonly string DescriptionBefore;
        public readonly string DescriptionAfter;
        public readonly string Prompt;
        public readonly List<string> RolesRequiredEdit;
        public readonly List<string> RolesRequiredView;
        public readonly List<string> RolesRequiredEditNew;
        public readonly List<string> RolesRequiredViewNew;
        public readonly bool ShowInGrid;
        public readonly int SortPosition;
        public readonly bool StartNewColumn;
        public readonly string ToolTip;
        public readonly string ValidationTable;
        public readonly ValidationType ValidationType;
        public readonly string FieldTypeASI;
        public readonly int FieldLengthASI;
        public readonly int DecimalPositionsASI;
        public readonly bool MultiSelectASI;
        /// <summary>
        /// Left writable, unlike the values read from the row, and not set by the constructor;
        /// IsDisplayed is true unless both are NoAccess.
        /// </summary>
        public AccessControl.Level AccessNew;
        public AccessControl.Level AccessEdit;
        public readonly bool AllowMarkup;
        public readonly decimal MinNumeric;
        public readonly decimal MaxNumeric;
        public readonly decimal NumericIncrement;
        public readonly DateTime MinDate;
        public readonly DateTime MaxDate;
        public bool HasValidator = false;

        public bool IsCalculation => ValidationType == ValidationType.SQLFUNCTION
                                     && !ValidationTable.IsNullOrEmpty();

        /// <summary>
        /// A lookup needs a GENTABLE validation type and a table name that is listed in the
        /// "::Index" lookup and has at least one item. Otherwise FieldType falls back to the stored
        /// data type. Lookups.Lookup is called on every read of this property.
        /// </summary>
        public bool IsLookup => ValidationType == ValidationType.GENTABLE
                                && !ValidationTable.IsNullOrEmpty()
                                && Lookups.Lookup("::Index").ContainsCode(ValidationTable)
                                && Lookups.Lookup(ValidationTable).Items.Count > 0;

        public bool IsUpload => ValidationType == ValidationType.UPLOAD
                                && !ValidationTable.IsNullOrEmpty();


        public bool IsFindId => ValidationType == ValidationType.FINDID
                                && !ValidationTable.IsNullOrEmpty();


        public bool IsDisplayed => AccessNew != AccessControl.Level.NoAccess || AccessEdit != AccessControl.Level.NoAccess;


        /// <summary>
        /// The checks run in a fixed order, so the validation type wins over the data type. A
        /// SQLFUNCTION field with a table name is a Calculation even when FIELD_TYPE is "Money",
        /// and a lookup maps to MultiSelect or SingleSelect by MULTI_SELECT. Any FIELD_TYPE not
        /// listed gives Undefined.
        /// </summary>
        public FieldType FieldType
        {
            get
            {
                if (IsCalculation)
                    return FieldType.Calculation;
                if (IsFindId)
                    return FieldType.FindId;
                if (IsUpload)
                    return FieldType.Upload;
                if (IsLookup)
                    return MultiSelectASI ? FieldType.MultiSelect : FieldType.SingleSelect;

                switch (FieldTypeASI)
                {
                    case "Date":
                        return FieldType.Date;
                    case "Time":
                        return FieldType.Time;
                    case "DateTime":
                        return FieldType.DateTime;
                    case "Number":
                        return FieldType.Number;
                    case "Int":
                        return FieldType.Int;
                    case "Money":
                        return FieldType.Money;
                    case "CheckBox":
                        return FieldType.Checkbox;
                    case "Char":
                        return FieldType.Text;
                    default:
                        return FieldType.Undefined;
                }
            }
        }

        public FieldConfig(DataRow dr)
        {
            ConfigurationSourceKey = Transform.ColumnToType(dr, "SEQN", 0);
            FieldName = Transform.ColumnToType(dr, "FIELD_NAME", "", 30).Trim();
            IsRequired = Transform.ColumnToType(dr, "FIELD_REQUIRED", false);
            DescriptionBefore = Transform.ColumnToType(dr, "DESCRIPTION_BEFORE", "", 2048);
            DescriptionAfter = Transform.ColumnToType(dr, "DESCRIPTION_AFTER", "", 2048);
            Prompt = Transform.ColumnToType(dr, "PROMPT", "", 255);
            RolesRequiredEdit = Transform.ColumnToType(dr, "ROLES_REQUIRED_EDIT", "", 255).SplitTrim();
            RolesRequiredView = Transform.ColumnToType(dr, "ROLES_REQUIRED_VIEW", "", 255).SplitTrim();
            RolesRequiredEditNew = Transform.ColumnToType(dr, "ROLES_REQUIRED_EDIT_NEW", "", 255).SplitTrim();
            RolesRequiredViewNew = Transform.ColumnToType(dr, "ROLES_REQUIRED_VIEW_NEW", "", 255).SplitTrim();
            ShowInGrid = Transform.ColumnToType(dr, "SHOW_IN_GRID", false);
            SortPosition = Transform.ColumnToType(dr, "SORT_POSITION", 0);
            StartNewColumn = Transform.ColumnToType(dr, "NEW_COLUMN", false);
            ToolTip = Transform.ColumnToType(dr, "TOOLTIP", "", 255);
            ValidationTable = Transform.ColumnToType(dr, "VALIDATION_TABLE", "", 255).Trim();
            ValidationType = Transform.ColumnToType(dr, "VALIDATION_TYPE", "", 30).ToEnum(ValidationType.Undefined);
            FieldTypeASI = Transform.ColumnToType(dr, "FIELD_TYPE", "", 10).Trim();
            FieldLengthASI = Transform.ColumnToType(dr, "FIELD_LENGTH", 0);
            DecimalPositionsASI = Transform.ColumnToType(dr, "DECIMAL_POSITIONS", 0);
            MultiSelectASI = Transform.ColumnToType(dr, "MULTI_SELECT", false);
            AllowMarkup = Transform.ColumnToType(dr, "ALLOW_MARKUP", false);
            var minVal = Transform.ColumnToType(dr, "RANGE_MINIMUM", "", 30);
            var maxVal = Transform.ColumnToType(dr, "RANGE_MAXIMUM", "", 30);
            // Negative increments are clamped to 0 before the per-type rounding below.
            var increment = Transform.ColumnToType(dr, "NUMERIC_INCREMENT", 0m).Constrain(0, decimal.MaxValue);
            // Number keeps a length of 0–38 and 0–15 decimals, Char keeps at least 1 character and
            // no decimals, and every other type has both set to 0. DecimalPositionsASI must be
            // settled here because the Number branch below rounds the increment with it.
            switch (FieldTypeASI)
            {
                case "Number":
                    FieldLengthASI = FieldLengthASI.Constrain(0, 38);
                    DecimalPositionsASI = DecimalPositionsASI.Constrain(0, 15);
                    break;
                case "Char":
                    FieldLengthASI = FieldLengthASI.Constrain(1, int.MaxValue);
                    DecimalPositionsASI = 0;
                    break;
                default:
                    FieldLengthASI = 0;
                    DecimalPositionsASI = 0;
                    break;
            }
            // Range text defaults to the type's own limits, and a maximum below the minimum is
            // replaced by that limit rather than rejected. E.g. a Number with minimum "10" and
            // maximum "5" gets MinNumeric 10 and MaxNumeric decimal.MaxValue, and with 2 decimals
            // an increment of 0.125 rounds to 0.13.
            switch (FieldTypeASI)
            {
                case "Number":
                    MinNumeric = Transform.ToType(minVal, decimal.MinValue);
                    var maxDecimal = Transform.ToType(maxVal, decimal.MaxValue);
                    MaxNumeric = maxDecimal >= MinNumeric ? maxDecimal : decimal.MaxValue;
                    NumericIncrement = Math.Round(increment, DecimalPositionsASI, MidpointRounding.AwayFromZero);
                    break;
                case "Int":
                    // An Int field that is also an upload keeps 0 for its minimum, maximum and
                    // increment.
                    if (IsUpload) { break; }
                    MinNumeric = Transform.ToType(minVal, int.MinValue);
                    var maxInt = Transform.ToType(maxVal, int.MaxValue);
                    MaxNumeric = maxInt >= MinNumeric ? maxInt : int.MaxValue;
                    NumericIncrement = Math.Round(increment, 0, MidpointRounding.AwayFromZero);
                    break;
                case "Money":
                    // Money limits are SqlMoney's range cut to whole units, and the increment
                    // keeps at most 4 decimals, matching the money type's scale.
                    MinNumeric = Transform.ToType(minVal, Math.Truncate(SqlMoney.MinValue.Value));
                    var maxMoney = Transform.ToType(maxVal, Math.Truncate(SqlMoney.MaxValue.Value));
                    MaxNumeric = maxMoney >= MinNumeric ? maxMoney : Math.Truncate(SqlMoney.MaxValue.Value);
                    NumericIncrement = Math.Round(increment, 4, MidpointRounding.AwayFromZero);
                    break;
                default:
                    MinNumeric = 0m;
                    MaxNumeric = 0m;
                    NumericIncrement = 0m;
                    break;
            }
            // Date and DateTime read their bounds from the same range columns, and an inverted
            // maximum falls back to SqlDateTime.MaxValue; all other types get the full SqlDateTime
            // range.
            if (FieldTypeASI.IsIn(new[] { "Date", "DateTime" }))
            {
                MinDate = Transform.ToType(minVal, (DateTime) SqlDateTime.MinValue).Midnight();
                var maxDateTime = Transform.ToType(maxVal, (DateTime) SqlDateTime.MaxValue).Midnight();
                MaxDate = maxDateTime >= MinDate ? maxDateTime : (DateTime) SqlDateTime.MaxValue;
            }
            else
            {
                MinDate = (DateTime) SqlDateTime.MinValue;
                MaxDate = (DateTime) SqlDateTime.MaxValue;
            }
            var customCss = Transform.ColumnToType(dr, "CUSTOM_CSS", "", 100).Trim();
            // FieldType is read here, so ValidationType and ValidationTable must already be set.
            // E.g. a required Money field AMOUNT with custom CSS "big" gives "wvf_AMOUNT wvd_Money
            // wvt_Money wvRequired big".
            BaseCss = "wvf_" + FieldName +
                        " wvd_" + FieldTypeASI +
                        " wvt_" + FieldType +
                        (IsRequired ? " wvRequired" : "") +
                        (customCss.IsNullOrEmpty() ? "" : " " + customCss);
            if (!IsCalculation)
                return;
            // Only calculation fields get here. The name gains a schema when it has none and then
            // the (SEQN) argument, so "MyCalc" becomes "dbo.MyCalc(SEQN)" and "x.MyCalc" becomes
            // "x.MyCalc(SEQN)". BaseCss, built above, is unaffected because IsCalculation only
            // needs a non-empty name.
            ValidationTable = ValidationTable.Contains(".") ? ValidationTable : "dbo." + ValidationTable;
            ValidationTable = ValidationTable.Contains("(SEQN)") ? ValidationTable : ValidationTable + "(SEQN)";
        }

        public string ParameterName => $"@wv{ConfigurationSourceKey}";

        /// <summary>
        /// Maps the stored data type to a SQL Server type name; a Char field of length 50 gives
        /// "varchar(50)", and unknown types give "varchar(max)".
        /// </summary>
        public string SqlParameterType()
        {
            switch (FieldTypeASI)
            {
                case "Number":
                    return "float";
                case "Money":
                    return "money";
                case "Int":
                    return "int";
                case "CheckBox":
                    return "bit";
                case "Date":
                case "Time":
                case "DateTime":
                    return "datetime";
                case "Char":
                    return $"varchar({FieldLengthASI})";
                default:
                    return "varchar(max)";
            }
        }

        public string SqlCheckIfChanged()
        {
            if (FieldTypeASI.IsIn(new[] {"Date", "Time", "DateTime"}))
            {
                return $"([{FieldName}] is null and @calc_{ConfigurationSourceKey} is not null)" +
                    $" or ([{FieldName}] is not null and @calc_{ConfigurationSourceKey} is null)" +
                    $" or ([{FieldName}] != @calc_{ConfigurationSourceKey})";
            }
            if ((FieldTypeASI == "Char") && (FieldLengthASI > 255))
            {
                return $"([{FieldName}] is null and @calc_{ConfigurationSourceKey} is not null)" +
                    $" or ([{FieldName}] is not null and @calc_{ConfigurationSourceKey} is null)" +
                    $" or ([{FieldName}] != @calc_{ConfigurationSourceKey})";
            }

            return $"[{FieldName}] != @calc_{ConfigurationSourceKey}";

        }


    }
}
