/*
 * Builds the chart tooltips, handles mouse and double-click input on chart panels, changes chart
 * vertical scales, and formats time spans and label text for the main form. Charts are drawn in
 * one of two places. The first is the form's own pnCpu plus a shared pnRight that shows one
 * selected chart. The second is the per-chart panels of the separate system-state window. Methods
 * check bSysState and oSysState to decide which set to update. A scale change goes from
 * PanelMouseUp or FitChartScale into SetChartScale, which redraws and then rebuilds tooltips
 * through SetChartTooltip, so tooltip text follows the current scale index. bForegroundWin brings
 * a window to the front through Win32 calls.
 */
using System;
using System.Windows.Forms;
using Library;
using Win32Api;
using Ca = Library.CCmnApp;

using static Library.CmnApp_Cs;
using static Library.Common_Cs;

namespace WellaRex
{
    partial class ufWellaRex
    {
        /* ********************** チャート設定 begin ********************** */
        internal void SetChartTooltip()
        {
            // bCreated is true only when system-state mode is on and its window already exists;
            // only then do the window's panels get tooltips.
            bool bCreated = bSysState && oSysState != null;
            // With no CPU chart, or with charts hidden, every tooltip is removed and no text is
            // built.
            if (chartCpu == null || !bShowChart)
            {
                if (bCreated)
                {
                    Control cn = oSysState.pnCpu;
                    // In the system-state window, only visible panels are unset.
                    if (cn.Visible) TipA.bUnsetTooltip(cn);
                    foreach (StripChartEx cx in chartRights)
                    {
                        cn = cx.cntrl;
                        if (cn != null && cn.Visible) TipA.bUnsetTooltip(cn);
                    }
                }
                // The form's own two panels are cleared in this branch whatever the mode.
                TipA.bUnsetTooltip(pnCpu);
                TipA.bUnsetTooltip(pnRight);
                return;
            }

            string sCpu = null, sRight = null, sLen;
            // Returns the suffix naming how the scale is chosen, or null to append nothing.
            // Log-scaled charts and Manual mode get no suffix. When the global eScaleMode is
            // Individual, the chart's own ScaleMode decides; otherwise the global mode applies to
            // every chart. The default branch covers Auto and any other value.
            string SclMode(StripChartEx cht)
            {
                if (cht.ScaleLog) return null;
                EScaleMode m = (eScaleMode == EScaleMode.Individual ? cht.ScaleMode : eScaleMode);
                switch (m)
                {
                    case EScaleMode.SemiAuto: return "（半自動）";
                    case EScaleMode.Manual: return null;
                    default: return "（自動）";
                }
            }
            // Fills oPerfInfo; a failure is reported in a message box only when CMy.DevEnv is set
            // and is otherwise ignored.
            void GetPerfInfo()
            {
                if (!W32.GetPerformanceInfo(oPerfInfo, oPerfInfo.cb) && CMy.DevEnv)
                    MsgBoxA.MBox("GetPerformanceInfo(): " + W32.sLastWin32Error());
            }

            // sLen is the horizontal-span line appended to every tooltip, and it is derived from
            // the CPU chart's width.
            sLen = "\r\n横 " + ChartTimeString(chartCpu.cWidth, true);
            // The range text uses the same ScaleIndex that selects from ScaleValueCpu, so
            // ScaleTxtCpu and ScaleValueCpu must stay index-aligned.
            sCpu = "CPU（上:User、下:Kernel）\r\n縦 0 ～ " + StripChartEx.ScaleTxtCpu[chartCpu.ScaleIndex] + sLen;
            if (bCreated && oSysState.pnCpu.Visible) TipA.SetTooltip(oSysState.pnCpu, sCpu);
            // In system-state mode every right-hand chart gets its text. In main-form mode only
            // the branch matching chartRight runs, so sRight ends up holding the text for the
            // chart shown in pnRight.
            if (bCreated || chartRight == chartPhys)
            {
                // A zero PageSize marks performance info as not yet fetched, so it is fetched here
                // before the GB figure is formatted.
                if (oPerfInfo.PageSize == UIntPtr.Zero) GetPerfInfo();
                // Memory charts always span 0 to 100 percent, with the size shown to two decimals.
                sRight = $"物理メモリー\r\n縦 0 ～ 100 %({fPhysMemory:0.00} GB)" + sLen;
                if (bCreated && oSysState.pnPhys.Visible) TipA.SetTooltip(oSysState.pnPhys, sRight);
            }
            if (bCreated || chartRight == chartCommit)
            {
                if (oPerfInfo.PageSize == UIntPtr.Zero) GetPerfInfo();
                sRight = $"コミット・チャージ\r\n縦 0 ～ 100 %({fCommitCharge:0.00} GB)" + sLen;
                if (bCreated && oSysState.pnCommit.Visible) TipA.SetTooltip(oSysState.pnCommit, sRight);
            }
            if (bCreated || chartRight == chartIo)
            {
                // The range text is either a log range in powers of ten from ScaleLogMin to
                // ScaleLogMax, or 0 up to ScaleTxt[ScaleIndex], followed by the scale-mode suffix.
                sRight = "入出力（上:入力+他、下:出力）\r\n縦 " +
                    (chartIo.ScaleLog ? $"対数 10E{chartIo.ScaleLogMin} ～ 10E{chartIo.ScaleLogMax} B/s" :
                        "0 ～ " + StripChartEx.ScaleTxt[chartIo.ScaleIndex]) + SclMode(chartIo) + sLen;
                if (bCreated && oSysState.pnIo.Visible) TipA.SetTooltip(oSysState.pnIo, sRight);
            }
            if (bCreated || chartRight == chartDisk)
            {
                sRight = "ディスク（上:読、下:書）\r\n縦 " +
                    (chartDisk.ScaleLog ? $"対数 10E{chartDisk.ScaleLogMin} ～ 10E{chartDisk.ScaleLogMax} B/s" :
                        "0 ～ " + StripChartEx.ScaleTxt[chartDisk.ScaleIndex]) + SclMode(chartDisk) + sLen;
                if (bCreated && oSysState.pnDisk.Visible) TipA.SetTooltip(oSysState.pnDisk, sRight);
            }
            if (bCreated || chartRight == chartNet)
            {
                sRight = "ネット（上:受信、下:送信）\r\n縦 " +
                    (chartNet.ScaleLog ? $"対数 10E{chartNet.ScaleLogMin} ～ 10E{chartNet.ScaleLogMax} B/s" :
                        "0 ～ " + StripChartEx.ScaleTxt[chartNet.ScaleIndex]) + SclMode(chartNet) + sLen;
                if (bCreated && oSysState.pnNet.Visible) TipA.SetTooltip(oSysState.pnNet, sRight);
            }
            // In main-form mode pnRight gets the last sRight. If chartRight matched none of the
            // branches, sRight is still null.
            if (!bSysState)
            {
                TipA.SetTooltip(pnCpu, sCpu);
                TipA.SetTooltip(pnRight, sRight);
            }
        }
        /* ********************** チャート設定 end ********************** */

