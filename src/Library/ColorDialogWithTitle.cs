/*
 * Wraps the standard color dialog so the caller can set its title, small icon, start position,
 * taskbar button and topmost behaviour, all applied from the hook procedure when the dialog
 * receives WM_INITDIALOG. ShowDialog fills the custom color slots before showing the dialog. After
 * an OK it copies the slots back and records the chosen color. The hook also tracks moves so the
 * last position stays in Location_. Handle is only set once the dialog initializes, so Icon, Size
 * and Activate act on a real window only while it is open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;

using Win32Api;
namespace Library
{
	/// <summary>
	/// 色設定ダイアログクラスColorDialogのタイトルを変更可能にしたクラス
	/// </summary>
	public class ColorDialogWithTitle : ColorDialog, IWin32Window
	{
		private const uint WM_MOVE = 0x0003;
		private const uint SWP_NOREDRAW = 0x0008;
		private const uint SWP_NOACTIVATE = 0x0010;
		private const int ICON_SMALL = 0;
		private const uint WS_EX_APPWINDOW = 0x00040000;
		private const int GWL_EXSTYLE = -20;

		public IntPtr Handle { get; set; } = IntPtr.Zero;
		
		internal Icon _Icon;
		/// <summary>
		/// Setting the icon while the dialog is open sends it at once; before that, WM_INITDIALOG
		/// applies it.
		/// </summary>
		internal Icon Icon { get => _Icon; set { _Icon = value; SetIcon(); } }
		
		internal int[] CustomColors;
		
		internal string Title = "色の設定";
		
		internal bool UpdateCustomColor = true;
		
		internal bool TopMost, TopMostShow;
		internal bool ShowInTaskBar;
		internal Action OnSetHandle;
		private Point Location_;
		internal Point Location { get => Location_; set { Location_ = value; bLocation = true; } }
		internal bool bLocation;
		private W32.RECT oRect;
		internal Size Size { get { W32.GetWindowRect(Handle, ref oRect); return new Size(oRect.Right - oRect.Left, oRect.Bottom - oRect.Top); } }

		private Point LocSave;
		internal DialogResult ShowDialog()
		{
			return ShowDialog(null);
		}// ShowDialog
		
		internal DialogResult ShowDialog(IWin32Window owner)
		{
			// 指定色のオリジナルカラーの配列
			var n = base.CustomColors.Length;
			// With no caller array, every slot starts as white (0xffffff), which later counts as
			// an empty slot.
			if (CustomColors == null) {
				CustomColors = new int[n];
				for(var i = 0; i < n; ++i) {
					CustomColors[i] = 0xffffff;
				}
			}
			base.CustomColors = CustomColors;
			// WM_MOVE overwrites Location_ while the dialog is shown, so the initial move uses
			// this saved copy.
			LocSave = Location_;

			var ret = base.ShowDialog(owner);
			// A cancelled dialog, or UpdateCustomColor set to false, leaves CustomColors
			// unchanged.
			if(!UpdateCustomColor || ret != DialogResult.OK)
				return ret;
			
			// 更新OKなら保存
			for(var i = 0; i < n; ++i) {
				CustomColors[i] = base.CustomColors[i];
			}
			var dColor = ColorTranslator.ToWin32(Color);	// ダイアログで選択した色
			var bFind = false;		// 既存色発見フラグ
			for(var i = 0; i < n; ++i) {
				if(CustomColors[i] == dColor) {
					bFind = true;
					break;
				}
			}
			
			// A color already in a slot is not added twice.
			if(!bFind) {
				// オリジナルカラー以外の色が選択されたら
				int i;
				for(i = 0; i < n; ++i) {
					if(CustomColors[i] == 0xffffff) {
						// 未定義色に新色格納
						CustomColors[i] = dColor;
						break;
					}
				}
				
				// With 16 slots and none white, slot 0 is dropped, slots 1–15 shift down to 0–14,
				// and the new color goes into slot 15.
				if(i == n) {
					// もしなければ先頭を捨てて後ろつめて末尾に保存
					for(var i2 = 0; i2 < n-1; ++i2) {
						CustomColors[i2] = CustomColors[i2+1];
					}
					CustomColors[n-1] = dColor;
				}
			}
			return ret;
		}// ShowDialog
		internal void Activate() {
			if(Handle != IntPtr.Zero) {
				W32.SetForegroundWindow(Handle);
			}
		}
		
		// ダイアログのフックプロシージャ
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		protected override IntPtr HookProc(IntPtr hWnd, int iMsg, IntPtr WParam, IntPtr LParam)
		{
			var nRet = base.HookProc(hWnd, iMsg, WParam, LParam);
			
			switch((uint)iMsg) {
				case WM_MOVE:
					W32.GetWindowRect(hWnd, ref oRect);
					Location_ = new Point(oRect.Left, oRect.Top);
					break;
				case W32.WM_INITDIALOG:
					Handle = hWnd;
					OnSetHandle?.Invoke();
					// アイコンをセットする 2019/7/24
					SetIcon();
					
					// ダイアログのタイトルを変更
					W32.SetWindowText(hWnd, Title);

					if (bLocation) {
						W32.GetWindowRect(hWnd, ref oRect);
						// Keeps the dialog's current width and height and changes only its
						// position.
						W32.MoveWindow(hWnd, LocSave.X, LocSave.Y, oRect.Width, oRect.Height, true);
					}

					// タスクバーに表示する
					if(ShowInTaskBar) {
						GetWinExStyle(hWnd, out var exStyle);
						exStyle |= WS_EX_APPWINDOW;
						W32.SetWindowLongPtr(hWnd, GWL_EXSTYLE, new IntPtr((long)exStyle));
					}
					if(TopMost || TopMostShow) {
						W32.SetWindowPos(hWnd, W32.HWND_TOPMOST, 0, 0, 0, 0, W32.SWP_NOMOVE | W32.SWP_NOSIZE | SWP_NOREDRAW);
					}

					// TopMostShow alone raises the dialog above other windows once, then clears
					// topmost without activating it, so it does not stay on top.
					if(!TopMost && TopMostShow) {
						W32.SetWindowPos(hWnd, W32.HWND_NOTOPMOST, 0, 0, 0, 0, W32.SWP_NOMOVE | W32.SWP_NOSIZE | SWP_NOACTIVATE | SWP_NOREDRAW);
					}
					break;
			}
			
			return nRet;
		}// HookProc
		
		private void SetIcon()
		{
			if(Handle != IntPtr.Zero) {
				W32.SendMessage(Handle, W32.WM_SETICON, ICON_SMALL, Icon != null ? Icon.Handle : IntPtr.Zero);
			}
		}

		internal static int GetWinExStyle(IntPtr hWnd, out uint exStyle)
		{
			int err = 0;
            Win32Api.W32.SetLastError(0);
			// A 64-bit process reads the pointer-sized value and keeps only its low 32 bits.
			exStyle = IntPtr.Size == 4 ?	W32.GetWindowLong32U(hWnd, GWL_EXSTYLE) :
											(uint)((long)W32.GetWindowLong64U(hWnd, GWL_EXSTYLE) & uint.MaxValue);
			// A style of zero can be valid, so the cleared last error tells a real failure apart;
			// the caller ignores the return value.
			if(exStyle == 0)	err = Marshal.GetLastWin32Error();
			return err;
		}// GetWinExStyle
	}// ColorDialogWithTitle
}// Library
