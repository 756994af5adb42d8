using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WellaRex;
using Xunit;
using static Tests.WatchTests;

namespace Tests
{
    // Chart jobs J23-J28: main-window charts, chart menu, 拡張 menu, system status panel, statistics and
    // frequency analysis, monitor windows. Menus are opened on their real source controls and clicked.
    public class ChartTests
    {
        static ufWellaRex W => (ufWellaRex)WellaRex.WellaRex.oUfWellaRex;

        // Opens the main context menu as a right-click on src does: Mono's Show(control, point) leaves SourceControl unset.
        static ContextMenuStrip Menu(Control src) { var m = (ContextMenuStrip)Ui.Get(W, "ctMenu");
            Ui.Call(m, "SetSourceControl", src); m.Show(src, new Point(5, 5)); return m; }
        static ToolStripItem Item(ToolStrip s, string t) => s.Items.OfType<ToolStripItem>().FirstOrDefault(i => i.Text.StartsWith(t))
            ?? throw new Exception($"no {t} in {Ui.Get(W, "eMenu")}: " + string.Join("|", s.Items.OfType<ToolStripItem>().Select(i => i.Text)));
        static void Click(ToolStrip s, params string[] path)
        {
            for (int i = 0; i < path.Length - 1; i++) s = ((ToolStripMenuItem)Item(s, path[i])).DropDown;
            // A mouse-up on an item raises its strip's ItemClicked, then the item's click raises its parent's DropDownItemClicked.
            var it = Item(s, path[path.Length - 1]);
            if (!it.Enabled) throw new Exception("disabled " + it.Text);
            Ui.Call(s, "OnItemClicked", new ToolStripItemClickedEventArgs(it));
            it.PerformClick();
        }
        static void MenuClick(Control src, params string[] path) { var m = Menu(src); Click(m, path); m.Close(); }

        // Holds Shift/Ctrl for Control.ModifierKeys as the X11 keyboard state does while a key is down.
        static void Mods(Keys k)
        {
            const BindingFlags bf = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            var drv = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetField("driver", bf).GetValue(null);
            var kb = drv.GetType().GetField("Keyboard", bf).GetValue(drv);
            var t = (byte[])kb.GetType().GetField("key_state_table", bf).GetValue(kb);
            t[0x10] = (byte)((k & Keys.Shift) != 0 ? 0x80 : 0);
            t[0x11] = (byte)((k & Keys.Control) != 0 ? 0x80 : 0);
        }

        // 拡張 on as a click on its check box, with a short refresh interval.
        static void Extend(Form f)
        {
            Ui.On(f, () => { ((NumericUpDown)Ui.Get(f, "nudUpdateView")).Value = 0.5m; ((CheckBox)Ui.Get(f, "cxExtend")).Checked = true; });
            WaitFor(() => Ui.On(f, () => ufWellaRex.chartCpu.DataCount >= 4), 15000);
        }

