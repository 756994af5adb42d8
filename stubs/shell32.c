/* Stands in for the Windows DLL shell32.dll under Mono (libw32stub.so): icons of .ico files (ExtractIcon[Ex]) and the
 * stock icons from the desktop icon theme (/usr/share/icons). An HICON is a libgdiplus bitmap (user32.c's xw_icon). */
#include "x11.h"
#include <glob.h>
#include <strings.h>

int GdipCreateBitmapFromFile(const WCHAR *file, void **bmp);
int GdipGetImageGraphicsContext(void *img, void **g);
int GdipDeleteGraphics(void *g);
typedef struct { UINT version; void *debug; BOOL noThread, noCodecs; } GdiplusStartupInput;
int GdiplusStartup(ULONG_PTR *token, const GdiplusStartupInput *in, void *out);

/* An icon handle of size x size pixels drawn from an image file; NULL if the file is no image. */
static HANDLE icon_from_file(const char *path, int size) {
    WCHAR w[2048];
    void *src = NULL, *bmp = NULL, *g = NULL;
    static ULONG_PTR token; /* libgdiplus may not be started yet when no System.Drawing object was made */
    static const GdiplusStartupInput in = {1, NULL, FALSE, FALSE};
    if (!token) GdiplusStartup(&token, &in, NULL);
    w32_utf8_to_w16(path, w, 2048);
    if (GdipCreateBitmapFromFile(w, &src)) return NULL;
    if (!GdipCreateBitmapFromScan0(size, size, 0, PixelFormat32bppARGB, NULL, &bmp) && !GdipGetImageGraphicsContext(bmp, &g)) {
        GdipDrawImageRectI(g, src, 0, 0, size, size);
        GdipDeleteGraphics(g);
    }
    GdipDisposeImage(src);
    return bmp ? xw_icon(bmp, size / 2, size / 2, TRUE) : NULL;
}

/* ICO files hold one icon here (index 0); executables give none, as Linux programs carry no icon resources. */
static int is_ico(const char *path) {
    unsigned char h[4] = {0};
    FILE *f = fopen(path, "rb");
    if (!f) return -1;
    size_t n = fread(h, 1, 4, f);
    fclose(f);
    return n == 4 && !h[0] && !h[1] && h[2] == 1 && !h[3];
}

HANDLE ExtractIconW(HANDLE inst, LPCWSTR file, UINT index) {
    char path[2048];
    w32_w16_to_utf8(file, -1, path, sizeof path);
    int ico = is_ico(path);
    if (ico < 0) return W32_ERR(ERROR_FILE_NOT_FOUND), NULL;
    if (!ico) return W32_OK(), (HANDLE)1; /* not an icon source */
    if (index == 0xFFFFFFFF) return W32_OK(), (HANDLE)1;
    return W32_OK(), index ? NULL : icon_from_file(path, 32);
}

UINT ExtractIconExW(LPCWSTR file, int index, HANDLE *large, HANDLE *small, UINT n) {
    char path[2048];
    w32_w16_to_utf8(file, -1, path, sizeof path);
    int ico = is_ico(path);
    if (ico < 0) return W32_ERR(ERROR_FILE_NOT_FOUND), 0;
    if (index == -1 && !large && !small) return W32_OK(), ico > 0;
    if (ico <= 0 || index != 0 || n == 0) return W32_OK(), 0;
    if (large) large[0] = icon_from_file(path, 32);
    if (small) small[0] = icon_from_file(path, 16);
    return W32_OK(), 1;
}

typedef struct { DWORD cbSize; HANDLE hIcon; int iSysIconIndex, iIcon; WCHAR szPath[260]; } SHSTOCKICONINFO;
#define SHGSI_SMALLICON 0x1
#define SHGSI_ICON 0x100
/* Theme icon names of the stock icons the program asks for. */
static const struct { int id; const char *name; } stock[] = {
    {2, "application-x-executable"}, {23, "help-browser"}, {78, "dialog-warning"}, {79, "dialog-information"}, {80, "dialog-error"}};

HRESULT SHGetStockIconInfo(int siid, UINT flags, SHSTOCKICONINFO *s) {
    char pat[256], best[1024] = "";
    int want = flags & SHGSI_SMALLICON ? 16 : 32, bsz = 0;
    if (!s || s->cbSize != sizeof *s) return E_INVALIDARG;
    const char *name = NULL;
    for (size_t i = 0; i < sizeof stock / sizeof *stock; i++)
        if (stock[i].id == siid) name = stock[i].name;
    if (!name) return E_INVALIDARG;
    glob_t g;
    snprintf(pat, sizeof pat, "/usr/share/icons/*/*x*/*/%s.png", name);
    if (glob(pat, 0, NULL, &g) == 0) {
        for (size_t i = 0; i < g.gl_pathc; i++) {
            const char *d = strchr(g.gl_pathv[i] + sizeof "/usr/share/icons/" - 1, '/'); /* "<theme>/<N>x<N>/..." */
            int sz = d ? atoi(d + 1) : 0;
            if (!bsz || (sz >= want && (bsz < want || sz < bsz)) || (bsz < want && sz > bsz))
                bsz = sz, snprintf(best, sizeof best, "%s", g.gl_pathv[i]);
        }
        globfree(&g);
    }
    if (!*best) return HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND);
    s->hIcon = flags & SHGSI_ICON ? icon_from_file(best, want) : NULL;
    s->iSysIconIndex = s->iIcon = siid;
    w32_utf8_to_w16(best, s->szPath, 260);
    w32log("shell32 SHGetStockIconInfo(%d) -> %s", siid, best);
    return s->hIcon || !(flags & SHGSI_ICON) ? S_OK : (HRESULT)0x80004005;
}
