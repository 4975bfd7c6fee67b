using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Asi;
using McGladrey.Library;
using GarnoLia;
using Telerik.Web.UI;
using static McGladrey.Library.Extensions;

namespace IXREMEX.wvSuite.Models
{
   /// <summary>
   /// Static helpers shared by the wvSuite pages; the static constructor logs the version and
   /// registers the required lookups on first use.
   /// </summary>
   public static class Helper
   {
      private const string QueryFindTable =
@"select dbo.fr_wv_PagePrimaryTable(@pagePart);";

      /// <summary>
      /// Template whose {0} is the page's primary table name. The status column is read through
      /// dynamic SQL only when UD_Field lists SUBMISSION_STATUS for that table, so a table without
      /// it yields no row rather than an error.
      /// </summary>
      private const string QueryGetSubmissionStatus =
@"
if exists (select 1 from dbo.UD_Field where TABLE_NAME = '{0}' and FIELD_NAME = 'SUBMISSION_STATUS')
begin
	declare @query varchar(200);
	set @query = 'declare @pagekey2 int = ' + convert(varchar(10), @pageKey) + ';
		select SUBMISSION_STATUS
		from dbo.' + quotename('{0}') + ' x
		where x.SEQN = @pagekey2;';
	exec (@query);
end;
";

      /// <summary>
      /// Gen_Tables rows for CCW_SUBMISSION_STATUS_ACCESS keep the regular user's access mode in
      /// SUBSTITUTE and the privileged user's mode in DESCRIPTION.
      /// </summary>
      private const string QueryGetSubmissionStatusAccess =
@"
select SUBSTITUTE 'REGULAR', DESCRIPTION 'PRIVILEGED'
	from dbo.Gen_Tables
	where TABLE_NAME = 'CCW_SUBMISSION_STATUS_ACCESS'
		and CODE = @submissionStatus;";

      /// <summary>
      /// Runs once per application domain before any member of Helper is used, so a failure here
      /// makes every later use of Helper fail.
      /// </summary>
      static Helper()
      {
         Log.WriteLog(LogLevel.Trace, $"wvSuite starting, version {Details.AssemblyFileVersion} - {Details.AssemblyDescription}");
         EnsureRequiredLookups();
      }

      private static void EnsureRequiredLookups()
      {
         // these lookups are used by wvSuite:
         Lookups.RequireRule(":RoleMain",                    "wvSuite");
         Lookups.RequireRule(":Users",                       "wvSuite");
         Lookups.RequireRule("CCW_MULTI_UDTS",               "wvSuite");
         Lookups.RequireRule("CCW_PAGEPART",                 "wvSuite");
         Lookups.RequireRule("CCW_PAGEPART_POSTSAVE",        "wvSuite");
         Lookups.RequireRule("CCW_PAGEPRIMARYTABLE",         "wvSuite");
         Lookups.RequireRule("CCW_ROLES_REQUIRED",           "wvSuite");
         Lookups.RequireRule("CCW_SUBMISSION_STATUS_ACCESS", "wvSuite");
         Lookups.RequireRule("CCW_VALIDATION_TYPE",          "wvSuite");
         Lookups.RequireRule("FUNC_TITLE",                   "wvSuite");
         Lookups.RequireRule("GROUP_CODE",                   "wvSuite");
         Lookups.RequireRule("MEMBER_STATUS",                "wvSuite");
         Lookups.RequireRule("SUBMISSION_STATUS",            "wvSuite");
         Lookups.RequireRule("TITLE",                        "wvSuite");
         Lookups.RequireRule("UPLOAD/ATTACHMENTTYPE",        "wvSuite");
         Lookups.RequireRule("UPLOAD/CATEGORY",              "wvSuite");
      }

      #region wvSuite support

      /// <summary>
      /// iMIS datetimes can have "minimum" values that the DatePicker can't use.
      /// </summary>
      public static DateTime IboNullDateTime => DateTime.MinValue;

