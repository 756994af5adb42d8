/*
 * Runs xUnit tests in this process against the Library classes: strip charts, process and CPU
 * information, per-process network counters, a tooltip window, the About window, a colour dialog
 * and a low-level mouse hook. Tests that need WinForms timers or fades drive the message loop
 * themselves through PumpUntil, polling a condition between calls to Application.DoEvents. Private
 * chart state is read by reflection through Pixel, and protected mouse handlers are invoked the
 * same way to stand for pointer movement. The mouse hook test routes the program's Win32 call log
 * to a temporary file by setting W32STUB_LOG, then counts the logged calls.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Library;
using Xunit;

namespace Tests
{
    // The first-commit Library classes as the program's jobs use them, in this process (under xvfb-run).
    public class LibraryTests
    {
        // Pumps this thread's messages until the condition holds (WinForms timers run in the pump).
        internal static bool PumpUntil(Func<bool> until, int ms = 5000)
        {
            var sw = Stopwatch.StartNew();
            while (!until() && sw.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(20); }
            // The condition is checked once more after the loop, so one that turns true just at
            // the deadline still counts as success.
            return until();
        }

        /// <summary>
        /// Reads the chart's private bitmap and returns one pixel as ARGB, so it can be compared
        /// with the chart's colour properties.
        /// </summary>
        static int Pixel(object chart, int x, int y) =>
            ((Bitmap)typeof(StripChart).GetField("bmp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(chart)).GetPixel(x, y).ToArgb();

        // J23/J28: a chart takes values (NaN = break), reports min/max/average and its scale, and draws the newest column.
        [Fact]
        public void StripChartsTakeTheDataGivenAndReportTheirScale()
        {
            // Taken first so the final assert can show that none of the updates or drawing below
            // raised the count.
            int excepts = StripChart.Excepts;
            using var p = new Panel { Width = 102, Height = 52 };   // 100 x 50 inside the border
            var c = new StripChart(false, 300, false);
            c.SetControl(p);
            Assert.True(c.SetScale(0, 100));
            // A scale whose bottom and top are equal is rejected with false.
            Assert.False(c.SetScale(5, 5));
            foreach (float v in new[] { 10f, 30f, float.NaN, 50f }) c.UpdateChart(new StripChart.CData { Value0 = v });
            Assert.True(c.GetMinMaxAve(0, true, false, out float mn, out float mx, out float av));
            // The NaN is skipped rather than counted, so the average is (10 + 30 + 50) / 3 = 30.
            Assert.Equal((10f, 50f, 30f), (mn, mx, av));
            // Row = A·v + B on 50 rows: A = -(50 - 1) / 100 = -0.49 and B = 49, so 0 maps to row
            // 49 (bottom) and 100 to row 0.
            Assert.Equal((-0.49f, 49f), ((float)Math.Round(c.ScaleA, 4), c.ScaleB));
            // Index 0 is the newest sample and negative indexes go back in time: -1 is the NaN.
            // Only four samples exist, so -4 returns null.
            Assert.Equal(50f, c.GetData(0).Value0);
            Assert.True(float.IsNaN(c.GetData(-1).Value0));
            Assert.Null(c.GetData(-4));
            // value 50 of 0..100 on 50 rows: background above row 24, the bar below it
            Assert.Equal((c.BackColor, c.ForeColor), (Pixel(c, 99, 10), Pixel(c, 99, 40)));
            // Column 99 holds the newest sample (50) and column 98 the NaN before it, which is
            // drawn in the border colour.
            Assert.Equal(c.BorderColor, Pixel(c, 98, 40));   // the break column

            var d = new StripChartDbl(false, 300, true);
            d.SetControl(p);
            Assert.True(d.SetScale(0, 4e9));
            d.UpdateChart(new StripChartDbl.CData { Value0 = 1e9, Value1 = 2e9 });
            d.UpdateChart(new StripChartDbl.CData { Value0 = 3e9, Value1 = 0 });
            // Index 2 agrees with the sum of both values, which is 3e9 in each sample, so min, max
            // and average are all 3e9.
            Assert.True(d.GetMinMaxAve(2, true, false, out double dmn, out double dmx, out double dav));
            Assert.Equal((3e9, 3e9, 3e9), (dmn, dmx, dav));
            Assert.True(d.GetMinMaxAve(1, true, false, out dmn, out dmx, out dav));
            // Index 1 reads Value1 alone: 2e9 then 0, giving min 0, max 2e9 and average 1e9.
            Assert.Equal((0d, 2e9, 1e9), (dmn, dmx, dav));
            Assert.Equal(-49 / 4e9, d.ScaleA, 15);
            Assert.Equal(3e9, d.GetData(0).Value0);
            // stacked column of 1e9 + 2e9: Value0 part (rows 13..23) over Value1 part (rows 24..49)
            Assert.Equal((d.BackColor, d.ForeColor0, d.ForeColor1), (Pixel(d, 98, 5), Pixel(d, 98, 18), Pixel(d, 98, 40)));
            Assert.Equal(excepts, StripChart.Excepts);
        }

        // J05/J11: the process list holds a process this test started, with its parent, name, command line and growing CPU time.
        [Fact]
        public void ProcessInfoListsAStartedProcessWithGrowingCpuTime()
        {
            // The shell execs yes, so the process id is yes itself and its parent is this test
            // process.
            using var busy = Yes("wr-marker");
            try {
                // The pause lets yes accumulate CPU time before the first snapshot, and the second
                // pause lets it grow before the next.
                Thread.Sleep(300);
                var a = ProcessInfo.GetProcessInfos().Single(x => x.UniqueProcessId == busy.Id);
                Thread.Sleep(500);
                var b = ProcessInfo.GetProcessInfos().Single(x => x.UniqueProcessId == busy.Id);
                Assert.Equal(("yes", Process.GetCurrentProcess().Id), (b.ProcessName, b.InheritedFromUniqueProcessId));
                Assert.True(b.UserTime + b.KernelTime > a.UserTime + a.KernelTime, $"{a.UserTime}+{a.KernelTime} -> {b.UserTime}+{b.KernelTime}");
                Assert.True(b.CycleTime > a.CycleTime && b.WorkingSetSize > 0 && b.NumberOfThreads >= 1);
                Assert.EndsWith("yes", ProcessInfo.GetProcessFileName(busy.Id));
                IntPtr h = Win32Api.W32.OpenProcess(0x410 /*QUERY_INFORMATION | VM_READ, as the list does*/, false, (uint)busy.Id);
                // The command line is read through the opened handle, which is then closed. It
                // must carry the marker argument given to yes.
                Assert.True(ProcessInfo.GetCommandLineString(h, out string cmd));
                Win32Api.W32.CloseHandle(h);
                Assert.Contains("wr-marker", cmd);
                var sys = ProcessInfo.GetSystemProcessorInfo();
                // System-wide processor totals, separate from the per-process snapshot.
                Assert.True(sys.UserTime > 0 && sys.IdleTime > 0);
            } finally { busy.Kill(); }
        }

        // J11 (as administrator): NetPerf counts the bytes of a loopback TCP transfer for this process.
        [Fact]
        public void NetPerfCountsLoopbackTransferOfThisProcess()
        {
            NetPerf r = NetPerf.StartPresenter();
            Thread.Sleep(1500);
            // Discards whatever was counted before the transfer, so the next read covers only this
            // test's traffic.
            r.GetCounterAndReset();
            // Port 0 lets the system choose a free port, which is then read back from
            // LocalEndpoint.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            using (var cl = new TcpClient()) {
                cl.Connect(IPAddress.Loopback, ((IPEndPoint)l.LocalEndpoint).Port);
                using var sv = l.AcceptTcpClient();
                cl.GetStream().Write(new byte[200_000], 0, 200_000);
                var buf = new byte[65536];
                int got = 0;
                while (got < 200_000) got += sv.GetStream().Read(buf, 0, buf.Length);
                // Waits while the connection is still open so the counters can take in the
                // transfer before they are read.
                Thread.Sleep(1500);
            }
            l.Stop();
            var counts = r.GetCounterAndReset();
            // StopPresenter also sets the reference to null, which the next assert checks.
            Assert.True(NetPerf.StopPresenter(ref r));
            Assert.Null(r);
            int pid = Process.GetCurrentProcess().Id;
            Assert.True(counts.ContainsKey(pid), string.Join(",", counts.Keys));
            // Both ends of the connection belong to this process, so send and receive each count
            // at least the 200,000 bytes. Up to twice that is allowed for overhead.
            Assert.InRange(counts[pid].Send, 200_000UL, 400_000UL);
            Assert.InRange(counts[pid].Receive, 200_000UL, 400_000UL);
            // The PidSum entry totals every process, so it holds at least this process's share.
            Assert.True(counts[NetPerf.PidSum].Send >= counts[pid].Send);
        }

        // Tooltips everywhere in the main window: a registered control shows its title and text after the delay and hides on leave.
        [Fact]
        public void TooltipShowsTheRegisteredTextOnEnterAndHidesOnLeave()
        {
            Point pointer = Cursor.Position;    // other tests find the pointer where they left it
            using var host = new Form { Text = "wr-tip-host", Bounds = new Rectangle(100, 100, 300, 200) };
            var bt = new Button { Text = "b", Bounds = new Rectangle(10, 10, 80, 30) };
            host.Controls.Add(bt);
            host.Show();
            using var tip = new TooltipA();
            tip.SetTooltip(bt, "題名", "本文です", ToolTipIcon.Info);
            Assert.True(tip.GetTooltip(bt, out string t, out string x, out var icon) && t == "題名" && x == "本文です" && icon == TooltipA.SHSTOCKICONID.INFO);
            // OnMouseEnter is protected, so it is raised by reflection after the pointer is moved
            // onto the button.
            var raise = typeof(Control).GetMethod("OnMouseEnter", BindingFlags.Instance | BindingFlags.NonPublic);
            Cursor.Position = bt.PointToScreen(new Point(40, 15));
            raise.Invoke(bt, new object[] { EventArgs.Empty });
            // Waits for both visibility and full opacity, so the check only passes once the tip is
            // completely drawn.
            Assert.True(PumpUntil(() => tip.Visible && tip.Opacity == 1.0), "shown");
            Assert.Equal((bt, "題名", "本文です"), (tip.oOwner, tip.lbTitle.Text, tip.lbText.Text));
            Cursor.Position = new Point(5, 5);
            typeof(Control).GetMethod("OnMouseLeave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bt, new object[] { EventArgs.Empty });
            Assert.True(PumpUntil(() => !tip.Visible), "hidden");
            Cursor.Position = bt.PointToScreen(new Point(40, 15));     // a second tip, after a hide, is on the screen again
            raise.Invoke(bt, new object[] { EventArgs.Empty });
            Assert.True(PumpUntil(() => tip.Visible && tip.Opacity == 1.0 && Win32Api.W32.IsWindowVisible(tip.Handle)), "shown again");
            Cursor.Position = new Point(5, 5);
            typeof(Control).GetMethod("OnMouseLeave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bt, new object[] { EventArgs.Empty });
            Assert.True(PumpUntil(() => !tip.Visible), "hidden again");
            // Once the button is unregistered, GetTooltip reports nothing, and a new enter shows
            // no tip within 1.2 seconds.
            Assert.True(tip.bUnsetTooltip(bt));
            Assert.False(tip.GetTooltip(bt, out _, out _, out _));
            Cursor.Position = bt.PointToScreen(new Point(40, 15));
            raise.Invoke(bt, new object[] { EventArgs.Empty });
            Assert.False(PumpUntil(() => tip.Visible, 1200));
            Cursor.Position = pointer;
        }

        // About window (J39 menu): fixed part from MakeFixed, live part of this process; a resume switches to run/suspend times.
        [Fact]
        public void AboutShowsThisProcessAndCountsSuspendResume()
        {
            using var host = new Form { Text = "wr-about-host" };
            host.Show();
            AboutC.Prepare(null, 60, "19045");
            AboutC.MakeFixed("確認後シャットダウン", "説明", "Release", new DateTime(2024, 1, 2));
            AboutC.Show(host);
            try {
                Assert.True(PumpUntil(() => AboutC.Visible));
                string fix = AboutC.About.laFixed.Text, var = AboutC.About.laVar.Text;
                Assert.Contains("確認後シャットダウン", fix);
                Assert.Contains($"Logical processors: {Environment.ProcessorCount}", fix);
                Assert.Contains("Administrator: Yes", fix);    // root here
                int pid = Process.GetCurrentProcess().Id;
                // The id is shown in hex and as a grouped decimal, e.g. pid 4660 reads "Process
                // ID: 0x1234 (4,660)".
                Assert.Contains($"Process ID: 0x{pid:X} ({pid:#,0})", var);
                // Before any suspend, the live part carries no suspend time.
                Assert.DoesNotContain("suspend", var);
                AboutC.SuspendResume(true);
                AboutC.SuspendResume(false);
                // A single suspend followed by a resume makes the refreshed text list run and
                // suspend times separately.
                AboutC.About.UpdateValue();
                Assert.Contains(", run ", AboutC.About.laVar.Text);
                Assert.Contains(", suspend ", AboutC.About.laVar.Text);
            } finally { AboutC.SuspendCount = 0; AboutC.ReleaseResource(); }
            Assert.Null(AboutC.About);
        }

        // Chart colour menus (SetColor): the chosen colour is kept in the custom colours, white slots first.
        [Fact]
        public void ColorDialogKeepsChosenColoursInTheCustomPalette()
        {
            using var host = new Form { Text = "wr-color-host" };
            host.Show();
            using var cd = new ColorDialogWithTitle { Title = "グラフの色" };
            // The third colour repeats the first, to show a chosen colour is not stored twice.
            foreach (var c in new[] { Color.FromArgb(1, 2, 3), Color.FromArgb(4, 5, 6), Color.FromArgb(1, 2, 3) }) {
                cd.Color = c;
                // ShowDialog blocks this thread, so a timer running inside the dialog's modal loop
                // finds the visible dialog and presses its OK button. Ticks before the dialog
                // appears simply return.
                var t = new System.Windows.Forms.Timer { Interval = 300 };
                t.Tick += (s, e) => {
                    var dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != host && f.Visible);
                    if (dlg == null) return;
                    t.Stop();
                    All(dlg).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                };
                t.Start();
                Assert.Equal(DialogResult.OK, cd.ShowDialog(host));
                t.Dispose();
            }
            // Custom colours are stored with red in the low byte, so (1, 2, 3) becomes 0x030201.
            // The repeated colour leaves the third slot white.
            Assert.Equal(new[] { 0x030201, 0x060504, 0xffffff }, cd.CustomColors.Take(3));
        }

        // J12: the sort pause installs one low-level mouse hook however often the pointer enters the list, and removes it on leave.
        [Fact]
        public void MouseHookIsInstalledOnceAndRemoved()
        {
            string log = Path.GetTempFileName();
            // With W32STUB_LOG set, the program's Win32 calls are written as text lines to this
            // file, which the asserts then count.
            Environment.SetEnvironmentVariable("W32STUB_LOG", log);
            try {
                MouseHook.SetHook((int m, ref Win32Api.W32.MSLLHOOKSTRUCT t) => { }, MouseHook.EEvent.Move);
                IntPtr id = MouseHook.HookId;
                // A second SetHook keeps the same hook id and only replaces the event mask with
                // the new one.
                MouseHook.SetHook((int m, ref Win32Api.W32.MSLLHOOKSTRUCT t) => { }, MouseHook.EEvent.Move | MouseHook.EEvent.Wheel);
                Assert.True(id != IntPtr.Zero && MouseHook.HookId == id && MouseHook.Event == (MouseHook.EEvent.Move | MouseHook.EEvent.Wheel));
                MouseHook.Unhook();
                // The second Unhook finds no hook, so only one UnhookWindowsHookEx line is logged.
                MouseHook.Unhook();
                Assert.Equal(IntPtr.Zero, MouseHook.HookId);
                string[] lines = File.ReadAllLines(log);
                // Hook type 14 is WH_MOUSE_LL. Exactly one install is logged although SetHook was
                // called twice.
                Assert.Single(lines, l => l.Contains("SetWindowsHookEx(14,"));
                Assert.Single(lines, l => l.Contains($"UnhookWindowsHookEx(0x{id.ToInt64():x})"));
            } finally { Environment.SetEnvironmentVariable("W32STUB_LOG", null); File.Delete(log); }
        }
    }
}
