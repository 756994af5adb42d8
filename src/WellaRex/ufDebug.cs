/*
 * Developer log window. Write appends timestamped lines, only when CMy.DevEnv is set and logging
 * is not paused, and on first use creates the window minimized. Closing the window clears This, so
 * the next Write builds a fresh one.
 */
using Library;
using System;
using System.IO;
using SM = System.Windows.Forms;

namespace WellaRex {
    public partial class ufDebug : System.Windows.Forms.Form {
        internal static ufDebug This;
        internal static bool pause;

        /// <summary>
        /// 初期化
        /// </summary>
        internal ufDebug() {
            InitializeComponent();
            This = this;
            Icon = Properties.Resources.IG;
            pause = false;
            Text = Path.GetFileNameWithoutExtension(SM.Application.ExecutablePath) + " " + Name;
        }

        internal static void Write(string txt) {
            if (!CMy.DevEnv || pause) { return; }
            if (This == null) {
                // The constructor sets This, so This is usable on the next line.
                new ufDebug();
                This.WindowState = SM.FormWindowState.Minimized;
                This.Show();
            }
            SM.TextBox t = This.tbDebug;
            string s = t.Text;
            // Keeps the log bounded: at 10500 characters the first 2500 are dropped, leaving the
            // last 8000.
            if (s.Length > 10000) { t.Text = s.Substring(s.Length - 8000); }
            // The line break depends on the length before any trimming, so no break goes before
            // the first line.
            t.AppendText(string.Format("{0}{1:HH:mm:ss} {2}", s.Length != 0 ? "\r\n" : null, DateTime.Now, txt));
        }

        private void btClear_Click(object sender, EventArgs e) {
            tbDebug.Clear();
        }

        private void btPause_Click(object sender, EventArgs e) {
            bool p = pause;
            // pause is cleared briefly so the marker line is written when pausing as well as when
            // resuming.
            pause = false; Write("----- " + (p ? "再開" : "休止"));
            btPause.Text = p ? "休止" : "再開";
            pause = !p;
        }

        private void ufDebug_FormClosing(object sender, SM.FormClosingEventArgs e) {
            This = null;
        }
    }
}
