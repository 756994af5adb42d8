using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Library
{
	internal static class DirDateEt
	{
		// 指定ミリ秒、メッセージを処理しながら待つ
		internal static void Delay(int ms)
		{
			var sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}
	}
}
