using System;
using Win32Api;

namespace WellaRex {
	/// <summary>One top-level window as ufWinList collects it.</summary>
	internal class WindowInfo {
		internal IntPtr WindowHandle;
		internal int ProcessId;
		internal string Text;
		internal string ClassName;
		internal bool Visible;
		internal int Cloak;
		internal W32.WINDOWINFO WinInfo;
		internal W32.WINDOWPLACEMENT WinPlacement;
		internal W32.RECT EFBounds;
	}
}
