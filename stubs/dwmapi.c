/* Stands in for dwmapi.dll under Mono: composition = a compositing manager owns _NET_WM_CM_Sn; frame bounds
 * are the X window's rectangle; a window on another virtual desktop is cloaked; settings are logged. */
#include "x11.h"

static DWORD cloaked(Window f) {
    unsigned long n, k;
    long *d = xw_prop(f, "_NET_WM_DESKTOP", &n), *c = xw_prop(DefaultRootWindow(D), "_NET_CURRENT_DESKTOP", &k);
    DWORD r = n && k && (uint32_t)d[0] != 0xFFFFFFFF && d[0] != c[0] ? 2 : 0;   /* DWM_CLOAKED_SHELL */
    if (d) XFree(d);
    if (c) XFree(c);
    return r;
}
HRESULT DwmIsCompositionEnabled(BOOL *on) {
    if (!on) return E_INVALIDARG;
    *on = xw_lock() && xw_composited();
    XRET(S_OK);
}
/* Like Windows 8 and later: composition cannot be switched, the call only succeeds. */
HRESULT DwmEnableComposition(UINT action) {
    w32log("dwmapi DwmEnableComposition(%u)", action);
    return S_OK;
}
HRESULT DwmGetWindowAttribute(HANDLE h, DWORD attr, void *pv, DWORD cb) {
    HRESULT hr = E_HANDLE;
    Window w;
    if (xw_lock() && (w = xw_win(h))) {
        Window f = xw_frame(w);
        if (attr == 1 && cb == sizeof(BOOL)) *(BOOL *)pv = xw_composited(), hr = S_OK;          /* NCRENDERING_ENABLED */
        else if (attr == 9 && cb == sizeof(RECT)) hr = xw_rect(f, pv) ? S_OK : E_HANDLE;      /* EXTENDED_FRAME_BOUNDS */
        else if (attr == 14 && cb == sizeof(DWORD)) *(DWORD *)pv = cloaked(f), hr = S_OK;      /* CLOAKED */
        else hr = E_INVALIDARG;
    }
    XRET(hr);
}
HRESULT DwmSetWindowAttribute(HANDLE h, DWORD attr, const void *pv, DWORD cb) {
    HRESULT hr = E_HANDLE;
    if (xw_lock() && xw_win(h)) {
        w32log("dwmapi DwmSetWindowAttribute(%p, %u, %d)", h, attr, pv && cb >= 4 ? *(const int *)pv : 0);
        hr = S_OK;
    }
    XRET(hr);
}
