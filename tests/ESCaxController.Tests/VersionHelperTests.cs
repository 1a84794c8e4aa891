/*
 * Checks VersionHelper's mapping of docType and version name to the CAD program's ProgId and to
 * the add-in's ProgId. Type 2 and unknown versions throw a plain Exception with the text asserted.
 */
using System;
using Xunit;

public class VersionHelperTests
{
    [Fact]
    public void GetProgId_GivesAutoCadAndSolidWorksFormsAndRefusesProE()
    {
        Assert.Equal("AutoCAD.Application.24", VersionHelper.GetProgId(1, "AutoCAD 2021"));
        // AutoCAD 2022 keeps 2021's major number 24 and adds the minor .1.
        Assert.Equal("AutoCAD.Application.24.1", VersionHelper.GetProgId(1, "AutoCAD 2022"));
        Assert.Equal("SldWorks.Application.28", VersionHelper.GetProgId(3, "SOLIDWORKS 2020"));
        Assert.Equal("获取 ProgId 失败，不支持 2", Assert.Throws<Exception>(() => VersionHelper.GetProgId(2, "Wildfire 4.0")).Message);
    }

    [Fact]
    public void GetAddInProgId_GivesKnownVersionsAndRefusesUnknown()
    {
        Assert.Equal("CEAcadServer24.CESupport24", VersionHelper.GetAddInProgId(1, "AutoCAD 2021"));
        // The name ES_SLDWORKS is accepted as a version for type 3.
        Assert.Equal("CESwServer18.CESwServer18", VersionHelper.GetAddInProgId(3, "ES_SLDWORKS"));
        Assert.Equal("获取 AddIn ProgId 失败，不支持 AutoCAD 2099", Assert.Throws<Exception>(() => VersionHelper.GetAddInProgId(1, "AutoCAD 2099")).Message);
    }
}
