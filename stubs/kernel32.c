/* Stands in for the Windows DLL kernel32.dll under Mono (libw32stub.so): processes, times, power status,
 * string mapping and module loading, answered from this Linux machine; also the helpers shared by the stand-in. */
#include "w32stub.h"
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <glob.h>
#include <locale.h>
#include <pthread.h>
#include <signal.h>
#include <stdarg.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <sys/time.h>
#include <time.h>
#include <wctype.h>

/* ---- shared helpers ---- */
void w32log(const char *fmt, ...) {
    const char *path = getenv("W32STUB_LOG");
    if (!path || !*path) return;
    int e = errno;
    char line[1024];
    struct timeval tv;
    struct tm tm;
    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &tm);
    int n = snprintf(line, sizeof line, "%04d-%02d-%02d %02d:%02d:%02d.%03d pid %d ", tm.tm_year + 1900, tm.tm_mon + 1,
                     tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec, (int)(tv.tv_usec / 1000), (int)getpid());
    va_list ap;
    va_start(ap, fmt);
    n += vsnprintf(line + n, sizeof line - n - 1, fmt, ap);
    va_end(ap);
    if (n > (int)sizeof line - 2) n = sizeof line - 2;
    line[n++] = '\n';
    int fd = open(path, O_WRONLY | O_APPEND | O_CREAT | O_CLOEXEC, 0644);
    if (fd >= 0) {
        if (write(fd, line, n) < 0) {}
        close(fd);
    }
    errno = e;
}

int w32_utf8_to_w16(const char *s, WCHAR *out, int cap) {
    const unsigned char *p = (const unsigned char *)s;
    int n = 0;
    while (*p && n < cap - 1) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 > cap - 1) break;
            c -= 0x10000;
            out[n++] = 0xD800 | (c >> 10);
            out[n++] = 0xDC00 | (c & 0x3FF);
        } else out[n++] = (WCHAR)c;
    }
    if (cap > 0) out[n] = 0;
    return n;
}

int w32_w16_to_utf8(const WCHAR *s, int len, char *out, int cap) {
    int n = 0;
    for (int i = 0; (len < 0 ? s[i] != 0 : i < len); i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && (len < 0 || i + 1 < len) && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        char b[4];
        int k = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (k == 1) b[0] = c;
        else {
            for (int j = k - 1; j > 0; j--, c >>= 6) b[j] = 0x80 | (c & 0x3F);
            b[0] = (char)((0xF00 >> k) | c);
        }
        if (n + k > cap - 1) break;
        memcpy(out + n, b, k);
        n += k;
    }
    if (cap > 0) out[n] = 0;
    return n;
}

int w32_w16len(const WCHAR *s) {
    int n = 0;
    while (s && s[n]) n++;
    return n;
}

int w32_readfile(const char *path, char *buf, int cap) {
    int fd = open(path, O_RDONLY | O_CLOEXEC), n = 0, r;
    if (fd < 0) return -1;
    while (n < cap - 1 && (r = read(fd, buf + n, cap - 1 - n)) > 0) n += r;
    close(fd);
    buf[n] = 0;
    return n;
}

long long w32_keyval(const char *text, const char *key) {
    size_t kl = strlen(key);
    for (const char *p = text; p && *p; p = strchr(p, '\n'), p = p ? p + 1 : NULL)
        if (!strncmp(p, key, kl) && p[kl] == ':') return strtoll(p + kl + 1, NULL, 10);
    return 0;
}

ULONGLONG w32_ticks100ns(ULONGLONG ticks) { return ticks * 10000000ULL / (ULONGLONG)sysconf(_SC_CLK_TCK); }

#define FILETIME_UNIX_EPOCH 116444736000000000LL
LONGLONG w32_boot_filetime(void) {
    static LONGLONG boot;
    if (!boot) {
        char buf[8192];
        char *p = w32_readfile("/proc/stat", buf, sizeof buf) > 0 ? strstr(buf, "\nbtime ") : NULL;
        boot = p ? FILETIME_UNIX_EPOCH + strtoll(p + 7, NULL, 10) * 10000000LL : FILETIME_UNIX_EPOCH;
    }
    return boot;
}

LONGLONG w32_now_filetime(void) {
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return FILETIME_UNIX_EPOCH + ts.tv_sec * 10000000LL + ts.tv_nsec / 100;
}

