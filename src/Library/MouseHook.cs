/*
 * Installs one global mouse hook through SetWindowsHookEx and passes each mouse message to a
 * single handler, filtered by event kind. SetHook replaces the handler and filter on every call
 * but installs the hook only once. HookCallback records the latest position and time before
 * filtering, so those fields follow all mouse activity even when the handler is skipped. Unhook
 * clears HookId, so a later SetHook installs the hook again.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using WellaRex;
using Win32Api;

namespace Library {
	/// <remarks>
	/// http://msdn.microsoft.com/en-us/library/ms644985.aspx
	/// </remarks>
	internal static class MouseHook {
		private static readonly string sClass = "MouseHook.";
		internal static int LastPosX = int.MinValue;
		internal static int LastPosY = int.MinValue;
		internal static uint LastTime = 0;
		/// <summary>
		/// Held in a static field so the delegate given to native code is not garbage collected
		/// while the hook is installed.
		/// </summary>
		private static W32.MouseProcNative hookCallback = new W32.MouseProcNative(HookCallback);
		private static IntPtr hModule = IntPtr.Zero;//http://stackoverflow.com/questions/2629302/handle-zero-when-setting-a-hook
		internal static DlgOnMouse OnMouse;
		internal static EEvent Event;
		internal static IntPtr HookId { get; private set; } = IntPtr.Zero;
		internal delegate void DlgOnMouse(int msg, ref W32.MSLLHOOKSTRUCT msl);
		[Flags]
		internal enum EEvent { None = 0, Move = 1, Wheel = 2, Button = 4, All = Move|Wheel|Button };
		///<summary>http://msdn.microsoft.com/en-us/library/ms644959.aspx
		///<para>http://www.gamedev.net/community/forums/topic.asp?topic_id=195038</para></summary>
		internal static void SetHook(DlgOnMouse onMouse, EEvent ev) {
			OnMouse=onMouse;
			Event = ev;
			// Repeated calls only swap the handler and filter. A second hook is never installed
			// while HookId is set.
			if(HookId == IntPtr.Zero) {
				if(hModule == IntPtr.Zero) {
					hModule = Marshal.GetHINSTANCE(typeof(MouseHook).Assembly.GetModules()[0]);//http://stackoverflow.com/questions/2796708/global-windows-mouse-hook-in-c-sharp?rq=1
				}
				HookId = W32.SetWindowsHookEx((int)W32.EWh.MOUSE_LL, hookCallback, hModule, 0);
				if(HookId == IntPtr.Zero) {
					throw new Exception(sClass + "SetHook(): SetWindowsHookEx(): " + new Win32Exception().Message);
				}
			}
			LastTime = 0;
			LastPosX = int.MinValue;
			LastPosY = int.MinValue;
		}
		/// <summary>http://msdn.microsoft.com/en-us/library/ms644986.aspx
		/// Send this event, or we may loose keyboard and mouse input</summary>
		private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam) {
			if(nCode>=0) {
				int msg = wParam.ToInt32();
				W32.MSLLHOOKSTRUCT t = (W32.MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(W32.MSLLHOOKSTRUCT));
				LastTime = t.time;
				LastPosX = t.pt.X; LastPosY = t.pt.Y;
				// WM_MOUSEMOVE maps to Move and WM_MOUSEWHEEL to Wheel. Every other message,
				// including button presses and releases, counts as Button, so with Event =
				// Move|Wheel a click is not passed on.
				EEvent e = (W32.EMouseEvent)msg == W32.EMouseEvent.WM_MOUSEMOVE ? EEvent.Move :
					(W32.EMouseEvent)msg == W32.EMouseEvent.WM_MOUSEWHEEL ? EEvent.Wheel : EEvent.Button;
				if((Event & e) == e) {
					OnMouse(msg, ref t);
				}
			}
			// Called for every nCode, negative ones included, so the message still reaches the
			// next hook in the chain.
			return W32.CallNextHookEx(HookId, nCode, wParam, lParam);
		}
		internal static void Unhook() {
			if(HookId == IntPtr.Zero) { 
				return; 
			}
			if(!W32.UnhookWindowsHookEx(HookId)) {
				if(CMy.DevEnv) {
					MsgBoxA.MBox("Unhook(): " + W32.sLastWin32Error());//.GetLastError
				}
			}
			HookId = IntPtr.Zero;//else unhook crics 1412
		}
	}//cMouseHook
}
