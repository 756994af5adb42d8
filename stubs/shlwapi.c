/* Stands in for the Windows DLL shlwapi.dll under Mono (libw32stub.so): AssocQueryStringW finds the program
 * associated with a file type: $W32STUB_PDF_VIEWER for ".pdf", else the desktop default (xdg-mime). */
#include "w32stub.h"
#include <strings.h>

#define ASSOCSTR_EXECUTABLE 2
/* Exec= program of the xdg default application for the extension's MIME type, resolved in PATH. */
static int xdg_executable(const char *ext, char *out, int cap) {
    char buf[65536], mime[256] = "", cmd[512], desk[256] = "", path[1024], *save;
    if (w32_readfile("/etc/mime.types", buf, sizeof buf) > 0)
        for (char *l = strtok_r(buf, "\n", &save); l && !*mime; l = strtok_r(NULL, "\n", &save)) {
            char *s2, *t = strtok_r(l, " \t", &s2);
            for (char *e = strtok_r(NULL, " \t", &s2); t && *t != '#' && e; e = strtok_r(NULL, " \t", &s2))
                if (!strcasecmp(e, ext + 1)) snprintf(mime, sizeof mime, "%s", t);
        }
    if (!*mime) return 0;
    snprintf(cmd, sizeof cmd, "xdg-mime query default '%s' 2>/dev/null", mime);
    FILE *f = popen(cmd, "r");
    if (!f) return 0;
    if (!fgets(desk, sizeof desk, f)) *desk = 0;
    pclose(f);
    desk[strcspn(desk, "\r\n")] = 0;
    if (!*desk) return 0;
    const char *home = getenv("HOME"), *dirs[] = {"%s/.local/share/applications/%s", "/usr/local/share/applications/%s%s",
                                                  "/usr/share/applications/%s%s"};
    for (int i = 0; i < 3; i++) {
        snprintf(path, sizeof path, dirs[i], i ? "" : (home ? home : ""), desk);
        if (w32_readfile(path, buf, sizeof buf) <= 0) continue;
        char *x = strstr(buf, "\nExec=");
        if (!x) continue;
        x += 6;
        x[strcspn(x, " \t\r\n")] = 0;
        if (*x == '/') return snprintf(out, cap, "%s", x);
        char pathv[4096];
        snprintf(pathv, sizeof pathv, "%s", getenv("PATH") ? getenv("PATH") : "/usr/bin:/bin");
        for (char *d = strtok_r(pathv, ":", &save); d; d = strtok_r(NULL, ":", &save)) {
            snprintf(path, sizeof path, "%s/%s", d, x);
            if (!access(path, X_OK)) return snprintf(out, cap, "%s", path);
        }
    }
    return 0;
}

HRESULT AssocQueryStringW(DWORD flags, int str, LPCWSTR assoc, LPCWSTR extra, WCHAR *out, DWORD *cch) {
    char ext[256], exe[1024] = "";
    WCHAR w[1024];
    if (!assoc || !cch) return E_INVALIDARG;
    if (str != ASSOCSTR_EXECUTABLE) return HRESULT_FROM_WIN32(ERROR_NOT_SUPPORTED);
    w32_w16_to_utf8(assoc, -1, ext, sizeof ext);
    const char *pdf = getenv("W32STUB_PDF_VIEWER");
    if (!strcasecmp(ext, ".pdf") && pdf && *pdf) snprintf(exe, sizeof exe, "%s", pdf);
    else if (*ext == '.') xdg_executable(ext, exe, sizeof exe);
    if (!*exe) return HRESULT_FROM_WIN32(ERROR_NO_ASSOCIATION);
    DWORD n = w32_utf8_to_w16(exe, w, 1024) + 1;
    if (!out) return *cch = n, S_FALSE;
    if (*cch < n) return *cch = n, E_POINTER;
    memcpy(out, w, n * 2);
    *cch = n;
    return S_OK;
}
