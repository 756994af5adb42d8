/*
 * Nested helper types that the ufWellaRex form uses to build its context and dev menus and to
 * handle their clicks. Most handler classes keep a MenuScope parent, which gives them the form
 * (oUfWellaRex) and the shared item slots (tsmi, tsItem) that AddMenuItem fills. Menu builders put
 * a value in each item's Tag, and the click handlers read that Tag back to decide what to change.
 * The changes go to shared state such as oSysState, chartAll and the width and label settings, and
 * then the affected charts or form are refreshed. The small structs at the end bundle values that
 * are passed by ref into predicates and recursive walks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Library;
using Win32Api;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Session;
using System.Runtime.Remoting.Messaging;
using System.ServiceProcess;

namespace WellaRex
{
    internal partial class ufWellaRex : System.Windows.Forms.Form
    {
        /// <summary>
        /// State for one chart-width submenu. When full is set, widths include the chart's
        /// last-effect area (cWidth + WidthLastEffect) and typed time units are refused; min and
        /// max bound typed widths; fix is added to the computed form width.
        /// </summary>
        private sealed class ChartWidthMenu
        {
            public bool full;
            public ToolStripMenuItem ti;
            public StripChart chrt;
            public ToolStripTextBox tstb;
            public int min, max;
            public Form form;
            public int fix;
            public MenuScope parent;

            /// <summary>
            /// In normal mode the label shows the point count with thousands separators plus its
            /// time span from ChartTimeString. The item is checked when it equals the current
            /// width, and w goes into Tag so OnWidthItemClicked can get it back.
            /// </summary>
            internal ToolStripMenuItem AddWidthItem(int w, string s)
            {
                string text = full ? string.Format("現在値を含む幅 {0:#,0} ", w)
                    : string.Format("{0:#,0}、{1} ", w, parent.oUfWellaRex.ChartTimeString(w, false));
                ToolStripMenuItem item = parent.oUfWellaRex.AddMenuItem(ti, text, s,
                    full ? chrt.cWidth + chrt.WidthLastEffect == w : chrt.cWidth == w);
                item.Tag = w;
                return item;
            }

            internal void OnWidthItemClicked(object sndr, ToolStripItemClickedEventArgs ea)
            {
                // Items without an int Tag, such as the text box or separators, are ignored.
                object tag = ea.ClickedItem.Tag;
                if (tag is int)
                    SetWidth((int)tag);
            }

            /// <summary>
            /// Applies a width typed into the text box when Enter is pressed; any other key and any
            /// invalid entry leave everything unchanged and the menu open.
            /// </summary>
            internal void OnWidthTextKeyDown(object sndr, KeyEventArgs ke)
            {
                if (ke.KeyCode != Keys.Return)
                    return;
                // The text is passed through sZenToHan with lowercase mapping, so the unit checks
                // below only need lowercase Latin letters and the kanji forms.
                string text = sZenToHan(tstb.Text, W32.MapFlags.LCMAP_LOWERCASE).Trim();
                if (text == "")
                    return;
                // The last character picks the unit: h/時 for hours, m/分 for minutes, s/秒 for
                // seconds; anything else means a plain point count ('p') and is left for the
                // parser.
                char unit = text[text.Length - 1];
                if ("h時".IndexOf(unit) >= 0)
                    unit = 'h';
                else if ("m分".IndexOf(unit) >= 0)
                    unit = 'm';
                else if ("s秒".IndexOf(unit) >= 0)
                    unit = 's';
                else
                    unit = 'p';
                if (unit != 'p')
                {
                    // Time units are refused in full mode; otherwise the unit character is
                    // stripped before parsing.
                    if (full)
                        return;
                    text = text.Substring(0, text.Length - 1);
                }
                decimal value;
                // Signs, a decimal point, thousands separators and an exponent are accepted, and
                // the null provider means the current culture's formats are used.
                if (!decimal.TryParse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                    | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands
                    | NumberStyles.AllowExponent, null, out value))
                    return;
                // Seconds per chart point, taken from the update timer's interval in milliseconds.
                // For example, a 500 ms interval gives sec = 0.5, so "5m" becomes 5 * 60 / 0.5 =
                // 600 points.
                decimal sec = parent.oUfWellaRex.tmUpdateView.Interval * 0.001m;
                int width;
                try
                {
                    // Math.Round on decimal rounds midpoints to even, so 2.5 points becomes 2 and
                    // 3.5 becomes 4.
                    if (unit == 'h')
                        width = (int)Math.Round(value * 60m * 60m / sec);
                    else if (unit == 'm')
                        width = (int)Math.Round(value * 60m / sec);
                    else if (unit == 's')
                        width = (int)Math.Round(value / sec);
                    else
                        width = (int)Math.Round(value);
                }
                catch (OverflowException)
                {
                    return;
                }
                if (width < min || width > max)
                    return;
                // In normal mode this remembers whether the width was entered as a time or as a
                // point count.
                if (!full)
                    bChartWidtnTime = unit != 'p';
                // The context menu is closed before the form is resized.
                parent.oUfWellaRex.ctActive.Close();
                SetWidth(width);
                // Stops the Enter key from being passed on to the text box once the width is
                // applied.
                ke.SuppressKeyPress = true;
            }

            /// <summary>
            /// When nWidthLast is negative in normal mode, the width is scaled up to make room for
            /// it. For example, nWidthLast = -20 and wi = 400 give 400 / 0.8 = 500. On a ufSysState
            /// form whose charts are not vertical, the width is multiplied by the chart count,
            /// because the charts sit side by side.
            /// </summary>
            internal void SetWidth(int wi)
            {
                if (nWidthLast < 0 && !full)
                    wi = (int)Math.Round(wi / (1d + nWidthLast / 100d));
                form.Width = fix + (form is ufSysState && !oSysState.Vertical ? wi * oSysState.ChtCount : wi);
            }
        }

        /// <summary>
        /// Label-flag editing for one chart. eChLa holds that chart's flags, show tells whether its
        /// labels are currently visible, chartIdx indexes oSysState.ChartLaE, and tEach is the item
        /// that switches per-chart mode.
        /// </summary>
        private sealed class ChartLabelMenu
        {
            public StripChartEx chart;
            public EChartLa eChLa;
            public bool show;
            public ToolStripMenuItem tEach;
            public int chartIdx;
            public MenuScope parent;

            internal bool IsChart(StripChartEx c)
            {
                return c == chart;
            }

            /// <summary>
            /// The new item is left in parent.tsItem so the caller can adjust it further. Id, Unit
            /// and BgTransp show as checked whenever they are set; other set flags show as
            /// indeterminate while the labels are hidden.
            /// </summary>
            internal void AddLabelItem(string tx, string sc, EChartLa cl, string tp)
            {
                parent.tsItem = parent.oUfWellaRex.AddMenuItem(parent.tsmi, tx, sc);
                CheckState state;
                if (!eChLa.HasFlag(cl))
                    state = CheckState.Unchecked;
                else if (cl == EChartLa.Id || cl == EChartLa.Unit || cl == EChartLa.BgTransp)
                    state = CheckState.Checked;
                else
                    state = show ? CheckState.Checked : CheckState.Indeterminate;
                parent.tsItem.CheckState = state;
                parent.tsItem.Tag = cl;
                parent.tsItem.ToolTipText = tp;
            }

            internal void OnLabelItemClicked(object sndr, ToolStripItemClickedEventArgs ea)
            {
                ToolStripItem item = ea.ClickedItem;
                parent.eMod = Control.ModifierKeys;
                // int.MinValue means the target is not decided yet; -1 means all charts.
                int idx = int.MinValue;
                if (item == tEach)
                {
                    // Shift on the per-chart item while per-chart mode is on copies this chart's
                    // flags to every chart instead of leaving the mode.
                    if (oSysState.ChartLaEach && parent.eMod == Keys.Shift)
                    {
                        for (int i = 0; i < chartAll.Length; i++)
                            oSysState.ChartLaE[i] = eChLa;
                    }
                    else
                        oSysState.ChartLaEach = !oSysState.ChartLaEach;
                    idx = -1;
                }
                else
                {
                    if (!(ea.ClickedItem.Tag is EChartLa))
                        return;
                    EChartLa la = (EChartLa)ea.ClickedItem.Tag;
                    bool shift = parent.eMod == Keys.Shift;
                    // Shift in per-chart mode on Show, BgTransp, Unit or Id copies only that one
                    // bit from this chart to every chart and leaves this chart's own flags as they
                    // are.
                    if (shift && oSysState.ChartLaEach
                        && (la == EChartLa.Show || la == EChartLa.BgTransp || la == EChartLa.Unit || la == EChartLa.Id))
                    {
                        EChartLa[] las = oSysState.ChartLaE;
                        EChartLa bit = eChLa & la;
                        for (int i = 0; i < las.Length; i++)
                            las[i] = las[i] & ~la | bit;
                        idx = -1;
                    }
                    else if (la == EChartLa.Show)
                    {
                        // If none of the All content bits are set, turning labels on also sets the
                        // bits of the constant 63; otherwise Show simply toggles.
                        eChLa = (eChLa & EChartLa.All) == 0 ? eChLa | (EChartLa)63 | EChartLa.Show : eChLa ^ EChartLa.Show;
                    }
                    else if (shift && la != EChartLa.BgTransp && la != EChartLa.Id && la != EChartLa.Unit)
                    {
                        // Shift on a content item makes it the only content bit, keeps Id, Unit
                        // and BgTransp, and forces Show on.
                        eChLa = la | eChLa & (EChartLa.Id | EChartLa.Unit | EChartLa.BgTransp) | EChartLa.Show;
                    }
                    else
                    {
                        // While labels are shown the clicked bit toggles. While they are hidden,
                        // the bits of the constant 63 are cleared and only the clicked one is set,
                        // with Show. If no All bits remain, Show is cleared so an empty label is
                        // not displayed.
                        eChLa = show ? eChLa ^ la : eChLa & ~(EChartLa)63 | la | EChartLa.Show;
                        if ((eChLa & EChartLa.All) == 0)
                            eChLa &= ~EChartLa.Show;
                    }
                    // This test is false only after the Shift copy above, which already wrote
                    // every chart. Otherwise the result goes to this chart's slot in per-chart
                    // mode, or to the common setting.
                    if (idx != -1)
                    {
                        if (oSysState.ChartLaEach)
                            oSysState.ChartLaE[chartIdx] = eChLa;
                        else
                            oSysState.ChartLaC = eChLa;
                    }
                }
                // By default the refresh targets this chart in per-chart mode and all charts
                // otherwise.
                if (idx == int.MinValue)
                    idx = oSysState.ChartLaEach ? chartIdx : -1;
                // Alignment, background, text and visibility are reapplied in this order for the
                // chosen target.
                oSysState.SetChartLabelAlign(idx);
                oSysState.SetChartLabelBack(idx);
                oSysState.SetChartLabel(idx);
                oSysState.ShowHideChartLabel(idx);
            }
        }

        private sealed class HelpMenu
        {
            public ToolStripMenuItem oHelp;
            public ToolStripMenuItem oAbout;
            public MenuScope parent;

            /// <summary>
            /// Only the help and about items react; both close the context menu first. Help opens
            /// at the selected tab's name while the form is visible, or with null when it is not.
            /// </summary>
            internal void OnHelpItemClicked(object sndr, ToolStripItemClickedEventArgs ea)
            {
                ToolStripItem item = ea.ClickedItem;
                if (item == oHelp || item == oAbout)
                {
                    parent.oUfWellaRex.ctActive.Close();
                    if (item == oHelp)
                    {
                        WellaRex.ShowHelp(parent.oUfWellaRex.Visible ? parent.oUfWellaRex.tabWellaRex.SelectedTab.Name : null);
                        return;
                    }
                    Form owner = parent.oSrc == null ? null : parent.oSrc.FindForm();
                    // AboutC is set up only on first use, while About is still null.
                    if (AboutC.About == null)
                    {
                        AboutC.SetSettings(sIniFile, true, true);
                        AboutC.MakeFixed("確認後シャットダウン", "シャットダウンして良いかを確認後実行します。", "Release", CMy.BuildDate);
                    }
                    AboutC.Show(owner, false);
                    // The about window's handle is tagged only after Show, and this line relies on
                    // AboutC.About being set at that point.
                    WellaRex.SetUSERDATA(AboutC.About.Handle, EUserData.AboutC);
                }
            }
        }

        private sealed class DevMenu
        {
            public ToolStripMenuItem tsHome, tsHomeIdle, tsShCnt, tsMenu, tsColor, tsMail, tsShExc, tsIconAlt;
            public HelpMenu helpMenu;

            /// <summary>
            /// The MenuScope is reached through helpMenu.parent. Each item returns after its own
            /// action; an unknown item only reports its text.
            /// </summary>
            internal void OnDevItemClicked(object sdr, ToolStripItemClickedEventArgs ea)
            {
                ToolStripItem item = ea.ClickedItem;
                MenuScope parent = helpMenu.parent;
                parent.eMod = Control.ModifierKeys;
                if (item == tsHome)
                {
                    // The sign of nHome acts as an on/off switch that keeps its magnitude. Shift
                    // alone grows the magnitude by 60000, Control alone shrinks it, and any other
                    // modifier state flips the sign. For example, -120000 with Shift becomes
                    // -180000. When nHome is 0, Shift gives -60000 and Control gives 60000.
                    if (nHome > 0)
                        nHome = parent.eMod == Keys.Shift ? nHome + 60000 : parent.eMod == Keys.Control ? nHome - 60000 : -nHome;
                    else
                        nHome = parent.eMod == Keys.Shift ? nHome - 60000 : parent.eMod == Keys.Control ? nHome + 60000 : -nHome;
                    parent.oUfWellaRex.RestartTmHomeIf();
                    return;
                }
                if (item == tsHomeIdle)
                {
                    bHomeIdle = !bHomeIdle;
                    return;
                }
                if (item == tsShCnt)
                {
                    parent.oUfWellaRex.SwitchShowDevButtons();
                    return;
                }
                if (item == tsMenu)
                {
                    bShowDevMenu = !bShowDevMenu;
                    return;
                }
                if (item == tsColor)
                {
                    // Without a CSysState instance only the static default is toggled, and no
                    // chart is recolored.
                    if (oSysState == null)
                    {
                        CSysState.TextBackColor = !CSysState.TextBackColor;
                        return;
                    }
                    oSysState.TextBackColor = !oSysState.TextBackColor;
                    oSysState.SetTextAndTitleColor(EChart.All);
                    return;
                }
                if (item == tsMail)
                {
                    bNoSendMail = !bNoSendMail;
                    parent.oUfWellaRex.SetCxMailColor();
                    return;
                }
                if (item == tsShExc)
                {
                    StripChart.ShowExcept = !StripChart.ShowExcept;
                    return;
                }
                if (item == tsIconAlt)
                {
                    bIconAlt = !bIconAlt;
                    // The search stops at the first alternate icon whose target is already in
                    // lsImageList; in that case a message warns that a restart is needed for the
                    // change to show.
                    bool cached = false;
                    foreach (CIconAlt ic in loIconAlt)
                    {
                        cached = parent.oUfWellaRex.lsImageList.Exists(s => s == ic.Tgt);
                        if (cached)
                            break;
                    }
                    if (cached)
                        MsgBoxA.MBox("（注意）既にキャッシュに読み込まれているアイコンがあります。反映させるには再起動が必要です。");
                    return;
                }
                MsgBoxA.MBox("未作成： " + item.Text);
            }
        }

        /// <summary>
        /// Holds a message box's text as it was when the box began closing; sText stays null until
        /// then.
        /// </summary>
        private sealed class MsgTextCapture
        {
            public string sText;

            internal void HookClosing(MsgBoxA oM)
            {
                oM.FormClosing += (sndr, eag) => sText = oM.tbMsg.Text;
            }
        }

        private sealed class ChartScaleMenu
        {
            public StripChartEx chart;
            public MenuScope parent;

            /// <summary>
            /// Stat items are added first, then frequency items, and each takes the next letter of
            /// "EFGHJK" as its shortcut, so at most three names fit. Data is 0 for a single name;
            /// otherwise the first name gets 2 and the rest get h - 1, so three names give 2, 0, 1.
            /// Each frequency item shares the same CStat object as its stat item. No Tag is set
            /// while parent.bEnable is false.
            /// </summary>
            internal void AddStatItems(string[] nams)
            {
                int count = nams.Length;
                ToolStripMenuItem[] items = new ToolStripMenuItem[count];
                int key = 0;
                for (int h = 0; h < count; h++)
                {
                    string name = nams[h];
                    parent.tsItem = parent.oUfWellaRex.AddMenuItem(name + csMenuChartStat, "EFGHJK"[key++].ToString(), false, false, parent.bEnable);
                    if (parent.bEnable)
                    {
                        parent.tsItem.Tag = new CStat() { Chart = chart, Data = count == 1 ? 0 : h == 0 ? 2 : h - 1, Name = name };
                        parent.tsItem.ToolTipText = "Shift を押しながらでは表示されていない\r\n部分も含めた全データを対象にします。";
                    }
                    items[h] = parent.tsItem;
                }
                for (int n = 0; n < count; n++)
                {
                    string name = nams[n];
                    parent.tsItem = parent.oUfWellaRex.AddMenuItem(name + csMenuChartFreq, "EFGHJK"[key++].ToString(), false, false, parent.bEnable);
                    if (parent.bEnable)
                    {
                        parent.tsItem.Tag = items[n].Tag;
                        parent.tsItem.ToolTipText = "Shift を押しながらでは表示されていない\r\n部分も含めた全データを対象にします。";
                    }
                }
            }

            internal void OnLogMaxClicked(object sdr, ToolStripItemClickedEventArgs ea)
            {
                // The Tag must be an int. Nothing happens when the value is unchanged. Otherwise
                // the chart is rescaled, and its label is rebuilt when any MaskRelUnit flag is
                // set, since those labels depend on the maximum.
                int value = (int)ea.ClickedItem.Tag;
                if (value != chart.ScaleLogMax)
                {
                    chart.ScaleLogMax = value;
                    parent.oUfWellaRex.SetChartScale(chart);
                    if (oSysState != null)
                    {
                        int idx = Array.FindIndex(chartAll, c => c == chart);
                        if ((oSysState.ChartLabel(idx) & EChartLa.MaskRelUnit) != 0)
                            oSysState.SetChartLabel(idx);
                    }
                }
            }

            internal void OnLogMinClicked(object sdr, ToolStripItemClickedEventArgs ea)
            {
                int value = (int)ea.ClickedItem.Tag;
                if (value != chart.ScaleLogMin)
                {
                    chart.ScaleLogMin = value;
                    parent.oUfWellaRex.SetChartScale(chart);
                }
            }

            /// <summary>
            /// In Individual mode the check reflects the chart's own scale mode; otherwise it
            /// reflects the form-wide mode.
            /// </summary>
            internal ToolStripMenuItem AddScaleModeItem(string menu, string ssc, EScaleMode md)
            {
                EScaleMode mode = parent.oUfWellaRex.eScaleMode == EScaleMode.Individual ? chart.ScaleMode : parent.oUfWellaRex.eScaleMode;
                ToolStripMenuItem item = parent.oUfWellaRex.AddMenuItem(parent.tsmi, menu, ssc, mode == md);
                item.Tag = md;
                return item;
            }

            /// <summary>
            /// After toggling the log scale, the label is rebuilt only when it shows ScaleMax.
            /// </summary>
            internal void ToggleScaleLog()
            {
                chart.ScaleLog = !chart.ScaleLog;
                parent.oUfWellaRex.SetChartScale(chart);
                if (oSysState != null)
                {
                    int idx = Array.FindIndex(chartAll, c => c == chart);
                    if (oSysState.ChartLabel(idx).HasFlag(EChartLa.ScaleMax))
                        oSysState.SetChartLabel(idx);
                }
            }
        }

        /// <summary>
        /// order[i] is the display position of chart i, where index 0 is chartCpu and
        /// chartRights[k] is index k + 1.
        /// </summary>
        private sealed class ChartOrderMenu
        {
            public int[] order;
            public ChartScaleMenu scaleMenu;

            internal void OnOrderItemClicked(object sndr, ToolStripItemClickedEventArgs tscea)
            {
                ToolStripMenuItem item = tscea.ClickedItem as ToolStripMenuItem;
                if (item == null || !(item.Tag is int))
                    return;
                int pos = (int)item.Tag;
                // Tag -1 resets the identity order.
                if (pos == -1)
                {
                    for (int i = 0; i < order.Length; i++)
                        order[i] = i;
                }
                else
                {
                    int idx = scaleMenu.chart != chartCpu
                        ? Array.FindIndex(chartRights, c => c == scaleMenu.chart) + 1
                        : 0;
                    int cur = order[idx];
                    // Moves the chart from position cur to pos and shifts the charts in between by
                    // one, so order stays a permutation. For example, [0,1,2,3] with chart 3 moved
                    // to 1 becomes [0,2,3,3] after the loop and [0,2,3,1] after order[idx] = pos.
                    if (pos < cur)
                    {
                        for (int p = 0; p < order.Length; p++)
                        {
                            int q = order[p];
                            if (q >= pos && q < cur)
                                order[p]++;
                        }
                    }
                    else
                    {
                        for (int s = 0; s < order.Length; s++)
                        {
                            int t = order[s];
                            if (t > cur && t <= pos)
                                order[s]--;
                        }
                    }
                    order[idx] = pos;
                }
                // The layout is rebuilt from the new order.
                oSysState.SetForm(false);
            }
        }

        private sealed class MoniColorMenu
        {
            public CMoniItem moi;
            public string title;
            public StripChartDbl chart;

            internal bool IsItem(CMoniItem item)
            {
                return item == moi;
            }

            /// <summary>
            /// Returns false if the color dialog is cancelled. Otherwise it returns true, and it
            /// writes back and redraws only when the ARGB value actually changed.
            /// </summary>
            internal bool PickColor(ref int tgt, ref MenuClickState c)
            {
                Color color = Color.FromArgb(tgt);
                if (!c.owner.SetColor(ref color, title))
                    return false;
                int argb = color.ToArgb();
                if (argb != tgt)
                {
                    tgt = argb;
                    chart.RedrawChart();
                }
                return true;
            }
        }

        private sealed class ProcNameMatch
        {
            public string name;

            /// <summary>
            /// An ordinal, case-sensitive match on the process name.
            /// </summary>
            internal bool Matches(CProc p)
            {
                return p.Name == name;
            }
        }

        private sealed class ProcPidMatch
        {
            public int pid;

            internal bool Matches(CProc p)
            {
                return p.Pid == pid;
            }
        }

        private sealed class ProcTree
        {
            public string path;
            public List<CProc> procs;

            /// <summary>
            /// Compares against PathLower, so path must already be lowercase to match.
            /// </summary>
            internal bool MatchesPath(CProc p)
            {
                return p.PathLower == path;
            }

            /// <summary>
            /// Marks every process in procs that is connected to pida through parent links. It
            /// first climbs to the ancestors, and each ancestor's call then scans for unmarked
            /// children, so siblings and their descendants are marked too. For example, with A→B→C
            /// and A→D, starting at C marks C, B, A and then D. The ba array parallels procs and
            /// stops revisits; a pid missing from the list ends that branch.
            /// </summary>
            internal void MarkRelated(int pida, ref VisitedState c)
            {
                int idx = procs.FindIndex(p => p.Pid == pida);
                if (idx < 0)
                    return;
                if (!c.ba[idx])
                {
                    c.ba[idx] = true;
                    MarkRelated(procs[idx].ParentPid, ref c);
                }
                for (int h = 0; h < procs.Count; h++)
                {
                    CProc proc = procs[h];
                    if (!c.ba[h] && proc.ParentPid == pida)
                        MarkRelated(proc.Pid, ref c);
                }
            }
        }

        private struct ProcListState
        {
            public bool bShChrt, bSysSt, all, bExtAct, bByTimer, bPfNt, bVldIgn;
            public StripChartEx chartRt;
            public ufWellaRex owner;
            public List<int> liPid, liP;
            public bool[] baRun;
            public EText iShText;
        }

        private struct RowTip { public string tip; public DataGridViewRow row; }

        private enum EDoItem { Remove = 0, Modify = 1, Stay = 2 }
        private enum EIgnore { Valid, InvalidAllProc, Invalid }
        private enum EColIgnore { Name = 0, Date = 1, Path = 2 }
        private enum EView { Group = 0, Each = 1, Extend = 2 }
        private enum EText { None, Normal, All, Width, NA, Tooltip }
        /// <summary>
        /// All (0xff) is the sum of the eight single-bit flags Pid through Session.
        /// </summary>
        [Flags]
        private enum ETipActive { None = 0x00, Pid = 0x01, Name = 0x02, File = 0x04, Description = 0x08, Company = 0x10,
            Certify = 0x20, Date = 0x40, Session = 0x80, All = 0xff, }
        internal enum ECre { UserPass = 0, System, Anonymouse }
        private enum ESysTrayIcon { NotUse, AtMinimized, Always }

        internal enum EWatchSts { None, Continue, Meet, Return, ChangeMain, Change }
        /// <summary>
        /// Flags can be combined so a watch can run several actions at once.
        /// </summary>
        [Flags]
        internal enum EWatchExe { None = 0x00, Notify = 0x01, Command = 0x02, Mail = 0x04, Shutdown = 0x08 }
        internal enum EMailBody { None, Simple, Detail, PData, PList, PImage }

        private struct AppNameState { public ufWellaRex owner; public string sAppName, sBuff; public bool bErr; }

        private struct IntArrayState { public List<int> nArray; }

        private struct IndexState { public int n, idx; }

        private struct WidthState { public int wi; }

        private struct ClickedState { public string sClicked; }

        /// <summary>
        /// owner supplies the SetColor dialog that MoniColorMenu.PickColor uses.
        /// </summary>
        private struct MenuClickState { public ufWellaRex owner; public string sClicked; public Keys eMod; }

        private struct ChartObjState { public int iobj; public StripChartEx chart; }

        private struct ColorState { public int argb; public bool upd; }

        private struct ChartState { public StripChartEx ch; }

        private struct ChartTextState { public StringBuilder txt; public bool allData; }

        private struct DblChartState { public Library.StripChartDbl c; }

        /// <summary>
        /// ba has one entry per element of ProcTree.procs, and MarkRelated fills it.
        /// </summary>
        private struct VisitedState { public bool[] ba; }
    }
}
