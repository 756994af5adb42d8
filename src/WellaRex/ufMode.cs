/*
 * Action-picker window with six buttons held in oaBtn in the order standby, hibernate, logoff,
 * reboot, shutdown, power off. Clicking a button stores its index in WellaRex.nMode and closes
 * the form. The same index selects the button's image from ufWellaRex.This.oIcons, so the array
 * order, the icon order and the meaning of nMode must stay aligned. The standby button can first
 * show a modern standby notice, controlled by the shared flags ufWellaRex.bAoAc and bAoAcMsg.
 * Button images are generated in the constructor and released in Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WellaRex {
   #region 画面
   //=== ufMode
   internal class ufMode : Form {
      #region --- 宣言
      //+++ インスタンス変数

      private Button[] oaBtn;
      //+++
      //+++ Windows フォーム デザイナで必要な変数
      //+++
      private System.ComponentModel.IContainer components;
      private Button btStandby;
      private Button btHibernate;
      private Button btLogoff;
      private Button btReboot;
      private Button btShutdown;
      private Label laDescription;
      private Button btPowerOff;
      private Label laInstruction;
      private PictureBox pbIcon;
      private Button btHelp;
      private ToolTip ttGeneral;

      #endregion --- 宣言

      #region --- 初期化
      //+++ 初期設定
      //++++++++++++++++++++++++++++

      internal ufMode()
      {
         // Windows フォーム デザイナ サポートに必要
         InitializeComponent();

         // 初期化
         // Button を配列に入れる
         oaBtn = new Button[] { btStandby, btHibernate, btLogoff, btReboot, btShutdown, btPowerOff };

         // ウィンドウ名
         this.Text = WellaRex.sMyName;

         // ツール チップの設定
         ttGeneral.SetToolTip(btHelp, WellaRex.sProductName + " の説明書を開きます。");
         ttGeneral.SetToolTip(btStandby, "コンピュータをスタンバイ（スリープ）状態にします。");
         ttGeneral.SetToolTip(btHibernate, "コンピュータを休止状態（主メモリの内容を\r\nディスクに退避して電源を切）にします。");
         ttGeneral.SetToolTip(btLogoff, "ログアウト、サインアウトとも呼ばれます。");
         ttGeneral.SetToolTip(btReboot, "コンピュータを再起動します。");
         ttGeneral.SetToolTip(btShutdown, "コンピュータを停止します。");
         ttGeneral.SetToolTip(btPowerOff, "コンピュータを停止して電源を切ります。");
         ttGeneral.SetToolTip(pbIcon, "（参考）\r\nこの画面を省略して直接本体を表示させることができます。\r\nまた、本体でも動作を変更できます。\r\n詳しくは説明書（ヘルプ）を参照ください。");

         // 画像の配置
         pbIcon.Image = Properties.Resources.IO48.ToBitmap();

         // 画像設定
         Icon[] oIcons = ufWellaRex.This.oIcons;
         int ciIconSize = ufWellaRex.ciIconSize;
         // Assumes oIcons holds at least as many entries as oaBtn, one per button in the same
         // order.
         for (int i = 0; i < oaBtn.Length; i++) {
            Button oBtn = oaBtn[i];
            // 32ピクセルアイコンからボタンに表示する48ピクセルの画像を生成する
            Bitmap oBitmap = new Bitmap(ciIconSize, ciIconSize);
            // Each icon is redrawn onto a new ciIconSize square bitmap with bicubic interpolation.
            // The temporary bitmap from ToBitmap is disposed, but oBitmap is not, because the
            // button keeps using it until Dispose.
            using (Graphics oG = Graphics.FromImage(oBitmap)) {
               using (Bitmap oBitmap32 = oIcons[i].ToBitmap()) {
                  oG.InterpolationMode = InterpolationMode.HighQualityBicubic;
                  oG.DrawImage(oBitmap32, 0, 0, ciIconSize, ciIconSize);
                  oBtn.Image = oBitmap;
               }
            }
         }
      }
      #endregion --- 初期化

      #region --- イベント
      //+++ イベント
      //++++++++++++++++++++++++

      /// <summary>ボタン押下</summary>
      private void btButton_Click(object sender, EventArgs e)
      {
         // Only the standby button can show the notice, and only while both shared flags are true.
         if (sender.Equals(btStandby)) {
            // ボタンがスタンバイで、Windows 8.1以上で、最初の一回だけ案内するオプションが
            // オンである時に
            if (ufWellaRex.bAoAc && ufWellaRex.bAoAcMsg) {
               // 初回案内を行う

               switch (Library.MsgBoxA.MBox(this,
                     "参考： この PC はモダン（コネクテッド）スタンバイに対応しています"
                     + "。スタンバイを要求すると画面は消えますが、活動は直ぐには停止しません。"
                     + "（直ぐに活動を停止させたい場合は［休止］などを選びます）"
                     + "\r\n\r\n"
                     + "モダン・スタンバイで、今後このメッセージを表示しないようにしますか？"
                     + "\r\n［はい］モダン・スタンバイで今後表示しない"
                     + "\r\n［いいえ］モダン・スタンバイで今後も表示する"
                     + "\r\n［キャンセル］キャンセルする",
                     Library.MsgBoxA.MBBtns.YesNoCancel)) {

               // Yes clears the shared bAoAcMsg flag so the notice is not shown again, then
               // continues to the index lookup below.
               case DialogResult.Yes:
                  // 初回アクセス以外のモダン・スタンバイへのアクセス時は行わない
                  ufWellaRex.bAoAcMsg = false;
                  // 動作の確認
                  break;

               case DialogResult.No:
                  // 動作の確認
                  break;

               // Cancel, or any other result, returns before nMode is set, so the window stays
               // open with the previous mode unchanged.
               default:
                  // キャンセル（終了）
                  return;
               }
            }
         }

         // どのボタンがクリックされたか
         for (int i = 0; i < oaBtn.Length; i++) {
            // The matching position becomes the mode: btReboot is oaBtn[3], so clicking it sets
            // nMode to 3.
            if (sender.Equals(oaBtn[i])) {
               // 設問に、ボタンで指定された値を登録
               WellaRex.nMode = i;

               // 終了
               Close();
               break;
            }
         }
      }

      /// <summary>ヘルプ ボタン押下</summary>
      private void btHelp_Click(object sender, EventArgs e)
      {
         // Passes the form's Name, "ufMode", to the help viewer.
         WellaRex.ShowHelp(this.Name);
      }

      private void ufMode_DoubleClick(object sender, EventArgs e)
      {
         this.TopMost = !TopMost;
      }

      private void ufMode_Shown(object sender, EventArgs e)
      {
         // Registers this window's handle with the ufMode tag, then processes queued window
         // messages right away.
         WellaRex.SetUSERDATA(this.Handle, EUserData.ufMode);
         Application.DoEvents();
      }
      #endregion --- イベント

      #region --- Windows フォーム デザイナー

      //+++
      //+++ Windows フォーム デザイナーが生成したコードを以下に示します
      //+++

      #region --- Dispose
      /// <summary>使用中のリソースをすべてクリーンアップします。</summary>
      protected override void Dispose(bool disposing)
      {
         // The button images are released before the container. components is always created in
         // InitializeComponent, so this branch runs whenever disposing is true.
         if (disposing) {
            if (components != null) {
               foreach (Button btn in oaBtn) {
                  btn.Image.Dispose();
               }
               components.Dispose();
            }
         }
         base.Dispose(disposing);
      }
      #endregion --- Dispose

      #region Windows フォーム デザイナで生成されたコード

      ///<summary>デザイナ サポートに必要なメソッドです。
      /// このメソッドの内容をコード エディタで変更しないでください。</summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ufMode));
         this.btStandby = new System.Windows.Forms.Button();
         this.btHibernate = new System.Windows.Forms.Button();
         this.btLogoff = new System.Windows.Forms.Button();
         this.btReboot = new System.Windows.Forms.Button();
         this.btShutdown = new System.Windows.Forms.Button();
         this.laDescription = new System.Windows.Forms.Label();
         this.btPowerOff = new System.Windows.Forms.Button();
         this.laInstruction = new System.Windows.Forms.Label();
         this.pbIcon = new System.Windows.Forms.PictureBox();
         this.btHelp = new System.Windows.Forms.Button();
         this.ttGeneral = new System.Windows.Forms.ToolTip(this.components);
         ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
         this.SuspendLayout();
         // 
         // btStandby
         // 
         this.btStandby.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.btStandby.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btStandby.Location = new System.Drawing.Point(73, 68);
         this.btStandby.Name = "btStandby";
         this.btStandby.Size = new System.Drawing.Size(86, 28);
         this.btStandby.TabIndex = 2;
         this.btStandby.Text = "　　 スタンバイ";
         this.btStandby.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btStandby.UseVisualStyleBackColor = true;
         this.btStandby.Click += new System.EventHandler(this.btButton_Click);
         // 
         // btHibernate
         // 
         this.btHibernate.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.btHibernate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btHibernate.Location = new System.Drawing.Point(166, 68);
         this.btHibernate.Name = "btHibernate";
         this.btHibernate.Size = new System.Drawing.Size(86, 28);
         this.btHibernate.TabIndex = 3;
         this.btHibernate.Text = "　　 休止";
         this.btHibernate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btHibernate.UseVisualStyleBackColor = true;
         this.btHibernate.Click += new System.EventHandler(this.btButton_Click);
         // 
         // btLogoff
         // 
         this.btLogoff.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.btLogoff.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btLogoff.Location = new System.Drawing.Point(73, 102);
         this.btLogoff.Name = "btLogoff";
         this.btLogoff.Size = new System.Drawing.Size(86, 28);
         this.btLogoff.TabIndex = 4;
         this.btLogoff.Text = "　　 ログオフ";
         this.btLogoff.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btLogoff.UseVisualStyleBackColor = true;
         this.btLogoff.Click += new System.EventHandler(this.btButton_Click);
         // 
         // btReboot
         // 
         this.btReboot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.btReboot.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btReboot.Location = new System.Drawing.Point(73, 136);
         this.btReboot.Name = "btReboot";
         this.btReboot.Size = new System.Drawing.Size(86, 28);
         this.btReboot.TabIndex = 5;
         this.btReboot.Text = "　　 再起動";
         this.btReboot.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btReboot.UseVisualStyleBackColor = true;
         this.btReboot.Click += new System.EventHandler(this.btButton_Click);
         // 
         // btShutdown
         // 
         this.btShutdown.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.btShutdown.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btShutdown.Location = new System.Drawing.Point(166, 136);
         this.btShutdown.Name = "btShutdown";
         this.btShutdown.Size = new System.Drawing.Size(86, 28);
         this.btShutdown.TabIndex = 6;
         this.btShutdown.Text = "　　 停止";
         this.btShutdown.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btShutdown.UseVisualStyleBackColor = true;
         this.btShutdown.Click += new System.EventHandler(this.btButton_Click);
         // 
         // laDescription
         // 
         this.laDescription.AutoSize = true;
         this.laDescription.Location = new System.Drawing.Point(71, 22);
         this.laDescription.Name = "laDescription";
         this.laDescription.Size = new System.Drawing.Size(191, 15);
         this.laDescription.TabIndex = 0;
         this.laDescription.Text = "確認してから、下記の動作を行います。";
         this.laDescription.DoubleClick += new System.EventHandler(this.ufMode_DoubleClick);
         // 
         // btPowerOff
         // 
         this.btPowerOff.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.btPowerOff.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btPowerOff.Location = new System.Drawing.Point(260, 136);
         this.btPowerOff.Name = "btPowerOff";
         this.btPowerOff.Size = new System.Drawing.Size(86, 28);
         this.btPowerOff.TabIndex = 7;
         this.btPowerOff.Text = "　　 電源切";
         this.btPowerOff.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btPowerOff.UseVisualStyleBackColor = true;
         this.btPowerOff.Click += new System.EventHandler(this.btButton_Click);
         // 
         // laInstruction
         // 
         this.laInstruction.AutoSize = true;
         this.laInstruction.Location = new System.Drawing.Point(71, 41);
         this.laInstruction.Name = "laInstruction";
         this.laInstruction.Size = new System.Drawing.Size(123, 15);
         this.laInstruction.TabIndex = 1;
         this.laInstruction.Text = "動作を指定してください。";
         this.laInstruction.DoubleClick += new System.EventHandler(this.ufMode_DoubleClick);
         // 
         // pbIcon
         // 
         this.pbIcon.BackColor = System.Drawing.Color.Transparent;
         this.pbIcon.InitialImage = null;
         this.pbIcon.Location = new System.Drawing.Point(15, 15);
         this.pbIcon.Name = "pbIcon";
         this.pbIcon.Size = new System.Drawing.Size(48, 48);
         this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
         this.pbIcon.TabIndex = 3;
         this.pbIcon.TabStop = false;
         this.pbIcon.DoubleClick += new System.EventHandler(this.ufMode_DoubleClick);
         // 
         // btHelp
         // 
         this.btHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btHelp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.btHelp.Location = new System.Drawing.Point(295, 6);
         this.btHelp.Name = "btHelp";
         this.btHelp.Size = new System.Drawing.Size(54, 25);
         this.btHelp.TabIndex = 8;
         this.btHelp.Text = "ヘルプ";
         this.btHelp.UseVisualStyleBackColor = true;
         this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
         // 
         // ttGeneral
         // 
         this.ttGeneral.AutoPopDelay = 5000;
         this.ttGeneral.InitialDelay = 500;
         this.ttGeneral.ReshowDelay = 100;
         // 
         // ufMode
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
         this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
         this.ClientSize = new System.Drawing.Size(355, 173);
         this.Controls.Add(this.btHelp);
         this.Controls.Add(this.pbIcon);
         this.Controls.Add(this.laInstruction);
         this.Controls.Add(this.laDescription);
         this.Controls.Add(this.btPowerOff);
         this.Controls.Add(this.btShutdown);
         this.Controls.Add(this.btReboot);
         this.Controls.Add(this.btLogoff);
         this.Controls.Add(this.btHibernate);
         this.Controls.Add(this.btStandby);
         this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "ufMode";
         this.Text = "WellaRex";
         this.TopMost = true;
         this.Shown += new System.EventHandler(this.ufMode_Shown);
         this.DoubleClick += new System.EventHandler(this.ufMode_DoubleClick);
         ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();

      }
      #endregion Windows フォーム デザイナで生成されたコード
      #endregion --- Windows フォーム デザイナー
   }
   #endregion 画面
}
