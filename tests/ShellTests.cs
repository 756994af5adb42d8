/*
 * Runs scenario methods inside the application and checks what they leave behind. Each [Fact]
 * starts one scenario by its "ShellTests.Name" through Child.Run, with switches and environment
 * variables, then asserts on the tagged lines the scenario prints ("IND", "MIN", "VIEWER" and so
 * on), on Log, or on files in the child's home. Scenarios drive the main form through the settings
 * menu, private handlers called by name, and Answer, which replies to message boxes. Setup passes
 * from fact to scenario through environment variables such as WR_USER and W32STUB_PDF_VIEWER, and
 * through files under Home.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Library;
using WellaRex;
using Xunit;

namespace Tests
{
    // Restart (J34), indicator (J36), tray icon (J37), help and About (J38), developer tools (J39).
    public class ShellTests
    {
        // Ctrl + right-click away from any control opens the settings menu; its item (or the item of its submenu) is clicked.
        static void SettingsMenu(Form f, string item, string sub = null, Keys hold = Keys.None) => Menu(f, null, item, sub, Keys.Control, hold, false);

        // Answers the next message box and prints its text; false when none came.
        static bool Answer(Form f, DialogResult r, int ms = 5000) => Until(() => Ui.On(f, () => {
            // Only a visible box whose DialogResult is still None is taken, so a box already
            // answered but not yet closed is neither answered nor printed twice.
            var mb = Application.OpenForms.OfType<MsgBoxA>().FirstOrDefault(b => b.Visible && b.DialogResult == DialogResult.None);
            // The first label's line breaks become spaces so a fact can match one "ASKED ..."
            // line; setting DialogResult on the modal box closes it with that result.
            if (mb != null) { Console.WriteLine("ASKED " + mb.Controls.OfType<Label>().First().Text.Replace("\r\n", " ")); mb.DialogResult = r; }
            return mb != null;
        }), ms);

        /// <summary>
        /// Visible forms' type names joined by "|" let a fact see which windows the scenario
        /// opened.
        /// </summary>
        static string Forms(Form f) => Ui.On(f, () => string.Join("|", Application.OpenForms.OfType<Form>().Where(o => o.Visible).Select(o => o.GetType().Name)));

        /// <summary>
        /// The first instance picks the privilege item from the settings menu; the instance that
        /// starts in its place is recognised by -wait, records its switches in restarted.txt and
        /// closes.
        /// </summary>
        static void Restart(Form f)
        {
            // Skip(1) drops the executable path, so the file holds only the switches, e.g. "-wait
            // -p".
            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            if (args.Contains("-wait")) {       // the new instance
                File.WriteAllText(Path.Combine(Home, "restarted.txt"), string.Join(" ", args));
                Ui.On(f, () => f.Close());
                return;
            }
            bool user = Environment.GetEnvironmentVariable("WR_USER") != null;
            // Both flags are cleared before the menu opens, so the run takes the standard user's
            // path and csMenuAdmin is the item clicked.
            if (user) CMy.Administrator = CMy.Elevated = false;    // a standard user's run (the tests run as root)
            SettingsMenu(f, user ? ufWellaRex.csMenuAdmin : "通常権限に戻る");
            // The short wait suits the usual case where no box appears; the result is ignored.
            Answer(f, DialogResult.OK, 3000);              // only a failed restart asks
        }

        [Fact]
        public void AdminMenusRestartWithWaitAndModeLetter()
        {
            // A new Child for each mode keeps the two runs' restarted.txt files apart.
            foreach (bool user in new[] { true, false }) {     // 管理者権限取得 (standard user), 通常権限に戻る (elevated)
                var c = new Child();
                if (user) c.Env["WR_USER"] = "1";
                c.Run("ShellTests.Restart", 30000, "-p");
                string done = Path.Combine(c.Home, "restarted.txt");
                // The file comes from the restarted instance, which may still be starting when Run
                // returns, hence the 20 s wait; Output is the failure message.
                Assert.True(Until(() => File.Exists(done), 20000), c.Output);
                // The new instance must get -wait in front of the original -p.
                Assert.Equal("-wait -p", File.ReadAllText(done));
                Assert.Contains("MENU ", c.Output);
            }
        }

        static void Indicator(Form f)
        {
            Label la = (Label)Ui.Get(f, "laIndicator");
            // One or two hour digits match both "9:05:07" and "23:05:07".
            Until(() => System.Text.RegularExpressions.Regex.IsMatch(Ui.On(f, () => la.Text), @"^\d{1,2}:\d\d:\d\d$"), 5000);
            Console.WriteLine("IND " + Ui.On(f, () => la.Text));
            // BeginInvoke keeps the handler's modal question from blocking this thread, so Answer
            // can reply to it.
            f.BeginInvoke((Action)(() => Ui.Call(f, "laIndicator_DoubleClick", la, EventArgs.Empty)));
            Answer(f, DialogResult.Yes);        // 動作インジケータを無効に (no busy string: no second question)
            Thread.Sleep(2500);
            // The brackets make an empty label visible in the output as "[]".
            Console.WriteLine("IND2 [" + Ui.On(f, () => la.Text) + "]");
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void IndicatorShowsTheClockOfItsStringsAndDoubleClickTurnsItOff()
        {
            // ",$TIME$" follows -j; with nothing before the comma only one question is expected
            // after the double-click.
            var c = new Child().Run("ShellTests.Indicator", 30000, "-p", "-j", ",$TIME$");
            Assert.Matches(@"IND \d{1,2}:\d\d:\d\d", c.Output);
            Assert.Contains("ASKED 動作インジケータを無効にしますか。", c.Output);
            Assert.Contains("IND2 []", c.Output);
        }

        static void Tray(Form f)
        {
            var ni = (NotifyIcon)Ui.Get(f, "niWellaRex");
            // The tooltip list is read by reflection; the entry whose oComponent is this icon
            // supplies the printed onShowing text.
            var tips = (System.Collections.IList)Ui.Get(ufWellaRex.TipA, "loTooltip");
            Ui.On(f, () => Console.WriteLine("TIP " + tips.Cast<object>().Where(t => Ui.Get(t, "oComponent") == ni).Select(t => Ui.Get(t, "onShowing")).FirstOrDefault()));
            var xw = Process.Start(new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true });
            // xwininfo -tree prints one line per window, so counting the lines that hold the
            // quoted title counts the windows named 即実行.
            Console.WriteLine("BUTTONS " + xw.StandardOutput.ReadToEnd().Split('\n').Count(l => l.Contains("\"即実行\"")));   // no stale copy over the live one
            Ui.On(f, () => {    // the minimize button sends WM_SYSCOMMAND SC_MINIMIZE
                var m = Message.Create(f.Handle, 0x0112, (IntPtr)0xF020, IntPtr.Zero);
                // WndProc is protected, so it is called by reflection with a message built on the
                // form's own handle.
                typeof(ufWellaRex).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { m });
            });
            Ui.On(f, () => Console.WriteLine($"MIN {f.Visible} icon {ni.Visible}"));
            // A left MouseUp on the icon is the click that should restore the window.
            Ui.On(f, () => Ui.Call(f, "niWellaRex_MouseUp", ni, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            Ui.On(f, () => Console.WriteLine($"BACK {f.Visible} {f.WindowState} icon {ni.Visible}"));
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void TrayIconAlwaysHidesOnMinimizeAndAClickBringsTheWindowBack()
        {
            var c = new Child().Run("ShellTests.Tray", 30000, "-p", "-e", "2");
            // The tooltip must start with 電源切 and continue on a second line.
            Assert.Matches(@"TIP 電源切.*\r\n.+", c.Output);
            Assert.Contains("BUTTONS 1", c.Output);
            Assert.Contains("MIN False icon True", c.Output);      // hidden (Mono reports a hidden window as Normal)
            Assert.Contains("BACK True Normal icon True", c.Output);
        }

        static void Help(Form f)
        {
            // The manual is expected beside the executable with a .pdf extension; viewer.args is
            // written by the fake viewer from the fact.
            string pdf = Path.ChangeExtension(Application.ExecutablePath, ".pdf"), args = Path.Combine(Home, "viewer.args");
            Button bt = (Button)Ui.Get(f, "btHelp");
            // The 説明 tab is selected first, and the viewer lines the fact expects carry
            // nameddest=tpInformation.
            Ui.On(f, () => { var tc = (TabControl)Ui.Get(f, "tabWellaRex"); tc.SelectedTab = (TabPage)Ui.Get(f, "tpInformation"); });   // 説明 tab
            f.BeginInvoke((Action)(() => bt.PerformClick()));
            Answer(f, DialogResult.OK);         // no manual beside the exe
            // A bare PDF header is enough for the file to exist; finally removes it again.
            File.WriteAllText(pdf, "%PDF-1.4\n");
            try {
                f.BeginInvoke((Action)(() => bt.PerformClick()));
                // The viewer renames a finished temp file to viewer.args, so its existence means
                // the whole content is there.
                Until(() => File.Exists(args), 10000);
                Console.WriteLine("VIEWER " + File.ReadAllText(args).Replace("\n", " "));
                // Deleting the file lets the menu's launch be told apart from the button's.
                File.Delete(args);
                SettingsMenu(f, "ヘルプ", ufWellaRex.csMenuHelp);
                Answer(f, DialogResult.OK);
                Until(() => File.Exists(args), 10000);
                Console.WriteLine("MENUVIEWER " + File.ReadAllText(args).Replace("\n", " "));
            } finally { File.Delete(pdf); }
            SettingsMenu(f, "ヘルプ", ufWellaRex.csMenuAbout);
            Until(() => Ui.On(f, () => AboutC.About != null && AboutC.Visible), 5000);
            int pid = Process.GetCurrentProcess().Id;
            // The expected About text is built here: pid 4660 prints "Process ID: 0x1234 (4,660)"
            // under a culture that groups with commas.
            Console.WriteLine($"SELF Process ID: 0x{pid:X} ({pid:#,0})");
            Ui.On(f, () => Console.WriteLine("ABOUT " + ((Label)Ui.Get(AboutC.About, "laVar")).Text.Replace("\r\n", " ")));
            Ui.On(f, () => Console.WriteLine("HELPTAB " + ((RichTextBox)Ui.Get(f, "rtHelp")).Text.Trim()));
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void HelpOpensTheManualInTheAssociatedViewerAndAboutShowsThisProcess()
        {
            var c = new Child();
            string viewer = Path.Combine(c.Home, "viewer");
            // The fake viewer writes each argument on its own line, and the scenario joins them
            // with spaces into "/A nameddest=tpInformation <pdf>".
            File.WriteAllText(viewer, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$HOME/viewer.args.tmp\" && mv \"$HOME/viewer.args.tmp\" \"$HOME/viewer.args\"\n");
            Process.Start("chmod", "+x " + viewer).WaitForExit();
            c.Env["W32STUB_PDF_VIEWER"] = viewer;
            c.Run("ShellTests.Help", 40000, "-p");
            // This is the path the scenario derives from the executable path, as Tests.pdf beside
            // the test assembly.
            string pdf = Path.Combine(Path.GetDirectoryName(typeof(Child).Assembly.Location), "Tests.pdf");
            Assert.Contains("ASKED ヘルプ・ファイルが見つかりません。 " + pdf, c.Output);
            Assert.Contains("VIEWER /A nameddest=tpInformation " + pdf, c.Output);
            Assert.Contains("MENUVIEWER /A nameddest=tpInformation " + pdf, c.Output);
            // The SELF line's text after its tag must appear inside the ABOUT line.
            string self = c.Output.Split('\n').First(l => l.StartsWith("SELF ")).Substring(5).Trim();
            Assert.Contains(self, c.Output.Split('\n').First(l => l.StartsWith("ABOUT ")));
            Assert.Contains("HELPTAB WellaRex", c.Output);
        }

        static void Dev(Form f)
        {
            Ui.On(f, () => Ui.Call(f, "ExtendActive", false));          // with the system status panel
            SettingsMenu(f, "開発", "代替アイコン設定");
            // Alt and Shift are held while this item is clicked; the fact then expects tfTest and
            // HOME 300000.
            SettingsMenu(f, "開発", "時間経過でホーム表示", Keys.Alt | Keys.Shift);
            // The value is kept so the line after the toggle can show that it changed.
            bool tbc = Ui.On(f, () => ufWellaRex.oSysState.TextBackColor);
            SettingsMenu(f, "開発", "数値背景色をグラフと同じにする");
            SettingsMenu(f, "開発", "コントロールを表示する");
            // The pause gives the toggled settings time to show before they are read.
            Thread.Sleep(1500);
            Console.WriteLine("TEXTBACK " + (tbc != Ui.On(f, () => ufWellaRex.oSysState.TextBackColor)));
            Console.WriteLine("CONTROLS " + Ui.On(f, () => G<Label>(f, "laReset").Visible && G<CheckBox>(f, "cxStrFrame").Visible));
            Ui.On(f, () => ufDebug.Write("tg-line"));
            Console.WriteLine("FORMS " + Forms(f));
            Console.WriteLine("HOME " + Ui.Get(typeof(ufWellaRex), "nHome"));
            // ufDebug.This is printed as visible with the last line of tbDebug, which the fact
            // expects to end in "tg-line" after a time.
            Ui.On(f, () => Console.WriteLine("LOG " + ufDebug.This?.Visible + " " + ((TextBox)Ui.Get(ufDebug.This, "tbDebug")).Lines.Last()));
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void DevelopmentFolderShowsTheDevelopmentMenuAndItsTools()
        {
            var c = new Child();
            // With this folder under $HOME the fact expects the 開発 menu and its tools.
            Directory.CreateDirectory(Path.Combine(c.Home, "VS Projects", "WellaRex"));     // Mono's Documents (Personal) folder is $HOME
            c.Run("ShellTests.Dev", 30000, "-p");
            // The menu text keeps its & mnemonic and sits between bars in the printed list.
            Assert.Contains("|開発(&D)|", c.Output);
            Assert.Contains("tfIconAlt", c.Output);
            Assert.Contains("tfTest", c.Output);           // Alt+Shift on 時間経過でホーム表示
            Assert.Contains("HOME 300000", c.Output);      // which it turned on
            Assert.Contains("TEXTBACK True", c.Output);
            Assert.Contains("CONTROLS True", c.Output);    // R and 文字縁 appear at once
            Assert.Matches(@"LOG True [0-9:]+ tg-line", c.Output);
        }
    }
}
