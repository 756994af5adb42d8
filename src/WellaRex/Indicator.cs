/*
 * Drives one Label with either a rotating set of strings or a clock. Strings from iFirst to iLast
 * rotate through WriteNext, but when the entry at iFirst is "$TIME$" or "$DATETIME$" the label
 * shows the current time instead, optionally in a format taken from the next entry. Write with a
 * duration holds a text for that long. Writes that arrive during the hold are only recorded in
 * iCurrent, and the Timer's Tick later restores the last one or clears the label.
 */
using System;
using System.Windows.Forms;

namespace WellaRex {
    /// <summary>
    /// インジケーターサイン操作クラス
    /// </summary>
    internal class Indicator {
        /// <summary>
        /// Display strings; indexes iFirst to iLast form the rotation used by WriteNext, and other
        /// indexes are reachable only through Write.
        /// </summary>
        private string[] sIndicator;

        private Label laLabel;
        private int iFirst;
        private int iLast;

        private bool bDateTime;
        private bool bTimeRound;
        private const string csTimeFormat = "H:mm:ss";
        private const string csDateTimeFormat = "M/d (ddd) H:mm:ss";

        internal const string csOutOfRange = "×";

        internal enum eIndicator { Blank = -99, OutOfRange = -98, TimeDate = -97 }
        /// <summary>
        /// Index now on the label, or, while a hold timer runs, the index to restore when it ends.
        /// </summary>
        private int iCurrent = (int)eIndicator.Blank;
        private int iCurrentNext = (int)eIndicator.Blank;
        private Timer tmTimer = new Timer();
        /// <summary>
        /// Value of iCurrent when the hold started; Timeup compares against it to learn whether a
        /// different index was written during the hold.
        /// </summary>
        private int iStartTimer = -1;
        private string sTimeFormat = "";
        /// <summary>
        /// Latest clock text, refreshed during a hold so Timeup can show a current time.
        /// </summary>
        private string sTimeSave = "";
        /// <summary>
        /// Origin of the rounding grid; sDateTimeRound moves it to every rounded time it produces.
        /// </summary>
        private DateTime dRoundBase = DateTime.Now;
        private double dRoundStep = 0.5;

        /// <summary>
        /// インジケーター初期化
        /// </summary>
        /// <param name="laLabelSet">対象ラベル</param>
        /// <param name="sIndicatorSet">全表示文字列</param>
        /// <param name="iFirstSet">有効範囲先頭</param>
        /// <param name="iLastSet">有効範囲末尾</param>
        /// <param name="dStep">丸める単位</param>
        internal Indicator(Label laLabelSet, string[] sIndicatorSet, int iFirstSet, int iLastSet, decimal dStep) {

            laLabel = laLabelSet;
            sIndicator = sIndicatorSet;
            iFirst = iFirstSet;
            iLast = iLastSet;
            tmTimer.Tick += new EventHandler(Timeup);

            string sFormat;
            // iFirst must be a valid index here. A format may follow in the next entry, and an
            // empty entry keeps the default.
            if (sIndicator[iFirst] == "$TIME$") {
                sFormat = csTimeFormat;
            } else if (sIndicator[iFirst] == "$DATETIME$") {
                sFormat = csDateTimeFormat;
            } else {
                bDateTime = false;
                return;
            }
            if (sIndicator.Length > (iFirst + 1) && sIndicator[iFirst + 1].Length != 0) {
                sFormat = sIndicator[iFirst + 1];
            }
            SetTimeFormat(sFormat, dStep);
        }

        /// <summary>
        /// 時刻フォーマット設定
        /// </summary>
        /// <param name="sTimeFormatSet">設定値</param>
        /// <param name="dStep">丸める単位</param>
        internal void SetTimeFormat(string sTimeFormatSet, decimal dStep) {
            if (sTimeFormatSet == "") {
                sTimeFormatSet = csDateTimeFormat;
            }
            DateTime dTemp = DateTime.Now;
            try {
                // Trial format of the current time: a format that throws turns clock mode off and
                // leaves the earlier format in place.
                dTemp.ToString(sTimeFormatSet);
            } catch {
                bDateTime = false;
                return;
            }
            sTimeFormat = sTimeFormatSet;
            dRoundBase = dTemp;
            dRoundStep = (double)dStep;
            // Rounding applies only when the format shows fractional seconds, and a step of
            // exactly 0.1 turns it off.
            bTimeRound = sTimeFormat.IndexOf(".f") >= 0;
            if (dStep == 0.1m) {
                bTimeRound = false;
            }
            bDateTime = true;
        }

