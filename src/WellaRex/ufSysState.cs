/*
 * Hosts the floating status window's chart panels and their title and value labels, and lays them
 * out from settings shared with ufWellaRex. Sizing starts from the client size: IsShowTextE
 * decides whether the value text fits and derives one panel size, which is stored in pnCpu.
 * SetForm then places every enabled chart in the order given by CSysState.Order, copying pnCpu's
 * size. UpdatePnSysPanel rebinds the strip charts to their panels. SetBorderStyle, SwVertical and
 * ShowTextChange detach or bypass the ClientSizeChanged handler while they resize, so layout is
 * not recomputed halfway through a change. SetChartLabel rebuilds the title labels from EChartLa
 * flags, using either one setting for all charts or one per chart.
 */
using WellaRex.Properties;
using Library;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using Win32Api;

namespace WellaRex
{
    // システム状況ウィンドウ
    // MinimizeBox = false はタスクバクリックでウィンドウ最小化できるため

    internal partial class ufSysState : Form
    {

        internal const string csSysStateTitle = "システム状況";
        internal int PnWidthMax = 254;

        /// <summary>
        /// Number of charts currently enabled. The layout formulas divide by it, so
        /// ClientSizeChanged does nothing while it is still zero.
        /// </summary>
        internal int ChtCount;
        /// <summary>
        /// MrgnChart is the gap between neighbouring charts and MrgnFrame the margin between the
        /// client edge and the outer charts, both in pixels.
        /// </summary>
        internal int MrgnChart = 3, MrgnFrame = 3;
        /// <summary>
        /// Smallest panel size per chart; SetMinimumSize and the fit test in IsShowTextE build on
        /// it.
        /// </summary>
        internal Size PnMin = new(18, 13);
        internal Size PnMinText = new(102, 73);
        /// <summary>
        /// ShowText is the requested value-text setting; ShowTextE is whether the text actually
        /// fits and is shown at the current client size.
        /// </summary>
        internal bool Vertical, ShowText, ShowTextE;
        internal bool TextBackColor;
        internal EChart Chart = EChart.All;
        internal EBorder Border = EBorder.Title;
        /// <summary>
        /// Title label flags used for every chart while ChartLaEach is false; otherwise ChartLaE
        /// holds one entry per chart, indexed like laaTitle.
        /// </summary>
        internal EChartLa ChartLaC;
        internal bool ChartLaEach;
        internal EChartLa[] ChartLaE;

        /// <summary>
        /// Press point of the left button, in the coordinates of the control that got the press; it
        /// is static, so every instance shares it.
        /// </summary>
        static Point oMousePoint;
        static bool bDragMove = false;
        readonly Size oSizeIntMax = new(int.MaxValue, int.MaxValue);

        ufWellaRex oUfWellaRex;
        Label[] laaTitle;
        Panel[] pnCharts;
        internal Label[] laaText;
        /// <summary>
        /// Largest preferred width and height over the value labels; the fit test in IsShowTextE
        /// and the label widths depend on them.
        /// </summary>
        int nLaTextPrefW, nLaTextPrefH;
        /// <summary>
        /// When set, Hide skips clearing the chart data, so a hide done only to change the border
        /// keeps the history.
        /// </summary>
        internal bool SuppressClearHide;

        internal ufSysState()
        {
            InitializeComponent();

            oUfWellaRex = ufWellaRex.This;
            this.Icon = oUfWellaRex.Icon;

            // These arrays share one index order (CPU, memory, commit, I/O, disk, network), which
            // ChartLabel, SetChartLabel and ufWellaRex.chartAll rely on.
            laaTitle = new Label[] { laCpuTitle, laPhysTitle, laCommitTitle, laIoTitle, laDiskTitle, laNetTitle };
            laaText = new Label[] { laCpu, laPhys, laCommit, laIo, laDisk, laNet };

            // Keep the initial caption in Tag, because SetChartLabel overwrites Text and reads the
            // plain title back from Tag.
            foreach(Label la in laaTitle) la.Tag = la.Text;

            pnCharts = new Panel[] { pnCpu, pnPhys, pnCommit, pnIo, pnDisk, pnNet };

            ContextMenuStrip cm = oUfWellaRex.ctMenu;
            this.ContextMenuStrip = cm;

            foreach(Label l in laaTitle) l.ContextMenuStrip = cm;

            // Panels may not shrink below twice the chart border plus one pixel. For example, a
            // border of 1 gives a 3 by 3 minimum, leaving at least one pixel inside the border.
            int mp = ufWellaRex.chartCpu.BorderWidth * 2 + 1;
            Size szmi = new(mp, mp);
            foreach(Panel p in pnCharts)
            {
                p.ContextMenuStrip = cm;
                p.MinimumSize = szmi;
            }

            SetForDpiScalingIf();
        }

