using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("MileRo")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Security.Tests")]
