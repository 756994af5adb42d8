/*
 * The partial form class declares its state fields with defaults, and its constructor then builds
 * the runtime state in a fixed order. It records the boot time, configures image lists, strip
 * charts and the active-process grid columns, then reads the ini file, parses arguments and, if no
 * mode was given, shows a mode dialog. Field defaults act as fallbacks, since the ini read runs
 * after they are initialised. A rejected ini, bad arguments or a cancelled prompt sets bError and
 * makes the constructor return early. bIgnoreInterrrupt is cleared only as the constructor's last
 * step, and SetIndicatorTimeFormat tunes the indicator's clock format to the update interval.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WellaRex.Properties;
using Library;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Session;
using Win32Api;

namespace WellaRex
{
    internal partial class ufWellaRex : Form
    {
        #region 変数

        private CCompareDate oCompareDate = new();

        /// <summary>
        /// Maps each priority class to its Japanese display label; the six keys cover every value
        /// of ProcessPriorityClass, so a lookup by any process priority finds an entry.
        /// </summary>
        private Dictionary<ProcessPriorityClass, string> dcPriority = new()
        { {ProcessPriorityClass.RealTime,    "即時"},
          {ProcessPriorityClass.High,        "高"},
          {ProcessPriorityClass.AboveNormal, "標準より上"},
          {ProcessPriorityClass.Normal,      "標準"},
          {ProcessPriorityClass.BelowNormal, "標準より下"},
          {ProcessPriorityClass.Idle,        "待機"} };
        private bool bIgnoreInterrrupt = true;  // ignore every during after 'End()' called

        /// <summary>
        /// The enum value is used directly as cmIgnoreValid.SelectedIndex in the constructor, so
        /// the enum order must match the order of the combo box items.
        /// </summary>
        private EIgnore eIgnore = EIgnore.InvalidAllProc;      // 既定は「全プロセス対象」
        /// <summary>
        /// Passed as the sort column to the ignore-list comparer; the value 2 selects a date
        /// comparison of the sub item.
        /// </summary>
        private int iSortIgnore = 1;
        private int[] iWaitTime = { 15, 15, 15, 20, 20, 20 };  // FormCloseでiniファイルへ書込む
        private int iBusyTime = 700;
        private double dRetrySecond = 30;  // retry duration (s) for opening of PID file after closing key.
        private double dRetryInterval = 1;  // the interval (ms) to retry opening to PID file. 

        /// <summary>
        /// Initial and maximum count of one make this a single-holder lock that, unlike lock, can
        /// also be awaited.
        /// </summary>
        private SemaphoreSlim seIgnore = new(1, 1);
        private List<string> lsIgnoreName = new();
        private List<string> lsIgnorePath = new();
        private List<string> lsIgnorePathLower = new();  // for lookup, should be same sequence of 'lsIgnorePath'.
        private List<DateTime> ldIgnore = new();
        /// <summary>
        /// Element 0 is the busy text and element 1 the time template; the constructor enables each
        /// indicator only when its string is non-empty, and SetIndicatorTimeFormat recognises only
        /// $TIME$ and $DATETIME$ in element 1.
        /// </summary>
        private string[] sIndicatorDefault = { "Busy", "$DATETIME$" };

        #endregion

        #region プロパティ

        /// <summary>
        /// Sized in the constructor to the DPI-scaled icon size and attached as the small image
        /// list of lvIgnore.
        /// </summary>
        internal ImageList oImageList = new();
        private List<string> lsImageList = new();
        /// <summary>
        /// The array order fixes the menu image indices: the constructor adds these icons to
        /// oMenuImage in sequence, starting at index 0.
        /// </summary>
        internal Icon[] oIcons = new Icon[] { Resources.IB, Resources.IS, Resources.IY, Resources.IG, Resources.IV, Resources.IO };
        //                                        // timeout(B)  standby(S)       hibernate(Y)     logoff(G)      reboot(V)     shutdown(O)
        private Point oScheduleLoc = new(int.MinValue, int.MinValue);  // dialog location
        /// <summary>
        /// Positions start at int.MinValue; the constructor copies them to the battery forms only
        /// after the bBatteryLoc and bOutOfScreen checks.
        /// </summary>
        internal Point oBatteryLoc = new(int.MinValue, int.MinValue);
        internal Point oBattResumeLoc = new(int.MinValue, int.MinValue);

        private Rectangle oScreen = Screen.PrimaryScreen.Bounds;
        private Rectangle oWkArea = Screen.PrimaryScreen.WorkingArea;

        /// <summary>
        /// Expression-bodied, so every read calls W32.GetPowerStatus again; the battery test in the
        /// constructor therefore queries the power status twice.
        /// </summary>
        private W32.PowerStatusW oSysPowerSts => W32.GetPowerStatus();
        private ESysTrayIcon iSysTrayIcon = ESysTrayIcon.Always;
        private bool bAlignLocation = true;  // by Monitor Power Notification
        private bool bBattResume = true;  // entering low battery

        internal ImageList oMenuImage = new();
        /// <summary>
        /// The constructor seeds slots 0, 1, 2, 6, 9 and 12; the other slots keep their zero
        /// default.
        /// </summary>
        internal int[] lnWinList = new int[15];
        internal int[] lnWinListCol = new int[30];
        internal List<ufWinList> loWinList = new();

        private List<string> lsDblClickActive = new() { "無視する", "確認する", "Process Explorer", "Process Hacker",
                                                                 "コピーする", "画像をコピーする", "フォルダを開く", "プロパティを表示する",
            "プロセスをモニタする", "ウインドウをリストする",
            "元のサイズに戻す", "最小化する", "最大化する", "最背面にする", "常に最前面に表示する", "閉じる", "移動する", "サイズを変更する",
            "強制終了する" };
        private List<string> lsDblClickIgnore = new() { "解除する", "コピーする", "フォルダを開く", "プロパティを表示する" };
        /// <summary>
        /// lnWinList[12] stores the index of csMenuCheck in this list, so reordering or removing
        /// items changes what that stored index points to.
        /// </summary>
        internal List<string> lsDblClickWin = new() { "確認する", "コピーする", "画像をコピーする",
                                                               "元のサイズに戻す", "最小化する", "最大化する", "最背面にする", "常に最前面に表示する", "閉じる", "移動する", "サイズを変更する" };
        internal bool bMenuExtend = true;

        private List<ResizeInfo> lrResize = new();

        private int nMoveStep = 150;
        private int nMovePause = 30;
        private int nResizeStep = 150;
        private int nResizePause = 30;
        private int nAnimeMove = 1;  // 0- off 1- Move 2- Side-sliding
        private int nAnimeRestore = 1;  // 0- off 1- Restore 2- Slide open
        internal List<nint> lhMinAll = new();

        internal bool bCntxMenuDefectRecover = true;
        internal ImageCapture oCapture = new(ECapture.WithShadow, 15, 19, 15, 19, 8, 10, 8, 10, 10, 10, false, Color.White,
                                                                                                                        Color.FromArgb(-15898517), ECaptureOut.Clipboard, "'S'000", 0, 10, true, true, 500);
        internal string[] sImgExt = new string[] { "jpg", "bmp", "png", "gif", "tif"};

        private Win32Api.W32.eMonitorPower eMonPower = Win32Api.W32.eMonitorPower.Off;

        // Tooltip
        internal bool bCompositionCapable = true;
        internal Color oBattColor = Color.FromKnownColor(KnownColor.LightGreen);
        internal DateTime dtStatus = DateTime.MinValue;
        /// <summary>
        /// Element 0 acts as an on/off switch: the constructor zeroes it on OS versions below 6000
        /// and creates the audio endpoint only when it is non-zero.
        /// </summary>
        internal List<int> lnVolume = new() { 1, 0, 0, 1, 3, 5, 7, 9, 11, 13, 15, 17, 20, 30, 40, 50, 100 };   // size starting 0

        internal bool bCopyScreen = true;
        internal List<nint> lhVisible = new();  // Icon Click Visibility
        private readonly int[] iaCopyDelay = new int[] { 1, 2, 5, 10, 20, 50, 100, 200, 500 };

        private Color oColorAscending = Color.FromArgb(-4206593);  // light blue
        private Color oColorDescending = Color.FromArgb(-12586);  // light pink
        private Color oColorPause = Color.FromArgb(-4784970);
        private bool bShowText_ = true;

        /// <summary>
        /// Index n labels 10^n bytes with decimal prefixes, so index 6 is "1 MB" and index 12 is "1
        /// TB".
        /// </summary>
        private string[] ScaleLogTxt = new string[] { "1 B", "10 B", "100 B", "1 KB", "10 KB", "100 KB", "1 MB",
            "10 MB", "100 MB", "1 GB", "10 GB", "100 GB", "1 TB" };

        /// <summary>
        /// A flags value; Pid and Name are combined with a bitwise OR, so both are on by default.
        /// </summary>
        private ETipActive eTipActive = ETipActive.Pid | ETipActive.Name;

        // SysState
        private EScaleMode eScaleMode = EScaleMode.Individual;
        private bool bSysState = true;
        private Encoding oIniEncoding = Encoding.UTF8;

        // Super Active foreground
        private int iScrollCol = -1;
        private int iScrollHoriz = -1;

        /// <summary>
        /// Combined with bColorSort in the constructor to decide whether the grid headers use
        /// visual styles.
        /// </summary>
        private bool bSortActive_ = true;
        private DateTime dtBusy = DateTime.MinValue;
        private string sStatusPrev = "";

        private Brush brFore = SystemBrushes.ControlText;
        private Brush brForeSelected = SystemBrushes.HighlightText;
        private Brush brBack = SystemBrushes.Window;
        private Brush brBackSelected = SystemBrushes.Highlight;
        #endregion

        #region 組込関数

        /// <summary>
        /// Early exits for a rejected ini, failed arguments, a cancelled mode dialog or a cancelled
        /// modern-standby prompt leave the form only partly configured, and bError is the only
        /// signal of them.
        /// </summary>
        internal ufWellaRex()
        {
            InitializeComponent();
            DateTime dtNow = DateTime.Now;  // must be just after 'InitializeComponent()'
            // Subtracts the milliseconds since boot from the current time; for example, a tick
            // count of 3,600,000 at 10:00:00 gives a boot time of 09:00:00.
            dtBoot = dtNow.Subtract(TimeSpan.FromMilliseconds(Win32Api.W32.GetTickCount64()));
            // The format gives month/day and 24-hour time with no year and no leading zero on
            // month, day or hour.
            sBoot = string.Format("{0:M/d H:mm:ss}", dtBoot);

            // Ref: https://github.com/microsoft/perfview/blob/main/src/TraceEvent/ProcessAndThreadTableInfo.cs
            // SessionStatusで「OpCode = KeyValue」のProcess/Stop「ExitCode」がNTSTATUS(HRESULT)になっているので、特権オンが必要。
            // https://github.com/microsoft/perfview/blob/main/src/TraceEvent/Computers/ComputerInfo.cs
            SetTokenPrivilege("SeDebugPrivilege");


            StripChart.ShowExcept = CMy.DevEnv;
            // DPI-scaled from a 16-pixel base; it sets the image size of oImageList a few steps
            // later.
            ciIconSize = DpiScl.Invoke(16);

            // GuruNetから抜粋
            pinfDgDblBuf = typeof(DataGridView).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            pinfPnDblBuf = typeof(Panel).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);

            coCpuS = coCpu;
            coCpuUserDeltaS = coCpuUserDelta;
            coCpuKernelDeltaS = coCpuKernelDelta;
            coCpuTatalDeltaS = coCpuTatalDelta;
            ((ISupportInitialize)dgActive).BeginInit();
            dgActive.SuspendLayout();  // is effective only if DataGridView
            SuspendLayout();

            This = this;
            SetLaWaitMaxSize();
            // The call just before covers the starting text, and this handler recomputes the
            // maximum size on every later text change.
            laWait.TextChanged += delegate { SetLaWaitMaxSize(); };
            oImageList.ColorDepth = ColorDepth.Depth32Bit;
            oImageList.ImageSize = new Size(ciIconSize, ciIconSize);
            Rectangle oWindow = RectangleToScreen(ClientRectangle);
            // Border size is the outer size minus the client area in screen coordinates; for
            // example, Width 600 with a client width of 584 gives BorderLR 16.
            BorderLR = Width - oWindow.Width;
            BorderTB = Height - oWindow.Height;
            IconApp = Util.GetShellStockIcon(2);

            TipA = new TooltipA() { Font = SystemFonts.MenuFont };
            TipA.InitParameter(true, true);
            TipA.oTtParam.bWorkingArea = true;
            TipA.oTtParamNi.bWorkingArea = true;
            TipA.ctmTooltip.Items.Add("コピー (&C)").Click += delegate { TipA.CopyText(); };
            // The design-time text is saved in Tag before OffShowText runs.
            laWait.Tag = laWait.Text;
            OffShowText();
            rtHelp.Rtf = Resources.Help;

            // StripChart for Activeタブ
            chartCpu = new StripChartEx(true, 0, true) { Chart = EChart.CPU, ForeColor0 = Color.LightSeaGreen.ToArgb(), ForeColor1 = Color.Gold.ToArgb(), ScaleMode = EScaleMode.Manual, ScaleMin = 0f, ScaleMax = 100f, Scale = true, Enabled = false };
            chartPhys = new StripChartEx(true, 0, false) { Chart = EChart.Phys, ForeColor = Color.Violet.ToArgb(), ScaleMin = 0f, ScaleMax = 100f };
            chartCommit = new StripChartEx(true, 0, false) { Chart = EChart.Commit, ForeColor = Color.SkyBlue.ToArgb(), ScaleMin = 0f, ScaleMax = 100f };
            chartIo = new StripChartEx(true, 0, false) { Chart = EChart.IO, ScaleIndex = 9, ScaleLogMin = 3, ScaleLogMax = 8 };
            chartDisk = new StripChartEx(true, 0, true) { Chart = EChart.Disk, ForeColor0 = -9601794, ForeColor1 = -423040, BackColor = -1054465, ScaleIndex = 9, ScaleLogMin = 3, ScaleLogMax = 8 };
            chartNet = new StripChartEx(true, 0, true) { Chart = EChart.Net, BackColor = -1067, ScaleIndex = 9, ScaleLogMin = 3, ScaleLogMax = 8 };
            // chartRights holds every chart except chartCpu, and chartAll holds all six charts
            // with chartCpu first; later loops rely on this split.
            chartRights = new StripChartEx[] { chartPhys, chartCommit, chartIo, chartDisk, chartNet };
            chartAll = new StripChartEx[] { chartCpu, chartPhys, chartCommit, chartIo, chartDisk, chartNet };
            eDispItem = EDispItem.Commit;

            // for SuperActiveForeのKillProc()内exit用Flag
            sMyName = WellaRex.sMyName;  // special for Clone
            iMyPid = CMy.Process.Id;

            oRbModes = new RadioButton[] { rbStandby, rbHibernate, rbLogoff, rbReboot, rbShutdown, rbPowerOff };

            // make file name with UNC full path
            sAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + WellaRex.sProductName;
            sIniFile = sAppData + Path.DirectorySeparatorChar + sMyName + ".ini";

            sIndicator = sIndicatorDefault;

            // The first icon's width is used for both dimensions of the menu images.
            int nSize = oIcons[0].Size.Width;
            oMenuImage.ImageSize = new Size(nSize, nSize);
            oMenuImage.ColorDepth = ColorDepth.Depth32Bit;
            foreach (Icon ico in oIcons) {  // image index start from 0
                oMenuImage.Images.Add(ico);
            }
            ctMenu.ImageList = oMenuImage;
            ctMenu.ShowImageMargin = false;

            // Each baColActive row gets one bool per grid column, so its width follows the column
            // count at this point.
            for (int ii = 0; ii < baColActive.Length; ii++) {
                baColActive[ii] = new bool[dgActive.ColumnCount];
            }

            // ActiveタブのNumerical表示関連
            oaNumColumn = [coCpuCycle, coCpuUser, coCpuKernel, coCpuTime,
                           coCpuCycleDelta, coCpuUserDelta, coCpuKernelDelta, coCpuTatalDelta, coCpu,
                           coPrivate, coPrivatePeak, coVirtual, coVirtualMax, coWsPrivate, coWs, coWsMax,
                           coContextSwitch, coContextSwitchesDelta, coPageFault, coHardFault,
                           coIoReadCount, coIoWriteCount, coIoOtherCount, coIoRead, coIoWrite, coIoOther, coIoTotal,
                           coIoReadDelta, coIoWriteDelta, coIoOtherDelta, coIoTotalDelta,
                           coDiskReadCount, coDiskWriteCount, coDiskFlashCount, coDiskRead, coDiskWrite, coDiskTotal,
                           coDiskReadDelta, coDiskWriteDelta, coDiskTotalDelta,
                           coNetReceive, coNetSend, coNetTotal,
                           coNetReceiveDelta, coNetSendDelta, coNetTotalDelta,
                           coThreads, coHandles];
            // Matches oaNumColumn index by index: each boxed zero fixes the numeric type of the
            // column at the same position, for example UInt64 for coCpuCycle and TimeSpan for
            // coCpuUser.
            oaWatchTypeProc = [(UInt64)0, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero, (UInt64)0, (double)0, (double)0, (double)0, (Single)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (UInt64)0, (UInt64)0, (uint)0, (uint)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (Int64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (UInt64)0, (uint)0, (uint)0];
            saNumUnit = new string[oaNumColumn.Length];
            for (int ii = 0; ii < saNumUnit.Length; ii++) {
                saNumUnit[ii] = UnitString(oaNumColumn[ii].ToolTipText, false);  // 必ずColumn設定後
            }

            // Without administrator rights the network columns get an "NA: " header prefix; this
            // runs before saNumColumn and the column Tags copy the header texts, so both keep the
            // prefix.
            if (!CMy.Administrator) {
                DataGridViewTextBoxColumn[] coNetAdmins = [coNetReceive, coNetSend, coNetTotal, coNetReceiveDelta, coNetSendDelta, coNetTotalDelta];
                foreach (DataGridViewColumn coNetAdmin in coNetAdmins) {
                    coNetAdmin.HeaderText = "NA: " + coNetAdmin.HeaderText;
                    coNetAdmin.ToolTipText = csRequireAdmin;
                }
            }

            int nColCnt = oaNumColumn.Length;
            saNumColumn = new string[nColCnt];
            for (int ii = 0; ii < nColCnt; ii++) {
                saNumColumn[ii] = oaNumColumn[ii].HeaderText;
            }
            oWatchProcStg = (new CWatchStg() { Watch = 8 });

            oWatchSysStg = (new CWatchStg() { Watch = 2 });
            int nWatchSys = saaContentSys.Length;
            saWatchS = new string[nWatchSys];
            oaWatchTypeSys = new object[nWatchSys];
            for (int ii = 0; ii < nWatchSys; ii++) {
                saWatchS[ii] = saaContentSys[ii][0];
                // The index is cast to EWatchSys, so the rows of saaContentSys must follow the
                // enum order; integer items get a boxed uint zero and the rest a double zero.
                oaWatchTypeSys[ii] = IsIntWatchSysValue((EWatchSys)ii) ? (object)(uint)0 : (double)0.0;
            }

            // The default sort is the date column in descending order; the range check further
            // down falls back to the same pair.
            iSortActive = coDate.Index;
            bAscendingActive = false;
            brBackLimit = new SolidBrush(oWatchProcColor);
            pnGrid = new Pen(dgActive.GridColor);
            bEllipsis = true;  // for SuperActiveFore
            bEllipsisHeader = false;

            // 以下は起動時に一回だけ設定する　項目名の設定
            dgActive.RowTemplate.DefaultHeaderCellType = typeof(CDgvRowHeaderCell);
            DataGridViewHeaderCell coFrozen = dgActive.TopLeftHeaderCell;  // DataGridViewHeaderCell
            coFrozen.Value = "名前";
            coFrozen.Tag = "名前";  // Itemは最大16文字制限のため、採用しない。
            coFrozen.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;  // 左詰めにする
            DataGridViewColumn[] dgFiles_ = [coDescription, coCompany, coFile, coCertify, coDate, coCmdLine];
            foreach (DataGridViewColumn coFile_ in dgFiles_) {
                coFile_.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;  // 左詰めにする
            }

            // Widths are stored DPI-scaled, and the extra final slot holds the row-header width.
            iaColWidthActiveIni = new int[dgActive.ColumnCount + 1];  // +1はdgActive.RowHeadersWidth分
            iaColWidthActiveIni[dgActive.ColumnCount] = DpiScl.Invoke(dgActive.RowHeadersWidth);
            foreach (DataGridViewColumn co in dgActive.Columns) {
                // Setting NotSortable on every column stops header clicks from starting the grid's
                // built-in sort.
                co.SortMode = DataGridViewColumnSortMode.NotSortable;
                co.Tag = co.HeaderText;  // コメントを含むヘッダー名をTagに保管する
                iaColWidthActiveIni[co.Index] = DpiScl.Invoke(co.Width);
            }
            dgActive.DelegateOnCellMouseDown = dgActiveCellMouseDown;  // AreAllCellsSelectedを正常にして欲しい

            // The Win32 PERFORMANCE_INFORMATION structure requires cb to hold its own size before
            // it is passed to the API.
            oPerfInfo = new Win32Api.W32.PERFORMANCE_INFORMATION() { cb = (uint)Marshal.SizeOf(typeof(Win32Api.W32.PERFORMANCE_INFORMATION)) };

            // WindowList変数、lnWinInfo配列の[4]、[5]、[8]、[13]はコピー禁止配列
            lnWinList[0] = 3;  // 最上位に表示するPID、TID、MDI、Ex
            lnWinList[1] = 1000;  // Interval Time
            lnWinList[2] = 60;  // Counter Limit
            lnWinList[9] = -1;  // grName
            lnWinList[6] = int.MinValue;  // laPos
            lnWinList[12] = lsDblClickWin.IndexOf(csMenuCheck);  // csMenuCheckの位置を確保する

            oLog = new Log(sMyName);

            // 言語環境でサイズ違いを補正
            MinimumSize = Size;  // MinSizeTemp.Width x MinSizeTemp.Height　→　Default: 572 x 361

            lvIgnore.SmallImageList = oImageList;

            // 顔ボタンの設定
            bool bBattery = oSysPowerSts.BatteryChargeStatus != BatteryChargeStatus.NoSystemBattery && oSysPowerSts.BatteryLifePercent >= 0;
            cxNotBattery.Enabled = bBattery;
            cxNotBattery.Visible = bBattery;
            nudBattery.Visible = bBattery;
            laBattery.Visible = bBattery;
            // Battery forms are created only when a system battery reports a non-negative charge;
            // otherwise oBattery stays null, and the positioning block below skips itself.
            if (bBattery) {
                oBattery = new ufBattery();
                oBattResume = new ufBattResume();
            }

            // On failure the error is only logged, and bAoAc keeps its prior value.
            if (Win32Api.W32.GetPwrCapabilities(out Win32Api.W32.SYSTEM_POWER_CAPABILITIES oPt)) {
                bAoAc = oPt.AoAc;  // モダン
            } else {
                ufDebug.Write("GetPwrCapabilities(): " + Win32Api.W32.sLastWin32Error());
            }

            // 馬鹿除け 引数メッセージよりAppData|\_iniPth\\.ini優先
            ReadIniReproduce(true, false);  // iniファイルが保有する情報をGlobal変数へ反映する
            // After an ini problem the user may continue with provisional values, which clears
            // bError, or stop; stopping checks cxIgnoreSave so the faulty state is not written
            // back.
            if (bError) {
                if (!bIgnoreIniError())
                {
                    cxIgnoreSave.Checked = true;
                    return;
                }
                bError = false;
            }

            // 引数対応 メッセージが存在する場合はError扱い
            // 引数処理中にモードが指定された場合について配慮が必要
            string sArgmtMsg = "";
            // On failure bGetArguments leaves a message in sArgmtMsg; the message is shown, bError
            // is set and construction stops.
            if (!bGetArguments(ref sArgmtMsg)) {
                MsgBoxA.MBox(sArgmtMsg);
                bError = true;
                return;
            }
            // Set before the window exists: a later change recreates it, and Mono then leaves the old child windows on top.
            if (iSysTrayIcon == ESysTrayIcon.Always) ShowInTaskbar = false;

            // 引数から指定されなかった場合には選択状態で開く
            if (iMode < 0) {
                // The mode dialog appears only when no mode came from the arguments; the result is
                // read back from WellaRex.nMode, and a negative value means cancel, giving return
                // code 0.
                oMode = new ufMode();
                oMode.ShowDialog();  // ShowDialog()は親の現在サイズを破壊しない
                oMode.Dispose();
                if (WellaRex.nMode < 0) {
                    WellaRex.nReturn = 0;  // Cancelled.
                    cxIgnoreSave.Checked = true;  // bError状態で保存されないようにする。
                    bError = true;
                    return;
                }
            } else if (iMode == 0 && bAoAc && bAoAcMsg) {
                // No continues, Yes continues and turns off future prompts, and Cancel or any
                // other result sets bError and stops construction.
                switch (MsgBoxA.MBox("参考： この PC はモダン（コネクテッド）スタンバイに対応しています。スタンバイを要求すると画面は消えますが、活動は直ぐには停止しません。（直ぐに活動を停止させたい場合は［休止］などを選びます）\r\n\r\nモダン・スタンバイで、今後このメッセージを表示しないようにしますか？\r\n［はい］モダン・スタンバイで今後表示しない\r\n［いいえ］モダン・スタンバイで今後も表示する\r\n［キャンセル］キャンセルする",
                                 MsgBoxA.MBBtns.YesNoCancel)) {
                    case DialogResult.No:
                        break;  // do nothing
                    case DialogResult.Yes:
                        bAoAcMsg = false;
                        break;
                    default:
                        bError = true;
                        return;
                }
            }

            // ｍｏｄｕｌｅ　ｃｏｎｔｒｏｌの長さを決める
            ChartDataLen = CSysState.ChartData == EChartData.Fixed ? CSysState.DataFixed
                : CSysState.ChartData == EChartData.Minimum ? 100 : Screen.FromControl(this).Bounds.Width;
            // Chart length is DataFixed in Fixed mode, 100 in Minimum mode and otherwise the width
            // in pixels of the screen holding the form, for example 1920.
            chartCpu.SetData(ChartDataLen, true, false);  // Asending以外は正しく表示されない
            chartCpu.WidthLast = nWidthLast;
            foreach (StripChartEx chart in chartRights) {
                // The second argument is false only for the physical and commit memory charts;
                // each right-hand chart also copies its border and scale settings from chartCpu so
                // all charts look alike.
                chart.SetData(ChartDataLen, chart != chartPhys && chart != chartCommit, false);
                chart.BorderWidth = chartCpu.BorderWidth;
                chart.BorderColor = chartCpu.BorderColor;
                chart.Scale = chartCpu.Scale;
                chart.ScaleLength = chartCpu.ScaleLength;
                chart.ScaleColor = chartCpu.ScaleColor;
                chart.WidthLast = nWidthLast;
            }
            // The writability check is skipped when saving is turned off, including when an
            // argument turned it off.
            if (!cxIgnoreSave.Checked)
                CheckIniWritable();  // cxIgnoreSave.Checked 引数から変更されているかもしれない

            bExtActColsChanged = true;  // 起動時に一回実行する
            // The enum value is cast to a combo index, so the enum and item orders must match.
            cmIgnoreValid.SelectedIndex = (int)eIgnore;
            SetValidIgnore();

            cxExtend.Checked = bExtendActive;  // change eExtend
            brAscending = new SolidBrush(oColorAscending);
            brDescending = new SolidBrush(oColorDescending);
            WriteAbout();

            // When sIndicator[1] holds a time token, bIndicator is true, so oIndicator exists by
            // the time SetIndicatorTimeFormat uses it.
            bIndicatorBusy = sIndicator[0].Length > 0;
            bIndicator = sIndicator[1].Length > 0;
            if (bIndicator || bIndicatorBusy) {
                oIndicator = new Indicator(laIndicator, sIndicator, 1, sIndicator.Length - 1, nudUpdateView.Value);
            }
            SetIndicatorTimeFormat();

            oDgcActive = new CDgComparer();  // 情報を統合して一つのComparerとして保管する
            oLVIC_Ignore = new ListViewItemComparer(lvIgnore, iSortIgnore, bAscendingIgnore,
                                                   iSortIgnore == 2, false);  // iSC = 2はSubItemの日付比較
            lvIgnore.ListViewItemSorter = oLVIC_Ignore;  // ListViewがNon-Sortであってもこのプログラムでは使う
            lvIgnore.ColumnClick += lvIgnore_ColumnClick;

            // 最初のタイマー呼び出しの前に出来るかぎりの設定を済ませておく。
            cxTimer.Checked = bEnableTimer;
            EnableControl();

            // The registration handle is kept in pwrRegHandle, and the count returned through iCnt
            // is not used.
            pwrRegHandle = SuspendResume.RegisterNotification(OnSuspendResume, CMy.DevEnv, out int iCnt);

            // iniファイル読込で設定した位置をTask設定(オンしないと設定されない)
            if (oBattery != null) {
                // iniファイル読込・設定前に変数色は指定するのでBackColor操作は真。
                oBattery.BackColor = oBattColor;
                oBattResume.BackColor = oBattColor;  // BattResumeは変数提供
                // Manual placement applies only when bBatteryLoc is false and the saved position
                // passes bOutOfScreen; with bAlignLocation set, AlignLocation adjusts both
                // positions by ref before they are assigned.
                if (!bBatteryLoc && !bOutOfScreen(oBattery.Size, oBatteryLoc)) {
                    oBattery.StartPosition = FormStartPosition.Manual;
                    oBattResume.StartPosition = FormStartPosition.Manual;
                    if (bAlignLocation) {
                        AlignLocation(oBattery.Size, ref oBatteryLoc);  // centering
                        AlignLocation(oBattResume.Size, ref oBattResumeLoc);  // centering
                    }
                    oBattery.Location = oBatteryLoc;
                    oBattResume.Location = oBattResumeLoc;
                }
            }

            // The checkbox state combines two flags: NotBattery (also from -b) gives Checked,
            // neither gives Indeterminate, and resume alone gives Unchecked.
            CheckState csNotBattery = bNotBattery ? CheckState.Checked
                                : !bNotBattery && !bBattResume ? CheckState.Indeterminate
                                : CheckState.Unchecked;

            cxNotBattery.CheckState = csNotBattery;

            // iniファイルのClef作成以後
            if (WellaRex.iOsVersion < 6000) lnVolume[0] = 0;
            // The audio endpoint is created only when element 0 is non-zero, which the line above
            // forces to zero on OS versions below 6000.
            if (lnVolume[0] != 0) {
                oAudioVolume = new AudioVolume.EndpointVolume();
            }
            GetDriveList();

            // Active関連 saSaveHiddenはSortActiveで作成し、FormClosingで開放する。
            if (iSortActive < -1 || iSortActive > dgActive.ColumnCount) {
                // Values from -1 through ColumnCount are accepted; anything else, for example 99
                // on a 60-column grid, falls back to the date column in descending order.
                iSortActive = coDate.Index;  // Fail Safeのため
                bAscendingActive = false;
            }
            // Header visual styles stay on only when sorting is active and colour sorting is off.
            dgActive.EnableHeadersVisualStyles = bSortActive_ && !bColorSort;  // Sortを調整する
            SetDgActiveHeaderSort();
            if (bSortActiveAuto) {  // Active関連
                SetSortActiveAuto();
            }
            // Every scroll of the grid calls RestartTmHomeIf.
            dgActive.Scroll += (_, _) => { RestartTmHomeIf(); };

            SoundA = new Sound();
            Sound.CheckExistAndRemove(true, out string[] _); // Readonlyが無いことが保証されているので削除できる

            if (Idle.Disable) {
                Idle.DisableIdle(true);
            }
            ((ISupportInitialize)dgActive).EndInit();
            // Closes the BeginInit and SuspendLayout pairs opened near the start, now that all
            // columns and settings are in place.
            dgActive.ResumeLayout();
            ResumeLayout(true);
            PerformLayout();

            // Cleared last, so the flag stays set for everything that runs during construction.
            bIgnoreInterrrupt = false;
        }

        private bool bIgnoreIniError()
        {
            // Returns true only for Yes; No makes the constructor stop with the faulty ini state.
            return MsgBoxA.MBox("iniファイル、または、その記述に問題がありましたが、\r\n暫定値を採用して継続しますか。\r\n継続（はい）の場合、誤りの項目は終了時に暫定値\r\n（その後の設定）で上書きされます。", MsgBoxA.MBBtns.YesNo) == DialogResult.Yes;
        }

        private void SetIndicatorTimeFormat()  // polling間隔により指示子の時間表示の細かさを調整する
        {
            string form;
            // Only the two tokens get a format; any other text, including an empty string, returns
            // at once without touching oIndicator.
            if (sIndicator[1] == "$TIME$") {
                form = "H:mm:ss$f$";
            } else if (sIndicator[1] == "$DATETIME$") {
                form = "M/d (ddd) H:mm:ss$f$";
            } else {
                return;  // ・when no code in the case
            }
            // A non-empty third entry replaces the built-in format but still goes through the $f$
            // substitution below.
            if (sIndicator.Length > 2 && sIndicator[2].Length != 0) {
                form = sIndicator[2];
            }
            string fds = "";
            // Intervals below one second add tenths: with $TIME$ and an interval of 0.5 the format
            // becomes "H:mm:ss.f", while at 1 it becomes "H:mm:ss".
            if (nudUpdateView.Value < 1) {
                fds = ".f";
            }
            form = form.Replace("$f$", fds);  // 秒を小数第一位で表示する(.f)
            // The update interval is passed along with the format string.
            oIndicator.SetTimeFormat(form, nudUpdateView.Value);
        }
        #endregion
    }
}