        /// <summary>
        /// 予約した表示のための準備
        /// </summary>
        internal void WriteNext() {
            if (bDateTime) {
                iCurrentNext = (int)eIndicator.TimeDate;
            } else if (iCurrentNext < iFirst) {
                iCurrentNext = iFirst;
            } else {
                iCurrentNext++;
                if (iCurrentNext > iLast) { iCurrentNext = iFirst; }
            }
            WriteLabel(iCurrentNext, 0);
        }

        /// <summary>
        /// インジケーター表示消去
        /// </summary>
        internal void Clear() {
            WriteLabel((int)eIndicator.Blank, 0);
        }

        /// <summary>
        /// インジケーター書き込み（時間無し）
        /// </summary>
        /// <param name="iIndicator">文字配列へのインデックス （-99 空白 -98 範囲外 -97 時刻）</param>
        internal void Write(int iIndicator) {
            Write(iIndicator, 0);
        }

        /// <summary>
        /// インジケーター書き込み（定義済み）
        /// </summary>
        /// <param name="eIndicator">インデックス</param>
        /// <param name="iMilliSecond">時間ミリ秒</param>
        internal void Write(eIndicator eIndicator, int iMilliSecond) {
            Write((int)eIndicator, iMilliSecond);
        }

        /// <summary>
        /// インジケーター書き込み（時間指定）
        /// </summary>
        /// <param name="iIndicator">文字配列へのインデックス （-99 空白 -98 範囲外 -97 時刻）</param>
        /// <param name="iMilliSecond">表示保持時間（0は時間指定なし）</param>
        internal void Write(int iIndicator, int iMilliSecond) {
            // Too-large indexes and negative durations both become the out-of-range sign, shown
            // with no hold.
            if (iIndicator >= sIndicator.Length || iMilliSecond < 0) {
                iIndicator = (int)eIndicator.OutOfRange;
                iMilliSecond = 0;
            }
            WriteLabel(iIndicator, iMilliSecond);
        }

        /// <summary>
        /// 時計のTimeover用丸め時刻
        /// </summary>
        /// <returns>時計時刻文字列</returns>
        private string sDateTimeRound() {
            DateTime dNow = DateTime.Now;
            if (bTimeRound) {
                // Snaps to the nearest step from the base: with step 0.5, base 10:00:00.000 and
                // now 10:00:01.300, 1.3/0.5 = 2.6 rounds to 3, giving 10:00:01.500. Math.Round
                // sends halves to the even number.
                dNow = dRoundBase.AddSeconds(Math.Round(dNow.Subtract(dRoundBase).TotalSeconds / dRoundStep, 0) * dRoundStep);
                dRoundBase = dNow;
            }
            return dNow.ToString(sTimeFormat);
        }

        /// <summary>
        /// インジケーターラベル表示
        /// </summary>
        /// <param name="iIndicator">インデックス</param>
        /// <param name="iMilliSecond">継続ミリ秒</param>
        internal void WriteLabel(int iIndicator, int iMilliSecond) {
            // During a hold the label is not touched: an untimed write only becomes the index to
            // restore, a timed one is dropped, and the clock text is refreshed for Timeup.
            if (tmTimer.Enabled) {
                if (iMilliSecond == 0) {
                    iCurrent = iIndicator;
                }
                if (bDateTime) {
                    sTimeSave = sDateTimeRound();
                }
                return;
            }
            // The clock is rewritten on every call because its text changes. Other indexes are
            // rewritten only when they differ from iCurrent. The out-of-range index shows its sign,
            // and any other negative index writes empty text here.
            if (iIndicator == (int)eIndicator.TimeDate) {
                iCurrent = iIndicator;
                String sTime = sDateTimeRound();
                laLabel.Text = sTime;
                sTimeSave = sTime;
            } else if (iIndicator != iCurrent) {
                iCurrent = iIndicator;
                String s = "";
                if (iIndicator >= 0) { s = sIndicator[iIndicator]; } else if (iIndicator == (int)eIndicator.OutOfRange) { s = csOutOfRange; }
                laLabel.Text = s;
            }
            if (iMilliSecond != 0) {
                iStartTimer = iCurrent;
                tmTimer.Interval = iMilliSecond;
                tmTimer.Start();
            }
        }

        /// <summary>
        /// 継続時間経過イベント
        /// </summary>
        private void Timeup(object sender, EventArgs e) {
            tmTimer.Stop();
            String s;
            // An unchanged iCurrent means no different index was written during the hold, so the
            // label clears. This also happens when the same index was written again.
            if (iStartTimer == iCurrent) {
                s = "";
                iCurrent = (int)eIndicator.Blank;
            } else if (iCurrent == (int)eIndicator.Blank) {
                s = "";
            } else if (iCurrent == (int)eIndicator.OutOfRange) {
                s = "×";
            } else if (iCurrent == (int)eIndicator.TimeDate) {
                s = sTimeSave;
            } else {
                s = sIndicator[iCurrent];
            }
            laLabel.Text = s;
        }
    }
}
