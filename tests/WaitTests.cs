using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using WellaRex;
using Xunit;

namespace Tests
{
    // Jobs J05-J10, J31-J33, J35: wait list, countdown, action, mode, schedule, ignore list, 監視, battery,
    // suspend/resume and event log, each through the program started with its options.
    public class WaitTests
    {
        static string Status(Form f) => Ui.On(f, () => G<Label>(f, "laStatus").Text);
        static void WaitRow(Form f, params int[] pids) => Assert.True(Until(() => pids.All(p => Shown(f, p))), "row");
        static void Select(Form f, params int[] pids) => Ui.On(f, () => {
            G<DataGridView>(f, "dgActive").ClearSelection();
            foreach (int p in pids) Row(p).Selected = true;
        });
        static void ScheduleTab(Form f, int sec) => Ui.On(f, () => {
            G<TabControl>(f, "tabWellaRex").SelectedTab = G<TabPage>(f, "tpSchedule");
            G<NumericUpDown>(f, "nudAfter").Value = sec;
        });
        static void Click(Form f, string button) => Ui.On(f, () => G<Button>(f, button).PerformClick());
        static void Check(Form f, string box, bool on) => Ui.On(f, () => G<CheckBox>(f, box).Checked = on);
        static void Close(Form f) => Ui.On(f, () => f.Close());
        static string EventLog(Child c) => string.Concat(Directory.GetFiles(Path.Combine(c.Home, "eventlog"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));

        // J05: rows carry name, pids, file and date; grouped by name unless 個別; the program's own process only
        // with 全プロセスを表示する; the status counts the processes shown.
        static void WaitList(Form f)
        {
            Process a = Spawn("tcwait", "20"), b = Spawn("tcwait", "20");
            WaitRow(f, a.Id, b.Id);
            Ui.On(f, () => {
                var r = Row(a.Id);
                Say("GROUP", $"{Ui.Get(r.HeaderCell.Value, "Name")} {Row(b.Id) == r} {r.Cells[G<DataGridViewColumn>(f, "coFile").Index].Value} {r.Cells[G<DataGridViewColumn>(f, "coDate").Index].FormattedValue}");
                Say("COUNT", $"{Status(f)} = {ufWellaRex.loActive.Sum(x => x.Pid.Pids.Length)}");
                G<CheckBox>(f, "cxShowEach").Checked = true;
            });
            Until(() => Ui.On(f, () => Row(a.Id) != Row(b.Id)), 5000);
            Say("EACH", Ui.On(f, () => Row(a.Id) != Row(b.Id)));
            int me = Process.GetCurrentProcess().Id;
            Say("SELF", Shown(f, me));
            Ui.On(f, () => G<CheckBox>(f, "cxAllProcess").Checked = true);
            Say("ALL", Until(() => Shown(f, me), 5000));
            a.Kill(); b.Kill();
            Close(f);
        }

        [Fact]
        public void J05_WaitListShowsProcessesGroupedEachAndAll()
        {
            var c = new Child().Run("WaitTests.WaitList", 60000, "-d", "-u", "1");
            Assert.Matches($@"GROUP tcwait True {Path.Combine(c.Home, "tcwait")} \d+/\d+ \d+:\d\d:\d\d, \d+/\d+ ", c.Output);
            Assert.Matches(@"COUNT .*（残り (\d+)） = \1\n", c.Output.Replace(",", ""));
            Assert.Contains("EACH True", c.Output);
            Assert.Contains("SELF False", c.Output);
            Assert.Contains("ALL True", c.Output);
        }

        // J31: 監視 waits only for the selected process: the status counts it alone, and its end starts the
        // countdown while the unselected process still runs; a second press (監視解除) counts all again.
        static void WatchOnlySelected(Form f)
        {
            Process other = Spawn("tclong", "30"), p = Spawn("tcwait", "3");
            WaitRow(f, other.Id, p.Id);
            Select(f, p.Id);
            Click(f, "btWatchProc");
            Until(() => Status(f).Contains("（残り 1）"), 5000);
            Say("WATCH", Status(f) + " " + Ui.On(f, () => G<Button>(f, "btWatchProc").Text));
            p.WaitForExit();
            Until(() => Status(f).StartsWith("あと"));
            Say("ENDED", Status(f) + " other running " + !other.HasExited);
            Click(f, "btWatchProc");
            Until(() => !Status(f).StartsWith("あと"), 5000);
            Say("UNWATCH", Status(f) + " " + Ui.On(f, () => G<Button>(f, "btWatchProc").Text));
            other.Kill();
            Close(f);
        }

        [Fact]
        public void J31_WatchWaitsOnlyForSelectedProcess()
        {
            var c = new Child().Run("WaitTests.WatchOnlySelected", 60000, "-d", "-u", "1", "-w", "30");
            Assert.Contains("WATCH プロセスの終了を待っています。（残り 1） 監視解除", c.Output);
            Assert.Contains("秒で動作を開始します。 other running True", c.Output);
            Assert.Matches(@"UNWATCH プロセスの終了を待っています。（残り [\d,]{2,}） 監視", c.Output);
            Assert.DoesNotContain("ExitWindowsEx", c.Log);
        }

        // J06: with NW の切断を待つ the countdown waits for the network; without it the countdown runs, and
        // unticking タイマー stops it.
        static void Countdown(Form f)
        {
            var p = Spawn("tcwait", "2");
            WaitRow(f, p.Id);
            Select(f, p.Id);
            Click(f, "btWatchProc");
            p.WaitForExit();
            bool net = NetworkInterface.GetIsNetworkAvailable();
            Until(() => !Status(f).StartsWith("プロセスの終了"));
            Say("NET " + net, Status(f));
            Check(f, "cxNetwork", false);
            Until(() => Status(f).StartsWith("あと"));
            Say("COUNT", Status(f) + " " + Ui.On(f, () => G<System.Windows.Forms.Timer>(f, "tmWaitExecute").Enabled));
            Check(f, "cxTimer", false);
            Until(() => Status(f).StartsWith("動作条件"), 5000);
            Say("OFF", Status(f) + " " + Ui.On(f, () => G<System.Windows.Forms.Timer>(f, "tmWaitExecute").Enabled));
            Close(f);
        }

        [Fact]
        public void J06_CountdownWaitsForNetworkAndStopsWithTimerOff()
        {
            var c = new Child().Run("WaitTests.Countdown", 60000, "-d", "-u", "1", "-w", "30", "-n");
            Assert.Matches(c.Output.Contains("NET True") ? "NET True ネットワークの切断を待っています。" : "NET False あと", c.Output);
            Assert.Matches(@"COUNT あと (30|29|28) 秒で動作を開始します。 True", c.Output);
            Assert.Contains("OFF 動作条件が整いました。タイマーは無効中です。 False", c.Output);
            Assert.DoesNotContain("ExitWindowsEx", c.Log);
        }

        // J07: when the watched process ends the countdown runs out, the pre-action command runs with its
        // variables expanded, and then ExitWindowsEx is asked for a shutdown (EWX_SHUTDOWN = 1).
        static void ActionAfterWatchedEnds(Form f)
        {
            var p = Spawn("tcwait", "3");
            WaitRow(f, p.Id);
            Select(f, p.Id);
            Click(f, "btWatchProc");
            Until(() => StubLog.Contains("ExitWindowsEx"), 25000);
            Say("TIMER", Ui.On(f, () => G<CheckBox>(f, "cxTimer").Checked));
            Close(f);
        }

        [Fact]
        public void J07_ActionRunsCommandThenExitWindowsEx()
        {
            var c = new Child();
            File.WriteAllText(Path.Combine(c.Home, "cmd.sh"), "printf 'CMD %s\\n' \"$*\" >> \"$W32STUB_LOG\"\n");
            c.Run("WaitTests.ActionAfterWatchedEnds", 60000, "-d", "-u", "1", "-w", "1", "-c", "sh cmd.sh $MODE$ $SDARG$ $IMED$ $USER$ $ADMIN$ $DATE$ $SCHED$ $ABOUT$");
            string log = c.Log;
            int cmd = log.IndexOf($"CMD Shutdown 0,0, 0 {Environment.UserDomainName}"), exit = log.IndexOf("ExitWindowsEx(0x1,");
            Assert.True(cmd >= 0 && exit > cmd, c.Output + log);
            Assert.Matches(@"CMD .*" + Environment.UserName + @" [01] \d{4}/\d\d/\d\d,\d\d:\d\d:\d\d 0,0 \w+,\d", log);
            Assert.Contains("TIMER False", c.Output);
            // A wait time of 0 runs the action at once.
            Assert.Contains("ExitWindowsEx(0x1,", new Child().Run("WaitTests.ActionAfterWatchedEnds", 60000, "-d", "-w", "0").Log);
        }

        // J07 動作後終了する: standby with -k ends the program after the action (no scenario closes it).
        static void ExecuteNow(Form f) => Click(f, "btExecute");

        [Fact]
        public void J07_StandbyWithCloseAfterEndsProgram()
        {
            var c = new Child().Run("WaitTests.ExecuteNow", 30000, "-s", "-k");
            Assert.Equal(0, c.ExitCode);
            Assert.Contains("Standby を実行します。", EventLog(c));
        }

        // J08: the radio buttons and the 動作 menu change the mode, title and icon; 即実行動作選択 sets the mode
        // and runs it at once (logoff: EWX_LOGOFF = 0).
        static void ModeChoice(Form f)
        {
            var w = (ufWellaRex)f;
            Ui.On(f, () => G<RadioButton>(f, "rbReboot").Checked = true);
            Say("RADIO", Ui.On(f, () => $"{f.Text} {ufWellaRex.iMode} {f.Icon == w.oIcons[3]}"));
            Ui.On(f, () => {
                f.Activate();   // the menu of a right-click on the active main form (Mono sets no source in Show)
                Ui.Call(w.ctMenu, "SetSourceControl", f);
                Ui.Call(w, "ctMenu_Opening", w.ctMenu, null);
                var mode = w.ctMenu.Items.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith("動作 ："));
                mode.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith("停止")).PerformClick();
                w.ctMenu.Close();
            });
            Say("MENU", Ui.On(f, () => $"{f.Text} {ufWellaRex.iMode} {f.Icon == w.oIcons[4]} {G<CheckBox>(f, "cxTimer").Checked}"));
            Ui.On(f, () => {
                w.eMenu = ECtMenu.Imediate;
                w.ctActive = w.ctMenu;
                w.ctMenu_ItemClicked(w.ctMenu, new ToolStripItemClickedEventArgs(new ToolStripMenuItem("ログオフ")));
            });
            Say("IMED", Ui.On(f, () => $"{f.Text} {ufWellaRex.iMode}"));
            Close(f);
        }

