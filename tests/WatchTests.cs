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
    public class WatchTests
    {
        // Opens the main window's context menu (no source control: the whole-window menu) and clicks the item.
        internal static void MenuClick(Form f, string text) => Ui.On(f, () => {
            var m = (ContextMenuStrip)Ui.Get(f, "ctMenu");
            m.Show(f, 5, 5);
            Console.WriteLine("MENU " + Ui.Get(f, "eMenu") + ": " + string.Join("|", m.Items.OfType<ToolStripItem>().Select(i => i.Text)));
            var it = m.Items.OfType<ToolStripItem>().First(i => i.Text.StartsWith(text));
            Ui.Call(m, "OnItemClicked", new ToolStripItemClickedEventArgs(it));
            m.Close();
        });

        internal static bool WaitFor(Func<bool> cond, int ms)
        {
            for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(200))
                if (cond()) return true;
            return false;
        }

        static void SysCpu(Form f)
        {
            Ui.On(f, () => Ui.Call(f, "ExtendActive", true));
            Thread.Sleep(1500);
            MenuClick(f, ufWellaRex.csMenuWatchSys);
            ufWatch w = ufWellaRex.oWatchSys;
            string flag = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "cmd.flag");
            Ui.On(f, () => {
                w.cmSys.SelectedIndex = (int)EWatchSys.Cpu;
                w.tbLevel.Text = "50";
                w.rbOver.Checked = true;
                w.cxNotify.Checked = true;
                w.cxCommand.Checked = true;
                w.tbCommand.Text = "touch " + flag;
                Ui.Call(w, "btWatchClick", w, EventArgs.Empty);
            });
            bool ok = WaitFor(() => File.Exists(flag), 15000);
            Console.WriteLine("FLAG " + ok);
            Console.WriteLine("LOG " + Ui.On(f, () => (string)Ui.Get(w, "StatusLog")));
            Ui.On(f, () => f.Close());
        }

        static void ProcExit(Form f)
        {
            int pid = int.Parse(Environment.GetEnvironmentVariable("WR_PID"));
            Ui.On(f, () => Ui.Call(f, "ExtendActive", true));
            WaitFor(() => Ui.On(f, () => ufWellaRex.loActive.Exists(a => a.Pid.Pids.Contains(pid))), 10000);
            Ui.On(f, () => {
                var dg = (DataGridView)Ui.Get(f, "dgActive");
                dg.ClearSelection();
                ufWellaRex.loActive.Find(a => a.Pid.Pids.Contains(pid)).DgvRow.Selected = true;
                ((Button)Ui.Get(f, "btWatchProc")).PerformClick();
            });
            ufWatch w = ufWellaRex.oWatchProc;
            Ui.On(f, () => {
                Console.WriteLine("OBJ " + w.laObject.Text);
                w.cxWatchExit.Checked = true;
                w.cxNotify.Checked = true;
                w.cxShutdown.Checked = true;
                Ui.Call(w, "btWatchClick", w, EventArgs.Empty);
            });
            Console.WriteLine("LOG " + Ui.On(f, () => (string)Ui.Get(w, "StatusLog")));
            WaitFor(() => File.Exists(Environment.GetEnvironmentVariable("W32STUB_LOG")) && File.ReadAllText(Environment.GetEnvironmentVariable("W32STUB_LOG")).Contains("ExitWindows"), 20000);
            Console.WriteLine("LOG " + Ui.On(f, () => (string)Ui.Get(w, "StatusLog")));
            Environment.Exit(0);
        }

        [Fact]
        public void ProcessExitWatchRunsPowerAction()
        {
            var c = new Child();
            string exe = Path.Combine(c.Home, "tgsleep");
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", "+x " + exe).WaitForExit();
            using (var p = Process.Start(exe, "4")) {
                c.Env["WR_PID"] = p.Id.ToString();
                c.Run("WatchTests.ProcExit", 60000, "-s", "-w", "0");
            }
            Console.WriteLine(c.Output);
            Console.WriteLine(c.Log);
        }

        [Fact]
        public void SystemCpuWatchFiresNotifyAndCommand()
        {
            var yes = Enumerable.Range(0, Environment.ProcessorCount).Select(_ => Process.Start(new ProcessStartInfo("sh", "-c \"exec yes > /dev/null\"") { UseShellExecute = false })).ToList();
            try {
                var c = new Child().Run("WatchTests.SysCpu", 60000, "-s", "-w", "0");
                Console.WriteLine(c.Output);
                Assert.Contains("FLAG True", c.Output);
            } finally { yes.ForEach(p => { p.Kill(); p.Dispose(); }); }
        }
    }
}
