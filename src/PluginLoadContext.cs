/*
 * Loads plug-in assemblies by path and, while an instance lives, answers the app domain's failed
 * assembly lookups with a same-named .dll from the plug-in's folder; the constructor subscribes
 * the handler and Dispose removes it.
 */
using System;
using System.IO;
using System.Reflection;

/// <summary>
/// Loads one plug-in assembly by path; its dependencies are resolved from the plug-in's folder.
/// </summary>
internal sealed class PluginLoadContext : IDisposable
{
    private readonly string folder;

    internal PluginLoadContext(string pluginPath)
    {
        folder = Path.GetDirectoryName(Path.GetFullPath(pluginPath));
        AppDomain.CurrentDomain.AssemblyResolve += resolve;
    }

    internal Assembly LoadFromAssemblyPath(string path) => Assembly.LoadFrom(path);

    private Assembly resolve(object sender, ResolveEventArgs args)
    {
        string path = Path.Combine(folder, new AssemblyName(args.Name).Name + @".dll");
        // Null leaves the request unresolved by this context.
        return File.Exists(path) ? Assembly.LoadFrom(path) : null;
    }

    public void Dispose()
    {
        AppDomain.CurrentDomain.AssemblyResolve -= resolve;
    }
}
