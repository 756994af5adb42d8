using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Win32Api;

namespace Library
{
	internal static class Principal
	{
		// Administrators のメンバー（UAC で制限されたトークンを含む）
		internal static bool IsAdministrator()
		{
			using (var id = WindowsIdentity.GetCurrent())
				return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator) ||
					GetTokenElevationType() == NativeMethods.TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited;
		}

		// 現在のプロセスのトークンの昇格の種類
		internal static NativeMethods.TOKEN_ELEVATION_TYPE GetTokenElevationType()
		{
			var type = NativeMethods.TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault;
			if (!W32.OpenProcessToken(W32.GetCurrentProcess(), W32.TOKEN_QUERY, out IntPtr hToken)) return type;
			if (W32.GetTokenInformation(hToken, 18/*TokenElevationType*/, out int v, sizeof(int), out _))
				type = (NativeMethods.TOKEN_ELEVATION_TYPE)v;
			W32.CloseHandle(hToken);
			return type;
		}

		// デスクトップ（シェル）のユーザの権限で起動する、昇格していれば非昇格で起動
		internal static bool RunAsDesktopUser(string file, string args)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false })?.Dispose();
				return true;
			}
			IntPtr hShell = W32.GetShellWindow();
			if (hShell == IntPtr.Zero) return false;
			W32.GetWindowThreadProcessId(hShell, out uint pid);
			IntPtr hProc = IntPtr.Zero, hToken = IntPtr.Zero, hDup = IntPtr.Zero;
			try
			{
				// PROCESS_QUERY_INFORMATION、TOKEN_DUPLICATE
				if ((hProc = W32.OpenProcess(0x400, false, pid)) == IntPtr.Zero || !W32.OpenProcessToken(hProc, 0x2, out hToken)) return false;
				// TOKEN_QUERY | ASSIGN_PRIMARY | DUPLICATE | ADJUST_DEFAULT | ADJUST_SESSIONID、SecurityImpersonation、TokenPrimary
				if (!W32.DuplicateTokenEx(hToken, 0x18B, IntPtr.Zero, 2, 1, out hDup)) return false;
				var si = new W32.STARTUPINFO { cb = Marshal.SizeOf(typeof(W32.STARTUPINFO)) };
				if (!W32.CreateProcessWithTokenW(hDup, 0, file, "\"" + file + "\" " + args, 0, IntPtr.Zero, Path.GetDirectoryName(file), ref si, out W32.PROCESS_INFORMATION pi))
					return false;
				W32.CloseHandle(pi.hProcess);
				W32.CloseHandle(pi.hThread);
				return true;
			}
			finally
			{
				foreach (IntPtr h in new[] { hDup, hToken, hProc }) if (h != IntPtr.Zero) W32.CloseHandle(h);
			}
		}
	}
}
