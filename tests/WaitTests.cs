using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WellaRex;
using Xunit;

namespace Tests
{
    // Jobs J05-J10, J31-J33, J35: the wait list, countdown, action, mode, schedule, ignore list, 監視, battery,
    // suspend/resume and event log, each through the program started with its options.
    public class WaitTests
    {
        static string Home => Environment.GetEnvironmentVariable("HOME");
        static T G<T>(object o, string n) => (T)Ui.Get(o, n);
        static string Status(Form f) => Ui.On(f, () => G<Label>(f, "laStatus").Text);
        static string StubLog => File.Exists(Path.Combine(Home, "w32.log")) ? File.ReadAllText(Path.Combine(Home, "w32.log")) : "";
        static bool Until(Func<bool> ok, int ms = 20000)
        {
            for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(200)) if (ok()) return true;
            return false;
        }

        // A copy of sleep under its own name, so its row and its path are this test's alone.
        static Process Spawn(string name, int sec)
        {
            string exe = Path.Combine(Home, name);
            if (!File.Exists(exe)) Process.Start("cp", "/bin/sleep " + exe).WaitForExit();
            return Process.Start(exe, sec.ToString());
        }
        static DataGridViewRow Row(int pid) =>
            ufWellaRex.loActive.Find(a => a.Pid.Pids.Contains(pid))?.DgvRow;
        static void WaitRow(Form f, int pid) => Assert.True(Until(() => Ui.On(f, () => Row(pid) != null)), "row " + pid);
        static void Select(Form f, params int[] pids) => Ui.On(f, () => {
            var dg = G<DataGridView>(f, "dgActive");
            dg.ClearSelection();
            foreach (int p in pids) Row(p).Selected = true;
        });
        static void Click(Form f, string button) => Ui.On(f, () => G<Button>(f, button).PerformClick());
        static void Close(Form f) => Ui.On(f, () => f.Close());

        // J07: when the watched process ends, the countdown runs out, the pre-action command runs with its
        // variables expanded, and then ExitWindowsEx is asked for a shutdown (EWX_SHUTDOWN = 1).
        static void ActionAfterWatchedEnds(Form f)
        {
            var p = Spawn("tcwait", 4);
            WaitRow(f, p.Id);
            Select(f, p.Id);
            Click(f, "btWatchProc");
            Until(() => StubLog.Contains("ExitWindowsEx"), 25000);
            Console.WriteLine("TIMER " + Ui.On(f, () => G<CheckBox>(f, "cxTimer").Checked));
            Close(f);
        }

        [Fact]
        public void J07_ActionRunsCommandThenExitWindowsEx()
        {
            var c = new Child();
            File.WriteAllText(Path.Combine(c.Home, "cmd.sh"), "echo \"CMD $*\" >> \"$W32STUB_LOG\"\n");
            c.Run("WaitTests.ActionAfterWatchedEnds", 60000, "-d", "-u", "1", "-w", "1", "-c", "sh cmd.sh $MODE$ $SDARG$ $IMED$ $USER$ $ADMIN$ $DATE$ $SCHED$ $ABOUT$");
            string log = c.Log;
            int cmd = log.IndexOf(" CMD Shutdown False,False, False " + Environment.UserName), exit = log.IndexOf("ExitWindowsEx(0x1,");
            Assert.True(cmd >= 0 && exit > cmd, c.Output + log);
            Assert.Matches(@"CMD .* \d{4}/\d\d/\d\d,\d\d:\d\d:\d\d False,False WellaRex,", log);
            Assert.Contains("TIMER False", c.Output);
        }
    }
}