      /// <summary>
      /// Set the DatePicker's date from an iMIS DateTime value.
      /// The SelectedDate is cleared when the ibo value is
      /// empty or outside the limits of the DatePicker.
      /// </summary>
      /// <param name="value">iMIS ibo DateTime value.</param>
      /// <param name="dtp">DatePicker to set.</param>
      public static void DateFromIbo(object value, RadDatePicker dtp)
      {
         // A value that cannot be read as a date becomes null, which clears the picker below.
         var colVal = value.ToType<DateTime?>(null);
         if (!colVal.HasValue || colVal < dtp.MinDate || colVal > dtp.MaxDate)
            dtp.SelectedDate = null;
         else
            dtp.SelectedDate = colVal;
      }

      public static string VersionInformation()
      {
         string wvFileVer, wvDescription;

         // The two SQL functions report the database-side component; with no row the fallback text
         // reports it as not installed.
         using (var data = MData.ReadQuery(
@"select dbo.fr_wv_AssemblyFileVersion() 'FileVersion', dbo.fr_wv_AssemblyDescription() 'Description';"))
         {
            if (data.Rows.Count > 0)
            {
               wvFileVer = data.Rows[0].ColumnToType("FileVersion", "", 20);
               wvDescription = data.Rows[0].ColumnToType("Description", "", 100);
            }
            else
            {
               wvFileVer = "0.0";
               wvDescription = "not installed";
            }
         }

         // Returns HTML markup, one line per component, each description wrapped in a span.
         return $"wvSuite version {Details.AssemblyFileVersion}<span>, {Details.AssemblyDescription}</span><br />"
              + $"McGladrey.Library version {Common.CommonAssemblyFileVersion()}<span>, {Common.CommonAssemblyDescription()}</span><br />"
              + $"RSMSQLCLR version {wvFileVer}<span>, {wvDescription}</span>";
      }

      /// <summary>
      /// Builds an array of known roles from the :RoleMain lookup.
      /// </summary>
      public static StringPair[] KnownRoles()
      {
         var roles = new List<StringPair>();

         foreach (var item in Lookups.Lookup(":RoleMain").Items)
            roles.Add(new StringPair(item.Value, item.Key));

         return roles.ToArray();
      }

      /// <summary>
      /// Fetches the list of keywords for the currently logged-in user.
      /// Primarily used to determine component access.
      /// </summary>
      /// <returns>List of keywords for the logged-in user.</returns>
      public static List<string> UserKeywords()
      {
         try
         {
            // Any failure while resolving the logged-in contact yields an empty keyword list, so
            // callers see a user without keywords and no exception.
            return ContactDetails.GetContact(IMIS.GetLoggedInID()).AccessKeywords;
         }
         catch (Exception ex)
         {
            Log.WriteLog(LogLevel.Warn, $"Unable to retrieve Current Logged In User {ex.ToString()}");
            return new List<string>();
         }
      }

      /// <summary>Executes the stored procedure that evaluates whether there are any
      /// required pages that the current user has not completed for the specified selected ID.
      /// </summary>
      /// <param name="userId">Id of the logged in user.</param>
      /// <param name="subjectId">Id of the subject of the page.</param>
      /// <param name="pageCode">Code of the page being saved.</param>
      /// <param name="pageKey">Key of the page being saved.</param>
      /// <param name="isNew">If true, page does not yet exist; using "exists"
      /// clause to test for existance may silently fail.</param>
      /// <returns>True if unmet requirements were found.</returns>
      public static bool HasUnmetRequirements(string userId, string subjectId, string pageCode, int pageKey, bool isNew)
      {
         // A page without a key or code cannot be checked, so it is reported as having no unmet
         // requirements.
         if (pageKey == 0 || pageCode.IsNullOrEmpty())
            return false;

         // The procedure's return value is read as a bit; a null return converts to false.
         var rv = MData.NewSqlParameter("@rv", SqlDbType.Bit,
            0, ParameterDirection.ReturnValue, false, 0, 0);

         SqlParameter[] sqlParams =
         {
            MData.NewSqlParameter("@psLoggedInID", SqlDbType.VarChar, 10, userId, ParameterDirection.Input, false),
            MData.NewSqlParameter("@psSelectedID", SqlDbType.VarChar, 10, subjectId, ParameterDirection.Input, false),
            MData.NewSqlParameter("@psPageCode", SqlDbType.VarChar, 30, pageCode, ParameterDirection.Input, false),
            MData.NewSqlParameter("@plPageKey", SqlDbType.Int,
               pageKey, ParameterDirection.Input, false, 0, 0),
            MData.NewSqlParameter("@pbIsNew", SqlDbType.Bit,
               isNew, ParameterDirection.Input, false, 0, 0),
            rv
         };

         MData.ExecuteNonQuery("dbo.pr_wv_UnmetRequirements", CommandType.StoredProcedure, sqlParams);
         return rv.Value.ToType(false);
      }

