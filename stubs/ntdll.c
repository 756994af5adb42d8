/* Stands in for the Windows DLL ntdll.dll under Mono (libw32stub.so): NtQuerySystemInformation and
 * NtQueryInformationProcess answered from /proc of this machine in the x64 Windows layouts; process suspend/resume. */
#include "w32stub.h"
#include <ctype.h>
#include <dirent.h>
#include <sched.h>
#include <signal.h>
#include <strings.h>

typedef struct {
    ULONG NextEntryOffset, NumberOfThreads;
    LONGLONG WorkingSetPrivateSize;
    ULONG HardFaultCount, NumberOfThreadsHighWatermark;
    ULONGLONG CycleTime;
    LONGLONG CreateTime, UserTime, KernelTime;
    UNICODE_STRING ImageName;
    LONG BasePriority;
    HANDLE UniqueProcessId, InheritedFromUniqueProcessId;
    ULONG HandleCount, SessionId;
    ULONG_PTR UniqueProcessKey;
    SIZE_T PeakVirtualSize, VirtualSize;
    ULONG PageFaultCount;
    SIZE_T PeakWorkingSetSize, WorkingSetSize, QuotaPeakPagedPoolUsage, QuotaPagedPoolUsage, QuotaPeakNonPagedPoolUsage,
        QuotaNonPagedPoolUsage, PagefileUsage, PeakPagefileUsage, PrivatePageCount;
    LONGLONG ReadOperationCount, WriteOperationCount, OtherOperationCount, ReadTransferCount, WriteTransferCount, OtherTransferCount;
} SYSTEM_PROCESS_INFORMATION;
typedef struct {
    LONGLONG KernelTime, UserTime, CreateTime;
    ULONG WaitTime;
    PVOID StartAddress;
    HANDLE UniqueProcess, UniqueThread;
    LONG Priority, BasePriority;
    ULONG ContextSwitches, ThreadState, WaitReason;
} SYSTEM_THREAD_INFORMATION;
/* SYSTEM_PROCESS_INFORMATION_EXTENSION (leading part): disk counters and context switches, after the threads. */
typedef struct { ULONGLONG BytesRead, BytesWritten, ReadOperationCount, WriteOperationCount, FlushOperationCount, ContextSwitches; } SPI_EXTENSION;
typedef struct { LONGLONG IdleTime, KernelTime, UserTime, DpcTime, InterruptTime; ULONG InterruptCount; } SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION;
typedef struct { HANDLE ProcessId; UNICODE_STRING ImageName; } SYSTEM_PROCESS_ID_INFORMATION;
typedef struct {
    LONGLONG IdleProcessTime, IoReadTransferCount, IoWriteTransferCount, IoOtherTransferCount;
    ULONG IoReadOperationCount, IoWriteOperationCount, IoOtherOperationCount, AvailablePages, CommittedPages, CommitLimit,
        PeakCommitment, PageFaultCount, CopyOnWriteCount, TransitionCount, CacheTransitionCount, DemandZeroCount, PageReadCount,
        PageReadIoCount, CacheReadCount, CacheIoCount, DirtyPagesWriteCount, DirtyWriteIoCount, MappedPagesWriteCount,
        MappedWriteIoCount, PagedPoolPages, NonPagedPoolPages, PagedPoolAllocs, PagedPoolFrees, NonPagedPoolAllocs,
        NonPagedPoolFrees, FreeSystemPtes, ResidentSystemCodePage, TotalSystemDriverPages, TotalSystemCodePages,
        NonPagedPoolLookasideHits, PagedPoolLookasideHits, AvailablePagedPoolPages, ResidentSystemCachePage,
        ResidentPagedPoolPage, ResidentSystemDriverPage, Cc[30], ContextSwitches, FirstLevelTbFills, SecondLevelTbFills, SystemCalls;
} SYSTEM_PERFORMANCE_INFORMATION;
typedef struct { NTSTATUS ExitStatus; PVOID PebBaseAddress; ULONG_PTR AffinityMask; LONG BasePriority; HANDLE UniqueProcessId, InheritedFromUniqueProcessId; } PROCESS_BASIC_INFORMATION;
_Static_assert(sizeof(SYSTEM_PROCESS_INFORMATION) == 256 && sizeof(SYSTEM_THREAD_INFORMATION) == 80 && sizeof(PROCESS_BASIC_INFORMATION) == 48, "x64 layout");

