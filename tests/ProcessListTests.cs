using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using WellaRex;
using Xunit;

namespace Tests
{
    // Jobs J11-J15, J17: the extended process list, its columns and sorting, list keys and double-click,
    // copy / folder / properties, Process Explorer detection, priority / suspend / resume / kill.
    public class ProcessListTests
    {
        static DataGridView Dg(Form f) => G<DataGridView>(f, "dgActive");
        static int Col(Form f, string co) => G<DataGridViewColumn>(f, co).Index;

        static bool Ended(int pid) => Until(() => !File.Exists($"/proc/{pid}/stat") || State(pid) == "Z", 5000);
        static object Value(Form f, int pid, string co) => Ui.On(f, () => Row(pid)?.Cells[Col(f, co)].Value);
        static void Extend(Form f) => Ui.On(f, () => G<CheckBox>(f, "cxExtend").Checked = true);
        static string Clip(Form f) => Ui.On(f, () => Clipboard.GetText());
        static Form Box(Form f) => Ui.On(f, () => Application.OpenForms.OfType<Library.MsgBoxA>().FirstOrDefault());
        static string BoxText(Form f) => Ui.On(f, () => string.Join(" ", All(Box(f)).Select(c => c.Text)));
        static void Key(Form f, Keys k) => Ui.On(f, () => Ui.Call(f, "ufWellaRex_KeyDown", f, new KeyEventArgs(k)));
        static void ListKey(Form f, Keys k) => Ui.On(f, () => Ui.Call(f, "dgActive_PreviewKeyDown", Dg(f), new PreviewKeyDownEventArgs(k)));

        // Opens the list's context menu as a right-click at the point (the selected row's cell, or a column
        // header; "" the names' header) and returns its item at the text path (each text's start).
        static ToolStripItem Menu(Form f, int pid, string header, params string[] path) => Ui.On(f, () => {
            var dg = Dg(f);
            var ct = G<ContextMenuStrip>(f, "ctMenu");
            ct.Close();
            var r = Row(pid);
            if (r != null) {
                dg.FirstDisplayedScrollingRowIndex = r.Index;
                Ui.Call(f, "DgActiveSelectSingleRow", r);
            }
            var rc = header == null ? dg.GetCellDisplayRectangle(Col(f, "coPid"), r.Index, false)
                : dg.GetCellDisplayRectangle(header == "" ? -1 : dg.Columns.Cast<DataGridViewColumn>().First(c => c.HeaderText.StartsWith(header)).Index, -1, false);
            var pt = new System.Drawing.Point(rc.X + rc.Width / 2, rc.Y + rc.Height / 2);
            Cursor.Position = dg.PointToScreen(pt);
            Ui.Call(ct, "SetSourceControl", dg);    // as a right-click does; Mono's Show(control, point) does not
            ct.Show(dg, pt);
            ToolStripItemCollection items = ct.Items;
            ToolStripItem item = null;
            foreach (string p in path) {
                item = items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text.StartsWith(p));
                if (item == null) { Say("MENU-ITEMS", string.Join(",", items.Cast<ToolStripItem>().Select(i => i.Text))); break; }
                items = (item as ToolStripMenuItem)?.DropDownItems;
            }
            return item;
        });
        static void Click(Form f, ToolStripItem i) => f.Invoke(new Action(() => Press(i)));
        static void ClickAsync(Form f, ToolStripItem i) => f.BeginInvoke(new Action(() => Press(i)));

