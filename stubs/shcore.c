/* Stands in for the Windows DLL shcore.dll under Mono (libw32stub.so): GetDpiForMonitor from the X screen
 * (raw: pixels per inch of the screen; effective: the Xft.dpi resource, else 96). */
#include "x11.h"

#define MDT_EFFECTIVE_DPI 0
HRESULT GetDpiForMonitor(HANDLE hmon, int type, UINT *x, UINT *y) {
    int rx, ry;
    if (!x || !y) return E_POINTER;
    if (type < 0 || type > 2 || !xw_dpi(hmon, &rx, &ry)) return E_INVALIDARG;
    if (type == MDT_EFFECTIVE_DPI) {
        char *rm = xw_lock() ? XResourceManagerString(D) : NULL, *p = rm ? strstr(rm, "Xft.dpi:") : NULL;
        rx = ry = p ? (int)(atof(p + 8) + 0.5) : 96;
        xw_unlock();
    }
    *x = rx, *y = ry;
    return S_OK;
}
