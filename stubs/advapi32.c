/* Stands in for the Windows DLL advapi32.dll under Mono (libw32stub.so): process tokens (uid 0 = elevated with every
 * privilege) and ETW real-time sessions of the kernel logger, whose TcpIp receive/send events come from the kernel's
 * per-socket TCP byte counters (NETLINK_SOCK_DIAG tcp_info bytes_received / bytes_acked) with the owning pid. */
#include "w32stub.h"
#include <dirent.h>
#include <linux/inet_diag.h>
#include <linux/netlink.h>
#include <linux/rtnetlink.h>
#include <linux/sock_diag.h>
#include <linux/tcp.h>
#include <netinet/in.h>
#include <pthread.h>
#include <strings.h>
#include <sys/socket.h>
#include <time.h>

/* ---- tokens ---- */
static int uid_of(int pid) {
    char path[64], buf[4096];
    snprintf(path, sizeof path, "/proc/%d/status", pid);
    char *u = w32_readfile(path, buf, sizeof buf) > 0 ? strstr(buf, "\nUid:") : NULL;
    int r, e = -1;
    return u && sscanf(u + 5, "%d %d", &r, &e) == 2 ? e : -1;
}

BOOL OpenProcessToken(HANDLE proc, DWORD access, HANDLE *tok) {
    struct w32h *p = w32h_get(proc, W32H_PROCESS);
    if (!p) return W32_ERR(ERROR_INVALID_HANDLE), FALSE;
    if (!(*tok = w32h_new(W32H_TOKEN, p->pid))) return W32_ERR(ERROR_NOT_ENOUGH_MEMORY), FALSE;
    return W32_OK(), TRUE;
}

#define TokenElevationType 18
#define TokenElevation 20
BOOL GetTokenInformation(HANDLE tok, int cls, void *buf, DWORD len, DWORD *ret) {
    struct w32h *t = w32h_get(tok, W32H_TOKEN);
    if (!t) return W32_ERR(ERROR_INVALID_HANDLE), FALSE;
    if (cls != TokenElevation && cls != TokenElevationType) return W32_ERR(ERROR_INVALID_PARAMETER), FALSE;
    if (ret) *ret = sizeof(DWORD);
    if (len < sizeof(DWORD) || !buf) return W32_ERR(ERROR_INSUFFICIENT_BUFFER), FALSE;
    int root = uid_of(t->pid) == 0;
    *(DWORD *)buf = cls == TokenElevation ? root : root ? 2 /* Full */ : 1 /* Default */;
    return W32_OK(), TRUE;
}

/* Privilege LUIDs as Windows numbers them (index = LUID). */
static const char *const privs[] = {"", "", "SeCreateTokenPrivilege", "SeAssignPrimaryTokenPrivilege", "SeLockMemoryPrivilege",
    "SeIncreaseQuotaPrivilege", "SeMachineAccountPrivilege", "SeTcbPrivilege", "SeSecurityPrivilege", "SeTakeOwnershipPrivilege",
    "SeLoadDriverPrivilege", "SeSystemProfilePrivilege", "SeSystemtimePrivilege", "SeProfileSingleProcessPrivilege",
    "SeIncreaseBasePriorityPrivilege", "SeCreatePagefilePrivilege", "SeCreatePermanentPrivilege", "SeBackupPrivilege",
    "SeRestorePrivilege", "SeShutdownPrivilege", "SeDebugPrivilege", "SeAuditPrivilege", "SeSystemEnvironmentPrivilege",
    "SeChangeNotifyPrivilege", "SeRemoteShutdownPrivilege", "SeUndockPrivilege", "SeSyncAgentPrivilege",
    "SeEnableDelegationPrivilege", "SeManageVolumePrivilege", "SeImpersonatePrivilege", "SeCreateGlobalPrivilege",
    "SeTrustedCredManAccessPrivilege", "SeRelabelPrivilege", "SeIncreaseWorkingSetPrivilege", "SeTimeZonePrivilege",
    "SeCreateSymbolicLinkPrivilege", "SeDelegateSessionUserImpersonatePrivilege", NULL};

BOOL LookupPrivilegeValueW(LPCWSTR sys, LPCWSTR name, LONGLONG *luid) {
    char n[128];
    if (!name) return W32_ERR(ERROR_INVALID_PARAMETER), FALSE;
    w32_w16_to_utf8(name, -1, n, sizeof n);
    for (int i = 2; privs[i]; i++)
        if (!strcasecmp(privs[i], n)) return *luid = i, W32_OK(), TRUE;
    return W32_ERR(ERROR_NO_SUCH_PRIVILEGE), FALSE;
}

