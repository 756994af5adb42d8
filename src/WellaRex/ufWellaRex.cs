/*
 * Declares the main form's state: settings key names, Japanese menu and capture captions, chart
 * and performance fields, and the controls the rest of the form uses. The few property setters
 * keep linked flags and views in step. Turning text display on clears tip-only mode and refreshes
 * the system-state panel and list. Pausing or resuming sorting recolours the grid headers and
 * stops or restarts tmHome. Changing the update interval marks every chart and notifies the watch
 * and monitor windows. Choosing a display item re-points chartRight at one of the static charts.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.Reflection;
using System.Resources;
using Microsoft.Win32;
using System.ComponentModel;
using System.Numerics;
using Library;
using Win32Api;

namespace WellaRex
{
    internal partial class ufWellaRex : Form
    {

        internal bool bError;

        /// <summary>
        /// TextFormatFlags values as used by TextRenderer. NoPrefix draws '&amp;' literally instead
        /// of as a mnemonic underline. SingleLine with VerticalCenter keeps each value on one
        /// centred line. NoPadding drops the default side padding.
        /// </summary>
        private const TextFormatFlags txtFormat
            = TextFormatFlags.NoPrefix
            | TextFormatFlags.SingleLine
            | TextFormatFlags.TextBoxControl
            | TextFormatFlags.VerticalCenter
            | TextFormatFlags.NoPadding;

        private bool bEnableTimer;

        /// <summary>
        /// Each suffix starts with a space, so appending it to a caption leaves a gap before the
        /// arrow.
        /// </summary>
        internal const string csAscending = " ⯅";
        internal const string csDescending = " ⯆";

        /// <summary>
        /// Static, so every instance and any static member share one value.
        /// </summary>
        internal static bool bAscendingActive;
        private bool bAscendingIgnore;
        private bool bResetActive;

        private bool bIndicator;
        private bool bIndicatorBusy;
        private bool bScheduleControl;
        private bool bNotHide;

        /// <summary>
        /// The bSortActive setter compares this against -1 and against each column's Index. With
        /// bColorSort on, the header it matches keeps its own colour: the top-left cell for -1,
        /// otherwise that column.
        /// </summary>
        internal static int iSortActive;

        internal static int iMyPid;
        internal int iDblClickActive;
        private bool bEnterKeyActive;
        private int iDblClickIgnore;

        /// <summary>
        /// PID 0 is the System Idle Process on Windows.
        /// </summary>
        private const int pidIdle = 0;

        internal static string sMyName;
        private static string sIniFile;

        private string[] sIndicator;

        private string[] sService;
        private string[] sInterim;

        /// <summary>
        /// In .NET custom formats '/' and ':' are replaced by the current culture's date and time
        /// separators unless escaped. HH gives a 24-hour clock.
        /// </summary>
        private const string csDateFormat = "yyyy/MM/dd HH:mm:ss";
        /// <summary>
        /// Zero-pads to at least three digits: 7 gives "007" and 42 gives "042". Values above 999
        /// print in full.
        /// </summary>
        private const string csNumFormat = "000";
        /// <summary>
        /// Stored setting key names. The string value, not the constant's name, is the key, so
        /// csIconAltItem matches "Icon" and csBattColor matches "BatteryColor". Changing a value
        /// stops earlier saved entries from being found.
        /// </summary>
        private const string csInterval = "Interval";
        private const string csWaitTime = "WaitTime";
        private const string csForm = "Form";
        private const string csColWidthActive = "ColWidthActive";
        private const string csColWidthIgnore = "ColWidthIgnore";
        private const string csIgnoreNotShare = "IgnoreNotShare";
        private const string csFileIcon = "FileIcon";
        private const string csCommand = "Command";
        private const string csAllProcess = "AllProcess";
        private const string csSortActive = "SortActive";
        private const string csSortIgnore = "SortIgnore";
        private const string csIndicator = "Indicator";
        private const string csRetrySecond = "RetrySecond";
        private const string csSchedule = "Schedule";
        private const string csInterim = "Interim";
        private const string csDspIdxActive = "DspIdxActive";
        private const string csDspIdxIgnore = "DspIdxIgnore";
        private const string csDblClkActive = "DblClkActive";
        private const string csDblClkIgnore = "DblClkIgnore";
        private const string csCloseAfter = "CloseAfter";
        private const string csBattery = "Battery";
        private const string csSysTrayIcon = "SysTrayIcon";
        private const string csWinList = "WinList";
        private const string csWinListCol = "WinListCol";
        private const string csNoUsage = "NoUsage";
        private const string csResizeMenu = "ResizeMenu";
        private const string csMenuExtend = "MenuExtend";
        private const string csAnimation = "Animation";
        private const string csScrCapture = "ScrCapture";
        private const string csScrCapture1 = "ScrCapture1";
        private const string csCntxMenuDefectRecover = "CntxMenuDefectRecover";
        private const string csEcoMonitor = "EcoMonitor";
        private const string csDisableIdle = "DisableIdle";
        private const string csBattColor = "BatteryColor";
        private const string csAudioVolume = "AudioVolume";
        private const string csShowEach = "ShowEach";
        private const string csEnableTimer = "EnableTimer";
        private const string csExtendActive = "ExtendActive";
        private const string csValidIgnore = "ValidIgnore";
        private const string csColHideActive = "ColHideActive";
        private const string csEllipsisAct = "EllipsisAct";
        private const string csChart = "Chart";
        private const string csSysState = "SysState";
        private const string csSysStateLa = "SysStateLa";
        private const string csWatch = "Watch";
        private const string csMoni = "Moni";
        private const string csProcExpl = "ProcessExploler";
        private const string csProcHack = "ProcessHacker";
        private const string csChartWidthTime = "ChartWidthTime";
        private const string csDevelopment = "Development";
        private const string csAboutInterval = "AboutInterval";
        private const string csAoAcMsg = "AoAcMsg";
        private const string csFourier = "Fourier";
        private const string csIconAlt = "IconAlt";
        private const string csIconAltItem = "Icon";
        private const string csColActive = "ColActive";
        private const string csDpiConfirm = "DpiConfirm";

        /// <summary>
        /// Menu captions. In WinForms menu text, '&amp;' before a character marks the access key,
        /// as in csMenuMute's "(&amp;0)".
        /// </summary>
        internal const string csMenuTimer = "タイマー";
        internal const string csMenuSchedule = "予約解除";
        internal const string csMenuIgnore = "無視する";
        internal const string csMenuCheck = "確認する";
        internal const string csMenuProcExpl = "Process Explorer";
        internal const string csMenuProcHack = "Process Hacker";
        internal const string csMenuCopy = "コピーする";
        internal const string csMenuHelp = "説明書を開く";
        internal const string csMenuAbout = "このアプリについて";
        internal const string csMenuRemove = "解除する";
        internal const string csMenuFolder = "フォルダを開く";
        internal const string csMenuProperty = "プロパティを表示する";
        internal const string csMenuWinList = "ウインドウをリストする";
        internal const string csMenuRestore = "元のサイズに戻す";
        internal const string csMenuMove = "移動する";
        internal const string csMenuResize = "サイズを変更する";
        internal const string csMenuMinimize = "最小化する";
        internal const string csMenuMaximize = "最大化する";
        internal const string csMenuPriority = "優先順を変更する";
        internal const string csMenuKill = "強制終了する";
        internal const string csMenuClose = "閉じる";
        internal const string csMenuEnd = "終了する";
        internal const string csMenuDblClick = "ダブルクリック動作設定";
        internal const string csMenuImed = "即実行動作選択";
        internal const string csMenuDecimal = "10進数で表示する";
        internal const string csMenuWithMyWin = "自身も表示する";
        internal const string csMenuUpdWinL = "値更新周期";
        internal const string csMenuNoSort = "ソートしない";
        internal const string csMenuFitCol = "列幅を値に合わせる";
        /// <summary>
        /// Same text as csMenuTopMost, so code that looks up an item by caption alone cannot tell
        /// the two apart.
        /// </summary>
        internal const string csMenuTopMostList = "常に最前面に表示する";
        internal const string csMenuReset = "設定をリセットする";
        internal const string csMenuBottom = "最背面にする";
        internal const string csMenuTopMost = "常に最前面に表示する";
        internal const string csMenuCancel = "キャンセル";
        internal const string csMenuSave = "設定を保存する";
        internal const string csMenuWinListAll = "全ウインドウをリストする";
        internal const string csMenuMinAll = "全て最小化する";
        internal const string csMenuUnMiniAll = "全て最小化を戻す";
        internal const string csMenuLock = "スクリーンをロックする";
        internal const string csMenuMonLowPwr = "モニタを省電力にする";
        internal const string csMenuChartStat = "グラフの統計値を表示する";
        internal const string csMenuChartFreq = "グラフの周波数分析を表示する";
        internal const string csMenuCopyImg = "画像をコピーする";
        internal const string csMenuDisableIdle = "アイドルを抑止する";
        internal const string csMenuCopyScr = "スクリーンをコピーする";
        internal const string csMenuCopyActv = "アクティブをコピーする";
        internal const string csMenuScreenActive = "スクリーン/アクティブ切替";
        internal const string csMenuVolume = "音量を設定する";
        internal const string csMenuMute = "消音 (&0)";
        internal const string csMenuSuspend = "一時停止する";
        internal const string csMenuResume = "再開する";
        internal const string csMenuValidIgnore = "無視";
        internal const string csMenuMode = "動作 ";
        internal const string csMenuOtherStgs = "他の設定";
        internal const string csMenuMonitor = "プロセスをモニタする";
        internal const string csMenuWatch = "プロセスを監視する";
        internal const string csMenuMoniSys = "システムをモニタする";
        internal const string csMenuWatchSys = "システムを監視する";
        internal const string csMenuAdmin = "管理者権限取得";

        private const int ciBusy = 0;
        private const int ciIndicator = 1;

        private DateTime dExecute;

        private CDgComparer oDgcActive;
        private ListViewItemComparer oLVIC_Ignore;

        private Log oLog;

        internal static RadioButton[] oRbModes;

        private const string csNoConsole = ":";

        private Indicator oIndicator;

        private List<string> lsIniFile;

        private bool bLocation;

        /// <summary>
        /// Matches the three digits that csNumFormat pads to, so counts up to this value keep a
        /// fixed width.
        /// </summary>
        private const int cnCaptureNumberMax = 999;

        private const int ciPaddingLeft = 3;
        private const int ciPaddingRight = 3;

        private ufSchedule oSchedule;
        internal ufBattery oBattery;
        internal ufBattResume oBattResume;
        private bool bScheduleLoc;
        private bool bBatteryLoc;

        internal IntPtr hWindow;

        internal ECtMenu eMenu;

        private bool bNoMoveUsage;
        private bool bNoResizeUsage;
        private bool bBorder;

        internal ContextMenuStrip ctActive;
        internal Process oProcClicked;
        internal IntPtr hWndClicked;
        internal IWin32Window oThisClicked;
        private bool bBuldDate;
        internal AudioVolume.EndpointVolume oAudioVolume;
        private bool bIgnoreChanged;
        private bool bResetCache;
        private bool bMultiChanged;
        /// <summary>
        /// Static reference to a form instance, so static members can reach instance state. It
        /// holds whichever instance assigned it last.
        /// </summary>
        internal static ufWellaRex This;
        private bool bShowEachChanged;
        private W32.PERFORMANCE_INFORMATION oPerfInfo;
        internal static int iColActive;
        private int[] iaColWidthActiveIni;
        private bool bExtActColsChanged;

        private bool bSortActiveAuto;

        private IntPtr hHandle;
        private uint uThreadId;

        private bool ctMenuVisible;

        private float fPhysMemory;
        private float fCommitCharge;

        internal static bool bChartWidtnTime;

        private const char ccComma = '§';

        internal const string csChartSep = "----- データ間隔(画面更新間隔)変更またはスリープ、休止";

#pragma warning disable CA2213
        /// <summary>
        /// Analyzer rule CA2213 (disposable fields should be disposed) is suppressed for this
        /// static handle field.
        /// </summary>
        private static IntPtr pwrRegHandle;
#pragma warning restore CA2213
        internal static bool bAoAc;

        private const StringTrimming ellipsis = StringTrimming.EllipsisCharacter;

        /// <summary>
        /// The segments are joined with "\r\n" into a three-line tooltip. The last segment has no
        /// line break, so no blank line trails.
        /// </summary>
        private const string csTipCopy
            = "クリップ・ボードにコピーします。Shift を押しながらでは\r\n"
            + "表示時間範囲外も含めます。Ctrl を押しながらでは\r\n"
            + "表示している全グラフの値をコピーします。"
            ;
        private const string csTipSysPnl
            = "グラフを本体内に表示するのか\r\n"
            + "独立したパネルに表示するのか\r\n"
            + "を切り替えます。"
            ;
        internal const int cnWidthLast = 5;
        /// <summary>
        /// Group separators with two decimals: 1234.5 gives "1,234.50". The separator characters
        /// follow the current culture.
        /// </summary>
        internal const string csCoefFormat = "#,0.00";
        /// <summary>
        /// Same as csCoefFormat with three decimals: 1234.5 gives "1,234.500".
        /// </summary>
        internal const string csCoefFormatData = "#,0.000";
        private const string csRequireAdmin = "値取得には管理者権限必要";
        internal const string csDataFull = "全";
        internal static string[] saNumUnit;

        private static Icon IconApp;
        private static bool bIconAlt;
        internal static int ciIconSize;
        private const int ciIconSizeBase = 16;
        private const float fitScaleMargin = 1.3f;

        private float ioRd;
        private float ioWr;
        private float ioOt;
        private float ioRdOt;

        /// <summary>
        /// Equals 1/2^30, so multiplying a byte count gives gibibytes: 2147483648 × toGB ≈ 2.0.
        /// Being a float, it keeps only about seven significant digits.
        /// </summary>
        private const float toGB = 9.313226E-10f;

        internal static ufMode oMode;

        private bool bUpdateListing;
        private const double dDelay = 0.3;
        internal static DateTime dtUpdNow;

        /// <summary>
        /// Each snapshot field is paired with a ...Prev field of the same type below it.
        /// </summary>
        private List<Library.ProcessInfo.ProcessInformation> loProcInfo;
        private List<Library.ProcessInfo.ProcessInformation> loPrevProcInfo;
        private W32.SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION oSppi;
        private W32.SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION oSppiPrev;
        private W32.SYSTEM_PERFORMANCE_INFORMATION oSpi;
        private W32.SYSTEM_PERFORMANCE_INFORMATION oSpiPrev;

        private bool bScaleFit;
        private bool bPerfDisk;
        private bool bPerfNet;
        private float cpuUsg;
        private float cpuUsgUser;
        private float cpuUsgKernel;
        private float phys;
        private float commit;
        private float diskRd;
        private float diskWr;
        private float netRd;
        private float netWr;
        private ulong cycleTimeDeltaS;
        private long cpuTimeDeltaS;
        private Dictionary<int, NetPerf.CCount> netCount;
        private CNetData netBytes;
        private CNetData netPrev;
        private bool bBattery;
        private static CChartSep chartSep;

        private static Control ctActiveSourceControl;
        private ToolStripMenuItem dummyToolStripMenuItem;
        private DataGridViewColumn oDgActColMenu;

        private static DialogResult eAoAcMsgRes;

        private string sEnumWinError;
        private bool bSchedule;

        private bool bNotBattery;

        private bool bBattery2;

        private bool bMaximized;

        internal const string csCaptureStart = "コピーする(&C)";
        internal const string csCaptureTimer = "後にコピーする(&T)";
        internal const string csCaptureInt = "内部のみ(&I)";
        internal const string csCaptureBorder = "縁を含む(&B)";
        internal const string csCaptureShadow = "影を含む(&S)";
        internal const string csCapturePointer = "ポインタを含む(&P)";
        internal const string csCaptureOut = "コピー先(&O)";
        internal const string csCaptureClipboard = "クリップボード(&C)";
        internal const string csCaptureJPEG = "JPEG ファイル(&J)";
        internal const string csCaptureBMP = "BMP ファイル(&B)";
        internal const string csCapturePNG = "PNG ファイル(&P)";
        internal const string csCaptureGIF = "GIF ファイル(&G)";
        internal const string csCaptureTIFF = "TIFF ファイル(&T)";
        internal const string csCaptureActive = "アクティブにする(&A)";
        internal const string csCaptureNoPanel = "背景を調整しない(&N)";
        internal const string csCaptureBGA = "全体背景色を設定する(&E)";
        internal const string csCaptureBGG = "ガラス背景色を設定する(&G)";
        internal const string csCaptureResetNum = "番号をリセットする(&R)";
        internal const string csCaptureDelay = "時間差(&D)";
        internal const string csCaptureSound = "コピー時に音で通知する(&A)";

        private int dgActiveSelectionChangedCount;
        private bool bSortActiveReq;

        private Brush brBackLimit;
        private Pen pnGrid;

        private SolidBrush brAscending;
        private SolidBrush brDescending;

        private NetPerf netReporter;

        internal static Sound SoundA;
        internal static TooltipA TipA;

        private DateTime dtDgActiveKey;
        private string sDgActive;
        private Rectangle DgActiveBounds;

        private static DateTime dtBoot;
        private static string sBoot;

        private bool bMenuProcHack;
        private string sProcHack;
        private bool bMenuProcExpl;
        private string sProcExpl;

        /// <summary>
        /// Setting this pushes the value to the system-state panel, or to CSysState when no panel
        /// exists. A true value also clears tip-only mode.
        /// </summary>
        internal bool bShowText
        {
            get { return bShowText_; }
            set
            {
                // True only on a false-to-true change. Example: false→true gives old = true.
                // true→true and any change to false give old = false, so the list refresh at the
                // end runs only when text is switched on.
                bool old = !bShowText_ & value;
                bShowText_ = value;
                if (value)
                {
                    // Writes the backing field directly, which avoids re-entering bShowTipOnly's
                    // setter.
                    bShowTipOnly_ = false;
                }
                if (oSysState != null)
                {
                    // Labels are emptied only when the panel switches from hidden to shown text,
                    // so stale values are not displayed before the next update.
                    if (value && !oSysState.ShowText)
                    {
                        foreach (Label la in oSysState.laaText)
                        {
                            la.Text = null;
                        }
                    }
                    oSysState.ShowText = value;
                    oSysState.ShowTextE = value;
                    oSysState.ShowTextChange();
                }
                else
                {
                    // With no panel instance, only the static flag is recorded.
                    CSysState.ShowTextE = value;
                }
                // Reads the property, which now returns the value just assigned.
                if (!bShowText && bExtendActive)
                {
                    OffShowText();
                }
                if (old) { bUpdateListIf(); }
            }
        }

        private bool bShowTipOnly_;
        /// <summary>
        /// Setting true clears bShowText_ through the backing field. This bypasses bShowText's
        /// setter, so the panel, OffShowText and the list refresh are not triggered. Setting false
        /// leaves text display unchanged.
        /// </summary>
        private bool bShowTipOnly
        {
            get { return bShowTipOnly_; }
            set
            {
                bShowTipOnly_ = value;
                if (value)
                {
                    bShowText_ = false;
                }
            }
        }

        /// <summary>
        /// Set-only property. True means sorting is active, false means it is paused.
        /// </summary>
        private bool bSortActive
        {
            set
            {
                // An unchanged value returns early, so headers are not repainted and tmHome is not
                // restarted needlessly.
                if (bSortActive_ == value) { return; }
                // In WinForms, header cell BackColor is ignored while EnableHeadersVisualStyles is
                // true. Styles are therefore turned off whenever colours must show: when paused,
                // or when bColorSort is on.
                dgActive.EnableHeadersVisualStyles = value & !bColorSort;
                // Active headers blend into the grid background. Paused headers get oColorPause.
                Color cl = value ? dgActive.BackgroundColor : oColorPause;
                // '==' binds tighter than '&', so this reads bColorSort & (iSortActive == -1).
                // With bColorSort on and no sorted column, the top-left cell keeps its colour.
                if (!(bColorSort & iSortActive == -1))
                {
                    dgActive.TopLeftHeaderCell.Style.BackColor = cl;
                }
                foreach (DataGridViewColumn col in dgActive.Columns)
                {
                    // With bColorSort on, the sorted column's header is skipped, so it keeps the
                    // colour that marks the sort.
                    if (!(bColorSort & iSortActive == col.Index))
                    {
                        col.HeaderCell.Style.BackColor = cl;
                    }
                }
                // The field is stored only after the headers are coloured.
                bSortActive_ = value;
                if (value)
                {
                    RestartTmHomeIf();
                }
                else
                {
                    // Pausing stops tmHome outright. Resuming goes through RestartTmHomeIf
                    // instead.
                    tmHome.Stop();
                }
            }
        }

        /// <summary>
        /// Milliseconds, stored in tmUpdateView.Interval.
        /// </summary>
        internal int nUpdateInterval
        {
            get { return tmUpdateView.Interval; }
            set
            {
                // An unchanged value returns before any chart gets a separator, so re-applying the
                // same interval leaves no mark.
                if (value == tmUpdateView.Interval)
                {
                    return;
                }
                tmUpdateView.Interval = value;
                // Converts to seconds for the separator label: 2000 gives "2" and 500 gives "0.5".
                // The timer is updated first, so the charts, tooltip and watch and monitor windows
                // all see the new interval.
                SetChartSep(EChartSep.All, string.Format("更新周期変更 {0} 秒", value * 1E-3));
                SetChartTooltip();
                ufWatch.UpdateViewIntervalChanged(value);
                ufMonitor.UpdateViewIntervalChanged(value);
            }
        }

        private EDispItem eDispItem_;
        private EDispItem eDispItem
        {
            // Assigns the backing field first, because the chain below reads the getter. Any value
            // other than Phys, Commit, Io or Disk selects chartNet.
            set
            {
                eDispItem_ = value;
                chartRight =
                    (eDispItem == EDispItem.Phys) ? chartPhys
                    : (eDispItem == EDispItem.Commit) ? chartCommit
                    : (eDispItem == EDispItem.Io) ? chartIo
                    : (eDispItem == EDispItem.Disk) ? chartDisk : chartNet;
            }
            get { return eDispItem_; }
        }

        /// <summary>
        /// The chart chosen by the eDispItem setter.
        /// </summary>
        private StripChartEx chartRight;

        internal static StripChartEx chartCpu;
        internal static StripChartEx chartPhys;
        internal static StripChartEx chartCommit;
        internal static StripChartEx chartIo;
        internal static StripChartEx chartDisk;
        internal static StripChartEx chartNet;

        private ColorDialogWithTitle cdColor;

        internal static StripChartEx[] chartRights;
        internal static StripChartEx[] chartAll;

        internal static ufSysState oSysState;

        internal static int ChartDataLen;

        private static PropertyInfo pinfPnDblBuf;
        private static PropertyInfo pinfDgDblBuf;

        internal static DataGridViewColumn[] oaNumColumn;
        internal static string[] saNumColumn;
        internal static object[] oaWatchTypeProc;
        internal static StripChartDbl chartWatchProc;
        internal static StripChartDbl chartWatchSys;
        internal static CWatchStg oWatchProcStg;
        internal static CWatchStg oWatchSysStg;
        internal static ufWatch oWatchProc;
        internal static ufWatch oWatchSys;

        internal static string[] saWatchS;
        internal static object[] oaWatchTypeSys;

        private bool bNoSysPanelShow;

        internal static string sAppData;
        internal static bool bWatchDataClear;

        internal static int BorderLR;
        internal static int BorderTB;

        internal static DataGridViewColumn coCpuS;
        internal static DataGridViewColumn coCpuUserDeltaS;
        internal static DataGridViewColumn coCpuKernelDeltaS;
        internal static DataGridViewColumn coCpuTatalDeltaS;

        private Bitmap oBtWatchProc;

        private Label laStatus;
        /// <summary>
        /// Its Interval backs nUpdateInterval. Set it through that property so the charts and the
        /// watch and monitor windows are notified.
        /// </summary>
        internal System.Windows.Forms.Timer tmUpdateView;
        private System.Windows.Forms.Timer tmWaitExecute;
        private TabPage tpInformation;
        private Label laAbout;
        private Button btHelp;
        private TabPage tpSchedule;
        private Button btSchedule;
        private GroupBox grSchedule;
        private Label laAfter;
        private NumericUpDown nudAfter;
        private Button btSecond;
        private Button btMinute;
        private Button btHour;
        private DateTimePicker dpSchedule;
        private Label laIni;
        private Label laTimeout;
        private CheckBox cxSchedCond;
        private NumericUpDown nudTimeOut;
        private CheckBox cxNoDialog;
        private TabPage tpSettings;
        private CheckBox cxCloseAfter;
        private Label laIniSave0;
        private CheckBox cxNotBattery;
        private CheckBox cxIgnoreNotShare;
        private CheckBox cxIgnoreSave;
        private Label laCommand;
        private TextBox tbCommand;
        private CheckBox cxTopMost;
        private CheckBox cxNetwork;
        private CheckBox cxForceHung;
        private CheckBox cxForce;
        private GroupBox grMode;
        private RadioButton rbPowerOff;
        private RadioButton rbStandby;
        private RadioButton rbHibernate;
        private RadioButton rbShutdown;
        private RadioButton rbReboot;
        private RadioButton rbLogoff;
        private Label laInterval;
        private Label laWaitTime;
        private TabPage tpIgnore;
        private ListView lvIgnore;
        private ColumnHeader colName;
        private ColumnHeader colDateEntry;
        private ColumnHeader colPathIgnore;
        private Label laIgnore;
        private Button btRemove;
        private TabPage tpWait;
        private Label laStatus2;
        private Button btExecute;
        private Button btIgnore;
        private Label laIndicator;
        private TabControl tabWellaRex;
        private GroupBox grDialog;
        private Label laFromNow;
        private Label laBattery;
        private NumericUpDown nudBattery;
        private NotifyIcon niWellaRex;
        internal Button btCheck;
        internal ContextMenuStrip ctMenu;
        private Label laScrollTop;
        private Button btWatchProc;
        internal ToolTip ttGeneral;
        private Label laReset;
        private CheckBox cxShowEach;
        private ComboBox cmIgnoreValid;
        private CheckBox cxStrFrame;
        private Panel pnCpu;
        private Panel pnRight;
        private RichTextBox rtHelp;
        /// <summary>
        /// Its header colours and EnableHeadersVisualStyles are changed by the bSortActive setter.
        /// </summary>
        internal DataGridViewA dgActive;
        internal NumericUpDown nudWaitTime;
        internal NumericUpDown nudUpdateView;
        internal CheckBox cxExtend;
        internal Label laWait;
        internal CheckBox cxTimer;
        internal CheckBox cxAllProcess;
        private PictureBox pbWatchProc;
        /// <summary>
        /// Stopped when sorting is paused and restarted through RestartTmHomeIf when sorting
        /// resumes.
        /// </summary>
        private System.Windows.Forms.Timer tmHome;
        private DataGridViewTextBoxColumn coDescription;
        private DataGridViewTextBoxColumn coCompany;
        private DataGridViewTextBoxColumn coFile;
        private DataGridViewTextBoxColumn coCertify;
        private DataGridViewTextBoxColumn coSession;
        private DataGridViewTextBoxColumn coPid;
        private DataGridViewTextBoxColumn coDate;
        private DataGridViewTextBoxColumn coCmdLine;
        private DataGridViewTextBoxColumn coPriority;
        private DataGridViewTextBoxColumn coCpuCycle;
        private DataGridViewTextBoxColumn coCpuUser;
        private DataGridViewTextBoxColumn coCpuKernel;
        private DataGridViewTextBoxColumn coCpuTime;
        private DataGridViewTextBoxColumn coCpuCycleDelta;
        private DataGridViewTextBoxColumn coCpuUserDelta;
        private DataGridViewTextBoxColumn coCpuKernelDelta;
        private DataGridViewTextBoxColumn coCpuTatalDelta;
        private DataGridViewTextBoxColumn coCpu;
        private DataGridViewTextBoxColumn coPrivate;
        private DataGridViewTextBoxColumn coPrivatePeak;
        private DataGridViewTextBoxColumn coVirtual;
        private DataGridViewTextBoxColumn coVirtualMax;
        private DataGridViewTextBoxColumn coWsPrivate;
        private DataGridViewTextBoxColumn coWs;
        private DataGridViewTextBoxColumn coWsMax;
        private DataGridViewTextBoxColumn coContextSwitch;
        private DataGridViewTextBoxColumn coContextSwitchesDelta;
        private DataGridViewTextBoxColumn coPageFault;
        private DataGridViewTextBoxColumn coHardFault;
        private DataGridViewTextBoxColumn coIoReadCount;
        private DataGridViewTextBoxColumn coIoWriteCount;
        private DataGridViewTextBoxColumn coIoOtherCount;
        private DataGridViewTextBoxColumn coIoRead;
        private DataGridViewTextBoxColumn coIoWrite;
        private DataGridViewTextBoxColumn coIoOther;
        private DataGridViewTextBoxColumn coIoTotal;
        private DataGridViewTextBoxColumn coIoReadDelta;
        private DataGridViewTextBoxColumn coIoWriteDelta;
        private DataGridViewTextBoxColumn coIoOtherDelta;
        private DataGridViewTextBoxColumn coIoTotalDelta;
        private DataGridViewTextBoxColumn coDiskReadCount;
        private DataGridViewTextBoxColumn coDiskWriteCount;
        private DataGridViewTextBoxColumn coDiskFlashCount;
        private DataGridViewTextBoxColumn coDiskRead;
        private DataGridViewTextBoxColumn coDiskWrite;
        private DataGridViewTextBoxColumn coDiskTotal;
        private DataGridViewTextBoxColumn coDiskReadDelta;
        private DataGridViewTextBoxColumn coDiskWriteDelta;
        private DataGridViewTextBoxColumn coDiskTotalDelta;
        internal DataGridViewTextBoxColumn coNetReceive;
        internal DataGridViewTextBoxColumn coNetSend;
        internal DataGridViewTextBoxColumn coNetTotal;
        internal DataGridViewTextBoxColumn coNetReceiveDelta;
        internal DataGridViewTextBoxColumn coNetSendDelta;
        internal DataGridViewTextBoxColumn coNetTotalDelta;
        private DataGridViewTextBoxColumn coThreads;
        private DataGridViewTextBoxColumn coHandles;
        private DataGridViewTextBoxColumn coPpid;
    }
}
