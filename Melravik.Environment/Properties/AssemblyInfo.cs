using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AssemblyAnalyzer.Tests")]
