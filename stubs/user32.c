/* Stands in for user32.dll under Mono: windows, focus, placement, cursor, icons, hooks and messages are
 * answered from the X server (HWND = X window id, see x11.h); what has no X counterpart is logged. */
#include "x11.h"
#include <X11/extensions/XRes.h>
#include <pthread.h>
#include <dlfcn.h>
#include <sys/socket.h>

Display *D;
int xw_err;
static int xerr;
static XErrorHandler prevh;
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER, imu = PTHREAD_MUTEX_INITIALIZER;

/* Errors of the stand-in's own connection are noted for the running call; others go to Mono's handler. */
static int onerr(Display *d, XErrorEvent *e) {
    if (d == D) return xerr = e->error_code, 0;
    return prevh ? prevh(d, e) : 0;
}
int xw_lock(void) {
    pthread_mutex_lock(&mu);
    if (!D) XInitThreads(), D = XOpenDisplay(NULL);
    XErrorHandler h = XSetErrorHandler(onerr);
    if (h != onerr) prevh = h;
    xerr = 0;
    xw_err = D ? 0 : ERROR_INVALID_WINDOW_HANDLE;
    return D != NULL;
}
void xw_unlock(void) {
    int e = xw_err;
    pthread_mutex_unlock(&mu);
    errno = e;
}
int xw_fail(int e) { return xw_err = e, 0; }
int xw_sync(void) {
    XSync(D, False);
    int e = xerr;
    xerr = 0;
    return e ? xw_fail(e == BadWindow ? ERROR_INVALID_WINDOW_HANDLE : e == BadAccess ? ERROR_ACCESS_DENIED : ERROR_INVALID_PARAMETER) : 1;
}
Atom xw_atom(const char *name) { return XInternAtom(D, name, False); }

Window xw_win(HANDLE h) {
    uintptr_t v = (uintptr_t)h;
    XWindowAttributes a;
    if (v && v <= 0x1FFFFFFF && XGetWindowAttributes(D, v, &a)) return v;
    xerr = 0;
    return xw_fail(ERROR_INVALID_WINDOW_HANDLE);
}
static Window parent(Window w, Window **kids, unsigned *n) {
    Window r, p = 0, *c = NULL;
    unsigned k = 0;
    if (!XQueryTree(D, w, &r, &p, &c, &k)) p = 0, xerr = 0;
    if (kids) *kids = c, *n = k;
    else if (c) XFree(c);
    return p;
}
Window xw_frame(Window h) {
    Window p = parent(h, NULL, NULL), *c;
    unsigned n = 0;
    if (!p || p == DefaultRootWindow(D) || !parent(p, &c, &n)) return h;
    if (c) XFree(c);
    return n == 1 ? p : h;
}
Window xw_top(Window w) {
    Window p, r = DefaultRootWindow(D);
    while (w != r && (p = parent(w, NULL, NULL)) && p != r) w = p;
    return w;
}
Window xw_rep(Window top) {
    Window *c;
    unsigned n = 0;
    parent(top, &c, &n);
    Window r = n == 1 ? c[0] : top;
    if (c) XFree(c);
    return r;
}
int xw_rect(Window w, RECT *r) {
    XWindowAttributes a;
    Window ch;
    int x, y;
    if (!XGetWindowAttributes(D, w, &a) || !XTranslateCoordinates(D, w, a.root, 0, 0, &x, &y, &ch))
        return xerr = 0, xw_fail(ERROR_INVALID_WINDOW_HANDLE);
    int b = a.border_width;
    *r = (RECT){ x - b, y - b, x + a.width + b, y + a.height + b };
    return 1;
}
static void *prop(Window w, const char *atom, int fmt, unsigned long *n) {
    Atom t;
    int f;
    unsigned long after;
    unsigned char *d = NULL;
    *n = 0;
    if (XGetWindowProperty(D, w, xw_atom(atom), 0, 65536, False, AnyPropertyType, &t, &f, n, &after, &d) != Success || f != fmt) {
        if (d) XFree(d);
        return *n = 0, xerr = 0, NULL;
    }
    return d;
}
long *xw_prop(Window w, const char *atom, unsigned long *n) { return prop(w, atom, 32, n); }
static void setprop(Window w, const char *atom, Atom type, const long *v, int n) {
    XChangeProperty(D, w, xw_atom(atom), type, 32, PropModeReplace, (const unsigned char *)v, n);
}
static int has_state(Window f, const char *state) {
    unsigned long n;
    long *v = xw_prop(f, "_NET_WM_STATE", &n);
    int r = 0;
    for (unsigned long i = 0; i < n; i++) r |= (Atom)v[i] == xw_atom(state);
    if (v) XFree(v);
    return r;
}
int xw_iconic(Window f) {
    unsigned long n;
    long *v = xw_prop(f, "WM_STATE", &n);
    int r = n && v[0] == IconicState;
    if (v) XFree(v);
    return r;
}
int xw_zoomed(Window f) { return has_state(f, "_NET_WM_STATE_MAXIMIZED_VERT") && has_state(f, "_NET_WM_STATE_MAXIMIZED_HORZ"); }
int xw_composited(void) {
    char s[32];
    snprintf(s, sizeof s, "_NET_WM_CM_S%d", DefaultScreen(D));
    return XGetSelectionOwner(D, xw_atom(s)) != None;
}
/* A window manager holds SubstructureRedirect on the root; without one the stand-in does its part. */
static int has_wm(void) {
    XWindowAttributes a;
    return XGetWindowAttributes(D, DefaultRootWindow(D), &a) && (a.all_event_masks & SubstructureRedirectMask);
}
static void wm_message(Window f, const char *type, long l0, long l1, long l2, long l3) {
    XEvent e = { .xclient = { .type = ClientMessage, .window = f, .message_type = xw_atom(type), .format = 32 } };
    e.xclient.data.l[0] = l0, e.xclient.data.l[1] = l1, e.xclient.data.l[2] = l2, e.xclient.data.l[3] = l3, e.xclient.data.l[4] = 1;
    XSendEvent(D, DefaultRootWindow(D), False, SubstructureRedirectMask | SubstructureNotifyMask, &e);
}
static void netstate(Window f, const char *s1, const char *s2, int on) {
    Atom a1 = xw_atom(s1), a2 = s2 ? xw_atom(s2) : None;
    if (has_wm()) return wm_message(f, "_NET_WM_STATE", on, a1, a2, 1);
    unsigned long n, i, k = 0;
    long *v = xw_prop(f, "_NET_WM_STATE", &n), o[n + 2];
    for (i = 0; i < n; i++)
        if ((Atom)v[i] != a1 && (Atom)v[i] != a2) o[k++] = v[i];
    if (on) o[k++] = a1, o[k] = a2, k += a2 != None;
    if (v) XFree(v);
    setprop(f, "_NET_WM_STATE", XA_ATOM, o, k);
}