      /// <summary>Determines whether the current user can modify data for the requested ID. Only
      /// certain users with a combination of privileges and security keywords would be allowed
      /// to target data for other people.</summary>
      /// <param name="userId">Id of the user.</param>
      /// <param name="subjectId">Subject/selected id to test.</param>
      /// <returns>True if the user is allowed.</returns>
      public static bool UserCanEditTargetRecord(string userId, string subjectId)
      {
         // Users may always edit their own record; an empty id never matches itself here.
         if (userId == subjectId && !userId.IsNullOrEmpty())
            return true;

         var user = ContactDetails.GetContact(userId);
         var selected = ContactDetails.GetContact(subjectId);

         // Supervisors and admins with an empty EditTypes list may edit any member type; otherwise
         // the subject's member type must be listed.
         if (user.UserClass.IsIn(ContactDetails.UserClasses.Supervisor, ContactDetails.UserClasses.Admin)
             && (user.EditTypes.Count == 0 || user.EditTypes.Contains(selected.MemberType)))
            return true;

         // A holder of this fixed role may edit a subject in the same company, or the company
         // record itself when the subject id equals the user's company id.
         if (user.Roles.ContainsValue(new Guid("4F0F93A9-00EE-40BA-BCBC-99A5BEB21179"))
             && !user.CompanyId.IsNullOrEmpty()
             && user.CompanyId.IsIn(selected.CompanyId, subjectId))
            return true;

         // company administrator
         if (!selected.CompanyId.IsNullOrEmpty() && user.CompanyAdministratorFor.ContainsKey(selected.CompanyId))
            return true;

         return false;
      }

      /// <summary>
      /// Determines whether a subject has any component with work items
      /// that exceed the max open threshholds.
      /// </summary>
      /// <param name="subjectId">Id of the subject to test.</param>
      /// <param name="pagePart">Page part of the table to test.</param>
      /// <param name="maxUnprivileged">Maximum unprivileged submissions in-process or complete.</param>
      /// <param name="maxPrivileged">Maximum privileged submissions in-process or complete.</param>
      /// <param name="parentSelector">Optional 'parent' identity for the context, e.g. an item in a list with multiple instances in. The
      /// 'parent' and 'subject' identities make up the full identity for the stored item.</param>
      /// <returns>True if the target record is allowed to have any additional components.</returns>
      public static bool NotMetMaxOpenItem(string subjectId, string pagePart, int maxUnprivileged, int maxPrivileged, string parentSelector)
      {
         // Zero for both limits means no limit. A single zero limit is skipped in the comparison
         // below.
         if (maxUnprivileged == 0 && maxPrivileged == 0)
            return true;

         string countOpenItemsQuery;
         {
            string tableName = MData.ExecuteScalar(QueryFindTable, CommandType.Text,
               MData.NewSqlParameter("@pagePart", SqlDbType.VarChar, 30, pagePart, ParameterDirection.Input, false)).ToType("");
            // A page part without a primary table counts as not allowed to add items.
            if (tableName.IsNullOrEmpty())
               return false;

            string and_parentSelector = "";
            if (!parentSelector.IsNullOrEmpty())
               and_parentSelector = " and SELECTOR_PARENT = @parentSelector";

            // Only the table name is put into the text, with ] doubled so it stays inside the
            // brackets. The subject and parent selector remain SQL parameters.
            countOpenItemsQuery = string.Format(
@"-- NotMetMaxOpenItem.countOpenItemsQuery
select isnull(sum(case when upper(gt.SUBSTITUTE) = 'EDIT' then 1 else 0 end), 0) 'UNPRIVILEGED_COUNT',
		isnull(sum(case when upper(gt.DESCRIPTION) = 'EDIT' then 1 else 0 end), 0) 'PRIVILEGED_COUNT'
	from dbo.[{0}] x
	join dbo.Gen_Tables gt
		on gt.CODE = x.SUBMISSION_STATUS
	where x.ID = @id
		and gt.TABLE_NAME = 'CCW_SUBMISSION_STATUS_ACCESS'
		{1};",
               tableName.Replace("]", "]]"), and_parentSelector);
         }

         // @parentSelector is always sent; the query text refers to it only when a selector was
         // given.
         var parms = new List<SqlParameter>()
         {
            MData.NewSqlParameter("@id", SqlDbType.VarChar, 10, subjectId, ParameterDirection.Input, false),
            MData.NewSqlParameter("@parentSelector", SqlDbType.VarChar, 50, parentSelector, ParameterDirection.Input, false)
         };

         int unprivileged, privileged;

         using (var table = MData.ReadQuery(countOpenItemsQuery, CommandType.Text, parms))
         {
            // The sums are wrapped in isnull, so the query returns one row of zeros even when no
            // records match.
            unprivileged = table.Rows[0].ColumnToType("UNPRIVILEGED_COUNT", 0);
            privileged = table.Rows[0].ColumnToType("PRIVILEGED_COUNT", 0);
         }

         // The limit is reached at equality: with maxUnprivileged 3 and 3 open items, no further
         // item is allowed.
         if ((maxUnprivileged > 0 && unprivileged >= maxUnprivileged)
             || (maxPrivileged > 0 && privileged >= maxPrivileged))
            return false;

         return true;
      }

