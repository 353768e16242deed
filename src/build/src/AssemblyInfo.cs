using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyCompany("Atlassian")]
[assembly: AssemblyProduct("Atlassian.Hash.BCrypt")]
[assembly: AssemblyCopyright("Copyright © 2015. All rights reserved.")]
[assembly: AssemblyTrademark("")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.5")]
[assembly: AssemblyInformationalVersion("1.0.0.5")]
[assembly: AssemblyConfiguration("Release")]

internal sealed class ThisAssembly
{
    internal const string AssemblyCopyright = "Copyright © 2015. All rights reserved.";
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyVersion = "1.0.0.0";
    internal const string AssemblyFileVersion = "1.0.0.5";
    internal const string AssemblyInformationalVersion = "1.0.0.5";

    private ThisAssembly()
    {
    }
}
