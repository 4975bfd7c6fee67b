/*
 * Serves per-user page-part configuration read from the pr_wv_GetWvConfiguration stored procedure.
 * LoadWvCache builds a dictionary of PageConfig objects from the procedure's three result sets and
 * stores it in GeneralCache under a name keyed by the logged-in ID. It then copies those entries
 * into the static WvCache. GetPagePartConfig and KnownPageParts both reload before reading and
 * hold WvCacheLockObject throughout, so they read the entries just loaded for the current user.
 * RefreshPageConfig drops the user's cached dictionary, so the next read queries the database
 * again.
 */
using System.Collections.Generic;
using System.Text;
using Asi;
using McGladrey.Library;
using System.Data;
using System.Data.SqlClient;

namespace IXREMEX.wvSuite.Models
{
    public static class ConfigurationCache
    {
        private const string QueryLoadWvConfig = "pr_wv_GetWvConfiguration";
        /// <summary>
        /// Shared by all users, yet it holds only the entries of the last load, which is why every
        /// reader refills it before use.
        /// </summary>
        private static readonly Dictionary<string, PageConfig> WvCache = new Dictionary<string, PageConfig>();
        private static readonly object WvCacheLockObject = new object();


        /// <summary>
        /// Returns the PageConfig for a part name, trying the exact key and then the upper-cased
        /// key; e.g. "edu" matches a stored "EDU". An unknown part is logged and answered with a
        /// newly constructed PageConfig rather than null.
        /// </summary>
        public static PageConfig GetPagePartConfig(string pagePart)
        {
            // Reloads the shared dictionary for the current user and reads it under the lock, so
            // no other request refills it in between.
            lock (WvCacheLockObject)
            {
                // LoadWvCache takes the same lock again; C# locks are reentrant for the owning
                // thread, so the nested lock does not block.
                LoadWvCache();
                if (WvCache.ContainsKey(pagePart))
                {
                    return WvCache[pagePart];
                }
                if (WvCache.ContainsKey(pagePart.ToUpper()))
                {
                    return WvCache[pagePart.ToUpper()];
                }
            }
            Log.WriteLog(LogLevel.Info, "No pagePart found for \"{0}\"", pagePart);
            return new PageConfig();
        }


        /// <summary>
        /// Uses the user's dictionary from GeneralCache when present and only otherwise queries the
        /// database, which must return exactly three tables: part definitions, field rows and other
        /// column rows.
        /// </summary>
        private static void LoadWvCache()
        {
            var id = IMIS.GetLoggedInID();
            string cacheName = CacheName(id);
            Dictionary<string, PageConfig> newWvCache = (Dictionary<string, PageConfig>)GeneralCache.CacheGet(cacheName);
            if (newWvCache == null)
            {
                newWvCache = new Dictionary<string, PageConfig>();
                // Counts only the field rows that PageConfig.AddField accepts, for the summary log
                // line below.
                int fieldConfigRowCount = 0;

                using (var dsConfig = MData.ReadQueryMulti(QueryLoadWvConfig, CommandType.StoredProcedure, new SqlParameter[] { }))
                {
                    if (dsConfig.Tables.Count != 3)
                    {
                        Log.WriteLog(LogLevel.Error, "Error reading configuration data in LoadWvCache");
                        // Returns without caching; the shared dictionary is emptied (the callers
                        // hold the lock), so no previous request's settings stay in place.
                        WvCache.Clear();
                        return;
                    }

                    MultiInstanceTypes partConfigurations;
                    using (var dtPartConfigurations = dsConfig.Tables[0])
                    {
                        // Table 0 holds the part definitions; field rows are matched against its
                        // Tables keys by part name.
                        partConfigurations = new MultiInstanceTypes(dtPartConfigurations);
                    }

                    using (var dtFieldConfiguration = dsConfig.Tables[1])
                    {
                        foreach (DataRow fieldConfigurationRow in dtFieldConfiguration.Rows)
                        {
                            string pagePart = Transform.ColumnToType(fieldConfigurationRow, "PAGEPART", "", 30);
                            // Field rows whose part has no definition in table 0 are skipped. As a
                            // result, a part enters the cache only when it has a definition and at
                            // least one field row.
                            if (!partConfigurations.Tables.ContainsKey(pagePart))
                            {
                                Log.WriteLog(LogLevel.Debug, "CCW row found for PagePart {0} but not defined in CCW_PAGEPART",
                                   pagePart);
                                continue;
                            }

                            // The PageConfig is created on a part's first field row; later rows
                            // for the same part only add fields to it.
                            if (!newWvCache.ContainsKey(pagePart))
                            {
                                var pageConfig = new PageConfig(id, pagePart, partConfigurations.Tables[pagePart]);
                                newWvCache.Add(pagePart, pageConfig);
                            }
                            if (newWvCache[pagePart].AddField(fieldConfigurationRow))
                            {
                                fieldConfigRowCount++;
                            }
                        }
                    }

                    using (var dtOtherConfigurations = dsConfig.Tables[2])
                    {
                        foreach (DataRow otherConfigurationRow in dtOtherConfigurations.Rows)
                        {
                            string pagePart = Transform.ColumnToType(otherConfigurationRow, "PAGEPART", "", 30);
                            // Table 2 rows can only set flags on parts already built from field
                            // rows. Rows naming other parts, or field names other than the two
                            // handled here, are ignored.
                            if (newWvCache.ContainsKey(pagePart))
                            {
                                switch (Transform.ColumnToType(otherConfigurationRow, "FIELD_NAME", "", 30))
                                {
                                    case "WV_UPDATED_BY":
                                        newWvCache[pagePart].HasUpdatedBy = true;
                                        break;
                                    case "WV_UPDATED_DATE":
                                        newWvCache[pagePart].HasUpdatedDate = true;
                                        break;
                                }
                            }
                        }
                    }
                }

                Log.WriteLog(LogLevel.Info, "LoadWVCache: {0} pageParts with {1} fields for ID {2}", newWvCache.Count,
                    fieldConfigRowCount, id);
                // The built dictionary is cached for this user. The error path above returns
                // before this point, so a malformed result is not cached and the query runs again
                // on the next read.
                GeneralCache.CacheInsert(cacheName, newWvCache);
            }
            lock (WvCacheLockObject)
            {
                // Clearing before copying keeps keys from a previous user's load from surviving in
                // the shared dictionary.
                WvCache.Clear();
                foreach (var e in newWvCache)
                {
                    WvCache.Add(e.Key, e.Value);
                }
            }
        }