        private void ufSysStateLoad(object sender, EventArgs e)
        {
            foreach(Panel p in pnCharts) ufWellaRex.SetPnDoubleBuffered(p);

            // Alignment and background are set before the text, and the preferred text size is
            // measured last; -1 applies each step to all charts.
            SetChartLabelAlign(-1);
            SetChartLabelBack(-1);
            SetChartLabel(-1);
            GetLaTextPrefferdSize();
        }

        private void ufSysStateFormClosing(object sender, FormClosingEventArgs e)
        {
            Hide();
            // Only a user close is cancelled, so the window is just hidden and reused; other close
            // reasons still close it.
            if(e.CloseReason == CloseReason.UserClosing) e.Cancel = true;
        }

        internal void ufSysStateClientSizeChanged(object sender, EventArgs e)
        {
            if(ChtCount == 0) return; // 初回処理前のSizeChanged禁止

            if(ShowText) GetLaTextPrefferdSize(); // システムフォントの大きさを変更した場合

            // Recompute from the new client size whether the value text fits and how large each
            // panel is; pnCpu is the template every other panel copies.
            ShowTextE = IsShowTextE(out var w, out var h);
            bool tx = (w != pnCpu.Width || h != pnCpu.Height);
            if(tx) pnCpu.Size = new Size(w, h);
            SetForm(false);
            // Charts are rebound only when the panel size really changed, which avoids a redraw on
            // every size event.
            if(tx) UpdatePnSysPanel(Chart);
        }

        private void ufSysStateDoubleClick(object sender, EventArgs e)
        {
            if(!ShowTextE)
            {
                Point po = PointToClient(Cursor.Position);
                // The hit area is the strip right of the charts when vertical, or the bottom frame
                // margin when horizontal. For example, a client 149 pixels high gives the
                // horizontal strip rows 146 to 148.
                Rectangle rc = Vertical ?
                    new(pnCpu.Width, 0, ClientSize.Width - pnCpu.Width, ClientSize.Height) :
                    new(0, ClientSize.Height - MrgnFrame, ClientSize.Width, MrgnFrame);
                if(rc.Contains(po)) oUfWellaRex.bShowText = true; // 通信量表示がなく枠線が非表示設定のとき
            }
        }

        private void ufSysStateKeyDown(object sender, KeyEventArgs e)
        {
            Keys k = e.KeyData;
            if(k == Keys.F1)
            {
                WellaRex.ShowHelp(Name);
                e.Handled = true;
                return;
            }

            // Moving the cursor with the arrow keys works only when chart values are shown;
            // KeyPreview lets the form see these keys before its children do.
            if(ufWellaRex.eShowChartValue == EShowChartValue.None) return;

            Point pt = Cursor.Position;
            Panel pn = GetChildAtPoint(PointToClient(pt)) as Panel;
            if(pn == null) return;

            switch(k)
            {
                case Keys.Up: pt.Y--; break;
                case Keys.Down: pt.Y++; break;
                case Keys.Left: pt.X--; break;
                case Keys.Right: pt.X++; break;
                default: return;
            }

            // The cursor moves by one pixel but never leaves the panel it started on; at the edge
            // the key is still marked handled.
            if(pn.Parent.RectangleToScreen(pn.Bounds).Contains(pt))
                Cursor.Position = pt;

            e.Handled = true;
        }

