using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	// MessageBox に代わる独自のメッセージ・ボックス。
	internal class MsgBoxA : Form
	{
		internal enum MBBtns { OK, OKCancel, YesNo, YesNoCancel }
		internal enum MBIcon { None, Information, Exclamation }
		internal enum MBDBtn { Bt1, Bt2 }

		internal class MBData
		{
			internal IWin32Window Owner;
			internal string Msg;
			internal string Title;
			internal MBBtns Btns;
			internal MBIcon Icon;
			internal Action<MsgBoxA> Dlg;	// 表示前にボックスに対して実行
			internal string TBox;			// 入力欄の初期値（null では入力欄なし）
		}

		internal static Icon MBIconTitle;
		internal static string MBTitleDefault;
		internal static MBIcon MBIconDefault = MBIcon.None;
		private static readonly Dictionary<Icon, Bitmap> dcIconBmp = new Dictionary<Icon, Bitmap>();

		internal TextBox tbMsg;

		private MsgBoxA(string text, string title, MBBtns btns, Icon icon, MBDBtn defBtn, string tBox)
		{
			Font = SystemFonts.MessageBoxFont;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			Text = string.IsNullOrEmpty(title) ? MBTitleDefault : title;
			if (MBIconTitle != null) Icon = MBIconTitle; else ShowIcon = false;

			const int m = 12;
			int x = m, h = 0;
			if (icon != null)
			{
				if (!dcIconBmp.TryGetValue(icon, out Bitmap bmp)) dcIconBmp[icon] = bmp = icon.ToBitmap();
				Controls.Add(new PictureBox { Image = bmp, Location = new Point(m, m), Size = bmp.Size });
				x += bmp.Width + m;
				h = bmp.Height;
			}
			var laMsg = new Label { AutoSize = true, UseMnemonic = false, Location = new Point(x, m), Text = text,
				MaximumSize = new Size(Screen.PrimaryScreen.WorkingArea.Width * 2 / 3, 0) };
			Controls.Add(laMsg);
			Size ls = laMsg.PreferredSize;
			int w = x + ls.Width;
			int y = m + Math.Max(h, ls.Height) + m;
			if (tBox != null)
			{
				tbMsg = new TextBox { Text = tBox, Location = new Point(x, y), Width = Math.Max(ls.Width, 240) };
				Controls.Add(tbMsg);
				w = Math.Max(w, x + tbMsg.Width);
				y += tbMsg.Height + m;
			}

			var lsBtn = new List<Button>();
			void AddBtn(string s, DialogResult dr) => lsBtn.Add(new Button { Text = s, DialogResult = dr, Size = new Size(88, 26) });
			if (btns == MBBtns.YesNo || btns == MBBtns.YesNoCancel)
			{
				AddBtn("はい(&Y)", DialogResult.Yes);
				AddBtn("いいえ(&N)", DialogResult.No);
			}
			else AddBtn("OK", DialogResult.OK);
			if (btns == MBBtns.OKCancel || btns == MBBtns.YesNoCancel) AddBtn("キャンセル", DialogResult.Cancel);

			int bw = lsBtn.Count * 88 + (lsBtn.Count - 1) * 8;
			w = Math.Max(w, bw + m) + m;
			for (int i = 0; i < lsBtn.Count; i++)
			{
				lsBtn[i].Location = new Point(w - bw - m + i * 96, y);
				Controls.Add(lsBtn[i]);
			}
			ClientSize = new Size(w, y + 26 + m);

			Button oDef = lsBtn[defBtn == MBDBtn.Bt2 && lsBtn.Count > 1 ? 1 : 0];
			AcceptButton = oDef;
			// Esc: キャンセルがあればキャンセル、OK のみなら OK（はい/いいえ では無効）
			CancelButton = lsBtn.Find(b => b.DialogResult == DialogResult.Cancel) ?? (btns == MBBtns.OK ? oDef : null);
			ActiveControl = (Control)tbMsg ?? oDef;
		}

		private static Icon SysIcon(MBIcon icon) =>
			icon == MBIcon.Information ? SystemIcons.Information : icon == MBIcon.Exclamation ? SystemIcons.Exclamation : null;

		private static Icon SysIcon(MessageBoxIcon icon)
		{
			switch (icon)
			{
				case MessageBoxIcon.Hand: return SystemIcons.Hand;
				case MessageBoxIcon.Question: return SystemIcons.Question;
				case MessageBoxIcon.Exclamation: return SystemIcons.Exclamation;
				case MessageBoxIcon.Asterisk: return SystemIcons.Information;
				default: return null;
			}
		}

		private static MBBtns Btns(MessageBoxButtons btns) =>
			btns == MessageBoxButtons.OKCancel ? MBBtns.OKCancel : btns == MessageBoxButtons.YesNo ? MBBtns.YesNo :
			btns == MessageBoxButtons.YesNoCancel ? MBBtns.YesNoCancel : MBBtns.OK;

		// 本体。owner が null ではアクティブなフォームの中央、location 指定時はその位置に表示。
		private static DialogResult ShowBox(IWin32Window owner, string text, string title, MBBtns btns, Icon icon, MBDBtn defBtn,
			string tBox = null, Point? location = null, int timeout = 0, bool bTopMost = false, Action<MsgBoxA> dlg = null)
		{
			using (var mb = new MsgBoxA(text, title, btns, icon, defBtn, tBox))
			using (var tm = new Timer())
			{
				mb.TopMost = bTopMost;
				if (location != null)
				{
					mb.StartPosition = FormStartPosition.Manual;
					mb.Location = location.Value;
				}
				else mb.StartPosition = owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
				if (timeout > 0)
				{
					// 時間切れでは既定のボタンで閉じる
					tm.Interval = timeout;
					tm.Tick += (s, e) => { tm.Stop(); mb.DialogResult = ((Button)mb.AcceptButton).DialogResult; };
					mb.Shown += (s, e) => tm.Start();
				}
				dlg?.Invoke(mb);
				return owner != null ? mb.ShowDialog(owner) : mb.ShowDialog();
			}
		}

		private static IWin32Window ActiveOwner() => Form.ActiveForm;

		internal static DialogResult MBox(string text, MBBtns btns = MBBtns.OK, MBDBtn defBtn = MBDBtn.Bt1) =>
			ShowBox(ActiveOwner(), text, null, btns, SysIcon(MBIconDefault), defBtn);

		internal static DialogResult MBox(string text, MBIcon icon) =>
			ShowBox(ActiveOwner(), text, null, MBBtns.OK, SysIcon(icon), MBDBtn.Bt1);

		internal static DialogResult MBox(IWin32Window owner, string text, MBBtns btns = MBBtns.OK, MBDBtn defBtn = MBDBtn.Bt1) =>
			ShowBox(owner, text, null, btns, SysIcon(MBIconDefault), defBtn);

		internal static DialogResult MBox(IWin32Window owner, string text, string title, MBBtns btns = MBBtns.OK, MBIcon? icon = null,
			MBDBtn defBtn = MBDBtn.Bt1, Point? location = null, int timeout = 0, bool bTopMost = false, Action<MsgBoxA> dlg = null) =>
			ShowBox(owner, text, title, btns, SysIcon(icon ?? MBIconDefault), defBtn, null, location, timeout, bTopMost, dlg);

		internal static DialogResult MBox(MBData d) =>
			ShowBox(d.Owner, d.Msg, d.Title, d.Btns, SysIcon(d.Icon), MBDBtn.Bt1, d.TBox, dlg: d.Dlg);

		// MessageBox.Show と同じ引数
		internal static DialogResult MBox(string text, string title, MessageBoxButtons btns, MessageBoxIcon icon) =>
			ShowBox(ActiveOwner(), text, title, Btns(btns), SysIcon(icon), MBDBtn.Bt1);

		// 所有者なし（Owner Empty）で画面中央に最前面で表示
		internal static DialogResult MBoxOE(string text, string title, MessageBoxButtons btns, MessageBoxIcon icon) =>
			ShowBox(null, text, title, Btns(btns), SysIcon(icon), MBDBtn.Bt1, bTopMost: true);

		internal static void ClearResource()
		{
			foreach (Bitmap bmp in dcIconBmp.Values) bmp.Dispose();
			dcIconBmp.Clear();
			MBIconTitle = null;
		}
	}
}
