/*
 * Refreshes the process list and the system figures around it, once per timer tick or on request.
 * A re-entry guard and timing come first. Then the running processes are read, either as one
 * native snapshot with system counters in extended mode or through Process.GetProcesses otherwise.
 * A per-pid cache is pruned against that read. The grid is rebuilt either with one row per pid or
 * with one row per program. In extended mode, charts and status texts follow. Watch, monitor,
 * Fourier and statistics windows are fed last. The snapshot kept at the end on timer passes is
 * what the next pass subtracts to get per-interval deltas.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using Library;
using Win32Api;
using System.Net.NetworkInformation;

namespace WellaRex
{
	internal partial class ufWellaRex : Form
	{
		/// <summary>
		/// Returns false without doing anything when a pass is already running, and true otherwise.
		/// bByTimer marks a timed pass, and only such a pass moves the interval clock, computes
		/// deltas and CPU percentages, and appends chart samples. Other passes only rebuild the
		/// list from the data at hand.
		/// </summary>
		private bool bUpdateList(bool bByTimer) {	// by System.Windows.Forms.Timer

			// Fills a double-valued chart from the history of one system chart. It then fits its
			// scale and redraws it. It returns false when the chosen item has no source chart or
			// the source holds no samples, and callers then fall back to sending the current
			// value.
			bool CopyChartSys(EWatchSys eW, StripChartDbl chartDest, EScale eScale) {
				StripChartEx c;
				switch (eW) {
				case EWatchSys.CpuUser:
				case EWatchSys.CpuKernel:
				case EWatchSys.Cpu:
					c = chartCpu;
					break;
				case EWatchSys.IoReadOther:
				case EWatchSys.IoWrite:
				case EWatchSys.Io:
					c = chartIo;
					break;
				case EWatchSys.DiskRead:
				case EWatchSys.DiskWrite:
				case EWatchSys.Disk:
					c = chartDisk;
					break;
				case EWatchSys.NetReceive:
				case EWatchSys.NetSend:
				case EWatchSys.Net:
					c = chartNet;
					break;
				case EWatchSys.Commit:
					c = chartCommit;
					break;
				case EWatchSys.PhyMemory:
					c = chartPhys;
					break;
				default:
					c = null;
					break;
				}
				if (c == null || c.DataCount <= 0) {
					return false;
				}

				// Picks the series to copy: 0 takes Value0 (user, read or receive side and the
				// single-value memory charts), 1 takes Value1 (kernel, write or send side), and 2
				// takes their sum. For example, EWatchSys.Disk selects chartDisk with nVal 2, so
				// each copied point is read plus write.
				int nVal;
				switch (eW) {
				case EWatchSys.CpuUser:
				case EWatchSys.PhyMemory:
				case EWatchSys.Commit:
				case EWatchSys.IoReadOther:
				case EWatchSys.DiskRead:
				case EWatchSys.NetReceive:
				nVal = 0;	// Value0
				break;
				case EWatchSys.CpuKernel:
				case EWatchSys.IoWrite:
				case EWatchSys.DiskWrite:
				case EWatchSys.NetSend:
				nVal = 1;	// Value1
				break;
				default:
				nVal = 2;	// Value0 + Value1
				break;
				}

				// Copies only up to the smaller of DataCount and DataLen. Min and max are gathered
				// from the same points in one pass.
				int chrtDataCount = Math.Min(c.DataCount, c.DataLen);
				double? dMin = null, dMax = null;
				for (int i = 0; i < chrtDataCount; i++) {
					StripChart.CData data = c.Data[i];
					float fValue;
					switch (nVal) {
					case 0x00: fValue = data.Value0; break;
					case 0x01: fValue = data.Value1; break;
					default: fValue = data.Value0 + data.Value1; break;
					}
					// A NaN sample, like the separator sample built below with Value0 = NaN, is
					// copied as double.NaN and kept out of the min/max, so separators never drag
					// the scale to zero.
					double _d = float.IsNaN(fValue) ? double.NaN : fValue;
					chartDest.Data[i] = new StripChartDbl.CData() {
						Value0 = _d, Tag = data.Tag,
					};
					if (!float.IsNaN(fValue)) {
						if (dMin == null || fValue < dMin) {
							dMin = fValue;
						}
						if (dMax == null || fValue > dMax) {
							dMax = fValue;
						}
					}
				}
				// The destination takes the source's DataCount even when fewer points were copied,
				// because the copy loop is capped at DataLen.
				chartDest.DataCount = c.DataCount;
				// Trims or widens the fitted range per scale mode. FitMin keeps only the lower
				// bound and FitMax only the upper. FitWithLevel stretches the range to include
				// Level, so data spanning 10 to 40 with Level 50 scales from 10 to 50.
				switch (eScale) {
				case EScale.Manual:
					break;
				case EScale.FitMin:
					dMax = null;
					break;
				case EScale.FitMax:
					dMin = null;
					break;
				case EScale.FitMinMax:
					break;
				case EScale.FitWithLevel:
					if (chartDest.Level != null) {
						dMin = dMin == null ? chartDest.Level : Math.Min(dMin.Value, chartDest.Level.Value);
						dMax = dMax == null ? chartDest.Level : Math.Max(dMax.Value, chartDest.Level.Value);
					}
					break;
				}
				// The scale is left alone when both bounds are equal, which covers flat data and
				// the all-NaN case where both stay null, so a zero-height scale is never set. With
				// FitMin, only ScaleMin changes.
				if (eScale != EScale.Manual && dMin != dMax) {
					if (dMin != null) {
						chartDest.ScaleMin = dMin.Value;
					}
					if (dMax != null) {
						chartDest.ScaleMax = dMax.Value;
					}
					chartDest.SetScale();
				}
				chartDest.RedrawChart();
				return true;
			}

			// Re-entry guard. A second call while a pass is running only refreshes the busy
			// indicator. The flag is cleared again at the very end of the method.
			if (bUpdateListing) {
				if (bIndicatorBusy) {
					oIndicator.Write(0, iBusyTime);
				}
				return false;
			}
			bUpdateListing = true;
			dtUpdNow = DateTime.Now;
			List<int> liPid;
			List<int> liP;
			Boolean[] baRun;

			if (bByTimer) {
				// 最終時刻の更新
				TimeSpan ts = dtUpdNow - dtUpdate;
				// Seconds since the previous timed pass. It is clamped to 1 ms because every rate
				// below divides by dUpdate or fUpdate; ticks one second apart give 1.0 and a
				// dPerSec of 1.0.
				dUpdate = ts.TotalSeconds;
				if (dUpdate < 0.001) {
					ufDebug.Write($"{nameof(bUpdateList)}(): dUpdate {dUpdate}");
					dUpdate = 0.001;
				}
				fUpdate = (float) dUpdate;
				dtUpdate = dtUpdNow;

				// 処理中のリセット
				if (bIndicatorBusy && dtUpdNow > dtBusy.AddSeconds(2 * dUpdate)) {
					// The busy mark is cleared once dtBusy lies more than two intervals in the
					// past. With a 1 s interval, that is 2 s after the last busy time.
					oIndicator.Write(0, iBusyTime);
				}
				if (bIndicator) {
					oIndicator.WriteNext();
				}
				// dtBusy only moves forward, so a later busy time set elsewhere is not pulled back
				// by this tick.
				if (dtUpdNow > dtBusy) {
					dtBusy = dtUpdNow;
				}
			}

			// Request flags are read once and cleared at once, so each sort, multi-watch or column
			// request is served by exactly this pass.
			bool bSort = bSortActiveReq;	// 最後にソートが必要？
			bSortActiveReq = false;
			bool bWtMult = bMultiChanged;
			bMultiChanged = false;
			bool bExtAct = bExtendActive;
			bool bExtCols = bExtActCols;
			// Extended columns are filled only when extended mode and the extended-column option
			// are both on.
			bool bExtCMod = bExtAct & bExtCols;
			bool bExtActColsChanged = this.bExtActColsChanged;
			this.bExtActColsChanged = false;

			bool bVldIgn = bValidIgnore();
			bool bShChrt = bShowChart;				// メインチャート非表示はシステムチャートも非表示
			// Text level for the bottom status line. It is None outside extended mode, Tooltip
			// when only the tooltip is wanted, and otherwise All, Width or Normal.
			EText iShText = !bExtAct ? EText.None : !bShowText && bShowTipOnly ? EText.Tooltip :
				!bShowText ? EText.None : bShowTextAll ? EText.All : bShowTextWidth ? EText.Width : EText.Normal;

			// bSysSt means the system state window shows the charts, which needs the main chart
			// shown too. Without it, only chartRight stands for the right-hand chart. The
			// visibility tests below switch on this value.
			StripChartEx chartRt = chartRight;
			bool bSysSt = bShChrt && bSysState && oSysState != null && oSysState.Visible;
			bool bSysWt = oWatchSys != null && oWatchSys.Visible;
			bool bWtPrc = eWatchState != EWatchState.None && oWatchProc != null && !oWatchProc.cxWatchExit.Checked && oWatchProc.Visible;
			bool bWtChg = bWtPrc && !oWatchProc.Disable && !oWatchProc.cxWatchExit.Checked;
			// nWt is the watched item index: from the system watch when that window is visible,
			// else from the process watch, else -1. eWt reuses it as an EWatchSys only for the
			// system watch.
			int nWt = bSysWt ? oWatchSysStg.Watch : bWtPrc ? oWatchProcStg.Watch : -1;
			EWatchSys eWt = (EWatchSys)(bSysWt ? nWt : -1);
			CChartSep sep = chartSep;
			StripChart.CData chartData = null;
			// A pending separator becomes one NaN sample whose tag carries the time, separator
			// kind and description. It is pushed to the system charts below and passed to the
			// watch windows, and chartSep is cleared near the end.
			if (sep != null) {
				chartData = new StripChart.CData();
				chartData.Value0 = float.NaN;
				chartData.Tag = new CSCDataTag() { Date = dtUpdNow, Sep = sep.Sep, Info = sep.Desc };
			}

			bool bMoniSys = ufWellaRex.bMoniSys;
			int nLaWaitW = cxTimer.Left - laWait.Left;
			// Whether the status line gets the long form with memory, IO and other figures.
			// Tooltip and All modes always do; Width mode does only when the gap between laWait
			// and cxTimer is at least 731 pixels.
			bool bLaWaitMsg =
				(iShText == EText.All || iShText == EText.Tooltip || iShText == EText.Width && nLaWaitW >= 731);

			bool bChartAllData = ufWellaRex.bChartAllData;
			// all keeps every system chart collecting data even when hidden. This holds when every
			// chart is asked for, a monitor or system watch may need the history, or the long
			// status line needs all figures.
			bool all = bChartAllData || bMoniSys || bSysWt || (!bSysSt && bLaWaitMsg);
			int nShowTopProc = ufWellaRex.nShowTopProc;
			bool bShowTop = bExtAct && nShowTopProc > 0;
			// Per-second factor passed to TopProc for the rate charts. A 0.5 s interval gives 2.0.
			double dPerSec = 1.0 / dUpdate;

			// Layout is suspended for the whole pass and resumed just before the final return.
			SuspendLayout();
			dgActive.SuspendLayout();

			// Clearing the cache also forces the grid rebuild handled just below.
			if (bResetCache) {
				loCache.Clear();
				bResetCache = false;
				bResetActive = true;
			}
			// When only the ignore list or watch set changed and the grid is not rebuilt anyway,
			// all row colours are redone once near the end. bWtProcUpdate colours new rows one at
			// a time only when that bulk recolouring is not due.
			bool bWtResetActive = (bWatchProcReset || bIgnoreChanged) && !bResetActive && !bShowEachChanged;
			bWatchProcReset = false;
			bool bWtProcUpdate = eWatchState > EWatchState.Setting && !bWtResetActive;
			// Full rebuild: the grid rows and the loActive entries that point to them are dropped
			// together, so every running process is re-added as a new row in this pass.
			if (bResetActive || bShowEachChanged) {
				bShowEachChanged = false;
				bResetActive = false;
				dgActive.Rows.Clear();
				loActive.Clear();
			}
			bool bExtsPhDisk = false;		// Physical DiskPerformance
			bool bPfNt = false;

			// Reads the running processes into three results. liP holds every pid seen and liPid
			// the pids to display. baRun marks which cache entries still run. baRun is sized
			// before new cache entries are appended, so it covers only entries that existed before
			// this pass.
			void GetProcessAndSystemInfo() {
				liPid = new List<int>();
				liP = new List<int>();
				baRun = new Boolean[loCache.Count];
				CProc oP;
				// Match under the seIgnore semaphore: by lower-case path when the path is known,
				// otherwise by name.
				bool IsIgnore() {
					seIgnore.Wait();
					bool result = oP.PathLower != null ? lsIgnorePathLower.Contains(oP.PathLower) : lsIgnoreName.Contains(oP.Name);
					seIgnore.Release();
					return result;
				}

				if (bExtAct) {
					if (bByTimer) {
						// The memory counters are refreshed only when something will show them:
						// all data, a visible memory chart, memory as the right chart, or any
						// status text.
						if (all
						|| ((bSysSt ? chartPhys.cntrl.Visible || chartCommit.cntrl.Visible : chartRt == chartPhys || chartRt == chartCommit)
						|| iShText != EText.None)) {
							if (!W32.GetPerformanceInfo(oPerfInfo, oPerfInfo.cb) && CMy.DevEnv) {
								MsgBoxA.MBox("GetPerformanceInfo(): " + W32.sLastWin32Error());
							}
						}

						// The previous processor times are kept for the CPU percentage computed
						// further down.
						oSppiPrev = oSppi;
						oSppi = ProcessInfo.GetSystemProcessorInfo();

						if (all
						|| ((bSysSt ? chartIo.cntrl.Visible : chartRt == chartIo) || iShText != EText.None)) {
							// When IO is not needed, oSpi is set to null so the IO section is
							// skipped. oSpiPrev keeps its last value.
							oSpiPrev = oSpi;
							oSpi = ProcessInfo.GetSystemPerformanceInfo();
						} else {
							oSpi = null;
						}

						if (all
						|| ((bSysSt ? chartNet.cntrl.Visible : chartRt == chartNet) || iShText != EText.None)) {
							// As administrator, per-process byte counts come from the NetPerf
							// presenter. The first call only starts it and leaves the rates at
							// zero, and the key int.MinValue holds the totals. Otherwise IPv4
							// counters of all interfaces are summed and differenced, so 1,000,000
							// then 1,500,000 bytes received over 0.5 s gives 1,000,000 B/s.
							if (CMy.Administrator) {
								if (netReporter == null) {
									netReporter = NetPerf.StartPresenter();
									netRd = netWr = 0;
									netCount = null;
								} else {
									netCount = netReporter.GetCounterAndReset();
									if (netCount != null) {
										var total = netCount[int.MinValue];
										netRd = total.Receive / fUpdate;
										netWr = total.Send / fUpdate;
									}
								}
							} else {
								netPrev = netBytes;
								var nwi = NetworkInterface.GetAllNetworkInterfaces();
								long nReceive = 0, nSend = 0;
								for (int i = 0, n = nwi.Length; i < n; i++) {
									var ips = nwi[i].GetIPv4Statistics();	// the interface's counters; Mono has no GetIPStatistics
									nReceive += (long) ips.BytesReceived;
									nSend += (long)ips.BytesSent;
								}
								netBytes = new CNetData() {
									Recieve = nReceive, Send = nSend
								};
								if (netPrev != null) {
									netRd = (nReceive - netPrev.Recieve) / fUpdate;
									netWr = (nSend - netPrev.Send) / fUpdate;
								}
							}
							// Marks that network rates were gathered. It is stored in bPerfNet at
							// the end, so the network chart first gets a sample on the next timed
							// pass.
							bPfNt = true;
						}

						loProcInfo = ProcessInfo.GetProcessInfos();

						var systemCycleTime = ProcessInfo.GetSystemProcessorCycleTimeInfo();
						// A pseudo process with pid -1 carries the system cycle time and the
						// interrupt plus DPC time, so it takes part in the totals and shows as its
						// own row.
						var interruptProcess = new ProcessInfo.ProcessInformation {
							ProcessName = "Interrupts", UniqueProcessId = -1,
							CycleTime = (ulong)systemCycleTime, KernelTime = oSppi.InterruptTime + oSppi.DpcTime,
						};
						loProcInfo.Add(interruptProcess);

						// Totals over all processes for this interval, summed in the loop below
						// from each process's delta.
						cycleTimeDeltaS = 0;
						cpuTimeDeltaS = 0;
						diskRd = diskWr = 0;
						
						foreach (var p in loProcInfo) {
							int pid = p.UniqueProcessId;
							ProcessInfo.ProcessInformation prev = loPrevProcInfo == null ? null : loPrevProcInfo.Find((ProcessInfo.ProcessInformation pi) => pi.UniqueProcessId == pid);
							if (CMy.Administrator && netCount != null) {
								netCount.TryGetValue(pid, out NetPerf.CCount count);
								p.NetworkRxBytesDelta = count == null ? 0 : count.Receive;
								p.NetworkTxBytesDelta = count == null ? 0 : count.Send;
								p.NetworkRxBytes = (prev == null ? 0 : prev.NetworkRxBytes) + (count == null ? 0 : count.Receive);
								p.NetworkTxBytes = (prev == null ? 0 : prev.NetworkTxBytes) + (count == null ? 0 : count.Send);
							}
							// Each delta starts as the cumulative counter and has the previous
							// snapshot's value subtracted when the pid existed then. A process
							// with CycleTime 8000 that had 5000 gets 3000, while a new process
							// counts its whole counter.
							p.CycleTimeDelta = p.CycleTime;
							p.UserTimeDelta = p.UserTime;
							p.KernelTimeDelta = p.KernelTime;
							p.ReadTransferCountDelta = p.ReadTransferCount;
							p.WriteTransferCountDelta = p.WriteTransferCount;
							p.OtherTransferCountDelta = p.OtherTransferCount;
							p.DiskBytesReadDelta = p.DiskBytesRead;
							p.DiskBytesWrittenDelta = p.DiskBytesWritten;
							p.ContextSwitchesDelta = p.ContextSwitches;
							cycleTimeDeltaS += p.CycleTime;
							cpuTimeDeltaS += p.KernelTime + p.UserTime;
							diskRd += p.DiskBytesRead;
							diskWr += p.DiskBytesWritten;
							if (prev != null) {
								p.CycleTimeDelta -= prev.CycleTime;
								p.UserTimeDelta -= prev.UserTime;
								p.KernelTimeDelta -= prev.KernelTime;
								p.ReadTransferCountDelta -= prev.ReadTransferCount;
								p.WriteTransferCountDelta -= prev.WriteTransferCount;
								p.OtherTransferCountDelta -= prev.OtherTransferCount;
								p.DiskBytesReadDelta -= prev.DiskBytesRead;
								p.DiskBytesWrittenDelta -= prev.DiskBytesWritten;
								p.ContextSwitchesDelta -= prev.ContextSwitches;
								cycleTimeDeltaS -= prev.CycleTime;
								cpuTimeDeltaS -= prev.KernelTime + prev.UserTime;
								diskRd -= prev.DiskBytesRead;
								diskWr -= prev.DiskBytesWritten;
							}
						}
						// The disk byte totals become bytes per second.
						diskRd /= fUpdate;
						diskWr /= fUpdate;
					}

					// In a pass not driven by the timer this walks the previous loProcInfo, which
					// is read here when no timed pass in extended mode has run yet.
					if (loProcInfo == null) {
						loProcInfo = ProcessInfo.GetProcessInfos();
					}
					// Every pid goes into liP, including ignored ones, so the watch pruning below
					// sees it as running. This process is skipped unless all processes are shown.
					foreach (var p in loProcInfo) {
						int pid = p.UniqueProcessId;
						liP.Add(pid);
						if (pid == iMyPid && !cxAllProcess.Checked)
							continue;

						int idx = loCache.FindIndex((ufWellaRex.CProc c) => c.Pid == pid);
						// A known pid keeps its cached entry and is marked running. Its ignore
						// state is re-evaluated only when the ignore list changed.
						if (idx >= 0) {
							oP = loCache[idx];
							baRun[idx] = true;
							if (bIgnoreChanged) {
								oP.Ignore = IsIgnore();
							}
						} else {
							// A new pid gets a cache entry with ".exe" trimmed from its name. Pids
							// -1 and 0, and 4 or 8 without a file name, get fixed descriptions
							// instead of file details.
							string cPN = p.ProcessName;
							if (cPN.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase)) {
								cPN = cPN.Substring(0, cPN.Length - 4);
							}
							oP = new CProc() {
								Pid = pid, Name = cPN, ParentPid = p.InheritedFromUniqueProcessId,
								Session = (int)p.SessionId
							};
							loCache.Add(oP);
							if (pid == -1) {
								oP.Description = "Interrupts and DPCs";
							} else if (pid == 0) {
								oP.Description = "System Idle Process";
							} else {
								string fileName = GetProcessFileName(oP);
								if (fileName == null && (pid == 4 || pid == 8)) {
									oP.Description = "Kernel and System";
								} else {
									try {
										IntPtr hProcess;
										if (fileName != null) {
											oP.Path = fileName;
											oP.PathLower = fileName.ToLower();
											var vi = FileVersionInfo.GetVersionInfo(fileName);
											oP.Description = vi.FileDescription;
											oP.Company = vi.CompanyName;
											oP.Certify = Util.FileSignature(fileName);
										}
										// If the process cannot be opened, CanAccess stays false
										// and the command line is " ?". If it opens but the
										// command line cannot be read, the command line is " ??".
										// The handle is closed either way.
										hProcess = W32.OpenProcess(0x410/*PROCESS_QUERY_INFORMATION | PROCESS_VM_READ*/, false, (uint)pid);
										if (hProcess == IntPtr.Zero) {
											oP.CmdLine = " ?";
										} else {
											oP.CanAccess = true;
											if (!ProcessInfo.GetCommandLineString(hProcess, out oP.CmdLine)) {
												oP.CmdLine = " ??";
											}
											W32.CloseHandle(hProcess);
										}
									} catch (Exception e) {
										ufDebug.Write("GetProcessAndSystemInfo()A: " + e.Source + ": " + e.Message);
									}
								}
							}
							oP.Date = p.CreateTime;
							oP.Ignore = IsIgnore();
						}
						// Ignored processes are dropped only while ignoring is in effect.
						// Inaccessible ones are listed only when all processes are shown.
						if (oP.Ignore && bVldIgn)
							continue;

						if (oP.CanAccess || cxAllProcess.Checked) {
							liPid.Add(pid);
						}
					}
				} else {
					#pragma warning disable CA1416 // このコンパイラは、呼び出し対象プラットフォームでコール中のメソッドがサポートされない可能性を警告しています
					// Without extended mode only the .NET process list is used. CanAccess becomes
					// true only when the start time and session can be read; any failure leaves it
					// false.
					foreach (Process p in Process.GetProcesses()) {
						int pid = p.Id;
						liP.Add(pid);
						if (pid == iMyPid && !cxAllProcess.Checked)
							continue;

						int idx = loCache.FindIndex((ufWellaRex.CProc c) => c.Pid == pid);
						if (idx >= 0) {
							oP = loCache[idx];
							baRun[idx] = true;
							if (bIgnoreChanged) {
								oP.Ignore = IsIgnore();
							}
						} else {
							string sName;
							try { sName = p.ProcessName; } catch (InvalidOperationException) { continue; }	// ended since GetProcesses (Mono reads the name late)
							if (sName.StartsWith("/")) sName = Path.GetFileName(sName);	// Mono at times gives the path of the program
							oP = new CProc { Pid = pid, Name = sName, };
							loCache.Add(oP);
							string fileName = GetProcessFileName(oP);
							try {
								if (fileName != null) {
									oP.Path = fileName;
									oP.PathLower = fileName.ToLower();
									var vi = FileVersionInfo.GetVersionInfo(fileName);
									oP.Description = vi.FileDescription;
									oP.Company = vi.CompanyName;
									oP.Certify = Util.FileSignature(fileName);
								}
								oP.Date = p.StartTime;
								oP.Session = p.SessionId;
								oP.CanAccess = true;
							} catch (Exception e) {
								ufDebug.Write("GetProcessAndSystemInfo()B: " + e.Source + ": " + e.Message);
							}
							oP.Ignore = IsIgnore();
						}
						if (oP.Ignore && bVldIgn)
							continue;

						if (oP.CanAccess || cxAllProcess.Checked) {
							liPid.Add(pid);
						}
					}
					#pragma warning restore CA1416
				}
			}

			// Colours a row when any of its pids is being watched. A row falls back to the grid's
			// default colour only if it already has a style of its own, so unwatched rows never
			// get one. Pass sem = false when the caller already holds seWatchProc.
			void SetRowWatchColor(int[] pids, DataGridViewRow row, bool sem) {
				bool bWatch = false;
				if (sem) {
					seWatchProc.Wait();
				}
				if (eWatchState > EWatchState.Setting) {
					foreach (int pid in pids) {
						bWatch = loWatchProc.Exists((CProc p) => p.Pid == pid);
						if (bWatch) {
							break;
						}
					}
				}
				if (bWatch || row.HasDefaultCellStyle) {
					Color color = bWatch ? oWatchProcColor : dgActive.DefaultCellStyle.BackColor;
					row.DefaultCellStyle.BackColor = color;
					row.HeaderCell.Style.BackColor = color;
				}
				if (sem) {
					seWatchProc.Release();
				}
			}

			// Fills the extended columns of one row from the current snapshot. Sizes are divided
			// by 1024 to show kilobytes. The parent pid is written once and keeps its tooltip.
			// With no previous snapshot the delta columns are blanked, because there is no
			// interval to show.
			void UpdateExtendCols(int pid, int rowIndex) {
				DataGridViewCellCollection cells = dgActive.Rows[rowIndex].Cells;
				var info = loProcInfo.Find((ProcessInfo.ProcessInformation p) => p.UniqueProcessId == pid);
				cells[coPriority.Index].Value = info.BasePriority;
				ulong nCycle = info.CycleTime;
				long nUser = info.UserTime;
				long nKernel = info.KernelTime;
				cells[coCpuCycle.Index].Value = nCycle;
				cells[coCpuUser.Index].Value = TimeSpan.FromTicks(nUser);
				cells[coCpuKernel.Index].Value = TimeSpan.FromTicks(nKernel);
				cells[coCpuTime.Index].Value = TimeSpan.FromTicks(nUser + nKernel);
				cells[coVirtual.Index].Value = info.VirtualSize / 1024L;
				cells[coVirtualMax.Index].Value = info.PeakVirtualSize / 1024L;
				cells[coPrivate.Index].Value = info.PrivatePageCount / 1024L;
				cells[coPrivatePeak.Index].Value = info.PeakPagefileUsage / 1024L;
				cells[coPageFault.Index].Value = info.PageFaultCount;
				cells[coHardFault.Index].Value = info.HardFaultCount;
				cells[coWsPrivate.Index].Value = info.WorkingSetPrivateSize / 1024L;
				cells[coWs.Index].Value = info.WorkingSetSize / 1024L;
				cells[coWsMax.Index].Value = info.PeakWorkingSetSize / 1024L;
				cells[coIoReadCount.Index].Value = info.ReadOperationCount;
				cells[coIoWriteCount.Index].Value = info.WriteOperationCount;
				cells[coIoOtherCount.Index].Value = info.OtherOperationCount;
				long nIoRead = info.ReadTransferCount;
				long nIoWrite = info.WriteTransferCount;
				long nIoOther = info.OtherTransferCount;
				cells[coIoRead.Index].Value = nIoRead;
				cells[coIoWrite.Index].Value = nIoWrite;
				cells[coIoOther.Index].Value = nIoOther;
				cells[coIoTotal.Index].Value = nIoRead + nIoWrite + nIoOther;
				cells[coDiskReadCount.Index].Value = info.DiskReadCount;
				cells[coDiskWriteCount.Index].Value = info.DiskWriteCount;
				cells[coDiskFlashCount.Index].Value = info.DiskFlushCount;
				ulong nDiskRead = info.DiskBytesRead;
				ulong nDiskWrite = info.DiskBytesWritten;
				cells[coDiskRead.Index].Value = nDiskRead;
				cells[coDiskWrite.Index].Value = nDiskWrite;
				cells[coDiskTotal.Index].Value = nDiskRead + nDiskWrite;
				ulong nNetRx = info.NetworkRxBytes;
				ulong nNetTx = info.NetworkTxBytes;
				if (CMy.Administrator) {
					cells[coNetReceive.Index].Value = nNetRx;
					cells[coNetSend.Index].Value = nNetTx;
					cells[coNetTotal.Index].Value = nNetRx + nNetTx;
				}
				cells[coContextSwitch.Index].Value = info.ContextSwitches;
				cells[coThreads.Index].Value = info.NumberOfThreads;
				cells[coHandles.Index].Value = info.HandleCount;
				DataGridViewCell cellPpid = cells[coPpid.Index];
				if (cellPpid.Value == null) {
					int ppid = info.InheritedFromUniqueProcessId;
					cellPpid.Value = ppid;
					if (ppid != 0) {
						CProc parent = loCache.Find((CProc p) => p.Pid == ppid);
						cellPpid.ToolTipText = parent == null ? $"{ppid} (終了済)" : $"{ppid} {parent.Name}";
					}
				}
				if (loPrevProcInfo == null) {
					cells[coCpuCycleDelta.Index].Value = null;
					cells[coCpuUserDelta.Index].Value = null;
					cells[coCpuKernelDelta.Index].Value = null;
					cells[coCpuTatalDelta.Index].Value = null;
					cells[coCpu.Index].Value = null;
					cells[coIoReadDelta.Index].Value = null;
					cells[coIoWriteDelta.Index].Value = null;
					cells[coIoOtherDelta.Index].Value = null;
					cells[coIoTotalDelta.Index].Value = null;
					cells[coDiskReadDelta.Index].Value = null;
					cells[coDiskWriteDelta.Index].Value = null;
					cells[coDiskTotalDelta.Index].Value = null;
					return;
				}
				ulong nCycleDelta = info.CycleTimeDelta;
				// A zero cycle delta writes -1 into the CPU delta cells. The watch totals further
				// down read such values as 0.
				if (nCycleDelta == 0) {
					cells[coCpuUserDelta.Index].Value = -1.0;
					cells[coCpuKernelDelta.Index].Value = -1.0;
					cells[coCpuTatalDelta.Index].Value = -1.0;
					cells[coCpu.Index].Value = -1f;
				} else {
					cells[coCpuCycleDelta.Index].Value = nCycleDelta;
					long nUserDelta = info.UserTimeDelta;
					cells[coCpuUserDelta.Index].Value = TimeSpan.FromTicks(nUserDelta).TotalSeconds;
					long nKernelDelta = info.KernelTimeDelta;
					cells[coCpuKernelDelta.Index].Value = TimeSpan.FromTicks(nKernelDelta).TotalSeconds;
					cells[coCpuTatalDelta.Index].Value = TimeSpan.FromTicks(nUserDelta + nKernelDelta).TotalSeconds;
					cells[coCpu.Index].Value = info.CpuPercent;
				}
				long nIoReadDelta = info.ReadTransferCountDelta;
				cells[coIoReadDelta.Index].Value = nIoReadDelta;
				long nIoWriteDelta = info.WriteTransferCountDelta;
				cells[coIoWriteDelta.Index].Value = nIoWriteDelta;
				long nIoOtherDelta = info.OtherTransferCountDelta;
				cells[coIoOtherDelta.Index].Value = nIoOtherDelta;
				cells[coIoTotalDelta.Index].Value = nIoReadDelta + nIoWriteDelta + nIoOtherDelta;
				ulong nDiskReadDelta = info.DiskBytesReadDelta;
				cells[coDiskReadDelta.Index].Value = nDiskReadDelta;
				ulong nDiskWriteDelta = info.DiskBytesWrittenDelta;
				cells[coDiskWriteDelta.Index].Value = nDiskWriteDelta;
				cells[coDiskTotalDelta.Index].Value = nDiskReadDelta + nDiskWriteDelta;
				cells[coContextSwitchesDelta.Index].Value = info.ContextSwitchesDelta;
				// Network columns are filled only as administrator, the only case in which
				// per-process network counts exist.
				if (CMy.Administrator) {
					ulong nRxDelta = info.NetworkRxBytesDelta;
					ulong nTxDelta = info.NetworkTxBytesDelta;
					cells[coNetReceiveDelta.Index].Value = nRxDelta;
					cells[coNetSendDelta.Index].Value = nTxDelta;
					cells[coNetTotalDelta.Index].Value = nRxDelta + nTxDelta;
				}
			}

			// Builds a row header tooltip from the chosen flags. Session, pid and name share the
			// first line separated by spaces, and file, description, company, signature and date
			// each start a new line. tip starts null so no leading separator appears.
			string RowHeaderTooltip(DataGridViewRow row, string name) {
				string tip = null;
				void addSpace(DataGridViewColumn col) {
					tip = tip + (tip == null ? null : " ") + (string)row.Cells[col.Index].FormattedValue;
				}
				void addLine(DataGridViewColumn col) {
					tip = tip + (tip == null ? null : "\r\n") + (string)row.Cells[col.Index].FormattedValue;
				}
				if (eTipActive.HasFlag(ETipActive.Session)) {
					addSpace(coSession);
				}
				if (eTipActive.HasFlag(ETipActive.Pid)) {
					addSpace(coPid);
				}
				if (eTipActive.HasFlag(ETipActive.Name)) {
					tip = tip + (tip == null ? null : " ") + (string)row.HeaderCell.FormattedValue;
				}
				if (eTipActive.HasFlag(ETipActive.File)) {
					addLine(coFile);
				}
				if (eTipActive.HasFlag(ETipActive.Description)) {
					addLine(coDescription);
				}
				if (eTipActive.HasFlag(ETipActive.Company)) {
					addLine(coCompany);
				}
				if (eTipActive.HasFlag(ETipActive.Certify)) {
					addLine(coCertify);
				}
				if (eTipActive.HasFlag(ETipActive.Date)) {
					addLine(coDate);
				}
				return tip;
			}

			GetProcessAndSystemInfo();

			// CPU percentages need both the current and the previous processor times.
			bool bPrevInfo = oSppiPrev != null && oSppi != null;

			// 起動中のプロセスの数
			int nCountProcess = liPid.Count;


			// Ignore flags have just been re-evaluated for every pid seen, so the change request
			// is spent.
			bIgnoreChanged = false;
			// 存在がないものをキャッシュから除く
			for (int i = baRun.Length - 1; i >= 0; i--) {
				// Walks backwards so that removals keep the lower indexes valid. Cache entries
				// added in this pass lie beyond baRun and are always kept.
				if (!baRun[i]) {
					loCache.RemoveAt(i);
				}
			}
			// The count before pruning. A drop at the end triggers ProcExited.
			int nWtPrc = loWatchProc.Count;
			// Watched processes whose pid is no longer running move to loWatchProcEx under the
			// watch semaphore.
			if (eWatchState != EWatchState.None) {
				loWatchProcEx.Clear();
				seWatchProc.Wait();
				for (int i = loWatchProc.Count - 1; i >= 0; i--) {
					CProc p = loWatchProc[i];
					if (!liP.Contains(p.Pid)) {
						loWatchProcEx.Add(p);
						loWatchProc.RemoveAt(i);
					}
				}
				seWatchProc.Release();
			}

			// Runs only when extended mode has just been switched, since the checkbox is enabled
			// exactly outside extended mode. Switching forces a column refresh. Leaving extended
			// mode empties the system charts, because their samples exist only there.
			if (cxShowEach.Enabled == bExtAct) {
				cxShowEach.Enabled = !bExtAct;
				cxShowEach.Visible = !bExtAct;
				if (bExtCols) {
					bExtActColsChanged = true;
				}
				if (!bExtAct) {
					chartCpu.DataCount = 0;
					foreach (StripChartEx chart in chartRights) {
						chart.DataCount = 0;
					}
				}
			}
			if (bExtActColsChanged) {
				var cols = dgActive.Columns;
				bool[] aA = baColActive[iColActive];
				for (int i = 0; i < cols.Count; i++) {
					// A true entry in baColActive hides its column. Columns after coDate appear
					// only in extended-column mode.
					cols[i].Visible = i <= coDate.Index ? !aA[i] : !aA[i] & bExtCMod;
				}
			}

			// One row per pid in extended or show-each mode; otherwise one row per program, in the
			// else branch below.
			if (cxShowEach.Checked | bExtAct) {
				// Totals in GB from page counts times page size.
				fPhysMemory = toGB * oPerfInfo.PhysicalTotal.ToUInt64() * oPerfInfo.PageSize.ToUInt64();
				fCommitCharge = toGB * oPerfInfo.CommitLimit.ToUInt64() * oPerfInfo.PageSize.ToUInt64();					

				int _nRem = 0, _nDel = 0;

				// CPU 使用率を求める
				if (bPrevInfo && loPrevProcInfo != null) {			// Prev != null && Info != null
					// System CPU for the interval. Kernel time includes idle time, so idle is
					// subtracted to get the kernel share. Pid 0, the idle process, supplies the
					// idle cycles.
					long nSystemUserTime = oSppi.UserTime - oSppiPrev.UserTime;
					long nSystemKernelTime = oSppi.KernelTime - oSppiPrev.KernelTime;
					long nSystemIdleTime = oSppi.IdleTime - oSppiPrev.IdleTime;
					float fSysUser = (float)TimeSpan.FromTicks(nSystemUserTime).TotalSeconds;
					float fSysKernel = (float) TimeSpan.FromTicks(nSystemKernelTime - nSystemIdleTime).TotalSeconds;
					var pidInfo = loProcInfo.Find((ProcessInfo.ProcessInformation p) => p.UniqueProcessId == 0);
					var pidPrev = loPrevProcInfo.Find((ProcessInfo.ProcessInformation p) => p.UniqueProcessId == 0);
					ulong nSystemCycleTimeDelta = pidInfo.CycleTime - pidPrev.CycleTime;
					if (bByTimer) {
						// Summed process cycles are scaled by system user plus kernel time over
						// summed process CPU time. Usage is 100 times one minus idle cycles over
						// that total, so 600 idle of 1000 cycles gives 40 %. That is split by
						// time, so 0.3 s user and 0.1 s kernel give 30 % and 10 %, and each
						// process gets its cycles over the same total.
						ulong ulDeltaCycleTimeDisp = cpuTimeDeltaS == 0 ? cycleTimeDeltaS :
							(ulong)((float)cycleTimeDeltaS * (nSystemUserTime + nSystemKernelTime) / (float)cpuTimeDeltaS);
						if (ulDeltaCycleTimeDisp != 0) {
							cpuUsg = (1.0f - (float)nSystemCycleTimeDelta / ulDeltaCycleTimeDisp) * 100;
							float fSystemUserKernel = fSysUser + fSysKernel;
							if (fSystemUserKernel == 0) {
								cpuUsgUser = cpuUsgKernel = 0;
							} else {
								cpuUsgUser = cpuUsg * fSysUser / fSystemUserKernel;
								cpuUsgKernel = cpuUsg * fSysKernel / fSystemUserKernel;
							}

							foreach (var p in loProcInfo) {
								p.CpuPercent = (float)p.CycleTimeDelta / ulDeltaCycleTimeDisp * 100;
							}
						}
					}
				}

				// 現行リストから終了したプロセスを除く
				for (int i = loActive.Count - 1; i >= 0; i--) {
					// Rows here hold one pid each. A still-running pid is taken out of liPid, so
					// only new pids remain for the loop after this one. An ended pid loses its
					// grid row and its loActive entry.
					CActive active = loActive[i];
					int pidA = active.Pid.Pids[0];
					int idx = liPid.FindIndex((int p) => p == pidA);
					if (idx >= 0) {
						liPid.RemoveAt(idx);
						_nRem++;
						if (bByTimer) {
							if (bExtCMod | bWtChg | bShowTop) {	// 表示上更新されている列あり
								UpdateExtendCols(pidA, active.DgvRow.Index);
							}
						}
					} else {
						int st = dgActive.Rows.IndexOf(active.DgvRow);	// -1 once the row is out of the grid (Mono keeps its Index)
						if (st >= 0) {
							ClearCurrentCellActive();	// SelectionUrlBack != null & SelectAll 対策
							dgActive.Rows.RemoveAt(st);
						}
						loActive.RemoveAt(i);
						_nDel++;
					}
				}

				// Each remaining new pid gets a row, its icon, header name, tooltip and, on timed
				// passes, extended values.
				for (int i = 0; i < liPid.Count; i++) {
					int pid = liPid[i];
					CPid cPid = new CPid() { Pids = new int[] { pid } };
					CProc p = loCache.Find((CProc c) => c.Pid == pid);
					if (p != null) {						
						int idx = iSetImageList(p.PathLower ?? p.Name);
						var image = idx == -1 ? null : oImageList.Images[idx];
						string cName = p.Name;
						var cNam = new CName() {
							Image = image, Name = cName, Count = 1,
						};
						var cDat = new CDate() { Dates = new DateTime?[1] { p.Date }, };
						int rI = dgActiveRowsAdd(p, cPid, cDat);
						DataGridViewRow row = dgActive.Rows[rI];
						row.HeaderCell.Value = cNam;
						row.HeaderCell.ToolTipText = RowHeaderTooltip(row, cName);
						loActive.Add(new CActive() {
							DgvRow = row, Pid = cPid, Date = cDat,
						});
						if (bByTimer) {
							if (bExtCMod | bWtChg | bShowTop) {	// 表示上更新されている列あり
								UpdateExtendCols(pid, rI);
							}
						}
						if (bWtProcUpdate) {
							SetRowWatchColor(cPid.Pids, row, true);
						}
					}
				}
				if (liPid.Count > 0) {
					bSort = true;
				}

				// Only in extended mode are system figures gathered, so charts and status texts
				// are updated only there.
				if (bExtAct) {
					// 更新されてたらシステムチャートを更新する
					if (sep != null && (all | bShChrt)) {
						if (sep.Sep.HasFlag(EChartSep.Cpu) && chartCpu.DataCount > 0) {
							if (!bSysSt || chartCpu.cntrl.Visible) {
								chartCpu.UpdateChart(chartData);
							} else {
								chartCpu.UpdateData(chartData);
							}
						}
						if (sep.Sep.HasFlag(EChartSep.Right)) {
							foreach (StripChartEx chart in chartRights) {
								if (chart.DataCount == 0) {
									continue;
								}
								if (bShChrt && (bSysSt ? chart.cntrl.Visible : chart == chartRight)) {
									if (chart == chartPhys || chart == chartCommit) {
										chart.UpdateChart(chartData);
									} else {
										chart.UpdateChart(chartData);
									}
								} else if (all) {
									if (chart == chartPhys || chart == chartCommit) {
										chart.UpdateData(chartData);
									} else {
										chart.UpdateData(chartData);
									}
								}
							}
						}
					}

					// メイン画面下の合計値
					StringBuilder buf = new StringBuilder(256, 256);
					// Buffer positions of the "、" separators before IO, network, process counts
					// and handles. The tooltip form below replaces each with a line break.
					int i0 = 0, i1 = 0, i2 = 0, i3 = 0;

					if (bSysSt) {
						if (oSysState.laCpu.Visible) {
							oSysState.laCpu.Text = oSppiPrev == null ?
								"------ %\r\nU ------ %\r\nK ------ %" :
								$"{cpuUsg:0.00} %\r\nU {cpuUsgUser,5:0.00} %\r\nK {cpuUsgKernel,5:0.00} %";
						}
					} else if (iShText != EText.None) {
						buf.Append("CPU ").Append(oSppiPrev == null ? "------ %" : $"{cpuUsg:0.00} %");
					}
					// CPU sample: user share in Value0 and kernel share in Value1, with the top
					// processes in the tag when enabled.
					if (bPrevInfo && bByTimer) {
						StripChart.CData dataCpu = new StripChart.CData() {
							Value0 = cpuUsgUser, Value1 = cpuUsgKernel,
							Tag = new CSCDataTag() { Date = dtUpdNow, Info = bShowTop ? TopProc(nShowTopProc, chartCpu, 01.0, "%") : null } };
						UpdChart01If(chartCpu, dataCpu);
					}

                    if (all || (bSysSt ? chartPhys.cntrl.Visible : chartRt == chartPhys)) {
						var nTotal = oPerfInfo.PhysicalTotal.ToUInt64();
						// Used memory is one minus available over total. 4 GB free of 16 GB gives
						// 75 %. A zero total gives 0 rather than dividing by zero.
						phys = nTotal == 0 ? 0 : (1.0f - oPerfInfo.PhysicalAvailable.ToUInt64() / (float)nTotal) * 100;
						var dataPhys = new StripChart.CData() {
							Value0 = phys, Tag = new CSCDataTag() { Date = dtUpdNow, Info = bShowTop ? TopProc(nShowTopProc, 
								chartPhys, 01.0, "B") : null }
						};
						if (bByTimer) {
							UpdChartIf(chartPhys, dataPhys);
						}
						if (bSysSt) {
							if (oSysState.laPhys.Visible) {
								oSysState.laPhys.Text = $"{phys:0.00} %\r\n" + $"{fPhysMemory * phys / 100:0.00} / {fPhysMemory:0.00} GB";
							}
						} else if (bLaWaitMsg || chartRt == chartPhys && iShText != EText.None) {
							buf.Append($"、メモリー {phys: 0.00} %");
						}
					}
                    if (all || (bSysSt ? chartCommit.cntrl.Visible : chartRt == chartCommit)) {
						var nLimit = oPerfInfo.CommitLimit.ToUInt64();
						// Commit percentage is total over limit. fFree turns the unused share of
						// the limit into GB, so 40 % of 1,000,000 pages of 4096 bytes leaves 60 %
						// of that limit.
						commit = nLimit == 0 ? 0 : oPerfInfo.CommitTotal.ToUInt64() / (float) nLimit * 100;
						if (bByTimer) {
							UpdChartIf(chartCommit, new StripChart.CData() {
								Value0 = commit, Tag = new CSCDataTag() { Date = dtUpdNow, Info = bShowTop ? TopProc(nShowTopProc,
									chartCommit, 01.0, "B") : null }
							});
						}
						float fFree = (1.0f - commit / 100) * (float)nLimit * (float)oPerfInfo.PageSize.ToUInt64() * toGB;
						if (bSysSt) {
							if (oSysState.laCommit.Visible) {
								oSysState.laCommit.Text = $"{commit:0.00} %\r\n{fCommitCharge * commit / 100:0.00} / " +
									$"{fCommitCharge:0.00} GB\r\n残 {fFree:0.00} GB";
							}
						} else if (bLaWaitMsg || chartRt == chartCommit && iShText != EText.None) {
							buf.Append($"、コミット {commit:0.00} % 残 {fFree:0.00} GB");
						}
					}

					if (oSpi != null) {
                        if (all || (bSysSt ? chartIo.cntrl.Visible : chartRt == chartIo)) {
							if (oSpiPrev != null & bByTimer) {
								// IO rates in bytes per second from the difference of two system
								// counters. Read and other are charted together as Value0 and
								// write as Value1.
								ioRd = (oSpi.IoReadTransferCount - oSpiPrev.IoReadTransferCount) / fUpdate;
								ioWr = (oSpi.IoWriteTransferCount - oSpiPrev.IoWriteTransferCount) / fUpdate;
								ioOt = (oSpi.IoOtherTransferCount - oSpiPrev.IoOtherTransferCount) / fUpdate;
								ioRdOt = ioRd + ioOt;
								UpdChart01If(chartIo, new StripChart.CData() {
									Value0 = ioRdOt, Value1 = ioWr, Tag = new CSCDataTag() { Date = dtUpdNow, Info = bShowTop ?
										TopProc(nShowTopProc, chartIo, dPerSec, "B/s") : null }
								});
							}
							if (bSysSt ? chartIo.cntrl.Visible : bLaWaitMsg || chartRt == chartIo && iShText != EText.None) {
								string sUnit = GetUnit(chartIo, out float fCnvIo);
								i0 = buf.Length;
								if (bSysSt) {
									if (oSysState.laIo.Visible) {
										oSysState.laIo.Text = oSpiPrev == null ?
											"----- " + sUnit + "\r\n入 ----- " + sUnit + "\r\n出 ----- " + sUnit :
											$"{(ioRdOt + ioWr) * fCnvIo:#,0.00} {sUnit}\r\n" +
											$"入 {ioRdOt * fCnvIo:#,0.00} {sUnit}\r\n" +
											$"出 {ioWr * fCnvIo:#,0.00} {sUnit}";
									}
								} else {
									buf.Append("、入出力 ")
									.Append(oSpiPrev == null ? "----- ----- " : $"{ioRdOt * fCnvIo:#,0.00} {ioWr * fCnvIo:#,0.00} ")
									.Append(sUnit);
								}
							}
						}
					}
					// Disk rates are sums of per-process disk bytes. They are charted only when
					// the disk figures were also needed on the previous timed pass, which
					// bPerfDisk records from bExtsPhDisk.
					if (all || (bSysSt ? oSysState.pnDisk.Visible : bLaWaitMsg || chartRt == chartDisk)) {
						if (bByTimer && (bPerfDisk && bPerfDisk)) {
							UpdChart01If(chartDisk, new StripChart.CData() {
								Value0 = diskRd, Value1 = diskWr, Tag = new CSCDataTag() { Date = dtUpdNow, Info = bShowTop ?
									TopProc(nShowTopProc, chartDisk, dPerSec, "B/s") : null }
							});
						}
						bExtsPhDisk = true;

						string sUnit = GetUnit(chartDisk, out float fCnvDisk);
						if (bSysSt) {
							if (oSysState.laDisk.Visible) {
								oSysState.laDisk.Text = bPerfDisk ?
									$"{(diskRd + diskWr) * fCnvDisk:#,0.00} {sUnit}\r\n" +
									$"読 {diskRd * fCnvDisk:#,0.00} {sUnit}\r\n" +
									$"書 {diskWr * fCnvDisk:#,0.00} {sUnit}" :
									"----- " + sUnit + "\r\n読 ----- " + sUnit + "\r\n書 ----- " + sUnit;
							}
						} else if (bLaWaitMsg || chartRt == chartDisk && iShText != EText.None) {
							buf.Append("、ディスク ")
							.Append(bPerfDisk ? $"{diskRd * fCnvDisk:#,0.00} {diskWr * fCnvDisk:#,0.00} " : "----- ----- ")
							.Append(sUnit);
						}
					}
					if (bPfNt) {
						if (all || (bSysSt ? oSysState.pnNet.Visible : bLaWaitMsg || chartRt == chartNet)) {
							if (bByTimer && bPerfNet) {
								UpdChart01If(chartNet, new StripChart.CData() {
									Value0 = netRd, Value1 = netWr, Tag = new CSCDataTag() { Date = dtUpdNow, Info = bShowTop ?
										TopProc(nShowTopProc, chartNet, dPerSec, "B/s") : null }
								});
							}
							string sUnit = GetUnit(chartNet, out float fCnvNet);
							if (bSysSt) {
								if (oSysState.laNet.Visible) {
									oSysState.laNet.Text = bPerfNet ?
										$"{(netRd + netWr) * fCnvNet:#,0.00} {sUnit}\r\n" +
										$"受 {netRd * fCnvNet:#,0.00} {sUnit}\r\n" +
										$"送 {netWr * fCnvNet:#,0.00} {sUnit}" :
										"----- " + sUnit + "\r\n受 ----- " + sUnit + "\r\n送 ----- " + sUnit;
								}
							} else if (bLaWaitMsg || chartRt == chartNet && iShText != EText.None) {
								i1 = buf.Length;
								buf.Append("、ネット ")
								.Append(bPerfNet ? $"{netRd * fCnvNet:#,0.00} {netWr * fCnvNet:#,0.00} " : "----- ----- ")
								.Append(sUnit);
							}
						}
					}
					// メイン画面下の合計値
					if (iShText != EText.None) {
						// With the system state window, the counts go to its caption or info
						// label; otherwise they extend the status line.
						if (bSysSt) {
							string sUpTime = TimeSpanStringC(DateTime.Now.Subtract(dtBoot));
							// QueryUnbiasedInterruptTime counts 100 ns units of running time
							// without sleep, so multiplying by 1e-7 gives seconds. The elapsed
							// time counts from dtBoot.
							string sCounter = W32.QueryUnbiasedInterruptTime(out ulong qInter) ?
								TimeSpanStringC(TimeSpan.FromSeconds(qInter * 1e-7)) : null;
							if (oSysState.Border == EBorder.Info || iShText == EText.All || iShText == EText.Width) {
								string sInfo =
									$"プロセス {oPerfInfo.ProcessCount}、スレッド " +
									$"{oPerfInfo.ThreadCount:#,0}、ハンドル {oPerfInfo.HandleCount:#,0}、" +
									"稼働 " + sCounter + "、経過 " + sUpTime;
								if (oSysState.Border == EBorder.Info) {
									oSysState.Text = sInfo + " - システム状況";
								} else {
									oSysState.laSysInfo.Text = sInfo + "(" + sBoot + ")";
								}
							}
						} else {
							i2 = buf.Length;
							// Width mode adds process and thread counts at 876 pixels, and handles
							// and times only at 1110.
							if (!bLaWaitMsg ||
								(iShText == EText.All || iShText == EText.Tooltip || iShText == EText.Width && nLaWaitW >= 876))
							{
								buf.Append($"、プロセス {oPerfInfo.ProcessCount}、スレッド {oPerfInfo.ThreadCount:#,0}");
							}

							bool _bLaWaitW_wdMax = nLaWaitW >= 1110;
							bool all2 = iShText == EText.All || iShText == EText.Tooltip ||
								(iShText == EText.Width && _bLaWaitW_wdMax);
							if (all2) {
								string sUpTime = TimeSpanStringC(DateTime.Now.Subtract(dtBoot));
								string sCounter = W32.QueryUnbiasedInterruptTime(out ulong qInter) ?
									TimeSpanStringC(TimeSpan.FromSeconds(qInter * 1e-7)) : null;
								buf.Append($"、ハンドル {oPerfInfo.HandleCount:#,0}");
								i3 = buf.Length;
								buf.Append("、稼働 ").Append(sCounter).Append("、経過 ").Append(sUpTime);
							}
							if (!bSysSt && iShText != EText.Tooltip) {
								laWait.Text = buf.ToString();
							}
							// When everything is wanted but the label is too narrow, the same text
							// becomes the tooltip. Each recorded separator turns into a line
							// break, giving one figure group per line.
							if (all2 && !_bLaWaitW_wdMax) {	// ToolTip
								buf[i0] = '\n';
								buf[i1] = '\n';
								buf[i2] = '\n';
								buf[i3] = '\n';
								string sTooltip = buf.ToString();
								TipA.SetTooltip(laWait, sTooltip);
								if (TipA.Visible && TipA.oOwner == laWait) {
									TipA.UpdateView(null, sTooltip, null);
								}
							} else {
								TipA.bUnsetTooltip(laWait);
							}
						}
					}
				}
			} else {
				// 現行リストから終了したプロセスを除く
				List<EDoItem> aEDo = new List<EDoItem>(new EDoItem[loActive.Count]);
				// Grouped mode: each row keeps parallel pid and start-date arrays for one name and
				// path. Surviving pids are kept, and new pids with the same name and path are
				// adopted. So {10, 20} where 20 ended and 30 started becomes {10, 30} as Modify.
				for (int i = 0; i < loActive.Count; i++) {
					CActive active = loActive[i];
					string aName = active.Name;
					string aPath = active.PathLower;
					int[] pids = active.Pid.Pids;
					List<int> lstPid = new List<int>();
					List<DateTime?> lstDat = new List<DateTime?>();
					for (int j = 0; j < pids.Length; j++) {
						int pidA = pids[j];
						int idx = liPid.IndexOf(pidA);
						if (idx >= 0) {
							lstPid.Add(pidA);
							lstDat.Add(active.Date.Dates[j]);
							liPid.RemoveAt(idx);
						}
					}
					var eA = pids.Length == lstPid.Count ? EDoItem.Stay :
						lstPid.Count == 0 ? EDoItem.Remove : EDoItem.Modify;
					// A change in multi-watch forces an unchanged row to be rewritten, so its
					// watch colour is redone.
					if (eA == EDoItem.Stay && bWtMult) {
						eA = EDoItem.Modify;
					}
					// 名前が一致するプロセスを探す
					for (int j = liPid.Count - 1; j >= 0; j--) {
						int iPid = liPid[j];
						var p = loCache.Find((CProc c) => c.Pid == iPid);
						if (p.Name == aName && p.PathLower == aPath) {
							lstPid.Add(iPid);
							lstDat.Add(p.Date);
							liPid.RemoveAt(j);
							eA = EDoItem.Modify;
						}
					}
					aEDo[i] = eA;
					if (eA == EDoItem.Modify) {
						active.Pid.Pids = lstPid.ToArray();
						active.Date.Dates = lstDat.ToArray();
					}
				}
				// Removals walk backwards and drop the matching aEDo entry, so both lists keep the
				// same indexes.
				for (int i = loActive.Count - 1; i >= 0; i--) {
					if (aEDo[i] != EDoItem.Remove) {
						continue;
					}
					int st = dgActive.Rows.IndexOf(loActive[i].DgvRow);	// -1 once the row is out of the grid
					if (st >= 0) {
						ClearCurrentCellActive();	// SelectionUrlBack != null & SelectAll 対策
						dgActive.Rows.RemoveAt(st);
					}
					loActive.RemoveAt(i);
					aEDo.RemoveAt(i);
				}
				// Runs after the removals. aEDo had the same entries removed, so it matches the
				// index order of loActive.
				for (int i = 0; i < loActive.Count; i++) {
					// Rewrites the count, pid and date cells from the updated arrays, sorted
					// together so each pid stays next to its own start date.
					if (aEDo[i] != EDoItem.Modify) {
						continue;
					}
					CActive active = loActive[i];
					int[] pids = active.Pid.Pids;
					if (pids.Length > 1) {
						SortPidsDates(pids, active.Date.Dates);
					}
					DataGridViewRow row = active.DgvRow;
					DataGridViewCellCollection cells = row.Cells;
					(row.HeaderCell.Value as CName).Count = pids.Length;
					cells[coPid.Index].Value = new CPid() { Pids = pids };
					cells[coDate.Index].Value = active.Date;
					if (bWtProcUpdate) {
						SetRowWatchColor(pids, row, true);
					}
					bSort = true;
				}
				if (liPid.Count > 0) {
					bSort = true;
				}
				// Remaining new pids are grouped by name and path. The last pid seeds a group,
				// matching pids join it, and each group becomes one new row.
				while (liPid.Count > 0) {
					List<int> lstPid = new List<int>();
					List<DateTime?> lstDat = new List<DateTime?>();

					int iPid = liPid.Count - 1;
					int pid = liPid[iPid];
					liPid.RemoveAt(iPid);
					CProc p = loCache.Find((CProc c) => c.Pid == pid);
					string name = p.Name;
					string pathL = p.PathLower;
					lstPid.Add(pid);
					lstDat.Add(p.Date);
					// 名前が一致するプロセスを探す
					for (iPid = liPid.Count - 1; iPid >= 0; iPid--) {
						pid = liPid[iPid];
						var _p = loCache.Find((CProc c) => c.Pid == pid);
						if (_p.Name == name && _p.PathLower == pathL) {
							lstPid.Add(pid);
							lstDat.Add(_p.Date);
							liPid.RemoveAt(iPid);
						}
					}
					int[] pids = lstPid.ToArray();
					DateTime?[] dates = lstDat.ToArray();
					if (pids.Length > 1) {
						SortPidsDates(pids, dates);
					}
					int idx = iSetImageList(p.PathLower ?? p.Name);
					var image = idx == -1 ? null : oImageList.Images[idx];
					var cNam = new CName() {
						Image = image, Name = name, Count = lstPid.Count,
					};
					var cPid = new CPid() { Pids = pids };
					var cDat = new CDate() { Dates = dates };
					int rI = dgActiveRowsAdd(p, cPid, cDat);
					DataGridViewRow row = dgActive.Rows[rI];
					row.HeaderCell.Value = cNam;
					row.HeaderCell.ToolTipText = RowHeaderTooltip(row, name);
					CActive active = new CActive() {
						DgvRow = row, Name = name, PathLower = pathL,
						Pid = cPid, Date = cDat,
					};
					loActive.Add(active);
					if (bWtProcUpdate) {
						SetRowWatchColor(pids, row, true);
					}
				}
			}

			// Draws the sample when the chart is on screen, meaning a visible control in the
			// system state window or else the chosen right chart. When hidden it only stores the
			// sample, if all is set.
			void UpdChartIf(StripChartEx chrt, StripChart.CData data) {
				if (bShChrt && (bSysSt ? chrt.cntrl.Visible : chrt == chartRt)) {
					chrt.UpdateChart(data);
				} else if (all) {
					chrt.UpdateData(data);
				}
			}
			// For two-value charts on screen it also steps the linear scale through a fixed table.
			// Auto mode fits the recent maximum and the current sum, fit mode uses the sum times a
			// margin, and semi-auto only grows from the next step. With steps 10, 20, 50 and 100
			// at index 1, a sum of 35 moves to index 2.
			void UpdChart01If(StripChartEx chrt, StripChart.CData data) {
				if (bShChrt && (bSysSt ? chrt.cntrl.Visible : chrt == chartCpu || chrt == chartRt)) {
					float? fScIy1 = null;
					int iScIx = 0;
					float vL = data.Value0 + data.Value1;
					if (!chrt.ScaleLog) {
						float[] scVl = chrt == chartCpu ? StripChartEx.ScaleValueCpu : StripChartEx.ScaleValue;
						if (eScaleMode == EScaleMode.Auto || eScaleMode == EScaleMode.Individual && chrt.ScaleMode == EScaleMode.Auto) {
							fScIy1 = chrt.GetMinMaxAve(2, false, true, out float min, out float max, out float _) ? Math.Max(max, vL) : vL;
						} else if (bScaleFit) {
							fScIy1 = vL * fitScaleMargin;
						} else if (eScaleMode == EScaleMode.SemiAuto || eScaleMode == EScaleMode.Individual && chrt.ScaleMode == EScaleMode.SemiAuto) {
							iScIx = chrt.ScaleIndex + 1;
							if (vL > scVl[chrt.ScaleIndex]) {
								fScIy1 = vL;
							}
						}
						if (fScIy1 != null) {
							for (; iScIx < scVl.Length; iScIx++) {
								if (fScIy1.Value < scVl[iScIx]) {
									break;
								}
							}
							// The search stops at the last step. A changed index stores the sample
							// and rescales instead of drawing it directly.
							iScIx = Math.Min(iScIx, scVl.Length - 1);
							if (iScIx != chrt.ScaleIndex) {
								chrt.UpdateData(data);
								chrt.ScaleIndex = iScIx;
								SetChartScale(chrt);
								return;
							}
						}
					}
					chrt.UpdateChart(data);
				} else if (all) {
					chrt.UpdateData(data);
				}
			}
			// Sorts the pid and date arrays as a pair, keyed on pids when the grid is sorted by
			// pid and on dates otherwise.
			void SortPidsDates(int[] pids, DateTime?[] dates) {
				if (iSortActive == coPid.Index) {
					Array.Sort(pids, dates, oCompareDate);
					return;
				}
				Array.Sort(dates, pids, oCompareDate);
			}

            // Sorts when rows changed, or when extended values may have moved the sort column.
            // Columns up to coDate and coPpid do not change between ticks, so they never trigger a
            // sort here.
            if (bSortActive_ && (bSort || bExtCMod && iSortActive > coDate.Index && iSortActive != coPpid.Index)) {
				dgActive.Sort(oDgcActive);
			}

            // Brings a requested column into view by making it current at row 0. The prior
            // selection and horizontal offset are then restored, and the request is cleared after
            // one use.
            if (iScrollCol >= 0 && dgActive.DisplayedColumnCount(true) > 1) {
    			var cells = dgActive.SelectedCells;
				if (dgActive.Columns[iScrollCol].Visible) {
					dgActive.CurrentCell = dgActive[iScrollCol, 0];
				}
				int nWidth = dgActive.HorizontalScrollingOffset;
				dgActive.ClearSelection();
				foreach (DataGridViewCell cell in cells) {
					cell.Selected = true;
				}
				dgActive.FirstDisplayedScrollingRowIndex = 0;
				dgActive.HorizontalScrollingOffset = nWidth;
			}
			iScrollCol = -1;

			if (oSysState != null) {
				for (int ii = 0; ii < chartAll.Length; ii++) {
					if ((oSysState.ChartLabel(ii) & EChartLa.MaskValue) != 0) {
						oSysState.SetChartLabel(ii);
					}
				}
			}

			// The bulk recolouring holds seWatchProc once for all rows, so each call passes false.
			if (bWtResetActive) {
				seWatchProc.Wait();
				foreach (CActive active in loActive) {
					SetRowWatchColor(active.Pid.Pids, active.DgvRow, false);
				}
				seWatchProc.Release();
			}

			if (loWatchProc.Count != nWtPrc && oWatchProc != null) {
				oWatchProc.ProcExited();
			}
			// Combines the watched column over all watched processes by the value's runtime type.
			// The -1 markers count as 0. A watched pid without a row means it was ignored, which
			// cancels the watch. With continue set and several targets, the sum is averaged: 10,
			// 20 and 0 give 10, and an int sum becomes a long.
			if (bWtChg) {		// 監視してプロセス存在中
				DataGridViewColumn col = oaNumColumn[nWt];
				int nColIdx = col.Index;
				seWatchProc.Wait();
				object oValue = null;
				bool bRem = false;	// 監視対象の無視が設定された
				foreach (CProc proc in loWatchProc) {
					int pid = proc.Pid;
					CActive active =
						loActive.Find((CActive o) => o.Pid.Pids[0] == pid);
					bRem = active == null;
					if (bRem) {
						break;
					}
					object dgValue = active.DgvRow.Cells[nColIdx].Value;
					if (dgValue != null) {
						if (col == coCpu && (float)dgValue < 0) {	// 子プロセスが一時的に -1
							dgValue = 0f;
						} else if (col == coCpuUserDelta
						|| col == coCpuKernelDelta || col == coCpuTatalDelta) {		// 子プロセスが一時的に -1
							if ((double)dgValue < 0) {
								dgValue = 0.0;
							}
						}
						if (oValue == null) {
							oValue = dgValue;
						} else if (oValue is int) {
							oValue = (int)oValue + (int)dgValue;
						} else if (oValue is uint) {
							oValue = (uint)oValue + (uint)dgValue;
						} else if (oValue is long) {
							oValue = (long)oValue + (long)dgValue;
						} else if (oValue is ulong) {
							oValue = (ulong)oValue + (ulong)dgValue;
						} else if (oValue is float) {
							oValue = (float)oValue + (float)dgValue;
						} else if (oValue is double) {
							oValue = (double)oValue + (double)dgValue;
						} else if (oValue is TimeSpan) {
							oValue = (TimeSpan)oValue + (TimeSpan)dgValue;
						} else if (CMy.DevEnv) {
							MsgBoxA.MBox("bUpdateList(): WatchProc: dgActive value type: " + dgValue.GetType().Name);
						}
					}
				}
				uint nWatch = (uint)loWatchProc.Count;
				if (oValue != null && nWatch > 1 && oWatchProc.cxContinue.Checked) {
					if (oValue is int) {
						oValue = (int)oValue / (long)nWatch;
					} else if (oValue is uint) {
						oValue = (uint)oValue / nWatch;
					} else if (oValue is long) {
						oValue = (long)oValue / (long)nWatch;
					} else if (oValue is ulong) {
						oValue = (ulong)oValue / nWatch;
					} else if (oValue is float) {
						oValue = (float)oValue / nWatch;
					} else if (oValue is double) {
						oValue = (double)oValue / nWatch;
					} else if (oValue is TimeSpan) {
						TimeSpan ts = (TimeSpan)oValue;
						oValue = TimeSpan.FromSeconds(ts.TotalSeconds / nWatch);
					}
				}
				seWatchProc.Release();
				if (bRem) {
					string _msg = "対象が無視に設定されました。監視を解除します。";
					oWatchProc.ShowMsgAndCancel(_msg, true, EWatchSts.ChangeMain);
				} else {
					oWatchProc.UpdateValue(oValue, nWt, sep, bByTimer);
				}
			}
			// The system watch takes the chart's history when its own chart is empty and was not
			// cleared on purpose; otherwise it gets the current value.
			if (bSysWt) {
				if (chartWatchSys.DataCount != 0) {
					bWatchDataClear = false;
				}
				bool copied = false;
				if (chartWatchSys.DataCount == 0 && !bWatchDataClear) {
					copied = CopyChartSys(eWt, chartWatchSys, oWatchSysStg.Scale);
				}
				if (!copied) {
					oWatchSys.UpdateValue(WatchValue(eWt), nWt, sep, bByTimer);
				}
			}
            // Walks backwards so monitors closed on request can leave the list. Monitors with no
            // objects get cached system chart history copied into empty item charts before the
            // update.
            for (int i = loMonitor.Count - 1; i >= 0; i--) {
				CMonitor mn = loMonitor[i];
				if (mn.Form.CloseReq) {
					mn.Form.Close();
					continue;
				}
				bool bA = mn.Obj.Count == 0;
				if (!bA) {
					mn.Form.bMoniDataClear = false;
				}
				if (bA && !mn.Form.bMoniDataClear) {
					// キャッシュに残ったデータの転送
					foreach (CMoniItem item in mn.Items) {
						if (item.Chart.DataCount == 0 &&
						CopyChartSys((EWatchSys)item.Monitor, item.Chart, item.Scale)) {
							item.Chart.DataCount--;
						}
					}
				}
				mn.Form.UpdateValue(sep, bByTimer);
			}
            // Fourier and statistics windows refresh only when set to follow the data.
            foreach (ufFourier form in ufFourier.loFourier) {
				if (form.AutoUpdateData) {
					form.UpdateData();
				}
			}
            foreach (ufStatistics form in ufStatistics.loStatistics) {
				if (form.AutoUpdateData) {
					form.UpdateData();
				}
			}
			string sMsg = null;
			// During the exit shutdown wait, the count is the watched processes; otherwise it is
			// the processes listed. The separator is cleared in both branches, so it is applied in
			// one pass only.
			int nProc = eWatchState == EWatchState.ExitShutdown ? loWatchProc.Count : nCountProcess;
			if (eWatchState == EWatchState.None
			|| eWatchState == EWatchState.ExitShutdown) {
				chartSep = null;
				ProcTimerExecute(nProc, bByTimer, ref sMsg);
			} else if (eWatchState >= EWatchState.Setting) {
				sMsg = (bSysWt ? oWatchSys : oWatchProc).WatchProc();
				chartSep = null;
			}

			// ステータスの表示
			if (dtUpdNow > dtStatus) {
				// Without another message, the status shows how many processes are still awaited.
				if (sMsg == null && nProc != 0) {
					sMsg = $"プロセスの終了を待っています。（残り {nProc:#,0}）";
				}
				if (sMsg != null) {
					WriteLabelStatus(sMsg);
				}
			}
			if (cxNotBattery.Enabled && cxNotBattery.CheckState != CheckState.Checked) {
				ProcBattery();
			}

			// Only timed passes store the snapshot, so deltas always span a timer interval.
			// Outside extended mode it is null, so the next extended pass starts without deltas.
			// The disk and network flags gate their charts on the next pass.
			if (bByTimer) {							// table update
				loPrevProcInfo = bExtAct ? loProcInfo : null;
				bPerfDisk = bExtsPhDisk;
				bPerfNet = bPfNt;
			}
			// Fit requests last one pass, and clearing the guard lets the next call run.
			bScaleFit = false;
			bUpdateListing = false;
			dgActive.ResumeLayout();
			ResumeLayout();
			return true;
		}
	}
}