        internal void SetForm(bool rszForm)
        {
            // With these borders the form's Text stays null, and the caption is set afterwards
            // through the window API, so the window still carries the title.
            bool bSizable = (Border is EBorder.Sizable or EBorder.Single or EBorder.SingleShadow);
            Text = (bSizable ? null : csSysStateTitle);

            SuspendLayout();
            int ox = 0;
            // Order maps each chart index to its display slot, so for each slot i the loop finds
            // the chart j that sits there. For example, Order = {1, 0, 2, ...} puts memory first
            // and CPU second. ox counts the slots filled by enabled charts.
            var tbl = ufWellaRex.CSysState.Order;
            for(int i = 0; i < tbl.Length; i++)
            {
                int j = Array.FindIndex(tbl, p => p == i);
                if(j == 0) SetChart(j, pnCpu, laCpu, laCpuTitle, EChart.CPU, ref ox);
                else if(j == 1) SetChart(j, pnPhys, laPhys, laPhysTitle, EChart.Phys, ref ox);
                else if(j == 2) SetChart(j, pnCommit, laCommit, laCommitTitle, EChart.Commit, ref ox);
                else if(j == 3) SetChart(j, pnIo, laIo, laIoTitle, EChart.IO, ref ox);
                else if(j == 4) SetChart(j, pnDisk, laDisk, laDiskTitle, EChart.Disk, ref ox);
                else if(j == 5) SetChart(j, pnNet, laNet, laNetTitle, EChart.Net, ref ox);
            }

            Rectangle bnds = Screen.FromControl(this).WorkingArea;
            // The info line shows only when the value text is shown, one of the two text options
            // is on and the border is not Info; it adds its height plus one gap.
            bool si = ShowTextE && (ufWellaRex.bShowTextAll || ufWellaRex.bShowTextWidth) &&
                (Border != EBorder.Info);
            int fh = si ? laSysInfo.Height + MrgnChart : 0;
            int mf = MrgnFrame * 2; // 枠線と外側の余白
            laSysInfo.Visible = si;
            laSysInfoS.Visible = si;

            int w, h;
            if(Vertical)
            {
                w = mf + pnCpu.Width; if(ShowTextE) w += laCpu.Width;
                // Example, vertical with 6 charts 72 pixels high and no info line: h = 6 + 432 +
                // 15 = 453.
                h = mf + ChtCount * pnCpu.Height + (ChtCount - 1) * MrgnChart + fh;
            }
            else
            {
                // Example, horizontal with 6 charts 102 pixels wide: w = 6 + 612 + 15 = 633.
                w = mf + ChtCount * pnCpu.Width + (ChtCount - 1) * MrgnChart;
                h = mf + pnCpu.Height + fh; if(ShowTextE) h += laCpu.Height;
            }

            if(rszForm)
            {
                // Whether the window lay fully inside the work area is recorded before resizing;
                // only then is it moved back inside after growing.
                bool bMove = bnds.Contains(Bounds);
                w = Math.Min(w, bnds.Width - ufWellaRex.BorderLR);
                h = Math.Min(h, bnds.Height - ufWellaRex.BorderTB);
                // The handler is detached so that setting ClientSize does not run the size logic
                // again and overwrite the panel size just used.
                ClientSizeChanged -= ufSysStateClientSizeChanged;
                ClientSize = new Size(w, h);
                ClientSizeChanged += ufSysStateClientSizeChanged;
                if(bMove) ufWellaRex.AdjustLocation(this);
            }

            ResumeLayout();
            PerformLayout();

            if(bSizable) W32.SetWindowText(Handle, csSysStateTitle);
        }

        void SetChart(int chtIdx, Panel pn, Label la, Label laTitle, EChart cht, ref int idx)
        {
            // A disabled chart only gets its panel and value label hidden and does not take a
            // slot.
            bool bEn = (this.Chart & cht) != 0;
            if(bEn)
            {
                if(pn != pnCpu) pn.Size = pnCpu.Size; // 2重代入時にちらつく、初回・DPI変更時
                // A vertical layout puts the label beside the panel, so it gets the measured text
                // width; a horizontal layout puts it below, so it matches the panel width.
                if(ShowTextE) la.Width = Vertical ? nLaTextPrefW : pnCpu.Width;

                int x, y, xn, yn;
                if(Vertical)
                {
                    // Each slot advances by one panel plus the chart gap. For example, horizontal
                    // slot 2 with width 102 gives x = 3 + 2 * 105 = 213.
                    x = MrgnFrame; y = MrgnFrame + idx * (pn.Height + MrgnChart);
                    xn = x + pnCpu.Width; yn = y;
                }
                else
                {
                    x = MrgnFrame + idx * (pn.Width + MrgnChart); y = MrgnFrame;
                    xn = x; yn = y + pnCpu.Height;
                }

                pn.Location = new Point(x, y);
                if(ShowTextE)
                {
                    la.Location = new(xn, yn);
                    la.TextAlign = (Vertical ? ContentAlignment.TopLeft : ContentAlignment.TopRight);
                }

                laTitle.Visible = ChartLabel(chtIdx).HasFlag(EChartLa.Show);
                idx++;
            }
            pn.Visible = bEn;
            la.Visible = (bEn && ShowTextE);
        }