/* ---- text, class, geometry, state ---- */
static char *title(Window f) {
    unsigned long n;
    char *s = prop(f, "_NET_WM_NAME", 8, &n);
    return s ? s : prop(f, "WM_NAME", 8, &n);
}
int GetWindowTextW(HANDLE h, WCHAR *buf, int max) {
    int n = 0;
    Window w;
    if (max > 0) buf[0] = 0;
    if (xw_lock() && (w = xw_win(h))) {
        char *s = title(xw_frame(w));
        if (s && max > 0) n = w32_utf8_to_w16(s, buf, max);
        if (s) XFree(s);
    }
    XRET(n);
}
BOOL SetWindowTextW(HANDLE h, LPCWSTR s) {
    BOOL ok = FALSE;
    Window w;
    if (xw_lock() && (w = xw_win(h))) {
        int n = s ? w32_w16len(s) : 0;
        char *u = malloc(n * 3 + 1);
        n = s ? w32_w16_to_utf8(s, n, u, n * 3 + 1) : (*u = 0);
        Window f = xw_frame(w);
        XChangeProperty(D, f, xw_atom("_NET_WM_NAME"), xw_atom("UTF8_STRING"), 8, PropModeReplace, (unsigned char *)u, n);
        XChangeProperty(D, f, XA_WM_NAME, xw_atom("UTF8_STRING"), 8, PropModeReplace, (unsigned char *)u, n);
        free(u);
        ok = xw_sync();
    }
    XRET(ok);
}
/* The class of WM_CLASS ("instance\0class\0"). */
int GetClassNameW(HANDLE h, WCHAR *buf, int max) {
    int n = 0;
    Window w;
    if (max > 0) buf[0] = 0;
    if (xw_lock() && (w = xw_win(h))) {
        unsigned long k;
        char *s = prop(xw_frame(w), "WM_CLASS", 8, &k);
        size_t i = s ? strnlen(s, k) + 1 : 0;
        if (s && i < k && max > 0) n = w32_utf8_to_w16(s + i, buf, max);
        if (s) XFree(s);
    }
    XRET(n);
}
/* A framed Mono form's top-level X window is its client area, at the form's Location; its only child (the form's
 * Handle) has the form's Size, with the frame Mono expects a window manager to add. Window rectangles and sizes are
 * given and answered in those terms, as Form.Location and Form.Size; dx, dy: what they add to the X window's. */
static void extra(Window f, int *dx, int *dy) {
    XWindowAttributes a, ca;
    Window *c = NULL;
    unsigned n = 0;
    *dx = *dy = 0;
    if (parent(f, &c, &n) && n == 1 && XGetWindowAttributes(D, f, &a) && XGetWindowAttributes(D, c[0], &ca))
        *dx = ca.width > a.width ? ca.width - a.width : 0, *dy = ca.height > a.height ? ca.height - a.height : 0;
    if (c) XFree(c);
}
static int frame_rect(Window f, RECT *r) {
    int dx, dy;
    if (!xw_rect(f, r)) return 0;
    extra(f, &dx, &dy);
    r->r += dx, r->b += dy;
    return 1;
}
BOOL GetWindowRect(HANDLE h, RECT *r) {
    Window w;
    BOOL ok = xw_lock() && (w = xw_win(h)) && frame_rect(xw_frame(w), r);
    XRET(ok);
}
static int visible(Window w) {
    XWindowAttributes a;
    return XGetWindowAttributes(D, w, &a) && (a.map_state == IsViewable || xw_iconic(xw_top(w)));
}
BOOL IsWindow(HANDLE h) { BOOL ok = xw_lock() && xw_win(h); XRET(ok); }
BOOL IsWindowVisible(HANDLE h) { Window w; BOOL ok = xw_lock() && (w = xw_win(h)) && visible(w); XRET(ok); }
BOOL IsIconic(HANDLE h) { Window w; BOOL ok = xw_lock() && (w = xw_win(h)) && xw_iconic(xw_frame(w)); XRET(ok); }

/* WS_* from the X window: child/popup (override-redirect), caption parts from _MOTIF_WM_HINTS decorations
 * (none given: a full frame), visible = mapped or iconic. Bits a caller set with SetWindowLong(GWL_STYLE)
 * replace the derived ones except the X-owned ones (xown). */
#define STYLE_XOWN 0xF1000000u
#define EXSTYLE_XOWN 0x8u
static uint32_t merge(Window f, uint32_t derived, const char *atom, uint32_t xown) {
    unsigned long n;
    long *v = xw_prop(f, atom, &n);
    uint32_t s = (derived & xown) | ((n ? (uint32_t)v[0] : derived) & ~xown);
    if (v) XFree(v);
    return s;
}
static uint32_t style(Window f) {
    static const uint32_t ws[] = { 0x800000, 0x40000, 0xC00000, 0x80000, 0x20000, 0x10000 };
    XWindowAttributes a;
    uint32_t s;
    Window p = parent(f, NULL, NULL);
    int ic = xw_iconic(f);
    XGetWindowAttributes(D, f, &a);
    if (!p) s = 0x86000000;                 /* the root: WS_POPUP|WS_CLIPSIBLINGS|WS_CLIPCHILDREN, like the desktop */
    else if (p != a.root) s = 0x40000000;   /* WS_CHILD */
    else if (a.override_redirect) s = 0x80000000;
    else {
        unsigned long n;
        long *m = xw_prop(f, "_MOTIF_WM_HINTS", &n), d = n >= 3 && (m[0] & 2) ? m[2] : 1;
        if (d & 1) d = ~d;                  /* MWM_DECOR_ALL: all but the listed ones */
        s = 0;
        for (int i = 0; i < 6; i++)         /* BORDER RESIZEH TITLE MENU MINIMIZE MAXIMIZE */
            if (d & (2L << i)) s |= ws[i];
        if (m) XFree(m);
    }
    if (a.map_state != IsUnmapped || ic) s |= 0x10000000;
    if (ic) s |= 0x20000000;
    if (xw_zoomed(f)) s |= 0x01000000;
    return merge(f, s, "_W32_STYLE", STYLE_XOWN);
}
/* WS_EX_*: override-redirect = TOOLWINDOW|TOPMOST, utility type = TOOLWINDOW, dialog = DLGMODALFRAME, above = TOPMOST. */
static uint32_t exstyle(Window f) {
    XWindowAttributes a;
    unsigned long n;
    uint32_t x = XGetWindowAttributes(D, f, &a) && a.override_redirect ? 0x88 : 0;
    long *t = xw_prop(f, "_NET_WM_WINDOW_TYPE", &n);
    if (n && (Atom)t[0] == xw_atom("_NET_WM_WINDOW_TYPE_UTILITY")) x |= 0x80;
    if (n && (Atom)t[0] == xw_atom("_NET_WM_WINDOW_TYPE_DIALOG")) x |= 0x1;
    if (t) XFree(t);
    if (has_state(f, "_NET_WM_STATE_ABOVE")) x |= 0x8;
    return merge(f, x, "_W32_EXSTYLE", EXSTYLE_XOWN);
}

