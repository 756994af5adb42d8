/*
 * Starts the program as a single-instance Windows Forms application and provides shared helpers
 * for the help file, window tagging, DPI scaling and delays. Main sets up the DPI query delegate
 * and message-box defaults, measures the primary screen's DPI, and reads the leading command-line
 * options. It then uses a global named mutex to choose between running the ufWellaRex form and
 * bringing an already running copy to the front. The DPI fields filled by PrepareDpiScalinng are
 * read later by DpiScl, DpiUnS and the SetForDpiScaling helpers, which return unscaled values
 * until that has run. SetUSERDATA marks a window with a value that EnumWin looks for when a second
 * copy searches for the first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Library;
using Win32Api;

namespace WellaRex
{
    static class WellaRex
    {
        internal const int cnFail = 1;
        internal const int cnSuccess = 0;
        internal const string csAoAcMsg = "参考： この PC はモダン（コネクテッド）スタンバイに対応しています。スタンバイを要求すると画面は消えますが、活動は直ぐには停止しません。（直ぐに活動を停止させたい場合は［休止］などを選びます）\r\n\r\nモダン・スタンバイで、今後このメッセージを表示しないようにしますか？\r\n［はい］モダン・スタンバイで今後表示しない\r\n［いいえ］モダン・スタンバイで今後も表示する\r\n［キャンセル］キャンセルする";
        internal const int FormMargin = 30;
        /// <summary>
        /// Baseline DPI that counts as 100 % scale; an effective DPI of 144 gives a scale of 1.5.
        /// </summary>
        internal const float cfStdDpi = 96F;

        internal static int nMode = -1;

        internal static string sProductName = Application.ProductName;
        internal static string sMyName = Path.GetFileNameWithoutExtension(Application.ExecutablePath); // Assembly name
        /// <summary>
        /// Result slot for EnumWin: it holds the tagged window found during the last EnumWindows
        /// call, and stays zero when none is found.
        /// </summary>
        static IntPtr hEnumWindow = IntPtr.Zero;

        internal static ufWellaRex oUfWellaRex = null;
        internal static bool bPermitDuplicate = false;
        /// <summary>
        /// Becomes Main's exit code; it changes to cnSuccess only after Application.Run returns
        /// normally.
        /// </summary>
        internal static int nReturn = cnFail;
        internal static bool bPriority = true;
        static bool bWait = false;

        [STAThread]
        static int Main(string[] sArgs)
        {
            CMy.Initialize();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // iOsVersion packs major and minor as major*1000+minor, so 6.1 gives 6001 and takes
            // this branch; the fallback delegate always reports 96 DPI and success.
            if (iOsVersion < 6003) {
                GetDpiForMonitor = (IntPtr hMon, W32.MDT_DPI dpiType, out int dpiX, out int dpiY) => {
                    dpiX = 96;
                    dpiY = 96;
                    return 0;
                };
            } else {
                // The export is looked up at run time rather than bound statically. The delegate
                // is assigned before PrepareDpiScalinng runs further down.
                hShcore = W32.LoadLibrary("Shcore.dll");
                if (hShcore == IntPtr.Zero)
                    throw new Exception("Main(): LoadLibrary(Shcore.dll) " + W32.sLastWin32Error());
                hGetDpiForMonotor = W32.GetProcAddress(hShcore, "GetDpiForMonitor");
                GetDpiForMonitor = (dlgGetDpiForMonitor)Marshal.GetDelegateForFunctionPointer(hGetDpiForMonotor, typeof(dlgGetDpiForMonitor));
            }

            MsgBoxA.MBIconTitle = Properties.Resources.IB; // To suppress CA1416
            MsgBoxA.MBTitleDefault = sMyName;
            MsgBoxA.MBIconDefault = MsgBoxA.MBIcon.Information;

            PrepareDpiScalinng();
            // A help option has already opened the help, so the program exits with success without
            // taking the mutex or showing the form.
            if (GetArg0(sArgs)) return cnSuccess;

            try {
                // Raising the priority is best effort; any failure is swallowed. The -priority
                // option skips it.
                if (bPriority && CMy.Process.PriorityClass != ProcessPriorityClass.High)
                    CMy.Process.PriorityClass = ProcessPriorityClass.High;
            } catch { }
            // The Global\ prefix puts the mutex in the machine-wide namespace, so copies running
            // in other sessions also see it.
            string sMutex = @"Global\" + sProductName;
            int nId;
            
            try {
                CMy.Mutex = new System.Threading.Mutex(false, sMutex);
            } catch(Exception e) {
                MsgBoxA.MBox($"Mutex({sMutex}) を取得できません。\nError: " + e.Message);
                return cnFail;
            }
            nId = CMy.Process.Id;
            // Each pass ends with a break, except when WaitOne throws and fewer than five passes
            // have been made, or when -wait is set and the 6-second wait timed out. In that second
            // case the loop keeps waiting with no limit.
            for (int nTryCount = 0; ; nTryCount++) {
                if (!bPermitDuplicate) {
                    bool bMutex_WaitOne = false;
                    try { bMutex_WaitOne = CMy.Mutex.WaitOne(bWait ? 6000 : 0); } catch (Exception e2) {
                        if (nTryCount < 5) continue;
                        // Reached on the sixth exception (nTryCount 5); nReturn is still cnFail,
                        // so the process exits with failure.
                        MsgBoxA.MBox($"Mutex.WaitOne({(bWait ? 6000 : 0)}, false) failed {5} times.\r\n{e2.Message}");
                        break;
                    }
                    if (!bMutex_WaitOne && bWait) continue;
                    if (!bMutex_WaitOne) {
                        // 既存インスタ
                        string sThisPath = Path.GetFullPath(Application.ExecutablePath);
                        IntPtr hWnd1st = IntPtr.Zero, hWnd = IntPtr.Zero;
                        int nId1st = -1;
                        // Looks at other processes with the same executable name. A process whose
                        // full path matches this exe wins at once. Otherwise the last one
                        // inspected supplies hWnd and nId1st; processes whose module cannot be
                        // read are skipped by the catch.
                        foreach (Process p in Process.GetProcessesByName(sMyName)) {
                            if (p.Id != nId) {
                                try {
                                    string sProcessPath = Path.GetFullPath(p.MainModule.FileName);
                                    hWnd = p.MainWindowHandle;
                                    nId1st = p.Id;
                                    if (0 == string.Compare(sProcessPath, sThisPath, true)) {
                                        hWnd1st = hWnd;
                                        break;
                                    }
                                } catch { }
                            }
                        }
                        if (hWnd1st == IntPtr.Zero) hWnd1st = hWnd;
                        // When the process has no main window handle (for example a hidden form),
                        // the top-level windows of that process are scanned for one tagged by
                        // SetUSERDATA. If no process was found, nId1st is -1 and no window
                        // matches.
                        if (hWnd1st == IntPtr.Zero) {
                            W32.EnumWindows(new W32.EnumWinCallback(EnumWin), nId1st);
                            hWnd1st = hEnumWindow;
                        }
                        if (hWnd1st != IntPtr.Zero) {
                            if (W32.IsIconic(hWnd1st)) W32.ShowWindowAsync(hWnd1st, W32.SW_RESTORE);
                            W32.ShowWindowAsync(hWnd1st, W32.SW_SHOW);
                            ufWellaRex.bForegroundWin(hWnd1st);
                        }
                        // This copy exits with cnFail after telling the user a copy is already
                        // running.
                        MsgBoxA.MBox(sProductName + " は既に起動しています。" + $"\r\nbWait {bWait}");
                        break;
                    }
                }
                oUfWellaRex = new ufWellaRex();
                // The form reports startup failure through bError; it is closed and
                // Application.Run is skipped, so the exit code stays cnFail.
                if (oUfWellaRex.bError) {
                    try { oUfWellaRex.Close(); } catch { }
                    break;
                }
                Application.Run(oUfWellaRex);
                nReturn = cnSuccess;
                break;
            }
            MsgBoxA.ClearResource();
            CMy.Process.Dispose();
            // ReleaseMutex throws when this thread does not own the mutex, for example when -z
            // skipped WaitOne or another copy held it; the catch ignores that before the handle is
            // closed.
            if (CMy.Mutex != null) {
                try { CMy.Mutex.ReleaseMutex(); } catch { }
                CMy.Mutex.Close();
            }
            return nReturn;

        }

        internal static bool ShowHelp(object oPageOrBm)
        {
            bool b = ShowHelpBody(oPageOrBm, out string sError);
            if (!b) MsgBoxA.MBox(sError);
            return b;
        }

        /// <summary>
        /// Opens the PDF beside the executable (same path, .pdf extension). An int argument opens
        /// that page and a string opens a named destination, both passed to the viewer associated
        /// with .pdf. A null argument opens the file through the shell. If the PDF is missing, a
        /// .pdf.lnk shortcut is started instead. Returns false with sError set on failure.
        /// </summary>
        static bool ShowHelpBody(object oPageOrBm, out string sError)
        {
            string sHelpFile = Path.ChangeExtension(Application.ExecutablePath, ".pdf");
            sError = null;
            // The associated viewer is required even when only the shortcut exists, so with no
            // .pdf association every case fails here.
            string sVwr = AssociatedExecutable(".pdf");
            if (sVwr == null) {
                sError = "ヘルプ・ファイルに関連付けられたプログラムがありません。\r\n" + sHelpFile;
                return false;
            }
            string sFName = Path.GetFileName(sVwr);
            string sArg = null;
            if (File.Exists(sHelpFile)) {
                // ページ表示可能
                if (oPageOrBm != null) {
                    if (oPageOrBm is int) {
                        // ページ
                        string sPage = ((int)oPageOrBm).ToString();
                        // For page 5 the final arguments become /A "page=5=OpenActions" followed
                        // by the quoted help path.
                        sArg = "/A \"page=" + sPage + "=OpenActions\"";
                        sFName += " Page " + sPage;
                    } else if (oPageOrBm is string) {
                        string sBm = (string)oPageOrBm;
                        sArg = "/A \"nameddest=" + sBm + "\"";
                        if (CMy.DevEnv) sFName += " " + sBm;
                    } else {
                        throw new Exception("oPageOrBm はページ番号(int)またはBookmark(string)でなくてはいけない。");
                    }
                    sArg += " \"" + sHelpFile + "\"";
                } else {
                    // With no page or bookmark, the PDF itself is started and the shell picks the
                    // viewer; sArg stays null.
                    sVwr = sHelpFile;
                }
            } else {
                // リンクしかあり得ない
                string sLnk = sHelpFile + ".lnk";
                if (!File.Exists(sLnk)) {
                    sError = "ヘルプ・ファイルが見つかりません。\r\n" + sHelpFile;
                    return false;
                }
                // This note does not make the call fail: the method still goes on and can return
                // true with sError set, and ShowHelp only shows sError on false.
                if (oPageOrBm != null) sError = "リンクでは、ページ、ブックマークの指定は無効です。";
                sVwr = sLnk;
            }

            if (oUfWellaRex != null) {
                string sMsgHelp = "説明書を開いています。";
                if (sFName != null && sFName != "") sMsgHelp += "(" + sFName + ")";
                oUfWellaRex.WriteLabelStatus(sMsgHelp, 3d);
            }
            try {
                // Process.Start can return null when no new process is created, so the result is
                // disposed only if present.
                Process.Start(sVwr, sArg)?.Dispose();
            } catch (Exception e) {
                sError = "ヘルプのビューアを起動できません。\r\n" + e.Message + "\r\n" + sVwr;
                return false;
            }
            return true;
        }

        // 特定の拡張子に関連付けられたプログラムを調べる
        internal static string AssociatedExecutable(string sExt)
        {
            uint nLen = 0;
            // First call with a null buffer only reports the needed length in nLen; zero means no
            // executable is associated with the extension.
            W32.AssocQueryString(W32.AssocF.Init_IgnoreUnknown, W32.AssocStr.Executable, sExt, null, null, ref nLen);
            if (nLen == 0) return null;
            StringBuilder sb = new StringBuilder((int)nLen);
            W32.AssocQueryString(W32.AssocF.Init_IgnoreUnknown, W32.AssocStr.Executable, sExt, null, sb, ref nLen );
            return sb.ToString();
        }

        /// <summary>
        /// EnumWindows callback: returning true keeps enumerating, and false stops once a window of
        /// process nProcId carrying the EUserData.dtm tag has been stored in hEnumWindow.
        /// </summary>
        static bool EnumWin(IntPtr hWnd, int nProcId)
        {
            W32.GetWindowThreadProcessId(hWnd, out uint p);
            if (p != nProcId) return true;

            if (W32.GetWindowLongPtr(hWnd, W32.GWL_USERDATA).ToInt32() != (int)EUserData.dtm) return true;
            hEnumWindow = hWnd;
            return false;
        }

        internal static void SetUSERDATA(IntPtr hWnd, EUserData data = EUserData.dtm)
        {
            // Stores the tag in the window's user data slot so that EnumWin in a later copy can
            // recognise this window. The last-error check below runs only in the development
            // environment.
            W32.SetWindowLongPtr(hWnd, W32.GWL_USERDATA, new IntPtr((int)data));
            if (!CMy.DevEnv) return;
            int e = Marshal.GetLastWin32Error();
            if (e != 0) MsgBoxA.MBox($"SetUSERDATA({data}): {W32.sLastWin32Error(e)}");
        }

        internal static void Activate(IntPtr hWnd) => ufWellaRex.bForegroundWin(hWnd);

        /// <summary>
        /// Consumes options from the front, case-insensitively, and recurses on the rest. "-z
        /// -wait" sets both flags. An unrecognised argument stops processing and returns false, so
        /// in "-z x -wait" the -wait is ignored. Returns true only for a help option, which tells
        /// Main to exit.
        /// </summary>
        static bool GetArg0(string[] sArgs)
        {
            if (sArgs.Length == 0) return false;

            switch(sArgs[0].ToLower()) {
                case "-help":
                case "/help":
                case "/?":
                    ShowHelp(null);
                    return true;
                case "-z":
                    bPermitDuplicate = true;
                    break;
                case "-priority":
                    bPriority = false;
                    break;
                case "-wait":
                    bWait = true;
                    break;
                default:
                    return false;
            }
            if (sArgs.Length == 1) return false;
            string[] a = new string[sArgs.Length - 1];
            Array.Copy(sArgs, 1, a, 0, a.Length);
            return GetArg0(a);
        }

        // Dpi Scaling
        internal static readonly int iOsVersion = Environment.OSVersion.Version.Major * 1000 + Environment.OSVersion.Version.Minor;
        internal static IntPtr hShcore = IntPtr.Zero;
        internal static IntPtr hGetDpiForMonotor = IntPtr.Zero;
        internal delegate int dlgGetDpiForMonitor([In] IntPtr hmonitor, [In] W32.MDT_DPI dpiType, out int dpiX, out int dpiY);
        internal static dlgGetDpiForMonitor GetDpiForMonitor;

        /// <summary>
        /// A null screen means the primary screen. A nonzero result from Util.GetScreenDpi is
        /// treated as an HRESULT: its message goes to error and 96 is returned. Only the horizontal
        /// DPI is returned.
        /// </summary>
        internal static int ScreenDpi(Screen screen, W32.MDT_DPI typ, out string error)
        {
            if (screen == null) screen = Screen.PrimaryScreen;
            int e, dpiX, dpiY;
            e = Util.GetScreenDpi(screen, typ, out dpiX, out dpiY);
            if (e != 0) {
                error = Marshal.GetExceptionForHR(e).Message;
                return 96;
            }
            error = null;
            return dpiX;
        }
        internal static float DpiScale;
        internal static bool DpiScaling;
        internal static int DpiRaw;
        internal static int DpiRawStart;
        internal static int DpiEffective;

        /// <summary>
        /// The raw DPI is recorded twice, with DpiRawStart kept as the startup value. The scale
        /// comes from the effective DPI only when that query succeeded; otherwise it stays 1. The f
        /// != 0 check keeps a zero DPI from zeroing every scaled size.
        /// </summary>
        private static void PrepareDpiScalinng()
        {
            Screen s = Screen.PrimaryScreen;
            DpiRawStart = ScreenDpi(s, W32.MDT_DPI.RAW, out string e);
            if (e != null && CMy.DevEnv) MsgBoxA.MBox("PrepareDpiScaling(): ScreenDpi(RAW): " + e);
            DpiRaw = DpiRawStart;
            DpiEffective = ScreenDpi(s, W32.MDT_DPI.EFFECTIVE, out e);
            if (e != null && CMy.DevEnv) MsgBoxA.MBox("PrepareDpiScaling(): ScreenDpi(EFFECTIVE): " + e);
            DpiScale = 1;
            if (e == null) {
                float f = (float)DpiEffective / cfStdDpi;
                if (f != 0) DpiScale = f;
            }
            DpiScaling = !(DpiScale == 1);
        }

        /// <summary>
        /// Scales ListView columns, DataGridView header and row sizes and column widths in every
        /// nested child control. When menu is true it also scales text boxes in the context menu
        /// and its submenus. Each call multiplies again, so calling it twice on one control scales
        /// twice.
        /// </summary>
        internal static void SetForDpiScalingIf(Control control, bool menu)
        {
            if (!DpiScaling) return;
            SetForDpiScaling(control);
            if (!menu) return;
            ContextMenuStrip cm = control.ContextMenuStrip;
            if (cm != null) SetForDpiScaling(cm.Items);
        }
        private static void SetForDpiScaling(Control control)
        {
            foreach (Control i in control.Controls) {
                if (i is ListView p) {
                    foreach (ColumnHeader c in p.Columns)
                        c.Width = DpiScl(c.Width);
                } else if (i is DataGridView v) {
                    v.ColumnHeadersHeight = DpiScl(v.ColumnHeadersHeight);
                    v.RowHeadersWidth = DpiScl(v.RowHeadersWidth);
                    v.RowTemplate.Height = DpiScl(v.RowTemplate.Height);
                    foreach (DataGridViewColumn c in v.Columns)
                        c.Width = DpiScl(c.Width);
                }
                if (i.Controls.Count > 0) SetForDpiScaling(i);
            }
        }
        private static void SetForDpiScaling(ToolStripItemCollection tsis)
        {
            foreach (ToolStripItem tsi in tsis) {
                if (tsi is ToolStripTextBox t) {
                    t.Width = DpiScl(t.Width);
                } else if (tsi is ToolStripMenuItem m) {
                    if (m.DropDownItems.Count > 0) SetForDpiScaling(m.DropDownItems);
                }
            }
        }

        /// <summary>
        /// Math.Round uses banker's rounding: at scale 1.25, DpiScl(2) is 2 (2.5 rounds to even),
        /// and DpiScl(3) is 4, while DpiUnS(4) gives 3. Values do not always round-trip.
        /// </summary>
        internal static int DpiScl(int v)
        { return DpiScaling ? (int)Math.Round(v * DpiScale) : v; }
        internal static int DpiUnS(int v)
        { return DpiScaling ? (int)Math.Round(v / DpiScale) : v; }

        /// <summary>
        /// Returns a task that completes with true once a one-shot timer fires; the timer disposes
        /// itself in its handler. The task never faults or is cancelled, and System.Timers.Timer
        /// rejects an interval of zero or less with an ArgumentException.
        /// </summary>
        internal static Task Delay(double milliseconds)
        {
            var tcs = new TaskCompletionSource<bool>();
            var timer = new System.Timers.Timer
            {
                Interval = milliseconds,
                AutoReset = false
            };
            timer.Elapsed += (sender, ea) => {
                timer.Dispose();
                tcs.TrySetResult(true);
            };
            timer.Start();
            return tcs.Task;
        }
    }
}
