/*
 * Handles the main form's user actions: window commands on a selected or double-clicked window,
 * edits to the ignore list, switching the power mode, and the run of the chosen power action.
 * Window commands first resolve a handle and then call a bXxxWindow helper, which reports failure
 * text through an out string; that text is shown after a header naming the process and handle. The
 * ignore list is held in four parallel lists (date, name, path, lowercased path) guarded by
 * seIgnore and mirrored into lvIgnore. Mode changes save settings, switch iMode, reload settings
 * and push the mode's icon to every open window. The wait timer's tick confirms a scheduled run,
 * runs an optional command, stops listed services, saves settings, then suspends, hibernates or
 * calls ExitWindowsEx.
 */
namespace WellaRex;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using System.Collections.Concurrent;
using System.Security.Policy;
using static Library.DirDateEt;
using static Library.MsgBoxA;
using static Library.MsgBoxA.MBIcon;
using static Library.MsgBoxA.MBBtns;
using static global::WellaRex.WellaRex;
using static ExitWin.ExitWin;
using static Microsoft.Win32.RegistryHive;
using static Win32Api.W32;

internal partial class ufWellaRex: Form
{
    /// <summary>
    /// Returns quietly when no window is resolved (zero handle) or when minimizing succeeds; only a
    /// failure shows its text, prefixed by sMsgHead for the chosen row.
    /// </summary>
    private void MinimizeWindowItem()
    {
        IntPtr hWnd = hWndSelected(csMenuMinimize, out var oUseRow);
        if (hWnd == IntPtr.Zero) { return; }
;
        if (bMinimizeWindow(hWnd, out string sRes)) { return; }
;
        sRes = sMsgHead(oUseRow, hWnd) + sRes;
        MBox(sRes);
    }

    /// <summary>
    /// Same flow as MinimizeWindowItem, with the maximize menu entry and helper.
    /// </summary>
    private void MaximizeWindowItem()
    {
        IntPtr hWnd = hWndSelected(csMenuMaximize, out var oUseRow);
        if (hWnd == IntPtr.Zero) { return; }
;
        if (bMaximizeWindow(hWnd, out string sRes)) { return; }
;
        sRes = sMsgHead(oUseRow, hWnd) + sRes;
        MBox(sRes);
    }

    /// <summary>
    /// Same flow as MinimizeWindowItem, sending the window to the bottom instead.
    /// </summary>
    private void BottomWindowItem()
    {
        IntPtr hWnd = hWndSelected(csMenuBottom, out var oUseRow);
        if (hWnd == IntPtr.Zero) { return; }
;
        if (bBottomWindow(hWnd, out string sRes)) { return; }
;
        sRes = sMsgHead(oUseRow, hWnd) + sRes;
        MBox(sRes);
    }

