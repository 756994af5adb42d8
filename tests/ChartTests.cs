/*
 * Drives the program's chart features through its own menus and checks what each step prints. Each
 * scenario method receives the main form, does its steps, writes tagged lines such as "CPU",
 * "SORT" or "STAT" to the console, and closes the form. The matching [Fact] runs the scenario by
 * name through Child, usually while processes from Yes() add load, and asserts on those lines.
 * Menu, Item, Click and MenuClick open the main context menu on a given source control, walk a
 * path of item texts and press the last item, so every check goes through the handlers a user
 * reaches. Most scenarios first call Extend, which turns on 拡張 and waits for CPU values.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WellaRex;
using Xunit;

namespace Tests
{
    // Chart jobs J23-J28: main-window charts, chart menu, 拡張 menu, system status panel, statistics and
    // frequency analysis, monitor windows. Menus are opened on their real source controls and clicked.
    public class ChartTests
    {
        /// <summary>
        /// Casts the static oUfWellaRex to ufWellaRex so that instance handlers such as
        /// PanelDoubleClick can be called directly.
        /// </summary>
        static ufWellaRex W => (ufWellaRex)WellaRex.WellaRex.oUfWellaRex;

        // Opens the main context menu as a right-click on src does: Mono's Show(control, point) leaves SourceControl unset.
        static ContextMenuStrip Menu(Control src) { var m = (ContextMenuStrip)Ui.Get(W, "ctMenu");
            Ui.Call(m, "SetSourceControl", src); m.Show(src, new Point(5, 5)); return m; }
        /// <summary>
        /// Matches by prefix and takes the first hit, so path entries such as "300、" need only the
        /// start of a label. A missing item throws with every item text of the strip, so a failing
        /// test shows what the menu actually held.
        /// </summary>
        static ToolStripItem Item(ToolStrip s, string t) => s.Items.OfType<ToolStripItem>().FirstOrDefault(i => i.Text.StartsWith(t))
            ?? throw new Exception($"no {t} in {Ui.Get(W, "eMenu")}: " + string.Join("|", s.Items.OfType<ToolStripItem>().Select(i => i.Text)));
        static void Click(ToolStrip s, params string[] path)
        {
            // Every entry but the last must be a ToolStripMenuItem, and its DropDown becomes the
            // strip searched next. For example, ("ネットグラフのスケール", "最大", "1E10") descends twice and
            // then presses 1E10.
            for (int i = 0; i < path.Length - 1; i++) s = ((ToolStripMenuItem)Item(s, path[i])).DropDown;
            var it = Item(s, path[path.Length - 1]);
            // A greyed-out final item fails the test instead of being pressed with no effect.
            if (!it.Enabled) throw new Exception("disabled " + it.Text);
            Press(it);
        }
        /// <summary>
        /// The menu is closed after each click, so the next MenuClick opens it again on its own
        /// source control.
        /// </summary>
        static void MenuClick(Control src, params string[] path) { var m = Menu(src); Click(m, path); m.Close(); }

        // 拡張 on as a click on its check box, with a short refresh interval.
        static void Extend(Form f)
        {
            // The interval is set before the check box so the chart fills at 0.5 s. Setting
            // Checked in code raises CheckedChanged just as a click does.
            Ui.On(f, () => { ((NumericUpDown)Ui.Get(f, "nudUpdateView")).Value = 0.5m; ((CheckBox)Ui.Get(f, "cxExtend")).Checked = true; });
            // Waits up to 15000 ms for four CPU values. Four is also the least the frequency
            // analysis accepts, so analysis scenarios can start right away.
            Until(() => Ui.On(f, () => ufWellaRex.chartCpu.DataCount >= 4), 15000);
        }

        /// <summary>
        /// Runs a scenario in a child while a load process runs, prints the child's output and
        /// fails if the output contains SCENARIO-ERROR.
        /// </summary>
        static Child RunWithLoad(string scenario, params string[] args)
        {
            // The load is started before the child and killed in the finally block, even when Run
            // or the assert throws.
            var yes = Yes();
            try {
                // With no arguments the child gets "-s"; 60000 is passed as the run's limit.
                var c = new Child().Run(scenario, 60000, args.Length == 0 ? new[] { "-s" } : args);
                Console.WriteLine(c.Output);
                Assert.DoesNotContain("SCENARIO-ERROR", c.Output);
                return c;
            } finally { yes.Kill(); yes.Dispose(); }
        }

        // J23: the CPU chart takes the load; the right chart of the main window switches to ディスク and ネット;
        // double-click sorts the list by the chart's column; middle-click at the top raises the scale.
        static void MainCharts(Form f)
        {
            Extend(f);
            // With 拡張 on, this item hides the status panel, so the CPU chart moves to the main
            // window's pnCpu; the Fact expects "PANEL False ON True".
            Ui.On(f, () => MenuClick(ufWellaRex.oSysState.pnCpu, "システム状況パネルを表示する"));
            Thread.Sleep(1500);
            Ui.On(f, () => {
                var c = ufWellaRex.chartCpu; var d = c.GetData(0);
                // The load is Value0 + Value1 of the newest value, printed without decimals so the
                // Fact can parse it as an int.
                Console.WriteLine($"CPU {d.Value0 + d.Value1:0} N {c.DataCount} PANEL {ufWellaRex.oSysState.Visible} ON {c.cntrl == Ui.Get(f, "pnCpu")}");
                var pn = (Panel)Ui.Get(f, "pnRight");
                // Each right-chart mode is picked from the menu on pnRight. Afterwards chartRight
                // must be that chart, drawn on a visible pnRight.
                foreach (var (t, ch) in new[] { ("ディスクを表示する", ufWellaRex.chartDisk), ("ネットを表示する", ufWellaRex.chartNet) }) {
                    MenuClick(pn, t);
                    Console.WriteLine($"RIGHT {t} {Ui.Get(f, "chartRight") == ch} {ch.cntrl == pn && pn.Visible && ch.Enabled}");
                }
                f.Activate();
                // The double-click comes after the net chart was chosen, so the list is sorted by
                // the net column; the expected column is coNetTotalDelta.
                W.PanelDoubleClick(pn, EventArgs.Empty);
                Console.WriteLine("SORT " + ((DataGridView)Ui.Get(f, "dgActive")).Columns[(int)Ui.Get(f, "iSortActive")].Name);
                // The scale is forced to index 3 first. The middle-button event is at x 5, y 1,
                // the top of the panel, and must raise the index to 4 with ScaleMax 20.
                int ix = c.ScaleIndex = 3;
                Ui.Call(f, "PanelMouseUp", Ui.Get(f, "pnCpu"), new MouseEventArgs(MouseButtons.Middle, 1, 5, 1, 0));
                Console.WriteLine($"SCALE {ix}->{c.ScaleIndex} {c.ScaleMax}");
                f.Close();
            });
        }

        [Fact]
        public void J23_MainChartsFollowLoadAndSwitch()
        {
            var o = RunWithLoad("ChartTests.MainCharts").Output;
            // Takes the text after "CPU " up to the next space, the whole-number load printed by
            // MainCharts.
            int cpu = int.Parse(o.Split(new[] { "CPU " }, StringSplitOptions.None)[1].Split(' ')[0]);
            // Threshold 100 / ProcessorCount / 2 in integer steps. On 4 processors it is 100 / 4 =
            // 25, then 25 / 2 = 12, about half of one busy core.
            Assert.True(cpu >= 100 / Environment.ProcessorCount / 2, o);
            Assert.Contains("PANEL False ON True", o);
            Assert.Contains("RIGHT ディスクを表示する True True", o);
            Assert.Contains("RIGHT ネットを表示する True True", o);
            Assert.Contains("SORT coNetTotalDelta", o);
            Assert.Contains("SCALE 3->4 20", o);
        }

        // J24: the chart menu of the status panel: hide a chart, move one in the display order, log scale with a
        // chosen maximum, manual scale with a chosen step, copy the values (with the separator of an interval change).
        static void ChartMenu(Form f)
        {
            Extend(f);
            // Changing 0.5 to 0.6 after Extend records an interval change, which the copied values
            // must show as the "----- 更新周期変更 0.6 秒" separator.
            Ui.On(f, () => ((NumericUpDown)Ui.Get(f, "nudUpdateView")).Value = 0.6m);
            // Gives the chart time to take values at the new interval before the menus are used.
            Thread.Sleep(1500);
            var s = ufWellaRex.oSysState;
            Ui.On(f, () => {
                // メモリーを表示する toggles the memory chart, here off: the Fact expects the Phys flag and
                // pnPhys both false.
                MenuClick(s.pnCpu, "メモリーを表示する");
                Console.WriteLine($"PHYS {(s.Chart & EChart.Phys) != 0} {s.pnPhys.Visible}");
                // Moves the net chart to the CPU position. The Fact expects Order 1,2,3,4,5,0 and
                // pnNet to the left of pnCpu.
                MenuClick(s.pnNet, "ネットグラフ表示順", "CPU");
                Console.WriteLine($"ORDER {string.Join(",", ufWellaRex.CSysState.Order)} NETLEFT {s.pnNet.Left < s.pnCpu.Left}");
                var n = ufWellaRex.chartNet;
                MenuClick(s.pnNet, "ネットグラフのスケール", "対数で表示する");
                // A maximum of 1E10 gives ScaleLogMax 10; with ScaleLogMin 3 the divisions are 10
                // − 3 = 7, the expected "3-10 DIV 7".
                MenuClick(s.pnNet, "ネットグラフのスケール", "最大", "1E10");
                Console.WriteLine($"LOG {n.ScaleLog} {n.ScaleLogMin}-{n.ScaleLogMax} DIV {n.ScaleDiv}");
                var d = ufWellaRex.chartDisk;
                MenuClick(s.pnDisk, "ディスクグラフのスケール", "スケールを手動にする");
                // 1 MB/s sets ScaleMax to 1048576, that is 1024 × 1024.
                MenuClick(s.pnDisk, "ディスクグラフのスケール", "1 MB/s");
                Console.WriteLine($"MANUAL {d.ScaleMode} {d.ScaleMax}");
                MenuClick(s.pnCpu, "CPU グラフの値をコピーする");
                // Splits on CRLF and drops empty lines, so a trailing line break does not add to
                // the count.
                var lines = Clipboard.GetText().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Lines minus one must equal the values the chart holds, capped by its width:
                // min(DataCount, cWidth). The last line is expected to begin "CPU [%]、最小".
                Console.WriteLine($"COPY {lines.Length - 1 == Math.Min(ufWellaRex.chartCpu.DataCount, ufWellaRex.chartCpu.cWidth)} {lines.Last()}");
                Console.WriteLine("SEP " + lines.FirstOrDefault(l => l.StartsWith("-----")));
                f.Close();
            });
        }

        [Fact]
        public void J24_ChartMenuShowOrderScaleCopy()
        {
            var o = RunWithLoad("ChartTests.ChartMenu").Output;
            Assert.Contains("PHYS False False", o);
            Assert.Contains("ORDER 1,2,3,4,5,0 NETLEFT True", o);
            Assert.Contains("LOG True 3-10 DIV 7", o);
            Assert.Contains("MANUAL Manual 1048576", o);
            Assert.Contains("COPY True CPU [%]、最小", o);
            Assert.Contains("SEP ----- 更新周期変更 0.6 秒", o);
        }

        // J25: the 拡張 check box menu: top processes kept with each value, split current-value width (item, typed %),
        // numbers on/off, common
        // manual scale, the value under the mouse (on by default), and プロセスを見つける; without the status panel the
        // numbers are painted on 終了待.
        static void ExtendMenu(Form f)
        {
            Extend(f);
            var cx = (CheckBox)Ui.Get(f, "cxExtend");
            Ui.On(f, () => {
                // Two processes are kept with each value, so the TOP line later carries two "pid
                // name %" entries joined by |.
                MenuClick(cx, "拡張時グラフ表示", "値上位プロセスの記憶と表示", "2 プロセス");
                // The trailing space in "現在値の幅 10 " ends the label at 10. In the Fact, "WIDTH
                // 10\n" likewise rejects 100.
                MenuClick(cx, "拡張時グラフ表示", "現在値の分割表示", "現在値の幅 10 ");
                Console.WriteLine($"WIDTH {ufWellaRex.chartCpu.WidthLast}");
                MenuClick(cx, "拡張時グラフ表示", "スケールを手動にする");
                var m = Menu(cx);
                // Finds the one ToolStripTextBox inside 現在値の分割表示; Single() throws if there is none
                // or more than one.
                var tb = ((ToolStripMenuItem)Item(((ToolStripMenuItem)Item(m, "拡張時グラフ表示")).DropDown, "現在値の分割表示")).DropDownItems.OfType<ToolStripTextBox>().Single();
                tb.Text = "20 %";
                // Return commits the typed "20 %". A percentage is stored as a negative
                // nWidthLast, -20, and WidthLast becomes a fifth of the whole width. Example:
                // cWidth 240 and WidthLast 60 give (240 + 60) / 5 = 60.
                Ui.Call(tb, "OnKeyDown", new KeyEventArgs(Keys.Return));
                m.Close();
                Console.WriteLine($"PERCENT {Ui.Get(f, "nWidthLast")} {ufWellaRex.chartCpu.WidthLast == (ufWellaRex.chartCpu.cWidth + ufWellaRex.chartCpu.WidthLast) / 5}");
                // The numbers setting is read before the toggle, so the Fact only checks that it
                // flipped, in either direction.
                bool txt = (bool)Ui.Get(f, "bShowText");
                MenuClick(cx, "拡張時数値表示", "数値を表示する");
                Console.WriteLine($"TEXT {txt} {Ui.Get(f, "bShowText")}");
            });
            // New values arrive with the top-process tags and manual scale in effect before they
            // are read.
            Thread.Sleep(1500);
            Ui.On(f, () => {
                var c = ufWellaRex.chartCpu;
                // Info holds one line per kept process; CRLF becomes | so the Fact's regex sees
                // "pid name % | pid name %".
                Console.WriteLine($"TOP {((CSCDataTag)c.GetData(0).Tag).Info.Replace("\r\n", "|")} SCALE {Ui.Get(f, "eScaleMode")}");
                var pn = ufWellaRex.oSysState.pnCpu;
                // A mouse move near the right edge at half height points at the newest value; the
                // tip must be visible with U, K and the newest-value line.
                Ui.Call(pn, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, pn.Width - 3, pn.Height / 2, 0));
                Console.WriteLine($"TIP {ufWellaRex.TipA.Visible} {ufWellaRex.TipA.lbText.Text.Replace("\r\n", "|")}");
                // Expected to sort dgActive by coCpu and select exactly one row.
                MenuClick(cx, "プロセスを見つける", "CPU Δ% が大きい");
                var dg = (DataGridView)Ui.Get(f, "dgActive");
                Console.WriteLine($"FIND {dg.Columns[(int)Ui.Get(f, "iSortActive")].Name} {dg.SelectedRows.Count}");
                MenuClick(pn, "システム状況パネルを表示する");      // off: the numbers go to the label on 終了待
                // If the earlier toggle turned the numbers off, they are turned back on so that
                // laWait gets painted text.
                if (!(bool)Ui.Get(f, "bShowText")) MenuClick(cx, "拡張時数値表示", "数値を表示する");
            });
            Thread.Sleep(1500);
            Ui.On(f, () => {
                var la = (Label)Ui.Get(f, "laWait");
                var b = new Bitmap(la.Width, la.Height);
                la.DrawToBitmap(b, new Rectangle(Point.Empty, la.Size));
                // Counts pixels darker than brightness 0.5 in the rendered label; any dark pixel
                // counts as painted numbers.
                int ink = Enumerable.Range(0, b.Width * b.Height).Count(i => b.GetPixel(i % b.Width, i / b.Width).GetBrightness() < 0.5f);
                Console.WriteLine($"NUMBERS {la.Text.StartsWith("CPU ")} {ink > 0}");
                f.Close();
            });
        }

        [Fact]
        public void J25_ExtendMenuChartSettings()
        {
            var o = RunWithLoad("ChartTests.ExtendMenu").Output;
            Assert.Matches(@"TOP \d+ \S+ [\d.]+ %\|\d+ \S+ [\d.]+ % SCALE Manual", o);
            Assert.Contains("WIDTH 10\n", o);
            Assert.Matches(@"TIP True [\d.]+ % \([\d.]+ %\)\|U [\d.]+ %\|K [\d.]+ %\|.*最新値\)\|\d+ ", o);
            Assert.Contains("FIND coCpu 1", o);
            Assert.Contains("PERCENT -20 True", o);
            Assert.Matches("TEXT (True False|False True)", o);
            Assert.Contains("NUMBERS True True", o);
        }

        // J26: the system status panel opens with its six charts; the Shift+right-click menu stacks them
        // vertically, keeps it on top, changes the border (the DWM policy reaches the stand-in), the numbers, the
        // labels (also from the title's menu) and the chart width.
        static void SysPanel(Form f)
        {
            Extend(f);
            var s = ufWellaRex.oSysState;
            Ui.On(f, () => {
                var pns = new Control[] { s.pnCpu, s.pnPhys, s.pnCommit, s.pnIo, s.pnDisk, s.pnNet };
                // All six panels must be visible and share pnCpu's Top, that is, lie side by side
                // before 縦に並べる.
                Console.WriteLine($"PANEL {s.Visible} {pns.Count(p => p.Visible)} {pns.All(p => p.Top == s.pnCpu.Top)}");
                // Shift stays held for all the panel-menu clicks below and is released before the
                // title's menu is used.
                Hold(Keys.Shift);
                MenuClick(s.pnCpu, "縦に並べる");
                MenuClick(s.pnCpu, "常に最前面に表示する");
                MenuClick(s.pnCpu, "パネルの縁", "シングル(影あり)");
                MenuClick(s.pnCpu, "パネルの縁", "シングル(影なし)");
                MenuClick(s.pnCpu, "グラフ・ラベル", "値の平均を表示する");
                // Records the numbers flag before toggling, so the Fact can expect "TEXT True
                // False".
                bool txt = s.ShowTextE;
                MenuClick(s.pnCpu, "数値を表示する");
                // The width is taken before the 300 choice; the Fact expects the panel to grow by
                // 200.
                int w0 = s.Width;
                MenuClick(s.pnCpu, "グラフの幅", "300、");
                Hold(Keys.None);
                // The same label setting is reached from laCpuTitle's menu without Shift, and must
                // set Max on chart 0.
                MenuClick(s.laCpuTitle, "グラフ・ラベル", "値の最大を表示する");
                Console.WriteLine($"TEXT {txt} {s.ShowTextE} MAX {s.ChartLabel(0).HasFlag(EChartLa.Max)}");
                Console.WriteLine($"VERT {s.Vertical} {pns.All(p => p.Left == s.pnCpu.Left)} TOP {s.TopMost} BORDER {s.Border} {s.FormBorderStyle}"
                    + $" AVE {s.ChartLabel(0).HasFlag(EChartLa.Average)} WIDTH {s.Width - w0}");
                f.Close();
            });
        }

        [Fact]
        public void J26_SystemStatusPanelMenu()
        {
            var c = RunWithLoad("ChartTests.SysPanel");
            Assert.Contains("PANEL True 6 True", c.Output);
            Assert.Contains("VERT True True TOP True BORDER Single FixedSingle AVE True WIDTH 200", c.Output);
            // The child's log must record a DwmSetWindowAttribute call from the border change.
            Assert.Contains("dwmapi DwmSetWindowAttribute(", c.Log);
            Assert.Contains("TEXT True False MAX True", c.Output);
        }

        // J27: a square wave with a 16 s period (256 values at 1 s) in the CPU chart; its statistics (all data,
        // Shift) and its spectrum, by FFT and by DFT, through the chart menu.
        static void Analysis(Form f)
        {
            Extend(f);
            var s = ufWellaRex.oSysState;
            Ui.On(f, () => {
                ((NumericUpDown)Ui.Get(f, "nudUpdateView")).Value = 1;
                // The values are dated 300 s in the past, one second apart, so the interval reads
                // as 1 秒.
                var c = ufWellaRex.chartCpu; var t0 = DateTime.Now.AddSeconds(-300);
                c.Clear(true, false, false, true);
                // i / 8 % 2 gives 8 values of 60 then 8 of 20, a 16-value period. With Value1 10
                // the totals are 70 and 30: mean 50 and variance 20² = 400, as asserted.
                for (int i = 0; i < 256; i++)
                    c.UpdateData(new Library.StripChart.CData { Value0 = i / 8 % 2 == 0 ? 60 : 20, Value1 = 10, Tag = new CSCDataTag { Date = t0.AddSeconds(i) } });
                foreach (var t in new[] { "CPU グラフの統計値", "CPU グラフの周波数分析" }) {
                    // Shift is held only during the click, so the statistics take all data rather
                    // than the shown part.
                    var m = Menu(s.pnCpu); Hold(Keys.Shift); Click(m, t); Hold(Keys.None); m.Close();
                }
                // The windows just opened are the last entries of the static loStatistics and
                // loFourier lists.
                var st = ufStatistics.loStatistics.Last();
                Console.WriteLine("STAT " + ((Label)Ui.Get(st, "laB")).Text.Replace("\r\n", "|"));
                var ff = ufFourier.loFourier.Last();
                foreach (var n in new[] { "FFT", "DFT" }) {
                    var d = (Library.StripChartDbl.CData[])Ui.Get(ff, "DstData");
                    // The search starts at 1 to skip the constant term at 0. With 256 values at 1
                    // s, the square wave peaks at k = 16.
                    int k = Enumerable.Range(1, d.Length - 1).OrderByDescending(i => d[i].Value0).First();
                    // Frequency is k × FreqStep, so 16 / 256 s = 0.0625 Hz.
                    Console.WriteLine($"PEAK {n} {k * (double)Ui.Call(ff, "FreqStep"):0.0000} Hz {d[k].Value0:0.0} of {d.Length} {ff.Text}");
                    // The button switches the method, so the second pass prints the DFT result.
                    Ui.Call(ff, "btFftClick", null, EventArgs.Empty);
                }
                // Half the values from a typed start past the middle: the slice stops at the last value.
                foreach (var (box, text) in new[] { ("tstbLen", "-2"), ("tstbPos", "200") }) {
                    // Carriage return commits each box. A length of -2 means half, 128 values, but
                    // from position 200 only 256 − 200 = 56 remain, so TAIL is 56.
                    var tb = (ToolStripTextBox)Ui.Get(ff, box); tb.Text = text; Ui.Call(tb, "OnKeyPress", new KeyPressEventArgs('\r'));
                }
                Console.WriteLine("TAIL " + ((Array)Ui.Get(ff, "Src")).Length);
                // Both windows have an owner before 独立 is pressed.
                Console.WriteLine($"OWNED {ff.Owner != null} {st.Owner != null}");
                Press((ToolStripItem)Ui.Get(ff, "tsmiIndep"));
            });
            // 独立 on: both windows lose their owner and stay on the screen; 独立 off again is what the close saves.
            Form[] both() => new Form[] { ufFourier.loFourier.Last(), ufStatistics.loStatistics.Last() };
            // Waits up to 5000 ms until both windows are visible again after losing their owner.
            Until(() => Ui.On(f, () => both().All(w => Win32Api.W32.IsWindowVisible(w.Handle))), 5000);
            Ui.On(f, () => {
                Console.WriteLine($"INDEP {CFourier.Indep} {both().All(w => w.Owner == null)} SHOWN {both().All(w => Win32Api.W32.IsWindowVisible(w.Handle))}");
                // 独立 is pressed again so the close saves it off; the second run in the Fact must
                // read False.
                Press((ToolStripItem)Ui.Get(both()[0], "tsmiIndep"));
                f.Close();
            });
        }
        /// <summary>
        /// Prints the stored 独立 flag as the program starts and then closes the form; it also serves
        /// as a plain start-and-close run.
        /// </summary>
        static void ReadIndep(Form f) { Console.WriteLine("READ INDEP " + CFourier.Indep); Ui.On(f, f.Close); }

        [Fact]
        public void J27_StatisticsAndSpectrumOfChart()
        {
            var c = RunWithLoad("ChartTests.Analysis"); var o = c.Output;
            Assert.Contains("値数 256全、間隔 1 秒|", o);
            Assert.Matches(@"平均  50\.000\|RMS  [\d.]+\|中央  [\d.]+\|最大  70\.000\|最小  30\.000\|分散  400（標準偏差 20）", o);
            Assert.Contains("PEAK FFT 0.0625 Hz", o);
            Assert.Contains("PEAK DFT 0.0625 Hz", o);
            Assert.Contains("TAIL 56", o);
            Assert.Contains("OWNED True True", o);
            Assert.Contains("INDEP True True SHOWN True", o);
            // A second Run on the same Child must read 独立 as off, the value saved by the first
            // run's close.
            Assert.Contains("READ INDEP False", c.Run("ChartTests.ReadIndep", 30000, "-s").Output);
        }

        // J27, too few values: the analysis is refused with a message, and the program still exits when closed.
        static void TooFew(Form f)
        {
            Extend(f);
            Ui.On(f, () => {
                ufWellaRex.chartCpu.Clear(true, false, false, true);
                // Three values, one fewer than the four the analysis requires.
                for (int i = 0; i < 3; i++) ufWellaRex.chartCpu.UpdateData(new Library.StripChart.CData { Value0 = i, Tag = new CSCDataTag { Date = DateTime.Now } });
            });
            // Posted with BeginInvoke rather than waited for, so this thread can go on polling for
            // the message box while the menu handler runs.
            f.BeginInvoke((Action)(() => MenuClick(ufWellaRex.oSysState.pnCpu, "CPU グラフの周波数分析")));
            Until(() => Application.OpenForms.OfType<Library.MsgBoxA>().Any(), 10000);
            Ui.On(f, () => {
                var mb = Application.OpenForms.OfType<Library.MsgBoxA>().First();
                // Keeps only the texts of the box's controls that mention 値数, the count message.
                Console.WriteLine("MESSAGE " + string.Join("|", All(mb).OfType<Control>().Select(c => c.Text).Where(t => t.Contains("値数"))));
                mb.Close();
            });
            Thread.Sleep(500);
            Ui.On(f, f.Close);
        }

        [Fact]
        public void J27_TooFewValuesAreRefusedAndTheProgramStillExits()
        {
            var c = new Child().Run("ChartTests.TooFew", 40000, "-s");
            Assert.Contains("MESSAGE 値数 3 は少な過ぎます。4 以上必要。", c.Output);
            // Exit code 0 shows the program still ends normally after the refused analysis.
            Assert.Equal(0, c.ExitCode);
        }

        // J27 on a 150% screen (Xft.dpi 144): the analysis window's saved size is read back scaled, so a
        // start and close keeps it instead of shrinking it by the scale.
        [Fact]
        public void J27_AnalysisWindowSizeIsKeptOnAScaledScreen()
        {
            var c = new Child();
            Directory.CreateDirectory(Path.Combine(c.Home, ".config", "Tests"));
            // Writes a saved analysis window of 600 × 400 at 10,20 into the child's settings
            // before it starts.
            File.WriteAllText(Path.Combine(c.Home, ".config", "Tests", "Tests.ini"), "[Genaral]\r\nFourier=10,20,600,400,4,0,0,1,1,0,1\r\n");
            // Xvfb drops its properties when the last client leaves, so a client holds on while the program runs.
            var hold = Process.Start(new ProcessStartInfo("xprop", "-root -spy RESOURCE_MANAGER") { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading one line means the spying client is connected before the property is set.
            hold.StandardOutput.ReadLine();
            // Xft.dpi 144 is 1.5 times 96, the 150% screen.
            Process.Start("xprop", "-root -f RESOURCE_MANAGER 8s -set RESOURCE_MANAGER \"Xft.dpi: 144\"").WaitForExit();
            try { c.Run("ChartTests.ReadIndep", 30000, "-s"); }
            finally { Process.Start("xprop", "-root -remove RESOURCE_MANAGER").WaitForExit(); hold.Kill(); }
            // After one start and close the saved size must still read 600,400.
            Assert.Contains("Fourier=10,20,600,400,", c.Ini);
        }

        // J28: プロセスをモニタする on the loaded process opens a monitor with its values; the statistics of a
        // monitor chart are those of the values shown; items are added and removed, all scales set, values cleared;
        // Shift monitors every process of the same file; システムをモニタする too.
        static void Monitor(Form f)
        {
            Extend(f);
            // The pid of the first load process comes from YES_PID, set by the Fact.
            int pid = int.Parse(Environment.GetEnvironmentVariable("YES_PID"));
            ufMonitor mon = null;
            Ui.On(f, () => {
                var dg = (DataGridView)Ui.Get(f, "dgActive"); int co = ((DataGridViewColumn)Ui.Get(f, "coPid")).Index;
                dg.ClearSelection();
                // Selects the row whose CPid contains the load's pid, so the monitor opens on that
                // process.
                dg.Rows.Cast<DataGridViewRow>().First(r => r.Cells[co].Value is ufWellaRex.CPid p && p.Pids.Contains(pid)).Selected = true;
                MenuClick((Control)Ui.Get(f, "cxExtend"), ufWellaRex.csMenuMonitor);
                mon = Application.OpenForms.OfType<ufMonitor>().Last();
            });
            // Waits up to 15000 ms until the first monitor item holds six values.
            Until(() => Ui.On(f, () => mon.oMonitor.Items[0].Chart.DataCount >= 6), 15000);
            Ui.On(f, () => {
                var it = mon.oMonitor.Items; var ch = it[0].Chart;
                int n = Math.Min(ch.DataCount, ch.cWidth);
                // GetData(-i) for i from 0 to n − 1 reads the shown values, newest first, with n
                // capped by the chart width.
                var shown = Enumerable.Range(0, n).Select(i => ch.GetData(-i).Value0).ToList();
                // The #,0.000 format matches the statistics window, so the Fact can compare the
                // max and min texts directly.
                Console.WriteLine($"MON {mon.oMonitor.Obj.Any(p => p.Pid == pid)} {it[0].cmMonitor.SelectedItem} {it[0].laCurrent.Text} COUNT {n} MAX {shown.Max():#,0.000} MIN {shown.Min():#,0.000}");
                // The cursor is placed over the first item's chart so the statistics menu works on
                // that chart.
                Cursor.Position = it[0].pnChart.PointToScreen(new Point(5, 5));
                MenuClick(mon, ufWellaRex.csMenuChartStat);
                Console.WriteLine("STAT " + ((Label)Ui.Get(ufStatistics.loStatistics.Last(), "laB")).Text.Replace("\r\n", "|"));
                MenuClick(mon, "項目を追加する");
                // One item is added and one removed; the Fact expects 4 items, of which 3 are not
                // Removed.
                int added = it.Count;
                MenuClick(mon, "項目を削除する");
                Console.WriteLine($"ITEMS {added} {it.Count(i => !i.Removed)}");
                MenuClick(mon, "全グラフのスケール", "手動");
                MenuClick(mon, "全グラフの値を消去する");
                // Manual scale is expected at index 0 on each item, and clearing must leave no
                // values.
                Console.WriteLine($"SCALE {string.Join(",", it.Select(i => i.cmScale.SelectedIndex))} CLEAR {it.Sum(i => i.Chart.DataCount)}");
                Hold(Keys.Shift);
                // Holding Shift opens a new monitor for every process of the same file; the first
                // monitor must still watch one process.
                MenuClick((Control)Ui.Get(f, "cxExtend"), ufWellaRex.csMenuMonitor);
                Hold(Keys.None);
                var grp = Application.OpenForms.OfType<ufMonitor>().Last().oMonitor.Obj;
                int pid2 = int.Parse(Environment.GetEnvironmentVariable("YES_PID2"));
                Console.WriteLine($"GROUP {mon.oMonitor.Obj.Count} {grp.Any(p => p.Pid == pid2) && grp.All(p => p.Name == "yes")}");
                MenuClick((Control)Ui.Get(f, "cxExtend"), ufWellaRex.csMenuMoniSys);
            });
            // Gives the system monitor time to collect values before its item counts are read.
            Thread.Sleep(2000);
            Ui.On(f, () => {
                var sys = Application.OpenForms.OfType<ufMonitor>().Last();
                Console.WriteLine($"SYS {sys != mon} {string.Join(",", sys.oMonitor.Items.Select(i => i.cmMonitor.SelectedItem + "=" + i.Chart.DataCount))}");
                f.Close();
            });
        }

        [Fact]
        public void J28_MonitorProcessAndSystem()
        {
            var yes = Enumerable.Range(0, 2).Select(_ => Yes()).ToList();
            try {
                // Both load pids are passed to the child through the environment, for the single
                // and Shift monitors.
                var c = new Child { Env = { ["YES_PID"] = yes[0].Id.ToString(), ["YES_PID2"] = yes[1].Id.ToString() } }.Run("ChartTests.Monitor", 60000, "-s");
                Console.WriteLine(c.Output);
                // Captures the count, max and min printed by the monitor. The statistics text must
                // repeat the same values, so it covers exactly the values shown.
                var m = System.Text.RegularExpressions.Regex.Match(c.Output, @"MON True CPU \S+ 日:時:分:秒 COUNT (\d+) MAX (\S+) MIN (\S+)");
                Assert.True(m.Success && double.Parse(m.Groups[2].Value) > 0, c.Output);
                Assert.Contains($"値数 {m.Groups[1].Value}、", c.Output);
                Assert.Contains($"最大  {m.Groups[2].Value}|最小  {m.Groups[3].Value}|", c.Output);
                Assert.Contains("ITEMS 4 3", c.Output);
                Assert.Contains("SCALE 0,0,0 CLEAR 0", c.Output);
                Assert.Contains("GROUP 1 True", c.Output);
                Assert.Matches(@"SYS True CPU=[1-9]\d*,Physical memory=[1-9]", c.Output);
            } finally { yes.ForEach(p => { p.Kill(); p.Dispose(); }); }
        }
    }
}
