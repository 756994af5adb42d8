/* Stands in for the Windows DLL ole32.dll under Mono (libw32stub.so): CoCreateInstance of the Core Audio device
 * enumerator. This machine's default output endpoint is a C object whose IAudioEndpointVolume keeps the master
 * level and mute it is given and logs every change. */
#include "w32stub.h"
#include <pthread.h>

#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
static const GUID CLSID_MMDeviceEnumerator = {0xBCDE0395, 0xE52F, 0x467C, {0x8E, 0x3D, 0xC4, 0x57, 0x92, 0x91, 0x69, 0x2E}};
static const GUID IID_IUnknown = {0x00000000, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IMMDeviceEnumerator = {0xA95664D2, 0x9614, 0x4F35, {0xA7, 0x46, 0xDE, 0x8D, 0xB6, 0x36, 0x17, 0xE6}};
static const GUID IID_IMMDevice = {0xD666063F, 0x1587, 0x4E43, {0x81, 0xF1, 0xB9, 0x48, 0xE8, 0x07, 0x36, 0x3F}};
static const GUID IID_IAudioEndpointVolume = {0x5CDF2C82, 0x841E, 0x4546, {0x97, 0x22, 0x0C, 0xF7, 0x40, 0x78, 0x22, 0x9A}};

/* A COM object: vtable pointer first, then its interface id and reference count. */
typedef struct { void **vtbl; const GUID *iid; int refs; } OBJ;
static float level = 1.0f;
static BOOL mute;
static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;

static OBJ *make(void **vtbl, const GUID *iid) {
    OBJ *o = malloc(sizeof *o);
    *o = (OBJ){vtbl, iid, 1};
    return o;
}
static HRESULT QueryInterface(OBJ *o, const GUID *iid, void **out) {
    if (!out) return E_POINTER;
    if (memcmp(iid, &IID_IUnknown, sizeof *iid) && memcmp(iid, o->iid, sizeof *iid)) return *out = NULL, E_NOINTERFACE;
    __sync_add_and_fetch(&o->refs, 1);
    return *out = o, S_OK;
}
static ULONG AddRef(OBJ *o) { return __sync_add_and_fetch(&o->refs, 1); }
static ULONG Release(OBJ *o) {
    int r = __sync_sub_and_fetch(&o->refs, 1);
    if (!r) free(o);
    return r;
}
/* Slots of interfaces the program does not call keep the vtable layout. */
static HRESULT NotImpl(void) { return E_NOTIMPL; }

/* IAudioEndpointVolume */
static HRESULT SetMasterVolumeLevelScalar(OBJ *o, float v, const GUID *ctx) {
    if (v < 0 || v > 1) return E_INVALIDARG;
    pthread_mutex_lock(&mx);
    level = v;
    pthread_mutex_unlock(&mx);
    w32log("ole32 IAudioEndpointVolume::SetMasterVolumeLevelScalar(%.3f)", v);
    return S_OK;
}
static HRESULT GetMasterVolumeLevelScalar(OBJ *o, float *v) { return v ? (*v = level, S_OK) : E_POINTER; }
static HRESULT SetMute(OBJ *o, BOOL m, const GUID *ctx) {
    HRESULT r = mute == !!m ? S_FALSE : S_OK;
    mute = !!m;
    w32log("ole32 IAudioEndpointVolume::SetMute(%d)", mute);
    return r;
}
static HRESULT GetMute(OBJ *o, BOOL *m) { return m ? (*m = mute, S_OK) : E_POINTER; }
static void *volume_vtbl[] = {QueryInterface, AddRef, Release, NotImpl, NotImpl, NotImpl, NotImpl, SetMasterVolumeLevelScalar,
                              NotImpl, GetMasterVolumeLevelScalar, NotImpl, NotImpl, NotImpl, NotImpl, SetMute, GetMute};

/* IMMDevice::Activate */
static HRESULT Activate(OBJ *o, const GUID *iid, DWORD ctx, void *params, void **out) {
    if (!out) return E_POINTER;
    if (memcmp(iid, &IID_IAudioEndpointVolume, sizeof *iid)) return *out = NULL, E_NOINTERFACE;
    return *out = make(volume_vtbl, &IID_IAudioEndpointVolume), S_OK;
}
static void *device_vtbl[] = {QueryInterface, AddRef, Release, Activate};

/* IMMDeviceEnumerator::GetDefaultAudioEndpoint (eRender = 0 only: one output endpoint) */
static HRESULT GetDefaultAudioEndpoint(OBJ *o, int flow, int role, void **out) {
    if (!out) return E_POINTER;
    if (flow != 0 || role < 0 || role > 2) return *out = NULL, HRESULT_FROM_WIN32(ERROR_NOT_FOUND);
    return *out = make(device_vtbl, &IID_IMMDevice), S_OK;
}
static void *enumerator_vtbl[] = {QueryInterface, AddRef, Release, NotImpl, GetDefaultAudioEndpoint};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, DWORD ctx, const GUID *iid, void **out) {
    if (!out) return E_POINTER;
    *out = NULL;
    if (memcmp(clsid, &CLSID_MMDeviceEnumerator, sizeof *clsid)) return REGDB_E_CLASSNOTREG;
    if (memcmp(iid, &IID_IMMDeviceEnumerator, sizeof *iid) && memcmp(iid, &IID_IUnknown, sizeof *iid)) return E_NOINTERFACE;
    *out = make(enumerator_vtbl, &IID_IMMDeviceEnumerator);
    return S_OK;
}