    /// <summary>
    /// Applies the menu action named by sDblClick to the window in hWndClicked, which belongs to
    /// oProcClicked. Reading Id and ProcessName throws once the process is gone, and the catch then
    /// returns without a message.
    /// </summary>
    internal void ViewDoubleClicked(string sDblClick)
    {
        int iStyle;
        Size oSize;
        Point oLoc;

        Process oProc = oProcClicked;
        string sPID;
        string sP_Name;
        try
        {
            int iPID = oProc.Id;
            sPID = iPID.ToString();
            sP_Name = oProc.ProcessName;
        }
        catch
        {
            return;    // プロセスがない
        }

        IntPtr hWnd = hWndClicked;
        // The style is read first so the cases below can skip redundant work: for example, a
        // minimize request on a window whose style already has WS_MINIMIZE returns without calling
        // anything.
        if (!bGetWindowInfo(hWnd, out iStyle, out oSize, out oLoc, out string sRes))
        {
            MBox(oThisClicked, sMsgHead(sPID, sP_Name, hWnd) + sRes);
            return;
        }
;
        // A null sDblClick becomes "" and matches no case. sRes is only reassigned by the helpers
        // that take it as an out argument, so the topmost case and unmatched values leave it as
        // bGetWindowInfo set it.
        switch (sDblClick ?? "")
        {
            case csMenuCheck:
                {
                    if (!bCheckWindow(hWnd, out sRes)) { break; }
                    break;
                }

            case csMenuRestore:
                {
                    // Restore applies only when the window is minimized or maximized; a normal
                    // window, with neither bit set, returns with no call and no message.
                    if ((iStyle & (WS_MINIMIZE | WS_MAXIMIZE)) == 0) { return; }
                    bRestoreWindow(hWnd, out sRes);
                    break;
                }

            case csMenuMinimize:
                {
                    if ((iStyle & WS_MINIMIZE) == WS_MINIMIZE) { return; }
                    bMinimizeWindow(hWnd, out sRes);
                    break;
                }

            case csMenuMaximize:
                {
                    if ((iStyle & WS_MAXIMIZE) == WS_MAXIMIZE) { return; }
                    bMaximizeWindow(hWnd, out sRes);
                    break;
                }

            case csMenuBottom:
                {
                    // A minimized window is not sent to the bottom, matching the minimize case.
                    if ((iStyle & WS_MINIMIZE) == WS_MINIMIZE) { return; }
                    bBottomWindow(hWnd, out sRes);
                    break;
                }

            case "常に最前面に表示する":
                {
                    TopMostWindow(hWnd);
                    break;
                }

            case csMenuClose:
                {
                    bCloseWindow(hWnd, oProc, out sRes);
                    break;
                }

            case csMenuMove:
                {
                    bMoveWindow(hWnd, out sRes);
                    break;
                }

            case csMenuResize:
                {
                    bResizeWindow(hWnd, out sRes);
                    break;
                }

            case csMenuCopyImg:
                {
                    // The shared oCapture target is set to the window before the copy and keeps
                    // that value after this call.
                    oCapture.eCopyTrgt = ECopyTarget.Window;
                    bCopyWindow(hWnd, out sRes);
                    break;
                }
        }

        // Any non-empty message is shown owned by oThisClicked, with the process ID, name and
        // handle as its header.
        if (sRes != "")
        {
            MBox(oThisClicked, sMsgHead(sPID, sP_Name, hWnd) + sRes);
        }
    }

    /// <summary>
    /// Removes every selected ignore entry from the parallel lists and from lvIgnore and returns
    /// the selected count. With nothing selected it returns 0 before taking seIgnore, so callers
    /// can tell "nothing chosen" apart.
    /// </summary>
    private int iRemoveIgnore()
    {
        AvertBusy();
        var oSelectedItems = lvIgnore.SelectedItems;
        int iCnt = oSelectedItems.Count;

        if (iCnt == 0)
        {
            return 0;
        }

        // All four lists ldIgnore, lsIgnoreName, lsIgnorePath and lsIgnorePathLower are trimmed at
        // the same index under the semaphore, which keeps them aligned for UpdateListIgnore.
        seIgnore.Wait();
        foreach (ListViewItem oLI in oSelectedItems)
        {
            string sName = oLI.SubItems[0].Text;
            // 追加日時=1列
            string sPath = oLI.SubItems[2].Text;

            int idx;
            // Entries with no path are found by name, others by full path. IndexOf returns the
            // first match, so among duplicates the earliest one in list order is removed.
            if (sPath.Length == 0)
            {
                idx = lsIgnoreName.IndexOf(sName);
            }
            else
            {
                idx = lsIgnorePath.IndexOf(sPath);
            }

            ldIgnore.RemoveAt(idx);
            lsIgnoreName.RemoveAt(idx);
            lsIgnorePath.RemoveAt(idx);
            lsIgnorePathLower.RemoveAt(idx);
            oLI.Remove();
        }

        // The changed flag is set while seIgnore is still held; the view reset and update run only
        // after it is released.
        bIgnoreChanged = true;
        seIgnore.Release();


        bResetActive = true;
        bUpdateListIf();

        return iCnt;
    }

