/*
 * Handles the main form's events and helpers: copying selected grid rows to the clipboard as text,
 * toggling indicators and ini saving, the schedule (reservation) state, hiding to and restoring
 * from the tray icon, telling whether other windows cover the form, and building the move and
 * capture submenus. Most handlers end by calling RestartTmHomeIf. Several checkbox handlers return
 * early while bIgnoreInterrrupt is set, so changes the code makes itself, as in the load handler,
 * do not trigger their side effects. Each schedule change in this file goes through Schedule,
 * which compares against bSchedule and updates the button, timer checkbox, title and tray text
 * together. Minimize(bool) is driven by WndProc and the tray icon's mouse handler: hiding stores
 * the maximized state and battery window visibility, and restoring reads them back.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Library;
using Microsoft.Win32;
using Win32Api;
using static WellaRex.WellaRex;

namespace WellaRex
{
    partial class ufWellaRex : Form
    {
        /// <summary>
        /// Builds a text dump of the selected rows, one block per row with a dashed line between
        /// blocks: the row header's name, then each visible cell in on-screen column order, one per
        /// line. When bName is set, the grid's top-left header text prefixes the row name and each
        /// column's Tag string prefixes its cell. Cells in columns nColStyle and nColExStyle also
        /// get their decoded window style flags; a value no column index has, such as -1, turns
        /// that decoding off.
        /// </summary>
        internal void CopyToClipboard(DataGridView dgv, int nColStyle, int nColExStyle, bool bName)
        {
            // A null result ends the copy without touching the clipboard.
            DataGridViewRow[] oRows = DgvSortedSelectedRows(dgv);
            if (oRows == null)
                return;
            var oSb = new StringBuilder();
            for (int iR = 0; iR < oRows.Length; iR++)
            {
                DataGridViewRow oRow = oRows[iR];
                if (iR != 0)
                    oSb.Append("----------\r\n");

                if (bName)
                    oSb.Append((string)dgv.TopLeftHeaderCell.Value + ": ");
                // Header cell values must be CName instances; the cast throws otherwise.
                oSb.Append(((CName)oRow.HeaderCell.Value).Name).Append(C.sCrLf);

                // i walks display positions, and the inner loop finds the column whose
                // DisplayIndex equals i, so text follows the order the user sees after reordering.
                // E.g. if column 2 was dragged to the front it has DisplayIndex 0 and is written
                // first.
                for (int i = 0; i < oRow.Cells.Count; i++)
                {
                    int iCol = -1;
                    for (int ic = 0; ic < dgv.ColumnCount; ic++)
                        if (dgv.Columns[ic].DisplayIndex == i)
                        {
                            iCol = ic;
                            break;
                        }
                    // A display position with no matching column, or one beyond this row's cells,
                    // is skipped.
                    if (iCol == -1 || iCol >= oRow.Cells.Count) continue;
                    DataGridViewCell oCell = oRow.Cells[iCol];
                    if (!oCell.Visible) continue;
                    if (bName)
                        oSb.Append(((string)dgv.Columns[iCol].Tag) + ": ");
                    // FormattedValue is cast to string, so every copied column must format to
                    // text.
                    string s = (string)oCell.FormattedValue;
                    oSb.Append(s);
                    // For the style columns the raw Value must be a boxed uint; W32 turns it into
                    // flag names joined with ", ", appended after the formatted value.
                    if (iCol == nColStyle)
                    {
                        uint st = (uint)oCell.Value;
                        oSb.Append(": ").Append(W32.WinStyleString(st, true, ", "));
                    }
                    else if (iCol == nColExStyle)
                    {
                        uint stEx = (uint)oCell.Value;
                        oSb.Append(": ").Append(W32.WinExStyleString(stEx, true, ", "));
                    }
                    oSb.Append(C.sCrLf);
                }
            }
            // Clipboard access can throw when another process holds it open; any exception is
            // ignored, so a failed copy is silent.
            try
            {
                Clipboard.SetText(oSb.ToString());
            }
            catch { }
        }

        private void btHelp_Click(object sender, EventArgs e)
        {
            WellaRex.ShowHelp(tabWellaRex.SelectedTab.Name);
            RestartTmHomeIf();
        }

        private void cxForce_CheckedChanged(object sender, EventArgs e)
        {
            EnableControl();
            RestartTmHomeIf();
        }

        private void cxAllProcess_CheckedChanged(object sender, EventArgs e)
        {
            // bIgnoreInterrrupt is raised while the code sets controls itself; the handler then
            // does nothing.
            if (bIgnoreInterrrupt)
                return;
            SetValidIgnore();
            // Switching all-process on while the ignore state is InvalidAllProc marks the ignore
            // list as changed.
            if (cxAllProcess.Checked && eIgnore == EIgnore.InvalidAllProc)
                bIgnoreChanged = true;
            // AvertBusy gets 2.0 when all processes are included and 1 otherwise.
            AvertBusy(cxAllProcess.Checked ? 2.0 : 1);
            bUpdateListIf();
            RestartTmHomeIf();
        }

        /// <summary>
        /// Toggles the indicator tied to sIndicator[1] (bIndicator) and the busy indicator tied to
        /// sIndicator[0] (bIndicatorBusy). An indicator with an empty string is not offered, and
        /// when both are empty only a message is shown.
        /// </summary>
        private void laIndicator_DoubleClick(object sender, EventArgs e)
        {
            RestartTmHomeIf();
            AvertBusy();
            bool b = 0 < sIndicator[1].Length;
            bool bBy = 0 < sIndicator[0].Length;
            if (!b && !bBy)
            {
                _ = MsgBoxA.MBox("動作インジケータ、ビジー・インジケータ共、インジケータ\r\n文字列が設定されていないため、機能を有効にできません。");
                return;
            }

            if (b)
            {
                string sM = "動作インジケータを" + (bIndicator ? "無効" : "有効") + "にしますか。";
                MsgBoxA.MBBtns oBtns = MsgBoxA.MBBtns.YesNo;
                // When the busy question will follow, Cancel is added: Yes toggles, No moves on to
                // the busy prompt, anything else returns before it.
                if (bBy)
                    oBtns = MsgBoxA.MBBtns.YesNoCancel;

                DialogResult oDiaRes = MsgBoxA.MBox(sM, oBtns);
                if (oDiaRes == DialogResult.Yes)
                {
                    bIndicator = !bIndicator;
                    if (!bIndicator)
                    {
                        // Turning an indicator off clears whatever oIndicator still shows.
                        oIndicator.Clear();
                    }
                }
                else if (oDiaRes != DialogResult.No)
                    return;
            }

            if (bBy)
            {
                if (MsgBoxA.MBox("ビジー・インジケータを" + (bIndicatorBusy ? "無効" : "有効") + "にしますか。", MsgBoxA.MBBtns.YesNo) == DialogResult.Yes)
                {
                    bIndicatorBusy = !bIndicatorBusy;
                    if (!bIndicatorBusy)
                    {
                        oIndicator.Clear();
                    }
                }
            }
        }

        private void cxIgnoreSave_CheckedChanged(object sender, EventArgs e)
        {
            if (bIgnoreInterrrupt)
                return;
            CheckIniWritable();
            RestartTmHomeIf();
        }

        /// <summary>
        /// Acts only when cxIgnoreSave is unchecked. If the ini file is missing or read-only, it
        /// shows a message and checks the box again; that re-enters cxIgnoreSave_CheckedChanged,
        /// which returns at the first test here. An existing writable file empties the message and
        /// nothing happens.
        /// </summary>
        private void CheckIniWritable()
        {
            if (cxIgnoreSave.Checked)
                return;
            string sMsg = "iniファイルに記入することはできません。";
            if (File.Exists(sIniFile))
            {
                sMsg = "iniファイルは読み取り専用です。\r\n更新できません。";
                if ((File.GetAttributes(sIniFile) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
                    sMsg = "";
            }
            if (sMsg.Length > 0)
            {
                _ = MsgBoxA.MBox(sMsg);
                cxIgnoreSave.Checked = true;
            }
        }

        /// <summary>
        /// Schedule refuses to enable a time that has passed, so one click may leave bSchedule
        /// false.
        /// </summary>
        private void btSchedule_Click(object sender, EventArgs e)
        {
            Schedule(!bSchedule);
            RestartTmHomeIf();
        }

        /// <summary>
        /// Switches the reservation on or off; asking for the current state does nothing. Disabling
        /// stops ufSchedule's timeout timer and closes it with Cancel if it is showing. Enabling is
        /// refused with a message when dpSchedule is not in the future. On success it updates the
        /// button label, forces cxTimer checked and locked while scheduled, locks the schedule
        /// settings when bScheduleControl is set, and refreshes this form's title, oBattery's title
        /// and the tray text.
        /// </summary>
        private void Schedule(bool bEnable)
        {
            if (bEnable == bSchedule)
                return;

            if (!bEnable && oSchedule.Visible)
            {
                oSchedule.tmTimeout.Stop();
                oSchedule.DialogResult = DialogResult.Cancel;
                oSchedule.Close();
            }

            if (bEnable && dpSchedule.Value <= DateTime.Now)
            {
                _ = MsgBoxA.MBox(grSchedule.Text + "は既に過ぎています。\r\n" +
                    "必要により、" + grSchedule.Text + "を修正後再度指定ください。");
                return;
            }

            btSchedule.Text = bEnable ? csMenuSchedule : "予約";
            bSchedule = bEnable;
            cxTimer.Checked = bEnable;
            cxTimer.Enabled = !bEnable;
            if (bScheduleControl)
            {
                grSchedule.Enabled = !bEnable;
                cxSchedCond.Enabled = !bEnable;
                grDialog.Enabled = !bEnable;
                laIni.Enabled = !bEnable;
            }

            Text = sTitle();
            if (oBattery != null)
                oBattery.Text = Text;
            WriteNotifyIconText();
            // oSchedule is created once and reused. The saved location oScheduleLoc is applied
            // only when bScheduleLoc is false and the spot still touches the work area, and it is
            // pulled back inside first when bAlignLocation is set.
            if (oSchedule == null)
            {
                oSchedule = new ufSchedule(sMyName);
                if (!bScheduleLoc && !bOutOfScreen(oSchedule.Size, oScheduleLoc))
                {
                    oSchedule.StartPosition = FormStartPosition.Manual;
                    if (bAlignLocation)
                        AlignLocation(oSchedule.Size, ref oScheduleLoc);
                    oSchedule.Location = oScheduleLoc;
                }
            }
            if (bEnable)
                oSchedule.TopMost = true;
        }

        /// <summary>
        /// Moves a location back into oWkArea when the window sticks out past a side by more than
        /// fMargin of its size. With width 400 and the default 0.5, a left edge 250 px left of the
        /// work area moves to oWkArea.Left, while 150 px stays put. Each axis is fixed on its own,
        /// testing left before right and bottom before top, so only one side per axis changes.
        /// </summary>
        private void AlignLocation(Size oSize, ref Point oLocation, float fMargin = 0.5f)
        {
            int width = (int)(oSize.Width * fMargin);
            int height = (int)(oSize.Height * fMargin);
            if (oWkArea.Left - oLocation.X > width)
                oLocation.X = oWkArea.Left;
            else if ((oLocation.X + oSize.Width) - oWkArea.Right > width)
                oLocation.X = oWkArea.Right - oSize.Width;
            if ((oLocation.Y + oSize.Height) - oWkArea.Bottom > height)
                oLocation.Y = oWkArea.Bottom - oSize.Height;
            else if (oWkArea.Top - oLocation.Y > height)
                oLocation.Y = oWkArea.Top;
        }

        /// <summary>
        /// True only when the rectangle lies wholly beyond one side of oWkArea; a partly visible
        /// window counts as on screen. The tests are strict, so X + Width equal to Left still
        /// counts as inside.
        /// </summary>
        internal bool bOutOfScreen(Size oSize, Point oLocation)
        {
            return (oLocation.X + oSize.Width < oWkArea.Left || oLocation.X > oWkArea.Right ||
                oLocation.Y + oSize.Height < oWkArea.Top || oLocation.Y > oWkArea.Bottom);
        }

        /// <summary>
        /// While scheduled, moving the date to now or earlier cancels the reservation, then offers
        /// to set the picker to the current time; that change re-enters here and returns because
        /// bSchedule is now false.
        /// </summary>
        private void dpSchedule_ValueChanged(object sender, EventArgs e)
        {
            if (!bSchedule)
                return;
            if (dpSchedule.Value <= DateTime.Now)
            {
                Schedule(false);
                if (MsgBoxA.MBox("日時は既に過ぎているため予約を取り消しました。\r\n" +
                    "必要により、修正後再度［" + btSchedule.Text + "］で設定してください。\r\n\n" +
                    "とりあえず、日時を現在時刻に設定しますか。", MsgBoxA.MBBtns.YesNo) == DialogResult.Yes)
                    dpSchedule.Value = DateTime.Now;
            }
        }

        /// <summary>
        /// Adds nudAfter hours to now. A result past dpSchedule.MaxDate is refused with a message,
        /// since DateTimePicker throws when Value is set outside its range.
        /// </summary>
        private void btHour_Click(object sender, EventArgs e)
        {
            RestartTmHomeIf();
            DateTime dd = DateTime.Now.AddHours((double)nudAfter.Value);
            if (dd > dpSchedule.MaxDate)
            {
                _ = MsgBoxA.MBox("指定された時間は大きすぎます。");
                return;
            }
            dpSchedule.Value = dd;
        }

        private void btMinute_Click(object sender, EventArgs e)
        {
            dpSchedule.Value = DateTime.Now.AddMinutes((double)nudAfter.Value);
            RestartTmHomeIf();
        }

        private void btSecond_Click(object sender, EventArgs e)
        {
            dpSchedule.Value = DateTime.Now.AddSeconds((double)nudAfter.Value);
            RestartTmHomeIf();
        }

        /// <summary>
        /// Double-clicking the schedule area re-enables the settings that Schedule locks when
        /// bScheduleControl is set; it does nothing if they are already enabled.
        /// </summary>
        private void Scedule_DoubleClick(object sender, EventArgs e)
        {
            if (grSchedule.Enabled)
                return;
            cxSchedCond.Enabled = grSchedule.Enabled = grDialog.Enabled = laIni.Enabled = true;
        }

        private void btCheck_Click(object sender, EventArgs e)
        {
            CheckItem();
            RestartTmHomeIf();
        }

        /// <summary>
        /// hWndSelected gives the selected row's window, and zero means there is nothing to check.
        /// bCheckWindow's boolean result is discarded; only a non-empty error text is shown,
        /// prefixed by sMsgHead for that row.
        /// </summary>
        private void CheckItem()
        {
            IntPtr hWnd = hWndSelected(btCheck.Text, out DataGridViewRow oRow);
            if (hWnd == IntPtr.Zero)
                return;
            string sErr = "";
            _ = bCheckWindow(hWnd, out sErr);
            if (sErr != "")
                _ = MsgBoxA.MBox(sMsgHead(oRow, hWnd) + sErr);
        }

        private void cxNoDialog_CheckedChanged(object sender, EventArgs e)
        {
            nudTimeOut.Enabled = !cxNoDialog.Checked;
            RestartTmHomeIf();
        }

        /// <summary>
        /// Order matters here: the mode radio button is checked with bIgnoreInterrrupt raised so
        /// its handler stays quiet, ini values are read, then command-line overrides (sArgCommand,
        /// iArgWaitTime &gt;= 0) are applied after them so they win. The list is filled once before
        /// tmUpdateView starts, and the display-settings handler is subscribed near the end.
        /// </summary>
        private void ufWellaRex_Load(object sender, EventArgs e)
        {
            SetForDpiScalingIf();
            pinfDgDblBuf.SetValue(dgActive, true, null);
            SetPnDoubleBuffered(pnCpu);
            SetPnDoubleBuffered(pnRight);

            if (WellaRex.nMode >= 0)
                iMode = WellaRex.nMode;

            SetIconAndTitle();
            ShowIcon = true;

            // The tray icon replaces the taskbar button when it is always shown, or when it is
            // shown at minimize and the form starts minimized.
            if (iSysTrayIcon == ESysTrayIcon.Always ||
                (WindowState == FormWindowState.Minimized && iSysTrayIcon == ESysTrayIcon.AtMinimized))
            {
                niWellaRex.Visible = true;
                ShowInTaskbar = false;
            }

            bIgnoreInterrrupt = true;
            oRbModes[iMode].Checked = true;
            bIgnoreInterrrupt = false;

            ReadIniReproduce(false, true);
            if (sArgCommand != null) tbCommand.Text = sArgCommand;
            EnableControl();
            SetWaitTime(iArgWaitTime >= 0 ? iArgWaitTime : iWaitTime[iMode]);

            // nudUpdateView is in seconds and nUpdateInterval in milliseconds; e.g. 1.5 becomes
            // 1500.
            nUpdateInterval = (int)(nudUpdateView.Value * 1000);
            if (bExtendActive && bShowChart)
                ShowHideChart(true, false);
            SetTooltipBtWatchProc();
            bUpdateList(true);
            if (iScrollHoriz > 0)
                dgActive.HorizontalScrollingOffset = iScrollHoriz;
            InitProcessExplorerHackerStg(false);
            InitProcessExplorerHackerStg(true);
            tmUpdateView.Start();
            SystemEvents.DisplaySettingsChanged += SystemEventsDisplaySettingsChanged;
            RestartTmHomeIf();
        }

        /// <summary>
        /// Runs once the window has been shown. It tags the handle with SetUSERDATA, brings the
        /// form forward if it is neither minimized nor active, and prepares the About data,
        /// appending the OS update revision to the build only when it is known (OsUbr &gt;= 0).
        /// </summary>
        private void ufWellaRex_Shown(object sender, EventArgs e)
        {
            SetUSERDATA(Handle, EUserData.dtm);
            if (WindowState != FormWindowState.Minimized && ActiveForm != this)
                WellaRex.Activate(Handle);

            Library.AboutC.DevEnv = CMy.DevEnv;
            Library.AboutC.SetToolTip = new Library.AboutC.DlgSetToolTip(TipA.SetTooltip);
            Library.AboutC.LatestInfoUrl = "https://wellarex-author.example/" + CMy.MyName.ToLower() + "/#New";
            Library.Util.OsBuildUbr(out CMy.OsBuild, out CMy.OsUbr);
            Library.AboutC.Prepare(null, 60, CMy.OsBuild + (CMy.OsUbr >= 0 ? $".{CMy.OsUbr}" : null));
            Library.AboutC.OnHelp = delegate ()
            {
                WellaRex.ShowHelp("About");
            };
        }

        /// <summary>
        /// The title is the current mode's radio button text, with a reservation prefix while
        /// scheduled and an administrator suffix when elevated. With iMode negative the text starts
        /// as null, which concatenation treats as empty, so only the prefix and suffix remain.
        /// </summary>
        string sTitle()
        {
            string sTit = iMode < 0 ? null : oRbModes[iMode].Text;
            if (bSchedule)
                sTit = "予約：" + sTit;
            if (CMy.Administrator)
                sTit += " 管理者";   // Administrator
            return sTit;
        }

        /// <summary>
        /// Opening the schedule tab while nothing is scheduled moves a past date up to now, so the
        /// picker does not start in the past; the information tab puts focus on the help button.
        /// </summary>
        private void tabWellaRex_SelectedIndexChanged(object sender, EventArgs e)
        {
            var oTab = tabWellaRex.SelectedTab;
            if (oTab.Equals(tpSchedule))
            {
                if (!bSchedule)
                {
                    DateTime dt = DateTime.Now;
                    if (dpSchedule.Value < dt)
                        dpSchedule.Value = dt;
                }
            }
            else if (oTab.Equals(tpInformation))
                btHelp.Focus();
            RestartTmHomeIf();
        }

        /// <summary>
        /// cxNotBattery has three states: Checked sets bNotBattery, Unchecked sets bBattResume, and
        /// Indeterminate clears both. tmHome is stopped here, not restarted. With battery handling
        /// on, oBattery is made topmost; with it off, a shown battery window is hidden and bBattery
        /// cleared.
        /// </summary>
        private void cxNotBattery_CheckedChanged(object sender, EventArgs e)
        {
            tmHome.Stop();
            bNotBattery = cxNotBattery.CheckState == CheckState.Checked;
            bBattResume = cxNotBattery.CheckState == CheckState.Unchecked;
            nudBattery.Enabled = !bNotBattery;
            if (!bNotBattery)
            {
                oBattery.TopMost = true;
            }
            else if (bBattery)
            {
                oBattery.Hide();
                bBattery = false;
            }
        }

        /// <summary>
        /// On a session change the form unregisters from session notifications, so it reacts only
        /// once until it registers again. On a lock it keeps pumping messages for about five
        /// seconds in 200 ms steps, then sends itself a monitor-power system command with
        /// eMonPower.
        /// </summary>
        protected override void WndProc(ref Message wMessage)
        {
            if (wMessage.Msg == (int)WM.WTSSESSION_CHANGE)
            {
                W32.WTSUnRegisterSessionNotification(Handle);
                if ((int)wMessage.WParam == (int)WMWTS.WTS_SESSION_LOCK)
                {
                    DateTime dt = DateTime.Now.AddSeconds(5);
                    while (dt > DateTime.Now)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(200);
                    }
                    W32.SendNotifyMessage(Handle, (uint)WM.SYSCOMMAND, (uint)SC.MONITORPOWER, (int)eMonPower);
                }
            }
            else if (wMessage.Msg == (int)WM.SYSCOMMAND)
            {
                // When a tray icon is in use, minimizing is handled by Minimize(), which hides the
                // window, and the default handler is skipped. With ESysTrayIcon.NotUse the normal
                // minimize runs.
                if ((int)wMessage.WParam == (int)SC.MINIMIZE && iSysTrayIcon != ESysTrayIcon.NotUse)
                {
                    Minimize();
                    return;
                }
            }
            // Every message not returned above, session changes included, also gets the default
            // handling.
            base.WndProc(ref wMessage);
        }

        private void Minimize()
        {
            Minimize(false);
        }

        /// <summary>
        /// true restores and false hides. In AtMinimized tray mode the taskbar button and tray icon
        /// swap visibility. Hiding stores whether the window was maximized in bMaximized and
        /// whether the battery window was showing in bBattery2, and hides it too. Restoring uses
        /// both to bring back the same window state and to reshow the battery window owned by this
        /// form.
        /// </summary>
        private void Minimize(bool bToNormal)
        {
            if (iSysTrayIcon == ESysTrayIcon.AtMinimized)
            {
                ShowInTaskbar = bToNormal;
                niWellaRex.Visible = !bToNormal;
            }

            if (bToNormal)
            {
                WindowState = bMaximized ? FormWindowState.Maximized : FormWindowState.Normal;
                if (!Visible)
                    Show();
                SetCxTimerLocation();
                Activate();
                if (bBattery2 && bBattery)
                    oBattery.Show(this);
            }
            else
            {
                bMaximized = WindowState == FormWindowState.Maximized;
                Hide();
                WindowState = FormWindowState.Minimized;
                bBattery2 = false;
                if (bBattery)
                {
                    bBattery2 = oBattery.Visible;
                    if (bBattery2)
                        oBattery.Hide();
                }
            }
        }

        /// <summary>
        /// A click other than the right button toggles the form from the tray. A hidden or
        /// minimized form is restored. A normal visible form covered by another visible,
        /// non-minimized window is brought to the front. Otherwise it is hidden. Right clicks are
        /// ignored here.
        /// </summary>
        private void niWellaRex_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                return;

            // bC means the form is showing, normal or maximized; a maximized form skips the
            // overlap test and is hidden directly.
            bool bC = WindowState != FormWindowState.Minimized && Visible;

            if (WindowState != FormWindowState.Maximized && bC)
            {
                IntPtr hC = Handle;
                W32.SetLastError(0);
                // GW_HWNDPREV steps upward through the z-order, so only windows above this one are
                // tested. The loop bound only caps the walk; a zero handle or a failed
                // GetWindowRect ends it without activating.
                for (int i = 0; i < 99999; i++)
                {
                    hC = W32.GetWindow(hC, (uint)W32.GW.HWNDPREV);
                    if (hC == IntPtr.Zero) break;
                    if (W32.IsWindowVisible(hC) && !W32.IsIconic(hC))
                    {
                        W32.RECT oRect = new W32.RECT();
                        if (!W32.GetWindowRect(hC, ref oRect))
                            break;
                        if (bOverlapped(Bounds, oRect))
                        {
                            Activate();
                            return;
                        }
                    }
                }
            }
            Minimize(!bC);
        }

        /// <summary>
        /// Copies the Rectangle's edges into a RECT and uses the RECT overload.
        /// </summary>
        internal static bool bOverlapped(System.Drawing.Rectangle oRectangle1, W32.RECT oRect2)
        {
            return bOverlapped(new W32.RECT()
            {
                Left = oRectangle1.Left,
                Right = oRectangle1.Right,
                Top = oRectangle1.Top,
                Bottom = oRectangle1.Bottom
            }, oRect2);
        }

        /// <summary>
        /// Edges count as inclusive, so rectangles that only touch overlap; e.g. Right 100 against
        /// Left 100 returns true. An oRect2 with both zero width and zero height never overlaps.
        /// When both Lefts are equal, the else branch compares oRect1.Left with oRect2.Right.
        /// </summary>
        internal static bool bOverlapped(W32.RECT oRect1, W32.RECT oRect2)
        {
            if (oRect2.Left == oRect2.Right && oRect2.Top == oRect2.Bottom)
                return false;
            if (oRect1.Left < oRect2.Left)
            {
                if (oRect2.Left > oRect1.Right)
                    return false;
            }
            else if (oRect1.Left > oRect2.Right)
                return false;
            if (oRect1.Top < oRect2.Top)
            {
                if (oRect2.Top > oRect1.Bottom)
                    return false;
            }
            else if (oRect1.Top > oRect2.Bottom)
                return false;
            return true;
        }

        /// <summary>
        /// Remove is enabled only while an ignore-list item is selected; the property is written
        /// only when it changes.
        /// </summary>
        private void lvIgnore_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool b = 0 < lvIgnore.SelectedIndices.Count;
            if (b != btRemove.Enabled)
                btRemove.Enabled = b;
        }

        /// <summary>
        /// Finds a top-level window of a process: its MainWindowHandle if non-zero, otherwise the
        /// first visible, unowned window from EnumWindows whose thread belongs to that id. It
        /// returns zero with oProc null when the id does not resolve, and zero when no window is
        /// found. iStyle is filled only on success.
        /// </summary>
        private IntPtr hProcMainWnd(int nProcId, out Process oProc, out int iStyle)
        {
            IntPtr hW = IntPtr.Zero;
            oProc = null;
            iStyle = 0;
            try
            {
                oProc = Process.GetProcessById(nProcId);
            }
            catch { }
            if (oProc == null)
                return hW;
            try { hW = oProc.MainWindowHandle; } catch { return IntPtr.Zero; }
            // The callback returns true to keep enumerating and false to stop at the first match,
            // which it stores in hW.
            if (hW == IntPtr.Zero) W32.EnumWindows((h, l) => { W32.GetWindowThreadProcessId(h, out uint p); if (p != nProcId || !W32.IsWindowVisible(h) || W32.GetWindow(h, 4/*GW_OWNER*/) != IntPtr.Zero) return true; hW = h; return false; }, 0);
            if (hW == IntPtr.Zero)
                return IntPtr.Zero;
            iStyle = W32.GetWindowStyle(hW);
            return hW;
        }

        /// <summary>
        /// Raised only while ctMenu_Opened calls Show itself, so the nested Opened it causes is not
        /// handled again.
        /// </summary>
        bool bMenuReShow;
        /// <summary>
        /// When bCntxMenuDefectRecover is set, ctActive is shown again at the mouse, flipped left
        /// or up if it would cross oScreen's right or bottom edge. E.g. a 200 px wide menu at x
        /// 1800 with oScreen.Right 1920 opens at x 1600.
        /// </summary>
        private void ctMenu_Opened(object sender, EventArgs e)
        {
            if (bCntxMenuDefectRecover && !bMenuReShow)
            {
                int x = Control.MousePosition.X;
                int y = Control.MousePosition.Y;
                int xx = x;
                int yy = y;
                if (x + ctActive.Width > oScreen.Right)
                    xx = x - ctActive.Width;
                if (y + ctActive.Height > oScreen.Bottom)
                    yy = y - ctActive.Height;
                bMenuReShow = true;     // Mono raises Opening/Opened again for a menu already shown
                ctActive.Show(new Point(xx, yy));
                bMenuReShow = false;
                if (!ctActive.Visible)
                    ctActive.Visible = true;
            }
        }

        /// <summary>
        /// Fills a move submenu with a manual item (checked when the double-click action is the
        /// move menu), left/centre/right, top/centre/bottom, a both-directions submenu and a jump
        /// item checked when nAnimeMove is 0. The parent and the both-directions submenu share
        /// MoveMenuItemClicked.
        /// </summary>
        internal void SetMoveMenu(ToolStripMenuItem oMenu)
        {
            oMenu.DropDownItemClicked += new ToolStripItemClickedEventHandler(MoveMenuItemClicked);
            ToolStripMenuItem oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add("手動(&M)");
            oMi.Checked = lsDblClickActive[iDblClickActive] == csMenuMove;
            oMenu.DropDownItems.Add(new ToolStripSeparator());
            string[] sa = { "左(&L)", "中(&C)", "右(&R)" };
            foreach (string sLC in sa)
            {
                oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(sLC);
                // Only the horizontal centre item gets a Tag.
                if (sLC == "中(&C)")
                    oMi.Tag = "左右:中";
            }
            oMenu.DropDownItems.Add(new ToolStripSeparator());
            string[] sb = { "上(&U)", "中(&I)", "下(&D)" };
            foreach (string sTB in sb)
                oMenu.DropDownItems.Add(sTB);
            oMenu.DropDownItems.Add(new ToolStripSeparator());
            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add("両方向(&B)");
            oMi.DropDownItemClicked += new ToolStripItemClickedEventHandler(MoveMenuItemClicked);
            // The both-directions submenu is a 3 by 3 grid built top row first, left to right,
            // with a separator between rows. Each label is column character plus row character,
            // the centre cell gets its own name, and a mnemonic comes from "789456123" by running
            // index: top-left gets 7, centre 5, bottom-right 3.
            int iNum = 0;
            const string sCharsTB = "上中下";
            for (int j = 0; j < sCharsTB.Length; j++)
            {
                char c1 = sCharsTB[j];
                if (oMi.DropDownItems.Count != 0)
                    oMi.DropDownItems.Add(new ToolStripSeparator());
                const string sCharsLC = "左中右";
                for (int k = 0; k < sCharsLC.Length; k++)
                {
                    char c2 = sCharsLC[k];
                    string s = c2.ToString() + c1;
                    if (s == "中中") s = "中央";
                    s += sSCut("789456123".Substring(iNum++, 1));
                    oMi.DropDownItems.Add(s);
                }
            }
            oMenu.DropDownItems.Add(new ToolStripSeparator());
            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add("ジャンプ(&J)");
            oMi.Checked = nAnimeMove == 0;
        }

        /// <summary>
        /// Turns the first character of sSC into a mnemonic, e.g. "7" becomes "(&amp;7)"; sSC must
        /// not be empty.
        /// </summary>
        private string sSCut(string sSC)
        {
            return "(&" + sSC.Substring(0, 1) + ")";
        }

        /// <summary>
        /// Builds the capture submenu from oCapture's current settings. Items that do not apply are
        /// disabled: the range, active and panel items for a whole-screen target (bScreen), the
        /// start item for an active-window target. The parent, delay and output submenus all send
        /// clicks to CaptureMenuClicked.
        /// </summary>
        internal void SetCaptureMenu(ToolStripMenuItem oMenu)
        {
            bool bScreen = oCapture.eCopyTrgt == ECopyTarget.Screen;
            oMenu.DropDownItemClicked += new ToolStripItemClickedEventHandler(CaptureMenuClicked);
            ToolStripMenuItem oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCaptureStart);
            if (oCapture.eCopyTrgt == ECopyTarget.ActiveWindow)
                oMi.Enabled = false;
            if (bScreen)
                oMi.ToolTipText = "Shiftを押しながら選択すると、コピー時に\n" +
                                  $"{CMy.MyName}を非表示にします。この場合\nツールチップが消えてから選択します。";
            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(sTimerSec() + csCaptureTimer);
            oMi.ToolTipText = "Ctrlを押しながら選択するとタイマー\n" +
                              "時間を調整できます。(廃止予定)";
            ToolStripMenuItem oMiDelay = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCaptureDelay);
            oMiDelay.DropDownItemClicked += new ToolStripItemClickedEventHandler(CaptureMenuClicked);

            // The delay list merges the fixed iaCopyDelay values with the current delay val and
            // with val divided and multiplied by 1.5. E.g. TimerSec 4 and TimerMulti 1 give val 4,
            // valHalf 2 and valUp 6. Each extra is placed before the first list entry greater than
            // it, and a list entry equal to one of them is left out. The extras get mnemonics D, C
            // and M; list entries use their 1-based position, counted even when an entry is
            // skipped.
            int val = (int)Math.Round(oCapture.TimerSec * oCapture.TimerMulti);
            int valHalf = (int)(val / 1.5);
            int valUp = (int)(val * 1.5);

            // Flags starting true suppress an extra that adds nothing: valHalf is 0 when val is
            // below 2, and valUp equals val when val is 0 or 1.
            bool bHalf = valHalf == 0;
            bool bUpper = valUp == val;
            bool bValue = false;

            int iChar = 0;
            foreach (int i in iaCopyDelay)
            {
                ++iChar;
                if (!bHalf && valHalf < i)
                {
                    oMiDelay.DropDownItems.Add(string.Format("{0:#,0} 秒 (&{1})", valHalf, 'D')).Tag = valHalf;
                    bHalf = true;
                }
                if (!bValue && val < i)
                {
                    oMi = (ToolStripMenuItem)oMiDelay.DropDownItems.Add(string.Format("{0:#,0} 秒 (&{1})", val, 'C'));
                    oMi.Tag = val;
                    oMi.Checked = true;
                    bValue = true;
                }
                if (!bUpper && valUp < i)
                {
                    oMiDelay.DropDownItems.Add(string.Format("{0:#,0} 秒 (&{1})", valUp, 'M')).Tag = valUp;
                    bUpper = true;
                }
                if (i != valHalf && i != valUp && i != val)
                {
                    oMi = (ToolStripMenuItem)oMiDelay.DropDownItems.Add(string.Format("{0:#,0} 秒 (&{1})", i, iChar));
                    oMi.Tag = i;
                }
            }
            // Extras larger than every list entry are appended after the loop in the same D, C, M
            // order, so the checked current value always appears.
            if (!bHalf)
                oMiDelay.DropDownItems.Add(string.Format("{0:#,0} 秒 (&{1})", valHalf, 'D')).Tag = valHalf;
            if (!bValue)
            {
                oMi = (ToolStripMenuItem)oMiDelay.DropDownItems.Add(string.Format("{0:#,0} 秒 (&{1})", val, 'C'));
                oMi.Tag = val;
                oMi.Checked = true;
            }
            if (!bUpper)
                oMiDelay.DropDownItems.Add(string.Format("{0:#,0} 秒 (&{1})", valUp, 'M')).Tag = valUp;

            oMenu.DropDownItems.Add(new ToolStripSeparator());
            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCaptureInt);
            oMi.Checked = oCapture.CaptureRange == ECapture.ClientOnly;
            oMi.Enabled = !bScreen;

            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCaptureBorder);
            oMi.Checked = oCapture.CaptureRange == ECapture.WithBorder;
            oMi.Enabled = !bScreen;

            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCaptureShadow);
            oMi.Checked = oCapture.CaptureRange == ECapture.WithShadow;
            // The shadow option also needs bGrassEnabled() to return true.
            oMi.Enabled = !bScreen && bGrassEnabled();

            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCapturePointer);
            oMi.Checked = oCapture.WithPointer;

            oMenu.DropDownItems.Add(new ToolStripSeparator());
            // For file outputs the enum name without its "File" prefix is shown after the output
            // label, e.g. FilePNG shows PNG.
            string sOut = oCapture.OutputTo.ToString();
            string sCaptureOut = csCaptureOut;
            if (sOut.StartsWith("File"))
                sCaptureOut += "   " + sOut.Substring(4);
            ToolStripMenuItem oMiOut = (ToolStripMenuItem)oMenu.DropDownItems.Add(sCaptureOut);
            oMiOut.DropDownItemClicked += new ToolStripItemClickedEventHandler(CaptureMenuClicked);
            oMi = (ToolStripMenuItem)oMiOut.DropDownItems.Add(csCaptureClipboard);
            oMi.Checked = oCapture.OutputTo == ECaptureOut.Clipboard;
            oMiOut.DropDownItems.Add(new ToolStripSeparator());
            oMi = (ToolStripMenuItem)oMiOut.DropDownItems.Add(csCaptureJPEG);
            oMi.Checked = oCapture.OutputTo == ECaptureOut.FileJPEG;
            oMi = (ToolStripMenuItem)oMiOut.DropDownItems.Add(csCaptureBMP);
            oMi.Checked = oCapture.OutputTo == ECaptureOut.FileBMP;
            oMi = (ToolStripMenuItem)oMiOut.DropDownItems.Add(csCapturePNG);
            oMi.Checked = oCapture.OutputTo == ECaptureOut.FilePNG;
            oMi = (ToolStripMenuItem)oMiOut.DropDownItems.Add(csCaptureGIF);
            oMi.Checked = oCapture.OutputTo == ECaptureOut.FileGIF;
            oMi = (ToolStripMenuItem)oMiOut.DropDownItems.Add(csCaptureTIFF);
            oMi.Checked = oCapture.OutputTo == ECaptureOut.FileTIFF;
            oMiOut.DropDownItems.Add(new ToolStripSeparator());
            oMi = (ToolStripMenuItem)oMiOut.DropDownItems.Add(csCaptureResetNum);
            // This item is enabled only when output goes to a file.
            oMi.Enabled = oCapture.OutputTo != ECaptureOut.Clipboard;

            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCaptureActive);
            oMi.Checked = oCapture.Active;
            oMi.Enabled = !(bScreen || oCapture.eCopyTrgt == ECopyTarget.ActiveWindow);

            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCaptureNoPanel);
            oMi.Checked = oCapture.NoPanel;
            oMi.Enabled = !bScreen;

            // These two items are enabled only for a non-screen target with NoPanel off.
            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCaptureBGA);
            oMi.Enabled = !(bScreen || oCapture.NoPanel);
            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCaptureBGG);
            oMi.Enabled = !(bScreen || oCapture.NoPanel);
            oMi = (ToolStripMenuItem)oMenu.DropDownItems.Add(csCaptureSound);
            oMi.Checked = oCapture.Sound;
        }
    }
}