        [Fact]
        public void J08_ModeFromRadioMenuAndImmediateChoice()
        {
            var c = new Child().Run("WaitTests.ModeChoice", 60000, "-s", "+t");
            Assert.Matches(@"RADIO 再起動( 管理者)? 3 True", c.Output);
            Assert.Matches(@"MENU 停止( 管理者)? 4 True False", c.Output);
            Assert.Matches(@"IMED ログオフ( 管理者)? 2", c.Output);
            Assert.Contains("ExitWindowsEx(0x0,", c.Log);
            Assert.DoesNotContain("ExitWindowsEx(0x2", c.Log);
        }

        // J08/J07 on a modern-standby PC (GetPwrCapabilities AoAc, which this host lacks, set as it would
        // report): choosing スタンバイ shows the notice ([はい] turns it off), and standby turns the monitor off.
        static void ModernStandby(Form f)
        {
            typeof(ufWellaRex).GetField("bAoAc", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, true);
            f.BeginInvoke(new Action(() => G<RadioButton>(f, "rbStandby").Checked = true));
            Func<Form> box = () => Ui.On(f, () => Application.OpenForms.OfType<Library.MsgBoxA>().FirstOrDefault());
            Until(() => box() != null, 5000);
            Say("NOTICE", Ui.On(f, () => box().Controls.OfType<Control>().Any(c => c.Text.Contains("モダン"))));
            Ui.On(f, () => box().DialogResult = DialogResult.Yes);
            Until(() => Ui.On(f, () => ufWellaRex.iMode == 0), 5000);
            Say("MODE", Ui.On(f, () => $"{f.Text} {ufWellaRex.bAoAcMsg}"));
            ExecuteNow(f);
            Until(() => StubLog.Contains("SC_MONITORPOWER"), 5000);
            Close(f);
        }

