using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Win32Api;

namespace Library
{
	// エクスプローラのコンテキスト・メニュー（シェルの IContextMenu）
	internal static class ShellContextMenu
	{
		internal enum EResult { Ok, Error }
		internal static Exception LastError;

		[ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IShellFolder
		{
			// GetUIObjectOf までの vtable 順（使用しないものは引数を省略）
			void ParseDisplayName(); void EnumObjects(); void BindToObject(); void BindToStorage();
			void CompareIDs(); void CreateViewObject(); void GetAttributesOf();
			[PreserveSig] int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl,
				ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);
		}

		[ComImport, Guid("000214E4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IContextMenu
		{
			[PreserveSig] int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
			[PreserveSig] int InvokeCommand(ref CMINVOKECOMMANDINFO pici);
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct CMINVOKECOMMANDINFO
		{
			internal int cbSize; internal uint fMask; internal IntPtr hwnd; internal IntPtr lpVerb;
			internal IntPtr lpParameters; internal IntPtr lpDirectory; internal int nShow; internal uint dwHotKey; internal IntPtr hIcon;
		}

		// path のメニューを location に表示し、選ばれた項目を実行する
		internal static EResult PopupMenu(string path, IntPtr hWnd, Point location)
		{
			IntPtr pidl = IntPtr.Zero, hMenu = IntPtr.Zero;
			IShellFolder folder = null;
			IContextMenu menu = null;
			try
			{
				Marshal.ThrowExceptionForHR(W32.SHParseDisplayName(path, IntPtr.Zero, out pidl, 0, out _));
				Guid iid = typeof(IShellFolder).GUID;
				Marshal.ThrowExceptionForHR(W32.SHBindToParent(pidl, ref iid, out IntPtr p, out IntPtr pidlChild));
				folder = (IShellFolder)Marshal.GetObjectForIUnknown(p);
				Marshal.Release(p);
				iid = typeof(IContextMenu).GUID;
				Marshal.ThrowExceptionForHR(folder.GetUIObjectOf(hWnd, 1, new[] { pidlChild }, ref iid, IntPtr.Zero, out p));
				menu = (IContextMenu)Marshal.GetObjectForIUnknown(p);
				Marshal.Release(p);
				hMenu = W32.CreatePopupMenu();
				Marshal.ThrowExceptionForHR(menu.QueryContextMenu(hMenu, 0, 1, 0x7FFF, 0/*CMF_NORMAL*/));
				int cmd = W32.TrackPopupMenuEx(hMenu, 0x100/*TPM_RETURNCMD*/, location.X, location.Y, hWnd, IntPtr.Zero);
				if (cmd > 0)
				{
					var ici = new CMINVOKECOMMANDINFO { cbSize = Marshal.SizeOf(typeof(CMINVOKECOMMANDINFO)), hwnd = hWnd, lpVerb = (IntPtr)(cmd - 1), nShow = 1/*SW_SHOWNORMAL*/ };
					Marshal.ThrowExceptionForHR(menu.InvokeCommand(ref ici));
				}
				LastError = null;
				return EResult.Ok;
			}
			catch (Exception ex)
			{
				LastError = ex;
				return EResult.Error;
			}
			finally
			{
				if (menu != null) Marshal.ReleaseComObject(menu);
				if (folder != null) Marshal.ReleaseComObject(folder);
				if (hMenu != IntPtr.Zero) W32.DestroyMenu(hMenu);
				if (pidl != IntPtr.Zero) Marshal.FreeCoTaskMem(pidl);
			}
		}
	}
}
