/*
 * Static helper routines shared across the program. They produce random strings and business
 * numbers from one shared Random and a 62-character table that the static constructor fills, plus
 * timestamps, MD5 and HMAC-SHA256 hex digests, file path and name helpers, and parsing checks for
 * numbers, dates and e-mail text. A large group treats a string such as "a,b,c" as a set. These
 * routines pad both ends with the separator so they can find, add, remove, replace, merge,
 * intersect and subtract whole items without regard to case. The merge, intersect and minus
 * routines are built on the single-item add and remove routines. Other helpers read XML attributes
 * with defaults, compare dotted version strings, convert files to and from Base64, check bracket
 * nesting with a stack and run a shell command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;//正则表达式
using System.Security.Cryptography;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Diagnostics;

/// <summary>
/// 基础功能函数库
/// 本类所有方法都时公共静态方法，直接调用即可。如：Pubfunc.ToInt(v)
/// 
/// </summary>
 public static class Pubfunc
 {
     /// <summary>
     /// 用于生成随机数的字符集合
     /// </summary>
     static char[] _CharList;

     /// <summary>
     /// 所有随机方法共用的随机数生成器，紧接着的调用不会因相同的时钟种子而得到相同的结果
     /// </summary>
     static Random _random = new Random();

     /// <summary>
     /// 用于检查文件名中非法字符的正则表达式
     /// </summary>
     static System.Text.RegularExpressions.Regex _regEx = new System.Text.RegularExpressions.Regex(@"[\\/:\*\?<>\|'""]+");

     /// <summary>
     /// Runs once, before the class is first used, and fills _CharList in a fixed order. Indexes
     /// 0-25 hold a-z, 26-51 hold A-Z and 52-61 hold 0-9, so the three loops fill exactly the 62
     /// slots. RandomString and RandomNumberStr draw from this table by index, so its length sets
     /// their range.
     /// </summary>
     static Pubfunc()
     {
         _CharList = new char[62];
         string s1 = "abcdefghijklmnopqrstuvwxyz";
         int flag = 0;
         foreach (char c in s1)
         {
             _CharList[flag] = c;
             flag++;
         }
         s1 = s1.ToUpper();
         foreach (char c in s1)
         {
             _CharList[flag] = c;
             flag++;
         }
         s1 = "0123456789";
         foreach (char c in s1)
         {
             _CharList[flag] = c;
             flag++;
         }
     }
     #region 用于生成随机数的方法

     /// <summary>
     /// 生成指定长度的随机字符串
     /// </summary>
     /// <param name="len">随机字符串长度</param>
     /// <returns></returns>
     public static string RandomString(int len = 10)
     {
         // Each of the len characters is picked on its own with Next(62), so every letter and
         // digit has the same 1-in-62 chance. A len of 0 or less skips the loop and returns an
         // empty string.
         string str1 = "";
         int index = 0;
         int ranMax = _CharList.Length;
         for (int i = 0; i < len; i++)
         {
             index = _random.Next(ranMax);
             str1 = str1 + _CharList[index];
         }
         return str1;
     }
     /// <summary>
     /// 生成指定长度的纯数字随机字符
     /// </summary>
     /// <param name="len"></param>
     /// <returns></returns>
     public static string RandomNumber(int len = 10)
     {
         // Works like RandomString but draws only from the ten digits. Leading zeros are kept
         // because the result stays text; for example len 4 can give "0427". A len of 0 or less
         // gives an empty string.
         char[] numbers ={ '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
         string str1 = "";
         int index = 0;
         int ranMax = numbers.Length;
         for (int i = 0; i < len; i++)
         {
             index = _random.Next(ranMax);
             str1 = str1 + numbers[index];
         }
         return str1;
     }
     /// <summary>
     /// 生成业务编号。  
     /// 生成规则为：时间戳字符(2001年3月27日至今的秒数) + 4位随机数字
     /// </summary>
     /// <returns></returns>
     public static string RandomNo()
     {
         // The timestamp part is the whole number of seconds since the fixed base date in
         // Timestamp1, so its digit count can grow over time. The four-digit suffix never starts
         // with zero, which gives 9000 possible suffixes within the same second.
         string t1 = Timestamp1();
         // Four random digits from 1000 to 9999 follow the timestamp.
         t1 += _random.Next(1000, 10000).ToString();
         return t1;
     }

     /// <summary>
     /// 生成当前时间戳（2001年3月27日至今的秒数）
     /// </summary>
     /// <returns></returns>
     static string Timestamp1()
     {
         // Subtracts a fixed local base date from the local DateTime.Now and cuts the result to
         // whole seconds. The cast to int holds the count for about 68 years of seconds after the
         // base date.
         DateTime date = new DateTime(2001, 3, 27);
         TimeSpan span = DateTime.Now - date;
         return ((int)span.TotalSeconds).ToString();
     }

     #endregion
     /// <summary>
     ///获取当前时间戳
     /// </summary>
     /// <param name="flag">flag为0：返回日期+时间的字符串（精确到万分之一秒）形式: yyyyMMddHHmmssffff
     /// 其他值: 返回2001年3月27日至今的秒数
     /// </param>
     /// <returns></returns>
     public static string GetTimestamp(int flag = 0)
     {
         // The format yyyyMMddHHmmssffff is 4+2+2+2+2+2+4 = 18 digits of local time. Any other
         // flag returns the shorter seconds count from Timestamp1, which is also how RandomNo
         // begins.
         if (flag == 0)
         {
             return DateTime.Now.ToString("yyyyMMddHHmmssffff");
         }
         else
         {
             return Timestamp1();
         }
     }
     /// <summary>
     /// 获取一个不会重复的存储保存路径，如果路径（如F:/a.txt）存在，则会返回（F:/a_1.txt)
     /// </summary>
     /// <param name="oldPath"></param>
     /// <returns></returns>
     public static string GetPathNotRepeat(string oldPath, ref string fileName)
     {
         // If nothing exists at oldPath it comes back unchanged and fileName is left as the caller
         // passed it. Only File.Exists is checked, so an existing directory with that name does
         // not count as taken.
         string newPath = "";
         if (!File.Exists(oldPath))
         {
             return oldPath;
         }
         // With no extension, counting starts at 0 and the number is appended directly: "F:\a"
         // tries "F:\a0", then "F:\a1", and so on. The same number is appended to fileName.
         if (!Path.HasExtension(oldPath))
         {
             int index = 0;
             while (File.Exists(oldPath + index))
                 index += 1;
             newPath = oldPath + index;
             fileName = fileName + index;
         }
         else
         {
             // With an extension, the counter starts at 1 and goes before the last dot: "a.txt"
             // tries "a_1.txt", then "a_2.txt", until a free name turns up. fileName is then
             // replaced by the file part of that new path.
             int flag = 0;
             string tempExt = Path.GetExtension(oldPath);
             do
             {
                 flag++;
                 newPath = oldPath.Substring(0, oldPath.LastIndexOf(".")) + "_" + flag + tempExt;
             }
             while (File.Exists(newPath));
             fileName = Path.GetFileName(newPath);
         }
         return newPath;
     }

     /// <summary>
     /// 获取一个老式的不会重复的文件名
     /// </summary>
     /// <returns></returns>
     public static string GetRndName()
     {
         // ToOADate gives a day count with the time of day as a fraction. Removing the dot and
         // then cutting or zero-padding to 11 characters gives a fixed width. A space and a
         // zero-padded number from 0 to 9998 follow; Next's upper bound is exclusive.
         string rndStr = DateTime.Now.ToOADate().ToString();
         rndStr = rndStr.Replace(".", "");
         if (rndStr.Length > 11)
         {
             rndStr = rndStr.Substring(0, 11);
         }
         else
         {
             rndStr = rndStr.PadRight(11, '0');
         }
         int randomness = _random.Next(0, 9999);
         rndStr = rndStr + " " + randomness.ToString().PadLeft(4, '0');
         return rndStr;
     }

     /// <summary>
     /// MD5加密字符串函数2
     /// 	这里默认返回大写字符串
     /// </summary>
     /// <param name="s"></param>
     /// <returns></returns>
     public static string MD5_Str(string s)
     {
         string str = "";
         // Hashes the UTF-8 bytes of s. Each of the 16 digest bytes becomes two lowercase hex
         // digits, giving 32 characters that are then upper-cased. MD5_Str1 builds the same digest
         // but keeps it lowercase.
         byte[] buffer1 = System.Text.Encoding.GetEncoding("utf-8").GetBytes(s);
         MD5 md5 = new MD5CryptoServiceProvider();
         byte[] buffer2 = md5.ComputeHash(buffer1);
         for (int i = 0; i < buffer2.Length; ++i)
         {
             str += buffer2[i].ToString("x2");
         }
         return str.ToUpper();
     }
     /// <summary>
     /// MD5加密文件函数
     /// （toUpper默认为true，返回大写MD5结果）
     /// </summary>
     /// <param name="path"></param>
     /// <param name="toUpper"></param>
     /// <returns></returns>
     public static string MD5_File(string path, bool toUpper = true)
     {
         string str = "";
         MD5 md5 = new MD5CryptoServiceProvider();
         // Opens the file read-only with FileShare.ReadWrite so it can be hashed while another
         // process has it open for writing. ComputeHash reads the stream to its end. A missing
         // file throws from the FileStream constructor before any hashing.
         using (FileStream FsM = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
         {
             byte[] b1 = md5.ComputeHash(FsM);
             for (int i = 0; i < b1.Length; ++i)
             {
                 str += b1[i].ToString("x2");
             }
             FsM.Close();
         }
         if (!toUpper) return str;
         return str.ToUpper();
     }
     /// <summary>
     /// MD5加密字符串函数3
     /// 返回的是小写加密字符串
     /// </summary>
     /// <param name="s"></param>
     /// <returns></returns>
     public static string MD5_Str1(string s)
     {
         // Same digest as MD5_Str for the same input; only the letter case of the hex text
         // differs.
         string str = "";
         byte[] buffer1 = System.Text.Encoding.GetEncoding("utf-8").GetBytes(s);
         MD5 md5 = new MD5CryptoServiceProvider();
         byte[] buffer2 = md5.ComputeHash(buffer1);
         for (int i = 0; i < buffer2.Length; ++i)
         {
             str += buffer2[i].ToString("x2");
         }
         return str;
     }
     /// <summary>
     /// 生成16位请求hint码
     /// （10位时间戳表示的精确到秒的请求时间+6位随机数）
     /// </summary>
     /// <returns></returns>
     public static string GetHint()
     {
         // Whole seconds since the Unix epoch in UTC are 10 digits for present-day times.
         // RandomNumber(6) adds six digits that may start with zero, making 16 characters in all.
         DateTime time1 = DateTime.UtcNow;
         DateTime time2 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
         return ((long)(time1 - time2).TotalSeconds).ToString() + Pubfunc.RandomNumber(6);
     }
     /// <summary>
     /// hmac-sha256算法(数字签名)
     /// (以key加密s)
     /// </summary>
     /// <param name="key"></param>
     /// <param name="s"></param>
     /// <returns></returns>
     public static string Hmac256(string key, string s)
     {
         byte[] si;
         // Both the key and the message are UTF-8 encoded. BitConverter writes the bytes as
         // dash-separated pairs such as "AB-CD"; lower-casing and removing the dashes turns the
         // 32-byte result into 64 lowercase hex characters.
         using (HMACSHA256 mac = new HMACSHA256(new UTF8Encoding().GetBytes(key)))
         {
             si = mac.ComputeHash(new UTF8Encoding().GetBytes(s));
         }
         return BitConverter.ToString(si).ToLower().Replace("-", "");
     }
     /// <summary>
     /// 返回10位的时间戳
     /// （精确到秒的时间字符）
     /// </summary>
     /// <returns></returns>
     public static string GetTimeStamp()
     {
         // Both sides are UTC, so a daylight saving or zone change since 1970 does not shift the
         // seconds since the Unix epoch.
         DateTime st1 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
         // The cast to long drops the fraction, so two calls within the same second return the
         // same string. GetHint builds its first 10 digits the same way.
         long S = (long)(System.DateTime.UtcNow - st1).TotalSeconds;
         return S.ToString();
     }

     /// <summary>
     /// 将item追加到itemList
     /// 如果itemList为空,则置 itemList=item
     /// 否则:itemList=itemList+","+item
     /// </summary>
     /// <param name="item">要追加的项目</param>
     /// <param name="itemList">项目列表,即将追加到的项目列表</param>
     /// <param name="splitChar">分隔符</param>
     ///<param name="ignoreCheckRepeat">是否忽略重复检查（为true则直接拼接，提高效率）</param>
     public static void f_appItemToList(string item, ref string itemList, string splitChar = ",", bool ignoreCheckRepeat = false)
     {
         // A null or empty item is ignored. An empty list simply becomes the item, with no leading
         // separator.
         if (string.IsNullOrEmpty(item)) return;
         if (string.IsNullOrEmpty(itemList))
         {
             itemList = item;
             return;
         }
         int ifind=-1;
         // Wrapping both the list and the item in separators matches only whole items. With the
         // list "12,3", the item "2" is searched as ",2," inside ",12,3,", is not found, and is
         // appended. The search ignores case, so "A" is not added to "a,b".
         if (!ignoreCheckRepeat) ifind = (splitChar + itemList + splitChar).IndexOf(splitChar + item + splitChar, StringComparison.OrdinalIgnoreCase);
         // When ignoreCheckRepeat is true, ifind stays -1, so the item is appended even if it is
         // already there.
         if (ifind < 0)
         {
             itemList = itemList + splitChar + item;
         }
     }
     /// <summary>
     /// 如果itemList(如：1,2,3)中存在item(1)，则从itemList中移除该该项目
     /// 
     /// </summary>
     /// <param name="item"></param>
     /// <param name="itemList"></param>
     public static void f_removeItemFromList(string item, ref string itemList, string splitChar = ",")
     {
         if (string.IsNullOrEmpty(item)) return;
         if (string.IsNullOrEmpty(itemList)) return;
         // Worked example: removing "2" from "1,2,3" turns ",1,2,3," into ",1,3,", and cutting one
         // separator from each end gives "1,3". Regex.Escape is needed because the separator or
         // item may contain regex symbols such as "." or "|".
         string itemListTmp = splitChar + itemList + splitChar;
         string itemTmp = splitChar + item + splitChar;
         // If the item is not present, itemList is left exactly as passed.
         if (itemListTmp.IndexOf(itemTmp, StringComparison.OrdinalIgnoreCase) >= 0)
         {
             //替换成只有一个逗号的字符（真正意义上的空字符本列表是无法设置的）
             itemListTmp = Regex.Replace(itemListTmp, Regex.Escape(itemTmp), splitChar, RegexOptions.IgnoreCase);
             //只有一个逗号的字符 设置成真正的空字符
             if (itemListTmp == splitChar)
             {
                 itemList = "";
                 return;
             }
             //剪去首位逗号
             itemList = itemListTmp.Substring(splitChar.Length, itemListTmp.Length - splitChar.Length * 2);
         }
     }
     /// <summary>
     /// 
     /// (itemList中，“item”可能往往会出现在 “XLGX_COMMON_ITEM_item” 这种情况，故无法直接使用 IndexOf(item)） 
     /// 
     /// 如果items中存在item，则用newItem替换item，如果newItems为空，则会直接移除
     /// </summary>
     /// <param name="item"></param>
     /// <param name="newItem"></param>
     /// <param name="itemList">"XLGX_COMMON_ITEM_item,XLGX_COMMON_ITEM_item1"</param>
     public static void f_replaceItemInList(string item, string newItem, ref string itemList, string splitChar = ",")
     {
         if (string.IsNullOrEmpty(item)) return;
         if (string.IsNullOrEmpty(itemList)) return;
         string itemListTmp = splitChar + itemList + splitChar;
         string itemTmp = splitChar + item + splitChar;
         // An empty newItem becomes a lone separator, so the call then acts like
         // f_removeItemFromList. Otherwise the new item keeps a separator on both sides so its
         // neighbours stay apart. Example: replacing "b" with "x" in "a,b,c" turns ",a,b,c," into
         // ",a,x,c,", which gives "a,x,c".
         string newItemTmp = string.IsNullOrEmpty(newItem) ? splitChar : splitChar + newItem + splitChar;
         if (itemListTmp.IndexOf(itemTmp, StringComparison.OrdinalIgnoreCase) >= 0)
         {
             //直接替换，但分隔符不能丢了。
             itemListTmp = Regex.Replace(itemListTmp, Regex.Escape(itemTmp), newItemTmp, RegexOptions.IgnoreCase);
             //只有一个逗号的字符 设置成真正的空字符
             if (itemListTmp == splitChar)
             {
                 itemList = "";
                 return;
             }
             //剪去首位逗号
             itemList = itemListTmp.Substring(splitChar.Length, itemListTmp.Length - splitChar.Length * 2);
         }
     }
     /// <summary>
     /// 测试(查看)当前的项目是否存在：
     /// 如果存在,返回 true
     /// 如果不存在,返回 false
     /// </summary>
     /// <param name="item">要测试(查看)的项目字符串</param>
     /// <param name="itemList">要比较的项目列表</param>
     /// <param name="splitChar">分隔符</param>
     /// <returns></returns>
     public static bool f_itemExists(string item, string itemList, string splitChar = ",")
     {
         // Matches whole items and ignores case, the same test that ItemExists makes. A null item
         // is searched as two adjacent separators, which only matches an empty entry such as the
         // middle of "a,,b".
         if (string.IsNullOrEmpty(itemList))
             return false;
         string tempSet = splitChar + itemList + splitChar;
         return tempSet.IndexOf(splitChar + item + splitChar, StringComparison.OrdinalIgnoreCase) >= 0;
     }

     /// <summary>
     /// 读取XML节点属性值
     ///
     /// </summary>
     /// <param name="node">XML节点。</param>
     /// <param name="attrName">属性名称 。</param>
     /// <param name="dftValue">如果节点中没有指定的属性，该函数返回的默认值。</param>
     /// <returns>string </returns>
     public static string getNodeAttr(XmlElement node, string attrName, string dftValue)
     {
         // GetNamedItem separates a missing attribute from an empty one. An attribute written as
         // x="" returns "" rather than dftValue.
         string result = dftValue;
         if (node.Attributes.GetNamedItem(attrName) != null)
             result = node.GetAttribute(attrName);
         return result;
     }

     /// <summary>
     /// 将addSet中的元素合并到resultSet中，各个元素之间用splitChar进行分隔。
     /// </summary>
     /// <param name="addSet">1,2,3,4</param>
     /// <param name="resultSet">2,5</param>
     /// <param name="splitChar">
     /// resultSet结果类似于：2,5,1,3,4 
     /// </param>
     public static void f_mergeSet(string addSet, ref string resultSet, char splitChar = ',')
     {
         // An empty addSet leaves resultSet unchanged. An empty resultSet takes addSet as it is,
         // without removing any duplicates inside it.
         if (string.IsNullOrEmpty(addSet) && string.IsNullOrEmpty(resultSet))
             return;
         if (string.IsNullOrEmpty(addSet))
             return;
         if (string.IsNullOrEmpty(resultSet))
         {
             resultSet = addSet;
             return;
         }

         // Each piece goes through f_appItemToList with the duplicate check on, and empty pieces
         // are skipped there. With addSet "1,2,3,4" and resultSet "2,5", the 2 is found and
         // skipped, so 1, 3 and 4 are appended in order.
         foreach (string s in addSet.Split(splitChar))
         {
             //逐项合并
             f_appItemToList(s, ref resultSet, splitChar.ToString());
         }
     }
     /// <summary>
     /// 获取set1与set2交集部分并返回。
     /// </summary>
     /// <param name="set1"></param>
     /// <param name="set2"></param>
     /// <returns>string</returns>
     public static string f_setMixed(string set1, string set2, char spliChar = ',')
     {
         // Either set being empty gives an empty result. Otherwise the result follows set1's order
         // and casing. Example: set1 "a,b,c,b" and set2 "B,c" give "b,c": "a" is missing from
         // set2, and the second "b" is dropped by the duplicate check.
         if (string.IsNullOrEmpty(set1) || string.IsNullOrEmpty(set2))
             return "";
         string[] setArray = set1.Split(spliChar);
         string s1 = spliChar + set2 + spliChar;
         string s2 = "";
         for (int i = 0; i < setArray.Length; i++)
         {
             if (s1.IndexOf(spliChar + setArray[i] + spliChar, StringComparison.OrdinalIgnoreCase) != -1)
             {
                 // The result is joined with spliChar, and duplicates from set1 are kept only once.
                 f_appItemToList(setArray[i], ref s2, spliChar.ToString());
             }
         }
         return s2;
     }
     /// <summary>
     /// 从集合中去除另一个集合。
     /// </summary>
     /// <param name="fromSet"></param>
     /// <param name="minusSet"></param>
     /// <param name="splitChar"></param>
     public static void f_setMinus(ref string fromSet,string minusSet,char splitChar=',')
     {
         // Each piece of minusSet is removed through f_removeItemFromList, so matching is
         // whole-item and ignores case. Example: fromSet "1,2,3" minus "2,4" gives "1,3". An empty
         // fromSet stays as it is.
         if (string.IsNullOrEmpty(minusSet))
             return;
         foreach (string s in minusSet.Split(splitChar))
         {
             // fromSet is separated by the same splitChar as minusSet.
             f_removeItemFromList(s,ref fromSet, splitChar.ToString()); 
         }
     }
     /// <summary>
     /// 给出XML一个XML字符串，获取指定节点的属性值，如：<smy SysVarTrue="true" SysVarFalse="false"/>下的 SysVarTrue="true" 和 SysVarFalse="false" 的属性值
     /// </summary>
     /// <param name="xml">XML字符串</param>
     /// <param name="attrName">获取节点名称 </param>
     /// <param name="dftValue">默认返回值</param>
     /// <returns></returns>
     public static string getNodeAttr(string xml, string attrName, string dftValue)
     {
         // Null or empty xml returns "" rather than dftValue. Otherwise only the root element's
         // attributes are read, so attributes on child nodes are not found. LoadXml throws
         // XmlException on text that is not well-formed XML.
         if (string.IsNullOrEmpty(xml))
             return "";
         XmlDocument xmlDoc = new XmlDocument();
         xmlDoc.LoadXml(xml);
         XmlElement doc = xmlDoc.DocumentElement;
         return getNodeAttr(doc, attrName, dftValue);
     }
     /// <summary>
     /// 重载
     /// </summary>
     /// <param name="node">XmlNode对象</param>
     /// <param name="attrName">属性名称</param>
     /// <param name="dftValue">dflt默认值</param>
     /// <returns></returns>
     public static string getNodeAttr(XmlNode node, string attrName, string dftValue)
     {
         // The cast throws InvalidCastException when node is not an element, such as a text or
         // comment node.
         XmlElement ele =(XmlElement)node;
         return getNodeAttr(ele,attrName,dftValue);
     }
     /// <summary>
     /// 重载
     /// 读取XML节点属性值。 
     /// </summary>
     /// <param name="node">XML节点。</param>
     /// <param name="attrName">默认属性名称。</param>
     /// <param name="dftValue">如果节点中没有指定的属性，该函数返回的默认值。</param>
     /// <returns>整数类型属性值或缺省值。</returns>
     public static int getNodeAttr(XmlElement node, string attrName, int dftValue)
     {
         // The default is passed on as text, so a missing attribute returns dftValue unchanged. An
         // empty attribute also returns dftValue. Text that is not an integer makes int.Parse
         // throw FormatException.
         string attrValue = getNodeAttr(node, attrName, dftValue.ToString());
         if (string.IsNullOrEmpty(attrValue))
             return dftValue;
         return int.Parse(attrValue);
     }

     /// <summary>
     /// 重载
     /// 读取XML节点属性值
     /// 如果节点中没有指定的属性，该函数返回的默认值。
     /// </summary>
     /// <param name="node">XmlNode对象</param>
     /// <param name="attrName"> 属性名称</param>
     /// <param name="dftValue">dflt 默认值</param>
     /// <returns></returns>
     public static int getNodeAttr(XmlNode node, string attrName, int dftValue)
     {
         // Uses the same element cast as the string overload, so non-element nodes throw
         // InvalidCastException.
         return getNodeAttr((XmlElement)node, attrName, dftValue);
     }
     /// <summary>
     /// 根据条件获取XmlElement对象(节点）。
     /// </summary>
     /// <param name="root">根节点</param>
     /// <param name="cond">条件  </param>
     /// <returns></returns>
     public static XmlElement getNode(XmlElement root, string cond) 
     {
         // cond is an XPath expression evaluated relative to root. If the first match is an
         // attribute or text node rather than an element, the cast throws InvalidCastException.
         if (root.SelectSingleNode(cond) == null)
             return null;
         XmlNode node = root.SelectSingleNode(cond);
         XmlElement ele = (XmlElement)node;
         return ele;
     }
     // 用途: 将信息输出到指定的log文件中（当前不输出任何内容）.
     //
     // 参数:
     //    msg: 要输出的字符串.
     //    logfile: 日志文件名.
     public static void debug_log(string msg, string logfile = "") 
     {
     }
     /// <summary>
     /// 检查文本是否是合法文件名
     /// </summary>
     /// <param name="name"></param>
     /// <returns></returns>
     public static bool IsValidName(string name)
     {
         // \ / : * ? < > | and the two quote characters are rejected, so a full path does not
         // count as valid.
         return !_regEx.IsMatch(name);
     }
     /// <summary>
     /// 转换为int，若遇非法类型，则返回0
     /// </summary>
     /// <param name="v"></param>
     /// <returns></returns>
     public static int ToInt(string v)
     {
         // int.TryParse leaves istatus at 0 on failure, so "abc", "1.5" and values beyond the int
         // range all give 0. The default number style accepts surrounding whitespace and a leading
         // sign, so " -7 " gives -7.
         if (string.IsNullOrEmpty(v))
         {
             return 0;
         }
         int istatus = 0;
         int.TryParse(v, out istatus);
         return istatus;
     }
     /// <summary>
     /// 判断串是否是整数
     /// </summary>
     /// <param name="val"></param>
     /// <returns></returns>
     public static bool IsInt(string val)
     {
         // Uses the same parse as ToInt. This tells "0" apart from bad text: ToInt gives 0 for
         // both "0" and "abc", but IsInt is true only for "0".
         if (string.IsNullOrEmpty(val))
         {
             return false;
         }
         int v = 0;
         return int.TryParse(val, out v);
     }
     /// <summary>
     /// 判断文本是否是有效的数字
     /// ("." 和 "," 和科学计算法："e" "E"  ）
     /// </summary>
     /// <param name="val"></param>
     /// <returns></returns>
     public static bool IsNumeric(string val)
     {
         // double.TryParse uses the current culture and accepts thousands separators and
         // exponents. So "1e3" passes, and so does "1,234.5" in a culture that groups with ",".
         if (string.IsNullOrEmpty(val))
         {
             return false;
         }
         double v = 0;
         return double.TryParse(val, out v);
     }
     /// <summary>
     /// 判断文本是否是有效的日期
     /// 日期部分等于 System.DateTime.MinValue.Date 时返回true，
     /// 其余不晚于1753年1月1日的日期返回false
     /// </summary>
     /// <param name="val"></param>
     /// <returns></returns>
     public static bool IsDate(string val)
     {
         if (string.IsNullOrEmpty(val))
         {
             return false;
         }
         DateTime date;
         bool result = DateTime.TryParse(val, out date);
         if (result) //如果处理成功
         {
             DateTime small = DateTime.MinValue;
             if (small.Date == date.Date)
             {
                 return true;
             }
             // The cutoff compares the full value, time included. Midnight at the start of the
             // cutoff day is rejected, while a later time on that same day passes.
             if (date.CompareTo(new DateTime(1753, 1, 1)) <= 0)
             {
                 result = false;
             }
         }
         return result;
     }
     /// <summary>
     /// 将45％形式的数据转换成0.45形式
     /// </summary>
     /// <param name="perc"></param>
     /// <returns></returns>
     public static decimal PercentageToDecimal(string perc)
     {
         try
         {
             // A signed number with an optional decimal point and trailing "%" is accepted. "45%"
             // gives 0.45 and "-4.5%" gives -0.045; anything else makes Parse fail and return 1.
             const string patern = @"^(?<num>[+-]?[\d]{1,}(\.[\d]{1,})?)(%?)$";
             // The percent sign is optional, so "45" also gives 0.45. InvariantCulture means a
             // comma is never read as a decimal point. A null perc makes Regex.Match throw, and
             // the catch turns that into 1 as well.
             decimal d =decimal.Parse(Regex.Match(perc, patern).Groups["num"].Value, System.Globalization.CultureInfo.InvariantCulture);
             return d / 100;
         }
         catch
         {
             return 1;
         }
     }
     /// <summary>
     /// 获取单独的文件名以及它的路径
     /// D:\a\fe.png ==>> fe.png && path == D:\a
     /// </summary>
     /// <param name="fileSpec"></param>
     /// <param name="path"></param>
     /// <returns></returns>
     public static string GetPureFileName(string fileSpec, ref string path)
     {
         // Only a backslash counts as a separator. "D:/a/fe.png" returns the whole text with an
         // empty path, and a trailing backslash gives an empty file name.
         string filename = "";
         int i = fileSpec.LastIndexOf('\\');
         if (i >= 0)
         {
             path = fileSpec.Substring(0, i);
             filename = fileSpec.Substring(i + 1);
         }
         else
         {
             path = "";
             filename = fileSpec;
         }
         return filename;
     }
     /// <summary>
     /// 获取后缀文件，不指定contantPoint，则默认排除‘.’
     /// </summary>
     /// <param name="fileSpec"></param>
     /// <param name="contantPoint"></param>
     /// <returns></returns>
     public static string GetFileExtend(string fileSpec, bool contantPoint = false, string defaultV = "")
     {
         string ext = defaultV;
         // A result of i <= 0 returns the default both when there is no dot and when the only dot
         // is the first character, so ".hidden" has no extension. A trailing dot, as in "a.",
         // gives "" (or "." when contantPoint is true) rather than the default.
         int i = fileSpec.LastIndexOf('.');
         if (i <= 0 || i > fileSpec.Length - 1)
         {
             return ext;
         }
         if (!contantPoint) i += 1;
         ext = fileSpec.Substring(i);
         return ext;
     }



     /// <summary>
     /// 去除包裹字符,返回一个非包裹的数据
     /// </summary>
     /// <param name="sysVarCstName"></param>
     /// <param name="leftChar"></param>
     /// <param name="rightChar"></param>
     /// <returns></returns>
     public static string RemoveWrapper(string sysVarCstName, string leftChar, string rightChar)
     {
         // Each wrapper is compared with one character, so a wrapper longer than one character
         // never matches. Both ends must match: "[name]" with "[" and "]" gives "name", while
         // "[name" comes back unchanged.
         if (string.IsNullOrEmpty(sysVarCstName)) return "";
         string result = sysVarCstName;
         if (result.Substring(0, 1) == leftChar &&
             result.Substring(result.Length - 1) == rightChar)
         {
             result = result.Substring(1, result.Length - 2);
         }
         return result;
     }
     /// <summary>
     /// 获取文件全路径，若path以最后一位非"\"结尾，则自动加上"\"
     /// </summary>
     /// <param name="path"></param>
     /// <param name="fileName"></param>
     /// <returns></returns>
     public static string FileSpec(string path, string fileName)
     {
         // A null or empty path gives fileName alone. Otherwise a backslash is added only when the
         // path does not already end with one: "D:\a" and "fe.png" give "D:\a\fe.png", and so does
         // "D:\a\".
         string result = path;
         if (!string.IsNullOrEmpty(path) && result.Substring(result.Length - 1, 1) != @"\")
         {
             result += @"\";
         }
         result += fileName;
         return result;
     }
     /// <summary>
     /// 从左往右查找，按第一个找到的分隔符拆分
     /// </summary>
     /// <param name="str"></param>
     /// <param name="splitChar"></param>
     /// <param name="leftPart"></param>
     /// <param name="rightPart"></param>
     /// <returns></returns>
     public static bool SplitStr(string str, string splitChar, ref string leftPart, ref string rightPart)
     {
         // Both parts are cleared first, so on a false return the caller gets empty strings rather
         // than its old values. "k=v=w" split on "=" gives "k" and "v=w". The separator may be
         // several characters long and is skipped by its full length.
         leftPart = "";
         rightPart = "";
         int splitIndex = -1;
         splitIndex = str.IndexOf(splitChar);
         if (splitIndex < 0) return false;
         leftPart = str.Substring(0, splitIndex);
         rightPart = str.Substring(splitIndex + splitChar.Length);
         return true;
     }
     /// <summary>
     /// 从左往右查找，按第一个找到的分隔符拆分
     /// </summary>
     /// <param name="str"></param>
     /// <param name="splitChar"></param>
     /// <param name="leftPart"></param>
     /// <param name="rightPart"></param>
     /// <returns></returns>
     public static bool SplitStr(string str, char splitChar, ref string leftPart, ref string rightPart)
     {
         // Behaves like the string overload with a one-character separator.
         leftPart = "";
         rightPart = "";
         int splitIndex = -1;
         splitIndex = str.IndexOf(splitChar);
         if (splitIndex < 0) return false;
         leftPart = str.Substring(0, splitIndex);
         rightPart = str.Substring(splitIndex + 1);
         return true;
     }
     /// <summary>
     /// 
     /// 将集合通过分隔符串联
     /// </summary>
     /// <param name="set"></param>
     /// <param name="split"></param>
     /// <param name="includeKeyInItem"></param>
     /// <param name="linkKeyAndValueWith"></param>
     /// <returns></returns>
     public static string Set2String_(Dictionary<string, string> set, string split = ",", bool includeKeyInItem = true, string linkKeyAndValueWith = "",bool putKeyFirst = false)
     {
         // Items are joined in the dictionary's enumeration order. Key and value are joined only
         // when includeKeyInItem is true, linkKeyAndValueWith is not empty and the value differs
         // from the key; otherwise only the value is used. Example: {"a":"1","b":"b"} with link
         // "=" gives "1=a,b", or "a=1,b" with putKeyFirst.
         string result = "";
         string tmp = "";
         string tmpByVal = "";
         foreach (string key in set.Keys)
         {
             if (!string.IsNullOrEmpty(result))
             {
                 result += split;
             }
             tmpByVal = set[key];
             if (includeKeyInItem && linkKeyAndValueWith != "" && tmpByVal != key)
             {
                 if (putKeyFirst) tmp = key + linkKeyAndValueWith + set[key];
                 else tmp = set[key] + linkKeyAndValueWith + key;

             }
             else
             {
                  tmp = set[key];
             }
            
             result += tmp;
         }

         return result;
     }
     /// <summary>
     /// 取出hashTable的key值，以 “,”（默认）分隔，多用于缓存数据查询。。
     /// </summary>
     /// <param name="set"></param>
     /// <param name="split"></param>
     /// <returns></returns>
     public static string HashKey2String(Dictionary<string, string> set, string split = ",")
     {
         // Keys come out in the dictionary's enumeration order, so keys a and b give "a,b". An
         // empty dictionary gives an empty string.
         string result = "";
         foreach (string key in set.Keys)
         {
             if (!string.IsNullOrEmpty(result))
             {
                 result += split;
             }
             result += key;
         }
         return result;
     }
     /// <summary>
     /// 将集合通过分隔符串联
     /// </summary>
     /// <param name="set"></param>
     /// <param name="split"></param>
     /// <returns></returns>
     public static string Set2String_(List<string> set, string split = ",")
     {
         // A separator is added only once result is no longer empty, so leading empty strings
         // leave no trace: ["", "a"] gives "a".
         string result = "";
         foreach (string key in set)
         {
             if (!string.IsNullOrEmpty(result))
             {
                 result += split;
             }
             result += key;
         }
         return result;
     }
     /// <summary>
     /// 
     /// 将用逗号分隔的字符串 “1,2,3,4” 拆分为int数组
     /// </summary>
     /// <param name="s"></param>
     /// <param name="seperator"></param>
     /// <returns></returns>
     public static int[] ToIntArray(string s, char seperator = ',')
     {
         // Every piece goes through ToInt, so empty or non-numeric pieces become 0 instead of
         // failing: "1,,x,4" gives {1, 0, 0, 4}.
         string[] strArray = s.Split(seperator);
         int[] intArray = new int[strArray.Length];
         for (int i = 0; i < strArray.Length; i++)
         {
             intArray[i] = Pubfunc.ToInt(strArray[i]);
         }
         return intArray;
     }
     /// <summary>
     /// 将str中的'替换为''；"变""，k==1时替换单引号，2时则为替换双引号，其他值时则同时替换
     /// </summary>
     /// <param name="str"></param>
     /// <param name="k"></param>
     /// <returns></returns>
     public static string Instead(string str, int k)
     {
         // Trailing whitespace is trimmed before the quotes are doubled. Any k other than 1 or 2
         // doubles both kinds; for example "it's " with k = 0 gives "it''s".
         if (string.IsNullOrEmpty(str))
         {
             return "";
         }
         string newStr = str;
         newStr = newStr.TrimEnd();
         if (k == 1)
         {
             newStr = newStr.Replace("'", "''");
         }
         else if (k == 2)
         {
             newStr = newStr.Replace("\"", "\"\"");
         }
         else
         {
             newStr = newStr.Replace("'", "''");
             newStr = newStr.Replace("\"", "\"\"");
         }
         return newStr;
     }
     /// <summary>
     /// 测试当前数据项是否存在于数据列表中
     /// 存在，返回true， 不存在，返回false
     /// </summary>
     /// <param name="itemName"></param>
     /// <param name="itemList"></param>
     /// <param name="splitChar"></param>
     /// <returns></returns>
     public static bool ItemExists(string itemName, string itemList, string splitChar = ",")
     {
         // Makes the same whole-item, case-insensitive test as f_itemExists. AreBracketMatched
         // calls it with one-character items.
         if (string.IsNullOrEmpty(itemList)) return false;
         string tempList = splitChar + itemList + splitChar;
         return tempList.IndexOf(splitChar + itemName + splitChar, StringComparison.OrdinalIgnoreCase) >= 0;
     }
     #region 版本号比较
     ///<summary>
     ///判断版本号v1是否小于v2。
     /// </summary>
     /// <param name="v1"></param>
     /// <param name="v2"></param>
     /// <returns></returns>
     public static bool verlt(string v1, string v2)
     {
         // p_comparePieceVersion returns 1 when v1 is lower, 2 when it is higher, 0 when equal and
         // -1 when the two cannot be compared. Every verXX method therefore returns false for -1.
         int vrc = p_comparePieceVersion(v1, v2);
         return vrc == 1;
     }
     public static bool verle(string v1, string v2)
     {
         int vrc = p_comparePieceVersion(v1, v2);
         return vrc == 0 | vrc == 1;
     }
     public static bool vergt(string v1, string v2)
     {
         int vrc = p_comparePieceVersion(v1, v2);
         return vrc == 2;
     }
     public static bool verge(string v1, string v2)
     {
         int vrc = p_comparePieceVersion(v1, v2);
         return vrc == 0 | vrc == 2;
     }
     /// <summary>
     /// Both strings need at least two dot-separated pieces, so "5" gives -1. Pieces are compared
     /// left to right as integers through ToInt: "1.10" is higher than "1.9", "1.02" equals "1.2",
     /// and a non-numeric piece counts as 0. When one side runs out of pieces first it is the lower
     /// one, so "1.2" against "1.2.0" returns 1.
     /// </summary>
     static int p_comparePieceVersion(string v1, string v2)
     {
         int result, maxLen;
         string[] varr1, varr2;
         if (v1 == "" | v2 == "")
             return -1;
         varr1 = v1.Split('.');
         varr2 = v2.Split('.');
         if (varr1.Length < 2 || varr2.Length < 2)
             return -1;
         if (v1 == v2)
             return 0;

         if (varr1.Length > varr2.Length)
             maxLen = varr1.Length;
         else
             maxLen = varr2.Length;
         for (result = 0; result < maxLen; result++)
         {
             if (varr1.Length < (result + 1)) return 1;
             if (varr2.Length < (result + 1)) return 2;
             if (ToInt(varr1[result]) < ToInt(varr2[result])) return 1;
             if (ToInt(varr1[result]) > ToInt(varr2[result])) return 2;
         }
         return 0;
     }
     #endregion

     /// <summary>
     /// 获取当前应用程序轨迹
     /// </summary>
     public static string AssemblyDirectory
     {
         get
         {
             // CodeBase is a file URI for the executing assembly. UriBuilder.Path gives its
             // escaped path, and UnescapeDataString turns sequences such as %20 back into spaces
             // before the directory part is taken.
             string codeBase = Assembly.GetExecutingAssembly().CodeBase;
             UriBuilder uri = new UriBuilder(codeBase);
             string path = Uri.UnescapeDataString(uri.Path);
             return Path.GetDirectoryName(path);
         }
     }
     /// <summary>
     /// 判断给定的文本是否为邮箱字符串
     /// </summary>
     /// <param name="mail"></param>
     /// <returns></returns>
     public static bool IsMail(string mail)
     {
         Regex r = new Regex(@"^([a-zA-Z0-9_\.\-])+\@(([a-zA-Z0-9\-])+\.)+([a-zA-Z0-9]{2,})$");
         return r.IsMatch(mail);
     }
     /// <summary>
     /// 返回由字母和数字组成的随机字符串（数字出现的概率更高）
     /// </summary>
     /// <param name="len"></param>
     /// <returns></returns>
     public static string RandomNumberStr(int len = 10)
     {
         // The digits are added a second time on top of the 62-character table, giving 72 entries
         // of which 20 are digits. Each digit is then twice as likely as each letter: 2/72 against
         // 1/72.
         List<char> charList = new List<char>(_CharList);
         char[] numbers = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
         charList.AddRange(numbers);
         string str1 = "";
         int index = 0;
         int ranMax = charList.Count;
         for (int i = 0; i < len; i++)
         {
             index = _random.Next(ranMax);
             str1 = str1 + charList[index];
         }
         return str1;
     }
     /// <summary>
     /// 判断串是否是长整型
     /// </summary>
     /// <param name="val"></param>
     /// <returns></returns>
     public static bool IsLong(string val)
     {
         // Same as IsInt over the 64-bit range, so "3000000000" passes here but fails IsInt.
         if (string.IsNullOrEmpty(val))
         {
             return false;
         }
         long v = 0;
         return long.TryParse(val, out v);
     }
     /// <summary>
     /// 有符号 长小数
     /// </summary>
     /// <param name="val"></param>
     /// <returns></returns>
     public static bool IsDecimal(string val)
     {
         // decimal.TryParse uses the current culture and the Number style. It allows a sign, a
         // decimal point and thousands separators but no exponent, so "1e3" passes IsNumeric but
         // fails here.
         if (string.IsNullOrEmpty(val)) return false;
         decimal v = 0;
         return decimal.TryParse(val, out v);
     }
     /// <summary>
     /// 去掉文件名中的特殊字符
     /// </summary>
     /// <param name="fileName"></param>
     /// <returns></returns>
     public static string PureFileName(string fileName)
     {
         if (string.IsNullOrEmpty(fileName)) return "";
         // Removes the characters that IsValidName rejects, plus line breaks. "a:b?.txt" becomes
         // "ab.txt", and a name made only of such characters becomes empty.
         return Regex.Replace(fileName, @"[\\/:\*\?<>\|'""\n\r]+", "");
     }
     /// <summary>
     /// 文件转base64
     /// </summary>
     /// <param name="path"></param>
     /// <returns></returns>
     public static string File2Base64(string path)
     {
         if (string.IsNullOrEmpty(path))
         {
             return "";
         }
         if (!File.Exists(path))
             return "";
         try
         {
             // An empty path, a missing file, an empty file and an exception caught below all
             // return "". A caller cannot tell these cases apart from the result.
             using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
             {
                 if (fs.Length == 0) return "";
                 byte[] file = new byte[fs.Length];
                 fs.Read(file, 0, file.Length);
                 return Convert.ToBase64String(file);
             }
         }
         catch (Exception ex)
         {
             return "";
         }

     }
     /// <summary>
     /// base64转文件
     /// </summary>
     /// <param name="base64"></param>
     /// <param name="savePath"></param>
     /// <returns></returns>
     public static bool Base642File(string base64, string savePath)
     {
         if (string.IsNullOrEmpty(base64))
         {
             return false;
         }
         // FromBase64String throws FormatException on invalid text before any folder or file is
         // touched.
         byte[] bytes = Convert.FromBase64String(base64);
         // A bare file name has no folder to create and is written to the current folder.
         if (!string.IsNullOrEmpty(Path.GetDirectoryName(savePath)) && !Directory.Exists(Path.GetDirectoryName(savePath)))
             Directory.CreateDirectory(Path.GetDirectoryName(savePath));
         // The old file is deleted first so that OpenOrCreate starts from an empty file. Without
         // this, a shorter payload would leave the old file's trailing bytes in place.
         if (File.Exists(savePath))
             File.Delete(savePath);
         using (FileStream fs = new FileStream(savePath, FileMode.OpenOrCreate))
         {
             fs.Write(bytes, 0, bytes.Length);
             fs.Flush();
             fs.Close();
         }
         return true;
     }
     /// <summary>
     /// 通过栈判断一个表达式中的括号是否匹配
     /// </summary>
     /// <param name="input"></param>
     /// <returns></returns>
     public static bool AreBracketMatched(string input)
     {
         // A null or empty input counts as balanced.
         if (string.IsNullOrEmpty(input)) return true;
         Stack charStack = new Stack();
         // The bracket sets are comma lists checked with ItemExists, so each one-character
         // substring must match a whole item. "(" is found in ",(,[,{,", while every other
         // character, including the comma, is ignored.
         string leftChars = "(,[,{";
         string rightChars = "),],}";
         string charTmp;
         for (int i = 0; i < input.Length; i++)
         {
             charTmp = input.Substring(i, 1);
             if (ItemExists(charTmp,leftChars))
             {
                 charStack.Push(charTmp);
                 continue;
             }
             if (ItemExists(charTmp, rightChars))
             {
                 // A closing bracket with nothing open, or one that does not pair with the most
                 // recent opener, fails at once, so "(]" and ")(" both return false. Openers left
                 // over, as in "((", fail at the final count.
                 if (charStack.Count == 0 || !IsMatch(charStack.Pop().ToString(), charTmp))
                     return false;
                 continue;
             }
         }
         return charStack.Count == 0;
     }
     /// <summary>
     /// 判断两个括号是否匹配
     /// </summary>
     /// <param name="left"></param>
     /// <param name="right"></param>
     /// <returns></returns>
     static bool IsMatch(string left, string right)
     {
         // Only the three ASCII pairs (), [] and {} are recognised.
         if (left == "(" && right == ")") return true;
         if (left == "[" && right == "]") return true;
         if (left == "{" && right == "}") return true;
         return false;
     }


     /// <summary>
     /// 该方法仅适用于Windows客户端
     /// </summary>
     /// <param name="cmd"></param>
     /// <param name="hide"></param>
     /// <param name="result"></param>
     /// <returns></returns>
     public static bool runCmd(string cmd, ref string result, bool hide = true)
     {
         // Any failure, such as cmd.exe not starting, is rethrown. So the method either returns
         // true or throws, and result is set only after the output has been read.
         try
         {
             Process p = new Process();
             // cmd.exe starts without arguments; the command is typed into its redirected standard
             // input instead.
             p.StartInfo.FileName = "cmd.exe";
             p.StartInfo.UseShellExecute = false;
             p.StartInfo.RedirectStandardInput = true;
             p.StartInfo.RedirectStandardOutput = true;
             p.StartInfo.RedirectStandardError = true;
             p.StartInfo.CreateNoWindow = hide;
             p.Start();
             // stderr is drained in the background, so a command that writes much to it cannot
             // block on a full pipe while stdout is read.
             p.BeginErrorReadLine();
             // "&exit" makes cmd.exe quit after the command, so ReadToEnd can reach end of stream.
             p.StandardInput.WriteLine(cmd + "&exit");
             // Setting AutoFlush to true flushes what is buffered, so the command line written
             // just before reaches cmd.exe.
             p.StandardInput.AutoFlush = true;
             // result holds standard output only. No ErrorDataReceived handler is attached, so
             // stderr lines are read and dropped.
             result = p.StandardOutput.ReadToEnd();
             p.WaitForExit();
             p.Close();
         }
         catch (Exception ex)
         {
             throw ex;
         }
         return true;
     }
     /// <summary>
     /// 忽略大小写情况下，获取字典的Key
     /// 如果字典中存在完全相同的key则直接返回，
     /// 否则返回字典中忽略大小写后相同的Key，都没有则返回原key
     /// </summary>
     /// <param name="dic"></param>
     /// <param name="key"></param>
     /// <returns></returns>
     public static string GetKeyIgnoreCase(this Dictionary<string, string> dic, string key)
     {
         // An extension method on Dictionary<string, string>. An exact key wins. Otherwise the
         // first key equal under ordinal ignore-case comparison is returned, in enumeration order,
         // so with keys "Name" and "NAME" a lookup of "name" gets whichever comes first. If
         // nothing matches, key itself comes back, so indexing with the result can still fail.
         if (dic.Count == 0)
         {
             return key;
         }
         if (dic.ContainsKey(key))
         {
             return key;
         }
         else
         {
             foreach (var k in dic.Keys)
             {
                 if (String.Equals(key, k, StringComparison.OrdinalIgnoreCase))
                 {
                     return k;
                 }
             }
         }
         return key;
     }
 }
