/*
 * Keeps a registry of live CAD controllers keyed by the application's window-handle string.
 * Callers go through CreateController, which resolves the version, reuses a registered controller
 * that is still valid or builds and connects a new one, and then registers it. A single event
 * source, created in the static constructor, is handed to every controller, and its events are
 * re-raised as this class's static events. Errors go into the static ErrNumber and ErrDesc, which
 * each CreateController call resets first.
 */
using System.Collections.Generic;
using CesCaxEventSrc_x64;

namespace ESCaxController
{
    public static class CaxControllerFactory
    {
        private const string logPath = "ces_cax_log.txt";

        /// <summary>
        /// One instance is shared by every controller. Its events carry the application handle so
        /// handlers can tell instances apart.
        /// </summary>
        private static CCaxEventSrcClass m_caxEventSrc;

        public static event ClickMenuManipulationHandler ClickMenu;
        public static event AppQuitManipulationHandler AppQuit;
        public static event FileNewManipulationHandler FileNew;
        public static event FileOpenManipulationHandler FileOpen;
        public delegate void ClickMenuManipulationHandler(string handleOfCaxApp, string filePathName, string menuClicked);
        public delegate void AppQuitManipulationHandler(string handleOfCaxApp);
        public delegate void FileNewManipulationHandler(string handleOfCaxApp);
        public delegate void FileOpenManipulationHandler(string handleOfCaxApp, string filePathName);

        private static int m_errNumber;
        public static int ErrNumber
        {
            get { return m_errNumber; }
            set { m_errNumber = value; }
        }

        private static string m_errDesc;
        public static string ErrDesc
        {
            get { return m_errDesc; }
            set { m_errDesc = value; }
        }
        /// <summary>
        /// Maps docType to a display name, used only in the "not installed" error. A docType
        /// outside 1 to 3 that reaches that lookup throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<int, string> m_cax_name;
        /// <summary>
        /// The key is HandleOfCaxApp. Entries are removed when a validity check fails, on
        /// RemoveVisitor, or all together in DisconnectAll.
        /// </summary>
        private static Dictionary<string, ICaxController> m_hControllers;

        /// <summary>
        /// Event handlers are attached once here, before any controller receives the event source.
        /// </summary>
        static CaxControllerFactory()
        {
            m_cax_name = new Dictionary<int, string> { { 1, "AutoCAD" }, { 2, "Pro/Engineer" }, { 3, "SolidWorks" } };
            m_hControllers = new Dictionary<string, ICaxController>();
            m_caxEventSrc = new CCaxEventSrcClass();
            m_caxEventSrc.ClickMenu += callClickMenu;
            m_caxEventSrc.AppQuit += callOnCaxEventSrcAppQuit;
            m_caxEventSrc.FileNew += callOnCaxEventSrcFileNew;
            m_caxEventSrc.FileOpen += callOnCaxEventSrcFileOpen;
        }

        /// <summary>
        /// Returns the first controller with matching type and version whose connection is still
        /// valid. A dead match is released and removed, and the search goes on to other matches.
        /// The loop runs over a copy of the values, so removing inside it is safe.
        /// </summary>
        private static ICaxController GetVisitorByVersion(int docType, string caxVersion)
        {
            ICaxController the_ctrl = null;

            if (m_hControllers.Count == 0)
            {
                return the_ctrl;
            }

            foreach (ICaxController ctrl in new List<ICaxController>(m_hControllers.Values))
            {
                if (ctrl.DocType == docType && ctrl.EsCaxVersion == caxVersion)
                {
                    if (!ctrl.ConnIsValid())//info: no return when acad exit, hwnd remains
                    {
                        ctrl.Release();
                        m_hControllers.Remove(ctrl.HandleOfCaxApp);
                    }
                    else
                    {
                        the_ctrl = ctrl;
                        break;
                    }
                }
            }

            return the_ctrl;
        }