typedef struct {
    DWORD cbSize;
    RECT rcWindow, rcClient;
    DWORD dwStyle, dwExStyle, dwWindowStatus;
    UINT cxWindowBorders, cyWindowBorders;
    WORD atomWindowType, wCreatorVersion;
} WINDOWINFO;
static Window foreground(void) {
    Window f;
    int rv;
    XGetInputFocus(D, &f, &rv);
    return f > PointerRoot ? xw_rep(xw_top(f)) : 0;
}
/* rcClient: the handle's own (client) window inside its frame's X window; borders: the client's inset. */
BOOL GetWindowInfo(HANDLE h, WINDOWINFO *wi) {
    BOOL ok = FALSE;
    Window w, f, fg;
    RECT c, x;
    if (xw_lock() && (w = xw_win(h)) && xw_rect(f = xw_frame(w), &x) && frame_rect(f, &wi->rcWindow) && xw_rect(w, &c)) {
        RECT *r = &wi->rcWindow;
        fg = foreground();
        wi->rcClient = (RECT){ c.l > x.l ? c.l : x.l, c.t > x.t ? c.t : x.t, c.r < x.r ? c.r : x.r, c.b < x.b ? c.b : x.b };
        wi->dwStyle = style(f);
        wi->dwExStyle = exstyle(f);
        wi->dwWindowStatus = fg && xw_top(fg) == xw_top(f);   /* WS_ACTIVECAPTION */
        wi->cxWindowBorders = wi->rcClient.l - r->l;
        wi->cyWindowBorders = r->b - wi->rcClient.b;
        wi->atomWindowType = wi->wCreatorVersion = 0;
        ok = TRUE;
    }
    XRET(ok);
}

/* GWL_STYLE/GWL_EXSTYLE derived (see style), GWL_USERDATA kept as the X property _W32_USERDATA so other
 * processes see it. */
static intptr_t getlong(Window w, int idx) {
    Window f = xw_frame(w);
    unsigned long n;
    long *v;
    intptr_t r = 0;
    switch (idx) {
    case -16: return style(f);
    case -20: return exstyle(f);
    case -21:
        if ((v = xw_prop(f, "_W32_USERDATA", &n)) && n == 2) r = (intptr_t)((uint64_t)(uint32_t)v[1] << 32 | (uint32_t)v[0]);
        if (v) XFree(v);
        return r;
    }
    return xw_fail(ERROR_INVALID_INDEX);
}
static intptr_t setlong(HANDLE h, int idx, intptr_t val) {
    Window w;
    intptr_t old = 0;
    if (xw_lock() && (w = xw_win(h)) && (idx == -16 || idx == -20 || idx == -21)) {
        old = getlong(w, idx);
        long v[2] = { (uint32_t)val, (uint32_t)((uint64_t)val >> 32) };
        setprop(xw_frame(w), idx == -21 ? "_W32_USERDATA" : idx == -16 ? "_W32_STYLE" : "_W32_EXSTYLE", XA_CARDINAL, v, idx == -21 ? 2 : 1);
        if (!xw_sync()) old = 0;
    } else if (D && !xw_err) xw_fail(ERROR_INVALID_INDEX);
    XRET(old);
}
intptr_t GetWindowLongPtrW(HANDLE h, int idx) { Window w; intptr_t r = xw_lock() && (w = xw_win(h)) ? getlong(w, idx) : 0; XRET(r); }
LONG GetWindowLongW(HANDLE h, int idx) { return (LONG)GetWindowLongPtrW(h, idx); }
intptr_t SetWindowLongPtrW(HANDLE h, int idx, intptr_t v) { return setlong(h, idx, v); }
LONG SetWindowLongW(HANDLE h, int idx, LONG v) { return (LONG)setlong(h, idx, v); }

/* Owner pid from the X-Resource extension; the root belongs to the X server (the connection's peer).
 * The thread id is the pid: a Mono (and most X) client creates its windows on the main thread. */
static int xw_pid(Window w) {
    XResClientIdSpec sp = { w, XRES_CLIENT_ID_PID_MASK };
    XResClientIdValue *v = NULL;
    long n = 0;
    int pid = -1;
    if (XResQueryClientIds(D, 1, &sp, &n, &v) == Success)
        for (long i = 0; i < n; i++)
            if (v[i].spec.mask == XRES_CLIENT_ID_PID_MASK) pid = XResGetClientPid(&v[i]);
    XResClientIdsDestroy(n, v);
    xerr = 0;
    if (pid <= 0 && w == DefaultRootWindow(D)) {
        struct ucred cr;
        socklen_t l = sizeof cr;
        if (!getsockopt(ConnectionNumber(D), SOL_SOCKET, SO_PEERCRED, &cr, &l)) pid = cr.pid;
    }
    return pid > 0 ? pid : 0;
}
DWORD GetWindowThreadProcessId(HANDLE h, DWORD *pid) {
    int p = 0;
    Window w;
    if (xw_lock() && (w = xw_win(h)) && !(p = xw_pid(w))) xw_fail(ERROR_NOT_FOUND);
    if (pid) *pid = p;
    XRET((DWORD)p);
}

