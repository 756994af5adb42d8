/* Stands in for the Windows DLL psapi.dll under Mono (libw32stub.so): GetPerformanceInfo from /proc of this machine. */
#include "w32stub.h"
#include <dirent.h>

typedef struct {
    DWORD cb;
    SIZE_T CommitTotal, CommitLimit, CommitPeak, PhysicalTotal, PhysicalAvailable, SystemCache, KernelTotal, KernelPaged,
        KernelNonpaged, PageSize;
    DWORD HandleCount, ProcessCount, ThreadCount;
} PERFORMANCE_INFORMATION;

BOOL GetPerformanceInfo(PERFORMANCE_INFORMATION *p, DWORD cb) {
    static SIZE_T peak;
    char mi[8192], buf[256];
    if (cb < sizeof *p) return W32_ERR(ERROR_BAD_LENGTH), FALSE;
    if (w32_readfile("/proc/meminfo", mi, sizeof mi) <= 0) return W32_ERR(ERROR_ACCESS_DENIED), FALSE;
    SIZE_T pg = sysconf(_SC_PAGESIZE);
#define PAGES(key) ((SIZE_T)w32_keyval(mi, key) * 1024 / pg)
    memset(p, 0, sizeof *p);
    p->cb = sizeof *p;
    p->CommitTotal = PAGES("Committed_AS");
    p->CommitLimit = PAGES("MemTotal") + PAGES("SwapTotal");
    if (p->CommitTotal > peak) peak = p->CommitTotal;
    p->CommitPeak = peak;
    p->PhysicalTotal = PAGES("MemTotal");
    p->PhysicalAvailable = PAGES("MemAvailable");
    p->SystemCache = PAGES("Cached") + PAGES("Buffers");
    p->KernelPaged = PAGES("SReclaimable");
    p->KernelNonpaged = PAGES("SUnreclaim") + PAGES("KernelStack") + PAGES("PageTables");
    p->KernelTotal = p->KernelPaged + p->KernelNonpaged;
    p->PageSize = pg;
    if (w32_readfile("/proc/sys/fs/file-nr", buf, sizeof buf) > 0) p->HandleCount = strtoul(buf, NULL, 10);
    /* /proc/loadavg: "... running/total-threads lastpid" */
    char *s = w32_readfile("/proc/loadavg", buf, sizeof buf) > 0 ? strchr(buf, '/') : NULL;
    if (s) p->ThreadCount = strtoul(s + 1, NULL, 10);
    DIR *d = opendir("/proc");
    struct dirent *de;
    while (d && (de = readdir(d))) p->ProcessCount += atoi(de->d_name) > 0;
    if (d) closedir(d);
    return W32_OK(), TRUE;
}
