using System.Linq;
using System.Xml.Linq;
using ESCaxController;
using Xunit;

public class CaxControllerFactoryTests
{
    [Fact]
    public void GetVers_ListsInstalledVersionsMarksDefaultAndLeavesOutTypesWithNone()
    {
        using (new InstalledCad().Add(@"SOFTWARE\Autodesk\AutoCAD", "R24.0").Add(@"SOFTWARE\SolidWorks", "SolidWorks 2020")
            .Add(@"SOFTWARE\SolidWorks", "SOLIDWORKS 1999").SetDefault("AutoCAD", "AutoCAD 2021"))
        {
            // Both registry views are the same folder under Mono, so AutoCAD's name comes twice;
            // SolidWorks names are deduplicated, and an unknown one is dropped.
            Assert.Equal("<cax><app name=\"AutoCAD\" type=\"1\"><ver name=\"AutoCAD 2021\" dft=\"1\" /><ver name=\"AutoCAD 2021\" dft=\"1\" /></app>"
                + "<app name=\"SolidWorks\" type=\"3\"><ver name=\"SOLIDWORKS 2020\" /></app></cax>", CaxControllerFactory.GetVers());
        }
    }

    [Fact]
    public void GetCurVer_GivesRequestedInstalledVersionElseLastListedElseEmpty()
    {
        using (new InstalledCad().Add(@"SOFTWARE\Autodesk\AutoCAD", "R23.1").Add(@"SOFTWARE\Autodesk\AutoCAD", "R24.0"))
        {
            Assert.Equal("AutoCAD 2020", VersionHelper.ResolveDefaultVersion(1, "AutoCAD 2020"));
            Assert.Equal("AutoCAD 2021", VersionHelper.ResolveDefaultVersion(1, "AutoCAD 2021"));
            string lastListed = XElement.Parse(CaxControllerFactory.GetVers()).Descendants("ver").Last().Attribute("name").Value;
            Assert.Equal(lastListed, CaxControllerFactory.GetCurVer(1));
            Assert.Equal(lastListed, VersionHelper.ResolveDefaultVersion(1, "AutoCAD 2004"));
            Assert.Equal("", CaxControllerFactory.GetCurVer(3));
        }
    }
}
