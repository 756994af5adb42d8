/*
 * Shows one or more stacked strip charts of live values, either for the whole system or for a list
 * of processes. The constructor picks the item list: the static system list, clones of the last
 * active process window's items, or a default of three. It registers the list in
 * ufWellaRex.loMonitor, then builds one panel per item by copying the hidden designer template
 * pnItem. UpdateValue reads one value per item, formats it in the chosen unit, fits the scale when
 * asked and appends the point to the chart. Scale text boxes take numbers or one-letter shortcuts,
 * and the first close only hides the window; a second close with CloseReq set tears it down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace WellaRex
{
	// 1 つのモニタ表示
	class ufMonitor : Form
	{
		/// <summary>
		/// Starts true so UpdateValue returns at once until the constructor has built every item
		/// and cleared Disable as its last step.
		/// </summary>
		internal bool Disable_ = true;
		/// <summary>
		/// Only changes act. Setting true appends 停止 to the title once. Setting false leaves the
		/// title alone, so a stopped window keeps the suffix. The private setter is used only by
		/// the constructor (false) and by UpdateValue (true).
		/// </summary>
		internal bool Disable
		{
			get { return Disable_; }
			private set
			{
				if (value == Disable_) return;
				Disable_ = value;
				if (value && !Text.EndsWith("停止")) Text += "停止";
			}
		}

		const string csSetting = "監視を設定します。";
		const string csLevel = "値を監視しています。";
		const string csShutdow = "プロセスの終了を監視しています。";

		/// <summary>
		/// Copied from the owner's update timer at construction and refreshed by
		/// UpdateViewIntervalChanged. SetUnit divides it by 1000 to turn a per-interval value into
		/// a per-second one.
		/// </summary>
		internal int dataLastInterval;
		/// <summary>
		/// Static and shared by every monitor window; each constructor sets it again from
		/// ufWellaRex.This.
		/// </summary>
		static ufWellaRex oUfWellaRex;
		DataGridView dgActive;
		/// <summary>
		/// Red marks a scale box or label whose entry cannot be used; ControlText restores the
		/// normal look.
		/// </summary>
		Color erTbColor = Color.Red;
		Color okTbColor = System.Drawing.SystemColors.ControlText;
		Color highlightBg = SystemColors.Highlight;
		Color highlightFg = SystemColors.HighlightText;

		/// <summary>
		/// Settings and items of this window. For a system monitor it is the same object as
		/// oMoniSys, so edits persist into the next system window.
		/// </summary>
		internal ufWellaRex.CMonitor oMonitor;
		/// <summary>
		/// Set only by the Activated handler, which only process windows attach, so it never refers
		/// to a system monitor; new process windows copy from it.
		/// </summary>
		internal static ufWellaRex.CMonitor oMoniLatest;   // 最後に表示したモニタ、プロセス用
		internal static ufWellaRex.CMonitor oMoniSys;   // システム用。

		/// <summary>
		/// Designer width, captured before the saved size is applied; SetMinimumSize uses it as the
		/// minimum width.
		/// </summary>
		int WidthMin;   // ウインドウの最小幅。

		/// <summary>
		/// False on the first close request, which only hides the window and sets it; a close with
		/// it set removes and disposes.
		/// </summary>
		internal bool CloseReq;
		/// <summary>
		/// ShowMessage keeps it at most 30, matching the number of lines kept in the status history
		/// tooltip.
		/// </summary>
		int stsCount; // 表示した状況メッセージの個数
		internal bool bMonitorSys;   // true ならシステムモニタ、false ならプロセスモニタ。
		internal object[] oaMoniType;   // このモニタで使っている oaWatchType または oaWatchTypeSys.
		/// <summary>
		/// While true, cmMonitorSelectedIndexChanged runs even if the index did not change, and
		/// SetViewUnit keeps the saved UnitCoef instead of resetting it to 0.
		/// </summary>
		bool bReproduce;   // BulidForm から呼んでいる間真
		internal bool bMoniDataClear;	// MoniDataClear から呼んでいる間真

		/// <summary>
		/// Raised while tbNumTextChanged moves the scale combo box, so cmScaleSelectedIndexChanged
		/// does not re-read the text boxes in the middle of an edit.
		/// </summary>
		bool cmScaleNoUpdate;   // スケールコンボボックス変更時に保存するか。
		/// <summary>
		/// Set by AddMenuItemCoef when the unit menu opens; ctCoefItemClicked applies the choice to
		/// this item.
		/// </summary>
		ufWellaRex.CMoniItem ctCoefMoi;   // 単位倍率設定変更メニュー開いて変更中のデータ。

		System.ComponentModel.IContainer components;
		Label laMoniL;
		internal Panel pnChart;
		Label laObjectL;
		internal ComboBox cmMonitor;
		internal ComboBox cmScale;
		Label laScaleL;
		Label laCurrent;
		internal TextBox tbScaleMax;
		internal TextBox tbScaleMin;
		ToolTip ttGeneral;
		internal Panel pnItem;
		Label laStatus;
		ToolTip ttStatus;
		Label laTime;
		Label laSize;
		Button btFocus;
		internal Label laObject;
		ContextMenuStrip ctCoef;

		internal ufMonitor(List<ufWellaRex.CProc> proc)
		{
			InitializeComponent();
			oUfWellaRex = ufWellaRex.This;
			// The context menu, grid and icon are the owner's objects, shared and not copied.
			ContextMenuStrip = oUfWellaRex.ctMenu;
			dgActive = oUfWellaRex.dgActive;
			Icon = oUfWellaRex.Icon;
			// Puts laTime at the top-left of the first item's chart, in form coordinates, on the
			// same row as the current value label.
			laTime.Location = new Point(pnItem.Left + pnChart.Left, pnItem.Top + laCurrent.Top);
			WidthMin = Width;

			// 測定対象を決める。
			bMonitorSys = proc.Count == 0;
			// An empty process list means a system monitor. It always reuses the single static
			// oMoniSys, creating a default three-item list only the first time.
			if (bMonitorSys)
			{
				oaMoniType = ufWellaRex.oaWatchTypeSys;
				if (oMoniSys == null)
				{
					oMoniSys = new ufWellaRex.CMonitor();
					oMoniSys.Items = new List<ufWellaRex.CMoniItem>(new ufWellaRex.CMoniItem[]
					{
						new ufWellaRex.CMoniItem { Monitor = (int)EWatchSys.Cpu },
						new ufWellaRex.CMoniItem { Monitor = (int)EWatchSys.PhyMemory },
						new ufWellaRex.CMoniItem { Monitor = (int)EWatchSys.DirtyPagesWriteCountD },
					});
				}
				oMonitor = oMoniSys;
			}
			else
			{
				// Only process windows track activation, so a new process window copies the one
				// most recently used.
				Activated += this.ufMonitorActivated;	// 最後にアクティブになったウインドウを覚えておく。
				oaMoniType = ufWellaRex.oaWatchTypeProc;
				if (oMoniLatest == null)
				{
					oMonitor = new ufWellaRex.CMonitor();
					oMonitor.Items = new List<ufWellaRex.CMoniItem>(new ufWellaRex.CMoniItem[]
					{
						new ufWellaRex.CMoniItem { Monitor = (int)EWatchProc.WatchCpuTime },
						new ufWellaRex.CMoniItem { Monitor = (int)EWatchProc.WatchPageFault },
						new ufWellaRex.CMoniItem { Monitor = (int)EWatchProc.WatchHandles }
					});
				}
				else
				{
					// oMoniLatest.Form が Clone 元の表示内容保存。
					if (ufWellaRex.loMonitor.Contains(oMoniLatest)) oMoniLatest.Form.SaveSettings();
					// The list is rebuilt from per-item Clone calls, so the new window and the
					// source window hold separate item lists.
					oMonitor = (ufWellaRex.CMonitor)oMoniLatest.Clone();
					oMonitor.Items = new List<ufWellaRex.CMoniItem>();
					foreach (ufWellaRex.CMoniItem moi in oMoniLatest.Items)
					{
						// 項目は個別に Clone.
						oMonitor.Items.Add((ufWellaRex.CMoniItem)moi.Clone());
					}
				}
			}
			// Registered before items are built; SetMonitorObject reads oMonitor.Obj, set just
			// below.
			ufWellaRex.loMonitor.Add(oMonitor);
			oMonitor.Form = this;
			oMonitor.Obj = proc;
			SetMonitorObject();

			dataLastInterval = oUfWellaRex.tmUpdateView.Interval;
			bReproduce = true;
			Size screen = Screen.FromControl(this).WorkingArea.Size;
			// Number of items that fit on the screen at the collapsed item height. With the
			// designer template (top 51, height 107), 900 free pixels give 8.
			int maxCount = (screen.Height - ufWellaRex.BorderTB - pnItem.Top) / pnItemHeightMin();   // 最大個数
			// maxc is at least 1, so the first item is always kept even on a very short screen.
			int maxc = maxCount < 1 ? 1 : maxCount;
			List<ufWellaRex.CMoniItem> items = oMonitor.Items;
			// Extra saved items are dropped from the end, and Width is zeroed so the saved size is
			// replaced by a computed one below.
			if (maxCount < items.Count)
			{
				oMonitor.Width = 0;
				while (items.Count > maxc) items.RemoveAt(items.Count - 1);
			}
			int itemCount = items.Count;
			// Runs with bReproduce true, so each item keeps its saved unit factor and the monitor
			// combo box handler fully initialises it.
			for (int imi = 0; imi < itemCount; imi++) AddMonitorItem(items[imi]);
			bReproduce = false;

			// Width above zero means a usable saved size; otherwise the width is a fixed default
			// and the height fits itemCount items.
			bool sized = oMonitor.Width > 0;
			if (!sized)
			{
				oMonitor.Width = 427 + (5 + ufWellaRex.chartCpu.BorderWidth - 1);
				oMonitor.Height = FormHeight(itemCount);
			}
			Size = new Size(oMonitor.Width, oMonitor.Height);
			// The saved location is reused for a system window, or when this is the only process
			// window: alone in the list, or second after a system window at index 0. Other process
			// windows keep the default start position.
			if (sized && (bMonitorSys ||
				ufWellaRex.loMonitor.Count == 1 || ufWellaRex.loMonitor.Count == 2 && ufWellaRex.loMonitor[0].Form.bMonitorSys))
			{
				StartPosition = FormStartPosition.Manual;
				Location = new Point(oMonitor.Left, oMonitor.Top);
			}
			// The designer creates the form disabled, and the resize, monitor and scale handlers
			// return while Enabled is false. Enabling here lets them act from now on.
			Enabled = true;

			// 下に Height 等を設定しないと、一瞬大きな Form 全体が表示されるので、ここでコントロールのサイズを設定。
			int pnItemHeight = PnItemHeight(itemCount);
			// Splits the current height evenly among the item panels, as
			// ufMonitorClientSizeChanged does later.
			for (int imi = 0; imi < itemCount; imi++)
			{
				ufWellaRex.CMoniItem mo = items[imi];
				mo.pnItem.Top = pnItem.Top + pnItemHeight * imi;
				mo.pnItem.Height = pnItemHeight;
			}
			SetLaTime();

			ShowMessage("モニタ開始", true, false);
			// Minimum fits every item at collapsed height; maximum is the working area of the
			// current screen.
			SetMinimumSize(itemCount);
			MaximumSize = screen;
			// Cleared last, so UpdateValue only sees a fully built window.
			Disable = false;
		}
		void ufMonitorLoad(object sender, EventArgs e)
		{
		}
		void ufMonitorFormClosing(object sender, FormClosingEventArgs e)
		{
			// Second phase: the window is really closing, so it leaves the registry and its item
			// controls are disposed.
			if (CloseReq)
			{
				if (bMonitorSys)
				{
					// A closing system monitor clears the owner's bMoniSys flag and asks the owner
					// to ClearChartDataCountIf.
					ufWellaRex.bMoniSys = false;
					oUfWellaRex.ClearChartDataCountIf();
				}
				int ifo = ufWellaRex.loMonitor.FindIndex(m => m.Form == this);
				ufWellaRex.loMonitor.RemoveAt(ifo);
				foreach (ufWellaRex.CMoniItem item in oMonitor.Items) DisposeItem(item);
			}
			else
			{
				// 消すだけよ。
				CloseReq = true;
				// First phase: cancel the close and hide. Settings are saved only for a system
				// window or for the window oMoniLatest points to, the two sources later windows
				// read.
				e.Cancel = true;
				if (bMonitorSys || oMoniLatest != null && oMoniLatest.Form == this) SaveSettings();   // 画面の移動があったら oMoniLatest に反映して保存。
				this.Hide();
				foreach (ufWellaRex.CMoniItem mo in oMonitor.Items) mo.Chart.Enabled = false;   // Timer イベントが飛ばないようにする。
			}
		}
		void ufMonitorClientSizeChanged(object sender, EventArgs e)
		{
			// Skipped while disabled (during construction and AddItem) and while minimized, where
			// the tiny client size would squash every panel.
			if (!Enabled || WindowState == FormWindowState.Minimized) return;
			List<ufWellaRex.CMoniItem> orgItems = oMonitor.Items;
			int count = orgItems.Count;
			// Integer division, so leftover pixels stay at the bottom; e.g. 322 free pixels over 3
			// items give 107 each.
			int pnHeight = PnItemHeight(count);
			for (int i = 0; i < count; i++)
			{
				ufWellaRex.CMoniItem orgmo = orgItems[i];
				orgmo.pnItem.Top = pnItem.Top + pnHeight * i;
				orgmo.pnItem.Height = pnHeight;
			}
			SetLaTime();
		}
		void ufMonitorActivated(object sender, EventArgs e)
		{
			oMoniLatest = oMonitor;
		}

		// 測定対象が変更。
		void cmMonitorSelectedIndexChanged(object sender, EventArgs e)
		{
			// Called for every item's combo box; the item is found by comparing its cmMonitor with
			// the sender.
			ComboBox cm = (ComboBox)sender;
			List<ufWellaRex.CMoniItem> items = oMonitor.Items;
			ufWellaRex.CMoniItem moi = items.Find(o => o.cmMonitor == cm);
			int idx = cm.SelectedIndex;
			// Ignores no selection and re-selecting the same measure, except while building, where
			// the first SelectedIndex assignment must still set format, value type and unit.
			if (idx < 0 || (idx == moi.Monitor && !bReproduce)) return;
			moi.Monitor = idx;
			moi.TextFormat = MonitorValueFormat(idx);
			moi.curValueType = oaMoniType[moi.Monitor];
			ttGeneral.SetToolTip(cm, ufWatch.ContentTip(bMonitorSys, idx));
			SetViewUnit(moi);
			// While the form is still disabled it stops here; AddMonitorItem reads the scale text
			// itself once the text boxes exist.
			if (!Enabled) return;

			ReadScaleTextIf(moi);

			// 他のコントロールと同じ監視対象なら、そのスケールを流用。
			ufWellaRex.CMoniItem moiSame = items.Find(mo => mo != moi && mo.Monitor == idx);
			if (moiSame != null)
			{
				SetLaCurrentText(moi.laCurrent, moiSame.laCurrent.Text);
				Library.StripChartDbl chs = moiSame.Chart;
				if (chs.DataCount > 0)
				{
					Library.StripChartDbl chd = moi.Chart;
					int dn = Math.Min(chs.DataCount, chs.DataLen);
					for (int i = 0; i < dn; i++) chd.Data[i] = chs.Data[i];
					chd.DataCount = chs.DataCount;
					chd.SetScale(chs.ScaleMin, chs.ScaleMax);
					chd.RedrawChart();
				}
				else moiSame = null;
			}
			// With no usable copy the chart and label are cleared and the owner is asked to
			// bUpdateListIf.
			if (moiSame == null)
			{
				ClearCurAndChart(moi, true);
				oUfWellaRex.bUpdateListIf();
			}
		}

		internal void SetMonitorObject()
		{
			string text, lb;
			// Sets the title and target label. With several processes and Continue on, the label
			// gets a (平均) prefix, matching the averaging done in UpdateValue.
			if (bMonitorSys)
			{
				text = "システム - モニタ";
				lb = "システム";
			}
			else
			{
				text = ufWatch.ObjectText(oMonitor.Obj, out lb) + " - モニタ";
				if (oMonitor.Obj.Count > 1)
				{
					if (oMonitor.Continue) lb = "(平均) " + lb;
				}
			}
			Text = text;
			laObject.Text = lb;
		}
		// スケールをユーザーが修正。
		void tbNumTextChanged(object sender, EventArgs e)
		{
			// Shared by both scale boxes of every item; the item is the one owning the sender.
			TextBox tb = (TextBox)sender;
			ufWellaRex.CMoniItem moi = oMonitor.Items.Find(o => tb == o.tbScaleMin || tb == o.tbScaleMax);
			EScale scale = moi.Scale;
			bool isMin = tb == moi.tbScaleMin;
			// A leading 'f' turns on fitting for that side. For example, with FitMax, typing f in
			// the min box gives FitMinMax and rewrites the box to "m", which ReadTbText reads as
			// the data minimum.
			if (tb.Text.Length > 0 && tb.Text[0] == 'f' // スケールを値に合わせる表記。
				&& (scale == EScale.Manual || scale == (isMin ? EScale.FitMax : EScale.FitMin)))
			{
				scale = scale == EScale.Manual ? (isMin ? EScale.FitMin : EScale.FitMax) : EScale.FitMinMax;
				SetTbNumText(tb, isMin ? "m" : "n");
			}
			else if (scale != EScale.Manual)
			{
				if (isMin)
				{
					if (scale == EScale.FitMin) scale = EScale.Manual;
					else if (scale == EScale.FitMinMax) scale = EScale.FitMax;	// スケールの最大を値に合わせると、最小の自動変更は無し。
				}
				else
				{
					if (scale == EScale.FitMax) scale = EScale.Manual;
					else if (scale == EScale.FitMinMax) scale = EScale.FitMin;
				}
			}
			// The combo box is moved with cmScaleNoUpdate raised; its handler still stores
			// moi.Scale, but the text is read once, below.
			if (scale != moi.Scale)
			{
				cmScaleNoUpdate = true;
				moi.cmScale.SelectedIndex = (int)scale;
				cmScaleNoUpdate = false;
			}
			ReadTbText(moi, tb);
		}

		// スケール値読み込み。
		internal void ReadTbText(ufWellaRex.CMoniItem moi, TextBox tb)
		{
			// Reads one box and sets scMin or scMax. A leading letter copies a value: c current, C
			// current plus 10% of the data range, m/n data min/max, M/N widened by 10% of the data
			// range, s/t current scale ends, S/T widened by 10% of the scale span. With data
			// 20..70, M gives 15 and N gives 75.
			string sv = tb.Text;   // スケールの値。
			bool isMin = tb == moi.tbScaleMin;
			// An empty box only turns the scale label red; scMin and scMax keep their last values.
			if (sv.Length == 0)
			{
				moi.laScaleL.ForeColor = erTbColor;
				return;
			}
			object vtype = oaMoniType[moi.Monitor];
			Library.StripChartDbl chart = moi.Chart;
			char c0 = sv[0];
			string txt = null;	// txt == null 以外ならデータからの値置き換え。
			double? vfix = null;	// パースしないで値を設定する。
			bool hasUnit = moi.UnitCoef != 0;
			if (c0 == 'c')
			{
				// 現在値。
				if (moi.curValue != null) vfix = moi.curValueDbl;
			}
			else if (c0 == 'C')
			{
				// 現在値。最値の 10% 分拡げる。
				if (moi.curValue != null)
				{
					double min, max, ignr;
					if (chart.GetMinMaxAve(0, false, false, out min, out max, out ignr))
					{
						double marg = (max - min) * 0.1;
						vfix = moi.curValueDbl + marg;
					}
				}
			}
			else if (c0 == 'm' || c0 == 'M' || c0 == 'n' || c0 == 'N')
			{
				double min, max, ignr;
				if (chart.GetMinMaxAve(0, false, false, out min, out max, out ignr))
				{
					double val;
					if (c0 == 'm' || c0 == 'n') val = c0 == 'm' ? min : max;
					else
					{
						double marg = (max - min) * 0.1;
						val = c0 == 'M' ? min - marg : max + marg;
					}
					vfix = val;
				}
			}
			else if (c0 == 's' || c0 == 't')
			{
				vfix = c0 == 's' ? chart.ScaleMin : chart.ScaleMax;
			}
			else if (c0 == 'S' || c0 == 'T')
			{
				// スケール最小も最大も 10% 分拡げる。
				double marg = (chart.ScaleMax - chart.ScaleMin) * 0.1;
				vfix = c0 == 'S' ? chart.ScaleMin - marg : chart.ScaleMax + marg;
			}

			// The letter is replaced by the formatted value without firing tbNumTextChanged again.
			if (txt == null && vfix != null) txt = CoefValue(moi, (double)vfix);
			if (txt != null) SetTbNumText(tb, txt);

			bool ok0 = true;
			double vd;
			// Shortcut values are already in base units. A typed number is in the shown unit and
			// is multiplied back; "2" with MB gives 2,097,152.
			if (vfix != null) vd = (double)vfix;
			else
			{
				ok0 = ParseScale(sv, vtype, out vd);
				if (ok0 && hasUnit) vd *= moi.dUnitCoef;
			}
			// A failed parse sets this side to null, which blocks SetScale below until both sides
			// are valid.
			if (isMin) moi.scMin = (ok0 ? (double?)vd : null);
			else moi.scMax = (ok0 ? (double?)vd : null);

			// スケールの最小と最大の数値や関係をチェック。
			bool ngScale = false;
			if (ok0)
			{
				// In a fit mode the other box may hold a value written by the fitting, so it is
				// parsed again to keep scMin and scMax consistent.
				if (moi.Scale != EScale.Manual)
				{
					sv = (isMin ? moi.tbScaleMax : moi.tbScaleMin).Text;	// ここでは moi.tbScaleMin と tb は違い得る。
					ok0 = ParseScale(sv, vtype, out vd);
					if (hasUnit) vd *= moi.dUnitCoef;
					if (ok0) { if (isMin) moi.scMax = vd; else moi.scMin = vd; }
				}
				// The scale is applied only when both ends are known and max is above min; equal
				// or reversed ends mark both boxes red.
				ok0 = moi.scMin != null && moi.scMax != null;
				if (ok0)
				{
					double scmax = (double)moi.scMax, scmin = (double)moi.scMin;
					ngScale = scmax <= scmin;
					ok0 = !ngScale;
				}
			}

			if (ok0)
			{
				chart.SetScale((double)moi.scMin, (double)moi.scMax);
				if (chart.DataCount > 0) chart.RedrawChart();
			}
			// A box on the side being fitted is never shown red, since the fitting overwrites it
			// anyway.
			moi.tbScaleMin.ForeColor = moi.Scale != EScale.FitMin && (isMin && !ok0 || ngScale) ? erTbColor : okTbColor;
			moi.tbScaleMax.ForeColor = moi.Scale != EScale.FitMax && (!isMin && !ok0 || ngScale) ? erTbColor : okTbColor;
			moi.laScaleL.ForeColor = ok0 ? okTbColor : erTbColor;
		}
		// スケールプルダウンの変更。
		void cmScaleSelectedIndexChanged(object sender, EventArgs e)
		{
			// Does nothing during construction, when the form is still disabled.
			if (!Enabled) return;
			ComboBox cm = (ComboBox)sender;
			ufWellaRex.CMoniItem moi = oMonitor.Items.Find(o => cm == o.cmScale);
			moi.Scale = (EScale)cm.SelectedIndex;
			moi.tbScaleMin.ForeColor = okTbColor;
			moi.tbScaleMax.ForeColor = okTbColor;
			moi.laScaleL.ForeColor = okTbColor;
			// Choosing any fit mode sets ScaleChanged, so the next UpdateValue fits over all
			// stored data once instead of only widening.
			if (moi.Scale != EScale.Manual) moi.ScaleChanged = true;
			// With the combo boxes hidden, the chosen mode appears as a tooltip on the scale label
			// instead.
			if (!oMonitor.ShowScale) ttGeneral.SetToolTip(moi.laScaleL, (string)moi.cmScale.SelectedItem);
			if (!cmScaleNoUpdate) ReadScaleTextIf(moi);
		}

		// 各項目の現在値を表示してチャートを更新。csep は区切りでなければ null.
		internal void UpdateValue(CChartSep csep, bool bByTimer)
		{
			// A non-null csep turns this tick into a separator: each chart that already has data
			// gets a NaN point tagged with csep. bByTimer decides whether a plain value is
			// appended or only the labels and scale refresh.
			if (Disable) return;
			bool bChart = csep != null;
			// Once the owner's extended mode, or for process windows its extra columns, is turned
			// off, the monitor stops for good: Disable stays true and later calls return at the
			// top.
			if (!ufWellaRex.bExtendActive || (!bMonitorSys && !ufWellaRex.bExtActCols))
			{
				Disable = true;	// 解除したらモニタ終了。
				ShowMessage((!ufWellaRex.bExtendActive ? "拡張" : "列追加") + "解除によりモニタ停止。", true, true);
				return;
			}


			foreach (ufWellaRex.CMoniItem moi in oMonitor.Items)
			{
				if (moi.Removed) continue;

				int imo = moi.Monitor;
				EScale scale;
				Library.StripChartDbl chart = moi.Chart;
				object valueObj = null;
				bool doubleScale;
				// True while the scale is not yet usable; after the first valid rescale it resets
				// the red colours.
				doubleScale = moi.scMin == null || moi.scMax == null || moi.scMin == moi.scMax;

				string curtxt = null;
				// Follows the Enabled state of the template label laCurrent, not the item's own
				// label; when false neither the text nor curValue is updated.
				bool upd = laCurrent.Enabled;
				string f = moi.TextFormat;
				double dV = 0;
				// Shows the value divided by the chosen unit factor with two decimals.
				string CoefV() { return (dV / moi.dUnitCoef).ToString("#,0.00"); }
				bool coef = moi.UnitCoef != 0;
				if (bMonitorSys) valueObj = oUfWellaRex.WatchValue((EWatchSys)imo);
				else
				{
					// Walks the process list from the end so entries can be removed inside the
					// loop. Each row is matched on its first pid.
					DataGridViewColumn col = ufWellaRex.oaNumColumn[imo];
					List<ufWellaRex.CProc> oplist = oMonitor.Obj;
					for (int i = oplist.Count - 1; i >= 0; i--)
					{
						ufWellaRex.CProc op = oplist[i];
						int pid = op.Pid;
						ufWellaRex.CActive row = ufWellaRex.loActive.Find(o => o.Pid.Pids[0] == pid);
						if (row == null)
						{
							bool cache = ufWellaRex.loCache.Exists(p => p.Pid == pid);
							string tail = string.Format("({0} {1})", pid, op.Name);
							// With Continue and several targets, a vanished process is dropped,
							// the label is highlighted and relabelled, and this tick becomes an
							// All separator carrying the message, appended to any separator
							// description already passed in.
							if (oMonitor.Continue && oplist.Count > 1)
							{
								string msg1 = "対象の一部が" + (cache ? "無視登録されました。" : "終了しました。") + tail;
								string msg2 = "対象の一部が" + (cache ? "無視登録 " : "終了 ") + tail;
								ShowMessage(msg1, true, false);
								Color col2 = laObject.ForeColor;
								// The label's tooltip gets the original target text only before
								// the first highlight, so later removals keep the first text.
								if (col2.ToArgb() != highlightFg.ToArgb())
								{
									ufWellaRex.TipA.SetTooltip(laObject, "最初の対象", laObject.Text);
								}
								oplist.Remove(op);
								SetMonitorObject();
								laObject.ForeColor = highlightFg;
								laObject.BackColor = highlightBg;
								csep = new CChartSep { Sep = EChartSep.All, Desc = bChart ? csep.Desc + "\r\n" + msg2 : msg2 };
								bChart = true;
								continue;
							}
							else
							{
								// With one target, or without Continue, a vanished target stops
								// the monitor. The message names the own process specially and
								// adds pid and name only when several targets remain.
								Disable = true;	// 対象が終了したのでモニタ終了。
								string msg1 = (pid == ufWellaRex.iMyPid ? "「" + oUfWellaRex.cxAllProcess.Text + "」解除" : "対象が" + (cache ? "無視登録" : "終了"))
									+ "によりモニタ停止。";
								if (oplist.Count > 1) msg1 += tail;
								ShowMessage(msg1, true, true);
								return;
							}
						}
						else if (row.DgvRow.Cells[col.Index].Value is object item)
						{
							if (col == ufWellaRex.coCpuS && (float)item < 0) item = 0f;	// アクセス禁止等で失敗して NULL だと、カウント更新 Interval がバラけて無駄にカウントが増える。-1 入れると正確に刻む。
							else if (col == ufWellaRex.coCpuUserDeltaS || col == ufWellaRex.coCpuKernelDeltaS || col == ufWellaRex.coCpuTatalDeltaS)
							{
								if ((double)item < 0) item = 0.0;
							}
							// Values from all listed processes are summed in the type of the first
							// one; the cast of each later cell must match that type.
							if (valueObj == null) valueObj = item;
							else if (valueObj is int) valueObj = (int)valueObj + (int)item;
							else if (valueObj is uint) valueObj = (uint)valueObj + (uint)item;
							else if (valueObj is long) valueObj = (long)valueObj + (long)item;
							else if (valueObj is ulong) valueObj = (ulong)valueObj + (ulong)item;
							else if (valueObj is float) valueObj = (float)valueObj + (float)item;
							else if (valueObj is double) valueObj = (double)valueObj + (double)item;
							else if (valueObj is TimeSpan) valueObj = (TimeSpan)valueObj + (TimeSpan)item;
						}
					}
					if (valueObj != null)
					{
						// With Continue, the sum becomes an average. Integer types truncate, and
						// an int divided by the uint count becomes a long in C#, which the
						// formatting below also handles. TimeSpan is averaged through seconds.
						uint ucount = (uint)(oplist.Count);
						if (ucount > 1 && oMonitor.Continue)
						{
							if (valueObj is int) valueObj = (int)valueObj / ucount;   // ぴったり割れない以上コンマ以下を付加して平均取るのは無意味。
							else if (valueObj is uint) valueObj = (uint)valueObj / ucount;
							else if (valueObj is long) valueObj = (long)valueObj / ucount;
							else if (valueObj is ulong) valueObj = (ulong)valueObj / ucount;
							else if (valueObj is float) valueObj = (float)valueObj / ucount;
							else if (valueObj is double) valueObj = (double)valueObj / ucount;
							else if (valueObj is TimeSpan) { TimeSpan ts = (TimeSpan)valueObj; valueObj = TimeSpan.FromSeconds(ts.TotalSeconds / ucount); }
						}
					}
				}

				// Every type is turned into the double dV for the chart; a TimeSpan counts as
				// total seconds.
				if (valueObj == null) curtxt = null;
				else if (valueObj is int orgi) { dV = orgi; if (upd) curtxt = coef ? CoefV() : orgi.ToString(f); }
				else if (valueObj is uint orgui) { dV = orgui; if (upd) curtxt = coef ? CoefV() : orgui.ToString(f); }
				else if (valueObj is long orgl) { dV = orgl; if (upd) curtxt = coef ? CoefV() : orgl.ToString(f); }
				else if (valueObj is ulong orgul) { dV = orgul; if (upd) curtxt = coef ? CoefV() : orgul.ToString(f); }
				else if (valueObj is float orgf) { dV = orgf; if (upd) curtxt = coef ? CoefV() : orgf.ToString(f); }
				else if (valueObj is double orgd) { dV = orgd; if (upd) curtxt = coef ? CoefV() : orgd.ToString(f); }
				else if (valueObj is TimeSpan orgts) { dV = orgts.TotalSeconds; if (upd) curtxt = coef ? CoefV() : orgts.ToString(f); }

				if (upd)
				{
					if (moi.Unit != null) curtxt += " " + moi.Unit;
					SetLaCurrentText(moi.laCurrent, curtxt);
					moi.curValue = valueObj;
					moi.curValueDbl = dV;
				}
				// No value: only a separator on a chart that has data draws anything for this item
				// this tick.
				if (valueObj == null)
				{
					if (bChart && chart.DataCount != 0) chart.UpdateChart(new Library.StripChartDbl.CData
					{ Value0 = double.NaN, Tag = new CSCDataTag { Date = ufWellaRex.dtUpdNow, Sep = csep.Sep, Info = csep.Desc } });
					continue;
				}

				// スケールの最大最小の設定によるチャート表示。
				scale = (EScale)moi.cmScale.SelectedIndex;
				if (scale != EScale.Manual)
				{
					double min, max, ave;
					// Writes the fitted ends into the boxes in the shown unit and into
					// scMin/scMax. A zero-width range is nudged by 0.000001: 5..5 becomes
					// 4.999999..5.000001, while 0..0 becomes 0..0.000001 so the minimum stays at
					// zero.
					void UpdScMinMaxAuto()
					{
						switch (scale)
						{
							case EScale.FitMin:
								moi.scMin = min == chart.ScaleMax ? min - 0.000001 : min;
								SetTbNumText(moi.tbScaleMin, CoefValue(moi, min));
								break;
							case EScale.FitMax:
								moi.scMax = max == chart.ScaleMin ? max + 0.000001 : max;
								SetTbNumText(moi.tbScaleMax, CoefValue(moi, max));
								break;
							case EScale.FitMinMax:
							case EScale.FitWithLevel:
								SetTbNumText(moi.tbScaleMin, CoefValue(moi, min));
								SetTbNumText(moi.tbScaleMax, CoefValue(moi, max));
								if (min == max)
								{
									moi.scMin = min == 0 ? min : min - 0.000001;
									moi.scMax = max + 0.000001;
								}
								else
								{
									moi.scMin = min;
									moi.scMax = max;
								}
								break;
						}
					}
					// Semi-automatic with no mode change: the scale only widens toward the current
					// value and never shrinks. Scale 0..100 with dV 130 under FitMinMax becomes
					// 0..130.
					if (moi.SemiAuto && !moi.ScaleChanged && chart.DataCount != 0)
					{
						bool both = scale == EScale.FitMinMax || scale == EScale.FitWithLevel;
						min = both || scale == EScale.FitMin ? Math.Min(dV, chart.ScaleMin) : chart.ScaleMin;
						max = both || scale == EScale.FitMax ? Math.Max(dV, chart.ScaleMax) : chart.ScaleMax;
						UpdScMinMaxAuto();
					}
					else if (chart.GetMinMaxAve(0, false, true, out min, out max, out ave))
					{
						if (valueObj != null && !double.IsNaN(dV))
						{
							if (dV < min) min = dV;
							else if (dV > max) max = dV;
							UpdScMinMaxAuto();
						}
					}
					else if (valueObj != null && !double.IsNaN(dV))
					{
						min = dV;
						max = dV;
						UpdScMinMaxAuto();
					}
					moi.ScaleChanged = false;
				}

				// スケール最大最小を自動調整。
				bool rescaled = false;
				// Applied only as a valid, increasing range that differs from the chart's scale,
				// then the chart is redrawn.
				if (moi.scMin != null && moi.scMax != null && (double)moi.scMax > (double)moi.scMin)
				{
					if (!((double)moi.scMin == chart.ScaleMin && (double)moi.scMax == chart.ScaleMax))
					{
						chart.SetScale((double)moi.scMin, (double)moi.scMax);
						chart.RedrawChart();
						if (doubleScale)
						{
							moi.tbScaleMin.ForeColor = okTbColor;
							moi.tbScaleMax.ForeColor = okTbColor;
							moi.laScaleL.ForeColor = okTbColor;
						}
						rescaled = true;
					}
				}
				// An empty chart with no new scale still draws its scale axis.
				if (!rescaled && chart.DataCount == 0) chart.DrawScaleIf(false);

				Library.StripChartDbl.CData goData = new Library.StripChartDbl.CData
				{
					Value0 = bChart ? double.NaN : dV,
					Tag = new CSCDataTag { Date = ufWellaRex.dtUpdNow, Sep = bChart ? csep.Sep : 0, Info = bChart ? csep.Desc : null }
				};
				// Separators go only onto charts that already have data; plain values are appended
				// only on timer ticks.
				if ((bChart && chart.DataCount != 0) || (!bChart && bByTimer)) chart.UpdateChart(goData);
				// 保留したスケールを読み込む。
				if (moi.ReadScaleTextIf)
				{
					moi.ReadScaleTextIf = false;
					ReadScaleTextIf(moi);
				}
			}
		}
		// チャート幅変更
		void pnChartSizeChanged(object sender, EventArgs e)
		{
			// Ignored while minimized and for removed items. The chart is bound again only when
			// the panel is larger than twice the border width in both directions.
			if (WindowState == FormWindowState.Minimized) return;
			Panel pn = (Panel)sender;
			ufWellaRex.CMoniItem moi = oMonitor.Items.Find(o => pn == o.pnChart);
			if (moi.Chart == null || moi.Removed) return;
			int bw2 = moi.Chart.BorderWidth * 2;
			if (pn.Width > bw2 && pn.Height > bw2)
			{
				moi.Chart.SetControl(pn, true);
			}
		}

		internal static bool ParseScale(string txt, object vtype, out double val)
		{
			bool ret = false;
			// For a TimeSpan measure the text is read as a TimeSpan in seconds, so "1:30:00" gives
			// 5400. Other types use double parsing in the current culture. A null type always
			// fails, giving 0.
			if (vtype == null) val = 0;
			else if (vtype is TimeSpan) { TimeSpan ts; ret = TimeSpan.TryParse(txt, out ts); val = ret ? ts.TotalSeconds : 0; }
			else ret = double.TryParse(txt, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
				NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, null, out val);
			return ret;
		}

		// cur が真なら Current を "" にして動きを止める。
		internal void ClearCurAndChart(ufWellaRex.CMoniItem moi, bool cur)
		{
			// A null item clears every item; cur also blanks the current value label.
			void ClearItem(ufWellaRex.CMoniItem m)
			{
				Library.StripChartDbl chart = m.Chart;
				if (cur) SetLaCurrentText(m.laCurrent, null);
				if (chart.DataCount > 0) chart.Clear(true, false, false, true);
			}
			if (moi == null) { foreach (ufWellaRex.CMoniItem mo in oMonitor.Items) ClearItem(mo); }
			else ClearItem(moi);
		}

		// スケール文字列を読み込む。まだ読めないときは後で読むよう記録。
		internal void ReadScaleTextIf(ufWellaRex.CMoniItem moi)
		{
			EScale scale = moi.Scale;
			Library.StripChartDbl chart = moi.Chart;
			double min, max, ave;
			// Reading is put off, with a flag that UpdateValue checks, when a fit mode has no data
			// or when GetMinMaxAve fails, even in Manual mode.
			if (scale != EScale.Manual && chart.DataCount == 0 || !chart.GetMinMaxAve(0, false, true, out min, out max, out ave))
			{
				moi.ReadScaleTextIf = true;
				return;
			}
			// Only sides that are not fitted are read: Manual reads both, FitMax reads the min
			// box, FitMin the max box, other modes neither.
			if (scale == EScale.Manual || scale == EScale.FitMax) ReadTbText(moi, moi.tbScaleMin);
			if (scale == EScale.Manual || scale == EScale.FitMin) ReadTbText(moi, moi.tbScaleMax);
		}

		// 監視内容の値の書式。
		string MonitorValueFormat(int imo)
		{
			if (bMonitorSys) return ufWatch.WatchValueFormat(imo, true);
			// Only the first section of a column format is kept, so "#,0;-#,0" gives "#,0".
			string fmt = ufWellaRex.oaNumColumn[imo].InheritedStyle.Format;
			int isc = fmt.IndexOf(';');
			if (isc >= 0) fmt = fmt.Substring(0, isc);
			return fmt;
		}

		// マウスポインターが乗ると数値を色々加工して表示。
		void ChartMouseMove(Library.StripChartDbl chrt, Library.StripChart.EPos pos, int ix, Library.StripChartDbl.CData data, double y)
		{
			// Empty charts show nothing. For a point, the tip shows its value and the value at the
			// cursor height in the current unit, plus the time. A NaN point is a separator and
			// shows its Info text when Sep is set.
			if (chrt.DataCount == 0) return;
			string text = null;
			ufWellaRex.CMoniItem moi = (ufWellaRex.CMoniItem)chrt.Tag;
			Func<double, string> ValTxt = val =>
			{
				string unit = string.IsNullOrEmpty(moi.Unit) ? null : " " + moi.Unit;
				return (double.IsNaN(val) ? "-" : CoefValue(moi, val)) + unit;
			};
			Control ctrl = chrt.cntrl;
			switch (pos)
			{
				case Library.StripChart.EPos.None:
					// Hides the shared tip only when it no longer has an owner and was last shown
					// for this chart.
					if (ufWellaRex.TipA.oOwner == null && ufWellaRex.TipA.oOwnerLast == ctrl) ufWellaRex.TipA.Hide();	// TipA.oOwner: ctrl を消したので TipA が Show をやめたら Hide。
					break;
				case Library.StripChart.EPos.Value:
					double val0 = data.Value0;
					if (double.IsNaN(val0))
					{
						CSCDataTag tag = (CSCDataTag)data.Tag;
						bool sep = tag.Sep != 0;
						text = (sep ? tag.Info : "区切り") + " (" + ValTxt(y) + ")\r\n" + ufWellaRex.TimeText(data);
					}
					else text = ValTxt(val0) + " (" + ValTxt(y) + ")\r\n" + ufWellaRex.TimeText(data);
					break;
				case Library.StripChart.EPos.Leave:
					if (ufWellaRex.TipA.oOwner == null && ufWellaRex.TipA.oOwnerLast == ctrl) ufWellaRex.TipA.Hide();	// TipA.oOwner: ctrl を消したので TipA が Show をやめたら Hide。
					break;
			}
			if (text == null) return;
			ufWellaRex.ShowTipValue(ctrl, text);
		}
		// ツールチップの作成をオンオフ。
		internal static void SetChartMouseMove()
		{
			// Re-applies the tip setting to every chart of every open monitor; with EShowChartValue.None the
			// handler is removed.
			foreach (ufWellaRex.CMonitor mo in ufWellaRex.loMonitor)
			{
				var omm = ufWellaRex.eShowChartValue == EShowChartValue.None ? null : new Library.StripChartDbl.DlgOnMouseMove(mo.Form.ChartMouseMove);
				foreach (ufWellaRex.CMoniItem moi in mo.Items)
				{
					moi.Chart.OnMouseMove = omm;
				}
			}
		}


		// 状況メッセージを表示し、履歴をツールチップに残す。
		internal void ShowMessage(string sMsg, bool bDate, bool? bHigh)
		{
			// A null bHigh keeps the current colours.
			laStatus.Text = bDate ? string.Format("{0:M/d HH:mm:ss} {1}", DateTime.Now, sMsg) : sMsg;
			if (bHigh != null)
			{
				bool high = (bool)bHigh;
				laStatus.BackColor = high ? highlightBg : BackColor;
				laStatus.ForeColor = high ? highlightFg : ForeColor;
				if (high)
				{
					// A highlighted message restores a minimized window. Otherwise TopMost is
					// switched on and back to its old value to bring the window forward.
					if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
					else
					{
						bool top = TopMost;
						TopMost = true;
						if (!top) TopMost = false;   // ずっと手前にあるやつよりは手前に行く。Activate だと SendMessage で表示してないと最小化から勝手に復元できない。
					}
				}
			}

			string strtt;
			stsCount++;
			// The tooltip keeps the last 30 messages. Lines are joined with CR LF, so cutting
			// after the first '\n' drops exactly the oldest line.
			if (stsCount == 1) strtt = laStatus.Text;
			else
			{
				strtt = ttStatus.GetToolTip(laStatus);
				if (stsCount > 30)
				{
					// 一番古い行を削る。
					strtt = strtt.Substring(strtt.IndexOf('\n') + 1);
					stsCount--;
				}
				strtt += "\r\n" + laStatus.Text;
			}
			ttStatus.SetToolTip(laStatus, strtt);
		}

		void laScaleL_DoubleClick(object sender, EventArgs e)
		{
			ufWellaRex.CMoniItem moi = oMonitor.Items.Find(mo => mo.laScaleL == sender);
			// Double-clicking the label switches between FitMinMax and the first entry of the
			// list.
			moi.cmScale.SelectedIndex = moi.Scale == EScale.FitMinMax ? 0 : (int)EScale.FitMinMax;
		}

		// 時間表示の位置調整。
		internal void SetLaTime()
		{
			ufWellaRex.CMoniItem mo = oMonitor.Items[0];
			// The time span text follows the first chart's width.
			laTime.Text = oUfWellaRex.ChartTimeString(mo.Chart.cWidth, false);
			if (WindowState != FormWindowState.Minimized)
			{
				laSize.Text = mo.laCurrent.Text;
				// The first item's current label is narrowed so it starts right after laTime; its
				// width is kept at zero or more.
				int sw = mo.laCurrent.Right - mo.pnChart.Left - laTime.Width;
				mo.laCurrent.Width = sw < 0 ? 0 : sw;	// 狭過ぎで ArgumentOutOfRangeException
				mo.laCurrent.Left = mo.pnChart.Left + laTime.Width;
			}
		}

		// スケールを表示や非表示を変える。
		internal bool ShowScaleChanged(bool show)
		{
			ufWellaRex.CMoniItem mo = oMonitor.Items[0];
			// Measured before any change: the location is adjusted only if the window was fully on
			// the screen before.
			bool jump = Screen.FromControl(this).WorkingArea.Contains(Bounds);
			if (mo.cmScale.Visible == show) return true;
			// Returns false, changing nothing, when showing the combo boxes would need more height
			// than the screen has.
			if (show && mo.pnItem.Height < pnItem.Height)
			{
				// 縮んでいる。
				if (pnItem.Top + pnItem.Height * oMonitor.Items.Count + ufWellaRex.BorderTB > Screen.FromControl(this).WorkingArea.Height) return false;
				Height = pnItem.Top + pnItem.Height * oMonitor.Items.Count + ufWellaRex.BorderTB;
			}
			foreach (ufWellaRex.CMoniItem mo2 in oMonitor.Items)
			{
				mo2.cmScale.Visible = show;
				ttGeneral.SetToolTip(mo2.laScaleL, show ? null : (string)mo2.cmScale.SelectedItem);
			}
			if (show & jump) ufWellaRex.AdjustLocation(this);
			return true;
		}
		// モニタ内容のコンボボックスに色付け。
		void cmMonitorDrawItem(object sender, DrawItemEventArgs e)
		{
			ufWatch.CmContentDrawItem(bMonitorSys, sender, e, ttGeneral);
		}

		// 全体クリックで対象リストにフォーカスを戻す。[設定] 欄のテキストボックスとコンボボックスを使うと、ボタンでしか変更イベントが起きないので、フォーカス移動でも判定。
		void ControlClick(object sender, EventArgs e)
		{
			btFocus.Select();
		}

		void ufMonitorShown(object sender, EventArgs e)
		{
			// Tags the window handle with a different user data value for system and process
			// monitors.
			WellaRex.SetUSERDATA(Handle, bMonitorSys ? EUserData.Monitor1 : EUserData.Monitor2);
		}

		void ufMonitorKeyDown(object sender, KeyEventArgs e)
		{
			Keys k = e.KeyData;
			if (k == Keys.F1)
			{
				WellaRex.ShowHelp(bMonitorSys ? "ufMoniSys" : "ufMoniPrc");
				e.Handled = true;
			}
			else
			{
				// When value tips are on, arrow keys move the cursor one pixel but never out of
				// the chart found under the cursor.
				if (ufWellaRex.eShowChartValue == EShowChartValue.None) return;
				Point loc = Cursor.Position;
				Rectangle rc = new Rectangle();
				// Find is used only to set rc; it stops at the first chart containing the cursor
				// and otherwise leaves the last chart's rectangle.
				oMonitor.Items.Find(m => { rc = m.pnChart.Parent.RectangleToScreen(m.pnChart.Bounds); return rc.Contains(loc); });
				switch (k)
				{
					case Keys.Up: loc.Y--; break;
					case Keys.Down: loc.Y++; break;
					case Keys.Left: loc.X--; break;
					case Keys.Right: loc.X++; break;
					default: return;
				}
				if (rc.Contains(loc)) Cursor.Position = loc;
				e.Handled = true;
			}
		}

		// チャートの数値を全部の文字列で出す。
		internal string ChartDataString(ufWellaRex.CMoniItem moi, bool full)
		{
			int imo = moi.Monitor;
			string ctitle = (bMonitorSys ? ufWellaRex.saWatchS : ufWellaRex.saNumColumn)[imo];
			object vtype = oaMoniType[imo];
			// With a unit factor, values are printed with three decimals instead of the measure's
			// own format.
			string txtfmt = moi.UnitCoef == 0 ? moi.TextFormat : "#,0.000";
			string extMsg = "----- データ間隔(画面更新間隔)変更またはスリープ、休止、対象の一部終了、無視登録";
			// The multiplier passed on is 0 for a TimeSpan shown without a factor, 1 for other
			// values without one, otherwise the factor.
			double mutl = moi.UnitCoef == 0 && vtype is TimeSpan ? 0 : moi.UnitCoef == 0 ? 1 : moi.dUnitCoef;
			bool isNull;
			string signaMsg;
			string ret = ufWellaRex.ChartDataString(moi.Chart, full, mutl, txtfmt, "\t", extMsg, out isNull, out signaMsg);
			// The export ends with a line naming the target, the measure and the unit.
			return ret + laObject.Text + "、" + ctitle + (moi.Unit == "" ? null : " [" + moi.Unit + "]") +
				(signaMsg == null ? null : "、" + signaMsg) + "\r\n";
		}

		// モニタの一個構築。
		void AddMonitorItem(ufWellaRex.CMoniItem moi)
		{
			// Builds one item by copying template controls. The order matters: the monitor handler
			// is attached before SelectedIndex so it runs; the scale handler and TextChanged are
			// attached after setup so they do not.
			SetViewUnit(moi);
			int imo = moi.Monitor;
			moi.curValueType = oaMoniType[moi.Monitor];
			Panel pnItem = new Panel { Size = this.pnItem.Size, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right};
			moi.pnItem = pnItem;
			pnItem.Click += ControlClick;
			pnItem.SuspendLayout();

			var laMoniL = new Label
			{
				Text = this.laMoniL.Text, AutoSize = true, Location = this.laMoniL.Location
			};
			moi.laMoniL = laMoniL;
			laMoniL.Click += ControlClick;

			Label laCurrent = new Label
			{
				Size = this.laCurrent.Size, Location = this.laCurrent.Location, 
				AutoEllipsis = this.laCurrent.AutoEllipsis, TextAlign = this.laCurrent.TextAlign, Anchor = this.laCurrent.Anchor,
			};
			laCurrent.MouseUp += (object sndr, MouseEventArgs e) =>
			{
				btFocus.Select();
				// A left click on the rightmost 80 pixels of the value label opens the unit menu.
				if (e.Button == MouseButtons.Left && e.X >= laCurrent.Width - 80)
				{
					ctCoef.Show(laCurrent, new Point(laCurrent.Width - 100, laCurrent.Height + 3));
				}
			};
			moi.laCurrent = laCurrent;

			var cmMonitor = new ComboBox
			{
				Size = this.cmMonitor.Size, Location = this.cmMonitor.Location, DropDownStyle = this.cmMonitor.DropDownStyle, Anchor = this.cmMonitor.Anchor,
				TabIndex = 0, DrawMode = DrawMode.OwnerDrawFixed, IntegralHeight = this.cmMonitor.IntegralHeight, MaxDropDownItems = this.cmMonitor.MaxDropDownItems
			};
			moi.cmMonitor = cmMonitor;
			ComboBox.ObjectCollection items = cmMonitor.Items;
			object[] saWatch = bMonitorSys ? ufWellaRex.saWatchS : ufWellaRex.saNumColumn;
			items.AddRange(saWatch);
			cmMonitor.SelectedIndexChanged += cmMonitorSelectedIndexChanged;
			cmMonitor.SelectedIndex = imo;
			cmMonitor.DrawItem += cmMonitorDrawItem;
			if (bMonitorSys) cmMonitor.DropDownWidth = 200;
			Panel pnChart = new Panel {Size = this.pnChart.Size, Location = this.pnChart.Location, Anchor = this.pnChart.Anchor};
			moi.pnChart = pnChart;
			pnChart.Click += ControlClick;
			ufWellaRex.SetPnDoubleBuffered(pnChart);
			pnChart.SizeChanged += pnChartSizeChanged;
			Library.StripChartDbl chart;
			// A new chart is always created. Its colours and scale settings come from an existing
			// chart (clone or rebuild), otherwise from the saved item fields.
			if (moi.Chart != null)
			{
				chart = new Library.StripChartDbl(false, ufWellaRex.ChartDataLen, false)
				{
					ForeColor = moi.Chart.ForeColor, BackColor = moi.Chart.BackColor,
					Scale = moi.Chart.Scale, ScaleLength = moi.Chart.ScaleLength,
					ScaleColor = ufWellaRex.chartCpu.ScaleColor, ScaleDiv = moi.Chart.ScaleDiv,
					WidthLast = ufWellaRex.nWidthLast
				};
			}
			else
			{
				chart = new Library.StripChartDbl(false, ufWellaRex.ChartDataLen, false)
				{
					ForeColor = moi.ForeColor, BackColor = moi.BackColor,
					Scale = true, ScaleLength = moi.ScaleLength,
					ScaleColor = ufWellaRex.chartCpu.ScaleColor, ScaleDiv = moi.ScaleDiv,
					WidthLast = ufWellaRex.nWidthLast
				};
			}
			moi.Chart = chart;
			moi.Chart.SetControl(pnChart, false);
			chart.Tag = moi;
			chart.OnMouseMove = ufWellaRex.eShowChartValue == EShowChartValue.None ? null : new Library.StripChartDbl.DlgOnMouseMove(ChartMouseMove);
			moi.TextFormat = MonitorValueFormat(imo);

			var laScaleL = new Label
			{
				Text = this.laScaleL.Text, Size = this.laScaleL.Size, Location = this.laScaleL.Location, Anchor = this.laScaleL.Anchor
			};
			moi.laScaleL = laScaleL;
			laScaleL.DoubleClick += laScaleL_DoubleClick;
			laScaleL.Click += ControlClick;

			var cmScale = new ComboBox
			{
				Visible = oMonitor.ShowScale, Size = this.cmScale.Size, Location = this.cmScale.Location, DropDownStyle = this.cmScale.DropDownStyle, Anchor = this.cmScale.Anchor,
				TabIndex = 2, DrawMode = DrawMode.OwnerDrawFixed
			};
			moi.cmScale = cmScale;
			cmScale.DrawItem += ufWatch.ComboBoxDrawItem;
			ComboBox.ObjectCollection sitems = cmScale.Items;
			sitems.AddRange(ufWellaRex.saScale);
			cmScale.SelectedIndex = (int)moi.Scale;
			cmScale.SelectedIndexChanged += cmScaleSelectedIndexChanged;
			if (!oMonitor.ShowScale) ttGeneral.SetToolTip(laScaleL, (string)cmScale.SelectedItem);

			// A cloned item takes the text of its source box; otherwise the saved scale string is
			// used.
			var tbScaleMax = new TextBox
			{
				Text = (moi.tbScaleMax == null ? moi.ScaleMax : moi.tbScaleMax.Text), Size = this.tbScaleMax.Size, Location = this.tbScaleMax.Location, TextAlign = this.tbScaleMax.TextAlign, Anchor = this.tbScaleMax.Anchor,
				TabIndex = 1
			};
			var tbScaleMin = new TextBox
			{
				Text = (moi.tbScaleMin == null ? moi.ScaleMin : moi.tbScaleMin.Text), Size = this.tbScaleMin.Size, Location = this.tbScaleMin.Location, TextAlign = this.tbScaleMin.TextAlign, Anchor = this.tbScaleMin.Anchor,
				TabIndex = 3
			};

			moi.tbScaleMax = tbScaleMax;
			moi.tbScaleMin = tbScaleMin;
			// The scale is read before TextChanged is hooked, so this first read does not switch
			// modes.
			ReadScaleTextIf(moi);
			tbScaleMax.TextChanged += tbNumTextChanged;
			tbScaleMin.TextChanged += tbNumTextChanged;


			pnItem.Controls.AddRange(new Control[]{
				moi.laMoniL, moi.laCurrent, cmMonitor, pnChart, laScaleL, tbScaleMin, tbScaleMax, cmScale
			});
			Controls.Add(pnItem);

			pnItem.ResumeLayout(false); pnItem.PerformLayout();
		}

		// count 個モニタアイテムを開いているとき、フォーム全体の高さ。
		int FormHeight(int count)
		{
			// Uses the first item's panel height, so at least one item must exist.
			return pnItem.Top + oMonitor.Items[0].pnItem.Height * count + ufWellaRex.BorderTB;
		}

		// 今の count 個モニタアイテムのアイテムの高さ。
		int PnItemHeight(int count)
		{
			// Height per item for count items, in integer pixels; count must be at least 1.
			return (Height - pnItem.Top - ufWellaRex.BorderTB) / count;
		}

		// count 個のときの最小サイズ。
		internal void SetMinimumSize(int count)
		{
			MinimumSize = new Size(WidthMin, pnItem.Top + pnItemHeightMin() * count + ufWellaRex.BorderTB);
		}

		// 折り畳んだときのピクセル数
		int pnItemHeightMin()
		{
			// With scales hidden, the panel loses the combo box row: at designer sizes 107 - 76 +
			// 49 - 3 gives 77 pixels.
			if (!oMonitor.ShowScale) return pnItem.Height - cmScale.Bottom + tbScaleMax.Bottom - 3;
			return pnItem.Height;
		}

		// 要素を 1 つ増やす。
		internal void AddItem(ufWellaRex.CMoniItem org)
		{
			List<ufWellaRex.CMoniItem> items = oMonitor.Items;
			Panel pnItemOrg = items[0].pnItem;   // 一覧の pnItem サイズの雛形に使う。
			Rectangle wa = Screen.FromControl(this).WorkingArea;
			// Measured before growing: the location is adjusted only if the window was fully on
			// the screen.
			bool jump = wa.Contains(Bounds);	// Jump が必要か。
			bool heightFit = false;  // 高さを詰める。
			// If another full-height item will not fit, the user is asked to shrink all items to
			// fit the screen, or told no more fit; cancel or refusal adds nothing.
			if (FormHeight(items.Count + 1) > wa.Height)
			{
				heightFit = pnItem.Top + pnItemHeightMin() * (items.Count + 1) + ufWellaRex.BorderTB < wa.Height;
				if (Library.MsgBoxA.MBox(this, heightFit ? "表示が大き過ぎるので、小さくして追加します。" : "表示が大きくなり過ぎるので、これ以上追加できません。",
					heightFit ? Library.MsgBoxA.MBBtns.OKCancel : Library.MsgBoxA.MBBtns.OK) != DialogResult.OK || !heightFit) return;
			}
			SuspendLayout();
			// Disabling stops the resize handler from spacing the panels out again while the
			// layout is changed by hand.
			Enabled = false;
			if (heightFit)
			{
				Height = wa.Height;
				int pnItemHeight = PnItemHeight(items.Count + 1);
				for (int imi = 0; imi < items.Count; imi++)
				{
					Panel pnItem = items[imi].pnItem;
					pnItem.Height = pnItemHeight;
					pnItem.Top = this.pnItem.Top + pnItemHeight * imi;
				}
			}

			// 指定された要素を元にモニタの追加を開始。
			int orgPos = org != null ? items.FindIndex(i => i == org) : items.Count - 1;
			ufWellaRex.CMoniItem oMo = items[orgPos];
			ufWellaRex.CMoniItem cMo = (ufWellaRex.CMoniItem)oMo.Clone();
			items.Insert(orgPos + 1, cMo);
			bReproduce = true;
			AddMonitorItem(cMo);
			bReproduce = false;

			// コピー元から値を移す。
			Library.StripChartDbl orgch = oMo.Chart;
			Library.StripChartDbl cpych = cMo.Chart;

			SetTbNumText(cMo.tbScaleMin, oMo.tbScaleMin.Text);
			SetTbNumText(cMo.tbScaleMax, oMo.tbScaleMax.Text);
			cMo.scMin = oMo.scMin;
			cMo.scMax = oMo.scMax;
			// The copy gets the source's scale text, range, settings and stored points, so it
			// shows the same history at once.
			cpych.DataCount = orgch.DataCount;
			cpych.ScaleMin = orgch.ScaleMin;
			cpych.ScaleMax = orgch.ScaleMax;
			cpych.ScaleLength = orgch.ScaleLength;
			cpych.ScaleDiv = orgch.ScaleDiv;
			cpych.SetScale();
			if (orgch.DataCount > 0)
			{
				int cpLen = Math.Min(orgch.DataCount, orgch.DataLen);
				for (int ic = 0; ic < cpLen; ic++) cMo.Chart.Data[ic] = orgch.Data[ic];
			}

			// 現ボタン以下を下げて、基準にした項目の下にボタン作成。
			int tabIndex = items[orgPos].pnItem.TabIndex;
			for (int imi = orgPos + 1; imi < items.Count; imi++)
			{
				Panel pmp = items[imi].pnItem;
				pmp.Top = pnItem.Top + pnItemOrg.Height * imi;
				pmp.TabIndex = ++tabIndex;
			}

			// 追加したモニタアイテムをコピー元と同じ大きさに。
			cMo.pnItem.Size = pnItemOrg.Size;

			// フォームサイズを広げて画面ずれの調整。
			Height += pnItemOrg.Height;
			if (jump) ufWellaRex.AdjustLocation(this);
			ResumeLayout(false);
			PerformLayout();
			Enabled = true;
			SetMinimumSize(items.Count);
		}

		// 要素を 1 つ削除する。
		internal void RemoveItem(ufWellaRex.CMoniItem moi)
		{
			SuspendLayout();

			// Marked removed first, so redraws caused by the layout change skip this item.
			moi.Removed = true;	// 変更の影響での再描画で止める。
			int styHei = moi.pnItem.Height;
			oMonitor.Items.Remove(moi);
			Controls.Remove(moi.pnItem);
			DisposeItem(moi);
			SetMinimumSize(oMonitor.Items.Count);
			// The window shrinks by exactly the removed panel's height.
			Height -= styHei;
			ResumeLayout(false); PerformLayout();
		}

		// 要素を消去。
		internal void DisposeItem(ufWellaRex.CMoniItem moi)
		{
			moi.Chart.Dispose();
			foreach (Control cn in moi.pnItem.Controls) cn.Dispose();
			moi.pnItem.Dispose();
			// Cleared so the item no longer refers to a disposed panel.
			moi.pnItem = null;
		}

		// このウインドウの設定したスケール文字列を復旧用に保存。
		internal void SaveSettings()
		{
			// A system window always writes into oMoniSys; position, size, chart colours, scale
			// layout and scale text are saved for reuse.
			ufWellaRex.CMonitor omo = bMonitorSys ? oMoniSys : oMonitor;
			ufWellaRex.GetWinLocSize(this, ref omo.Left, ref omo.Top, ref omo.Width, ref omo.Height);
			foreach (ufWellaRex.CMoniItem moi in omo.Items)
			{
				Library.StripChartDbl chart = moi.Chart;
				moi.ForeColor = chart.ForeColor;
				moi.BackColor = chart.BackColor;
				moi.HotColor = chart.HotColor;
				moi.ScaleDiv = chart.ScaleDiv;
				moi.ScaleLength = chart.ScaleLength;
				moi.ScaleMin = moi.tbScaleMin.Text;
				moi.ScaleMax = moi.tbScaleMax.Text;
			}
		}

		// 現在値を表示。先頭の項目はツールチップにも。
		void SetLaCurrentText(Label label, string text)
		{
			label.Text = text;
			// Only the first item's value is repeated as a tooltip.
			if (label == oMonitor.Items[0].laCurrent) ttGeneral.SetToolTip(label, text);
		}

		// イベントをオフにして数値ボックスに数値を設定。
		void SetTbNumText(TextBox tb, string txt)
		{
			// Detaches the handler so text written by code does not count as a user edit.
			tb.TextChanged -= this.tbNumTextChanged;
			tb.Text = txt;
			tb.TextChanged += this.tbNumTextChanged;
		}
		// ****************************************************
		// 単位
		// ****************************************************
		// 単位ごとの倍率メニュー。

		static Dictionary<string, CCoefMenu> dcUnitMenu = new Dictionary<string, CCoefMenu>();

		/// <summary>
		/// Shown alone in the unit menu for measures whose unit has no factors.
		/// </summary>
		static readonly ToolStripMenuItem tsmiNoCoef = new ToolStripMenuItem("この単位は変更できません。");

		// moi の監視内容から単位と倍率メニューを決める。
		void SetViewUnit(ufWellaRex.CMoniItem moi)
		{
			// 　単位本体。
			string uniBase = ufWellaRex.UnitString(bMonitorSys, moi.Monitor, out bool rate);
			// Each known base unit gets divisors, labels and menu access keys. A rate unit doubles
			// the menu: the second half is the same units per second, in a colour of their own.
			moi.UnitBase = uniBase;
			double[] daUnit = null;
			string[] saUnit = null;
			string units = null;

			// A unitless value is scaled by powers of 1000.
			if (uniBase == "")
			{
				daUnit = new double[]
				{
					1, 1000, 1000_000, 1_000_000_000, 1_000_000_000_000, 1_000_000_000_000_000, 1_000_000_000_000_000_000
				};
				saUnit = new string[] { "", "x1E3", "x1E6", "x1E9", "x1E12", "x1E15", "x1E18" };
				units = "BKMGTPE";
			}
			else if (uniBase == "%")
			{
				daUnit = new double[] { 1, 0.1 };
				saUnit = new string[] { "%", "‰" };
				units = "CM";
			}
			else if (uniBase == "B")
			{
				daUnit = new double[]
				{
					1, 1024, 1024 * 1024, 1024 * 1024 * (1024.0), 1024 * 1024 * (1024.0 * 1024)
				};
				saUnit = new string[] { "B", "KB", "MB", "GB", "TB" };
				units = "BKMGT";
			}
			else if (uniBase == "B/s")
			{
				daUnit = new double[]
				{
					1, 1024, 1024 * 1024, 1024 * 1024 * (1024.0), 1024 * 1024 * (1024.0 * 1024)
				};
				saUnit = new string[] { "B/s", "KB/s", "MB/s", "GB/s", "TB/s" };
				units = "BKMGT";
			}
			else if (uniBase == "KB")
			{
				daUnit = new double[]
				{
					1, 1024, 1024 * 1024, 1024 * 1024 * (1024.0)
				};
				saUnit = new string[] { "KB", "MB", "GB", "TB" };
				units = "KMGT";
			}
			else if (uniBase == "日:時:分:秒")
			{
				// The first two entries both use a divisor of 1: with factor 0 a value prints as a
				// TimeSpan, with factor 1 as plain seconds.
				daUnit = new double[] { 1, 1, 60, 3600, 24 * 3600 };
				saUnit = new string[] { "日:時:分:秒", "秒", "分", "時間", "日" };
				units = "TSMHD";
			}
			else if (uniBase == "page") // 1 page = 4KB として換算。
			{
				// With 1 page = 4 KB, the KB divisor 0.25 turns 1000 pages into 4,000 KB.
				daUnit = new double[]
				{
					1,																// page
					1024, 1024 * 1024, 1024 * 1024 * (1024.0), 0.25,
					256, 256 * 1024, 256 * 1024 * (1024.0)
				};
				saUnit = new string[]
				{
					"page", "K page", "M page", "G page",
					"KB", "MB", "GB", "TB"
				};
				units = "PKMGKMGT";
			}
			CCoefMenu cMen = null;
			if (saUnit != null)
			{
				// The cache key gets Δ for rate units, so rate and plain measures with the same
				// base unit get separate menus.
				string unibase = rate ? uniBase + 'Δ' : uniBase;
				if (!dcUnitMenu.TryGetValue(unibase, out cMen))
				{
					int itcount = saUnit.Length;
					ToolStripMenuItem[] menus = new ToolStripMenuItem[rate ? itcount * 2 : itcount];
					int imen = 0;
					for (int x = 0; x < 2; x++)
					{
						for (int i = 0; i < itcount; i++)
						{
							string str = saUnit[i];
							if (str == "") str = "x1";
							if (rate && x == 1) str += "/s";
							string mTx = str + " (&" + (units == null ? ufWellaRex.sSck(imen, false) : units[i].ToString()) + ")";
							var mi = new ToolStripMenuItem { Text = mTx, Tag = imen };
							if (x == 1) mi.BackColor = ufWellaRex.coUnitPsColor;
							menus[imen++] = mi;
						}
						if (!rate) break;
					}
					cMen = new CCoefMenu { Menus = menus };
					dcUnitMenu.Add(unibase, cMen);
				}
			}

			// A new measure starts at factor 0; a rebuild keeps the saved one.
			if (!bReproduce) moi.UnitCoef = 0;
			moi.daUnitCoef = daUnit;
			moi.saUnitCoef = saUnit;
			moi.CoefMenu = cMen;
			SetUnit(moi);
		}

		// 単位倍率設定メニュー開く。
		private void ctCoefOpening(object sender, CancelEventArgs e)
		{
			e.Cancel = false;
			Control src = ctCoef.SourceControl;
			ufWellaRex.CMoniItem moi = oMonitor.Items.Find(m => src == m.laCurrent);
			AddMenuItemCoef(ctCoef, moi);
		}

		// 単位倍率設定メニューで選択。
		internal void ctCoefItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// The item was chosen when the menu opened; the clicked item's Tag holds the factor
			// index.
			ufWellaRex.CMoniItem moi = ctCoefMoi;
			int coef;
			object ti = e.ClickedItem.Tag;
			if (ti is int) coef = (int)ti;
			else return;
			moi.UnitCoef = coef;
			SetUnit(moi);
			if (moi.curValue != null) moi.laCurrent.Text = CoefValue(moi, moi.curValueDbl) + " " + moi.Unit;

			Library.StripChartDbl chart = moi.Chart;
			// Both scale boxes are rewritten in the new unit from the chart's current scale.
			SetTbNumText(moi.tbScaleMax, CoefValue(moi, chart.ScaleMax));
			SetTbNumText(moi.tbScaleMin, CoefValue(moi, chart.ScaleMin));
		}
		// 係数で除して数値を設定。
		string CoefValue(ufWellaRex.CMoniItem moi, double d)
		{
			string val;
			if (moi.UnitCoef == 0)
			{
				// With factor 0 a TimeSpan measure is shown as a TimeSpan built from seconds,
				// giving null past TimeSpan.MaxValue. With a factor, 3,145,728 shown in MB gives
				// "3.00".
				if (moi.curValueType is TimeSpan) val = d > TimeSpan.MaxValue.TotalSeconds ? null : TimeSpan.FromSeconds(d).ToString(moi.TextFormat);
				else val = d.ToString(moi.TextFormat);
			}
			else val = (d / moi.dUnitCoef).ToString("#,0.00");
			return val;
		}

		// moi.daUnitCoef, saUnitCoef に基づいて変更。
		void SetUnit(ufWellaRex.CMoniItem moi)
		{
			string[] saUnit = moi.saUnitCoef;
			double[] daUnit = moi.daUnitCoef;
			if (saUnit == null) { moi.dUnitCoef = 1; moi.Unit = moi.UnitBase; return; }
			int coef = moi.UnitCoef;
			int half = saUnit.Length;
			// Indexes below the table length pick a divisor directly. Higher ones pick the same
			// unit per second: for "B" with a 500 ms interval, index 7 is MB/s with divisor
			// 1,048,576 × 0.5 = 524,288.
			if (coef < half) { moi.dUnitCoef = daUnit[coef]; moi.Unit = saUnit[coef]; return; }
			int idx = coef - half;
			moi.dUnitCoef = daUnit[idx] * dataLastInterval / 1000.0;
			moi.Unit = saUnit[idx] + "/s";
		}

		// ufWellaRex でデータ収集間隔が変更されて、モニタの単位倍率などを更新。
		internal static void UpdateViewIntervalChanged(int intvl)
		{
			foreach (ufWellaRex.CMonitor omon in ufWellaRex.loMonitor)
			{
				ufMonitor rt = omon.Form;
				rt.dataLastInterval = intvl;
				if (!rt.Disable)
				{
					rt.SetLaTime();
					foreach (ufWellaRex.CMoniItem moi in omon.Items)
					{
						string[] saUnit = moi.saUnitCoef;
						if (saUnit != null)
						{
							// Only items showing a per-second factor depend on the interval; their
							// old points are cleared, the factor is recomputed and the scale read
							// is put off until data comes in.
							if (moi.UnitCoef >= saUnit.Length)
							{
								moi.ReadScaleTextIf = true;
								moi.Chart.Clear(true, false, false, true);
								rt.SetUnit(moi);
							}
						}
					}
				}
			}
		}

		// moi の単位倍率メニューを tsdd に並べ、今の倍率にチェックを付ける。
		internal void AddMenuItemCoef(ToolStripDropDown tsdd, ufWellaRex.CMoniItem moi)
		{
			ctCoefMoi = moi;
			int mct = tsdd.Items.Count;
			CCoefMenu ptm = moi.CoefMenu;
			if (ptm == null)
			{
				// Without factors the menu shows only the fixed notice item; it is added again
				// only if missing.
				if (mct == 1 && tsdd.Items[0] == tsmiNoCoef) return;
				if (mct != 0) tsdd.Items.Clear();
				tsdd.Items.Add(tsmiNoCoef);
				return;
			}

			// The menu items are shared through the static cache, so the dropdown is refilled only
			// when it holds another unit's set.
			if (mct != ptm.Menus.Length || tsdd.Items[0] != ptm.Menus[0])
			{
				tsdd.Items.Clear();
				tsdd.Items.AddRange(ptm.Menus);
			}
			ToolStripMenuItem[] menus = ptm.Menus;
			// The check is cleared at the index stored in the shared menu, since the same items
			// may have been checked for another item or window.
			menus[ptm.Index].Checked = false;	// 前のクリック要素のチェック消すの忘れない。
			menus[moi.UnitCoef].Checked = true;
			ptm.Index = moi.UnitCoef;
		}


		// 矢印キーを入力キーとして扱う。
		void ControlPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			var k = e.KeyData;
			// Keys.Left through Keys.Down are the four arrow keys; marking them as input keys lets
			// them reach ufMonitorKeyDown.
			if (Keys.Left <= k && k <= Keys.Down) e.IsInputKey = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The controls in pnItem are a hidden template copied by AddMonitorItem for every item;
		/// the form starts disabled until the constructor enables it.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.cmMonitor = new System.Windows.Forms.ComboBox();
			this.laMoniL = new System.Windows.Forms.Label();
			this.laCurrent = new System.Windows.Forms.Label();
			this.ctCoef = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.pnChart = new System.Windows.Forms.Panel();
			this.tbScaleMax = new System.Windows.Forms.TextBox();
			this.tbScaleMin = new System.Windows.Forms.TextBox();
			this.laObjectL = new System.Windows.Forms.Label();
			this.laObject = new System.Windows.Forms.Label();
			this.cmScale = new System.Windows.Forms.ComboBox();
			this.laScaleL = new System.Windows.Forms.Label();
			this.ttGeneral = new System.Windows.Forms.ToolTip(this.components);
			this.pnItem = new System.Windows.Forms.Panel();
			this.laTime = new System.Windows.Forms.Label();
			this.laStatus = new System.Windows.Forms.Label();
			this.ttStatus = new System.Windows.Forms.ToolTip(this.components);
			this.laSize = new System.Windows.Forms.Label();
			this.btFocus = new System.Windows.Forms.Button();
			this.pnItem.SuspendLayout();
			this.SuspendLayout();
			// 
			// cmMonitor
			// 
			this.cmMonitor.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cmMonitor.DropDownHeight = 287;
			this.cmMonitor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmMonitor.DropDownWidth = 200;
			this.cmMonitor.IntegralHeight = false;
			this.cmMonitor.Location = new System.Drawing.Point(57, 0);
			this.cmMonitor.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmMonitor.MaxDropDownItems = 16;
			this.cmMonitor.Name = "cmMonitor";
			this.cmMonitor.Size = new System.Drawing.Size(140, 24);
			this.cmMonitor.TabIndex = 1;
			// 
			// laMoniL
			// 
			this.laMoniL.AutoSize = true;
			this.laMoniL.Location = new System.Drawing.Point(6, 3);
			this.laMoniL.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.laMoniL.Name = "laMoniL";
			this.laMoniL.Size = new System.Drawing.Size(31, 15);
			this.laMoniL.TabIndex = 0;
			this.laMoniL.Text = "内容";
			// 
			// laCurrent
			// 
			this.laCurrent.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.laCurrent.AutoEllipsis = true;
			this.laCurrent.Location = new System.Drawing.Point(200, 6);
			this.laCurrent.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
			this.laCurrent.Name = "laCurrent";
			this.laCurrent.Size = new System.Drawing.Size(105, 15);
			this.laCurrent.TabIndex = 2;
			this.laCurrent.Text = "laCurrent";
			this.laCurrent.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// ctCoef
			// 
			this.ctCoef.Name = "ctUnit";
			this.ctCoef.ShowCheckMargin = true;
			this.ctCoef.ShowImageMargin = false;
			this.ctCoef.Size = new System.Drawing.Size(61, 4);
			this.ctCoef.Opening += new System.ComponentModel.CancelEventHandler(this.ctCoefOpening);
			this.ctCoef.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ctCoefItemClicked);
			// 
			// pnChart
			// 
			this.pnChart.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pnChart.Location = new System.Drawing.Point(201, 26);
			this.pnChart.Name = "pnChart";
			this.pnChart.Size = new System.Drawing.Size(100, 75);
			this.pnChart.TabIndex = 7;
			// 
			// tbScaleMax
			// 
			this.tbScaleMax.Location = new System.Drawing.Point(57, 26);
			this.tbScaleMax.Margin = new System.Windows.Forms.Padding(3, 3, 1, 0);
			this.tbScaleMax.MaxLength = 128;
			this.tbScaleMax.Name = "tbScaleMax";
			this.tbScaleMax.Size = new System.Drawing.Size(140, 23);
			this.tbScaleMax.TabIndex = 4;
			this.tbScaleMax.Text = "100";
			this.tbScaleMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ttGeneral.SetToolTip(this.tbScaleMax, "先頭に次の 1 文字入力で値を転記します。\r\nc 現在値、m 値の最小、n 値の最大、\r\ns スケール最小、t スケール最大。\r\n大文字ではマージンを加えた値を転記します。");
			// 
			// tbScaleMin
			// 
			this.tbScaleMin.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.tbScaleMin.Location = new System.Drawing.Point(57, 78);
			this.tbScaleMin.Margin = new System.Windows.Forms.Padding(3, 0, 1, 3);
			this.tbScaleMin.MaxLength = 128;
			this.tbScaleMin.Name = "tbScaleMin";
			this.tbScaleMin.Size = new System.Drawing.Size(140, 23);
			this.tbScaleMin.TabIndex = 6;
			this.tbScaleMin.Text = "0";
			this.tbScaleMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ttGeneral.SetToolTip(this.tbScaleMin, "先頭に次の 1 文字入力で値を転記します。\r\nc 現在値、m 値の最小、n 値の最大、\r\ns スケール最小、t スケール最大。\r\n大文字ではマージンを加えた値を転記します。");
			// 
			// laObjectL
			// 
			this.laObjectL.AutoSize = true;
			this.laObjectL.Location = new System.Drawing.Point(6, 29);
			this.laObjectL.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.laObjectL.Name = "laObjectL";
			this.laObjectL.Size = new System.Drawing.Size(31, 15);
			this.laObjectL.TabIndex = 2;
			this.laObjectL.Text = "対象";
			this.laObjectL.Click += new System.EventHandler(this.ControlClick);
			// 
			// laObject
			// 
			this.laObject.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.laObject.AutoEllipsis = true;
			this.laObject.Location = new System.Drawing.Point(57, 28);
			this.laObject.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
			this.laObject.Name = "laObject";
			this.laObject.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
			this.laObject.Size = new System.Drawing.Size(248, 19);
			this.laObject.TabIndex = 3;
			this.laObject.Text = "1234 notepad, 2345 abc";
			this.laObject.Click += new System.EventHandler(this.ControlClick);
			// 
			// cmScale
			// 
			this.cmScale.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.cmScale.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cmScale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmScale.FormattingEnabled = true;
			this.cmScale.Items.AddRange(new object[] {
			"手動",
			"最小を値に合わせる",
			"最大を値に合わせる",
			"両方値に合わせる",
			"レベルも含めて合わせる"});
			this.cmScale.Location = new System.Drawing.Point(57, 52);
			this.cmScale.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmScale.Name = "cmScale";
			this.cmScale.Size = new System.Drawing.Size(140, 24);
			this.cmScale.TabIndex = 5;
			// 
			// laScaleL
			// 
			this.laScaleL.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.laScaleL.AutoSize = true;
			this.laScaleL.Location = new System.Drawing.Point(6, 54);
			this.laScaleL.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.laScaleL.Name = "laScaleL";
			this.laScaleL.Size = new System.Drawing.Size(45, 15);
			this.laScaleL.TabIndex = 3;
			this.laScaleL.Text = "スケール";
			// 
			// ttGeneral
			// 
			this.ttGeneral.AutoPopDelay = 10000;
			this.ttGeneral.InitialDelay = 500;
			this.ttGeneral.ReshowDelay = 100;
			this.ttGeneral.ShowAlways = true;
			// 
			// pnItem
			// 
			this.pnItem.Controls.Add(this.cmScale);
			this.pnItem.Controls.Add(this.laCurrent);
			this.pnItem.Controls.Add(this.laScaleL);
			this.pnItem.Controls.Add(this.cmMonitor);
			this.pnItem.Controls.Add(this.pnChart);
			this.pnItem.Controls.Add(this.tbScaleMin);
			this.pnItem.Controls.Add(this.laMoniL);
			this.pnItem.Controls.Add(this.tbScaleMax);
			this.pnItem.Location = new System.Drawing.Point(0, 51);
			this.pnItem.Name = "pnItem";
			this.pnItem.Size = new System.Drawing.Size(310, 107);
			this.pnItem.TabIndex = 6;
			this.pnItem.Visible = false;
			// 
			// laTime
			// 
			this.laTime.AutoSize = true;
			this.laTime.Location = new System.Drawing.Point(258, 3);
			this.laTime.Margin = new System.Windows.Forms.Padding(0);
			this.laTime.Name = "laTime";
			this.laTime.Size = new System.Drawing.Size(47, 15);
			this.laTime.TabIndex = 4;
			this.laTime.Text = "laTime";
			this.laTime.Click += new System.EventHandler(this.ControlClick);
			// 
			// laStatus
			// 
			this.laStatus.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.laStatus.AutoEllipsis = true;
			this.laStatus.Location = new System.Drawing.Point(3, 3);
			this.laStatus.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.laStatus.Name = "laStatus";
			this.laStatus.Padding = new System.Windows.Forms.Padding(3);
			this.laStatus.Size = new System.Drawing.Size(302, 21);
			this.laStatus.TabIndex = 1;
			this.laStatus.Text = "1/23 13:45 モニタ開始";
			this.laStatus.Click += new System.EventHandler(this.ControlClick);
			// 
			// ttStatus
			// 
			this.ttStatus.AutoPopDelay = 10000;
			this.ttStatus.InitialDelay = 500;
			this.ttStatus.ReshowDelay = 100;
			this.ttStatus.ShowAlways = true;
			this.ttStatus.ToolTipTitle = "履歴";
			// 
			// laSize
			// 
			this.laSize.AutoSize = true;
			this.laSize.Location = new System.Drawing.Point(258, 18);
			this.laSize.Margin = new System.Windows.Forms.Padding(0);
			this.laSize.Name = "laSize";
			this.laSize.Size = new System.Drawing.Size(41, 15);
			this.laSize.TabIndex = 5;
			this.laSize.Text = "laSize";
			this.laSize.Visible = false;
			// 
			// btFocus
			// 
			this.btFocus.Location = new System.Drawing.Point(180, 1);
			this.btFocus.Name = "btFocus";
			this.btFocus.Size = new System.Drawing.Size(0, 0);
			this.btFocus.TabIndex = 0;
			this.btFocus.UseVisualStyleBackColor = true;
			this.btFocus.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ControlPreviewKeyDown);
			// 
			// ufMonitor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(309, 158);
			this.Controls.Add(this.laSize);
			this.Controls.Add(this.laTime);
			this.Controls.Add(this.laStatus);
			this.Controls.Add(this.laObjectL);
			this.Controls.Add(this.laObject);
			this.Controls.Add(this.pnItem);
			this.Controls.Add(this.btFocus);
			this.Enabled = false;
			this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.KeyPreview = true;
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.Name = "ufMonitor";
			this.Text = "モニタ";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ufMonitorFormClosing);
			this.Load += new System.EventHandler(this.ufMonitorLoad);
			this.Shown += new System.EventHandler(this.ufMonitorShown);
			this.ClientSizeChanged += new System.EventHandler(this.ufMonitorClientSizeChanged);
			this.Click += new System.EventHandler(this.ControlClick);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ufMonitorKeyDown);
			this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ControlPreviewKeyDown);
			this.pnItem.ResumeLayout(false);
			this.pnItem.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
