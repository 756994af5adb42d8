/*
 * Builds the text and actions behind the main window's menu commands: ranking the top processes
 * for a chosen load chart, exporting a chart's sample history with its minimum and maximum, and
 * restarting the program. TopProc sorts the shared loProcInfo list in place, so later readers see
 * it in the new order. ChartDataString walks a chart's ring buffer from oldest to newest retained
 * sample. Restart saves settings, starts a new instance, and closes this one only if that launch
 * succeeded. A display-change handler unsubscribes itself, compares the raw DPI with the startup
 * value, asks the user when needed, and calls Restart.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;
using Library;
using static Library.ProcessInfo;
using Microsoft.Win32;
using SW = System.Windows;

namespace WellaRex
{
    partial class ufWellaRex : Form
    {
        /// <summary>
        /// Returns up to nTop lines of "id name value" for the chart's metric, or null when nothing
        /// qualifies; unknown charts throw.
        /// </summary>
        string TopProc(int nTop, Library.StripChart chart, double multi, string unit)
        {
            // Without administrator rights the network chart gets a fixed notice instead of a
            // ranking.
            if(!CMy.Administrator && chart == chartNet) {	// ネットワーク
                return csRequireAdmin;
            }
            // fnCoef reads the same field the sort used, so the printed value matches the ranking
            // order.
            Func<ProcessInformation, double> fnCoef;
            if(chart == chartCpu) {             // CPU
                loProcInfo.Sort((a, b) => b.PercentProcessorTime.CompareTo(a.PercentProcessorTime));
                fnCoef = new Func<ProcessInformation, double>(a => a.PercentProcessorTime);
            }
            else if(chart == chartPhys) {       // Phys
                loProcInfo.Sort((a, b) => b.WorkingSetPrivate.CompareTo(a.WorkingSetPrivate));
                fnCoef = new Func<ProcessInformation, double>(a => a.WorkingSetPrivate);
            }
            else if(chart == chartCommit) {     // Commit
                loProcInfo.Sort((a, b) => b.PageFileBytes.CompareTo(a.PageFileBytes));
                fnCoef = new Func<ProcessInformation, double>(a => a.PageFileBytes);
            }
            else if(chart == chartIo) {         // IO
                loProcInfo.Sort((a, b) => b.IOBytesPerSec.CompareTo(a.IOBytesPerSec));
                fnCoef = new Func<ProcessInformation, double>(a => a.IOBytesPerSec);
            }
            else if(chart == chartDisk) {       // Disk
                loProcInfo.Sort((a, b) => b.PercentDiskTime.CompareTo(a.PercentDiskTime));
                fnCoef = new Func<ProcessInformation, double>(a => a.PercentDiskTime);
            }
            else if(chart == chartNet) {        // Net
                loProcInfo.Sort((a, b) => b.BytesPerSec.CompareTo(a.BytesPerSec));
                fnCoef = new Func<ProcessInformation, double>(a => a.BytesPerSec);
            }
            else
                throw new Exception("TopProc(): unknown chart.");

            string sTop = null;
            int top = loProcInfo.Count;
            // Entries whose UniqueProcessId is 0 are skipped and do not count toward nTop, so the
            // loop may scan the whole list to fill nTop lines.
            for(int n = 0, i = 0; i < top && n < nTop; i++) {
                ProcessInformation pi = loProcInfo[i];
                if(pi.UniqueProcessId != 0) {
                    double d = fnCoef(pi);
                    // A zero or negative value prints as a bare "-" line but still uses one of the
                    // nTop slots.
                    if(d <= 0)
                        sTop = (sTop == null ? "-" : sTop + "\r\n-");
                    else {
                        // CPU values are shown as-is with two decimals; every other metric is
                        // scaled by multi and shortened with K/M/G prefixes.
                        string s = (chart == chartCpu ?
                            string.Format("{0:#,0.00} {1}", d, unit) :
                            sLucidSizeA(d * multi, 1024, 1000, unit, csCoefFormat));
                        // A negative id prints nothing for the id but keeps the leading space
                        // before the name.
                        sTop += (sTop == null ? null : "\r\n") +
                            (pi.UniqueProcessId < 0 ? null : string.Format("{0}", pi.UniqueProcessId)) +
                            " " + Path.GetFileNameWithoutExtension(pi.ProcessName) + " " + s;
                    }
                    n++;
                }
            }
            return sTop;
        }

        /// <summary>
        /// Divides dSize by dKilo until it is no larger than dMax, then appends the matching prefix
        /// letter. Example: 2048 with kilo 1024, max 1000 and unit "B" is divided once to 2, giving
        /// "2 KB". With no division the unit follows after a space, or is left off when sUnit is
        /// null.
        /// </summary>
        internal static string sLucidSizeA(double dSize, double dKilo, double dMax, string sUnit = null, string sFormat = "#,0")
        {
            double kMax = dSize;
            int nm = 0;
            // After eight divisions the loop stops and the last letter is used even if the value
            // is still above dMax.
            for(; nm < "KMGTPEZY".Length; nm++) {
                if(kMax <= dMax)
                    break;
                kMax /= dKilo;
            }
            string sSize = kMax.ToString(sFormat);
            if(nm == 0) {
                if(sUnit != null)
                    sSize += " " + sUnit;
            }
            else
                sSize += string.Format(" {0}{1}", "KMGTPEZY"[nm - 1], sUnit);
            return sSize;
        }

        /// <summary>
        /// Formats one row per sample, "MM/dd HH:mm:ss" then the delimited values and any Info
        /// text, and reports in minMax the times and values of the smallest and largest sample.
        /// Returns null with minMax null when the chart holds no data.
        /// </summary>
        internal static string ChartDataString(Library.StripChart chrt, bool full, float coef, string fmt,
            string dlm, string spr, out bool bsp, out string minMax)
        {
            int n = chrt.DataCount;
            int len = chrt.DataLen;
            int wid = chrt.cWidth;
            bool dbl = chrt.DblData;
            Library.StripChart.CData[] Dt = chrt.Data;
            // A coef of 0 means the values are seconds, printed as TimeSpan with fmt; a coef of 1
            // prints them unchanged; any other coef divides them first.
            bool ts = (coef == 0);
            Func<float, string> ValStr = (ch) => ts ?
                TimeSpan.FromSeconds(ch).ToString(fmt) : ch.ToString(fmt);
            bool san = !ts && coef != 1;

            bsp = false;
            minMax = null;
            Library.StripChart.CData DtMin = null, DtMax = null;
            float chMin = 0, chMax = 0;
            if(n == 0)
                return null;
            int cnt;
            // Data holds DataLen slots and DataCount is the total written, so at most DataLen are
            // retained; full exports all retained samples, otherwise only as many as the chart is
            // wide.
            if(n <= len)
                cnt = (full ? n : Math.Min(wid, n));
            else
                cnt = (full ? len : Math.Min(wid, len));
            // dp starts the window at the oldest wanted sample. Example: len 100, n 250, wid 60,
            // not full gives cnt 60 and dp 190, so slots 90..99 then 0..49 are read, oldest first.
            int dp = n - cnt;
            StringBuilder sb = new StringBuilder(2048);
            for(int i = 0; i < cnt; i++) {
                Library.StripChart.CData D = Dt[(i + dp) % len];
                // Every sample Tag must be a CSCDataTag or this cast throws.
                CSCDataTag T = (CSCDataTag)D.Tag;
                float c0 = D.Value0, c1 = D.Value1;
                // A NaN in either series marks a break: bsp is set and the row becomes the
                // separator text, or spr when the tag has no separator info.
                if(float.IsNaN(c0) || (dbl && float.IsNaN(c1))) {
                    bsp = true;
                    sb.Append(T.Sep != 0 && T.Info != null ? "----- " + T.Info : spr);
                }
                else {
                    sb.Append(T.Date.ToString("MM/dd HH:mm:ss"));
                    if(san) c0 /= coef;
                    sb.Append(dlm).Append(ValStr(c0));
                    if(dbl) {
                        if(san) c1 /= coef;
                        sb.Append(dlm).Append(ValStr(c1));
                        // For two-series charts the minimum and maximum are judged on the sum of
                        // both scaled values.
                        c0 += c1;
                    }
                    if(T.Info != null)
                        sb.Append(dlm).Append(T.Info.Replace("\r\n", ", "));
                    // Strict comparisons keep the earliest sample when several share the minimum
                    // or maximum.
                    if(DtMin == null || c0 < chMin) {
                        chMin = c0;
                        DtMin = D;
                    }
                    if(DtMax == null || c0 > chMax) {
                        chMax = c0;
                        DtMax = D;
                    }
                }
                sb.Append("\r\n");
            }
            if(DtMin != null) {
                DateTime dt0 = ((CSCDataTag)DtMin.Tag).Date;
                DateTime dt1 = ((CSCDataTag)DtMax.Tag).Date;
                minMax = "最小 " + dt0.ToString("MM/dd HH:mm:ss") + " " + ValStr(chMin) +
                    "、最大 " + dt1.ToString("MM/dd HH:mm:ss") + " " + ValStr(chMax);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Double-precision counterpart for StripChartDbl charts, with the same row layout,
        /// windowing, coef rules and min/max tracking as the float overload.
        /// </summary>
        internal static string ChartDataString(StripChartDbl chrt, bool full, double coef, string fmt,
            string dlm, string spr, out bool bsp, out string minMax)
        {
            int n = chrt.DataCount;
            int len = chrt.DataLen;
            int wid = chrt.cWidth;
            bool dbl = chrt.DblData;
            StripChartDbl.CData[] Dt = chrt.Data;
            bool ts = (coef == 0);
            Func<double, string> ValStr = (ch) => ts ?
                TimeSpan.FromSeconds(ch).ToString(fmt) : ch.ToString(fmt);
            bool san = !ts && coef != 1;

            bsp = false;
            minMax = null;
            StripChartDbl.CData DtMin = null, DtMax = null;
            double chMin = 0, chMax = 0;
            if(n == 0)
                return null;
            int cnt;
            if(n <= len)
                cnt = (full ? n : Math.Min(wid, n));
            else
                cnt = (full ? len : Math.Min(wid, len));
            // Same window start as the float overload: the last cnt of the n samples, read modulo
            // len.
            int dp = n - cnt;
            StringBuilder sb = new StringBuilder(2048);
            for(int i = 0; i < cnt; i++) {
                StripChartDbl.CData D = Dt[(i + dp) % len];
                CSCDataTag T = (CSCDataTag)D.Tag;
                double c0 = D.Value0, c1 = D.Value1;
                if(double.IsNaN(c0) || (dbl && double.IsNaN(c1))) {
                    bsp = true;
                    sb.Append(T.Sep != 0 && T.Info != null ? "----- " + T.Info : spr);
                }
                else {
                    sb.Append(T.Date.ToString("MM/dd HH:mm:ss"));
                    if(san) c0 /= coef;
                    sb.Append(dlm).Append(ValStr(c0));
                    if(dbl) {
                        if(san) c1 /= coef;
                        sb.Append(dlm).Append(ValStr(c1));
                        c0 += c1;
                    }
                    if(T.Info != null)
                        sb.Append(dlm).Append(T.Info.Replace("\r\n", ", "));
                    if(DtMin == null || c0 < chMin) {
                        chMin = c0;
                        DtMin = D;
                    }
                    if(DtMax == null || c0 > chMax) {
                        chMax = c0;
                        DtMax = D;
                    }
                }
                sb.Append("\r\n");
            }
            if(DtMin != null) {
                DateTime dt0 = ((CSCDataTag)DtMin.Tag).Date;
                DateTime dt1 = ((CSCDataTag)DtMax.Tag).Date;
                minMax = "最小 " + dt0.ToString("MM/dd HH:mm:ss") + " " + ValStr(chMin) +
                    "、最大 " + dt1.ToString("MM/dd HH:mm:ss") + " " + ValStr(chMax);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Starts a new instance and closes this one; error is null on success, otherwise the form
        /// is put back as it was. runAs switches privilege level: an administrator instance
        /// restarts as the desktop user, and any other instance asks for elevation.
        /// </summary>
        void Restart(bool runAs, out string error)
        {
            bool bEnabled = tmUpdateView.Enabled;
            // The view timer is stopped during the restart and restarted only if the launch fails
            // and it was running before.
            tmUpdateView.Stop();

            bool bIgnoreSave = cxIgnoreSave.Checked;
            if(!bIgnoreSave) {
                // Settings are written only when the oMode form is absent or disposed.
                if(oMode == null || oMode.IsDisposed) {
                    SaveIniData(true, cxIgnoreNotShare.Checked);
                    WriteIniFile();
                }
            }

            bool ignI = bIgnoreInterrrupt;
            // Both flags are set before launch so they are already in effect when Close() runs;
            // the failure branch restores them.
            bIgnoreInterrrupt = true;
            cxIgnoreSave.Checked = true;
            // "-wait" is always passed; the other switches carry bPermitDuplicate, bPriority and
            // one letter chosen by iMode, which is left out when iMode is negative.
            string arg = "-wait" + (WellaRex.bPermitDuplicate ? " -z" : null) + (WellaRex.bPriority ? null : " -priority") +
                (iMode < 0 ? null : string.Format(" -{0}", "shlrdp"[iMode]));
            string exe = Application.ExecutablePath;
            if(runAs) {     // 管理者として実行 - Open As
                if(CMy.Administrator) {
                    // Returning to a normal user needs CMy.Elevated; otherwise the previous user
                    // is unknown and an error text is returned.
                    if(!CMy.Elevated)
                        error = "昇格していない、または、昇格前の権限（ユーザ）が不明なため、戻せません。";
                    else {          // 非昇格ユーザで起動する
                        if(Principal.RunAsDesktopUser(exe, arg))
                            error = null;
                        else {
                            error = Win32Api.W32.sLastWin32Error();     // may be null
                            if(string.IsNullOrEmpty(error))
                                error = "RunAsDesktopUser()";
                        }
                    }
                }
                else {
                    // The "RunAs" verb makes the shell ask for elevation; declining it throws, and
                    // the message becomes the error.
                    ProcessStartInfo pi = new ProcessStartInfo {
                        FileName = exe,
                        Arguments = arg,
                        Verb = "RunAs",
                    };
                    Process p = null;
                    try {
                        p = Process.Start(pi);
                        error = null;
                    }
                    catch(Exception ex) {
                        error = ex.Message;
                    }
                    finally {
                        // Only the Process handle is released; the started instance keeps running.
                        if(p != null) p.Dispose();
                    }
                }
            }
            else {                          // Open
                Process p = null;
                try {
                    p = Process.Start(exe, arg);
                    error = null;
                }
                catch(Exception ex) {
                    error = ex.Message;
                }
                finally {
                    if(p != null) p.Dispose();
                }
            }

            if(error == null) {     // 起動できた場合
                Close();
            }
            else {
                cxIgnoreSave.Checked = bIgnoreSave;
                bIgnoreInterrrupt = ignI;
                if(bEnabled) {
                    // On failure a separator labelled as a failed restart is added to all charts
                    // before sampling resumes.
                    SetChartSep(EChartSep.All, "再起動失敗");
                    tmUpdateView.Start();
                }
            }
        }

        internal bool StandbyAoAcAcMsgResCancel(IWin32Window owner)
        {
            if(bAoAc && iMode == 0) {
                _ = Win32Api.W32.GetPowerStatus().PowerLineStatus;
            }
            return false;
        }

        /// <summary>
        /// Unsubscribing first means further display events are not handled while the dialog or
        /// delay runs. The body runs on the UI thread through Invoke. The handler resubscribes only
        /// when no restart was made.
        /// </summary>
        internal void SystemEventsDisplaySettingsChanged(object sender, EventArgs e)
        {
            SystemEvents.DisplaySettingsChanged -= SystemEventsDisplaySettingsChanged;
            bool ok = (InvokeRequired) ?
                (bool)Invoke(new Func<object, EventArgs, bool>(SystemEventsDisplaySettingsChangedBody), sender, e) :
                SystemEventsDisplaySettingsChangedBody(sender, e);

            if(!ok)
                SystemEvents.DisplaySettingsChanged += SystemEventsDisplaySettingsChanged;
        }

        /// <summary>
        /// Returns true only when a restart was launched.
        /// </summary>
        private bool SystemEventsDisplaySettingsChangedBody(object sender, EventArgs e)
        {
            DateTime dtStart = DateTime.Now;
            string error;
            // If the raw DPI cannot be read the change is ignored, and the error is shown only in
            // the development environment.
            int dpi = WellaRex.ScreenDpi(null, Win32Api.W32.MDT_DPI.RAW, out error);
            if(error != null) {
                if(CMy.DevEnv) {
                    Library.MsgBoxA.MBox("SystemEventsDisplaySettingsChanged(): ScreenDpi(): " + error);
                }
                return false;
            }
            if(dpi == WellaRex.DpiRaw)
                return false;

            int dpiPrev = WellaRex.DpiRaw;
            WellaRex.DpiRaw = dpi;
            // Going back to the startup DPI needs no restart, so ok starts false and no dialog is
            // built.
            bool bStart = (dpi == WellaRex.DpiRawStart);
            bool ok = !bStart; 
            if(ctMenu != null && !ctMenu.IsDisposed) {
                ctMenu.Close();
            }

            bool watch = eWatchState > EWatchState.Standby;
            // The info text gives the startup scale and the scale implied now. Example: 150 % at
            // 144 dpi raw, now 96 dpi raw, reports 150 × 144 / 96 = 225 %.
            float scl = WellaRex.DpiScale * 100;
            string Inf() {
                return error ?? "\r\n\r\n（参考）\r\n" +
                    string.Format("起動時(EFFECTIVE) {0} dpi、", WellaRex.DpiEffective) +
                    string.Format("RAW {0} dpi、", WellaRex.DpiRawStart) +
                    string.Format("スケール {0} %\r\n", (int)Math.Round(scl)) +
                    string.Format("変更前 RAW {0} dpi、", dpiPrev) +
                    string.Format("現在 RAW {0} dpi、", dpi) +
                    string.Format("スケール {0} %", (int)Math.Round(scl * WellaRex.DpiRawStart / dpi));
            }

            string caption = null;
            if(ok) {
                // While watching or scheduled the user is always asked; otherwise only while
                // bDpiConfirm is set, and with it cleared the restart goes ahead without a dialog.
                if(watch || bSchedule) {
                    caption = "ディスプレイの解像度が変わり、表示が整合しなくなりました。\r\n" +
                        "現在"+ (watch ? "監視" : "予約") + "中です。中止して再起動します。" + Inf();
                }
                else if(bDpiConfirm) {
                    caption = "ディスプレイの解像度が変わり、表示が整合しなくなりました。再起動します。" +
                        "（Shift を押しながら［OK］すると、監視中、予約中を除き、" +
                        "今後、このメッセージを省略し直ちに再起動します）" + Inf();
                }
            }
            if(caption != null) {
                if(Library.MsgBoxA.MBox(caption, bStart ? Library.MsgBoxA.MBBtns.OK : Library.MsgBoxA.MBBtns.OKCancel) == DialogResult.OK) {
                    // Holding Shift alone on OK clears bDpiConfirm, so later changes restart
                    // without asking unless watching or scheduled.
                    if(!watch && !bSchedule && bDpiConfirm) {
                        bDpiConfirm = (Control.ModifierKeys != Keys.Shift);
                    }
                }
                else
                    ok = false;
            }

            // Waits until at least 5 s have passed since the event, plus a random 0–4999 ms; the
            // Wait blocks the calling thread, here the UI thread.
            double ms = (DateTime.Now - dtStart).TotalMilliseconds;
            if(ms < 5000)
                WellaRex.Delay(5000 - ms + new Random().Next(5000)).Wait();

            if(ok) {
                Restart(false, out error);
                ok = (error == null);
                if(error != null) {
                    if(caption != null)
                        Library.MsgBoxA.MBox("再起動できません。\r\n\r\n" + error);
                }
            }
            if(!ok) {
                // Hiding and showing the tray icon puts it back in the notification area; this is
                // done only when it was already visible.
                if(niWellaRex.Visible) {  // Visible == true のときだけ設定
                    niWellaRex.Visible = false;
                    niWellaRex.Visible = true;
                }
            }
            return ok;
        }

        private void SetForDpiScalingIf()
        {
            if(!WellaRex.DpiScaling)
                return;

            // Fixed layout sizes are scaled by DpiScl only when DPI scaling is on; the rest is
            // left to the shared helper.
            tabWellaRex.ItemSize = new Size(DpiScl(58), DpiScl(19));
            rtHelp.Height = DpiScl((int)Math.Round(1299.9));
            WellaRex.SetForDpiScalingIf(this, false);
        }

        internal void SetChartEnabled(bool show)
        {
            // With the system-state view active, each chart follows its flag in oSysState.Chart,
            // or all charts stay enabled when bChartAllData is set. Otherwise only the CPU chart
            // and chartRight are enabled, and only while show is true.
            EChart eCht = (bSysState ? oSysState.Chart : EChart.None);
            Func<StripChartEx, EChart, bool> Ena = (ch, eC) =>
                bSysState ?
                    bChartAllData || (show && eCht.HasFlag(eC)) :
                    (show && (ch == chartCpu || chartRight == ch));

            chartCpu.Enabled = Ena(chartCpu, EChart.CPU);
            chartPhys.Enabled = Ena(chartPhys, EChart.Phys);
            chartCommit.Enabled = Ena(chartCommit, EChart.Commit);
            chartIo.Enabled = Ena(chartIo, EChart.IO);
            chartDisk.Enabled = Ena(chartDisk, EChart.Disk);
            chartNet.Enabled = Ena(chartNet, EChart.Net);
        }

        protected override void Dispose(bool disposing)
        {
            // Standard Windows Forms disposal: designer components are released before the base
            // form.
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