/* A standard user holds shutdown, change-notify, undock, working-set and time-zone; uid 0 holds all. */
BOOL AdjustTokenPrivileges(HANDLE tok, BOOL disableAll, const void *state, DWORD len, void *prev, DWORD *retlen) {
    struct w32h *t = w32h_get(tok, W32H_TOKEN);
    if (!t) return W32_ERR(ERROR_INVALID_HANDLE), FALSE;
    if (disableAll) return W32_OK(), TRUE;
    if (!state) return W32_ERR(ERROR_INVALID_PARAMETER), FALSE;
    DWORD n = *(const DWORD *)state;
    int root = uid_of(t->pid) == 0, all = 1;
    for (DWORD i = 0; i < n; i++) {
        DWORD luid = *(const DWORD *)((const char *)state + 4 + 12 * i);
        all &= root || luid == 19 || luid == 23 || luid == 25 || luid == 33 || luid == 34;
        w32log("advapi32 AdjustTokenPrivileges(%s) pid %d -> %s", luid < sizeof privs / sizeof *privs - 1 ? privs[luid] : "?",
               t->pid, all ? "enabled" : "not held");
    }
    if (retlen) *retlen = 0;
    return W32_ERR(all ? 0 : ERROR_NOT_ALL_ASSIGNED), TRUE;
}

/* ---- ETW ---- */
typedef ULONGLONG TRACEHANDLE;
#define INVALID_PROCESSTRACE_HANDLE ((TRACEHANDLE)-1)
#define EVENT_TRACE_FLAG_NETWORK_TCPIP 0x10000
#define ETP_ENABLE_FLAGS 72 /* EVENT_TRACE_PROPERTIES.EnableFlags (x64) */
/* EVENT_TRACE_LOGFILEW (x64) offsets */
#define LF_LOGGERNAME 8
#define LF_HEADER 120
#define LF_CALLBACK 424
#define LF_CONTEXT 440

struct session { char name[256]; TRACEHANDLE h; DWORD flags; int running; };
struct consumer { TRACEHANDLE h; struct session *s; void (*cb)(void *); void *ctx; int closed, processing; };
static struct session sessions[16];
static struct consumer consumers[16];
static TRACEHANDLE next_handle = 0x1000;
static pthread_mutex_t emx = PTHREAD_MUTEX_INITIALIZER;

static struct session *find_session(TRACEHANDLE h, const char *name) {
    for (int i = 0; i < 16; i++)
        if (sessions[i].running && ((h && sessions[i].h == h) || (name && *name && !strcmp(sessions[i].name, name)))) return &sessions[i];
    return NULL;
}

ULONG StartTraceW(TRACEHANDLE *h, LPCWSTR name, void *props) {
    char n[256];
    w32_w16_to_utf8(name, -1, n, sizeof n);
    pthread_mutex_lock(&emx);
    ULONG r = ERROR_ALREADY_EXISTS;
    if (!find_session(0, n)) {
        r = ERROR_NO_SYSTEM_RESOURCES;
        for (int i = 0; i < 16; i++)
            if (!sessions[i].running) {
                sessions[i] = (struct session){"", next_handle++, *(DWORD *)((char *)props + ETP_ENABLE_FLAGS), 1};
                snprintf(sessions[i].name, sizeof sessions[i].name, "%s", n);
                *h = sessions[i].h;
                r = ERROR_SUCCESS;
                break;
            }
    }
    pthread_mutex_unlock(&emx);
    w32log("advapi32 StartTraceW(%s) -> %u", n, r);
    return r;
}

ULONG ControlTraceW(TRACEHANDLE h, LPCWSTR name, void *props, ULONG code) {
    char n[256] = "";
    if (name) w32_w16_to_utf8(name, -1, n, sizeof n);
    pthread_mutex_lock(&emx);
    struct session *s = find_session(h, n);
    if (s && code == 1 /* EVENT_TRACE_CONTROL_STOP */) s->running = 0;
    pthread_mutex_unlock(&emx);
    w32log("advapi32 ControlTraceW(%s, code %u) -> %s", s ? s->name : n, code, s ? "ok" : "not found");
    return s ? ERROR_SUCCESS : ERROR_WMI_INSTANCE_NOT_FOUND;
}

