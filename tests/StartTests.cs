using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace System.Runtime.CompilerServices { [AttributeUsage(AttributeTargets.Method)] sealed class ModuleInitializerAttribute : Attribute { } }

namespace Tests
{
    // Start-up jobs J01-J04: single instance and priority, command-line options, the mode dialog, the settings file.
    public class StartTests
    {
        // A dialog shown before the main form (ufMode, a message box) blocks Main, so no scenario can run: with
        // WR_DIALOG set, the child prints each such dialog's labels and clicks its button whose text contains
        // WR_DIALOG (or closes it when none does).
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void DialogHook()
        {
            string press = Environment.GetEnvironmentVariable("WR_DIALOG");
            if (string.IsNullOrEmpty(press)) return;
            new Thread(() => {
                while (WellaRex.WellaRex.oUfWellaRex?.Visible != true) {
                    Thread.Sleep(300);
                    Form d;
                    try { d = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && !(x is WellaRex.ufWellaRex)); } catch { continue; }
                    if (d != null) Ui.On(d, () => {
                        var all = All(d).ToList();
                        Console.WriteLine("DIALOG " + d.GetType().Name + ": " + string.Join(" | ", all.OfType<Label>().Select(l => l.Text)));
                        var b = all.OfType<Button>().FirstOrDefault(x => x.Text.Contains(press));
                        if (b != null) b.PerformClick(); else d.Close();
                    });
                }
            }) { IsBackground = true }.Start();
        }