/* ---- enumeration ---- */
typedef BOOL (*WNDENUMPROC)(HANDLE, intptr_t);
/* Top-level windows from the top of the stacking order down, as the handles Mono gives its forms. */
static int toplevels(Window **out, int pid) {
    Window *c;
    unsigned n = 0, k = 0;
    parent(DefaultRootWindow(D), &c, &n);
    *out = malloc((n + 1) * sizeof **out);
    for (unsigned i = n; i-- > 0;)
        if (pid < 0 || xw_pid(c[i]) == pid) (*out)[k++] = xw_rep(c[i]);
    if (c) XFree(c);
    return k;
}
static BOOL enumwin(WNDENUMPROC cb, intptr_t lp, int pid) {
    Window *v = NULL;
    int n = xw_lock() ? toplevels(&v, pid) : 0, i = 0, e = xw_err;
    xw_unlock();
    while (i < n && cb((HANDLE)v[i], lp)) i++;
    free(v);
    errno = e;
    return !e && n && i == n;
}
BOOL EnumWindows(WNDENUMPROC cb, intptr_t lp) { return enumwin(cb, lp, -1); }
BOOL EnumThreadWindows(DWORD tid, WNDENUMPROC cb, intptr_t lp) { return enumwin(cb, lp, (int)tid); }

/* GW_HWNDFIRST/LAST/NEXT/PREV among the frame's siblings (NEXT = below), GW_OWNER = WM_TRANSIENT_FOR,
 * GW_CHILD = topmost child. */
HANDLE GetWindow(HANDLE h, UINT cmd) {
    Window w, x = 0, *c = NULL;
    unsigned n = 0, i;
    if (xw_lock() && (w = xw_win(h))) {
        Window f = xw_frame(w);
        if (cmd == 4 && !XGetTransientForHint(D, f, &x)) x = 0;
        else if (cmd == 5) parent(w, &c, &n), x = n ? c[n - 1] : 0;
        else if (cmd <= 3) {
            parent(parent(f, NULL, NULL), &c, &n);
            for (i = 0; i < n && c[i] != f; i++);
            x = i == n ? 0 : cmd == 0 ? c[n - 1] : cmd == 1 ? c[0] : cmd == 2 ? (i ? c[i - 1] : 0) : i + 1 < n ? c[i + 1] : 0;
        } else if (cmd > 5) xw_fail(ERROR_INVALID_PARAMETER);
        if (c) XFree(c);
        if (x) x = xw_rep(x);
    }
    XRET((HANDLE)x);
}

/* ---- show, move, focus ---- */
/* Raises the top-level and gives it the input focus (with a WM: _NET_ACTIVE_WINDOW); 0 if not viewable. */
static int activate(Window f, int raise) {
    Window t = xw_top(f);
    XWindowAttributes a;
    if (raise) XRaiseWindow(D, t);
    if (has_wm()) wm_message(xw_frame(xw_rep(t)), "_NET_ACTIVE_WINDOW", 1, CurrentTime, 0, 0);
    if (!XGetWindowAttributes(D, t, &a) || a.map_state != IsViewable) return 0;
    XSetInputFocus(D, t, RevertToParent, CurrentTime);
    return 1;
}
/* Without a window manager the stand-in does what one would: iconify = unmap + WM_STATE Iconic + hidden,
 * maximize = _NET_WM_STATE maximized + the screen's size, remembering the normal rectangle in _W32_NORMAL. */
static void iconify(Window f) {
    long st[2] = { IconicState, None };
    if (xw_iconic(f)) return;
    if (has_wm()) XIconifyWindow(D, f, DefaultScreen(D));
    else XUnmapWindow(D, f), setprop(f, "WM_STATE", xw_atom("WM_STATE"), st, 2), netstate(f, "_NET_WM_STATE_HIDDEN", NULL, 1);
}
static void deiconify(Window f) {
    long st[2] = { NormalState, None };
    if (!xw_iconic(f)) return;
    if (!has_wm()) setprop(f, "WM_STATE", xw_atom("WM_STATE"), st, 2), netstate(f, "_NET_WM_STATE_HIDDEN", NULL, 0);
    XMapWindow(D, f);
}
static void zoom(Window f, int on) {
    XWindowAttributes a;
    unsigned long n;
    long *v = NULL;
    if (xw_zoomed(f) == on || !XGetWindowAttributes(D, f, &a)) return;
    if (on) setprop(f, "_W32_NORMAL", XA_CARDINAL, (long[]){ a.x, a.y, a.width, a.height }, 4);
    netstate(f, "_NET_WM_STATE_MAXIMIZED_VERT", "_NET_WM_STATE_MAXIMIZED_HORZ", on);
    if (has_wm()) return;
    if (on) XMoveResizeWindow(D, f, 0, 0, WidthOfScreen(a.screen), HeightOfScreen(a.screen));
    else if ((v = xw_prop(f, "_W32_NORMAL", &n)) && n == 4) XMoveResizeWindow(D, f, (int)v[0], (int)v[1], v[2], v[3]);
    if (v) XFree(v);
}
typedef struct { UINT length, flags, showCmd; POINT ptMinPosition, ptMaxPosition; RECT rcNormal; } WINDOWPLACEMENT;
/* showCmd SW_SHOWMINIMIZED/SHOWMAXIMIZED/SHOWNORMAL; WPF_RESTORETOMAXIMIZED for an iconic maximized window;
 * no minimized/maximized positions were set (-1). */
