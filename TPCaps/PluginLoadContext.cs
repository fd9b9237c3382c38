/*
 * Loads a plugin's managed and native dependencies in a separate load context, mapping each
 * requested name to a file through a resolver built from the plugin's path.
 */
using System;
using System.Reflection;
using System.Runtime.Loader;

namespace TPCaps
{
    internal class PluginLoadContext : AssemblyLoadContext
    {
        private AssemblyDependencyResolver _resolver;

        public PluginLoadContext(string pluginPath)
        {
            _resolver = new AssemblyDependencyResolver(pluginPath);
        }

        protected override Assembly? Load(AssemblyName assemblyName)
        {
            string? assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
            if (assemblyPath != null)
            {
                return LoadFromAssemblyPath(assemblyPath);
            }

            // Null hands the request to the default context, so a name the resolver cannot map
            // loads there instead.
            return null;
        }
        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            string? libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
            if (libraryPath != null)
            {
                return LoadUnmanagedDllFromPath(libraryPath);
            }
            // IntPtr.Zero lets the runtime fall back to its default native library search.
            return IntPtr.Zero;
        }
    }
}