enum { SysPerformance = 2, SysProcess = 5, SysProcessorPerformance = 8, SysProcessId = 88, SysProcessorCycleTime = 108 };

/* Per-CPU tick counters of /proc/stat. */
struct cpu { ULONGLONG user, nice, sys, idle, iowait, irq, softirq; ULONG intr; };
static int read_cpus(struct cpu *c, int max) {
    char buf[65536], *save;
    int n = 0;
    if (w32_readfile("/proc/stat", buf, sizeof buf) <= 0) return 0;
    for (char *l = strtok_r(buf, "\n", &save); l && n < max; l = strtok_r(NULL, "\n", &save))
        if (!strncmp(l, "cpu", 3) && isdigit((unsigned char)l[3])) {
            memset(&c[n], 0, sizeof c[n]);
            sscanf(l + 3, "%*d %llu %llu %llu %llu %llu %llu %llu", (unsigned long long *)&c[n].user, (unsigned long long *)&c[n].nice,
                   (unsigned long long *)&c[n].sys, (unsigned long long *)&c[n].idle, (unsigned long long *)&c[n].iowait,
                   (unsigned long long *)&c[n].irq, (unsigned long long *)&c[n].softirq);
            n++;
        }
    /* interrupts per CPU: the columns of /proc/interrupts */
    char *ib = malloc(262144);
    if (ib && w32_readfile("/proc/interrupts", ib, 262144) > 0) {
        char *l = strchr(ib, '\n');
        while (l && *++l) {
            char *p = strchr(l, ':');
            char *e = strchr(l, '\n');
            if (p && (!e || p < e)) {
                p++;
                for (int i = 0; i < n; i++) {
                    char *q;
                    unsigned long v = strtoul(p, &q, 10);
                    if (q == p || (e && q > e)) break;
                    c[i].intr += v;
                    p = q;
                }
            }
            l = e;
        }
    }
    free(ib);
    return n;
}

/* Image name as Mono's Process.ProcessName gives it (exe file name, else argv[0], else comm; a mono process
 * shows its assembly), and the exe path. */
static void image_name(int pid, const char *comm, char *name, int cap, char *exe, int ecap) {
    char path[64], cmd[4096];
    snprintf(path, sizeof path, "/proc/%d/exe", pid);
    int n = readlink(path, exe, ecap - 1);
    exe[n > 0 ? n : 0] = 0;
    snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
    int cl = w32_readfile(path, cmd, sizeof cmd);
    const char *base = n > 0 ? strrchr(exe, '/') + 1 : cl > 0 ? cmd : comm;
    snprintf(name, cap, "%.*s", cap - 1, base);
    if (n > 0 && !strncmp(base, "mono", 4))
        for (char *a = cmd + strlen(cmd) + 1; cl > 0 && a < cmd + cl; a += strlen(a) + 1) {
            size_t al = strlen(a);
            if (al > 4 && !strcasecmp(a + al - 4, ".exe")) {
                snprintf(name, cap, "%s", strrchr(a, '/') ? strrchr(a, '/') + 1 : a);
                break;
            }
        }
}

/* Growing output buffer; ImageName.Buffer holds an offset until the copy to the caller. */
struct out { char *p; size_t n, cap; };
static void *grow(struct out *o, size_t add) {
    add = (add + 7) & ~(size_t)7;
    if (o->n + add > o->cap) {
        o->cap = (o->n + add) * 2;
        o->p = realloc(o->p, o->cap);
    }
    void *r = o->p + o->n;
    memset(r, 0, add);
    o->n += add;
    return r;
}