/* TraceSystemTraceEnableFlagsInfo (4) sets the kernel groups (the first ULONG holds the classic enable flags);
 * other classes (stack tracing, profile interval) are accepted as set. */
ULONG TraceSetInformation(TRACEHANDLE h, int cls, void *info, ULONG len) {
    pthread_mutex_lock(&emx);
    struct session *s = find_session(h, NULL);
    if (s && cls == 4 && len >= 4) s->flags = *(DWORD *)info;
    pthread_mutex_unlock(&emx);
    return s ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
}

TRACEHANDLE OpenTraceW(void *lf) {
    char n[256] = "";
    char *L = lf;
    LPCWSTR name = *(LPCWSTR *)(L + LF_LOGGERNAME);
    if (name) w32_w16_to_utf8(name, -1, n, sizeof n);
    TRACEHANDLE h = INVALID_PROCESSTRACE_HANDLE;
    pthread_mutex_lock(&emx);
    struct session *s = find_session(0, n);
    for (int i = 0; s && i < 16; i++)
        if (!consumers[i].h) {
            consumers[i] = (struct consumer){next_handle++, s, *(void (**)(void *))(L + LF_CALLBACK), *(void **)(L + LF_CONTEXT), 0, 0};
            h = consumers[i].h;
            break;
        }
    pthread_mutex_unlock(&emx);
    if (h == INVALID_PROCESSTRACE_HANDLE) return W32_ERR(s ? ERROR_NO_SYSTEM_RESOURCES : ERROR_WMI_INSTANCE_NOT_FOUND), h;
    /* TRACE_LOGFILE_HEADER */
    char *hd = L + LF_HEADER;
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *(ULONG *)(hd + 0) = 64 * 1024;
    *(ULONG *)(hd + 4) = 0x0A00;
    *(ULONG *)(hd + 12) = sysconf(_SC_NPROCESSORS_ONLN);
    *(ULONG *)(hd + 24) = 156250;
    *(ULONG *)(hd + 44) = sizeof(void *);
    *(ULONG *)(hd + 52) = w32_cycles_per_tick() * sysconf(_SC_CLK_TCK) / 1000000;
    *(LONGLONG *)(hd + 248) = w32_boot_filetime();
    *(LONGLONG *)(hd + 256) = 10000000;
    *(LONGLONG *)(hd + 264) = w32_now_filetime();
    w32log("advapi32 OpenTraceW(%s) -> 0x%llx", n, (unsigned long long)h);
    return W32_OK(), h;
}

ULONG CloseTrace(TRACEHANDLE h) {
    pthread_mutex_lock(&emx);
    ULONG r = ERROR_INVALID_HANDLE;
    for (int i = 0; i < 16; i++)
        if (consumers[i].h == h) {
            r = ERROR_SUCCESS;
            if (consumers[i].processing) consumers[i].closed = 1;
            else memset(&consumers[i], 0, sizeof consumers[i]);
        }
    pthread_mutex_unlock(&emx);
    return r;
}

/* One TCP connection as sock_diag reports it. */
struct conn { ULONGLONG cookie, rx, tx; uint32_t inode; int family, seen; uint8_t src[16], dst[16]; uint16_t sport, dport; };
struct conns { struct conn *c; int n, cap; };

