/*
 * Checks that OpenFile on a new, unconnected SolidWorksController returns false for a path that
 * does not exist, setting ErrNumber to -1 and an ErrDesc that starts with the path.
 */
using System.IO;
using ESCaxController;
using Xunit;

public class SolidWorksControllerTests
{
    [Fact]
    public void OpenFile_RefusesAMissingFileBeforeThePlugInIsTouched()
    {
        SolidWorksController controller = new SolidWorksController();
        string path = Path.Combine(Path.GetTempPath(), "missing", "part.sldprt");
        Assert.False(controller.OpenFile(path));
        Assert.Equal(-1, controller.ErrNumber);
        Assert.Equal(path + " 不存在", controller.ErrDesc);
    }
}
