/*
 * Confirmation dialog for a scheduled action: the caller constructs it with a window title, calls
 * SetupSchedule with the action name and a timeout in seconds, then shows it. The form ends with
 * OK when the user confirms, Cancel when the user declines, or Ignore when the countdown reaches
 * its deadline. With a positive timeout, a one-second timer compares the clock against the fixed
 * deadline dTimeup, refreshes the remaining-seconds text, and closes the form on expiry.
 * FormClosing stops and disposes that timer however the dialog ends.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace WellaRex {
   #region 予約

   //=== 予約
   internal class ufSchedule : Form {
      #region --- 宣言
      //+++
      //+++ インスタンス変数
      //+++

      private DateTime dTimeup;
      /// <summary>
      /// Created only by SetupSchedule when the timeout is positive; it stays null otherwise.
      /// </summary>
      internal Timer tmTimeout;

      //+++
      //+++ Windows フォーム デザイナで必要な変数
      //+++
      private IContainer components;
      private Button btOk;
      private Button btCancel;
      private Label laSchedule;
      private Label laSchedule2;
      private Panel panel1;
      internal PictureBox pbIcon;
      private Label label1;

      #endregion --- 宣言

      #region --- 初期化
      //+++
      //+++ 初期設定
      //+++

      internal ufSchedule(string sMyName)
      {
         //+++ Windows フォーム デザイナ サポートに必要お話。
         InitializeComponent();

         TopMost = true;
         this.Text = sMyName;
      }

      /// <summary>本体から渡された情報を検査し、ウィンドウの設定を行う</summary>
      /// <param name="sMode">動作の名称</param>
      /// <param name="dTimeout">動作が開始するまでの秒数</param>
      internal void SetupSchedule(string sMode, decimal dTimeout)
      {
         // 予約モードを表示
         laSchedule.Text = "予約された " + sMode + " を実行します。";

         // タイムアウトの設定
         int ilDTimeout = (int)(dTimeout * 1000.0M);
         // The decimal is converted to milliseconds and truncated. For example, 0.0004 s becomes
         // 0.4 ms, which truncates to 0, so no countdown starts, and any negative value is treated
         // the same way. A value of 0.5 becomes 500 and starts a countdown.
         if (ilDTimeout <= 0) {
            // 予約はそのまま
            laSchedule2.Text = "応答するまで、予約は実行されません。";

         } else {
            // ダイアログの終了時刻計算
            DateTime dTimenow = DateTime.Now;
            // The deadline uses the original decimal seconds, so a fractional part such as 10.5 s
            // is kept.
            dTimeup = dTimenow.AddSeconds((double)dTimeout);
            // Filling the label now avoids showing the designer text "xxx" until the first tick,
            // one second later.
            UpdateDialogMessage(dTimenow);

            // タイムアウト作動用タイマーの設定
            tmTimeout = new Timer();
            tmTimeout.Tick += new EventHandler(this.TimeoutTick);
            tmTimeout.Interval = 1000;

            // ダイアログが自然に終了しないように
            DialogResult = DialogResult.None;

            // タイムアウト動作開始
            tmTimeout.Start();
         }
      }

      #endregion --- 初期化

      #region --- イベント

      /// <summary>設定された時間が 1秒 経過</summary>
      private void TimeoutTick(object sender, System.EventArgs e)
      {
         // Measuring against the wall clock, rather than counting ticks, keeps late or skipped
         // ticks from stretching the countdown.
         DateTime dNow = DateTime.Now;

         // 終了時刻を経過していたら終了
         if (dNow >= dTimeup) {
            // タイマーを終了させる
            tmTimeout.Stop();

            // ダイアログが自然に終了
            DialogResult = DialogResult.Ignore;
            // Ignore lets the caller tell an expired countdown apart from an explicit OK.
            Close();

         } else {
            UpdateDialogMessage(dNow);
         }
      }

      /// <summary>指定された時刻まで、表示を更新する</summary>
      /// <param name="dNow">現在の時刻</param>
      private void UpdateDialogMessage(DateTime dNow)
      {
         StringBuilder oMessage = new StringBuilder();

         // The "#,##0" format rounds to whole seconds with group separators, so 9.6 s remaining
         // shows as 10 and 1234.4 s as 1,234.
         oMessage.Append("応答がない場合、あと ")
                 .Append(dTimeup.Subtract(dNow).TotalSeconds.ToString("#,##0"))
                 .Append(" 秒で開始します。");

         laSchedule2.Text = oMessage.ToString();
      }

      /// <summary>OK ボタン押下</summary>
      private void btOk_Click(object sender, EventArgs e)
      {
         // OK ボタンを押したので、Pass する
         DialogResult = DialogResult.OK;
         Close();
      }

      /// <summary>キャンセル ボタン押下</summary>
      private void btCancel_Click(object sender, EventArgs e)
      {
         // ボタンを押したので、NoPass する
         DialogResult = DialogResult.Cancel;
         Close();
      }

      /// <summary>ダブル クリック</summary>
      private void ufSchedule_DoubleClick(object sender, EventArgs e)
      {
         // Double-clicking the form background switches it in or out of always-on-top.
         TopMost = !TopMost;
      }

      /// <summary>フォームが終了する前に</summary>
      private void ufSchedule_FormClosing(object sender, FormClosingEventArgs e)
      {
         // The null check covers dialogs opened with a timeout of zero or less, where no timer was
         // created. The timer is not in components, so it is released here.
         if (tmTimeout != null) {
            tmTimeout.Stop();
            tmTimeout.Dispose();
         }
      }

      /// <summary>表示</summary>
      private void ufScheduleShown(object sender, EventArgs e)
      {
         // Tags this window's handle as ufSchedule through the shared helper.
         WellaRex.SetUSERDATA(this.Handle, EUserData.ufSchedule);
      }
      #endregion --- イベント

      #region --- Windows フォーム デザイナー

      //+++
      //+++ Windows フォーム デザイナーが生成したコードを以下に示します
      //+++

      /// <summary>使用中のリソースをすべてクリーンアップします。</summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing) {
            if (components != null) {
               components.Dispose();
            }
         }
         base.Dispose(disposing);
      }

      #region Windows フォーム デザイナで生成されたコード

      ///<summary>デザイナ サポートに必要なメソッドです。
      /// このメソッドの内容をコード エディタで変更しないでください。</summary>
      private void InitializeComponent()
      {
         this.btOk = new System.Windows.Forms.Button();
         this.btCancel = new System.Windows.Forms.Button();
         this.laSchedule = new System.Windows.Forms.Label();
         this.laSchedule2 = new System.Windows.Forms.Label();
         this.panel1 = new System.Windows.Forms.Panel();
         this.pbIcon = new System.Windows.Forms.PictureBox();
         this.label1 = new System.Windows.Forms.Label();
         this.panel1.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
         this.SuspendLayout();
         // 
         // btOk
         // 
         this.btOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
         this.btOk.Location = new System.Drawing.Point(160, 11);
         this.btOk.Name = "btOk";
         this.btOk.Size = new System.Drawing.Size(78, 28);
         this.btOk.TabIndex = 0;
         this.btOk.Text = "OK";
         this.btOk.UseVisualStyleBackColor = true;
         this.btOk.Click += new System.EventHandler(this.btOk_Click);
         // 
         // btCancel
         // 
         this.btCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
         this.btCancel.Location = new System.Drawing.Point(244, 11);
         this.btCancel.Name = "btCancel";
         this.btCancel.Size = new System.Drawing.Size(78, 28);
         this.btCancel.TabIndex = 0;
         this.btCancel.Text = "キャンセル";
         this.btCancel.UseVisualStyleBackColor = true;
         this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
         // 
         // laSchedule
         // 
         this.laSchedule.AutoSize = true;
         this.laSchedule.Location = new System.Drawing.Point(69, 22);
         this.laSchedule.Name = "laSchedule";
         this.laSchedule.Size = new System.Drawing.Size(28, 15);
         this.laSchedule.TabIndex = 1;
         this.laSchedule.Text = "xxx";
         // 
         // laSchedule2
         // 
         this.laSchedule2.AutoSize = true;
         this.laSchedule2.Location = new System.Drawing.Point(69, 41);
         this.laSchedule2.Name = "laSchedule2";
         this.laSchedule2.Size = new System.Drawing.Size(28, 15);
         this.laSchedule2.TabIndex = 2;
         this.laSchedule2.Text = "xxx";
         // 
         // panel1
         // 
         this.panel1.BackColor = System.Drawing.SystemColors.Control;
         this.panel1.Controls.Add(this.btCancel);
         this.panel1.Controls.Add(this.btOk);
         this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.panel1.Location = new System.Drawing.Point(0, 103);
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(333, 48);
         this.panel1.TabIndex = 3;
         // 
         // pbIcon
         // 
         this.pbIcon.Location = new System.Drawing.Point(21, 21);
         this.pbIcon.Name = "pbIcon";
         this.pbIcon.Size = new System.Drawing.Size(32, 32);
         this.pbIcon.TabIndex = 4;
         this.pbIcon.TabStop = false;
         // 
         // label1
         // 
         this.label1.AutoSize = true;
         this.label1.Location = new System.Drawing.Point(69, 66);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(176, 15);
         this.label1.TabIndex = 5;
         this.label1.Text = "［OK］を押すと直ぐに開始します。";
         // 
         // ufSchedule
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
         this.AutoScaleMode = AutoScaleMode.Dpi;
         this.AutoSize = true;
         this.BackColor = System.Drawing.SystemColors.Window;
         this.ClientSize = new System.Drawing.Size(333, 151);
         this.Controls.Add(this.label1);
         this.Controls.Add(this.pbIcon);
         this.Controls.Add(this.panel1);
         this.Controls.Add(this.laSchedule2);
         this.Controls.Add(this.laSchedule);
         this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
         this.FormBorderStyle = FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "ufSchedule";
         this.ShowInTaskbar = false;
         this.Text = "WellaRex";
         this.TopMost = true;
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ufSchedule_FormClosing);
         this.Shown += new System.EventHandler(this.ufScheduleShown);
         this.DoubleClick += new System.EventHandler(this.ufSchedule_DoubleClick);
         this.panel1.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();

      }
      #endregion Windows フォーム デザイナで生成されたコード
      #endregion --- Windows フォーム デザイナー
   }
   #endregion 予約
}
