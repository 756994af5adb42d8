/*
 * Attaches the charts to their panels. The panels are either those of the separate system-state
 * window, created on first use from CSysState settings, or the main form's pnCpu and shared
 * pnRight. Paint handlers move between the two panel sets so each panel paints the chart assigned
 * to it. Code reads oSysState.Chart when the window exists and CSysState.Chart otherwise. The file
 * also maps panels back to charts, jumps from a process-list column to its chart and sort, and
 * switches between the two display modes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Numerics;
using System.Diagnostics.Eventing.Reader;
using Library;
using Ca = Library.CCmnApp;

using static Library.CmnApp_Cs;

namespace WellaRex
{
    partial class ufWellaRex : Form
    { /* ********************** instance ********************** */
        void SetChartAndPanel()
        {
            if (bSysState)
            {
                // On first use the window is built from the settings stored in CSysState.
                bool bCreate = oSysState == null;
                if (bCreate)
                {
                    oSysState = new ufSysState
                    {
                        WindowState = CSysState.WindowState,
                        TopMost = CSysState.TopMost,
                        PnWidthMax = ChartDataLen + chartCpu.BorderWidth * 2,
                        MrgnChart = CSysState.MrgnChart,
                        MrgnFrame = CSysState.MrgnFrame,
                        PnMin = CSysState.PnMin,
                        PnMinText = CSysState.PnMinText,
                        ShowText = bShowText,
                        ShowTextE = CSysState.ShowTextE,
                        Vertical = CSysState.Vertical,
                        ChartLaC = CSysState.ChartLabel,
                        ChartLaEach = CSysState.ChartLaEach,
                        ChartLaE = CSysState.ChartLaE
                    };
                    // Counts the chart flags set in CSysState.Chart, skipping None and All. For
                    // example, CPU and Net set gives a count of 2.
                    int cc = 0;
                    foreach (EChart e in Enum.GetValues(typeof(EChart)))
                    {
                        switch (e)
                        {
                            case EChart.None: break;
                            case EChart.All: break;
                            default: if ((CSysState.Chart & e) != 0) cc++; break;
                        }
                    }
                    oSysState.ChtCount = cc;
                    // A stored location is applied only when present; otherwise the default start
                    // position is kept.
                    if (CSysState.Loc != null)
                    {
                        oSysState.StartPosition = FormStartPosition.Manual;
                        oSysState.Location = (Point)CSysState.Loc;
                    }
                    // Middle-click scaling is hooked only on the CPU, I/O, disk and network
                    // panels, not on the memory panels.
                    oSysState.pnCpu.MouseUp += PanelMouseUp;
                    oSysState.pnIo.MouseUp += PanelMouseUp;
                    oSysState.pnDisk.MouseUp += PanelMouseUp;
                    oSysState.pnNet.MouseUp += PanelMouseUp;

                    // The stored width is clamped to PnWidthMax and written back into CSysState
                    // before sizing the panel.
                    CSysState.PnSize.Width = Math.Min(CSysState.PnSize.Width, oSysState.PnWidthMax);
                    oSysState.pnCpu.Size = CSysState.PnSize;
                    oSysState.Chart = CSysState.Chart;
                    oSysState.TextBackColor = CSysState.TextBackColor;
                    oSysState.SetTextAndTitleColor(EChart.All);
                }
                // Paint handlers move only when the CPU chart is not already on the window's
                // panel, so repeated calls do not subscribe twice.
                if (chartCpu.cntrl != oSysState.pnCpu)
                {
                    pnCpu.Paint -= PnCpuPaint;
                    pnRight.Paint -= PnRightPaint;
                    oSysState.pnCpu.Paint += PnCpuPaint;
                    oSysState.pnPhys.Paint += PnPhysPaint;
                    oSysState.pnCommit.Paint += PnCommitPaint;
                    oSysState.pnIo.Paint += PnIoPaint;
                    oSysState.pnDisk.Paint += PnDiskPaint;
                    oSysState.pnNet.Paint += PnNetPaint;
                }
                if (oSysState.ShowTextE) oSysState.SetChartShowTextE();
                oSysState.SetForm(bCreate);

                chartCpu.SetControl(oSysState.pnCpu);
                chartPhys.SetControl(oSysState.pnPhys);
                chartCommit.SetControl(oSysState.pnCommit);
                chartIo.SetControl(oSysState.pnIo);
                chartDisk.SetControl(oSysState.pnDisk);
                chartNet.SetControl(oSysState.pnNet);

                // The scale is reapplied to every chart except the two memory charts.
                foreach (StripChartEx chrt in chartAll)
                {
                    if (chrt != chartPhys && chrt != chartCommit) SetChartScale(chrt);
                }
                if (bCreate)
                {
                    if (CSysState.BdrStyle != oSysState.Border) oSysState.SetBorderStyle(CSysState.BdrStyle);
                    oSysState.SetMinimumSize();
                }
                // The window is shown unless bNoSysPanelShow is set.
                if (!bNoSysPanelShow) oSysState.Show();
            }
            else
            {
                // In main-form mode every right-hand chart shares pnRight, and PnRightPaint routes
                // painting to the current chartRight.
                if (chartCpu.cntrl != pnCpu)
                {
                    // A non-null control other than pnCpu means the charts were on the window's
                    // panels, so those handlers are removed first.
                    if (chartCpu.cntrl != null)
                    {
                        oSysState.pnCpu.Paint -= PnCpuPaint;
                        oSysState.pnPhys.Paint -= PnPhysPaint;
                        oSysState.pnCommit.Paint -= PnCommitPaint;
                        oSysState.pnIo.Paint -= PnIoPaint;
                        oSysState.pnDisk.Paint -= PnDiskPaint;
                        oSysState.pnNet.Paint -= PnNetPaint;
                    }
                    chartCpu.SetControl(pnCpu);
                    chartPhys.SetControl(pnRight);
                    chartCommit.SetControl(pnRight);
                    chartIo.SetControl(pnRight);
                    chartDisk.SetControl(pnRight);
                    chartNet.SetControl(pnRight);
                    pnCpu.Paint += PnCpuPaint;
                    pnRight.Paint += PnRightPaint;
                }
                if (oSysState != null) oSysState.Hide();
                // Only the chart shown in pnRight is rescaled, and only when it is not a memory
                // chart.
                if (chartRight != chartPhys && chartRight != chartCommit) SetChartScale(chartRight);
            }
            SetChartMouseMove();    // chartRights 関連も設定
        }

        /* ********************** PanelDoubleBuffered ********************** */
        internal static void SetPnDoubleBuffered(Panel pn) { pinfPnDblBuf.SetValue(pn, true, null); }

        /* ********************** ChartCpu / ChartRight / StripChartEx ********************** */
        internal bool IsSysChart(StripChartEx chart) { return (( oSysState == null ? CSysState.Chart : oSysState.Chart) & chart.Chart) != 0; }

        /// <summary>
        /// The form's panels are checked first, and pnRight maps to whichever chart chartRight
        /// currently refers to. An unknown panel, or any panel other than the form's own while the
        /// window does not exist, gives null.
        /// </summary>
        internal StripChartEx ChartFromPanel(Panel pn)
        {
            if (pn == pnCpu) return chartCpu;
            else if (pn == pnRight) return chartRight;
            else if (oSysState != null)
            {
                if (pn == oSysState.pnCpu) return chartCpu;
                else if (pn == oSysState.pnPhys) return chartPhys;
                else if (pn == oSysState.pnCommit) return chartCommit;
                else if (pn == oSysState.pnIo) return chartIo;
                else if (pn == oSysState.pnDisk) return chartDisk;
                else if (pn == oSysState.pnNet) return chartNet;
            }
            return null;
        }

        /* ********************** ProcessAct ********************** */

        internal void FindProcessActCol(DataGridViewColumn co, bool select)
        {
            // In system-state mode, only the stored flag is set before the window exists;
            // afterwards the chart is added through SetChartShow if absent and never removed. In
            // main-form mode, pnRight is switched to the chart, and its data is cleared unless
            // bChartAllData is set. The CPU chart is ignored here because it always has pnCpu.
            void SetCht(EDispItem eDi, StripChartEx cht)
            {
                if (bSysState)
                {
                    if (oSysState == null)
                    {
                        CSysState.Chart |= cht.Chart;
                        return;
                    }
                    if ((oSysState.Chart & cht.Chart) == 0) SetChartShow((EDispItem)(-1), cht);
                }
                else if (cht != chartCpu)
                {
                    if (eDi != eDispItem)
                    {
                        if (!bChartAllData) cht.DataCount = 0;
                        eDispItem = eDi;
                    }
                }
            }

            SetShowAllProcessIf();
            int n = co.Index;
            // Marks this column as shown (false) in the active column set before the sort and scroll
            // are applied.
            baColActive[iColActive][n] = false;

            // The previous item and chart set are captured so that a change can be detected below.
            EDispItem eDispItemWk = eDispItem;
            EChart chartWk_ = (oSysState == null ? CSysState.Chart : oSysState.Chart);
            if (co == coCpu) SetCht((EDispItem)(-1), chartCpu);
            else if (co == coWsPrivate) SetCht(EDispItem.Phys, chartPhys);
            else if (co == coPrivate || co == coVirtual) SetCht(EDispItem.Commit, chartCommit);
            else if (co == coIoTotal || co == coIoTotalDelta) SetCht(EDispItem.Io, chartIo);
            else if (co == coDiskTotal || co == coDiskTotalDelta) SetCht(EDispItem.Disk, chartDisk);
            else if (co == coNetTotal || co == coNetTotalDelta) SetCht(EDispItem.Net, chartNet);

            // Text display is forced on unless the column is the date, threads or handles column.
            bool bTxt = (!bShowText && co != coDate && co != coThreads && co != coHandles);
            if (bTxt) bShowText = true;
            SetColorSort(true);     // true Color にしておく

            // Charts are re-shown when the window is missing, when its chart set changed, or when
            // text was just enabled. In main-form mode this happens only when pnRight's item
            // changed.
            if (bSysState ? (oSysState == null || oSysState.Chart != chartWk_) || bTxt : eDispItem != eDispItemWk)
            {
                bShowChart = true;
                ShowHideChart(true);
            }
            bSortActive = true;
            if (iSortActive != n) SetSortActive(n, false);

            iScrollCol = n;
            bExtActCols = bExtActColsChanged = true;
            // When cxExtend is checked the list is refreshed; otherwise ExtendActive(false) is
            // called.
            if (cxExtend.Checked) bUpdateListIf(); else ExtendActive(false);
            if (select)
            {
                dgActive.ClearSelection();

                // Selects the first row whose CPid has a first pid that is positive and not 4.
                for (int ix = 0; ix < dgActive.Rows.Count; ix++)
                {
                    DataGridViewRow ro = dgActive.Rows[ix];
                    if (ro.Cells[coPid.Index].Value is CPid cpid)
                    {
                        int pid = cpid.Pids[0];
                        if (pid > 0 && pid != 4)
                        {
                            DgActiveSelectSingleRow(ro);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches between system-state and main-form display. In main-form mode with charts shown
        /// and extended, charts are hidden first. The flag is not flipped only in system-state mode
        /// with charts shown and extended while the window exists but is hidden; that call re-shows
        /// it instead.
        /// </summary>
        void SysPanelMenuSelected()
        {
            if (bShowChart && bExtendActive && !bSysState) ShowHideChart(false);
            if (!bSysState || !bShowChart || !bExtendActive || oSysState == null || oSysState.Visible) bSysState = !bSysState;
            if (bShowChart && bExtendActive)
            {
                // When leaving system-state mode with the window visible, every right-hand chart
                // except chartRight loses its data unless data is being collected, and
                // SuppressClearHide is set before ShowHideChart runs.
                if (oSysState != null && oSysState.Visible)
                {
                    if (!bChartAllData && !bMoniSys && (oWatchSys == null || !oWatchSys.Visible))
                    {
                        foreach (StripChartEx cht in chartRights)
                        {
                            if (cht != chartRight) cht.DataCount = 0;
                        }
                    }
                    oSysState.SuppressClearHide = true;
                }
                ShowHideChart(true);
            }
            bUpdateListIf();
        }

        /// <summary>
        /// Logs the message when one is given, then runs the wait-execute tick handler directly
        /// with null arguments.
        /// </summary>
        internal void ExecuteImediate(string sLog)
        {
            if (sLog != null) oLog.bLog(sLog);
            tmWaitExecute_Tick(null, null);
        }
    }
}
