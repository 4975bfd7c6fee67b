// Version of the replacement library, reported in the parts' version text.
[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]
[assembly: System.Reflection.AssemblyFileVersion("1.0.0.0")]
[assembly: System.Reflection.AssemblyDescription("Replacement library for this site")]