    private void lvIgnore_KeyUp(object sender, KeyEventArgs e)
    {
        // Delete removes the selection; Ctrl+A toggles between selecting all and clearing all.
        Keys kd = e.KeyData;
        if (kd == Keys.Delete)
        {
            iRemoveIgnore();
        }
        else if (kd == ( Keys.A | Keys.Control ))
        {
            // The scan stops as soon as both a selected and an unselected item have been seen.
            // bAll stays true only if every item is selected, and bNon only if none is.
            bool bAll = true;
            bool bNon = true;
            foreach (ListViewItem oLI in lvIgnore.Items)
            {
                if (oLI.Selected)
                {
                    bNon = false;
                }
                else
                {
                    bAll = false;
                }

                if (!bNon && !bAll)
                {
                    break;
                }
            }
            // いきなり 全選択と 全てをクリアの切り替えはやめてトグルにした
            bool bSelected = !bAll | bNon;

            // With 3 of 3 items selected, bAll is true and bNon is false, so everything is
            // cleared; any mixed or empty selection selects all. An empty list leaves both flags
            // true, but there is nothing to set.
            foreach (ListViewItem oLI in lvIgnore.Items)
            {
                oLI.Selected = bSelected;
            }
        }
    }

    private void lvIgnore_DoubleClick(object sender, EventArgs e)
    {
        // iDblClickIgnore picks the double-click action, from 0 to 3.
        switch (iDblClickIgnore)
        {
            case 0      // 削除する
          :
                {
                    iRemoveIgnore();
                    break;
                }

            case 1      // クリップボードにコピー
          :
                {
                    // The argument is false only when Shift alone is held, since ModifierKeys must
                    // equal Shift exactly; Shift+Ctrl passes true.
                    CopyToClipboard(ModifierKeys != Keys.Shift);
                    break;
                }

            case 2      // フォルダを開く
          :
                {
                    OpenFolderItem();
                    break;
                }

            case 3      // プロパティを開く
          :
                {
                    OpenPropertyItem();
                    break;
                }

            default:
                {
                    // 設定変更ボタンで編集するので値は常に 0 ～ 3 である
                    MBox("指定された動作は、定義されていません。iDblClickIgnore: " + iDblClickIgnore.ToString());
                    break;
                }
        }
    }

    /// <summary>
    /// The home timer is restarted whether or not anything was removed.
    /// </summary>
    private void btRemove_Click(object sender, EventArgs e)
    {
        int iCnt = iRemoveIgnore();
        if (iCnt == 0)
        {
            MBox("対象が選択されていません。");
        }

        RestartTmHomeIf();
    }

