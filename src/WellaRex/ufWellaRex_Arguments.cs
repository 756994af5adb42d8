/*
 * Turns the command-line switches into form state: each switch sets a mode, a checkbox, a field or
 * a control value, and switches that take a value consume the next argument. Parsing stops at the
 * first unknown or malformed switch, which gives false and a message in sError. The -w and -c
 * values are also kept in fields, and -y schedules the end time once its whole value has parsed.
 * bUpdateListIf refreshes the list only when the next timer refresh is far enough away.
 */
using System;
using System.Windows.Forms;

namespace WellaRex
{
    partial class ufWellaRex
    {
        private int iArgWaitTime = -1;  // -w の秒数（モード指定より前でも Load で反映する）
        private string sArgCommand;     // -c のコマンド（Load で INI の値より優先する）

        /// <summary>
        /// Returns true only when every argument was accepted. On failure sError holds the message
        /// and the switches before the bad one have already taken effect.
        /// </summary>
        private bool bGetArguments( ref string sError )
        {
            string[] Args = Environment.GetCommandLineArgs();
            sError = "";
            bool bErr = false;
            // Starts at 1 because element 0 of GetCommandLineArgs is the program itself.
            for ( int i = 1 ; i < Args.Length ; i++ )
            {
                string sArg = Args[i];
                // Matching ignores case, while the unchanged sArg is kept for the error messages.
                string sUArg = sArg.ToLower();
                switch ( sUArg )
                {
                    case "-s": iMode = 0; break;           // シャットダウン (PowerOff)
                    case "-h": iMode = 1; break;          // 休止状態に移行 (Hibernate )
                    case "-l": iMode = 2; break;          // ユーザーをログオフ (LogOff )
                    case "-r": iMode = 3; break;          // 再起動 (Reboot )
                    case "-d": iMode = 4; break;          // ディスプレイの電源を切る (WindowsOff)
                    case "-p": iMode = 5; break;          // コンピューターの電源を切る (Shutdown)

                    case "-f": cxForce.Checked = true; break;       // 問答無用でシステムを終了する (Force)
                    case "-g": cxForceHung.Checked = true; break;   // 問答無用でシステムを終了する (ForceHung)
                    case "-t":                                      // カウントしない
                    case "+t":                                      // カウントする
                        // "+t" turns counting on and "-t" turns it off.
                        bEnableTimer = ( sUArg[0] == '+' );
                        break;
                    case "-e":
                        bErr = true;
                        // bErr stays true unless a value follows and it is an integer from 0 to 2;
                        // for example "-e 3" is an error.
                        if ( ++i < Args.Length && int.TryParse( Args[i], out int iTmp ) && iTmp >= 0 && iTmp <= 2 )
                        {
                            iSysTrayIcon = (ESysTrayIcon)iTmp;
                            bErr = false;
                        }
                        break;
                    case "-w":
                        bErr = true;
                        if ( ++i < Args.Length && decimal.TryParse( Args[i], out decimal dTmp ) )
                        {
                            // A number outside the control's range is ignored without an error, so
                            // the previous value stays. A value in range is truncated for
                            // iArgWaitTime; for example, 2.7 becomes 2.
                            if ( dTmp >= nudWaitTime.Minimum && dTmp <= nudWaitTime.Maximum )
                            {
                                nudWaitTime.Value = dTmp;
                                iArgWaitTime = (int)dTmp;
                            }
                            bErr = false;
                        }
                        break;

                    case "-u":
                        bErr = true;
                        if ( ++i < Args.Length && decimal.TryParse( Args[i], out dTmp ) )
                        {
                            // The switch is valid only when bSetViewInterval accepts the number.
                            bErr = !bSetViewInterval( dTmp );
                        }
                        break;

                    case "-i": cxIgnoreSave.Checked = true; break;      // 保存していないデータを無視する
                    case "-n": cxNetwork.Checked = true; break;
                    case "-a": cxIgnoreNotShare.Checked = true; break;  // 共有エラー無視
                    case "+a": cxIgnoreNotShare.Checked = false; break;  // 共有エラーを無視しない
                    case "-o": cxTopMost.Checked = true; break;         // 最前列に表示する
                    case "+o": cxTopMost.Checked = false; break;        // 最前列に表示しない
                    case "-k": cxCloseAfter.Checked = true; break;      // 閉じる
                    case "+k": cxCloseAfter.Checked = false; break;     // 閉じない
                    case "-b":
                    case "+b":
                        // "-b" sets bNotBattery to true and "+b" sets it to false, but only while
                        // cxNotBattery is enabled; otherwise either form is an error.
                        if ( cxNotBattery.Enabled )
                        {
                            bNotBattery = ( sUArg[0] == '-' );
                        }
                        else
                        {
                            bErr = true;
                        }
                        break;

                    case "-v":      // サービスコントロール
                        bErr = true;
                        if ( ++i < Args.Length )
                        {
                            sService = Args[i].Split( new char[] { ',' } );
                            bErr = sService.Length == 0;
                        }
                        break;

                    case "-c":      // コマンド追加
                        bErr = true;
                        if ( ++i < Args.Length )
                        {
                            tbCommand.Text = sArgCommand = Args[i];
                            bErr = false;
                        }
                        break;
                    case "-m": cxAllProcess.Checked = true; break;
                    case "+m": cxAllProcess.Checked = false; break;

                    // The value is comma-separated: the end time, then optional flags for
                    // cxSchedCond and cxNoDialog (any text except "0" checks them), then an
                    // optional timeout. For example, "+30m,1,0,10" sets the end to now plus 30
                    // minutes, nudAfter to 30, checks cxSchedCond, clears cxNoDialog and sets
                    // nudTimeOut to 10.
                    case "-y":              // 終了時刻
                        bErr = true;
                        if ( ++i < Args.Length )
                        {
                            int iIndex = 0;
                            string[] s = Args[i].Split( new char[] { ',' } );
                            DateTime dt = DateTime.Now;
                            string sTmp = s[iIndex++];
                            bool bValid = true;
                            if ( sTmp.StartsWith( "+" ) )
                            {
                                // A relative time is "+", a number and a unit of h, m or s; for
                                // example, "+1.5h" gives the unit "h" and the number "1.5".
                                string sUnit = sTmp.Substring( sTmp.Length - 1 );
                                // The Length check runs first, so a lone "+" never reaches the
                                // Substring call with a negative length. The number must also lie
                                // within nudAfter's range.
                                if ( sTmp.Length > 1 && double.TryParse( sTmp.Substring( 1, sTmp.Length - 2 ), out double dA ) && (decimal)dA >= nudAfter.Minimum && (decimal)dA <= nudAfter.Maximum )
                                {
                                    if ( sUnit == "h" )
                                    {
                                        dpSchedule.Value = dt.AddHours( dA );
                                    }
                                    else if ( sUnit == "m" )
                                    {
                                        dpSchedule.Value = dt.AddMinutes( dA );
                                    }
                                    else if ( sUnit == "s" )
                                    {
                                        dpSchedule.Value = dt.AddSeconds( dA );
                                    }
                                    else
                                    {
                                        bValid = false;
                                    }
                                    if ( bValid )
                                    {
                                        nudAfter.Value = (decimal)dA;
                                    }
                                }
                                else
                                {
                                    bValid = false;
                                }
                            }
                            else if ( DateTime.TryParse( sTmp, out DateTime dtTime ) && dtTime > dt )
                            {
                                dpSchedule.Value = dtTime;
                            }
                            else
                            {
                                bValid = false;
                            }

                            if ( bValid )
                            {
                                // エラーなし 終了時刻を設定できる。

                                bErr = false;
                                if ( s.Length > iIndex )
                                {
                                    cxSchedCond.Checked = ( s[iIndex++] != "0" );
                                    if ( s.Length > iIndex )
                                    {
                                        cxNoDialog.Checked = ( s[iIndex++] != "0" );
                                        if ( s.Length > iIndex )
                                        {
                                            // A timeout field that is present but not a number
                                            // from 0 to nudTimeOut.Maximum makes the switch
                                            // invalid, even though the end time is already set.
                                            bErr = true;
                                            if ( decimal.TryParse( s[iIndex], out decimal dTo ) && dTo >= 0 && dTo <= nudTimeOut.Maximum )
                                            {
                                                nudTimeOut.Value = dTo;
                                                bErr = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The schedule is started only when the whole value parsed.
                        if ( !bErr )
                        {
                            Schedule( true );
                        }
                        break;

                    case "-j":
                        bErr = true;
                        if ( ++i < Args.Length )
                        {
                            bErr = false;
                            // An empty argument ("") selects the default indicator list.
                            if ( Args[i].Length == 0 )    // 指定なしはデフォルトを取得
                            {
                                sIndicator = sIndicatorDefault;
                            }
                            else
                            {
                                sIndicator = Args[i].Split( new char[] { ',' } );
                            }
                        }
                        break;
                    case "-x": WindowState = FormWindowState.Minimized; break;  // 最小化
                    case "-q": OpenWinListItem( true ); break;  // 編集画面を開く
                    // These switches are accepted here with no effect, so they do not count as
                    // unknown.
                    case "-z":
                        break;
                    case "-priority":
                        break;
                    case "-wait":
                        break;

                    default:
                        sError = "起動時の引数 " + sArg + " は登録されていません。";
                        break;
                }
                // bErr replaces any message with the "invalid" wording. Only a switch that failed
                // sets it, and the loop returns right after.
                if ( bErr )
                {
                    sError = "起動時の引数 " + sArg + " の指定が不正です。";
                }
                if ( sError != "" ) return false;
            }
            return true;
        }

        internal bool bUpdateListIf()
        {
            // The list is refreshed only if the time left until the next timer tick, which is the
            // last update plus the interval minus now, is greater than dDelay seconds. For
            // example, with a 5000 ms interval and the last update 1 s ago, 4 s remain, so a
            // dDelay of 2 refreshes and a dDelay of 5 does not.
            if ( !( dtUpdate.AddMilliseconds( tmUpdateView.Interval ).Subtract( DateTime.Now ).TotalSeconds > dDelay ) ) return false;
            return bUpdateList( false );
        }
    }
}