ULONGLONG w32_cycles_per_tick(void) {
    static ULONGLONG cpt;
    if (!cpt) {
        char buf[16384];
        double mhz = 0;
        char *p = w32_readfile("/proc/cpuinfo", buf, sizeof buf) > 0 ? strstr(buf, "cpu MHz") : NULL;
        if (p && (p = strchr(p, ':'))) mhz = atof(p + 1);
        if (mhz <= 0 && w32_readfile("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq", buf, sizeof buf) > 0)
            mhz = atof(buf) / 1000;
        cpt = (ULONGLONG)(mhz * 1e6) / (ULONGLONG)sysconf(_SC_CLK_TCK);
    }
    return cpt;
}

int w32_pstat(int pid, int tid, struct w32stat *st) {
    char path[64], buf[1024];
    if (tid > 0) snprintf(path, sizeof path, "/proc/%d/task/%d/stat", pid, tid);
    else snprintf(path, sizeof path, "/proc/%d/stat", pid);
    if (w32_readfile(path, buf, sizeof buf) <= 0) return -1;
    char *l = strchr(buf, '('), *r = strrchr(buf, ')');
    if (!l || !r) return -1;
    memset(st, 0, sizeof *st);
    int cl = r - l - 1 < (int)sizeof st->comm - 1 ? r - l - 1 : (int)sizeof st->comm - 1;
    memcpy(st->comm, l + 1, cl);
    /* fields from 3 (state) on */
    char *f[60];
    int nf = 0;
    for (char *p = strtok(r + 2, " "); p && nf < 60; p = strtok(NULL, " ")) f[nf++] = p;
    if (nf < 22) return -1;
    st->state = f[0][0];
    st->ppid = atoi(f[1]);
    st->session = atoi(f[3]);
    st->minflt = strtoull(f[7], NULL, 10);
    st->majflt = strtoull(f[9], NULL, 10);
    st->utime = strtoull(f[11], NULL, 10);
    st->stime = strtoull(f[12], NULL, 10);
    st->priority = atoll(f[15]);
    st->nice = atoll(f[16]);
    st->nthreads = atoll(f[17]);
    st->starttime = strtoull(f[19], NULL, 10);
    st->vsize = strtoull(f[20], NULL, 10);
    st->rss = atoll(f[21]);
    st->policy = nf > 38 ? atoll(f[38]) : 0;
    st->exit_code = nf > 49 ? atoi(f[49]) : 0;
    return 0;
}

int w32_base_priority(long long nice, long long policy) {
    if (policy == 1 || policy == 2) return 24;
    return nice >= 15 ? 4 : nice > 0 ? 6 : nice == 0 ? 8 : nice > -10 ? 10 : 13;
}

/* ---- handles ---- */
#define W32H_MAX 4096
#define W32H_BASE 0x10000
static struct w32h htab[W32H_MAX], hself = {W32H_PROCESS, 0};
static pthread_mutex_t hmx = PTHREAD_MUTEX_INITIALIZER;

HANDLE w32h_new(int type, int pid) {
    pthread_mutex_lock(&hmx);
    for (int i = 0; i < W32H_MAX; i++)
        if (!htab[i].type) {
            memset(&htab[i], 0, sizeof htab[i]);
            htab[i].type = type;
            htab[i].pid = pid;
            pthread_mutex_unlock(&hmx);
            return (HANDLE)(uintptr_t)(W32H_BASE + 4 * i);
        }
    pthread_mutex_unlock(&hmx);
    return NULL;
}

struct w32h *w32h_get(HANDLE h, int type) {
    struct w32h *e = NULL;
    if (h == INVALID_HANDLE_VALUE) {
        hself.pid = getpid();
        e = &hself;
    } else {
        uintptr_t v = (uintptr_t)h;
        if (v >= W32H_BASE && v < W32H_BASE + 4 * W32H_MAX && !(v & 3)) e = &htab[(v - W32H_BASE) / 4];
    }
    return e && e->type && (!type || e->type == type) ? e : NULL;
}

BOOL CloseHandle(HANDLE h) {
    struct w32h *e = w32h_get(h, 0);
    if (!e) return W32_ERR(ERROR_INVALID_HANDLE), FALSE;
    if (e == &hself) return W32_OK(), TRUE;
    pthread_mutex_lock(&hmx);
    for (int i = 0; i < 3; i++) free(e->blk[i]);
    memset(e, 0, sizeof *e);
    pthread_mutex_unlock(&hmx);
    return W32_OK(), TRUE;
}

/* ---- processes ---- */
HANDLE GetCurrentProcess(void) { return INVALID_HANDLE_VALUE; }
DWORD GetCurrentProcessId(void) { return getpid(); }
DWORD GetCurrentThreadId(void) { return (DWORD)syscall(SYS_gettid); }
void SetLastError(DWORD e) { errno = (int)e; }

