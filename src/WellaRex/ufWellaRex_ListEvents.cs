/*
 * Event handlers and helpers for the main form's process list grid (dgActive), the watch windows,
 * sorting, the extended mode and the charts. Most handlers only set change flags such as
 * bShowEachChanged, bIgnoreChanged, bResetCache or bSortActiveReq and then call bUpdateListIf,
 * which leaves the list rebuild to the shared update path. The watch feature runs through
 * SetWatch, WatchUpdate and btWatchProcClick, which share eWatchState, the two ufWatch windows and
 * the process list stored under seWatchProc. The grid is painted by dgActive_CellPainting and
 * sized with StringWidth, so the width and padding numbers in the painting and sizing code must
 * agree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Library;
using Win32Api;

namespace WellaRex;

internal partial class ufWellaRex : Form
{
	/// <summary>
	/// Parses either "0x" followed by hex RGB, or a KnownColor name. The hex value is ORed with
	/// 0xFF000000 so the color is always opaque: "0x00FF00" gives ARGB 0xFF00FF00. An empty string
	/// returns true and leaves oColor unchanged, so the caller's default stands.
	/// </summary>
	internal static bool bCnvFromStrColor(string sColor, ref Color oColor)
	{
		if (sColor.Length == 0)
		{
			return true;
		}
		if (sColor.Length > 2 && sColor.Substring(0, 2).ToUpper() == "0X")
		{
			string text = sColor.Substring(2);
			int result;
			if (!int.TryParse(text, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out result))
			{
				return false;
			}
			oColor = Color.FromArgb(result | (int)(-16777216L));
			return true;
		}
		KnownColor knownColor = KnownColor.White;
		if (!bCnvFromStr(sColor, ref knownColor))
		{
			return false;
		}
		oColor = Color.FromKnownColor(knownColor);
		return true;
	}

	/// <summary>
	/// Inverse of bCnvFromStrColor: named colors give their name, others give six hex RGB digits
	/// with alpha dropped, e.g. ARGB (255,0x12,0x34,0x56) gives "0x123456".
	/// </summary>
	private static string sColorToStr(Color oColor)
	{
		string text = ((!oColor.IsNamedColor) ? $"0x{(oColor.ToArgb() & 0xFFFFFF):X6}" : oColor.Name);
		return text;
	}

	/// <summary>
	/// Double-clicking the about label toggles whether the build date is appended.
	/// </summary>
	private void laAbout_DoubleClick(object sender, EventArgs e)
	{
		bBuldDate = !bBuldDate;
		WriteAbout();
	}

	internal void WriteAbout()
	{
		string text = WellaRex.sProductName + " " + Application.ProductVersion;
		if (bBuldDate)
		{
			text += $", Build {CMy.BuildDate:yyyy/MM/dd HH:mm}";
		}
		laAbout.Text = text;
	}

	/// <summary>
	/// Disposes every item depth-first. Indices are walked from the end so the entries still to be
	/// visited keep their positions if disposing an item removes it from its collection.
	/// </summary>
	internal static void DisposeMenuItems(ContextMenuStrip oCMenu)
	{
		for (int i = oCMenu.Items.Count - 1; i >= 0; i--)
		{
			DisposeMenuItems(oCMenu.Items[i]);
		}
	}

	internal static void DisposeMenuItems(ToolStripItem oItem)
	{
		if (oItem is ToolStripMenuItem)
		{
			ToolStripItemCollection dropDownItems = ((ToolStripMenuItem)oItem).DropDownItems;
			for (int i = dropDownItems.Count - 1; i >= 0; i--)
			{
				DisposeMenuItems(dropDownItems[i]);
			}
		}
		oItem.Dispose();
	}

	/// <summary>
	/// bCtMenuCancelClose is one-shot: it is cleared on the first close attempt, so it keeps the
	/// menu open only after a single item click. ctMenuVisible is cleared only when the close
	/// actually proceeds.
	/// </summary>
	private void ctMenu_Closing(object sender, ToolStripDropDownClosingEventArgs e)
	{
		if (bCtMenuCancelClose)
		{
			bCtMenuCancelClose = false;
			if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
			{
				e.Cancel = true;
			}
		}
		if (!e.Cancel)
		{
			ctMenuVisible = false;
		}
	}

	private void cxShowEach_CheckedChanged(object sender, EventArgs e)
	{
		if (!bIgnoreInterrrupt)
		{
			bShowEachChanged = true;
			bUpdateListIf();
			RestartTmHomeIf();
		}
	}

	private void cxTimer_CheckedChanged(object sender, EventArgs e)
	{
		// Unchecking also stops a pending tmWaitExecute. Note that WatchUpdate sets
		// cxTimer.Checked, which re-enters this handler whenever the value changes.
		bEnableTimer = cxTimer.Checked;
		if (!bEnableTimer && tmWaitExecute.Enabled)
		{
			tmWaitExecute.Stop();
		}
		RestartTmHomeIf();
	}

	/// <summary>
	/// eWatch 0 is Stop. Confirmation dialogs run first and can abort the call. In extended mode a
	/// process watch shows a ufWatch window and returns early. Without extended mode, the process
	/// kinds only set eWatchState to ExitShutdown, and Stop resets it to None. bExtActIf lets the
	/// call turn on the extended columns and mode itself.
	/// </summary>
	internal void SetWatch(EWatch eWatch, bool bExtActIf)
	{
		bool bSystem = eWatch == EWatch.System;
		// For Stop and every process kind, bSystem is false, so the process watch window is the
		// one used.
		ufWatch oWatch = (bSystem ? oWatchSys : oWatchProc);
		if (eWatch != EWatch.Stop && bExtendActive)
		{
			if (bSchedule)
			{
				string text = "現在、予約が設定されています。監視表示中は、予約はブロックされることに注意ください。(監視表示中に予約時間になっても開始せず、監視表示が閉じた時に開始します)\r\n\r\n継続して監視を設定しますか？";
				if (MsgBoxA.MBox(this, text, MsgBoxA.MBBtns.OKCancel) != DialogResult.OK)
				{
					return;
				}
			}
		}
		else if (eWatch != EWatch.Stop && StandbyAoAcAcMsgResCancel(this))
		{
			return;
		}
		if (eWatch == EWatch.ProcessGroup && !bExtendActive)
		{
			MsgBoxA.MBox("プロセス・グループを指定するには「拡張」を有効にする必要があります。");
			return;
		}
		if (eWatch == EWatch.Process || eWatch == EWatch.ProcessAll || eWatch == EWatch.ProcessGroup)
		{
			// The selection is captured only when no watch is in progress; otherwise the earlier
			// list stays in force. Group, all-same-exe and plain selections map to EProcess.Group,
			// EProcess.ExeName and EProcess.Normal.
			if (eWatchState == EWatchState.None)
			{
				List<CProc> list = DgActiveSelected(bClear: false, eWatch switch
				{
					EWatch.ProcessGroup => EProcess.Group, 
					EWatch.ProcessAll => EProcess.ExeName, 
					_ => EProcess.Normal, 
				});
				if (bExtActIf)
				{
					if (!bExtActCols)
					{
						bExtActCols = true;
						bExtActColsChanged = true;
					}
					if (!bExtendActive)
					{
						ExtendActive(noSysPanel: true);
					}
				}
				// loWatchProc is replaced under seWatchProc, so readers holding the same semaphore
				// never see a half-swapped list.
				seWatchProc.Wait();
				loWatchProc = list;
				seWatchProc.Release();
			}
		}
		if (eWatch != EWatch.Stop)
		{
			if (bExtendActive)
			{
				// A watch window that is already visible is not shown again; the call falls
				// through to WatchUpdate.
				if (oWatch == null || !oWatch.Visible)
				{
					if (oWatch == null)
					{
						oWatch = new ufWatch(bSystem);
						if (bSystem)
						{
							oWatchSys = oWatch;
						}
						else
						{
							oWatchProc = oWatch;
						}
					}
					else
					{
						// A reused hidden window is not rebuilt; its user data tag is set again.
						WellaRex.SetUSERDATA(oWatch.Handle, bSystem ? EUserData.WatchSys : EUserData.WatchProc);
					}
					// Extended mode stays locked while a watch window is shown, since the window
					// relies on it.
					SetCxExtendEnabled(false, "監視表示中は拡張を解除できません。");
					oWatch.Show();
					WatchUpdate();
					if (bSystem)
					{
						bUpdateListIf();
					}
					return;
				}
			}
			else
			{
				eWatchState = EWatchState.ExitShutdown;
			}
		}
		else if (!bExtendActive)
		{
			eWatchState = EWatchState.None;
		}
		WatchUpdate();
	}

	/// <summary>
	/// Recomputes the watch button and timer checkbox from eWatchState and the visibility of the
	/// system watch window, then requests a list update. bWatchProcReset is set whenever the system
	/// watch window is not shown.
	/// </summary>
	internal void WatchUpdate()
	{
		ufWatch oWatch = ((oWatchSys != null && oWatchSys.Visible) ? oWatchSys : null);
		bool bSysWatchShown = oWatch != null;
		bool bExitShutdown = eWatchState >= EWatchState.ExitShutdown;
		// With the system watch window shown, the button is enabled only from
		// ExitShutdown on. Otherwise it needs a selection when idle, and it is disabled while
		// Setting.
		btWatchProc.Enabled = ((!bSysWatchShown) ? ((eWatchState != EWatchState.None) ? (eWatchState != EWatchState.Setting) : (dgActive.SelectedRows.Count > 0)) : bExitShutdown);
		// The timer checkbox mirrors ExitShutdown or later: for example, state None with no system
		// window unchecks it and enables the button only if rows are selected.
		cxTimer.Checked = bExitShutdown;
		SetBtWatchProc(bExitShutdown);
		if (!bSysWatchShown)
		{
			bWatchProcReset = true;
		}
		bUpdateListIf();
	}

	/// <summary>
	/// Clicking while in ExitShutdown, or while a watch window is visible and a watch is active,
	/// hides that window and returns to None. Otherwise, from None, only an exact Shift or Control
	/// modifier picks ProcessAll or ProcessGroup, and a plain click picks Process. From any other
	/// state the click sends Stop.
	/// </summary>
	private void btWatchProcClick(object sender, EventArgs e)
	{
		RestartTmHomeIf();
		ufWatch oWatch = ((oWatchSys != null && oWatchSys.Visible) ? oWatchSys : ((oWatchProc == null || !oWatchProc.Visible) ? null : oWatchProc));
		if (eWatchState == EWatchState.ExitShutdown || (eWatchState != EWatchState.None && oWatch != null))
		{
			if (oWatch != null)
			{
				oWatch.Hide();
			}
			eWatchState = EWatchState.None;
			WatchUpdate();
			return;
		}
		SetWatch((eWatchState == EWatchState.None) ? ((Control.ModifierKeys) switch
		{
			Keys.Shift => EWatch.ProcessAll, 
			Keys.Control => EWatch.ProcessGroup, 
			_ => EWatch.Process, 
		}) : 0, bExtActIf: false);
	}

	/// <summary>
	/// F1 opens help for the selected tab everywhere. All other keys act only while the form is
	/// visible, not minimized, and on tpWait.
	/// </summary>
	private void ufWellaRex_KeyDown(object sender, KeyEventArgs e)
	{
		Keys keyData = e.KeyData;
		if (keyData == Keys.F1)
		{
			WellaRex.ShowHelp(tabWellaRex.SelectedTab.Name);
			e.Handled = true;
		}
		else
		{
			if (WindowState == FormWindowState.Minimized || !base.Visible || tabWellaRex.SelectedTab != tpWait)
			{
				return;
			}
			// '/' toggles active sorting. Turning it on requests a re-sort; turning it off under
			// automatic sorting removes the mouse hook.
			if (keyData == Keys.OemQuestion)
			{
				bSortActive = !bSortActive_;
				if (bSortActive_)
				{
					bSortActiveReq = true;
					bUpdateListIf();
				}
				else if (bSortActiveAuto)
				{
					Library.MouseHook.Unhook();
				}
				e.Handled = true;
				return;
			}
			// Key-based row selection takes priority over the chart cursor keys.
			if (SelectDgvActiveRowByKey(e))
			{
				dgActive.Focus();
				e.Handled = true;
				return;
			}
			// Arrow keys nudge the mouse cursor by one pixel while chart values are shown and the
			// cursor is over a panel. The move is applied only if it stays inside that panel's
			// screen rectangle, but the key counts as handled either way.
			if (eShowChartValue == EShowChartValue.None || !pnCpu.Visible)
			{
				return;
			}
			Point pos = Cursor.Position;
			System.Windows.Forms.Panel obj = GetChildAtPoint(PointToClient(pos)) as System.Windows.Forms.Panel;
			if (obj == null)
			{
				return;
			}
			switch (keyData)
			{
			case Keys.Left:
				pos.X--;
				break;
			case Keys.Up:
				pos.Y--;
				break;
			case Keys.Right:
				pos.X++;
				break;
			case Keys.Down:
				pos.Y++;
				break;
			default:
				return;
			}
			if (obj.Parent.RectangleToScreen(obj.Bounds).Contains(pos))
			{
				Cursor.Position = pos;
			}
			e.Handled = true;
		}
	}

	private void laReset_Click(object sender, EventArgs e)
	{
		ResetCacheList();
	}

	/// <summary>
	/// Only sets flags; the next list update rebuilds the cache and reapplies the ignore and
	/// show-each settings.
	/// </summary>
	private void ResetCacheList()
	{
		bResetCache = true;
		bIgnoreChanged = true;
		bShowEachChanged = true;
	}

	/// <summary>
	/// Rebuilds loDrive, mapping each drive's DOS device target (from QueryDosDevice, such as
	/// "\Device\HarddiskVolume3") to its root such as "C:\". Drives whose query returns 0 are
	/// skipped.
	/// </summary>
	private static void GetDriveList()
	{
		loDrive.Clear();
		StringBuilder stringBuilder = new StringBuilder(1024);
		DriveInfo[] drives = DriveInfo.GetDrives();
		foreach (DriveInfo driveInfo in drives)
		{
			if (W32.QueryDosDevice(driveInfo.Name.TrimEnd('\\'), stringBuilder, 1024) > 0)
			{
				loDrive.Add(new CDrive
				{
					Device = stringBuilder.ToString(),
					Root = driveInfo.RootDirectory.Name
				});
			}
		}
	}

	/// <summary>
	/// Returns null for pid 0. For the System process at pid 4 or 8 it returns the kernel image.
	/// For other pids it converts the native path to a drive path, and it also returns null when
	/// the native path is empty or does not start with '\'.
	/// </summary>
	private static string GetProcessFileName(CProc oProc)
	{
		int pid = oProc.Pid;
		if (pid == 0)
		{
			return null;
		}
		if ((pid == 4 || pid == 8) && oProc.Name == "System")
		{
			return KernelFileName();
		}
		string text = null;
		string processFileName = ProcessInfo.GetProcessFileName(pid);
		if (!string.IsNullOrEmpty(processFileName) && processFileName[0] == '\\')
		{
			// Trace: for "\Device\HarddiskVolume3\Windows\x.exe", the first search finds index 7
			// and the second finds 23. dev is "\Device\HarddiskVolume3", and with root "C:\" the
			// result is "C:\Windows\x.exe".
			int iSep = processFileName.IndexOf('\\', 1);
			if (iSep > 0)
			{
				iSep = processFileName.IndexOf('\\', iSep + 1);
				string dev = processFileName.Substring(0, iSep);
				CDrive cDrive = loDrive.Find((CDrive d) => string.Compare(d.Device, dev, ignoreCase: true) == 0);
				// An unknown device rebuilds the drive list once, covering drives mounted after
				// the last scan. If it is still unknown, the native path is returned unchanged.
				if (cDrive == null)
				{
					GetDriveList();
					cDrive = loDrive.Find((CDrive d) => string.Compare(d.Device, dev, ignoreCase: true) == 0);
				}
				text = ((cDrive == null) ? processFileName : (cDrive.Root + processFileName.Substring(iSep + 1)));
			}
		}
		return text;
	}

	/// <summary>
	/// The result is cached in KernelFileName_. An empty string records that neither file exists,
	/// so the disk is not checked again and null is returned.
	/// </summary>
	private static string KernelFileName()
	{
		if (KernelFileName_ == null)
		{
			string systemDirectory = Environment.SystemDirectory;
			string text = Path.Combine(systemDirectory, "ntoskrnl.exe");
			if (!File.Exists(text))
			{
				text = Path.Combine(systemDirectory, "ntkrpamp.exe");
				if (!File.Exists(text))
				{
					text = "";
				}
			}
			KernelFileName_ = text;
		}
		if (KernelFileName_.Length == 0)
		{
			return null;
		}
		return KernelFileName_;
	}

	/// <summary>
	/// The counter increases even while interrupts are ignored. btCheck needs exactly one selected
	/// row and btIgnore at least one; the watch button follows the selection only when no watch is
	/// active.
	/// </summary>
	internal void dgActive_SelectionChanged(object sender, EventArgs e)
	{
		dgActiveSelectionChangedCount++;
		if (!bIgnoreInterrrupt)
		{
			int count = dgActive.SelectedRows.Count;
			bool bOne = count == 1;
			bool bAny = count > 0;
			btCheck.Enabled = bOne;
			btIgnore.Enabled = bAny;
			if (eWatchState == EWatchState.None)
			{
				btWatchProc.Enabled = bAny;
			}
			SetTooltipBtWatchProc();
		}
	}

	/// <summary>
	/// Right clicks are ignored. Clicking the current sort column flips its direction. A new column
	/// starts ascending if it is the row header (-1) or one of the listed text and ID columns, and
	/// descending otherwise.
	/// </summary>
	private void dgActive_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
	{
		if (e.Button != MouseButtons.Right)
		{
			RestartTmHomeIf();
			if (!bSortActive_)
			{
				bSortActive = true;
			}
			int iSortPrev = iSortActive;
			int columnIndex = e.ColumnIndex;
			bool iAsc = ((columnIndex == iSortPrev) ? (!bAscendingActive) : ((columnIndex == -1 || columnIndex == coDescription.Index || columnIndex == coCompany.Index || columnIndex == coFile.Index || columnIndex == coCertify.Index || columnIndex == coPid.Index || columnIndex == coCmdLine.Index || columnIndex == coPpid.Index || columnIndex == coSession.Index) ? true : false));
			SetSortActive(columnIndex, iAsc);
			bSortActiveReq = true;
			bUpdateListIf();
		}
	}

	/// <summary>
	/// The old header marker is cleared only when the column changes. Without show-each, moving
	/// onto or off the Pid or Date column also sets bMultiChanged, because the list needs
	/// regrouping.
	/// </summary>
	private void SetSortActive(int iSort, bool bAsc)
	{
		int prev = iSortActive;
		iSortActive = iSort;
		bAscendingActive = bAsc;
		if (iSort != prev)
		{
			SetDgActiveHeaderSortClear(prev);
		}
		SetDgActiveHeaderSort();
		if (!cxShowEach.Checked && ((prev == coPid.Index || prev == coDate.Index) || iSortActive == coPid.Index || iSortActive == coDate.Index))
		{
			bMultiChanged = true;
		}
		bSortActiveReq = true;
	}

	/// <summary>
	/// cancel starts as true, so the default grid handling runs only for a plain or non-Alt click
	/// on a data cell. The top-left corner sorts by the row header column (-1).
	/// </summary>
	private void dgActiveCellMouseDown(DataGridViewCellMouseEventArgs e, out bool cancel)
	{
		cancel = true;
		if (e.RowIndex == -1 && e.ColumnIndex == -1)
		{
			dgActive.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			dgActive_ColumnHeaderMouseClick(dgActive, e);
		}
		else if (e.ColumnIndex == -1)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			Keys modifierKeys = Control.ModifierKeys;
			// Shift-click with no existing selection falls through here and selects the single
			// row.
			if (modifierKeys != Keys.Shift || dgActive.SelectedRows.Count <= 0)
			{
				if (modifierKeys == Keys.Control)
				{
					dgActive.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
					DataGridViewRowCollection rows = dgActive.Rows;
					rows[e.RowIndex].Selected = !dgActive.Rows[e.RowIndex].Selected;
				}
				else
				{
					DgActiveSelectSingleRow(dgActive.Rows[e.RowIndex]);
				}
				return;
			}
			// Range selection runs from the first entry in SelectedRows to the clicked row,
			// inclusive in either direction: 2 and 5 select rows 2, 3, 4 and 5.
			dgActive.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			int index = dgActive.SelectedRows[0].Index;
			dgActive.ClearSelection();
			int iRow = Math.Min(e.RowIndex, index);
			int iLast = Math.Max(e.RowIndex, index);
			DataGridViewRowCollection rows2 = dgActive.Rows;
			while (iRow <= iLast)
			{
				rows2[iRow].Selected = true;
				iRow++;
			}
		}
		else
		{
			// Alt-click switches the grid to cell selection and toggles just that cell.
			if (Control.ModifierKeys == Keys.Alt)
			{
				dgActive.SelectionMode = DataGridViewSelectionMode.CellSelect;
				dgActive[e.ColumnIndex, e.RowIndex].Selected = !dgActive[e.ColumnIndex, e.RowIndex].Selected;
				return;
			}
			dgActive.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			cancel = false;
		}
	}

	/// <summary>
	/// The sort marker is either a back color or a suffix appended to the base header text kept in
	/// Tag. SetDgActiveHeaderSortClear undoes whichever of the two bColorSort selects.
	/// </summary>
	private void SetDgActiveHeaderSort()
	{
		if (bColorSort)
		{
			Color backColor = (bAscendingActive ? oColorAscending : oColorDescending);
			if (iSortActive == -1)
			{
				dgActive.TopLeftHeaderCell.Style.BackColor = backColor;
			}
			else
			{
				dgActive.Columns[iSortActive].HeaderCell.Style.BackColor = backColor;
			}
			return;
		}
		string text = (bAscendingActive ? csAscending : csDescending);
		if (iSortActive == -1)
		{
			DataGridViewHeaderCell topLeftHeaderCell = dgActive.TopLeftHeaderCell;
			topLeftHeaderCell.Value = (string)topLeftHeaderCell.Tag + text;
		}
		else
		{
			DataGridViewColumn dataGridViewColumn = dgActive.Columns[iSortActive];
			dataGridViewColumn.HeaderText = (string)dataGridViewColumn.Tag + text;
		}
	}

	private void SetDgActiveHeaderSortClear(int prev)
	{
		if (bColorSort)
		{
			if (prev == -1)
			{
				dgActive.TopLeftHeaderCell.Style.BackColor = dgActive.BackgroundColor;
			}
			else
			{
				dgActive.Columns[prev].HeaderCell.Style.BackColor = dgActive.BackgroundColor;
			}
			return;
		}
		if (prev == -1)
		{
			DataGridViewHeaderCell topLeftHeaderCell = dgActive.TopLeftHeaderCell;
			topLeftHeaderCell.Value = topLeftHeaderCell.Tag;
			return;
		}
		DataGridViewColumn dataGridViewColumn = dgActive.Columns[prev];
		dataGridViewColumn.HeaderText = (string)dataGridViewColumn.Tag;
	}

	private void dgActive_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
	{
		// Double-clicks on headers are ignored, but the home timer restarts in every case.
		if (e.RowIndex != -1 && dgActive.SelectedRows.Count > 0)
		{
			DoDgActiveCommand();
		}
		RestartTmHomeIf();
	}

	/// <summary>
	/// Runs the action at iDblClickActive in lsDblClickActive. An out-of-range index does nothing,
	/// apart from a message in the development environment.
	/// </summary>
	private void DoDgActiveCommand()
	{
		if (iDblClickActive < 0 || iDblClickActive >= lsDblClickActive.Count)
		{
			if (CMy.DevEnv)
			{
				MsgBoxA.MBox($"指定された動作は、定義されていません。nDblClickAction: {iDblClickActive}");
			}
			return;
		}
		string text = lsDblClickActive[iDblClickActive];
		switch (text)
		{
		case csMenuIgnore:
			IgnoreItem();
			break;
		case csMenuProcExpl:
		case csMenuProcHack:
			if (dgActive.SelectedRows.Count != 1)
			{
				break;
			}
			// Both process tools need exactly one row that holds a single pid. Process Explorer
			// accepts pid 0, but Process Hacker needs a pid of 1 or more.
			int[] pids = ((CPid)dgActive.SelectedRows[0].Cells[coPid.Index].Value).Pids;
			if (pids.Length != 1)
			{
				break;
			}
			int dwProcessId = pids[0];
			string msg;
			if (text == csMenuProcExpl)
			{
				if (dwProcessId < 0)
				{
					break;
				}
				OpenProcProcessExplorer(dwProcessId, out msg);
			}
			else
			{
				if (dwProcessId <= 0)
				{
					break;
				}
				OpenProcProcessHacker(dwProcessId, out msg);
			}
			if (!string.IsNullOrEmpty(msg))
			{
				MsgBoxA.MBox(this, "「" + text + "」" + msg);
			}
			break;
		case csMenuCopy:
			CopyToClipboard(bGetDlgList: true);
			break;
		case csMenuFolder:
			OpenFolderItem();
			break;
		case csMenuProperty:
			OpenPropertyItem();
			break;
		case csMenuMonitor:
			MonitorValue(bSys: false);
			break;
		case csMenuWinList:
			OpenWinListItem(bSameIfDlg: false);
			break;
		case csMenuKill:
			KillProcessItem();
			break;
		default:
		{
			// Any other action names a window view. The previously clicked process is disposed
			// before it is replaced, and oThisClicked, oProcClicked and hWndClicked are set before
			// ViewDoubleClicked reads them.
			IntPtr intPtr = hWndSelected(text, out var row, out var oClickedProc);
			if (intPtr == IntPtr.Zero)
			{
				break;
			}
			oThisClicked = this;
			if (oProcClicked != null)
			{
				oProcClicked.Dispose();
			}
			oProcClicked = oClickedProc;
			hWndClicked = intPtr;
			ViewDoubleClicked(text);
			break;
		}
		}
	}

	/// <summary>
	/// Paints data cells and the row headers of selected or watched rows itself; other headers use
	/// default painting without foreground, and the text is drawn here. The selected brush wins
	/// over the watch brush, which wins over the normal one.
	/// </summary>
	private void dgActive_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
	{
		int rowIndex = e.RowIndex;
		if ((e.PaintParts & (DataGridViewPaintParts.ContentBackground | DataGridViewPaintParts.ContentForeground)) == 0)
		{
			return;
		}
		int columnIndex = e.ColumnIndex;
		Graphics graphics = e.Graphics;
		bool bSelected = (e.State & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected;
		bool bWatchColor = rowIndex != -1 && dgActive.Rows[rowIndex].InheritedStyle.BackColor == oWatchProcColor;
		string text;
		Brush brush;
		if ((columnIndex == -1 && !bSelected && !bWatchColor) || rowIndex == -1)
		{
			e.Paint(e.ClipBounds, e.PaintParts & ~DataGridViewPaintParts.ContentForeground);
		}
		else
		{
			brush = (bSelected ? brBackSelected : (bWatchColor ? brBackLimit : brBack));
			// The fill leaves the last pixel column and row free for the right and bottom grid
			// lines drawn next. If DrawLines throws, the method returns without setting Handled,
			// so the grid paints the cell itself.
			graphics.FillRectangle(brush, e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Width - 1, e.CellBounds.Height - 1);
			Point[] points = new Point[3]
			{
				new Point(e.CellBounds.Left, e.CellBounds.Bottom - 1),
				new Point(e.CellBounds.Right - 1, e.CellBounds.Bottom - 1),
				new Point(e.CellBounds.Right - 1, e.CellBounds.Top)
			};
			try
			{
				graphics.DrawLines(pnGrid, points);
			}
			catch
			{
				return;
			}
		}
		DataGridViewContentAlignment alignment = e.CellStyle.Alignment;
		bool bLeft = alignment == DataGridViewContentAlignment.MiddleLeft || alignment == DataGridViewContentAlignment.NotSet;
		int iTextWidth = 0;
		StringFormat stringFormat;
		Rectangle layoutRectangle;
		if (columnIndex == -1 && rowIndex != -1)
		{
			CName cName = (CName)e.Value;
			// Mono may paint a row while it is being added, before its name is set.
			if (cName == null) return;
			// The icon sits 3 px from the left edge and is centered vertically. The text starts 3
			// px after the icon, and its width is the cell width less the paddings, plus 5.
			int iX = e.CellBounds.Left + 3;
			int iY = e.CellBounds.Top + (e.CellBounds.Height - ciIconSize) / 2;
			if (cName.Image != null)
			{
				graphics.DrawImage(cName.Image, iX, iY);
			}
			text = cName.ToString();
			iX += ciIconSize + 3;
			layoutRectangle = new Rectangle(iX, e.CellBounds.Top, e.CellBounds.Width - 3 - ciIconSize - 3 - 3 - 1 + 5, e.CellBounds.Height);
			brush = (bSelected ? brForeSelected : brFore);
			stringFormat = strFmt;
		}
		else
		{
			text = ((rowIndex < 0) ? ((columnIndex >= 0) ? dgActive.Columns[columnIndex].HeaderText : ((string)dgActive.TopLeftHeaderCell.Value)) : ((string)dgActive[columnIndex, rowIndex].FormattedValue));
			brush = (bSelected ? brForeSelected : brFore);
			stringFormat = ((rowIndex != -1) ? strFmt : strFmtHdr);
			// Right-aligned text gets a rectangle shifted 5 px left, and left-aligned text starts
			// 3 px in. Both rectangles are 5 px wider than the padded cell so text is not cut
			// early.
			layoutRectangle = ((!bLeft) ? new Rectangle(e.CellBounds.Left + 3 - 5, e.CellBounds.Top, e.CellBounds.Width - 3 - 3 - 1 + 5, e.CellBounds.Height) : new Rectangle(e.CellBounds.Left + 3, e.CellBounds.Top, e.CellBounds.Width - 3 - 3 - 1 + 5, e.CellBounds.Height));
		}
		try
		{
			// strFmt and strFmtHdr are shared, so the alignment is set afresh for every cell.
			stringFormat.Alignment = (bLeft ? StringAlignment.Near : StringAlignment.Far);
		}
		catch
		{
		}
		// Clipping to the cell keeps the widened layout rectangle from drawing into neighbors. The
		// original clip is restored afterwards.
		graphics.SetClip(e.CellBounds, CombineMode.Intersect);
		graphics.DrawString(text, e.CellStyle.Font, brush, layoutRectangle, stringFormat);
		// With cxStrFrame checked, a rectangle of the StringWidth result is drawn around the text,
		// on the side it is aligned to.
		if (cxStrFrame.Checked && !string.IsNullOrEmpty(text))
		{
			iTextWidth = StringWidth(text, e.CellStyle.Font);
			graphics.DrawRectangle(Pens.Black, bLeft ? layoutRectangle.Left : (layoutRectangle.Right - iTextWidth), layoutRectangle.Top, iTextWidth, layoutRectangle.Height);
		}
		graphics.SetClip(e.ClipBounds, CombineMode.Replace);
		e.Handled = true;
	}

	/// <summary>
	/// SelectedRows is not in display order, so rows are sorted by their Index using
	/// Array.Sort(keys, items). Returns null when nothing is selected.
	/// </summary>
	private DataGridViewRow[] DgvSortedSelectedRows(DataGridView dgv)
	{
		DataGridViewSelectedRowCollection selectedRows = dgv.SelectedRows;
		if (selectedRows.Count <= 0)
		{
			return null;
		}
		DataGridViewRow[] aRows = new DataGridViewRow[selectedRows.Count];
		int[] aIndex = new int[selectedRows.Count];
		for (int i = 0; i < selectedRows.Count; i++)
		{
			DataGridViewRow dataGridViewRow = selectedRows[i];
			aRows[i] = dataGridViewRow;
			aIndex[i] = dataGridViewRow.Index;
		}
		Array.Sort(aIndex, aRows);
		return aRows;
	}

	private void dgActive_DataError(object sender, DataGridViewDataErrorEventArgs e)
	{
		MsgBoxA.MBox($"dgActive_DataError(): col {e.ColumnIndex}, row {e.RowIndex}\r\n{e.Exception.Message}");
	}

	private void dgActive_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
	{
		int rowIndex = e.RowIndex;
		int columnIndex = e.ColumnIndex;
		if (rowIndex >= 0 && columnIndex >= 0)
		{
			object value = dgActive[columnIndex, rowIndex].Value;
			if (value != null)
			{
				// A single negative pid is shown blank. CPU times are shown as strings from
				// TimeSpanString, and a parent pid of 0 is shown blank.
				if (columnIndex == coPid.Index)
				{
					int[] pids = ((CPid)value).Pids;
					if (pids.Length == 1 && pids[0] < 0)
					{
						e.Value = null;
						e.FormattingApplied = true;
					}
				}
				else if (columnIndex == coCpuUser.Index || columnIndex == coCpuKernel.Index || columnIndex == coCpuTime.Index)
				{
					TimeSpan timeSpan = (TimeSpan)value;
					e.Value = Library.Util.TimeSpanString(timeSpan);
					e.FormattingApplied = true;
				}
				else if (columnIndex == coPpid.Index && (int)value == 0)
				{
					e.Value = null;
					e.FormattingApplied = true;
				}
			}
		}
	}

	/// <summary>
	/// Valid is always in effect. InvalidAllProc is in effect only while cxAllProcess is unchecked,
	/// and every other mode is not in effect.
	/// </summary>
	private bool bValidIgnore()
	{
		if (eIgnore != EIgnore.Valid)
		{
			if (eIgnore == EIgnore.InvalidAllProc)
			{
				return !cxAllProcess.Checked;
			}
			return false;
		}
		return true;
	}

	private void cmIgnoreValid_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (!bIgnoreInterrrupt)
		{
			int selectedIndex = cmIgnoreValid.SelectedIndex;
			if (selectedIndex >= 0)
			{
				// The combo index is cast straight to EIgnore. bIgnoreChanged is set only when the
				// effective validity flips, so switching between two invalid modes does not
				// refilter.
				bool bValidBefore = bValidIgnore();
				eIgnore = (EIgnore)selectedIndex;
				SetValidIgnore();
				if (bValidIgnore() != bValidBefore)
				{
					bIgnoreChanged = true;
				}
				bUpdateListIf();
			}
		}
	}

	private void SetValidIgnore()
	{
		// The tab caption marks the two invalid modes with different symbols.
		tpIgnore.Text = (bValidIgnore() ? "　無視" : ((eIgnore == EIgnore.InvalidAllProc) ? "無視■" : "無視●"));
	}

	/// <summary>
	/// Maps n cyclically onto 36 characters. By default digits come first, so 10 gives 'A' and 36
	/// gives '1'; with bAlpha letters come first, so 10 gives 'K'.
	/// </summary>
	internal static char cSck(int n, bool bAlpha = false)
	{
		string text = (bAlpha ? "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890" : "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");
		return text[n % text.Length];
	}

	internal static string sSck(int n, bool bAlpha = false)
	{
		return cSck(n, bAlpha).ToString();
	}

	/// <summary>
	/// An empty string measures as 6 px. Other widths get 3 px added per full 300 px, so 650 gives
	/// 656, matching the widened rectangles in the painting code.
	/// </summary>
	private static int StringWidth(string str, Font font)
	{
		if (string.IsNullOrEmpty(str))
		{
			return 6;
		}
		int width = TextRenderer.MeasureText(str, font, sizeMax, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.TextBoxControl | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding).Width;
		return width + width / 300 * 3;
	}

	/// <summary>
	/// The width is the widest name plus the icon and 3 px. disp limits the scan to displayed rows,
	/// withHdr includes the top-left header, and ifWide only ever widens.
	/// </summary>
	private void DgActSetRowHdrWidth(bool disp, bool withHdr, bool ifWide)
	{
		int nMax = 0;
		foreach (DataGridViewRow row in dgActive.Rows)
		{
			if (!disp || row.Displayed)
			{
				DataGridViewHeaderCell headerCell = row.HeaderCell;
				int nRow = StringWidth(((CName)headerCell.Value).Name, headerCell.InheritedStyle.Font) + ciIconSize + 3;
				if (nRow > nMax)
				{
					nMax = nRow;
				}
			}
		}
		if (withHdr)
		{
			DataGridViewHeaderCell topLeftHeaderCell = dgActive.TopLeftHeaderCell;
			int nHdr = StringWidth((string)topLeftHeaderCell.Value, topLeftHeaderCell.InheritedStyle.Font);	// a string; Mono's FormattedValue throws here
			if (nHdr > nMax)
			{
				nMax = nHdr;
			}
		}
		if (!ifWide || nMax > dgActive.RowHeadersWidth)
		{
			dgActive.RowHeadersWidth = nMax;
		}
	}

	/// <summary>
	/// Cells are measured in the header font and 1 px is added. disp, withHdr and ifWide work as in
	/// DgActSetRowHdrWidth.
	/// </summary>
	private void DgActSetColumnWidth(DataGridViewColumn col, bool disp, bool withHdr, bool ifWide)
	{
		DataGridView dataGridView = col.DataGridView;
		int index = col.Index;
		int nMax = 0;
		Font font = col.HeaderCell.InheritedStyle.Font;
		for (int i = 0; i < dataGridView.RowCount; i++)
		{
			DataGridViewCell dataGridViewCell = dataGridView[index, i];
			if (!disp || dataGridViewCell.Visible)
			{
				string str = (string)dataGridViewCell.FormattedValue;
				int nCell = StringWidth(str, font);
				if (nCell > nMax)
				{
					nMax = nCell;
				}
			}
		}
		if (withHdr)
		{
			string headerText = col.HeaderText;
			int nHdr = StringWidth(headerText, font);
			if (nHdr > nMax)
			{
				nMax = nHdr;
			}
		}
		nMax++;
		if (!ifWide || nMax > col.Width)
		{
			col.Width = nMax;
		}
	}

	private void cxExtend_CheckedChanged(object sender, EventArgs e)
	{
		if (!bIgnoreInterrrupt)
		{
			bExtendActive = cxExtend.Checked;
			// The status label and checkbox are refreshed at once so the message appears before
			// the blocking update.
			if (bExtendActive)
			{
				WriteLabelStatus("拡張を準備しています。");
				laStatus.Refresh();
				cxExtend.Refresh();
			}
			if (bShowChart)
			{
				ShowHideChart(bExtendActive, clear: true);
			}
			if (bExtendActive)
			{
				// Restarting tmUpdateView restarts its interval, and the list is then rebuilt
				// immediately with a reset cache.
				tmUpdateView.Stop();
				tmUpdateView.Start();
				bResetCache = true;
				bUpdateList(bByTimer: true);
			}
			else
			{
				// When leaving extended mode, show-each is marked changed only if unchecked, and
				// text display is turned off.
				if (!cxShowEach.Checked)
				{
					bShowEachChanged = true;
				}
				bUpdateListIf();
			}
			if (!bExtendActive && bShowText)
			{
				OffShowText();
			}
			RestartTmHomeIf();
		}
	}

	private void cxStrFrame_CheckedChanged(object sender, EventArgs e)
	{
		dgActive.Refresh();
		RestartTmHomeIf();
	}

	/// <summary>
	/// clear wipes chart data, colors and scale; otherwise the charts are just redrawn. The
	/// system-state view has several right charts and hides the text display. The panels are
	/// visible only when the charts are shown outside that view, and tooltips follow the same rule.
	/// </summary>
	private void ShowHideChart(bool show, bool clear)
	{
		if (show)
		{
			SetChartAndPanel();
			if (clear)
			{
				chartCpu.Clear(data: true, backColor: true, scaleIf: true, imed: true);
				if (bSysState)
				{
					foreach (StripChartEx chart in chartRights)
					{
						chart.Clear(data: true, backColor: true, scaleIf: true, imed: true);
					}
				}
				else
				{
					chartRight.Clear(data: true, backColor: true, scaleIf: true, imed: true);
				}
			}
			else
			{
				chartCpu.RedrawChart();
				if (bSysState)
				{
					foreach (StripChartEx chart in chartRights)
					{
						chart.RedrawChart();
					}
				}
				else
				{
					chartRight.RedrawChart();
				}
			}
			if (bSysState)
			{
				OffShowText();
			}
		}
		else if (bSysState)
		{
			oSysState.Hide();
		}
		SetChartEnabled(show);
		if (show)
		{
			SetChartTooltip();
		}
		else if (!bSysState)
		{
			TipA.bUnsetTooltip(pnCpu);
			TipA.bUnsetTooltip(pnRight);
		}
		bool visible = show && !bSysState;
		pnCpu.Visible = visible;
		pnRight.Visible = visible;
		if (WindowState != FormWindowState.Minimized)
		{
			SetCxTimerLocation();
		}
	}
}
