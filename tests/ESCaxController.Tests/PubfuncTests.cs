/*
 * Tests Pubfunc's helpers by area: random text, digests, delimited lists and sets, and XML
 * attributes. They also cover value checks, file names, Base64 files, runCmd, version comparison,
 * bracket matching and case-insensitive keys. Each expectation uses fixed inputs with the result
 * written out. File tests work in a Guid-named temp folder deleted at the end. The runCmd test
 * points PATH at a small shell script named cmd.exe and restores PATH afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

public class PubfuncTests
{
    [Fact]
    public void RandomStringsAndNumbers_HaveTheAskedLengthAndAlphabet()
    {
        // Only length and alphabet are checked. RandomNumberStr is expected to use letters as well
        // as digits, GetHint to give 16 digits and GetTimestamp 18.
        Assert.Matches("^[a-zA-Z0-9]{12}$", Pubfunc.RandomString(12));
        Assert.Matches("^[0-9]{8}$", Pubfunc.RandomNumber(8));
        Assert.Matches("^[a-zA-Z0-9]{5}$", Pubfunc.RandomNumberStr(5));
        Assert.Matches("^[0-9]{16}$", Pubfunc.GetHint());
        Assert.Matches("^[0-9]{18}$", Pubfunc.GetTimestamp());
    }

    [Fact]
    public void Md5AndHmacSha256_GiveKnownDigests()
    {
        // Both give the MD5 of "abc": MD5_Str in upper-case hex, MD5_Str1 in lower-case.
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Pubfunc.MD5_Str("abc"));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Pubfunc.MD5_Str1("abc"));
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "abc");
        // MD5_File is upper-case by default and lower-case when its second argument is false.
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Pubfunc.MD5_File(path));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Pubfunc.MD5_File(path, false));
        File.Delete(path);
        // HMAC-SHA256 with the key "key", given in lower-case hex.
        Assert.Equal("f7bc83f430538424b13298e6aa6fb143ef4d59a14946175997479dbc2d1a3cd8", Pubfunc.Hmac256("key", "The quick brown fox jumps over the lazy dog"));
    }

    [Fact]
    public void DelimitedListsAndSets_MatchWholeItemsIgnoringCase()
    {
        string list = "a,b";
        // "B" is already present when case is ignored, so the list is unchanged, while "c" is
        // appended.
        Pubfunc.f_appItemToList("B", ref list);
        Pubfunc.f_appItemToList("c", ref list);
        Assert.Equal("a,b,c", list);
        string numbers = "11";
        // Items are compared whole, so "1" is not found inside "11" and is appended.
        Pubfunc.f_appItemToList("1", ref numbers);
        Assert.Equal("11,1", numbers);

        Pubfunc.f_removeItemFromList("B", ref list);
        Assert.Equal("a,c", list);
        string single = "a";
        // Removing the only item leaves an empty string with no stray separator.
        Pubfunc.f_removeItemFromList("a", ref single);
        Assert.Equal("", single);
        Pubfunc.f_replaceItemInList("a", "x", ref list);
        Assert.Equal("x,c", list);
        // Replacing with an empty string removes the item together with its separator.
        Pubfunc.f_replaceItemInList("x", "", ref list);
        Assert.Equal("c", list);

        Assert.True(Pubfunc.f_itemExists("A", "a,b"));
        Assert.False(Pubfunc.ItemExists("1", "11,2"));
        string merged = "2,5";
        // Only items not already present are appended, in their own order: 2 is skipped, and 1, 3
        // and 4 are added.
        Pubfunc.f_mergeSet("1,2,3,4", ref merged);
        Assert.Equal("2,5,1,3,4", merged);
        // Keeps the first set's items that also occur in the second, ignoring case and dropping
        // the repeated a: "a;b;c;a" with "c;A" gives "a;c".
        Assert.Equal("a;c", Pubfunc.f_setMixed("a;b;c;a", "c;A", ';'));
        string from = "a;b;c";
        Pubfunc.f_setMinus(ref from, "b;c", ';');
        Assert.Equal("a", from);

        Dictionary<string, string> set = new Dictionary<string, string> { { "k1", "v1" }, { "k2", "k2" } };
        // A value equal to its key is written once as the key alone. With the last flag true the
        // key comes first (k1=v1); without it the value comes first (v1=k1).
        Assert.Equal("k1=v1,k2", Pubfunc.Set2String_(set, ",", true, "=", true));
        Assert.Equal("v1=k1;k2", Pubfunc.Set2String_(set, ";", true, "="));
        Assert.Equal("a|b", Pubfunc.Set2String_(new List<string> { "a", "b" }, "|"));
        Assert.Equal("k1,k2", Pubfunc.HashKey2String(set));
        // An item that is not a number becomes 0.
        Assert.Equal(new[] { 1, 0, 3 }, Pubfunc.ToIntArray("1,x,3"));

        string left = "", right = "";
        // Splits at the first separator only, and the right part keeps the rest. With no separator
        // present the call returns false.
        Assert.True(Pubfunc.SplitStr("a::b::c", "::", ref left, ref right));
        Assert.Equal(new[] { "a", "b::c" }, new[] { left, right });
        Assert.True(Pubfunc.SplitStr("a=b=c", '=', ref left, ref right));
        Assert.Equal(new[] { "a", "b=c" }, new[] { left, right });
        Assert.False(Pubfunc.SplitStr("abc", "::", ref left, ref right));
    }

    [Fact]
    public void XmlAttributes_FallBackToTheDefaultOnlyWhenMissing()
    {
        // A present attribute is returned even when empty, and the default is used only when it is
        // missing. Empty XML text gives an empty string, not the default.
        Assert.Equal("true", Pubfunc.getNodeAttr("<smy SysVarTrue=\"true\" e=\"\"/>", "SysVarTrue", "d"));
        Assert.Equal("d", Pubfunc.getNodeAttr("<smy e=\"\"/>", "missing", "d"));
        Assert.Equal("", Pubfunc.getNodeAttr("<smy e=\"\"/>", "e", "d"));
        Assert.Equal("", Pubfunc.getNodeAttr("", "e", "d"));

        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<r><x id=\"1\" n=\"5\" e=\"\"/><x id=\"2\"/></r>");
        XmlElement node = Pubfunc.getNode(doc.DocumentElement, "x[@id='1']");
        // The int overload parses the attribute, and an empty or missing one gives the default 7.
        Assert.Equal(5, Pubfunc.getNodeAttr(node, "n", 7));
        Assert.Equal(7, Pubfunc.getNodeAttr((XmlNode)node, "e", 7));
        Assert.Equal(7, Pubfunc.getNodeAttr(node, "missing", 7));
        // No matching child gives null.
        Assert.Null(Pubfunc.getNode(doc.DocumentElement, "y"));
    }

    [Fact]
    public void ValueChecksAndConversions()
    {
        // Text that is not a number converts to 0.
        Assert.Equal(12, Pubfunc.ToInt("12"));
        Assert.Equal(0, Pubfunc.ToInt("abc"));
        // 9999999999 is beyond int's range but within long's.
        Assert.False(Pubfunc.IsInt("9999999999"));
        Assert.True(Pubfunc.IsLong("9999999999"));
        // Exponent notation counts as numeric.
        Assert.True(Pubfunc.IsNumeric("1e3"));
        Assert.False(Pubfunc.IsNumeric("1a"));
        Assert.True(Pubfunc.IsDecimal("-1.5"));
        Assert.True(Pubfunc.IsDate("2020-01-31"));
        // 1700-01-01 is refused while 0001-01-01 is accepted.
        Assert.False(Pubfunc.IsDate("1700-01-01"));
        Assert.True(Pubfunc.IsDate("0001-01-01"));
        Assert.True(Pubfunc.IsMail("a.b@c.com"));
        Assert.False(Pubfunc.IsMail("a.b.com"));
        // Spaces and dots are allowed, while * and backslashes are refused.
        Assert.False(Pubfunc.IsValidName("a*b"));
        Assert.True(Pubfunc.IsValidName("a b.dwg"));
        Assert.False(Pubfunc.IsValidName(@"c:\a\b"));
        // Divides by 100: 45% gives 0.45 and -4.5% gives -0.045. The malformed "4.5.%" gives 1.
        Assert.Equal(0.45m, Pubfunc.PercentageToDecimal("45%"));
        Assert.Equal(-0.045m, Pubfunc.PercentageToDecimal("-4.5%"));
        Assert.Equal(1m, Pubfunc.PercentageToDecimal("4.5.%"));
        // Mode 1 doubles single quotes and trims trailing spaces, mode 2 doubles double quotes,
        // and mode 0 does both.
        Assert.Equal("it''s \"x\"", Pubfunc.Instead("it's \"x\"  ", 1));
        Assert.Equal("it's \"\"x\"\"", Pubfunc.Instead("it's \"x\"", 2));
        Assert.Equal("it''s \"\"x\"\"", Pubfunc.Instead("it's \"x\"", 0));
    }

    [Fact]
    public void FileNamesAndPaths()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "a.txt"), "");
        File.WriteAllText(Path.Combine(dir, "a_1.txt"), "");
        File.WriteAllText(Path.Combine(dir, "f"), "");
        string fileName = "a.txt";
        // a.txt and a_1.txt exist, so a_2.txt is returned and also written back to fileName.
        Assert.Equal(Path.Combine(dir, "a_2.txt"), Pubfunc.GetPathNotRepeat(Path.Combine(dir, "a.txt"), ref fileName));
        Assert.Equal("a_2.txt", fileName);
        fileName = "f";
        // A name without an extension gets the counter appended directly, starting at 0: f becomes
        // f0.
        Assert.Equal(Path.Combine(dir, "f0"), Pubfunc.GetPathNotRepeat(Path.Combine(dir, "f"), ref fileName));
        Assert.Equal("f0", fileName);
        // A path that does not exist comes back unchanged.
        Assert.Equal(Path.Combine(dir, "b.txt"), Pubfunc.GetPathNotRepeat(Path.Combine(dir, "b.txt"), ref fileName));
        Directory.Delete(dir, true);

        Assert.Matches("^[0-9]{11} [0-9]{4}$", Pubfunc.GetRndName());
        string path = "";
        // Returns the bare name and puts the folder, without a trailing backslash, in path.
        Assert.Equal("fe.png", Pubfunc.GetPureFileName(@"D:\a\fe.png", ref path));
        Assert.Equal(@"D:\a", path);
        // Only the last extension counts, and true keeps its dot. A name that is only an extension
        // gives the supplied default.
        Assert.Equal("gz", Pubfunc.GetFileExtend("a.tar.gz"));
        Assert.Equal(".gz", Pubfunc.GetFileExtend("a.tar.gz", true));
        Assert.Equal("none", Pubfunc.GetFileExtend(".gitignore", false, "none"));
        // The wrappers are stripped only when both are present.
        Assert.Equal("x", Pubfunc.RemoveWrapper("[x]", "[", "]"));
        Assert.Equal("[x", Pubfunc.RemoveWrapper("[x", "[", "]"));
        Assert.Equal(@"D:\a\b.dwg", Pubfunc.FileSpec(@"D:\a", "b.dwg"));
        // A backslash is added only when missing, and an empty folder leaves just the name.
        Assert.Equal(@"D:\a\b.dwg", Pubfunc.FileSpec(@"D:\a\", "b.dwg"));
        Assert.Equal("b.dwg", Pubfunc.FileSpec("", "b.dwg"));
        // Characters not allowed in file names, the newline included, are dropped.
        Assert.Equal("abc", Pubfunc.PureFileName("a*b?c\n"));
    }

    [Fact]
    public void Base64Files_RoundTripIntoNewFolders()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        string target = Path.Combine(dir, "sub", "copy.bin");
        // The missing folders dir and sub are created on the way.
        Assert.True(Pubfunc.Base642File(Convert.ToBase64String(new byte[] { 1, 2, 255 }), target));
        Assert.Equal(new byte[] { 1, 2, 255 }, File.ReadAllBytes(target));
        Assert.Equal("AQL/", Pubfunc.File2Base64(target));
        File.WriteAllBytes(target, new byte[0]);
        // An empty file encodes to an empty string.
        Assert.Equal("", Pubfunc.File2Base64(target));
        string cwd = Environment.CurrentDirectory;
        // A bare file name is written relative to the current directory, so the test switches that
        // to dir and restores it in finally.
        Environment.CurrentDirectory = dir;
        try
        {
            Assert.True(Pubfunc.Base642File("AQL/", "bare.bin"));
            Assert.Equal(new byte[] { 1, 2, 255 }, File.ReadAllBytes(Path.Combine(dir, "bare.bin")));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
        Directory.Delete(dir, true);
        // Once the folder is gone, File2Base64 gives an empty string, and empty input makes
        // Base642File return false.
        Assert.Equal("", Pubfunc.File2Base64(target));
        Assert.False(Pubfunc.Base642File("", target));
    }

    [Fact]
    public async Task RunCmd_ReadsTheOutputOfACommandThatWritesMuchToStandardError()
    {
        // A cmd.exe first on PATH that runs the line runCmd writes to it, as the Windows one does.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        // The parameter expansion strips a trailing "&exit", if there is one, before sh runs the
        // rest of the line.
        File.WriteAllText(Path.Combine(dir, "cmd.exe"), "#!/bin/sh\nread -r line\nsh -c \"${line%&exit}\"\n");
        Process.Start("chmod", "+x " + Path.Combine(dir, "cmd.exe")).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        // Prepending puts this cmd.exe ahead of any other on PATH.
        Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + path);
        try
        {
            string result = "";
            // Writes 200000 bytes to standard error and then "done" to standard output; only
            // "done" is expected in result.
            Task run = Task.Run(() => Pubfunc.runCmd("head -c 200000 /dev/zero >&2; echo done", ref result));
            // Racing a 30-second delay turns a hang in runCmd into a failed assertion rather than
            // a stuck test run.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal("done", result.Trim());
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void VersionComparison_ComparesNumericPieces()
    {
        // Pieces compare as numbers, so 1.2 is below 1.10 and 2.0 above it.
        Assert.True(Pubfunc.verlt("1.2", "1.10"));
        Assert.True(Pubfunc.vergt("2.0", "1.10"));
        Assert.True(Pubfunc.verle("1.0", "1.0"));
        Assert.True(Pubfunc.verge("1.0", "1.0"));
        // A longer version whose leading pieces are equal is expected to compare greater.
        Assert.True(Pubfunc.verlt("1.0", "1.0.0"));
        Assert.False(Pubfunc.verle("1", "1.0") || Pubfunc.verge("1", "1.0"));
    }

    [Fact]
    public void AreBracketMatched_ChecksNestingAndOrder()
    {
        // Round, square and curly brackets must close in reverse order of opening, and an empty
        // string counts as matched.
        Assert.True(Pubfunc.AreBracketMatched("f(a[1], {2})"));
        Assert.True(Pubfunc.AreBracketMatched(""));
        Assert.False(Pubfunc.AreBracketMatched("(]"));
        Assert.False(Pubfunc.AreBracketMatched("(("));
        Assert.False(Pubfunc.AreBracketMatched(")("));
    }

    [Fact]
    public void GetKeyIgnoreCase_PrefersTheExactKey()
    {
        Dictionary<string, string> dic = new Dictionary<string, string> { { "Abc", "1" }, { "abc", "2" }, { "Def", "3" } };
        // An exact key wins over one that differs only in case. With no match at all, the asked
        // key itself is returned, also for an empty dictionary.
        Assert.Equal("abc", dic.GetKeyIgnoreCase("abc"));
        Assert.Equal("Def", dic.GetKeyIgnoreCase("DEF"));
        Assert.Equal("x", dic.GetKeyIgnoreCase("x"));
        Assert.Equal("x", new Dictionary<string, string>().GetKeyIgnoreCase("x"));
    }
}
