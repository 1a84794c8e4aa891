/*
 * Drives SolidWorks through late-bound COM calls made by reflection and reports failures through
 * ErrNumber and ErrDesc. ConnectApplication attaches to a running instance or launches one, makes
 * it visible and records its frame window handle. It then loads an add-in DLL from this assembly's
 * directory and gets the add-in object. It hands that object the definition XML, the handle, the
 * event source and the working directory. Most later methods forward to that add-in object by
 * name, and CloseFile goes to the application itself. The two COM references are the shared state.
 * Each is null until ConnectApplication sets it and again after Release.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using CesCaxEventSrc_x64;

namespace ESCaxController
{
    public class SolidWorksController : ICaxController
    {
        /// <summary>
        /// Add-in object returned by GetAddInObject. It is the target of every forwarded call
        /// except CloseFile, so those calls need a successful ConnectApplication first.
        /// </summary>
        private object m_addInObject = null;
        /// <summary>
        /// Application object, taken from GetActiveObject or created by Activator.CreateInstance.
        /// </summary>
        private object m_solidworks = null;

        // error related attributes
        private int m_errNumber = 0;
        /// <summary>
        /// Every failing path stores -1 with a description. Successful calls leave earlier values
        /// in place.
        /// </summary>
        private string m_errDesc = "";

        // general attributes
        private string m_handleOfCaxApp = "";   //caxApp's HWND, as string format
        /// <summary>
        /// Selects both prog IDs and the definition XML in ConnectApplication.
        /// </summary>
        private int m_docType = -1;             // defined in esTypes.h
        private string m_esCaxVersion = "";     // see SsInfo

        #region properties

        // error related attributes
        public int ErrNumber
        {
            get { return m_errNumber; }
            set { m_errNumber = value; }
        }

        public string ErrDesc
        {
            get { return m_errDesc; }
            set { m_errDesc = value; }
        }

        // handle of caxApp
        public string HandleOfCaxApp
        {
            get { return m_handleOfCaxApp; }
            set { m_handleOfCaxApp = value; }
        }

        // document type
        public int DocType
        {
            get { return m_docType; }
            set { m_docType = value; }
        }

        // EsCax version
        public string EsCaxVersion
        {
            get { return m_esCaxVersion; }
            set { m_esCaxVersion = value; }
        }

        #endregion

        public SolidWorksController()
        {
        }

        /// <summary>
        /// Frees both COM references if the caller never calls Release. This runs on the finalizer
        /// thread.
        /// </summary>
        ~SolidWorksController()
        {
            Release();
        }

        public bool CreateMenu(string menuDef)
        {
            // Exceptions from the add-in propagate. The method returns true whenever the call
            // returns.
            m_addInObject.GetType().InvokeMember("CreateMenu", System.Reflection.BindingFlags.InvokeMethod, null, m_addInObject, new object[] { menuDef });

            return true;
        }

        public bool ConnectApplication(bool getExistsCaxApp, string caxVersion, string appName, CCaxEventSrcClass caxEventSrc, string workDir)
        {
            // The application prog ID uses the caxVersion argument, while the add-in prog ID uses
            // the EsCaxVersion property.
            string progID = VersionHelper.GetProgId(DocType, caxVersion);
            string addInProgID = VersionHelper.GetAddInProgId(DocType, EsCaxVersion);
            FileLogger.WriteFile(string.Format("caxVersion={0}, progId={1}, addInProgId={2}", caxVersion, progID, addInProgID), "ces_cax_log.txt", true);

            // Returns null for an unregistered prog ID. CreateInstance then throws, and the catch
            // below returns false with the "Cannot create" message.
            Type caxAppType = Type.GetTypeFromProgID(progID);

            // return if an instance of CAX-app is already exists
            if (getExistsCaxApp)
            {
                try
                {
                    // Throws when no instance is running. The error is swallowed so that the
                    // method goes on to launch one.
                    m_solidworks = Marshal.GetActiveObject(progID);
                    FileLogger.WriteFile("after GetActiveObject", "ces_cax_log.txt", true);
                }
                catch { }
            }

            // if cax-app is not running, start it here.
            if (m_solidworks == null)
            {
                try
                {
                    m_solidworks = Activator.CreateInstance(caxAppType, true);
                    FileLogger.WriteFile("after CreateInstance", "ces_cax_log.txt", true);
                }
                catch
                {
                    ErrNumber = -1;
                    ErrDesc = string.Format("Cannot create object of type {0}", progID);
                    return false;
                }

            }

            if (m_solidworks == null)
            {
                ErrNumber = -1;
                ErrDesc = "启动 SolidWorks 失败, 请重试";
                return false;
            }

            try
            {
                // visible CAX-app
                m_solidworks.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, m_solidworks, new object[] { true });

                // find handle of caxApp comes from here
                object frame = m_solidworks.GetType().InvokeMember("Frame", BindingFlags.InvokeMethod, null, m_solidworks, new object[] { });

                // The window handle is kept as the string form of GetHWnd's result and is passed
                // to the add-in later.
                HandleOfCaxApp = frame.GetType().InvokeMember("GetHWnd", BindingFlags.InvokeMethod, null, frame, null).ToString();

                // load AddIn
                string addInLoadPath = string.Format(@"{0}\{1}", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), Is64bit() ? "CESwServer18_x64.dll" : "CESwServer18.dll");

                // Returns without releasing m_solidworks, so the application stays running and
                // referenced.
                if (!File.Exists(addInLoadPath))
                {
                    ErrNumber = -1;
                    ErrDesc = string.Format(@"插件文件 {0} 不存在", addInLoadPath);
                    return false;
                }

                FileLogger.WriteFile("begin loadding AddIn " + addInLoadPath, "ces_cax_log.txt", true);

                // start our AddIn
                object[] paramsForLoadAddin = new object[] { addInLoadPath };
                // LoadAddIn's return value is ignored. Success is judged only by whether
                // GetAddInObject returns an object.
                m_solidworks.GetType().InvokeMember("LoadAddIn", BindingFlags.InvokeMethod, null, m_solidworks, paramsForLoadAddin);
                FileLogger.WriteFile("after LoadAddIn", "ces_cax_log.txt", true);

                // dynamic load our AddIn object
                object[] paramsForGetAddInObject = new object[] { addInProgID };
                m_addInObject = m_solidworks.GetType().InvokeMember("GetAddInObject", BindingFlags.InvokeMethod, null, m_solidworks, paramsForGetAddInObject);

                // Returns false without releasing the application. Only the catch block releases
                // it.
                if (m_addInObject == null)
                {
                    ErrNumber = -1;
                    ErrDesc = "从 SolidWorks 中获取插件对象失败,请重试";
                    return false;
                }

                FileLogger.WriteFile("after GetAddInObject", "ces_cax_log.txt", true);

                // set dd
                string dd = VersionHelper.LoadDefinitionXml(DocType);
                FileLogger.WriteFile("after GetDD", "ces_cax_log.txt", true);

                object[] paramsForSetDD = new object[] { dd };
                // The add-in is configured in this order: definition XML, window handle, event
                // source, then the optional working directory.
                m_addInObject.GetType().InvokeMember("SetDD", BindingFlags.InvokeMethod, null, m_addInObject, paramsForSetDD);
                FileLogger.WriteFile("after SetDD", "ces_cax_log.txt", true);

                // set caxApp' handle
                object[] paramsForSetCaxHandle = new object[] { HandleOfCaxApp };
                m_addInObject.GetType().InvokeMember("SetCaxHandle", BindingFlags.InvokeMethod, null, m_addInObject, paramsForSetCaxHandle);
                FileLogger.WriteFile("after SetCaxHandle, HandleOfCaxApp=" + HandleOfCaxApp, "ces_cax_log.txt", true);

                // set event-source
                object[] paramsForSetEventSrc = new object[] { caxEventSrc };
                m_addInObject.GetType().InvokeMember("SetEventSrc", BindingFlags.InvokeMethod, null, m_addInObject, paramsForSetEventSrc);
                FileLogger.WriteFile("after SetEventSrc", "ces_cax_log.txt", true);

                // set working directory
                if (!string.IsNullOrEmpty(workDir))
                {
                    object[] paramsForSetWorkDir = new object[] { workDir };
                    m_addInObject.GetType().InvokeMember("SetWorkDir", BindingFlags.InvokeMethod, null, m_addInObject, paramsForSetWorkDir);
                    FileLogger.WriteFile("after SetWorkDir", "ces_cax_log.txt", true);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Catches any failure from the Visible setter through SetWorkDir. m_addInObject is
                // not released here.
                ErrNumber = -1;
                ErrDesc = "error on start solidworks: " + ex.Message;

                // Releases the app reference on failure and clears the field, so a later
                // ConnectApplication starts or attaches to the app anew.
                if (m_solidworks != null)
                    Marshal.FinalReleaseComObject(m_solidworks);
                m_solidworks = null;

                return false;
            }
        }

        public bool OpenFile(string filePath)
        {
            // The path is checked on the local disk before the add-in sees it. A missing file
            // returns false without any COM call.
            if (!File.Exists(filePath))
            {
                Err(-1, string.Format("{0} 不存在", filePath));
                return false;
            }

            bool ret = true;
            try
            {
                object[] paramsForOpenFile = new object[] { filePath };
                // Add-in exceptions become false with ErrDesc set, so OpenFile does not throw from
                // this call.
                m_addInObject.GetType().InvokeMember("OpenFile", System.Reflection.BindingFlags.InvokeMethod, null, m_addInObject, paramsForOpenFile);
            }
            catch (Exception ex)
            {
                ErrNumber = -1;
                ErrDesc = "failed to call method OpenFile of AddIns: " + ex.Message;
                return false;
            }

            return ret;
        }

        /// <summary>
        /// This method, UpdateTable and SaveFile have no try. Any add-in or null-reference
        /// exception reaches the caller, and otherwise they return true.
        /// </summary>
        public bool RefreshTable(string tableNames, string dbFileName)
        {
            bool ret = true;
            // Both arguments are forwarded as single strings, unparsed.
            object[] argus = new object[] { tableNames, dbFileName };
            m_addInObject.GetType().InvokeMember("RefreshTable", System.Reflection.BindingFlags.InvokeMethod, null, m_addInObject, argus);
            return ret;
        }

        public bool UpdateTable(string tableNames, string dbFileName)
        {
            bool ret = true;
            object[] argus = new object[] { tableNames, dbFileName };
            m_addInObject.GetType().InvokeMember("UpdateTable", System.Reflection.BindingFlags.InvokeMethod, null, m_addInObject, argus);
            return ret;
        }

        public bool SaveFile(string filePath)
        {
            bool ret = true;
            object[] argus = new object[] { filePath };
            m_addInObject.GetType().InvokeMember("SaveFile", System.Reflection.BindingFlags.InvokeMethod, null, m_addInObject, argus);
            return ret;
        }

        public bool CloseFile(string filePath)
        {
            bool ret = true;
            object[] argus = new object[] { filePath };
            // Sent to the application's CloseDoc rather than to the add-in, so it needs
            // m_solidworks.
            m_solidworks.GetType().InvokeMember("CloseDoc", System.Reflection.BindingFlags.InvokeMethod, null, m_solidworks, argus);
            return ret;
        }

        public void Disconnect()
        {
            try
            {
                // Every exception is swallowed, including the null reference thrown when no add-in
                // object exists.
                m_addInObject.GetType().InvokeMember("Disconnect", System.Reflection.BindingFlags.InvokeMethod, null, m_addInObject, new object[] { });
            }
            catch { }
        }

        public void Release()
        {
            // Releases the add-in before the application. Each field is nulled after
            // FinalReleaseComObject, so a second call does nothing.
            if (m_addInObject != null)
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(m_addInObject);
                m_addInObject = null;
            }

            if (m_solidworks != null)
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(m_solidworks);
                m_solidworks = null;
            }

        }

        public string GetDependencies(string filePath)
        {
            try
            {
                object[] argus = new object[] { filePath };
                // A null result makes ToString throw. That exception is logged, and an empty
                // string is returned.
                string str = m_addInObject.GetType().InvokeMember("GetDependencies", System.Reflection.BindingFlags.InvokeMethod, null, m_addInObject, argus).ToString();
                return str;
            }
            catch (Exception ex)
            {
                FileLogger.WriteFile(ex.ToString(), "ces_cax_log.txt", true);
            }
            return "";
        }

        public bool ConnIsValid()
        {
            try
            {
                // The add-in reports 0 for a valid connection. A result that is not a boxed int
                // fails the cast, and the catch returns false.
                int ret = (int)m_addInObject.GetType().InvokeMember("ConnIsValid", System.Reflection.BindingFlags.GetProperty, null, m_addInObject, null);
                FileLogger.WriteFile("SolidWorksController::ConnIsValid(), ret=" + ret, "ces_cax_log.txt", true);
                // A 0 result also requires the application window to be visible. For example, 0
                // with Visible false gives false, and 0 with Visible true gives true. A result of
                // 1 gives false without checking Visible.
                if (ret == 0)
                {
                    bool visible = (bool)m_solidworks.GetType().InvokeMember("Visible", System.Reflection.BindingFlags.GetProperty, null, m_solidworks, null);
                    FileLogger.WriteFile("SolidWorksController::ConnIsValid(), visible=" + visible, "ces_cax_log.txt", true);
                    if (!visible)
                    {
                        return false;
                    }
                }

                return ret == 0;
            }
            catch (Exception ex)
            {
                FileLogger.WriteFile(ex.ToString(), "ces_cax_log.txt", true);
            }
            return false;
        }

        #region private
        /// <summary>
        /// Called only from OpenFile's missing-file branch.
        /// </summary>
        private void Err(int errNo, string errDesc)
        {
            ErrNumber = errNo;
            ErrDesc = errDesc;
        }

        private bool Is64bit()
        {
            // Reads the machine-level value. For example, "AMD64" contains "64" and picks the x64
            // DLL, while "x86" picks the 32-bit one.
            string str = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
            return str.Contains("64");
        }

        #endregion
    }
}
