/*
 * Finds installed AutoCAD, Pro/ENGINEER and SolidWorks versions, numbered as application types 1,
 * 2 and 3. It does this by listing subkeys under fixed HKLM paths and turning them into display
 * names through static tables. BuildCaxXml and ResolveDefaultVersion both rely on getSubKeyNames.
 * BuildCaxXml also marks the per-user default stored under CaxVer in HKCU. GetProgId,
 * GetAddInProgId and GetEsTypeName map a display name back to COM ProgIds and ES type names.
 * LoadDefinitionXml reads a per-language definition file from beside the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Threading;
using System.Xml;


internal static class VersionHelper
{
    /// <summary>
    /// Keyed by display name. Several releases share one ES type, for example AutoCAD 2010 to 2012
    /// all map to ES_AutoCAD_18.
    /// </summary>
    private static Dictionary<string, string> m_EsTypeNames = new Dictionary<string, string>
    {
        {"AutoCAD 2004","ES_AutoCAD_16"},
        {"AutoCAD 2005","ES_AutoCAD_16"},
        {"AutoCAD 2006","ES_AutoCAD_16"},
        {"AutoCAD 2007","ES_AutoCAD_17"},
        {"AutoCAD 2008","ES_AutoCAD_17"},
        {"AutoCAD 2009","ES_AutoCAD_17"},
        {"AutoCAD 2010","ES_AutoCAD_18"},
        {"AutoCAD 2011","ES_AutoCAD_18"},
        {"AutoCAD 2012","ES_AutoCAD_18"},
        {"AutoCAD 2013","ES_AutoCAD_19"},
        {"AutoCAD 2014","ES_AutoCAD_19"},
        {"AutoCAD 2015","ES_AutoCAD_20"},
        {"AutoCAD 2016","ES_AutoCAD_20"},
        {"AutoCAD 2017","ES_AutoCAD_21"},
        {"AutoCAD 2018","ES_AutoCAD_22"},
        {"AutoCAD 2019","ES_AutoCAD_23"},
        {"AutoCAD 2020","ES_AutoCAD_23"},
        {"AutoCAD 2021","ES_AutoCAD_24"},
        {"AutoCAD 2022","ES_AutoCAD_24"},
        {"AutoCAD 2023","ES_AutoCAD_24"},
        {"AutoCAD 2024","ES_AutoCAD_24"},
        {"Wildfire 2.0","ES_Proe_2"},
        {"Wildfire 3.0","ES_Proe_2"},
        {"Wildfire 4.0","ES_Proe_4"},
        {"Wildfire 5.0","ES_Proe_4"},
        {"ES_SLDWORKS","ES_SLDWORKS"}
    };

    /// <summary>
    /// Read only by GetAddInProgId, keyed by display name. SolidWorks is reachable only through the
    /// "ES_SLDWORKS" key.
    /// </summary>
    private static Dictionary<string, string> m_AddInProgIds = new Dictionary<string, string>
    {
        // 注意字典定义的上下顺序要与CAD官方发布的cadver.h顺序保持一致。
        {"AutoCAD 2004","CEAcadServer16.CESupportR16"},
        {"AutoCAD 2005","CEAcadServer16.CESupportR16"},
        {"AutoCAD 2006","CEAcadServer16.CESupportR16"},
        {"AutoCAD 2007","CEAcadServer17.CESupport"},
        {"AutoCAD 2008","CEAcadServer17.CESupport"},
        {"AutoCAD 2009","CEAcadServer17.CESupport"},
        {"AutoCAD 2010","CEAcadServer18.CESupport18"},
        {"AutoCAD 2011","CEAcadServer18.CESupport18"},
        {"AutoCAD 2012","CEAcadServer18.CESupport18"},
        {"AutoCAD 2013","CEAcadServer19.CESupport19"},
        {"AutoCAD 2014","CEAcadServer19.CESupport19"},
        {"AutoCAD 2015","CEAcadServer20.CESupport20"},
        {"AutoCAD 2016","CEAcadServer20.CESupport20"},
        {"AutoCAD 2017","CEAcadServer21.CESupport21"},
        {"AutoCAD 2018","CEAcadServer22.CESupport22"},
        {"AutoCAD 2019","CEAcadServer23.CESupport23"},
        {"AutoCAD 2020","CEAcadServer23.CESupport23"},
        {"AutoCAD 2021","CEAcadServer24.CESupport24"},
        {"AutoCAD 2022","CEAcadServer24.CESupport24"},
        {"AutoCAD 2023","CEAcadServer24.CESupport24"},
        {"AutoCAD 2024","CEAcadServer24.CESupport24"},
        {"Wildfire 2.0","ES_Proe_2"},
        {"Wildfire 3.0","ES_Proe_2"},
        {"Wildfire 4.0","ES_Proe_4"},
        {"Wildfire 5.0","ES_Proe_4"},
        {"ES_SLDWORKS","CESwServer18.CESwServer18"}
    };

    /// <summary>
    /// Maps AutoCAD release subkey names to display names. getSubKeyNames reads this table forward,
    /// and GetProgId reads it in reverse through FindKeyByValue. Any release subkey not listed here
    /// is dropped.
    /// </summary>
    private static Dictionary<string, string> m_AcadVer = new Dictionary<string, string>
    {
        {"R16.0","AutoCAD 2004"},
        {"R16.1","AutoCAD 2005"},
        {"R16.2","AutoCAD 2006"},
        {"R17.0","AutoCAD 2007"},
        {"R17.1","AutoCAD 2008"},
        {"R17.2","AutoCAD 2009"},
        {"R18.0","AutoCAD 2010"},
        {"R18.1","AutoCAD 2011"},
        {"R18.2","AutoCAD 2012"},
        {"R19.0","AutoCAD 2013"},
        {"R19.1","AutoCAD 2014"},
        {"R20.0","AutoCAD 2015"},
        {"R20.1","AutoCAD 2016"},
        {"R21.0","AutoCAD 2017"},
        {"R22.0","AutoCAD 2018"},
        {"R23.0","AutoCAD 2019"},
        {"R23.1","AutoCAD 2020"},
        {"R24.0","AutoCAD 2021"},
        {"R24.1","AutoCAD 2022"},
        {"R24.2","AutoCAD 2023"},
        {"R24.3","AutoCAD 2024"}
    };

    /// <summary>
    /// The values are upper-case, so getSubKeyNames matches upper-cased subkey names against them.
    /// The keys become the suffix of the SolidWorks ProgId.
    /// </summary>
    private static Dictionary<string, string> m_SwVer = new Dictionary<string, string>
    {
        {"18", "SOLIDWORKS 2010"},
        {"19", "SOLIDWORKS 2011"},
        {"20", "SOLIDWORKS 2012"},
        {"21", "SOLIDWORKS 2013"},
        {"22", "SOLIDWORKS 2014"},
        {"23", "SOLIDWORKS 2015"},
        {"24", "SOLIDWORKS 2016"},
        {"25", "SOLIDWORKS 2017"},
        {"26", "SOLIDWORKS 2018"},
        {"27", "SOLIDWORKS 2019"},
        {"28", "SOLIDWORKS 2020"},
        {"29", "SOLIDWORKS 2021"},
        {"30", "SOLIDWORKS 2022"}
    };

    /// <summary>
    /// Entries are in application-type order, so index AppType - 1 gives the name. For example,
    /// type 3 gives "SolidWorks", which serves as the XML name attribute and as the CaxVer value
    /// name.
    /// </summary>
    private static string appNames = "AutoCAD,Pro/Engineer,SolidWorks";
    /// <summary>
    /// Any AppType other than 1, 2 or 3 makes the indexer in getSubKeyNames throw
    /// KeyNotFoundException.
    /// </summary>
    private static Dictionary<int, string> m_regkey = new Dictionary<int, string>
    {
        { 1, @"SOFTWARE\Autodesk\AutoCAD" },
        { 2, @"SOFTWARE\PTC\Pro/ENGINEER" },
        { 3, @"SOFTWARE\SolidWorks" }
    };

    /// <summary>
    /// For type 3, ver is ignored. For the other types, ver must exactly match a display name such
    /// as "AutoCAD 2021".
    /// </summary>
    internal static string GetEsTypeName(int appType, string ver)
    {
        if (appType == 3) { return "ES_SLDWORKS"; }
        // An AutoCAD or Pro/ENGINEER version that is not a key has no ES type and gives "".
        string esTypeName;
        return m_EsTypeNames.TryGetValue(ver, out esTypeName) ? esTypeName : "";
    }

    //如果指定的版本已安装则返回该版本, 否则返回最后的版本
    internal static string ResolveDefaultVersion(int AppType, string ver)
    {
        // The match is case-sensitive. For example, with ["AutoCAD 2018","AutoCAD 2021"] installed
        // and ver "AutoCAD 2020", the method returns "AutoCAD 2021", the last element in the order
        // getSubKeyNames returns. It returns "" when nothing is installed.
        string[] items = getSubKeyNames(AppType);
        if (items.Length == 0) { return ""; }
        if (!String.IsNullOrEmpty(ver))
        {
            if (Array.Exists(items, h => h.Equals(ver)))
            {
                return ver;
            }
        }

        // 默认返回最近安装的版本
        return items[items.Length - 1];
    }

    //返回注册表CaxVer下的默认版本信息
    private static string getCaxVerDefault(int AppType)
    {
        string[] split = appNames.Split(',');
        // Yields "" when the CaxVer key or that value is absent, and then no version gets the dft
        // attribute.
        return RegistryHelper.GetRegistryValue(Registry.CurrentUser, @"SOFTWARE\cynoren\cadserver\CaxVer", split[AppType - 1]);
    }

    /// <summary>
    /// 获取已安装的cad，pro/e，solidworks 版本信息
    /// </summary>
    /// <returns>
    /// <para>cax/app/ver 结构的XML字符串, 1:AutoCAD,2:PRO/E,3:SolidWorks</para>
    /// <para>默认版本的ver节点带有dft="1"属性</para>
    /// </returns>
    internal static string BuildCaxXml()
    {
        // The document only creates elements, and the root is never appended to it. An application
        // with no recognised versions gets no app element. For example, the output can be
        // <cax><app name="AutoCAD" type="1"><ver name="AutoCAD 2021" dft="1"/></app></cax>.
        XmlDocument doc = new XmlDocument();
        XmlElement rootCaxVer = doc.CreateElement("cax");
        string[] split = appNames.Split(',');
        // 依次读取各种CAX类型的已安装版本号信息
        XmlElement appCaxVer;
        for (int i = 1; i <= 3; i++)
        {
            string[] items = getSubKeyNames(i);
            if (items.Length == 0) { continue; }
            appCaxVer = doc.CreateElement("app");
            rootCaxVer.AppendChild(appCaxVer);
            appCaxVer.SetAttribute("name", split[i - 1]);
            appCaxVer.SetAttribute("type", i.ToString());
            string defaultValue = getCaxVerDefault(i);
            foreach (string item in items)
            {
                XmlElement verCaxVer = doc.CreateElement("ver");
                appCaxVer.AppendChild(verCaxVer);
                verCaxVer.SetAttribute("name", item);
                // The ordinal comparison means the stored default must match the display name
                // exactly, including case.
                if (!string.IsNullOrEmpty(defaultValue) && string.CompareOrdinal(item, defaultValue) == 0)
                {
                    verCaxVer.SetAttribute("dft", "1");
                }
            }
        }
        return rootCaxVer.OuterXml;
    }

    private static string[] getSubKeyNames(int AppType)
    {
        String sKey = m_regkey[AppType];
        String[] vers = RegistryHelper.GetInstalledSubKeys(RegistryHive.LocalMachine, sKey);

        if (vers.Length == 0) { return vers; }

        string[] valid;
        // For AutoCAD, a subkey like "R24.0" becomes "AutoCAD 2021". Repeated names from the two
        // registry views are kept.
        if (AppType == 1)
        {
            //将R17.x这样的数字替换为AutoCAD 2007字样
            List<string> l = new List<string>();
            foreach (string s in vers)
            {
                if (m_AcadVer.ContainsKey(s))
                {
                    l.Add(m_AcadVer[s]);
                }
            }
            valid = l.ToArray();
        }
        else if (AppType == 3)
        {
            List<string> l = new List<string>();
            Dictionary<string, int> d = new Dictionary<string, int>();
            foreach (string s in vers)
            {
                // For SolidWorks, the upper-cased subkey must equal a table value, so "SolidWorks
                // 2020" becomes "SOLIDWORKS 2020". The dictionary d keeps each name once, even
                // when it appears in both views or differs only in case.
                if (m_SwVer.ContainsValue(s.ToUpper()) && !d.ContainsKey(s.ToUpper()))
                {
                    l.Add(s.ToUpper());
                    d.Add(s.ToUpper(), 1);
                }
            }
            valid = l.ToArray();
        }
        else
        {
            // Pro/ENGINEER subkey names are returned unfiltered.
            valid = vers;
        }
        return valid;
    }

    /// <summary>
    /// A linear scan that returns the first key whose value matches, in enumeration order. It
    /// returns default(T0), which is null for string keys, when nothing matches.
    /// </summary>
    public static T0 FindKeyByValue<T0, T1>(Dictionary<T0, T1> dict, T1 val)
    {
        T0 key = default(T0);
        foreach (KeyValuePair<T0, T1> pair in dict)
        {
            // 注意，不要用“==”来判断字符串是否相等，因为字符串对象地址未同
            // 当key不同而val字符串相同，也会出现“==”判断为相等的情况。
            if (val is string)
            {
                if (String.CompareOrdinal(pair.Value.ToString(), val.ToString()) != 0) continue;
                key = pair.Key;
                break;
            }
            else if (EqualityComparer<T1>.Default.Equals(pair.Value, val))
            {
                key = pair.Key;
                break;
            }
        }
        return key;
    }
    internal static string GetProgId(int type, string ver)
    {
        //type 1、AutoCAD   2、Pro/E   3、SolidWorks
        string caxProgId = ""; //CAX的一些应用程序不带有修订号后缀，例如：SldWorks.Application.28

        if (type == 1)
        {
            string ProgId;
            // Traces two examples. "AutoCAD 2021" goes to "R24.0", then "24.0", then "24", giving
            // "AutoCAD.Application.24". "AutoCAD 2020" gives "AutoCAD.Application.23.1". A ver
            // missing from m_AcadVer yields null, and Substring then throws
            // NullReferenceException.
            ProgId = FindKeyByValue(m_AcadVer, ver);
            ProgId = ProgId.Substring(1); // 取第二个字符开始
            if (ProgId.EndsWith(".0")) { ProgId = ProgId.Substring(0, ProgId.Length - 2); }
            caxProgId = "AutoCAD.Application." + ProgId;
        }
        else if (type == 3)
        {
            string ProgId;
            // For example, "SOLIDWORKS 2020" gives "SldWorks.Application.28". Matching is ordinal,
            // so the upper-case form is needed. An unknown ver gives the bare
            // "SldWorks.Application." prefix.
            ProgId = FindKeyByValue(m_SwVer, ver);
            caxProgId = "SldWorks.Application." + ProgId;
        }
        else
        {
            // Pro/ENGINEER, type 2, has no ProgId here and lands in this throw like any other
            // unsupported type.
            throw new Exception("获取 ProgId 失败，不支持 " + type.ToString());
        }
        return caxProgId;
    }

    internal static string GetAddInProgId(int AppType, string AppVer)
    {
        // AppType is not consulted, and the lookup uses the version name alone.
        if (!m_AddInProgIds.ContainsKey(AppVer))
        {
            throw new Exception("获取 AddIn ProgId 失败，不支持 " + AppVer);
        }
        return m_AddInProgIds[AppVer];
    }
    /*
     获取界面消息字符串
    */
    internal static string LoadDefinitionXml(int docType)
    {
        // For example, "zh-CN" lowercases to "zh-cn", which is not in the list and falls back to
        // "zh-hans", while "en-US" becomes "en".
        string lang = Thread.CurrentThread.CurrentUICulture.ToString().ToLower();
        if (!Pubfunc.f_itemExists(lang, "zh-hans|zh-hant|en", "|"))
        {
            lang = lang.StartsWith("en") ? "en" : "zh-hans";
        }
        string path = Pubfunc.AssemblyDirectory;
        // For example, docType 1 with lang "en" gives <assembly dir>\en\dd_1.xml.
        string fullPath = String.Format(@"{0}\{1}\dd_{2}.xml", path, lang, docType.ToString());
        if (!File.Exists(fullPath)) { throw new Exception(fullPath + " not exists."); }
        string res = File.ReadAllText(fullPath);
        // Only the declaration text is changed, so a file declaring utf-16 is returned declaring
        // utf-8.
        res = res.Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");

        return res;
    }
}