    /// <summary>
    /// CheckedChanged fires for both the button losing the check and the one gaining it; only the
    /// newly checked button goes on. The handler does nothing while bIgnoreInterrrupt is set.
    /// </summary>
    private void rbModeCheckedChanged(object sender, EventArgs e)
    {
        if (bIgnoreInterrrupt) { return; }

        var rb = (RadioButton)sender;
        if (!rb.Checked) { return; }
;
        RestartTmHomeIf();
        AvertBusy();
        // The mode is the sender's index in oRbModes. Re-picking the current mode returns here,
        // which also ends the nested call caused by re-checking the old button on Cancel.
        int iSelectedMode = 0;
        foreach (RadioButton oRb in oRbModes)
        {
            if (sender.Equals(oRb))
            {
                break;
            }

            iSelectedMode += 1;
        }

        if (iSelectedMode == iMode)
        {
            return;
        }

        // On a modern-standby PC with the notice enabled, choosing Standby asks first. Yes turns
        // the notice off for the future, No keeps it, and Cancel or any other result re-checks the
        // current mode's button and returns with iMode unchanged.
        if (sender == rbStandby && bAoAc && bAoAcMsg)
        {
            eAoAcMsgRes = MBox(this, "参考： この PC はモダン（コネクテッド）スタンバイに対応しています。スタンバイを要求すると画面は消えますが、活動は直ぐには停止しません。（直ぐに活動を停止させたい場合は［休止］などを選びます）" + "\r\n" + "\r\n" + "モダン・スタンバイで、今後このメッセージを表示しないようにしますか？" + "\r\n" + "［はい］モダン・スタンバイで今後表示しない" + "\r\n" + "［いいえ］モダン・スタンバイで今後も表示する" + "\r\n" + "［キャンセル］キャンセルする", Library.MsgBoxA.MBBtns.YesNoCancel);
            switch (eAoAcMsgRes)
            {
                case DialogResult.Yes:
                    {
                        bAoAcMsg = false;
                        break;
                    }

                case DialogResult.No:
                    {
                        break;
                    }

                default:
                    {
                        oRbModes[iMode].Checked = true;
                        return;
                    }
            }
        }

        // The save happens while iMode still holds the mode being left; the reload happens after
        // iMode is switched to the new one.
        SaveIniData(false, cxIgnoreNotShare.Checked);
        iMode = iSelectedMode;
        EnableControl();
        SetWaitTime(iWaitTime[iMode]);
        ReadIniReproduce(false, true);
        // If reloading set bError and bIgnoreIniError returns false, cxIgnoreSave is checked and
        // the form closes; otherwise the error is cleared and the switch finishes.
        if (bError)
        {
            if (!bIgnoreIniError())
            {
                cxIgnoreSave.Checked = true;
                Close();
                return;
            }
            else
            {
                bError = false;
            }
        }
        SetIconAndTitle();
        // Open watch windows show the new mode's button text on their cxShutdown checkbox.
        if (oWatchSys is object)
        {
            oWatchSys.cxShutdown.Text = oRbModes[iMode].Text;
        }

        if (oWatchProc is object)
        {
            oWatchProc.cxShutdown.Text = oRbModes[iMode].Text;
        }

        bUpdateListIf();   // ビューを更新
    }

    /// <summary>
    /// Copies the current mode's icon, and the title where a window has one, to the main form, its
    /// open auxiliary forms, the static form lists of ufStatistics and ufFourier, loWinList and
    /// loMonitor, plus the message box and about box defaults. The tray icon changes only when it
    /// is in use.
    /// </summary>
    private void SetIconAndTitle()
    {
        Icon = oIcons[iMode];
        this.Text = sTitle();
        if (oBattery is object)
        {
            oBattery.Icon = this.Icon;                      // バッテリ表示
            oBattery.pbIcon.Image = Icon.ToBitmap();
            oBattery.Text = Text;
        }

        if (oBattResume is object)
        {
            oBattResume.Icon = Icon;                   // バッテリ表示
            oBattResume.pbIcon.Image = Icon.ToBitmap();
            oBattResume.Text = Text;
        }

        if (iSysTrayIcon != ESysTrayIcon.NotUse)
        {
            WriteNotifyIconText();
            niWellaRex.Icon = Icon;      // これが本当の通知領域アイコン
        }

        if (oSysState is object)
        {
            oSysState.Icon = Icon;
        }

        if (oWatchSys is object)
        {
            oWatchSys.Icon = Icon;
        }

        if (oWatchProc is object)
        {
            oWatchProc.Icon = Icon;
        }
        // ufStatistics
        foreach (var oUf in ufStatistics.loStatistics)
        {
            oUf.Icon = Icon;
        }
        // ufFourier
        foreach (var oUf in ufFourier.loFourier)
        {
            oUf.Icon = Icon;
        }
        foreach (var oUf in loWinList)
        {
            oUf.Icon = Icon;
        }

        foreach (var oMen in loMonitor)
        {
            oMen.Form.Icon = Icon;
        }

        MBIconTitle = Icon;
        Library.AboutC.Icon = Icon;
    }

    /// <summary>
    /// cxForceHung is enabled only when force is off and the mode is neither standby nor hibernate;
    /// for example, Shutdown with cxForce unchecked enables it. cxCloseAfter is enabled only for
    /// those two modes.
    /// </summary>
    private void EnableControl()
    {
        EMode eMode = (EMode)iMode;
        cxForceHung.Enabled = !cxForce.Checked && eMode != EMode.Standby && eMode != EMode.Hibernate;
        cxCloseAfter.Enabled = eMode == EMode.Standby || eMode == EMode.Hibernate;
    }