        static Child RunWithLoad(string scenario, params string[] args)
        {
            var yes = Process.Start(new ProcessStartInfo("sh", "-c \"exec yes > /dev/null\"") { UseShellExecute = false });
            try {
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
            Ui.On(f, () => MenuClick(ufWellaRex.oSysState.pnCpu, "システム状況パネルを表示する"));
            Thread.Sleep(1500);
            Ui.On(f, () => {
                var c = ufWellaRex.chartCpu; var d = c.GetData(0);
                Console.WriteLine($"CPU {d.Value0 + d.Value1:0} N {c.DataCount} PANEL {ufWellaRex.oSysState.Visible} ON {c.cntrl == Ui.Get(f, "pnCpu")}");
                var pn = (Panel)Ui.Get(f, "pnRight");
                foreach (var (t, ch) in new[] { ("ディスクを表示する", ufWellaRex.chartDisk), ("ネットを表示する", ufWellaRex.chartNet) }) {
                    MenuClick(pn, t);
                    Console.WriteLine($"RIGHT {t} {Ui.Get(f, "chartRight") == ch} {ch.cntrl == pn && pn.Visible && ch.Enabled}");
                }
                f.Activate();
                W.PanelDoubleClick(pn, EventArgs.Empty);
                Console.WriteLine("SORT " + ((DataGridView)Ui.Get(f, "dgActive")).Columns[(int)Ui.Get(f, "iSortActive")].Name);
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
            int cpu = int.Parse(o.Split(new[] { "CPU " }, StringSplitOptions.None)[1].Split(' ')[0]);
            Assert.True(cpu >= 100 / Environment.ProcessorCount / 2, o);
            Assert.Contains("PANEL False ON True", o);
            Assert.Contains("RIGHT ディスクを表示する True True", o);
            Assert.Contains("RIGHT ネットを表示する True True", o);
            Assert.Contains("SORT coNetTotalDelta", o);
            Assert.Contains("SCALE 3->4 20", o);
        }

        // J24: the chart menu of the status panel: hide a chart, move one in the display order, log scale with a
        // chosen maximum, manual scale with a chosen step, copy the values.
        static void ChartMenu(Form f)
        {
            Extend(f);
            var s = ufWellaRex.oSysState;
            Ui.On(f, () => {
                MenuClick(s.pnCpu, "メモリーを表示する");
                Console.WriteLine($"PHYS {(s.Chart & EChart.Phys) != 0} {s.pnPhys.Visible}");
                MenuClick(s.pnNet, "ネットグラフ表示順", "CPU");
                Console.WriteLine($"ORDER {string.Join(",", ufWellaRex.CSysState.Order)} NETLEFT {s.pnNet.Left < s.pnCpu.Left}");
                var n = ufWellaRex.chartNet;
                MenuClick(s.pnNet, "ネットグラフのスケール", "対数で表示する");
                MenuClick(s.pnNet, "ネットグラフのスケール", "最大", "1E10");
                Console.WriteLine($"LOG {n.ScaleLog} {n.ScaleLogMin}-{n.ScaleLogMax} DIV {n.ScaleDiv}");
                var d = ufWellaRex.chartDisk;
                MenuClick(s.pnDisk, "ディスクグラフのスケール", "スケールを手動にする");
                MenuClick(s.pnDisk, "ディスクグラフのスケール", "1 MB/s");
                Console.WriteLine($"MANUAL {d.ScaleMode} {d.ScaleMax}");
                MenuClick(s.pnCpu, "CPU グラフの値をコピーする");
                var lines = Clipboard.GetText().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Console.WriteLine($"COPY {lines.Length - 1 == Math.Min(ufWellaRex.chartCpu.DataCount, ufWellaRex.chartCpu.cWidth)} {lines.Last()}");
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
        }

        // J25: the 拡張 check box menu: top processes kept with each value, split current-value width, common
        // manual scale, the value under the mouse (on by default), and プロセスを見つける.
        static void ExtendMenu(Form f)
        {
            Extend(f);
            var cx = (CheckBox)Ui.Get(f, "cxExtend");
            Ui.On(f, () => {
                MenuClick(cx, "拡張時グラフ表示", "値上位プロセスの記憶と表示", "2 プロセス");
                MenuClick(cx, "拡張時グラフ表示", "現在値の分割表示", "現在値の幅 10 ");
                MenuClick(cx, "拡張時グラフ表示", "スケールを手動にする");
            });
            Thread.Sleep(1500);
            Ui.On(f, () => {
                var c = ufWellaRex.chartCpu;
                Console.WriteLine($"TOP {((CSCDataTag)c.GetData(0).Tag).Info.Replace("\r\n", "|")} WIDTH {c.WidthLast} SCALE {Ui.Get(f, "eScaleMode")}");
                var pn = ufWellaRex.oSysState.pnCpu;
                Ui.Call(pn, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, pn.Width - 3, pn.Height / 2, 0));
                Console.WriteLine($"TIP {ufWellaRex.TipA.Visible} {ufWellaRex.TipA.lbText.Text.Replace("\r\n", "|")}");
                MenuClick(cx, "プロセスを見つける", "CPU Δ% が大きい");
                var dg = (DataGridView)Ui.Get(f, "dgActive");
                Console.WriteLine($"FIND {dg.Columns[(int)Ui.Get(f, "iSortActive")].Name} {dg.SelectedRows.Count}");
                f.Close();
            });
        }

        [Fact]
        public void J25_ExtendMenuChartSettings()
        {
            var o = RunWithLoad("ChartTests.ExtendMenu").Output;
            Assert.Matches(@"TOP \d+ \S+ [\d.]+ %\|\d+ \S+ [\d.]+ % WIDTH 10 SCALE Manual", o);
            Assert.Matches(@"TIP True [\d.]+ % \([\d.]+ %\)\|U [\d.]+ %\|K [\d.]+ %\|.*最新値\)\|\d+ ", o);
            Assert.Contains("FIND coCpu 1", o);
        }

        // J26: the system status panel opens with its six charts; the Shift+right-click menu stacks them
        // vertically, keeps it on top, changes the border (the DWM policy reaches the stand-in), the labels and
        // the chart width.
        static void SysPanel(Form f)
        {
            Extend(f);
            var s = ufWellaRex.oSysState;
            Ui.On(f, () => {
                var pns = new Control[] { s.pnCpu, s.pnPhys, s.pnCommit, s.pnIo, s.pnDisk, s.pnNet };
                Console.WriteLine($"PANEL {s.Visible} {pns.Count(p => p.Visible)} {pns.All(p => p.Top == s.pnCpu.Top)}");
                Mods(Keys.Shift);
                MenuClick(s.pnCpu, "縦に並べる");
                MenuClick(s.pnCpu, "常に最前面に表示する");
                MenuClick(s.pnCpu, "パネルの縁", "シングル(影あり)");
                MenuClick(s.pnCpu, "パネルの縁", "シングル(影なし)");
                MenuClick(s.pnCpu, "グラフ・ラベル", "値の平均を表示する");
                MenuClick(s.pnCpu, "グラフの幅", "300、");
                Mods(Keys.None);
                Console.WriteLine($"VERT {s.Vertical} {pns.All(p => p.Left == s.pnCpu.Left)} TOP {s.TopMost} BORDER {s.Border} {s.FormBorderStyle}"
                    + $" AVE {(ufWellaRex.CSysState.ChartLabel & EChartLa.Average) != 0} WIDTH {ufWellaRex.chartCpu.cWidth}");
                f.Close();
            });
        }

        [Fact]
        public void J26_SystemStatusPanelMenu()
        {
            var c = RunWithLoad("ChartTests.SysPanel");
            Assert.Contains("PANEL True 6 True", c.Output);
            Assert.Contains("VERT True True TOP True BORDER Single FixedSingle AVE True WIDTH 300", c.Output);
            Assert.Contains("dwmapi DwmSetWindowAttribute(", c.Log);
        }
    }
}