BOOL GetWindowPlacement(HANDLE h, WINDOWPLACEMENT *wp) {
    Window w, f = 0;
    unsigned long n;
    long *v = NULL;
    BOOL ok = xw_lock() && (w = xw_win(h)) && frame_rect(f = xw_frame(w), &wp->rcNormal);
    if (ok) {
        int ic = xw_iconic(f), zm = xw_zoomed(f), dx, dy;
        wp->length = sizeof *wp;
        wp->flags = ic && zm ? 2 : 0;
        wp->showCmd = ic ? 2 : zm ? 3 : 1;
        wp->ptMinPosition = wp->ptMaxPosition = (POINT){ -1, -1 };
        if (zm && (v = xw_prop(f, "_W32_NORMAL", &n)) && n == 4) {
            extra(f, &dx, &dy);
            wp->rcNormal = (RECT){ (int)v[0], (int)v[1], (int)v[0] + (int)v[2] + dx, (int)v[1] + (int)v[3] + dy };
        }
        if (v) XFree(v);
    }
    XRET(ok);
}
static int show(Window w, int cmd) {
    Window f = xw_frame(w);
    XWindowAttributes a;
    int was = XGetWindowAttributes(D, f, &a) && (a.map_state != IsUnmapped || xw_iconic(f));
    switch (cmd) {
    case 0: XUnmapWindow(D, f); break;                                            /* SW_HIDE */
    case 2: case 6: case 7: case 11: iconify(f); break;                           /* SW_SHOWMINIMIZED, MINIMIZE, SHOWMINNOACTIVE, FORCEMINIMIZE */
    case 3: deiconify(f), zoom(f, 1), XMapWindow(D, f), activate(f, 1); break;   /* SW_MAXIMIZE */
    case 9:                                                                       /* SW_RESTORE: from iconic back to the previous state */
        if (xw_iconic(f)) deiconify(f);
        else zoom(f, 0);
        XMapWindow(D, f), activate(f, 1);
        break;
    case 1: case 4: case 10:                                                      /* SW_SHOWNORMAL, SHOWNOACTIVATE, SHOWDEFAULT */
        deiconify(f), zoom(f, 0), XMapWindow(D, f);
        if (cmd != 4) activate(f, 1);
        break;
    case 5: case 8:                                                               /* SW_SHOW, SW_SHOWNA */
        if (!xw_iconic(f)) XMapWindow(D, f);
        if (cmd == 5) activate(f, 1);
        break;
    default: return xw_fail(ERROR_INVALID_PARAMETER);
    }
    return xw_sync() && was;
}
BOOL ShowWindow(HANDLE h, int cmd) { Window w; BOOL r = xw_lock() && (w = xw_win(h)) && show(w, cmd); XRET(r); }
BOOL ShowWindowAsync(HANDLE h, int cmd) {
    Window w;
    BOOL r = xw_lock() && (w = xw_win(h));
    if (r) show(w, cmd), r = !xw_err;
    XRET(r);
}
/* Sizes given include the border and a Mono form's frame (as GetWindowRect's); X sizes exclude them. */
static int bw(Window f) { XWindowAttributes a; return XGetWindowAttributes(D, f, &a) ? a.border_width : 0; }
BOOL MoveWindow(HANDLE h, int x, int y, int cx, int cy, BOOL repaint) {
    Window w;
    BOOL ok = xw_lock() && (w = xw_win(h));
    if (ok) {
        Window f = xw_frame(w);
        int b = 2 * bw(f), dx, dy;
        extra(f, &dx, &dy), cx -= dx, cy -= dy;
        XMoveResizeWindow(D, f, x, y, cx > b ? cx - b : 1, cy > b ? cy - b : 1), ok = xw_sync();
    }
    XRET(ok);
}
/* hWndInsertAfter: HWND_TOP 0 raise, HWND_BOTTOM 1 lower, HWND_TOPMOST -1 / NOTOPMOST -2 (_NET_WM_STATE_ABOVE),
 * else directly below that window. */
BOOL SetWindowPos(HANDLE h, HANDLE after, int x, int y, int cx, int cy, UINT fl) {
    BOOL ok = FALSE;
    Window w, s = 0;
    intptr_t z = (intptr_t)after;
    if (xw_lock() && (w = xw_win(h)) && (fl & 4 || z <= 1 || (s = xw_win(after)))) {
        Window f = xw_frame(w);
        int b = 2 * bw(f), dx, dy;
        extra(f, &dx, &dy), cx -= dx, cy -= dy;
        XWindowChanges c = { .x = x, .y = y, .width = cx > b ? cx - b : 1, .height = cy > b ? cy - b : 1, .stack_mode = z == 1 || s ? Below : Above };
        unsigned m = (fl & 2 ? 0 : CWX | CWY) | (fl & 1 ? 0 : CWWidth | CWHeight);
        if (!(fl & 4)) {                                    /* SWP_NOZORDER */
            if (z == -1 || z == -2) netstate(f, "_NET_WM_STATE_ABOVE", NULL, z == -1);
            if (s) c.sibling = xw_frame(s), m |= CWSibling;
            if (z != -2) m |= CWStackMode;
        }
        XConfigureWindow(D, f, m, &c);
        if (fl & 0x40) XMapWindow(D, f);                    /* SWP_SHOWWINDOW */
        if (fl & 0x80) XUnmapWindow(D, f);                  /* SWP_HIDEWINDOW */
        if ((ok = xw_sync()) && !(fl & 0x10)) activate(f, 0);   /* without SWP_NOACTIVATE */
    }
    XRET(ok);
}
HANDLE GetDesktopWindow(void) { HANDLE r = xw_lock() ? (HANDLE)DefaultRootWindow(D) : NULL; XRET(r); }
HANDLE GetForegroundWindow(void) { HANDLE r = xw_lock() ? (HANDLE)foreground() : NULL; XRET(r); }
BOOL SetForegroundWindow(HANDLE h) { Window w; BOOL r = xw_lock() && (w = xw_win(h)) && activate(xw_frame(w), 1); XRET(r); }
BOOL BringWindowToTop(HANDLE h) {
    Window w;
    BOOL r = xw_lock() && (w = xw_win(h));
    if (r) activate(xw_frame(w), 1), r = xw_sync();
    XRET(r);
}
HANDLE SetActiveWindow(HANDLE h) {
    Window w, prev = 0;
    if (xw_lock() && (w = xw_win(h))) prev = foreground(), activate(xw_frame(w), 1);
    XRET((HANDLE)prev);
}
/* X has no per-thread input state to share: attaching two different threads succeeds. */
BOOL AttachThreadInput(DWORD a, DWORD b, BOOL attach) {
    if (a == b) return W32_ERR(ERROR_INVALID_PARAMETER), FALSE;
    return W32_OK(), TRUE;
}
BOOL UpdateWindow(HANDLE h) { BOOL r = xw_lock() && xw_win(h); XRET(r); }

