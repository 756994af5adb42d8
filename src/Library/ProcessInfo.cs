/*
 * Reads process and processor statistics from the Windows native query APIs into managed objects.
 * Each query writes into a static unmanaged buffer that is allocated on first use, reused by later
 * calls, grown when the system reports a length mismatch, and released only by the public
 * FreeHGlobal. GetProcessInfos fills its buffer and hands it to ParseProcessInfo, which walks the
 * variable-length records into ProcessInformation objects. The processor queries sum per-processor
 * records into one total. GetCommandLineString reads another process's memory by following
 * pointers out of its PEB.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Win32Api;

namespace Library {
    internal class ProcessInfo {
        #region variables 

        #region for process info
        /// <summary>
        /// Unmanaged buffers kept between calls; zero means not yet allocated, and FreeHGlobal sets
        /// each back to zero so the next query allocates it again.
        /// </summary>
        static nint pProcInfo;
        static nint pProcIdInfo;
        static nint pProcIdInfoBuf;
        static nint pProcessorInfo;
        static nint pCycleTimeInfo;
        static nint pPerfInfo;

        /// <summary>
        /// Byte sizes of the buffers above, updated together with the pointer whenever a query
        /// grows its buffer.
        /// </summary>
        static int nProcInfo;
        static int nProcessorInfo;
        static int nCycleTimeInfo;
        #endregion

        #region for detail process info
        /// <summary>
        /// Shared scratch structures for GetCommandLineString, overwritten on every call.
        /// </summary>
        static W32.PROCESS_BASIC_INFORMATION pbi = new();
        static W32.UNICODE_STRING ucs = new();
        #endregion
        #endregion

        #region free global
        /// <summary>
        /// Releases every cached buffer. The next query then starts again from its initial size.
        /// </summary>
        internal static void FreeHGlobal() {
            FreeHGlobal(ref pProcInfo);
            FreeHGlobal(ref pProcIdInfo);
            FreeHGlobal(ref pProcIdInfoBuf);
            FreeHGlobal(ref pProcessorInfo);
            FreeHGlobal(ref pCycleTimeInfo);
            FreeHGlobal(ref pPerfInfo);
        }
        /// <summary>
        /// Zeroing the pointer after freeing makes a repeated call a no-op and marks the buffer for
        /// reallocation.
        /// </summary>
        private static void FreeHGlobal(ref nint p) {
            if (p != IntPtr.Zero) {
                Marshal.FreeHGlobal(p);
                p = IntPtr.Zero;
            }
        }
        #endregion

        #region multi-thread entry point for getting process info
        /// <summary>
        /// Only GetProcessInfosMt takes this lock; direct callers of GetProcessInfos and of the
        /// other queries share the static buffers without it.
        /// </summary>
        private static object GetProcessInfosMtLock = new object();
        internal static List<ProcessInformation> GetProcessInfosMt() {
            lock (GetProcessInfosMtLock) {
                return GetProcessInfos();
            }
        }
        #endregion

        #region for process info & import modules
        /// <summary>
        /// The first call allocates 128 KB (32 pages of 4 KB). The returned list is built fresh,
        /// but the raw buffer stays cached for the next call.
        /// </summary>
        internal static List<ProcessInformation> GetProcessInfos() {
            if (pProcInfo == IntPtr.Zero) {
                nProcInfo = 1024 * 128; // nProcInfo = n * 4KB
                pProcInfo = Marshal.AllocHGlobal(nProcInfo);
            }

            int retryCount = 0, needed;
            W32.NTSTATUS status;
            // The process list can grow between the size report and the next call, so a mismatch
            // is retried with a buffer of exactly the reported size until the call fits.
            while ((status = W32.NtQuerySystemInformation(
                W32.SYSINFCLS.SystemProcessInformation, pProcInfo, nProcInfo, out needed)
                    ) == W32.NTSTATUS.InfoLengthMismatch) {
                // After 100 mismatches in a row the method throws instead of looping forever.
                if (++retryCount > 100) {
                    throw new Exception(
                        string.Format("GetProcessInfos(): Retry > {0}. status {1}",
                        100, status));
                }
                // The old buffer is freed before the new one is allocated, so the field never
                // points at freed memory once the loop body ends.
                FreeHGlobal(ref pProcInfo);
                nProcInfo = needed;
                pProcInfo = Marshal.AllocHGlobal(needed);
            }
            // Any other negative NTSTATUS is an error; non-negative values, including
            // informational ones, are parsed.
            if (status < 0) {
                throw new Exception(
                    string.Format("GetProcessInfos(): status {0}", status));
            }

            return ParseProcessInfo(pProcInfo);
        }

        /// <summary>
        /// Each record starts with a SYSTEM_PROCESS_INFORMATION whose NextEntryOffset gives the
        /// distance to the next record, with zero on the last one. Because offsets are relative,
        /// offset accumulates them from the buffer start.
        /// </summary>
        private static List<ProcessInformation> ParseProcessInfo(nint data) {
            int size1 = Marshal.SizeOf(typeof(W32.SYSTEM_PROCESS_INFORMATION));
            var list = new List<ProcessInformation>();

            int offset = 0;
            while (true) {
                var p = data + offset;

                var spi = new W32.SYSTEM_PROCESS_INFORMATION();
                // spi is a class instance, so PtrToStructure fills the existing object in place.
                Marshal.PtrToStructure(p, spi);

                var l = new ProcessInformation();

                // Native ids are pointer-sized; they are narrowed to int for the managed record.
                int pid = ((IntPtr)spi.UniqueProcessId).ToInt32();
                l.NumberOfThreads = spi.NumberOfThreads;
                l.WorkingSetPrivateSize = spi.WorkingSetPrivateSize;
                l.HardFaultCount = spi.HardFaultCount;
                l.NumberOfThreadsHighWatermark = spi.NumberOfThreadsHighWatermark;
                l.CycleTime = spi.CycleTime;
                // A creation time of zero leaves CreateTime null rather than converting it to the
                // FILETIME epoch.
                long cTime = spi.CreateTime;
                if (cTime != 0) {
                    l.CreateTime = DateTime.FromFileTime(cTime);
                }
                l.UserTime = spi.UserTime;
                l.KernelTime = spi.KernelTime;
                l.ProcessName = ParseProcessName(pid, spi.ImageName);
                l.BasePriority = spi.BasePriority;
                l.UniqueProcessId = pid;
                l.InheritedFromUniqueProcessId = ((IntPtr)spi.InheritedFromUniqueProcessId).ToInt32();
                l.HandleCount = spi.HandleCount;
                l.SessionId = spi.SessionId;
                l.PeakVirtualSize = ((IntPtr)spi.PeakVirtualSize).ToInt64();
                l.VirtualSize = ((IntPtr)spi.VirtualSize).ToInt64();
                l.PageFaultCount = spi.PageFaultCount;
                l.PeakWorkingSetSize = ((IntPtr)spi.PeakWorkingSetSize).ToInt64();
                l.WorkingSetSize = ((IntPtr)spi.WorkingSetSize).ToInt64();
                l.QuotaPagedPoolUsage = ((IntPtr)spi.QuotaPagedPoolUsage).ToInt64();
                l.PagefileUsage = ((IntPtr)spi.PagefileUsage).ToInt64();
                l.PeakPagefileUsage = ((IntPtr)spi.PeakPagefileUsage).ToInt64();
                l.PrivatePageCount = ((IntPtr)spi.PrivatePageCount).ToInt64();
                l.ReadOperationCount = spi.ReadOperationCount;
                l.WriteOperationCount = spi.WriteOperationCount;
                l.OtherOperationCount = spi.OtherOperationCount;
                l.ReadTransferCount = spi.ReadTransferCount;
                l.WriteTransferCount = spi.WriteTransferCount;
                l.OtherTransferCount = spi.OtherTransferCount;

                // Marshal additional windows 10 process information
                nint next = (nint)p + Marshal.SizeOf(typeof(W32.SYSTEM_PROCESS_INFORMATION))
                    + Marshal.SizeOf(typeof(W32.SYSTEM_THREAD_INFORMATION)) * ((int)(spi.NumberOfThreads));

                // The extension sits after the process record and its per-thread records. For
                // example, with 3 threads it is read at p + size(SYSTEM_PROCESS_INFORMATION) + 3 *
                // size(SYSTEM_THREAD_INFORMATION).
                var ext = new SYSTEM_PROCESS_INFORMATION_EXTENSION_Part();
                Marshal.PtrToStructure(next, ext);
                l.DiskBytesRead = ext.DiskCounters.BytesRead;
                l.DiskBytesWritten = ext.DiskCounters.BytesWritten;
                l.DiskReadCount = ext.DiskCounters.ReadOperationCount;
                l.DiskWriteCount = ext.DiskCounters.WriteOperationCount;
                l.DiskFlushCount = ext.DiskCounters.FlushOperationCount;
                l.ContextSwitches = ext.ContextSwitches;

                list.Add(l);

                // The zero check comes after the Add so that the last record is still included in
                // the list.
                if (spi.NextEntryOffset == 0) {
                    break;
                }
                offset += spi.NextEntryOffset;
            }

            return list;
        }

        /// <summary>
        /// A null name buffer gets a fallback name: pid 8 maps to "System", pid 0 to "Idle", and
        /// any other pid to its decimal text. Otherwise Length is a byte count, so 20 bytes decode
        /// as 10 UTF-16 characters, and a zero length returns null.
        /// </summary>
        private static string? ParseProcessName(int pid, W32.UNICODE_STRING str) {
            string? s = null;
            if (str.Buffer == IntPtr.Zero) {
                s = pid switch {
                    8 => "System",
                    0 => "Idle",
                    _ => pid.ToString(),
                };
            } else {
                int len = str.Length / 2;
                if (len > 0) {
                    s = Marshal.PtrToStringUni(str.Buffer, len);
                }
            }
            return s;
        }

        /// <summary>
        /// Looks up the image path of a single pid. The caller's buffer pointer travels inside the
        /// request structure, so the system writes the name into pProcIdInfoBuf.
        /// </summary>
        internal static string? GetProcessFileName(int pid) {
            W32.SYSTEM_PROCESS_ID_INFORMATION spii = new();
            spii.ProcessId = new(pid);
            spii.ImageName.Length = 0;
            // 1024 bytes matches the allocation below and allows at most 512 UTF-16 characters.
            spii.ImageName.MaximumLength = 1024;
            if (pProcIdInfoBuf == IntPtr.Zero) {
                pProcIdInfoBuf = Marshal.AllocHGlobal(1024);
            }
            spii.ImageName.Buffer = pProcIdInfoBuf;

            int spiiSize = Marshal.SizeOf(typeof(W32.SYSTEM_PROCESS_ID_INFORMATION));
            if (pProcIdInfo == IntPtr.Zero) {
                pProcIdInfo = Marshal.AllocHGlobal(spiiSize);
            }
            // The request is copied to unmanaged memory because the query takes a raw pointer to
            // it.
            Marshal.StructureToPtr(spii, pProcIdInfo, false);
            // The status is not checked; a failed query is detected only through the Length read
            // back below.
            W32.NtQuerySystemInformation(
                    W32.SYSINFCLS.SystemProcessIdInformation, pProcIdInfo, spiiSize, out int _);

            // Reading the structure back picks up the Length the system wrote, in bytes. Halving
            // it gives characters, and a length of zero or less returns null.
            Marshal.PtrToStructure(pProcIdInfo, spii);
            int len = spii.ImageName.Length / 2;
            if (len <= 0) {
                return null;
            }
            return Marshal.PtrToStringUni(pProcIdInfoBuf, len);
        }

        /// <summary>
        /// Returns one structure whose times and interrupt count are sums over all logical
        /// processors.
        /// </summary>
        internal static W32.SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION GetSystemProcessorInfo() {
            int onepInfoSize
                = Marshal.SizeOf(typeof(W32.SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION));
            int logCount = 0;
            if (pProcessorInfo == IntPtr.Zero) {
                // The first guess allows one record per logical processor; the retry loop corrects
                // it if the system needs more.
                logCount = Environment.ProcessorCount;
                nProcessorInfo = onepInfoSize * logCount;
                pProcessorInfo = Marshal.AllocHGlobal(nProcessorInfo);
            }

            int retryCount = 0, needed;
            W32.NTSTATUS status;
            while ((status = W32.NtQuerySystemInformation(
                W32.SYSINFCLS.SystemProcessorPerformanceInformation,
                pProcessorInfo,
                nProcessorInfo,
                out needed)
                    ) == W32.NTSTATUS.InfoLengthMismatch) {
                // Same grow-and-retry pattern as GetProcessInfos, with a limit of 1000 attempts.
                if (++retryCount > 1000) {
                    throw new Exception(
                        string.Format("GetSystemProcessorInfo(): Retry > {0}. status {1}",
                            1000, status));
                }
                FreeHGlobal(ref pProcessorInfo);
                nProcessorInfo = needed;
                pProcessorInfo = Marshal.AllocHGlobal(needed);
            }
            if (status < 0) {
                throw new Exception(
                    string.Format("GetSystemProcessorInfo(): status {0}", status));
            }

            // The record count comes from the bytes actually returned, not from ProcessorCount.
            // For example, 8 processors return 8 * onepInfoSize bytes, which gives 8 records.
            logCount = needed / onepInfoSize;
            var spi = new W32.SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION();
            var spin = new W32.SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION();
            // spin is reused as the read target for each record, while spi starts at zero and
            // accumulates the sums.
            for (int n = 0; n < logCount; n++) {
                Marshal.PtrToStructure(pProcessorInfo + onepInfoSize * n, spin);
                spi.IdleTime += spin.IdleTime;
                spi.KernelTime += spin.KernelTime;
                spi.UserTime += spin.UserTime;
                spi.DpcTime += spin.DpcTime;
                spi.InterruptTime += spin.InterruptTime;
                spi.InterruptCount += spin.InterruptCount;
            }
            return spi;
        }
        /// <summary>
        /// Returns the total cycle time over all logical processors. Each processor contributes one
        /// 64-bit value.
        /// </summary>
        internal static long GetSystemProcessorCycleTimeInfo() {
            int onepInfoSize
                = Marshal.SizeOf(typeof(long));
            int logCount = 0;
            if (pCycleTimeInfo == IntPtr.Zero) {
                logCount = Environment.ProcessorCount;
                nCycleTimeInfo = onepInfoSize * logCount;
                pCycleTimeInfo = Marshal.AllocHGlobal(nCycleTimeInfo);
            }

            int retryCount = 0, needed;
            W32.NTSTATUS status = W32.NTSTATUS.Success;
            while ((status = W32.NtQuerySystemInformation(
                W32.SYSINFCLS.SystemProcessorCycleTimeInformation,
                pCycleTimeInfo,
                nCycleTimeInfo,
                out needed)
                    ) == W32.NTSTATUS.InfoLengthMismatch) {
                if (++retryCount > 1000) {
                    throw new Exception(
                        string.Format("GetSystemCycleTimeInfo(): Retry > {0}. status {1}",
                            1000, status));
                }
                FreeHGlobal(ref pCycleTimeInfo);
                nCycleTimeInfo = needed;
                pCycleTimeInfo = Marshal.AllocHGlobal(needed);
            }
            if (status < 0) {
                throw new Exception(
                    string.Format("GetSystemCycleTimeInfo(): status {0}", status));
            }

            // For example, 4 processors return 32 bytes, giving 4 values read at offsets 0, 8, 16
            // and 24.
            logCount = needed / onepInfoSize;
            long sum = 0;
            for (int n = 0; n < logCount; n++) {
                long cyclet
                    = Marshal.ReadInt64(pCycleTimeInfo, onepInfoSize * n);
                sum += cyclet;
            }
            return sum;
        }
        /// <summary>
        /// Fills a single system-wide performance structure into a buffer of exactly that
        /// structure's size.
        /// </summary>
        internal static W32.SYSTEM_PERFORMANCE_INFORMATION GetSystemPerformanceInfo() {
            int spiiSize = Marshal.SizeOf(typeof(W32.SYSTEM_PERFORMANCE_INFORMATION));
            if (pPerfInfo == IntPtr.Zero) {
                pPerfInfo = Marshal.AllocHGlobal(spiiSize);
            }
            // The status is ignored, so a failed query returns whatever the buffer already held,
            // or uninitialized memory on the first call.
            W32.NtQuerySystemInformation(
                W32.SYSINFCLS.SystemPerformanceInformation,
                pPerfInfo,
                spiiSize,
                out int _);

            var spi = new W32.SYSTEM_PERFORMANCE_INFORMATION();
            Marshal.PtrToStructure(pPerfInfo, spi);

            return spi;
        }
        #endregion

        #region for detail process info
        /// <summary>
        /// Follows three reads in the target process: PEB to parameter-block pointer, parameter
        /// block to a UNICODE_STRING, and that string's buffer to its bytes. hProc must allow the
        /// information query and memory reads; any failed step returns false with cmdLine null.
        /// </summary>
        internal static bool GetCommandLineString(nint hProc, out string? cmdLine) {
            cmdLine = null;

            uint pbiSize
                = (uint)Marshal.SizeOf(typeof(W32.PROCESS_BASIC_INFORMATION));
            uint returnLength;
            // A nonzero status returns false before pbi's PEB address is used.
            uint status = (uint)W32.NtQueryInformationProcess(
                hProc, W32.PROCESSINFOCLASS.ProcessBasicInformation, ref pbi,
                pbiSize, out returnLength);
            if (status != 0) { return false; }
            // Steps from the PEB base to the field holding the RTL_USER_PROCESS_PARAMETERS
            // pointer, whose offset differs between 64-bit and 32-bit layouts. Only this process's
            // bitness is tested, so the offset assumes the target process has the same bitness.
            var peb = (nint)pbi.PebBaseAddress
                + (Environment.Is64BitProcess
                    ? 0x18 + IntPtr.Size
                    : 0x04 + 2 * IntPtr.Size + IntPtr.Size);
            IntPtr addrOfRTLUSERPROCESSPARAMTERS = IntPtr.Zero;
            if (false == W32.ReadProcessMemory(hProc, peb,
                    ref addrOfRTLUSERPROCESSPARAMTERS, IntPtr.Size, out nint _)) {
                return false;
            }
            int ucsSize = Marshal.SizeOf(typeof(W32.UNICODE_STRING));
            // The UNICODE_STRING is read after 0x10 bytes, ten pointers and one preceding
            // UNICODE_STRING. That is 0x70 with 8-byte pointers and 16-byte strings, or 0x40 with
            // 4-byte pointers and 8-byte strings.
            var rtlUserProcPar = (nint)addrOfRTLUSERPROCESSPARAMTERS
                + 0x10 + 10 * IntPtr.Size + ucsSize;
            if (false == W32.ReadProcessMemory(hProc, rtlUserProcPar,
                    ref ucs, ucsSize, out nint _)) {
                return false;
            }
            // ucs.Length is a byte count, so the array holds exactly the UTF-16 text without a
            // terminator.
            byte[] cmdBuf = new byte[ucs.Length];
            if (false == W32.ReadProcessMemory(hProc, ucs.Buffer,
                    cmdBuf, ucs.Length, out nint _)) {
                return false;
            }
            cmdLine = Encoding.Unicode.GetString(cmdBuf);
            // A leading "\??\" prefix is dropped, so "\??\C:\x.exe" becomes "C:\x.exe".
            if (cmdLine.StartsWith("\\??\\")) {
                cmdLine = cmdLine.Substring(4);
            }
            return true;
        }
        #endregion

        #region classes
        /// <summary>
        /// Plain data record; one instance is created per process on each parse.
        /// </summary>
        internal class ProcessInformation {
            // from SYSTEM_PROCESSES
            internal uint NumberOfThreads;
            internal long WorkingSetPrivateSize;
            internal uint HardFaultCount;
            internal uint NumberOfThreadsHighWatermark;
            internal ulong CycleTime;
            internal DateTime? CreateTime;
            internal long UserTime;
            internal long KernelTime;
            internal string? ProcessName;
            internal int BasePriority;
            internal int UniqueProcessId;
            internal int InheritedFromUniqueProcessId;
            internal uint HandleCount;
            internal uint SessionId;
            internal long PeakVirtualSize;
            internal long VirtualSize;
            internal uint PageFaultCount;
            internal long PeakWorkingSetSize;
            internal long WorkingSetSize;
            internal long QuotaPagedPoolUsage;
            internal long PagefileUsage;
            internal long PeakPagefileUsage;
            internal long PrivatePageCount;
            internal long ReadOperationCount;
            internal long WriteOperationCount;
            internal long OtherOperationCount;
            internal long ReadTransferCount;
            internal long WriteTransferCount;
            internal long OtherTransferCount;
            // winnt.h part
            internal ulong DiskBytesRead;
            internal ulong DiskBytesWritten;
            internal ulong DiskReadCount;
            internal ulong DiskWriteCount;
            internal ulong DiskFlushCount;
            internal ulong ContextSwitches;

            // calculated part
            internal ulong CycleTimeDelta;
            internal long UserTimeDelta;
            internal long KernelTimeDelta;
            internal float CpuPercent;
            internal long ReadTransferCountDelta;
            internal long WriteTransferCountDelta;
            internal long OtherTransferCountDelta;

            internal ulong NetworkRxBytes;
            internal ulong NetworkTxBytes;
            internal ulong DiskBytesReadDelta;
            internal ulong DiskBytesWrittenDelta;
            internal ulong NetworkRxBytesDelta;
            internal ulong NetworkTxBytesDelta;
            internal ulong ContextSwitchesDelta;

            // TopProc の並べ替え値 (Delta は更新間隔あたり、呼び出し側が毎秒に換算)
            internal double PercentProcessorTime => CpuPercent;
            internal double WorkingSetPrivate => WorkingSetPrivateSize;
            internal double PageFileBytes => PagefileUsage;
            /// <summary>
            /// Sums all three transfer-count deltas, so read, write and other I/O all count.
            /// </summary>
            internal double IOBytesPerSec => ReadTransferCountDelta + WriteTransferCountDelta + OtherTransferCountDelta;
            /// <summary>
            /// Despite its name, this returns the sum of the disk read and write byte deltas.
            /// </summary>
            internal double PercentDiskTime => DiskBytesReadDelta + DiskBytesWrittenDelta;
            internal double BytesPerSec => NetworkRxBytesDelta + NetworkTxBytesDelta;
        }

        /// <summary>
        /// Sequential layout lets PtrToStructure map the fields in declared order from the address
        /// after the thread records. Only the disk counters and context-switch count are read from
        /// it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)] // undocumented
        internal class SYSTEM_PROCESS_INFORMATION_EXTENSION_Part {
            // winnt.h
            internal W32.PROCESS_DISK_COUNTERS DiskCounters;
            internal ulong ContextSwitches;
        }
        #endregion
    }
}
