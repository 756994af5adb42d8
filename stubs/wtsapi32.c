/* Stands in for the Windows DLL wtsapi32.dll under Mono (libw32stub.so): session notifications are recorded in the
 * stand-in's log ($W32STUB_LOG); a window registered for them gets WM_WTSSESSION_CHANGE when LockWorkStation locks. */
#include "x11.h"

static HANDLE reg[16];
static int nreg;

BOOL WTSRegisterSessionNotification(HANDLE hwnd, DWORD flags) {
    w32log("wtsapi32 WTSRegisterSessionNotification(0x%lx, %u)", (unsigned long)(uintptr_t)hwnd, flags);
    if (nreg < 16) reg[nreg++] = hwnd;
    return W32_OK(), TRUE;
}
BOOL WTSUnRegisterSessionNotification(HANDLE hwnd) {
    w32log("wtsapi32 WTSUnRegisterSessionNotification(0x%lx)", (unsigned long)(uintptr_t)hwnd);
    for (int i = 0; i < nreg; i++)
        if (reg[i] == hwnd) reg[i--] = reg[--nreg];
    return W32_OK(), TRUE;
}
/* lParam: the session id, as ntdll reports it for processes. */
void wts_notify(int event) {
    char buf[32];
    long long sid = w32_readfile("/proc/self/sessionid", buf, sizeof buf) > 0 ? atoll(buf) : 0;
    for (int i = 0; i < nreg; i++) xw_post(reg[i], 0x2B1/*WM_WTSSESSION_CHANGE*/, event, sid == 4294967295LL ? 0 : (intptr_t)sid);
}
