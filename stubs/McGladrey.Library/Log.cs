// Replacement of the maker's logging (McGladrey.Library.Log): every level type the parts use maps to
// a number, 1 (errors) to 5 (details); entries go to System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Globalization;

namespace McGladrey.Library
{
    public enum LogLevels { Standard = 2, Verbose = 4, Debug = 5 }
    public enum LogLevel { FatalError = 1, Error = 1, Warn = 2, ErrorInfo = 3, EventInfo = 3, Trace = 4, FineDetails = 5, Verbose = 5, Debug = 5 }
    public enum LoggingCategory { Error = 1, Info = 3, Debug = 5 }
    public enum Category { Error = 1, Info = 3, Instantiate = 5 }

    public static partial class Log
    {
        public enum Level { Error = 1, Warn = 2, Info = 3, Trace = 4, Debug = 5 }

        public static void WriteLog(int level, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            Trace.WriteLine($"{DateTime.Now:s} [{level}] {text}", "wvSuite");
        }

        public static void WriteLog(Level level, string format, params object[] args) => WriteLog((int)level, format, args);
        public static void WriteLog(LogLevels level, string format, params object[] args) => WriteLog((int)level, format, args);
        public static void WriteLog(LogLevel level, string format, params object[] args) => WriteLog((int)level, format, args);
        public static void WriteLog(LoggingCategory level, string format, params object[] args) => WriteLog((int)level, format, args);
        public static void WriteLog(Category level, string format, params object[] args) => WriteLog((int)level, format, args);
    }
}