/* Refreshes the times of a process handle; a process that has gone keeps its last times and gets an exit time. */
static int proc_times(struct w32h *e, struct w32stat *st) {
    if (w32_pstat(e->pid, 0, st) == 0 && st->state != 'Z' && st->state != 'X') {
        e->create = w32_boot_filetime() + w32_ticks100ns(st->starttime);
        e->kernel = w32_ticks100ns(st->stime);
        e->user = w32_ticks100ns(st->utime);
        return 1;
    }
    if (!e->exit) e->exit = w32_now_filetime();
    return 0;
}

HANDLE OpenProcess(DWORD access, BOOL inherit, DWORD pid) {
    struct w32stat st;
    if (pid == 0 || w32_pstat(pid, 0, &st) != 0) return W32_ERR(ERROR_INVALID_PARAMETER), NULL;
    HANDLE h = w32h_new(W32H_PROCESS, pid);
    if (!h) return W32_ERR(ERROR_NOT_ENOUGH_MEMORY), NULL;
    proc_times(w32h_get(h, 0), &st);
    return W32_OK(), h;
}

BOOL GetExitCodeProcess(HANDLE h, DWORD *code) {
    struct w32h *e = w32h_get(h, W32H_PROCESS);
    struct w32stat st;
    if (!e) return W32_ERR(ERROR_INVALID_HANDLE), FALSE;
    if (proc_times(e, &st)) *code = STATUS_PENDING;
    else *code = w32_pstat(e->pid, 0, &st) == 0 ? (DWORD)st.exit_code >> 8 : 0;
    return W32_OK(), TRUE;
}

BOOL GetProcessTimes(HANDLE h, LONGLONG *create, LONGLONG *exit, LONGLONG *kernel, LONGLONG *user) {
    struct w32h *e = w32h_get(h, W32H_PROCESS);
    struct w32stat st;
    if (!e) return W32_ERR(ERROR_INVALID_HANDLE), FALSE;
    proc_times(e, &st);
    *create = e->create;
    *exit = e->exit;
    *kernel = e->kernel;
    *user = e->user;
    return W32_OK(), TRUE;
}

typedef struct { ULONGLONG ReadOps, WriteOps, OtherOps, ReadBytes, WriteBytes, OtherBytes; } IO_COUNTERS;
BOOL GetProcessIoCounters(HANDLE h, IO_COUNTERS *io) {
    struct w32h *e = w32h_get(h, W32H_PROCESS);
    char path[64], buf[1024];
    if (!e) return W32_ERR(ERROR_INVALID_HANDLE), FALSE;
    snprintf(path, sizeof path, "/proc/%d/io", e->pid);
    if (w32_readfile(path, buf, sizeof buf) <= 0) return W32_ERR(ERROR_ACCESS_DENIED), FALSE;
    memset(io, 0, sizeof *io);
    io->ReadOps = w32_keyval(buf, "syscr");
    io->WriteOps = w32_keyval(buf, "syscw");
    io->ReadBytes = w32_keyval(buf, "rchar");
    io->WriteBytes = w32_keyval(buf, "wchar");
    return W32_OK(), TRUE;
}

/* Only the memory the stand-in handed out for this process (NtQueryInformationProcess' PEB image) is readable. */
BOOL ReadProcessMemory(HANDLE h, const void *addr, void *buf, SIZE_T n, SIZE_T *read) {
    struct w32h *e = w32h_get(h, W32H_PROCESS);
    if (read) *read = 0;
    if (!e) return W32_ERR(ERROR_INVALID_HANDLE), FALSE;
    for (int i = 0; i < 3; i++) {
        const char *b = e->blk[i];
        if (b && (const char *)addr >= b && (const char *)addr + n <= b + e->blen[i]) {
            memcpy(buf, addr, n);
            if (read) *read = n;
            return W32_OK(), TRUE;
        }
    }
    return W32_ERR(ERROR_PARTIAL_COPY), FALSE;
}

/* ---- clocks ---- */
ULONGLONG GetTickCount64(void) {
    struct timespec ts;
    clock_gettime(CLOCK_BOOTTIME, &ts);
    return ts.tv_sec * 1000ULL + ts.tv_nsec / 1000000;
}

BOOL QueryUnbiasedInterruptTime(ULONGLONG *t) {
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *t = ts.tv_sec * 10000000ULL + ts.tv_nsec / 100;
    return W32_OK(), TRUE;
}

