/*
 * Shows a live table of top-level windows, either every window on the desktop or only those of one
 * process, and acts on them through context menus and buttons. The constructor restores layout and
 * filters from the owner's lnWinList and lnWinListCol arrays. It then calls UpdateListRestart,
 * which runs UpdateList once and starts tmUpdate, whose ticks repeat the refresh. UpdateList
 * collects WindowInfo records through EnumWindows with EnumWin as the callback, then filters and
 * sorts them and patches the ListView row by row. The menu handlers read the selected row's text
 * back into handles and styles and pass the work to the owning ufWellaRex; SaveSettings writes
 * the layout back into the arrays the constructor reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace WellaRex {
	using static WellaRex;
	using static Win32Api.W32;

	/// <summary>
	/// FormClosing removes this instance from the owner's loWinList when sMenuItem is empty, and
	/// shows an error box if the instance is not in that list.
	/// </summary>
	internal class ufWinList : Form {

	#region 宣言
		/// <summary>
		/// Also acts as a mode flag: when btCancel shows this text, the form is in check/minimise
		/// mode rather than target-selection mode, and several handlers branch on that comparison.
		/// </summary>
		private const string csMinimize = "最小化";
		private ufWellaRex oWellaRex;
		internal Process oProcess;
		private bool bHasExited;
		private bool bSortDsc;
		/// <summary>
		/// Deadline for closing after the watched process has exited; tmUpdate_Tick counts down to
		/// it.
		/// </summary>
		private DateTime dClose;
		/// <summary>
		/// Set only when both GetExitCodeProcess and GetProcessTimes succeeded, so dExit and uExit
		/// hold real values only while this is true.
		/// </summary>
		private bool bExit;
		private DateTime dExit;
		private uint uExit;
		/// <summary>
		/// Empty when the form was not opened from a menu; otherwise it holds the menu action
		/// waiting for a target and is appended to the status text.
		/// </summary>
		private string sMenuItem;
		/// <summary>
		/// The array order fixes the bit positions in lnWinList[9]: bit 0 cxHidden, bit 1
		/// cxCtrlBox, bit 2 cxText, bit 3 cxSizeZero.
		/// </summary>
		private CheckBox[] oCheckBox;
		/// <summary>
		/// Cleared at the start of every UpdateList and filled by EnumWin during EnumWindows.
		/// </summary>
		List<WindowInfo> lWinInfo = new List<WindowInfo>();
		private bool bDecimal;
		private bool bWithMyWin;
		/// <summary>
		/// Indexed by WINDOWPLACEMENT.ShowCmd 0 to 3; index 1 is empty, so a normal window shows
		/// only the visibility suffix.
		/// </summary>
		private string[] sShowCmds = new string[] { "非表示", "", "最小", "最大" };
		/// <summary>
		/// -1 means no column sort, so rows keep the order EnumWindows returned them in.
		/// </summary>
		private int nSortColumn = -1;
		private string sMyName = WellaRex.sMyName;
		/// <summary>
		/// Set by SetFormat to "X8" or "#,##0" for the handle and style columns; bTryParseHexDec
		/// reads those cells back using the same bDecimal choice, so the flag and the shown text
		/// must agree.
		/// </summary>
		private string sFormat;
		/// <summary>
		/// Refresh period in milliseconds; saved values under 100 are ignored by the constructor.
		/// </summary>
		private int nInterval = 3000;
		/// <summary>
		/// While true, UpdateListRestart does nothing, so the reset can change several controls
		/// whose events would each trigger a refresh.
		/// </summary>
		private bool bDisableUpdateRestart;
		/// <summary>
		/// Seconds the form stays open after the watched process exits; saved values of zero or
		/// less keep 60.
		/// </summary>
		private int nCloseTime = 60;
		/// <summary>
		/// Held for the whole of UpdateList and taken by FormClosing before the mutex is closed.
		/// </summary>
		private Mutex mtUpdate = new Mutex();
		/// <summary>
		/// Opened only in single-process mode; UpdateList reads the exit code and times from it
		/// after the process ends, and skips this when it is zero.
		/// </summary>
		private IntPtr hProcess = IntPtr.Zero;
		/// <summary>
		/// Background colour for the row whose handle equals the process's MainWindowHandle.
		/// </summary>
		private Color oColorMain = Color.LightCyan;
		/// <summary>
		/// iaLvWidth, iaLvDisp and oFormSize hold the designer layout, captured before saved
		/// settings are applied; the reset item and its enabled test compare against them.
		/// </summary>
		private int[] iaLvWidth;
		private int[] iaLvDisp;
		private Size oFormSize;
		/// <summary>
		/// EnumWin sets this when a call fails; a non-empty value makes UpdateList show it and
		/// leave the rows untouched.
		/// </summary>
		private string sEnumWinError;
		/// <summary>
		/// The constructor passes saved column widths through DpiScl, and SaveSettings passes them
		/// through DpiUnS before storing, when WellaRex.DpiScaling is set.
		/// </summary>
		private static readonly Func<int, int> DpiScl = WellaRex.DpiScl;
		private static readonly Func<int, int> DpiUnS = WellaRex.DpiUnS;
	#endregion
	#region

		/// <summary>
		/// A null oProc lists every top-level window, and a negative nImage leaves pbProcIcon
		/// empty; an empty sMenu selects check/minimise mode.
		/// </summary>
		internal ufWinList(Process oProc, int nImage, ufWellaRex oCkShut, string sMenu) {

			InitializeComponent();
			if (WellaRex.DpiScaling) {
				Width  = DpiScl(Width);
				Height = DpiScl(Height);
			}

			// The defaults are captured here, before the restored settings below overwrite widths
			// and order.
			int iColumns = lvWindow.Columns.Count;
			iaLvWidth = new int[iColumns];
			iaLvDisp = new int[iColumns];
			for (int ii = 0; ii < iColumns; ii++) {
				iaLvWidth[ii] = lvWindow.Columns[ii].Width;
				iaLvDisp[ii] = lvWindow.Columns[ii].DisplayIndex;
			}
			oFormSize = Size;

			oCheckBox = new CheckBox[] { cxHidden, cxCtrlBox, cxText, cxSizeZero };
			// The default size becomes the minimum, so the saved-size check below rejects anything
			// smaller.
			MinimumSize = Size;
			oProcess = oProc;
			oWellaRex = oCkShut;
			sMenuItem = sMenu;

			if (nImage >= 0)
				pbProcIcon.Image = oCkShut.oImageList.Images[nImage];
			if (oProc == null)
				lvWindow.SmallImageList = oCkShut.oImageList;

			// プロセス情報取得
			int iProcId = 0; string sProcId = "", sProcName = "";
			if (oProc != null)
				try {
					// Reading Id or ProcessName can throw for a process that has already ended;
					// the title then shows empty values.
					iProcId = oProc.Id; sProcId = iProcId.ToString();
					sProcName = oProc.ProcessName;
				} catch { }

			// コンテクストメニューの不具合回避
			if (oCkShut.bCntxMenuDefectRecover) {
				ctMenuWin.Close();
			}

			// 設定データの復元
			// [1]: nInterval, [2]: nCloseTime,
			// [3]: bDecimal, [4],[5]: Width,Height, [6],[7]: Left,Top,
			// [8]: TopMost, [9]: チェックボックス, [10]: nSortColumn, [11]: bSortDsc,
			// [12]: ダブルクリック動作, [13]: cxProcEach, [14]: bWithMyWin
			int iLoad = 1; 
			// Slot 1 example: a stored 50 keeps nInterval at 3000, and 3000 is written back, so
			// the array always holds the value in effect.
			if (oCkShut.lnWinList[iLoad] >= 100) nInterval = oCkShut.lnWinList[iLoad];
			oCkShut.lnWinList[iLoad] = nInterval;
			iLoad = 2; 
			if (oCkShut.lnWinList[iLoad] > 0) nCloseTime = oCkShut.lnWinList[iLoad];
			oCkShut.lnWinList[iLoad] = nCloseTime;
			bDecimal = oCkShut.lnWinList[3] != 0;
			bWithMyWin = oCkShut.lnWinList[14] != 0;
			SetFormat();
			TopMost = oCkShut.lnWinList[8] != 0;
			// A saved size is applied only when both the width and the height reach MinimumSize.
			if (oCkShut.lnWinList[4] >= MinimumSize.Width) {
				if (oCkShut.lnWinList[5] >= MinimumSize.Height) {
					try {
						Size = new Size(oCkShut.lnWinList[4], oCkShut.lnWinList[5]);
					} catch { }
				}
			}
			// The position is restored only for the all-windows list; int.MinValue marks that no
			// position was saved.
			if (oProc == null && oCkShut.lnWinList[6] != int.MinValue) {
				StartPosition = FormStartPosition.Manual;
				Location = new Point(oCkShut.lnWinList[6], oCkShut.lnWinList[7]);
			}
			// Unpacks the filter bits, with nMask taking 1, 2, 4, 8; for example nScan = 5 checks
			// cxHidden and cxText and clears the other two.
			int nScan = oCkShut.lnWinList[9];
			int nMask = 1;
			for (int ii = 0; ii < oCheckBox.Length; ii++) {
				oCheckBox[ii].Checked = (nScan & nMask) != 0;
				nMask += nMask;
			}
			cxProcEach.Checked = oCkShut.lnWinList[13] != 0;
			iLoad = 10;
			// An out-of-range saved sort column is ignored and nSortColumn stays -1.
			if (oCkShut.lnWinList[iLoad] >= 0 && oCkShut.lnWinList[iLoad] < lvWindow.Columns.Count) {
				nSortColumn = oCkShut.lnWinList[iLoad];
			}
			bSortDsc = oCkShut.lnWinList[11] != 0;
			iLoad = 0;
			// lnWinListCol holds a width/DisplayIndex pair per column, so column 2 reads entries 4
			// and 5. The loop stops when the array runs out, and skips a pair whose width is not
			// positive or whose index is out of range.
			for (int ii = 0; ii < lvWindow.Columns.Count; ii++) {
				if (iLoad >= oCkShut.lnWinListCol.Length)
					break;
				int nWidth = oCkShut.lnWinListCol[iLoad++];
				int nDI = oCkShut.lnWinListCol[iLoad++];
				if (nWidth > 0 && nDI >= 0 && nDI < lvWindow.Columns.Count) {
					try {
						lvWindow.Columns[ii].Width = WellaRex.DpiScaling ? DpiScl(nWidth) : nWidth;
						lvWindow.Columns[ii].DisplayIndex = nDI;
					} catch { }
				}
			}
			SetLaLabelTooltip();

			// Without a menu action, OK borrows the owner's btCheck text and Cancel becomes the
			// minimise button, disabled until one row is selected.
			if (sMenu == "") { // メニューのコール以外なら
				btOK.Text = oCkShut.btCheck.Text;
				btCancel.Text = csMinimize;
				btCancel.Enabled = false;
			}

			Icon = oCkShut.Icon;

			// プロセスが指定されていないとき
			if (oProc == null) {
				Text = "全てのトップレベル・ウインドウ";

			// プロセスが指定されているとき
			} else {
				// All rows share one PID here, so the per-process grouping box is hidden.
				cxProcEach.Visible = false;
				Text = string.Format("{0} PID {1} トップレベル・ウインドウ", sProcName, sProcId);

				// A zero result is kept as is; UpdateList tests for it before querying exit
				// information.
				hProcess = OpenProcess(0x0400u, false, (uint)iProcId); // PROCESS_QUERY_INFORMATION
			}

			// ここからタイマー有効
			tmUpdate.Interval = nInterval;
			// The first fill and the timer start happen here, so the list already has rows when
			// the form is first shown.
			UpdateListRestart();
		}

		/// <summary>
		/// Builds the label tooltip, listing every zero-width column joined by ", ", for example
		/// "PID, ハンドル". lvWindow_ColumnWidthChanged calls it again, so the tooltip stays current as
		/// columns are hidden or shown.
		/// </summary>
		private void SetLaLabelTooltip() {
			string sColumns = null;
			foreach (ColumnHeader oCH in lvWindow.Columns) {
				if (oCH.Width == 0)
					sColumns = (sColumns == null) ? oCH.Text : (sColumns + ", " + oCH.Text);
			}
			string sInformation = (sColumns == null)
				? "・コピーではスタイルを分かり易くします。\r\n・列幅等の設定は右クリックして保存できます。"
				: "・コピーではスタイルを分かり易くします。\r\n" +
					"・列幅等の設定は右クリックして保存できます。\r\n" +
					"・現在、次の列幅は 0 で非表示です。\r\n　" + sColumns;
			ttGeneral.SetToolTip(laLabel, sInformation);
		}

		private void UpdateList() {
			// Every return path below must release this mutex; there are three exits, each with
			// its own ReleaseMutex.
			mtUpdate.WaitOne();
			lWinInfo.Clear();
			IntPtr hForeground = IntPtr.Zero;

			// ウィンドウ表示/閉じ監視のプロセス終了検出
			if (oProcess != null) {

				// If HasExited throws, bHasExited keeps its previous value.
				try { bHasExited = oProcess.HasExited; } catch { }
				if (bHasExited) {

				// プロセスの終了情報取得
					dClose = DateTime.Now.AddSeconds(nCloseTime);
					tmUpdate.Stop();
					tmUpdate_Tick(null, null);
					lvWindow.Items.Clear();
					tmUpdate.Interval = 300;
					tmUpdate.Start();

					if (hProcess != IntPtr.Zero &&
							GetExitCodeProcess(hProcess, out uExit)) {

						long lCreation, lExit, lKernel, lUser;
						if (GetProcessTimes(hProcess, out lCreation,
														out lExit,
														out lKernel,
														out lUser)) {
							// FromFileTime converts the exit FILETIME to local time for the
							// H:mm:ss message.
							dExit = DateTime.FromFileTime(lExit);
							bExit = true;
						}
					}
					mtUpdate.ReleaseMutex();
					return;
				}
				// プロセスのウインドウ更新
				try {
					// Refresh drops cached process data so MainWindowHandle is current; that
					// handle gets the highlight colour.
					oProcess.Refresh();
					hForeground = oProcess.MainWindowHandle;
				} catch { hForeground = IntPtr.Zero; }
			}

			sEnumWinError = "";
			// Passed to EnumWin as its lParam; -1 means no process filter.
			int nProcId = -1;
			if (oProcess != null)
				try { nProcId = oProcess.Id; } catch { }
			// A false return stops this refresh and shows the error text instead of the counts.
			if (!EnumWindows(EnumWin, nProcId))
				sEnumWinError = "EnumWindows(): " + sLastWin32Error(Marshal.GetLastWin32Error());

			// Win32 API のエラーを表示
			if (sEnumWinError != "") {
				// The error shows on a yellow background, and the rows from the last good refresh
				// stay as they are.
				laLabel.Text = sEnumWinError;
				laLabel.BackColor = Color.LightYellow;
				mtUpdate.ReleaseMutex();
				return;
			}

			// 表示対象の絞り込み
			List<WindowInfo> lTempInfo = new List<WindowInfo>();
			// Each checked box removes one kind of window: neither visible nor minimised, no
			// WS_SYSMENU, an empty title, or a restored rectangle at most 1 pixel wide or high (a
			// 1 x 300 window is dropped).
			foreach (WindowInfo oWI in lWinInfo) {
				if (cxHidden.Checked) {
					if ((oWI.WinInfo.dwStyle & WS_ICONIC) != WS_ICONIC &&
					  !oWI.Visible)
						continue;
				}
				if (cxCtrlBox.Checked) {
					if ((oWI.WinInfo.dwStyle & WS_SYSMENU) != WS_SYSMENU)
						continue;
				}
				if (cxText.Checked) {
					if (oWI.Text == "")
						continue;
				}
				if (cxSizeZero.Checked) {
					if (oWI.WinPlacement.rcNormal.Right - oWI.WinPlacement.rcNormal.Left <= 1
						|| oWI.WinPlacement.rcNormal.Bottom - oWI.WinPlacement.rcNormal.Top <= 1)
						continue;
				}
				lTempInfo.Add(oWI);
			}
			// ソート
			if (nSortColumn >= 0)
				lTempInfo.Sort(nCompareInfo);
			// The grouping sort runs after the column sort, swapping nSortColumn to the PID column
			// for the call because nCompareInfo reads that field; bSortDsc applies to it as well,
			// so PIDs come out descending in descending mode.
			if (oProcess == null && cxProcEach.Checked) {
				int nTemp = nSortColumn;
				nSortColumn = colProcId.Index;
				lTempInfo.Sort(nCompareInfo);
				nSortColumn = nTemp;
			}

			// iii indexes both lTempInfo and the existing ListView rows, and afterwards holds the
			// number of rows shown.
			int iii = 0;
			bool bItemPropertyChanged = false;
			foreach (WindowInfo oWI in lTempInfo) {

				// 最大化に戻る最小化ウインドウは作業領域の大きさとする
				string sShowCmd = sShowCmdString(oWI);
				RECT oRP = oWI.WinPlacement.rcNormal;
				// A minimised window that restores to maximised has a restored rectangle that does
				// not match its maximised size, so the working area widened by the borders is
				// shown instead. Example: work area right 1920, border 8 gives Left -8, Right
				// 1928, width 1936.
				if ((oWI.WinPlacement.ShowCmd & SW_SHOWMINIMIZED) == SW_SHOWMINIMIZED &&
						(oWI.WinPlacement.Flags & WPF_RESTORETOMAXIMIZED) == WPF_RESTORETOMAXIMIZED) {
					oRP = new RECT();
					oRP.Left   = -(int)oWI.WinInfo.cxWindowBorders;
					oRP.Right  = Screen.GetWorkingArea(this).Right  + (int)oWI.WinInfo.cxWindowBorders;
					oRP.Top    = -(int)oWI.WinInfo.cyWindowBorders;
					oRP.Bottom = Screen.GetWorkingArea(this).Bottom + (int)oWI.WinInfo.cyWindowBorders;
				}

				// The first four size columns show the DWM extended frame bounds; the "W" columns
				// below show the restored rectangle.
				string sWi = (oWI.EFBounds.Right - oWI.EFBounds.Left).ToString("#,##0");
				string sHi = (oWI.EFBounds.Bottom - oWI.EFBounds.Top).ToString("#,##0");
				string sXi = oWI.EFBounds.Left.ToString("#,##0");
				string sYi = oWI.EFBounds.Top.ToString("#,##0");

				string sW = (oRP.Right - oRP.Left).ToString("#,##0");
				string sH = (oRP.Bottom - oRP.Top).ToString("#,##0");
				string sX = oRP.Left.ToString("#,##0");
				string sY = oRP.Top.ToString("#,##0");

				string sHandle  = oWI.WindowHandle.ToString(sFormat);
				string sStyle   = oWI.WinInfo.dwStyle.ToString(sFormat);
				string sExStyle = oWI.WinInfo.dwExStyle.ToString(sFormat);
				string sProcId  = oWI.ProcessId.ToString();

				// The array order must match the designer column order, because nCompareInfo cases
				// and the colXxx.Index lookups in the handlers rely on it.
				string[] saWindow = new string[] { oWI.Text, sProcId, sShowCmd,
					sWi, sHi, sXi, sYi,
					sW, sH, sX, sY, sHandle, sStyle, sExStyle, oWI.ClassName };

				ListViewItem oItem = new ListViewItem(saWindow);
				// Icons are set only in all-windows mode, the only mode in which the constructor
				// assigns SmallImageList.
				if (oProcess == null)
					oItem.ImageIndex = oWellaRex.nImageIndex(oWI.ProcessId);
				if (oWI.WindowHandle == hForeground)
					oItem.BackColor = oColorMain;

				// 旧データ更新や新データ追加
				if (iii >= lvWindow.Items.Count) {
					if (!bItemPropertyChanged) lvWindow.BeginUpdate();
					bItemPropertyChanged = true;
					oItem = lvWindow.Items.Add(oItem);
				} else {
					// 変わっていたらアイテムを更新
					int jjj;
					// The first differing cell replaces the whole row, so rows whose texts are
					// unchanged are not rebuilt.
					for (jjj = 0; jjj < saWindow.Length; jjj++) {
						if (lvWindow.Items[iii].SubItems[jjj].Text != saWindow[jjj]) {
							if (!bItemPropertyChanged) lvWindow.BeginUpdate();
							bItemPropertyChanged = true;
							lvWindow.Items[iii] = oItem;
							break;
						} else if (oProcess == null
							&& lvWindow.Items[iii].ImageIndex != oItem.ImageIndex) {
							if (!bItemPropertyChanged) lvWindow.BeginUpdate();
							bItemPropertyChanged = true;
							lvWindow.Items[iii].ImageIndex = oItem.ImageIndex;
						}
					}

					// 文字列アイテムが変わっていないなら 背景色が指定有無を調べる。
					if (jjj >= saWindow.Length)
						if (lvWindow.Items[iii].BackColor != oItem.BackColor) {
							// Reached when every cell text matched but the row's highlight colour
							// differs from the new item's.
							if (!bItemPropertyChanged) lvWindow.BeginUpdate();
							bItemPropertyChanged = true;
							lvWindow.Items[iii].BackColor = oItem.BackColor;
						}
				}

				iii++;
			}

			// 表示対象が減った場合に追加分を削除
			for (int jjj = lvWindow.Items.Count - 1; jjj >= iii; jjj--) {
				lvWindow.Items.RemoveAt(jjj);
				if (!bItemPropertyChanged) lvWindow.BeginUpdate();
				bItemPropertyChanged = true;
			}
			if (bItemPropertyChanged) lvWindow.EndUpdate();

			// メッセージ表示
			string sMessage;
			// lWinInfo.Count is the total EnumWin kept and iii is the number left after the
			// filters; 40 collected with 25 shown gives the "全 40 中 25" text.
			if (lWinInfo.Count == 0) {
				sMessage = "プロセスはウインドウを持っていません。";
				if (oProcess == null)
					sMessage = "リスト対象のウインドウはありません。";
			} else if (lWinInfo.Count == iii) {
				sMessage = lWinInfo.Count.ToString("#,##0") + " 全てのウインドウを表示しています。";
			} else {
				sMessage = "全 " + lWinInfo.Count.ToString("#,##0") +
					" 中 " + iii.ToString("#,##0") + " ウインドウを表示しています。";
			}

			// A pending menu action adds a prompt to pick its target, but only when at least one
			// row is shown.
			if (sMenuItem != "" && iii > 0) {
				sMessage = sMessage + "「" + sMenuItem + "」対象を指定してください。";
			}

			// 画像コピーまでの残り秒数を表示
			double fCopyDuration = (oWellaRex.oCapture.DateCapture - DateTime.Now).TotalSeconds;
			if (fCopyDuration > 1.5)
				sMessage = "画像コピー " + fCopyDuration.ToString("#,##0") + " 秒前";
				
			laLabel.Text = sMessage;
			// 警告の背景色を戻す
			if (laLabel.BackColor != BackColor)
				laLabel.BackColor = BackColor;
			mtUpdate.ReleaseMutex();
		}

		/// <summary>
		/// The timer is stopped before the refresh and restarted after it, so the next tick comes a
		/// full interval later; the interval is reset to nInterval at the same time.
		/// </summary>
		private void UpdateListRestart() {
			if (bDisableUpdateRestart) return;
			tmUpdate.Stop();
			tmUpdate.Interval = nInterval;
			UpdateList();
			tmUpdate.Start();
		}

		/// <summary>
		/// Examples: ShowCmd 1, visible, not cloaked gives "表示"; ShowCmd 2 and not visible gives
		/// "最小"; ShowCmd 5 gives "5 " plus any suffix. Sort case 2 compares these strings, so that
		/// column sorts by text.
		/// </summary>
		private string sShowCmdString(WindowInfo info) {
			string ret;
			int ii = info.WinPlacement.ShowCmd;
			if (ii >= 0 && ii < sShowCmds.Length)
				ret = sShowCmds[ii];
			else
				ret = ii.ToString() + " ";
			if (info.Visible) ret += ((info.Cloak == 0) ? "表示" : "Cloaked");

			return ret;
		}

		/// <summary>
		/// The cases follow the column order built in UpdateList; descending order negates the
		/// result, and case 0 doubles as the fallback.
		/// </summary>
		private int nCompareInfo(WindowInfo x, WindowInfo y) {
			int result;
			switch (nSortColumn) {
				case 0: result = x.Text.CompareTo(y.Text); break;
				case 1: result = x.ProcessId.CompareTo(y.ProcessId); break;
				case 2: string a = sShowCmdString(x), b = sShowCmdString(y);
					result = a.CompareTo(b); break;
				case 3: result = x.EFBounds.Width.CompareTo(y.EFBounds.Width); break;
				case 4: result = x.EFBounds.Height.CompareTo(y.EFBounds.Height); break;
				case 5: result = x.EFBounds.Left.CompareTo(y.EFBounds.Left); break;
				case 6: result = x.EFBounds.Top.CompareTo(y.EFBounds.Top); break;
				case 7: result = (x.WinPlacement.rcNormal.Right - x.WinPlacement.rcNormal.Left).CompareTo(
									(y.WinPlacement.rcNormal.Right - y.WinPlacement.rcNormal.Left)); break;
				case 8: result = (x.WinPlacement.rcNormal.Bottom - x.WinPlacement.rcNormal.Top).CompareTo(
									(y.WinPlacement.rcNormal.Bottom - y.WinPlacement.rcNormal.Top)); break;
				case 9:  result = x.WinPlacement.rcNormal.Left.CompareTo(y.WinPlacement.rcNormal.Left); break;
				case 10: result = x.WinPlacement.rcNormal.Top.CompareTo(y.WinPlacement.rcNormal.Top); break;
				// Handles are compared as unsigned 32-bit values rather than as IntPtr.
				case 11: result = ((uint)(int)x.WindowHandle).CompareTo((uint)(int)y.WindowHandle); break;
				case 12: result = x.WinInfo.dwStyle.CompareTo(y.WinInfo.dwStyle); break;
				case 13: result = x.WinInfo.dwExStyle.CompareTo(y.WinInfo.dwExStyle); break;
				case 14: result = x.ClassName.CompareTo(y.ClassName); break;
				default: result = x.Text.CompareTo(y.Text); break;
			}
			if (bSortDsc) result = -result;
			return result;
		}
	#endregion

		/// <summary>
		/// Called once per top-level window by EnumWindows with the lParam from UpdateList;
		/// returning true continues the enumeration and returning false stops it, and the caller
		/// then reports sEnumWinError.
		/// </summary>
		private bool EnumWin(IntPtr hWnd, int nProcId) {
			int indSub;

			uint uThreadId, uProcId;
			// A zero thread id means the call failed, so enumeration stops.
			uThreadId = GetWindowThreadProcessId(hWnd, out uProcId);
			if (uThreadId == 0) {
				sEnumWinError = "GetWindowThreadProcessId(): uThreadId: 0";
				return false;
			}

			// プロセス指定していないとき
			if (nProcId == -1) {
				// 指定しないかつユーザーのマイウインドウなら結果に加えない
				if (!bWithMyWin && uProcId == CMy.Process.Id)
					return true;

			// プロセスが指定されているとき
			} else {
				// uProcId がプロセス指定と異なるなら加えない
				if (uProcId != nProcId)
					return true;
			}

			// Windows of other processes in single-process mode, and this program's own windows
			// unless bWithMyWin is set, were skipped above by returning true.
			WindowInfo oWinInfo = new WindowInfo();
			oWinInfo.ProcessId = (int)uProcId;
			oWinInfo.WindowHandle = hWnd;

			StringBuilder oSB = new StringBuilder(256);
			// Clearing the last error first lets a zero return for an empty title pass; only a
			// non-zero error code aborts. Titles longer than 255 characters are cut to fit the
			// 256-character buffer.
			SetLastError(0);
			if (GetWindowText(hWnd, oSB, oSB.Capacity) == 0) {
				indSub = Marshal.GetLastWin32Error(); // エラー番号取得
				if (indSub != 0) {
					sEnumWinError = "GetWindowText(): " + sLastWin32Error(indSub);
					return false;
				}
			}

			oWinInfo.Text = oSB.ToString();
			// The same builder is reused, and GetClassName overwrites its contents with the class
			// name.
			if (GetClassName(hWnd, oSB, oSB.Capacity) == 0) {
				indSub = Marshal.GetLastWin32Error(); // エラー番号取得
				if (indSub != 0) {
					sEnumWinError = "GetClassName(): " + sLastWin32Error(indSub);
					return false;
				}
			}
			oWinInfo.ClassName = oSB.ToString();

			WINDOWINFO oIfo = new WINDOWINFO();
			// cbSize must be filled in before GetWindowInfo, and Length before GetWindowPlacement
			// below.
			oIfo.cbSize = (uint)Marshal.SizeOf(oIfo);
			if (!GetWindowInfo(hWnd, ref oIfo)) {
				indSub = Marshal.GetLastWin32Error(); // エラー番号取得
				if (indSub != 0) {
					sEnumWinError = "GetWindowInfo(): " + sLastWin32Error(indSub);
					return false;
				}
			}
			oWinInfo.WinInfo = oIfo;

			WINDOWPLACEMENT oPla = new WINDOWPLACEMENT();
			oPla.Length = Marshal.SizeOf(oPla);
			if (!GetWindowPlacement(hWnd, ref oPla)) {
				indSub = Marshal.GetLastWin32Error(); // エラー番号取得
				if (indSub != 0) {
					sEnumWinError = "GetWindowPlacement(): " + sLastWin32Error(indSub);
					return false;
				}
			}
			oWinInfo.WinPlacement = oPla;

			oWinInfo.Visible = IsWindowVisible(hWnd);

			// DwmGetWindowAttribute returns an HRESULT, so any non-zero value is treated as
			// failure; a non-zero Cloak later shows as "Cloaked".
			int info = Marshal.SizeOf(oWinInfo.Cloak);
			indSub = DwmGetWindowAttribute(hWnd, DWMWA.CLOAKED, out oWinInfo.Cloak, info);
			if (indSub != 0) {
				sEnumWinError = "DwmGetWindowAttribute(0x" + hWnd.ToString("X") + ", CLOAKED)";
				return false;
			}

			info = Marshal.SizeOf(oWinInfo.EFBounds);
			indSub =  DwmGetWindowAttribute(hWnd, DWMWA.EXTENDED_FRAME_BOUNDS, out oWinInfo.EFBounds, info);
			if (indSub != 0) {
				sEnumWinError = "DwmGetWindowAttribute(0x" + hWnd.ToString("X") + ", EXTENDED_FRAME_BOUNDS)";
				return false;
			}

			lWinInfo.Add(oWinInfo);

			return true;
		}

		/// <summary>
		/// In check mode, OK clears the selection, checks the window and keeps the form open. In
		/// selection mode, it stops the timer, stores the handle in the owner's hWindow and closes
		/// with DialogResult.OK.
		/// </summary>
		private void btOK_Click(object sender, EventArgs e) {
			if (lvWindow.SelectedItems.Count != 1)
				return;

			IntPtr hWndSel = hWndSelected();
			if (hWndSel == IntPtr.Zero)
				return;

			// チェック
			if (btOK.Text == oWellaRex.btCheck.Text) {
				lvWindow.SelectedItems.Clear();
				oWellaRex.bCheckWindow(hWndSel, out string sError);
				return;
			}

			// ウインドウ指定
			tmUpdate.Stop();
			oWellaRex.hWindow = hWndSel;
			DialogResult = DialogResult.OK;
			Close();
		}


		/// <summary>
		/// In check/minimise mode this minimises the selected window and keeps the form open;
		/// otherwise it closes the form through DoCancel.
		/// </summary>
		private void btCancel_Click(object sender, EventArgs e) {
			// 最小化
			if (btCancel.Text == csMinimize) {
				if (lvWindow.SelectedItems.Count != 1)
					return;

				IntPtr hWndSel = hWndSelected();
				if (hWndSel == IntPtr.Zero)
					return;

				lvWindow.SelectedItems.Clear();
				oWellaRex.bMinimizeWindow(hWndSel, out string sError);
				return;
			}

			if (sMenuItem == "")
				DialogResult = DialogResult.Cancel;
			DoCancel();

		}
		/// <summary>
		/// Close is called only when a window handle exists, since this is also reached from the
		/// timer's countdown.
		/// </summary>
		private void DoCancel() {
			tmUpdate.Stop();
			if (IsHandleCreated)
				Close();
		}

		/// <summary>
		/// Before the process exits each tick refreshes the list; afterwards it only updates the
		/// countdown, for example 59.7 s left shows "60", and closes once the time is up.
		/// </summary>
		private void tmUpdate_Tick(object sender, EventArgs e) {
			if (!bHasExited) {
				UpdateList();

			} else {
				TimeSpan dTS = dClose - DateTime.Now;
				if (dTS <= TimeSpan.FromSeconds(0.0)) {
					DoCancel();
					return;
				}
				string sTerminated = "プロセスは終了しました。";
				if (bExit)
					sTerminated = string.Format("プロセスは {0:H:mm:ss} にコード {1} で終了しました。",
												dExit, uExit);

				laLabel.Text = string.Format("{0} この表示は {1:#,##0} 秒後に閉じます。",
											sTerminated, dTS.TotalSeconds);
			}
		}

		/// <summary>
		/// In selection mode both buttons follow "exactly one row selected". In check/minimise mode
		/// OK follows it, while minimise also needs the row's style to lack WS_ICONIC and a
		/// readable style cell. Enabled is written only when it changes.
		/// </summary>
		private void lvWindow_SelectedIndexChanged(object sender, EventArgs e) {
			bool bEnable = lvWindow.SelectedIndices.Count == 1;
			bool bOk = btOK.Enabled;
			bool bCancel = btCancel.Enabled;

			// 処理対象選択のとき
			if (btCancel.Text != csMinimize) {
				if (bOk != bEnable) btOK.Enabled = bEnable;
				if (bCancel != bEnable) btCancel.Enabled = bEnable;
				return;
			}

			// チェック/最小化のとき
			if (bOk != bEnable) btOK.Enabled = bEnable;
			if (!bEnable) {
				if (bCancel) btCancel.Enabled = false;
				return;
			}
			// 最小化状態は対象にしない
			uint uSelStyle;
			if (!bTryParseHexDec(lvWindow.SelectedItems[0].SubItems[colStyle.Index].Text,
				out uSelStyle)) {
				if (bOk) btOK.Enabled = false;
				if (bCancel) btCancel.Enabled = false;
				return;
			}
			bEnable = ((uSelStyle & WS_ICONIC) != WS_ICONIC);
			if (bEnable != bCancel)
				btCancel.Enabled = bEnable;
		}

		/// <summary>
		/// The timer is stopped and the mutex taken so no refresh is running when the owner list is
		/// changed and the mutex is closed.
		/// </summary>
		private void ufWinList_FormClosing(object sender, FormClosingEventArgs e) {
			tmUpdate.Stop();
			mtUpdate.WaitOne();
			Hide();
			if (WindowState == FormWindowState.Minimized)
				WindowState = FormWindowState.Normal;

			// メニュー構築以外のとき
			if (sMenuItem == "") {
				int nIndex = oWellaRex.loWinList.Count;
				int ii;
				for (ii = 0; ii < nIndex; ii++) {
					if (oWellaRex.loWinList[ii].Equals(this)) {
						oWellaRex.loWinList.RemoveAt(ii);
						break;
					}
				}
				if (ii >= nIndex)
					MsgBox("Error in ufWinList_FormClosing()");
			}
			mtUpdate.Close();
			CloseHandle(hProcess);
		}

		/// <summary>
		/// Mirrors the constructor's slot layout. Slot 2 is not written here and slot 12 is written
		/// by the double-click menu; the position and cxProcEach are stored only in all-windows
		/// mode.
		/// </summary>
		private void SaveSettings() {
			// [1]: nInterval, [2]: nCloseTime,
			// [3]: bDecimal, [4],[5]: Width,Height, [6],[7]: Left,Top,
			// [8]: TopMost, [9]: チェックボックス, [10]: nSortColumn, [11]: bSortDsc,
			// [12]: ダブルクリック動作, [13]: cxProcEach, [14]: bWithMyWin

			oWellaRex.lnWinList[3] = bDecimal ? 1 : 0;
			oWellaRex.lnWinList[14] = bWithMyWin ? 1 : 0;
			oWellaRex.lnWinList[1] = nInterval;
			oWellaRex.lnWinList[8] = TopMost ? 1 : 0;
			oWellaRex.lnWinList[4] = Width;
			oWellaRex.lnWinList[5] = Height;
			if (oProcess == null) {
				oWellaRex.lnWinList[6] = Left;
				oWellaRex.lnWinList[7] = Top;
			}
			// Packs the filter boxes into bits; for example cxHidden and cxSizeZero checked give 1
			// + 8 = 9.
			int nScan = 0;
			int nMask = 1;
			for (int ii = 0; ii < oCheckBox.Length; ii++) {
				if (oCheckBox[ii].Checked)
					nScan += nMask;
				nMask += nMask;
			}
			oWellaRex.lnWinList[9] = nScan;
			if (oProcess == null)
				oWellaRex.lnWinList[13] = cxProcEach.Checked ? 1 : 0;
			oWellaRex.lnWinList[10] = nSortColumn;
			oWellaRex.lnWinList[11] = bSortDsc ? 1 : 0;
			for (int ii = 0; ii < lvWindow.Columns.Count; ii++) {
				// Each column takes two slots, so column 3 writes entries 6 and 7.
				int nIndex = ii * 2;
				oWellaRex.lnWinListCol[nIndex] =
					WellaRex.DpiScaling ? DpiUnS(lvWindow.Columns[ii].Width)
										  :       lvWindow.Columns[ii].Width;
				oWellaRex.lnWinListCol[nIndex + 1] = lvWindow.Columns[ii].DisplayIndex;
			}
		}

		/// <summary>
		/// The header of the sorted column carries " ↓" for ascending or " ↑" for descending; the
		/// old marker is stripped before the new one is added. A click on the same column toggles
		/// the direction. A call with Column -1, as from the reset and no-sort items, strips the
		/// marker and sets nSortColumn to -1, so no marker is added.
		/// </summary>
		private void lvWindow_ColumnClick(object sender, ColumnClickEventArgs e) {
			if (nSortColumn < 0) {
				nSortColumn = e.Column;
				bSortDsc = false;
			} else {
				// The marker is never at index 0, so nArrow > 0 means it was found.
				string sArrow = lvWindow.Columns[nSortColumn].Text;
				int nArrow = sArrow.IndexOf(bSortDsc
					? " ↑" : " ↓");
				if (nArrow > 0) {
					lvWindow.Columns[nSortColumn].Text =
						sArrow.Substring(0, nArrow);
				}
				if (e.Column == nSortColumn) {
					bSortDsc = !bSortDsc;
				} else {
					nSortColumn = e.Column;
					bSortDsc = false;
				}
			}
			if (nSortColumn >= 0) {
				lvWindow.Columns[nSortColumn].Text += bSortDsc
					? " ↑" : " ↓";
			}
			UpdateListRestart();
		}

		/// <summary>
		/// The group's tooltip is active only while at least one filter box is unchecked; every box
		/// change then refreshes the list.
		/// </summary>
		private void cxCheckedChanged() {
			// チェックが外れてるものがあるとき ツールチップを有効にする。
			int ii;
			for (ii = 0; ii < oCheckBox.Length; ii++) {
				if (!oCheckBox[ii].Checked)
					break;
			}
			bool bEnable = (ii < oCheckBox.Length);
			if (bEnable != ttGeneral.Active) {
				ttGeneral.Active = bEnable;
				ttGeneral.ShowAlways = true;
			}

			UpdateListRestart();
		}

		private void cxHidden_CheckedChanged(object sender, EventArgs e) {
			cxCheckedChanged();
		}

		private void cxText_CheckedChanged(object sender, EventArgs e) {
			cxCheckedChanged();
		}

		private void cxCtrlBox_CheckedChanged(object sender, EventArgs e) {
			cxCheckedChanged();
		}

		private void cxSizeZero_CheckedChanged(object sender, EventArgs e) {
			cxCheckedChanged();
		}

		/// <summary>
		/// Double-clicking the form background toggles TopMost.
		/// </summary>
		private void ufWinList_DoubleClick(object sender, EventArgs e) {
			TopMost = !TopMost;
		}

		/// <summary>
		/// The menu is rebuilt from scratch on every opening, after DisposeMenuItems clears the old
		/// items; a null SourceControl returns before any rebuild.
		/// </summary>
		internal void ctMenuWin_Opening(object sender, CancelEventArgs e) {
			ContextMenuStrip oCtArg = (ContextMenuStrip)sender;
			if (oCtArg.SourceControl == null) // NULL だと NullReferenceExcepti発生する
				return; // Do not show the context menu

			// メニュー情報
			bool bWin = oCtArg.SourceControl.Equals(lvWindow); // lvWindow の場合
			bool bItemSelected;
			int iItem = lvWindow.SelectedItems.Count;
			bool bSelectedOne = iItem == 1;

			Keys kMod = ModifierKeys; // 押された修飾キー押状態

			// Right-clicking the list with a selection and no modifier keys gives Manage; with no
			// selection or with Shift it gives AllWin. Ctrl anywhere else gives DblClkActive, and
			// all other cases, such as the form background, give Settings.
			ECtMenu eMenu;
			// リストで選択ありなら選択ウインドウの操作
			if (bWin && iItem > 0 && ModifierKeys == Keys.None)
				eMenu = ECtMenu.Manage;
			// リストで選択なしなら全ウインドウの操作
			else if (bWin && iItem == 0)
				eMenu = ECtMenu.AllWin;
			// リストで Shift なら全ウインドウの操作
			else if (bWin && kMod == Keys.Shift)
				eMenu = ECtMenu.AllWin;

			// Ctrl ならダブルクリック動作の設定
			else if (kMod == Keys.Control)
				eMenu = ECtMenu.DblClkActive;

			// それ以外は設定
			else
				eMenu = ECtMenu.Settings;

			// The owner keeps the mode, and ctMenuWin_ItemClicked reads it back to decide how a
			// click is handled.
			oWellaRex.eMenu = eMenu;
			oWellaRex.ctActive = oCtArg;

			ufWellaRex.DisposeMenuItems(oCtArg);

			if (eMenu == ECtMenu.Settings) {
				ToolStripMenuItem oMenu = AddMenuItem("列幅を値に合わせる", "F");
				oMenu.ToolTipText = "[Shift] ではヘッダーを含め、\r\n"
					+ "[Ctrl] では非表示列を含めます。\r\n[Shift]+[Ctrl]も可。";
				oMenu = AddMenuItem("ソートしない",
					"N", (nSortColumn == -1 && !cxProcEach.Checked));
				oMenu.ToolTipText = "Z オーダー順に戻す";
				AddMenuItem("常に最前面に表示する", "T", TopMost);
				AddMenuItem("10進数で表示する", "D", bDecimal);
				if (oProcess == null)
					AddMenuItem("自身も表示する", "M", bWithMyWin);
				// The submenu items carry their period in milliseconds as Tag; clicking one sets
				// nInterval and restarts the timer, and the current period is checked.
				oMenu = AddMenuItem("値更新周期", "U");
				int[] nIntervals = new int[] { 500, 1000, 2000, 3000, 5000, 10000, 20000 };
				for (int ii = 0; ii < nIntervals.Length; ii++) {
					int nCycle = nIntervals[ii];
					string sCycle = (nCycle < 1000)
						? string.Format("{0} ミリ秒", nCycle)
						: string.Format("{0} 秒", nCycle / 1000);
					ToolStripMenuItem oIC = (ToolStripMenuItem)oMenu.DropDownItems.Add(
						sCycle + " (&" + ufWellaRex.sSck(ii, true) + ")");
					oIC.Tag = nCycle;
					if (nCycle == nInterval)
						oIC.Checked = true;
				}
				// The handler is attached to a freshly built submenu on every opening, so it does
				// not pile up on one item.
				oMenu.DropDownItemClicked += delegate (object snd, ToolStripItemClickedEventArgs ea) {
					object oTag = ea.ClickedItem.Tag;
					if (oTag is int) {
						int nCycle = (int)oTag;
						nInterval = nCycle;
					}
					UpdateListRestart();
				};

				// 設定をリセットできる状態かを判定
				bool bModified = bDecimal || bWithMyWin || nSortColumn != -1
					|| bSortDsc || TopMost || cxProcEach.Checked;

				// Reset is enabled only if something differs from the defaults: a flag, a column
				// width or order against the captured arrays, the form size, or any unchecked
				// filter box.
				for (int ii = 0; ii < lvWindow.Columns.Count; ii++) {
					ColumnHeader oCH = lvWindow.Columns[ii];
					if (oCH.Width != iaLvWidth[ii]) {
						bModified = true;
						break;
					} else if (oCH.DisplayIndex != iaLvDisp[ii]) {
						bModified = true;
						break;
					}
				}
				if (!bModified)
					bModified = Size != oFormSize;

				if (!bModified) {
					foreach (CheckBox oCB in oCheckBox)
						if (!oCB.Checked) {
							bModified = true;
							break;
						}
				}

				AddMenuItem("設定をリセットする", "R", false, true, bModified);
				AddMenuItem("設定を保存する", "S");
				return;

			} else if (eMenu == ECtMenu.DblClkActive) {
				// A grey header item; AddMenuItemD then checks whichever entry is the current
				// double-click action.
				AddMenuItem("ダブルクリック動作設定", "", false, false,
										true, -1, Color.Gainsboro);
				AddMenuItemD("確認する", "V", false, true);
				AddMenuItemD("コピーする", "C", true, true);
				AddMenuItemD("元のサイズに戻す", "R", true, true);
				AddMenuItemD("最小化する", "N", false, true);
				AddMenuItemD("最大化する", "X", false, true);
				AddMenuItemD("最背面にする", "B", false, true);
				AddMenuItemD("常に最前面に表示する", "T", false, true);
				AddMenuItemD("閉じる", "E", false, true);
				if (oWellaRex.bMenuExtend) {
					AddMenuItemD("移動する", "M", false, true);
					AddMenuItemD("サイズを変更する", "S", false, true);
					AddMenuItemD("画像をコピーする", "Y", false, true);
				}
				return;

			// 全ウインドウの操作
			} else if (eMenu == ECtMenu.AllWin) {
				AddMenuItem("全て最小化する", "N");
				// Restoring is enabled only while the owner's lhMinAll list is not empty.
				AddMenuItem("全て最小化を戻す", "U", false, false, oWellaRex.lhMinAll.Count != 0);
				AddMenuItem("スクリーンをロックする", "L", false, true);

				if (!ufWellaRex.bAoAc)
					AddMenuItem("モニタを省電力にする", "M");

				if (oWellaRex.bMenuExtend) {
					AddMenuItem("アイドルを抑止する", "I", Idle.Disable);
					AddMenuItem("スクリーン/アクティブ切替", "");

					bool bCopyScreen = oWellaRex.bCopyScreen;
					// Capture is disabled while a scheduled capture time is still in the future.
					bool bEnable = oWellaRex.oCapture.DateCapture < DateTime.Now;
					// The item count is taken before adding, so SetCaptureMenu receives the item
					// just added.
					int iCntAlphaAero = oCtArg.Items.Count;
					AddMenuItem((bCopyScreen) ? "スクリーンをコピーする"
											  : "アクティブをコピーする",
												"Y", false, false, bEnable);
					oWellaRex.oCapture.eCopyTrgt =
						(bCopyScreen) ? ECopyTarget.Screen : ECopyTarget.ActiveWindow;
					oWellaRex.SetCaptureMenu(
						(ToolStripMenuItem)oCtArg.Items[iCntAlphaAero]);

					if (oWellaRex.lnVolume[0] != 0) {
						AddMenuItem("音量を設定する", "V");

						ToolStripMenuItem oVolMenu =
							(ToolStripMenuItem)oCtArg.Items[oCtArg.Items.Count - 1];
						oVolMenu.DropDownItemClicked +=
							new ToolStripItemClickedEventHandler(oWellaRex.VolumeMenuClicked);
						ToolStripMenuItem oVolMute = (ToolStripMenuItem)oVolMenu.DropDownItems.Add("消音 (&0)");
						oVolMute.Checked = oWellaRex.oAudioVolume.Mute;
						oVolMute.Tag = -1;
						oVolMenu.DropDownItems.Add(new ToolStripSeparator());

						// 現在の音量 (%)
						int iVol = (int)(oWellaRex.oAudioVolume.MasterVolume * 100f + 0.5f);
						// 登録値に現在の音量があれば true
						bool isHighlight = false;
						// Registered levels start at lnVolume index 2. iVol rounds MasterVolume to
						// a percent, for example 0.376 gives 38. A matching level is checked; if
						// none matches, the current level is added after a separator at position
						// count of levels, tagged -2.
						int iRegIndex = 2;
						for (; iRegIndex < oWellaRex.lnVolume.Count; iRegIndex++) {
							bool bChecked = iVol == oWellaRex.lnVolume[iRegIndex];
							oWellaRex.SetVolumeMenu(oVolMenu, oWellaRex.lnVolume[iRegIndex], iRegIndex - 2, bChecked, iRegIndex);
							if (bChecked) isHighlight = true;
						}
						// 登録値にない現在の音量は区切りの後に追加
						if (!isHighlight) {
							oVolMenu.DropDownItems.Add(new ToolStripSeparator());
							oWellaRex.SetVolumeMenu(oVolMenu, iVol, iRegIndex - 2, true, -2);
						}
					}
				}
				return;

			// 選択ウインドウの操作
			} else if (eMenu == ECtMenu.Manage) {
				// The handle is parsed from the selected row, and the process is this form's or
				// the one named in the PID column. Both are stored on the owner before any item is
				// added; a failed parse returns and leaves the menu with no items.
				string sHandle = lvWindow.SelectedItems[0].SubItems[colHandle.Index].Text;
				long lHandle;
				if (!bTryParseHexDec(sHandle, out lHandle))
					return;

				oWellaRex.hWndClicked = new IntPtr(lHandle);
				Process oWinProcess = oProcess;
				if (oWinProcess == null) {
					string sProcId = lvWindow.SelectedItems[0].SubItems[colProcId.Index].Text;
					try {
						oWinProcess = Process.GetProcessById(int.Parse(sProcId, NumberStyles.AllowThousands));
					} catch { }
					if (oWinProcess == null)
						return;
				}
				oWellaRex.oProcClicked = oWinProcess;

				string sStyle = lvWindow.SelectedItems[0].SubItems[colStyle.Index].Text;
				uint uStyle;
				if (!bTryParseHexDec(sStyle, out uStyle))
					return;

				AddMenuItemD("コピーする", "C", false, true);
				AddMenuItemD("確認する", "V", true, bSelectedOne);

				string sExtStyle = lvWindow.SelectedItems[0].SubItems[colHandle.Index].Text;
				long lExtStyle;
				if (!bTryParseHexDec(sExtStyle, out lExtStyle))
					return;

				bool bVisible = IsWindowVisible(new IntPtr(lExtStyle));
				// Restore needs a minimised or maximised visible window, minimise a window that is
				// not minimised, and maximise one that is not maximised. Bottom needs visible and
				// not minimised, topmost a window of another process, and move/resize visible and
				// neither minimised nor maximised.
				bItemSelected = bSelectedOne && ((uStyle & (WS_ICONIC | WS_MAXIMIZE)) != 0)
					&& bVisible;
				AddMenuItemD("元のサイズに戻す", "R", false, bItemSelected);
				bItemSelected = bSelectedOne && (uStyle & WS_ICONIC) != WS_ICONIC;
				AddMenuItemD("最小化する", "N", false, bItemSelected);
				bItemSelected = bSelectedOne && (uStyle & WS_MAXIMIZE) != WS_MAXIMIZE;
				AddMenuItemD("最大化する", "X", false, bItemSelected);
				bItemSelected = bSelectedOne && bVisible && (uStyle & WS_ICONIC) != WS_ICONIC;
				AddMenuItemD("最背面にする", "B", false, bItemSelected);
				AddMenuItemD("常に最前面に表示する", "T", false,
					bSelectedOne && (oWinProcess.Id != CMy.Process.Id));
				AddMenuItemD("閉じる", "E", false, bSelectedOne);

				bItemSelected = bSelectedOne && bVisible && (uStyle & (WS_ICONIC | WS_MAXIMIZE)) == 0;
				// The count is taken before adding, so SetMoveMenu, and SetResizeMenu below,
				// receive the item just added.
				int iCntSub = oCtArg.Items.Count;
				AddMenuItemD("移動する", "M", false, bItemSelected);
				oWellaRex.SetMoveMenu((ToolStripMenuItem)oCtArg.Items[iCntSub]);
				bItemSelected = bSelectedOne && bVisible && (uStyle & (WS_ICONIC | WS_MAXIMIZE)) == 0;
				iCntSub = oCtArg.Items.Count;
				AddMenuItemD("サイズを変更する", "S", false, bItemSelected);
				oWellaRex.SetResizeMenu((ToolStripMenuItem)oCtArg.Items[iCntSub]);
				if (oWellaRex.bMenuExtend) {
					bItemSelected = bSelectedOne && oWellaRex.oCapture.DateCapture < DateTime.Now
						&& bVisible && (uStyle & WS_ICONIC) != WS_ICONIC;
					AddMenuItemD("画像をコピーする", "Y", false, bItemSelected);
					oWellaRex.oCapture.eCopyTrgt = ECopyTarget.Window;
					oWellaRex.SetCaptureMenu((ToolStripMenuItem)oCtArg.Items[oCtArg.Items.Count - 1]);
				}
			}
		}

		#region Adds for Context menu 
		/// <summary>
		/// Checks the item whose text equals the current double-click action,
		/// lsDblClickWin[lnWinList[12]]; the third parameter is the separator flag.
		/// </summary>
		private ToolStripMenuItem AddMenuItemD(string sText, string sSC, bool bSeparate, bool bEnable) {
			bool bDefault = (sText == oWellaRex.lsDblClickWin[oWellaRex.lnWinList[12]]);
			return AddMenuItem(sText, sSC, bDefault, bSeparate, bEnable);
		}

		private ToolStripMenuItem AddMenuItem(string sText, string sSC) {
			return AddMenuItem(sText, sSC, false, false, true, -1, Color.Empty);
		}
		private ToolStripMenuItem AddMenuItem(string sText, string sSC, bool bChecked) {
			return AddMenuItem(sText, sSC, bChecked, false, true, -1, Color.Empty);
		}
		private ToolStripMenuItem AddMenuItem(string sText, string sSC,
			bool bChecked, bool bSeparate) {
			return AddMenuItem(sText, sSC, bChecked, bSeparate, true, -1, Color.Empty);
		}
		private ToolStripMenuItem AddMenuItem(string sText, string sSC,
			bool bChecked, bool bSeparate, bool bEnable) {
			return AddMenuItem(sText, sSC, bChecked, bSeparate, bEnable, -1, Color.Empty);
		}
		private ToolStripMenuItem AddMenuItem(string sText, string sSC,
			bool bChecked, bool bSeparate, bool bEnable, int nImage) {
			return AddMenuItem(sText, sSC, bChecked, bSeparate, bEnable, nImage, Color.Empty);
		}
		/// <summary>
		/// Every overload ends here, passing ctMenuWin to the owner's AddMenuItem as the target
		/// strip.
		/// </summary>
		private ToolStripMenuItem AddMenuItem(string sText, string sSC,
			bool bChecked, bool bSeparate, bool bEnable, int nImage, Color oBackColor) {
			return oWellaRex.AddMenuItem(sText, sSC, bChecked, bSeparate, bEnable,
											nImage, oBackColor, ctMenuWin);
		}
		#endregion

		/// <summary>
		/// The text is cut at the first "(&amp;", so a label with a shortcut marker matches the
		/// plain names in the switches below.
		/// </summary>
		private void ctMenuWin_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			string sItem = e.ClickedItem.Text;
			int iShortcut = sItem.IndexOf("(&");
			if (iShortcut >= 0) sItem = sItem.Substring(0, iShortcut);
			switch (sItem) {
				// Blank items and submenu parents do nothing here, because their work happens in
				// their drop-downs.
				case "":
				case "サイズを変更する": case "移動する":
				case "値更新周期":
					return;
				case "画像をコピーする":
				case "スクリーンをコピーする": case "アクティブをコピーする":
					oWellaRex.CaptureMenuClicked(sender, e);
					return;
				case "スクリーン/アクティブ切替":
					oWellaRex.ctMenu_ItemClicked(sender, e);
					return;
				case "時間差(&D)":
					return;
			}

			// The selection count is read before the strip is closed and the default branch uses
			// it.
			int nItem = lvWindow.SelectedItems.Count;
			((ContextMenuStrip)sender).Close();

			// ダブルクリック動作のとき
			if (oWellaRex.eMenu == ECtMenu.DblClkActive) {
				// In double-click mode a click only records the item's index in lnWinList[12];
				// names not in the list are ignored.
				int index = oWellaRex.lsDblClickWin.IndexOf(sItem);
				if (index >= 0)
					oWellaRex.lnWinList[12] = index;
				return;
			}

			// ウインドウ情報リストのとき
			string sInf = "";
			switch (sItem) {
				case "全て最小化する":
					oWellaRex.MinWinAll(this);
					break;

				case "全て最小化を戻す":
					oWellaRex.UndoMinAll();
					break;

				case "スクリーンをロックする":
					if (!oWellaRex.bLockScreen(out sInf))
						MsgBox("ロックできません。\n\n" + sInf);
					return;

				case "モニタを省電力にする":
					if (!oWellaRex.bLockAndPowerSaveMonitor(out sInf))
						MsgBox("モニタを制御できません。\n" + sInf);
					return;

				case "アイドルを抑止する":
					Idle.DisableIdle(!Idle.Disable);
					break;

				case "列幅を値に合わせる":
					Keys oKey = ModifierKeys;
					bool bShift = ((oKey & Keys.Shift) == Keys.Shift);
					bool bCtrl = ((oKey & Keys.Control) == Keys.Control);
					// A width of -1 fits the column to its content and -2 to its header as well;
					// zero-width columns are skipped unless Ctrl is held, so hidden columns stay
					// hidden.
					int iWidth = bShift ? -2 : -1;
					foreach (ColumnHeader oCH in lvWindow.Columns)
						if (bCtrl || oCH.Width != 0)
							oCH.Width = iWidth;
					break;

				case "10進数で表示する":
					bDecimal = !bDecimal;
					SetFormat();
					UpdateListRestart();
					break;

				case "自身も表示する":
					// Takes effect at the next timer refresh.
					bWithMyWin = !bWithMyWin;
					break;

				case "ソートしない":
					// Unchecking cxProcEach refreshes through its handler, and ColumnClick(-1)
					// clears the column sort.
					cxProcEach.Checked = false;
					if (nSortColumn != -1)
						lvWindow_ColumnClick(null, new ColumnClickEventArgs(-1));
					break;

				// In Manage mode this text skips this case and reaches the default branch, which
				// acts on the selected window instead of this form.
				case "常に最前面に表示する" when oWellaRex.eMenu != ECtMenu.Manage:
					TopMost = !TopMost;
					break;

				case "設定をリセットする":
					// The flag stops each control change below from refreshing on its own; only
					// the single refresh at the end runs.
					bDisableUpdateRestart = true;

					bool bChanges = false;
					for (int ii = 0; ii < lvWindow.Columns.Count; ii++) {
						ColumnHeader oCH = lvWindow.Columns[ii];
						// 数値の確認
						int iTemp = iaLvWidth[ii];
						if (oCH.Width != iTemp) {
							oCH.Width = iTemp;
							bChanges = true;
						}
						// 列の順位の確認
						iTemp = iaLvDisp[ii];
						if (oCH.DisplayIndex != iTemp) {
							oCH.DisplayIndex = iTemp;
							bChanges = true;
						}
					}

					if (Width != oFormSize.Width || Height != oFormSize.Height) {
						Size = oFormSize;
						bChanges = true;
					}

					if (bWithMyWin) {
						bWithMyWin = false;
						bChanges = true;
					}

					if (bDecimal) {
						bDecimal = false;
						SetFormat();
						bChanges = true;
					}

					if (nSortColumn != -1) {
						ColumnClickEventArgs oSt = new ColumnClickEventArgs(-1);
						lvWindow_ColumnClick(null, oSt);
						if (bSortDsc)
							lvWindow_ColumnClick(null, oSt);
						bChanges = true;
					}

					foreach (CheckBox oCB in oCheckBox) {
						if (!oCB.Checked) {
							oCB.Checked = true;
							bChanges = true;
						}
					}

					// The TopMost and cxProcEach changes do not set bChanges, and cxProcEach's own
					// refresh is suppressed by the flag.
					if (TopMost) {
						TopMost = false;
					}

					if (cxProcEach.Checked) {
						cxProcEach.Checked = false;
					}

					bDisableUpdateRestart = false;
					if (bChanges)
						UpdateListRestart();

					break;

				case "設定を保存する":
					SaveSettings();
					break;

				case "コピーする":
					// The last argument is true unless Shift alone is held.
					oWellaRex.CopyToClipboard(lvWindow, colStyle.Index, colExStyle.Index,
						(ModifierKeys != Keys.Shift));
					break;

				case "キャンセル":
					return;

				default:
					// 選択ウインドウに作用する系
					if (nItem != 1) return;

					// Uses the handle stored when the menu opened, not the row that is selected
					// now.
					IntPtr hWndSel = oWellaRex.hWndClicked;
					switch (sItem) {
						case "確認する":
							oWellaRex.bCheckWindow(hWndSel, out sInf);
							break;
						case "元のサイズに戻す":
							oWellaRex.bRestoreWindow(hWndSel, out sInf);
							break;
						case "最小化する":
							oWellaRex.bMinimizeWindow(hWndSel, out sInf);
							break;
						case "最大化する":
							oWellaRex.bMaximizeWindow(hWndSel, out sInf);
							break;
						case "最背面にする":
							oWellaRex.bBottomWindow(hWndSel, out sInf);
							break;

						case "常に最前面に表示する":
							oWellaRex.TopMostWindow(hWndSel, null);
							break;

						case "閉じる":
							oWellaRex.bCloseWindow(hWndSel, oProcess, out sInf);
							break;

						default:
							sInf = "選択されたメニューの処理は未開発、\nあるいは処理の誤りです。 メニュー名： " + sItem;
							break;
					}
					break;
			}

			// Only actions that return text show a box, headed by the owner's sMsgHead with the
			// PID and the handle in hexadecimal.
			if (sInf.Length == 0) return;
			string sId = "";
			try {
				int nId = oWellaRex.oProcClicked.Id;
				sId = nId.ToString();
			} catch { }
			MsgBox(oWellaRex.sMsgHead(sId, oWellaRex.hWndClicked.ToString("X8")) + sInf);
			return;
		}
		/// <summary>
		/// Example for handle 0x1A2B: hex mode shows "00001A2B" centred, decimal mode shows "6,699"
		/// aligned right.
		/// </summary>
		private void SetFormat() {
			sFormat = "X8";
			HorizontalAlignment hrAlign = HorizontalAlignment.Center;
			if (bDecimal) {
				sFormat = "#,##0";
				hrAlign = HorizontalAlignment.Right;
			}
			foreach (ColumnHeader oCH in new ColumnHeader[] { colHandle,
				colStyle, colExStyle })
				oCH.TextAlign = hrAlign;

		}

		/// <summary>
		/// Reads the restored-rectangle "W" columns with the invariant culture, allowing a sign and
		/// thousands separators such as "-8" or "1,936". Any parse failure returns zero; otherwise
		/// it returns the handle from the overload below.
		/// </summary>
		private IntPtr hWndSelected(out uint uStyle, out Size oSize, out Point oPos, out string sProcId) {
			uStyle = 0;
			oSize = new Size(0, 0);
			oPos = new Point(0, 0);
			string sW = lvWindow.SelectedItems[0].SubItems[colWidth.Index].Text;
			string sH = lvWindow.SelectedItems[0].SubItems[colHeight.Index].Text;
			string sX = lvWindow.SelectedItems[0].SubItems[colLeft.Index].Text;
			string sY = lvWindow.SelectedItems[0].SubItems[colTop.Index].Text;
			string sStyle = lvWindow.SelectedItems[0].SubItems[colStyle.Index].Text;
			sProcId = lvWindow.SelectedItems[0].SubItems[colProcId.Index].Text;

			int iWidth, iHeight, iLeft, iTop;
			NumberStyles nt = NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands;
			if (!int.TryParse(sW, nt, provider: NumberFormatInfo.InvariantInfo, out iWidth)
				|| !int.TryParse(sH, nt, provider: NumberFormatInfo.InvariantInfo, out iHeight)
				|| !int.TryParse(sX, nt, provider: NumberFormatInfo.InvariantInfo, out iLeft)
				|| !int.TryParse(sY, nt, provider: NumberFormatInfo.InvariantInfo, out iTop))
				return IntPtr.Zero;

			oSize = new Size(iWidth, iHeight);
			oPos = new Point(iLeft, iTop);
			if (!bTryParseHexDec(sStyle, out uStyle)) {
				MsgBox("ListView から Style の読み取りに失敗しました。");
				return IntPtr.Zero;
			}
			return hWndSelected();
		}

		/// <summary>
		/// Parses the handle cell in the current display format; failure shows a message and
		/// returns zero.
		/// </summary>
		private IntPtr hWndSelected() {
			IntPtr hReturn = IntPtr.Zero;
			uint uWinHandle;
			string sHandle = lvWindow.SelectedItems[0].SubItems[colHandle.Index].Text;

			if (!bTryParseHexDec(sHandle, out uWinHandle)) {
				MsgBox("ListView から hWnd の読み取りに失敗しました。");
				return hReturn;
			}
			hReturn = (IntPtr)(long)uWinHandle;
			return hReturn;
		}

		#region Message Box

		/// <summary>
		/// Every overload ends in the last one, which shows the box owned by this form with sMyName
		/// as caption.
		/// </summary>
		private DialogResult MsgBox(string sMessage) {
			return MsgBox(sMessage, MessageBoxButtons.OK,
						   MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}
		private DialogResult MsgBox(string sMessage, MessageBoxButtons oButtons) {
			return MsgBox(sMessage, oButtons,
						   MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}
		private DialogResult MsgBox(string sMessage, MessageBoxButtons oButtons,
										   MessageBoxIcon oIcon) {
			return MsgBox(sMessage, oButtons, oIcon, MessageBoxDefaultButton.Button1);
		}
		private DialogResult MsgBox(string sMessage, MessageBoxButtons oButtons,
										   MessageBoxIcon oIcon, MessageBoxDefaultButton oDefault) {
			return MessageBox.Show(this, sMessage, sMyName, oButtons, oIcon, oDefault);
		}
		#endregion
		/// <summary>
		/// Copy and check are handled here. Any other action resolves the window's process, stores
		/// form, process and handle on the owner, and passes the action name to ViewDoubleClicked.
		/// </summary>
		private void lvWindow_DoubleClick(object sender, EventArgs e) {
			// 選択のないときはしない
			if (lvWindow.SelectedItems.Count <= 0) return;

			int iActive = oWellaRex.iDblClickActive;
			if (iActive < 0 || iActive > oWellaRex.lsDblClickWin.Count) {
				MsgBox("指定された動作は、定義されていません。" +
					"nDblClickAction: " + iActive);
				return;
			}
			string sActive = oWellaRex.lsDblClickWin[oWellaRex.lnWinList[12]];

			// 直接あるいはメニュー操作
			if (sActive == "コピーする") {
				oWellaRex.CopyToClipboard(lvWindow, colStyle.Index, colExStyle.Index, true);
				return;
			}
			uint uStyle;
			Size oSize;
			Point oPoint;
			string sProcId;
			IntPtr hWndClicked = hWndSelected(out uStyle, out oSize, out oPoint, out sProcId);
			if (hWndClicked == IntPtr.Zero)
				return;

			if (sActive == "確認する") {
				oWellaRex.bCheckWindow(hWndClicked, out string sError);
				return;
			}
			Process oWinProcess = oProcess;
			if (oWinProcess == null) {
				try {
					oWinProcess = Process.GetProcessById(int.Parse(sProcId, NumberStyles.AllowThousands));
				} catch { return; }
			}
			oWellaRex.oThisClicked = this;
			oWellaRex.oProcClicked = oWinProcess;
			oWellaRex.hWndClicked = hWndClicked;
			oWellaRex.ViewDoubleClicked(sActive);
		}
	#region
		/// <summary>
		/// The number style follows bDecimal, matching how SetFormat made the cell text; HexNumber
		/// takes digits without a "0x" prefix, such as "00001A2B".
		/// </summary>
		private bool bTryParseHexDec(string sHexDec, out uint uValue) {
			NumberStyles nt = (bDecimal) ? NumberStyles.AllowThousands : NumberStyles.HexNumber;
			return uint.TryParse(sHexDec, nt, provider: NumberFormatInfo.InvariantInfo, out uValue);
		}
		/// <summary>
		/// The long overload is the one the context menu uses when building an IntPtr from a handle
		/// cell.
		/// </summary>
		private bool bTryParseHexDec(string sHexDec, out long lValue) {
			NumberStyles nt = (bDecimal) ? NumberStyles.AllowThousands : NumberStyles.HexNumber;
			return long.TryParse(sHexDec, nt, provider: NumberFormatInfo.InvariantInfo, out lValue);
		}
		
		private void cxProcEach_CheckedChanged(object sender, EventArgs e) {
			UpdateListRestart();
		}

		private void lvWindow_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e) {
			SetLaLabelTooltip();
		}

		private void ufWinList_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyData == Keys.F1)
				ShowHelp(Name);
		}

	#endregion
		/// <summary>
		/// The handle is tagged with EUserData.ufWinList once the form has been shown.
		/// </summary>
		private void ufWinList_Shown(object sender, EventArgs e) {
			SetUSERDATA(Handle, EUserData.ufWinList);
		}

		private void ufWinList_Load(object sender, EventArgs e) {
			// DoubleBuffered is a protected ListView property, so it is set through reflection to
			// cut flicker during the frequent row updates.
			lvWindow.GetType().InvokeMember("DoubleBuffered",
				BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.NonPublic,
				null, lvWindow, new object[] { true });
		}

		#region Windows Form Designer generated code

		private IContainer components;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The order in Columns.AddRange fixes column indexes 0 to 14, which UpdateList,
		/// nCompareInfo and the cell lookups depend on; zero designer widths hide a column at
		/// first.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.lvWindow = new System.Windows.Forms.ListView();
			this.colText = new System.Windows.Forms.ColumnHeader();
			this.colProcId = new System.Windows.Forms.ColumnHeader();
			this.colShowCmd = new System.Windows.Forms.ColumnHeader();
			this.colW = new System.Windows.Forms.ColumnHeader();
			this.colH = new System.Windows.Forms.ColumnHeader();
			this.colL = new System.Windows.Forms.ColumnHeader();
			this.colT = new System.Windows.Forms.ColumnHeader();
			this.colWidth = new System.Windows.Forms.ColumnHeader();
			this.colHeight = new System.Windows.Forms.ColumnHeader();
			this.colLeft = new System.Windows.Forms.ColumnHeader();
			this.colTop = new System.Windows.Forms.ColumnHeader();
			this.colHandle = new System.Windows.Forms.ColumnHeader();
			this.colStyle = new System.Windows.Forms.ColumnHeader();
			this.colExStyle = new System.Windows.Forms.ColumnHeader();
			this.colClassName = new System.Windows.Forms.ColumnHeader();
			this.ctMenuWin = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.dummToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.cxSizeZero = new System.Windows.Forms.CheckBox();
			this.laLabel = new System.Windows.Forms.Label();
			this.tmUpdate = new System.Windows.Forms.Timer(this.components);
			this.cxHidden = new System.Windows.Forms.CheckBox();
			this.cxText = new System.Windows.Forms.CheckBox();
			this.cxCtrlBox = new System.Windows.Forms.CheckBox();
			this.pbProcIcon = new System.Windows.Forms.PictureBox();
			this.gbViewSelect = new System.Windows.Forms.GroupBox();
			this.ttGeneral = new System.Windows.Forms.ToolTip(this.components);
			this.cxProcEach = new System.Windows.Forms.CheckBox();
			this.ctMenuWin.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbProcIcon)).BeginInit();
			this.gbViewSelect.SuspendLayout();
			this.SuspendLayout();
			// 
			// lvWindow
			// 
			this.lvWindow.AllowColumnReorder = true;
			this.lvWindow.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lvWindow.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colText,
			this.colProcId,
			this.colShowCmd,
			this.colW,
			this.colH,
			this.colL,
			this.colT,
			this.colWidth,
			this.colHeight,
			this.colLeft,
			this.colTop,
			this.colHandle,
			this.colStyle,
			this.colExStyle,
			this.colClassName});
			this.lvWindow.ContextMenuStrip = this.ctMenuWin;
			this.lvWindow.FullRowSelect = true;
			this.lvWindow.GridLines = true;
			this.lvWindow.HideSelection = false;
			this.lvWindow.Location = new System.Drawing.Point(0, 25);
			this.lvWindow.Name = "lvWindow";
			this.lvWindow.ShowItemToolTips = true;
			this.lvWindow.Size = new System.Drawing.Size(408, 138);
			this.lvWindow.TabIndex = 1;
			this.lvWindow.UseCompatibleStateImageBehavior = false;
			this.lvWindow.View = System.Windows.Forms.View.Details;
			this.lvWindow.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvWindow_ColumnClick);
			this.lvWindow.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.lvWindow_ColumnWidthChanged);
			this.lvWindow.SelectedIndexChanged += new System.EventHandler(this.lvWindow_SelectedIndexChanged);
			this.lvWindow.DoubleClick += new System.EventHandler(this.lvWindow_DoubleClick);
			// 
			// colText
			// 
			this.colText.Text = "タイトル";
			this.colText.Width = 150;
			// 
			// colProcId
			// 
			this.colProcId.Text = "PID";
			this.colProcId.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colProcId.Width = 0;
			// 
			// colShowCmd
			// 
			this.colShowCmd.Text = "表示状態";
			this.colShowCmd.Width = 50;
			// 
			// colW
			// 
			this.colW.Text = "幅";
			this.colW.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colW.Width = 46;
			// 
			// colH
			// 
			this.colH.Text = "高さ";
			this.colH.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colH.Width = 46;
			// 
			// colL
			// 
			this.colL.Text = "位置X";
			this.colL.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colL.Width = 46;
			// 
			// colT
			// 
			this.colT.Text = "位置Y";
			this.colT.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colT.Width = 46;
			// 
			// colWidth
			// 
			this.colWidth.Text = "W幅";
			this.colWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colWidth.Width = 0;
			// 
			// colHeight
			// 
			this.colHeight.Text = "W高さ";
			this.colHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colHeight.Width = 0;
			// 
			// colLeft
			// 
			this.colLeft.Text = "W位置X";
			this.colLeft.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colLeft.Width = 0;
			// 
			// colTop
			// 
			this.colTop.Text = "W位置Y";
			this.colTop.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colTop.Width = 0;
			// 
			// colHandle
			// 
			this.colHandle.Text = "ハンドル";
			this.colHandle.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.colHandle.Width = 0;
			// 
			// colStyle
			// 
			this.colStyle.Text = "スタイル";
			this.colStyle.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.colStyle.Width = 0;
			// 
			// colExStyle
			// 
			this.colExStyle.Text = "拡張スタイル";
			this.colExStyle.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.colExStyle.Width = 0;
			// 
			// colClassName
			// 
			this.colClassName.Text = "クラス名";
			this.colClassName.Width = 0;
			// 
			// ctMenuWin
			// 
			this.ctMenuWin.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.dummToolStripMenuItem});
			this.ctMenuWin.Name = "ctMenuWin";
			this.ctMenuWin.ShowCheckMargin = true;
			this.ctMenuWin.ShowImageMargin = false;
			this.ctMenuWin.Size = new System.Drawing.Size(116, 26);
			this.ctMenuWin.Opening += new System.ComponentModel.CancelEventHandler(this.ctMenuWin_Opening);
			this.ctMenuWin.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ctMenuWin_ItemClicked);
			// 
			// dummToolStripMenuItem
			// 
			this.dummToolStripMenuItem.Name = "dummToolStripMenuItem";
			this.dummToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
			this.dummToolStripMenuItem.Text = "Dummy";
			// 
			// btOK
			// 
			this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btOK.Enabled = false;
			this.btOK.Location = new System.Drawing.Point(241, 191);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 28);
			this.btOK.TabIndex = 6;
			this.btOK.Text = "OK";
			this.btOK.UseVisualStyleBackColor = true;
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.Location = new System.Drawing.Point(324, 191);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 28);
			this.btCancel.TabIndex = 7;
			this.btCancel.Text = "キャンセル";
			this.btCancel.UseVisualStyleBackColor = true;
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// cxSizeZero
			// 
			this.cxSizeZero.AutoSize = true;
			this.cxSizeZero.Location = new System.Drawing.Point(122, 38);
			this.cxSizeZero.Name = "cxSizeZero";
			this.cxSizeZero.Size = new System.Drawing.Size(94, 19);
			this.cxSizeZero.TabIndex = 5;
			this.cxSizeZero.Text = "サイズ 1 以下";
			this.cxSizeZero.UseVisualStyleBackColor = true;
			this.cxSizeZero.CheckedChanged += new System.EventHandler(this.cxSizeZero_CheckedChanged);
			// 
			// laLabel
			// 
			this.laLabel.AutoSize = true;
			this.laLabel.BackColor = System.Drawing.SystemColors.Control;
			this.laLabel.Location = new System.Drawing.Point(27, 5);
			this.laLabel.Name = "laLabel";
			this.laLabel.Size = new System.Drawing.Size(28, 15);
			this.laLabel.TabIndex = 0;
			this.laLabel.Text = "xxx";
			// 
			// tmUpdate
			// 
			this.tmUpdate.Tick += new System.EventHandler(this.tmUpdate_Tick);
			// 
			// cxHidden
			// 
			this.cxHidden.AutoSize = true;
			this.cxHidden.Location = new System.Drawing.Point(10, 18);
			this.cxHidden.Name = "cxHidden";
			this.cxHidden.Size = new System.Drawing.Size(62, 19);
			this.cxHidden.TabIndex = 2;
			this.cxHidden.Text = "非表示";
			this.cxHidden.UseVisualStyleBackColor = true;
			this.cxHidden.CheckedChanged += new System.EventHandler(this.cxHidden_CheckedChanged);
			// 
			// cxText
			// 
			this.cxText.AutoSize = true;
			this.cxText.Location = new System.Drawing.Point(122, 18);
			this.cxText.Name = "cxText";
			this.cxText.Size = new System.Drawing.Size(80, 19);
			this.cxText.TabIndex = 4;
			this.cxText.Text = "タイトルなし";
			this.cxText.UseVisualStyleBackColor = true;
			this.cxText.CheckedChanged += new System.EventHandler(this.cxText_CheckedChanged);
			// 
			// cxCtrlBox
			// 
			this.cxCtrlBox.AutoSize = true;
			this.cxCtrlBox.Location = new System.Drawing.Point(10, 38);
			this.cxCtrlBox.Name = "cxCtrlBox";
			this.cxCtrlBox.Size = new System.Drawing.Size(96, 19);
			this.cxCtrlBox.TabIndex = 3;
			this.cxCtrlBox.Text = "制御ボタンなし";
			this.cxCtrlBox.UseVisualStyleBackColor = true;
			this.cxCtrlBox.CheckedChanged += new System.EventHandler(this.cxCtrlBox_CheckedChanged);
			// 
			// pbProcIcon
			// 
			this.pbProcIcon.Location = new System.Drawing.Point(8, 5);
			this.pbProcIcon.Name = "pbProcIcon";
			this.pbProcIcon.Size = new System.Drawing.Size(16, 16);
			this.pbProcIcon.TabIndex = 8;
			this.pbProcIcon.TabStop = false;
			// 
			// gbViewSelect
			// 
			this.gbViewSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.gbViewSelect.Controls.Add(this.cxHidden);
			this.gbViewSelect.Controls.Add(this.cxCtrlBox);
			this.gbViewSelect.Controls.Add(this.cxText);
			this.gbViewSelect.Controls.Add(this.cxSizeZero);
			this.gbViewSelect.Location = new System.Drawing.Point(7, 170);
			this.gbViewSelect.Name = "gbViewSelect";
			this.gbViewSelect.Size = new System.Drawing.Size(225, 62);
			this.gbViewSelect.TabIndex = 9;
			this.gbViewSelect.TabStop = false;
			this.gbViewSelect.Text = "リストに表示しないウインドウ";
			this.ttGeneral.SetToolTip(this.gbViewSelect, "チェックを外して追加表示されるウインドウは、通常、操作\r\nされることは想定されていないと思われます。\r\n不明なウインドウへのここでの操作は控えることを勧めます。");
			// 
			// ttGeneral
			// 
			this.ttGeneral.AutoPopDelay = 30000;
			this.ttGeneral.InitialDelay = 500;
			this.ttGeneral.ReshowDelay = 100;
			this.ttGeneral.ShowAlways = true;
			// 
			// cxProcEach
			// 
			this.cxProcEach.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cxProcEach.AutoSize = true;
			this.cxProcEach.Location = new System.Drawing.Point(292, 3);
			this.cxProcEach.Name = "cxProcEach";
			this.cxProcEach.Size = new System.Drawing.Size(113, 19);
			this.cxProcEach.TabIndex = 10;
			this.cxProcEach.Text = "プロセスごとに表示";
			this.cxProcEach.UseVisualStyleBackColor = true;
			this.cxProcEach.CheckedChanged += new System.EventHandler(this.cxProcEach_CheckedChanged);
			// 
			// ufWinList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(408, 237);
			this.ContextMenuStrip = this.ctMenuWin;
			this.Controls.Add(this.cxProcEach);
			this.Controls.Add(this.pbProcIcon);
			this.Controls.Add(this.gbViewSelect);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.laLabel);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.lvWindow);
			this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.KeyPreview = true;
			this.Name = "ufWinList";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "WellaRex";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ufWinList_FormClosing);
			this.Load += new System.EventHandler(this.ufWinList_Load);
			this.Shown += new System.EventHandler(this.ufWinList_Shown);
			this.DoubleClick += new System.EventHandler(this.ufWinList_DoubleClick);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ufWinList_KeyDown);
			this.ctMenuWin.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbProcIcon)).EndInit();
			this.gbViewSelect.ResumeLayout(false);
			this.gbViewSelect.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.ListView lvWindow;
		private System.Windows.Forms.ColumnHeader colText;
		private System.Windows.Forms.ColumnHeader colWidth;
		private System.Windows.Forms.ColumnHeader colHeight;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.CheckBox cxSizeZero;
		private System.Windows.Forms.Label laLabel;
		private System.Windows.Forms.Timer tmUpdate;
		private System.Windows.Forms.ColumnHeader colHandle;
		private System.Windows.Forms.CheckBox cxHidden;
		private System.Windows.Forms.ColumnHeader colStyle;
		private System.Windows.Forms.ColumnHeader colLeft;
		private System.Windows.Forms.ColumnHeader colTop;
		private System.Windows.Forms.ColumnHeader colShowCmd;
		private System.Windows.Forms.ColumnHeader colExStyle;
		private System.Windows.Forms.CheckBox cxText;
		private System.Windows.Forms.CheckBox cxCtrlBox;
		private System.Windows.Forms.PictureBox pbProcIcon;
		private System.Windows.Forms.GroupBox gbViewSelect;
		private System.Windows.Forms.ToolTip ttGeneral;
		private System.Windows.Forms.ColumnHeader colClassName;
		private System.Windows.Forms.CheckBox cxProcEach;
		private System.Windows.Forms.ColumnHeader colProcId;
		private System.Windows.Forms.ToolStripMenuItem dummToolStripMenuItem;
		internal System.Windows.Forms.ContextMenuStrip ctMenuWin;
		private System.Windows.Forms.ColumnHeader colW;
		private System.Windows.Forms.ColumnHeader colH;
		private System.Windows.Forms.ColumnHeader colL;
		private System.Windows.Forms.ColumnHeader colT;

		#endregion
	}
}
