/*
 * Chart members of the chart context menu: statistics/frequency items, scale modes shared or per
 * chart, the log scale of the speed charts, chart order and the overlay of one chart on another.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Library;

namespace WellaRex
{
    internal partial class ufWellaRex : Form
    {
        internal static readonly Color cClWhite = Color.White;

        /// <summary>The speed charts (bytes per second), which share the ScaleValue steps.</summary>
        internal static StripChartEx[] chartDeltaTotal => new[] { chartIo, chartDisk, chartNet };

        /// <summary>With a common scale mode, a scale change on one chart applies to all.</summary>
        private bool bSyncScale => eScaleMode != EScaleMode.Individual;

        /// <summary>Set before AutoSizeEx: the scales it changes are restored when the overlay ends.</summary>
        private bool bSaveAutoScale;
        private int[] naScaleIxSave;

        private System.Windows.Forms.Timer tmOverlay;
        private readonly object laOvlSync = new object();
        private EntryChart oOverlay;

        /// <summary>The overlay tick follows the update interval (seconds).</summary>
        private NumericUpDown nudPeriod => nudUpdateView;

        /// <summary>Checked while the chart menu is the CPU chart's, which is then the scale reference.</summary>
        private readonly RadioButton rdbACpu = new RadioButton() { Text = "CPU" };

        /// <summary>A chart at its display slot, as used by the order and overlay items.</summary>
        internal sealed class EntryChart
        {
            internal readonly StripChartEx Chart;
            internal readonly int Pos;
            private bool bSel;
            private Color clLine = Color.Black;
            private StripChartEx oDst;

            internal EntryChart(StripChartEx chart, int pos) { Chart = chart; Pos = pos; }

            /// <summary>Number of values the chart holds.</summary>
            internal int DataCount => Math.Min(Chart.DataCount, Chart.DataLen);

            /// <summary>Shows this chart's values as a line over the chart dst.</summary>
            internal void OverlayDraw(StripChartEx dst)
            {
                oDst = dst;
                if (!bSel) SelectUpdate(true, Color.FromArgb(Chart.HotColor));
                else dst.cntrl?.Invalidate();
            }

            /// <summary>Selects (shows) or deselects (removes) the overlay line, drawn in cl.</summary>
            internal void SelectUpdate(bool sel, Color cl)
            {
                bSel = sel;
                clLine = cl;
                This.oOverlay = sel ? this : (This.oOverlay == this ? null : This.oOverlay);
                oDst?.cntrl?.Invalidate();
            }

            internal void Paint(object sender, Graphics g)
            {
                var s = Chart;
                if (!bSel || oDst == null || sender != oDst.cntrl || s.cHeight < 2) return;
                int n = Math.Min(oDst.cWidth, DataCount), bw = oDst.BorderWidth;
                if (n < 2) return;
                var pts = new PointF[n];
                for (int i = 0; i < n; i++)
                {
                    var d = s.GetData(i - n + 1);
                    float v = s.DblData ? d.Value0 + d.Value1 : d.Value0;
                    if (float.IsNaN(v)) v = 0f;
                    if (s.ScaleLog) v = v <= 0f ? 0f : ((float)Math.Log10(v) - s.ScaleLogMin) / (s.ScaleLogMax - s.ScaleLogMin);
                    // The row in the source chart, scaled to the height of the destination.
                    float y = Math.Min(Math.Max(v * s.ScaleA + s.ScaleB, 0f), s.cHeight - 1);
                    pts[i] = new PointF(bw + oDst.cWidth - n + i, bw + y * (oDst.cHeight - 1) / (s.cHeight - 1));
                }
                using (var pen = new Pen(clLine)) g.DrawLines(pen, pts);
            }
        }

        private void ShowHideChart(bool show) { ShowHideChart(show, false); }

        /// <summary>Adds the statistics and frequency items of the menu's chart, one pair per value name.</summary>
        private void ContextMenuChartColorScale(string[] names)
        {
            StripChartEx c = ChartFromPanel(ctActiveSourceControl as Panel);
            rdbACpu.Checked = c == chartCpu;
            new ChartScaleMenu { chart = c, parent = new MenuScope { oUfWellaRex = this, bEnable = c.DataCount > 0 } }.AddStatItems(names);
        }

        /// <summary>Adds a common scale mode item to the submenu last added to the menu.</summary>
        private ToolStripMenuItem AddScaleModeAllMenu(string sText, string sSC, EScaleMode mode)
        {
            var ts = AddMenuItem((ToolStripMenuItem)ctActive.Items[ctActive.Items.Count - 1], sText, sSC, eScaleMode == mode);
            ts.Tag = mode;
            return ts;
        }

        private void AddWatchSysMenu(string sSC) { AddMenuItem(csMenuWatchSys, sSC, oWatchSys != null && oWatchSys.Visible); }

        private bool IsSourceMonitor(CMonitor m) { return m.Form == ctActiveSourceControl; }

        /// <summary>Width of the current value part; Shift reads the item in the other unit (pixels or %).</summary>
        private void SplitWidthMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (!(e.ClickedItem.Tag is int n)) return;
            bool per = (nWidthLast < 0) != (ModifierKeys == Keys.Shift);
            if (per && n > 100) return;
            new MenuScope { oUfWellaRex = this }.SetWidthLast(per ? -n : n);
        }

        /// <summary>true: the scale is set by hand, a pending fit is dropped; false: fit at the next value.</summary>
        private void EnMangeScale(bool b) { bScaleFit = !b; }

        /// <summary>true: the chart's scale mode becomes the common one; false: each chart keeps its own.</summary>
        private void EnMangeScale(bool b, EScale e)
        {
            StripChartEx c = e == EScale.Cpu ? chartCpu : e == EScale.Io ? chartIo : e == EScale.Disk ? chartDisk : e == EScale.Net ? chartNet : null;
            if (c == null) return;
            EScaleMode m = b ? c.ScaleMode : eScaleMode;
            if (!b && m == EScaleMode.Individual) return;
            foreach (StripChartEx x in chartRights) x.ScaleMode = m;
            eScaleMode = b ? m : EScaleMode.Individual;
        }

        /// <summary>
        /// Applies the chart's scale: a manual chart takes the step chosen in the menu (which is then
        /// its hand-set step), otherwise fit fits it to the data (the log maximum only while it
        /// follows the data).
        /// </summary>
        private void SetScale(StripChartEx c, bool fit)
        {
            if (c.ScaleLog)
            {
                if (fit && c.ScaleLogAutoMax) FitScaleLog(c);
            }
            else if (c.ScaleMode == EScaleMode.Manual)
            {
                int ix = c.ScaleTopIx >= 0 ? c.ScaleTopIx : c.ScaleBottomIx;
                if (ix >= 0) c.ScaleValueAt(ix);
                c.cIx = c.ScaleIndex;
                c.ScaleTopIx = c.ScaleBottomIx = -1;
            }
            else if (fit) c.ScaleValueAt(-1);
            if (c.cntrl != null) SetChartScale(c);
        }

        private void FitScaleLog(StripChartEx c)
        {
            if (!c.GetMinMaxAve(c.DblData ? 2 : 0, false, false, out _, out float max, out _) || max <= 0f) return;
            c.ScaleLogMax = Math.Min(Math.Max((int)Math.Ceiling(Math.Log10(max)), 1), ScaleLogTxt.Length - 1);
            c.ScaleLogMin = Math.Min(c.ScaleLogMin, c.ScaleLogMax - 1);
        }

        private void DrawChart() { DrawChart(true); }

        /// <summary>Applies the scales of the shown charts and redraws them; label also renews the panel labels.</summary>
        private void DrawChart(bool label)
        {
            foreach (StripChartEx c in chartAll)
            {
                if (!c.Enabled || c.cntrl == null) continue;
                if (c == chartPhys || c == chartCommit) c.RedrawChart();
                else SetChartScale(c);
            }
            if (label && oSysState != null) oSysState.SetChartLabel(-1);
        }

        /// <summary>Copies the scale settings of src to dest.</summary>
        private void CopyStyle(StripChartEx dest, StripChartEx src)
        {
            if (dest == src) return;
            dest.ScaleMode = src.ScaleMode;
            dest.ScaleLog = src.ScaleLog;
            dest.ScaleLogMin = src.ScaleLogMin;
            dest.ScaleLogMax = src.ScaleLogMax;
            dest.ScaleLogAutoMax = src.ScaleLogAutoMax;
            dest.cIx = src.cIx;
            dest.ScaleTopIx = src.ScaleTopIx;
            dest.ScaleBottomIx = src.ScaleBottomIx;
            dest.ScaleIndex = src.ScaleIndex;
        }

        /// <summary>Whether the charts sharing the chart's scale manager have its log scale.</summary>
        private bool CompareScaleLog(StripChartEx chart)
        {
            return Array.TrueForAll(chartDeltaTotal, c => c.cwMngr != chart.cwMngr
                || (c.ScaleLog == chart.ScaleLog && c.ScaleLogMin == chart.ScaleLogMin && c.ScaleLogMax == chart.ScaleLogMax));
        }

        /// <summary>Gives the chart's log scale to the entries that share its scale manager.</summary>
        private void PropScaleLog(StripChartEx chart, EntryChart[] ent)
        {
            foreach (EntryChart e in ent)
            {
                var c = e.Chart;
                if (c == chart || c.cwMngr != chart.cwMngr) continue;
                c.ScaleLog = chart.ScaleLog;
                c.ScaleLogMin = chart.ScaleLogMin;
                c.ScaleLogMax = chart.ScaleLogMax;
                c.ScaleLogAutoMax = chart.ScaleLogAutoMax;
            }
        }

        /// <summary>Fits the log maximum of the speed charts that follow their data, and returns them as entries.</summary>
        private void ScaleLogMinMax(out EntryChart[] ent)
        {
            var a = chartDeltaTotal;
            ent = new EntryChart[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i].ScaleLog && a[i].ScaleLogAutoMax) FitScaleLog(a[i]);
                ent[i] = new EntryChart(a[i], CSysState.Order[Array.IndexOf(chartAll, a[i])]);
            }
        }

        /// <summary>Moves the menu's chart to the slot of dest[0], or with move false resets the order.</summary>
        private void SetOrderTag(bool move, EntryChart[] dest)
        {
            var order = new ChartOrderMenu { order = CSysState.Order, scaleMenu = new ChartScaleMenu { chart = ChartFromPanel(ctActiveSourceControl as Panel) } };
            order.OnOrderItemClicked(this, new ToolStripItemClickedEventArgs(new ToolStripMenuItem() { Tag = move ? dest[0].Pos : -1 }));
        }

        /// <summary>Lets the chart panels draw the overlay line after the chart.</summary>
        private void SetOverlayGl()
        {
            foreach (StripChartEx c in chartAll)
            {
                if (c.cntrl == null) continue;
                c.cntrl.Paint -= OverlayPaint;
                c.cntrl.Paint += OverlayPaint;
            }
        }

        /// <summary>Ends the overlay, restoring the scales saved by AutoSizeEx.</summary>
        private void ResetOverlayGl()
        {
            oOverlay = null;
            foreach (StripChartEx c in chartAll)
            {
                if (c.cntrl == null) continue;
                c.cntrl.Paint -= OverlayPaint;
                c.cntrl.Invalidate();
            }
            if (bSaveAutoScale && naScaleIxSave != null)
            {
                for (int i = 0; i < chartAll.Length; i++)
                {
                    if (chartAll[i].ScaleIndex == naScaleIxSave[i]) continue;
                    chartAll[i].ScaleIndex = naScaleIxSave[i];
                    if (chartAll[i].cntrl != null) SetChartScale(chartAll[i]);
                }
            }
            bSaveAutoScale = false;
        }

        private void OverlayPaint(object sender, PaintEventArgs e) { oOverlay?.Paint(sender, e.Graphics); }

        /// <summary>Fits the linear scales of the shown charts to their data (saving them first if bSaveAutoScale).</summary>
        private void AutoSizeEx()
        {
            if (bSaveAutoScale) naScaleIxSave = Array.ConvertAll(chartAll, c => c.ScaleIndex);
            foreach (StripChartEx c in chartAll)
            {
                if (c != chartPhys && c != chartCommit && c.Enabled && !c.ScaleLog) FitChartScale(c);
            }
        }
    }
}
