/* Stands in for the Windows DLL wintrust.dll under Mono (libw32stub.so): files on Linux carry no Authenticode
 * signature, so WinVerifyTrust answers as Windows does for an unsigned file (TRUST_E_NOSIGNATURE). */
#include "w32stub.h"

#define TRUST_E_NOSIGNATURE ((LONG)0x800B0100)
#define TRUST_E_PROVIDER_UNKNOWN ((LONG)0x800B0001)
#define CRYPT_E_FILE_ERROR ((LONG)0x80092003)
typedef struct { DWORD cbStruct; LPCWSTR pcwszFilePath; HANDLE hFile; GUID *pgKnownSubject; } WINTRUST_FILE_INFO;
typedef struct {
    DWORD cbStruct;
    PVOID pPolicyCallbackData, pSIPClientData;
    DWORD dwUIChoice, fdwRevocationChecks, dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
    DWORD dwStateAction;
} WINTRUST_DATA;
static const GUID GENERIC_VERIFY_V2 = {0x00AAC56B, 0xCD44, 0x11d0, {0x8C, 0xC2, 0x00, 0xC0, 0x4F, 0xC2, 0x95, 0xEE}};

LONG WinVerifyTrust(HANDLE hwnd, const GUID *action, WINTRUST_DATA *d) {
    char path[2048] = "";
    if (!action || memcmp(action, &GENERIC_VERIFY_V2, sizeof *action)) return TRUST_E_PROVIDER_UNKNOWN;
    if (d->dwStateAction == 2) return 0; /* WTD_STATEACTION_CLOSE */
    if (d->dwUnionChoice != 1 || !d->pFile || !d->pFile->pcwszFilePath) return (LONG)0x80070057;
    w32_w16_to_utf8(d->pFile->pcwszFilePath, -1, path, sizeof path);
    LONG r = access(path, R_OK) ? CRYPT_E_FILE_ERROR : TRUST_E_NOSIGNATURE;
    w32log("wintrust WinVerifyTrust(%s) -> 0x%08X", path, (unsigned)r);
    return r;
}