        /// <summary>
        /// Returns whether the value text fits and, through wi and he, the size each panel gets.
        /// The text fits when the client can hold the frame margins, every label's preferred size,
        /// the gaps, the info line if it is enabled, and a minimal panel. The panel then gets what
        /// remains after the labels.
        /// </summary>
        internal bool IsShowTextE(out int wi, out int he)
        {
            bool txE = false;
            int fh = 0;
            Size cs = ClientSize;
            if(ShowText)
            {
                if((Border != EBorder.Info) && (ufWellaRex.bShowTextAll || ufWellaRex.bShowTextWidth))
                    fh = laSysInfo.Height + MrgnChart;
                if(Vertical)
                {
                    txE = (cs.Width >= MrgnFrame * 2 + PnMin.Width + nLaTextPrefW) &&
                        !(cs.Height < MrgnFrame * 2 + nLaTextPrefH * ChtCount + MrgnChart * (ChtCount - 1) + fh);
                }
                else
                {
                    // Horizontal example: 6 charts with labels 95 wide need at least 6 + 570 + 15
                    // = 591 pixels of client width.
                    txE = (cs.Width >= MrgnFrame * 2 + nLaTextPrefW * ChtCount + MrgnChart * (ChtCount - 1)) &&
                        !(cs.Height < MrgnFrame * 2 + PnMin.Height + nLaTextPrefH + fh);
                }
            }
            // The info line's height counts only when the text is shown.
            if(!txE) fh = 0;

            if(Vertical)
            {
                wi = cs.Width - MrgnFrame * 2;
                if(txE) wi -= nLaTextPrefW; // 表示されなるのを避ける
                he = (cs.Height - MrgnFrame * 2 - (ChtCount - 1) * MrgnChart - fh) / ChtCount;
            }
            else
            {
                // Horizontal example: a client 641 wide with 6 charts gives (641 - 6 - 15) / 6 =
                // 103 pixels each; integer division drops the remainder.
                wi = (cs.Width - MrgnFrame * 2 - (ChtCount - 1) * MrgnChart) / ChtCount;
                he = cs.Height - MrgnFrame * 2 - fh;
                if(txE) he -= nLaTextPrefH;
            }

            // 不自然に幅が広がるのを避ける
            var ch = ufWellaRex.chartCpu;
            wi = Math.Min(wi, ch.DataLen + ch.BorderWidth * 2);
            return txE;
        }

        internal void SwVertical()
        {
            // A maximized form is restored first, because SetForm sets ClientSize; the form is
            // maximized again at the end.
            bool bMaximize = (WindowState == FormWindowState.Maximized);
            if(bMaximize) WindowState = FormWindowState.Normal;

            Rectangle bnds = Screen.FromControl(this).WorkingArea;
            // The panel grows if needed so the value text fits. The return value says whether the
            // charts must be rebound to the larger panels.
            bool h2 = SetChartShowTextE();
            SetForm(true);
            // If the new layout is larger than the work area, the window moves to the edge and is
            // cut to the work area size; the resulting size event then lays the charts out again.
            bool bWiOv = Width > bnds.Width;
            bool bHiOv = Height > bnds.Height;
            if(bHiOv || bWiOv)
            {
                Location = new Point((bWiOv ? 0 : Left), (bHiOv ? 0 : Top));
                Size = new Size((bWiOv ? bnds.Width : Width), (bHiOv ? bnds.Height : Height));
            }
            else if(h2) UpdatePnSysPanel(Chart);

            // The minimum size depends on the orientation, so it is recomputed after the switch.
            SetMinimumSize();

            if(bMaximize) WindowState = FormWindowState.Maximized;
        }

