using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("DraveRel")]
[assembly: AssemblyProduct("DraveRel")]
[assembly: AssemblyCompany("ObleNex")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("DraveRel.Tests")]