        // Prints the mode, wait time, settings under test and the names listed on the 終了待 tab, then leaves through
        // the menu item 終了する of the window menu.
        static void Probe(Form f)
        {
            bool free;
            using (var m = new Mutex(false, @"Global\" + WellaRex.WellaRex.sProductName)) { free = m.WaitOne(0); if (free) m.ReleaseMutex(); }
            int ppid = int.Parse(File.ReadAllText("/proc/self/stat").Split(')')[1].Split(' ')[2]);
            Console.WriteLine($"MUTEXFREE {free} PRIORITY {Process.GetCurrentProcess().PriorityClass}");
            Console.WriteLine($"PARENT {Process.GetProcessById(ppid).ProcessName}");
            Ui.On(f, () => {
                var dg = (DataGridView)Ui.Get(f, "dgActive");
                Console.WriteLine("ROWS " + string.Join("|", dg.Rows.Cast<DataGridViewRow>().Select(r => Ui.Get(r.HeaderCell.Value, "Name"))));
                Console.WriteLine($"MODE {Ui.Get(f, "iMode")} {f.Text}\nWAIT {((NumericUpDown)Ui.Get(f, "nudWaitTime")).Value}"
                    + $" STANDBYWAIT {((int[])Ui.Get(f, "iWaitTime"))[0]} INTERVAL {((NumericUpDown)Ui.Get(f, "nudUpdateView")).Value}"
                    + $" COMMAND {((TextBox)Ui.Get(f, "tbCommand")).Text} BATTERY {((CheckBox)Ui.Get(f, "cxNotBattery")).CheckState}\nSIZE {f.Size}");
                var menu = (ContextMenuStrip)Ui.Get(f, "ctMenu");
                menu.Show(Cursor.Position);
                // Mono's PerformClick does not raise the menu's ItemClicked, which a click raises.
                Ui.Call(f, "ctMenu_ItemClicked", menu, new ToolStripItemClickedEventArgs(menu.Items.Cast<ToolStripItem>().First(i => i.Text.StartsWith("終了する"))));
            });
        }

        // Changes a general setting (refresh interval), a shared per-mode one (command) and the window size, then leaves.
        static void Change(Form f)
        {
            Ui.On(f, () => {
                f.Size = new System.Drawing.Size(1000, 600);
                ((NumericUpDown)Ui.Get(f, "nudUpdateView")).Value = 7.5m;
                ((TextBox)Ui.Get(f, "tbCommand")).Text = "echo wr";
                f.Close();
            });
        }

        [Fact]
        public void J01_SingleInstanceMutexPriorityAndExit()
        {
            var c = new Child().Run("StartTests.Probe", 30000, "-wait", "-s");
            Assert.Contains("MUTEXFREE False PRIORITY High", c.Output);
            Assert.Equal(0, c.ExitCode);
            Assert.Contains("PowerUnregisterSuspendResumeNotification", c.Log);
            Assert.Contains("[Genaral]", c.Ini);
            c = new Child().Run("StartTests.Probe", 30000, "-z", "-priority", "-s");
            Assert.Contains("MUTEXFREE True PRIORITY Normal", c.Output);
        }

        [Fact]
        public void J02_ModeWaitAndBatteryOptionsAndUnknownOption()
        {
            // -w before the mode option still sets that mode's wait; -b turns battery notices off.
            var c = new Child { Env = { ["W32STUB_BATTERY"] = "50,online" } }.Run("StartTests.Probe", 30000, "-w", "5", "-s", "-b");
            Assert.Contains("MODE 0 スタンバイ", c.Output);
            Assert.Contains("WAIT 5 STANDBYWAIT 5", c.Output);
            Assert.Contains("BATTERY Checked", c.Output);
            // -c wins over the command saved by an earlier start, and it is the one that runs.
            c = new Child();
            File.WriteAllText(Path.Combine(c.Home, "cmd.sh"), "printf 'CMD %s\\n' \"$*\" >> \"$W32STUB_LOG\"\n");
            Assert.Contains("COMMAND sh cmd.sh one", c.Run("StartTests.Probe", 30000, "-s", "-c", "sh cmd.sh one").Output);
            c.Run("WaitTests.ExecuteNow", 30000, "-s", "-k", "-c", "sh cmd.sh two");
            Assert.Contains("CMD two", c.Log);
            c = new Child { Env = { ["WR_DIALOG"] = "OK" } }.Run("StartTests.Probe", 30000, "-s", "-bogus");
            Assert.Contains("DIALOG MsgBoxA: 起動時の引数 -bogus は登録されていません。", c.Output);
            Assert.DoesNotContain("MODE", c.Output);
            Assert.Equal(1, c.ExitCode);
            // An end time of a bare "+" is reported as a wrong option, not thrown at start.
            c = new Child { Env = { ["WR_DIALOG"] = "OK" } }.Run("StartTests.Probe", 30000, "-s", "-y", "+");
            Assert.Contains("DIALOG MsgBoxA: 起動時の引数 -y の指定が不正です。", c.Output);
            Assert.Equal(1, c.ExitCode);
        }

        [Fact]
        public void J03_ModeDialogChoosesModeOrEnds()
        {
            var c = new Child { Env = { ["WR_DIALOG"] = "再起動" } }.Run("StartTests.Probe", 30000);
            Assert.Contains("DIALOG ufMode: ", c.Output);
            Assert.Contains("MODE 3 再起動", c.Output);
            string parent = c.Output.Split('\n').First(l => l.StartsWith("PARENT ")).Substring(7).Trim();
            Assert.Contains(parent, c.Output.Split('\n').First(l => l.StartsWith("ROWS ")));
            // Closing the dialog without a choice ends the program without saving.
            c = new Child { Env = { ["WR_DIALOG"] = "-" } }.Run("StartTests.Probe", 30000);
            Assert.Contains("DIALOG ufMode: ", c.Output);
            Assert.DoesNotContain("MODE", c.Output);
            Assert.Equal(0, c.ExitCode);
            Assert.DoesNotContain("[Genaral]", c.Ini);
        }

        [Fact]
        public void J04_SettingsRoundTripThroughIniFile()
        {
            var c = new Child().Run("StartTests.Change", 30000, "-s", "-w", "5");
            Assert.Contains("[Genaral]", c.Ini);
            Assert.Matches(@"\[Standby\]\r?\nCommand=echo wr", c.Ini);
            // Logoff shares the Standby section; the general section gives back Standby's wait and the interval.
            c.Run("StartTests.Probe", 30000, "-l");
            Assert.Contains("MODE 2 ログオフ", c.Output);
            Assert.Contains("STANDBYWAIT 5 INTERVAL 7.5 COMMAND echo wr", c.Output);
            Assert.Contains("SIZE {Width=1000, Height=600}", c.Output);
            // A bad value is reported; continuing uses the default and the close writes it back.
            string ini = Directory.GetFiles(c.Home, "*.ini", SearchOption.AllDirectories)[0];
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Interval=7.5", "Interval=abc"));
            c.Env["WR_DIALOG"] = "はい";
            c.Run("StartTests.Probe", 30000, "-l");
            Assert.Contains("[Genaral] Interval の記述は不正です。", c.Output);
            Assert.Contains("INTERVAL 3 COMMAND echo wr", c.Output);
            Assert.Contains("Interval=3", c.Ini);
            Assert.Contains("SIZE {Width=1000, Height=600}", c.Output);     // the same again after one more restart
        }
    }
}
