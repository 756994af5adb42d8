/*
 * Routes clicks on the main form's shared context menu to their handlers. The clicked item's text,
 * with any "(&" accelerator suffix cut off, is first checked against entries that open submenus or
 * change state while the menu stays open. After that the menu is closed, and the eMenu field,
 * which is set elsewhere when the menu opens, picks the branch: mode buttons, double-click
 * actions, column header, system panel, chart, extend, watch, monitor, or the general switch for
 * the process list. Modifier keys read at click time choose variants, and any text left in sMsg by
 * the general switch is shown at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Library;

namespace WellaRex {
   partial class ufWellaRex: Form {

      internal void ctMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
         // Read once at entry so that every branch sees the modifier state at the moment of the
         // click, not at the time a later dialog closes.
         Keys eMod= Control.ModifierKeys;
         string sClicked= e.ClickedItem.Text;
         // Cuts the accelerator suffix, so "Copy(&C)" becomes "Copy" and can match the plain
         // constants and literals below.
         int iAccel= sClicked.IndexOf("(&");
         if (iAccel >= 0)
            sClicked= sClicked.Substring(0, iAccel);
         // Reset on every click before dispatch, so a copy target chosen earlier does not carry
         // over into this click.
         oCapture.eCopyTrgt= ECopyTarget.None;

         switch (sClicked) {
            case csMenuMove:
            case csMenuResize:
            case csMenuPriority:
            case csMenuVolume:
               // These four act only from the double-click menu, where break leads on to Close and
               // the DblClkActive branch; from any other menu the click returns with the menu
               // still open.
               if (eMenu != ECtMenu.DblClkActive)
                  return;
               break;
            case csMenuCopyImg:
            case csMenuCopyScr:
            case csMenuCopyActv:
               // Capture items are handed on with the original sender and args, and the menu is
               // not closed here.
               CaptureMenuClicked(sender, e);
               return;
            case csMenuScreenActive:
               bCopyScreen= !bCopyScreen;
               // bCtMenuCancelClose is set and ctMenu_Opening is run again on the same strip, so
               // the menu is rebuilt for the new bCopyScreen value and stays open.
               bCtMenuCancelClose= true;
               ctMenu_Opening(ctActive, null);
               return;
            // Parent items and in-menu settings end here, before Close, so clicking them leaves
            // the menu shown.
            case csMenuOtherStgs:
            case "列を表示":
            case "スケール":
            case "拡張時グラフ表示":
            case csCaptureDelay:
            case "拡張時数値表示":
            case "グラフ横目盛り":
            case "グラフ・ラベル":
            case "入出力グラフのスケール":
            case csMenuValidIgnore:
            case "「名前」ツールチップ":
            case "グラフのレベル線太さ":
            case "全グラフのスケール":
            case "ステータス履歴項目最大数":
            case "グラフの色":
            case "グラフの幅":
               return;
         }
         // These texts carry a variable part, so they are matched by prefix or suffix instead of
         // by case labels.
         if (sClicked.StartsWith("画面更新間隔") || sClicked.StartsWith(csMenuMode) || sClicked.EndsWith("グラフ表示順")
          || sClicked.EndsWith("グラフの色") || sClicked.EndsWith("のスケール") || sClicked.StartsWith("列表示セット")
          || sClicked == btHelp.Text)
            return;

         // Everything past this point closes the menu first, whatever branch handles the item.
         ctActive.Close();
         string sMsg= "";
         // An empty text or the cancel item does nothing more than close the menu.
         if (sClicked == "" || sClicked == csMenuCancel)
            return;

         if (eMenu == ECtMenu.Imediate) {
            // Cleared before a mode button is checked, so the test below can tell whether checking
            // the button produced a Yes or No answer.
            eAoAcMsgRes= DialogResult.None;
            for (int i= 0; i < oRbModes.Length; i++) {
               if (sClicked == oRbModes[i].Text) {
                  RadioButton rbMode= oRbModes[i];
                  rbMode.Checked= true;
                  // For standby with bAoAc and bAoAcMsg set, execution goes ahead only if
                  // eAoAcMsgRes now holds Yes or No; otherwise the button stays checked but
                  // nothing runs.
                  if (rbMode == rbStandby && bAoAc && bAoAcMsg && eAoAcMsgRes != DialogResult.Yes && eAoAcMsgRes != DialogResult.No)
                     return;
                  btExecute_Click(null, null);
                  return;
               }
            }
            if (sClicked == csMenuImed)
               return;
            // Any other text gets the "bImediate " prefix and continues to the general switch
            // below.
            sClicked= "bImediate " + sClicked;
         } else if (eMenu == ECtMenu.DblClkActive) {
            // On the wait tab the item chooses the double-click action by its position in
            // lsDblClickActive; a text not in the list gives -1 and leaves iDblClickActive
            // unchanged.
            if (tabWellaRex.SelectedTab.Equals(tpWait)) {
               int iIndex= lsDblClickActive.IndexOf(sClicked);
               if (iIndex >= 0)
                  iDblClickActive= iIndex;
               return;
            }
            if (tabWellaRex.SelectedTab.Equals(tpIgnore)) {
               int iIndex= lsDblClickIgnore.IndexOf(sClicked);
               if (iIndex >= 0)
                  iDblClickIgnore= iIndex;
               return;
            }
            // On other tabs the text gets the "bDblClick " prefix and continues to the general
            // switch.
            sClicked= "bDblClick " + sClicked;
         } else {
            if (eMenu == ECtMenu.ActColHeader) {
               ActColHeaderMenuClicked(e, sClicked, eMod);
               return;
            }
            if (eMenu == ECtMenu.SysPanel) {
               if (sClicked == "縦に並べる") {
                  // The static setting is toggled first and then copied to the panel instance, so
                  // SwVertical sees the new layout.
                  CSysState.Vertical= !CSysState.Vertical;
                  oSysState.Vertical= CSysState.Vertical;
                  oSysState.SwVertical();
               } else if (sClicked == "数値を表示する") {
                  // The new value is the negation of what the panel currently shows, and the list
                  // is refreshed only when text display is switched on.
                  bShowText= !oSysState.ShowTextE;
                  if (bShowText)
                     bUpdateListIf();
               } else if (sClicked == "常に最前面に表示する") {
                  oSysState.TopMost= !oSysState.TopMost;
               } else if (sClicked == csMenuMaximize) {
                  // Normal goes to Maximized; any other state, including Minimized, goes to
                  // Normal.
                  oSysState.WindowState= oSysState.WindowState == FormWindowState.Normal ? FormWindowState.Maximized : FormWindowState.Normal;
               } else if (sClicked == csMenuClose) {
                  oSysState.Hide();
               }
               return;
            }
            if (eMenu == ECtMenu.Chart) {
               ChartMenuClicked(e, sClicked, eMod);
               return;
            }
         }

         // Every path in the extend menu returns, so its items never reach the general switch; an
         // unknown text is reported only when CMy.DevEnv is set.
         if (eMenu == ECtMenu.Extend) {
            if (sClicked == csMenuMonitor) {
               MonitorValue(false);
               return;
            }
            if (sClicked == csMenuWatch) {
               // Shift watches all processes of the same file, Control the process group, and no
               // modifier the selection. An exact match is needed, so Shift+Control counts as none.
               SetWatch(eMod == Keys.Shift ? EWatch.ProcessAll : eMod == Keys.Control ? EWatch.ProcessGroup : EWatch.Process, true);
               return;
            }
            if (sClicked == csMenuMoniSys) {
               MonitorValue(true);
               return;
            }
            if (sClicked == csMenuWatchSys) {
               // The system watch is shown only after the extended view has been opened.
               if (!bExtendActive)
                  ExtendActive(true);
               ShowWatchSys();
               return;
            }
            if (sClicked == "拡張時リストに列を追加する") {
               bExtActCols= !bExtActCols;
               // bExtActColsChanged marks the column set as changed for the list update that
               // follows.
               bExtActColsChanged= true;
               bUpdateListIf();
               return;
            }
            if (CMy.DevEnv)
               MsgBoxA.MBox("ctMenu_ItemClicked(): " + sClicked + " unknown.");
            return;
         }
         if (eMenu == ECtMenu.Watch) {
            WatchMenuClicked(sClicked, eMod);
            return;
         }
         if (eMenu == ECtMenu.Monitor) {
            MonitorMenuClicked(e, sClicked, eMod);
            return;
         }

         // General commands for the process list. Cases that return skip the message display at
         // the end; cases that break can leave text in sMsg for it.
         switch (sClicked) {
            case csMenuWinListAll:
               OpenWinListItem(true);
               return;
            case csMenuMoniSys:
               MonitorValue(true);
               return;
            case csMenuWatchSys:
               ShowWatchSys();
               return;
            case csMenuMinAll:
               MinWinAll(this);
               return;
            case csMenuUnMiniAll:
               UndoMinAll();
               return;
            case csMenuLock:
               // The lock call fills sMsg itself; on failure a heading is put in front, and on
               // success any text it returned is still shown.
               if (!bLockScreen(out sMsg))
                  sMsg= "ロックできません。\n\n" + sMsg;
               break;
            case csMenuMonLowPwr:
               if (!bLockAndPowerSaveMonitor(out sMsg))
                  sMsg= "モニタを制御できません。\n\n" + sMsg;
               break;
            case csMenuDisableIdle:
               Idle.DisableIdle(!Idle.Disable);
               break;
            case csMenuProcExpl:
            case csMenuProcHack: {
               bool bHacker= sClicked == csMenuProcHack;
               // Shift only opens the settings of the chosen tool; without it, the item's Tag
               // supplies the process id to open.
               if (eMod == Keys.Shift) {
                  InitProcessExplorerHackerStg(bHacker);
                  break;
               }
               int iPid= (int)e.ClickedItem.Tag;
               if (bHacker)
                  OpenProcProcessHacker(iPid, out sMsg);
               else
                  OpenProcProcessExplorer(iPid, out sMsg);
               break;
            }
            case csMenuCopy:
               // Shift passes false to the copy; every other modifier state passes true.
               CopyToClipboard(eMod != Keys.Shift);
               return;
            case csMenuIgnore:
               btIgnore_Click(null, null);
               return;
            case csMenuFolder:
               OpenFolderItem();
               return;
            case csMenuProperty:
               OpenPropertyItem();
               return;
            case csMenuMonitor:
               MonitorValue(false);
               return;
            case csMenuWatch:
               SetWatch(eMod == Keys.Shift ? EWatch.ProcessAll : eMod == Keys.Control ? EWatch.ProcessGroup : EWatch.Process, false);
               return;
            case csMenuWinList:
               OpenWinListItem(false);
               return;
            case csMenuCheck:
               CheckItem();
               return;
            case csMenuKill:
               KillProcessItem();
               break;
            case csMenuRemove:
               btRemove_Click(null, null);
               break;
            case csMenuTimer:
               cxTimer.Checked= !cxTimer.Checked;
               break;
            case csMenuSchedule:
               Schedule(false);
               break;
            case csMenuEnd:
               Close();
               break;
            case csMenuSuspend:
            case csMenuResume: {
               string sProcName;
               // oSelectedProcess returns null when there is no process to act on; otherwise the
               // Process object is disposed after the suspend or resume.
               Process oProc= oSelectedProcess(out sProcName, sClicked);
               if (oProc == null)
                  return;
               if (sClicked == csMenuSuspend)
                  Win32Api.W32.SuspendProcess(oProc);
               else
                  Win32Api.W32.ResumeProcess(oProc, false);
               oProc.Dispose();
               break;
            }
            case "並べ替え自動一時停止*":
               bSortActiveAuto= !bSortActiveAuto;
               SetSortActiveAuto();
               break;
            case csMenuAdmin:
            case "通常権限に戻る": {
               ctActive.Close();
               string sErr;
               // Restart reports failure through a non-null sErr, which is then shown with the
               // item's name.
               Restart(true, out sErr);
               if (sErr != null)
                  MsgBoxA.MBox("「" + sClicked + "」失敗。\r\n\r\n" + sErr);
               break;
            }
            case "開発":
               // The dev buttons are switched only while laReset is enabled; the developer menu,
               // mail suppression and chart exception display are then all turned off.
               if (laReset.Enabled)
                  SwitchShowDevButtons();
               bShowDevMenu= false;
               bNoSendMail= false;
               SetCxMailColor();
               Library.StripChart.ShowExcept= false;
               break;
            default:
               // These items take their text from controls at runtime, so they cannot be case
               // labels; any other unmatched text becomes an error message in sMsg.
               if (sClicked == btExecute.Text)
                  btExecute_Click(null, null);
               else if (sClicked == cxAllProcess.Text)
                  cxAllProcess.Checked= !cxAllProcess.Checked;
               else
                  sMsg= "選択されたメニューの処理は未開発、あるいは\n処理の誤りです。 メニュー名： " + sClicked;
               break;
         }
         // The collected message is shown with oThisClicked as its owner.
         if (!string.IsNullOrEmpty(sMsg))
            MsgBoxA.MBox(oThisClicked, sMsg);
      }

      /// <summary>
      /// Handles the column header menu of dgActive. oDgActColMenu is the column the menu was
      /// opened on, with null meaning the row header, and baColActive[iColActive] records, per
      /// column index, true for a column hidden by the user.
      /// </summary>
      private void ActColHeaderMenuClicked(ToolStripItemClickedEventArgs e, string sClicked, Keys eMod) {
         if (sClicked == "列を非表示") {
            oDgActColMenu.Visible= false;
            baColActive[iColActive][oDgActColMenu.Index]= true;
         } else if (sClicked == "列幅 50") {
            // A null column means the row header, whose width is set through RowHeadersWidth.
            if (oDgActColMenu == null)
               dgActive.RowHeadersWidth= 50;
            else
               oDgActColMenu.Width= 50;
         } else if (sClicked == "列順を先頭にする") {
            SetDgColOrder(oDgActColMenu, 0);
         } else if (sClicked == "列順を最後にする") {
            SetDgColOrder(oDgActColMenu, dgActive.ColumnCount - 1);
         } else if (sClicked == "列順を既定に戻す") {
            // The column's Index serves as its default display position.
            SetDgColOrder(oDgActColMenu, oDgActColMenu.Index);
         } else if (sClicked == "全列を非表示") {
            // All columns are affected only in the extended view with extra columns; otherwise
            // only up to coDate, so if coDate.Index were 7, columns 0 through 7 would change.
            int iCount= bExtendActive && bExtActCols ? dgActive.ColumnCount : coDate.Index + 1;
            for (int i= 0; i < iCount; i++) {
               dgActive.Columns[i].Visible= false;
               baColActive[iColActive][i]= true;
            }
         } else if (sClicked == "全列を表示") {
            int iCount= bExtendActive && bExtActCols ? dgActive.ColumnCount : coDate.Index + 1;
            for (int i= 0; i < iCount; i++) {
               baColActive[iColActive][i]= false;
               dgActive.Columns[i].Visible= true;
            }
         } else if (sClicked == "列幅を既定に戻す") {
            if (oDgActColMenu == null)
               dgActive.RowHeadersWidth= iaColWidthActiveIni[dgActive.ColumnCount];
            else
               oDgActColMenu.Width= iaColWidthActiveIni[oDgActColMenu.Index];
         } else if (sClicked == "全列幅を既定に戻す") {
            dgActive.RowHeadersWidth= iaColWidthActiveIni[dgActive.ColumnCount];
            // Hidden columns keep their current width.
            foreach (DataGridViewColumn oCol in dgActive.Columns) {
               if (oCol.Visible)
                  oCol.Width= iaColWidthActiveIni[oCol.Index];
            }
         } else if (sClicked == "あふれ時 ... 表示 値") {
            bEllipsis= !bEllipsis;
            dgActive.Refresh();
         } else if (sClicked == "あふれ時 ... 表示 見出し") {
            bEllipsisHeader= !bEllipsisHeader;
            // The top-left and visible header cells are invalidated so they repaint with the new
            // ellipsis setting.
            dgActive.InvalidateCell(dgActive.TopLeftHeaderCell);
            foreach (DataGridViewColumn oCol in dgActive.Columns) {
               if (oCol.Visible)
                  dgActive.InvalidateCell(oCol.HeaderCell);
            }
         } else if (sClicked == "全列順を既定に戻す") {
            DataGridViewColumnCollection oCols= dgActive.Columns;
            for (int i= 0; i < dgActive.ColumnCount; i++)
               oCols[i].DisplayIndex= i;
         } else if (sClicked == "並べ替えを色で表示") {
            // Shift opens the three sort color pickers and leaves the on/off state unchanged;
            // otherwise the state becomes the opposite of the item's check mark.
            if (eMod == Keys.Shift) {
               SetColor(ref oColorAscending, "並べ替え・昇順の色");
               SetColor(ref oColorDescending, "並べ替え・降順の色");
               SetColor(ref oColorPause, "並べ替え・一時停止の色");
               return;
            }
            SetColorSort(!((ToolStripMenuItem)e.ClickedItem).Checked);
         } else if (sClicked.StartsWith("列幅調節") || sClicked.StartsWith("全列幅調節")) {
            // Options come from the item text: a suffix for the header and shown-value modes, and
            // a leading '全' for all columns.
            bool bWithHeader= sClicked.EndsWith("見出し含む");
            bool bShownValue= sClicked.EndsWith("表示値");
            bool bAllCols= sClicked[0] == '全';
            bool bShift= eMod == Keys.Shift;
            if (bAllCols) {
               // The all-columns case tests only bExtendActive, while the hide and show cases
               // above also require bExtActCols.
               int iCount= bExtendActive ? dgActive.ColumnCount : coDate.Index + 1;
               for (int i= 0; i < iCount; i++) {
                  DataGridViewColumn oCol= dgActive.Columns[i];
                  if (oCol.Visible)
                     DgActSetColumnWidth(oCol, bShownValue, bWithHeader, bShift);
               }
            } else if (oDgActColMenu == null)
               DgActSetRowHdrWidth(bShownValue, bWithHeader, bShift);
            else
               DgActSetColumnWidth(oDgActColMenu, bShownValue, bWithHeader, bShift);
         } else
            MsgBoxA.MBox("ctMenu_ItemClicked(): eMenu ActColHeader 未作成: " + sClicked);
      }

      /// <summary>
      /// Handles the chart menus. The chart is found from the panel that opened the menu, and iObj
      /// selects which colour bSetChartColor edits: 0 for foreground, 1 for background, 2 for the
      /// hot colour.
      /// </summary>
      private void ChartMenuClicked(ToolStripItemClickedEventArgs e, string sClicked, Keys eMod) {
         StripChartEx chart= ChartFromPanel((Panel)ctActiveSourceControl);
         int iObj= 0;
         bool bStat= sClicked.EndsWith(csMenuChartStat);
         bool bFreq= !bStat && sClicked.EndsWith(csMenuChartFreq);
         if (bStat || bFreq) {
            bool bShift= eMod == Keys.Shift;
            CStat oStat= (CStat)e.ClickedItem.Tag;
            // The statistics or spectrum window is owned by the system panel while it is visible,
            // otherwise by this form.
            IWin32Window oOwner= oSysState == null || !oSysState.Visible ? (IWin32Window)this : oSysState;
            // CPU, memory and commit charts keep "%" and a factor of 1; for the other charts the
            // unit is the last four characters of the scale text, and the factor is 1 divided by
            // the scale unit.
            bool bPercent= chart == chartCpu || chart == chartPhys || chart == chartCommit;
            string sUnit= "%";
            double dCoef= 1d;
            if (!bPercent) {
               int iScale= chart.ScaleIndex;
               // ScaleIndex 0 and 1 both read entry 0, and each higher index reads the entry one
               // below it. With a ScaleUnit of 1000 the factor becomes 0.001.
               if (iScale > 0)
                  iScale--;
               string sScale= StripChartEx.ScaleTxt[iScale];
               sUnit= sScale.Substring(sScale.Length - 4);
               dCoef= 1d / StripChartEx.ScaleUnit[iScale];
            }
            if (bStat)
               new ufStatistics().ChartStatistics(oOwner, oStat.Chart, oStat.Data, null, oStat.Name, sUnit, bShift, tmUpdateView.Interval, dCoef);
            else
               new ufFourier().ChartFourier(oOwner, oStat.Chart, oStat.Data, oStat.Name, sUnit, bShift, tmUpdateView.Interval, dCoef);
            return;
         }
         if (sClicked.EndsWith("グラフの値をコピーする")) {
            StringBuilder sbData= new StringBuilder(256);
            // Shift copies all data. Control copies the CPU chart, unless the panel is shown
            // without CPU in its chart set, followed by each non-empty system or right-side chart,
            // separated by CRLF.
            bool bAllData= eMod.HasFlag(Keys.Shift);
            if (eMod.HasFlag(Keys.Control)) {
               if (!bSysState || (CSysState.Chart & EChart.CPU) != 0)
                  CopyChartData(chartCpu, sbData, bAllData);
               if (bSysState) {
                  foreach (StripChartEx oChart in chartRights) {
                     if (IsSysChart(oChart) && oChart.DataCount != 0) {
                        sbData.Append("\r\n");
                        CopyChartData(oChart, sbData, bAllData);
                     }
                  }
               } else if (chartRight.DataCount != 0) {
                  sbData.Append("\r\n");
                  CopyChartData(chartRight, sbData, bAllData);
               }
            } else
               CopyChartData(e.ClickedItem.Tag as StripChartEx, sbData, bAllData);
            return;
         }
         // The specific colour items are tested before the general "の色を設定する" suffix, because that
         // suffix would otherwise catch them too. The first group sets ForeColor0, the second
         // ForeColor1, and the rest set ForeColor.
         if (sClicked == "CPU を表示する")
            SetChartShow(EDispItem.None, chartCpu);
         else if (sClicked == "メモリーを表示する")
            SetChartShow(EDispItem.Phys, chartPhys);
         else if (sClicked == "コミットを表示する")
            SetChartShow(EDispItem.Commit, chartCommit);
         else if (sClicked == "入出力を表示する")
            SetChartShow(EDispItem.Io, chartIo);
         else if (sClicked == "ディスクを表示する")
            SetChartShow(EDispItem.Disk, chartDisk);
         else if (sClicked == "ネットを表示する")
            SetChartShow(EDispItem.Net, chartNet);
         else if (sClicked == "CPU User の色を設定する" || sClicked == "入力の色を設定する" || sClicked == "読み込みの色を設定する" || sClicked == "受信の色を設定する")
            bSetChartColor(ref chart.ForeColor0, chart, iObj, sClicked, eMod);
         else if (sClicked == "CPU Kernel の色を設定する" || sClicked == "出力の色を設定する" || sClicked == "書き込みの色を設定する" || sClicked == "送信の色を設定する")
            bSetChartColor(ref chart.ForeColor1, chart, iObj, sClicked, eMod);
         else if (sClicked.EndsWith("の色を設定する"))
            bSetChartColor(ref chart.ForeColor, chart, iObj, sClicked, eMod);
         else if (sClicked.EndsWith("背景色を設定する")) {
            iObj= 1;
            // Once a background colour has been set, the panel's text and title colours are
            // updated to match.
            if (bSetChartColor(ref chart.BackColor, chart, iObj, sClicked, eMod) && oSysState != null)
               oSysState.SetTextAndTitleColor(chart.Chart);
         } else if (sClicked.EndsWith("先端色を設定する")) {
            iObj= 2;
            bSetChartColor(ref chart.HotColor, chart, iObj, sClicked, eMod);
         } else if (sClicked == "システム状況パネルを表示する")
            SysPanelMenuSelected();
         else if (CMy.DevEnv)
            MsgBoxA.MBox("ctMenu_ItemClicked() Chart menu: 未作成 :" + sClicked);
      }

      private void WatchMenuClicked(string sClicked, Keys eMod) {
         // Parent items return without doing anything.
         if (sClicked == "ステータス履歴項目最大数" || sClicked == "グラフ横分割数" || sClicked == "グラフのレベル線太さ" || sClicked == "メール本文")
            return;
         // The system watch is the target while it is visible, otherwise the process watch, and
         // the matching settings object is used.
         bool bSys= oWatchSys != null && oWatchSys.Visible;
         ufWatch oWatch= bSys ? oWatchSys : oWatchProc;
         if (sClicked == "ステータス履歴をコピーする")
            oWatch.CopyStatus();
         else if (sClicked == "開始時にステータス履歴を空にする") {
            CWatchStg oStg= bSys ? oWatchSysStg : oWatchProcStg;
            oStg.ClearLog= !oStg.ClearLog;
         } else if (sClicked == "直ちにステータス履歴を空にする")
            oWatch.ClearStatusLog();

         // A second, separate chain, so these texts are checked even after the status items above.
         if (sClicked == "開始時にグラフの値を空にする") {
            CWatchStg oStg= bSys ? oWatchSysStg : oWatchProcStg;
            oStg.ClearData= !oStg.ClearData;
         } else if (sClicked == "直ちにグラフの値を空にする") {
            oWatch.ClearChartData();
            if (bSys)
               bWatchDataClear= true;
         } else if (sClicked == csMenuChartStat || sClicked == csMenuChartFreq) {
            bool bFreq= sClicked == csMenuChartFreq;
            bool bShift= eMod == Keys.Shift;
            Library.StripChartDbl chart= bSys ? chartWatchSys : chartWatchProc;
            object oType= oWatch.oaWatchType[bSys ? oWatchSysStg.Watch : oWatchProcStg.Watch];
            string sName= oWatch.cmWatch.SelectedItem.ToString();
            // A UnitCoef of 0 means no scaling, so the factor is 1.
            double dCoef= oWatch.oWatchStg.UnitCoef == 0 ? 1d : oWatch.dUnitCoef;
            if (!bFreq)
               new ufStatistics().ChartStatistics(oWatch, chart, 0, oType, sName, oWatch.UnitText, bShift, oWatch.dataLastInterval, dCoef);
            else
               new ufFourier().ChartFourier(oWatch, chart, 0, sName, oWatch.UnitText, bShift, oWatch.dataLastInterval, dCoef);
         } else if (sClicked == "グラフの値をコピーする") {
            // Clipboard errors are ignored.
            try {
               Clipboard.SetText(oWatch.ChartDataString(eMod == Keys.Shift));
            } catch {
            }
         } else if (sClicked == "メール設定を読み込む")
            oWatch.LoadMailStg(bSys ? oWatchProc : oWatchSys);
      }

      private void MonitorMenuClicked(ToolStripItemClickedEventArgs e, string sClicked, Keys eMod) {
         ctActive.Close();
         // The item's Tag holds the CMoni that links the monitor form and the monitor item the
         // menu was opened on.
         CMoni oMoni= e.ClickedItem.Tag as CMoni;
         ufMonitor fMonitor= oMoni.Form;
         if (sClicked == "項目を追加する") {
            fMonitor.AddItem(oMoni.Item);
         } else if (sClicked == "項目を削除する") {
            fMonitor.RemoveItem(oMoni.Item);
         } else if (sClicked == "全グラフの値を消去する") {
            foreach (CMoniItem oItem in fMonitor.oMonitor.Items)
               fMonitor.ClearCurAndChart(oItem, false);
            // bMoniDataClear is set after every item's current value and chart have been cleared.
            fMonitor.bMoniDataClear= true;
            fMonitor.ShowMessage("全グラフの値を消去しました。", true, false);
         } else if (sClicked == csMenuChartStat || sClicked == csMenuChartFreq) {
            bool bFreq= sClicked == csMenuChartFreq;
            bool bShift= eMod == Keys.Shift;
            CMoniItem oItem= oMoni.Item;
            object oType= fMonitor.oaMoniType[oItem.Monitor];
            string sName= (string)oItem.cmMonitor.SelectedItem;
            string sUnit= oItem.Unit;
            // As for watches, a UnitCoef of 0 gives a factor of 1.
            double dCoef= oItem.UnitCoef == 0 ? 1d : oItem.dUnitCoef;
            if (!bFreq)
               new ufStatistics().ChartStatistics(fMonitor, oItem.Chart, 0, oType, sName, sUnit, bShift, fMonitor.dataLastInterval, dCoef);
            else
               new ufFourier().ChartFourier(fMonitor, oItem.Chart, 0, sName, sUnit, bShift, fMonitor.dataLastInterval, dCoef);
         } else if (sClicked.EndsWith("色を設定する")) {
            ctActive.Close();
            CMoniItem oMoniItem= oMoni.Item;
            Library.StripChartDbl chart= oMoniItem.Chart;
            int iIndex= fMonitor.oMonitor.Items.FindIndex(oItem => oItem == oMoniItem);
            // The leading word of the text picks the colour: "値の" gives 0 for foreground, "背景"
            // gives 1 for background, and anything else gives 2 for the hot colour.
            int iObj= sClicked.StartsWith("値の") ? 0 : sClicked.StartsWith("背景") ? 1 : 2;
            bool bAllCharts= eMod == Keys.Shift;
            // The title keeps the item text up to "を設定する", so "背景色を設定する" gives "背景色", and the
            // chart number is the item's position in Items.
            string sTitle= "モニタ " + (bAllCharts ? "全グラフ" : string.Format("グラフ {0}", iIndex)) + "： " + sClicked.Substring(0, sClicked.IndexOf("を設定する"));
            bool bSet;
            MoniColorMenu oColorMenu= new MoniColorMenu { moi= oMoniItem, title= sTitle, chart= chart };
            MenuClickState oClick= new MenuClickState { owner= this, sClicked= sClicked, eMod= eMod };
            if (iObj == 0)
               bSet= oColorMenu.PickColor(ref chart.ForeColor, ref oClick);
            else if (iObj == 1)
               bSet= oColorMenu.PickColor(ref chart.BackColor, ref oClick);
            else
               bSet= oColorMenu.PickColor(ref chart.HotColor, ref oClick);
            // With Shift, the chosen colour is copied to every other chart, but only when the
            // picker reports a change and there is more than one item.
            if (bAllCharts && bSet && fMonitor.oMonitor.Items.Count > 1) {
               foreach (CMoniItem oItem in fMonitor.oMonitor.Items) {
                  Library.StripChartDbl oOther= oItem.Chart;
                  if (oOther == chart)
                     continue;
                  if (iObj == 0)
                     UpdateChartValue(ref oOther.ForeColor, ref chart.ForeColor, oOther);
                  else if (iObj == 1)
                     UpdateChartValue(ref oOther.BackColor, ref chart.BackColor, oOther);
                  else
                     UpdateChartValue(ref oOther.HotColor, ref chart.HotColor, oOther);
               }
            }
         } else if (sClicked == "グラフの値をコピーする") {
            // Shift copies all data; Control copies every chart, and it counts only when there is
            // more than one item.
            bool bAllData= (eMod & Keys.Shift) == Keys.Shift;
            bool bAllCharts= fMonitor.oMonitor.Items.Count > 1 && (eMod & Keys.Control) == Keys.Control;
            // Clipboard errors are ignored.
            try {
               if (bAllCharts) {
                  StringBuilder sbData= new StringBuilder(2048);
                  for (int i= 0; i < fMonitor.oMonitor.Items.Count; i++) {
                     if (i != 0)
                        sbData.Append("\r\n");
                     sbData.Append(fMonitor.ChartDataString(fMonitor.oMonitor.Items[i], bAllData));
                  }
                  Clipboard.SetText(sbData.ToString());
               } else
                  Clipboard.SetText(fMonitor.ChartDataString(oMoni.Item, bAllData));
            } catch {
            }
         } else if (sClicked == "値を平均する") {
            CMonitor oMonitor= fMonitor.oMonitor;
            // Asks whether to switch averaging on or off. On OK it toggles Continue, clears each
            // item with true, reports the change, and calls SetMonitorObject to apply it; Cancel
            // leaves everything unchanged.
            string sAction= oMonitor.Continue ? "解除" : "設定";
            string sAsk= "「" + sClicked + "」を" + sAction + "します。\r\n(グラフの値は消去します)";
            if (MsgBoxA.MBox(fMonitor, sAsk, MsgBoxA.MBBtns.OKCancel) == DialogResult.OK) {
               oMonitor.Continue= !oMonitor.Continue;
               foreach (CMoniItem oItem in oMonitor.Items)
                  fMonitor.ClearCurAndChart(oItem, true);
               fMonitor.ShowMessage("「値を平均する」を" + sAction + "しました。", true, false);
               fMonitor.SetMonitorObject();
            }
         }
      }
   } // class ufWellaRex : Form
} // namespace WellaRex