    /// <summary>
    /// Rebuilds lvIgnore from the parallel lists. The sorter is detached during the fill so item i
    /// stays at index i, which the grouping pass relies on. bNotExist stays true until the first
    /// path whose file is missing; only then are the two groups created.
    /// </summary>
    private void UpdateListIgnore()
    {
        lvIgnore.BeginUpdate();
        lvIgnore.Items.Clear();
        lvIgnore.ListViewItemSorter = null;
        lvIgnore.Groups.Clear();
        bool bNotExist = true;
        var lbOK = new List<bool>();
        for (int i = 0, loopTo = lsIgnorePath.Count - 1; i <= loopTo; i++)
        {
            string name = lsIgnoreName[i];
            string sPath = lsIgnorePath[i];
            var iLV = new ListViewItem(new[] { name, ldIgnore[i].ToString(csDateFormat), sPath });
            // The image key is the lowercased path, or the name when an entry has no path.
            iLV.ImageIndex = iSetImageList(sPath != "" ? lsIgnorePathLower[i] : name);
            lvIgnore.Items.Add(iLV);
            if (sPath == "")
            {
                // Name-only entries count as present.
                lbOK.Add(true);
            }
            else
            {
                bool bExist = File.Exists(sPath);
                lbOK.Add(bExist);
                if (!bExist) { bNotExist = false; }
            }
        }
        if (!bNotExist)
        {
            lvIgnore.Groups.Add(new ListViewGroup("ファイルが存在する"));
            lvIgnore.Groups.Add(new ListViewGroup("ファイルが存在しない（削除された）"));
            for (int i = 0, loopTo1 = lsIgnorePath.Count - 1; i <= loopTo1; i++)
            {
                // Index 0 is the "exists" group and 1 the "missing" group, matching the order they
                // were added.
                int j = lbOK[i] ? 0 : 1;
                lvIgnore.Items[i].Group = lvIgnore.Groups[j];
            }
        }

        lvIgnore.ListViewItemSorter = oLVIC_Ignore;
        lvIgnore.EndUpdate();
    }

