/* Stands in for the Windows DLL powrprof.dll under Mono (libw32stub.so): power capabilities from /sys/power, and the
 * suspend/resume notification: SIGUSR1 to the process plays a suspend and a resume to the registered callbacks
 * (PBT_APMSUSPEND, PBT_APMRESUMEAUTOMATIC, PBT_APMRESUMESUSPEND, the order Windows sends them in). All is logged. */
#include "w32stub.h"
#include <glob.h>
#include <pthread.h>
#include <signal.h>

typedef struct {
    BOOLEAN PowerButtonPresent, SleepButtonPresent, LidPresent, SystemS1, SystemS2, SystemS3, SystemS4, SystemS5,
        HiberFilePresent, FullWake, VideoDimPresent, ApmPresent, UpsPresent, ThermalControl, ProcessorThrottle;
    BYTE ProcessorMinThrottle, ProcessorMaxThrottle;
    BOOLEAN FastSystemS4, Hiberboot, WakeAlarmPresent, AoAc, DiskSpinDown;
    BYTE HiberFileType;
    BOOLEAN AoAcConnectivitySupported;
    BYTE spare3[6];
    BOOLEAN SystemBatteriesPresent, BatteriesAreShortTerm;
    DWORD BatteryScale[6];
    int AcOnLineWake, SoftLidWake, RtcWake, MinDeviceWakeState, DefaultLowLatencyWake;
} SYSTEM_POWER_CAPABILITIES;
_Static_assert(sizeof(SYSTEM_POWER_CAPABILITIES) == 76, "layout");

/* S3 = "mem", S4 = "disk" in /sys/power/state; modern standby (AoAc) = suspend-to-idle as the default sleep. */
BOOLEAN GetPwrCapabilities(SYSTEM_POWER_CAPABILITIES *c) {
    char st[256] = "", ms[256] = "";
    glob_t g;
    memset(c, 0, sizeof *c);
    w32_readfile("/sys/power/state", st, sizeof st);
    w32_readfile("/sys/power/mem_sleep", ms, sizeof ms);
    c->SystemS1 = c->SystemS3 = strstr(st, "mem") != NULL;
    c->SystemS4 = c->HiberFilePresent = strstr(st, "disk") != NULL;
    c->SystemS5 = TRUE;
    c->AoAc = strstr(ms, "[s2idle]") != NULL;
    c->LidPresent = access("/proc/acpi/button/lid", F_OK) == 0;
    c->PowerButtonPresent = access("/proc/acpi/button/power", F_OK) == 0;
    if (glob("/sys/class/power_supply/*/type", 0, NULL, &g) == 0) {
        char t[32];
        for (size_t i = 0; i < g.gl_pathc; i++)
            if (w32_readfile(g.gl_pathv[i], t, sizeof t) > 0 && !strncmp(t, "Battery", 7)) c->SystemBatteriesPresent = TRUE;
        globfree(&g);
    }
    c->ProcessorMaxThrottle = 100;
    return W32_OK(), TRUE;
}

typedef ULONG (*NOTIFY_CB)(PVOID ctx, ULONG type, PVOID setting);
typedef struct { NOTIFY_CB Callback; PVOID Context; } DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS;
struct reg { NOTIFY_CB cb; PVOID ctx; struct reg *next; };
static struct reg *regs;
static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;
static int pipefd[2] = {-1, -1};

static void on_usr1(int sig) {
    int e = errno;
    if (write(pipefd[1], "s", 1) < 0) {}
    errno = e;
}

static void *notifier(void *arg) {
    static const ULONG types[] = {4, 18, 7};
    char c;
    while (read(pipefd[0], &c, 1) == 1)
        for (int t = 0; t < 3; t++) {
            pthread_mutex_lock(&mx);
            int n = 0;
            struct reg copy[64];
            for (struct reg *r = regs; r && n < 64; r = r->next) copy[n++] = *r;
            pthread_mutex_unlock(&mx);
            for (int i = 0; i < n; i++) {
                w32log("powrprof suspend/resume notification PBT %u to callback %p", types[t], (void *)copy[i].cb);
                copy[i].cb(copy[i].ctx, types[t], NULL);
            }
        }
    return NULL;
}

DWORD PowerRegisterSuspendResumeNotification(DWORD flags, HANDLE recipient, HANDLE *handle) {
    DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS *p = recipient;
    if (flags != 2 /* DEVICE_NOTIFY_CALLBACK */ || !p || !p->Callback || !handle) return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&mx);
    if (pipefd[0] < 0 && pipe(pipefd) == 0) {
        pthread_t th;
        struct sigaction sa = {0};
        sa.sa_handler = on_usr1;
        sa.sa_flags = SA_RESTART;
        sigaction(SIGUSR1, &sa, NULL);
        pthread_create(&th, NULL, notifier, NULL);
        pthread_detach(th);
    }
    struct reg *r = malloc(sizeof *r);
    *r = (struct reg){p->Callback, p->Context, regs};
    regs = r;
    pthread_mutex_unlock(&mx);
    *handle = r;
    w32log("powrprof PowerRegisterSuspendResumeNotification(callback %p) -> %p (kill -USR1 %d plays suspend/resume)", (void *)p->Callback,
           (void *)r, (int)getpid());
    return ERROR_SUCCESS;
}

DWORD PowerUnregisterSuspendResumeNotification(HANDLE handle) {
    pthread_mutex_lock(&mx);
    struct reg **pp = &regs;
    while (*pp && *pp != handle) pp = &(*pp)->next;
    struct reg *r = *pp;
    if (r) *pp = r->next;
    pthread_mutex_unlock(&mx);
    w32log("powrprof PowerUnregisterSuspendResumeNotification(%p) -> %s", handle, r ? "ok" : "invalid handle");
    free(r);
    return r ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
}
