using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using WellaRex;
using Xunit;

namespace Tests
{
    // The program's own code against the Windows stand-in (stubs/) under Mono, in one run of the program: screen capture,
    // memory figures, idle requests. (Processes, network: LibraryTests; window list: WindowTests; battery, ExitWindowsEx: WaitTests.)
    public class StandInTests
    {
        static readonly Color Sample = Color.FromArgb(20, 160, 90);

        static T Wait<T>(Func<T> get, Func<T, bool> ok, int ms = 15000)
        {
            T v = default;
            Until(() => ok(v = get()), ms);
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
            // J11/J23: extended mode reads the memory figures (GetPerformanceInfo)
            Ui.On(f, () => m.cxExtend.Checked = true);
            Console.WriteLine("MEMORY " + Wait(() => (float)Ui.Get(m, "fPhysMemory"), v => v > 0));
            // J20 アイドルを抑止する, twice (as the menu toggles it)
            Idle.DisableIdle(!Idle.Disable);
            Idle.DisableIdle(!Idle.Disable);
            Ui.On(f, () => { g.Close(); f.Close(); });
        }

        [Fact]
        public void ProgramCapturesTheScreenReadsMemoryAndKeepsAwake()
        {
            var c = new Child();
            c.Run("StandInTests.Scenario", 60000, "-s", "-t", "-u", "1");
            Assert.DoesNotContain("SCENARIO-ERROR", c.Output);
            Assert.Contains("CAPTURE 160x120 19200", c.Output);
            long memKb = long.Parse(Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s+(\d+)").Groups[1].Value);
            float gb = float.Parse(Regex.Match(c.Output, @"MEMORY ([\d.]+)").Groups[1].Value);
            Assert.InRange(gb, memKb / 1048576f * 0.99f, memKb / 1048576f * 1.01f);
            Assert.Contains("SetThreadExecutionState(0x80000003)", c.Log);
            Assert.Contains("SetThreadExecutionState(0x80000000)", c.Log);
        }
    }
}
