using System;
using System.Reflection;
using System.Runtime.Serialization;
using ESCaxController;
using Xunit;

public class AcadControllerTests
{
    /// <summary>
    /// Answers the plug-in calls that SaveFile and CloseFile make, with the result the test sets.
    /// </summary>
    public class PlugIn
    {
        public bool Result;
        public string errDescription { get { return "a.dwg is read-only"; } }
        public bool SaveFile(string filePath) { return Result; }
        public bool CloseFile(string filePath) { return Result; }
    }

    [Fact]
    public void SaveAndCloseFile_ReportThePlugInsFailure()
    {
        // The constructor registers a COM message filter through ole32.dll, which Mono lacks, and
        // only ConnectApplication, which needs AutoCAD, sets the plug-in object.
        AcadController controller = (AcadController)FormatterServices.GetUninitializedObject(typeof(AcadController));
        GC.SuppressFinalize(controller);
        PlugIn plugIn = new PlugIn { Result = true };
        typeof(AcadController).GetField("m_obj", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, plugIn);
        Assert.True(controller.SaveFile("a.dwg"));
        Assert.True(controller.CloseFile("a.dwg"));
        Assert.Equal(0, controller.ErrNumber);

        plugIn.Result = false;
        Assert.False(controller.SaveFile("a.dwg"));
        Assert.Equal(-1, controller.ErrNumber);
        Assert.Equal("a.dwg is read-only", controller.ErrDesc);
        controller.ErrNumber = 0;
        Assert.False(controller.CloseFile("a.dwg"));
        Assert.Equal(-1, controller.ErrNumber);
    }
}
