/*
 * Runs the process list's keyboard and mouse behaviour, the "home" reset that re-sorts it by CPU
 * time or date, the chart tooltips and power suspend and resume handling. Moving the mouse into
 * the list body pauses automatic sorting and installs a global mouse hook; OnMouse or the list's
 * MouseLeave then calls ResumeSortAuto, which removes the hook and re-enables sorting.
 * RestartTmHomeIf arms tmHome after user actions, and its tick forces DgActiveSwitchHome into the
 * CPU view. SetChartMouseMove wires ChartMouseMove, which builds tooltip text with GetUnit and
 * TimeText and shows it through ShowTipValue. Programmatic list and control changes are wrapped by
 * raising bIgnoreInterrrupt and then restoring its previous value.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using Win32Api;
using Library;
using WellaRex;
using Microsoft.Diagnostics.Tracing;

namespace WellaRex {
	internal partial class ufWellaRex : Form {

		#region Menu
		/// <summary>
		/// Re-checks that the cached viewer path still exists and, if not, reruns the signature
		/// lookup once; if it is still unusable, the error text says the menu will no longer be
		/// shown. sError is null only after a successful start.
		/// </summary>
		void OpenProcProcessExplorer(int pid, out string sError) {
			bMenuProcExpl = !string.IsNullOrEmpty(sProcExpl) && File.Exists(sProcExpl);
			if(!bMenuProcExpl) {
				InitProcessExplorerHackerStg(false);
				if(!bMenuProcExpl) {
					sError = "Process Explorer を呼び出せなくなりました。以降、メニューは表示しません。\r\n" + sProcExpl;
					return;
				}
			}
			System.Diagnostics.Process p = null;
			sError = null;
			try {
				// Set before Start so that the catch appends the exception message to this base
				// text; it is cleared only when Start returns.
				sError = "Process Explorer を呼び出せません。";
				// The path is quoted so that spaces in it survive; pid 1234, for example, is
				// passed as "/s:1234".
				p = System.Diagnostics.Process.Start("\"" + sProcExpl + "\"", string.Format("/s:{0}", pid));
				sError = null;
			} catch(Exception oEx) {
				sError += oEx.Message;
			} finally {
				if(p != null) {
					// Disposing releases only this Process object; the started program keeps
					// running.
					p.Dispose();
				}
			}
		}
		/// <summary>
		/// VerifyProcSignature updates the menu flag and path by ref for one of the two tools,
		/// given the signer name each is expected to carry.
		/// </summary>
		void InitProcessExplorerHackerStg(bool bHacker) {
			if(bHacker) {
				VerifyProcSignature(csProcHack, ref bMenuProcHack, ref sProcHack, "Kenji Example");
				return;
			}
			VerifyProcSignature("procexp", ref bMenuProcExpl, ref sProcExpl, "Microsoft Corporation");
		}
		#endregion

		#region List

		/// <summary>
		/// Adds one row with eight values in column order and returns its index; the selection
		/// saved before the add is cleared and then reapplied, in either the row or the cell
		/// selection mode.
		/// </summary>
		int dgActiveRowsAdd(CProc oP, CPid cpid, CDate cdate) {
			//選択項目を保存・復帰
			DataGridViewSelectedRowCollection oRows = null;
			DataGridViewSelectedCellCollection oCells = null;
			if(dgActive.SelectionMode == DataGridViewSelectionMode.FullRowSelect) {
				oRows = dgActive.SelectedRows;
			} else {
				oCells = dgActive.SelectedCells;
			}
			// The previous value is saved and restored rather than reset to false, so a caller
			// that already raised the flag keeps it raised.
			bool bIgnoreInterrruptIn = bIgnoreInterrrupt;
			bIgnoreInterrrupt = true;
			int iRow = dgActive.Rows.Add(oP.Description, oP.Company, oP.Path, oP.Certify, oP.Session, cpid, cdate, oP.CmdLine);
			dgActive.ClearSelection();
			if(oRows != null) {
				if(oRows.Count > 0) {
					foreach(DataGridViewRow r in oRows) {
						r.Selected = true;
					}
				}
			} else if(oCells != null && oCells.Count > 0) {
				foreach(DataGridViewCell c in oCells) {
					c.Selected = true;
				}
			}
			//選択項目を保存・復帰ここまで
			bIgnoreInterrrupt = bIgnoreInterrruptIn;
			return iRow;
		}
		#endregion

		#region Events

		/// <summary>
		/// With no row selected, Enter offers to toggle bEnterKeyActive between doing nothing and
		/// acting like a double-click; ActiveControl is cleared before the message box appears.
		/// </summary>
		void DgActiveKeyEnter() {
			if(dgActive.SelectedRows.Count == 0) {
				ActiveControl = null;
				if(MsgBoxA.MBox("リスト項目が選択されずに Enter キーが押されました。\r\nリストでの Enter キーの動作を「" + (bEnterKeyActive ? "何もしない" : "リスト項目をダブル・クリックした時と同じ動作") + "」に変更します。", MsgBoxA.MBBtns.OKCancel) == DialogResult.OK) {
					bEnterKeyActive = !bEnterKeyActive;
				}
			} else if(bEnterKeyActive) {
				DoDgActiveCommand();
			}
		}
		/// <summary>
		/// Type-ahead search on the row header names: a digit (top row or numpad) or a letter adds
		/// one character, and the list wraps while searching. Ctrl or Alt combinations return
		/// false, and any other key also resets the two-second window.
		/// </summary>
		bool SelectDgvActiveRowByKey(KeyEventArgs e) {
			if((e.Modifiers & (Keys.Control | Keys.Alt)) != 0) {
				return false;
			}
			Keys kc = e.KeyCode;
			char ch;
			if(kc >= Keys.D0 && kc <= Keys.D9) {
				ch = (char)((int)'0' + (kc - Keys.D0));
			} else if(kc >= Keys.NumPad0 && kc <= Keys.NumPad9) {
				ch = (char)((int)'0' + (kc - Keys.NumPad0));
			} else if(kc >= Keys.A && kc <= Keys.Z) { //Keys.A ～ Keys.Z の連続性保証
				ch = (char)((int)'A' + (kc - Keys.A));
			} else {
				dtDgActiveKey = DateTime.MinValue;
				return false;
			}
			DateTime now = DateTime.Now;
			bool shift = Control.ModifierKeys == Keys.Shift;
			// Keys typed within 2 seconds build a prefix: C then H gives "CH", while H after a
			// longer pause gives "H". A null sDgActive concatenates as empty.
			string txt = (now < dtDgActiveKey.AddSeconds(2) ? sDgActive : null) + ch;
			dtDgActiveKey = now;
			DataGridViewSelectedRowCollection rows = dgActive.SelectedRows;
			DataGridViewRowCollection dgRows = dgActive.Rows;
			int rowCnt = dgRows.Count;
			// The search starts one row after the first selected row, or one row before it with
			// Shift: with 10 rows and row 0 selected, Shift starts at 9.
			int rowIx = rows.Count == 0 ? 0 : (rows[0].Index + (shift ? rowCnt - 1 : 1)) % rowCnt;
			for(int i = 0; i < rowCnt; i++) {
				// With Shift, adding rowCnt - i walks backwards without a negative modulo: i = 0
				// gives rowIx itself.
				int ix = (rowIx + (shift ? rowCnt - i : i)) % rowCnt;
				DataGridViewRow row = dgRows[ix];
				// The match is a case-insensitive prefix test on the header cell's CName.Name.
				if(((CName)row.HeaderCell.Value).Name.StartsWith(txt, StringComparison.OrdinalIgnoreCase)) {
					DgActiveSelectSingleRow(row);
					sDgActive = txt;
					return true; 
				}
			}
			sDgActive = null;
			// When a longer prefix matched nothing, the buffer is cleared and the method runs once
			// more; there txt is the single character, so the recursion is one level deep. A
			// single character that matches nothing still returns true.
			return txt.Length <= 1 || SelectDgvActiveRowByKey(e);
		}

		/// <summary>
		/// Switches to full-row mode and moves CurrentCell onto the row's first displayed column,
		/// so that arrow keys continue from this row.
		/// </summary>
		void DgActiveSelectSingleRow(DataGridViewRow row) {
			dgActive.ClearSelection();
			dgActive.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			dgActive.CurrentCell = dgActive[dgActive.FirstDisplayedScrollingColumnIndex, row.Index];
			row.Selected = true;
		}
		/// <summary>
		/// Delete ignores the item, Ctrl+A toggles between select-all and no selection, Enter goes
		/// to DgActiveKeyEnter, and Tab moves focus out of the grid, backwards only when Shift
		/// alone is held.
		/// </summary>
		private void dgActive_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
			Keys kd = e.KeyData;
			if(kd == Keys.Delete) {
				IgnoreItem();
				return;
			}
			if(kd == (Keys.A | Keys.Control)) {
				if(dgActive.AreAllCellsSelected(true)) {
					dgActive.ClearSelection();
				} else {
					dgActive.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
					dgActive.SelectAll();
				}
				return;
			}
			if(kd == Keys.Return) { 
				DgActiveKeyEnter();
				return;
			}
			if(e.KeyCode == Keys.Tab) {
				Keys mod = Control.ModifierKeys;
				SelectNextControl(dgActive, mod != Keys.Shift, true, true, true);
			}
		}

		/// <summary>
		/// Both handlers are removed first, so repeated calls never subscribe twice; MouseLeave is
		/// attached later, by DgActive_MouseMove.
		/// </summary>
		void SetSortActiveAuto() {
			dgActive.MouseMove -= DgActive_MouseMove;
			dgActive.MouseLeave -= dgActive_MouseLeave;
			if(bSortActiveAuto) {
				dgActive.MouseMove += DgActive_MouseMove;
			}
		}
		/// <summary>ソートリスト上でマウスが動いた時に呼ばれる。リストの入るウインドウの内でもリスト外なら SortActive を再開する。</summary>
		/// <param name="msg"></param>
		/// <param name="msl"></param>
		void OnMouse(int msg, ref W32.MSLLHOOKSTRUCT msl) {
			// Only moves matter, and sorting stays paused while the context menu is open.
			if(msg != W32.WM_MOUSEMOVE) {
				return;
			}
			if(ctMenuVisible) {
				return;
			}
			int cursorX = msl.pt.X;
			int cursorY = msl.pt.Y;
			// A cursor outside the saved screen bounds of the list body resumes sorting at once;
			// inside them, the windows are walked to find one that covers the cursor.
			bool leave = !DgActiveBounds.Contains(cursorX, cursorY);
			if(!leave) {
				W32.RECT rect = new W32.RECT();
				//カーソル位置にあるウインドウを逆順に列挙
				W32.EnumWindows((hWnd, lParam) => {
					//自分を除外
					if(hWnd == hHandle) {
						// Reaching this form's own handle ends the walk, and leave keeps whatever
						// the last tested window set.
						return false; //自分の前は無いので列挙終了
					}
					//不可視ウインドウを除外
					if(!W32.IsWindowVisible(hWnd) || W32.IsIconic(hWnd)) {
						return true;
					}
					//自プロセス隠しウインドウも除外
					if(W32.GetWindowThreadProcessId(hWnd, out uint threadId) == uThreadId) {
						//ダミーウインドウの可能性がある
						if(W32.GetWindowLongPtr(hWnd, -21) == IntPtr.Zero) {
							return true;
						}
					}
					//矩形を得る
					if(!W32.GetWindowRect(hWnd, ref rect)) {
						return true;
					}
					//矩形内にカーソルがあったか
					leave = cursorX >= rect.Left && cursorX <= rect.Right && cursorY >= rect.Top && cursorY <= rect.Bottom;
					//クローク（つまり不可視）アプリを除外
					if(leave) {
						// A cloaked window passes IsWindowVisible but is not drawn, so a nonzero
						// cloak sets leave back to false. A failed query skips the window and
						// reports only in the development environment.
						int hr = W32.DwmGetWindowAttribute(hWnd, W32.DWMWA.CLOAKED, out int cloak, intSize);
						if(hr != 0) {
							if(CMy.DevEnv) {
								MsgBoxA.MBox("DwmGetWindowAttribute(0x" + hWnd.ToInt64().ToString("X") + ", CLOAKED) failed. hr " + hr);
							}
							return true;
						}
						leave = cloak == 0;
					}
					// Returning false stops the walk as soon as an uncloaked window covers the
					// cursor.
					return !leave;
				}, 0);
				if(!leave) {
					return;
				}
			}
			// The hook callback can arrive off the UI thread, so ResumeSortAuto is marshalled
			// through Invoke when needed.
			Action a = () => {
				ResumeSortAuto();
			};
			if(InvokeRequired) {
				Invoke(a);
			} else {
				a();
			}
		}
		/// <summary>
		/// The first move below the header pauses sorting: it swaps MouseMove for MouseLeave,
		/// records the list body in screen coordinates and installs the hook only if none exists,
		/// capturing the handle and UI thread id that OnMouse compares against.
		/// </summary>
		private void DgActive_MouseMove(object sender, MouseEventArgs e) {
			if(e.Y <= dgActive.ColumnHeadersHeight) {
				return; //ヘッダーは除外
			}
			dgActive.MouseMove -= DgActive_MouseMove;
			dgActive.MouseLeave += dgActive_MouseLeave;
			DgActiveBounds = dgActive.RectangleToScreen(new Rectangle(0, dgActive.ColumnHeadersHeight, dgActive.Width, dgActive.Height - dgActive.ColumnHeadersHeight));
			if(MouseHook.HookId == IntPtr.Zero) {
				hHandle = Handle;
				uThreadId = W32.GetWindowThreadProcessId(hHandle, IntPtr.Zero);
				MouseHook.SetHook(OnMouse, MouseHook.EEvent.Move);
			}
			bSortActive = false;
		}

		private void tpWait_SizeChanged(object sender, EventArgs e) {
			SetLaWaitMaxSize();
		}
		// One line high: Windows caps PreferredHeight at MaximumSize, Mono gives the line height of the text shown,
		// which differs between scripts there (a capped line that does not fit is not painted at all).
		void SetLaWaitMaxSize() {
			// The width runs up to cxExtend's left edge, and the height never drops below the
			// current Height.
			laWait.MaximumSize = new Size(cxExtend.Left - laWait.Left, Math.Max(laWait.Height, laWait.PreferredHeight));
		}
		/// <summary>
		/// The balloon is requested for 10000 ms.
		/// </summary>
		internal void ShowNotify(string title, string txt, ToolTipIcon icon) {
			niWellaRex.ShowBalloonTip(10000, title, txt, icon);
		}
		#endregion

		/// <summary>
		/// Right clicks do nothing and the middle button goes home (Shift for the extended view). A
		/// left click focuses the list; with no modifier it clears the selection, Shift selects the
		/// pid 0 row and Ctrl selects the first row. The finally block re-arms the home timer on
		/// every path.
		/// </summary>
		private void laWait_MouseUp(object sender, MouseEventArgs e) {
			try {
				MouseButtons button = e.Button;
				if(button == MouseButtons.Right) {
					return;
				}
				Keys modKeys = Control.ModifierKeys;
				if(button == MouseButtons.Middle) {
					DgActiveSwitchHome(modKeys == Keys.Shift, false);
					return;
				}
				if(button != MouseButtons.Left) {
					return;
				}
				if(!dgActive.Focused) {
					// The selection is counted before Focus, so that a list with no selection is
					// left with none after focusing.
					bool noSelection = dgActive.GetCellCount(DataGridViewElementStates.Selected) <= 0;
					dgActive.Focus();
					if(noSelection) {
						dgActive.ClearSelection();
					}
				}
				if(dgActive.Rows.GetRowCount(DataGridViewElementStates.Visible) <= 0) {
					return;
				}
				if(modKeys == Keys.None) {
					dgActive.ClearSelection();
					dgActive.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
					return;
				}
				if(modKeys == Keys.Shift) {
					DgActiveSelectPid(0, true);
					return;
				}
				if(modKeys == Keys.Control) {
					DgActiveSelectSingleRow(dgActive.Rows[0]);
				}
			} finally {
				RestartTmHomeIf();
			}
		}
		/// <summary>
		/// Selects the first row whose CPid holds exactly one pid equal to pid; rows with several
		/// pids never match. Returns whether a row was found.
		/// </summary>
		bool DgActiveSelectPid(int pid, bool clear) {
			if(clear) {
				dgActive.ClearSelection();
			}
			IList rows = dgActive.Rows;
			for(int ix = 0; ix < rows.Count; ix++) {
				DataGridViewRow r = (DataGridViewRow)rows[ix];
				int[] cPid = ((CPid)r.Cells[coPid.Index].Value).Pids;
				if(cPid != null && cPid.Length == 1 && cPid[0] == pid) {
					DgActiveSelectSingleRow(r);
					return true;
				}
			}
			return false;
		}
		/// <param name="forceExtend">Shift+Home(詳細)</param>
		/// <param name="forceCpu">Home(CPU時間)</param>
		void DgActiveSwitchHome(bool forceExtend, bool forceCpu) {
			// oneRow is true only when the list is already extended and sorted by a displayed CPU
			// column and is in its home state: exactly the pid 0 row selected when bHomeIdle is
			// set, or no selection otherwise.
			bool oneRow = bExtendActive && iSortActive == coCpu.Index && coCpu.Displayed;
			if(oneRow) {
				DataGridViewSelectedRowCollection rows = dgActive.SelectedRows;
				if(bHomeIdle) {
					oneRow = rows.Count == 1;
					if(oneRow) {
						CPid cPid = (CPid)rows[0].Cells[coPid.Index].Value;
						oneRow = cPid != null && cPid.Pids[0] == 0; //アイドルを復帰する
					}
				} else {
					oneRow = rows.Count == 0;
				}
			}
			// The | operator binds tighter than &&, so this is forceCpu || (!oneRow &&
			// (bExtendActive | forceExtend)); a repeated Home that finds the home state (oneRow
			// true) therefore switches to the date column.
			bool toCpu = forceCpu || !oneRow && bExtendActive | forceExtend;
			DataGridViewTextBoxColumn switchCol = toCpu ? coCpu : coDate;
			// Outside the extended view the CPU column is located with FindProcessActCol and focus
			// is taken back. Otherwise all processes are shown, the column's flag in baColActive
			// is cleared and marked changed, colour sorting is enabled, and the list is sorted and
			// scrolled to that column.
			if(toCpu && !bExtendActive) {
				FindProcessActCol(switchCol, false);
				if(Form.ActiveForm != this) {//　Home で他ウインドウに取られた入力フォーカスを取り返す
					Activate();
				}
			} else {
				int onCol = switchCol.Index;
				SetShowAllProcessIf();
				if(ufWellaRex.baColActive[ufWellaRex.iColActive][onCol]) {
					ufWellaRex.baColActive[ufWellaRex.iColActive][onCol] = false;
					bExtActColsChanged = true;
				}
				if(!bColorSort) {
					SetColorSort(true);
				}
				SetSortActive(onCol, false);
				iScrollCol = onCol;
				bUpdateListIf();
			}
			// After the switch, the idle row is selected for a CPU view when bHomeIdle is set;
			// otherwise nothing is selected. The list then scrolls to its top if any cell is
			// displayed.
			if(bHomeIdle && toCpu) {
				DgActiveSelectPid(0, true);
			} else {
				dgActive.ClearSelection();
			}
			if(dgActive.GetCellCount(DataGridViewElementStates.Displayed) != 0) {
				dgActive.FirstDisplayedScrollingRowIndex = 0;
			}
		}

		/// <summary>
		/// Moves the ignore combo from index 0 to 1 and checks cxAllProcess, each with the flag
		/// raised so their handlers stay quiet; SetValidIgnore runs at most once across both
		/// branches.
		/// </summary>
		void SetShowAllProcessIf() {
			if(cmIgnoreValid.SelectedIndex == 0) {
				bool bIgnoreInterrruptIn = bIgnoreInterrrupt;
				bIgnoreInterrrupt = true;
				cmIgnoreValid.SelectedIndex = 1;
				eIgnore = EIgnore.InvalidAllProc;
				bIgnoreInterrrupt = bIgnoreInterrruptIn;
				if(cxAllProcess.Checked) {
					SetValidIgnore();
				}
			}
			if(!cxAllProcess.Checked) {
				bool bIgnoreInterrruptIn = bIgnoreInterrrupt;
				bIgnoreInterrrupt = true;
				cxAllProcess.Checked = true;
				bIgnoreInterrrupt = bIgnoreInterrruptIn;
				SetValidIgnore();
			}
		}

		/// <summary>
		/// An open context menu keeps sorting paused, and resuming happens only when bSortActive_
		/// is false.
		/// </summary>
		private void dgActive_MouseLeave(object sender, EventArgs e) {
			if(ctMenu.Visible) {
				return;
			}
			if(!bSortActive_) {
				ResumeSortAuto();
			}
		}
		/// <summary>
		/// Undoes what DgActive_MouseMove set up, then requests a re-sort and a list update.
		/// </summary>
		void ResumeSortAuto() {
			MouseHook.Unhook();
			dgActive.MouseMove += DgActive_MouseMove;
			dgActive.MouseLeave -= dgActive_MouseLeave;
			bSortActive = true;
			bSortActiveReq = true;
			bUpdateListIf();
		}
		#region Form チャート
		/// <summary>
		/// The scale index is one less than ScaleIndex, with a floor of 0; fUt receives that
		/// scale's multiplier, and the last four characters of the scale text are the unit.
		/// </summary>
		internal static string GetUnit(StripChartEx cht, out float fUt) {
			int scaleInd = Math.Max(cht.ScaleIndex - 1, 0);
			string scaleTxt = StripChartEx.ScaleTxt[scaleInd];
			fUt = StripChartEx.ScaleUnit[scaleInd];
			return scaleTxt.Substring(scaleTxt.Length - 4);
		}
		/// <summary>
		/// Leave hides the tooltip only when no owner holds it and this chart's control showed it
		/// last. The CPU chart labels its two series U and K, the memory charts show percentages
		/// with GB totals, and the I/O charts scale every value by the unit multiplier.
		/// </summary>
		void ChartMouseMove(StripChart chrt, StripChart.EPos pos, int ix, StripChart.CData data, float y) {
			if(chrt.DataCount == 0) {
				return;
			}
			Control cntrl = chrt.cntrl;
			switch(pos) {
				case StripChart.EPos.None:
					return;
				case StripChart.EPos.Leave: //パネル外のツールチップを消す
					if(TipA.oOwner == null && TipA.oOwnerLast == cntrl) {
						TipA.Hide();
					}
					return;
			}
			float u;
			string fmt;
			string unit;
			// fmt and unit are assigned in the branches below, before any call; NaN prints as "-".
			string ValTxt(double val) {
				string txt = double.IsNaN(val) ? "-" : val.ToString(fmt);
				return txt + " " + unit;
			}
			float val1 = data.Value0, val2 = data.Value1;
			CSCDataTag tag = (CSCDataTag)data.Tag;
			string info = null;
			string ioInH = null;
			string ioOutO = null;
			if(chrt == chartCpu) {
				ioInH = "U";
				ioOutO = "K";
				unit = "%";
				fmt = "0.00";
			} else if(chrt == chartPhys || chrt == chartCommit) { //物理｜コミット
				bool bCommit = chrt == chartCommit;
				unit = "%";
				fmt = "0.00";
				// Applies only to series 0 at a value position with a real number; the title line
				// is added on pnRight or when the panel's own title label is hidden.
				if(ix == 0 && pos == StripChart.EPos.Value && !float.IsNaN(val1)) {
					if(chrt.cntrl == pnRight || !(bCommit ? oSysState.laCommitTitle : oSysState.laPhysTitle).Visible) {
						info = bCommit ? "コミット・チャージ\r\n" : "メモリー\r\n";
					}
					float fg = chrt == chartPhys ? fPhysMemory : fCommitCharge;
					// fg is the total in GB, so 25% of 16 GB prints 4.00 / 16.00 GB, and for
					// commit "残" 12.00 GB.
					info += string.Format("{0} ({1})\r\n{2:#0.00} / {3:#0.00} GB\r\n", ValTxt(val1), ValTxt(y), fg * val1 * 0.01, fg)
						+ (chrt == chartCommit ? string.Format("残 {0:#0.00} GB\r\n", fg - fg * val1 * 0.01) : null)
						+ TimeText(data) + (nShowTopProc <= 0 || tag.Info == null ? null : "\r\n" + tag.Info);
				}
			} else {
				if(chrt == chartIo) {
					ioInH = "入";
					ioOutO = "出";
				} else if(chrt == chartDisk) {
					ioInH = "読";
					ioOutO = "書";
				} else if(chrt == chartNet) {
					ioInH = "受";
					ioOutO = "送";
				} else {
					return;
				}
				//MB、Mbps
				unit = GetUnit((StripChartEx)chrt, out u);
				val1 *= u; val2 *= u; y *= u;
				fmt = csCoefFormat;
			}
			// NaN values show the tag info and the time. Two-series charts show the sum and then
			// each labelled part. Top-process info is appended when nShowTopProc is positive and
			// the tag carries info.
			if(info == null) {
				info = float.IsNaN(val1) ? tag.Info + "\r\n" + TimeText(data)
					: (chrt.DblData ? ValTxt(val1 + val2) + " (" + ValTxt(y) + ")\r\n" + ioInH + " " + ValTxt(val1) + "\r\n" + ioOutO + " " + ValTxt(val2) + "\r\n" + TimeText(data)
					: ValTxt(val1) + " (" + ValTxt(y) + ")\r\n" + TimeText(data))
					+ (nShowTopProc <= 0 || tag.Info == null ? null : "\r\n" + tag.Info);
			}
			ShowTipValue(cntrl, info);
		}
		/// <summary>
		/// The age is measured against dtUpdate: equal means the latest value, under 60 s counts
		/// seconds, under 3600 s counts minutes to one decimal, and otherwise hours; 90 s prints as
		/// 1.5 minutes.
		/// </summary>
		internal static string TimeText(StripChartDbl.CData data) {
			double sec;
			string diff;
			CSCDataTag tag = (CSCDataTag)data.Tag;
			if(tag.Date == dtUpdate) {
				diff = "最新値";
			} else if((sec = (dtUpdate - tag.Date).TotalSeconds) < 60) {
				diff = string.Format("{0:#,0} 秒前", sec);
			} else if(sec < 60 * 60) {
				diff = string.Format("{0:#,0.0} 分前", sec / 60);
			} else {
				diff = string.Format("{0:#,0.0} 時間前", sec / 60 / 60);
			}
			return string.Format("{0:M/d H:mm:ss} ({1})", tag.Date, diff);
		}
		/// <summary>
		/// Applies the same age rules for StripChart.CData.
		/// </summary>
		internal static string TimeText(StripChart.CData data) {
			double sec;
			string diff;
			DateTime date = ((CSCDataTag)data.Tag).Date;
			if(date == dtUpdate) {
				diff = "最新値";
			} else if((sec = (dtUpdate - date).TotalSeconds) < 60) {
				diff = string.Format("{0:#,0} 秒前", sec);
			} else if(sec < 60 * 60) {
				diff = string.Format("{0:#,0.0} 分前", sec / 60);
			} else {
				diff = string.Format("{0:#,0.0} 時間前", sec / 60 / 60);
			}
			return string.Format("{0:M/d H:mm:ss} ({1})", date, diff);
		}

		/// <summary>
		/// FollowX and ChartEdge anchor the tip at the control's lower-left corner in screen
		/// coordinates, with FollowX using the cursor's X; any other mode passes no position. A tip
		/// already showing for this control is updated and moved instead of shown again.
		/// </summary>
		internal static void ShowTipValue(Control cntrl, string txt) {
			Point? dgwMouseUp = null;
			if(eShowChartValue == EShowChartValue.FollowX || eShowChartValue == EShowChartValue.ChartEdge) {
				Point llPt = cntrl.PointToScreen(new Point(0, cntrl.Height));
				if(eShowChartValue == EShowChartValue.FollowX) {
					llPt.X = Cursor.Position.X;
				}
				dgwMouseUp = llPt;
			}
			if(TipA.Visible && TipA.oOwner == null && TipA.oOwnerLast == cntrl) { //出たまま移動
				TipA.UpdateView(null, txt);
				TipA.SetLocationAndMaxSize(cntrl, dgwMouseUp, TipA.bMouseLocShow ? TipA.MouseLocShow : TipA.MouseLoc);
			} else {
				TipA.Show(cntrl, null, txt, ToolTipIcon.None, dgwMouseUp);
			}
		}
		/// <summary>
		/// All handlers are removed first so that repeated calls never subscribe twice; panel
		/// handlers then go on the main panels when bSysState is false, or on oSysState's panels
		/// otherwise.
		/// </summary>
		void SetChartMouseMove() {
			StripChart.DlgOnMouseMove cm = eShowChartValue == EShowChartValue.None ? null : (StripChart.DlgOnMouseMove)ChartMouseMove;
			chartCpu.OnMouseMove = cm;
			foreach(StripChartEx scx in chartRights) {
				scx.OnMouseMove= cm;
			}
			pnCpu.MouseMove -= PnCpuMouseMove;
			pnCpu.MouseLeave -= PnRightMouseLeave;
			pnRight.MouseMove -= PnRightMouseMove;
			pnRight.MouseLeave -= PnRightMouseLeave;
			if(oSysState != null) {
				oSysState.pnCpu.MouseMove -= PnCpuMouseMove;
				oSysState.pnCpu.MouseLeave -= PnCpuMouseLeave;
				oSysState.pnPhys.MouseMove -= PnPhysMouseMove;
				oSysState.pnPhys.MouseLeave -= PnPhysMouseLeave;
				oSysState.pnCommit.MouseMove -= PnCommitMouseMove;
				oSysState.pnCommit.MouseLeave -= PnCommitMouseLeave;
				oSysState.pnIo.MouseMove -= PnIoMouseMove;
				oSysState.pnIo.MouseLeave -= PnIoMouseLeave;
				oSysState.pnDisk.MouseMove -= PnDiskMouseMove;
				oSysState.pnDisk.MouseLeave -= PnDiskMouseLeave;
				oSysState.pnNet.MouseMove -= PnNetMouseMove;
				oSysState.pnNet.MouseLeave -= PnNetMouseLeave;
			}
			if(eShowChartValue == EShowChartValue.None) {
				return;
			}
			if(!bSysState) {
				pnCpu.MouseMove += PnCpuMouseMove;
				pnCpu.MouseLeave += PnRightMouseLeave;
				pnRight.MouseMove += PnRightMouseMove;
				pnRight.MouseLeave += PnRightMouseLeave;
				return;
			}
			if(oSysState == null || eShowChartValue == EShowChartValue.None) {
				return;
			}
			oSysState.pnCpu.MouseMove += PnCpuMouseMove;
			oSysState.pnCpu.MouseLeave += PnCpuMouseLeave;
			oSysState.pnPhys.MouseMove += PnPhysMouseMove;
			oSysState.pnPhys.MouseLeave += PnPhysMouseLeave;
			oSysState.pnCommit.MouseMove += PnCommitMouseMove;
			oSysState.pnCommit.MouseLeave += PnCommitMouseLeave;
			oSysState.pnIo.MouseMove += PnIoMouseMove;
			oSysState.pnIo.MouseLeave += PnIoMouseLeave;
			oSysState.pnDisk.MouseMove += PnDiskMouseMove;
			oSysState.pnDisk.MouseLeave += PnDiskMouseLeave;
			oSysState.pnNet.MouseMove += PnNetMouseMove;
			oSysState.pnNet.MouseLeave += PnNetMouseLeave;
		}
		#endregion

		/// <summary>
		/// Fires once, because it stops itself before resetting the scroll column and forcing the
		/// CPU home view.
		/// </summary>
		private void tmHomeTick(object sender, EventArgs e) {
			tmHome.Stop();
			iScrollCol = 0;
			bUpdateListIf();
			DgActiveSwitchHome(false, true);
		}

		/// <summary> タイマーを再始動する
		/// タブ選択後タイマーを止めて、再開する
		/// </summary>
		void RestartTmHomeIf() {
			// The timer is re-armed with an nHome interval only when nHome is positive, the wait
			// tab is selected and bSortActive_ is set.
			tmHome.Stop();
			if(nHome > 0 && tabWellaRex.SelectedTab == tpWait && bSortActive_) {
				tmHome.Interval = nHome;
				tmHome.Start();
			}
		}

		/// <summary>
		/// Re-enters itself on the UI thread and always returns 0. A suspend calls Schedule(false),
		/// and an automatic resume restarts the timers; both of these first notify
		/// AboutC.SuspendResume. Type 7 and unknown types are ignored.
		/// </summary>
		int OnSuspendResume(IntPtr context, int type, IntPtr setting) {
			if(InvokeRequired) {
				Invoke(new W32.DeviceNotifyCallbackRoutine(OnSuspendResume), new object[] { context, type, setting });
				return 0;
			}
			bool? suspend = null;
			switch(type) {
				case W32.PBT_APMSUSPEND:
					suspend = true;
					break;
				case W32.PBT_APMRESUMEAUTOMATIC:
					suspend = false;
					break;
				case 7:
					//0x00000007 The system is resuming from sleep or hibernation
					break;
				default:
					string.Format("unknown {0} (0x{1:X})", type, type);
					break;
			}
			if(suspend == null) {
				return 0;
			}
			bool sleep = suspend.Value;
			Library.AboutC.SuspendResume(sleep);
			if(sleep) {
				Schedule(false);
				return 0;
			}
			if(bShowChart) {
				SetChartSep(EChartSep.All, "スタンバイ/休止および復帰");
			}
			string txt = "スタンバイあるいは休止から復帰しました。";
			WriteLabelStatus(txt);
			oLog.bLog(txt);
			tmUpdateView.Stop();
			// The spinner is in seconds, so 1.5 becomes 1500 ms.
			nUpdateInterval = ((int)(nudUpdateView.Value * 1000));
			tmUpdateView.Start();
			//Resume
			RestartTmHomeIf();	
			if(!bBattResume) {
				return 0;
			}
			//バッテリーが無いとき
			if(oSysPowerSts.BatteryChargeStatus == BatteryChargeStatus.NoSystemBattery) {
				return 0;
			}
			//バッテリー給電のときのみ続ける
			if(oSysPowerSts.PowerLineStatus != PowerLineStatus.Offline) {
				return 0;
			}
			oBattResume.laDate.Text = DateTime.Now.ToString(csDateFormat);
			oBattResume.laMessage.Text = "Windows を再開しました。\n現在バッテリーで運転中です。";
			oBattResume.laRemain.Text = sBatteryRemain(oSysPowerSts.BatteryLifePercent);
			if(!oBattResume.Visible) {
				oBattResume.Show(this);
			}
			return 0; //呼び鈴ではない
		}
		/// <summary>例）ufWellaRex.SetChartSep(ufWellaRex.EChartSep.All, "PC復帰を検知");</summary>
		internal static void SetChartSep(EChartSep eSep, string desc) {
			// chartSep is created on first use and its flags are ORed. A description is appended
			// only when it differs from the whole current text, so "A", "B", "B" gives
			// "A\r\nB\r\nB".
			if(chartSep == null) {
				chartSep = new CChartSep();
			}
			chartSep.Sep |= eSep;
			if(chartSep.Desc == null) {
				chartSep.Desc = desc;
			} else if(chartSep.Desc != desc) {
				chartSep.Desc += "\r\n" + desc;
			}
		}

	}
}