/* ---- power ---- */
#define ES_CONTINUOUS 0x80000000u
DWORD SetThreadExecutionState(DWORD flags) {
    static __thread DWORD state = ES_CONTINUOUS;
    if (flags & ~(ES_CONTINUOUS | 0x47u)) return 0;
    DWORD prev = state;
    state = (flags & ES_CONTINUOUS) ? flags : (state & ES_CONTINUOUS ? state : ES_CONTINUOUS);
    w32log("kernel32 SetThreadExecutionState(0x%08X) tid %ld -> previous 0x%08X", flags, (long)syscall(SYS_gettid), prev);
    return prev;
}

typedef struct { BYTE ACLineStatus, BatteryFlag, BatteryLifePercent, SystemStatusFlag; DWORD BatteryLifeTime, BatteryFullLifeTime; } SYSTEM_POWER_STATUS;
static long long sysval(const char *dir, const char *name) {
    char path[512], buf[64];
    snprintf(path, sizeof path, "%s/%s", dir, name);
    return w32_readfile(path, buf, sizeof buf) > 0 ? atoll(buf) : -1;
}
static int sysstr(const char *dir, const char *name, const char *want) {
    char path[512], buf[64];
    snprintf(path, sizeof path, "%s/%s", dir, name);
    return w32_readfile(path, buf, sizeof buf) > 0 && !strncasecmp(buf, want, strlen(want));
}

/* /sys/class/power_supply when a battery exists; else $W32STUB_BATTERY="percent,online|offline"; else no battery. */
BOOL GetSystemPowerStatus(SYSTEM_POWER_STATUS *s) {
    glob_t g;
    int percent = -1, ac = -1, charging = 0;
    long long life = -1, full = -1;
    if (glob("/sys/class/power_supply/*", 0, NULL, &g) == 0) {
        for (size_t i = 0; i < g.gl_pathc; i++) {
            const char *d = g.gl_pathv[i];
            if (sysstr(d, "type", "Mains")) ac = ac == 1 ? 1 : sysval(d, "online") == 1;
            else if (sysstr(d, "type", "Battery") && sysval(d, "present") != 0 && percent < 0) {
                percent = sysval(d, "capacity");
                charging = sysstr(d, "status", "Charging");
                if (ac < 0 && sysstr(d, "status", "Discharging")) ac = 0;
                long long en = sysval(d, "energy_now"), ef = sysval(d, "energy_full"), pw = sysval(d, "power_now");
                if (en < 0) en = sysval(d, "charge_now"), ef = sysval(d, "charge_full"), pw = sysval(d, "current_now");
                if (pw > 0 && sysstr(d, "status", "Discharging")) life = en * 3600 / pw, full = ef * 3600 / pw;
            }
        }
        globfree(&g);
    }
    const char *env = getenv("W32STUB_BATTERY");
    if (percent < 0 && env && *env) {
        percent = atoi(env);
        const char *c = strchr(env, ',');
        ac = c && !strncasecmp(c + 1, "online", 6);
        charging = ac && percent < 100;
    }
    memset(s, 0, sizeof *s);
    s->ACLineStatus = ac < 0 ? (percent < 0 ? 1 : 255) : ac;
    if (percent < 0) {
        s->BatteryFlag = 128;
        s->BatteryLifePercent = 255;
    } else {
        if (percent > 100) percent = 100;
        s->BatteryLifePercent = percent;
        s->BatteryFlag = (percent > 66 ? 1 : percent < 33 ? 2 : 0) | (percent < 5 ? 4 : 0) | (charging ? 8 : 0);
    }
    s->BatteryLifeTime = life < 0 ? 0xFFFFFFFF : (DWORD)life;
    s->BatteryFullLifeTime = full < 0 ? 0xFFFFFFFF : (DWORD)full;
    return W32_OK(), TRUE;
}

/* ---- strings, devices, modules ---- */
#define LCMAP_LOWERCASE 0x100
#define LCMAP_UPPERCASE 0x200
#define LCMAP_HALFWIDTH 0x400000
int LCMapStringW(DWORD locale, DWORD flags, const WCHAR *src, int cchSrc, WCHAR *dst, int cchDest) {
    static locale_t loc;
    if (!loc) loc = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0);
    if (!src || cchSrc == 0 || cchDest < 0 || (flags & ~(LCMAP_LOWERCASE | LCMAP_UPPERCASE | LCMAP_HALFWIDTH)) ||
        (flags & LCMAP_LOWERCASE && flags & LCMAP_UPPERCASE))
        return W32_ERR(flags & ~(LCMAP_LOWERCASE | LCMAP_UPPERCASE | LCMAP_HALFWIDTH) ? ERROR_INVALID_FLAGS : ERROR_INVALID_PARAMETER), 0;
    int n = cchSrc < 0 ? w32_w16len(src) + 1 : cchSrc;
    if (cchDest == 0) return W32_OK(), n;
    if (cchDest < n) return W32_ERR(ERROR_INSUFFICIENT_BUFFER), 0;
    for (int i = 0; i < n; i++) {
        WCHAR c = src[i];
        if (flags & LCMAP_HALFWIDTH) {
            if (c >= 0xFF01 && c <= 0xFF5E) c -= 0xFEE0;
            else if (c == 0x3000) c = ' ';
        }
        if (loc && c < 0xD800 && (flags & LCMAP_LOWERCASE)) c = (WCHAR)towlower_l(c, loc);
        if (loc && c < 0xD800 && (flags & LCMAP_UPPERCASE)) c = (WCHAR)towupper_l(c, loc);
        dst[i] = c;
    }
    return W32_OK(), n;
}