static ULONG thread_state(char s, ULONG *reason) {
    *reason = s == 'T' || s == 't' ? 5 : s == 'D' ? 0 : 6;
    return s == 'R' ? 2 : s == 'Z' || s == 'X' ? 4 : 5;
}

static void add_process(struct out *o, int pid, struct w32stat *st) {
    char path[128], buf[4096], name[512], exe[1024];
    size_t at = o->n;
    grow(o, sizeof(SYSTEM_PROCESS_INFORMATION));
    LONGLONG boot = w32_boot_filetime();
    ULONGLONG cpt = w32_cycles_per_tick();
    /* threads */
    int nt = 0;
    ULONGLONG ctx = 0;
    snprintf(path, sizeof path, "/proc/%d/task", pid);
    DIR *d = opendir(path);
    struct dirent *de;
    while (d && (de = readdir(d))) {
        int tid = atoi(de->d_name);
        struct w32stat ts;
        if (tid <= 0 || w32_pstat(pid, tid, &ts)) continue;
        SYSTEM_THREAD_INFORMATION *t = grow(o, sizeof *t);
        t->KernelTime = w32_ticks100ns(ts.stime);
        t->UserTime = w32_ticks100ns(ts.utime);
        t->CreateTime = boot + w32_ticks100ns(ts.starttime);
        t->UniqueProcess = (HANDLE)(intptr_t)pid;
        t->UniqueThread = (HANDLE)(intptr_t)tid;
        t->Priority = t->BasePriority = w32_base_priority(ts.nice, ts.policy);
        t->ThreadState = thread_state(ts.state, &t->WaitReason);
        snprintf(path, sizeof path, "/proc/%d/task/%d/schedstat", pid, tid);
        unsigned long long run, wait, slices = 0;
        if (w32_readfile(path, buf, sizeof buf) > 0 && sscanf(buf, "%llu %llu %llu", &run, &wait, &slices) == 3)
            t->ContextSwitches = (ULONG)slices, ctx += slices;
        nt++;
    }
    if (d) closedir(d);
    SPI_EXTENSION *x = grow(o, sizeof *x);
    x->ContextSwitches = ctx;
    snprintf(path, sizeof path, "/proc/%d/io", pid);
    char io[1024];
    int hasio = w32_readfile(path, io, sizeof io) > 0;
    if (hasio) x->BytesRead = w32_keyval(io, "read_bytes"), x->BytesWritten = w32_keyval(io, "write_bytes");
    image_name(pid, st->comm, name, sizeof name, exe, sizeof exe);
    WCHAR *w = grow(o, (strlen(name) + 1) * 2);
    int wl = w32_utf8_to_w16(name, w, strlen(name) + 1);
    size_t woff = (char *)w - o->p;
    /* process record */
    SYSTEM_PROCESS_INFORMATION *s = (SYSTEM_PROCESS_INFORMATION *)(o->p + at);
    long pg = sysconf(_SC_PAGESIZE);
    snprintf(path, sizeof path, "/proc/%d/status", pid);
    w32_readfile(path, buf, sizeof buf);
    s->NumberOfThreads = nt;
    s->NumberOfThreadsHighWatermark = nt;
    s->WorkingSetPrivateSize = w32_keyval(buf, "RssAnon") * 1024;
    s->HardFaultCount = st->majflt;
    s->CycleTime = (st->utime + st->stime) * cpt;
    s->CreateTime = boot + w32_ticks100ns(st->starttime);
    s->UserTime = w32_ticks100ns(st->utime);
    s->KernelTime = w32_ticks100ns(st->stime);
    s->ImageName.Length = wl * 2;
    s->ImageName.MaximumLength = wl * 2 + 2;
    s->ImageName.Buffer = (WCHAR *)woff;
    s->BasePriority = w32_base_priority(st->nice, st->policy);
    s->UniqueProcessId = (HANDLE)(intptr_t)pid;
    s->InheritedFromUniqueProcessId = (HANDLE)(intptr_t)st->ppid;
    snprintf(path, sizeof path, "/proc/%d/fd", pid);
    if ((d = opendir(path))) {
        while ((de = readdir(d))) s->HandleCount += de->d_name[0] != '.';
        closedir(d);
    }
    snprintf(path, sizeof path, "/proc/%d/sessionid", pid);
    char sid[32];
    long long sv = w32_readfile(path, sid, sizeof sid) > 0 ? atoll(sid) : -1;
    s->SessionId = sv < 0 || sv == 4294967295LL ? 0 : (ULONG)sv;
    s->UniqueProcessKey = pid;
    s->PeakVirtualSize = w32_keyval(buf, "VmPeak") * 1024;
    s->VirtualSize = st->vsize;
    s->PageFaultCount = st->minflt + st->majflt;
    s->PeakWorkingSetSize = w32_keyval(buf, "VmHWM") * 1024;
    s->WorkingSetSize = st->rss * pg;
    s->PagefileUsage = s->PeakPagefileUsage = s->PrivatePageCount = (w32_keyval(buf, "RssAnon") + w32_keyval(buf, "VmSwap")) * 1024;
    if (hasio) {
        s->ReadOperationCount = w32_keyval(io, "syscr");
        s->WriteOperationCount = w32_keyval(io, "syscw");
        s->ReadTransferCount = w32_keyval(io, "rchar");
        s->WriteTransferCount = w32_keyval(io, "wchar");
    }
    s->NextEntryOffset = o->n - at;
}

