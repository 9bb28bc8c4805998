using System;
using System.Reflection;
using System.Runtime.InteropServices;

#if DEBUG
#else
[assembly: AssemblyProduct("EvdaDor")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyConfiguration("")]
#endif

[assembly: ComVisible(false)]
[assembly: CLSCompliant(true)]
[assembly: AssemblyVersion("13.2.21327.1706")]
[assembly: AssemblyFileVersion("13.2.21327.1706")]

[assembly: System.Security.AllowPartiallyTrustedCallers]