        [Fact]
        public void J08_ModernStandbyNoticeAndMonitorOff()
        {
            var c = new Child().Run("WaitTests.ModernStandby", 60000, "-d");
            Assert.Contains("NOTICE True", c.Output);
            Assert.Matches(@"MODE スタンバイ( 管理者)? False", c.Output);
            Assert.Contains("SC_MONITORPOWER, 2): monitor power off", c.Log);
        }

        // J09: -y before the mode option schedules; the dialog asks, キャンセル cancels; a second schedule made in
        // the 予約 tab fires when the dialog times out, forcing hung applications (0x1 | EWX_FORCEIFHUNG 0x10).
        static void Schedule(Form f)
        {
            Func<Form> dialog = () => Ui.On(f, () => (Form)Ui.Get(f, "oSchedule"));
            Say("TITLE", Ui.On(f, () => f.Text));
            Until(() => dialog() != null && Ui.On(f, () => dialog().Visible));
            var d = dialog();
            Say("DIALOG", Ui.On(d, () => G<Label>(d, "laSchedule").Text + " " + d.Text));
            Ui.On(d, () => G<Button>(d, "btCancel").PerformClick());
            Until(() => !Ui.On(f, () => (bool)Ui.Get(f, "bSchedule")), 5000);
            Say("CANCEL", Ui.On(f, () => f.Text + " " + G<Button>(f, "btSchedule").Text));
            ScheduleTab(f, 1);
            Click(f, "btSecond");
            Click(f, "btSchedule");
            Say("AGAIN", Ui.On(f, () => G<Button>(f, "btSchedule").Text));
            Until(() => StubLog.Contains("ExitWindowsEx"), 15000);
            Close(f);
        }