/* The Idle process (pid 0): one thread per CPU holding its idle time. */
static void add_idle(struct out *o, struct cpu *c, int ncpu) {
    size_t at = o->n;
    grow(o, sizeof(SYSTEM_PROCESS_INFORMATION));
    ULONGLONG idle = 0;
    for (int i = 0; i < ncpu; i++) {
        SYSTEM_THREAD_INFORMATION *t = grow(o, sizeof *t);
        t->KernelTime = w32_ticks100ns(c[i].idle + c[i].iowait);
        t->CreateTime = w32_boot_filetime();
        t->ThreadState = 2;
        idle += c[i].idle + c[i].iowait;
    }
    grow(o, sizeof(SPI_EXTENSION));
    SYSTEM_PROCESS_INFORMATION *s = (SYSTEM_PROCESS_INFORMATION *)(o->p + at);
    s->NumberOfThreads = s->NumberOfThreadsHighWatermark = ncpu;
    s->KernelTime = w32_ticks100ns(idle);
    s->CycleTime = idle * w32_cycles_per_tick();
    s->NextEntryOffset = o->n - at;
}

static NTSTATUS process_list(void *buf, ULONG len, ULONG *ret) {
    struct out o = {0};
    struct cpu c[512];
    int ncpu = read_cpus(c, 512);
    size_t last = 0;
    add_idle(&o, c, ncpu);
    DIR *d = opendir("/proc");
    struct dirent *de;
    while (d && (de = readdir(d))) {
        int pid = atoi(de->d_name);
        struct w32stat st;
        if (pid <= 0 || w32_pstat(pid, 0, &st)) continue;
        last = o.n;
        add_process(&o, pid, &st);
    }
    if (d) closedir(d);
    ((SYSTEM_PROCESS_INFORMATION *)(o.p + last))->NextEntryOffset = 0;
    if (ret) *ret = o.n;
    if (len < o.n) {
        free(o.p);
        return STATUS_INFO_LENGTH_MISMATCH;
    }
    memcpy(buf, o.p, o.n);
    free(o.p);
    for (char *p = buf;; p += ((SYSTEM_PROCESS_INFORMATION *)p)->NextEntryOffset) {
        SYSTEM_PROCESS_INFORMATION *s = (SYSTEM_PROCESS_INFORMATION *)p;
        if (s->ImageName.Buffer) s->ImageName.Buffer = (WCHAR *)((char *)buf + (size_t)s->ImageName.Buffer);
        if (!s->NextEntryOffset) break;
    }
    return STATUS_SUCCESS;
}

