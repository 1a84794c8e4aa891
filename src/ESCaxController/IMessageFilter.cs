using System;
using System.Runtime.InteropServices;

namespace ESCaxController
{
    /// <summary>
    /// This GUID is the COM IMessageFilter IID. The runtime maps each method by its position in the
    /// vtable, so the methods must stay in this order with PreserveSig.
    /// </summary>
    [ComImport, Guid("00000016-0000-0000-C000-000000000046"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMessageFilter
    {
        // Handle incoming thread requests.
        [PreserveSig]
        Int32 HandleInComingCall(
        Int32 dwCallType, //Actually an enum from tagCallType
        IntPtr hTaskCaller,
        Int32 dwTickCount,
        IntPtr lpInterfaceInfo);

        // Thread call was rejected, so try again.
        [PreserveSig]
        Int32 RetryRejectedCall(
        IntPtr hTaskCallee,
        Int32 dwTickCount,
        Int32 dwRejectType //Actually an enum from tagRejectType
        );

        // Thread is blocked. Display dialog to user.
        [PreserveSig]
        Int32 MessagePending(
        IntPtr hTaskCallee,
        Int32 dwTickCount,
        Int32 dwPendingType //Actually an enum from tagPendingType
        );
    }
}
