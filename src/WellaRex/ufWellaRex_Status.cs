/*
 * Part of the ufWellaRex form that turns power, schedule, capture and network state into status
 * text, popup windows and timer settings. ProcBattery reads oSysPowerSts to show or hide the
 * oBattery warning and refresh the oBattResume window. ProcTimerExecute reports through its ref
 * sStatus why execution is waiting, or arms tmWaitExecute once every condition is met. Messages
 * reach laStatus and the tray tooltip through WriteLabelStatus. State carried between calls lives
 * in form fields such as bBattery, dtBusy, sStatusPrev, dExecute and nUpdateInterval.
 */
using System;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows.Forms;

using Library;
using Win32Api;

namespace WellaRex
{
  partial class ufWellaRex
    {
    //****************************************************************************
    // バッテリー残量が '指定％' 以下かチェック
    private void ProcBattery()
      {
      float c = oSysPowerSts.BatteryLifePercent;

      // A negative value is taken as "no battery": cxNotBattery is checked and hidden, and the
      // return skips the warning and resume-window handling.
      if (c < 0) {
        // コンピュータ本体にバッテリがない
        cxNotBattery.CheckState = CheckState.Checked;
        cxNotBattery.Enabled    = false;
        cxNotBattery.Visible    = false;
        return;
        }

      // c is a fraction, rounded to a whole percent. For example 0.204 gives 20.4 + 0.5 = 20.9,
      // truncated to 20, which meets a threshold of 20; 0.206 gives 21, which does not.
      bool bThreshold = ((int)(c * 100d + 0.5) <= nudBattery.Value) ? true : false;

      // コンピュータ本体のバッテリがある
      if (bThreshold) {
        string
          sWork = c.ToString("P0");

        System.Text.StringBuilder
          sbSet = new("現在、");

        sbSet
          .Append((oSysPowerSts.BatteryChargeStatus & BatteryChargeStatus.Charging) != 0 ? "充電中 " : "残り ")
          .Append(c.ToString("P0"))
          .Append(" です。");

        string 
          sMsg = sbSet.ToString();

        // Assigns only when the text differs, so an unchanged message leaves the label alone.
        if (oBattery.laStatus.Text != sMsg)
          oBattery.laStatus.Text = sMsg;
        }

      // bBattery latches that the warning is showing, so it opens only once per drop below the
      // threshold. It closes only when the charge is back above the threshold and cxNotHide is
      // unchecked; otherwise it stays open and bBattery stays true.
      if (!bBattery) {
        if (bThreshold) {
          bBattery = true;

          oBattery.laDate.Text 
            = DateTime.Now.ToString("M/d (ddd) H:mm:ss");

          oBattery.laDetected.Text 
            = "バッテリ残量が " + nudBattery.Value.ToString() + "% 以下です。";

          oBattery.Show(this);
          oBattery.cxNotHide.Focus();
          }
        }
      else if (!bThreshold) {
        if (!oBattery.cxNotHide.Checked) {
          oBattery.Hide();
          bBattery = false;
          }
        }

      // The resume window is updated only while visible, and is hidden as soon as line power is
      // online.
      if (oBattResume.Visible) {
        if (oSysPowerSts.PowerLineStatus == PowerLineStatus.Online) {
          oBattResume.Hide();
          }
        else {
          string sWork = sBatteryRemain(c);

          if (oBattResume.laRemain.Text != sWork) 
            oBattResume.laRemain.Text = sWork;
          }
        }
      }
    
    //****************************************************************************
    // バッテリー残量表示文字列
    private string sBatteryRemain(float rRemain)
      {
      // P0 prints the fraction as a whole percent in the current culture, so 0.42 shows as 42.
      return string.Format("バッテリ容量は {0:P0} です。", rRemain);
      }

    #region 文言編集
    //****************************************************************************
    // タスク処理更新super
    private void AvertBusy()
      {
      AvertBusy(1);
      }

    //****************************************************************************
    // タスク処理更新
    private void AvertBusy(double dSecond)
      {
      DateTime 
        dtWork 
          = DateTime.Now.AddSeconds(dSecond);

      // dtBusy only moves later. With dtBusy at now+5s, AvertBusy(1) leaves it unchanged.
      if (dtWork > dtBusy)
        dtBusy = dtWork;
      else {
        // 稼動延期日時の方が先。何もしない
        }
      }

    private System.Drawing.Icon oGetIcon(string sPath)
      {
      if (WellaRex.DpiScaling) {
        nint hIcon = Win32Api.W32.ExtractIcon(hInstance, sPath, 0);
        // ExtractIcon returns 0 when there is no icon and 1 when the file is not an icon source;
        // both give null.
        if (hIcon == IntPtr.Zero || hIcon == new System.IntPtr(1))
          return null;

        Icon oIcon = (Icon)Icon.FromHandle(hIcon).Clone();
        // The native handle is destroyed after cloning, so the returned clone is the only icon
        // that is kept.
        Win32Api.W32.DestroyIcon(hIcon);
        return oIcon;
        }

      nint[] arhIcon = { IntPtr.Zero } ;
      // Asks for one small icon at index 0. A result of 0 means none was found; uint.MaxValue is
      // -1 seen as unsigned and also means failure.
      uint nCnt = Win32Api.W32.ExtractIconEx(sPath, 0, null, arhIcon, 1);
      if (nCnt == 0)
        return null;

      if (nCnt == uint.MaxValue)
        return null;

      System.Drawing.Icon oNewIcon 
        = (Icon)Icon.FromHandle(arhIcon[0]).Clone();
  
      Win32Api.W32.DestroyIcon(arhIcon[0]);
      return oNewIcon;
      }

