/*
 * A borderless white 200 by 200 form that appears without taking focus from the active window, and
 * once shown, registers its window handle with WellaRex.SetUSERDATA under the EUserData.ufPanel
 * tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WellaRex {
   #region パネル

   //=== パネル
   public class ufPanel : Form {
      //++++++++++++++++++++
      //= 変数の宣言
      private System.ComponentModel.IContainer components;

      //++++++++++++++++++++
      //= 初期設定

      public ufPanel()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Returning true makes Windows Forms show this form without activating it, so whatever
      /// window had focus keeps keyboard input.
      /// </summary>
      protected override bool ShowWithoutActivation {
         get {
            // 本体がアクティブ状態に成らないように
            return true;
         }
      }

      /// <summary>
      /// Shown fires after the window exists, so Handle is valid here.
      /// </summary>
      private void ufPanel_Shown(object sender, EventArgs e)
      {
         // パネルの設定
         WellaRex.SetUSERDATA(this.Handle, EUserData.ufPanel);
      }
      #region Windows フォーム デザイナで生成されたコード

      //=== Dispose
      protected override void Dispose(bool disposing)
      {
         if (disposing) {
            if (components != null) {
               components.Dispose();
            }
         }
         base.Dispose(disposing);
      }

      #region Windows フォーム デザイナサポート用のメソッド

      //=== <summary>Designer サポートに必要なメソッドです。このメソッドの内容を
      //=== コード エディタで変更しないでください。</summary>
      private void InitializeComponent()
      {
         this.SuspendLayout();
         //
         // フォームのプロパティ
         //
         this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
         this.AutoScaleMode = AutoScaleMode.Dpi;
         this.BackColor = Color.White;
         this.ClientSize = new Size(200, 200);
         this.FormBorderStyle = FormBorderStyle.None;
         this.Name = "ufPanel";
         this.ShowInTaskbar = false;
         this.StartPosition = FormStartPosition.Manual;
         this.Text = "ufPanel";
         this.Shown += new EventHandler(this.ufPanel_Shown);
         this.ResumeLayout(false);
      }
      #endregion Windows フォーム デザイナサポート用のメソッド
      #endregion Windows フォーム デザイナで生成されたコード
   }
   #endregion パネル
}