        // J11: with 拡張 on, a busy process shows a growing CPU time, a CPU Δ% near one core's share and its
        // command line; a loopback TCP transfer counts bytes for its process (administrator), else the
        // network columns are marked "NA:".
        static void ExtendedColumns(Form f)
        {
            var y = Spawn("tdyes", "tdarg", prog: "/usr/bin/yes");
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            var cl = new TcpClient(); cl.Connect(IPAddress.Loopback, ((IPEndPoint)l.LocalEndpoint).Port);
            var sv = l.AcceptTcpClient();
            new Thread(() => { var b = new byte[65536]; var s = sv.GetStream(); while (s.Read(b, 0, b.Length) > 0) { } }) { IsBackground = true }.Start();
            new Thread(() => { var b = new byte[65536]; var s = cl.GetStream(); for (int i = 0; i < 500; i++) { s.Write(b, 0, b.Length); Thread.Sleep(20); } }) { IsBackground = true }.Start();
            Extend(f);
            Until(() => Value(f, y.Id, "coCpu") is IConvertible);
            var t0 = Value(f, y.Id, "coCpuTime");
            int me = Process.GetCurrentProcess().Id;
            Until(() => ((IComparable)Value(f, y.Id, "coCpuTime")).CompareTo(t0) > 0 && (!CMy.Administrator || Convert.ToInt64(Value(f, me, "coNetReceive") ?? 0L) > 0));
            Say("CPU", $"{((IComparable)Value(f, y.Id, "coCpuTime")).CompareTo(t0) > 0} {Convert.ToDouble(Value(f, y.Id, "coCpu")) * Environment.ProcessorCount}");
            Say("CMDLINE", Value(f, y.Id, "coCmdLine"));
            Say("NET", $"{CMy.Administrator} {Ui.On(f, () => G<DataGridViewColumn>(f, "coNetReceive").HeaderText)} {Value(f, me, "coNetReceive")}");
            y.Kill();
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void J11_ExtendShowsCpuCommandLineAndNetwork()
        {
            var c = new Child().Run("ProcessListTests.ExtendedColumns", 60000, "-s", "-t", "-m");
            Assert.Contains("CPU True", c.Output);
            // CPU Δ% is a share of all processors: busy on one core it is about 100 / processors.
            Assert.True(double.Parse(c.Output.Split(new[] { "CPU True " }, 2, StringSplitOptions.None)[1].Split('\n')[0]) > 40, c.Output);
            Assert.Matches(@"CMDLINE \S*tdyes tdarg", c.Output);
            Assert.Matches(@"NET (True Net receive [1-9][\d,]*|False NA: Net receive)", c.Output);
        }

        // J12: 列を非表示 from the header menu hides the column and a restart keeps it hidden; 列表示セット 2 shows
        // it, set 1 hides it again; 列幅調節 見出し含む on the names' header widens it; a click on the names' header
        // sorts by name, on a column header by that column (again: the other way); `/` pauses sorting, so a new
        // process is not sorted in.
        static void HideColumnAndSort(Form f)
        {
            Extend(f);
            bool bSecond = Environment.GetEnvironmentVariable("WR_SECOND") != null;
            Until(() => Shown(f, Process.GetCurrentProcess().Id) || Ui.On(f, () => Dg(f).RowCount > 20));
            if (!bSecond) {
                Click(f, Menu(f, int.MinValue, "Command line", "列を非表示"));
                Func<bool> shown = () => Ui.On(f, () => Dg(f).Columns[Col(f, "coCmdLine")].Visible);
                Click(f, Menu(f, int.MinValue, "PID", "列表示セット", "2"));
                Say("SET2", Until(shown));
                Click(f, Menu(f, int.MinValue, "PID", "列表示セット", "1"));
                Say("SET1", Until(() => !shown()));
                Ui.On(f, () => Dg(f).RowHeadersWidth = 20);
                Click(f, Menu(f, int.MinValue, "", "列幅調節 見出し含む"));
                Say("HDRWIDTH", Ui.On(f, () => Dg(f).RowHeadersWidth > 20));
                var pid = new DataGridViewCellMouseEventArgs(Col(f, "coPid"), -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Func<int[]> pids = () => Ui.On(f, () => Dg(f).Rows.Cast<DataGridViewRow>().Select(r => ((ufWellaRex.CPid)r.Cells[Col(f, "coPid")].Value).Pids[0]).ToArray());
                Func<int[], bool> asc = a => a.Zip(a.Skip(1), (x, z) => x <= z).All(b => b);
                Ui.On(f, () => {    // a click on the names' header (the top-left cell)
                    var rc = Dg(f).GetCellDisplayRectangle(-1, -1, false);
                    Ui.Call(Dg(f), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, rc.X + rc.Width / 2, rc.Y + rc.Height / 2, 0));
                });
                Say("NAME", Until(() => Ui.On(f, () => Dg(f).Rows.Cast<DataGridViewRow>().Select(r => (string)Ui.Get(r.HeaderCell.Value, "Name"))
                    .Aggregate((ok: true, prev: ""), (a, n) => (a.ok && string.Compare(a.prev, n, false) <= 0, n)).ok)));
                Ui.On(f, () => Ui.Call(f, "dgActive_ColumnHeaderMouseClick", Dg(f), pid));
                Say("ASC", Until(() => asc(pids())));
                Ui.On(f, () => Ui.Call(f, "dgActive_ColumnHeaderMouseClick", Dg(f), pid));
                Say("DESC", Until(() => asc(Enumerable.Reverse(pids()).ToArray())));
                Key(f, Keys.OemQuestion);
                var p = Spawn("tdsort", "60");
                Until(() => Shown(f, p.Id));
                Say("PAUSED", Ui.On(f, () => Row(p.Id).Index > Dg(f).RowCount / 2));
                Key(f, Keys.OemQuestion);
                Say("RESUMED", Until(() => asc(Enumerable.Reverse(pids()).ToArray())));
                p.Kill();
            }
            Say(bSecond ? "HIDDEN-AFTER-RESTART" : "HIDDEN", Ui.On(f, () => !Dg(f).Columns[Col(f, "coCmdLine")].Visible));
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void J12_HiddenColumnStaysHiddenAndHeaderClickSorts()
        {
            var c = new Child().Run("ProcessListTests.HideColumnAndSort", 60000, "-s", "-t");
            Assert.Contains("HIDDEN True", c.Output);
            Assert.Contains("SET2 True", c.Output);
            Assert.Contains("SET1 True", c.Output);
            Assert.Contains("HDRWIDTH True", c.Output);
            Assert.Contains("NAME True", c.Output);
            Assert.Contains("ASC True", c.Output);
            Assert.Contains("DESC True", c.Output);
            Assert.Contains("PAUSED True", c.Output);
            Assert.Contains("RESUMED True", c.Output);
            c.Env["WR_SECOND"] = "1";
            c.Run("ProcessListTests.HideColumnAndSort", 60000, "-s", "-t");
            Assert.Contains("HIDDEN-AFTER-RESTART True", c.Output);
        }

        // J13: typed letters select the first matching row; Enter and double-click run the chosen double-click
        // action (here コピーする, from the settings file); Ctrl+A selects all; Enter with no row selected switches
        // Enter to 何もしない; Delete moves the row to the
        // ignore list, whose double-click runs its own action (コピーする).
        static void ListKeys(Form f)
        {
            var p = Spawn("tdfind", "60");
            Until(() => Shown(f, p.Id));
            Ui.On(f, () => Dg(f).ClearSelection());
            foreach (Keys k in new[] { Keys.T, Keys.D, Keys.F }) Key(f, k);
            Say("FIND", Ui.On(f, () => Dg(f).SelectedRows.Count == 1 && Dg(f).SelectedRows[0] == Row(p.Id)));
            ListKey(f, Keys.Return);
            Say("ENTER", Clip(f).Contains(": tdfind\r\n"));
            Ui.On(f, () => Clipboard.SetText("-"));
            Ui.On(f, () => {    // on the row's name (its row header), as the mouse does
                Dg(f).FirstDisplayedScrollingRowIndex = Row(p.Id).Index;
                var rc = Dg(f).GetCellDisplayRectangle(-1, Row(p.Id).Index, false);
                Cursor.Position = Dg(f).PointToScreen(new System.Drawing.Point(rc.X + rc.Width / 2, rc.Y + rc.Height / 2));
                Ui.Call(Dg(f), "OnDoubleClick", EventArgs.Empty);
            });
            Say("DOUBLE", Clip(f).Contains(": tdfind\r\n"));
            ListKey(f, Keys.A | Keys.Control);
            Say("ALL", Ui.On(f, () => Dg(f).SelectedRows.Count == Dg(f).RowCount));
            Ui.On(f, () => { Dg(f).ClearSelection(); Clipboard.SetText("-"); });
            f.BeginInvoke(new Action(() => ListKey(f, Keys.Return)));     // no row: switch Enter to 何もしない
            Until(() => Box(f) != null, 5000);
            Ui.On(f, () => Box(f).DialogResult = DialogResult.OK);
            Ui.On(f, () => Ui.Call(f, "DgActiveSelectSingleRow", Row(p.Id)));
            ListKey(f, Keys.Return);
            Say("ENTER-OFF", Clip(f) == "-");
            Ui.On(f, () => Ui.Call(f, "DgActiveSelectSingleRow", Row(p.Id)));
            ListKey(f, Keys.Delete);
            Until(() => !Shown(f, p.Id));
            Ui.On(f, () => {
                G<TabControl>(f, "tabWellaRex").SelectedTab = G<TabPage>(f, "tpIgnore");
                var lv = G<ListView>(f, "lvIgnore");
                var it = lv.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text.StartsWith("tdfind"));
                Say("IGNORED", it != null);
                it.Selected = true;
                Clipboard.SetText("-");
                Ui.Call(f, "lvIgnore_DoubleClick", lv, EventArgs.Empty);
            });
            Say("IGNORE-DOUBLE", Clip(f).Contains(Path.Combine(Home, "tdfind")));
            p.Kill();
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void J13_KeysAndDoubleClickRunTheChosenActions()
        {
            var c = new Child();
            Directory.CreateDirectory(Path.Combine(c.Home, ".config", "Tests"));
            File.WriteAllText(Path.Combine(c.Home, ".config", "Tests", "Tests.ini"), "[Genaral]\r\nDblClkActive=4,1\r\nDblClkIgnore=1\r\n");
            c.Run("ProcessListTests.ListKeys", 60000, "-s", "-t");
            foreach (string s in new[] { "FIND", "ENTER", "DOUBLE", "ALL", "ENTER-OFF", "IGNORED", "IGNORE-DOUBLE" })
                Assert.Contains(s + " True", c.Output);
        }

        // J14: コピーする puts the row's "heading: value" lines on the clipboard (the window list's copy also
        // names the style flags); フォルダを開く and プロパティを表示する need the Windows shell and say so.
        static void CopyFolderProperty(Form f)
        {
            var p = Spawn("tdcopy", "60");
            Until(() => Shown(f, p.Id));
            Click(f, Menu(f, p.Id, null, "コピーする"));
            Say("COPY", Clip(f).Replace("\r\n", "|"));
            foreach (string m in new[] { "フォルダを開く", "プロパティを表示する" }) {
                ClickAsync(f, Menu(f, p.Id, null, m));
                Until(() => Box(f) != null, 5000);
                Say("BOX", BoxText(f).Replace("\n", "|"));
                Ui.On(f, () => Box(f).Close());
            }
            var x = Spawn("tdclock", "", prog: "/usr/bin/xclock");
            Thread.Sleep(1000);
            Ui.On(f, () => Ui.Call(f, "OpenWinListItem", true));
            var wl = Ui.On(f, () => Application.OpenForms.OfType<ufWinList>().First());
            var lv = G<ListView>(wl, "lvWindow");
            Until(() => Ui.On(f, () => lv.Items.Count > 0), 5000);
            Ui.On(f, () => {
                lv.Items[0].Selected = true;
                ((ufWellaRex)f).CopyToClipboard(lv, G<ColumnHeader>(wl, "colStyle").Index, G<ColumnHeader>(wl, "colExStyle").Index, true);
                wl.Close();
            });
            Say("WINCOPY", Clip(f).Replace("\r\n", "|"));
            p.Kill(); x.Kill();
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void J14_CopyPutsNameValueLinesFolderAndPropertiesFailHonestly()
        {
            var c = new Child().Run("ProcessListTests.CopyFolderProperty", 60000, "-s", "-t");
            Assert.Matches(@"COPY 名前: tdcopy\|.*ファイル: /\S+/tdcopy\|.*PID: \d+\|", c.Output);
            Assert.Contains("フォルダを開くことができません。", c.Output);
            Assert.Contains("プロパティを表示することができません。", c.Output);
            Assert.Matches(@"WINCOPY .*: [0-9A-F,]+: WS_\w+", c.Output);
        }

        // J15: a running "procexp" is found, its signature is checked (WinTrust) and, unsigned as every file
        // here is, the Process Explorer item stays out of the menu.
        static void ProcessExplorer(Form f)
        {
            int pid = int.Parse(Environment.GetEnvironmentVariable("WR_PID"));
            Until(() => Shown(f, pid));
            Say("MENU", Menu(f, pid, null, "コピーする") != null);
            Say("PROCEXP", Menu(f, pid, null, "Process Explorer") != null);
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void J15_UnsignedProcessExplorerGetsNoMenuItem()
        {
            var c = new Child();
            Process.Start("cp", "/bin/sleep " + c.Home + "/procexp").WaitForExit();
            using (var p = Process.Start(new ProcessStartInfo(Path.Combine(c.Home, "procexp"), "60") { UseShellExecute = false })) {
                c.Env["WR_PID"] = p.Id.ToString();
                c.Run("ProcessListTests.ProcessExplorer", 60000, "-s", "-t");
                p.Kill();
            }
            Assert.Contains($"WinVerifyTrust({c.Home}/procexp) -> 0x800B0100", c.Log);
            Assert.Contains("MENU True", c.Output);
            Assert.Contains("PROCEXP False", c.Output);
        }

        // J17: 優先順を変更する ▸ 標準より下 lowers the process's priority (nice > 0); 一時停止する stops it and the
        // menu then offers 再開する, which continues it; 強制終了する asks, then ends it and its row goes.
        static string State(int pid) => File.ReadAllText($"/proc/{pid}/stat").Split(')')[1].Trim().Split(' ')[0];
        static void PriorityRunKill(Form f)
        {
            var p = Spawn("tdctl", "60");
            Until(() => Shown(f, p.Id));
            Click(f, Menu(f, p.Id, null, "優先順を変更する", "標準より下"));
            Say("NICE", File.ReadAllText($"/proc/{p.Id}/stat").Split(')')[1].Trim().Split(' ')[16]);
            Click(f, Menu(f, p.Id, null, "一時停止する"));
            Until(() => State(p.Id) == "T", 3000);
            Say("SUSPENDED", State(p.Id));
            Click(f, Menu(f, p.Id, null, "再開する"));
            Until(() => State(p.Id) != "T", 3000);
            Say("RESUMED", State(p.Id));
            ClickAsync(f, Menu(f, p.Id, null, "強制終了する"));
            Until(() => Box(f) != null, 5000);
            Ui.On(f, () => Box(f).DialogResult = DialogResult.OK);
            Say("EXITED", Ended(p.Id));
            Say("ROW-GONE", Until(() => !Shown(f, p.Id)));
            Ui.On(f, () => f.Close());
        }

        [Fact]
        public void J17_PrioritySuspendResumeKill()
        {
            var c = new Child().Run("ProcessListTests.PriorityRunKill", 60000, "-s", "-t");
            Assert.Matches(@"NICE [1-9]", c.Output);
            Assert.Contains("SUSPENDED T", c.Output);
            Assert.Matches(@"RESUMED [SR]", c.Output);
            Assert.Contains("EXITED True", c.Output);
            Assert.Contains("ROW-GONE True", c.Output);
        }
    }
}
