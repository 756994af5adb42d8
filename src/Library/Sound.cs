using System;
using System.IO;
using System.Linq;
using System.Media;

namespace Library
{
	// Windows の Media フォルダのサウンド（.wav）を鳴らす
	internal class Sound : IDisposable
	{
		// サウンド名（拡張子なし）
		internal static string[] saSound = new[] {
			"Windows Notify System Generic", "Windows Notify Calendar", "Windows Notify Email", "Windows Notify Messaging",
			"Windows Notify", "Windows Background", "Windows Foreground", "Windows Ding", "Windows Exclamation",
			"Windows Critical Stop", "Windows Error", "Windows Battery Low", "Windows Battery Critical",
			"tada", "chimes", "chord", "ding", "notify", "recycle", "ringout" }
			.Concat(Enumerable.Range(1, 10).Select(i => $"Alarm{i:00}"))
			.Concat(Enumerable.Range(1, 10).Select(i => $"Ring{i:00}")).ToArray();

		private SoundPlayer player;
		private bool bLoop;
		private DateTime dtEnd;

		internal static string MediaPath(string name) =>
			Path.Combine(Environment.GetEnvironmentVariable("windir") ?? "", "Media", name + ".wav");

		// ファイルのないサウンドを返す、bRemove で saSound から除く
		internal static void CheckExistAndRemove(bool bRemove, out string[] missing)
		{
			missing = Array.FindAll(saSound, s => !File.Exists(MediaPath(s)));
			if (bRemove && missing.Length > 0) saSound = saSound.Except(missing).ToArray();
		}

		internal bool IsPlaying => player != null && (bLoop || DateTime.Now < dtEnd);

		internal void Play(int index, bool loop) => Play(MediaPath(saSound[index]), loop);

		// 非同期で鳴らす（PlaySync は Mono で戻らないため使わない）
		internal void Play(string path, bool loop)
		{
			Stop();
			if (!File.Exists(path)) return;
			player = new SoundPlayer(path);
			player.Load();
			if (loop) player.PlayLooping(); else player.Play();
			bLoop = loop;
			using (var br = new BinaryReader(File.OpenRead(path)))
			{
				br.BaseStream.Position = 28;	// RIFF/WAVE の 1 秒当たりのバイト数
				int rate = br.ReadInt32();
				dtEnd = DateTime.Now.AddSeconds(rate > 0 ? (br.BaseStream.Length - 44) / (double)rate : 0);
			}
		}

		internal void Stop()
		{
			if (player == null) return;
			player.Stop();
			player.Dispose();
			player = null;
		}

		public void Dispose() => Stop();
	}
}
