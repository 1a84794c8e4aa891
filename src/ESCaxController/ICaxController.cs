/*
 * Declares the operations a host uses to drive a CAX application: connect to it, work on files and
 * tables, then disconnect and release it. Failures are reported through the ErrNumber and ErrDesc
 * properties.
 */
using CesCaxEventSrc_x64;

namespace ESCaxController
{
    public interface ICaxController
    {
        int ErrNumber { get; set; }
        string ErrDesc { get; set; }
        string HandleOfCaxApp { get; set; }
        int DocType { get; set; }
        string EsCaxVersion { get; set; }

        bool CreateMenu(string menuDef);
        /// <summary>
        /// SolidWorksController reads DocType and EsCaxVersion here, so set both before calling.
        /// </summary>
        bool ConnectApplication(bool getExistsCaxApp, string caxVersion, string appName, CCaxEventSrcClass caxEventSrc, string workDir);
        bool OpenFile(string filePath);
        bool RefreshTable(string tableNames, string dbFileName);
        bool UpdateTable(string tableNames, string dbFileName);
        bool SaveFile(string filePath);

        bool CloseFile(string filePath);

        void Disconnect();
        void Release();

        string GetDependencies(string filePath);

        bool ConnIsValid();
    }
}
