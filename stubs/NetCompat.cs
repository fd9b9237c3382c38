// Stand-in: the few .NET Core / .NET 5+ calls of TPCaps that .NET Framework 4.8 (run under Mono)
// lacks, so that Program.cs, TProjectMgr.cs and PluginLoadContext.cs compile unchanged.
using System.IO;
using System.Reflection;

namespace System.Windows.Forms
{
    public enum HighDpiMode
    {
        DpiUnaware,
        SystemAware,
        PerMonitor,
        PerMonitorV2,
        DpiUnawareGdiScaled
    }

    internal static class ApplicationCompat
    {
        extension(Application)
        {
            /// <summary>Mono's WinForms has no DPI modes; the call reports that nothing changed.</summary>
            public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
        }
    }
}

namespace System
{
    internal static class AppContextCompat
    {
        extension(AppContext)
        {
            /// <summary>Stores the value where AppContext.GetData reads it on .NET Framework.</summary>
            public static void SetData(string name, object? data) => AppDomain.CurrentDomain.SetData(name, data);
        }
    }
}

namespace System.Runtime.Loader
{
    /// <summary>
    /// Resolves a plugin's dependencies from the plugin's own folder: a managed assembly as
    /// &lt;name&gt;.dll, a native library by its file name, or null when the file is not there.
    /// </summary>
    internal sealed class AssemblyDependencyResolver
    {
        private readonly string dir;

        public AssemblyDependencyResolver(string componentAssemblyPath)
        {
            dir = Path.GetDirectoryName(Path.GetFullPath(componentAssemblyPath))!;
        }

        public string? ResolveAssemblyToPath(AssemblyName assemblyName) => Existing(assemblyName.Name + ".dll");

        public string? ResolveUnmanagedDllToPath(string unmanagedDllName) => Existing(unmanagedDllName);

        private string? Existing(string file)
        {
            string path = Path.Combine(dir, file);
            return File.Exists(path) ? path : null;
        }
    }
}