        void ControlMouseDown(object sender, MouseEventArgs e)
        {
            if((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // MouseDownで即座に移動せず、MouseMoveで移動して後のMouseUpを起こさない為の制御
                oMousePoint = e.Location;
                bDragMove = false;
            }
        }

        void ControlMouseMove(object sender, MouseEventArgs e)
        {
            if((e.Button & MouseButtons.Left) != MouseButtons.Left) return;

            // e.Location is relative to the control, which moves with the form, so the offset from
            // the press point is the cursor's movement since the last step.
            int X = e.X - oMousePoint.X;
            int Y = e.Y - oMousePoint.Y;

            if(!bDragMove)
            {
                // Dragging starts only once the cursor is more than 10 pixels from the press
                // point. For example, 6 right and 9 down is about 10.8 and starts it; shorter
                // moves leave clicks and double clicks alone.
                bDragMove = (Math.Sqrt((double)X * X + (double)Y * Y) > 10.0);
                if(!bDragMove) return;
            }

            // Formを移動する
            Point d = new(this.Left + X, this.Top + Y);
            Location = d;
        }

        /// <summary>
        /// Grows the template panel, along the axis it shares with its value label, to at least the
        /// label's preferred size: height when vertical, width when horizontal. It then marks the
        /// text as shown and returns true when the panel grew.
        /// </summary>
        internal bool SetChartShowTextE()
        {
            bool fa = false;
            if(Vertical)
            {
                fa = pnCpu.Height < nLaTextPrefH;
                if(fa) pnCpu.Height = nLaTextPrefH;
            }
            else
            {
                fa = pnCpu.Width < nLaTextPrefW;
                if(fa) pnCpu.Width = nLaTextPrefW;
            }
            ShowTextE = true;
            return fa;
        }

        /// <summary>
        /// Shows or hides one chart's title label from its Show flag; -1 does this for every chart.
        /// </summary>
        internal void ShowHideChartLabel(int chtIdx)
        {
            if(chtIdx == -1)
            {
                for(int j = 0; j < ufWellaRex.chartAll.Length; j++) ShowHideChartLabel(j);
                return;
            }

            EChartLa chLa = ChartLabel(chtIdx);
            laaTitle[chtIdx].Visible = chLa.HasFlag(EChartLa.Show);
        }

        void laTitleDoubleClick(object sender, EventArgs e)
        {
            // With a shared setting the index is -1. ChartLabel ignores it, and the following
            // calls then update all charts.
            int idx = (ChartLaEach ? Array.FindIndex(laaTitle, la => la == sender) : -1);
            EChartLa eCh = ChartLabel(idx);
            // If none of the All bits is set, all of them are set; otherwise only the Show bit is
            // cleared.
            eCh = ((eCh & EChartLa.All) == 0 ? eCh | EChartLa.All : eCh & ~EChartLa.Show);
            if(ChartLaEach) ChartLaE[idx] = eCh; else ChartLaC = eCh;
            SetChartLabelAlign(idx);
            SetChartLabel(idx); // ラベル数タイトルのときラベルにクリックイベントあって表示するので先に内容変更してから
            ShowHideChartLabel(idx);
        }

        void PanelDoubleClick(object sender, EventArgs e)
        {
            Point pos = ((Control)sender).PointToClient(Cursor.Position);
            // The rectangle of laIoTitle serves as the title hit area in every panel, because all
            // title labels sit at the same spot in their panels. A hidden title gets no mouse
            // input, so its double click arrives here and is passed on as a double click on that
            // panel's label.
            if(laIoTitle.Bounds.Contains(pos))
            {
                oUfWellaRex.ChartFromPanel((Panel)sender);
                Label la =
                    sender == pnCpu ? laCpuTitle :
                    sender == pnPhys ? laPhysTitle :
                    sender == pnCommit ? laCommitTitle :
                    sender == pnIo ? laIoTitle :
                    sender == pnDisk ? laDiskTitle :
                    sender == pnNet ? laNetTitle :
                    null;
                laTitleDoubleClick(la, e);
                return;
            }
            // Any other double click goes to the main window's panel handler.
            oUfWellaRex.PanelDoubleClick(sender, e);
        }

        void laTextDoubleClick(object sender, EventArgs e)
        {
            oUfWellaRex.bShowText = false;
        }

        internal void UpdatePnSysPanel(EChart eChart)
        {
            // Only charts that are both requested and enabled are rebound, each after taking
            // pnCpu's size; the CPU chart is always bound to pnCpu.
            EChart eCht = (eChart & this.Chart);

            bool IsChart(EChart e) { return (eCht & e) != 0; }

            void SetChartPanel(StripChartEx c, Panel p) { p.Size = pnCpu.Size; c.SetControl(p, true); }

            ufWellaRex.chartCpu.SetControl(pnCpu, true);
            if(IsChart(EChart.Phys)) SetChartPanel(ufWellaRex.chartPhys, pnPhys);
            if(IsChart(EChart.Commit)) SetChartPanel(ufWellaRex.chartCommit, pnCommit);
            if(IsChart(EChart.IO)) SetChartPanel(ufWellaRex.chartIo, pnIo);
            if(IsChart(EChart.Disk)) SetChartPanel(ufWellaRex.chartDisk, pnDisk);
            if(IsChart(EChart.Net)) SetChartPanel(ufWellaRex.chartNet, pnNet);

            oUfWellaRex.SetChartTooltip();
        }

        internal void SetMinimumSize()
        {
            // 枠線とタイトルバーの太さ抜き
            int wi, he;
            if(Vertical)
            {
                // Horizontal example with 6 charts: 6 + 6 * 18 + 5 * 3 = 129 wide and 6 + 13 = 19
                // high, before borders.
                wi = MrgnFrame * 2 + PnMin.Width;
                he = MrgnFrame * 2 + PnMin.Height * ChtCount + MrgnChart * (ChtCount - 1);
            }
            else
            {
                wi = MrgnFrame * 2 + PnMin.Width * ChtCount + MrgnChart * (ChtCount - 1);
                he = MrgnFrame * 2 + PnMin.Height;
            }
            if(ShowText && (Border != EBorder.Info) &&
                (ufWellaRex.bShowTextAll || ufWellaRex.bShowTextWidth))
                he += (laSysInfo.Height + MrgnChart);
            int w = wi, h = he;

            // 太枠までMinimumSizeを厳密に
            if(FormBorderStyle != FormBorderStyle.None)
            {
                w += ufWellaRex.BorderLR;
                // Without a control box, the top gets the side border thickness instead of the
                // caption height.
                h += (ControlBox ? ufWellaRex.BorderTB : ufWellaRex.BorderLR);
            }

            MinimumSize = new Size(w, h);
        }

        internal void SetBorderStyle(EBorder bdr)
        {
            EBorder bdrX = Border;
            // rsUn is set when the window must be rebuilt: the caption group (Title or Info)
            // changes, or the old border has no caption. rsSfi is set when Info is involved while
            // the info line would show, so the layout height changes.
            bool orTt = (Border == EBorder.Title || Border == EBorder.Info);
            bool ntTt = (bdr == EBorder.Title || bdr == EBorder.Info);
            bool rsUn = (orTt != ntTt || !orTt);
            bool rsSfi = ((bdr == EBorder.Info || Border == EBorder.Info) && ShowText &&
                (ufWellaRex.bShowTextAll || ufWellaRex.bShowTextWidth));

            Border = bdr;

            // Visibility is saved so that a window hidden for the rebuild is shown again
            // afterwards; the template panel size is kept across the change.
            bool vs = Visible;
            ClientSizeChanged -= ufSysStateClientSizeChanged; // ShowTextE変更検出抑止
            Size sz = pnCpu.Size;

            if(rsUn)
            {
                if(vs)
                {
                    SuppressClearHide = true; // チャートデータのクリアを禁止
                    Hide();
                }
                ControlBox = ntTt; // ControlBox = Text != null で枠と共に表示非表示するのを避ける
                                   // そうすると素枠のアイコンが消える状態になる
            }
            MaximizeBox = (ntTt && bdr != EBorder.Info);
            this.pnCpu.Size = sz; // ControlBox非表示になるとチャート位置に影響する
            if(rsSfi) SetForm(true);
            UpdatePnSysPanel(Chart);
            // The client size is read now and set again after the border style changes, so the
            // window grows or shrinks around an unchanged client area.
            Size cz = ClientSize;

            bool bSizable = (bdr is EBorder.Sizable or EBorder.Single or EBorder.SingleShadow);
            Text = (bSizable ? null : csSysStateTitle);

            // Leaving SingleShadow for Single sets the non-client rendering policy back to
            // following the window style, undoing what WndProc sets for SingleShadow. Failures are
            // reported only in the development environment.
            if(bdr == EBorder.Single && bdrX == EBorder.SingleShadow)
            {
                int attrVal = (int)W32.DWMNCRP.USEWINDOWSTYLE;
                int attrTypeSize = Marshal.SizeOf(attrVal);
                if(0 != W32.DwmSetWindowAttribute(Handle, W32.DWMWA.NCRENDERING_POLICY, ref attrVal, attrTypeSize))
                    if(CMy.DevEnv) MsgBoxA.MBox($"{Name} SetBorderStyle(): DwmSetWindowAttribute()");
            }

            if(rsUn || rsSfi)
            {
                ShowInTaskbar = ntTt;
                // Title, Info and Sizable all map to a sizable frame; None has no frame at all.
                FormBorderStyle = bdr switch
                {
                    EBorder.None => FormBorderStyle.None,
                    EBorder.Single or EBorder.SingleShadow => FormBorderStyle.FixedSingle,
                    _ => FormBorderStyle.Sizable
                };
                ClientSize = cz;
                SetMinimumSize();
                if(vs) Show();
            }

            if(bSizable) W32.SetWindowText(Handle, csSysStateTitle);

            ClientSizeChanged += ufSysStateClientSizeChanged;
        }

        /// <summary>
        /// Redraws the whole panel: label colours, title labels and every chart shown.
        /// </summary>
        internal void DrawAll()
        {
            SetTextAndTitleColor(EChart.All);
            SetChartLabelAlign(-1);
            SetChartLabelBack(-1);
            SetChartLabel(-1);
            UpdatePnSysPanel(Chart);
            Refresh();
        }

        internal void SetTextAndTitleColor(EChart eChart)
        {
            void SetColor(StripChartEx ch, Label laTitle, Label laText)
            {
                if((eChart & ch.Chart) != 0)
                {
                    // The title background copies the chart's background. The text is dark when
                    // the perceived brightness is above one half and light otherwise; for example,
                    // yellow (255, 255, 0) gives about 0.94 and dark text, and blue (0, 0, 255)
                    // about 0.34 and light text.
                    laTitle.BackColor = Color.FromArgb(ch.BackColor);
                    laText.BackColor = (TextBackColor ? laTitle.BackColor : BackColor);
                    bool blk = (PerceivedBrightness(laTitle.BackColor) > .5);
                    laTitle.ForeColor = (blk ? SystemColors.ControlText : SystemColors.Control);
                    laText.ForeColor = (TextBackColor ? laTitle.ForeColor : SystemColors.ControlText);
                }
            }

            SetColor(ufWellaRex.chartCpu, laCpuTitle, laCpu);
            SetColor(ufWellaRex.chartPhys, laPhysTitle, laPhys);
            SetColor(ufWellaRex.chartCommit, laCommitTitle, laCommit);
            SetColor(ufWellaRex.chartIo, laIoTitle, laIo);
            SetColor(ufWellaRex.chartDisk, laDiskTitle, laDisk);
            SetColor(ufWellaRex.chartNet, laNetTitle, laNet);
        }

        internal static float PerceivedBrightness255(Color color)
        {
            // A weighted root mean square of the channels on a 0 to 255 scale; the weights add up
            // to 1, so white gives 255 and black 0.
            return (float)Math.Sqrt(
                /* 色のMaxを255とした数値 */
                (color.R * color.R * 0.299) + // 赤
                (color.G * color.G * 0.587) + // 緑
                (color.B * color.B * 0.114)); // 青
        }

        internal static float PerceivedBrightness(Color color) { return PerceivedBrightness255(color) / 255f; }

        const int WM_NCPAINT = 0x0085;

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // On every non-client paint with the SingleShadow border, the DWM non-client rendering
            // policy is enabled if desktop composition is on; a failed composition query counts as
            // off.
            if(m.Msg == WM_NCPAINT && Border == EBorder.SingleShadow)
            {
                if(W32.DwmIsCompositionEnabled(out bool enabled) != 0)
                {
                    if(CMy.DevEnv) MsgBoxA.MBox($"{Name} WndProc(): DwmIsCompositionEnabled()");
                    enabled = false;
                }
                if(enabled)
                {
                    int attrVal = (int)W32.DWMNCRP.ENABLED;
                    int attrTypeSize = Marshal.SizeOf(attrVal);
                    if(0 != W32.DwmSetWindowAttribute(Handle, W32.DWMWA.NCRENDERING_POLICY, ref attrVal, attrTypeSize))
                        if(CMy.DevEnv) MsgBoxA.MBox($"{Name} WndProc(): DwmSetWindowAttribute()");
                }
            }
            base.WndProc(ref m);
        }