        /// <summary>
        /// Returns a connected controller or null. On null, ErrNumber and ErrDesc explain why.
        /// </summary>
        public static ICaxController CreateController(bool getExistsCaxApp, int docType, string caxVersion, string handleOfCaxApp, string workDir)
        {
            clearError();

            ICaxController the_ctrl = null;

            // The resolved version string is what ConnectApplication receives. The name derived
            // from it below is what identifies reusable controllers.
            string matchedVersion = VersionHelper.ResolveDefaultVersion(docType, caxVersion);
            if (string.IsNullOrEmpty(matchedVersion))
            {
                SetError(-1, "未从注册表中找到已安装的 " + m_cax_name[docType]);
                return null;
            }

            string esCaxVer = VersionHelper.GetEsTypeName(docType, matchedVersion);
            if (string.IsNullOrEmpty(esCaxVer))
            {
                SetError(-1, "还不支持此版本 " + matchedVersion);
                return null;
            }

            // With a handle, only that entry is tried. If it is missing or dead, a new controller
            // is created without searching by version.
            if (!string.IsNullOrEmpty(handleOfCaxApp))
            {
                the_ctrl = GetVisitor(handleOfCaxApp);
                if (the_ctrl != null)
                {
                    return the_ctrl;
                }
            }
            else
            {
                //find same type ctrl and autocad version
                the_ctrl = GetVisitorByVersion(docType, esCaxVer);
                if (the_ctrl != null)
                {
                    return the_ctrl;
                }
            }

            // Only docType 1 and 3 have controllers. docType 2 has a display name but ends here
            // with an error.
            if (docType == 1)
            {
                the_ctrl = new AcadController();
            }
            else if (docType == 3)
            {
                the_ctrl = new SolidWorksController();
            }
            else
            {
                SetError(-1, "还不支持此cad类型 " + docType);
                return null;
            }

            the_ctrl.DocType = docType;
            the_ctrl.EsCaxVersion = esCaxVer;

            // handleOfCaxApp is passed as the appName argument.
            if (!(the_ctrl.ConnectApplication(getExistsCaxApp, matchedVersion, handleOfCaxApp, m_caxEventSrc, workDir)))
            {
                SetError(the_ctrl.ErrNumber, the_ctrl.ErrDesc);
                return null;
            }

            // Add throws if a controller is already stored under the same handle string.
            m_hControllers.Add(the_ctrl.HandleOfCaxApp, the_ctrl);

            return the_ctrl;
        }

        public static string GetCurVer(int docType)
        {
            // Passes an empty version, so the default version for the type is resolved.
            return VersionHelper.ResolveDefaultVersion(docType, "");
        }

        public static string GetVers()
        {
            return VersionHelper.BuildCaxXml();
        }
        
        /// <summary>
        /// A registered controller whose connection check fails is released and removed, and null
        /// is returned as if it had never been registered.
        /// </summary>
        public static ICaxController GetVisitor(string handleOfCaxApp)
        {
            if (!m_hControllers.ContainsKey(handleOfCaxApp))
            {
                return null;
            }
            ICaxController ctrl = m_hControllers[handleOfCaxApp];
            if (!ctrl.ConnIsValid())//info: no return when acad exit, hwnd remains
            {
                ctrl.Release();
                m_hControllers.Remove(handleOfCaxApp);
                return null;
            }
            return ctrl;
        }

        /// <summary>
        /// An unknown handle is ignored. Otherwise the controller is released before it is removed.
        /// </summary>
        public static void RemoveVisitor(string handleOfCaxApp)
        {
            FileLogger.WriteLog("RemoveVisitor() in,handleOfCaxApp=" + handleOfCaxApp, logPath, true, "");
            if (!m_hControllers.ContainsKey(handleOfCaxApp))
            {
                return;
            }
            FileLogger.WriteLog("m_hControllers.ContainsKey(handleOfCaxApp)=" + m_hControllers.ContainsKey(handleOfCaxApp), logPath, true, "");
            ICaxController the_ctrl = m_hControllers[handleOfCaxApp];
            the_ctrl.Release();
            FileLogger.WriteLog("oCtrl.Release", logPath, true, "");
            m_hControllers.Remove(handleOfCaxApp);
            FileLogger.WriteLog("m_hControllers.Remove(handleOfCaxApp)", logPath, true, "");
        }

        /// <summary>
        /// Each controller is disconnected and then released. The dictionary is cleared only after
        /// the loop, because changing it during enumeration would throw.
        /// </summary>
        public static void DisconnectAll()
        {
            if (m_hControllers.Count == 0)
                return;

            foreach (ICaxController ctrl in m_hControllers.Values)
            {
                ctrl.Disconnect();
                ctrl.Release();
            }

            m_hControllers.Clear();
        }

        #region 事件调用
        /// <summary>
        /// An event with no handler subscribed is dropped.
        /// </summary>
        private static void callClickMenu(string handleOfCaxApp, string filePathName, string menuClicked)
        {
            ClickMenu?.Invoke(handleOfCaxApp, filePathName, menuClicked);
        }

        /// <summary>
        /// Logs the event before forwarding it.
        /// </summary>
        private static void callOnCaxEventSrcAppQuit(string handleOfCaxApp)
        {
            FileLogger.WriteLog("OnCaxEventSrcAppQuit", logPath, true, "");
            AppQuit?.Invoke(handleOfCaxApp);
        }

        private static void callOnCaxEventSrcFileNew(string handleOfCaxApp)
        {
            FileNew?.Invoke(handleOfCaxApp);
        }

        /// <summary>
        /// Logs the event before forwarding the handle and file path.
        /// </summary>
        private static void callOnCaxEventSrcFileOpen(string handleOfCaxApp, string filePathName)
        {
            FileLogger.WriteLog("OnCaxEventSrcFileOpen", logPath, true, "");
            FileOpen?.Invoke(handleOfCaxApp, filePathName);
        }
        #endregion

        #region Call CAX方法

        private static void clearError()
        {
            ErrNumber = 0;
            ErrDesc = "";
        }

        private static void SetError(int no, string desc)
        {
            ErrNumber = no;
            ErrDesc = desc;
        }
        #endregion
    }
}
