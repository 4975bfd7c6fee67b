// Replacement of the maker's logging (McGladrey.Library.Log): a level from 1 (errors) to 5
// (details) and the text; entries go to System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Globalization;

namespace McGladrey.Library
{
    public enum LogLevel { Error = 1, Warn = 2, Info = 3, Trace = 4, Debug = 5 }

    public static class Log
    {
        public static void WriteLog(LogLevel level, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            Trace.WriteLine($"{DateTime.Now:s} [{(int)level}] {text}", "wvSuite");
        }
    }
}
