/*
 * Drives one AutoCAD instance over COM through late binding. ConnectApplication attaches to a
 * running instance or starts a new one, makes it visible, reads its window handle and fetches an
 * add-in object from it. It then gives that add-in the definition XML, the handle and the shared
 * event source. All later file, table and menu operations are forwarded by reflection to the
 * add-in object, so ConnectApplication must succeed before any of them. Release frees the add-in
 * object first and the application object second.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CesCaxEventSrc_x64;

namespace ESCaxController
{
    public class AcadController : ICaxController, IMessageFilter
    {
        /// <summary>
        /// This is the same log name the factory passes to FileLogger, so both classes write to one
        /// log.
        /// </summary>
        private const string logPath = "ces_cax_log.txt";

        /// <summary>
        /// Application object obtained in ConnectApplication. It is used to read and set properties
        /// and to fetch the add-in object.
        /// </summary>
        private object m_ctrl;
        /// <summary>
        /// Add-in object returned by GetInterfaceObject. Document operations call m_obj.GetType()
        /// on it, so they throw if they run before a connect has set it.
        /// </summary>
        private object m_obj;

        private int m_errNumber;
        private string m_errDesc;
        /// <summary>
        /// String form of the application's window handle. The factory uses this string as the key
        /// under which it stores the controller.
        /// </summary>
        private string m_hwnd;
        private int m_docType;
        /// <summary>
        /// Set by the factory before connecting. GetVisitorByVersion compares it, together with
        /// DocType, to find a reusable controller.
        /// </summary>
        private string m_esCaxVer;

        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(IMessageFilter newFilter, out IMessageFilter oldFilter);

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
        public string HandleOfCaxApp
        {
            get { return m_hwnd; }
            set { m_hwnd = value; }
        }
        public int DocType
        {
            get { return m_docType; }
            set { m_docType = value; }
        }
        public string EsCaxVersion
        {
            get { return m_esCaxVer; }
            set { m_esCaxVer = value; }
        }
        /// <summary>
        /// Registers this object as the COM message filter for the calling thread's apartment. The
        /// filter returned in oldFilter is not kept, and the returned HRESULT is not checked.
        /// </summary>
        public AcadController()
        {
            IMessageFilter oldFilter;
            CoRegisterMessageFilter(this, out oldFilter);
        }
        /// <summary>
        /// Objects that were never released explicitly are released here when the controller is
        /// collected.
        /// </summary>
        ~AcadController()
        {
            Release();
        }

        #region IMessageFilter Members
        /// <summary>
        /// Returning 0 (SERVERCALL_ISHANDLED) accepts every incoming call.
        /// </summary>
        int IMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            return 0;
        }

        /// <summary>
        /// A value of 1000 tells COM to retry a rejected call after 1000 ms instead of failing it.
        /// The same value is returned on every retry, so this side sets no limit.
        /// </summary>
        int IMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            return 1000;
        }

        /// <summary>
        /// Returning 1 (PENDINGMSG_WAITNOPROCESS) keeps waiting for the outgoing call and leaves
        /// pending messages unprocessed.
        /// </summary>
        int IMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            return 1;
        }
        #endregion
        /// <summary>
        /// Each release has its own try, so a failure on the add-in object still lets the
        /// application object be released. Nulling the fields means a second call does nothing.
        /// </summary>
        public void Release()
        {
            try
            {
                if (m_obj != null)
                {
                    Marshal.FinalReleaseComObject(m_obj);
                    m_obj = null;
                }
            }
            catch (System.Exception ex)
            {
                FileLogger.WriteLog("AcadController::Release1() error:" + ex.ToString(), logPath, true, "");
            }
            try
            {
                if (m_ctrl != null)
                {
                    Marshal.FinalReleaseComObject(m_ctrl);
                    m_ctrl = null;
                }
            }
            catch (System.Exception ex)
            {
                FileLogger.WriteLog("AcadController::Release2() error:" + ex.ToString(), logPath, true, "");
            }

        }

        /// <summary>
        /// Returns true whenever the late-bound call does not throw. Errors surface as exceptions,
        /// not through ErrNumber.
        /// </summary>
        public bool CreateMenu(string menuDef)
        {
            m_obj.GetType().InvokeMember("CreateMenu", System.Reflection.BindingFlags.InvokeMethod, null, m_obj, new object[] { menuDef });
            return true;
        }

        /// <summary>
        /// On success, HandleOfCaxApp holds the window handle and m_obj is ready. On failure it
        /// returns false with ErrNumber -1 and ErrDesc set, and objects acquired before the failure
        /// stay in the fields until Release runs.
        /// </summary>
        public bool ConnectApplication(bool getExistsCaxApp, string caxVersion, string appName, CCaxEventSrcClass caxEventSrc, string workDir)
        {
            // Records the last step reached, so the error text can say where the exception
            // happened.
            int step = 0;

            string progId = VersionHelper.GetProgId(DocType, caxVersion);
            string addInProgId = VersionHelper.GetAddInProgId(DocType, caxVersion);

            FileLogger.WriteLog(String.Format("caxVersion={0}, progId={1}, addInProgId={2}", caxVersion, progId, addInProgId), logPath, true, "");

            // If the ProgID is not registered this is null. The CreateInstance below then throws,
            // and the failure is reported as a creation error.
            Type ty = Type.GetTypeFromProgID(progId);

            if (getExistsCaxApp)
            {
                try
                {
                    // Attaches to an instance that is already running. Any failure is swallowed,
                    // and m_ctrl stays null so that a new instance is started below.
                    m_ctrl = Marshal.GetActiveObject(progId);
                    FileLogger.WriteLog("after GetActiveObject", logPath, true, "");
                }
                catch
                {
                }
            }

            if (m_ctrl == null)
            {
                try
                {
                    m_ctrl = Activator.CreateInstance(ty, true);
                    FileLogger.WriteLog("after CreateInstance", logPath, true, "");
                }
                catch (System.Exception ex)
                {
                    FileLogger.WriteLog("CreateInstance error:" + ex.ToString(), logPath, true, "");
                    ErrNumber = -1;
                    ErrDesc = "Cannot create object of type \"" + progId + "\"";
                    return false;
                }
            }
            if (m_ctrl == null)
            {
                ErrNumber = -1;
                ErrDesc = "启动 Autocad 失败，请重试。";
                return false;
            }

            try
            {
                // The properties are read through the COM object's type information. An empty
                // collection is treated as a failed connection.
                System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(m_ctrl);

                if (properties.Count == 0)
                {
                    ErrNumber = -1;
                    ErrDesc = "获取 Autocad 属性失败，请重试。";
                    return false;
                }

                step = 1;
                // Find ignores case and returns null if the name is missing. SetValue then throws,
                // which the catch reports with step = 1.
                System.ComponentModel.PropertyDescriptor pd = properties.Find("Visible", true);
                pd.SetValue(m_ctrl, true);
                FileLogger.WriteLog("after Set Visible", logPath, true, "");

                step = 2;
                pd = properties.Find("WindowState", true);
                pd.SetValue(m_ctrl, 3);
                FileLogger.WriteLog("after Set WindowState", logPath, true, "");

                step = 3;
                pd = properties.Find("hwnd", true);
                // The handle is stored as text. This value becomes the factory's dictionary key
                // and is passed to the add-in at step 7.
                HandleOfCaxApp = pd.GetValue(m_ctrl).ToString();
                FileLogger.WriteLog("after Get hwnd", logPath, true, "");

                step = 4;
                // Asks AutoCAD for the add-in object registered under addInProgId. Steps 6 to 8
                // all call into this object, so they must come after it.
                m_obj = m_ctrl.GetType().InvokeMember("GetInterfaceObject", System.Reflection.BindingFlags.InvokeMethod, null, m_ctrl,
                    new object[] {addInProgId}
                );
                if (m_obj == null)
                {
                    ErrNumber = -1;
                    ErrDesc = "从 Autocad 中获取插件对象失败，请重试。";
                    return false;
                }
                else
                    FileLogger.WriteLog("after GetInterfaceObjec", logPath, true, "");

                step = 5;
                string strDD = VersionHelper.LoadDefinitionXml(DocType);
                FileLogger.WriteLog("after GetDD", logPath, true, "");

                step = 6;
                m_obj.GetType().InvokeMember("SetDD", System.Reflection.BindingFlags.InvokeMethod, null, m_obj, new object[] { strDD });
                FileLogger.WriteLog("after SetDD", logPath, true, "");

                step = 7;
                m_obj.GetType().InvokeMember("SetCaxHandle", System.Reflection.BindingFlags.InvokeMethod, null, m_obj, new object[] { HandleOfCaxApp });
                FileLogger.WriteLog("after SetCaxHandle", logPath, true, "");
                
                step = 8;
                // The event source is shared by all controllers. Events raised by the add-in reach
                // the factory's handlers, which tell instances apart by the handle argument.
                m_obj.GetType().InvokeMember("SetEventSrc", System.Reflection.BindingFlags.InvokeMethod, null, m_obj, new object[] { caxEventSrc });
                FileLogger.WriteLog("after SetEventSrc", logPath, true, "");

                // Step 9 is reached only when every call above has succeeded.
                step = 9;
            }
            catch (System.Exception ex)
            {
                ErrNumber = -1;
                ErrDesc = "Problem executing component: " + ex.Message + ", step = " + step;
                // A failure at step 4 gets extra advice appended. Example: if GetInterfaceObject
                // throws "X", ErrDesc becomes "Problem executing component: X, step = 4" followed
                // by that advice.
                if (step == 4)
                {
                    ErrDesc += ", 请用管理员身份运行一次 autocad。";
                }
                return false;
            }

            return true;
        }

        public bool OpenFile(string filePath)
        {
            // The path is checked locally before the add-in is called. A missing file sets
            // ErrNumber -1 and returns false.
            if (!System.IO.File.Exists(filePath))
            {
                SetError(-1, string.Format("{0} 不存在", filePath));
                return false;
            }

            bool result = true;

            // The add-in's return value is not read, so the method returns true whenever this call
            // does not throw.
            m_obj.GetType().InvokeMember("OpenFile", System.Reflection.BindingFlags.InvokeMethod, null, m_obj,
                new object[] { filePath });

            return result;
        }

        public bool RefreshTable(string tableNames, string dbFileName)
        {
            bool result = true;

            // Arguments go to the add-in as (dbFileName, tableNames), the reverse of the order
            // used by UpdateTable.
            m_obj.GetType().InvokeMember("RefreshTable", System.Reflection.BindingFlags.InvokeMethod, null, m_obj,
                new object[] { dbFileName, tableNames });

            return result;
        }

        public bool UpdateTable(string tableNames, string dbFileName)
        {
            bool result = true;

            m_obj.GetType().InvokeMember("UpdateTable", System.Reflection.BindingFlags.InvokeMethod, null, m_obj,
                new object[] { tableNames, dbFileName });
            return result;
        }

        public bool SaveFile(string filePath)
        {
            // The add-in must return a bool here, otherwise the cast throws.
            bool result = (bool)m_obj.GetType().InvokeMember("SaveFile", System.Reflection.BindingFlags.InvokeMethod, null, m_obj,
                new object[] { filePath });

            if (!result)
            {
                // When the add-in reports failure, its errDescription property is copied into
                // ErrDesc with ErrNumber -1.
                string errDescription = (string)m_obj.GetType().InvokeMember("errDescription", System.Reflection.BindingFlags.GetProperty,
                    null, m_obj, new object[] { });
                SetError(-1, errDescription);
            }
            return result;
        }

        public bool CloseFile(string filePath)
        {
            // Follows the same pattern as SaveFile: a bool result, with errDescription read only
            // on failure.
            bool result = (bool)m_obj.GetType().InvokeMember("CloseFile", System.Reflection.BindingFlags.InvokeMethod, null, m_obj,
                new object[] { filePath });

            if (!result)
            {
                string errDescription = (string)m_obj.GetType().InvokeMember("errDescription", System.Reflection.BindingFlags.GetProperty,
                    null, m_obj, new Object[] { });
                SetError(-1, errDescription);
            }

            return result;
        }

        public void Disconnect()
        {
            try
            {
                // Every exception is swallowed, including the one raised when m_obj is null. The
                // call is a best-effort step before Release.
                m_obj.GetType().InvokeMember("Disconnect", System.Reflection.BindingFlags.InvokeMethod, null, m_obj, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false on any exception, so a closed or unresponsive application counts as an
        /// invalid connection.
        /// </summary>
        public bool ConnIsValid()
        {
            try
            {
                System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(m_ctrl);

                if (properties.Count == 0)
                    return false;

                // Reading FullName makes a real call to the application. This call throws once the
                // application is gone, even when its window handle is still known.
                System.ComponentModel.PropertyDescriptor pd = properties.Find("FullName", true);

                string s = pd.GetValue(m_ctrl).ToString();//info: no return when acad exit, hwnd remains
                // The add-in must also report itself valid. Its property value decides the result.
                bool result = (bool)m_obj.GetType().InvokeMember("ConnIsValid", System.Reflection.BindingFlags.GetProperty, null, m_obj, null);

                return result;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        #region CAX方法

        /// <summary>
        /// Always returns an empty string for this controller.
        /// </summary>
        public string GetDependencies(string filePath)
        {
            return "";
        }

        #endregion

        #region Call CAX方法


        private void clearError()
        {
            ErrNumber = 0;
            ErrDesc = "";
        }

        private void SetError(int no, string desc)
        {
            ErrNumber = no;
            ErrDesc = desc;
        }
        /// <summary>
        /// Kills acad processes whose main window handle is 0 or equals handle, but only those
        /// running in a session owned by the current user name.
        /// </summary>
        private static void killProcess(int handle)
        {
            //kill process
            string strPro = "acad";
            Process[] pro = Process.GetProcessesByName(strPro);
            string userdesk = Environment.UserName;
            foreach (Process p in pro)
            {
                // ToInt32 truncates the handle to 32 bits, so it must be comparable with an int
                // handle.
                if (p.MainWindowHandle.ToInt32() == 0 || p.MainWindowHandle.ToInt32() == handle)
                {
                    try
                    {
                        if (userdesk == WtsSession.GetSessionUserName(p.SessionId))
                        {
                            FileLogger.WriteLog("kill acad.exe,handleOfCaxApp=" + p.MainWindowHandle.ToInt32(), logPath, true, "");
                            p.Kill();
                        }
                    }
                    catch(Exception)//permission deside failed, try kill anyway
                    {
                        p.Kill();
                    }
                }
            }
        }
        #endregion
    }
}
