/*
 * Tests the factory's static side: the GetVers XML, version resolution, the CreateController
 * refusals, and the reuse of a live connection over a dead one. They also cover forwarding from
 * the private event source to the caller's events, and visitor lookups. Each InstalledCad scope
 * installs registry state and removes it on dispose. Private static fields are reached by
 * reflection. Anything a test adds to the static dictionary or to the events is taken away in
 * finally, so later tests start from the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CesCaxEventSrc_x64;
using ESCaxController;
using Xunit;

public class CaxControllerFactoryTests
{
    [Fact]
    public void GetVers_ListsInstalledVersionsMarksDefaultAndLeavesOutTypesWithNone()
    {
        // SetDefault writes the per-user default that shows as dft="1". No PTC key is added, so no
        // app of type 2 appears in the list.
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
        // Two AutoCAD versions are installed and no SolidWorks.
        using (new InstalledCad().Add(@"SOFTWARE\Autodesk\AutoCAD", "R23.1").Add(@"SOFTWARE\Autodesk\AutoCAD", "R24.0"))
        {
            // A requested version among the installed ones comes back unchanged.
            Assert.Equal("AutoCAD 2020", VersionHelper.ResolveDefaultVersion(1, "AutoCAD 2020"));
            Assert.Equal("AutoCAD 2021", VersionHelper.ResolveDefaultVersion(1, "AutoCAD 2021"));
            // The expected fallback is whichever ver element GetVers lists last, so the test does
            // not fix which of the two it is.
            string lastListed = XElement.Parse(CaxControllerFactory.GetVers()).Descendants("ver").Last().Attribute("name").Value;
            Assert.Equal(lastListed, CaxControllerFactory.GetCurVer(1));
            // AutoCAD 2004 is not installed, so the request falls back to that same last-listed
            // name.
            Assert.Equal(lastListed, VersionHelper.ResolveDefaultVersion(1, "AutoCAD 2004"));
            // With no SolidWorks installed, type 3 gives an empty string.
            Assert.Equal("", CaxControllerFactory.GetCurVer(3));
        }
    }

    [Fact]
    public void CreateController_RefusesWhatItCannotConnect()
    {
        using (new InstalledCad().Add(@"SOFTWARE\PTC\Pro/ENGINEER", "Creo 2.0"))
        {
            // Only a Pro/ENGINEER key exists, so type 3 fails with a null controller and ErrNumber
            // -1.
            Assert.Null(CaxControllerFactory.CreateController(false, 3, "", "", ""));
            Assert.Equal(-1, CaxControllerFactory.ErrNumber);
            Assert.Equal("未从注册表中找到已安装的 SolidWorks", CaxControllerFactory.ErrDesc);

            // An empty version for type 2 resolves to the installed Creo 2.0, and the message
            // shows that version being refused.
            Assert.Null(CaxControllerFactory.CreateController(false, 2, "", "", ""));
            Assert.Equal(-1, CaxControllerFactory.ErrNumber);
            Assert.Equal("还不支持此版本 Creo 2.0", CaxControllerFactory.ErrDesc);
        }
        using (new InstalledCad().Add(@"SOFTWARE\PTC\Pro/ENGINEER", "Wildfire 4.0"))
        {
            // With Wildfire 4.0 the message names the CAD type 2 instead of the version.
            Assert.Null(CaxControllerFactory.CreateController(false, 2, "Wildfire 4.0", "", ""));
            Assert.Equal(-1, CaxControllerFactory.ErrNumber);
            Assert.Equal("还不支持此cad类型 2", CaxControllerFactory.ErrDesc);
        }
    }

    /// <summary>
    /// A connection to a CAD window that is alive or not.
    /// </summary>
    private class Connection : ICaxController
    {
        /// <summary>
        /// Alive is what ConnIsValid returns, and Released records that the factory called Release.
        /// </summary>
        public bool Alive, Released;
        public int ErrNumber { get; set; }
        public string ErrDesc { get; set; }
        public string HandleOfCaxApp { get; set; }
        public int DocType { get; set; }
        public string EsCaxVersion { get; set; }
        /// <summary>
        /// The members that throw here make any call the test does not expect fail at once.
        /// </summary>
        public bool CreateMenu(string menuDef) { throw new NotImplementedException(); }
        public bool ConnectApplication(bool getExistsCaxApp, string caxVersion, string appName, CCaxEventSrcClass caxEventSrc, string workDir) { throw new NotImplementedException(); }
        public bool OpenFile(string filePath) { throw new NotImplementedException(); }
        public bool RefreshTable(string tableNames, string dbFileName) { throw new NotImplementedException(); }
        public bool UpdateTable(string tableNames, string dbFileName) { throw new NotImplementedException(); }
        public bool SaveFile(string filePath) { throw new NotImplementedException(); }
        public bool CloseFile(string filePath) { throw new NotImplementedException(); }
        public void Disconnect() { }
        public void Release() { Released = true; }
        public string GetDependencies(string filePath) { throw new NotImplementedException(); }
        public bool ConnIsValid() { return Alive; }
    }

    [Fact]
    public void CreateController_PassesADeadConnectionForALiveOneOfTheSameVersion()
    {
        // Both connections share DocType and EsCaxVersion and differ only in handle and liveness.
        Connection dead = new Connection { HandleOfCaxApp = "21", DocType = 1, EsCaxVersion = "ES_AutoCAD_24" };
        Connection live = new Connection { Alive = true, HandleOfCaxApp = "22", DocType = 1, EsCaxVersion = "ES_AutoCAD_24" };
        // The factory's private static dictionary, keyed by HandleOfCaxApp, is filled directly, so
        // no CAD program is needed.
        Dictionary<string, ICaxController> controllers = (Dictionary<string, ICaxController>)typeof(CaxControllerFactory).GetField("m_hControllers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        controllers.Add(dead.HandleOfCaxApp, dead);
        controllers.Add(live.HandleOfCaxApp, live);
        using (new InstalledCad().Add(@"SOFTWARE\Autodesk\AutoCAD", "R24.0"))
        {
            try
            {
                // Expected: the live connection of the same type and version is returned, while
                // the dead one is released and can no longer be found as a visitor.
                Assert.Same(live, CaxControllerFactory.CreateController(true, 1, "AutoCAD 2021", "", ""));
                Assert.True(dead.Released);
                Assert.Null(CaxControllerFactory.GetVisitor(dead.HandleOfCaxApp));
            }
            finally
            {
                // Runs even when an assertion fails, so the two connections added above are not
                // left for the next test.
                CaxControllerFactory.DisconnectAll();
            }
        }
    }

    [Fact]
    public void CadEvents_ReachTheCallerWithTheirArguments()
    {
        // Only the plug-in is handed the event source, so the test takes it from the field.
        CCaxEventSrcClass eventSrc = (CCaxEventSrcClass)typeof(CaxControllerFactory).GetField("m_caxEventSrc", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // A caller that handles none of the events does not make the plug-in's calls fail.
        eventSrc.FireClickMenu("10", "a.dwg", "menu1");
        eventSrc.FireAppQuit("10");
        eventSrc.FireFileNew("10");
        eventSrc.FireFileOpen("10", "a.dwg");

        // Records one line per event in the order the handlers run.
        List<string> seen = new List<string>();
        CaxControllerFactory.ClickMenuManipulationHandler clickMenu = (h, f, m) => seen.Add("ClickMenu " + h + " " + f + " " + m);
        CaxControllerFactory.AppQuitManipulationHandler appQuit = h => seen.Add("AppQuit " + h);
        CaxControllerFactory.FileNewManipulationHandler fileNew = h => seen.Add("FileNew " + h);
        CaxControllerFactory.FileOpenManipulationHandler fileOpen = (h, f) => seen.Add("FileOpen " + h + " " + f);
        CaxControllerFactory.ClickMenu += clickMenu;
        CaxControllerFactory.AppQuit += appQuit;
        CaxControllerFactory.FileNew += fileNew;
        CaxControllerFactory.FileOpen += fileOpen;
        try
        {
            // Each fire uses its own handle, so the assertion shows that each event's arguments
            // reached the matching handler.
            eventSrc.FireClickMenu("11", "a.dwg", "menu1");
            eventSrc.FireAppQuit("12");
            eventSrc.FireFileNew("13");
            eventSrc.FireFileOpen("14", "b.dwg");
            Assert.Equal(new[] { "ClickMenu 11 a.dwg menu1", "AppQuit 12", "FileNew 13", "FileOpen 14 b.dwg" }, seen);
        }
        finally
        {
            // Removing the handlers keeps the static events from holding this test's list
            // afterwards.
            CaxControllerFactory.ClickMenu -= clickMenu;
            CaxControllerFactory.AppQuit -= appQuit;
            CaxControllerFactory.FileNew -= fileNew;
            CaxControllerFactory.FileOpen -= fileOpen;
        }
    }

    [Fact]
    public void Visitors_UnknownHandlesAndNoConnectionsAreHarmless()
    {
        // An unknown handle gives null, its removal does not throw, and neither does DisconnectAll
        // with nothing connected.
        Assert.Null(CaxControllerFactory.GetVisitor("404"));
        CaxControllerFactory.RemoveVisitor("404");
        CaxControllerFactory.DisconnectAll();
    }
}
