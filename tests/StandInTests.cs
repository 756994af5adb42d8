using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using WellaRex;
using Xunit;

namespace Tests
{
    // The program's own code against the Windows stand-in (stubs/) under Mono: windows, capture, memory,
    // battery and power requests in one run of the program. (Processes and network: LibraryTests.)
    public class StandInTests
    {
        static readonly Color Sample = Color.FromArgb(20, 160, 90);

        static T Wait<T>(Func<T> get, Func<T, bool> ok, int ms = 15000)
        {
            var sw = Stopwatch.StartNew();
            T v;
            while (!ok(v = get()) && sw.ElapsedMilliseconds < ms) Thread.Sleep(100);
            return v;
        }

        static void Scenario(Form f)
        {
            var m = (ufWellaRex)f;
            Form g = Ui.On(f, () => {
                var w = new Form { Text = "wr-色見本", BackColor = Sample, FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false,
                    StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(300, 260, 160, 120) };
                w.Show();
                return w;
            });
            Thread.Sleep(1000);
            // J22: the capture code copies the screen area of a window (GetWindowRect, GetDC, BitBlt)
            Bitmap b = Ui.On(f, () => m.CaptureWindow(g.Handle, false, out _));
            int same = 0;
            for (int x = 0; x < b.Width; x++) for (int y = 0; y < b.Height; y++) if (b.GetPixel(x, y).ToArgb() == Sample.ToArgb()) same++;
            Console.WriteLine($"CAPTURE {b.Width}x{b.Height} {same}");
            // J18: the window list of this process (EnumWindows) holds that form with its title and pid
            var wl = Ui.On(f, () => {
                var w = new ufWinList(Process.GetCurrentProcess(), -1, m, "");
                ((List<ufWinList>)Ui.Get(m, "loWinList")).Add(w);     // as OpenWinListItem does
                w.Show();
                return w;
            });
            var wi = Wait(() => Ui.On(f, () => ((List<WindowInfo>)Ui.Get(wl, "lWinInfo")).FirstOrDefault(i => i.WindowHandle == g.Handle)), i => i != null);
            Console.WriteLine($"WINDOW {wi?.Text}|{wi?.ProcessId == Process.GetCurrentProcess().Id}");
            // J11/J23: extended mode reads the memory figures (GetPerformanceInfo)
            Ui.On(f, () => m.cxExtend.Checked = true);
            Console.WriteLine("MEMORY " + Wait(() => (float)Ui.Get(m, "fPhysMemory"), v => v > 0));
            // J32: the battery of W32STUB_BATTERY is below the warning level
            var bat = (Form)Ui.Get(m, "oBattery");
            Wait(() => bat.Visible, v => v);
            Console.WriteLine($"BATTERY {bat.Visible} {((Label)Ui.Get(bat, "laStatus")).Text}");
            // J07/J20: power requests reach the stand-in
            ExitWin.ExitWin.DoExitWindowsEx(ExitWin.ExitWin.EWX_POWEROFF | ExitWin.ExitWin.EWX_FORCE);
            Idle.DisableIdle(true);
            Idle.DisableIdle(false);
            Ui.On(f, () => { wl.Close(); g.Close(); f.Close(); });
        }

        [Fact]
        public void ProgramSeesWindowsScreenMemoryBatteryAndSendsPowerRequests()
        {
            var c = new Child();
            c.Env["W32STUB_BATTERY"] = "5,offline";
            c.Run("StandInTests.Scenario", 60000, "-s", "-t", "-u", "1");
            Assert.DoesNotContain("SCENARIO-ERROR", c.Output);
            Assert.Contains("CAPTURE 160x120 19200", c.Output);
            Assert.Contains("WINDOW wr-色見本|True", c.Output);
            long memKb = long.Parse(Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s+(\d+)").Groups[1].Value);
            float gb = float.Parse(Regex.Match(c.Output, @"MEMORY ([\d.]+)").Groups[1].Value);
            Assert.InRange(gb, memKb / 1048576f * 0.99f, memKb / 1048576f * 1.01f);
            Assert.Matches("BATTERY True 現在、残り 5 ?% です。", c.Output);
            Assert.Matches(@"AdjustTokenPrivileges\(SeShutdownPrivilege\)[^\n]*\n[^\n]*ExitWindowsEx\(0xC,", c.Log);
            Assert.Contains("SetThreadExecutionState(0x80000003)", c.Log);
            Assert.Contains("SetThreadExecutionState(0x80000000)", c.Log);
        }
    }
}
