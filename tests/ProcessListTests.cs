using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WellaRex;
using Xunit;

namespace Tests
{
    public class ProcessListTests
    {
        static DataGridView Dg(Form f) => (DataGridView)Ui.Get(f, "dgActive");

        // The row of the process with the given pid (waits for a refresh to list it).
        static DataGridViewRow Row(Form f, int pid)
        {
            for (int k = 0; k < 60; k++, Thread.Sleep(250)) {
                var r = Ui.On(f, () => Dg(f).Rows.Cast<DataGridViewRow>().FirstOrDefault(x =>
                    x.Cells[((DataGridViewColumn)Ui.Get(f, "coPid")).Index].Value is ufWellaRex.CPid p && p.Pids.Contains(pid)));
                if (r != null) return r;
            }
            return null;
        }
        static string Cell(Form f, int pid, string header) => Ui.On(f, () => {
            var r = Row(f, pid); return r == null ? null : r.Cells.Cast<DataGridViewCell>().First(c => c.OwningColumn.HeaderText == header).FormattedValue?.ToString(); });

        static void Probe(Form f)
        {
            int pid = int.Parse(Environment.GetEnvironmentVariable("WR_PID"));
            Ui.On(f, () => ((CheckBox)Ui.Get(f, "cxExtend")).Checked = true);
            Thread.Sleep(5000);
            var row = Row(f, pid);
            Ui.On(f, () => { foreach (DataGridViewCell c in row.Cells) Console.WriteLine(c.OwningColumn.HeaderText + " = " + c.FormattedValue + (c.OwningColumn.Visible ? "" : " [hidden]")); });
            Thread.Sleep(int.Parse(Environment.GetEnvironmentVariable("WR_WAIT") ?? "0"));
            Environment.Exit(0);
        }

        static void KeyProbe(Form f)
        {
            Ui.On(f, () => { Dg(f).PreviewKeyDown += (s, e) => Console.WriteLine("DGPREVIEW " + e.KeyData); f.KeyDown += (s, e) => Console.WriteLine("FORMKEY " + e.KeyData + " sel=" + string.Join(",", Dg(f).SelectedRows.Cast<DataGridViewRow>().Select(r => r.HeaderCell.Value))); Dg(f).KeyDown += (s, e) => Console.WriteLine("DGKEY " + e.KeyData); ((CheckBox)Ui.Get(f, "cxExtend")).Checked = true; f.Bounds = new System.Drawing.Rectangle(0, 0, 1250, 650); });
            Thread.Sleep(20000);
            Environment.Exit(0);
        }

        static void CopyProbe(Form f)
        {
            int pid = int.Parse(Environment.GetEnvironmentVariable("WR_PID"));
            var row = Row(f, pid);
            Ui.On(f, () => Ui.Call(f, "DgActiveSelectSingleRow", row));
            Ui.On(f, () => Ui.Call(f, "CopyToClipboard", true));
            Console.WriteLine("CLIP " + Ui.On(f, () => Clipboard.GetText()));
            Thread.Sleep(15000);
            Environment.Exit(0);
        }

        static void SelProbe(Form f)
        {
            Ui.On(f, () => { ((CheckBox)Ui.Get(f, "cxExtend")).Checked = true; f.Bounds = new System.Drawing.Rectangle(0, 0, 1250, 650); });
            for (int i = 0; i < 40; i++) { Thread.Sleep(500); Console.WriteLine("SEL " + Ui.On(f, () => string.Join(",", Dg(f).SelectedRows.Cast<DataGridViewRow>().Select(r => r.HeaderCell.Value + "/" + r.Index)) + " h=" + Dg(f).HorizontalScrollingOffset + " first=" + Dg(f).FirstDisplayedScrollingRowIndex)); }
            Environment.Exit(0);
        }

        static void NetProbe(Form f)
        {
            int me = Process.GetCurrentProcess().Id;
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0); l.Start();
            var cl = new System.Net.Sockets.TcpClient(); cl.Connect(System.Net.IPAddress.Loopback, ((System.Net.IPEndPoint)l.LocalEndpoint).Port);
            var sv = l.AcceptTcpClient();
            new Thread(() => { var b = new byte[65536]; var s = sv.GetStream(); while (s.Read(b, 0, b.Length) > 0) { } }) { IsBackground = true }.Start();
            new Thread(() => { var b = new byte[65536]; var s = cl.GetStream(); for (int i = 0; i < 300; i++) { s.Write(b, 0, b.Length); Thread.Sleep(20); } }) { IsBackground = true }.Start();
            Ui.On(f, () => ((CheckBox)Ui.Get(f, "cxExtend")).Checked = true);
            for (int i = 0; i < 6; i++) {
                Thread.Sleep(1000);
                Console.WriteLine("NET " + Cell(f, me, "Net receive") + " / " + Cell(f, me, "Net send") + " / " + Cell(f, me, "Net Δ"));
            }
            Environment.Exit(0);
        }
    }
}
