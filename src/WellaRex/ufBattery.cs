/*
 * A topmost dialog with an icon, date and status labels and a checkbox, which is hidden rather
 * than closed so the same instance can be shown again. Double-clicking any part toggles TopMost.
 */
using SM = System.Windows.Forms;
using Library;
using System;
using MB = Library.MsgBoxA;

namespace WellaRex {

    public partial class ufBattery : System.Windows.Forms.Form {
        /// <summary>高さ計測用に最初に非表示にするのを防ぐ</summary>
        internal bool bShown;

        /// <summary>
        /// ufBatteryクラスの初期化
        /// </summary>
        internal ufBattery() {
            InitializeComponent();
        }

        /// <summary>
        /// OKボタンで非表示
        /// </summary>
        private void btOK_Click(object sender, EventArgs e) {
            Hide();
        }

        /// <summary>
        /// フォームクローズイベント　ユーザー操作の場合は非表示にして閉じない
        /// </summary>
        private void ufBattery_FormClosing(object sender, SM.FormClosingEventArgs e) {
            Hide();
            if (e.CloseReason == SM.CloseReason.UserClosing) {
                e.Cancel = true;
            }
        }

        private void ufBattery_DoubleClick(object sender, EventArgs e) {
            TopMost = !TopMost;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void ufBattery_Load(object sender, EventArgs e) {
            // Load runs once, before the first display, so this flag stays true from then on.
            bShown = true;
        }

        private void ufBattery_Shown(object sender, EventArgs e) {
            // Runs once the window handle exists, which SetUSERDATA needs.
            WellaRex.SetUSERDATA(Handle, EUserData.ufBattery);
        }
    }
}
