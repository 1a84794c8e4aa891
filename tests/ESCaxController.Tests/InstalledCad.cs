using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The registry tests share Mono's registry and the factory's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Installs CAD versions in Mono's registry, which is kept in folders, and removes them again.
/// </summary>
internal sealed class InstalledCad : IDisposable
{
    private static readonly string MachineStore = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "/etc/mono/registry", "LocalMachine");
    private readonly List<string> m_folders = new List<string>();

    /// <summary>
    /// Keys made through the API get lower-case folder names, so the version's folder is made
    /// directly to keep its case, and Mono's DeleteSubKeyTree can't remove it.
    /// </summary>
    public InstalledCad Add(string keyPath, string version)
    {
        string keyName = Registry.LocalMachine.CreateSubKey(keyPath).Name;
        string folder = Path.Combine(MachineStore, keyName.Substring(keyName.IndexOf('\\') + 1).Replace('\\', '/'), version);
        Directory.CreateDirectory(folder);
        m_folders.Add(folder);
        return this;
    }

    public InstalledCad SetDefault(string appName, string version)
    {
        Registry.CurrentUser.CreateSubKey(@"SOFTWARE\cynoren\cadserver\CaxVer").SetValue(appName, version);
        return this;
    }

    public void Dispose()
    {
        m_folders.ForEach(folder => Directory.Delete(folder));
        foreach (string vendor in new[] { @"SOFTWARE\Autodesk", @"SOFTWARE\PTC", @"SOFTWARE\SolidWorks" })
        {
            Registry.LocalMachine.DeleteSubKeyTree(vendor, false);
        }
        Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\cynoren", false);
    }
}