/* ---- classes and windows of this process: real X windows ---- */
typedef struct {
    UINT cbSize, style;
    void *lpfnWndProc;
    int cbClsExtra, cbWndExtra;
    HANDLE hInstance, hIcon, hCursor, hbrBackground;
    LPCWSTR lpszMenuName, lpszClassName;
    HANDLE hIconSm;
} WNDCLASSEXW;
static char *classes[64];
static int nclass;
WORD RegisterClassExW(const WNDCLASSEXW *wc) {
    char s[256];
    int i;
    if (wc->cbSize != sizeof *wc || !wc->lpszClassName) return W32_ERR(ERROR_INVALID_PARAMETER), 0;
    w32_w16_to_utf8(wc->lpszClassName, -1, s, sizeof s);
    pthread_mutex_lock(&imu);
    for (i = 0; i < nclass && strcasecmp(classes[i], s); i++);
    int ok = i == nclass && nclass < 64;
    if (ok) classes[nclass++] = strdup(s);
    pthread_mutex_unlock(&imu);
    return ok ? (errno = 0, 0xC000 + i) : (errno = ERROR_CLASS_ALREADY_EXISTS, 0);
}
HANDLE CreateWindowExW(int ex, LPCWSTR cls, LPCWSTR title, int st, int x, int y, int cx, int cy, HANDLE parentw, HANDLE menu,
                       HANDLE inst, intptr_t param) {
    char s[256] = "";
    int i;
    Window w = 0, p;
    if ((uintptr_t)cls < 0x10000) i = (int)(uintptr_t)cls - 0xC000;
    else for (w32_w16_to_utf8(cls, -1, s, sizeof s), i = 0; i < nclass && strcasecmp(classes[i], s); i++);
    if (i < 0 || i >= nclass) return W32_ERR(ERROR_CANNOT_FIND_WND_CLASS), NULL;
    if (xw_lock() && (p = parentw ? xw_win(parentw) : DefaultRootWindow(D))) {
        if (x == (int)0x80000000) x = y = 0;               /* CW_USEDEFAULT */
        if (cx == (int)0x80000000) cx = cy = 100;
        w = XCreateSimpleWindow(D, p, x, y, cx > 0 ? cx : 1, cy > 0 ? cy : 1, 0, BlackPixel(D, DefaultScreen(D)), WhitePixel(D, DefaultScreen(D)));
        XClassHint ch = { classes[i], classes[i] };
        XSetClassHint(D, w, &ch);
        if (!xw_sync()) w = 0;
    }
    xw_unlock();
    if (w && title) SetWindowTextW((HANDLE)w, title);
    if (w && st & 0x10000000) ShowWindow((HANDLE)w, 5);
    return w ? (errno = 0, (HANDLE)w) : NULL;
}

/* ---- system parameters, monitors ---- */
static int screen_rect(RECT *r) {
    Screen *s = DefaultScreenOfDisplay(D);
    *r = (RECT){ 0, 0, WidthOfScreen(s), HeightOfScreen(s) };
    return 1;
}
/* SPI_GETWORKAREA (the screen; _NET_WORKAREA with a WM), SPI_GET/SETFOREGROUNDLOCKTIMEOUT (kept on the root
 * window like Windows keeps it system-wide; Windows' default 200000 ms until set). */
BOOL SystemParametersInfoW(UINT a, UINT ui, void *pv, UINT ini) {
    BOOL ok = FALSE;
    Window root;
    unsigned long n;
    long *v = NULL;
    if (xw_lock()) {
        root = DefaultRootWindow(D);
        if (a == 0x30) {
            if ((v = xw_prop(root, "_NET_WORKAREA", &n)) && n >= 4) *(RECT *)pv = (RECT){ v[0], v[1], v[0] + v[2], v[1] + v[3] };
            ok = n >= 4 || screen_rect(pv);
        } else if (a == 0x2000) {
            *(DWORD *)pv = (v = xw_prop(root, "_W32_FOREGROUNDLOCKTIMEOUT", &n)) && n ? (DWORD)v[0] : 200000;
            ok = TRUE;
        } else if (a == 0x2001) {
            setprop(root, "_W32_FOREGROUNDLOCKTIMEOUT", XA_CARDINAL, (long[]){ (DWORD)(uintptr_t)pv }, 1);
            w32log("user32 SystemParametersInfo(SPI_SETFOREGROUNDLOCKTIMEOUT, %u ms)", (DWORD)(uintptr_t)pv);
            ok = xw_sync();
        } else xw_fail(ERROR_INVALID_PARAMETER);
        if (v) XFree(v);
    }
    XRET(ok);
}
/* One monitor per X screen; HMONITOR = screen number + 1 (MONITOR_DEFAULTTONULL: 0 off the screen). */
HANDLE MonitorFromPoint(POINT pt, DWORD flags) {
    RECT r;
    HANDLE m = NULL;
    if (xw_lock() && screen_rect(&r))
        m = flags || (pt.x >= r.l && pt.x < r.r && pt.y >= r.t && pt.y < r.b) ? (HANDLE)(intptr_t)(DefaultScreen(D) + 1) : NULL;
    XRET(m);
}

int xw_dpi(HANDLE m, int *x, int *y) {
    int ok = xw_lock() && (intptr_t)m > 0 && (intptr_t)m <= ScreenCount(D);
    if (ok) {
        Screen *s = ScreenOfDisplay(D, (int)(intptr_t)m - 1);
        *x = (int)(WidthOfScreen(s) * 25.4 / WidthMMOfScreen(s) + 0.5);
        *y = (int)(HeightOfScreen(s) * 25.4 / HeightMMOfScreen(s) + 0.5);
    }
    xw_unlock();
    return ok;
}

