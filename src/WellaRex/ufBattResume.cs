/*
 * A topmost dialog with an icon and date, message and remaining-charge labels, hidden rather than
 * closed so the same instance can be shown again. Its handle is registered through SetUSERDATA
 * when it is first shown.
 */
using SM = System.Windows.Forms;
using Library;
using System;
using MB = Library.MsgBoxA;

namespace WellaRex {

    public partial class ufBattResume : SM.Form {
        /// <summary>高さ計測用に最初に非表示にするのを防ぐ</summary>
        internal bool bShown;

        /// <summary>
        /// ufBattResumeクラスの初期化
        /// </summary>
        public ufBattResume() {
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
        private void ufBattResume_FormClosing(object sender, SM.FormClosingEventArgs e) {
            Hide();
            if (e.CloseReason == SM.CloseReason.UserClosing) {
                e.Cancel = true;
            }
        }

        private void ufBattResume_DoubleClick(object sender, EventArgs e) {
            TopMost = !TopMost;
        }

        private void ufBattResume_Shown(object sender, EventArgs e) {
            WellaRex.SetUSERDATA(Handle, EUserData.ufBattResume);
            // Set in Shown, after the handle is registered, so it turns true only once the window
            // has appeared.
            bShown = true;
        }
    }
}
