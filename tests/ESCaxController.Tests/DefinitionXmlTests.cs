/*
 * Checks that LoadDefinitionXml returns the same text as the shipped en/dd_1.xml beside the
 * assembly. It also checks that for type 2, which has no dd_2.xml, it throws a plain Exception
 * whose message ends with that file name.
 */
using System;
using System.IO;
using Xunit;

public class DefinitionXmlTests
{
    [Fact]
    public void LoadDefinitionXml_ReadsTheShippedFileAndRefusesAMissingOne()
    {
        // The shipped files are alike in every language folder.
        string shipped = File.ReadAllText(Path.Combine(Pubfunc.AssemblyDirectory, "en", "dd_1.xml"));
        Assert.Contains("<dd />", shipped);
        Assert.Equal(shipped, VersionHelper.LoadDefinitionXml(1));
        Assert.EndsWith("dd_2.xml not exists.", Assert.Throws<Exception>(() => VersionHelper.LoadDefinitionXml(2)).Message);
    }
}
