using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WellaRex;
using Xunit;

namespace Tests
{
    // Jobs on other programs' windows (xclock here) and on the desktop, through the main window's context menu.
    public class WindowTests
    {
        static int XPid => int.Parse(Environment.GetEnvironmentVariable("WR_XPID"));

        // xwininfo's lines of the xclock top-level, e.g. "Map State: IsViewable", "Absolute upper-left X:  700".
        static string Xwin(string sWhat)
        {
            var p = Process.Start(new ProcessStartInfo("xwininfo", "-name xclock") { UseShellExecute = false, RedirectStandardOutput = true });
            string s = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return string.Join(" ", s.Split('\n').Where(l => sWhat.Split('|').Any(w => l.Contains(w))).Select(l => l.Trim()));
        }

        // Selects the row of process pid (none: -1) in the process list shown process by process (個別), as clicks would.
        static void Select(Form f, int pid)
        {
            var dg = (DataGridView)Ui.Get(f, "dgActive");
            // Without a window manager a click does not give the focus back once another window took it.
            Ui.On(f, () => { WellaRex.WellaRex.Activate(f.Handle); ((CheckBox)Ui.Get(f, "cxShowEach")).Checked = true; });
            for (int k = 0; k < 20 && Ui.On(f, () => Form.ActiveForm) != f; k++) Thread.Sleep(100);
            for (int k = 0; k < 100 && !Ui.On(f, () => {
                int iPid = ((DataGridViewColumn)Ui.Get(f, "coPid")).Index;
                var row = dg.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Cells[iPid].Value is ufWellaRex.CPid p && p.Pids.Contains(pid));
                dg.ClearSelection();
                if (row == null) return pid < 0;
                row.Selected = true;
                dg.FirstDisplayedScrollingRowIndex = row.Index;
                return true;
            }); k++) Thread.Sleep(200);
        }

        // Right-click on the list (WM_CONTEXTMENU, as Mono sends it), then a click on the item at the end of the path.
        static void Menu(Form f, params string[] path) => Menu(f, (Control)Ui.Get(f, "dgActive"), (ContextMenuStrip)Ui.Get(f, "ctMenu"), path);

        static void Menu(Form f, Control src, ContextMenuStrip ct, params string[] path)
        {
            Ui.On(f, () => {
                var pt = src.PointToScreen(new System.Drawing.Point(50, src is DataGridView dg && dg.SelectedRows.Count > 0 ? dg.GetRowDisplayRectangle(dg.SelectedRows[0].Index, true).Top + 5 : 30));
                typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(src, new object[] { Message.Create(src.Handle, 0x7B/*WM_CONTEXTMENU*/, src.Handle, (IntPtr)(pt.Y << 16 | pt.X)) });
                ToolStripItemCollection items = ct.Items;
                ToolStripItem item = null;
                foreach (string s in path) {
                    item = items.Cast<ToolStripItem>().First(i => i.Text.StartsWith(s));
                    items = (item as ToolStripMenuItem)?.DropDownItems;
                }
                // What Mono does on a left click of an item (PerformClick alone does not raise the menu's ItemClicked)
                const BindingFlags bf = BindingFlags.Instance | BindingFlags.NonPublic;
                typeof(ToolStrip).GetMethod("OnItemClicked", bf).Invoke(item.Owner, new object[] { new ToolStripItemClickedEventArgs(item) });
                typeof(ToolStripItem).GetMethod("HandleClick", bf).Invoke(item, new object[] { 1, EventArgs.Empty });
            });
            Thread.Sleep(300);
        }