/* NT path of a process image: "\Device\HarddiskVolume<n>\" + the path below that mount point. */
static int nt_image_path(int pid, char *out, int cap) {
    char exe[1024], path[64], mnt[512];
    snprintf(path, sizeof path, "/proc/%d/exe", pid);
    int n = readlink(path, exe, sizeof exe - 1);
    if (n <= 0) return 0;
    exe[n] = 0;
    int v = w32_volume_of(exe, mnt, sizeof mnt);
    const char *rel = exe + strlen(mnt);
    while (*rel == '/') rel++;
    return snprintf(out, cap, "\\Device\\HarddiskVolume%d\\%s", v, rel);
}

static ULONGLONG kb(const char *mi, const char *key) { return (ULONGLONG)w32_keyval(mi, key) * 1024 / sysconf(_SC_PAGESIZE); }

static void perf_info(SYSTEM_PERFORMANCE_INFORMATION *p) {
    static ULONG peak;
    char mi[8192], vm[16384], *ds = malloc(65536), *st = ds;
    struct cpu c[512];
    int ncpu = read_cpus(c, 512);
    memset(p, 0, sizeof *p);
    for (int i = 0; i < ncpu; i++) p->IdleProcessTime += w32_ticks100ns(c[i].idle + c[i].iowait);
    if (ds && w32_readfile("/proc/diskstats", ds, 65536) > 0) {
        char *save;
        for (char *l = strtok_r(ds, "\n", &save); l; l = strtok_r(NULL, "\n", &save)) {
            char name[64], sys[128];
            unsigned long long f[17] = {0};
            int k = sscanf(l, "%*u %*u %63s %llu %llu %llu %llu %llu %llu %llu %llu %llu %llu %llu %llu %llu %llu %llu %llu %llu", name,
                           &f[0], &f[1], &f[2], &f[3], &f[4], &f[5], &f[6], &f[7], &f[8], &f[9], &f[10], &f[11], &f[12],
                           &f[13], &f[14], &f[15], &f[16]);
            snprintf(sys, sizeof sys, "/sys/block/%s", name);
            if (k < 11 || access(sys, F_OK)) continue; /* whole disks only */
            p->IoReadOperationCount += f[0];
            p->IoReadTransferCount += f[2] * 512;
            p->IoWriteOperationCount += f[4];
            p->IoWriteTransferCount += f[6] * 512;
            p->IoOtherOperationCount += f[11] + f[15];
            p->IoOtherTransferCount += f[13] * 512;
        }
    }
    w32_readfile("/proc/meminfo", mi, sizeof mi);
    w32_readfile("/proc/vmstat", vm, sizeof vm);
    for (char *q = vm; (q = strchr(q, ' ')); q++) *q = ':'; /* "key value" -> "key:value" */
    p->AvailablePages = kb(mi, "MemAvailable");
    p->CommittedPages = kb(mi, "Committed_AS");
    p->CommitLimit = kb(mi, "MemTotal") + kb(mi, "SwapTotal");
    if (p->CommittedPages > peak) peak = p->CommittedPages;
    p->PeakCommitment = peak;
    p->PageFaultCount = w32_keyval(vm, "pgfault");
    p->PageReadCount = (ULONGLONG)w32_keyval(vm, "pgpgin") * 1024 / sysconf(_SC_PAGESIZE);
    p->PageReadIoCount = w32_keyval(vm, "pgmajfault");
    p->DirtyPagesWriteCount = (ULONGLONG)w32_keyval(vm, "pgpgout") * 1024 / sysconf(_SC_PAGESIZE);
    p->MappedPagesWriteCount = w32_keyval(vm, "pswpout");
    p->PagedPoolPages = kb(mi, "SReclaimable");
    p->NonPagedPoolPages = kb(mi, "SUnreclaim");
    p->ResidentSystemCachePage = kb(mi, "Cached");
    p->ResidentSystemCodePage = kb(mi, "KernelStack");
    char *x = st && w32_readfile("/proc/stat", st, 65536) > 0 ? strstr(st, "\nctxt ") : NULL;
    p->ContextSwitches = x ? strtoull(x + 6, NULL, 10) : 0;
    free(ds);
}

