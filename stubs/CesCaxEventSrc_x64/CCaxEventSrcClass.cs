// Stand-in for the interop class of the separate CesCaxEventSrc_x64 COM server, the source of the
// CAD plug-in's events, which is not in this repository. The plug-in gets this object through
// SetEventSrc and calls a Fire method to raise the matching event.
namespace CesCaxEventSrc_x64
{
    public delegate void ClickMenuEventHandler(string handleOfCaxApp, string filePathName, string menuClicked);
    public delegate void AppQuitEventHandler(string handleOfCaxApp);
    public delegate void FileNewEventHandler(string handleOfCaxApp);
    public delegate void FileOpenEventHandler(string handleOfCaxApp, string filePathName);

    public class CCaxEventSrcClass
    {
        public event ClickMenuEventHandler ClickMenu;
        public event AppQuitEventHandler AppQuit;
        public event FileNewEventHandler FileNew;
        public event FileOpenEventHandler FileOpen;

        public void FireClickMenu(string handleOfCaxApp, string filePathName, string menuClicked)
        {
            ClickMenu?.Invoke(handleOfCaxApp, filePathName, menuClicked);
        }

        public void FireAppQuit(string handleOfCaxApp)
        {
            AppQuit?.Invoke(handleOfCaxApp);
        }

        public void FireFileNew(string handleOfCaxApp)
        {
            FileNew?.Invoke(handleOfCaxApp);
        }

        public void FireFileOpen(string handleOfCaxApp, string filePathName)
        {
            FileOpen?.Invoke(handleOfCaxApp, filePathName);
        }
    }
}