        static void OperateWindow(Form f)
        {
            Select(f, XPid);
            Menu(f, "ウインドウを操作する", "最小化する");
            Console.WriteLine("MIN " + Xwin("Map State"));
            Select(f, XPid);
            Menu(f, "ウインドウを操作する", "元のサイズに戻す");
            Console.WriteLine("RESTORE " + Xwin("Map State"));
            Select(f, XPid);
            Menu(f, "ウインドウを操作する", "移動する", "両方向", "右下");
            Console.WriteLine("MOVE " + Xwin("Absolute"));
            Select(f, XPid);
            Menu(f, "ウインドウを操作する", "サイズを変更する", "320x240");
            Console.WriteLine("SIZE " + Xwin("Width|Height"));
            Select(f, XPid);
            Menu(f, "ウインドウを操作する", "最小化する");
            Select(f, XPid);
            Ui.On(f, () => ((Button)Ui.Get(f, "btCheck")).PerformClick());
            Thread.Sleep(300);
            Console.WriteLine("CHECK " + Xwin("Map State"));
            Ui.On(f, () => f.Close());
        }

        // Rows of the open window lists (ufWinList) as "heading=value" pairs.
        static void PrintWinLists(Form f, string sTag)
        {
            Ui.On(f, () => {
                foreach (var w in Application.OpenForms.OfType<ufWinList>()) {
                    var lv = (ListView)Ui.Get(w, "lvWindow");
                    foreach (ListViewItem i in lv.Items)
                        Console.WriteLine(sTag + (w.oProcess == null ? " all " : " proc ") + string.Join("; ", lv.Columns.Cast<ColumnHeader>().Select(c => c.Text + "=" + i.SubItems[c.Index].Text)));
                }
            });
        }

        // -q opened the list of all windows; the process's own list comes from its row's menu. The list's own menu
        // minimizes the window and the list shows it at its next refresh.
        static void ListWindows(Form f)
        {
            Thread.Sleep(1000);
            Select(f, XPid);
            Menu(f, "ウインドウをリストする");
            Thread.Sleep(1000);
            PrintWinLists(f, "LIST");
            var wl = Ui.On(f, () => Application.OpenForms.OfType<ufWinList>().First(w => w.oProcess != null));
            var lv = (ListView)Ui.Get(wl, "lvWindow");
            Ui.On(f, () => lv.Items[0].Selected = true);
            Menu(wl, lv, (ContextMenuStrip)Ui.Get(wl, "ctMenuWin"), "最小化する");
            Thread.Sleep(3500);
            PrintWinLists(f, "AFTER");
            Ui.On(f, () => f.Close());
        }

        // The menu of the whole desktop: right-click on the list with no row selected.
        static void Desk(Form f, params string[] path)
        {
            Select(f, -1);
            Menu(f, path);
        }

        static void MinimizeAll(Form f)
        {
            Desk(f, "全て最小化する");
            Console.WriteLine("MINALL " + Xwin("Map State") + " " + Ui.On(f, () => f.WindowState));
            Desk(f, "全て最小化を戻す");
            Console.WriteLine("UNDO " + Xwin("Map State"));
            Ui.On(f, () => f.Close());
        }

        static void LockMonitorIdle(Form f)
        {
            Desk(f, "スクリーンをロックする");
            Desk(f, "モニタを省電力にする");
            Desk(f, "アイドルを抑止する");
            Thread.Sleep(6000);   // the monitor is put to power-save 5 s after the lock
            Ui.On(f, () => f.Close());
        }

        static void Volume(Form f)
        {
            Desk(f, "音量を設定する", "50 ");
            Desk(f, "音量を設定する", "消音");
            Ui.On(f, () => f.Close());
        }

        static void CopyScreen(Form f)
        {
            Desk(f, "スクリーンをコピーする", "コピー先", "PNG");
            Desk(f, "スクリーンをコピーする", "コピーする");
            Select(f, XPid);
            Menu(f, "画像をコピーする", "コピーする");
            Desk(f, "スクリーンをコピーする", "コピー先", "JPEG");
            Desk(f, "スクリーンをコピーする", "コピーする");
            Ui.On(f, () => f.Close());
        }

        static Child Run(string scenario, params string[] args)
        {
            var x = Process.Start("xclock", "-geometry 200x200+300+300");
            try {
                var c = new Child();
                c.Env["WR_XPID"] = x.Id.ToString();
                return c.Run(scenario, 30000, args);
            } finally { if (!x.HasExited) x.Kill(); x.WaitForExit(); }
        }