        internal void ShowTextChange()
        {
            // A maximized form is restored first so that SetForm can set the client size.
            bool bMaximize = (WindowState == FormWindowState.Maximized);
            if(bMaximize) WindowState = FormWindowState.Normal;

            bool h2 = false;
            if(this.ShowText) h2 = SetChartShowTextE();
            SetForm(true);
            // When maximized again, rebinding is left to the size event that maximizing raises.
            if(bMaximize)
            {
                WindowState = FormWindowState.Maximized;
                return;
            }
            if(h2) UpdatePnSysPanel(Chart);
        }

        /// <summary>
        /// This hides Form.Hide only for calls made through this type, and closing also goes
        /// through it. Chart data is cleared unless all data is kept, monitoring is on, the watch
        /// window is visible or SuppressClearHide is set.
        /// </summary>
        internal new void Hide()
        {
            if(!SuppressClearHide)
            {
                // 全データ保持時、監視中、またはWatchSysが表示されている時はチャートデータをそのまま残す
                if(!(ufWellaRex.bChartAllData || ufWellaRex.bMoniSys || (ufWellaRex.oWatchSys is { Visible: true })))
                {
                    ufWellaRex.chartCpu.DataCount = 0;
                    foreach(var c in ufWellaRex.chartRights) c.DataCount = 0;
                }
                SuppressClearHide = false;
            }
            base.Hide();
        }