NTSTATUS NtQuerySystemInformation(int cls, void *buf, ULONG len, ULONG *ret) {
    struct cpu c[512];
    int n;
    switch (cls) {
    case SysProcess:
        return process_list(buf, len, ret);
    case SysProcessorPerformance:
    case SysProcessorCycleTime: {
        n = read_cpus(c, 512);
        ULONG one = cls == SysProcessorCycleTime ? sizeof(ULONGLONG) : sizeof(SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION);
        if (ret) *ret = n * one;
        if (len < n * one) return STATUS_INFO_LENGTH_MISMATCH;
        for (int i = 0; i < n; i++) {
            if (cls == SysProcessorCycleTime) {
                ((ULONGLONG *)buf)[i] = (c[i].irq + c[i].softirq) * w32_cycles_per_tick();
                continue;
            }
            SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION *p = (SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION *)buf + i;
            p->IdleTime = w32_ticks100ns(c[i].idle + c[i].iowait);
            p->KernelTime = w32_ticks100ns(c[i].sys + c[i].irq + c[i].softirq) + p->IdleTime;
            p->UserTime = w32_ticks100ns(c[i].user + c[i].nice);
            p->DpcTime = w32_ticks100ns(c[i].softirq);
            p->InterruptTime = w32_ticks100ns(c[i].irq);
            p->InterruptCount = c[i].intr;
        }
        return STATUS_SUCCESS;
    }
    case SysPerformance: {
        SYSTEM_PERFORMANCE_INFORMATION p;
        if (ret) *ret = sizeof p;
        if (len < sizeof p) return STATUS_INFO_LENGTH_MISMATCH;
        perf_info(&p);
        memcpy(buf, &p, sizeof p);
        return STATUS_SUCCESS;
    }
    case SysProcessId: {
        SYSTEM_PROCESS_ID_INFORMATION *s = buf;
        char path[2048], stp[64];
        if (len != sizeof *s) return STATUS_INFO_LENGTH_MISMATCH;
        snprintf(stp, sizeof stp, "/proc/%d", (int)(intptr_t)s->ProcessId);
        if ((intptr_t)s->ProcessId <= 0 || access(stp, F_OK)) return STATUS_INVALID_CID;
        WCHAR w[2048];
        int wl = nt_image_path((int)(intptr_t)s->ProcessId, path, sizeof path) > 0 ? w32_utf8_to_w16(path, w, 2048) : 0;
        if (ret) *ret = sizeof *s;
        if (s->ImageName.MaximumLength < wl * 2 + 2) {
            s->ImageName.MaximumLength = wl * 2 + 2;
            return STATUS_INFO_LENGTH_MISMATCH;
        }
        memcpy(s->ImageName.Buffer, w, wl * 2 + 2);
        s->ImageName.Length = wl * 2;
        return STATUS_SUCCESS;
    }
    }
    return STATUS_INVALID_INFO_CLASS;
}

/* Command line as Windows shows it: arguments joined by spaces, quoted where they hold a space. */
static int command_line(int pid, char *out, int cap) {
    char path[64], cmd[32768];
    snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
    int cl = w32_readfile(path, cmd, sizeof cmd), n = 0;
    for (char *a = cmd; cl > 0 && a < cmd + cl && n < cap - 1; a += strlen(a) + 1)
        n += snprintf(out + n, cap - n, strpbrk(a, " \t") || !*a ? "%s\"%s\"" : "%s%s", n ? " " : "", a);
    out[n < cap ? n : cap - 1] = 0;
    return n;
}

