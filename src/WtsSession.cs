using System;
using System.Runtime.InteropServices;

/// <summary>
/// Thin wrappers over Wtsapi32 queries against the local server (IntPtr.Zero).
/// </summary>
internal class WtsSession
{
    /// <summary>
    /// The order must match the native WTS_INFO_CLASS values, because the members are passed as
    /// their integer positions.
    /// </summary>
    public enum WtsInfoClass
    {
        WTSInitialProgram,
        WTSApplicationName,
        WTSWorkingDirectory,
        WTSOEMId,
        WTSSessionId,
        WTSUserName,
        WTSWinStationName,
        WTSDomainName,
        WTSConnectState,
        WTSClientBuildNumber,
        WTSClientName,
        WTSClientDirectory,
        WTSClientProductId,
        WTSClientHardwareId,
        WTSClientAddress,
        WTSClientDisplay,
        WTSClientProtocolType,
        WTSIdleTime,
        WTSLogonTime,
        WTSIncomingBytes,
        WTSOutgoingBytes,
        WTSIncomingFrames,
        WTSOutgoingFrames,
        WTSClientInfo,
        WTSSessionInfo
    }

    /// <summary>
    /// The order must match the native WTS_CONFIG_CLASS values, which WTSQueryUserConfig takes.
    /// </summary>
    public enum WtsConfigClass
    {
        WTSUserConfigInitialProgram,
        WTSUserConfigWorkingDirectory,
        WTSUserConfigfInheritInitialProgram,
        WTSUserConfigfAllowLogonTerminalServer,
        WTSUserConfigTimeoutSettingsConnections,
        WTSUserConfigTimeoutSettingsDisconnections,
        WTSUserConfigTimeoutSettingsIdle,
        WTSUserConfigfDeviceClientDrives,
        WTSUserConfigfDeviceClientPrinters,
        WTSUserConfigfDeviceClientDefaultPrinter,
        WTSUserConfigBrokenTimeoutSettings,
        WTSUserConfigReconnectSettings,
        WTSUserConfigModemCallbackSettings,
        WTSUserConfigModemCallbackPhoneNumber,
        WTSUserConfigShadowingSettings,
        WTSUserConfigTerminalServerProfilePath,
        WTSUserConfigTerminalServerHomeDir,
        WTSUserConfigTerminalServerHomeDirDrive,
        WTSUserConfigfTerminalServerRemoteHomeDir,
        WTSUserConfigUser
    }

    [DllImport("Wtsapi32.dll")]
    static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WtsInfoClass wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

    [DllImport("Wtsapi32.dll")]
    static extern bool WTSQueryUserConfig(string pServerName, string pUserName, WtsConfigClass wtsConfigClass, out IntPtr ppBuffer, out int pBytesReturned);

    [DllImport("Wtsapi32.dll")]
    static extern bool WTSFreeMemory(IntPtr pMemory);

    private WtsSession() { }

    /// <summary>
    /// Falls back to "SYSTEM" when the query fails or returns only a terminator, as for a session
    /// with no logged-on user. The buffer is freed whenever the query succeeds.
    /// </summary>
    public static string GetSessionUserName(int sessionId)
    {
        IntPtr buffer;
        int strLen;
        string username = "SYSTEM";
        if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSUserName, out buffer, out strLen))
        {
            // Decoded as ANSI, matching the non-suffixed import, which binds to the ANSI entry
            // point by default.
            if (strLen > 1) username = Marshal.PtrToStringAnsi(buffer);
            WTSFreeMemory(buffer);
        }
        return username;
    }

    /// <summary>
    /// Returns 0 when the query fails or the buffer holds one byte or less; otherwise it returns
    /// the first 32-bit value of the buffer for the given configClass.
    /// </summary>
    public static int GetUserConfigInt(string serverName, string username, WtsConfigClass configClass)
    {
        IntPtr buffer;
        int strLen;
        int configValue = 0;
        if (WTSQueryUserConfig(serverName, username, configClass, out buffer, out strLen))
        {
            if (strLen > 1) configValue = Marshal.ReadInt32(buffer);
            WTSFreeMemory(buffer);
        }
        return configValue;
    }
}