        private void ufSysStateShown(object sender, EventArgs e)
        {
            // Tags the window handle with its EUserData kind once the handle exists.
            WellaRex.SetUSERDATA(Handle, EUserData.ufSysState);
        }

        /// <summary>
        /// Builds one chart's title as lines joined by CRLF, in this order: title, scale maximum,
        /// maximum, minimum, average, latest value. -1 rebuilds all titles, and a hidden title is
        /// left unchanged.
        /// </summary>
        internal void SetChartLabel(int index)
        {
            if(index == -1)
            {
                for(int j = 0; j < ufWellaRex.chartAll.Length; j++) SetChartLabel(j);
                return;
            }

            EChartLa bsCh = ChartLabel(index);
            if(!bsCh.HasFlag(EChartLa.Show)) return;

            string unit = null;
            bool bUnit = bsCh.HasFlag(EChartLa.Unit);
            // NaN marks that the unit and its factor have not been fetched yet; the first value
            // that is not a percentage fetches them once.
            float fUt = float.NaN;

            Label la = laaTitle[index];
            StripChartEx chart = ufWellaRex.chartAll[index];
            bool bId = bsCh.HasFlag(EChartLa.Id);

            var ls = new List<string>();

            // Without units, scale text is cut at its first space, so a text such as "10 KB"
            // becomes "10".
            string SclTxt(string txt)
            {
                if(bUnit) return txt;
                int i = txt.IndexOf(' ');
                if(i != -1) return txt.Substring(0, i);
                return txt;
            }

            void AddVal(string id, float val)
            {
                string x;
                // CPU, memory and commit are percentages with two decimals; other values are
                // scaled by the unit factor. With Id a letter is prefixed, so a maximum of 12.5
                // with units shows as "M12.50 %". A missing value shows as "-".
                if(chart == ufWellaRex.chartCpu || chart == ufWellaRex.chartPhys || chart == ufWellaRex.chartCommit)
                {
                    x = ((float.IsNaN(val)) ? (bUnit ? "- %" : "-") :
                        $"{val:#,0.00}" + (bUnit ? " %" : null));
                }
                else
                {
                    if(float.IsNaN(fUt)) unit = ufWellaRex.GetUnit(chart, out fUt);
                    x = ((float.IsNaN(val)) ? (bUnit ? "- " + unit : "-") :
                        $"{val * fUt:#,0.00}" + (bUnit ? " " + unit : null));
                }

                if(bId) x = $"{id}{x}";
                ls.Add(x);
            }

            if(bsCh.HasFlag(EChartLa.Title)) ls.Add((string)la.Tag);
            if(bsCh.HasFlag(EChartLa.ScaleMax))
            {
                // Log scales show the power of ten as 1E followed by ScaleLogMax. Memory and
                // commit always show 100. The other charts take the scale text table entry at
                // ScaleIndex.
                ls.Add((bId ? "S" : null) + (chart.ScaleLog ?
                    $" 1E{chart.ScaleLogMax}" + (bUnit ? " B/s" : null) :
                    (chart == ufWellaRex.chartPhys || chart == ufWellaRex.chartCommit) ? "100" + (bUnit ? "  %" : null) :
                    SclTxt((chart == ufWellaRex.chartCpu ? StripChartEx.ScaleTxtCpu : StripChartEx.ScaleTxt)[chart.ScaleIndex])));
            }

            bool bMx = bsCh.HasFlag(EChartLa.Max);
            bool bMn = bsCh.HasFlag(EChartLa.Min);
            bool bAv = bsCh.HasFlag(EChartLa.Average);
            if(bMx || bMn || bAv)
            {
                int dd = (chart == ufWellaRex.chartPhys || chart == ufWellaRex.chartCommit ? 0 : 2);

                chart.GetMinMaxAve(dd, false, false, out float mi, out float ma, out float av);
                if(bMx) AddVal("M", ma);
                if(bMn) AddVal("N", mi);
                if(bAv) AddVal("A", av);
            }

            if(bsCh.HasFlag(EChartLa.Latest))
            {
                // The newest sample counts only when it exists and its Sep tag is 0; otherwise the
                // latest value shows as "-". Memory and commit use Value0; the other charts use
                // the sum of Value0 and Value1.
                var cd = chart.GetData(0);
                float vl = float.NaN;
                if((cd != null) && (((CSCDataTag)cd.Tag).Sep == 0))
                {
                    vl = ((chart == ufWellaRex.chartPhys || chart == ufWellaRex.chartCommit) ?
                        cd.Value0 : cd.Value0 + cd.Value1);
                }
                AddVal("L", vl);
            }

            la.Text = string.Join("\r\n", ls);
        }