/* ---- cursor and icons: an HICON is a libgdiplus GpBitmap, which Mono's Icon.FromHandle accepts ---- */
static struct ic { void *bmp; int hx, hy, fIcon; unsigned long serial; } *ics;
static int nics;
HANDLE xw_icon(void *bmp, int hx, int hy, int fIcon) {
    int i;
    pthread_mutex_lock(&imu);
    for (i = 0; i < nics && ics[i].bmp; i++);
    if (i == nics) ics = realloc(ics, ++nics * sizeof *ics);
    ics[i] = (struct ic){ bmp, hx, hy, fIcon, 0 };
    pthread_mutex_unlock(&imu);
    return bmp;
}
static struct ic *icon(HANDLE h) {
    for (int i = 0; h && i < nics; i++)
        if (ics[i].bmp == h) return &ics[i];
    return NULL;
}
/* The current pointer image (XFixes, loaded when present), one shared handle per cursor shape. */
typedef struct {
    short x, y;
    unsigned short width, height, xhot, yhot;
    unsigned long serial, *pixels;
    Atom atom;
    const char *name;
} XFixesCursorImage;
static HANDLE cursor(void) {
    static XFixesCursorImage *(*get)(Display *);
    static void *lib;
    XFixesCursorImage *ci;
    void *bmp = NULL;
    if (!lib && (lib = dlopen("libXfixes.so.3", RTLD_LAZY))) get = dlsym(lib, "XFixesGetCursorImage");
    if (!get || !(ci = get(D))) return NULL;
    pthread_mutex_lock(&imu);
    for (int i = 0; i < nics; i++)
        if (ics[i].bmp && ics[i].serial == ci->serial) bmp = ics[i].bmp;
    pthread_mutex_unlock(&imu);
    if (!bmp && !GdipCreateBitmapFromScan0(ci->width, ci->height, 0, PixelFormat32bppARGB, NULL, &bmp)) {
        for (int i = 0; i < ci->width * ci->height; i++) {
            uint32_t p = ci->pixels[i], a = p >> 24, c[3];
            for (int k = 0; k < 3; k++) c[k] = a ? ((p >> (16 - 8 * k)) & 0xFF) * 255 / a : 0;   /* premultiplied */
            GdipBitmapSetPixel(bmp, i % ci->width, i / ci->width, a << 24 | c[0] << 16 | c[1] << 8 | c[2]);
        }
        xw_icon(bmp, ci->xhot, ci->yhot, FALSE);
        pthread_mutex_lock(&imu);
        icon(bmp)->serial = ci->serial;
        pthread_mutex_unlock(&imu);
    }
    XFree(ci);
    return bmp;
}
typedef struct { DWORD cbSize, flags; HANDLE hCursor; POINT pt; } CURSORINFO;
BOOL GetCursorInfo(CURSORINFO *ci) {
    Window r, c;
    int x, y, wx, wy;
    unsigned m;
    BOOL ok = xw_lock() && (ci->cbSize == sizeof *ci || xw_fail(ERROR_INVALID_PARAMETER));
    if (ok) {
        XQueryPointer(D, DefaultRootWindow(D), &r, &c, &x, &y, &wx, &wy, &m);
        ci->pt = (POINT){ x, y };
        ci->flags = (ci->hCursor = cursor()) != NULL;   /* CURSOR_SHOWING */
    }
    XRET(ok);
}
HANDLE CopyIcon(HANDLE h) {
    void *bmp = NULL;
    pthread_mutex_lock(&imu);
    struct ic *e = icon(h), c = e ? *e : (struct ic){ 0 };
    pthread_mutex_unlock(&imu);
    if (!e || GdipCloneImage(h, &bmp)) return W32_ERR(ERROR_INVALID_CURSOR_HANDLE), NULL;
    return W32_OK(), xw_icon(bmp, c.hx, c.hy, c.fIcon);
}
typedef struct { BOOL fIcon; DWORD xHotspot, yHotspot; HANDLE hbmMask, hbmColor; } ICONINFO;
/* No separate mask/colour bitmaps exist here: both are NULL. */
BOOL GetIconInfo(HANDLE h, ICONINFO *ii) {
    pthread_mutex_lock(&imu);
    struct ic *e = icon(h);
    if (e) *ii = (ICONINFO){ e->fIcon, e->hx, e->hy, NULL, NULL };
    pthread_mutex_unlock(&imu);
    return e ? (W32_OK(), TRUE) : (W32_ERR(ERROR_INVALID_CURSOR_HANDLE), FALSE);
}
/* Shared cursor handles (GetCursorInfo) stay valid, as on Windows. */
BOOL DestroyIcon(HANDLE h) {
    pthread_mutex_lock(&imu);
    struct ic *e = icon(h);
    if (e && !e->serial) GdipDisposeImage(h), e->bmp = NULL;
    pthread_mutex_unlock(&imu);
    return e ? (W32_OK(), TRUE) : (W32_ERR(ERROR_INVALID_CURSOR_HANDLE), FALSE);
}

/* ---- GUI resources: the process' X resources (X-Resource): windows = USER, the rest = GDI ---- */
DWORD GetGuiResources(HANDLE hp, DWORD fl) {
    struct w32h *p = w32h_get(hp, W32H_PROCESS);
    XResClientIdSpec all = { 0, XRES_CLIENT_ID_PID_MASK };
    XResClientIdValue *v = NULL;
    long n = 0;
    DWORD cnt = 0;
    if (!p) return W32_ERR(ERROR_INVALID_HANDLE), 0;
    if (fl > 1) return W32_ERR(ERROR_INVALID_PARAMETER), 0;
    if (xw_lock() && XResQueryClientIds(D, 1, &all, &n, &v) == Success)
        for (long i = 0; i < n; i++) {
            XResType *t = NULL;
            int k = 0;
            if (v[i].spec.mask != XRES_CLIENT_ID_PID_MASK || XResGetClientPid(&v[i]) != p->pid ||
                !XResQueryClientResources(D, v[i].spec.client, &k, &t)) continue;
            for (int j = 0; j < k; j++) cnt += (t[j].resource_type == xw_atom("WINDOW")) == (fl == 1) ? t[j].count : 0;
            XFree(t);
        }
    XResClientIdsDestroy(n, v);
    xerr = 0;
    XRET(cnt);
}

/* ---- device contexts (BitBlt in gdi32.c reads them) ---- */
HANDLE GetDC(HANDLE h) {
    Window w = 0;
    XDC *dc = NULL;
    if (xw_lock() && (w = h ? xw_win(h) : DefaultRootWindow(D)) && (dc = malloc(sizeof *dc))) *dc = (XDC){ XDC_MAGIC, w };
    XRET((HANDLE)dc);
}
int ReleaseDC(HANDLE h, HANDLE hdc) {
    XDC *dc = hdc;
    if (!dc || dc->magic != XDC_MAGIC) return 0;
    dc->magic = 0;
    free(dc);
    return 1;
}

/* ---- messages: X has no way into another client's window procedure ---- */
/* WM_CLOSE / SC_CLOSE become WM_DELETE_WINDOW (what a window manager's close sends), SC_MINIMIZE/MAXIMIZE/RESTORE
 * act as ShowWindow, SC_MOVE/SC_SIZE ask a window manager for keyboard move/size; the rest (SC_MONITORPOWER,
 * broadcasts, other messages) is recorded in the W32STUB_LOG file only. FALSE: invalid window. */