static void dump_tcp(int fd, int family, struct conns *out) {
    struct { struct nlmsghdr nh; struct inet_diag_req_v2 r; } req = {0};
    req.nh.nlmsg_len = sizeof req;
    req.nh.nlmsg_type = SOCK_DIAG_BY_FAMILY;
    req.nh.nlmsg_flags = NLM_F_REQUEST | NLM_F_DUMP;
    req.r.sdiag_family = family;
    req.r.sdiag_protocol = IPPROTO_TCP;
    req.r.idiag_states = ~0u;
    req.r.idiag_ext = 1 << (INET_DIAG_INFO - 1);
    if (send(fd, &req, sizeof req, 0) < 0) return;
    static __thread char buf[65536];
    for (;;) {
        int len = recv(fd, buf, sizeof buf, 0);
        if (len <= 0) return;
        for (struct nlmsghdr *h = (struct nlmsghdr *)buf; NLMSG_OK(h, len); h = NLMSG_NEXT(h, len)) {
            if (h->nlmsg_type == NLMSG_DONE || h->nlmsg_type == NLMSG_ERROR) return;
            struct inet_diag_msg *m = NLMSG_DATA(h);
            int al = h->nlmsg_len - NLMSG_LENGTH(sizeof *m);
            for (struct rtattr *a = (struct rtattr *)(m + 1); RTA_OK(a, al); a = RTA_NEXT(a, al)) {
                struct tcp_info *ti = RTA_DATA(a);
                if (a->rta_type != INET_DIAG_INFO || RTA_PAYLOAD(a) < offsetof(struct tcp_info, tcpi_bytes_received) + 8) continue;
                if (out->n == out->cap) out->c = realloc(out->c, (out->cap = out->cap * 2 + 64) * sizeof *out->c);
                struct conn *c = &out->c[out->n++];
                memset(c, 0, sizeof *c);
                c->cookie = (ULONGLONG)m->id.idiag_cookie[1] << 32 | m->id.idiag_cookie[0];
                c->rx = ti->tcpi_bytes_received;
                c->tx = ti->tcpi_bytes_acked; /* counts the SYN and FIN too: bytes_sent (with retransmits) caps it */
                if (RTA_PAYLOAD(a) >= offsetof(struct tcp_info, tcpi_bytes_sent) + 8 && ti->tcpi_bytes_sent < c->tx) c->tx = ti->tcpi_bytes_sent;
                c->inode = m->idiag_inode;
                c->family = family;
                memcpy(c->src, m->id.idiag_src, 16);
                memcpy(c->dst, m->id.idiag_dst, 16);
                c->sport = m->id.idiag_sport;
                c->dport = m->id.idiag_dport;
            }
        }
    }
}

/* inode -> pid through /proc/<pid>/fd links "socket:[inode]". */
static int pid_of_inode(uint32_t inode) {
    char path[600], link[64], want[32];
    snprintf(want, sizeof want, "socket:[%u]", inode);
    DIR *d = opendir("/proc"), *f;
    struct dirent *de, *fe;
    int pid = -1;
    while (pid < 0 && d && (de = readdir(d))) {
        if (atoi(de->d_name) <= 0) continue;
        snprintf(path, sizeof path, "/proc/%s/fd", de->d_name);
        if (!(f = opendir(path))) continue;
        while ((fe = readdir(f))) {
            snprintf(path, sizeof path, "/proc/%s/fd/%s", de->d_name, fe->d_name);
            int n = readlink(path, link, sizeof link - 1);
            if (n > 0 && (link[n] = 0, !strcmp(link, want))) {
                pid = atoi(de->d_name);
                break;
            }
        }
        closedir(f);
    }
    if (d) closedir(d);
    return pid;
}

/* EVENT_RECORD (x64, 112 bytes) of a classic kernel TcpIp event. */
typedef struct {
    USHORT Size, HeaderType, Flags, EventProperty;
    ULONG ThreadId, ProcessId;
    LONGLONG TimeStamp;
    GUID ProviderId;
    USHORT Id;
    BYTE Version, Channel, Level, Opcode;
    USHORT Task;
    ULONGLONG Keyword;
    ULONGLONG ProcessorTime;
    GUID ActivityId;
    BYTE ProcessorNumber, Alignment;
    USHORT LoggerId, ExtendedDataCount, UserDataLength;
    PVOID ExtendedData, UserData, UserContext;
} EVENT_RECORD;
_Static_assert(sizeof(EVENT_RECORD) == 112, "x64 layout");
static const GUID TcpIpGuid = {0x9a280ac0, 0xc8e0, 0x11d1, {0x84, 0xe2, 0x00, 0xc0, 0x4f, 0xb9, 0x98, 0xa2}};

/* Recv (opcode 11) / Send (10), IPv6 +16: PID, size, daddr, saddr, dport, sport, then connid/seqnum (Recv)
 * or startime/endtime/seqnum/connid (Send), version 2 layouts. */
