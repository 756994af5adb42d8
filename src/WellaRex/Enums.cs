using System;

namespace WellaRex
{
    [Flags] internal enum EChartSep { None = 0, Cpu = 1, Right = 2, All = Cpu | Right }
    internal enum EShowScale { No, Normal, BgTransp }
    // Manual..FitWithLevel follow ufWellaRex.saScale (+ ufWatch's extra item); Cpu..Net name the charts.
    internal enum EScale { Manual, FitMin, FitMax, FitMinMax, FitWithLevel, Cpu, Io, Disk, Net }
    // The low six bits (All) are the shown items, toggled with (EChartLa)63.
    [Flags] internal enum EChartLa
    {
        Title = 1, ScaleMax = 2, Max = 4, Min = 8, Average = 16, Latest = 32,
        Show = 64, Unit = 128, Id = 256, BgTransp = 512,
        All = Title | ScaleMax | Max | Min | Average | Latest,
        MaskValue = Max | Min | Average | Latest,
        MaskRelUnit = ScaleMax | MaskValue
    }
    // Order matters: the code compares states with < and >.
    internal enum EWatchState { None, Setting, Stop, Standby, WaitProcess, ExitShutdown, Waiting, Level, Exit }
    internal enum ECtMenu { DblClkActive, DblClkIgnore, Imediate, ActColHeader, SysPanel, Chart, Extend, Watch, Monitor, Manage, Ignore, LaTitle, AllWin, Settings }
    internal enum EBorder { None, Single, SingleShadow, Sizable, Title, Info }
    [Flags] internal enum EChart { None = 0, CPU = 1, Phys = 2, Commit = 4, IO = 8, Disk = 16, Net = 32, All = 63 }
    internal enum EScaleMode { Manual, SemiAuto, Auto, Individual }
    // Index into ufWellaRex.sMode / oRbModes.
    internal enum EMode { Standby, Hibernate, Logoff, Reboot, Shutdown, PowerOff, General }
    internal enum EWatch { Stop, System, Process, ProcessAll, ProcessGroup }
    // Value kept in GWL_USERDATA to recognise the program's windows.
    internal enum EUserData { dtm = 1, AboutC, Monitor1, Monitor2, MonitorProc, MonitorSys, WatchProc, WatchSys, ufBattResume, ufBattery, ufFourier, ufMode, ufSchedule, ufStatistics, ufSysState, ufWinList, ufPanel }
    internal enum EShowChartValue { None, Follow, FollowX, ChartEdge }
    internal enum ECopyTarget { None, Screen, Window, ActiveWindow }
    internal enum EDispItem { None = -1, Phys, Commit, Io, Disk, Net }
    internal enum EProcess { Normal, ExeName, Group }
    // Clipboard, then ufWellaRex.sImgExt order.
    internal enum ECaptureOut { Clipboard, FileJPEG, FileBMP, FilePNG, FileGIF, FileTIFF }
    internal enum ECapture { ClientOnly, WithBorder, WithShadow }
    internal enum EChartData { Minimum, Fixed, Screen }
    // Index into ufWellaRex.oaNumColumn.
    internal enum EWatchProc { WatchCpuTime = 3, WatchPageFault = 18, WatchHandles = 47 }
    internal enum WinVerifyTrustResult { Success = 0 }
    // Index into ufWellaRex.saaContentSys.
    internal enum EWatchSys
    {
        CpuUser, CpuKernel, Cpu, PhyMemory, Commit, IoReadOther, IoRead, IoWrite, IoOther, Io,
        DiskRead, DiskWrite, Disk, NetReceive, NetSend, Net, Process, Thread, Handle,
        IoReadOperationCount, IoWriteOperationCount, IoOtherOperationCount, AvailablePages, PeakCommitment,
        PageFaultCount, CopyOnWriteCount, TransitionCount, CacheTransitionCount, DemandZeroCount,
        PageReadCount, PageReadIoCount, CacheReadCount, CacheIoCount, DirtyPagesWriteCount, DirtyWriteIoCount,
        MappedPagesWriteCount, MappedWriteIoCount, PagedPoolPages, NonPagedPoolPages, PagedPoolAllocs,
        PagedPoolFrees, NonPagedPoolAllocs, NonPagedPoolFrees, FreeSystemPtes, AvailablePagedPoolPages,
        ResidentSystemCachePage, ResidentPagedPoolPage, ContextSwitches,
        IoReadOperationCountD, IoWriteOperationCountD, IoOtherOperationCountD, PageFaultCountD, CopyOnWriteCountD,
        TransitionCountD, CacheTransitionCountD, DemandZeroCountD, PageReadCountD, PageReadIoCountD,
        CacheReadCountD, CacheIoCountD, DirtyPagesWriteCountD, DirtyWriteIoCountD, MappedPagesWriteCountD,
        MappedWriteIoCountD, PagedPoolAllocsD, PagedPoolFreesD, NonPagedPoolAllocsD, NonPagedPoolFreesD, ContextSwitchesD
    }
}
