using System;
using System.Runtime.InteropServices;

namespace Library {
    /// <summary>P/Invoke declarations used by the Library forms (AboutC, TooltipA) and CMy.</summary>
    internal static class NativeMethods {
        internal enum TOKEN_ELEVATION_TYPE { TokenElevationTypeDefault = 1, TokenElevationTypeFull, TokenElevationTypeLimited }
        internal enum NTSTATUS : uint { Success = 0, InfoLengthMismatch = 0xC0000004, BufferTooSmall = 0xC0000023 }
        [StructLayout(LayoutKind.Sequential)]
        internal struct IO_COUNTERS {
            public ulong ReadOperationCount, WriteOperationCount, OtherOperationCount, ReadTransferCount, WriteTransferCount, OtherTransferCount;
        }
        internal const int SizeOfLong = sizeof(long);
        internal static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        const uint GR_GDIOBJECTS = 0, GR_USEROBJECTS = 1;

        [DllImport("kernel32.dll")] internal static extern bool QueryUnbiasedInterruptTime(out ulong UnbiasedTime);
        [DllImport("kernel32.dll", SetLastError = true)] internal static extern bool GetProcessIoCounters(IntPtr hProcess, out IO_COUNTERS lpIoCounters);
        [DllImport("kernel32.dll")] static extern IntPtr GetCurrentProcess();
        [DllImport("user32.dll", SetLastError = true)] internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        [DllImport("user32.dll", SetLastError = true)] static extern uint GetGuiResources(IntPtr hProcess, uint uiFlags);
        [DllImport("ntdll.dll")] internal static extern NTSTATUS NtQuerySystemInformation(int SystemInformationClass, IntPtr SystemInformation, int SystemInformationLength, out int ReturnLength);

        /// <summary>GDI ([0]) and USER ([1]) object counts of this process; false when both reads failed.</summary>
        internal static bool GetGuiResourcesCount(ref uint[] gdiUser) {
            IntPtr h = GetCurrentProcess();
            gdiUser[0] = GetGuiResources(h, GR_GDIOBJECTS);
            gdiUser[1] = GetGuiResources(h, GR_USEROBJECTS);
            return gdiUser[0] != 0 || gdiUser[1] != 0;
        }
    }
}
