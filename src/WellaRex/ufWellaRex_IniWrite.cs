/*
 * Builds the program's settings as INI-style lines in lsIniFile, an in-memory list, and handles
 * the refresh-interval, wait-time, ignore and window-restore controls. SaveIniData is the entry
 * point. On a full save, or while the list is still empty, it writes the General section key by
 * key through SaveIniString, which replaces a key in place or adds it to its section. It then
 * rebuilds the current mode's section with ResetIniApp and inserts the command line and the ignore
 * entries. Those entries come from parallel lists that IgnoreItem extends and SaveIniData reads,
 * each while holding seIgnore. Most values are packed as comma-separated fields, with sBool for
 * flags and DpiUnS for pixel sizes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Library;
using Microsoft.Diagnostics.Tracing.Session;
using Win32Api;

namespace WellaRex
{
    internal partial class ufWellaRex : Form
    {
        #region iniファイル書き込み
        /// <summary>
        /// Only updates lsIniFile; nothing here writes to disk. fAll forces the General section to
        /// be refreshed; otherwise it is written only while the list is empty. bNotShare gives the
        /// current mode its own section instead of a shared one. The mode section is always
        /// rebuilt, so ignore entries removed since the last save disappear from it.
        /// </summary>
        private void SaveIniData(bool fAll, bool bNotShare)
        {
            // Reused for several values; each use sets Length to 0 first.
            var oSB = new StringBuilder();
            // sBuff and sAppName are shared with the local functions below, so SaveIniWatch and
            // SaveIniMonitor write into whatever section sAppName names when they are called.
            string sBuff;
            string sAppName;

            // Builds one chart's setting line, and the field count depends on the chart. chartPhys
            // and chartCommit get only the five colors. Other charts add five scale fields, for 10
            // in all. chartCpu also adds border and scale settings ending with ScaleColor, for 16.
            string ChartStgStr(StripChartEx c)
            {
                var sStg = string.Format("{0},{1},{2},{3},{4}",
                        c.ForeColor, c.ForeColor0, c.ForeColor1, c.BackColor, c.HotColor);
                if (c != chartPhys && c != chartCommit)
                {
                    sStg += string.Format(",{0},{1},{2},{3},{4}",
                           (int)c.ScaleMode, c.ScaleIndex, sBool(c.ScaleLog), c.ScaleLogMin, c.ScaleLogMax);
                    if (c == chartCpu)
                    {
                        // The format ends in a comma so ScaleColor, appended separately, becomes
                        // the 16th field.
                        sStg += string.Format(",{0},{1},{2},{3},{4},",
                                c.BorderWidth, c.BorderColor, sBool(c.Scale), c.ScaleDiv, c.ScaleLength) +
                                string.Format("{0}", c.ScaleColor);
                    }
                }
                return sStg;
            }
            // Saves one watch window under three keys made of csWatch plus sTyp: suffix 0 holds
            // window and chart settings, 1 the command text, 2 the mail settings. oStg is updated
            // from the live form and chart along the way.
            void SaveIniWatch(string sTyp, ufWatch oWatch, CWatchStg oStg,
                        StripChartDbl chart)
            {
                if (oWatch == null) return;

                var sItem = csWatch + sTyp;
                var bWatchSys = ReferenceEquals(oWatch, oWatchSys);
                // If colors are not shared, ForeColor, BackColor and HotColor are all copied from
                // the chart into oStg. If they are shared but hot is false, only BackColor and
                // HotColor are copied. If shared and hot, oStg keeps all three of its own colors.
                bool eq = IsWatchShareColor(bWatchSys, out bool hot);//1.4.7.0 新方式
                if (!eq) oStg.ForeColor = chart.ForeColor;
                if (!eq || !hot)
                {
                    oStg.BackColor = chart.BackColor;
                    oStg.HotColor = chart.HotColor;
                }

                // Fills oStg's location and size from the window; width and height then pass
                // through DpiUnS, while Left and Top are stored as obtained.
                GetWinLocSize(oWatch,
                        ref oStg.Left, ref oStg.Top, ref oStg.Width, ref oStg.Height);
                // This line packs 31 comma-separated values, from the exit flag to UnitCoef;
                // free-text box values go through sText.
                sBuff = string.Format("{0},{1},{2}," +
                                      "{3},{4},",
                        sBool(oWatch.cxWatchExit.Checked), oStg.Watch, sBool(oWatch.cxChart.Checked),
                        oWatch.cmScale.SelectedIndex, sText(oWatch.tbScaleMin.Text)) +
                      string.Format("{0},{1},{2},{3},",
                        sText(oWatch.tbScaleMax.Text),
                        chart.ScaleDiv, chart.ScaleLength, oStg.ForeColor) +

                      string.Format("{0},{1},{2},{3},",
                        oStg.BackColor, oStg.HotColor, chart.LevelColor, sText(oWatch.tbLevel.Text)) +
                      string.Format("{0},{1},{2},",
                        sBool(oWatch.rbOver.Checked), (int)oStg.Exe, (int)oStg.Minimize) +

                      string.Format("{0},{1},{2},",
                        sBool(oStg.MinReturn), (int)oStg.Sound, sBool(oWatch.cxContinue.Checked)) +
                      string.Format("{0},{1},{2},{3},",
                        chart.LevelWidth, oStg.LogMax, sBool(oStg.ClearLog), sBool(oStg.ClearData)) +

                      string.Format("{0},{1},{2},{3},",
                        sBool(oStg.ShareColor), oStg.Left, oStg.Top, DpiUnS(oStg.Width)) +
                      string.Format("{0},{1},{2},{3}",
                        DpiUnS(oStg.Height), sBool(oStg.SoundMonitor), oStg.SoundFile, oStg.UnitCoef);

                SaveIniString(sAppName, sItem + "0", sBuff);

                if (oWatch != null) oStg.Command = oWatch.tbCommand.Text;
                SaveIniString(sAppName, sItem + "1", oStg.Command);

                var oMail = oStg.Mail;
                oMail.UseTLS = oWatch.cxUseTls.Checked;
                oMail.Port = oWatch.tbPort.Text;
                oMail.Server = oWatch.tbServer.Text;
                // Credential mode: the user/password radio is checked first, then system, and
                // anonymous applies when neither is checked.
                oMail.Cre = oWatch.rbCreUser.Checked ? ECre.UserPass
                          : oWatch.rbCreSystem.Checked ? ECre.System : ECre.Anonymouse;
                oMail.User = oWatch.tbUser.Text;
                // Only the encrypted form of the password is stored. Before encryption it is
                // prefixed with its length as three digits and padded to 32 characters, so "abc"
                // becomes "003abc" followed by 29 spaces.
                oMail.PassSecure = sText(
                        ufWatch.sEncryptAes(string.Format("{0:000}{1}",
                                oWatch.tbPass.Text.Length, oWatch.tbPass.Text.PadRight(32)),
                        ufWatch.sCodeKey()));
                oMail.MailFrom = oWatch.tbMailFrom.Text;
                oMail.MailTo = oWatch.tbMailTo.Text;

                // Mail line: TLS flag, port, server, credential mode, user, encrypted password,
                // body kind, sender and recipients. Body is taken from oStg, not from the form.
                sBuff = sBool(oMail.UseTLS) +
                       "," + sText(oMail.Port) +
                       "," + sText(oMail.Server) +
                       "," + string.Format("{0},{1},{2},{3},",
                             (int)oMail.Cre, sText(oMail.User), oMail.PassSecure, (int)oMail.Body) +
                       sText(oMail.MailFrom) +
                       "," + sText(oMail.MailTo);
                SaveIniString(sAppName, sItem + "2", sBuff);
            }
            // Saves a monitor's layout under csMoni plus sTyp, then one line per item keyed by
            // csMoni, the first letter of sTyp and a two-digit row, so "Prc" row 3 uses csMoni +
            // "P03".
            void SaveIniMonitor(string sTyp, CMonitor oMon)
            {
                if (oMon == null) return;

                // For a monitor still listed in loMonitor, its form's SaveSettings runs before
                // oMon's fields are read.
                if (loMonitor.Contains(oMon)) oMon.Form.SaveSettings();
                sBuff = string.Format("{0},{1},{2},{3},{4},",
                        oMon.Items.Count, oMon.Left, oMon.Top, DpiUnS(oMon.Width), DpiUnS(oMon.Height)) +
                        sBool(oMon.Continue) + "," + sBool(oMon.ShowScale);
                SaveIniString(sAppName, csMoni + sTyp, sBuff);

                for (var iRow = 0; iRow < oMon.Items.Count; iRow++)
                {
                    var oItem = oMon.Items[iRow];
                    sBuff = string.Format("{0},{1},{2},{3}," +
                                          "{4},{5},{6},{7},{8},",
                            oItem.Monitor, (int)oItem.Scale, sText(oItem.ScaleMin), sText(oItem.ScaleMax),
                            oItem.ScaleDiv, oItem.ScaleLength, oItem.ForeColor, oItem.BackColor, oItem.HotColor) +
                            string.Format("{0},{1}",
                            sBool(oItem.SemiAuto), oItem.UnitCoef);

                    // "00" sets a minimum width, so rows from 100 up get three digits.
                    SaveIniString(sAppName, string.Format("{0}{1}{2:00}",
                            csMoni, sTyp[0], iRow), sBuff);
                }
            }

            // The General section and the other global keys are written only on a full save or
            // when the list is still empty.
            if (fAll || lsIniFile.Count == 0)
            {
                // Global settings always go to the General section, whatever the current mode
                // is.
                sAppName = sMode[(int)EMode.General];

                // A brand-new list starts with the General header and a CreateIni line stamped with
                // the time, product name and version.
                if (lsIniFile.Count == 0)
                {
                    // Added directly, so the General header is the first line of a new list with
                    // CreateIni right after it. CreateIni is written only here, so later saves
                    // keep the first stamp.
                    lsIniFile.Add("[" + sAppName + "]");
                    oSB.Length = 0;
                    oSB.Append("CreateIni=").Append(DateTime.Now.ToString(csDateFormat))
                       .Append(" ").Append(Application.ProductName)
                       .Append(" ").Append(Application.ProductVersion);
                    lsIniFile.Add(oSB.ToString());
                }

                // When sInterim is null, the key is skipped and any value already in the list
                // stays.
                if (sInterim != null)
                    SaveIniString(sAppName, csInterim, string.Join(",", sInterim));//4.7.4.0
                SaveIniString(sAppName, csSysTrayIcon, ((int)iSysTrayIcon).ToString());  //4.5.6.1

                sBuff = nudUpdateView.Value.ToString();
                SaveIniString(sAppName, csInterval, sBuff);

                oSB.Length = 0;
                // Each mode's value is prefixed with a comma, and Substring(1) drops the leading
                // one: waits 15 and 30 give ",15,30", which is saved as "15,30".
                for (var iMode = 0; iMode < iWaitTime.Length; iMode++)
                {
                    oSB.Append(',').Append(iWaitTime[iMode].ToString());
                }
                SaveIniString(sAppName, csWaitTime, oSB.ToString().Substring(1));

                // 1.5.3.0追加
                oSB.Length = 0;
                // The row header width comes first, then every column width in column index order,
                // all converted by DpiUnS.
                oSB.Append(DpiUnS(dgActive.RowHeadersWidth));
                for (var i = 0; i < dgActive.ColumnCount; i++)
                    oSB.Append(',').Append(DpiUnS(dgActive.Columns[i].Width));
                SaveIniString(sAppName, csColWidthActive, oSB.ToString());

                //4.6.3.2 4.6.2.5で短縮表示を廃止し、項目をユーザー編集可に変更
                //4.6.3.1 短縮表示中の項目別表示要否、空白を除く平文、カンマ区切り
                //4.6.2.5 短縮表示中の項目別表示要否
                SaveIniString(sAppName, csColActive, string.Format("{0}", iColActive));
                // One line per preset in baColActive: its name, a tab, then one flag per grid
                // column. Each preset must hold at least ColumnCount flags. The key is csColActive
                // plus a two-digit index.
                var saBuff = new string[dgActive.ColumnCount];
                for (int i = 0; i < baColActive.Length; i++)
                {
                    var ba = baColActive[i];
                    for (var j = 0; j < dgActive.ColumnCount; j++) saBuff[j] = sBool(ba[j]);
                    sBuff = saColActive[i] + "\t" + string.Join(",", saBuff);
                    SaveIniString(sAppName, string.Format("{0}{1:00}", csColActive, i), sBuff);
                }

                oSB.Length = 0;
                for (var i = 0; i < lvIgnore.Columns.Count; i++)
                    oSB.Append(',').Append(DpiUnS(lvIgnore.Columns[i].Width));
                SaveIniString(sAppName, csColWidthIgnore, oSB.ToString().Substring(1));

                // GetWindowPlacement needs the structure's size in Length before the call.
                // rcNormal is the restored rectangle, so the saved bounds are the normal ones even
                // while the form is minimized or maximized.
                oPlace.Length = Marshal.SizeOf(oPlace);
                if (W32.GetWindowPlacement(Handle, ref oPlace))
                {
                    // A hidden form is recorded as minimized.
                    var wMode = (Visible ? WindowState : FormWindowState.Minimized);
                    sBuff = string.Format("{0},{1},{2},{3},",
                            (int)wMode, sBool(bLocation), oPlace.rcNormal.Left, oPlace.rcNormal.Top) +
                            string.Format("{0},{1},{2},",
                                DpiUnS(oPlace.rcNormal.Width), DpiUnS(oPlace.rcNormal.Height), sBool(bAlignLocation)) +
                            sBool(TopMost);
                    SaveIniString(sAppName, csForm, sBuff);
                }

                SaveIniString(sAppName, csIgnoreNotShare, sBool(cxIgnoreNotShare.Checked));
                // Colors are saved as ARGB integers.
                sBuff = string.Format("{0},{1},{2},{3},",
                            iSortActive, sBool(bAscendingActive), sBool(bColorSort),
                            oColorAscending.ToArgb()) +
                        string.Format("{0},{1},",
                            oColorDescending.ToArgb(), oColorPause.ToArgb()) +
                        string.Format("{0},{1}",
                            DpiUnS(dgActive.HorizontalScrollingOffset), sBool(bSortActiveAuto));//4.7.1.1
                SaveIniString(sAppName, csSortActive, sBuff);
                SaveIniString(sAppName, csSortIgnore,
                            string.Format("{0},{1}",
                                iSortIgnore, sBool(bAscendingIgnore)));
                SaveIniString(sAppName, csAllProcess, sBool(cxAllProcess.Checked));

                //1.5.4.0移動
                saBuff = new string[dgActive.ColumnCount];
                // One DisplayIndex per column, in column index order, records how the user
                // reordered the columns.
                for (var i = 0; i < dgActive.ColumnCount; i++)
                                saBuff[i] = string.Format("{0}", dgActive.Columns[i].DisplayIndex);
                SaveIniString(sAppName, csDspIdxActive, string.Join(",", saBuff));

                saBuff = new string[lvIgnore.Columns.Count];
                for (var i = 0; i < lvIgnore.Columns.Count; i++)
                                saBuff[i] = string.Format("{0}", lvIgnore.Columns[i].DisplayIndex);
                SaveIniString(sAppName, csDspIdxIgnore, string.Join(",", saBuff));

                oSB.Length = 0;
                // Font name, font size and busy time come first, then every sIndicator entry as
                // trailing fields.
                oSB.Append(laIndicator.Font.Name).Append(",")
                   .Append(laIndicator.Font.Size.ToString()).Append(",")
                   .Append(iBusyTime.ToString()).Append(",")
                   .Append(string.Join(",", sIndicator));
                SaveIniString(sAppName, csIndicator, oSB.ToString());

                SaveIniString(sAppName, csRetrySecond, dRetrySecond + "," + dRetryInterval);

                oSB.Length = 0;
                // nudAfter is stored in tenths, so 1.5 is written as 15; the "0" format rounds any
                // finer digit.
                oSB.Append((nudAfter.Value * 10).ToString("0")).Append(",")
                   .Append(cxSchedCond.Checked ? "1" : "0").Append(",")
                   .Append(cxNoDialog.Checked ? "1" : "0").Append(",")
                   .Append(nudTimeOut.Value.ToString()).Append(",")
                   .Append(bScheduleLoc ? "1" : "0").Append(",")
                   .Append(oScheduleLoc.X.ToString()).Append(",")
                   .Append(oScheduleLoc.Y.ToString());
                SaveIniString(sAppName, csSchedule, oSB.ToString());

                SaveIniString(sAppName, csDblClkActive,
                        string.Format("{0},{1}", iDblClickActive, sBool(bEnterKeyActive)));
                SaveIniString(sAppName, csDblClkIgnore, iDblClickIgnore.ToString());

                SaveIniString(sAppName, csCloseAfter, cxCloseAfter.Checked ? "1" : "0");

                if (oBattery != null)
                {
                    // cxNotBattery has three states. Checked sets only bNotBattery, Unchecked sets
                    // only bBattResume, and the indeterminate state leaves both false.
                    bNotBattery = cxNotBattery.CheckState == CheckState.Checked; //中間値で残さない
                    bBattResume = cxNotBattery.CheckState == CheckState.Unchecked;//4.6.6.0
                    oSB.Length = 0;
                    // Dialog locations are refreshed only while the dialogs are shown; otherwise
                    // the last remembered locations are written.
                    if (oBattery.bShown) oBatteryLoc = oBattery.Location;
                    if (oBattResume.bShown) oBattResumeLoc = oBattResume.Location;
                    oSB.Append(sBool(bNotBattery)).Append(',')
                       .Append(nudBattery.Value.ToString()).Append(',')
                       .Append(sBool(oBattery.cxNotHide.Checked)).Append(',')
                       .Append(sBool(bBatteryLoc)).Append(',').Append(oBatteryLoc.X.ToString()).Append(',')
                       .Append(oBatteryLoc.Y.ToString()).Append(',')
                       .Append(sBool(bBattResume)).Append(',')
                       .Append(oBattResumeLoc.X.ToString()).Append(',')
                       .Append(oBattResumeLoc.Y.ToString());
                    SaveIniString(sAppName, csBattery, oSB.ToString());

                    SaveIniString(sAppName, csBattColor, sColorToStr(oBattColor));
                }
                SaveIniString(sAppName, csAoAcMsg, sBool(bAoAcMsg));

                var me = CFourier.Bounds;
                sBuff = string.Format("{0},{1},{2},{3},{4},",
                            me.Left, me.Top, DpiUnS(me.Width), DpiUnS(me.Height),
                            CFourier.ValueDigit) +
                        sBool(CFourier.DaLenSec) + "," + sBool(CFourier.DaPosSec) + "," +
                        sBool(CFourier.Tip) + "," +
                        sBool(CFourier.ChartColorOrg) + "," + sBool(CFourier.Indep) + "," +
                        sBool(CFourier.Freq);
                SaveIniString(sAppName, csFourier, sBuff);

                saBuff = new string[lnWinList.Length];
                for (var i = 0; i < lnWinList.Length; i++)
                                saBuff[i] = lnWinList[i].ToString();
                SaveIniString(sAppName, csWinList, string.Join(",", saBuff));

                saBuff = new string[lnWinListCol.Length];
                for (var i = 0; i < lnWinListCol.Length; i++)
                                saBuff[i] = lnWinListCol[i].ToString();
                SaveIniString(sAppName, csWinListCol, string.Join(",", saBuff));

                SaveIniString(sAppName, csNoUsage, sBool(bNoMoveUsage) + "," + sBool(bNoResizeUsage));
                SaveIniString(sAppName, csMenuExtend, sBool(bMenuExtend));

                var loBuff = new List<string>();
                // The border flag comes first, then a title, width and height triple per lrResize
                // entry, so two entries give 7 fields.
                loBuff.Add(bBorder ? "1" : "0");
                foreach (var oR in lrResize)
                {
                    loBuff.Add(oR.Title);
                    loBuff.Add(oR.Width.ToString());
                    loBuff.Add(oR.Height.ToString());
                }
                SaveIniString(sAppName, csResizeMenu, string.Join(",", loBuff.ToArray()));

                loBuff.Clear();
                loBuff.Add(nAnimeMove.ToString());
                loBuff.Add(nMoveStep.ToString());
                loBuff.Add(nMovePause.ToString());
                loBuff.Add(nAnimeRestore.ToString());
                loBuff.Add(nResizeStep.ToString());
                loBuff.Add(nResizePause.ToString());
                SaveIniString(sAppName, csAnimation, string.Join(",", loBuff.ToArray()));

                loBuff.Clear();
                loBuff.Add(((int)oCapture.CaptureRange).ToString());
                loBuff.Add(oCapture.Shadow.Left.ToString());
                loBuff.Add(oCapture.Shadow.Right.ToString());
                loBuff.Add(oCapture.Shadow.Top.ToString());
                loBuff.Add(oCapture.Shadow.Bottom.ToString());
                loBuff.Add(oCapture.ShadowN.Left.ToString());
                loBuff.Add(oCapture.ShadowN.Right.ToString());
                loBuff.Add(oCapture.ShadowN.Top.ToString());
                loBuff.Add(oCapture.ShadowN.Bottom.ToString());
                loBuff.Add(oCapture.EllipseW.ToString());
                loBuff.Add(oCapture.EllipseH.ToString());
                loBuff.Add(oCapture.NoPanel ? "1" : "0");
                // Masking with 0xffffff drops the alpha byte, so the opaque color 0xFF112233 is
                // saved as "112233".
                loBuff.Add((oCapture.ColorShadow.ToArgb() & 0xffffff).ToString("x6"));
                loBuff.Add((oCapture.ColorGrass.ToArgb() & 0xffffff).ToString("x6"));
                loBuff.Add(((int)oCapture.OutputTo).ToString());
                loBuff.Add(oCapture.FileNumberFormat);
                loBuff.Add(oCapture.FileNumber.ToString());
                loBuff.Add(oCapture.Active ? "1" : "0");
                // "#" formats zero as an empty string, so a zero timer leaves this field empty;
                // other values are rounded to whole numbers.
                loBuff.Add(dTimerSec().ToString("#"));
                loBuff.Add(oCapture.WithPointer ? "1" : "0");
                loBuff.Add(oCapture.Pause.ToString());
                SaveIniString(sAppName, csScrCapture, string.Join(",", loBuff.ToArray()));
                SaveIniString(sAppName, csScrCapture1, sBool(bCopyScreen) + "," + sBool(oCapture.Sound));

                SaveIniString(sAppName, csEcoMonitor, ((int)eMonPower).ToString());

                SaveIniString(sAppName, csCntxMenuDefectRecover, sBool(bCntxMenuDefectRecover));//4.7.3.5

                sBuff = sBool(Idle.Reproduce) + "," + sBool(Idle.Disable);//4.6.9.0
                SaveIniString(sAppName, csDisableIdle, sBuff);

                loBuff.Clear();
                for (var i = 0; i < lnVolume.Count; i++) loBuff.Add(lnVolume[i].ToString());
                SaveIniString(sAppName, csAudioVolume, string.Join(",", loBuff.ToArray()));
                SaveIniString(sAppName, csShowEach, sBool(cxShowEach.Checked));

                SaveIniString(sAppName, csEnableTimer, sBool(bEnableTimer));

                sBuff = sBool(bExtendActive) + "," + sBool(bShowChart) + "," + sBool(bShowText) + "," +
                            sBool(bShowTipOnly) + "," + sBool(bShowTextAll) + "," + sBool(bShowTextWidth) + "," +
                            sBool(bExtActCols) + "," + sBool(bChartAllData) + "," +
                        string.Format("{0},{1},{2},{3},{4},",
                            (int)eDispItem, (int)eTipActive, (int)eScaleMode, nWidthLast, (int)eShowChartValue) + //4.8.0.3
                    string.Format("{0}", nShowTopProc);//4.8.1.0 プロセス数上限表示
                SaveIniString(sAppName, csExtendActive, sBuff);

                SaveIniString(sAppName, csValidIgnore, ((int)eIgnore).ToString());

                SaveIniString(sAppName, csEllipsisAct, sBool(bEllipsis) + "," + sBool(bEllipsisHeader));

                SaveIniString(sAppName, "ChartCpu", ChartStgStr(chartCpu));
                SaveIniString(sAppName, "ChartPhyMemory", ChartStgStr(chartPhys));
                SaveIniString(sAppName, "ChartCommit", ChartStgStr(chartCommit));
                SaveIniString(sAppName, "ChartIo", ChartStgStr(chartIo));
                SaveIniString(sAppName, "ChartDisk", ChartStgStr(chartDisk));
                SaveIniString(sAppName, "ChartNet", ChartStgStr(chartNet));

                // While the system-state window exists, its live layout is copied into CSysState
                // first; otherwise the values already in CSysState are written.
                if (oSysState != null)
                {
                    CSysState.MrgnChart = oSysState.MrgnChart;
                    CSysState.MrgnFrame = oSysState.MrgnFrame;
                    CSysState.PnSize = oSysState.pnCpu.Size;
                    // Loc changes only when GetWindowPlacement succeeds, so a failed call keeps
                    // the previous location.
                    oPlace.Length = Marshal.SizeOf(oPlace);
                    if (W32.GetWindowPlacement(oSysState.Handle, ref oPlace))
                        CSysState.Loc = new Point(oPlace.rcNormal.Left, oPlace.rcNormal.Top);
                    CSysState.Chart = oSysState.Chart;
                    CSysState.WindowState = oSysState.WindowState;
                    CSysState.ShowTextE = oSysState.ShowTextE;//1.4.7.0追加
                    CSysState.ChartLabel = oSysState.ChartLaC;
                    CSysState.ChartLaEach = oSysState.ChartLaEach;
                    CSysState.ChartLaE = oSysState.ChartLaE;
                    CSysState.BdrStyle = oSysState.Border;
                    CSysState.TopMost = oSysState.TopMost;
                    CSysState.TextBackColor = oSysState.TextBackColor;//1.4.9.3
                }
                // Loc takes three fields: "0,0,0" when it has no value, otherwise a 1 then X and
                // Y, so (100,200) gives "1,100,200".
                sBuff = string.Format("{0},{1},{2},",//4.6.3.3
                            (int)CSysState.ChartData, CSysState.DataFixed, DpiUnS(CSysState.MrgnChart)) +
                        string.Format("{0},{1},",
                            DpiUnS(CSysState.MrgnFrame), DpiUnS(CSysState.PnMin.Width)) +
                        string.Format("{0},{1},",
                            DpiUnS(CSysState.PnMin.Height), DpiUnS(CSysState.PnMinText.Width)) +
                        string.Format("{0},{1},{2},",
                            DpiUnS(CSysState.PnMinText.Height), sBool(bSysState), (int)CSysState.Chart) +
                        string.Format("{0},{1},",
                            DpiUnS(CSysState.PnSize.Width), DpiUnS(CSysState.PnSize.Height)) +
                        sBool(CSysState.Vertical) + "," +
                        ((CSysState.Loc == null) ? "0,0,0" :
                           string.Format("1,{0},{1}", CSysState.Loc.Value.X, CSysState.Loc.Value.Y)) +
                           //4.6.0.4 3項目化
                        string.Format(",{0},",
                            (int)CSysState.WindowState) +
                        string.Format("{0},{1},{2},",
                            sBool(CSysState.ShowTextE), (int)CSysState.ChartLabel, (int)CSysState.BdrStyle) +
                        sBool(CSysState.TopMost) + "," +
                        sBool(CSysState.TextBackColor);//1.4.9.4
                // The Order values go last, one field each, after all the fixed fields.
                for (var i = 0; i < CSysState.Order.Length; i++)
                    sBuff += string.Format(",{0}", CSysState.Order[i]);//1.5.5.3
                SaveIniString(sAppName, csSysState, sBuff);

                loBuff.Clear();
                // The ChartLaEach flag comes first, then every ChartLaE value as an integer.
                loBuff.Add(sBool(CSysState.ChartLaEach) ?? "");
                foreach (var e in CSysState.ChartLaE) loBuff.Add(string.Format("{0}", (int)e));
                SaveIniString(sAppName, csSysStateLa, string.Join(",", loBuff.ToArray()));

                // sAppName is still the General section here, so the watch and monitor keys go
                // into it.
                SaveIniWatch("Sys", oWatchSys, oWatchSysStg, chartWatchSys);
                SaveIniWatch("Prc", oWatchProc, oWatchProcStg, chartWatchProc);

                SaveIniMonitor("Prc", ufMonitor.oMoniLatest);
                SaveIniMonitor("Sys", ufMonitor.oMoniSys);

                sBuff = string.Format("{0},{1},{2},{3},",
                        sBool(bBuldDate), sBool(laReset.Enabled), sBool(bShowDevMenu), nHome) +
                        sBool(bHomeIdle);
                SaveIniString(sAppName, csDevelopment, sBuff);
                SaveIniString(sAppName, csAboutInterval, string.Format("{0}", AboutC.Interval));
                SaveIniString(sAppName, csProcExpl, sBool(bMenuProcExpl) + "," + sProcExpl);
                SaveIniString(sAppName, csProcHack, sBool(bMenuProcHack) + "," + sProcHack);
                SaveIniString(sAppName, csChartWidthTime, sBool(bChartWidtnTime));

                SaveIniString(sAppName, csDpiConfirm, sBool(bDpiConfirm));
                // sAppName is switched last, so only the IconAlt item goes to the csIconAlt
                // section.
                sAppName = csIconAlt;
                SaveIniString(sAppName, csIconAltItem, sBool(bIconAlt));
            }

            // iMode indexes both EMode and sMode, and the section chosen here receives the
            // mode-specific lines.
            EMode eMode;
            eMode = (EMode)iMode;
            // Shutdown and Reboot, or any mode when bNotShare is set, write their own section.
            // Otherwise Hibernate shares the Shutdown section and every remaining mode shares the
            // Standby section.
            if (bNotShare || eMode == EMode.Shutdown || eMode == EMode.Reboot)
            {
                sAppName = sMode[iMode];//4.5.5.5
            }
            else
            {
                eMode = (eMode == EMode.Hibernate) ? EMode.Shutdown : EMode.Standby;
                sAppName = sMode[(int)eMode];
            }
            // The section body is emptied and iIx points just past its header, so lines inserted
            // at increasing iIx keep their written order: Command first, then the ignore entries.
            var iIx = ResetIniApp(sAppName);

            oSB.Length = 0;
            oSB.Append(csCommand).Append('=').Append(tbCommand.Text);
            lsIniFile.Insert(iIx, oSB.ToString());
            iIx++;

            // Ignore keys are the first three characters of the section name plus the index in
            // csNumFormat, so the name needs at least three characters.
            var sPrefix = sAppName.Substring(0, 3);
            // seIgnore guards the parallel ignore lists that IgnoreItem extends under the same
            // semaphore; index i is the same entry in ldIgnore, lsIgnoreName and lsIgnorePath.
            seIgnore.Wait();
            for (var i = 0; i < lsIgnoreName.Count; i++)//値がなくても書く
            {
                oSB.Length = 0;
                oSB.Append(sPrefix).Append(i.ToString(csNumFormat)).Append('=')
                   .Append(ldIgnore[i].ToString(csDateFormat)).Append(',')
                   .Append(lsIgnoreName[i]).Append(',').Append(lsIgnorePath[i]);
                lsIniFile.Insert(iIx, oSB.ToString());
                iIx++;
            }
            seIgnore.Release();
            // SaveIniData
        }

        // Appの末尾に挿入する
        private int ResetIniApp(string sAppName)
        {
            var sSect = "[" + sAppName + "]";
            int iSect;
            iSect = lsIniFile.IndexOf(sSect);
            if (iSect < 0)
            {
                lsIniFile.Add(sSect);
                iSect = lsIniFile.Count;
            }
            else
            {
                iSect++;
                var i = iSect;
                while (i < lsIniFile.Count)
                {
                    // Any line starting with '[' ends the section.
                    if (lsIniFile[i].StartsWith("[")) break;
                    i++;
                }

                var iDiff = i - iSect;
                if (iDiff > 0) lsIniFile.RemoveRange(iSect, iDiff);
            }
            return iSect;
        }

        // Iniリストを更新	1.5.3.6名称変更
        private void SaveIniString(string sSection, string sItem, string sString)
        {
            // Keys match by "Item=" prefix, so the key "Foo" matches "Foo=1" but not "Foo0=1".
            var sSect = "[" + sSection + "]";
            var sHead = sItem + "=";
            var sData = sHead + sString;

            int iSect, i;
            iSect = lsIniFile.IndexOf(sSect);
            // For an unknown section, the header and the line are appended at the end of the list.
            if (iSect < 0)
            {
                lsIniFile.Add(sSect);
                lsIniFile.Add(sData);
            }
            else
            {
                // Scans the section body and removes the first line with the same key, putting the
                // new line in its place; any later duplicate stays.
                i = iSect + 1;
                while (i < lsIniFile.Count)
                {
                    if (lsIniFile[i].StartsWith("[")) break;//セクションに入っていない
                    else if (lsIniFile[i].StartsWith(sHead))
                    {
                        lsIniFile.RemoveAt(i);
                        break;
                    }
                    i++;
                }
                // Without a match, i stops at the next header, so the line goes at the end of its
                // own section, or is appended when the section is last in the list.
                if (i < lsIniFile.Count) lsIniFile.Insert(i, sData);
                else lsIniFile.Add(sData);
            }
            // SaveIniString
        }
        #endregion iniファイル書き込み
        #region 再表示間隔
        private void tmUpdateView_Tick(object sender, EventArgs e)
        {
            bUpdateList(true);//Busy＝False
        }

        // 待ち時間変更
        private void SetWaitTime(int iSecond)
        {
            // Does nothing until a mode is set. A value outside the control's range falls back to
            // 15 seconds.
            if (iMode < 0) return;

            if (iSecond < nudWaitTime.Minimum || iSecond > nudWaitTime.Maximum) iSecond = 15;
            // Setting Value raises nudWaitTime_ValueChanged, which calls back here. The second
            // call passes the same value, and NumericUpDown raises ValueChanged only on a real
            // change, so the chain stops.
            nudWaitTime.Value = iSecond;
            // The wait is kept per mode in iWaitTime, which SaveIniData writes under csWaitTime.
            iWaitTime[iMode] = iSecond;
        }
        private void nudWaitTime_ValueChanged(object sender, EventArgs e)
        {
            var i = (int)nudWaitTime.Value;
            SetWaitTime(i);
        }

        private bool bSetViewInterval(decimal dSecond)
        {
            // Rejects out-of-range values without touching the control; an accepted value raises
            // nudUpdateView_ValueChanged.
            if (dSecond < nudUpdateView.Minimum || dSecond > nudUpdateView.Maximum) return false;
            nudUpdateView.Value = dSecond;
            return true;
        }
        private void nudUpdateView_ValueChanged(object sender, EventArgs e)
        {
            // Changes are ignored while bIgnoreInterrrupt is set.
            if (bIgnoreInterrrupt) return;

            var dSecond = nudUpdateView.Value;
            AvertBusy();
            // The timer is always stopped first. Zero leaves it stopped, turning periodic refresh
            // off. Any other value is stored in milliseconds, so 2.5 s becomes 2500, and the timer
            // is restarted.
            tmUpdateView.Stop();
            if (dSecond != 0)
            {
                nUpdateInterval = (int)(dSecond * 1000);
                tmUpdateView.Start();
            }
            SetIndicatorTimeFormat();//4.6.0.2
        }
        #endregion 再表示間隔
        #region Ignore Setup
        private void IgnoreItem()//Click
        {
            AvertBusy();
            var drs = dgActive.SelectedRows;
            // With nothing selected, a message box asks for a selection and nothing changes.
            if ((drs == null) || (drs.Count == 0))
            {
                MsgBoxA.MBox("［" + btIgnore.Text + "］は、対象を選択してから実行してください。");
                return;
            }

            // One timestamp for the whole batch, so every row ignored by one click gets the same
            // date.
            var dt = DateTime.Now;//4.5.6.0
            lvIgnore.BeginUpdate();
            seIgnore.Wait();
            // The sorter is detached while items are added and reattached afterward, so the list
            // is not re-sorted on each Add.
            lvIgnore.ListViewItemSorter = null;
            var bNoGroup = lvIgnore.Groups.Count < 1;
            // Read once before the loop; it decides whether ignored rows leave the grid.
            var bValidIgnore = this.bValidIgnore();
            foreach (DataGridViewRow dr in drs)
            {
                var dcs = dr.Cells;
                var sName = ((CName)dr.HeaderCell.Value).Name;
                var sFile = (string)dcs[coFile.Index].Value;
                bool bAdd = false;
                var sPath = sFile?.ToLower();//lvIgnore.Items.Add自体が遅い。
                // Duplicates are found by name when the row has no file, otherwise by lower-cased
                // path, so paths that differ only in case count as one entry.
                if (string.IsNullOrEmpty(sFile))
                {
                    bAdd = lsIgnoreName.IndexOf(sName) < 0;
                }
                else
                {
                    bAdd = lsIgnorePathLower.IndexOf(sPath) < 0;
                }
                if (bAdd)
                {
                    // All four lists grow together, so one index refers to the same entry in each.
                    ldIgnore.Add(dt);
                    lsIgnoreName.Add(sName);
                    lsIgnorePath.Add(sFile);
                    lsIgnorePathLower.Add(sPath);
                    lvIgnore.Items.Add(
                            new ListViewItem(new string[]
                                    { sName, dt.ToString(csDateFormat), sFile }));

                    // The icon is looked up by path, or by name for a row without a file.
                    var i = iSetImageList(string.IsNullOrEmpty(sPath) ? sName : sPath);
                    lvIgnore.Items[lvIgnore.Items.Count - 1].ImageIndex = i;

                    // When the list view has groups, a new item joins the first group.
                    if (!bNoGroup)//SortすればGroups.Add時Columnのまま
                        lvIgnore.Items[lvIgnore.Items.Count - 1].Group = lvIgnore.Groups[0];
                }
                // While ignoring is in effect, the row leaves the grid even if it was already in
                // the ignore list.
                if (bValidIgnore) dgActive.Rows.RemoveAt(dr.Index);
            }

            lvIgnore.ListViewItemSorter = oLVIC_Ignore;
            lvIgnore.EndUpdate();
            seIgnore.Release();
            // The change flag and refresh apply only while ignoring is in effect; otherwise the
            // rows stay in the grid.
            if (bValidIgnore)
            {
                bIgnoreChanged = true;
                bUpdateListIf();
            }
            dgActive.ClearSelection();
        }
        private void btIgnore_Click(object sender, EventArgs e)
        {
            IgnoreItem();
            RestartTmHomeIf();
        }
        #endregion Ignore Setup

        #region 復元

        // ウィンドウ復元
        private void RestoreWindowItem()
        {
            // A zero handle means there is nothing to restore, and the method returns without a
            // message.
            nint hWnd = hWndSelected(csMenuRestore, out DataGridViewRow dr);
            if (hWnd == IntPtr.Zero) return;

            if (bRestoreWindow(hWnd, out string sError)) return;

            // On failure, the error is shown after the heading that sMsgHead builds from the row
            // and handle.
            sError = sMsgHead(dr, hWnd) + sError;
            MsgBoxA.MBox(sError);
        }
        #endregion 復元
    }
}