        string sBool(bool val) { return val ? "1" : "0"; }

        /// <summary>
        /// Turns null into an empty string and replaces every comma with §, so the result never
        /// contains a comma.
        /// </summary>
        string sText(string val)
        {
            if (val == null) return "";
            return val.Replace(',', '§');
        }

        /// <summary>
        /// Matches by reference against the chart fields; any other chart yields "???". The CPU
        /// label carries a trailing space.
        /// </summary>
        string ChartText(StripChart chrt)
        {
            if (chrt == chartCpu) return "CPU ";
            else if (chrt == chartPhys) return "メモリー";
            else if (chrt == chartCommit) return "コミット";
            else if (chrt == chartIo) return "入出力";
            else if (chrt == chartDisk) return "ディスク";
            else if (chrt == chartNet) return "ネット";
            return "???";
        }

        /* ********************** チャート設定 begin ********************** */
        void PanelMouseUp(object sender, MouseEventArgs e)
        {
            // A middle-button click with no modifier keys on a linear-scaled chart steps the scale
            // or fits it to the data.
            StripChartEx cht = ChartFromPanel(sender as Panel);

            // Returns early when the extended view is off, charts are hidden, the button is not
            // middle, the chart is log-scaled, or any modifier key is held.
            if (!bExtendActive || !bShowChart || e.Button != MouseButtons.Middle ||
                    cht.ScaleLog || ModifierKeys != 0) return;

            // When the global mode is Auto, it becomes Individual and each right-hand chart is
            // given Auto, so the other charts keep auto scaling while this one changes.
            EScaleMode scMode = eScaleMode;
            if (scMode == EScaleMode.Auto)
            {
                eScaleMode = EScaleMode.Individual;
                foreach (StripChartEx cx in chartRights) cx.ScaleMode = scMode;
            }
            // The clicked chart is switched to Manual so that the index chosen below stays in
            // effect.
            if (cht.ScaleMode == EScaleMode.Auto) cht.ScaleMode = EScaleMode.Manual;

            // The panel height is split into quarters. The top quarter raises the index, the
            // middle half fits the scale to the data, and the bottom quarter lowers the index.
            // With a height of 100, y 0–24 steps up, y 25–74 fits, and y 75–99 steps down.
            int y = e.Location.Y, h = ((Panel)sender).Height, ix = cht.ScaleIndex;
            if (y < h / 4) ix++;
            else if (y < h * 3 / 4) { FitChartScale(cht); return; }
            else ix--;

            // An index outside the matching array leaves the scale unchanged; the CPU chart uses
            // its own value array.
            if (ix >= 0 && ix < (cht == chartCpu ? StripChartEx.ScaleValueCpu : StripChartEx.ScaleValue).Length)
            {
                cht.ScaleIndex = ix;
                SetChartScale(cht);
            }
        }