      /// <summary>
      /// Determines whether a subject record is allowed to add the given page.
      /// </summary>
      /// <param name="subjectId">Id of the subject to test.</param>
      /// <param name="targetPage">Page part of the table to test.</param>
      /// <returns>True if the target record is allowed to have any additional components.</returns>
      public static bool TargetRecordCanHaveTable(string subjectId, string targetPage)
      {
         var cmd = new SqlCommand(@"select dbo.fr_wv_RecordCanAddPage(@paramSubject, @paramPage) as RecordCanAdd;");
         cmd.CommandType = CommandType.Text;

         bool result;
         using (cmd)
         {
            cmd.Parameters.Add(MData
               .NewSqlParameter("@paramSubject", SqlDbType.VarChar, 10, subjectId, ParameterDirection.Input, false));
            cmd.Parameters.Add(MData
               .NewSqlParameter("@paramPage", SqlDbType.VarChar, 30, targetPage, ParameterDirection.Input, false));

            // A null result from the function counts as allowed.
            result = MData.ExecuteScalar(cmd).ToType(true);
         }

         return result;
      }

      #endregion
      #region wvCommandWriterObserver support

      /// <summary>
      /// Unlicensed use never has access. Otherwise only the "Edit" mode grants access; "View" or
      /// any other mode text denies it.
      /// </summary>
      internal static bool CheckPageAccess(bool isLicensed, int pageKey, string pagePart, string id)
      {
         if (!isLicensed) return false;
         if (PageAccessMode(pageKey, pagePart, id) == "Edit")
            return true;
         return false;
      }

      /// <summary>
      /// Returns "Edit" when the record has no submission status, "View" when the status has no
      /// access row, else the mode configured for the user's privilege level.
      /// </summary>
      private static string PageAccessMode(int pageKey, string pagePart, string id)
      {
         string result;

         // A privileged user has the role PRIVILEGED in his roles.
         bool isPrivileged = ContactDetails.GetContact(id)
            .Roles.ContainsKey("PRIVILEGED");

         // SQL function fr_wv_PagePrimaryTable converts from page part to table name
         string tableName = MData.ExecuteScalar(QueryFindTable, CommandType.Text,
            MData.NewSqlParameter("@pagePart", SqlDbType.VarChar, 30, pagePart, ParameterDirection.Input, false))
            .ToString();

         // read SUBMISSION_STATUS of the page's primary table
         string query = string.Format(
            QueryGetSubmissionStatus, tableName.Replace("'", "''"));

         // Empty when the table lacks SUBMISSION_STATUS, the record does not exist, or its status
         // is blank; all three allow editing.
         string subStatus =
            MData.ExecuteScalar(query, CommandType.Text,
                  MData.NewSqlParameter("@pageKey", SqlDbType.Int,
                     pageKey, ParameterDirection.Input, false, 0, 0))
               .ToType("");

         if (subStatus.IsNullOrEmpty())
            return "Edit";

         using (DataTable table = MData.ReadQuery(QueryGetSubmissionStatusAccess,
               CommandType.Text,
               MData.NewSqlParameter("@submissionStatus", SqlDbType.VarChar,
                  30, subStatus, ParameterDirection.Input, false)))
         {
            // A status missing from the access lookup gives read-only access.
            if (table.Rows.Count == 0)
               return "View";

            // Use the access mode for either privileged or regular users.
            result = isPrivileged
               ? table.Rows[0].ColumnToType("PRIVILEGED", "", 255)
               : table.Rows[0].ColumnToType("REGULAR", "", 255);
         }

         return result;
      }