static BOOL message(const char *fn, HANDLE h, UINT msg, uint32_t wp, intptr_t lp) {
    uint32_t sc = msg == 0x112 ? wp & 0xFFF0 : 0;
    Window w = 0, f;
    if (sc == 0xF170)
        return w32log("user32 %s(%p, WM_SYSCOMMAND, SC_MONITORPOWER, %d): monitor power %s", fn, h, (int)lp,
                      (int)lp == 2 ? "off" : (int)lp == 1 ? "low" : "on"), TRUE;
    if ((uintptr_t)h != 0xFFFF && (!xw_lock() || !(w = xw_win(h)))) return xw_unlock(), FALSE;
    if (!w || !(msg == 0x10 || sc == 0xF060 || sc == 0xF020 || sc == 0xF030 || sc == 0xF120 || ((sc == 0xF010 || sc == 0xF000) && has_wm())))
        w32log("user32 %s(%p, 0x%X, 0x%X, 0x%lX)", fn, h, msg, wp, (long)lp);
    else if (msg == 0x10 || sc == 0xF060) {
        XEvent e = { .xclient = { .type = ClientMessage, .window = f = xw_frame(w), .message_type = xw_atom("WM_PROTOCOLS"), .format = 32 } };
        e.xclient.data.l[0] = xw_atom("WM_DELETE_WINDOW"), e.xclient.data.l[1] = CurrentTime;
        XSendEvent(D, f, False, NoEventMask, &e);
    } else if (sc == 0xF010 || sc == 0xF000) wm_message(xw_frame(w), "_NET_WM_MOVERESIZE", 0, 0, sc == 0xF010 ? 10 : 9, 0);
    else show(w, sc == 0xF020 ? 6 : sc == 0xF030 ? 3 : 9);
    if (w) xw_sync(), xw_unlock();
    return TRUE;
}
intptr_t SendMessageW(HANDLE h, UINT msg, uintptr_t wp, intptr_t lp) { return message("SendMessage", h, msg, wp, lp), 0; }
BOOL SendNotifyMessageW(HANDLE h, UINT msg, uintptr_t wp, intptr_t lp) { return message("SendNotifyMessage", h, msg, wp, (int32_t)lp) && (W32_OK(), TRUE); }
/* Mono reads a ClientMessage of type _SWF_PostMessageAtom as a message posted to the window (hwnd, msg, wParam, lParam). */
BOOL xw_post(HANDLE h, UINT msg, uintptr_t wp, intptr_t lp) {
    Window w;
    BOOL ok = xw_lock() && (w = xw_win(h));
    if (ok) {
        XEvent e = { .xclient = { .type = ClientMessage, .window = w, .message_type = xw_atom("_SWF_PostMessageAtom"), .format = 32 } };
        e.xclient.data.l[0] = (long)w, e.xclient.data.l[1] = msg, e.xclient.data.l[2] = (long)wp, e.xclient.data.l[3] = (long)lp;
        XSendEvent(D, w, False, NoEventMask, &e);
        ok = xw_sync();
    }
    XRET(ok);
}
BOOL LockWorkStation(void) { w32log("user32 LockWorkStation()"); wts_notify(7/*WTS_SESSION_LOCK*/); return W32_OK(), TRUE; }
BOOL ExitWindowsEx(UINT flags, DWORD reason) { w32log("user32 ExitWindowsEx(0x%X, 0x%X)", flags, reason); return W32_OK(), TRUE; }
/* The region (gdi32.c) is only logged, then freed: the window owns it, as on Windows, and X
   windows keep their rectangular shape. */
int SetWindowRgn(HANDLE h, HANDLE rgn, BOOL redraw) {
    XRGN *r = rgn;
    Window w;
    int ok = xw_lock() && (w = xw_win(h)) && (!r || r->magic == XRGN_MAGIC || xw_fail(ERROR_INVALID_HANDLE));
    if (ok && r) w32log("user32 SetWindowRgn(%p, round rect %d,%d-%d,%d corner %dx%d)", h, r->x1, r->y1, r->x2, r->y2, r->w, r->h), r->magic = 0, free(r);
    else if (ok) w32log("user32 SetWindowRgn(%p, NULL)", h);
    XRET(ok);
}

/* The shell's window: a desktop-type top-level (a desktop manager), else none. */
HANDLE GetShellWindow(void) {
    Window *v = NULL, s = 0;
    int n = xw_lock() ? toplevels(&v, -1) : 0;
    for (int i = 0; i < n && !s; i++) {
        unsigned long k;
        long *t = xw_prop(xw_frame(v[i]), "_NET_WM_WINDOW_TYPE", &k);
        if (k && (Atom)t[0] == xw_atom("_NET_WM_WINDOW_TYPE_DESKTOP")) s = v[i];
        if (t) XFree(t);
    }
    free(v);
    XRET((HANDLE)s);
}

/* Popup menus are opaque handles: no menu can be shown here, so TrackPopupMenuEx records the request and
 * nothing is chosen (0, as when the user dismisses the menu). */
#define MENU_MAGIC 0x57334D4Eu
#define ERROR_INVALID_MENU_HANDLE 1401
HANDLE CreatePopupMenu(void) {
    uint32_t *m = malloc(sizeof *m);
    if (!m) return W32_ERR(ERROR_NOT_ENOUGH_MEMORY), NULL;
    *m = MENU_MAGIC;
    return W32_OK(), m;
}
BOOL DestroyMenu(HANDLE h) {
    uint32_t *m = h;
    if (!m || *m != MENU_MAGIC) return W32_ERR(ERROR_INVALID_MENU_HANDLE), FALSE;
    *m = 0;
    free(m);
    return W32_OK(), TRUE;
}
int TrackPopupMenuEx(HANDLE h, UINT fl, int x, int y, HANDLE hwnd, void *tpm) {
    uint32_t *m = h;
    if (!m || *m != MENU_MAGIC) return W32_ERR(ERROR_INVALID_MENU_HANDLE), 0;
    w32log("user32 TrackPopupMenuEx(%p, 0x%X, %d, %d, %p): no menu shown, nothing chosen", h, fl, x, y, hwnd);
    return W32_OK(), fl & 0x100 ? 0 : TRUE;   /* TPM_RETURNCMD: the chosen command */
}

/* Hooks are recorded and handed a handle; no event ever calls them. */
static uintptr_t hooks[32];
HANDLE SetWindowsHookExW(int id, void *proc, HANDLE mod, DWORD tid) {
    static uintptr_t next = 0x10000;
    int i;
    pthread_mutex_lock(&imu);
    for (i = 0; i < 32 && hooks[i]; i++);
    uintptr_t h = i < 32 ? (hooks[i] = next += 4) : 0;
    pthread_mutex_unlock(&imu);
    w32log("user32 SetWindowsHookEx(%d, thread %u) -> %p", id, tid, (void *)h);
    return h ? (W32_OK(), (HANDLE)h) : (W32_ERR(ERROR_NOT_ENOUGH_MEMORY), NULL);
}
BOOL UnhookWindowsHookEx(HANDLE h) {
    int i;
    pthread_mutex_lock(&imu);
    for (i = 0; i < 32 && hooks[i] != (uintptr_t)h; i++);
    if (h && i < 32) hooks[i] = 0;
    pthread_mutex_unlock(&imu);
    w32log("user32 UnhookWindowsHookEx(%p)", h);
    return h && i < 32 ? (W32_OK(), TRUE) : (W32_ERR(ERROR_INVALID_HOOK_HANDLE), FALSE);
}
intptr_t CallNextHookEx(HANDLE h, int code, uintptr_t wp, intptr_t lp) { return 0; }