        [Fact]
        public void J09_ScheduleDialogCancelsAndFiresOnTimeout()
        {
            var c = new Child().Run("WaitTests.Schedule", 60000, "-y", "+2s,0,0,2", "-d", "-u", "1");
            Assert.Matches(@"TITLE 予約：停止", c.Output);
            Assert.Matches(@"DIALOG 予約された 停止 を実行します。 予約：停止", c.Output);
            Assert.Matches(@"CANCEL 停止( 管理者)? 予約\n", c.Output);
            Assert.Contains("予約をキャンセルしました。", EventLog(c));
            Assert.Contains("AGAIN 予約解除", c.Output);
            Assert.Contains("ExitWindowsEx(0x11,", c.Log);
        }

        // J10: 無視 takes the row out of the wait (and out of the count), and that row alone, also the last one; the
        // combo's I makes the list invalid; the list is stored in the mode's section: shared by 休止 with 停止, not by
        // ログオフ, kept in the INI.
        static void Ignore(Form f)
        {
            var p = Spawn("tcwait", "30");
            WaitRow(f, p.Id);
            var dg = G<DataGridView>(f, "dgActive");
            Func<DataGridViewRow, bool> inGrid = r => Ui.On(f, () => dg.Rows.IndexOf(r) >= 0);
            var next = Ui.On(f, () => dg.Rows[Row(p.Id).Index < dg.RowCount - 1 ? Row(p.Id).Index + 1 : 0]);
            Select(f, p.Id);
            Click(f, "btIgnore");
            Func<string> items = () => Ui.On(f, () => string.Join(",", G<ListView>(f, "lvIgnore").Items.Cast<ListViewItem>().Select(i => i.Text)));
            Thread.Sleep(1500);
            Say("IGNORED", $"{items()} {Shown(f, p.Id)} {inGrid(next)}");
            Ui.On(f, () => G<ComboBox>(f, "cmIgnoreValid").SelectedIndex = 2);
            Say("INVALID", Until(() => Shown(f, p.Id), 5000));
            Ui.On(f, () => G<ComboBox>(f, "cmIgnoreValid").SelectedIndex = 0);
            Until(() => !Shown(f, p.Id), 5000);
            Ui.On(f, () => G<RadioButton>(f, "rbHibernate").Checked = true);
            Say("HIBERNATE", items());
            Ui.On(f, () => G<RadioButton>(f, "rbLogoff").Checked = true);
            Say("LOGOFF", items() + ".");
            Ui.On(f, () => G<RadioButton>(f, "rbShutdown").Checked = true);
            Say("SHUTDOWN", $"{items()} {Shown(f, p.Id)}");
            var last = Ui.On(f, () => { var r = dg.Rows[dg.RowCount - 1]; Ui.Call(f, "DgActiveSelectSingleRow", r); return r; });
            Click(f, "btIgnore");
            Thread.Sleep(1500);
            Say("LAST", $"{inGrid(last)} {inGrid(next)}");
            // Home shows all processes with the ignore list off while they are shown.
            Ui.On(f, () => Ui.Call(f, "DgActiveSwitchHome", false, false));
            Say("HOME", Until(() => Shown(f, p.Id), 5000));
            p.Kill();
            Close(f);
        }

