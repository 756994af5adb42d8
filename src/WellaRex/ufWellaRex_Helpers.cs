/*
 * Serves as the helper half of the main form. It splits a typed command into an executable and its
 * arguments, fills "$" placeholders in the arguments from the current form state, and starts the
 * program, optionally without a console window. It picks watch-chart colors, either from stored
 * settings or from the matching main chart. It collects selected process rows, optionally widened
 * to same-name or same-path processes or to a related process tree, and opens a monitor window for
 * them or reuses one. It reads system counters as raw values or as differences between the
 * previous and current samples. Smaller helpers clamp window positions, enable a token privilege,
 * convert string width and launch Process Hacker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Etlx;
using Library;
using Win32Api;

namespace WellaRex {
internal partial class ufWellaRex: Form {
	// 入力コマンド文字列解釈（case sensitive）: （"$" 始まりを解釈）
	internal bool ParseCmdWellaRex(string sCmd, out string sFile, out string sArgs, out bool bNoConsole, bool bImed) {
		// Both outputs are cleared first, so every early return leaves them null and false.
		sFile = sArgs = null;
		bNoConsole = false;
		if (sCmd == null) return false;
		string sCmdx = sCmd.Trim();
		// A leading ":" means no console; the colon and the whitespace after it are removed before
		// splitting, so ": cmd /c dir" gives bNoConsole true and the command "cmd /c dir".
		if (bNoConsole = sCmdx.StartsWith(":")) sCmdx = sCmdx.Substring(":".Length).TrimStart();
		bool br = ParseCommand(sCmdx, out sFile, out sArgs);

		// Placeholders are substituted only in the argument part, and only when splitting
		// succeeded and arguments exist; the file path is never rewritten.
		if (br && sArgs != null) {
			// The principal policy is set before Thread.CurrentPrincipal is cast to
			// WindowsPrincipal on the next line, which the ADMIN value depends on.
			AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
			var oPrinc = ((System.Security.Principal.WindowsPrincipal)Thread.CurrentPrincipal);
			// Names and values pair by position, so both arrays must keep the same length and
			// order; e.g. SDARG becomes the two force flags each followed by a comma, and DATE
			// uses csDateFormat with spaces turned into commas.
			sArgs = sInterpret(sArgs, new[] { //-------- '$', '@', '!', '%', '#' は使わない!
				"MODE", "SDARG", "IMED", "USER", "ADMIN",        "DATE",  "SCHED",                            "ABOUT"
			}, new[] {
				(sMode[iMode]), sBool(cxForce.Checked) + ","+sBool(cxForceHung.Checked) + ",", sBool(bImed), Environment.UserDomainName + "\\" + Environment.UserName, sBool(oPrinc.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator)), DateTime.Now.ToString(csDateFormat.Replace(' ', ',')), sBool(bSchedule) + "," + sBool(cxSchedCond.Checked), Application.ProductName + "," + Application.ProductVersion
			}, 1, "$");
		}
		// The result reflects only whether the split succeeded, not the substitution.
		return br;
	}
	// 入力コマンド文字列解釈（case sensitive）: 文字列の先頭部を exe ファイルパス名と実引数とに分割
	bool ParseCommand(string sCmd, out string sFile, out string sArgs) {
		sFile = sArgs = null; bool br = false;
		// The do/while(false) lets each break act as an early exit that leaves br false.
		do {
			if (sCmd == null) break;
			string sCmdx = sCmd.Trim();
			if (sCmdx == "") break;
			// Example: "\"C:\a b\x.exe\" -v" gives sFile "C:\a b\x.exe" and sArgs "-v"; an opening
			// quote with no closing quote fails.
			if (sCmdx[0] == '"') {		// ダブルコーテイションで囲まれたファイルパスを取得する
				int i = sCmdx.IndexOf('"', 1);
				if (i == -1) break;
				// An empty pair of quotes yields an empty sFile but still counts as success.
				sFile = sCmdx.Substring(1, i-1);
				sCmdx = sCmdx.Substring(i + 1).TrimStart();
				if (sCmdx != "") sArgs = sCmdx;
			} else {
				// Unquoted input splits at the first space: "notepad a.txt" gives "notepad" and
				// "a.txt"; with no space the whole text is the file and sArgs stays null.
				int ix = sCmdx.IndexOf(' ');
				if (ix != -1) {
					sFile = sCmdx.Substring(0, ix);
					sCmdx = sCmdx.Substring(ix + 1).Trim();
					if (sCmdx != "") sArgs = sCmdx;
				} else sFile = sCmdx;
			}
			br = true;
		} while(false);

		return br;
	}

	internal Process RunCommand(string sFile, string sArgs, bool bNoConsole) {
		ProcessStartInfo oInfo = new ProcessStartInfo(sFile, sArgs);
		// CreateNoWindow only takes effect when UseShellExecute is false, so both are set
		// together.
		if (bNoConsole) {
			// コンソールを表示させない方法
			oInfo.CreateNoWindow = true;
			oInfo.UseShellExecute = false;
		}

		Process oProc = null;
		try {	// To avoid: [Argument Exception] Cannot start process because a file name has not been provided. -[Desktop Background Task Bar Icon Click]
			// Any start failure is swallowed and the method returns null, so callers must check
			// the result before using it.
			oProc = Process.Start(oInfo);
		} catch {
		}
		return oProc;
	}

	internal void SetCxExtendEnabled(bool bEn, string sTt) { cxExtend.Enabled = bEn; ttGeneral.SetToolTip(cxExtend, sTt); }

	void SetCheckImageMargin(ToolStripDropDownMenu oMenu, bool bCheck, bool bImage) {
		oMenu.ShowCheckMargin = bCheck;
		oMenu.ShowImageMargin = bImage;
	}
	/// <summary>
	/// Each watch window may not exist; SetNoSendMail is called on whichever is present.
	/// </summary>
	void SetCxMailColor() {
		if (oWatchSys != null) oWatchSys.SetNoSendMail();
		if (oWatchProc != null) oWatchProc.SetNoSendMail();
	}

	void SetBtWatchProc(bool bWatch) {
		// The label and back color show whether watching is active, and the tooltip overlay is
		// then refreshed to match the button.
		btWatchProc.Text = bWatch ? "監視解除" : "監視";
		btWatchProc.BackColor = bWatch ? oWatchProcColor : Color.Transparent;
		SetTooltipBtWatchProc();
	}
	private void tabWellaRexDoubleClick(object sender, EventArgs e) {
		// A double-click only has an effect on the wait tab, where it toggles cxAllProcess.
		if (this.tabWellaRex.SelectedTab == tpWait) cxAllProcess.Checked = !cxAllProcess.Checked;
	}
	/// <summary>
	/// When the out flag from IsWatchShareColor is false, meaning a process watch, sharing off, or
	/// a Process, Thread or Handle item, the chart takes its stored colors. Otherwise it looks up
	/// the main chart that matches the watched item.
	/// </summary>
	internal static void SetWatchChartColor(bool bSys, bool bRedraw) {
		bool bColorShare = IsWatchShareColor(bSys, out bool bSrcShareImpossible);
		var cht = bSys ? chartWatchSys : chartWatchProc;
		CWatchStg stg = bSys ? oWatchSysStg : oWatchProcStg;
		if (!bSrcShareImpossible) {
			cht.ForeColor = stg.ForeColor;
			cht.BackColor = stg.BackColor;
			cht.HotColor = stg.HotColor;

		} else {
			var watch = (EWatchSys)oWatchSysStg.Watch;
			StripChartEx cht3 = watch == EWatchSys.Cpu||watch==EWatchSys.CpuKernel||watch==EWatchSys.CpuUser ? chartCpu : watch==EWatchSys.PhyMemory ? chartPhys : watch==EWatchSys.Commit ? chartCommit : watch==EWatchSys.NetSend||watch==EWatchSys.NetReceive||watch==EWatchSys.Net ? chartNet : watch==EWatchSys.DiskWrite||watch==EWatchSys.DiskRead||watch==EWatchSys.Disk ? chartDisk : watch==EWatchSys.IoWrite||watch==EWatchSys.IoRead||watch==EWatchSys.IoOther||watch==EWatchSys.IoReadOther||watch==EWatchSys.Io ? chartIo : null;
			// With sharing, read, user and receive items take ForeColor0, write, kernel and send
			// items take ForeColor1, and the rest take ForeColor; e.g. NetSend takes
			// chartNet.ForeColor1.
			cht.ForeColor = bColorShare ? (watch==EWatchSys.CpuUser||watch==EWatchSys.IoReadOther||watch==EWatchSys.DiskRead||watch==EWatchSys.NetReceive) ? cht3.ForeColor0 : (watch==EWatchSys.CpuKernel||watch==EWatchSys.IoWrite||watch==EWatchSys.DiskWrite||watch==EWatchSys.NetSend) ? cht3.ForeColor1 : cht3.ForeColor : stg.ForeColor;
			// In this branch the flag is always true, so the back and hot colors come from the
			// matched chart even when the foreground comes from settings.
			cht.BackColor = bColorShare || bSrcShareImpossible ? cht3.BackColor : stg.BackColor;
			cht.HotColor = bColorShare || bSrcShareImpossible ? cht3.HotColor : stg.HotColor;
		}
		// Redrawing is left to the caller, so several color changes can be applied before one
		// redraw.
		if (bRedraw) cht.RedrawChart();
	}
	/// <summary>
	/// Example: CpuKernel sets the out flag and returns true, Cpu sets the flag but returns false,
	/// and Thread returns false for both.
	/// </summary>
	static bool IsWatchShareColor(bool bSys, out bool bSa) {
		bSa = false;
		if (!(bSys && oWatchSysStg.ShareColor)) return false;
		var watch = (EWatchSys)oWatchSysStg.Watch;
		bSa = !(watch==EWatchSys.Process || watch==EWatchSys.Thread || watch==EWatchSys.Handle);
		return bSys && !(watch==EWatchSys.Cpu || watch==EWatchSys.IoRead || watch==EWatchSys.IoOther || watch==EWatchSys.Io || watch==EWatchSys.Disk || watch==EWatchSys.Net) && bSa;
	}
	/// <summary>
	/// Builds the process list for the selected rows. Normal adds only each PID's cache entry.
	/// Other modes gather cache entries whose name matches the row header or whose path matches,
	/// ignoring case, and Group keeps only the entries that MarkRelated flags from that PID.
	/// </summary>
	List<CProc> DgActiveSelected(bool bClear, EProcess eProc) {
		var cpz = new List<CProc>();
		var ss = dgActive.SelectedRows;
		if (ss.Count == 0) return cpz;
		for (int i = ss.Count - 1; i >= 0; i--) {		// Sorting が混乱しないように下から
			var si = ss[i]; string sName = ((CName)si.HeaderCell.Value).Name;
			int[] iPIDs = ((CPid)si.Cells[coPid.Index].Value).Pids;
			for (int j = 0; j < iPIDs.Length; j++) { int pid = iPIDs[j];
				// PIDs are compared through sNumUnsigned on both sides, and a PID already
				// collected is skipped.
				if (cpz.Exists(x=>sNumUnsigned(x.Pid)==sNumUnsigned(pid)) == false) {
					CProc cpFirst = loCache.Find(x=>x.Pid == pid);
					// A PID missing from loCache is skipped, and the scan goes on with the
					// remaining PIDs and rows.
					if (cpFirst == null) continue;
					// 同配下プロセスをリストアイテムに追加する (グループ指定の場合ここで扱う)  BreakWay: inherited from parent on task-manager launch
					if (eProc == EProcess.Normal) cpz.Add(cpFirst); else {
						string sPath1 = cpFirst.PathLower;
						var cpTreeMem = loCache.FindAll(x=>string.Compare(x.Name, sName, true) == 0 || x.PathLower != null && sPath1 != null && string.Compare(x.PathLower, sPath1, true) == 0); // FindAll -> 新しいリストになる
						// refWatch is indexed in parallel with cpTreeMem; unmarked entries are
						// removed from the end backward so the remaining indices stay valid.
						if (eProc == EProcess.Group) { var refWatch = new bool[cpTreeMem.Count];
							var vs = new VisitedState { ba = refWatch }; new ProcTree { procs = cpTreeMem }.MarkRelated(pid, ref vs);
							for (int k = cpTreeMem.Count - 1; k >= 0; k--) { if (!refWatch[k]) cpTreeMem.RemoveAt(k); }
						}
						// Entries with a path come first, ordered by path ignoring case, then
						// those without a path; ties are ordered by ascending PID.
						cpTreeMem.Sort((x, y) => {								// Task Manager はこの順
							if (x.PathLower != null) { if (y.PathLower == null) return -1; int r1 = string.Compare(x.PathLower, y.PathLower, true); if (r1 != 0) return r1; }
							else if (y.PathLower != null) return 1;
							return x.Pid - y.Pid; });
						cpz.AddRange(cpTreeMem);
					}
				}
		}	}
		// The selection is cleared only after every row has been read, because ss refers to the
		// live SelectedRows collection.
		if (bClear) dgActive.ClearSelection();
		return cpz;
	}
	void MonitorValue(bool bSys) {
		EProcess iSlct = EProcess.Normal;
		if (!bSys) {
			// The modifier test uses exact equality, so Ctrl+Shift falls back to Normal.
			iSlct = ModifierKeys == Keys.Control ? EProcess.Group : ModifierKeys == Keys.Shift ? EProcess.ExeName : EProcess.Normal;
			if (iSlct == EProcess.Group && !bExtendActive) {
				MsgBoxA.MBox("プロセス・グループを指定するには「拡張」を有効にする必要があります。"); return;
			}
		}
		// A system monitor works on an empty list, while a process monitor needs at least one
		// selected process.
		var cpz = bSys ? new List<CProc>() : DgActiveSelected(false, iSlct);
		if (!bSys && cpz.Count == 0) return;
		if (!bExtActCols) {
			bExtActCols = true; bExtActColsChanged = true;
		}
		// ここで同配下が判定できるのは拡張列の「ファイル」,「概要」と不可視列の「ファイル」が必要
		if (!bExtendActive) ExtendActive(true);
		// A monitor is reused when its object list has the same count and contains every selected
		// PID; an empty system list matches a monitor whose list is empty.
		var oldM = loMonitor.Find(delegate(CMonitor o) {
			if (cpz.Count != o.Obj.Count) return false;
			foreach (var cpx in cpz) { if (o.Obj.Find(oo=>oo.Pid == cpx.Pid) == null) return false; }
			return true;
		}); if (bSys) bMoniSys = true; ufMonitor oData;
		if (oldM != null) {
			oData = oldM.Form; WellaRex.SetUSERDATA(oData.Handle, bSys ? EUserData.MonitorSys : EUserData.MonitorProc);
			// A minimized window is restored, otherwise it is only activated.
			if (oData.WindowState == FormWindowState.Minimized) oData.WindowState = FormWindowState.Normal; else oData.Activate();
		} else {
			oData = new ufMonitor(cpz); oData.Show();
		}
	}

	/// <summary>
	/// bNoSysPanelShow is true only while Checked is assigned, so handlers raised by that change
	/// can see it; it is reset right after.
	/// </summary>
	void ExtendActive(bool noSysPanel) { if (noSysPanel) bNoSysPanelShow = true; cxExtend.Checked = true; bNoSysPanelShow = false; }
	void AddMenuAxes(bool bEnable, StripChartDbl chart) {
		var mi = AddMenuItem("グラフ横目盛り", "J"); mi.Enabled = bEnable;
		if (bEnable) {
			// Each Tag encodes the action: 0 means no division, 2 to 20 are division counts, and
			// -1 toggles full width.
			var mi2 = AddMenuItem(mi, "分割しない", "N", chart.ScaleDiv == 0); mi2.Tag = 0;
			int[] DivTimes = { 2, 3, 4, 5, 10, 20 };
			for (int j = 0; j < DivTimes.Length; j++) { int nDiv = DivTimes[j];
				string sN = string.Format("分割数 {0} ", nDiv);
				var mi3 = AddMenuItem(mi, sN, sSck(j, true), nDiv == Math.Abs(chart.ScaleDiv)); mi3.Tag = nDiv;
			}
			mi.DropDownItems.Add(new ToolStripSeparator());
			// Full width is shown as checked when ScaleLength is negative, and it is enabled only
			// when there is more than one division.
			var mi4 = AddMenuItem(mi, "全幅にする", "Z", chart.ScaleLength < 0); mi4.Tag = -1; mi4.Enabled = chart.ScaleDiv > 1;
			mi.DropDownItemClicked += delegate(object sdr, ToolStripItemClickedEventArgs ea) {
				// A clicked item with a null Tag, such as the separator, is ignored; choosing the
				// current division count returns without redrawing.
				var oTag = ea.ClickedItem.Tag; if (oTag == null) return;
				var nDiv = (int)oTag;
				if (nDiv == -1) { chart.ScaleLength = -chart.ScaleLength;
				} else { if (nDiv != chart.ScaleDiv) chart.ScaleDiv = nDiv; else return; }
				chart.RedrawChart();
			};
		}
	}
	/// <summary>
	/// Any value other than the four integer types counts as floating, including null and other
	/// numeric types such as short.
	/// </summary>
	internal static bool IsFloat(object typ) { return !(typ is int) && !(typ is uint) && !(typ is long) && !(typ is ulong); }

	// ウィンドウの座標（画面左上）と大きさを得る
	internal static void GetWinLocSize(IWin32Window win, ref int left, ref int top, ref int width, ref int height) {
		// Length must hold the struct size before GetWindowPlacement is called; rcNormal gives the
		// restored bounds even while the window is minimized or maximized. On failure the ref
		// values are left unchanged.
		oPlace.Length = Marshal.SizeOf(oPlace);
		if (W32.GetWindowPlacement(win.Handle, ref oPlace)) {
			left = oPlace.rcNormal.Left; top = oPlace.rcNormal.Top; width = oPlace.rcNormal.Width; height = oPlace.rcNormal.Height;
		}
	}

	internal static string UnitString(bool sys, int index, out bool delta) {
		// For system items the unit is the second entry of the content row, and the item is a
		// delta when its index is 48 or more.
		if (sys) { var t = saaContentSys[index]; var s = t[1]; delta = index >= 48; return s;
		} else { string s = This.dgActive.Columns[oaNumColumn[index].Index].HeaderText; int c = s.Length; delta = c != 0 && s[c-1] == '\u0394'; return saNumUnit[index]; }
	}

	internal static string UnitString(string str, bool bracket) {
		// Example: "CPU [%]" gives "[%]" with bracket true and "%" with bracket false; text
		// without brackets gives "".
		int i1 = str.IndexOf('['), i2 = str.IndexOf(']', i1 + 1);
		if (!bracket) { i1++; i2--; }
		if (i1 >= 0 && i2 >= 0) return str.Substring(i1, i2 - i1 + 1);
		return "";
	}

	// 参照系: VB から来ているがここはスクリーン座標系
	internal static bool AdjustLocation(Form form) {
		// Keeps the form inside the working area of its screen and returns whether it was moved.
		// Example: with a bottom of 1080, Top 1000 and Height 200 become Top 880.
		var sr1 = Screen.FromControl(form).WorkingArea; bool br = false;
		if (form.Top < sr1.Top) { form.Top = sr1.Top; br = true;
		} else if (form.Top + form.Height > sr1.Bottom) { form.Top = sr1.Bottom - form.Height; br = true; }
		// The right-edge test is not an else, so a form wider than the area ends up aligned to the
		// right edge.
		if (form.Left < sr1.Left) { form.Left = sr1.Left; br = true;
		} if (form.Left + form.Width > sr1.Right) { form.Left = sr1.Right - form.Width; br = true; }
		return br;
	}

	// 'True on a Success, False otherwise
	bool SetTokenPrivilege(string priv) {
		// Opens this process's token for adjust and query, looks up the LUID of the named
		// privilege and enables it. Failures return false and are shown only when CMy.DevEnv is
		// set; the token is closed in finally.
		IntPtr proc = W32.GetCurrentProcess();
		IntPtr token = IntPtr.Zero;
		try {
			// open the token from our process 
			if (!W32.OpenProcessToken(proc, W32.TOKEN_ADJUST_PRIVILEGES | W32.TOKEN_QUERY, out token)) {
				if (CMy.DevEnv) MsgBoxA.MBox("SetTokenPrivilege(): OpenProcessToken() failed." + W32.sLastWin32Error()); return false;
			}
			// Lookup privileges
			W32.TOKEN_PRIVILEGES tp = new W32.TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = W32.SE_PRIVILEGE_ENABLED };
			if (!W32.LookupPrivilegeValue(null, priv, out tp.Luid)) {
				if (CMy.DevEnv) MsgBoxA.MBox("SetTokenPrivilege(): LookupPrivilegeValue(" + priv + ") failed." + W32.sLastWin32Error()); return false;
			}
			// enable the privileges
			if (!W32.AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero)) {
				// The error code is captured right after the call, before another call can
				// overwrite it.
				int hr = Marshal.GetLastWin32Error();
				if (CMy.DevEnv) MsgBoxA.MBox("SetTokenPrivilege(): AdjustTokenPrivileges() failed." + W32.sLastWin32Error(hr)); return false;
			}
		} catch (Exception e) {
			if (CMy.DevEnv) MsgBoxA.MBox("SetTokenPrivilege(): failed." + e.Message);
		} finally {
			if (token != IntPtr.Zero) W32.CloseHandle(token);
		}
		return true;
	}

	internal object WatchValue(EWatchSys eWSys) {
		// bz0 needs both processor samples, bz1 the current system sample, and bz2 the previous
		// one as well; without them the counter returns null.
		var bz0 = oSppiPrev != null && oSppi != null;
		var bz1 = oSpi != null;
		var bz2 = oSpiPrev != null && bz1;
		switch (eWSys) {
			// Items ending in D return the current value minus the previous one: 1500 context
			// switches now and 1200 before give 300.
			case EWatchSys.ContextSwitchesD:		return bz2 ? (object)(oSpi.ContextSwitches - oSpiPrev.ContextSwitches) : null;
			case EWatchSys.NonPagedPoolFreesD:		return bz2 ? (object)(oSpi.NonPagedPoolFrees - oSpiPrev.NonPagedPoolFrees) : null;
			case EWatchSys.NonPagedPoolAllocsD:		return bz2 ? (object)(oSpi.NonPagedPoolAllocs - oSpiPrev.NonPagedPoolAllocs) : null;
			case EWatchSys.PagedPoolFreesD:			return bz2 ? (object)(oSpi.PagedPoolFrees - oSpiPrev.PagedPoolFrees) : null;
			case EWatchSys.PagedPoolAllocsD:		return bz2 ? (object)(oSpi.PagedPoolAllocs - oSpiPrev.PagedPoolAllocs) : null;
			case EWatchSys.MappedWriteIoCountD:		return bz2 ? (object)(oSpi.MappedWriteIoCount - oSpiPrev.MappedWriteIoCount) : null;
			case EWatchSys.MappedPagesWriteCountD:	return bz2 ? (object)(oSpi.MappedPagesWriteCount - oSpiPrev.MappedPagesWriteCount) : null;
			case EWatchSys.DirtyWriteIoCountD:		return bz2 ? (object)(oSpi.DirtyWriteIoCount - oSpiPrev.DirtyWriteIoCount) : null;
			case EWatchSys.DirtyPagesWriteCountD:	return bz2 ? (object)(oSpi.DirtyPagesWriteCount - oSpiPrev.DirtyPagesWriteCount) : null;
			case EWatchSys.CacheIoCountD:			return bz2 ? (object)(oSpi.CacheIoCount - oSpiPrev.CacheIoCount) : null;
			case EWatchSys.CacheReadCountD:			return bz2 ? (object)(oSpi.CacheReadCount - oSpiPrev.CacheReadCount) : null;
			case EWatchSys.PageReadIoCountD:		return bz2 ? (object)(oSpi.PageReadIoCount - oSpiPrev.PageReadIoCount) : null;
			case EWatchSys.PageReadCountD:			return bz2 ? (object)(oSpi.PageReadCount - oSpiPrev.PageReadCount) : null;
			case EWatchSys.DemandZeroCountD:		return bz2 ? (object)(oSpi.DemandZeroCount - oSpiPrev.DemandZeroCount) : null;
			case EWatchSys.CacheTransitionCountD:	return bz2 ? (object)(oSpi.CacheTransitionCount - oSpiPrev.CacheTransitionCount) : null;
			case EWatchSys.TransitionCountD:		return bz2 ? (object)(oSpi.TransitionCount - oSpiPrev.TransitionCount) : null;
			case EWatchSys.CopyOnWriteCountD:		return bz2 ? (object)(oSpi.CopyOnWriteCount - oSpiPrev.CopyOnWriteCount) : null;
			case EWatchSys.PageFaultCountD:			return bz2 ? (object)(oSpi.PageFaultCount - oSpiPrev.PageFaultCount) : null;
			case EWatchSys.IoOtherOperationCountD:	return bz2 ? (object)(oSpi.IoOtherOperationCount - oSpiPrev.IoOtherOperationCount) : null;
			case EWatchSys.IoWriteOperationCountD:	return bz2 ? (object)(oSpi.IoWriteOperationCount - oSpiPrev.IoWriteOperationCount) : null;
			case EWatchSys.IoReadOperationCountD:	return bz2 ? (object)(oSpi.IoReadOperationCount - oSpiPrev.IoReadOperationCount) : null;
			case EWatchSys.ContextSwitches:			return bz1 ? (object)(oSpi.ContextSwitches) : null;
			case EWatchSys.ResidentPagedPoolPage:	return bz1 ? (object)(oSpi.ResidentPagedPoolPage) : null;
			case EWatchSys.ResidentSystemCachePage:	return bz1 ? (object)(oSpi.ResidentSystemCachePage) : null;
			case EWatchSys.AvailablePagedPoolPages:	return bz1 ? (object)(oSpi.AvailablePagedPoolPages) : null;
			case EWatchSys.FreeSystemPtes:			return bz1 ? (object)(oSpi.FreeSystemPtes) : null;
			case EWatchSys.NonPagedPoolFrees:		return bz1 ? (object)(oSpi.NonPagedPoolFrees) : null;
			case EWatchSys.NonPagedPoolAllocs:		return bz1 ? (object)(oSpi.NonPagedPoolAllocs) : null;
			case EWatchSys.PagedPoolFrees:			return bz1 ? (object)(oSpi.PagedPoolFrees) : null;
			case EWatchSys.PagedPoolAllocs:			return bz1 ? (object)(oSpi.PagedPoolAllocs) : null;
			case EWatchSys.NonPagedPoolPages:		return bz1 ? (object)(oSpi.NonPagedPoolPages) : null;
			case EWatchSys.PagedPoolPages:			return bz1 ? (object)(oSpi.PagedPoolPages) : null;
			case EWatchSys.MappedWriteIoCount:		return bz1 ? (object)(oSpi.MappedWriteIoCount) : null;
			case EWatchSys.MappedPagesWriteCount:	return bz1 ? (object)(oSpi.MappedPagesWriteCount) : null;
			case EWatchSys.DirtyWriteIoCount:		return bz1 ? (object)(oSpi.DirtyWriteIoCount) : null;
			case EWatchSys.DirtyPagesWriteCount:	return bz1 ? (object)(oSpi.DirtyPagesWriteCount) : null;
			case EWatchSys.CacheIoCount:			return bz1 ? (object)(oSpi.CacheIoCount) : null;
			case EWatchSys.CacheReadCount:			return bz1 ? (object)(oSpi.CacheReadCount) : null;
			case EWatchSys.PageReadIoCount:			return bz1 ? (object)(oSpi.PageReadIoCount) : null;
			case EWatchSys.PageReadCount:			return bz1 ? (object)(oSpi.PageReadCount) : null;
			case EWatchSys.DemandZeroCount:			return bz1 ? (object)(oSpi.DemandZeroCount) : null;
			case EWatchSys.CacheTransitionCount:	return bz1 ? (object)(oSpi.CacheTransitionCount) : null;
			case EWatchSys.TransitionCount:			return bz1 ? (object)(oSpi.TransitionCount) : null;
			case EWatchSys.CopyOnWriteCount:		return bz1 ? (object)(oSpi.CopyOnWriteCount) : null;
			case EWatchSys.PageFaultCount:			return bz1 ? (object)(oSpi.PageFaultCount) : null;
			case EWatchSys.PeakCommitment:			return bz1 ? (object)(oSpi.PeakCommitment) : null;
			case EWatchSys.AvailablePages:			return bz1 ? (object)(oSpi.AvailablePages) : null;
			case EWatchSys.IoOtherOperationCount:	return bz1 ? (object)(oSpi.IoOtherOperationCount) : null;
			case EWatchSys.IoWriteOperationCount:	return bz1 ? (object)(oSpi.IoWriteOperationCount) : null;
			case EWatchSys.IoReadOperationCount:	return bz1 ? (object)(oSpi.IoReadOperationCount) : null;
			// The handle, thread and process counts are read from oPerfInfo without a null check.
			case EWatchSys.Handle:					return oPerfInfo.HandleCount;
			case EWatchSys.Thread:					return oPerfInfo.ThreadCount;
			case EWatchSys.Process:					return oPerfInfo.ProcessCount;
			// Network and disk values are null until bPerfNet or bPerfDisk is set.
			case EWatchSys.Net:						return !bPerfNet ? null : (object)(netRd + netWr);
			case EWatchSys.NetSend:					return !bPerfNet ? null : (object)netWr;
			case EWatchSys.NetReceive:				return !bPerfNet ? null : (object)netRd;
			case EWatchSys.Disk:					return !bPerfDisk ? null : (object)(diskRd + diskWr);
			case EWatchSys.DiskWrite:				return !bPerfDisk ? null : (object)diskWr;
			case EWatchSys.DiskRead:				return !bPerfDisk ? null : (object)diskRd;
			// The Io total is the sum of read-plus-other and write.
			case EWatchSys.Io:						return (ioRdOt + ioWr);
			case EWatchSys.IoOther:					return ioOt;
			case EWatchSys.IoWrite:					return ioWr;
			case EWatchSys.IoRead:					return ioRd;
			case EWatchSys.IoReadOther:				return ioRdOt;
			case EWatchSys.Commit:					return commit;
			case EWatchSys.PhyMemory:				return phys;
			case EWatchSys.Cpu:						return !bz0 ? null : (object)cpuUsg;
			case EWatchSys.CpuKernel:				return !bz0 ? null : (object)cpuUsgKernel;
			case EWatchSys.CpuUser:					return !bz0 ? null : (object)cpuUsgUser;
		}
		// Any item not listed returns null.
		return null;
	}
	/// <summary>
	/// Every member declared at or after Process counts as integer-valued, so the order of the enum
	/// matters.
	/// </summary>
	internal static bool IsIntWatchSysValue(EWatchSys eW) { return (int)eW >= (int)EWatchSys.Process; }

	// プロセス監視ボタンのツールチップ設定
	void SetTooltipBtWatchProc() {
		// A disabled control shows no tooltip, so a picture box showing a snapshot of the button
		// is laid over it and carries the tooltip instead.
		if (btWatchProc.Enabled) pbWatchProc.Hide(); else {
			// The snapshot is taken once and cached, so later changes to the button's size or look
			// are not captured.
			if (oBtWatchProc == null) { oBtWatchProc = new Bitmap(btWatchProc.Width, btWatchProc.Height);
				btWatchProc.DrawToBitmap(oBtWatchProc, new Rectangle(0, 0, btWatchProc.Width, btWatchProc.Height));
				pbWatchProc.Image = oBtWatchProc;
			}
			pbWatchProc.Visible = true;
			// The message gives the first reason found: process watch open, then system watch
			// open, then no selection.
			string sTt = oWatchProc != null && oWatchProc.Visible ? "既にプロセス監視表示中です。\r\n通常同時に複数表示できません。" : oWatchSys != null && oWatchSys.Visible ? "システム監視表示中です。\r\n通常同時に表示できません。" : dgActive.SelectedRows.Count == 0 ? "対象が選択されていません。" : "???";
			ttGeneral.SetToolTip(pbWatchProc, sTt);
		}
	}

	internal string ChartTimeString(int cWidth, bool fromTo) {
		// The span in seconds is the interval in milliseconds times 0.001 times the width; 1000 ms
		// and 300 points give 300 s, shown as "5.0 分(300 秒)".
		double nTm = tmUpdateView.Interval * .001 * cWidth;
		string sTime = fromTo ?								nTm <= 60 ? string.Format("{0:0.0} 秒 ～ 0 秒前", nTm) : nTm <= 3600 ? string.Format("{0:0.0} 分({1:#,0} 秒) ～ 0 分前", nTm/60, nTm) : string.Format("{0:#,0.0} 時間({1:#,0} 秒) ～ 0 時間前", nTm/3600, nTm)
			: nTm <= 60 ? string.Format("{0:0.0} 秒", nTm) : nTm <= 3600 ? string.Format("{0:0.0} 分({1:#,0} 秒)", nTm/60, nTm) : string.Format("{0:#,0.0} 時間({1:#,0} 秒)", nTm/3600, nTm);
		return sTime;
	}

	internal void ClearChartDataCountIf() {
		// Nothing is reset when charts are hidden, when all data is kept, while a system watch is
		// visible or when bMoniSys is set.
		if (!bShowChart || bChartAllData || oWatchSys != null && oWatchSys.Visible || bMoniSys) return;
		bool bSysCpu = oSysState != null && oSysState.Visible;
		if (bSysCpu && !chartCpu.cntrl.Visible) chartCpu.DataCount = 0;
		foreach (var chRt in chartRights) {
			// When the system state window is visible, hidden right charts are reset; otherwise
			// every right chart except the current chartRight is reset.
			if (bSysCpu ? !chRt.cntrl.Visible : (chRt != chartRight)) chRt.DataCount = 0;
		}
	}
	void SetCxTimerLocation() {
		bool bCpu = !bSysState && pnCpu.Visible;
		// The position is a fixed offset from the form width, moved beside the status label when
		// the CPU panel is shown.
		cxTimer.Location = new Point(bCpu ? Width - 190 : Width - 126, bCpu ? laStatus.Top : 14);
	}
	// Win32 API によりカルチャーによる文字列変換を行う
	internal static string sConvertString(string sStr, W32.MapFlags eFlags) {
		System.Globalization.CultureInfo oCltr = System.Globalization.CultureInfo.CurrentCulture;
		// The output buffer is made of spaces with the same length as the input, and the returned
		// string always has that length.
		string sBuff = new string(' ', sStr.Length);
		W32.LCMapStringW(oCltr.LCID, eFlags, sStr, sStr.Length, sBuff, sBuff.Length);
		return sBuff;
	}
	/// <summary>
	/// The half-width flag is always combined with any flags the caller adds.
	/// </summary>
	internal static string sZenToHan(string sZenkaku, W32.MapFlags eFlags = 0) { return sConvertString(sZenkaku, W32.MapFlags.LCMAP_HALFWIDTH | eFlags); }

	void OpenProcProcessHacker(int pid, out string sError) {
		// The path is checked again on every call; if it is missing, the settings are reloaded
		// once, and a second miss returns an error and keeps the menu flag off.
		bMenuProcHack = !string.IsNullOrEmpty(sProcHack) && File.Exists(sProcHack);
		if (!bMenuProcHack) {
			InitProcessExplorerHackerStg(true);
			if (!bMenuProcHack) {
				sError = "Process Hacker を呼び出せなくなりました。以降、メニューは表示しません。\r\n" + sProcHack; return;
			}
		}
		Process oProc = null;
		sError = null;
		try {
			// The generic message is set before the start, so a thrown exception's text is
			// appended to it; success clears it.
			sError = "Process Hacker を呼び出せません。";
			oProc = Process.Start("\"" + sProcHack + "\"", string.Format("-selectpid {0}", pid));
			sError = null; return;
		}
		catch (Exception e) { sError += e.Message; } finally {
			// Disposing only releases this handle; the launched program keeps running.
			if (oProc != null) oProc.Dispose();
		}
	}
}
}//nam