    //****************************************************************************
    // 通常ステータスのレベルで、メッセージ表示（上書き確認なし）。
    internal void WriteLabelStatus(string sStatus, double dDuration)
      {
      dtStatus = DateTime.Now.AddSeconds(dDuration);
      WriteLabelStatus(sStatus);
      }

    //****************************************************************************
    // 通常ステータスのレベルで、メッセージ表示（上書き確認なし）。
    internal void WriteLabelStatus(string sStatus)
      {
      // sStatusPrev caches the last text, so repeating a message skips both the label write and
      // the tooltip refresh.
      if (sStatusPrev != sStatus) {
        laStatus.Text = sStatus;
        sStatusPrev = sStatus;
        WriteNotifyIconText();
        }
      }


    //****************************************************************************
    // notify trayの書き換え
    private void WriteNotifyIconText()
      {
      TipA.SetTooltip(niWellaRex, sTitle() + "\r\n" + laStatus.Text);
      }


    //****************************************************************************
    private void ProcTimerExecute(int iProc, bool bByTimer, ref string sStatus)
      {
      bool bWaitMode = tmWaitExecute.Enabled;
      decimal dUpdateView = nudUpdateView.Value;

      // A future schedule time only reports waiting. Once it has passed with cxSchedCond
      // unchecked, execution starts at once and the remaining conditions are skipped.
      if (bSchedule) {
        DateTime dPleaseExec = dpSchedule.Value;

        if (dPleaseExec > DateTime.Now) {
          // 日時指定
          sStatus = string.Format("{0} {1:M/d H:mm:ss} を待っています。", grSchedule.Text, dPleaseExec);
          return;
          }

        if (!cxSchedCond.Checked) {
          // 日時を指定した単独処理
          ExecuteImediate(null);
          return;
          }
        }

      double
        dCaptureLatest = (oCapture.DateCapture - DateTime.Now).TotalSeconds;

      // Interval is in milliseconds, so 500 compares against 0.5 seconds.
      if (dCaptureLatest > (tmUpdateView.Interval * 0.001)) {
        sStatus = "画像コピー " + dCaptureLatest.ToString("#,0") + " 秒前";
        if (tmUpdateView.Interval != 1000)
          nUpdateInterval = 1000;

        return;
        }

      // On an execute request, or when the timer is off, any pending wait is cancelled and the
      // view interval is restored unless this is schedule-only mode.
      if (iProc != 0 || !bEnableTimer) {
        // 実行要求、もしくはタイマー無効の場合
        if (!(bSchedule && !cxSchedCond.Checked)) {
          // 即時処理
          if (bWaitMode) {
            // 残処理完了確認待ち
            tmWaitExecute.Stop();
            }

          // 更新間隔はView更新間隔に戻す
          if (tmUpdateView.Interval != (int)(dUpdateView * 1000)) {
            nudUpdateView_ValueChanged(nudUpdateView, null);
            }

          if (iProc != 0)
            return;
          }
        } 

      if (!bWaitMode) { // 待機)モード開始判断

        if (bEnableTimer) {
          // View更新との整合性
          int i = 1000; // 既定1秒
          // Uses the smaller of one second and the view interval, for example 500 ms when
          // nudUpdateView is 0.5.
          if (i > dUpdateView * 1000)
            i = (int)(dUpdateView * 1000);

          if (tmUpdateView.Interval != i) 
            nUpdateInterval = i;
          }

        if (cxNetwork.Checked) {
          if (!(bSchedule && !cxSchedCond.Checked)) {

            if (NetworkInterface.GetIsNetworkAvailable()) {
              sStatus = "ネットワークの切断を待っています。";
              // Logs only when the label does not already hold this message, so a long wait is
              // logged once.
              if (laStatus.Text.IndexOf(sStatus) < 0) {
                oLog.bLog(sStatus);
                }

              return;
              }
            }
          } 

        // ここに来るには待機条件付き
        if (!bEnableTimer) {
          // 動作条件が整いました。タイマーは無効中です等
          sStatus = "動作条件が整いました。タイマーは無効中です。";
          return;
          }
        
        //待機時間計算
        int 
          nWaitMs = (int)(nudWaitTime.Value * 1000);

        // 待機モードを有効化。zero遅延もあるので、待機モード必須。
        tmWaitExecute.Interval 
          = Math.Max(1, nWaitMs);

        // Interval is at least 1 ms because a zero wait is allowed. dExecute keeps the planned
        // start time for the countdown below.
        tmWaitExecute.Start();
        dExecute = DateTime.Now.AddMilliseconds(nWaitMs);
        }


      // 待機モード中の場合の終了時刻表示
      if (tmWaitExecute.Enabled) {
        // "#,##0" rounds, so 3.6 seconds shows as 4. When the time has run out, sStatus is left
        // unchanged.
        double dSecond = dExecute.Subtract(DateTime.Now).TotalSeconds;

        if (dSecond > 0)
          sStatus = "あと " + dSecond.ToString("#,##0") + " 秒で動作を開始します。";
        }
      }


    #endregion
    }
}