        [Fact]
        public void J10_IgnoredProcessLeavesWaitAndIsStoredPerModeSection()
        {
            var c = new Child().Run("WaitTests.Ignore", 60000, "-d", "-u", "1");
            Assert.Contains("IGNORED tcwait False True", c.Output);
            Assert.Contains("INVALID True", c.Output);
            Assert.Contains("HIBERNATE tcwait", c.Output);
            Assert.Contains("LOGOFF .", c.Output);
            Assert.Contains("SHUTDOWN tcwait False", c.Output);
            Assert.Contains("LAST False True", c.Output);
            Assert.Contains("HOME True", c.Output);
            Assert.Matches(@"\[Shutdown\][^\[]*\nShu000=[^,]+,tcwait," + Path.Combine(c.Home, "tcwait"), c.Ini.Replace("\r", ""));
        }

        // J32: on battery the warning window opens once the level is at or below the threshold (15 -> 20 %); a
        // resume on battery opens the notice; バッテリ通知をしない closes the warning and locks the level.
        static void Battery(Form f)
        {
            var w = (ufWellaRex)f;
            Thread.Sleep(1500);
            Say("AT15", Ui.On(f, () => w.oBattery.Visible));
            Ui.On(f, () => G<NumericUpDown>(f, "nudBattery").Value = 20);
            Until(() => Ui.On(f, () => w.oBattery.Visible), 5000);
            Say("AT20", Ui.On(f, () => $"{w.oBattery.Visible} {w.oBattery.laDetected.Text} {w.oBattery.laStatus.Text}"));
            Process.Start("kill", "-USR1 " + Process.GetCurrentProcess().Id).WaitForExit();
            Until(() => Ui.On(f, () => w.oBattResume.Visible), 5000);
            Say("RESUME", Ui.On(f, () => $"{w.oBattResume.Visible} {w.oBattResume.laRemain.Text}"));
            foreach (var st in new[] { CheckState.Indeterminate, CheckState.Checked })     // バッテリ通知をしない, as clicks step it
                Ui.On(f, () => G<CheckBox>(f, "cxNotBattery").CheckState = st);
            Say("NOTIFY-OFF", Ui.On(f, () => $"{w.oBattery.Visible} {G<NumericUpDown>(f, "nudBattery").Enabled}"));
            Close(f);
        }

        [Fact]
        public void J32_BatteryLowWindowAndResumeOnBatteryNotice()
        {
            var c = new Child { Env = { ["W32STUB_BATTERY"] = "18,offline" } };
            c.Run("WaitTests.Battery", 60000, "-d", "-u", "1");
            Assert.Contains("AT15 False", c.Output);
            Assert.Matches("AT20 True バッテリ残量が 20% 以下です。 現在、残り 18 ?% です。", c.Output);
            Assert.Matches("RESUME True バッテリ容量は 18 ?% です。", c.Output);
            Assert.Contains("NOTIFY-OFF False False", c.Output);
        }

        // J33: a suspend cancels the schedule; the resume writes its status and event-log entry.
        static void SuspendResume(Form f)
        {
            ScheduleTab(f, 60);
            Click(f, "btSecond");
            Click(f, "btSchedule");
            Say("SCHEDULED", Ui.On(f, () => f.Text));
            Process.Start("kill", "-USR1 " + Process.GetCurrentProcess().Id).WaitForExit();
            Until(() => Status(f).StartsWith("スタンバイあるいは"), 5000);
            Say("RESUMED", Status(f) + " " + Ui.On(f, () => f.Text + " " + G<System.Windows.Forms.Timer>(f, "tmUpdateView").Enabled));
            Close(f);
        }

        [Fact]
        public void J33_SuspendCancelsScheduleAndResumeIsReported()
        {
            var c = new Child().Run("WaitTests.SuspendResume", 60000, "-d", "-u", "1");
            Assert.Contains("SCHEDULED 予約：停止", c.Output);
            Assert.Matches(@"RESUMED スタンバイあるいは休止から復帰しました。 停止( 管理者)? True", c.Output);
            Assert.Contains("スタンバイあるいは休止から復帰しました。", EventLog(c));
        }

        // J35 with 即実行: the request and the action are written to the event log, and -f forces (0x1 | 0x4).
        static void ExecuteNowAndClose(Form f)
        {
            ExecuteNow(f);
            Close(f);
        }

        [Fact]
        public void J35_ImmediateExecutionIsLoggedToEventLog()
        {
            var c = new Child().Run("WaitTests.ExecuteNowAndClose", 30000, "-d", "-f");
            string ev = EventLog(c);
            Assert.Contains("Shutdown 即実行が指定されました。", ev);
            Assert.Contains("Shutdown を実行します。\r\nbForce:True bForceHung:False", ev);
            Assert.Contains("ExitWindowsEx(0x5,", c.Log);
        }
    }
}