      #endregion

      /// <summary>
      /// Determines whether the current user possesses any of the roles in the given list of roles.
      /// </summary>
      /// <param name="roleKeysString">Headless list of role Ids. An empty list implies that no roles
      /// are required, so this method will return true.</param>
      public static bool UserHasRole(string roleKeysString)
      {
         // An empty list means no roles are required. Entries that are not Guids are dropped, so a
         // list with no valid Guid denies access.
         if (roleKeysString.IsNullOrEmpty())
            return true;
         List<Guid> keys = GuidStringToList(roleKeysString);

         ContactDetails user = ContactDetails.GetContact(IMIS.GetLoggedInID());
         foreach (var key in keys)
            if (user.Roles.ContainsValue(key))
               return true;
         return false;
      }

      /// <summary>
      /// Converts a string of role ids (guids) into their translations in a string.
      /// </summary>
      /// <param name="roleKeysString">List of role Ids in a string.</param>
      /// <param name="delimiter">Delimiter to use in the resulting string..</param>
      /// <returns>The translations of the role codes, separated by the delimiter.</returns>
      public static string RolesAsList(string roleKeysString, string delimiter)
      {
         if (roleKeysString.IsNullOrEmpty())
            return "";

         bool noneusedyet = true;
         // Capacity is only an initial size guess; the StringBuilder grows as needed.
         StringBuilder roles = new StringBuilder(roleKeysString.Length * 3);
         List<Guid> keys = GuidStringToList(roleKeysString);

         GenTable tblRoleNames = Lookups.Lookup(":RoleMain");
         // Role ids that are not in :RoleMain are skipped, and the delimiter is written only
         // between names that were found.
         foreach (var key in keys)
            if (tblRoleNames.ContainsCode(key.ToString()))
            {
               roles.AppendFormat("{0}{1}",
                  noneusedyet ? "" : delimiter,
                  tblRoleNames.Items[key.ToString()]);
               noneusedyet = false;
            }
         return roles.ToString();
      }

      /// <summary>
      /// Determines the correct generated selector for a page.
      /// </summary>
      /// <param name="pageKey">Page record key (SEQN).</param>
      /// <param name="pagePart">Page part (from CODE field of config record).</param>
      /// <returns>The generated selecting thing (e.g. 'default', 'case.12', etc).</returns>
      public static string GetSelector(int pageKey, string pagePart)
      {
         SqlParameter[] parms =
         {
            MData.NewSqlParameter("@pageKey", SqlDbType.Int, pageKey, ParameterDirection.Input, false, 0, 0),
            MData.NewSqlParameter("@pagePart", SqlDbType.VarChar, 50, pagePart, ParameterDirection.Input, false),
         };

         // A null from the function becomes an empty selector.
         string result = MData.ExecuteScalar("select dbo.fr_wv_SeqnToSelector(@pageKey, @pagePart) as 'SELECTOR';",
               CommandType.Text, parms)
            .ToType("");

         Log.WriteLog(LogLevel.Trace, $"GetSelector {pagePart}[{pageKey}] -> \"{result}\"");
         return result;
      }

      /// <summary>
      /// Adds/initializes the stylesheets to all wvSuite pages.
      /// </summary>
      /// <param name="page">Current page object.</param>
      public static void Init(Page page)
      {
         const string wvStylesheet = "~/iParts/McGladrey/wvSuite/wvSuite.css";
         page.EnsureCss(wvStylesheet, true);
      }

