/*
 * Captures a screen rectangle as a bitmap and sends it to the clipboard or to an auto-numbered
 * file on the desktop. It also builds the resize menu and wraps a few session-lock and
 * desktop-composition calls. bCopyWindow runs bCopyWindowBody, which picks the target window from
 * oCapture.eCopyTrgt and can wait first. It then computes the capture rectangle by growing the
 * target's range over overlapping visible windows of the same thread, and places coloured ufPanel
 * forms behind them. The panels and any recorded region handles are kept in oCapture.Panel and
 * oCapture.PanelRegion, and bCopyWindow removes them after every attempt, whatever the result.
 * Errors come back as text in sError, where an empty string means success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms; // add System.Windows.Forms.dll
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using System.Threading;
using System.Windows.Forms.VisualStyles;
using Library;
using Win32Api;

namespace WellaRex {
	partial class ufWellaRex : Form {

		/// <summary>
		/// Fills oMenu with resize entries and routes their clicks, and those of the vertical
		/// submenu, to ResizeMenuItemClicked, which tells them apart by Tag: "RM", "RH"+index,
		/// "RV"+index, "RB" and "RO". Each call adds the handler and all items to oMenu; only
		/// lrResize is filled just once.
		/// </summary>
		internal void SetResizeMenu(ToolStripMenuItem oMenu) {

			oMenu.DropDownItemClicked	+= ResizeMenuItemClicked;

			// lrResize is shared across calls and filled only while empty, so the five presets
			// from 320x240 to 1280x1024 are added once.
			if (lrResize.Count == 0) {						// set once (avoid to add resize list every)
				// The three arrays run in parallel: index ix in each gives one preset's title,
				// width and height.
				string[]	sT = { "QVGA",  "VGA",  "SVGA",  "XGA",  "SXGA" };
				int[]		nW = {  320  ,  640  ,  800  , 1024  , 1280   };
				int[]		nH = {  240  ,  480  ,  600  ,  768  , 1024   };
				for (int ix = 0;  ix < sT.Length;  ix ++) {
					ResizeInfo  oI	= new ResizeInfo(sT [ix],  nW [ix],  nH [ix]);
					lrResize.Add(oI);
				}
			}

			ToolStripMenuItem  oItem	= (ToolStripMenuItem)oMenu.DropDownItems.Add("手動(&M)");
			oItem.Tag					= "RM";
			// The manual item is checked when the current double-click action is csMenuRestore.
			oItem.Checked				= lsDblClickActive [iDblClickActive] == csMenuRestore;
			oMenu.DropDownItems.Add(new ToolStripSeparator());

			for (int ix = 0; ix < lrResize.Count; ix++) {
				// The label is width x height and then the title; for example index 1 gives
				// "640x480 VGA" plus whatever sSCut appends for "1".
				string		sT = lrResize [ix].Width.ToString() + "x" + lrResize [ix].Height.ToString() + " " + lrResize [ix].Title;
				// Only indexes below 10 get a shortcut suffix, because each one takes a single
				// digit.
				if (ix < 10)
					sT += sSCut(ix.ToString());
				oItem					= (ToolStripMenuItem)oMenu.DropDownItems.Add(sT);
				oItem.Tag				= "RH" + ix.ToString();
				// A preset larger than the work area in either dimension stays listed but
				// disabled; for example, 1280x1024 is greyed on a 1280x800 work area.
				if (lrResize [ix].Width > oWkArea.Width || lrResize [ix].Height > oWkArea.Height)
					oItem.Enabled = false;
			}

			oMenu.DropDownItems.Add (new ToolStripSeparator());

			// 縦長(&V)
			oItem						= (ToolStripMenuItem)oMenu.DropDownItems.Add("縦長(&V)");
			// The submenu needs its own handler because clicks on items in a nested drop-down are
			// raised on that submenu, not on oMenu.
			oItem.DropDownItemClicked	+= ResizeMenuItemClicked;
			for (int ix = 0;  ix < lrResize.Count;  ix ++) {
				// Vertical entries swap the pair, so VGA appears as "480x640 VGA".
				string		sT = lrResize [ix].Height.ToString() + "x" + lrResize [ix].Width.ToString() + " " + lrResize [ix].Title;
				if (ix < 10)
					sT += sSCut(ix.ToString());
				ToolStripMenuItem	oSub	= (ToolStripMenuItem)oItem.DropDownItems.Add(sT);
				oSub.Tag				= "RV" + ix.ToString();
				// Height is compared with the work-area width and Width with its height, to match
				// the rotated size.
				if (lrResize [ix].Height > oWkArea.Width || lrResize [ix].Width > oWkArea.Height)
					oSub.Enabled			= false;
			}

			oMenu.DropDownItems.Add(new ToolStripSeparator());

			// boder
			oItem					= (ToolStripMenuItem)oMenu.DropDownItems.Add("サイズは縁を含む(&B)");
			oItem.Tag				= "RB";
			// The border item's check mirrors bBorder.
			oItem.Checked			= bBorder;
			oMenu.DropDownItems.Add(new ToolStripSeparator());

			// No animation (Once processing) flag
			oItem				= (ToolStripMenuItem)oMenu.DropDownItems.Add("1回で変更(&O)");
			oItem.Tag			= "RO";
			// The one-step item is checked when nAnimeRestore is zero.
			oItem.Checked		= nAnimeRestore == 0;

		}

		// LockWorkStation -------------------------------------------------------
		internal bool bLockScreen(out string sError) {
			// On success sError is empty; on failure the last Win32 error is turned into text.
			if (W32.LockWorkStation()) {
				sError = "";
				return	true; 
			}
			sError = "LockWorkStation(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
			return false;
		}

		// Handle it in wndProc ---------------------------------------------------
		internal bool bLockAndPowerSaveMonitor(out string sError) {
			// Registration comes before the lock so that session changes of this session,
			// including the lock itself, are delivered to this form's handle.
			if (! W32.WTSRegisterSessionNotification(Handle, (int)W32.NotifyFor.ThisSession)) {
				sError = "WTSRegisterSessionNotification(): " + W32.sLastWin32Error();
				return	false;
			}
			if (! bLockScreen(out sError)) {
				// The lock error is prefixed with a line of its own.
				sError = "ロックできません。\n" + sError;
				return	false; 
			}
			sError = "";
			return	true; 
		}

		internal bool bCopyWindow (IntPtr hWnd, out string sError) {

			// Holding Shift while the target is the whole screen sets HideMe, which makes
			// bCopyWindowBody hide this program's own forms and tray icon during the grab.
			oCapture.HideMe	= this.oCapture.eCopyTrgt == ECopyTarget.Screen && (Control.ModifierKeys & Keys.Shift) != 0;
			// The body returns early at many points, so the cleanup is done here afterwards;
			// panels created before an early return are removed as well.
			bool  bT		= bCopyWindowBody(hWnd, out sError);

			// Close Panel
			foreach (ufPanel oT in this.oCapture.Panel) {
				// Each panel is closed and disposed, and the list is cleared so the next capture
				// starts with none.
				oT.Close();
				oT.Dispose();
			}
			oCapture.Panel.Clear();

			// delete region
			foreach (IntPtr hT in this.oCapture.PanelRegion)
				W32.DeleteObject(hT);
			// The regions deleted above are those that oUndelayPanel recorded after SetWindowRgn
			// failed; clearing the list stops them being deleted again.
			oCapture.PanelRegion.Clear();

			return	bT; 
		}


		// 画像をコピー -------------------------------------------------------------------------------

		private bool bCopyWindowBody(IntPtr hWnd, out string sError) {

			// sError starts empty, so early returns of false such as "no foreground window" carry
			// no message. The method returns true without capturing when the user cancels a
			// dialog.
			sError = "";

			// hWnd: copy window で押された window
			W32.WINDOWINFO	oInfo	= new W32.WINDOWINFO ();
			// uPID receives the owning process ID, and uThread the owning thread ID, which is
			// later used to enumerate that thread's windows.
			UInt32	uPID;					// = Window の Handle と Process の Handle は異なる
			UInt32	uThread = 0;

			int			nProcessID;
			string		sProcess;
			string		sHwnd;
			bool		bGrass;
			List<string> lsCollect;
			Size		oSize;
			Point		oPosition;
			int			nError;
			List<Form>	loForm	= new List<Form>();

			// pause
			if (oCapture.TimerOn) {
				// With the timer on, the capture time is now plus dTimerSec() seconds plus Pause
				// milliseconds; for example, 3 s and a Pause of 500 give 3.5 s from now.
				oCapture.DateCapture	= DateTime.Now.AddSeconds(dTimerSec() + oCapture.Pause * 1.0/1000);
				bUpdateListIf();
				// The wait sleeps in slices of at most 100 ms and pumps messages between them so
				// the UI stays responsive; it ends once the remaining time is negative.
				while (true) {
					TimeSpan	oT	= oCapture.DateCapture.Subtract(DateTime.Now);
					double		dT	= oT.TotalMilliseconds;
					if (dT < 0)
						break;
					Thread.Sleep(dT > 100 ? 100 : (int)dT);
					Application.DoEvents();
				}
			}

			// 取得
			nProcessID	= 0;				// 対象 Window の ProcessID
			sProcess	= null;				// 対象 Window の ProcessName
			sHwnd		= null;				// 対象 Window の HWND
			// lhVisible is cleared so that the later check enumerates this target's thread afresh.
			this.lhVisible.Clear();
			if (this.oCapture.eCopyTrgt == ECopyTarget.Screen) {
				hWnd		= W32.GetDesktopWindow();
			} else if (this.oCapture.eCopyTrgt == ECopyTarget.ActiveWindow) {
				hWnd		= W32.GetForegroundWindow();
				if (hWnd == IntPtr.Zero)
					return	false;
			} else if (this.oCapture.eCopyTrgt == ECopyTarget.Window) {
				if (hWnd == IntPtr.Zero) {
					// Bit 0 of lnWinList[0] marks a registered main window; without it the user is
					// asked whether to pick a window from a list instead.
					if ((lnWinList [0] & 1) != 1) {					// main window
						sError = "メイン・ウインドウが登録されてないので\nウインドウを特定できません。";
						return	false;
					}
					// Reading ProcessName throws if the process has gone; that case returns false
					// with no message.
					try {
						sProcess	= oProcClicked.ProcessName;
					} catch {
						return	false;
					}
					nProcessID	= oProcClicked.Id;
					if (Library.MsgBoxA.MBox(sMsgHead(nProcessID.ToString(), sProcess) +
									"メイン・ウインドウが登録されていません。\nキャンセルして、他の方法で行うことを勧めます。\n継続（リストして選択）しますか。",
								Library.MsgBoxA.MBBtns.OKCancel, Library.MsgBoxA.MBDBtn.Bt2) != DialogResult.OK) {
						// Cancelling counts as a handled outcome, so true is returned with no
						// capture and no error.
						return	true; 
					}

					int nT		= nImageIndex(0);
					// The selection dialog is modal; once it closes, the handle is read from
					// hWindow.
					ufWinList	oF	= new ufWinList (oProcClicked, nT, this, csMenuCopyImg);
					oF.ShowDialog (this);
					oF.Dispose();
					hWnd	= hWindow;				// window 選択画面の hWindow
				}
			} else {
				sError = "Error in bCopyWindowBody()\r\noCapture.eCopyTrgt: " + this.oCapture.eCopyTrgt.ToString();
				return	false;
			}
			// Handles from every branch are checked here, so a window that closed in the meantime,
			// or a zero handle, ends the capture quietly.
			if (! W32.IsWindow(hWnd))						// Window が存在しない場合
				return	false;
			uThread	= W32.GetWindowThreadProcessId(hWnd, out uPID);
			nProcessID	= (int)uPID;
			// sHwnd holds the process ID as text; in this method it only feeds sMsgHead.
			sHwnd		= nProcessID.ToString();
			try {
				Process oP	= Process.GetProcessById (nProcessID);
				sProcess	= oP.ProcessName;
				oP.Dispose();
			} catch {
				return	false;
			}
			// bGrass tells whether composition is on; a failed DWM query fills sError and aborts.
			bGrass		= bGrassEnabled(out sError);
			if (sError != "")
				return	false;

			// obtain target window info
			oInfo.cbSize	= (UInt32)Marshal.SizeOf (oInfo);
			if (! W32.GetWindowInfo(hWnd, ref oInfo)) {
				sError = "GetWindowInfo(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
				return	false;
			}

			// collecting error if error
			lsCollect	= new List<string>();
			// Hidden and minimized states are collected, so a window in both states gets one
			// message with both words joined by "、".
			if ((oInfo.dwStyle & (UInt32)W32.WS.VISIBLE) != (UInt32)W32.WS.VISIBLE) {	//=if (|! W32.IsWindowVisible(hWnd)) {の方がはやい？
				lsCollect.Add ("非表示");	// = "invisible"
			}
			if ((oInfo.dwStyle & (UInt32)W32.WS.MINIMIZE) == (UInt32)W32.WS.MINIMIZE) {
				lsCollect.Add ("最小化");	// minimized
			}
			if (lsCollect.Count != 0) {
				lsCollect.Insert(0, "このウインドウは");
				// The closing text is appended to the last entry so the parts read as one
				// sentence.
				lsCollect [lsCollect.Count - 1] += "です。\nこのため画像をコピーできません。";
				sError	= sMsgHead(sHwnd, sProcess, hWnd) + string.Join("、", lsCollect.ToArray());
				return	false;
			}

			// arrange window pos (to active)
			if (this.oCapture.eCopyTrgt != ECopyTarget.Screen && oCapture.Active) {
				if (! bForegroundWin(hWnd)) {
					sError	= sMsgHead(sHwnd, sProcess, hWnd) + "ウインドウをアクティブにできません。";
					return	false;
				}
				Application.DoEvents();							// == Window 再描画
				oInfo.dwWindowStatus	= 1;							// Active = on
			}

			// create background panel
			nError		= 0;											// error of SetWindowPos()
			this.oCapture.PosFail	= false;
			// The screen, or a maximized window, takes its client size at position 0,0, and no
			// panels are made.
			if (this.oCapture.eCopyTrgt == ECopyTarget.Screen || ((oInfo.dwStyle & 0x01000000u) != 0)) {		// WS_MAXIMIZE
				oSize		= new Size(oInfo.rcClient.Right - oInfo.rcClient.Left, oInfo.rcClient.Bottom - oInfo.rcClient.Top);	// Screen または最大化なら client size
				oPosition	= new Point(0, 0);
			} else {
				// A panel goes directly behind the target; with composition on it follows the DWM
				// frame bounds, otherwise the window rectangle.
				if (! this.oCapture.NoPanel) {
					ufPanel	oT		= bGrass ? oUndelayPanelGrass(hWnd, this.oCapture.ColorGrass, out nError, out sError) 
													: oUndelayPanel(hWnd, oInfo.rcWindow, this.oCapture.ColorGrass, true, out nError, out sError);
					if (oT != null)
						this.oCapture.Panel.Add(oT);
					// A SetWindowPos error is fatal only when Active is off; otherwise it just
					// sets PosFail, which later triggers re-activation.
					if (nError != 0 && ! this.oCapture.Active)									// Window Error ignore if actibe
						sError	= sSetWindowPosError(nError);
					if (sError != "")
						return	false;
					// PosFail is sticky: once any panel fails, it stays true for the rest of this
					// capture.
					if (! this.oCapture.PosFail)
						this.oCapture.PosFail	= nError != 0;
				}

				int		nLeft, nTop, nRight, nBottom;
				// The target's own range seeds the running bounding box oSum.
				GetCaptureRange(oInfo, bGrass, out nLeft, out nTop, out nRight, out nBottom);
				W32.RECT	oSum	= new W32.RECT() { Left = nLeft, Right = nRight, Top = nTop, Bottom=nBottom };

				// visible window list
				if (lhVisible.Count == 0) {									// ウィンドウ順序は、てんでんバラバラ (*EnumThreadRWindows())
					if (! bGetVisibleWinList(uThread, out sError))
						return	false;
				}


				// oSum keeps growing until a full pass adds nothing. For example, if window B
				// overlaps only window A, which overlaps the target, and B is visited before A,
				// then B joins on the second pass.
				while(true) {
					W32.RECT	oBefore	= oSum;
					foreach(IntPtr hTarget in lhVisible) {
						// oInfo is reused for every window, so its size field is reset before each
						// call.
						oInfo.cbSize	= (UInt32) Marshal.SizeOf(oInfo);
						if (! W32.GetWindowInfo(hTarget, ref oInfo)) {
							sError	= "GetWindowInfo(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
							return	false;
						}

						// Windows of the thread that have WS_DLGFRAME also get their own backing
						// panel.
						if (! this.oCapture.NoPanel && (oInfo.dwStyle & 0x00400000u) == 0x00400000u) {		// WS_DLGFRAME
							ufPanel	oT	= bGrass ? oUndelayPanelGrass(hTarget, this.oCapture.ColorGrass, out nError, out sError) 
														: oUndelayPanel(hTarget, oInfo.rcWindow, this.oCapture.ColorGrass, true, out nError, out sError);
							if (oT != null)
								oCapture.Panel.Add(oT);
							if (nError != 0 && ! this.oCapture.Active)									// Window Error ignore if actibe
								sError	= sSetWindowPosError(nError);
							if (sError != "")
								return	false;
							if (! this.oCapture.PosFail)
								this.oCapture.PosFail	= nError != 0;
						}

						GetCaptureRange(oInfo, bGrass, out nLeft, out nTop, out nRight, out nBottom);
						W32.RECT	oRect	= new W32.RECT() { Left = nLeft, Right = nRight, Top = nTop, Bottom=nBottom };
						// Only rectangles that overlap the sum widen it, so the sum stays the
						// bounding box of connected windows.
						if(bOverlapped(oRect, oSum)) {
							if (oRect.Left < oSum.Left)
								oSum.Left	= oRect.Left;
							if (oRect.Right > oSum.Right)
								oSum.Right	= oRect.Right;
							if (oRect.Top < oSum.Top)
								oSum.Top	= oRect.Top;
							if (oRect.Bottom > oSum.Bottom)
								oSum.Bottom	= oRect.Bottom;
						}
					} // foreach
					// The loop stops after a pass that leaves the box unchanged; since the box
					// only grows and the window list is fixed, this always happens.
					if (oBefore.Left == oSum.Left && oBefore.Top == oSum.Top && oBefore.Right == oSum.Right && oBefore.Bottom == oSum.Bottom)
						break;
				} // while
				nLeft		= oSum.Left;
				nTop		= oSum.Top;
				// The final size and position come from the converged box.
				int nWidth	= oSum.Right - nLeft;
				int nHeight	= oSum.Bottom - nTop;
				oSize		= new Size(nWidth, nHeight);
				oPosition	= new Point(nLeft, nTop);

				// create surround panel
				// moved from head to allow error checking by SetWindwPos()
				if (! this.oCapture.NoPanel) {
					// The shadow panel spans the whole sum without a rounded region and sits
					// directly behind the last window in lhVisible.
					this.oCapture.Panel.Add(oUndelayPanel(lhVisible [lhVisible.Count - 1], oSum, this.oCapture.ColorShadow, false, 
																			out nError, out sError));
					if (nError != 0 && ! this.oCapture.Active)											// Window Error ignore if actibe
						sError	= sSetWindowPosError(nError);
					if (sError != "")
						return	false;
					if (! this.oCapture.PosFail)
						this.oCapture.PosFail	= nError != 0;
				}

			} // if / else ECopyTarget.Screen

			// 獲得 window != window style 位置
			if (bOutOfScreen(oSize, oPosition))
				lsCollect.Add("位置範囲外");
			// lsCollect can only be non-empty here because of the off-screen check, since earlier
			// entries already caused a return.
			if (lsCollect.Count != 0) {
				lsCollect.Insert(0, "このウインドウは");
				lsCollect [lsCollect.Count - 1] += "です。\nこのため画像をコピーできません。";
				sError	= sMsgHead(sHwnd, sProcess, hWnd) + string.Join("、", lsCollect.ToArray());
				return	false;
			}
			// 獲得 window size <= 1
			if (oSize.Width <= 1 || oSize.Height <= 1)
				lsCollect.Add("サイズ 1 以下");
			// A box of 1 pixel or less in either dimension asks for confirmation; answering No
			// returns true with nothing captured.
			if (lsCollect.Count != 0) {
				lsCollect.Insert(0, "このウインドウは");
				lsCollect [lsCollect.Count - 1] += "です。\n本当に画像をコピーしますか。";
				if (Library.MsgBoxA.MBox(sMsgHead(sHwnd, sProcess, hWnd) + string.Join("、", lsCollect.ToArray()), Library.MsgBoxA.MBBtns.YesNo)
					!= DialogResult.Yes)
					return	true;
			}


			// set panel and target window foucs
			if (oCapture.PosFail) {
				// After a SetWindowPos failure, the stacking is rebuilt by activation: the shadow
				// panel (the last one) first, then the other panels, then the target itself.
				oCapture.Panel [oCapture.Panel.Count - 1].Activate();
				for (int ix = 0; ix < oCapture.Panel.Count - 1; ix++) {
					oCapture.Panel [ix].Activate();
				}
				if (! bForegroundWin(hWnd)) {
					sError	= sMsgHead(sHwnd, sProcess, hWnd) +  "ウインドウをアクティブにできません。";
					return	false;
				}
				Application.DoEvents();									// == Window 再描画
			}


			// hide form
			bool	bNI	= false;
			// The hidden forms are collected in loForm so exactly those are shown again
			// afterwards; the tray icon's state is kept in bNI.
			if (oCapture.HideMe) {
				if (Visible)
					loForm.Add(this);
				foreach(ufWinList oF in loWinList) {
					if(oF.Visible)
						loForm.Add(oF);
				}
				if (oSchedule != null && oSchedule.Visible) 
					loForm.Add(oSchedule);
				if (oBattery != null && oBattery.Visible) 
					loForm.Add(oBattery);
				foreach(Form oF in loForm)
					oF.Visible	= false;
				bNI			= this.niWellaRex.Visible;
				if (bNI)
					this.niWellaRex.Visible	= false;
			}

			// pause
			if (oCapture.HideMe || (oCapture.Panel.Count > 0 || oCapture.Active) && lsCollect.Count == 0) {
				// The wait runs when forms were hidden, or when panels exist or activation
				// happened without collected problems, so the screen can repaint before the copy.
				// && binds tighter than ||, so HideMe alone is enough.
				DateTime	dT	= DateTime.Now.AddMilliseconds(oCapture.Pause);
				while(true) {
					TimeSpan	oT	= dT.Subtract(DateTime.Now);				//==DateTime oT	= dT - DateTime.Now;
					double		dM	= oT.TotalMilliseconds;
					if (dM < 0)
						break;
					Thread.Sleep(dM > 100 ? 100 : (int)dM);
					Application.DoEvents();
				}
			}


			// screencapture
			if (oCapture.CaptureImage != null)
				oCapture.CaptureImage.Dispose();
			// The beep plays just before the grab.
			if (oCapture.Sound)
				System.Media.SystemSounds.Beep.Play();
			// The rectangle is in screen coordinates and is copied from the desktop DC.
			oCapture.CaptureImage	= CaptureWindow(new Rectangle(oPosition, oSize), oCapture.WithPointer, out sError);

			// unhide window
			foreach(Form oF in loForm)
				oF.Visible	= true;
			// The forms come back before any error is checked, so a failed grab still restores
			// them.
			loForm.Clear();
			if (bNI)
				niWellaRex.Visible	= true;


			if (sError != "")
				return	false; 
			if (oCapture.CaptureImage == null)
				return	false;

			// 出力先 -------------------------------------

			// clipboard
			if (this.oCapture.OutputTo == ECaptureOut.Clipboard) {
				try{
					// Passing false leaves the data on the clipboard only while this program runs.
					Clipboard.SetDataObject(oCapture.CaptureImage, false);
					sError	= "";
				} catch(Exception oEx) {
					sError	= oEx.Message;
				}
				return	sError == "";
			}
			// save
			string	sSaveTo	= System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
			Directory.CreateDirectory(sSaveTo);		// Windows always has it; a Linux home may not
			// OutputTo minus one indexes both sImgExt and the format array, so the first file
			// output value maps to index 0.
			int		nExt	= (int)oCapture.OutputTo - 1;
			string	sSaveF	= null;
			bool	bFound	= false;

			// save to Desktop
			// 同じファイルがあるとは評判が悪いので、連番をでっち上げて回避する
			for (int ix = 0; ix < cnCaptureNumberMax;  ix ++) {
				// FileNumber advances on every try and wraps to 0 once past cnCaptureNumberMax,
				// and the first name not yet on disk wins. For example, a format of "000" with
				// FileNumber 7 gives "007." plus the extension.
				string	sT	= oCapture.FileNumber.ToString(oCapture.FileNumberFormat) + "." + sImgExt [nExt];
				oCapture.FileNumber ++;
				if (oCapture.FileNumber > cnCaptureNumberMax)
					oCapture.FileNumber	= 0;
				sSaveF	= sSaveTo + Path.DirectorySeparatorChar + sT;
				if (! File.Exists(sSaveF)) {
					bFound	= true;
					break;
				}
			}
			// If every name that was tried already exists, nothing is saved.
			if (! bFound) {
				sError	= "ファイル名が重複しているため画像を保存できません。"; 
				return	false;
			}

			try {
				// The inline array follows the same order as sImgExt.
				oCapture.CaptureImage.Save(sSaveF, new[] { ImageFormat.Jpeg, ImageFormat.Bmp, ImageFormat.Png, ImageFormat.Gif, ImageFormat.Tiff }[nExt]);	// sImgExt order
				sError	= "";
			} catch(Exception oEx) {
				sError	= oEx.Message;
			}
			// The saved image is disposed here, whereas the clipboard path keeps it.
			oCapture.CaptureImage.Dispose();
			return	sError == "";
		}


		/// <summary>
		/// Builds the SetWindowPos message by naming two menu options, each taken up to its
		/// "(&amp;" accelerator marker.
		/// </summary>
		string sSetWindowPosError(int nError) {
			string	sT	= csCaptureActive.Substring(0, csCaptureActive.IndexOf("(&"));
			string	sF	= csCaptureNoPanel.Substring(0, csCaptureNoPanel.IndexOf("(&"));
			return	"SetWindowPos(): " + W32.sLastWin32Error(nError) + "\n"
				+ "「" + sT + "」か、「" + sF + "」を指定すると成功する可能性があります。";
		}


		// key: Capture で EnumThreadWindows() が callback 処理で bCaptureWindow() state を必要な為、フィルで覚える

		private bool bGetVisibleWinList(UInt32 uThread, out string sError) {
			// The callback EnumWinVisible fills lhVisible and may set sEnumWinError, so both are
			// reset first.
			this.sEnumWinError	= "";
			this.lhVisible.Clear();
			// visible window list
			if (! W32.EnumThreadWindows(uThread, EnumWinVisible, 0)) {							// <=callback
				sError	= "EnumThreadWindows(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
				return	false;
			}
			if (this.sEnumWinError != "") {
				sError	= $"Thread ID {uThread} で表示しているウインドウの抽出に失敗しました。\n{this.sEnumWinError}";
				return	false;
			}
			// An empty list is an error, because the caller needs at least one entry for the
			// shadow panel.
			if (this.lhVisible.Count == 0) {
				sError	= $"ForegroundWindow の Thread ID{uThread} で表示している Window はありません。";
				return	false;
			}
			sError	= "";
			return	true;
		}

		// 実際にはガラス効果をサポートしたかだが、これも実際を指しているようだ
		internal bool bGrassEnabled() {
			string	sT	= "";
			// This overload only drops the error text.
			return	bGrassEnabled(out sT);
		}

		// 実際にはガラス効果をサポートしたかだが、これも実際を指しているようだ
		internal bool bGrassEnabled(out string sError) {
			// A system without composition capability gives false with no error.
			if (! bCompositionCapable) {														// Vista/7でもAero無効の場合は通らず
				sError	= "";
				return	false; 
			}

			bool	bComposEnable;
			// A nonzero HRESULT from the query counts as failure.
			if (W32.DwmIsCompositionEnabled(out bComposEnable) != 0) {
				sError	= "DwmIsCompositionEnabled()";
				return	false;
			}
			sError	= "";
			return	bComposEnable;
		}



		/// <summary>
		/// Places a panel on the DWM extended frame bounds, which include the drawn frame. It
		/// returns null with no error when non-client rendering is off or the bounds are empty, so
		/// the caller just skips the panel.
		/// </summary>
		private ufPanel oUndelayPanelGrass(IntPtr hWnd, Color oColor, out int nPosError, out string sError) {

			sError		= "";
			nPosError	= 0;

			if (! bCompositionCapable) {														// Vista/7でもAero無効の場合は通らず
				sError = "このWindowsはガラス効果をサポートしていません。";
				return	null;
			}

			bool	bValue	= false;;
			if (W32.DwmGetWindowAttribute(hWnd, W32.DWMWA.NCRENDERING_ENABLED,
													out bValue, Marshal.SizeOf(bValue)) != 0) {
				sError	= "DwmGetWindowAttribute(DWMWA_NCRENDERING_ENABLED)";
				return	null;
			}
			if (! bValue)
				return	null;

			W32.RECT	oRect	= new W32.RECT();
			if (W32.DwmGetWindowAttribute(hWnd, W32.DWMWA.EXTENDED_FRAME_BOUNDS,
													out oRect, Marshal.SizeOf(oRect)) != 0) {
				sError	= "DwmGetWindowAttribute(DWMWA_EXTENDED_FRAME_BOUNDS)";
				return	null;
			}

			if (oRect.Left == oRect.Right || oRect.Top == oRect.Bottom)
				return	null;

			return	oUndelayPanel(hWnd, oRect, oColor, true,  out nPosError, out sError);
		}


		/// <summary>
		/// Shows a panel with the given colour and bounds, then moves it directly behind hWnd in Z
		/// order. A SetWindowPos failure goes to nPosError rather than sError, so the caller
		/// decides whether it is fatal.
		/// </summary>
		private ufPanel oUndelayPanel(IntPtr hWnd, W32.RECT oRect, Color oColor, bool bRegion, out int nPosError, out string sError) {

			ufPanel oT						= new ufPanel();
			oT.BackColor					= oColor;
			oT.Bounds						= new Rectangle(oRect.Left, oRect.Top, oRect.Right - oRect.Left, oRect.Bottom -oRect.Top);
			oT.Show();

			// Z オーダーのみ変更 (SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE)
			UInt32	uPar			= 0x0001 | 0x0002 | 0x0010;
			// The last error is read immediately, before any further call can overwrite it.
			nPosError				= ! W32.SetWindowPos(oT.Handle, hWnd, 0, 0, 0, 0, uPar) ? Marshal.GetLastWin32Error() : 0;

			// Panels drop a round corner from a square.
			if (bRegion) {
				// The region is in panel-local coordinates, starting at 0,0. Its handle is
				// recorded when SetWindowRgn fails so bCopyWindow can delete it after the panels are closed.
				IntPtr	hRegion	= W32.CreateRoundRectRgn(0, 0, oRect.Right - oRect.Left, oRect.Bottom -oRect.Top, oCapture.EllipseW, oCapture.EllipseH);
				// Region failures still return the shown panel with sError set, so the caller adds
				// it to the list and bCopyWindow closes it.
				if (hRegion == IntPtr.Zero) {
					sError	= "CreateRoundRectRgn(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
					return	oT;
				}
				// Recorded only when SetWindowRgn fails; on success the system owns the region.
				if (W32.SetWindowRgn(oT.Handle, hRegion, true) == 0) {
					oCapture.PanelRegion.Add(hRegion);
					sError	= "SetWindowRgn()";
					return	oT;
				}
			}

			sError	= "";

			// 描画イベントを促す
			Application.DoEvents();												// Window は再描画

			// Pumping messages beforehand lets the panel paint its colour before the capture.
			return	oT;
		}


		/// <summary>
		/// Registers a window class named "Panel", then creates, shows and updates a window over
		/// oRect. Any failing step gives a zero handle and a text in sError.
		/// </summary>
		private IntPtr hUndelayPanel(IntPtr hWndObj, W32.RECT oRect, Color oColor, bool bRegion, out string sError) {
			sError	= "";

			const	string	csClassP	= "Panel";
			const	string	csTitleP	= "Panel";
			IntPtr	hInstance		= CMy.Process.Handle;
			W32.WNDCLASSEX	oWClass	=	new W32.WNDCLASSEX();
			oWClass.style			= 0;
			oWClass.cbClsExtra		= 0;
			oWClass.cbWndExtra		= 0;
			oWClass.hInstance		= hInstance;
			oWClass.hIcon			= IntPtr.Zero;
			oWClass.hCursor			= IntPtr.Zero;
			oWClass.lpszMenuName	= null;
			oWClass.lpszClassName	= csClassP;
			if (W32.RegisterClassEx(ref oWClass) == 0) {
				sError	= "RegisterClassEx(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
				return	IntPtr.Zero; 
			}

			IntPtr	hWnd	= W32.CreateWindowEx(0, csClassP, csTitleP, 0, oRect.Left, oRect.Top, oRect.Right - oRect.Left, oRect.Bottom -oRect.Top,
																	IntPtr.Zero, IntPtr.Zero, hInstance, 0);
			if (hWnd == IntPtr.Zero) {
				sError	= "CreateWindow(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
				return	IntPtr.Zero; 
			}
			if (! W32.ShowWindow(hWnd, 5/*SW_SHOW*/)) {
				sError	= "ShowWindow()";
				return	IntPtr.Zero; 
			}
			if (! W32.UpdateWindow(hWnd)) {
				sError	= "UpdateWindow(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
				return	IntPtr.Zero; 
			}
			sError	= "";
			return	hWnd; 
		}


		/// <summary>
		/// A window with neither WS_THICKFRAME nor WS_DLGFRAME, or the ClientOnly setting, uses the
		/// client rectangle. WithBorder, or no composition, uses the window rectangle. Otherwise
		/// the window rectangle grows by the shadow margins; for example, Left 100 with Shadow.Left
		/// 7 gives 93.
		/// </summary>
		private void GetCaptureRange(W32.WINDOWINFO oInfo, bool bGrass, out int nLeft, out int nTop, out int nRight, out int nBottom) {

			bool		bNG		= (oInfo.dwStyle & 0x00040000u) == 0x00040000u ||				// WS_THICKFRAME
									(oInfo.dwStyle & 0x00400000u) == 0x00400000u;				// WS_DLGFRAME
			W32.RECT	oExcess	= oInfo.dwWindowStatus == 1 ? this.oCapture.Shadow : this.oCapture.ShadowN;

			if (!bNG || this.oCapture.CaptureRange == ECapture.ClientOnly) {
				nLeft	= oInfo.rcClient.Left;
				nTop	= oInfo.rcClient.Top;
				nRight	= oInfo.rcClient.Right;
				nBottom	= oInfo.rcClient.Bottom;
				return ;
			}

			if (this.oCapture.CaptureRange == ECapture.WithBorder || ! bGrass) {
				nLeft	= oInfo.rcWindow.Left;
				nTop	= oInfo.rcWindow.Top;
				nRight	= oInfo.rcWindow.Right;
				nBottom	= oInfo.rcWindow.Bottom;
				// Only dialog-framed windows get here without a thick frame, and they gain 5 px on
				// every side; for example, 100..500 becomes 95..505.
				if ((oInfo.dwStyle & 0x00040000u) == 0) {							// WS_THICKFRAME
					nLeft	-= 5;
					nTop	-= 5;
					nRight	+= 5;
					nBottom	+= 5;
				}
			} else {
				nLeft	= oInfo.rcWindow.Left - oExcess.Left;
				nTop	= oInfo.rcWindow.Top - oExcess.Top;
				nRight	= oInfo.rcWindow.Right + oExcess.Right;
				nBottom	= oInfo.rcWindow.Bottom + oExcess.Bottom;
			}
		}


		// -- screen capture
		internal Bitmap CaptureWindow(IntPtr hWnd, bool bWithCursor, out string sError) {
			W32.RECT	oR				= new W32.RECT();	 								// GetWindowRect(): Vista/7 does not returns non-transparent frame sizes

			// The last error is cleared so that a stale code is not reported.
			W32.SetLastError(0);
			if (! W32.GetWindowRect(hWnd, ref oR)) {
				sError	= "GetWindowRect(): " + W32.sLastWin32Error(Marshal.GetLastWin32Error());
				return	null; 
			}
			// The window rectangle is turned into position and size for the rectangle overload.
			return	CaptureWindow(new Rectangle(new Point(oR.Left, oR.Top), new Size(oR.Right - oR.Left, oR.Bottom - oR.Top)), bWithCursor, out sError);
		}


		internal static Bitmap CaptureWindow(Rectangle oRect, bool bWithCursor, out string sError) {

			// The desktop DC is copied into a bitmap of the same size as oRect. The bitmap's HDC
			// is released before the Graphics draws the pointer.
			IntPtr	hDesktop	= W32.GetDC(IntPtr.Zero);			// desktop DC
			Bitmap bitmap	= new Bitmap(oRect.Width, oRect.Height);
			Graphics g		= Graphics.FromImage(bitmap);

			IntPtr	hMemDC	= g.GetHdc();								// get bitmap DC

			W32.TROpe nFlag	= W32.TROpe.SRCCOPY;
			// Major versions above 4 add CAPTUREBLT, which includes layered windows in the copy.
			if (Environment.OSVersion.Version.Major > 4)											// XP= 5, Vista/7 =6
				nFlag |= W32.TROpe.CAPTUREBLT;

			bool	bT	= W32.BitBlt(hMemDC, 0, 0, bitmap.Width, bitmap.Height, hDesktop, oRect.Left, oRect.Top, nFlag);
			// The error is read straight after BitBlt, before the release calls can change it.
			int		nEF	= Marshal.GetLastWin32Error();

			// Both DCs are released before the result is checked, so neither leaks on failure.
			g.ReleaseHdc(hMemDC);
			W32.ReleaseDC(IntPtr.Zero, hDesktop);
			if (! bT) {
				sError	= "BitBlt(): " + W32.sLastWin32Error(nEF);
				bitmap.Dispose();
				g.Dispose();
				return	null;
			}

			if (bWithCursor) {
				int		nX, nY;
				Bitmap cursor	= CaptureCursor(out nX, out nY, out sError);
				// CaptureCursor signals an error with non-null text, unlike the empty string used
				// elsewhere.
				if (sError != null) {
					g.Dispose();
					bitmap.Dispose();
					return	null;
				}
				// A hidden pointer gives no image, and the capture is kept without it.
				if (cursor != null) {
					W32.RECT	oRC;
					oRC			= new W32.RECT();
					oRC.Left	= nX;
					oRC.Right	= nX + cursor.Width;
					oRC.Top		= nY;
					oRC.Bottom	= nY + cursor.Height;
					// The pointer is drawn only if its box overlaps the capture, shifted into
					// bitmap space; for example, a pointer at 150,120 in a capture at 100,100 is
					// drawn at 50,20.
					if (bOverlapped(oRect, oRC)) {
						g.DrawImage(cursor, nX - oRect.X, nY - oRect.Y);
						g.Flush();
					}
					cursor.Dispose();
				}
			}

			sError	= "";
			g.Dispose();
			return	bitmap;
		}


		/// <summary>
		/// Returns null with nX and nY at zero unless flags is exactly 1 (showing), and sets error
		/// only when a Win32 call fails.
		/// </summary>
		internal static Bitmap CaptureCursor(out int nX, out int nY, out string error) {
			nX					= 0;
			nY					= 0;
			error				= null;
			Bitmap	bitmap		= null;
			IntPtr	hClone		= IntPtr.Zero;
			W32.CURSORINFO	oCi	= new W32.CURSORINFO() { cbSize = W32.CURSORINFO.SizeOf };
			if (! W32.GetCursorInfo(ref oCi)) {
				error			= "GetCursorInfo(): " + W32.sLastWin32Error();
			} else if (oCi.flags == 1) {														// CURSOR_SHOWING
				// The function works on a copy of the cursor, and that copy is destroyed at the
				// end.
				hClone			= W32.CopyIcon(oCi.hCursor);
				W32.ICONINFO	oIconInfo;
				if (! W32.GetIconInfo(hClone, out oIconInfo)) {
					error		= "GetIconInfo(): " + W32.sLastWin32Error();
				} else {
					// The hotspot is subtracted so the image's corner lands correctly; for
					// example, position 200,150 with hotspot 3,2 gives 197,148.
					nX			= oCi.ptScreenPos.X - oIconInfo.xHotspot;
					nY			= oCi.ptScreenPos.Y - oIconInfo.yHotspot;
					bitmap		= System.Drawing.Icon.FromHandle(hClone).ToBitmap();
					// GetIconInfo creates mask and colour bitmaps that the caller must delete;
					// they are deleted once the image exists.
					W32.DeleteObject(oIconInfo.hbmMask);
					W32.DeleteObject(oIconInfo.hbmColor);
				}
			}
			if (hClone != IntPtr.Zero)
				W32.DestroyIcon(hClone);
			return bitmap;
		}


		// -- Desktop Window Manager

		internal static bool bEnableComposition(bool bEnable, out string sError) {

			// Requests composition on or off and records bAeroDesable, then reads the state back;
			// if the state differs, another process is reported as holding the setting.
			int		nError			= W32.DwmEnableComposition(bEnable ? 1u : 0u); 
			if (nError != 0) {
				sError	= "DwmEnableComposition(): " + W32.sLastWin32Error(nError);
				return	false;
			}
			bAeroDesable			= bEnable ? false : true;
			bool  bValue;
			if (W32.DwmIsCompositionEnabled(out bValue) != 0) {
				sError	= "DwmIsCompositionEnabled()";
				return	false;
			}
			if (bValue != bEnable) {
				sError	= "Aero の設定を" + (bEnable ? "有" : "無") + "効にできません。\n他のプロセスが設定中です。";
				return	false;
			}
			sError	= "";
			return	true;
		}


		/** <summary>
		 * String から変換する（CNullOK に変更の際は変換 Fail を true に変更すること）。
		 * struct は String から変換できなかったので例外で対応。
		 * </summary>
		 * <param name="sValue">To convert from</param>
		 * <param name="tValue">Converted to</param>
		 * <returns>変換成功/失敗</returns>
		 */
		static internal bool bCnvFromStr<Type>(string sValue, ref Type tValue) {
			// An empty string leaves tValue as it is and reports success; a conversion that throws
			// also leaves it unchanged and returns false.
			if(sValue == "")
				return	true; 

			TypeConverter oConverter = TypeDescriptor.GetConverter(typeof(Type));
			try {
				tValue = (Type)oConverter.ConvertFromString(sValue);
			} catch(Exception) {
				return	false; 
			}

			return	true;
		}

	} //partial 

} // namespace WellaRex
