/* Shared header of libw32stub.so, the stand-in for the Windows DLLs under Mono on Linux:
 * Win32 types, error codes, the last-error convention and the helpers the stand-in files share. */
#ifndef W32STUB_H
#define W32STUB_H
#ifndef _GNU_SOURCE
#define _GNU_SOURCE
#endif
#include <errno.h>
#include <stdint.h>
#include <stddef.h>
#include <string.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

typedef int32_t BOOL;
typedef uint8_t BYTE, BOOLEAN;
typedef uint16_t WORD, WCHAR, USHORT;
typedef uint32_t DWORD, ULONG, UINT;
typedef int32_t LONG, NTSTATUS, HRESULT;
typedef int64_t LONGLONG;
typedef uint64_t ULONGLONG;
typedef uintptr_t ULONG_PTR, SIZE_T;
typedef void *HANDLE, *PVOID;
typedef const WCHAR *LPCWSTR;
typedef WCHAR *LPWSTR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { USHORT Length, MaximumLength; WCHAR *Buffer; } UNICODE_STRING;

#ifndef TRUE
#define TRUE 1
#define FALSE 0
#endif
#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_BAD_LENGTH 24
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127
#define ERROR_ALREADY_EXISTS 183
#define ERROR_MORE_DATA 234
#define ERROR_PARTIAL_COPY 299
#define ERROR_INVALID_FLAGS 1004
#define ERROR_NO_ASSOCIATION 1155
#define ERROR_NOT_FOUND 1168
#define ERROR_CANCELLED 1223
#define ERROR_NOT_ALL_ASSIGNED 1300
#define ERROR_NO_SUCH_PRIVILEGE 1313
#define ERROR_NO_SYSTEM_RESOURCES 1450
#define ERROR_WMI_INSTANCE_NOT_FOUND 4201

#define STATUS_SUCCESS ((NTSTATUS)0)
#define STATUS_PENDING ((NTSTATUS)0x103)
#define STATUS_INVALID_HANDLE ((NTSTATUS)0xC0000008)
#define STATUS_INVALID_CID ((NTSTATUS)0xC000000B)
#define STATUS_INVALID_INFO_CLASS ((NTSTATUS)0xC0000003)
#define STATUS_INFO_LENGTH_MISMATCH ((NTSTATUS)0xC0000004)
#define STATUS_ACCESS_DENIED ((NTSTATUS)0xC0000022)
#define S_OK 0
#define S_FALSE 1
#define E_POINTER ((HRESULT)0x80004003)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define HRESULT_FROM_WIN32(e) ((HRESULT)((e) ? (0x80070000u | ((e) & 0xFFFF)) : 0))

/* Win32 last error: Mono copies errno into it after a SetLastError=true call. */
#define W32_ERR(e) (errno = (int)(e))
#define W32_OK() (errno = 0)

/* Appends one line (time, pid, text) to the file named by $W32STUB_LOG; no file, no log. */
void w32log(const char *fmt, ...) __attribute__((format(printf, 1, 2)));

/* UTF-8 <-> UTF-16 (with surrogate pairs). n = -1: NUL-terminated. Results are NUL-terminated when cap > 0;
 * the return value is the length written without the NUL. */
int w32_utf8_to_w16(const char *s, WCHAR *out, int cap);
int w32_w16_to_utf8(const WCHAR *s, int n, char *out, int cap);
int w32_w16len(const WCHAR *s);

/* Small file reader (NUL-terminated, returns length or -1) and "Key: value" lookup (meminfo/status style). */
int w32_readfile(const char *path, char *buf, int cap);
long long w32_keyval(const char *text, const char *key);

/* Linux time conversions: clock ticks to 100 ns, boot time and "now" as Windows FILETIME. */
ULONGLONG w32_ticks100ns(ULONGLONG ticks);
LONGLONG w32_boot_filetime(void);
LONGLONG w32_now_filetime(void);
/* Processor cycles per clock tick (cpu MHz of /proc/cpuinfo), so tick counts give cycle times. */
ULONGLONG w32_cycles_per_tick(void);

/* /proc/<pid>/stat (tid > 0: /proc/<pid>/task/<tid>/stat). */
struct w32stat {
    char comm[64], state;
    int ppid, session;
    ULONGLONG minflt, majflt, utime, stime, starttime, vsize;
    long long rss, priority, nice, nthreads, policy;
    int exit_code;
};
int w32_pstat(int pid, int tid, struct w32stat *st);

/* Process and token handles of the stand-in (kernel32 OpenProcess, advapi32 OpenProcessToken).
 * GetCurrentProcess' pseudo handle -1 is the current process. blk[] are memory blocks the stand-in
 * handed out for this process (PEB image, see ntdll.c) that ReadProcessMemory may read. */
enum { W32H_PROCESS = 1, W32H_TOKEN = 2 };
struct w32h {
    int type, pid;
    LONGLONG create, exit, kernel, user;
    void *blk[3];
    size_t blen[3];
};
HANDLE w32h_new(int type, int pid);
struct w32h *w32h_get(HANDLE h, int type);
/* Volume number (1-based line of /proc/mounts) of the longest mount point holding path; mnt gets that mount point. */
int w32_volume_of(const char *path, char *mnt, int cap);
/* Windows base priority of a process from its nice value and scheduling policy. */
int w32_base_priority(long long nice, long long policy);
#endif