/* The mount points of /proc/mounts are the volumes: "\Device\HarddiskVolume<n>" for the n-th one.
 * A path maps to the volume of its longest mount-point prefix (ntdll's process image names use it). */
int w32_volume_of(const char *path, char *mnt, int cap) {
    char buf[65536], *save;
    int idx = 0, best = 0, bestlen = -1;
    if (w32_readfile("/proc/mounts", buf, sizeof buf) <= 0) return 0;
    for (char *l = strtok_r(buf, "\n", &save); l; l = strtok_r(NULL, "\n", &save)) {
        char dev[256], mp[512];
        idx++;
        if (sscanf(l, "%255s %511s", dev, mp) != 2) continue;
        int ml = strlen(mp);
        int match = path ? (!strncmp(path, mp, ml) && (ml == 1 || path[ml] == '/' || !path[ml])) : 0;
        if (match && ml > bestlen) {
            best = idx, bestlen = ml;
            if (mnt) snprintf(mnt, cap, "%s", mp);
        }
    }
    return best;
}

DWORD QueryDosDeviceW(LPCWSTR name, WCHAR *target, DWORD cap) {
    char dev[512], mnt[512];
    if (!name) return W32_ERR(ERROR_INVALID_PARAMETER), 0;
    w32_w16_to_utf8(name, -1, dev, sizeof dev);
    int len = strlen(dev);
    while (len > 1 && dev[len - 1] == '/') dev[--len] = 0;
    int v = w32_volume_of(dev, mnt, sizeof mnt);
    if (!v || strcmp(mnt, dev)) return W32_ERR(ERROR_FILE_NOT_FOUND), 0;
    snprintf(dev, sizeof dev, "\\Device\\HarddiskVolume%d", v);
    if (cap < strlen(dev) + 2) return W32_ERR(ERROR_INSUFFICIENT_BUFFER), 0;
    int n = w32_utf8_to_w16(dev, target, cap - 1);
    target[n + 1] = 0;
    return W32_OK(), n + 2;
}

/* Every Windows DLL the stand-in covers is this library; other names load as Linux libraries. */
static const char *const own_dlls[] = {"kernel32", "user32", "gdi32", "ntdll", "advapi32", "psapi", "powrprof", "shell32",
                                       "shlwapi", "shcore", "dwmapi", "wtsapi32", "wintrust", "ole32", NULL};
HANDLE LoadLibraryW(LPCWSTR name) {
    char n[1024], base[1024];
    Dl_info di;
    if (!name) return W32_ERR(ERROR_INVALID_PARAMETER), NULL;
    w32_w16_to_utf8(name, -1, n, sizeof n);
    const char *b = strrchr(n, '\\') ? strrchr(n, '\\') + 1 : n;
    snprintf(base, sizeof base, "%s", b);
    char *dot = strrchr(base, '.');
    if (dot && !strcasecmp(dot, ".dll")) *dot = 0;
    for (int i = 0; own_dlls[i]; i++)
        if (!strcasecmp(base, own_dlls[i]) && dladdr((void *)LoadLibraryW, &di)) {
            void *h = dlopen(di.dli_fname, RTLD_NOW);
            return h ? (W32_OK(), h) : (W32_ERR(ERROR_MOD_NOT_FOUND), NULL);
        }
    void *h = dlopen(n, RTLD_NOW);
    return h ? (W32_OK(), h) : (W32_ERR(ERROR_MOD_NOT_FOUND), NULL);
}

void *GetProcAddress(HANDLE module, const char *name) {
    void *p = module && name ? dlsym(module, name) : NULL;
    return p ? (W32_OK(), p) : (W32_ERR(ERROR_PROC_NOT_FOUND), NULL);
}
