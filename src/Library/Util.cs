using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Win32;
using Win32Api;

namespace Library
{
	internal static class Util
	{
		// Mono in place of .NET Framework: its Windows Forms differ in the places that test this.
		internal static readonly bool bMono = Type.GetType("Mono.Runtime") != null;

		// シェルのストック・アイコン ID (SHSTOCKICONID)
		internal enum SIID : uint { APPLICATION = 2 }

		// 表示幅（半角 1、全角 2）
		internal static class StringWidth
		{
			private static int Width(char c) =>
				char.IsLowSurrogate(c) ? 0 :
				char.IsHighSurrogate(c) || c >= 0x1100 && (c <= 0x115F || c >= 0x2E80 && c <= 0xA4CF && c != 0x303F ||
				c >= 0xAC00 && c <= 0xD7A3 || c >= 0xF900 && c <= 0xFAFF || c >= 0xFE30 && c <= 0xFE4F ||
				c >= 0xFF00 && c <= 0xFF60 || c >= 0xFFE0 && c <= 0xFFE6) ? 2 : 1;

			internal static int Count(string s)
			{
				int n = 0;
				if (s != null) foreach (char c in s) n += Width(c);
				return n;
			}

			// 複数行の最大幅
			internal static int MaxCount(string s)
			{
				int max = 0;
				if (s != null) foreach (string line in s.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)) max = Math.Max(max, Count(line));
				return max;
			}
		}

		// ビルド日時（アセンブリ・ファイルの更新日時、asm が null ではエントリ・アセンブリ）
		internal static DateTime dtBuildDateTime(Assembly asm) =>
			File.GetLastWriteTime((asm ?? Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);

		// 検証できた Authenticode 署名の署名者名、未署名・検証失敗は null
		internal static string FileSignature(string path)
		{
			try
			{
				if (global::WellaRex.WinTrust.VerifyEmbeddedSignature(path) != global::WellaRex.WinVerifyTrustResult.Success) return null;
				return new X509Certificate2(X509Certificate.CreateFromSignedFile(path)).GetNameInfo(X509NameType.SimpleName, false);
			}
			catch (Exception)
			{
				return null;
			}
		}

		// 画面の DPI、戻り値は HRESULT（0 で成功）
		internal static int GetScreenDpi(Screen screen, W32.MDT_DPI type, out int dpiX, out int dpiY)
		{
			Rectangle r = screen.Bounds;
			IntPtr hMon = W32.MonitorFromPoint(new Point(r.Left + r.Width / 2, r.Top + r.Height / 2), 2/*MONITOR_DEFAULTTONEAREST*/);
			return global::WellaRex.WellaRex.GetDpiForMonitor(hMon, type, out dpiX, out dpiY);
		}

		internal static Icon GetShellStockIcon(int siid) => GetShellStockIcon((SIID)siid, false);

		// シェルのストック・アイコン、取得できない場合は null
		internal static Icon GetShellStockIcon(SIID siid, bool small)
		{
			var sii = new W32.SHSTOCKICONINFO { cbSize = (uint)Marshal.SizeOf(typeof(W32.SHSTOCKICONINFO)) };
			if (W32.SHGetStockIconInfo((W32.SHSTOCKICONID)siid, 0x100/*SHGSI_ICON*/ | (small ? 1u/*SHGSI_SMALLICON*/ : 0u/*SHGSI_LARGEICON*/), ref sii) != 0
				|| sii.hIcon == IntPtr.Zero) return null;
			Icon ic = (Icon)Icon.FromHandle(sii.hIcon).Clone();
			W32.DestroyIcon(sii.hIcon);
			return ic;
		}

		// OS のビルド番号と UBR（不明は -1）
		internal static void OsBuildUbr(out int build, out int ubr)
		{
			build = Environment.OSVersion.Version.Build;
			ubr = -1;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
			{
				if (key == null) return;
				if (int.TryParse(key.GetValue("CurrentBuild") as string, out int b)) build = b;
				if (key.GetValue("UBR") is int u) ubr = u;
			}
		}

		// 日:時:分:秒、例: 1:02:03:04、2:03:04.56（1 日未満）
		internal static string TimeSpanString(TimeSpan ts) =>
			(ts < TimeSpan.Zero ? "-" : null) + ts.Duration().ToString(ts.Duration().Days > 0 ? @"d\:hh\:mm\:ss" : @"h\:mm\:ss\.ff");

		// 最大の単位での値、例: 90 秒は "1.50 m"（bJpn で "1.50 分"）
		internal static string SpanStr(TimeSpan ts, string format, int digits, bool bJpn)
		{
			string fmt = format ?? "#,0." + new string('0', digits);
			double a = Math.Abs(ts.TotalSeconds);
			return a >= 86400 ? ts.TotalDays.ToString(fmt) + (bJpn ? " 日" : " d") :
				a >= 3600 ? ts.TotalHours.ToString(fmt) + (bJpn ? " 時間" : " h") :
				a >= 60 ? ts.TotalMinutes.ToString(fmt) + (bJpn ? " 分" : " m") :
				a >= 1 ? ts.TotalSeconds.ToString(fmt) + (bJpn ? " 秒" : " s") :
				ts.TotalMilliseconds.ToString(fmt) + (bJpn ? " ミリ秒" : " ms");
		}

		// rect を area 内に収める位置、移動したら true（大き過ぎる場合は左上を合わせる）
		internal static bool bAdjustLocation(Rectangle rect, Rectangle area, out Point pt)
		{
			pt = rect.Location;
			if (pt.X + rect.Width > area.Right) pt.X = area.Right - rect.Width;
			if (pt.Y + rect.Height > area.Bottom) pt.Y = area.Bottom - rect.Height;
			if (pt.X < area.Left) pt.X = area.Left;
			if (pt.Y < area.Top) pt.Y = area.Top;
			return pt != rect.Location;
		}

		// (x0, y0)-(x1, y1) の直線上で x の値
		internal static double dCalcLinearValue(int x0, int x1, double y0, double y1, double x) =>
			y0 + (y1 - y0) * (x - x0) / (x1 - x0);
	}
}
