/* Stands in for the Windows DLL wtsapi32.dll under Mono (libw32stub.so): session notifications are recorded in the
 * stand-in's log ($W32STUB_LOG); no session change message is sent. */
#include "w32stub.h"

BOOL WTSRegisterSessionNotification(HANDLE hwnd, DWORD flags) {
    w32log("wtsapi32 WTSRegisterSessionNotification(0x%lx, %u)", (unsigned long)(uintptr_t)hwnd, flags);
    return W32_OK(), TRUE;
}
BOOL WTSUnRegisterSessionNotification(HANDLE hwnd) {
    w32log("wtsapi32 WTSUnRegisterSessionNotification(0x%lx)", (unsigned long)(uintptr_t)hwnd);
    return W32_OK(), TRUE;
}
