/*
 * Tests of the watch windows, each run as a scenario inside a child program whose output the test
 * then checks. Each [Fact] hands a scenario's name to Child.Run, and the scenario drives the
 * program's menus and controls on the UI thread through Ui.On. The scenario prints tagged lines
 * such as "FLAG True" or "MAILSTG …", which the test finds in c.Output, c.Log or c.Ini. Start
 * presses 開始 and answers any question box, and Status reads the watch's log. SmtpSink is a
 * loopback SMTP server whose recorded dialogue the mail test inspects across two runs that share
 * one HOME.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Library;
using WellaRex;
using Xunit;

namespace Tests
{
    // Watch windows (J29) and their mail (J30), driven through the program's menus and watch windows.
    public class WatchTests
    {
        // Presses 開始 and answers OK to a question the watch may ask ("already over the level").
        static void Start(ufWatch w)
        {
            // BeginInvoke queues the click instead of waiting for it, because the click may open a
            // modal box that would block the UI thread until the poll below answers it.
            w.BeginInvoke((Action)(() => Ui.Call(w, "btWatchClick", w, EventArgs.Empty)));
            Until(() => Ui.On(w, () => {
                var mb = Application.OpenForms.OfType<MsgBoxA>().FirstOrDefault();
                if (mb != null) { Console.WriteLine("ASKED " + mb.Controls.OfType<Label>().First().Text); mb.DialogResult = DialogResult.OK; }
                // Finished once mail is being sent, or once a status is logged and no question box
                // is still open; Until gives up after 3 s.
                return (bool)Ui.Get(w, "bMailSending") || Ui.Get(w, "StatusLog") != null && mb == null;
            }), 3000);
        }

        /// <summary>
        /// StatusLog is read on the UI thread; it is null after the history is cleared, which the
        /// CLEARED line relies on.
        /// </summary>
        static string Status(ufWatch w) => Ui.On(w, () => (string)Ui.Get(w, "StatusLog"));

        static ufWatch OpenSysWatch(Form f)
        {
            // ExtendActive is called with true before the watch menu item is used.
            Ui.On(f, () => Ui.Call(f, "ExtendActive", true));
            Menu(f, null, ufWellaRex.csMenuWatchSys);
            return ufWellaRex.oWatchSys;
        }

        static void SysCpu(Form f)
        {
            ufWatch w = OpenSysWatch(f);
            string flag = Path.Combine(Home, "cmd.flag");
            Ui.On(f, () => {
                // The combo index is the enum value cast to int, so EWatchSys's order must match
                // the combo's items.
                w.cmSys.SelectedIndex = (int)EWatchSys.Cpu;
                w.tbLevel.Text = "50";
                w.rbOver.Checked = true;
                w.cxNotify.Checked = w.cxCommand.Checked = true;
                // The command creates the flag file, so the FLAG line shows whether the command
                // really ran; Until waits for it for up to 15 s.
                w.tbCommand.Text = "touch " + flag;
            });
            Start(w);
            Console.WriteLine("FLAG " + Until(() => File.Exists(flag), 15000));
            Console.WriteLine("SOUND " + ufWellaRex.SoundA.IsPlaying);
            Menu(f, w, "ステータス履歴をコピーする");
            Ui.On(f, () => Console.WriteLine("COPIED " + Clipboard.GetText()));
            Menu(f, w, "直ちにステータス履歴を空にする");
            Console.WriteLine("CLEARED " + (Status(w) == null));
            Menu(f, w, "ステータス履歴項目最大数", "5 ");
            Console.WriteLine("LOGMAX " + w.oWatchStg.LogMax);
            // The window is then reopened from the same menu, and the TAGS line prints both
            // windows' GWL_USERDATA values.
            Ui.On(f, () => w.Close());              // closing only hides it; the menu shows it again
            Menu(f, null, ufWellaRex.csMenuWatchSys);
            Ui.On(f, () => Console.WriteLine($"TAGS {w.Visible} {Win32Api.W32.GetWindowLongPtr(f.Handle, Win32Api.W32.GWL_USERDATA)} {Win32Api.W32.GetWindowLongPtr(w.Handle, Win32Api.W32.GWL_USERDATA)}"));
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void SystemCpuWatchFiresNotifyAndCommand()
        {
            var c = new Child();
            string wav = Path.Combine(c.Home, "Media", "Windows Notify System Generic.wav");     // the default sound; no %windir% here
            Directory.CreateDirectory(Path.GetDirectoryName(wav));
            // A small WAV file is written where the default notify sound is looked up, so that the
            // sound has a file to play.
            File.WriteAllBytes(wav, Encoding.ASCII.GetBytes("RIFF\x24\x1f\0\0WAVEfmt \x10\0\0\0\x01\0\x01\0\x40\x1f\0\0\x40\x1f\0\0\x01\0\x08\0data\0\x1f\0\0").Concat(new byte[8000]).ToArray());
            // One Yes process is started per processor so the CPU value can pass the 50 % level;
            // the finally block kills and disposes each one, even when an assertion fails.
            var yes = Enumerable.Range(0, Environment.ProcessorCount).Select(_ => Yes()).ToList();
            try {
                c.Run("WatchTests.SysCpu", 60000, "-p", "-w", "0");
                Assert.Contains("FLAG True", c.Output);
                Assert.Matches("値がレベル以上になりました。[0-9.]+ %", c.Output);
                Assert.Contains("通知しました。", c.Output);
                Assert.Contains("コマンド起動。", c.Output);
                Assert.Contains("SOUND True", c.Output);
                Assert.Matches("COPIED .*システムの値を監視しています。", c.Output);
                Assert.Contains("CLEARED True", c.Output);
                Assert.Contains("LOGMAX 5", c.Output);
                // The main form must carry EUserData.dtm and the system watch EUserData.WatchSys,
                // and the watch must be visible again after Close.
                Assert.Contains($"TAGS True {(int)EUserData.dtm} {(int)EUserData.WatchSys}", c.Output);
            } finally { yes.ForEach(p => { p.Kill(); p.Dispose(); }); }
        }

        static void ProcExit(Form f)
        {
            // The PID of the process to watch comes from the test through the WR_PID environment
            // variable.
            int pid = int.Parse(Environment.GetEnvironmentVariable("WR_PID"));
            Ui.On(f, () => Ui.Call(f, "ExtendActive", true));
            // Waits up to 10 s for the process to appear in loActive, since Find below would
            // return null before then.
            Until(() => Ui.On(f, () => ufWellaRex.loActive.Exists(a => a.Pid.Pids.Contains(pid))), 10000);
            Ui.On(f, () => {
                ((DataGridView)Ui.Get(f, "dgActive")).ClearSelection();
                ufWellaRex.loActive.Find(a => a.Pid.Pids.Contains(pid)).DgvRow.Selected = true;
                ((Button)Ui.Get(f, "btWatchProc")).PerformClick();      // 監視 in extended mode opens the process watch
            });
            ufWatch w = ufWellaRex.oWatchProc;
            Ui.On(f, () => {
                Console.WriteLine("OBJ " + w.laObject.Text);
                w.cxWatchExit.Checked = w.cxNotify.Checked = w.cxShutdown.Checked = true;
            });
            Start(w);
            Console.WriteLine("STATUS " + Status(w));
            // The scenario stays alive so the power action, not the scenario, ends the program.
            Thread.Sleep(20000);    // the power action closes the program
        }

        [Fact]
        public void ProcessExitWatchRunsPowerAction()
        {
            var c = new Child();
            // The using block disposes the tgsleep process once its PID has been checked in the
            // output.
            using (var p = Spawn("tgsleep", "6", c.Home)) {
                c.Env["WR_PID"] = p.Id.ToString();
                c.Run("WatchTests.ProcExit", 40000, "-p", "-w", "0");
                Assert.Contains("OBJ " + p.Id + " tgsleep", c.Output);
            }
            Assert.Contains("プロセスの終了を監視しています。", c.Output);
            Assert.Contains("ExitWindowsEx(0x8,", c.Log);     // EWX_POWEROFF for -p
        }

        // A small SMTP server on 127.0.0.1 that takes every message (AUTH LOGIN/PLAIN accepted) and keeps the dialogue.
        sealed class SmtpSink : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which Port reads back from LocalEndpoint
            /// after Start.
            /// </summary>
            readonly TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            readonly StringBuilder got = new StringBuilder();
            internal int Port => ((IPEndPoint)l.LocalEndpoint).Port;
            internal string Got { get { lock (got) return got.ToString(); } }
            /// <summary>
            /// The background thread serves one connection after another and cannot keep the test
            /// process alive.
            /// </summary>
            internal SmtpSink() { l.Start(); new Thread(Serve) { IsBackground = true }.Start(); }
            /// <summary>
            /// Stopping the listener makes AcceptTcpClient throw, which ends Serve through the
            /// empty catch.
            /// </summary>
            public void Dispose() => l.Stop();
            void Serve()
            {
                try {
                    while (true)
                        using (var c = l.AcceptTcpClient()) using (var s = c.GetStream()) {
                            c.ReceiveTimeout = 20000;
                            var r = new StreamReader(s, Encoding.UTF8);
                            var w = new StreamWriter(s, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                            w.WriteLine("220 sink");
                            // data is true between DATA and the lone "." line. auth counts AUTH
                            // LOGIN steps: the command sets it to 1; the username line gets the
                            // 334 password prompt and moves it to 2; the password line gets 235
                            // and moves it to 3, and the reset below sets it back to 0.
                            bool data = false; int auth = 0; string line;
                            while ((line = r.ReadLine()) != null) {
                                // Every client line is kept, including the base64 credentials and
                                // the whole message, which the test searches.
                                lock (got) got.AppendLine(line);
                                string u = line.ToUpperInvariant();
                                // Inside DATA, every line except "." gets no reply.
                                if (data) { if (line == ".") { data = false; w.WriteLine("250 ok"); } }
                                else if (auth > 0) w.WriteLine(auth++ == 1 ? "334 UGFzc3dvcmQ6" : "235 ok");
                                else if (u.StartsWith("EHLO")) w.WriteLine("250-sink\r\n250 AUTH LOGIN PLAIN");
                                else if (u.StartsWith("AUTH LOGIN")) { auth = 1; w.WriteLine("334 VXNlcm5hbWU6"); }
                                else if (u.StartsWith("AUTH PLAIN")) w.WriteLine("235 ok");
                                else if (u == "DATA") { data = true; w.WriteLine("354 go"); }
                                else if (u == "QUIT") { w.WriteLine("221 bye"); break; }
                                else w.WriteLine("250 ok");
                                if (auth > 2) auth = 0;
                            }
                        }
                } catch (Exception) { }     // listener stopped
            }
        }

        // First run: the mail settings are entered; second run (same HOME): they come back from the settings file.
        static void Mail(Form f)
        {
            ufWatch w = OpenSysWatch(f);
            // The first run is the one where the test sets WR_SMTP; in the second run the fields
            // are left as the settings file restored them.
            bool first = Environment.GetEnvironmentVariable("WR_SMTP") != null;
            Ui.On(f, () => {
                if (first) {
                    w.cmSys.SelectedIndex = (int)EWatchSys.Process;
                    w.tbLevel.Text = "1";
                    w.rbOver.Checked = true;
                    w.cxNotify.Checked = false;
                    w.cxMail.Checked = true;
                    w.tbServer.Text = "127.0.0.1";
                    w.tbPort.Text = Environment.GetEnvironmentVariable("WR_SMTP");
                    w.cxUseTls.Checked = false;
                    w.rbCreUser.Checked = true;
                    w.tbUser.Text = "tg";
                    w.tbPass.Text = "s3cr3t!";
                    w.tbMailTo.Text = "to@example.test; bcc@example.test";
                    // PImage is the body choice whose index the second run expects to be 5.
                    w.cmBody.SelectedIndex = (int)ufWellaRex.EMailBody.PImage;
                }
                // Printed in both runs, so the second run's line proves the server, port, user,
                // password, recipients and body choice were restored.
                Console.WriteLine($"MAILSTG {w.tbServer.Text}:{w.tbPort.Text} {w.tbUser.Text}/{w.tbPass.Text} {w.tbMailTo.Text} {w.cmBody.SelectedIndex}");
            });
            Start(w);
            // Waits up to 15 s for either the end of sending or an error.
            Until(() => Status(w).Contains("メール送信終了") || Status(w).Contains("エラー"), 15000);
            Console.WriteLine("STATUS " + Status(w));
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void MailGoesToTheServerSetAndItsSettingsSurviveRestart()
        {
            using (var sink = new SmtpSink()) {
                var c = new Child();
                // The sink's port reaches the first run through WR_SMTP.
                c.Env["WR_SMTP"] = sink.Port.ToString();
                c.Run("WatchTests.Mail", 40000, "-p", "-w", "0");
                Assert.Contains("メール送信終了", c.Output);
                string m = sink.Got;
                Assert.Contains("RCPT TO:<to@example.test>", m);
                Assert.Contains("RCPT TO:<bcc@example.test>", m);
                // AUTH LOGIN sends the password as base64, so the sink's dialogue holds its
                // encoded form.
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("s3cr3t!")), m);
                // Takes the first block of base64 lines after a "base64" header and a blank line,
                // joins them and decodes the result as UTF-8 text.
                string body = Encoding.UTF8.GetString(Convert.FromBase64String(System.Text.RegularExpressions.Regex.Match(m, "base64\n\n((?:[A-Za-z0-9+/=]+\n)+)").Groups[1].Value.Replace("\n", "")));
                Assert.Contains("内容： Process", body);              // the detailed body
                Assert.Contains("ステータス履歴：", body);
                foreach (string a in new[] { "D", "P", "W" })       // value data, process list, window image
                    Assert.Matches("name=\"?" + a + "[0-9]{10}\\.(txt|png)", m);
                // The password must not appear in the settings file as plain text, yet the second
                // run still gets it back.
                Assert.DoesNotContain("s3cr3t", c.Ini);
                // Without WR_SMTP the second run keeps the restored settings and sends to the same
                // sink.
                c.Env.Remove("WR_SMTP");
                c.Run("WatchTests.Mail", 40000, "-p", "-w", "0");
                Assert.Contains($"MAILSTG 127.0.0.1:{sink.Port} tg/s3cr3t! to@example.test; bcc@example.test 5", c.Output);
                Assert.Contains("メール送信終了", c.Output);
                // One DATA per run, both recorded by the same sink.
                Assert.Equal(2, sink.Got.Split('\n').Count(l => l.StartsWith("DATA")));
            }
        }
    }
}