      /// <summary>
      /// Builds a URL for one of the wvSuite custom pages using an optional identity.
      /// </summary>
      /// <param name="baseUrl">Destination page's un-encoded URL.</param>
      /// <param name="includeIdOnUrl">Whether to include the optional ID parameter on the returned URL.</param>
      /// <param name="selectedId">ID to apply to the URL's ID parameter.</param>
      /// <param name="pagekey">If not zero, this key value will be appended to the URL as parameter 'pagekey'.</param>
      /// <param name="parentKey">If not empty, this value will be appended to the URL as parameter 'parentkey'.</param>
      /// <param name="isNew">If true, 'new' will be appended as a non-valued parameter.</param>
      /// <param name="subkey">If not empty, this value will be appended to the URL as parameter 'subkey'.</param>
      /// <returns>URL string.</returns>
      public static string BuildUrl(string baseUrl, bool includeIdOnUrl, string selectedId,
         int pagekey = 0, string parentKey = "", bool isNew = false, string subkey = "")
      {
         // A leading ~ in baseUrl is resolved against the current request, so this needs a live
         // HttpContext.
         UriBuilder builder = new UriBuilder(HttpContext.Current.Request.GetTildeExpansion(baseUrl));

         if (includeIdOnUrl)
            builder.AppendParamToUrl("ID", selectedId);
         if (pagekey != 0)
            builder.AppendParamToUrl("pagekey", pagekey);
         if (!subkey.IsNullOrEmpty())
            builder.AppendParamToUrl("subkey", subkey);
         if (!parentKey.IsNullOrEmpty())
            builder.AppendParamToUrl("parentkey", parentKey);
         // Appended with an empty value, which is how the "new" flag is marked on the URL.
         if (isNew)
            builder.AppendParamToUrl("new", "");

         DumpBuildUrlResult(builder);
         return builder.ToString();
      }

      /// <summary>
      /// With the Conditional attribute, calls to this method are removed from builds without the
      /// DEBUG symbol, so their arguments are never evaluated there.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG")]
      private static void DumpBuildUrlResult(UriBuilder builder) => Log.WriteLog(LogLevel.Trace, $"BuildUrl destination {builder.ToString()}");

      /// <summary>
      /// Logs events relevant to page lifecycles.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG")]
      internal static void LogPageLifecycleEvents(string location) => Log.WriteLog(LogLevel.Debug, $"*** PLC:  {location}");

      /// <summary>
      /// Converts a string consisting of a comma-delimited series of
      /// textual renditions of Guids into their actual Guid instances.
      /// </summary>
      /// <param name="guidListString">List of Guids to convert.</param>
      /// <returns>List of Guids actually converted.</returns>
      private static List<Guid> GuidStringToList(string guidListString)
      {
         var guidList = new List<Guid>();
         // Entries are not trimmed, so a space after a comma can make an entry fail the Guid check
         // and be logged and dropped.
         string[] entries = guidListString.Split(',');

         foreach (string guid in entries)
         {
            if (guid.IsGuid())
               guidList.Add(new Guid(guid));
            else
               Log.WriteLog(LogLevel.Trace, $"wvSuite.GuidStringToList: configured value \"{guid}\" could not be interpreted as a Guid.");
         }

         return guidList;
      }

      /// <summary>
      /// Extracts a list of comma-delimited GUID strings from a ListBox.
      /// </summary>
      /// <param name="control">ListBox to interrogate for selected items.</param>
      /// <returns>The list of actual list item values as a string.</returns>
      public static string ListBoxToListString(ListBox control)
      {
         StringBuilder myitems = new StringBuilder();
         bool first = true;

         foreach (ListItem item in control.Items)
         {
            if (item.Selected)
            {
               // A comma is written before every selected value except the first.
               myitems.AppendFormat("{0}{1}", first ? "" : ",", item.Value);
               first = false;
            }
         }

         return myitems.ToString();
      }

      /// <summary>
      /// Removes enclosing double-quotes from elements in an array of strings
      ///  with specified length.
      /// </summary>
      /// <param name="items">List of strings possibly containing enclosing
      /// double-quotes, eg ["abc", "def", "ghi"].</param>
      public static void RemoveEnclosingQuotes(string[] items)
      {
         for (int i = 0; i < items.Length; i++)
         {
            int size = items[i].Length;
            // Both ends must be quotes and the string at least two characters long: "\"\"" becomes
            // empty, while a lone "\"" is kept.
            if (size >= 2
                && Left(items[i], 1) == "\""
                && Right(items[i], 1) == "\"")
               items[i] = items[i].Substring(1, size - 2);
         }
      }