        /// <summary>
        /// E.g. ID "101" gives the per-user cache key "Config_Custom_Web:101".
        /// </summary>
        private static string CacheName(string id)
        {
            return "Config_Custom_Web:" + id;
        }


        /// <summary>
        /// Builds picker entries for configured parts whose type is selected by the three flags, in
        /// the order of the CCW_PAGEPART lookup. Each entry's text shows the code, the lookup
        /// description and the type, and its value is the code. E.g. code "EDU", description
        /// "Education" and type Grid give "EDU - Education (Grid)" with the value "EDU".
        /// </summary>
        public static StringPair[] KnownPageParts(bool includeExpanded, bool includeGrid, bool includeSimple)
        {
            string pagePart = "";
            var list = new List<StringPair>();
            // Loads and reads the shared dictionary under the lock, so no other request refills it
            // while it is enumerated.
            lock (WvCacheLockObject)
            {
                LoadWvCache();
                var lookupPageParts = Lookups.Lookup("CCW_PAGEPART");
                var sb = new StringBuilder();
                sb.AppendLine("Known parts and part types:");
                foreach (var pageConfig in WvCache.Values)
                {
                    // Debug listing of every loaded part and its type, taken before any filtering.
                    sb.AppendLineFormat("  {0}:{1}", pageConfig.PagePart, pageConfig.PartType.ToString());
                }
                Log.WriteLog(LogLevel.Debug, sb.ToString());

                foreach (var lookupPagePart in lookupPageParts.Items)
                {
                    // A failure on one lookup item is logged with its code and the loop continues
                    // with the next item.
                    try
                    {
                        pagePart = lookupPagePart.Key;
                        if (WvCache.ContainsKey(pagePart))
                        {
                            var curPartType = WvCache[pagePart].PartType;
                            if ((includeExpanded && (curPartType == MultiInstanceType.Expanded))
                                || (includeGrid && (curPartType == MultiInstanceType.Grid))
                                || (includeSimple && (curPartType == MultiInstanceType.Simple)))
                            {
                                string label = $"{pagePart} - {lookupPagePart.Value} ({curPartType})";
                                list.Add(new StringPair(label, pagePart));
                            }
                        }
                        else
                        {
                            // Lookup codes with no loaded configuration are logged and left out of
                            // the result.
                            Log.WriteLog(LogLevel.Info, "Could not find pagepart config for part {0}", pagePart);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.WriteLog(LogLevel.Error, "KnownPageParts error: can't find {0}.  Full exception:  {1}", pagePart,
                            ex.ToString());
                    }
                }
            }
            return list.ToArray();
        }


        /// <summary>
        /// Lists the CCW_PAGEPRIMARYTABLE lookup codes as text/value pairs. When includeWvModules
        /// is true, three fixed module entries come first and page labels get a "Page: " prefix. So
        /// code "NAME" is shown as "Page: NAME" but keeps the value "NAME".
        /// </summary>
        public static StringPair[] KnownPageCodes(bool includeWvModules)
        {
            var list = new List<StringPair>();
            var labelFormatPage = "{0}";
            var pageCodes = Lookups.Lookup("CCW_PAGEPRIMARYTABLE");
            if (includeWvModules)
            {
                list.Add(new StringPair("Activity", "Activity"));
                list.Add(new StringPair("FileUpload", "FileUpload"));
                list.Add(new StringPair("Relationships", "Relationships"));
                labelFormatPage = "Page: {0}";
            }
            foreach (var pageCode in pageCodes.Items)
            {
                list.Add(new StringPair(string.Format(labelFormatPage, pageCode.Key), pageCode.Key));
            }
            return list.ToArray();
        }


        /// <summary>
        /// Removes only the current user's cached dictionary; that user's next GetPagePartConfig or
        /// KnownPageParts call reloads from the database.
        /// </summary>
        public static void RefreshPageConfig()
        {
            var cacheName = CacheName(IMIS.GetLoggedInID());
            GeneralCache.CacheRemove(cacheName);
        }
    }
}
