/*
 * Loads the application's ini file once into the cached line list lsIniFile, creating its folder
 * or an empty file when missing. It then applies the General section to fields and form controls,
 * and after that, optionally, the per-mode section that holds the command and the ignore list.
 * Each General key is fetched through bGetIniString and validated before anything is applied. A
 * key that fails validation calls ShowIniError, and any values it had not yet assigned keep their
 * current state. The ignore lists are rebuilt while seIgnore is held, and UpdateListIgnore
 * refreshes the view afterwards.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Media;
using System.ServiceProcess;
using System.Security.Principal;
using Microsoft.Win32;

namespace WellaRex {
	internal partial class ufWellaRex : Form {
		/// <summary>
		/// bGeneral selects the General and icon sections, and bSection selects the mode section
		/// with its ignore entries. Either part can run alone, and both share the lsIniFile cache
		/// loaded on the first call.
		/// </summary>
		private void ReadIniReproduce(bool bGeneral, bool bSection) {
			string sAppName, sBuff;
			bool bErr = false;
			int idx;

			// A null list means the file has not been loaded yet, so later calls reuse the cached
			// lines and do not read the file again.
			if (lsIniFile==null) {
				string sDir = Path.GetDirectoryName(sIniFile);
				bool bIniAcc = Directory.Exists(sDir);
				// If the folder cannot be created, bIniAcc stays false, the file is not touched
				// and the cache ends up as an empty list.
				if (!bIniAcc) {
					try {
						Directory.CreateDirectory(sDir);
						bIniAcc=true;
					}
					catch (Exception exp) {
						Library.MsgBoxA.MBox("iniファイル用フォルダを作成できません。\r\nこのため設定された値は保持できません。\r\n\n" + exp.Message);
					}
				}
				if (bIniAcc) {
					bool bFileAccess = File.Exists(sIniFile);
					// A newly written empty file is not read back, because bFileAccess stays
					// false; the cache is then set to an empty list below.
					if (!bFileAccess) {
						try {
							File.WriteAllText(sIniFile,"",oIniEncoding);
						}
						catch (Exception exp) {
							Library.MsgBoxA.MBox("iniファイルを作成できません。\r\nこのため設定された値は保持できません。\r\n\n" + exp.Message);
						}
					}
					if (bFileAccess) {
						try {
							lsIniFile = new List<string>(File.ReadAllLines(sIniFile, oIniEncoding));
						}
						catch (Exception exp) {
							// This is the field bError, not the local bErr, so the read failure
							// stays recorded outside this method.
							bError=true;
							Library.MsgBoxA.MBox("iniファイルの内容を読み込めません。"+exp.Message);
						}
					}
				}
				// Every failure path ends here with an empty list, so the later IndexOf scan of
				// the mode section never sees null.
				if (lsIniFile==null) {
					lsIniFile=new List<string>();
				}
			}

			sBuff = "";

			if (bGeneral) {
				sAppName=sMode[(int)EMode.General];
				List<int> nArray;

				// The whole comma list is kept in sInterim, and only its first field drives
				// scheduling. Split always yields at least one element, so an empty value gives ""
				// and enables schedule control, while "0" disables it.
				if (bGetIniString(sAppName,csInterim,out sBuff)) {
					sInterim = sBuff.Split(',');
					if ( sInterim.Length > 0 ) bScheduleControl = sInterim[0]!="0";
				}

				int iIcon;
				// Text that is not a number is skipped without a message, and the parsed number is
				// cast to the enum as it stands.
				if (bGetIniString(sAppName, csSysTrayIcon, out sBuff) && int.TryParse(sBuff, out iIcon)) { iSysTrayIcon = (ESysTrayIcon)iIcon; }
				
				decimal dcs;
				// bErr starts true and is cleared only when the text parses as a decimal and
				// bSetViewInterval accepts it.
				if (bGetIniString(sAppName,csInterval,out sBuff)) { 
					bErr = true;
					if (decimal.TryParse(sBuff, out dcs)) { bErr = !bSetViewInterval(dcs); }
					if (bErr) ShowIniError(sAppName,csInterval,sBuff);
				}

				nArray = new List<int>();
				if (bGetIniString(sAppName,csWaitTime,out sBuff)) { 
					// Every value must lie within the wait-time control's range. Values are copied
					// by position, and entries beyond the slots of iWaitTime are not used.
					if (bParseIntArray(sBuff, (int)nudWaitTime.Minimum, (int)nudWaitTime.Maximum, nArray)) {
						for (int i = 0; i < Math.Min(nArray.Count, iWaitTime.Length); i++) iWaitTime[i] = nArray[i];
					}
					else ShowIniError(sAppName,csWaitTime,sBuff);
				}

				// Eight values: window state, location flag, x, y, width, height, align flag and
				// topmost flag. The range passed to bParseIntArray is 0, 0, and each field is
				// checked one by one below.
				if (bGetIniString(sAppName,csForm,out sBuff)) { 
					bErr = !bParseIntArray(sBuff, 0, 0, nArray) || (nArray.Count!=8);
					if (!bErr) {
						int iWinState = nArray[0];
						int nLoc = nArray[1];
						int x = nArray[2];
						int y = nArray[3];
						// Width and height are scaled by DpiScl before being compared with
						// MinimumSize, so the limits apply to the scaled size.
						int w = DpiScl(nArray[4]);
						int h = DpiScl(nArray[5]);
						int nSzAll = nArray[6];
						int nTop = nArray[7];
						// The states 0 to 2 are FormWindowState Normal, Minimized and Maximized.
						// If any check fails, nothing from this key is applied.
						if (iWinState>=0 && iWinState <= 2
							&& nLoc >= 0 && nLoc <= 1
							&& w >= MinimumSize.Width && h >= MinimumSize.Height
							&& nSzAll>=0 && nSzAll<=1
						) {
							bLocation = nLoc != 0;
							bAlignLocation = nSzAll != 0;
							Point o = new Point(x, y);
							Size = new Size(w, h);
							// 座標
							if (!bLocation && !bOutOfScreen(Size, o)) {
								StartPosition = FormStartPosition.Manual;
								if (bAlignLocation) AlignLocation(Size, ref o, 0.5f);
								Location = o;
							}
							// The state is kept in eWinState as well as applied to the form.
							eWinState = (FormWindowState)iWinState;
							WindowState = eWinState;
							// TopMost
							bool bTopMost = nTop != 0;
							cxTopMost.Checked = bTopMost;
							TopMost = bTopMost;
						}
					}
					if (bErr) ShowIniError(sAppName,csForm,sBuff);
				}

				int i2;
				// The first value is the row header width, and the rest go to the columns in
				// order. For example, "40,100,80" gives a header of 40, column 0 of 100 and column
				// 1 of 80. Values beyond ColumnCount are ignored.
				if (bGetIniString(sAppName,csColWidthActive,out sBuff)) {
					if (bParseIntArray(sBuff, 0, 2000, nArray)) {
						// 行ヘッダー
						i2 = Math.Min(nArray.Count - 1, dgActive.ColumnCount);
						dgActive.RowHeadersWidth = nArray[0];
						for (int i=0; i < i2; i++) dgActive.Columns[i].Width = nArray[i + 1];
					}
					else ShowIniError(sAppName,csColWidthActive,sBuff);
				}
				if (bGetIniString(sAppName, csColActive, out sBuff)) {
					// The value must be a single index below baColActive.Length.
					if (bParseIntArray(sBuff, 0, baColActive.Length - 1, nArray) && nArray.Count==1) iColActive = nArray[0];
					else ShowIniError(sAppName, csColActive, sBuff);
				}
				// Numbered keys are built as csColActive followed by two digits (00, 01, …), and
				// each holds a name, a tab, and a comma list of 0/1 column flags. Reading stops at
				// the first missing or bad key, and entries already read are kept.
				for (int i = 0; i < baColActive.Length; i++) {
					string s = string.Format("{0}{1:00}", csColActive, i);
					if (!bGetIniString(sAppName, s, out sBuff)) break;
					string[] sa = sBuff.Split('\t');
					if (sa.Length != 2) { ShowIniError(sAppName, s, sBuff); break; }
					saColActive[i] = sa[0];
					if (bParseIntArray(sa[1], 0, 1, nArray)) {
						i2 = Math.Min(nArray.Count, dgActive.ColumnCount);
						for (int j = 0; j < i2; j++) baColActive[i][j] = nArray[j] != 0;
					}
					else { ShowIniError(sAppName, s, sBuff); break; }
				}
				// These widths have no row header entry, unlike the active grid's widths above, so
				// value i goes straight to column i.
				if (bGetIniString(sAppName,csColWidthIgnore,out sBuff)) {
					if (bParseIntArray(sBuff, 0, 2000, nArray)) {
						i2 = Math.Min(nArray.Count, lvIgnore.Columns.Count);
						for (int i=0;i<i2;i++) lvIgnore.Columns[i].Width = nArray[i];
					}
					else ShowIniError(sAppName,csColWidthIgnore,sBuff);
				}
				if (bGetIniString(sAppName, csDspIdxActive, out sBuff)) {
					// Display indexes must be below the column count. They are applied
					// one column at a time, so DataGridView shifts the other columns as each index
					// is set.
					if (bParseIntArray(sBuff, 0, dgActive.ColumnCount - 1, nArray)) {
						i2 = Math.Min(nArray.Count, dgActive.ColumnCount);
						for (int i = 0; i < i2; i++) dgActive.Columns[i].DisplayIndex = nArray[i];
					}
					else ShowIniError(sAppName, csDspIdxActive, sBuff);
				}
				if (bGetIniString(sAppName,csDspIdxIgnore,out sBuff)) {
					if (bParseIntArray(sBuff, 0, lvIgnore.Columns.Count - 1, nArray)) {
						i2 = Math.Min(nArray.Count, lvIgnore.Columns.Count);
						for (int i=0; i < i2; i++) lvIgnore.Columns[i].DisplayIndex = nArray[i];
					}
					else ShowIniError(sAppName,csDspIdxIgnore,sBuff);
				}
				if (bGetIniString(sAppName, csIgnoreNotShare, out sBuff)) {
					// Only the exact text "0" clears the check box; any other text sets it.
					cxIgnoreNotShare.Checked = sBuff != "0";
				}
				if (bGetIniString(sAppName,csSortActive,out sBuff)) { 
					bErr = true;
					// Eight values: sort column (-1 allowed), ascending flag, colour-sort flag,
					// three RGB colours, horizontal scroll amount and auto-sort flag.
					if (bParseIntArray(sBuff, 0, 0, nArray)
						&&(nArray.Count==8)
						&& nArray[0] >= -1 && nArray[0] < dgActive.ColumnCount
						&& nArray[1]>=0 && nArray[1]<=1
						&& nArray[6]>=0 && bIsBool(nArray[7])
					) {
						iSortActive = nArray[0];
						bAscendingActive = nArray[1]==1;
						bColorSort = nArray[2]!=0;
						// The alpha byte is forced to 0xff, so a stored 0x00FF00 becomes opaque
						// 0xFF00FF00. unchecked is needed because 0xff000000 exceeds int.MaxValue.
						oColorAscending = Color.FromArgb( nArray[3] | unchecked( (int)0xff000000) );
						oColorDescending = Color.FromArgb( nArray[4] | unchecked( (int)0xff000000) );
						oColorPause = Color.FromArgb( nArray[5] | unchecked( (int)0xff000000) );
						iScrollHoriz = DpiScl(nArray[6]);
						bSortActiveAuto = nArray[7] != 0;
						bErr=false;
					}
					if (bErr) ShowIniError(sAppName,csSortActive,sBuff);
				}
				if (bGetIniString(sAppName,csSortIgnore,out sBuff)) { 
					bErr = true;
					if (bParseIntArray(sBuff, 0, 0, nArray) && nArray.Count==2
						&& nArray[0] >= 0 && nArray[0] < lvIgnore.Columns.Count
						&& nArray[1] >= 0 && nArray[1] <= 1
					) {
						iSortIgnore = nArray[0];
						bAscendingIgnore = nArray[1]==1;
						bErr=false;
					}
					if (bErr) ShowIniError(sAppName,csSortIgnore,sBuff);
				}
				if (bGetIniString(sAppName, csAllProcess, out sBuff)) { 
					cxAllProcess.Checked = sBuff != "0";
				}
				float fs;
				//インジゲータ
				if (bGetIniString(sAppName,csIndicator,out sBuff) && sBuff!="") {
					bErr=true;
					List<string> saIndicator = new List<string>(sBuff.Split(','));
					if (saIndicator.Count >= 5) {
						try {
							fs = float.Parse(saIndicator[1]);
							// This tests iBusyTime as it is before the third field replaces it. A
							// parse exception from either field jumps to the error message.
							if (fs >= 0 && iBusyTime > 0) {
								laIndicator.Font = new Font(saIndicator[0], fs);
								iBusyTime = int.Parse(saIndicator[2]);
							}
							else goto l1;
						}
						catch { goto l1; }
						// After the font and busy-time fields are removed, the remaining fields
						// become the sIndicator strings.
						saIndicator.RemoveRange(0, 3);
						sIndicator = saIndicator.ToArray();
						bErr = false;
					}
					l1:
					if (bErr) ShowIniError(sAppName,csIndicator,sBuff);
				}
				// 再試行
				List<double> daRts = new List<double>();
				// Two values from 0 to 300, where the total must be at least three times the
				// interval. For example, "30,10" is accepted and "20,10" is rejected.
				if (bGetIniString(sAppName, csRetrySecond, out sBuff)) {
					bErr = true;
					if (bParseDoubleArray(sBuff, 0, 300, ref daRts) && (daRts.Count == 2)) {
						if (daRts[0] >= daRts[1] * 3) {
							dRetrySecond = daRts[0];
							dRetryInterval = daRts[1];
							bErr = false;
						}
					}
					if (bErr) ShowIniError(sAppName, csRetrySecond, sBuff);
				}
				// 予定時刻
				if (bGetIniString(sAppName,csSchedule,out sBuff)) { 
					bErr=true;
					if ( bParseIntArray(sBuff,0,0,nArray)
						&& ( nArray.Count==7 ) 
						&& nArray[0] >= nudAfter.Minimum * 10 && nArray[0] <= nudAfter.Maximum * 10 
						&& nArray[1] >= 0 && nArray[1] <= 1
						&& nArray[2] >= 0 && nArray[2] <= 1
						&& nArray[3] >= nudTimeOut.Minimum && nArray[3] <= nudTimeOut.Maximum
						&& nArray[4] >= 0 && nArray[4] <= 1
					) {
						nudAfter.Value = nArray[0] / 10.0M;
						cxSchedCond.Checked = nArray[1] != 0;
						cxNoDialog.Checked = nArray[2] != 0;
						nudTimeOut.Value = nArray[3];
						bScheduleLoc = nArray[4] != 0;
						oScheduleLoc.X = nArray[5];
						oScheduleLoc.Y = nArray[6];
						bErr=false;
					}
					if (bErr) ShowIniError(sAppName,csSchedule,sBuff);
				}
				// プロセス：ダブルクリック
				if (bGetIniString(sAppName,csDblClkActive,out sBuff)) { 
					// 有効プロセス
					bErr = true;
					// The first value indexes lsDblClickActive. An optional second value of 0 or 1
					// sets the Enter-key flag, and any other value jumps past the bErr reset.
					if ( bParseIntArray(sBuff,0,lsDblClickActive.Count-1,nArray)
						&& (nArray.Count>=1 && nArray.Count<=2) ) {
						iDblClickActive = nArray[0];
						if (nArray.Count>1) { 
							int iTmp = nArray[1];
							if ( iTmp==0 || iTmp==1) {
								bEnterKeyActive = iTmp!=0;
							}
							else goto l1;
						}
						bErr = false;
						l1:;
					}
					if (bErr) ShowIniError(sAppName,csDblClkActive,sBuff);
				}
				if (bGetIniString(sAppName,csDblClkIgnore,out sBuff)) { 
					// 除外プロセス
					bErr = true;
					// The value must be exactly one index into lsDblClickIgnore.
					if ( bParseIntArray(sBuff,0,lsDblClickIgnore.Count-1,nArray)
						&& nArray.Count==1 ) {
						iDblClickIgnore = nArray[0];
						bErr = false;
					}
					if (bErr) ShowIniError(sAppName,csDblClkIgnore,sBuff);
				}
				if (bGetIniString(sAppName, csCloseAfter, out sBuff)) {
					cxCloseAfter.Checked = sBuff != "0";
				}
				// バッテリー
				if (oBattery!=null) { 
					if (bGetIniString(sAppName,csBattery,out sBuff)) { 
						bErr = true;
						// Nine values: three 0/1 flags interleaved with two x,y locations, the
						// battery threshold below 100 and a resume flag. The locations are not
						// range-checked.
						if (bParseIntArray(sBuff,0,0,nArray) 
							&& (nArray.Count==9)
							&& nArray[0]>=0 && nArray[0]<=1
							&& nArray[1]>=0 && nArray[1]<100
							&& nArray[2]>=0 && nArray[2]<=1
							&& nArray[3]>=0 && nArray[3]<=1
							&& nArray[6]>=0 && nArray[6]<=1
						) {
							bNotBattery = nArray[0] != 0;
							nudBattery.Value = nArray[1];
							bNotHide = nArray[2] != 0;
							oBattery.cxNotHide.Checked = bNotHide;
							bBatteryLoc = nArray[3] != 0;
							oBatteryLoc.X = nArray[4];
							oBatteryLoc.Y = nArray[5];
							bBattResume = nArray[6] != 0;
							oBattResumeLoc.X = nArray[7];
							oBattResumeLoc.Y = nArray[8];
							bErr=false;
						}
						if (bErr) ShowIniError(sAppName,csBattery,sBuff);
					}
					if (bGetIniString(sAppName,csBattColor,out sBuff)) { 
						// Colour text is converted by bCnvFromStrColor into oBattColor.
						if (!bCnvFromStrColor(sBuff,ref oBattColor)) ShowIniError(sAppName,csBattColor,sBuff);
					}
				}
				if (bGetIniString(sAppName,csAoAcMsg,out sBuff)) { bAoAcMsg = sBuff != "0"; }
				if (bGetIniString(sAppName,csFourier,out sBuff)) { 
					bErr = true;
					// The layout is 4 bounds values, a digit count from 2 to 5, then six fields
					// read in sequence by bReadBool, which advance idx.
					if (bParseIntArray(sBuff, 0, 0, nArray) && nArray.Count==11) {
						int x, y, w, h, cntMain;
						idx = 0;
						x = nArray[idx++]; y = nArray[idx++]; w = DpiScl(nArray[idx++]); h = DpiScl(nArray[idx++]);
						// Bounds are stored before the remaining fields are checked.
						if ((w <= 0) || (h >= 0)) {
							CFourier.Bounds = new Rectangle(x, y, w, h);
							cntMain = nArray[idx++];
							if (cntMain >= 2 && cntMain <= 5) {
								CFourier.ValueDigit = cntMain;
								if ( bReadBool(ref CFourier.DaLenSec, ref nArray, ref idx) &&
									 bReadBool(ref CFourier.DaPosSec, ref nArray, ref idx) &&
									 bReadBool(ref CFourier.Tip, ref nArray, ref idx) &&
									 bReadBool(ref CFourier.ChartColorOrg, ref nArray, ref idx) &&
									 bReadBool(ref CFourier.Indep, ref nArray, ref idx) &&
									 bReadBool(ref CFourier.Freq, ref nArray, ref idx)
							   ) { bErr = false; }
							}
						}
					}
					// Any failure resets Bounds to an empty rectangle, even one assigned a moment
					// earlier.
					if (bErr) {
						CFourier.Bounds = new Rectangle();
						ShowIniError(sAppName,csFourier,sBuff);
					}
				}
				// ウィンドウ一覧ウィンドウ
				if (bGetIniString(sAppName, csWinList, out sBuff)) {
					bErr = true;
					// The value count must equal lnWinList.Length exactly, and the values are
					// copied by position.
					if (bParseIntArray(sBuff, 0, 0, nArray) && nArray.Count==lnWinList.Length) {
						for (int i=0;i<lnWinList.Length;i++) lnWinList[i]=nArray[i];
						bErr=false;
					}
					if (bErr) ShowIniError(sAppName, csWinList, sBuff);
				}
				if (bGetIniString(sAppName, csWinListCol, out sBuff)) {
					bErr = true;
					if (bParseIntArray(sBuff, 0, 0, nArray) && nArray.Count==lnWinListCol.Length) {
						for (int i=0;i<lnWinListCol.Length;i++) lnWinListCol[i]=nArray[i];
						bErr=false;
					}
					if (bErr) ShowIniError(sAppName, csWinListCol, sBuff);
				}
				if (bGetIniString(sAppName, csNoUsage, out sBuff)) {
					// A fresh list replaces nArray here, so later keys and the chart readers below
					// work with this list.
					nArray = new List<int>();
					bErr = true;
					if (bParseIntArray(sBuff, 0, 0, nArray) && nArray.Count==2) {
						bNoMoveUsage = nArray[0]!=0;
						bNoResizeUsage = nArray[1]!=0;
						bErr=false;
					}
					if (bErr) ShowIniError(sAppName, csNoUsage, sBuff);
				}
				if (bGetIniString(sAppName, csMenuExtend, out sBuff)) {
					bMenuExtend = sBuff != "0";
				}
				// The first field is a border flag, followed by triples of key, size, size. That
				// makes the field count one more than a multiple of three.
				if (bGetIniString(sAppName, csResizeMenu, out sBuff)) {
					string[] sa = sBuff.Split(',');
					bErr = true;
					int cnt = sa.Length;
					if (cnt > 0 && ((cnt - 1) % 3 == 0)) {
						int idx1;
						idx1 = 0;
						bBorder = sa[idx1++].Trim()!="0";
						bool bBad = false;
						while (idx1<cnt) {
							bBad = true;
							string sKey1;
							sKey1 = sa[idx1++];
							bool bRes;
							int r1;
							int r2;
							if (!int.TryParse(sa[idx1++], out r1)) break;
							if (!int.TryParse(sa[idx1++], out r2)) break;
							// Both sizes must be positive. They are stored larger first, so
							// "B,9,16" adds ResizeInfo("B",16,9). Triples read before a bad one
							// remain in lrResize.
							if (r1 <= 0 || r2 <= 0) break;
							bRes = r1 > r2;
							lrResize.Add(new ResizeInfo(sKey1, bRes ? r1 : r2, bRes ? r2 : r1));
							bBad = false;
						}
						// bBad is still true only if the loop broke mid-triple, so success needs
						// every triple consumed.
						if (idx1>=cnt && !bBad) bErr =false;
					}
					if (bErr) ShowIniError(sAppName, csResizeMenu, sBuff);
				}
				// 「動きの滑らかさ重視」
				if (bGetIniString(sAppName, csAnimation, out sBuff)) {
					bErr = true;
					if (bParseIntArray(sBuff, 0, 0, nArray) && nArray.Count==6) {
						int idx1 = 0;
						if ( nArray[0]>=0 && nArray[0]<=2
							&& nArray[3]>=0 && nArray[3]<=2
							&& nArray[2]>=0
							&& nArray[5]>=0
						) {
							nAnimeMove = nArray[idx1++];
							nMoveStep = nArray[idx1++];
							nMovePause = nArray[idx1++];
							nAnimeRestore = nArray[idx1++];
							nResizeStep = nArray[idx1++];
							nResizePause = nArray[idx1++];
							bErr = false;
						}
					}
					if (bErr) ShowIniError(sAppName, csAnimation, sBuff);
				}
				// スクリーンキャプチャ
				if (bGetIniString(sAppName, csScrCapture, out sBuff)) {
					string[] sa = sBuff.Split(',');
					bErr = true;
					int idx1 = 0;
					if (sa.Length == 21) {
						int i;
						if (int.TryParse(sa[idx1++], out i) && i>=0 && i<3) {
							oCapture.CaptureRange = (ECapture)i;
							List<int> ni = new List<int>();
							for (int x = 0; x < 10; x++) {
								if (int.TryParse(sa[idx1++], out i) && i >= 0 && i <= 100) ni.Add(i);
								else break;
							}
							if (ni.Count==10) {
								// The ten values are the outer shadow margins, the inner shadow
								// margins and the ellipse width and height, in that order.
								oCapture.Shadow.Left = ni[0];
								oCapture.Shadow.Right = ni[1];
								oCapture.Shadow.Top = ni[2];
								oCapture.Shadow.Bottom = ni[3];
								oCapture.ShadowN.Left = ni[4];
								oCapture.ShadowN.Right = ni[5];
								oCapture.ShadowN.Top = ni[6];
								oCapture.ShadowN.Bottom = ni[7];
								oCapture.EllipseW = ni[8];
								oCapture.EllipseH = ni[9];
								oCapture.NoPanel = sa[idx1++].Trim()!="0";
								uint ui;
								// Colours are hex text parsed with invariant rules and made
								// opaque, so "808080" becomes 0xFF808080.
								if (uint.TryParse(sa[idx1++], System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out ui)) {
									oCapture.ColorShadow = Color.FromArgb((int)(ui | 0xff000000));
									if (uint.TryParse(sa[idx1++], System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out ui)) {
										oCapture.ColorGrass = Color.FromArgb((int)(ui | 0xff000000));
										if (int.TryParse(sa[idx1++], out i) && i>=0 && i<=6) {
											oCapture.OutputTo = (ECaptureOut)i;
											string sFileNumberFormat = sa[idx1++];
											string sFlname = "";
											bool bBadFormat = false;
											try {
												// The format is tested by formatting
												// cnCaptureNumberMax with it. The file name check
												// looks for the first invalid file name character,
												// and i reaching cr.Length means none was found.
												sFlname = cnCaptureNumberMax.ToString(sFileNumberFormat);
												char[] cr = Path.GetInvalidFileNameChars();
												for (i = 0; i < cr.Length; i++) {
													if (sFlname.IndexOf(cr[i]) >= 0) break;
												}  //ファイル名には使用できない文字列が含まれていなければ
												if (i >= cr.Length) {
													oCapture.FileNumberFormat = sFileNumberFormat;
												}
												else bBadFormat = true;
											}
											catch { }
											if (!bBadFormat && int.TryParse(sa[idx1++], out i) && i >= 0 && i <= cnCaptureNumberMax) {
												oCapture.FileNumber = i;
												oCapture.Active = sa[idx1++].Trim()!="0";
												if (int.TryParse(sa[idx1++], out i) && i >= 0 && i <= 3600) {
													oCapture.TimerSec = i;
													oCapture.WithPointer = sa[idx1++].Trim()!="0";
													if (int.TryParse(sa[idx1++], out i) && i >= 0 && i <= 100000) {
														oCapture.Pause = i;
														bErr = false;
													}
												}
											}
										}
									}
								}
							}
						}
					}
					if (bErr) ShowIniError(sAppName, csScrCapture, sBuff);
				}
				if (bGetIniString(sAppName, csScrCapture1, out sBuff)) {
					string[] sa = sBuff.Split(',');
					bErr = true;
					int idx1 = 0;
					if (sa.Length == 2) {
						// Exactly two boolean fields: copy-screen, then the capture sound flag.
						if (bParseBool(sa[idx1++], ref bCopyScreen)) {
							if (bParseBool(sa[idx1++], ref oCapture.Sound)) bErr = false;
						}
					}
					if (bErr) ShowIniError(sAppName, csScrCapture1, sBuff);
				}
				// 電力モード
				if (bGetIniString(sAppName,csEcoMonitor,out sBuff)) { 
					bErr = true;
					int i;
					if (int.TryParse(sBuff,out i)) {
						// Only 1 or 2 are accepted as monitor power modes.
						if (i==1 || i==2) {
							eMonPower = (Win32Api.W32.eMonitorPower)i;
							bErr = false;
						}
					}
					if (bErr) ShowIniError(sAppName,csEcoMonitor,sBuff);
				}
				if (bGetIniString(sAppName,csCntxMenuDefectRecover,out sBuff)) { 
					bCntxMenuDefectRecover = sBuff.Trim()!="0";
				}
				if (bGetIniString(sAppName,csDisableIdle,out sBuff)) { 
					bErr = true;
					if (bParseIntArray(sBuff,0,0,nArray) 
						&& nArray.Count==2
						&& bIsBool(nArray[0])
						&& bIsBool(nArray[1])
					) {
						Idle.Reproduce = nArray[0]!=0;
						// The disable flag is applied only when reproduction is on; otherwise
						// Idle.Disable keeps its value.
						if (Idle.Reproduce) Idle.Disable = nArray[1]!=0;
						bErr = false;
					}
					if (bErr) ShowIniError(sAppName,csDisableIdle,sBuff);
				}
				if (bGetIniString(sAppName, csAudioVolume, out sBuff)) {
					bErr = true;
					// The values are parsed straight into the lnVolume field: 2 to 27 values, each
					// from 0 to 100, with the first one 0 or 1.
					if ( bParseIntArray(sBuff,0,100,lnVolume)
						&& lnVolume.Count>=2 && lnVolume.Count<=27
						&& (lnVolume[0]==0 || lnVolume[0]==1)
					) bErr = false;
					if (bErr) ShowIniError(sAppName, csAudioVolume, sBuff);
				}
				if (bGetIniString(sAppName, csShowEach, out sBuff)) {
					int iVal;
					if (int.TryParse(sBuff,out iVal)) {
						cxShowEach.Checked = iVal!=0;
					}
					else ShowIniError(sAppName,csShowEach,sBuff);
				}
				if (bGetIniString(sAppName,csEnableTimer,out sBuff)) { 
					int iVal;
					if (int.TryParse(sBuff,out iVal)) {
						bEnableTimer = iVal!=0;
					}
					else ShowIniError(sAppName,csEnableTimer,sBuff);
				}
				if (bGetIniString(sAppName, csExtendActive, out sBuff)) {
					bErr = true;
					// Fourteen values: eight flags, three enum values, the last width, a
					// chart-value mode and a top process count. Only the chart-value mode (0 to 3)
					// is range-checked, and the count is read either way.
					if ( bParseIntArray(sBuff,0,0,nArray) && nArray.Count==14) {
						int idx1 = 0;
						bExtendActive = nArray[idx1++]!=0;
						bShowChart = nArray[idx1++]!=0;
						bShowText = nArray[idx1++]!=0;
						bShowTipOnly = nArray[idx1++]!=0;
						bShowTextAll = nArray[idx1++]!=0;
						bShowTextWidth = nArray[idx1++]!=0;
						bExtActCols = nArray[idx1++]!=0;
						bChartAllData = nArray[idx1++] != 0;
						eDispItem = (EDispItem)nArray[idx1++];
						eTipActive = (ETipActive)nArray[idx1++];
						eScaleMode = (EScaleMode)nArray[idx1++];
						nWidthLast = nArray[idx1++];
						int iSCV = nArray[idx1++];
						bErr = iSCV<0 || iSCV>3;
						if (!bErr) eShowChartValue = (EShowChartValue)iSCV;
						nShowTopProc = nArray[idx1++];
					}
					if (bErr) ShowIniError(sAppName, csExtendActive, sBuff);
				}
				if (bGetIniString(sAppName, csValidIgnore, out sBuff)) {
					int iVal;
					// Accepts 0 to 2 as the EIgnore value.
					if (int.TryParse(sBuff, out iVal) && iVal>= 0 && iVal < 3) {
						eIgnore = (EIgnore)iVal;
					}
					else ShowIniError(sAppName, csValidIgnore, sBuff);
				}
				if (bGetIniString(sAppName, csEllipsisAct, out sBuff)) {
					bErr = true;
					if (bParseIntArray(sBuff, 0, 0, nArray) && nArray.Count==2) {
						bEllipsis = nArray[0]!=0;
						bEllipsisHeader = nArray[1]!=0;
						bErr =false;
					}
					if (bErr) ShowIniError(sAppName, csEllipsisAct, sBuff);
				}
				// ChartSet
				AppNameState st = new() { sAppName = sAppName };
				IntArrayState ia = new() { nArray = nArray };
				bReadChartStg("ChartCpu", chartCpu, ref st, ref ia);
				bReadChartStg("ChartPhyMemory", chartPhys, ref st, ref ia);
				bReadChartStg("ChartCommit", chartCommit, ref st, ref ia);
				bReadChartStg("ChartIo", chartIo, ref st, ref ia);
				bReadChartStg("ChartDisk", chartDisk, ref st, ref ia);
				bReadChartStg("ChartNet", chartNet, ref st, ref ia);
				// System State
				if (bGetIniString(sAppName, csSysState, out sBuff)) {
					bErr = true;
					int[] nOrder = CSysState.Order;
					// There are 22 fixed values followed by one order entry per element of
					// CSysState.Order, so with 6 order slots the key holds 28 values.
					if (bParseIntArray(sBuff, 0, 0, nArray) && nArray.Count == (22 + nOrder.Length)) {
						int idx1 = 0;
						int iChartData, iChart;
						int nChartWidth, nChartMarg;
						
						int nFrameMarg;
						Size pnSz, pnTxSz;
						int nState;
						int iBdrSty;
						int nText;
						int nTopMost;
						Point ptLoc;
						int nBkCol;
						int iChartLa;
						int[] wrk = new int[nOrder.Length];
						int i;
						
						const int cnSqr = 5;

						iChartData = nArray[idx1++];
						nChartWidth = nArray[idx1++];
						// Margins and panel sizes are scaled by DpiScl, while the chart width
						// value is used unscaled.
						nChartMarg = DpiScl(nArray[idx1++]);
						nFrameMarg = DpiScl(nArray[idx1++]);
						pnSz = new Size(DpiScl(nArray[idx1++]), DpiScl(nArray[idx1++]));
						pnTxSz = new Size(DpiScl(nArray[idx1++]), DpiScl(nArray[idx1++]));
						int nLocation = nArray[idx1++];
						iChart = nArray[idx1++];
						Size szChart = new Size(DpiScl(nArray[idx1++]), DpiScl(nArray[idx1++]));
						int nVert = nArray[idx1++];

						int nLoc = nArray[idx1++];
						ptLoc = new Point(nArray[idx1++], nArray[idx1++]);
						nState = nArray[idx1++];
						nText = nArray[idx1++];
						iChartLa = nArray[idx1++];
						iBdrSty = nArray[idx1++];
						nTopMost = nArray[idx1++];
						nBkCol = nArray[idx1++];
						// Each panel size must exceed the DPI-scaled 5-pixel square in both
						// directions.
						int nSqr = DpiScl(cnSqr);

						for (i = 0; i < nOrder.Length; i++) wrk[i] = nArray[idx1 + i];
						if ( // 妥当性チェック
							iChartData >= 0 && iChartData <= 2
							&& (iChartData != 1 || nChartWidth >= pnCpu.Width - chartCpu.BorderWidth * 2)
							&& nChartMarg >= -1
							&& nFrameMarg >= 0
							&& pnSz.Width > nSqr && pnSz.Height > nSqr && pnTxSz.Width > nSqr && pnTxSz.Height > nSqr
							&& bIsBool(nLocation)
							&& ((iChart & 0x3f) != 0x00)
							&& bIsBool(nVert)
							&& bIsBool(nLoc)
							&& nState >= 0 && nState <= 2
							&& bIsBool(nText)
							&& iChartLa >= 0 && iChartLa <= 1023
							&& iBdrSty >= 0 && iBdrSty <= (int)EBorder.Info
							&& bIsBool(nTopMost)
							&& bIsBool(nBkCol)
						) {
							CSysState.ChartData = (EChartData)iChartData;
							CSysState.MrgnChart = nChartMarg;
							CSysState.MrgnFrame = nFrameMarg;
							CSysState.PnMin = pnSz;
							CSysState.PnMinText = pnTxSz;
							bSysState = nLocation != 0;
							CSysState.Chart = (EChart)iChart;
							CSysState.PnSize = szChart;
							CSysState.Vertical = nVert != 0;
							CSysState.Loc = (nLoc == 0) ? null: new Point?(ptLoc);
							CSysState.WindowState = (FormWindowState)nState;
							CSysState.ShowTextE = nText != 0;
							CSysState.ChartLabel = (EChartLa)iChartLa;
							CSysState.BdrStyle = (EBorder)iBdrSty;
							CSysState.TopMost = nTopMost != 0;
							CSysState.TextBackColor = nBkCol != 0;
							// Order
							for (i = 0; i < nOrder.Length; i++) {
								bErr = !Array.Exists(wrk, o => o == i);
								if (bErr) break;
							}
							if (!bErr) Array.Copy(wrk, nOrder, nOrder.Length);
						}
					}
					if (bErr) ShowIniError(sAppName, csSysState, sBuff);
				}
				// System State
				if (bGetIniString(sAppName, csSysStateLa, out sBuff)) {
					// One per-chart flag followed by one label value for each entry of chartAll.
					bool bReSetLa = bParseIntArray(sBuff, 0, 0, nArray) && nArray.Count==1+chartAll.Length;
					if (bReSetLa) {
						int idx1= 0;
						int iChartLaEach = nArray[idx1++];
						EChartLa[] exLa = CSysState.ChartLaE;
						bReSetLa = bIsBool(iChartLaEach);
						if (bReSetLa) {
							CSysState.ChartLaEach = iChartLaEach!=0;
							// All label values are checked to lie from 0 to 1023 before any is
							// written, so a bad value leaves every label unchanged.
							for (int i = 0; bReSetLa && i < exLa.Length; i++) {
								int n = nArray[idx1+i];
								bReSetLa = n>=0 && n<=1023;
							}
							if (bReSetLa) {
								for (int i = 0; i < exLa.Length; i++) {
									exLa[i] = (EChartLa)nArray[idx1++];
								}
							}
						}
					}
					if (!bReSetLa) ShowIniError(sAppName, csSysStateLa, sBuff);
				}
				// The watch and monitor settings are read by helpers that take a key prefix and,
				// for the watch settings, a column count, sharing the section name through st.
				ReadWatchStg("Sys", oWatchSysStg, saWatchS.Length, ref st);
				ReadWatchStg("Prc", oWatchProcStg, oaNumColumn.Length, ref st);
				ReadMonitorStg("Prc", ref ufMonitor.oMoniLatest, ref st);
				ReadMonitorStg("Sys", ref ufMonitor.oMoniSys, ref st);
				// 開発者用
				if (bGetIniString(sAppName,csDevelopment,out sBuff)) {
					bErr = true;
					int h;
					if ( bParseIntArray(sBuff,0,0,nArray) && nArray.Count==5) {
						bool bReset;
						h=0;
						bBuldDate = nArray[h++]!=0;
						bReset = nArray[h++] != 0;
						laReset.Visible = bReset;
						laReset.Enabled = bReset;
						cxStrFrame.Visible = bReset;
						// Dbg
						h++;
						nHome = nArray[h++];
						bHomeIdle = nArray[h++] != 0;
						bErr = false;
					}
					if (bErr) ShowIniError(sAppName,csDevelopment,sBuff);
				}
				else {
					bBuldDate = CMy.DevEnv;
					bool b = false;
					laReset.Enabled = b;
					laReset.Visible = b;
					cxStrFrame.Visible = b;
				}
				// Procexp
				ReadProcStg(csProcExpl, ref bMenuProcExpl, ref sProcExpl, ref st);
				ReadProcStg(csProcHack, ref bMenuProcHack, ref sProcHack, ref st);
				if (bGetIniString(sAppName, csAboutInterval, out sBuff)) {
					int n;
					if (int.TryParse(sBuff, out n)) {
						Library.AboutC.Interval = n;
					}
					else ShowIniError(sAppName, csAboutInterval, sBuff);
				}
				// A missing key leaves the flag as it is, and only a present but unparsable value
				// is reported.
				if (bGetIniString(sAppName, csChartWidthTime, out sBuff) && !bParseBool(sBuff, ref bChartWidtnTime)) ShowIniError(sAppName, csChartWidthTime, sBuff);
				if (bGetIniString(sAppName, csDpiConfirm, out sBuff) && !bParseBool(sBuff, ref bDpiConfirm)) ShowIniError(sAppName, csDpiConfirm, sBuff);
				// Icon
				sAppName = csIconAlt;
				// The base key turns the feature on or off. Numbered keys (base name plus three
				// digits) then hold a target, a tab, an icon and an optional tab with an index,
				// and the first missing number ends the list normally.
				if (bGetIniString(sAppName, csIconAltItem, out sBuff)) {
					bErr = true;
					string sKey = csIconAltItem;
					bIconAlt = sBuff != "0";
					for (int i = 0; i < cnCaptureNumberMax; i++) {
						sKey = string.Format("{0}{1:000}",csIconAltItem,i);
						if (!bGetIniString(sAppName, sKey, out sBuff)) {
							bErr = false;
							break;
						}
						string[] sa=sBuff.Split('\t');
						bErr = (sa.Length!=2) && (sa.Length!=3);
						if (bErr) break;
						string sTgt = sa[0];
						// Rooted paths are lowercased so that path targets can be matched without
						// regard to case.
						if (Path.IsPathRooted(sTgt)) sTgt = sTgt.ToLower();
						CIconAlt oIA = new CIconAlt { Tgt = sTgt };
						string sIco = sa[1];
						// A "SIID_" prefix, matched regardless of case, names a stock icon by its
						// enum member after the prefix.
						if (sIco.StartsWith("SIID_", true, System.Globalization.CultureInfo.CurrentCulture)) {
							oIA.IconKind = CIconAlt.EIcon.SIID;
							Win32Api.W32.SHSTOCKICONID sii;
							// Enum.TryParse also accepts numeric text, so IsDefined rejects
							// numbers that are not named members.
							if (!Enum.TryParse<Win32Api.W32.SHSTOCKICONID>(sIco.Substring(5), true, out sii)
								|| !Enum.IsDefined(typeof(Win32Api.W32.SHSTOCKICONID), sii)
							) break;
							oIA.SIID = sii;
						}
						else {
							oIA.IconPath = sIco;
							string sExt = Path.GetExtension(sIco).ToLower();
							// A .ico file is used directly, while .exe and .dll files may give a
							// non-negative icon index as a third field.
							if (sExt == ".ico") oIA.IconKind = CIconAlt.EIcon.IconPath;
							else if (sExt == ".exe" || sExt == ".dll") {
								oIA.IconKind = CIconAlt.EIcon.ExePath;
								if (sa.Length==3) {
									oIA.IconKind = CIconAlt.EIcon.ExePath;
									if ( !int.TryParse(sa[2], out oIA.IconIndex) || oIA.IconIndex<0) break;
								}
							}
							else break;
						}
						loIconAlt.Add(oIA);
					}
					if (bErr) ShowIniError(sAppName, sKey, sBuff);
				}
			}
			
			// Everything below handles the per-mode section and runs only when bSection is set.
			if (!bSection) return;
			EMode m = (EMode)iMode;
			// Unless the not-shared option is checked, Hibernate shares the Shutdown section and
			// the other modes share the Standby one. Shutdown and reboot use their own section.
			if (cxIgnoreNotShare.Checked || m == EMode.Shutdown || m == EMode.Reboot) {
				sAppName = sMode[iMode];
			}
			else {
				m = (m == EMode.Hibernate) ? EMode.Shutdown : EMode.Standby;
				sAppName = sMode[(int)m];
			}
			//コマンド
			if (bGetIniString(sAppName,csCommand,out sBuff)) { 
				tbCommand.Text = sBuff;
			}

			// 除外プロセス（新）
			seIgnore.Wait();

			ldIgnore.Clear();
			lsIgnoreName.Clear();
			lsIgnorePath.Clear();
			lsIgnorePathLower.Clear();
			// Dates are parsed with Japanese culture rules, and the second argument lets user
			// settings override them.
			System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("ja-JP", true);

			string path, suff;
			// Entry keys start with the first three characters of the section name; lines without
			// that prefix are skipped.
			suff = sAppName.Substring(0, 3);
			// The section header is found by exact line match, and the scan ends at the next line
			// starting with "[".
			if ((idx = lsIniFile.IndexOf("[" + sAppName + "]")) >= 0) {
				idx++;
				for (; idx < lsIniFile.Count; idx++) {
					sBuff = lsIniFile[idx];
					if (sBuff.StartsWith("[")) break;
					if (sBuff.Length >= suff.Length && sBuff.Substring(0, suff.Length).CompareTo(suff) == 0) {
						string sKey;
						int i;
						i = sBuff.IndexOf('=');
						if (i >= 0) {
							sKey = sBuff.Substring(0, i);
							sBuff = sBuff.Substring(sBuff.IndexOf('=') + 1);
							string[] sa = sBuff.Split(',');
							bErr = true;
							// The value must be a date, a name and a path separated by commas. Any
							// other field count ends the scan, so later entries are not loaded.
							if (sa.Length != 3) break;
							string cnt = sa[0];
							string dat = sa[1];
							path = sa[2];
							DateTime ddt;
							try {
								ddt = DateTime.Parse(cnt, provider);
							}
							catch {
								// An unparsable date skips this entry and reports its key.
								goto l1;
							}
							ldIgnore.Add(ddt);
							lsIgnoreName.Add(dat);
							lsIgnorePath.Add(path);
							string sLower = path.ToLower();
							lsIgnorePathLower.Add(sLower);
							// The lowercased path is preferred as the image key, and the name is
							// used when the path is empty.
							iSetImageList(sLower != "" ? sLower : dat);
							bErr = false;
							l1:
							if (bErr) ShowIniError(sAppName, sKey, sBuff);
						}
					}
				}
			}
			// The change flag is set before the semaphore is released, and the list view is
			// refreshed only afterwards, outside the lock.
			bIgnoreChanged = true;
			seIgnore.Release();
			UpdateListIgnore();
		}
	}
}