      /// <summary>
      /// Retrieves the list of all known UPLOAD document types that are
      /// configured for use.
      /// </summary>
      /// <returns>List of known upload types.</returns>
      public static StringPair[] KnownUploadTypes()
      {
         // product/subtypes are exactly the same as doctypes
         // only configured by GENTABLE with codes like 'mydoctypename.attachmenttype.category'
         List<StringPair> doctypes = new List<StringPair>();

         // A product type is listed only if its subtype lookup and ATTACHMENTTYPE lookup exist
         // with linked codes, and its subtype and source prompts are non-empty and different.
         using (var cmd = new SqlCommand(@"
select PROD_TYPE, DESCRIPTION + ' (' + PROD_TYPE + ')' 'DISPLAY'
	from dbo.Product_Type pt
	where exists (select 1
					from dbo.Gen_Tables gt_cat
					join dbo.Gen_Tables gt_at
						on gt_at.CODE like gt_cat.CODE + '.%'
					where gt_cat.TABLE_NAME = UPPER(pt.PROD_TYPE + '/' + upper(pt.SUBTYPE_PROMPT))
						and gt_at.TABLE_NAME = UPPER(pt.PROD_TYPE + '/ATTACHMENTTYPE'))
		and pt.SUBTYPE_PROMPT != ''
		and pt.SOURCE_PROMPT != ''
		and pt.SUBTYPE_PROMPT != pt.SOURCE_PROMPT
	order by DESCRIPTION, PROD_TYPE;"))
         using (var table = MData.ReadQuery(cmd))
            foreach (DataRow row in table.Rows)
               doctypes.Add(new StringPair(
                  row.ColumnToType("DISPLAY", "", 53),
                  row.ColumnToType("PROD_TYPE", "", 10)));

         return doctypes.ToArray();
      }

      /// <summary>
      /// Produces a safe filename string with a given name.
      /// </summary>
      /// <param name="postedFilename">Incoming filename.</param>
      /// <returns>Safe filename for incoming name.</returns>
      public static string SafeFilename(string postedFilename)
      {
         // Invalid file-name characters are removed by splitting on them and joining the pieces
         // back together.
         string safeName = string.Join("",
            postedFilename.Split(Path.GetInvalidFileNameChars()));

         string name = Path.GetFileNameWithoutExtension(safeName)
            .Trim().Replace(' ', '_');
         // A name that is empty after cleaning gets a random name, so the result is never an empty
         // file name.
         if (name.IsNullOrEmpty())
            name = Path.GetRandomFileName();
         string ext = Path.GetExtension(safeName)
            .Trim().Replace(' ', '_');
         // A missing extension defaults to .txt.
         if (ext.IsNullOrEmpty() || ext == ".")
            ext = ".txt";

         return name + ext;
      }

      [System.Diagnostics.Conditional("DEBUG")]
      public static void DumpCommand(string commandName, SqlCommand cmd)
      {
      }

      /// <summary>
      /// Logs the query text and each parameter's name, type, size or precision, and nullability;
      /// calls to it exist only in DEBUG builds.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG")]
      public static void DumpCommand(string commandName, string query, params SqlParameter[] parameters)
      {
         var described = new StringBuilder(query);
         described.AppendLine();

         if (parameters.Length == 0)
            described.AppendFormat("(No parameters){0}", Environment.NewLine);
         else
         {
            described.AppendLine("Parameters:");
            foreach (var p in parameters)
            {
               described.AppendFormat("  {0} {1}", p.ParameterName, p.SqlDbType);
               switch (p.SqlDbType)
               {
                 case SqlDbType.Char:
                 case SqlDbType.NChar:
                 case SqlDbType.NVarChar:
                 case SqlDbType.VarChar:
                    described.AppendFormat("({0})", p.Size);
                     break;
                 case SqlDbType.Decimal:
                    described.AppendFormat("({0}, {1})", p.Precision, p.Scale);
                     break;
               }

               if (p.IsNullable)
                  described.AppendLine(" null");
               else
                  described.AppendLine(" not null");
            }
         }

         Log.WriteLog(LogLevel.Trace, $"SqlCommand for {commandName}{Environment.NewLine}{described}");
      }
   }
}
