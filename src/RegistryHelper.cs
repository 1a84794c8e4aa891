/*
 * Reads string values and lists subkey names from the Windows registry. Missing keys come back as
 * empty results rather than exceptions. GetInstalledSubKeys merges the subkey names of one path as
 * seen through the X64 and X86 views of a hive.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using ESCaxController;


internal class RegistryHelper
{
    public static RegistryKey LocalMachineKey = Registry.LocalMachine;

    /// <summary>
    /// Returns "" both when the subkey cannot be opened and when the value is absent, because
    /// GetValue is given "" as its default.
    /// </summary>
    public static string GetRegistryValue(RegistryKey key, string regKey, string valueName)
    {
        string res = "";
        string output = "";
        bool flag = GetRegistryItemValue(key, regKey, valueName, ref output);
        if (flag)
        {
            res = output;
        }
        return res;
    }

    private static bool GetRegistryItemValue(RegistryKey key, string subKey, string valueName, ref string outputValue)
    {
        // The key is opened read-only. A null result means the path does not exist, and the caller
        // then keeps its own default.
        RegistryKey msgKey = key.OpenSubKey(subKey, false);
        if (msgKey == null) { return false; }
        using (msgKey)
        {
            outputValue = msgKey.GetValue(valueName, "").ToString();
        }
        return true;
    }

    /// <summary>
    /// Names from the X64 view come first, then those from the X86 view, with no duplicates
    /// removed. For example, ["A","B"] and ["B"] give ["A","B","B"]. An exception or a missing path
    /// in either view counts as no names.
    /// </summary>
    internal static string[] GetInstalledSubKeys(RegistryHive basekey, String regKeyPath)
    {
        string[] res = new string[] { };

        string[] child1 = new string[] { };
        string[] child2 = new string[] { };
        try
        {
            RegistryKey localKey = RegistryExtensions.OpenBaseKey(basekey, RegistryExtensions.RegistryHiveType.X64);
            child1 = ListSubKeyNames(localKey, regKeyPath);

        }
        catch { }
        if (child1 == null) { child1 = new string[] { }; }
        try
        {
            RegistryKey localKey = RegistryExtensions.OpenBaseKey(basekey, RegistryExtensions.RegistryHiveType.X86);
            child2 = ListSubKeyNames(localKey, regKeyPath);
        }
        catch { }
         if (child2 == null) { child2 = new string[] { }; }

         if (child1.Length == 0 && child2.Length == 0) { return res; }

         res = new string[child1.Length + child2.Length];

         if (child1.Length > 0)
         {
             child1.CopyTo(res, 0);
         }

         if (child2.Length > 0)
         {
             Array.Copy(child2, 0, res, child1.Length, child2.Length);
         }
  
        return res;
    }


    /// <summary>
    /// Returns null, not an empty array, when regKeyPath does not exist under Base, so callers must
    /// check for null.
    /// </summary>
    internal static string[] ListSubKeyNames(RegistryKey Base, String regKeyPath)
    {
        RegistryKey iKey = Base.OpenSubKey(regKeyPath, false);
        if (iKey == null) {return null;  }
        
        using (iKey)
        {
            return iKey.GetSubKeyNames();
        }
    }
}
