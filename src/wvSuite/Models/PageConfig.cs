/*
 * Holds the field configuration of one page part, built up row by row through AddField, and turns
 * it into T-SQL text. AddField computes role-based access for new and existing records. It files
 * each field into display and calculation dictionaries, whose keys start at 1 in the order of the
 * calls. All AddField calls should come first, because the query builders read those dictionaries.
 * The scripts refer to @id, @selector, @seqn and @pagekey/@pagepart, which the executing code must
 * supply.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using McGladrey.Library;
using Telerik.Web.UI;

namespace IXREMEX.wvSuite.Models {
    public class PageConfig {
        /// <summary>
        /// Keyed 1, 2, 3… from _calculationCount; the builders iterate Values in this insertion
        /// order.
        /// </summary>
        private readonly Dictionary<int, FieldConfig> _calculations = new Dictionary<int, FieldConfig>();
        private int _calculationCount = 0;
        /// <summary>
        /// Keyed by a 1-based display position from _displayCount, so keys are consecutive only
        /// among displayed fields.
        /// </summary>
        public readonly Dictionary<int, FieldConfig> DisplayFields = new Dictionary<int, FieldConfig>();
        private int _displayCount = 0;
        public bool HasUpdatedBy;
        public bool HasUpdatedDate;
        // ID of logged in user, used for role check.
        private string Id { get; }
        // for downstream use
        public bool NeedsSaveButtonRow;
        // true if at least one field in this PagePart has (non-trivial) validation.
        public bool NeedsValidationSummary { get { return DisplayFields.Values.Any(fieldConfig => fieldConfig.HasValidator); } }
        // PART_TYPE SIMPLE, EXPANDED or GRID
        public MultiInstanceType PartType { get; }
        public string PagePart { get; }
        public string PostSaveProcedure { get; }
        // simple, expanded, or grid version of the table.
        public string SqlTable { get; }

        // field name to order in display fields, for hiding (in expanded tables)
        public readonly Dictionary<string, int> UniqueFields = new Dictionary<string, int>();

        /// <summary>
        /// Leaves Id, PagePart, SqlTable and PartType at their defaults, so role checks and the
        /// query builders have no table or part to work with.
        /// </summary>
        public PageConfig() {
            // Nothing
        }

        public PageConfig(string loggedInId, string pagePart, PagePartInfo pagePartInfo) {
            Id = loggedInId;
            PagePart = pagePart;
            SqlTable = pagePartInfo.TableName;
            PartType = pagePartInfo.TableType;
            PostSaveProcedure = pagePartInfo.PostSaveProcedure;
        }

        /// <summary>
        /// Add the non-ugly fields, in the order of the identity column.
        /// </summary>
        /// <param name="row"></param>
        public bool AddField(DataRow row) {
            // Access is computed twice because a new record and an existing record have separate
            // view and edit role lists.
            FieldConfig fieldConfig = new FieldConfig(row);
            fieldConfig.AccessNew = AccessControl.RoleAccess(Id, fieldConfig.RolesRequiredViewNew,
                fieldConfig.RolesRequiredEditNew);
            fieldConfig.AccessEdit = AccessControl.RoleAccess(Id, fieldConfig.RolesRequiredView,
                fieldConfig.RolesRequiredEdit);

            // Make sure these field are read-only, and only display if they already exist.
            if (fieldConfig.FieldName.IsIn("WV_CREATED_BY", "WV_CREATED_DATE", "WV_UPDATED_BY", "WV_UPDATED_DATE")
                || fieldConfig.IsCalculation) {
                // Only RW is lowered to ReadOnly; a level that already hides the field is left
                // alone.
                if (fieldConfig.AccessNew == AccessControl.Level.RW) {
                    fieldConfig.AccessNew = AccessControl.Level.ReadOnly;
                }
                if (fieldConfig.AccessEdit == AccessControl.Level.RW) {
                    fieldConfig.AccessEdit = AccessControl.Level.ReadOnly;
                }
            }

            // only displayed or required calculations should be synced.
            if (fieldConfig.IsCalculation) {
                // A calculation that is neither displayed nor required is never recalculated.
                if (fieldConfig.IsDisplayed || fieldConfig.IsRequired) {
                    // Add to calculations
                    _calculationCount++;
                    _calculations.Add(_calculationCount, fieldConfig);
                }
            }

            // and for display:
            if (!fieldConfig.IsDisplayed) {
                // A hidden calculation can still have been registered above, so false only means
                // "not displayed".
                return false;
            }
            _displayCount++;
            DisplayFields.Add(_displayCount, fieldConfig);
            // add fields by unique name for reference (e.g. hiding)
            if (!UniqueFields.ContainsKey(fieldConfig.FieldName)) {
                UniqueFields.Add(fieldConfig.FieldName, _displayCount);
            }
            return true;
        }

        public bool HasCalculations() {
            return _calculations.Count > 0;
        }

        // returns an update query for this page that performs all calculations.
        public string GetCalculationUpdateQuery() {
            // An empty string lets callers append the result to a batch without checking first.
            if (!HasCalculations()) {
                return "";
            }

            StringBuilder script = new StringBuilder();

            string whereClause;

            // Chooses how rows are matched: by ID only for Simple, ID plus SELECTOR_SINGLE for
            // Expanded, and ID plus SELECTOR_MULTI plus SEQN for a single Grid row.
            switch (PartType) {
            case MultiInstanceType.Expanded:
                whereClause = " where [ID] = @id and SELECTOR_SINGLE = @selector";
                break;
            case MultiInstanceType.Grid:
                whereClause = " where [ID] = @id and SELECTOR_MULTI = @selector and SEQN = @seqn";
                break;
            case MultiInstanceType.Simple:
                whereClause = " where [ID] = @id";
                break;
            default:
                // Any other enum value throws instead of producing an update with no row filter.
                throw new ConstraintException("GetCalculationUpdateQuery cannot interpret multi-instance type.");
            }

            // declares
            foreach (FieldConfig fieldConfig in _calculations.Values) {
                // One variable per calculation, named after its configuration key so names cannot
                // clash even when field names repeat.
                script.AppendLineFormat(@"declare @calc_{0} {1};", fieldConfig.ConfigurationSourceKey, fieldConfig.SqlParameterType());
            }

            // first select them all out to a variable
            script.Append("select");
            bool first = true;
            foreach (FieldConfig fieldConfig in _calculations.Values) {
                // The comma goes in front of every entry after the first, so the list never ends
                // with a trailing comma.
                script.AppendLineFormat(@"{2} @calc_{0} = [{1}]", fieldConfig.ConfigurationSourceKey, fieldConfig.FieldName, first ? "" : ",");
                first = false;
            }
            script.AppendLineFormat(@" from dbo.[{0}]", SqlTable).AppendLine(whereClause);

            foreach (FieldConfig fieldConfig in _calculations.Values) {
                // Each calculation runs in its own try/catch with ValidationTable as the
                // expression. One failing expression prints a message and the rest still run.
                script.AppendLine("begin try")
                    .AppendLineFormat(@"  select @calc_{0} = {1}", fieldConfig.ConfigurationSourceKey, fieldConfig.ValidationTable)
                    .AppendLineFormat(@"  from dbo.[{0}]", SqlTable).AppendLine(whereClause)
                    .AppendLine("end try")
                    .AppendLine("begin catch")
                    .AppendLineFormat("  print 'Error calculating field [{0}] from function {1} (Configuration row {2})';",
                        fieldConfig.FieldName, fieldConfig.ValidationTable, fieldConfig.ConfigurationSourceKey)
                    .AppendLine("end catch");
            }
            script.AppendLineFormat("update dbo.[{0}]", SqlTable).AppendLine(" set");

            // next, update all fields that changed
            first = true;
            foreach (FieldConfig fieldConfig in _calculations.Values) {
                script.AppendLineFormat("{2} [{0}] = @calc_{1}", fieldConfig.FieldName, fieldConfig.ConfigurationSourceKey, first ? "" : ",");
                first = false;
            }
            // "1 = 0" gives each change check something to follow with " or". With two
            // calculations this gives "and (1 = 0 or c1 or c2);", so rows where nothing changed
            // are not updated.
            script.AppendLine(whereClause)
                  .AppendLine(" and (1 = 0");
            foreach (FieldConfig fieldConfig in _calculations.Values) {
                script.AppendLineFormat(" or {0}", fieldConfig.SqlCheckIfChanged());
            }
            script.AppendLine(");");
            return script.ToString();
        }

        // returns a select query for all displayed fields for this PagePart.
        public string GetSelectQuery() {
            // Every part type except Expanded throws here, so the Grid and Simple handling below
            // is only reached for Expanded.
            if (PartType != MultiInstanceType.Expanded) {
                throw new NotImplementedException("GetSelectQuery only supports Expanded at this time.");
            }
            int count = 0;
            StringBuilder script = new StringBuilder();
            Dictionary<string, int> alreadySelectedFields = new Dictionary<string, int>();
            if (PartType.IsIn(MultiInstanceType.Expanded, MultiInstanceType.Grid)) {
                // Turns the page key and part name into the selector that the where clause matches
                // on.
                script.AppendLine("declare @selector nvarchar(50);");
                script.AppendLine("select @selector = dbo.fr_wv_SeqnToSelector(@pagekey, @pagepart);");
            }
            script.Append("select ");
            foreach (FieldConfig fieldConfig in DisplayFields.Values) {
                // Fields with empty names or repeated names are skipped so that each column is
                // selected once.
                if (string.IsNullOrEmpty(fieldConfig.FieldName) || alreadySelectedFields.ContainsKey(fieldConfig.FieldName)) {
                    // skip fields that are already added.
                    continue;
                }
                script.AppendLineFormat("  [{0}],", fieldConfig.FieldName);
                alreadySelectedFields.Add(fieldConfig.FieldName, count++);
            }
            // With no columns a SQL comment is returned instead of an invalid select.
            if (count < 1) {
                return string.Format("/* GetSelectQuery: PagePart {0}, type {1} does not contain any fields */", PagePart, PartType);
            }

            // Every field line ends with a comma, and this line follows them, so the last comma is
            // always used. For example "[A]," then "SEQN, @selector".
            script.AppendLine(@"  SEQN, @selector as 'SELECTOR_ANY'");
            script.AppendLineFormat(@" from dbo.[{0}]", SqlTable);
            script.AppendLine(@" where ID = @id");

            switch (PartType) {
            case MultiInstanceType.Expanded:
                script.Append(@" and SELECTOR_SINGLE = @selector;");
                break;
            case MultiInstanceType.Grid:
                script.Append(@" and SELECTOR_MULTI = @selector;");
                break;
            case MultiInstanceType.Simple:
                script.Append(@";");
                break;
            }

            return script.ToString();
        }

        // return an update query for fields in this pagepart, including calculations.
        public string GetUpdateQuery() {
            // Always throws; callers must not use it yet.
            throw new NotImplementedException("GetUpdateQuery not implemented");
        }

        // return an execution query for the post update procedure, including robust error handling
        public string GetPostUpdateProcedure() {
            string postSaveProcedure = PostSaveProcedure;
            // A null or empty procedure gives an empty string, so nothing runs after a save.
            if (postSaveProcedure.IsNullOrEmpty()) {
                return "";
            }
            // The check ignores case, so "EXEC pr_x" is left as it is, while "pr_x @id" becomes
            // "exec pr_x @id".
            if (!postSaveProcedure.ToLower().StartsWith("exec ", StringComparison.Ordinal)) {
                postSaveProcedure = "exec " + postSaveProcedure;
            }

            // A failing post-save procedure is reported with a print instead of aborting the
            // batch; quotes in the call are doubled inside the print's literal.
            return string.Format("begin try\r\n{0}\r\nend try\r\nbegin catch\r\n"
                + "print 'Error executing post save procedure {2} on pagepart {1}'\r\nend catch", postSaveProcedure, PagePart,
                postSaveProcedure.Replace("'", "''"));
        }

        /// <summary>
        /// Calls to this method are dropped entirely unless the DEBUG symbol is defined, so it
        /// cannot be relied on in release builds.
        /// </summary>
        [Conditional("DEBUG")]
        public void DumpPageConfiguration() {
            StringBuilder log = new StringBuilder();
            log.AppendLineFormat("Configuration of page {0}", PagePart);

            foreach (FieldConfig item in DisplayFields.Values) {
                log.AppendLineFormat("   Field {0} FieldTypeASI {1} IsUpload {2} Validation Type {3} Validation Table {4}",
                    item.FieldName, item.FieldTypeASI, item.IsUpload, item.ValidationType, item.ValidationTable);
            }
            Log.WriteLog(LogLevel.Debug, log.ToString());
        }
    }
}
