/*
 * Keeps a history of one value or a stacked pair of values per sample and draws it as a scrolling
 * strip chart into integer pixel buffers. Samples live in the ring buffer Data, where sample k
 * sits at slot k % DataLen and DataCount counts every sample added. SetControl has to run before
 * drawing: it sizes the chart area, the optional last-value panel and the buffers, then recomputes
 * the scale. UpdateChart appends one sample and draws only the new right-hand column, while
 * RedrawChart rebuilds every column from stored data. Mouse positions are turned back into a
 * sample index and a value and passed to the OnMouseMove callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	//ストリップチャートコントロール。
	//マウスイベント等は上のクラスでハンドルする。
	class StripChartDbl : StripChart
	{
		//パラメータ
		private DlgOnMouseMove onMouseMove;
		/// <summary>
		/// Value range mapped onto the chart height. The two values must differ, or SetScale leaves
		/// ScaleA and ScaleB unchanged.
		/// </summary>
		internal double ScaleMax = 1;
		internal double ScaleMin = 0;

		//描画用プロパティ
		internal DlgOnMouseMove OnMouseMove
		{
			set
			{
				// Handlers are attached only when the callback goes from null to set, and detached
				// only when it goes back to null, so the control never holds duplicate
				// subscriptions. When OwnerEvent is set, nothing is subscribed here.
				if (value == onMouseMove) return;
				if (!OwnerEvent && cntrl != null)
				{
					if (value == null)
					{
						cntrl.MouseMove -= ChartMouseMove;
						cntrl.MouseLeave -= ChartMouseLeave;
					}
					else if (onMouseMove == null)
					{
						cntrl.MouseMove += ChartMouseMove;
						cntrl.MouseLeave += ChartMouseLeave;
					}
				}
				onMouseMove = value;
			}
		}

		//描画用パラメータ
		internal double ScaleA, ScaleB;
		/// <summary>
		/// Ring buffer of DataLen samples. Once DataCount reaches DataLen, each new sample
		/// overwrites the oldest one.
		/// </summary>
		internal CData[] Data;
		/// <summary>
		/// When set, a horizontal band LevelWidth rows thick is drawn at this value in every
		/// column.
		/// </summary>
		internal double? Level;

		//lastの幅
		internal int WidthLast
		{
			get { return widthLast; }
			set
			{
				// Compares against the requested setting, not the computed widthLast. A positive
				// value means pixels and a negative one means a percentage, and any change lays
				// the control out again.
				if (value == widthLastSet)
				{
					return;
				}
				widthLastSet = value;
				if (cntrl != null) SetControl(cntrl, true);
			}
		}

		/// <summary>
		/// The base is given length 0. The sample buffer is allocated here through SetData, only
		/// when dataLen is positive.
		/// </summary>
		internal StripChartDbl(bool ownerPaint, int dataLen, bool dblData) : base(ownerPaint, 0, dblData)
		{
			if (dataLen > 0) SetData(dataLen, dblData, false);
		}

		/// <summary>
		/// The bitmap is released only when a control was attached. Handlers are removed only when
		/// this class subscribed them, that is, when OwnerEvent is false.
		/// </summary>
		public void Dispose()
		{
			if (cntrl != null)
			{
				if (!OwnerEvent)
				{
					cntrl.Paint -= ChartPaint;
					cntrl.MouseMove -= ChartMouseMove;
					cntrl.MouseLeave -= ChartMouseLeave;
				}
				bmp.Dispose();
				bmp = null;
			}
			penBorder.Dispose();
			penBorder = null;
		}

		internal void UpdateChart(CData data)
		{
			try
			{
				//メモリ内容更新
				UpdateData(data);
				//左シフト
				BufShiftLeft();

				// A NaN in Value0, or in Value1 when pair data is on, is drawn as a separator
				// instead of a value. In that case the last-value panel keeps its previous
				// contents.
				if (double.IsNaN(data.Value0) || (doubleData && double.IsNaN(data.Value1)))
				{
					BufSeparate();
				}
				else
				{
					//最後
					if (DrawLast) for (int ii = 0; ii < widthLast; ii++) BufPointValue(bufLast, widthLast, ii, data);
					//右端
					BufPointValue(buf, cWidth, cWidth - 1, data);
				}

				//スケール
				if (Scale && ScaleLength > 0) BufPointScale(buf, cWidth, ScaleLength - 1);

				//チャート更新
				if (PaintControlEnabled) PaintControl();
			}
			catch (Exception e)
			{ Except("UpdateChart(float val)", e); }
		}

		//範囲設定
		internal bool SetScale(double min, double max)
		{
			bool res = min != max;
			if (res)
			{
				ScaleMin = min;
				ScaleMax = max;
				SetScale();
			}
			return res;
		}
		//範囲設定
		internal bool SetScale()
		{
			bool res = ScaleMin != ScaleMax;
			if (res)
			{
				// ScaleA is negative, so larger values get smaller row numbers. Example: cHeight
				// 101, min 0, max 10 gives ScaleA -10 and ScaleB 100, so 10 maps to row 0, 5 to
				// row 50 and 0 to row 100.
				ScaleA = (cHeight - 1) / (ScaleMin - ScaleMax);
				ScaleB = 0 - ScaleA * ScaleMax;
			}
			return res;
		}

		//全再描画
		internal void RedrawChart()
		{
			try
			{
				int from, num;
				CData d;
				//計算範囲
				if (DataCount < cWidth)
				{
					from = 0;
					num = DataCount;
					// With fewer samples than columns, the samples are right-aligned and the empty
					// columns on the left are painted with the background.
					for (int x = 0; x < cWidth - DataCount; x++) for (int y = 0; y < cHeight; y++) buf[x + y * cWidth] = BackColor;
				}
				else
				{
					from = DataCount - cWidth;
					num = cWidth;
				}

				//最後
				d = null;
				if (DrawLast)
				{
					// Scans backward for the newest sample that has no NaN. If there is none, the
					// last-value panel is zeroed.
					for (int ix = num - 1; ix >= 0; ix--)
					{
						d = Data[(from + ix) % DataLen];
						if (!double.IsNaN(d.Value0) && (!doubleData || !double.IsNaN(d.Value1))) break;
						d = null;
					}
					if (d == null)
					{
						for (int ii = 0; ii < bufLast.Length; ii++) bufLast[ii] = 0;
					}
					else
					{
						for (int ix = 0; ix < widthLast; ix++) BufPointValue(bufLast, widthLast, ix, d);
					}
				}

				//全体
				for (int ix = 0; ix < num; ix++)
				{
					int x = cWidth - num + ix; //x座標
					d = Data[(from + ix) % DataLen];
					if (double.IsNaN(d.Value0) || (doubleData && double.IsNaN(d.Value1))) BufSeparate(x);
					else BufPointValue(buf, cWidth, x, d);
				}

				DrawScaleIf(false);
				PaintControl();
			}
			catch (Exception e)
			{ Except("void RedrawChart()", e); }
		}

		//Width分の最大値と最小値、平均を求める。 2020/10/25
		//num = 0:Value0, 1:Value1, 2:Value0+Value1
		//res == falseの場合はmin,max,ave参照禁止
		internal bool GetMinMaxAve(int num, bool full, bool except, out double min, out double max, out double ave)
		{
			// num selects Value0 (0), Value1 (1) or their sum (2). Options 1 and 2 need pair data.
			if (!doubleData && num != 0 || num < 0 || num > 2) throw new Exception($"GetMinMaxAve(): num {num}");
			min = double.NaN;
			max = double.NaN;
			ave = double.NaN;
			if (DataCount == 0) return false;

			int count; //データ数
			// full covers every stored sample. Otherwise only the visible window is used. Example:
			// DataLen 500, DataCount 800, cWidth 300 and full false give count 300 and from 500.
			if (DataCount <= DataLen) count = full ? DataCount : Math.Min(cWidth, DataCount);
			else count = full ? DataLen : Math.Min(cWidth, DataLen);
			int from = DataCount - count; //開始位置
			// Once the window has scrolled, except leaves out its oldest sample.
			if (except && !full && DataCount > cWidth)
			{
				count--;
				from++;
			}

			var f = true;
			double sum = 0;
			int n = 0;
			int i;
			for (i = 0; i < count; i++)
			{
				CData d = Data[(i + from) % DataLen];
				if (double.IsNaN(d.Value0)) continue;
				if (doubleData && double.IsNaN(d.Value1)) continue;
				//値
				double val;
				switch (num)
				{
					case 0: val = d.Value0; break;
					case 1: val = d.Value1; break;
					default: val = d.Value0 + d.Value1; break;
				}
				if (f)
				{
					min = val;
					max = val;
					f = false;
				}
				else if (val < min) min = val;
				else if (val > max) max = val;
				sum += val;
				n++;
			}
			//平均
			if (!f) ave = sum / n;
			// Returns false when every sample in range has a NaN. The outputs then stay NaN.
			return !f;
		}

		//データ更新
		internal void UpdateData(CData data)
		{
			Data[DataCount % DataLen] = data;
			DataCount++;
		}

		//コントロール
		internal void SetControl(Control control, bool draw = true)
		{
			//古いコントロールのコールバックを削除
			if (!OwnerEvent && cntrl != null && cntrl != control)
			{
				// The mouse handlers are detached only when a callback is set, matching what the
				// OnMouseMove setter attached.
				cntrl.Paint -= ChartPaint;
				if (onMouseMove != null)
				{
					cntrl.MouseMove -= ChartMouseMove;
					cntrl.MouseLeave -= ChartMouseLeave;
				}
			}
			//新しいコントロールのコールバックを追加
			if (!OwnerEvent && control != null && cntrl != control)
			{
				control.Paint += ChartPaint;
				if (onMouseMove != null)
				{
					control.MouseMove += ChartMouseMove;
					control.MouseLeave += ChartMouseLeave;
				}
			}
			cntrl = control;
			if (bmp != null) bmp.Dispose();

			//サイズ設定
			DrawLast = widthLastSet != 0;
			Bounds = cntrl.Bounds;
			Width = Bounds.Width;
			Height = Bounds.Height;
			if (DrawLast)
			{
				if (widthLastSet < 0)
				{
					// A negative setting is a percentage of the width left after three borders.
					// Example: Width 203, border 1, setting -10 gives 200 * 10 / 100 = 20 pixels.
					widthLast = (int)Math.Round((Width - borderWidth * 3) * -widthLastSet / 100d);
					if (widthLast <= 0) widthLast = 1;
				}
				else
				{
					widthLast = widthLastSet;
				}
				// Continuing the example: 203 - 20 - 3 + 1 = 181 chart columns.
				cWidth = Width - widthLast - borderWidth * 3 + 1;
				if (cWidth < 1)
				{
					// When the control is too narrow, the last-value panel shrinks so that cWidth
					// comes out as exactly 1.
					widthLast = Width - borderWidth * 3 + 1 - 1;
					cWidth = Width - widthLast - borderWidth * 3 + 1;
				}
			}
			else cWidth = Width - borderWidth * 2;
			cHeight = Height - borderWidth * 2;
			cBounds = new Rectangle(borderWidth, borderWidth, cWidth, cHeight);
			// The bitmap covers both the chart and the last-value panel, inside the outer borders.
			bmp = new Bitmap(Width - borderWidth * 2, cHeight);
			buf = new int[cWidth * cHeight];
			if (DrawLast) bufLast = new int[widthLast * cHeight];

			//DataLen未満である必要あり？
			if (cWidth > Data.Length) throw new Exception($"Dataの長さ {Data.Length} に対して描画する幅 {cWidth} が大き過ぎます。");

			//メモリバッファのサイズが変わったので
			SetScale();

			//再描画
			if (draw)
			{
				if (DataCount > 0) RedrawChart();
				else Clear(false, false, false, true);
			}
		}

		//長さを変更する。コピーの指定があった場合は、未確定データを再描画しなくて済むようにコピーしておく。
		internal void SetData(int dataLen, bool dblData, bool copy)
		{
			// With copy, the newest len samples move to slots 0..len-1 and DataCount restarts at
			// len. Without copy, all history is dropped. Example: DataLen 100, DataCount 250 and
			// new length 50 keep samples 200..249.
			doubleData = dblData;
			CData[] data = new CData[dataLen];
			int len = 0;
			if (copy)
			{
				if (DataCount <= DataLen) len = Math.Min(dataLen, DataCount);
				else len = Math.Min(dataLen, DataLen);
				for (int ii = 0; ii < len; ii++) data[ii] = Data[(ii + DataCount - len) % DataLen];
			}
			DataLen = dataLen;
			DataCount = len;
			Data = data;
		}

		//未確定データを含めて取得 nullの場合はデータなし。 2020/10/25
		internal CData[] GetData(bool full, bool esp, out bool bsp)
		{
			// bsp reports whether the range holds any NaN gap, and esp leaves those samples out of
			// the result.
			bsp = false;
			//データなし
			if (DataCount == 0) return null;

			int count; //データ数
			if (DataCount <= DataLen) count = full ? DataCount : Math.Min(cWidth, DataCount);
			else count = full ? DataLen : Math.Min(cWidth, DataLen);
			List<CData> list = new List<CData>();
			int from = DataCount - count; //開始位置
			for (int ix = 0; ix < count; ix++)
			{
				CData d = Data[(ix + from) % DataLen];
				if (double.IsNaN(d.Value0) || (doubleData && double.IsNaN(d.Value1)))
				{
					bsp = true;
					if (esp) continue;
				}
				list.Add(d);
			}
			return list.ToArray();
		}

		//１ピクセルの値描画
		private void BufPointValue(int[] buff, int width, int x, CData data)
		{
			//y座標を求める
			if (!doubleData)
			{
				double val = data.Value0;
				// In log mode the value becomes its log10 position between ScaleLogMin and
				// ScaleLogMax, and zero maps to 0.
				if (ScaleLog) val = val == 0 ? 0 : (Math.Log10(val) - ScaleLogMin) / (ScaleLogMax - ScaleLogMin);
				double yy = Math.Round(val * ScaleA + ScaleB);
				// The value is clamped to int range before the cast and then to 0..cHeight. y0
				// equal to cHeight means the value is below the bottom, so no hot pixel is drawn.
				int y0 = yy < int.MinValue ? int.MinValue : (yy > int.MaxValue ? int.MaxValue : (int)yy);
				if (y0 < 0) y0 = 0;
				else if (y0 > cHeight) y0 = cHeight;
				int y;
				//背景
				for (y = 0; y < y0; y++) buff[x + y * width] = BackColor;
				//スケール
				if (Scale && ScaleLength < 0) BufPointScale(buff, width, x);
				//値
				if (y0 < cHeight) buff[x + y0 * width] = HotColor;
				// The column is filled top-down: background above the value row, HotColor on the
				// value row and ForeColor below it.
				for (y = y0 + 1; y < cHeight; y++) buff[x + y * width] = ForeColor;
				//レベル
				if (Level != null)
				{
					// The band is centred on the level's row and clipped to the chart height.
					y0 = (int)Math.Round((float)Level * ScaleA + ScaleB - LevelWidth / 2d);
					for (int ii = 0; ii < LevelWidth; ii++)
					{
						int yll = y0 + ii;
						if (yll < 0 || yll >= cHeight) continue;
						buff[x + yll * width] = LevelColor;
					}
				}
			}
			else
			{
				double val0 = data.Value0;
				double val1 = data.Value1;
				if (ScaleLog)
				{
					double valS = val0 + val1;
					double val = valS == 0 ? 0 : (Math.Log10(valS) - ScaleLogMin) / (ScaleLogMax - ScaleLogMin);
					// The log of the sum sets the total height, which is split in proportion.
					// Example: 30 and 70 get 0.3 and 0.7 of the sum's fraction.
					val0 = valS == 0 ? 0 : (val * val0 / valS);
					val1 = valS == 0 ? 0 : (val * val1 / valS);
				}
				// Value1 fills from the bottom and Value0 is stacked on top of it. y01 is the top
				// of the stack and y10 is the top of Value1.
				int y01 = (int)Math.Round((val0 + val1) * ScaleA + ScaleB);
				int y10 = (int)Math.Round(val1 * ScaleA + ScaleB);
				if (y01 < 0) y01 = 0;
				else if (y01 > cHeight) y01 = cHeight;
				if (y10 < 0) y10 = 0;
				else if (y10 > cHeight) y10 = cHeight;
				//背景
				int y;
				for (y = 0; y < y01; y++) buff[x + y * width] = BackColor;
				//スケール
				if (Scale && ScaleLength < 0) BufPointScale(buff, width, x);
				//値0
				if (y01 < y10) buff[x + y01 * width] = HotColor;
				for (y = y01 + 1; y < y10; y++) buff[x + y * width] = ForeColor0;
				//値1
				if (y01 == y10 && y10 < cHeight) buff[x + y10 * width] = HotColor;
				// When Value0 takes no rows, the hot pixel goes on Value1's top row and the fill
				// starts one row lower.
				for (y = y01 == y10 ? y10 + 1 : y10; y < cHeight; y++) buff[x + y * width] = ForeColor1;
				//レベル
				if (Level != null)
				{
					y01 = (int)Math.Round((double)Level * ScaleA + ScaleB - LevelWidth / 2d);
					for (int ii = 0; ii < LevelWidth; ii++)
					{
						int yll = y01 + ii;
						if (yll < 0 || yll >= cHeight) continue;
						buff[x + yll * width] = LevelColor;
					}
				}
			}
		}

		//インデックスからデータ取得
		internal CData GetData(int idx)
		{
			//idx: -cWidth+1 ~ 0
			//取得不能
			if (DataCount == 0 || idx <= -(DataCount < DataLen ? DataCount : DataLen) || idx > 0) return null;
			//取得
			return Data[(DataCount + idx - 1) % DataLen];
		}
		#region Mouse
		//マウス移動
		internal void ChartMouseMove(object sender, MouseEventArgs e)
		{
			//カーソル位置が前と同じなら何もしない
			Point p = e.Location;
			// An unchanged position or a point outside the interior produces no callback.
			if (p == MousePointPrev) return;
			if (!new Rectangle(BorderWidth, BorderWidth, Width - BorderWidth * 2, Height - BorderWidth * 2).Contains(p)) return;
			MousePointPrev = p;
			//座標計算
			int xx = p.X;
			int yy = p.Y;
			int x = xx - borderWidth;
			// Inverts the ScaleA/ScaleB mapping, clamps the result to the scale range, and in log
			// mode converts the fraction back to a value.
			double y = (yy - borderWidth - ScaleB) / ScaleA;
			// 2017/7/18 Fix
			if (y > ScaleMax) y = ScaleMax;
			else if (y < ScaleMin) y = ScaleMin;
			if (ScaleLog) y = Math.Pow(10, y * (ScaleLogMax - ScaleLogMin) + ScaleLogMin);

			EPos pos;
			int ix;
			if (DrawLast)
			{
				if (x< cWidth)
				{
					pos = EPos.Value;
					// Index 0 is the newest sample at the rightmost column. Example: with cWidth
					// 181, x 180 gives 0 and x 0 gives -180. Columns in the last-value panel also
					// give 0.
					ix = x - cWidth + 1;
				}
				else
				{
					pos = EPos.Value;
					ix = 0;
				}
			}
			else
			{
				ix = x - cWidth + 1;
				pos = EPos.Value;
			}
			CData data = null;
			if (pos == EPos.Value)
			{
				data = GetData(ix);
				// A column with no stored sample is reported as EPos.None, but the callback still
				// runs.
				if (data == null) pos = EPos.None;
			}
			//コールバック
			onMouseMove(this, pos, ix, data, y);
		}

		//マウスリーブ
		internal void ChartMouseLeave(object sender, EventArgs e)
		{
			// Leaving the control is reported with index 0, no data and y 0.
			onMouseMove(this, EPos.Leave, 0, null, 0);
		}
		#endregion

		#region 内部クラス
		//データ
		internal class CData
		{
			/// <summary>
			/// A NaN in Value0, or in Value1 when pair data is on, marks a gap in drawing and
			/// statistics.
			/// </summary>
			internal double Value0;
			internal double Value1;
			/// <summary>
			/// Carried along with the sample and not read by the drawing code.
			/// </summary>
			internal object Tag;
		}

		//マウス移動コールバック
		internal delegate void DlgOnMouseMove(StripChartDbl chart, EPos pos, int ix, CData data, double y);
		#endregion
	}
}