    private void tmWaitExecute_Tick(object? sender, EventArgs ea)
    {
        var sb = new System.Text.StringBuilder();

        // The view timer keeps running only on a modern-standby PC in standby mode while on line
        // power. The wait timer always stops, so this runs once per start.
        if (!bAoAc || iMode != (int)EMode.Standby || Win32Api.W32.GetPowerStatus().PowerLineStatus == PowerLineStatus.Offline)
        {
            tmUpdateView.Stop();
        }

        tmWaitExecute.Stop();

        // Scheduled runs ask for confirmation unless cxNoDialog is checked. The form is shown,
        // restored and made topmost so the dialog can be seen; topmost is dropped afterwards
        // unless cxTopMost is checked.
        if (bSchedule && !cxNoDialog.Checked)
        {
            WriteLabelStatus("予定通り実行してよいかを確認しています。");
            if (iSysTrayIcon == ESysTrayIcon.Always)
            {
                if (!Visible)
                {
                    Show();
                    Visible = true;
                    Activate();
                }
            }
            else if (WindowState == FormWindowState.Minimized)
            {
                // 確認ダイアログの最小化を戻さないと、フリーズに見える
                WindowState = FormWindowState.Normal;
            }

            tabWellaRex.SelectedIndex = 0;    // 実行状況メインのメニューは0番目
            if (!TopMost)
            {
                TopMost = true;
            }
            oSchedule.SetupSchedule(oRbModes[iMode].Text, nudTimeOut.Value);
            oSchedule.Icon = oIcons[iMode];
            oSchedule.pbIcon.Image = oIcons[iMode].ToBitmap();
            oSchedule.Text = sTitle();
            var eDlr = oSchedule.ShowDialog(this);
            oScheduleLoc = oSchedule.Location;
            if (!cxTopMost.Checked)
            {
                TopMost = false;
            }

            switch (eDlr)
            {
                case DialogResult.OK:
                case DialogResult.Ignore:
                    {
                        break;
                    }

                // Any result other than OK or Ignore cancels the schedule and restarts view
                // updates. The interval is nudUpdateView in seconds times 1000; for example, 2.5
                // gives 2500 ms.
                default:
                    {
                        Schedule(false);
                        string sMsg = "予約をキャンセルしました。";
                        WriteLabelStatus(sMsg);
                        oLog.bLog(sMsg);
                        nUpdateInterval = (int)(nudUpdateView.Value * new Decimal(1000));
                        tmUpdateView.Start();       // ビューの更新開始
                        return;
                    }
            }
        }

        // 他アプリケーションを実行
        string sCommand = tbCommand.Text;
        if (sCommand.Length != 0)
        {
            if (ParseCmdWellaRex(sCommand, out string sFileName,  // シェル起動するプロセス名
            out string sArguments,   // コマンド引数
            out bool bNoConsole, sender is null))
            {
                var oProcess = RunCommand(sFileName, sArguments, bNoConsole);
                if (oProcess is null)
                {
                    if (MBox("指定されたコマンドを起動できませんでした。" + "\r\n" + "無視して継続しますか。" + "\r\n" + "コマンド： " + sCommand, Library.MsgBoxA.MBBtns.YesNo) != DialogResult.Yes)
                    {
                        Close();
                        return;
                    }
                }
                else
                {
                    var dBridge = DateTime.Now;
                                                // ログメッセージ作り
                    sb.Length = 0 ;
                    sb.Append(sMode[iMode]).Append(" 次のコマンドを起動しました。").Append("\r\n").Append(sCommand);
                    oLog.bLog(sb.ToString());
                    // 終了を待つ
                    while (!oProcess.HasExited)
                    {
                        // Polls once a second with DoEvents so the label keeps updating, with no
                        // time limit. After more than one second the count is appended, for
                        // example "3 秒経過。".
                        var sb2 = new System.Text.StringBuilder("コマンドの終了を待っています。");
                        int iTime = (int)DateTime.Now.Subtract(dBridge).TotalSeconds;
                        if (iTime > 1)
                        {
                            sb2.Append(iTime.ToString("#,##0")).Append(" 秒経過。");
                        }
                        WriteLabelStatus(sb2.ToString());
                        Application.DoEvents();
                        Thread.Sleep(1000);
                    }

                    oProcess.Dispose();
                }
            }
            else if (MBox("指定されたコマンドの記述が正しくありません。" + "\r\n" + "無視して継続しますか。" + "\r\n" + "コマンド： " + sCommand, Library.MsgBoxA.MBBtns.YesNo) != DialogResult.Yes)
            {
                Close();
                return;
            }
        }

        // サービスを停止
        int iSvcCnt = 0;
        // A null sService counts as zero services.
        if (sService is object)
        {
            iSvcCnt = sService.Length;
        }

        if (iSvcCnt > 0 && oLog.bEventLog)
        {
            sb.Length = 0;
            sb.Append(sMode[iMode]).Append(" 次のサービスを停止します。").Append("\r\n").Append(string.Join(", ", sService));
            oLog.bLog(sb.ToString());
        }
        var oSVC = default(ServiceController);
        var eSvcStat = default(ServiceControllerStatus);
        // One ServiceController is reused and disposed before each new one. An invalid service
        // name lets the user skip it or close the form.
        for (int iSvc = 0, loopTo = iSvcCnt - 1; iSvc <= loopTo; iSvc++)
        {
            try
            {
                oSVC?.Dispose();
                oSVC = new ServiceController(sService[iSvc]);
                eSvcStat = oSVC.Status;
            }
            catch 
            {
                if (MBox("指定されたサービス " + sService[iSvc] + " は不正です。" + "\r\n" + "無視して処理を継続しますか。", Library.MsgBoxA.MBBtns.YesNo) == DialogResult.Yes)
                {
                    continue;
                }
                oSVC?.Dispose();
                Close();
                return;
            }
            // Any pending state is allowed to settle, checking once a second, before deciding
            // whether a stop is needed.
            while (eSvcStat == ServiceControllerStatus.ContinuePending
                  || eSvcStat == ServiceControllerStatus.PausePending
                  || eSvcStat == ServiceControllerStatus.StartPending
                  || eSvcStat == ServiceControllerStatus.StopPending)
            {
                Application.DoEvents();
                Thread.Sleep(1000);
                oSVC.Refresh();
                eSvcStat = oSVC.Status;
            }
            // A running service is stopped and then polled once a second, with no time limit,
            // until it reports Stopped. If the stop fails, the user can skip that service or close
            // the form.
            if (oSVC.Status != ServiceControllerStatus.Stopped)
            {
                try
                {
                    oSVC.Stop();
                }
                catch (Exception ex)
                {
                    if (MBox("指定されたサービス " + sService[iSvc] + " を停止できません。" + "\r\n" + "無視して処理を継続しますか。" + "\r\n" + "\n" + "情報：" + ex.Message, Library.MsgBoxA.MBBtns.YesNo) == DialogResult.Yes)
                    {
                        continue;
                    }
                    oSVC.Dispose();
                    Close();
                    return;
                }
                var dBridge = DateTime.Now;
                while (oSVC.Status != ServiceControllerStatus.Stopped)
                {
                    var sb2 = new System.Text.StringBuilder(sService[iSvc]).Append(" サービスを停止中です。");
                    int iTime = (int)DateTime.Now.Subtract(dBridge).TotalSeconds;
                    if (iTime > 1)
                    {
                        sb2.Append(iTime.ToString("#,##0")).Append(" 秒経過。");
                    }
                    WriteLabelStatus(sb2.ToString());
                    Application.DoEvents();
                    Thread.Sleep(1000);
                    oSVC.Refresh();
                }
            }
        }
        oSVC?.Dispose();

        EMode eMode = (EMode)iMode;
        // If the process watch ended in ExitShutdown with no watched processes left and the mode
        // is standby or hibernate, the watch state is reset and its button is updated.
        if (eWatchState == EWatchState.ExitShutdown && loWatchProc.Count == 0
                                                   && (eMode == EMode.Standby || eMode == EMode.Hibernate))
        {
            eWatchState = EWatchState.None;
            SetBtWatchProc(false);
        }

        WriteLabelStatus(" 実行中です。");

        // Settings are saved and the ini file is written before the power action starts.
        SaveIniData(true, cxIgnoreNotShare.Checked);
        WriteIniFile();

        bool bForce = cxForce.Checked;
        // Scheduled runs always force hung applications, even when cxForceHung is unchecked.
        bool bForceHung = cxForceHung.Checked || bSchedule;    // クリック要求 or スケジューラ
        if (oLog.bEventLog)
        {
            sb.Length = 0;
            sb.Append( sMode[iMode]).Append(" を実行します。").Append("\r\n")
                        .Append("bForce:").Append(bForce.ToString())
                        .Append(" bForceHung:").Append(bForceHung.ToString());
            oLog.bLog(sb.ToString());
        }

        // The flags combine; for example, force, force-if-hung and Shutdown give EWX_FORCE |
        // EWX_FORCEIFHUNG | EWX_SHUTDOWN.
        int uFlags = 0;
        if (bForce)
            uFlags |= EWX_FORCE;

        if (bForceHung)
            uFlags |= EWX_FORCEIFHUNG;

        bool bCloseAfter = false;
        switch (eMode)
        {
            case EMode.Standby:
            case EMode.Hibernate:
                {
                    // On a modern-standby PC, standby is done by turning off the display after a
                    // 500 ms delay, not by SetSuspendState.
                    if (eMode == EMode.Standby && bAoAc)
                    {
                        Delay(500);
                        // WM_SYSCOMMAND, SC_MONITORPOWER: 画面を消す
                        SendMessage(HWND_BROADCAST, 274u, 61808, new IntPtr(2));
                    }
                    else
                    {
                        // The force argument comes from cxForce; wake events are not disabled.
                        Application.SetSuspendState((eMode == EMode.Standby ? PowerState.Suspend : PowerState.Hibernate), bForce, false);
                    }
                    // Only standby and hibernate may close the app afterwards, since the session
                    // continues after resume.
                    bCloseAfter = cxCloseAfter.Checked;

                    break;
                }

            case EMode.Logoff:
                {
                    uFlags |= EWX_LOGOFF;
                    DoExitWindowsEx(uFlags);
                    break;
                }

            case EMode.Reboot:
                {
                    uFlags |= EWX_REBOOT;
                    DoExitWindowsEx(uFlags);
                    break;
                }

            case EMode.Shutdown:
                {
                    uFlags |= EWX_SHUTDOWN;
                    DoExitWindowsEx(uFlags);
                    break;
                }

            case EMode.PowerOff:
                {
                    uFlags |= EWX_POWEROFF;
                    DoExitWindowsEx(uFlags);
                    break;
                }

            default:
                {
                    MBox("tmWaitExecute_Tick() iMode の値が範囲外。" + iMode.ToString(), Library.MsgBoxA.MBIcon.Exclamation);
                    break;
                }
        }

        // The FormClosing handler is unhooked first, so this close skips it; otherwise only the
        // timer checkbox is cleared.
        if (bCloseAfter)
        {
            FormClosing -= ufWellaRex_FormClosing;
            Close();
        }
        else
        {
            cxTimer.Checked = false;
        }
    }

