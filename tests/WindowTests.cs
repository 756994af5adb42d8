using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WellaRex;
using Xunit;

namespace Tests
{
    public class WindowTests
    {
        static void Dump(ToolStripItemCollection items, string ind)
        {
            foreach (ToolStripItem i in items)
            {
                Console.WriteLine(ind + i.Text + (i.Enabled ? "" : " [off]") + " tag=" + i.Tag);
                if (i is ToolStripMenuItem m && m.DropDownItems.Count > 0) Dump(m.DropDownItems, ind + "  ");
            }
        }
        static void Explore(Form f)
        {
            int pid = int.Parse(Environment.GetEnvironmentVariable("WR_XPID"));
            var dg = (DataGridView)Ui.Get(f, "dgActive");
            var ct = (ContextMenuStrip)Ui.Get(f, "ctMenu");
            for (int k = 0; k < 50; k++) {
                bool found = Ui.On(f, () => {
                    var col = (DataGridViewColumn)Ui.Get(f, "coPid");
                    var row = dg.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Cells[col.Index].Value is ufWellaRex.CPid p && p.Pids.Contains(pid));
                    if (row == null) return false;
                    dg.ClearSelection(); row.Selected = true; dg.FirstDisplayedScrollingRowIndex = row.Index;
                    return true; });
                if (found) break;
                Thread.Sleep(300);
            }
            Console.WriteLine("ActiveForm " + Ui.On(f, () => Form.ActiveForm?.Text));
            Ui.On(f, () => ct.Show(dg, new System.Drawing.Point(50, 40)));
            Thread.Sleep(500);
            Ui.On(f, () => Dump(ct.Items, ""));
            Environment.Exit(0);
        }

        [Fact]
        public void Explore0()
        {
            var x = Process.Start("xclock");
            try {
                var c = new Child(); c.Env["WR_XPID"] = x.Id.ToString();
                c.Run("WindowTests.Explore", 60000, "-s");
                Console.WriteLine(c.Output);
            } finally { x.Kill(); }
        }
    }
}
