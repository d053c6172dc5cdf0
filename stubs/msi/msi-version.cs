// Stand-in for the file %SystemRoot%\System32\msi.dll as the bootstrapper's Windows Installer check
// reads it (SystemChecks.EnsureCompatibleWindowsInstallerFrameworkIsPresent: the file version
// of Path.Combine(Environment.SystemDirectory, "msi.dll") must be 4.5 or later).
//
// Decisions:
// - Only the file version is read, so this is an assembly with no code that carries the version of
//   Windows Installer 5.0; the Makefile builds it with mcs (which writes the version resource) to
//   bin/system32/msi.dll. The functions the code calls are in libmsi.so (msi.c).
// - Under Mono, Environment.SystemDirectory is "", so the check reads msi.dll in the working
//   folder: start the bootstrapper from bin/system32 (see the README).
using System.Reflection;

[assembly: AssemblyTitle("Windows Installer - Unicode")]
[assembly: AssemblyProduct("Windows Installer")]
[assembly: AssemblyFileVersion("5.0.17763.1")]
