// Replacement of the maker's query-settings helpers (McGladrey.Library.IQA) that wvSelector calls:
// the settings strings its editor writes and its display reads, and the columns and parameters of a
// query document of the host stand-in.
// Settings strings: lines end with LinesSeparators[0], items of a line are joined by ItemsSeparators[0].
//   query settings:  index|type|value            (type 0 user input, 1 fixed value, 2 auto assign)
//   navigation:      UniqueName|URL|URLParams|NewWindow|ValueType
//   column formats:  UniqueName|format type|format string
//   filter columns:  UniqueName| for each column (one line)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Asi;
using Asi.Business.Common;

namespace McGladrey.Library
{
    public static partial class IQA
    {
        public static readonly char[] ItemsSeparators = { '|' };
        public static readonly char[] LinesSeparators = { '\n' };
        public static readonly char[] CommaSeparators = { ',' };
        public const string ColumnValuesSeparator = ":";

        /// <summary>Column formats: "value;text;format", the value being the entry's index; 99 is custom.</summary>
        public static readonly string[] DateFormats =
        {
            "0;(none);{0:}",
            "1;Short date;{0:d}",
            "2;Long date;{0:D}",
            "3;Date and time;{0:g}",
            "4;Time;{0:t}",
            "5;Currency;{0:C}",
            "6;Number, 2 decimals;{0:N2}",
            "99;Custom;{0:}"
        };

        /// <summary>How one query parameter gets its value.</summary>
        public class FilterSettings
        {
            public int Index { get; set; }
            public string TypeValue { get; set; }
            public string Value { get; set; }
        }

        /// <summary>The link settings of one query column.</summary>
        public class NavigationSettings
        {
            public int Index { get; set; }
            public string UniqueName { get; set; }
            public string URL { get; set; }
            public string URLParams { get; set; }
            public string NewWindow { get; set; }
            public string ValueType { get; set; }
        }

        /// <summary>A column of a query's result; Order counts from 1. Sorted by Order.</summary>
        public class QueryColumn : IComparable
        {
            public int Order { get; set; }
            public string UniqueName { get; set; }
            public string Name { get; set; }
            public string DataType { get; set; }
            public int CompareTo(object obj) => Order.CompareTo(((QueryColumn)obj).Order);
        }

        /// <summary>A query parameter together with the setting stored for it.</summary>
        public class CombinedSettings
        {
            public int Index { get; set; }
            public string SettingsType { get; set; }
            public string SettingsValue { get; set; }
            public string ParamPrompt { get; set; }
            public bool ParamRequired { get; set; }
            public string ParamDataType { get; set; }
            public bool HasValueList => ValueList.Count > 0;
            public bool MultiSelect { get; set; }
            /// <summary>Choices of the parameter: First is the value, Second the text.</summary>
            public List<StringPair> ValueList { get; } = new List<StringPair>();
        }

        private static IEnumerable<string[]> Lines(string settings) =>
            (settings ?? "").Split(LinesSeparators, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).Select(l => l.Split(ItemsSeparators));

        /// <summary>The query settings as FilterSettings; lines that are not index|type|value are skipped.</summary>
        public static ArrayList ParseQuerySettingstoArrayList(string settings)
        {
            var list = new ArrayList();
            foreach (var items in Lines(settings))
                if (items.Length == 3 && int.TryParse(items[0], out int index))
                    list.Add(new FilterSettings { Index = index, TypeValue = items[1], Value = items[2] });
            return list;
        }

        /// <summary>The navigation settings as NavigationSettings, indexed in their order.</summary>
        public static ArrayList ParseNavigationSettingstoArrayList(string settings)
        {
            var list = new ArrayList();
            foreach (var items in Lines(settings))
                if (items.Length == 5)
                    list.Add(new NavigationSettings
                    {
                        Index = list.Count, UniqueName = items[0], URL = items[1], URLParams = items[2],
                        NewWindow = items[3], ValueType = items[4]
                    });
            return list;
        }

        /// <summary>
        /// One entry per parameter of the query, in order, with the last setting stored for its index.
        /// A parameter without a setting is user input when defaultToUserInput, else an empty fixed value.
        /// A parameter is required unless the query's SQL tests it for null ("@name is null").
        /// </summary>
        public static ArrayList PopulateCombinedList(ArrayList settings, string query, bool defaultToUserInput)
        {
            var list = new ArrayList();
            var doc = DocumentController.Document(query ?? "");
            if (doc == null) return list;
            var parameters = GetQueryParams(query);
            for (int i = 0; i < parameters.Count; i++)
            {
                var combined = new CombinedSettings
                {
                    Index = i,
                    SettingsType = defaultToUserInput ? "0" : "1",
                    SettingsValue = "",
                    ParamPrompt = parameters[i].Prompt,
                    ParamRequired = !Regex.IsMatch(doc.QuerySql, "@" + Regex.Escape(parameters[i].Name) + @"\s+is\s+null\b", RegexOptions.IgnoreCase),
                    ParamDataType = "System.String"
                };
                foreach (FilterSettings s in settings ?? new ArrayList())
                    if (s.Index == i)
                    {
                        combined.SettingsType = s.TypeValue;
                        combined.SettingsValue = s.Value;
                    }
                list.Add(combined);
            }
            return list;
        }

        /// <summary>The columns of the query's result (run without parameter values); empty for no query.</summary>
        public static ArrayList GetQueryColumnsDetails(string query)
        {
            var list = new ArrayList();
            if (DocumentController.Document(query ?? "") == null) return list;
            foreach (DataColumn c in GetTableData(query, null).Table.Columns)
                list.Add(new QueryColumn
                {
                    Order = c.Ordinal + 1, UniqueName = c.ExtendedProperties["UniqueName"]?.ToString() ?? c.ColumnName,
                    Name = c.Caption, DataType = c.DataType.FullName
                });
            return list;
        }
    }
}