        [Fact]
        public void WindowMenuMinimizesRestoresMovesAndResizesAnotherProgramsWindow()
        {
            var c = Run("WindowTests.OperateWindow", "-s");
            Assert.Contains("MIN Map State: IsUnMapped", c.Output);
            Assert.Contains("RESTORE Map State: IsViewable", c.Output);
            Assert.Contains("MOVE Absolute upper-left X:  1078 Absolute upper-left Y:  822", c.Output);   // 200x200 + border 1 at the bottom right
            Assert.Contains("SIZE Width: 320 Height: 240", c.Output);
            Assert.Contains("CHECK Map State: IsViewable", c.Output);
        }

        [Fact]
        public void WindowListShowsAnotherProgramsWindowWithTitleClassAndPid()
        {
            var c = Run("WindowTests.ListWindows", "-s", "-q");
            string sRow = "タイトル=xclock; PID=" + c.Env["WR_XPID"] + "; 表示状態=";
            Assert.Contains("LIST all " + sRow + "表示", c.Output);
            Assert.Contains("LIST proc " + sRow + "表示", c.Output);
            Assert.Contains("クラス名=XClock", c.Output);
            Assert.Contains("AFTER proc " + sRow + "最小表示", c.Output);
        }
    
        [Fact]
        public void MinimizeAllHidesOtherWindowsAndUndoShowsThem()
        {
            var c = Run("WindowTests.MinimizeAll", "-s");
            Assert.Contains("MINALL Map State: IsUnMapped Normal", c.Output);
            Assert.Contains("UNDO Map State: IsViewable", c.Output);
        }

        [Fact]
        public void LockMonitorPowerSaveAndIdleSuppressionReachTheSystem()
        {
            string sLog = Run("WindowTests.LockMonitorIdle", "-s").Log;
            Assert.Contains("user32 LockWorkStation()", sLog);
            // モニタを省電力にする: lock, then on the session's lock notice SC_MONITORPOWER
            Assert.Matches(@"WTSRegisterSessionNotification[^\n]*\n[^\n]*LockWorkStation[\s\S]*WTSUnRegisterSessionNotification[\s\S]*SC_MONITORPOWER", sLog);
            Assert.Contains("SetThreadExecutionState(0x80000003)", sLog);   // CONTINUOUS | DISPLAY_REQUIRED | SYSTEM_REQUIRED
        }

        [Fact]
        public void VolumeMenuSetsLevelAndMutes()
        {
            string sLog = Run("WindowTests.Volume", "-s").Log;
            Assert.Contains("SetMasterVolumeLevelScalar(0.500)", sLog);
            Assert.Contains("SetMute(1)", sLog);
        }

        // S000.png: the whole screen with xclock's white face at 300,300 on the black root; S001.png: xclock's window alone.
        [Fact]
        public void ScreenAndWindowCopiesArePngFilesOfTheScreensPixels()
        {
            var c = Run("WindowTests.CopyScreen", "-s");
            string sDesk = System.IO.Path.Combine(c.Home, "Desktop");
            using (var b = new System.Drawing.Bitmap(System.IO.Path.Combine(sDesk, "S000.png"))) {
                Assert.Equal(new System.Drawing.Size(1280, 1024), b.Size);
                Assert.Equal(-1, b.GetPixel(310, 310).ToArgb());
                Assert.Equal(System.Drawing.Color.Black.ToArgb(), b.GetPixel(100, 1000).ToArgb());
            }
            using (var b = new System.Drawing.Bitmap(System.IO.Path.Combine(sDesk, "S001.png"))) {
                Assert.Equal(new System.Drawing.Size(202, 202), b.Size);
                Assert.Equal(-1, b.GetPixel(10, 10).ToArgb());
            }
            // S002.jpg: a JPEG file when JPEG is the output chosen.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, System.IO.File.ReadAllBytes(System.IO.Path.Combine(sDesk, "S002.jpg")).Take(2));
        }
    }
}