/* ProcessBasicInformation; PebBaseAddress points at a PEB image of the stand-in whose ProcessParameters
 * (+0x20) hold ImagePathName (+0x60) and CommandLine (+0x70) as on x64 Windows, readable with ReadProcessMemory. */
NTSTATUS NtQueryInformationProcess(HANDLE h, int cls, void *info, ULONG len, ULONG *ret) {
    struct w32h *e = w32h_get(h, W32H_PROCESS);
    struct w32stat st;
    if (!e) return STATUS_INVALID_HANDLE;
    if (cls != 0) return STATUS_INVALID_INFO_CLASS;
    if (len != sizeof(PROCESS_BASIC_INFORMATION)) return STATUS_INFO_LENGTH_MISMATCH;
    PROCESS_BASIC_INFORMATION *p = info;
    memset(p, 0, sizeof *p);
    if (w32_pstat(e->pid, 0, &st) == 0) {
        p->ExitStatus = st.state == 'Z' ? st.exit_code >> 8 : STATUS_PENDING;
        p->BasePriority = w32_base_priority(st.nice, st.policy);
        p->InheritedFromUniqueProcessId = (HANDLE)(intptr_t)st.ppid;
    }
    cpu_set_t cs;
    if (sched_getaffinity(e->pid, sizeof cs, &cs) == 0)
        for (int i = 0; i < 64; i++) p->AffinityMask |= CPU_ISSET(i, &cs) ? (ULONG_PTR)1 << i : 0;
    p->UniqueProcessId = (HANDLE)(intptr_t)e->pid;
    if (!e->blk[0]) {
        char img[2048], cmd[32768], path[64];
        snprintf(path, sizeof path, "/proc/%d/exe", e->pid);
        int il = readlink(path, img, sizeof img - 1);
        img[il > 0 ? il : 0] = 0;
        command_line(e->pid, cmd, sizeof cmd);
        size_t cap = (strlen(img) + strlen(cmd) + 2) * 2;
        WCHAR *s = malloc(cap);
        int wi = w32_utf8_to_w16(img, s, cap / 2);
        int wc = w32_utf8_to_w16(cmd, s + wi + 1, cap / 2 - wi - 1);
        char *peb = calloc(1, 0x30), *par = calloc(1, 0x80);
        UNICODE_STRING *ip = (UNICODE_STRING *)(par + 0x60), *cp = (UNICODE_STRING *)(par + 0x70);
        *ip = (UNICODE_STRING){wi * 2, wi * 2 + 2, s};
        *cp = (UNICODE_STRING){wc * 2, wc * 2 + 2, s + wi + 1};
        *(void **)(peb + 0x20) = par;
        e->blk[0] = peb, e->blen[0] = 0x30;
        e->blk[1] = par, e->blen[1] = 0x80;
        e->blk[2] = s, e->blen[2] = cap;
    }
    p->PebBaseAddress = e->blk[0];
    if (ret) *ret = sizeof *p;
    return STATUS_SUCCESS;
}

static NTSTATUS signal_process(HANDLE h, int sig, const char *what) {
    struct w32h *e = w32h_get(h, W32H_PROCESS);
    if (!e) return STATUS_INVALID_HANDLE;
    int r = kill(e->pid, sig);
    w32log("ntdll %s(pid %d) -> %s", what, e->pid, r ? strerror(errno) : "ok");
    return r ? (errno == EPERM ? STATUS_ACCESS_DENIED : STATUS_INVALID_CID) : STATUS_SUCCESS;
}
NTSTATUS NtSuspendProcess(HANDLE h) { return signal_process(h, SIGSTOP, "NtSuspendProcess"); }
NTSTATUS NtResumeProcess(HANDLE h) { return signal_process(h, SIGCONT, "NtResumeProcess"); }
