/* X11 side of the Windows stand-in (user32.c, gdi32.c, dwmapi.c): an HWND is an X window id; Mono's
 * Control.Handle is its client window, whose parent (the "frame" here) carries geometry and properties. */
#ifndef X11_H
#define X11_H
#include "w32stub.h"
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>

typedef struct { int32_t l, t, r, b; } RECT;
typedef struct { int32_t x, y; } POINT;
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_INVALID_CURSOR_HANDLE 1402
#define ERROR_INVALID_HOOK_HANDLE 1404
#define ERROR_CANNOT_FIND_WND_CLASS 1407
#define ERROR_CLASS_ALREADY_EXISTS 1410
#define ERROR_INVALID_INDEX 1413
#define E_HANDLE ((HRESULT)0x80070006)

/* The stand-in's own connection. xw_lock() serialises its use and opens it (0: no display);
 * xw_ret() unlocks and sets errno to xw_err, the Win32 error of the call (0 = success). */
extern Display *D;
extern int xw_err;
int xw_lock(void);
void xw_unlock(void);
#define XRET(v) do { __typeof__(v) r_ = (v); xw_unlock(); return r_; } while (0)
int xw_fail(int e);                       /* sets xw_err, returns 0 */
int xw_sync(void);                        /* XSync; 0 and xw_err set if an X error came back */

Window xw_win(HANDLE h);                  /* valid X window of a handle, else 0 (error 1400) */
Window xw_frame(Window h);                /* parent when h is its only child (Mono client -> whole), else h */
Window xw_top(Window w);                  /* ancestor that is a child of the root */
Window xw_rep(Window top);                /* handle reported for a window: its only child, else itself */
int xw_rect(Window w, RECT *r);           /* screen rectangle (border included) */
int xw_iconic(Window f), xw_zoomed(Window f);
int xw_composited(void);
long *xw_prop(Window w, const char *atom, unsigned long *n);   /* format-32 items, XFree() them */
Atom xw_atom(const char *name);

/* Device contexts from GetDC: screen pixels come from the root window. */
#define XDC_MAGIC 0x57334443u
typedef struct { uint32_t magic; Window w; } XDC;

/* Regions from CreateRoundRectRgn (gdi32.c), an opaque handle that SetWindowRgn records. */
#define XRGN_MAGIC 0x5733524Eu
typedef struct { uint32_t magic; int x1, y1, x2, y2, w, h; } XRGN;

/* HMONITOR = X screen number + 1 (MonitorFromPoint); its dpi from the screen's pixels and millimetres. */
int xw_dpi(HANDLE hmon, int *x, int *y);

/* libgdiplus (Mono's System.Drawing): HICON and HBITMAP there are GpBitmap pointers. */
int GdipCreateBitmapFromScan0(int w, int h, int stride, int fmt, void *scan0, void **bmp);
int GdipBitmapSetPixel(void *bmp, int x, int y, uint32_t argb);
int GdipCloneImage(void *img, void **clone);
int GdipDisposeImage(void *img);
int GdipDrawImageRectI(void *g, void *img, int x, int y, int w, int h);
int GdipGetDC(void *g, void **hdc);
int GdipReleaseDC(void *g, void *hdc);
#define PixelFormat32bppARGB 0x0026200A

/* Registers a GpBitmap as an HICON (CopyIcon/GetIconInfo/DestroyIcon know it); returns the handle. */
HANDLE xw_icon(void *bmp, int xhot, int yhot, int fIcon);
/* Posts a message to a Mono window (user32.c); wts_notify sends WM_WTSSESSION_CHANGE to the windows registered
 * for session notifications (wtsapi32.c). */
BOOL xw_post(HANDLE h, UINT msg, uintptr_t wp, intptr_t lp);
void wts_notify(int event);
#endif
