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
        internal string Log => File.Exists(Path.Combine(Home, "w32.log")) ? File.ReadAllText(Path.Combine(Home, "w32.log")) : "";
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
}
