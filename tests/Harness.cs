global using static Tests.Kit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    // Child-process driver: Tests.exe runs the program's own Main with the options it was given and, once the
    // main form is shown, the scenario named by WR_SCENARIO ("Class.Method", a static method taking the form)
    // on a background thread. What a scenario prints goes to the test that started the child.
    static class Driver
    {
        [STAThread]
        static int Main(string[] args)
        {
            string name = Environment.GetEnvironmentVariable("WR_SCENARIO");
            if (!string.IsNullOrEmpty(name)) {
                int dot = name.LastIndexOf('.');
                MethodInfo m = typeof(Driver).Assembly.GetType("Tests." + name.Substring(0, dot))
                    .GetMethod(name.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                new Thread(() => {
                    Form f = null;
                    while (f == null || !f.IsHandleCreated || !f.Visible) { Thread.Sleep(100); f = WellaRex.WellaRex.oUfWellaRex; }
                    Thread.Sleep(500);
                    try { m.Invoke(null, new object[] { f }); }
                    catch (Exception e) { Console.WriteLine("SCENARIO-ERROR " + (e.InnerException ?? e)); Environment.Exit(3); }
                }) { IsBackground = true }.Start();
            }
            return (int)typeof(WellaRex.WellaRex).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
        }
    }

    // One run of the program in a child process with its own HOME (settings, Desktop, Documents) and stand-in log.
    class Child
    {
        internal string Home = Path.Combine(Path.GetTempPath(), "wr-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        internal Dictionary<string, string> Env = new Dictionary<string, string>();
        internal string Output = "";
        internal int ExitCode;
        internal string Log => LogIn(Home);
        internal static string LogIn(string home) => File.Exists(Path.Combine(home, "w32.log")) ? File.ReadAllText(Path.Combine(home, "w32.log")) : "";
        internal string Ini => Directory.GetFiles(Home, "*.ini", SearchOption.AllDirectories).Select(File.ReadAllText).FirstOrDefault();

        internal Child() { Directory.CreateDirectory(Home); }

        // Starts Tests.exe (the program's Main) with the options; a scenario drives the main form once it is up.
        internal Child Run(string scenario, int timeoutMs, params string[] args)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(Child).Assembly.Location), "Tests.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a))) {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Home };
            psi.EnvironmentVariables["HOME"] = Home;
            psi.EnvironmentVariables["W32STUB_LOG"] = Path.Combine(Home, "w32.log");
            psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Home, "eventlog");
            psi.EnvironmentVariables["WR_SCENARIO"] = scenario ?? "";
            foreach (var kv in Env) psi.EnvironmentVariables[kv.Key] = kv.Value;
            using (var p = Process.Start(psi)) {
                var err = p.StandardError.ReadToEndAsync();
                var outp = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(timeoutMs)) { try { p.Kill(); } catch { } p.WaitForExit(); }
                Output = outp.Result + err.Result;
                ExitCode = p.ExitCode;
            }
            return this;
        }
    }

    static class Ui
    {
        // Runs an action on the form's UI thread (scenarios run on a background thread).
        internal static T On<T>(Form f, Func<T> fn) => (T)f.Invoke(fn);
        internal static void On(Form f, Action a) => f.Invoke(a);

        // Private members of the program's classes, by name.
        internal static object Call(object o, string name, params object[] args)
        {
            Type t = o as Type ?? o.GetType();
            var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(x => x.Name == name && x.GetParameters().Length == args.Length);
            return m.Invoke(o is Type ? null : o, args);
        }
        internal static object Get(object o, string name)
        {
            Type t = o as Type ?? o.GetType();
            const BindingFlags bf = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var fi = t.GetField(name, bf);
            return fi != null ? fi.GetValue(o is Type ? null : o) : t.GetProperty(name, bf).GetValue(o is Type ? null : o);
        }
    }

    // Small helpers the test classes share (imported by the global using above).
    static class Kit
    {
        internal static string Home => Environment.GetEnvironmentVariable("HOME");
        // The stand-in log of this program run (in a scenario).
        internal static string StubLog => Child.LogIn(Home);
        internal static T G<T>(object o, string n) => (T)Ui.Get(o, n);
        internal static void Say(string what, object v) => Console.WriteLine(what + " " + v);
        internal static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        internal static bool Until(Func<bool> ok, int ms = 20000)
        {
            for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(200)) if (ok()) return true;
            return false;
        }

        // A copy of sleep (or of prog) under its own name in dir ($HOME by default), so its row and its path are the test's alone;
        // its output is dropped.
        internal static Process Spawn(string name, string args, string dir = null, string prog = "/bin/sleep")
        {
            string exe = Path.Combine(dir ?? Home, name);
            if (!File.Exists(exe)) Process.Start("cp", prog + " " + exe).WaitForExit();
            return Process.Start(new ProcessStartInfo("sh", $"-c 'exec {exe} {args} </dev/null >/dev/null 2>&1'") { UseShellExecute = false });
        }
        // A busy process (CPU load): yes with its output dropped.
        internal static Process Yes(string arg = "") => Process.Start(new ProcessStartInfo("sh", "-c \"exec yes " + arg + " > /dev/null\"") { UseShellExecute = false });

        // The main list's row of a process.
        internal static DataGridViewRow Row(int pid) => WellaRex.ufWellaRex.loActive.Find(a => a.Pid.Pids.Contains(pid))?.DgvRow;
        internal static bool Shown(Form f, int pid) => Ui.On(f, () => Row(pid) != null);

        // Holds modifier keys down in Mono's keyboard state (Control.ModifierKeys), as a user holding them while clicking.
        internal static void Hold(Keys k)
        {
            var t = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object kb = t.GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var st = (byte[])kb.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kb);
            st[0x10] = (byte)((k & Keys.Shift) != 0 ? 0x80 : 0);
            st[0x11] = (byte)((k & Keys.Control) != 0 ? 0x80 : 0);
            st[0x12] = (byte)((k & Keys.Alt) != 0 ? 0x80 : 0);
        }

        // A mouse-up on a menu item: its strip's ItemClicked, then the item's click (its parent's DropDownItemClicked).
        internal static void Press(ToolStripItem i) { Ui.Call(i.Owner, "OnItemClicked", new ToolStripItemClickedEventArgs(i)); i.PerformClick(); }

        // A right-click on src (null: away from any control) with the keys held opens the program's context menu; its item
        // (or the item of its submenu) is clicked with hold held. wait false: the click does not wait (a dialog may follow).
        internal static void Menu(Form f, Control src, string item, string sub = null, Keys keys = Keys.None, Keys hold = Keys.None, bool wait = true)
        {
            Action a = () => {
                var m = (ContextMenuStrip)Ui.Get(f, "ctMenu");
                typeof(ContextMenuStrip).GetField("source_control", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m, src);
                Hold(keys);
                m.Show(f.PointToScreen(new System.Drawing.Point(5, 5)));
                Hold(hold);
                Say("MENU", string.Join("|", m.Items.OfType<ToolStripItem>().Select(i => i.Text)));
                var it = m.Items.OfType<ToolStripItem>().First(i => i.Text.StartsWith(item));
                if (sub == null) Ui.Call(m, "OnItemClicked", new ToolStripItemClickedEventArgs(it));
                else {
                    var dd = ((ToolStripMenuItem)it).DropDownItems.OfType<ToolStripItem>();
                    Say("SUB", string.Join("|", dd.Select(i => i.Text)));
                    Ui.Call(it, "OnDropDownItemClicked", new ToolStripItemClickedEventArgs(dd.First(i => i.Text.StartsWith(sub))));
                }
                Hold(Keys.None);
                m.Close();
            };
            if (wait) Ui.On(f, a); else f.BeginInvoke(a);
        }
    }
}