        /// <summary>
        /// Focus entering the help text is moved to the help button.
        /// </summary>
        private void rtHelp_Enter(object sender, EventArgs e) { btHelp.Focus(); }

        /// <summary>
        /// These owner-draw handlers fall back to default rendering for headers, items and
        /// subitems.
        /// </summary>
        private void lvIgnore_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) { e.DrawDefault = true; }
        private void lvIgnore_DrawItem(object sender, DrawListViewItemEventArgs e) { e.DrawDefault = true; }
        private void lvIgnore_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) { e.DrawDefault = true; }

        /// <summary>
        /// Shows or hides the reset label and cxStrFrame together, keyed off the current
        /// laReset.Enabled.
        /// </summary>
        private void SwitchShowDevButtons()
        {
            bool b = !laReset.Enabled;
            laReset.Enabled = b;
            laReset.Visible = b;
            cxStrFrame.Visible = b;
        }

        /// <summary>
        /// Chooses a custom format from the largest nonzero component, where backslashes escape
        /// literal characters. For example, 90 seconds has Minutes 1, so it uses the
        /// minutes-and-seconds pattern and prints 1 and 30. The seconds pattern adds three fraction
        /// digits, and the pattern with days drops minutes' lower units.
        /// </summary>
        string TimeSpanStringB(TimeSpan span)
        {
            string s;
            if (span.Days != 0) s = "d\\日h\\時\\間m\\分";
            else if (span.Hours != 0) s = "h\\時\\間m\\分";
            else if (span.Minutes != 0) s = "m\\分s\\秒";
            else if (span.Seconds != 0) s = "s\\.fff\\秒";
            else s = "fff\\ミ\\リ\\秒";
            return span.ToString(s);
        }

        /// <summary>
        /// The unit is chosen by the largest nonzero component, but the value shown is the total in
        /// that unit, with two decimals and a thousands separator. For example, 90 seconds gives
        /// TotalMinutes 1.5, printed as "1.50". Spans under a second use milliseconds with one
        /// decimal.
        /// </summary>
        string TimeSpanStringC(TimeSpan span)
        {
            string s;
            if (span.Days != 0) s = $"{span.TotalDays:#,0.00} 日";
            else if (span.Hours != 0) s = $"{span.TotalHours:#,0.00} 時間";
            else if (span.Minutes != 0) s = $"{span.TotalMinutes:#,0.00} 分";
            else if (span.Seconds != 0) s = $"{span.TotalSeconds:#,0.00} 秒";
            else s = $"{span.TotalMilliseconds:#,0.0} ミリ秒";
            return s;
        }

        /// <summary>
        /// In extended mode with the system-state window in use but not shown, this turns charts
        /// and text on. Otherwise it toggles text, reading the current state from the window's
        /// ShowTextE in system-state mode. Outside extended mode it forces text on and switches
        /// extension on.
        /// </summary>
        private void laWait_DoubleClick(object sender, EventArgs e)
        {
            if (bExtendActive)
            {
                if (bSysState && (oSysState == null || !oSysState.Visible))
                {
                    bShowChart = true;
                    ShowHideChart(true, true);
                    bShowText = true;
                }
                else bShowText = !(bSysState ? oSysState.ShowTextE : bShowText);
            }
            else
            {
                bShowText = true;
                if (bSysState)
                {
                    bShowChart = true;
                    // Before the window exists, the setting goes to CSysState, which
                    // SetChartAndPanel copies into the new window.
                    if (oSysState == null) CSysState.ShowTextE = true; else oSysState.ShowTextE = true;
                }
                ExtendActive(true);
            }
        }

        /// <summary>
        /// Picks the process-list column that matches the panel's chart. Ctrl replaces it with
        /// coDate, and Shift makes FindProcessActCol select a process row. The form is then brought
        /// up on the wait tab.
        /// </summary>
        internal void PanelDoubleClick(object sender, EventArgs e)
        {
            Keys key = ModifierKeys;
            EChart chart = ChartFromPanel((Panel)sender).Chart;
            DataGridViewTextBoxColumn col =
                chart == EChart.CPU ? coCpu :
                chart == EChart.Phys ? coWsPrivate :
                chart == EChart.Commit ? coPrivate :
                chart == EChart.IO ? coIoTotalDelta :
                chart == EChart.Disk ? coDiskTotalDelta :
                chart == EChart.Net ? coNetTotalDelta : null;
            if ((key & Keys.Control) == Keys.Control) col = coDate;
            FindProcessActCol(col, (key & Keys.Shift) == Keys.Shift);

            if (tabWellaRex.SelectedTab != tpWait) tabWellaRex.SelectedTab = tpWait;
            // Calls Minimize(true) when the form is minimized or hidden, and otherwise just
            // activates it.
            if (WindowState == FormWindowState.Minimized || !Visible) Minimize(true);
            else Activate();
        }

        /// <summary>
        /// In system-state mode this toggles the chart on or off in the window. In main-form mode
        /// it makes the chart the one shown in pnRight.
        /// </summary>
        internal void SetChartShow(EDispItem eDisp, StripChartEx chart)
        {
            EChart enc = chart.Chart;

            bool bSet_ = false;
            if (bSysState)
            {
                // When the chart is the only one shown, the window is hidden rather than left
                // empty.
                if (oSysState.Chart == enc) { oSysState.Hide(); return; }   // 全て非表示
                // XOR flips this chart's bit; bSet_ records whether the chart is now shown, and
                // ChtCount is adjusted by one to match.
                oSysState.Chart ^= enc;
                bSet_ = (oSysState.Chart & enc) != 0;

                if (!bSet_ && !bChartAllData && !bMoniSys)
                {
                    if (oWatchSys == null || !oWatchSys.Visible) chart.DataCount = 0; // 採取なしの場合、クリア
                }
                oSysState.ChtCount += bSet_ ? 1 : -1;
                oSysState.SetForm(true);
                oSysState.UpdatePnSysPanel(enc);
            }
            else
            {
                // Selecting the item already shown does nothing.
                if (eDisp == eDispItem) return;
                if (!bChartAllData && !bMoniSys)
                {
                    if (oWatchSys == null || !oWatchSys.Visible) chartRight.DataCount = 0; // 採取なしの場合、クリア
                }
                bSet_ = true;
                eDispItem = eDisp;
            }
            SetChartEnabled(bShowChart);
            if (!bSet_ && !bChartAllData && !bMoniSys)
            {
                if (oWatchSys == null || !oWatchSys.Visible) chart.DataCount = 0; // 採取なしの場合、クリア
            }
            chart.RedrawChart();
            SetChartTooltip();
            // The list is refreshed only when a chart was added or switched in.
            if (bSet_) bUpdateListIf();
        }


        /// <summary>
        /// Clears the old header sort state only while color sort is off. Header visual styles stay
        /// on only when sorting is active without color sort. When neither is active, the sort
        /// header is painted with oColorPause, and iSortActive -1 stands for the top-left header
        /// cell.
        /// </summary>
        void SetColorSort(bool color)
        {
            if (iSortActive >= -1 && !bColorSort) SetDgActiveHeaderSortClear(iSortActive);
            bColorSort = color;
            dgActive.EnableHeadersVisualStyles = bSortActive_ && !bColorSort;
            SetDgActiveHeaderSort();
            if (!bColorSort && !bSortActive_)
            {
                if (iSortActive == -1) dgActive.TopLeftHeaderCell.Style.BackColor = oColorPause;
                else dgActive.Columns[iSortActive].HeaderCell.Style.BackColor = oColorPause;
            }
        }

        void OffShowText()
        {
            // Restores laWait's text from its Tag and sets the tooltip listing its click actions.
            laWait.Text = (string)laWait.Tag;
            TipA.SetTooltip(laWait,
                "クリック：選択解除\r\n" +
                "Shift+クリック：Idle 選択\r\n" +
                "Ctrl+クリック：先頭プロセス選択\r\n" +
                "ダブル・クリック：数値表示切替\r\n" +
                "中クリック：CPU Δ%、開始日時、切替\r\n" +
                "\u3000Shift+で強制拡張設定切替");
        }

        /* ********************** チャート設定 begin ********************** */
        private void PnCpuPaint(object sender, PaintEventArgs e) { if (chartCpu.Enabled) chartCpu.ChartPaint(sender, e); }
        /// <summary>
        /// Each paint and mouse handler forwards to its chart only while that chart is enabled.
        /// pnRight always forwards to whichever chart chartRight currently refers to.
        /// </summary>
        private void PnRightPaint(object sender, PaintEventArgs e) { if (chartRight.Enabled) chartRight.ChartPaint(sender, e); }
        private void PnPhysPaint(object sender, PaintEventArgs e) { if (chartPhys.Enabled) chartPhys.ChartPaint(sender, e); }
        private void PnCommitPaint(object sender, PaintEventArgs e) { if (chartCommit.Enabled) chartCommit.ChartPaint(sender, e); }
        private void PnIoPaint(object sender, PaintEventArgs e) { if (chartIo.Enabled) chartIo.ChartPaint(sender, e); }
        private void PnDiskPaint(object sender, PaintEventArgs e) { if (chartDisk.Enabled) chartDisk.ChartPaint(sender, e); }
        private void PnNetPaint(object sender, PaintEventArgs e) { if (chartNet.Enabled) chartNet.ChartPaint(sender, e); }

        private void PnRightMouseLeave(object sender, EventArgs e) { if (chartRight.Enabled) chartRight.ChartMouseLeave(sender, e); }
        private void PnRightMouseMove(object sender, MouseEventArgs e) { if (chartRight.Enabled) chartRight.ChartMouseMove(sender, e); }
        private void PnNetMouseLeave(object sender, EventArgs e) { if (chartNet.Enabled) chartNet.ChartMouseLeave(sender, e); }
        private void PnDiskMouseLeave(object sender, EventArgs e) { if (chartDisk.Enabled) chartDisk.ChartMouseLeave(sender, e); }
        private void PnIoMouseLeave(object sender, EventArgs e) { if (chartIo.Enabled) chartIo.ChartMouseLeave(sender, e); }
        private void PnCommitMouseLeave(object sender, EventArgs e) { if (chartCommit.Enabled) chartCommit.ChartMouseLeave(sender, e); }
        private void PnPhysMouseLeave(object sender, EventArgs e) { if (chartPhys.Enabled) chartPhys.ChartMouseLeave(sender, e); }
        private void PnCpuMouseLeave(object sender, EventArgs e) { if (chartCpu.Enabled) chartCpu.ChartMouseLeave(sender, e); }
        private void PnNetMouseMove(object sender, MouseEventArgs e) { if (chartNet.Enabled) chartNet.ChartMouseMove(sender, e); }
        private void PnDiskMouseMove(object sender, MouseEventArgs e) { if (chartDisk.Enabled) chartDisk.ChartMouseMove(sender, e); }
        private void PnIoMouseMove(object sender, MouseEventArgs e) { if (chartIo.Enabled) chartIo.ChartMouseMove(sender, e); }
        private void PnCommitMouseMove(object sender, MouseEventArgs e) { if (chartCommit.Enabled) chartCommit.ChartMouseMove(sender, e); }
        private void PnPhysMouseMove(object sender, MouseEventArgs e) { if (chartPhys.Enabled) chartPhys.ChartMouseMove(sender, e); }
        private void PnCpuMouseMove(object sender, MouseEventArgs e) { if (chartCpu.Enabled) chartCpu.ChartMouseMove(sender, e); }

        /// <summary>
        /// Picks the first scale value strictly above the data maximum. When no min/max can be
        /// obtained, it sets bScaleFit and returns. For example, with values {1, 2, 5, 10} and fMax
        /// 3, the loop stops at index 2. A maximum above every value ends the loop at Length, which
        /// is clamped to the last index. The chart is rescaled only when the index changes.
        /// </summary>
        void FitChartScale(StripChartEx chart)
        {
            if (!chart.GetMinMaxAve(2, false, false, out _, out float fMax, out _)) { bScaleFit = true; return; }

            int ix = 0;
            float[] scaleArr = (chart == chartCpu ? StripChartEx.ScaleValueCpu : StripChartEx.ScaleValue);
            for (; ix < scaleArr.Length; ix++) { if (fMax < scaleArr[ix]) break; }
            ix = Math.Min(ix, scaleArr.Length - 1);
            if (ix != chart.ScaleIndex)
            {
                chart.ScaleIndex = ix;
                SetChartScale(chart);
            }
        }

        /// <summary>
        /// A linear chart gets its top value from the matching value array, and a log chart gets a
        /// top of 1. ScaleDiv is the number of decades for log charts. For linear charts it is 5
        /// when the scale label starts with '5' and 4 otherwise. Redrawing and tooltips follow, so
        /// callers need not do either.
        /// </summary>
        void SetChartScale(StripChartEx chart)
        {
            chart.SetScale(0, chart.ScaleLog ? 1 : (chart == chartCpu ? StripChartEx.ScaleValueCpu : StripChartEx.ScaleValue)[chart.ScaleIndex]);
            chart.ScaleDiv = chart.ScaleLog ? chart.ScaleLogMax - chart.ScaleLogMin :
                ((chart == chartCpu ? StripChartEx.ScaleTxtCpu : StripChartEx.ScaleTxt)[chart.ScaleIndex][0] == '5' ? 5 : 4);
            chart.RedrawChart();
            SetChartTooltip();
        }
        /* ********************** チャート設定 end ********************** */

        internal static bool bForegroundWin(IntPtr hWnd)
        {
            // sWin32Func names the step in progress. Reaching the end sets it to null, and an
            // exception appends its message instead of propagating, so success means sWin32Func
            // ended null.
            string sWin32Func = null;
            try
            {
                sWin32Func = "GetForegroundWindow()";
                IntPtr hFore = W32.GetForegroundWindow();
                // When the window is already foreground, or no window is, BringWindowToTop alone
                // decides the result.
                if (hFore == hWnd || hFore == IntPtr.Zero)
                {
                    sWin32Func = "BringWindowToTop()";
                    if (!W32.BringWindowToTop(hWnd)) return false;
                    return true;
                }
                sWin32Func = "GetWindowThreadProcessId()";
                // A zero thread id for the foreground window ends with false.
                uint uiFrePrc = W32.GetWindowThreadProcessId(hFore, out uint uiForePid);
                if (uiFrePrc == 0) return false;
                uint uiMyThr = 0;
                bool bAttached = false;
                // Input is attached to the foreground thread only when that thread belongs to
                // another process; bAttached records success so it is detached later.
                if (uiForePid != W32.GetCurrentProcessId())
                {
                    sWin32Func = "GetCurrentThreadId()";
                    uiMyThr = W32.GetCurrentThreadId();
                    if (uiMyThr == 0) return false;
                    bAttached = W32.AttachThreadInput(uiMyThr, uiFrePrc, true);
                }

                uint timeout = 0;
                bool bZero = false;
                // Fail puts back the timeout if it was zeroed and detaches input if it was
                // attached, then returns false.
                bool Fail()
                {
                    if (bZero) W32.SystemParametersInfoSet(W32.SPI_SETFOREGROUNDLOCKTIMEOUT, 0, timeout, 0);
                    if (bAttached) W32.AttachThreadInput(uiMyThr, uiFrePrc, false);
                    return false;
                }
                sWin32Func = "SystemParametersInfoGet()";
                if (!W32.SystemParametersInfoGet(W32.SPI_GETFOREGROUNDLOCKTIMEOUT, 0, ref timeout, 0)) return Fail();
                // The foreground lock timeout is set to 0 for the switch and put back afterwards.
                // If any later step fails first, it is put back before returning.
                if (timeout != 0)
                {
                    sWin32Func = "SetActiveWindow()";
                    W32.SetActiveWindow(hWnd);
                    sWin32Func = "SystemParametersInfoSet(timeout 0)";
                    if (!W32.SystemParametersInfoSet(W32.SPI_SETFOREGROUNDLOCKTIMEOUT, 0, (uint)0, 0)) return Fail();
                    bZero = true;
                }
                sWin32Func = "SetForegroundWindow()";
                if (!W32.SetForegroundWindow(hWnd)) return Fail();

                sWin32Func = "SystemParametersInfoSet(timeout)";
                // After a successful switch, the original nonzero timeout is written back.
                if (timeout != 0) if (!W32.SystemParametersInfoSet(W32.SPI_SETFOREGROUNDLOCKTIMEOUT, 0, timeout, 0)) return Fail();

                if (bAttached)
                {
                    sWin32Func = "AttachThreadInput(false)";
                    // A failed detach returns false directly.
                    if (!W32.AttachThreadInput(uiMyThr, uiFrePrc, false)) return false;
                }
                sWin32Func = null;
            }
            catch (Exception ex) { sWin32Func += " " + ex.Message; }
            return (sWin32Func == null);
        }
    }
}