    /// <summary>
    /// Replaces each sS+key+sS marker with its value, repeating for up to nNestLimit passes so
    /// values that contain markers get expanded too. With sS "%", keys {A,B} and values
    /// {"%B%","x"}, "%A%" becomes "%B%" and then "x" in the first pass; the second pass finds no
    /// "%" and stops. Unknown markers keep sS present, so all passes run. A limit of 0 returns the
    /// input unchanged.
    /// </summary>
    private string sInterpret(string sString,
        string[] sKey,
        string[] sValue,
        int nNestLimit,
        string sS)
    {
        string sStr = sString;
        for (int i = 0, loopTo = nNestLimit - 1; i <= loopTo; i++)
        {
            if (sStr.IndexOf(sS) < 0)
            {
                break;
            }

            for (int j = 0, loopTo1 = sKey.Length - 1; j <= loopTo1; j++)
            {
                string sURL = sS + sKey[j] + sS;
                sStr = sStr.Replace(sURL, sValue[j]);
            }
        }

        return sStr;
    }

    /// <summary>
    /// Column 1 is sorted as a date and column 2 as a string; column 0 gets neither flag.
    /// </summary>
    private void lvIgnore_ColumnClick(object sender, ColumnClickEventArgs e)
    {
        int iLastCol = iSortIgnore;
        iSortIgnore = e.Column;
        bool bStringNow = iSortIgnore == 2;
        bool bDateNow = iSortIgnore == 1;
        oLVIC_Ignore.ColumnClick(iLastCol, iSortIgnore, ref bAscendingIgnore, bStringNow, false, bDateNow);
        lvIgnore.Sort();
    }

    /// <summary>
    /// Focus is cleared and the home timer stopped before the immediate run.
    /// </summary>
    private void btExecute_Click(object sender, EventArgs e)
    {
        ActiveControl = null;
        tmHome.Stop();
        ExecuteImediate(sMode[iMode] + " 即実行が指定されました。");
    }

    /// <summary>
    /// Changing topmost also stops the home timer.
    /// </summary>
    private void cxTopMost_CheckedChanged(object sender, EventArgs e)
    {
        TopMost = cxTopMost.Checked;
        tmHome.Stop();
    }

    /// <summary>
    /// The save is written under the previous sharing choice, and the reload then uses the new one.
    /// </summary>
    private void cxSeparate_CheckedChanged(object sender, EventArgs e)
    {
        if (bIgnoreInterrrupt) { return; }

        // cxIgnoreNotShare.Checked が変った後なので Not されている。
        SaveIniData(false, !cxIgnoreNotShare.Checked);
        ReadIniReproduce(false, true);
        RestartTmHomeIf();
    }
}
