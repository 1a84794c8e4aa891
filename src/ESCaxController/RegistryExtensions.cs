using Microsoft.Win32;

namespace ESCaxController
{
    /// <summary>
    /// Opens a registry hive in the 64-bit or the 32-bit view.
    /// </summary>
    public static class RegistryExtensions
    {
        public enum RegistryHiveType
        {
            X86,
            X64
        }

        public static RegistryKey OpenBaseKey(RegistryHive hive, RegistryHiveType type)
        {
            return RegistryKey.OpenBaseKey(hive, type == RegistryHiveType.X64 ? RegistryView.Registry64 : RegistryView.Registry32);
        }
    }
}