static void emit(struct consumer *k, struct conn *c, int pid, ULONG size, int send, ULONG seq) {
    uint8_t d[64] = {0};
    int al = c->family == AF_INET6 ? 16 : 4, o = 0;
    memcpy(d + o, &pid, 4), o += 4;
    memcpy(d + o, &size, 4), o += 4;
    /* a received segment goes from the remote to this socket: daddr = local (the socket's src), saddr = remote */
    memcpy(d + o, send ? c->dst : c->src, al), o += al;
    memcpy(d + o, send ? c->src : c->dst, al), o += al;
    memcpy(d + o, send ? &c->dport : &c->sport, 2), o += 2;
    memcpy(d + o, send ? &c->sport : &c->dport, 2), o += 2;
    if (send) o += 8, memcpy(d + o, &seq, 4), o += 4, memcpy(d + o, &c->cookie, 8), o += 8;
    else memcpy(d + o, &c->cookie, 8), o += 8, memcpy(d + o, &seq, 4), o += 4;
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    EVENT_RECORD r = {0};
    r.Size = sizeof r - 32;
    r.Flags = 0x0100 | 0x0020; /* CLASSIC_HEADER | 64_BIT_HEADER */
    r.ThreadId = (ULONG)-1;
    r.ProcessId = pid;
    r.TimeStamp = ts.tv_sec * 10000000LL + ts.tv_nsec / 100;
    r.ProviderId = TcpIpGuid;
    r.Version = 2;
    r.Opcode = (send ? 10 : 11) + (c->family == AF_INET6 ? 16 : 0);
    r.UserDataLength = o;
    r.UserData = d;
    r.UserContext = k->ctx;
    k->cb(&r);
}

/* Polls the TCP connections four times a second and delivers the bytes each one received and sent since the
 * previous poll; connections open when the session started count from then on. Returns when the consumer is
 * closed (ERROR_CANCELLED) or the session stopped. */
ULONG ProcessTrace(TRACEHANDLE *hs, ULONG count, void *start, void *end) {
    struct consumer *k = NULL;
    pthread_mutex_lock(&emx);
    for (int i = 0; hs && count && i < 16; i++)
        if (consumers[i].h && consumers[i].h == hs[0] && !consumers[i].processing) k = &consumers[i];
    if (k) k->processing = 1;
    pthread_mutex_unlock(&emx);
    if (!k) return ERROR_INVALID_HANDLE;
    w32log("advapi32 ProcessTrace(0x%llx) started", (unsigned long long)k->h);
    int fd = socket(AF_NETLINK, SOCK_RAW | SOCK_CLOEXEC, NETLINK_SOCK_DIAG);
    struct conns prev = {0}, cur = {0};
    struct { uint32_t inode; int pid; } *pids = NULL;
    int npids = 0;
    ULONG seq = 0, r = ERROR_SUCCESS;
    for (int first = 1;; first = 0) {
        pthread_mutex_lock(&emx);
        int closed = k->closed, running = k->s->running, tcp = k->s->flags & EVENT_TRACE_FLAG_NETWORK_TCPIP;
        pthread_mutex_unlock(&emx);
        if (closed || !running) {
            r = closed ? ERROR_CANCELLED : ERROR_SUCCESS;
            break;
        }
        cur.n = 0;
        if (fd >= 0 && tcp) dump_tcp(fd, AF_INET, &cur), dump_tcp(fd, AF_INET6, &cur);
        for (int i = 0; i < cur.n; i++) {
            struct conn *c = &cur.c[i], *p = NULL;
            for (int j = 0; j < prev.n && !p; j++)
                if (prev.c[j].cookie == c->cookie) p = &prev.c[j];
            if (first || (!p && !c->rx && !c->tx)) continue;
            ULONGLONG drx = c->rx - (p ? p->rx : 0), dtx = c->tx - (p ? p->tx : 0);
            if (!drx && !dtx) continue;
            int pid = -1;
            for (int j = 0; j < npids && pid < 0; j++)
                if (pids[j].inode == c->inode) pid = pids[j].pid;
            if (pid < 0) {
                pid = pid_of_inode(c->inode);
                pids = realloc(pids, ++npids * sizeof *pids);
                pids[npids - 1].inode = c->inode, pids[npids - 1].pid = pid;
            }
            if (drx) emit(k, c, pid, (ULONG)drx, 0, seq++);
            if (dtx) emit(k, c, pid, (ULONG)dtx, 1, seq++);
        }
        struct conns t = prev;
        prev = cur, cur = t;
        for (int w = 0; w < 5; w++) {
            pthread_mutex_lock(&emx);
            int stop = k->closed || !k->s->running;
            pthread_mutex_unlock(&emx);
            if (stop) break;
            usleep(50000);
        }
    }
    if (fd >= 0) close(fd);
    free(prev.c), free(cur.c), free(pids);
    pthread_mutex_lock(&emx);
    if (k->closed) memset(k, 0, sizeof *k);
    else k->processing = 0;
    pthread_mutex_unlock(&emx);
    w32log("advapi32 ProcessTrace ended -> %u", r);
    return r;
}
