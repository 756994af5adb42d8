using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Library;
using Win32Api;

namespace WellaRex {
    /// <summary>Suspend/resume notification through powrprof PowerRegisterSuspendResumeNotification.</summary>
    internal static class SuspendResume {
        const uint DEVICE_NOTIFY_CALLBACK = 2;
        [StructLayout(LayoutKind.Sequential)]
        struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS { public W32.DeviceNotifyCallbackRoutine Callback; public IntPtr Context; }
        [DllImport("powrprof.dll")] static extern int PowerRegisterSuspendResumeNotification(uint Flags, IntPtr Recipient, out IntPtr RegistrationHandle);

        /// <summary>Held so the delegate and the parameter block stay valid while the system may call back.</summary>
        static W32.DeviceNotifyCallbackRoutine oCallback;
        static IntPtr pParams;

        /// <summary>Registers callback for PBT_* power events; returns the handle for PowerUnregisterSuspendResumeNotification
        /// (zero on failure). nError is the Win32 result; bShowError shows a failure in a message box.</summary>
        internal static IntPtr RegisterNotification(W32.DeviceNotifyCallbackRoutine callback, bool bShowError, out int nError) {
            oCallback = callback;
            if (pParams == IntPtr.Zero) pParams = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS)));
            Marshal.StructureToPtr(new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS { Callback = oCallback }, pParams, false);
            nError = PowerRegisterSuspendResumeNotification(DEVICE_NOTIFY_CALLBACK, pParams, out IntPtr h);
            if (nError != 0 && bShowError) MsgBoxA.MBox("PowerRegisterSuspendResumeNotification(): " + new Win32Exception(nError).Message);
            return nError == 0 ? h : IntPtr.Zero;
        }
    }
}
