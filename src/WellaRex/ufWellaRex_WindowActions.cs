/*
 * Carries out the main form's commands on processes, windows, the desktop and the process list's
 * settings. A window command first gets a handle: either hWndClicked, recorded when a menu opened,
 * or the main window of the single selected row's process found by hWndSelected. It then calls a
 * b-prefixed helper that returns success and puts its message in an out string, where an empty
 * string means no error. Menu click handlers read the clicked item's Tag or Text and cut off any
 * "(&" accelerator suffix; they then either toggle a setting field or perform the action and show
 * any message. Column-display sets keep their own widths in the static iaColWidthActive, indexed
 * by iColActive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Library;
using Win32Api;

namespace WellaRex
{
    // Operations on processes, windows and the desktop
    internal partial class ufWellaRex : Form
    {
        private const int cColActMax = 10;
        // Column widths of each column-display set (row header last), parallel to baColActive; empty until the set is left once.
        internal static int[][] iaColWidthActive = { new int[0], new int[0], new int[0], new int[0], new int[0] };
        private bool bInternalProc;
        // Check boxes behind the items of the 他の設定 menu
        private CheckBox[][] afMenuStg => new[] { new[] { cxForce, cxForceHung, cxNetwork, cxIgnoreSave, cxIgnoreNotShare, cxTopMost, cxCloseAfter, cxNotBattery } };

        #region 対象
        // Window of the single selected row's process; a message tells why there is none.
        internal IntPtr hWndSelected(string sMenu, out DataGridViewRow oRow)
        {
            // Only the handle and row are needed here, so the Process from the fuller overload is
            // disposed; oProc is null on every failure path, hence the null-conditional.
            IntPtr hWnd = hWndSelected(sMenu, out oRow, out Process oProc);
            oProc?.Dispose();
            return hWnd;
        }

        internal IntPtr hWndSelected(string sMenu, out DataGridViewRow oRow, out Process oProc)
        {
            // Both outs start null; once a row is selected, oRow stays set even on the failure
            // returns below, while oProc is cleared on all of them.
            oRow = null;
            oProc = null;
            if (dgActive.SelectedRows.Count == 0)
                return IntPtr.Zero;
            oRow = dgActive.SelectedRows[0];
            // The PID cell holds an array of PIDs; more than one selected row or a row with more
            // than one PID is refused, because each action here targets one window.
            int[] aPid = ((CPid)oRow.Cells[coPid.Index].Value).Pids;
            if (dgActive.SelectedRows.Count > 1 || aPid.Length > 1)
            {
                MsgBoxA.MBox($"「{sMenu}」は、同時に複数プロセスを指定できません。");
                return IntPtr.Zero;
            }
            // A null Process back from hProcMainWnd means the PID no longer exists, a non-null one
            // with a zero handle means it has no main window; the message wording below follows
            // which case applies.
            IntPtr hWnd = hProcMainWnd(aPid[0], out oProc, out _);
            if (hWnd != IntPtr.Zero)
                return hWnd;
            MsgBoxA.MBox(sMsgHead(aPid[0].ToString(), ((CName)oRow.HeaderCell.Value).Name) +
                         (oProc == null ? "プロセスが存在しません。" : $"「{sMenu}」の対象となるメイン・ウインドウがありません。"));
            // The Process is disposed and the out cleared, so a caller never gets a disposed
            // object together with a zero handle.
            oProc?.Dispose();
            oProc = null;
            return IntPtr.Zero;
        }

        // Heading of a message about a process (and its window)
        internal string sMsgHead(string sPid, string sName) => $"PID {sPid}  {sName}\n\n";

        /// <summary>
        /// The handle is appended as 8 uppercase hex digits, e.g. 0x1A2B gives "HWND 00001A2B"
        /// after the name.
        /// </summary>
        internal string sMsgHead(string sPid, string sName, IntPtr hWnd) => sMsgHead(sPid, sName + "  HWND " + hWnd.ToString("X8"));

        internal string sMsgHead(DataGridViewRow oRow, IntPtr hWnd) =>
            sMsgHead(((CPid)oRow.Cells[coPid.Index].Value).ToString(), ((CName)oRow.HeaderCell.Value).Name, hWnd);

        /// <summary>
        /// The bits are reinterpreted as unsigned, so a negative value prints as a large number: -1
        /// gives 4294967295.
        /// </summary>
        internal static string sNumUnsigned(int n) => ((uint)n).ToString();
        #endregion

        #region ウインドウ操作
        /// <summary>
        /// Short aliases that map each window command to its menu-item handler.
        /// </summary>
        private void WinNormal() => RestoreWindowItem();
        private void WinMinimize() => MinimizeWindowItem();
        private void WinMaximize() => MaximizeWindowItem();
        private void WinBottom() => BottomWindowItem();
        private void WinTopMost() => TopMostWindowItem();
        private void WinClose() => CloseWindowItem();

        private void TopMostWindowItem()
        {
            // hWndSelected shows its own message on failure, so a zero handle just ends the
            // command.
            IntPtr hWnd = hWndSelected(csMenuTopMost, out var oUseRow);
            if (hWnd == IntPtr.Zero) return;
            TopMostWindow(hWnd, sMsgHead(oUseRow, hWnd));
        }

        private void CloseWindowItem()
        {
            // The overload with the Process is used so bCloseWindow can compare the handle with
            // the process's main window; the Process is disposed after the attempt.
            IntPtr hWnd = hWndSelected(csMenuClose, out var oUseRow, out Process oProc);
            if (hWnd == IntPtr.Zero) return;
            if (!bCloseWindow(hWnd, oProc, out string sRes))
                MsgBoxA.MBox(sMsgHead(oUseRow, hWnd) + sRes);
            oProc.Dispose();
        }

        internal bool bGetWindowInfo(IntPtr hWnd, out int iStyle, out Size oSize, out Point oLoc, out string sError)
        {
            var oInfo = new W32.WINDOWINFO();
            // GetWindowInfo requires cbSize to hold the structure's size before the call.
            oInfo.cbSize = (uint)Marshal.SizeOf(oInfo);
            bool b = W32.GetWindowInfo(hWnd, ref oInfo);
            // The error text is read right after the failing call. The outs are filled even on
            // failure, so callers must check the return value before using them.
            sError = b ? "" : "GetWindowInfo(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
            iStyle = (int)oInfo.dwStyle;
            // Size and location come from the whole window rectangle, frame included:
            // (100,50)-(900,650) gives 800x600 at (100,50).
            oSize = new Size(oInfo.rcWindow.Right - oInfo.rcWindow.Left, oInfo.rcWindow.Bottom - oInfo.rcWindow.Top);
            oLoc = new Point(oInfo.rcWindow.Left, oInfo.rcWindow.Top);
            return b;
        }

        // ShowWindowAsync reports the previous visibility, not success, so only a vanished window is an error.
        private static bool bShowWindow(IntPtr hWnd, int nCmdShow, out string sInf)
        {
            sInf = W32.IsWindow(hWnd) ? "" : "ウインドウが存在しません。";
            if (sInf == "")
                W32.ShowWindowAsync(hWnd, nCmdShow);
            return sInf == "";
        }

        internal bool bRestoreWindow(IntPtr hWnd, out string sInf) => bShowWindow(hWnd, W32.SW_RESTORE, out sInf);
        internal bool bMinimizeWindow(IntPtr hWnd, out string sInf) => bShowWindow(hWnd, 6/*SW_MINIMIZE*/, out sInf);
        internal bool bMaximizeWindow(IntPtr hWnd, out string sInf) => bShowWindow(hWnd, 3/*SW_MAXIMIZE*/, out sInf);

        // 確認: the window is brought up (restored if minimized) in front.
        internal bool bCheckWindow(IntPtr hWnd, out string sInf)
        {
            // A minimized window is restored first, and a failed restore returns its message as
            // is; otherwise bringing the window to the foreground decides success.
            if (W32.IsIconic(hWnd) && !bRestoreWindow(hWnd, out sInf))
                return false;
            sInf = bForegroundWin(hWnd) ? "" : "ウインドウをアクティブにできません。";
            return sInf == "";
        }

        private static bool bSetWindowPos(IntPtr hWnd, IntPtr hAfter, int x, int y, int cx, int cy, uint uFlags, out string sInf)
        {
            // SetWindowPos returns false on failure, and the message then carries the last Win32
            // error text.
            sInf = W32.SetWindowPos(hWnd, hAfter, x, y, cx, cy, uFlags) ? "" : "SetWindowPos(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
            return sInf == "";
        }

        /// <summary>
        /// 0x0013 is SWP_NOSIZE (1) | SWP_NOMOVE (2) | SWP_NOACTIVATE (0x10), so only the Z order
        /// changes and the zero position and size arguments are ignored.
        /// </summary>
        internal bool bBottomWindow(IntPtr hWnd, out string sInf) =>
            bSetWindowPos(hWnd, (IntPtr)1/*HWND_BOTTOM*/, 0, 0, 0, 0, 0x0013/*SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE*/, out sInf);

        // Switches 常に最前面 over; errors are shown after the heading sInf.
        internal void TopMostWindow(IntPtr hWnd, string sInf = null)
        {
            // The current WS_EX_TOPMOST bit decides the direction: set moves the window out of the
            // topmost band, clear puts it in. A null sInf concatenates as empty, so the error
            // alone is shown.
            bool bTopMost = (W32.GetWindowExStyle(hWnd) & 0x8/*WS_EX_TOPMOST*/) != 0;
            if (!bSetWindowPos(hWnd, bTopMost ? W32.HWND_NOTOPMOST : W32.HWND_TOPMOST, 0, 0, 0, 0, 0x0013, out string sErr))
                MsgBoxA.MBox(sInf + sErr);
        }

        // The main window is closed as Process.CloseMainWindow does, any other window gets WM_CLOSE.
        internal bool bCloseWindow(IntPtr hWnd, Process oProc, out string sInf)
        {
            try
            {
                // SendNotifyMessage returns without waiting when the window belongs to another
                // thread, so a hung target cannot block this one; success only means the message
                // was sent, not that the window closed. Process members can throw, e.g. after the
                // process exits, hence the catch.
                bool b = oProc != null && oProc.MainWindowHandle == hWnd ? oProc.CloseMainWindow()
                                                                         : W32.SendNotifyMessage(hWnd, 0x0010/*WM_CLOSE*/, 0, 0);
                sInf = b ? "" : "ウインドウを閉じられません。";
            }
            catch (Exception ex) { sInf = ex.Message; }
            return sInf == "";
        }

        // 手動: the window's own keyboard move/size mode (WM_SYSCOMMAND), after a usage note unless turned off.
        internal bool bMoveWindow(IntPtr hWnd, out string sInf) => bSysCommand(hWnd, 0xF010/*SC_MOVE*/, bNoMoveUsage, "移動", out sInf);
        internal bool bResizeWindow(IntPtr hWnd, out string sInf) => bSysCommand(hWnd, 0xF000/*SC_SIZE*/, bNoResizeUsage, "サイズを変更", out sInf);

        private bool bSysCommand(IntPtr hWnd, uint uSC, bool bNoUsage, string sWhat, out string sInf)
        {
            if (!bNoUsage)
                MsgBoxA.MBox($"矢印キーかマウスで{sWhat}し、Enter キーで確定します。\nEsc キーで取り消します。");
            // The window is activated before the system command is sent; SendNotifyMessage lets
            // this thread go on without waiting while the target runs its move or size loop.
            if (!bForegroundWin(hWnd))
                sInf = "ウインドウをアクティブにできません。";
            else if (!W32.SendNotifyMessage(hWnd, (uint)WM.SYSCOMMAND, uSC, 0))
                sInf = "SendNotifyMessage(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
            else
                sInf = "";
            return sInf == "";
        }

        // Moves the window's edges from oFrom to oTo: nAnime 0 at once, 1 all edges in steps of nStep px,
        // 2 the left/right edges first and then the top/bottom ones; nPause ms between steps.
        private static bool bAnimeWindow(IntPtr hWnd, W32.RECT oFrom, W32.RECT oTo, int nAnime, int nStep, int nPause, out string sInf)
        {
            // c holds the current edges and t the targets, both in Left, Top, Right, Bottom order,
            // so indices 0 and 2 are horizontal, 1 and 3 vertical.
            int[] c = { oFrom.Left, oFrom.Top, oFrom.Right, oFrom.Bottom }, t = { oTo.Left, oTo.Top, oTo.Right, oTo.Bottom };
            // Mode 2 runs two phases (left/right, then top/bottom); any other mode runs one phase
            // over all four edges.
            int[][] aPhase = nAnime == 2 ? new[] { new[] { 0, 2 }, new[] { 1, 3 } } : new[] { new[] { 0, 1, 2, 3 } };
            foreach (int[] aEdge in aPhase)
            {
                // s snapshots the edges at the start of each phase, so every step interpolates
                // from a fixed start instead of compounding; phase two starts where phase one
                // ended.
                int[] s = (int[])c.Clone();
                int nMax = aEdge.Max(k => Math.Abs(t[k] - s[k]));
                // The step count is the largest edge travel divided by nStep, rounded up, and at
                // least 1; mode 0 or a non-positive step gives one jump. Example: edges moving 0,
                // 250, 0, 250 px with nStep 100 give n = (250+99)/100 = 3, and the moving edges
                // advance by 83, 166, then 250 px.
                int n = nAnime == 0 || nStep <= 0 ? 1 : Math.Max(1, (nMax + nStep - 1) / nStep);
                for (int i = 1; i <= n; i++)
                {
                    foreach (int k in aEdge)
                        c[k] = s[k] + (t[k] - s[k]) * i / n;
                    // Width and height are recomputed from the interpolated edges at each step;
                    // 0x0014 is SWP_NOZORDER (4) | SWP_NOACTIVATE (0x10). A failure stops the
                    // animation with the window left at its last step.
                    if (!bSetWindowPos(hWnd, IntPtr.Zero, c[0], c[1], c[2] - c[0], c[3] - c[1], 0x0014/*SWP_NOZORDER | SWP_NOACTIVATE*/, out sInf))
                        return false;
                    // There is no pause after the last step, so a single jump never sleeps;
                    // otherwise the calling thread is blocked for about (n-1) × nPause ms per
                    // phase.
                    if (i < n)
                        Thread.Sleep(nPause);
                }
            }
            sInf = "";
            return true;
        }

        // Window of the menu: hWndClicked, set when the menu opened (main list or window list).
        private IntPtr hWndMenu(string sMenu) => hWndClicked != IntPtr.Zero ? hWndClicked : hWndSelected(sMenu, out _);

        private void ShowClickedError(IntPtr hWnd, string sInf)
        {
            // An empty message means success, so nothing is shown.
            if (sInf == "") return;
            string sPid = "", sName = "";
            // Reading the Process can throw, e.g. once it has exited; the empty catch leaves PID
            // and name blank so the error itself is still shown.
            try { sPid = oProcClicked.Id.ToString(); sName = oProcClicked.ProcessName; } catch { }
            MsgBoxA.MBox(oThisClicked, sMsgHead(sPid, sName, hWnd) + sInf);
        }

        // 移動する: 手動, 左/中/右, 上/中/下, 両方向 (左上 … 右下, 中央) within the work area, ジャンプ = no animation.
        private void MoveMenuItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Tag takes precedence over Text, and the "(&" accelerator suffix is cut off, so an
            // item "上(&U)" compares as "上".
            string s = e.ClickedItem.Tag as string ?? e.ClickedItem.Text;
            int iAcc = s.IndexOf("(&");
            if (iAcc >= 0) s = s.Substring(0, iAcc);
            // An empty name or the 両方向 submenu item itself does nothing; ジャンプ only toggles
            // nAnimeMove between 0 (jump) and 1 (animated).
            if (s == "" || s == "両方向") return;
            if (s == "ジャンプ")
            {
                nAnimeMove = nAnimeMove == 0 ? 1 : 0;
                return;
            }
            IntPtr hWnd = hWndMenu(csMenuMove);
            if (hWnd == IntPtr.Zero) return;
            string sInf;
            if (s == "手動")
            {
                bMoveWindow(hWnd, out sInf);
                ShowClickedError(hWnd, sInf);
                return;
            }
            // The current outer rectangle supplies the size, which is kept; only x, y or both
            // change.
            var oR = new W32.RECT();
            if (!W32.GetWindowRect(hWnd, ref oR))
            {
                ShowClickedError(hWnd, "GetWindowRect(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error()));
                return;
            }
            int w = oR.Right - oR.Left, h = oR.Bottom - oR.Top, x = oR.Left, y = oR.Top;
            // "左右:中" and the two-character items name the horizontal place first; a lone 上/中/下 is vertical.
            string sH = s.StartsWith("左右:") ? s.Substring(3) : s.Length == 2 ? s.Substring(0, 1) : "左右".Contains(s) ? s : null;
            // Examples: "右" gives sH 右 and sV null (only x moves); "上" gives sH null and sV 上;
            // "右下" gives 右 and 下; "中央" has length 2, so sH is 中 and sV is forced to 中; "左右:中"
            // gives sH 中 and sV null.
            string sV = s == "中央" ? "中" : s.Length == 2 ? s.Substring(1) : sH == null ? s : null;
            // 中 centres the window: with a work area at Left 0 and Width 1920 and a window 800
            // wide, x = (1920-800)/2 = 560, while 右 gives 1920-800 = 1120.
            if (sH != null) x = sH == "左" ? oWkArea.Left : sH == "右" ? oWkArea.Right - w : oWkArea.Left + (oWkArea.Width - w) / 2;
            if (sV != null) y = sV == "上" ? oWkArea.Top : sV == "下" ? oWkArea.Bottom - h : oWkArea.Top + (oWkArea.Height - h) / 2;
            var oTo = new W32.RECT { Left = x, Top = y, Right = x + w, Bottom = y + h };
            // The message from the animation, empty on success, goes straight to ShowClickedError.
            bAnimeWindow(hWnd, oR, oTo, nAnimeMove, nMoveStep, nMovePause, out sInf);
            ShowClickedError(hWnd, sInf);
        }

        // サイズを変更する: RM 手動, RHn / RVn preset n landscape / portrait, RB サイズは縁を含む, RO 1回で変更.
        private void ResizeMenuItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Items without a string Tag, such as submenu headers, are ignored; RB and RO only
            // toggle settings and need no window.
            if (!(e.ClickedItem.Tag is string sTag)) return;
            if (sTag == "RB") { bBorder = !bBorder; return; }
            if (sTag == "RO") { nAnimeRestore = nAnimeRestore == 0 ? 1 : 0; return; }
            IntPtr hWnd = hWndMenu(csMenuResize);
            if (hWnd == IntPtr.Zero) return;
            string sInf;
            if (sTag == "RM")
            {
                bResizeWindow(hWnd, out sInf);
                ShowClickedError(hWnd, sInf);
                return;
            }
            // The tag from its third character on is the preset index, so "RH2" uses lrResize[2]
            // as is and "RV2" uses the same preset with width and height swapped.
            ResizeInfo oRi = lrResize[int.Parse(sTag.Substring(2))];
            bool bV = sTag[1] == 'V';
            int w = bV ? oRi.Height : oRi.Width, h = bV ? oRi.Width : oRi.Height;
            var oInfo = new W32.WINDOWINFO();
            oInfo.cbSize = (uint)Marshal.SizeOf(oInfo);
            if (!W32.GetWindowInfo(hWnd, ref oInfo))
            {
                ShowClickedError(hWnd, "GetWindowInfo(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error()));
                return;
            }
            W32.RECT oR = oInfo.rcWindow;
            // Without 縁を含む the size is the client area's, so the frame is added.
            if (!bBorder)
            {
                // The frame is the window size minus the client size: a 1024x768 preset on a
                // window whose frame adds 16 px across and 39 px down becomes 1040x807.
                w += oR.Right - oR.Left - (oInfo.rcClient.Right - oInfo.rcClient.Left);
                h += oR.Bottom - oR.Top - (oInfo.rcClient.Bottom - oInfo.rcClient.Top);
            }
            // The top-left stays unless the window would leave the work area.
            int x = Math.Max(oWkArea.Left, Math.Min(oR.Left, oWkArea.Right - w));
            // Example: work-area bottom 1040, height 807 and top 400 give min(400, 233) = 233, so
            // the window moves up; a height larger than the work area makes the lower bound win,
            // and y becomes the work area's top.
            int y = Math.Max(oWkArea.Top, Math.Min(oR.Top, oWkArea.Bottom - h));
            var oTo = new W32.RECT { Left = x, Top = y, Right = x + w, Bottom = y + h };
            // nAnimeRestore, toggled by RO, chooses between one jump (0) and stepwise resizing
            // (1).
            bAnimeWindow(hWnd, oR, oTo, nAnimeRestore, nResizeStep, nResizePause, out sInf);
            ShowClickedError(hWnd, sInf);
        }

        // Callback of EnumThreadWindows (bGetVisibleWinList): shown, not minimized and not cloaked windows go to lhVisible.
        internal static bool EnumWinVisible(IntPtr hWnd, int lParam)
        {
            // Returning true continues the enumeration; hidden or minimized windows are skipped
            // without being recorded.
            if (!W32.IsWindowVisible(hWnd) || W32.IsIconic(hWnd))
                return true;
            // A failed DWM query stops the enumeration by returning false and records in
            // sEnumWinError which call and window failed.
            if (W32.DwmGetWindowAttribute(hWnd, W32.DWMWA.CLOAKED, out int nCloaked, Marshal.SizeOf<int>()) != 0)
            {
                This.sEnumWinError = "DwmGetWindowAttribute(0x" + hWnd.ToString("X") + ", CLOAKED)";
                return false;
            }
            // A cloaked window (nonzero value) has the visible style but is not drawn, e.g. when
            // it is on another virtual desktop, so it is left out.
            if (nCloaked == 0)
                This.lhVisible.Add(hWnd);
            return true;
        }

        // 全て最小化する: every shown window that has a minimize box, except oOwner, which stays for the undo.
        internal void MinWinAll(Form oOwner)
        {
            // The owner's handle is read once, outside the callback, and compared with every
            // enumerated top-level window.
            IntPtr hOwner = oOwner.Handle;
            W32.EnumWindows((hWnd, l) =>
            {
                // Windows already minimized are skipped, so the undo will not restore windows that
                // were minimized before; the Contains check keeps a window listed once across
                // repeated calls.
                if (hWnd != hOwner && W32.IsWindowVisible(hWnd) && !W32.IsIconic(hWnd) && (W32.GetWindowStyle(hWnd) & 0x00020000/*WS_MINIMIZEBOX*/) != 0)
                {
                    // SW_SHOWMINNOACTIVE minimizes without activating, so focus does not jump
                    // between windows during the sweep.
                    W32.ShowWindowAsync(hWnd, 7/*SW_SHOWMINNOACTIVE*/);
                    if (!lhMinAll.Contains(hWnd))
                        lhMinAll.Add(hWnd);
                }
                return true;
            }, 0);
        }

        // 全て最小化を戻す: restored bottom-up, so the top window ends up on top again.
        internal void UndoMinAll()
        {
            // Only windows still minimized are restored, so a window already brought back is left
            // as it is; the list is cleared afterwards in every case.
            for (int i = lhMinAll.Count - 1; i >= 0; i--)
                if (W32.IsIconic(lhMinAll[i]))
                    W32.ShowWindowAsync(lhMinAll[i], W32.SW_RESTORE);
            lhMinAll.Clear();
        }
        #endregion

        #region プロセス操作
        private void ChangePriorityClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The priority class comes from the item's Tag; an item without one, or a null
            // process, ends the command.
            if (!(e.ClickedItem.Tag is ProcessPriorityClass ePriority)) return;
            Process oPs = oSelectedProcess(out string sProc, csMenuPriority);
            if (oPs == null) return;
            // Setting PriorityClass can throw, for example without access rights; the error is
            // shown and the Process is disposed either way.
            try { oPs.PriorityClass = ePriority; }
            catch (Exception ex) { MsgBoxA.MBox(sProc + "\n優先順を変更できません。\n" + ex.Message); }
            finally { oPs.Dispose(); }
        }

        private void KillProcessItem()
        {
            Process oPs = oSelectedProcess(out string sProc, csMenuKill);
            if (oPs == null) return;
            try
            {
                // The default is the second button, Cancel, so pressing Enter does not kill the
                // process; the list is refreshed only after a kill, and Kill can throw if the
                // process has exited or access is denied.
                if (MsgBoxA.MBox(sProc + " を強制終了しますか。", MsgBoxA.MBBtns.OKCancel, MsgBoxA.MBDBtn.Bt2) == DialogResult.OK)
                {
                    oPs.Kill();
                    bUpdateListIf();
                }
            }
            catch (Exception ex) { MsgBoxA.MBox(sProc + "\n強制終了できません。\n" + ex.Message); }
            finally { oPs.Dispose(); }
        }

        // Suspended state of a thread from the system's thread list: 1 when waiting as suspended, else 0.
        private bool bGetSuspendCount(uint uThreadId, out int nCount)
        {
            nCount = 0;
            // The buffer starts at 256 KB; on InfoLengthMismatch it is freed and reallocated at
            // the reported size plus 4 KB, because the process list can grow between the two
            // calls.
            int nLen = 0x40000;
            IntPtr p = IntPtr.Zero;
            try
            {
                W32.NTSTATUS st;
                while (true)
                {
                    p = Marshal.AllocHGlobal(nLen);
                    st = W32.NtQuerySystemInformation(W32.SYSINFCLS.SystemProcessInformation, p, nLen, out int nNeed);
                    if (st != W32.NTSTATUS.InfoLengthMismatch) break;
                    Marshal.FreeHGlobal(p);
                    p = IntPtr.Zero;
                    nLen = nNeed + 0x1000;
                }
                // Any status other than success fails the lookup, with nCount left at 0.
                if (st != W32.NTSTATUS.Success) return false;
                // The buffer is a chain of process records, each followed by NumberOfThreads
                // thread records; thread i of a record lies at the record start plus the process
                // record size plus i times the thread record size.
                int nProc = Marshal.SizeOf(typeof(W32.SYSTEM_PROCESS_INFORMATION)), nThread = Marshal.SizeOf(typeof(W32.SYSTEM_THREAD_INFORMATION));
                for (IntPtr q = p; ; )
                {
                    var spi = new W32.SYSTEM_PROCESS_INFORMATION();
                    Marshal.PtrToStructure(q, spi);
                    for (int i = 0; i < spi.NumberOfThreads; i++)
                    {
                        var sti = (W32.SYSTEM_THREAD_INFORMATION)Marshal.PtrToStructure(q + nProc + i * nThread, typeof(W32.SYSTEM_THREAD_INFORMATION));
                        // The thread id is stored pointer-sized, so it is narrowed to 32 bits to
                        // compare with uThreadId.
                        if ((uint)(long)sti.UniqueThread != uThreadId) continue;
                        nCount = (int)sti.ThreadState == 5 && (int)sti.WaitReason == 5 ? 1 : 0;  // Waiting, Suspended
                        return true;
                    }
                    // A zero NextEntryOffset marks the last process record; reaching it means the
                    // thread was not found.
                    if (spi.NextEntryOffset == 0) return false;
                    q += spi.NextEntryOffset;
                }
            }
            finally
            {
                // The finally frees the buffer on every return path, including the returns inside
                // the loop.
                if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
            }
        }
        #endregion

        // Mono's DataGridView drops the selection when the current cell is cleared: the selected rows are put back.
        private void ClearCurrentCellActive()
        {
            // The rows are copied to an array first, because SelectedRows changes as soon as the
            // current cell is cleared.
            var oRows = dgActive.SelectedRows.Cast<DataGridViewRow>().ToArray();
            dgActive.CurrentCell = null;
            foreach (DataGridViewRow r in oRows) r.Selected = true;
        }

        #region ファイル・リスト
        // Paths of the selection: the ignore list on its tab, the process list otherwise.
        private List<string> lsSelectedPath()
        {
            // On the ignore tab the path is the third subitem; empty paths are dropped and
            // duplicates removed ignoring case, so two rows of one executable act on it once.
            var ls = new List<string>();
            if (tabWellaRex.SelectedTab == tpIgnore)
                foreach (ListViewItem o in lvIgnore.SelectedItems) ls.Add(o.SubItems[2].Text);
            else
                foreach (DataGridViewRow r in dgActive.SelectedRows) ls.Add(r.Cells[coFile.Index].Value as string);
            return ls.Where(s => !string.IsNullOrEmpty(s)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private void OpenFolderItem()
        {
            foreach (string s in lsSelectedPath())
            {
                // "/select," with the quoted path opens the folder with the file highlighted, and
                // the quotes keep paths with spaces whole; each failure is reported separately and
                // the loop goes on.
                try { Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + s + "\"") { UseShellExecute = false }); }
                catch (Exception ex) { MsgBoxA.MBox(s + "\n" + csMenuFolder + "ことができません。\n" + ex.Message); }
            }
        }

        // The shell's menu of the file, which holds its プロパティ.
        private void OpenPropertyItem()
        {
            // Each path gets its own shell popup in turn at the cursor; only the Error result is
            // reported.
            foreach (string s in lsSelectedPath())
                if (ShellContextMenu.PopupMenu(s, Handle, Cursor.Position) == ShellContextMenu.EResult.Error)
                    MsgBoxA.MBox(s + "\n" + csMenuProperty + "ことができません。\n" + ShellContextMenu.LastError?.Message);
        }

        // true: the list of all windows (an open one is brought up again); false: the selected process's windows.
        internal void OpenWinListItem(bool bSameIfDlg)
        {
            // oProc stays null for the list of all windows, which is how an open one is found
            // (oProcess == null) and why its image index is -1.
            Process oProc = null;
            if (bSameIfDlg)
            {
                ufWinList oSame = loWinList.Find(f => f.oProcess == null);
                if (oSame != null)
                {
                    if (oSame.WindowState == FormWindowState.Minimized) oSame.WindowState = FormWindowState.Normal;
                    oSame.Activate();
                    return;
                }
            }
            else if ((oProc = oSelectedProcess(out _, csMenuWinList)) == null)
                return;
            var oF = new ufWinList(oProc, oProc == null ? -1 : nImageIndex(oProc.Id), this, "");
            loWinList.Add(oF);
            oF.Show();
            WellaRex.SetUSERDATA(oF.Handle, EUserData.ufWinList);
        }

        internal void CopyToClipboard(bool bGetDlgList)
        {
            if (tabWellaRex.SelectedTab == tpIgnore)
                CopyToClipboard(lvIgnore, -1, -1, bGetDlgList);
            else
                CopyToClipboard(dgActive, -1, -1, bGetDlgList);
        }

        // Selected items as "heading: value" lines in display order; style columns also get their flag names.
        internal void CopyToClipboard(ListView lv, int nColStyle, int nColExStyle, bool bName)
        {
            // With nothing selected, nothing is copied and the clipboard keeps its content.
            if (lv.SelectedItems.Count == 0) return;
            // Columns are ordered by DisplayIndex so the text follows the screen order, while each
            // value is still read by the column's Index.
            var oCols = lv.Columns.Cast<ColumnHeader>().OrderBy(c => c.DisplayIndex).ToList();
            var oSb = new StringBuilder();
            foreach (ListViewItem oItem in lv.SelectedItems)
            {
                // A dashed line separates items, and the first item gets none.
                if (oSb.Length != 0)
                    oSb.Append("----------" + C.sCrLf);
                foreach (ColumnHeader oCol in oCols)
                {
                    string s = oItem.SubItems[oCol.Index].Text;
                    if (bName)
                        oSb.Append(oCol.Text + ": ");
                    oSb.Append(s);
                    // ufWinList shows styles as 8 hex digits or as decimal with thousands separators.
                    bool bHex = s.Length == 8 && s.IndexOf(',') < 0;
                    // Example: "00CF0000" has 8 characters and no comma and is parsed as hex;
                    // "13,565,952" is parsed as decimal once its commas are removed. Text that
                    // fails to parse gets no flag names, and the -1 indexes passed for the main
                    // lists match no column.
                    if ((oCol.Index == nColStyle || oCol.Index == nColExStyle) &&
                        uint.TryParse(s.Replace(",", ""), bHex ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.None, null, out uint u))
                        oSb.Append(": ").Append(oCol.Index == nColStyle ? W32.WinStyleString(u, true, ", ") : W32.WinExStyleString(u, true, ", "));
                    oSb.Append(C.sCrLf);
                }
            }
            // Clipboard errors, such as another program holding it open, are ignored.
            try { Clipboard.SetText(oSb.ToString()); } catch { }
        }
        #endregion

        #region デスクトップ
        /// <summary>
        /// The effective delay in seconds is the base time times the multiplier, e.g. 10 × 1.5 =
        /// 15.
        /// </summary>
        internal static double dTimerSec() => This.oCapture.TimerSec * This.oCapture.TimerMulti;

        /// <summary>
        /// Rounded to whole seconds with thousands separators: 1234.6 gives "1,235 秒".
        /// </summary>
        internal static string sTimerSec() => string.Format("{0:#,0} 秒", Math.Round(dTimerSec()));

        // Items of the image copy menus; the top item the menu hangs on decides the target.
        internal void CaptureMenuClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Walking up OwnerItem finds the top-level item, whose text (accelerator removed)
            // selects the screen, the active window, or otherwise a window.
            ToolStripItem oItem = e.ClickedItem, oRoot = oItem;
            while (oRoot.OwnerItem != null) oRoot = oRoot.OwnerItem;
            string sRoot = oRoot.Text, sItem = oItem.Text;
            int iAcc = sRoot.IndexOf("(&");
            if (iAcc >= 0) sRoot = sRoot.Substring(0, iAcc);
            oCapture.eCopyTrgt = sRoot == csMenuCopyScr ? ECopyTarget.Screen : sRoot == csMenuCopyActv ? ECopyTarget.ActiveWindow : ECopyTarget.Window;
            // TimerOn is cleared on every click and set again only for the timer item below, so no
            // other item starts a delayed copy.
            oCapture.TimerOn = false;
            if (oItem.Tag is int nSec)  // 時間差: seconds of the timer
            {
                // With a base time set, the base stays and the multiplier is changed so the
                // product equals nSec: base 5 and item 20 give multiplier 4. Without a base, nSec
                // becomes the base itself.
                if (oCapture.TimerSec > 0) oCapture.TimerMulti = (double)nSec / oCapture.TimerSec;
                else oCapture.TimerSec = nSec;
                return;
            }
            switch (sItem)
            {
                // These items only hold submenus, so they return without copying; each other case
                // changes one capture setting and returns.
                case csCaptureDelay: case csCaptureOut: return;
                case csCaptureInt: oCapture.CaptureRange = ECapture.ClientOnly; return;
                case csCaptureBorder: oCapture.CaptureRange = ECapture.WithBorder; return;
                case csCaptureShadow: oCapture.CaptureRange = ECapture.WithShadow; return;
                case csCapturePointer: oCapture.WithPointer = !oCapture.WithPointer; return;
                case csCaptureClipboard: oCapture.OutputTo = ECaptureOut.Clipboard; return;
                case csCaptureJPEG: oCapture.OutputTo = ECaptureOut.FileJPEG; return;
                case csCaptureBMP: oCapture.OutputTo = ECaptureOut.FileBMP; return;
                case csCapturePNG: oCapture.OutputTo = ECaptureOut.FilePNG; return;
                case csCaptureGIF: oCapture.OutputTo = ECaptureOut.FileGIF; return;
                case csCaptureTIFF: oCapture.OutputTo = ECaptureOut.FileTIFF; return;
                case csCaptureResetNum: oCapture.FileNumber = 0; return;
                case csCaptureActive: oCapture.Active = !oCapture.Active; return;
                case csCaptureNoPanel: oCapture.NoPanel = !oCapture.NoPanel; return;
                case csCaptureSound: oCapture.Sound = !oCapture.Sound; return;
                case csCaptureBGA: SetColor(ref oCapture.ColorShadow, "全体背景色"); return;
                case csCaptureBGG: SetColor(ref oCapture.ColorGrass, "ガラス背景色"); return;
            }
            if (sItem.EndsWith(csCaptureTimer))
            {
                // Ctrl adjusts the timer by the steps of 時間差 (with Shift shorter) instead of copying.
                if ((ModifierKeys & Keys.Control) != 0)
                {
                    // Each Ctrl click scales the multiplier by 1.5, or by 1/1.5 with Shift: 1
                    // becomes 1.5, then 2.25.
                    oCapture.TimerMulti *= (ModifierKeys & Keys.Shift) != 0 ? 1 / 1.5 : 1.5;
                    return;
                }
                oCapture.TimerOn = true;
            }
            // The copy is reached only by the timer item and by items not handled above; the
            // context menu is closed first, and an error without text shows no message.
            ctActive?.Close();
            if (!bCopyWindow(hWndClicked, out string sErr) && !string.IsNullOrEmpty(sErr))
                MsgBoxA.MBox(sErr);
        }

        // Tag: -1 消音, -2 the current volume, else the index of the level in lnVolume.
        internal void VolumeMenuClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Any other negative Tag, including -2, matches neither branch and does nothing; a
            // level of 50 in lnVolume sets MasterVolume to 0.5.
            if (!(e.ClickedItem.Tag is int n)) return;
            if (n == -1)
                oAudioVolume.Mute = !oAudioVolume.Mute;
            else if (n >= 0)
                oAudioVolume.MasterVolume = lnVolume[n] / 100f;
        }
        #endregion

        #region 設定
        // 動作: switches from the checked mode rbCur to the mode named sText; true when the mode changed.
        private bool sm(RadioButton rbCur, string sText, bool bExecute)
        {
            // The accelerator suffix is removed so the text can match a mode button's Text.
            int iAcc = sText.IndexOf("(&");
            if (iAcc >= 0) sText = sText.Substring(0, iAcc);
            RadioButton rb = Array.Find(oRbModes, r => r.Text == sText);
            if (rb == null || rb == rbCur) return false;
            rb.Checked = true;  // rbModeCheckedChanged may put the old mode back (AoAc cancel)
            // Checked is read back after being set because the handler may have undone the change;
            // only a mode that stayed checked is executed and reported as changed.
            if (rb.Checked && bExecute)
                btExecute_Click(null, null);
            return rb.Checked;
        }

        private void SetHomeDefaultIfNeed(int n)
        {
            // A zero interval has no sign to switch, so it gets the default of 5 minutes.
            if (n == 0) nHome = 300_000;
            // The home timer is restarted for any n; only zero also changes nHome.
            RestartTmHomeIf();
        }

        internal bool SetColor(ref Color oColor, string sTitle)
        {
            // One dialog is created on first use and reused; the title, icon and starting colour
            // are set again on each call.
            cdColor ??= new ColorDialogWithTitle();
            cdColor.Title = sTitle;
            cdColor.Icon = Icon;
            cdColor.Color = oColor;
            // On cancel the colour passed by ref is left unchanged and false is returned.
            if (cdColor.ShowDialog(this) != DialogResult.OK) return false;
            oColor = cdColor.Color;
            return true;
        }

        // Items of the last menu item's submenu (プロセスを見つける / 「名前」ツールチップ)
        private ToolStripMenuItem AddFindProcMenu(string sText, string sSC, DataGridViewTextBoxColumn oCol)
        {
            // Each new item goes under the context menu's current last item, so that parent item
            // must be added before its children.
            ToolStripMenuItem oMi = AddMenuItem((ToolStripMenuItem)ctActive.Items[ctActive.Items.Count - 1], sText, sSC);
            // FindProcMenu_ItemClicked reads the column back from Tag to search in it.
            oMi.Tag = oCol;
            return oMi;
        }

        private void FindProcMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Tag is DataGridViewColumn oCol)
                FindProcessActCol(oCol, true);
        }

        private ToolStripMenuItem AddMultiAddMiTip(DataGridViewTextBoxColumn oCol, string sSC, ETipActive eTip)
        {
            // The item's text is the column's Tag string, and the last argument is whether
            // eTipActive already includes the flag.
            ToolStripMenuItem oMi = AddMenuItem((ToolStripMenuItem)ctActive.Items[ctActive.Items.Count - 1], (string)oCol.Tag, sSC, eTipActive.HasFlag(eTip));
            oMi.Tag = eTip;
            return oMi;
        }

        // 列表示セット: the set being left keeps its widths, set iNew gets its own back; iCol stays in view.
        private void SetColActive(int iNew, int iCol)
        {
            // The snapshot has one entry per column plus a last one for the row-header width: 12
            // columns give 13 entries.
            int nCols = dgActive.ColumnCount;
            int[] aWidth = new int[nCols + 1];
            for (int i = 0; i < nCols; i++) aWidth[i] = dgActive.Columns[i].Width;
            aWidth[nCols] = dgActive.RowHeadersWidth;
            // The widths are stored under the old index before iColActive changes, so the set
            // being left keeps them.
            iaColWidthActive[iColActive] = aWidth;
            iColActive = iNew;
            aWidth = iaColWidthActive[iNew];
            // A set never saved (still its empty array), or saved with another column count, keeps
            // the current widths.
            if (aWidth.Length == nCols + 1)
            {
                for (int i = 0; i < nCols; i++) dgActive.Columns[i].Width = aWidth[i];
                dgActive.RowHeadersWidth = aWidth[nCols];
            }
            // Only flags are set for the column update and the column to scroll to; no column is
            // shown or hidden here.
            bExtActColsChanged = true;
            iScrollCol = iCol;
        }

        // The sort column must be shown in the new set, else the list is sorted by name.
        private void PushColOrderChark()
        {
            // A negative iSortActive means there is no sort column, so nothing is checked.
            if (iSortActive >= 0 && baColActive[iColActive][iSortActive])
                SetSortActive(-1, true);
        }

        // The set names follow the number of sets.
        private void PushColCount()
        {
            // The names array only grows, to at least the number of sets; Array.Resize keeps the
            // existing names and leaves new slots null.
            if (saColActive.Length < baColActive.Length)
                Array.Resize(ref saColActive, baColActive.Length);
        }

        // Applies column and tooltip changes by rebuilding the list; bHome also scrolls it back to the left edge.
        private void SetColInit(bool bHome)
        {
            // Both flags are set before bUpdateListIf so the update rebuilds the list, and the
            // scroll reset comes after so the rebuilt grid starts at its left edge.
            bExtActColsChanged = true;
            bResetActive = true;
            bUpdateListIf();
            if (bHome)
                dgActive.HorizontalScrollingOffset = 0;
        }
        #endregion
    }
}
