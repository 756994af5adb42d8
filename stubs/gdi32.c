/* Stands in for gdi32.dll under Mono: BitBlt copies real screen pixels (XGetImage of the root window) into a
 * libgdiplus Graphics, which is what Mono's Graphics.GetHdc() hands out; regions are opaque handles. */
#include "x11.h"

static int chan(unsigned long p, unsigned long m) {
    int s = m ? __builtin_ctzl(m) : 0;
    return m ? (int)(((p & m) >> s) * 255 / (m >> s)) : 0;
}
/* Draws the image, made opaque, at dx,dy into the GpGraphics g; its HDC is given back for the draw and taken
 * again after. */
static int draw(void *g, XImage *im, int dx, int dy) {
    int w = im->width, h = im->height, st;
    void *bmp = NULL, *dc;
    uint32_t *px = malloc((size_t)w * h * 4);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            unsigned long p = XGetPixel(im, x, y);
            px[y * w + x] = 0xFF000000u | chan(p, im->red_mask) << 16 | chan(p, im->green_mask) << 8 | chan(p, im->blue_mask);
        }
    st = GdipCreateBitmapFromScan0(w, h, w * 4, PixelFormat32bppARGB, px, &bmp);
    if (!st) {
        GdipReleaseDC(g, g);
        st = GdipDrawImageRectI(g, bmp, dx, dy, w, h);
        GdipGetDC(g, &dc);
        GdipDisposeImage(bmp);
    }
    free(px);
    return st ? xw_fail(ERROR_INVALID_HANDLE) : 1;
}
/* Source: a DC of GetDC (screen, or a window's client origin); only SRCCOPY (with CAPTUREBLT) exists here.
 * The part of the source off the screen is left as it is in the destination. */
BOOL BitBlt(HANDLE hdc, int x, int y, int cx, int cy, HANDLE src, int x1, int y1, DWORD rop) {
    XDC *s = src;
    BOOL ok = FALSE;
    if (!hdc || !s || s->magic != XDC_MAGIC || ((XDC *)hdc)->magic == XDC_MAGIC) return W32_ERR(ERROR_INVALID_HANDLE), FALSE;
    if ((rop & ~0x40000000u) != 0x00CC0020) return W32_ERR(ERROR_INVALID_PARAMETER), FALSE;
    if (xw_lock()) {
        Window root = DefaultRootWindow(D), ch;
        Screen *sc = DefaultScreenOfDisplay(D);
        int ox = 0, oy = 0;
        if (s->w != root && !XTranslateCoordinates(D, s->w, root, 0, 0, &ox, &oy, &ch)) ok = xw_fail(ERROR_INVALID_HANDLE);
        else {
            int sx = x1 + ox, sy = y1 + oy, l = sx > 0 ? sx : 0, t = sy > 0 ? sy : 0;
            int r = sx + cx < WidthOfScreen(sc) ? sx + cx : WidthOfScreen(sc), b = sy + cy < HeightOfScreen(sc) ? sy + cy : HeightOfScreen(sc);
            XImage *im = r > l && b > t ? XGetImage(D, root, l, t, r - l, b - t, AllPlanes, ZPixmap) : NULL;
            ok = im ? draw(hdc, im, x + l - sx, y + t - sy) : r <= l || b <= t || xw_fail(ERROR_INVALID_PARAMETER);
            if (im) XDestroyImage(im);
        }
    }
    XRET(ok);
}
HANDLE CreateRoundRectRgn(int x1, int y1, int x2, int y2, int w, int h) {
    XRGN *r = malloc(sizeof *r);
    if (!r) return W32_ERR(ERROR_NOT_ENOUGH_MEMORY), NULL;
    *r = (XRGN){ XRGN_MAGIC, x1, y1, x2, y2, w, h };
    return W32_OK(), r;
}
BOOL DeleteObject(HANDLE h) {
    XRGN *r = h;
    if (!r || r->magic != XRGN_MAGIC) return W32_ERR(ERROR_INVALID_HANDLE), FALSE;
    r->magic = 0;
    free(r);
    return W32_OK(), TRUE;
}
