/*
 * Holds build and version constants; Helper logs the file version and description at startup and
 * puts them into the version HTML that it returns.
 */
namespace GarnoLia
{
    internal static class Details
    {
        internal const string Copyright = "Copyright © 2023 Northwind Works, All Rights Reserved";
        private const string BuildDate = "2023-01-19T14:42:41Z";
        private const string Revisions = "21433;";
        private const string Mods = "";
        internal const string AssemblyFileVersion = "1.2303.1000.21433";
        internal const string AssemblyProductVersion = "1.2303";
        internal const string AssemblyConfiguration = "Release";
        /// <summary>
        /// Semicolon-terminated key=value pairs, shown as is inside a span after the file version.
        /// </summary>
        internal const string AssemblyDescription = "Flavor=Release;Build=2023-01-19T14:42:41Z;Rev=21433;";
    }
}
