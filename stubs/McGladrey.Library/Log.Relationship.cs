// Replacement of the maker's logging (McGladrey.Library.Log), the node a part logs under: the
// component's own life (instantiation) is logged at the detail level.
namespace McGladrey.Library
{
    public enum LogNode { Component = 5 }

    public static partial class Log
    {
        public static void WriteLog(LogNode node, string format, params object[] args) => WriteLog((int)node, format, args);
    }
}