        /// <summary>
        /// Under DPI scaling, every value label gets the CPU label's preferred height.
        /// </summary>
        void SetForDpiScalingIf()
        {
            if(!WellaRex.DpiScaling) return;
            int h = laCpu.PreferredHeight;
            foreach(var l in laaText) l.Height = h;
        }

        void GetLaTextPrefferdSize()
        {
            // Takes the largest preferred size over the value labels that have text, so widths 80
            // and 95 give 95. If every label is empty, the previous sizes stay.
            int wi = 0, he = 0;
            foreach(Label la in laaText)
            {
                if(la.Text != "")
                {
                    wi = Math.Max(wi, la.PreferredWidth);
                    he = Math.Max(he, la.PreferredHeight);
                }
            }
            if(wi != 0)
            {
                nLaTextPrefW = wi; nLaTextPrefH = he;
            }
        }

        internal EChartLa ChartLabel(int index)
        {
            // The index is read only when ChartLaEach is set, so -1 works with a shared setting.
            return (ChartLaEach ? ChartLaE[index] : ChartLaC);
        }

        internal void SetChartLabelAlign(int index)
        {
            if(index == -1)
            {
                for(int j = 0; j < laaText.Length; j++) SetChartLabelAlign(j);
                return;
            }

            EChartLa chLa = ChartLabel(index);
            if(!chLa.HasFlag(EChartLa.Show)) return;
            // The title is left aligned when it shows the title, scale or id prefixes, and right
            // aligned when it holds only numbers.
            laaTitle[index].TextAlign = ((chLa & (EChartLa.Title | EChartLa.ScaleMax | EChartLa.Id)) != 0 ?
                ContentAlignment.TopLeft : ContentAlignment.TopRight);
        }

        internal void SetChartLabelBack(int index)
        {
            if(index == -1)
            {
                for(int j = 0; j < laaText.Length; j++) SetChartLabelBack(j);
                return;
            }

            EChartLa chLa = ChartLabel(index);
            // A transparent background lets the chart show through the title; otherwise the title
            // takes the form's background.
            laaTitle[index].BackColor = (chLa.HasFlag(EChartLa.BgTransp) ?
                Color.FromKnownColor(KnownColor.Transparent) : BackColor);
        }
    }
}
