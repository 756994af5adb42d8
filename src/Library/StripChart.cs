/*
 * Keeps a ring buffer of samples and renders them as a horizontally scrolling bar chart into an
 * ARGB pixel array, which is copied into a bitmap and painted onto a WinForms control. SetData
 * allocates the sample ring. SetControl must follow it, because it sizes the pixel buffers, the
 * bitmap and the value-to-row scale from the control's bounds, and UpdateChart and RedrawChart
 * rely on these. Each UpdateChart call stores one sample, shifts the pixels one column left and
 * draws the new column at the right; it can also fill a separate strip that shows only the newest
 * value. RedrawChart rebuilds the whole image from the stored samples after a style or size
 * change. Mouse moves over the control are mapped back to a sample and a scale value for the
 * OnMouseMove callback, and a NaN value in a sample is drawn as a border-coloured break column.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Library
{
    // 横方向に数値の時系列データを一定時間間隔で流すグラフ
    internal class StripChart: IDisposable
    {
        // constant...

        // 枠の色の既定値 (Silver)
        internal const int BorderColorDefault = unchecked((int)0xFFC0C0C0);

        // members...

        // 内部のデータが float (2個) ならば false、double (1個) ならば true
        protected bool doubleData;
        /// <summary>
        /// Called from ChartMouseMove and ChartMouseLeave; when OwnerEvent is false, the control's
        /// mouse events are subscribed only while this is non-null.
        /// </summary>
        private DlgOnMouseMove onMouseMove;     // マウスが動いた時に呼び出されるオブジェクト
        /// <summary>
        /// Positive means a strip width in pixels, negative means a percentage of the width inside
        /// the borders (for example -10 on a 200 px control with 1 px borders gives 20 px), and 0
        /// turns the strip off.
        /// </summary>
        protected int widthLastSet;             // 最新値用の幅のセット値 (0:無し)
        protected int widthLast;                // 最新値用の幅の有効値 (0:無し、画像の幅はこの値が 0 の場合 1、SetControl()時に設定)
        internal bool ScaleLog;                 // 垂直方向の目盛りを対数で表示するか
        /// <summary>
        /// A value maps to a pixel row as value * ScaleA + ScaleB, with row 0 at the top; SetScale
        /// derives A and B from ScaleMin, ScaleMax and cHeight.
        /// </summary>
        internal float ScaleMin, ScaleA, ScaleB;    // 値を目盛の位置に変換
        internal const int OfsMin = 1, OfsMax = 0;

        // a-a. データの時系列リスト

        internal CData[] Data;          // 描画するデータの配列
        /// <summary>
        /// Never wraps with the ring, so the newest sample sits in slot (DataCount - 1) % DataLen
        /// and the number of samples held is min(DataCount, DataLen).
        /// </summary>
        internal int DataCount;         // 登録したデータの総数 (増え続ける total 件数)

        // a-b. グラフ

        internal System.Drawing.Pen penBorder;
        protected int Width;            // グラフ全体のサイズ
        protected int Height;
        internal int cWidth;            // グラフの描画部分のサイズ
        internal int cHeight;
        /// <summary>
        /// Every ring index in this class is taken modulo this value, so it must match Data.Length.
        /// </summary>
        internal int DataLen;           // データバッファのサイズ (Data.Length)

        // b-b. 描画に使用する情報

        internal System.Windows.Forms.Control cntrl;            // 波形を描画する共有のコントロール (null:無し、そのうちいずれか)
        /// <summary>
        /// When set, BufPointValue overlays LevelWidth rows of LevelColor at this value's row in
        /// every column it draws.
        /// </summary>
        internal float? Level;          // レベルの値 (null:無し)
        internal object Tag;            // クラス外部での使用用

        // c. 例外処理

        internal static int Excepts;    // Except() 発生回数
        /// <summary>
        /// Read by Except; when false, errors in drawing only increment Excepts.
        /// </summary>
        internal static bool ShowExcept; // 発生時に ErrorMessage() 表示するか、起動時に設定

        // d. その他

        protected System.Drawing.Bitmap bmp;    // 描画イメージ
        /// <summary>
        /// Row-major layout: pixel (x, y) is at index x + y * cWidth, and column cWidth - 1 always
        /// holds the newest sample.
        /// </summary>
        protected int[] buf;                // グラフのイメージ (cWidth × cHeight、色は ARGB の 32 ビット整数)
        /// <summary>
        /// Same layout as buf with widthLast as the row length; every column is drawn from the same
        /// newest sample.
        /// </summary>
        protected int[] bufLast;            // 最新の値のグラフのイメージ (widthLast × cHeight)
        protected System.Drawing.Rectangle Bounds;   // グラフ全体の領域
        protected System.Drawing.Rectangle cBounds;  // グラフの描画部分の領域
        /// <summary>
        /// When true, this class never subscribes to the control's events, and the application must
        /// forward Paint, MouseMove and MouseLeave to ChartPaint, ChartMouseMove and
        /// ChartMouseLeave itself.
        /// </summary>
        protected bool OwnerEvent;          // cntrl があるアプリで Paint および MouseMove をイベントハンドラするか
        /// <summary>
        /// Set from widthLastSet in SetControl; it switches the bitmap layout and the mouse mapping
        /// between one region and two regions.
        /// </summary>
        protected bool DrawLast;            // bmp に widthLast を描画するかどうか
        /// <summary>
        /// Lets ChartMouseMove skip repeated events at an unchanged position.
        /// </summary>
        protected System.Drawing.Point MousePointPrev;  // ChartMouseMove() 最後の引数

        // properties...

        // 内部のデータが float (2個) ならば false、double (1個) ならば true
        internal bool DblData { get { return doubleData; } }

        /// <summary>
        /// pos tells whether the pointer is over a stored sample, over an empty area or has left
        /// the control; ix is the sample offset from the newest (0, -1, ...), and y is the scale
        /// value under the pointer.
        /// </summary>
        internal delegate void DlgOnMouseMove(StripChart chart, EPos pos, int ix, CData data, float y);
        internal enum EPos { None, Value, Leave }   // pos: イベント時の位置の種類

        internal DlgOnMouseMove OnMouseMove
        {
            set
            {
                // Returning early on the same delegate keeps the control's handlers from being
                // subscribed twice.
                if (value == onMouseMove)
                    return;

                // Subscribes only on the change from null to non-null and unsubscribes only on
                // non-null to null; swapping one handler for another just replaces the field,
                // because the subscribed ChartMouseMove reads the field each time.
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

        // 枠の太さは、インスタンス生成時に StripChart() で与えられた値、既定値は 1
        protected int borderWidth = 1;
        internal int BorderWidth
        {
            get
            {
                return borderWidth;
            }

            set
            {
                // Only the pen is updated here; cWidth, cHeight and the bitmap keep the old border
                // until SetControl runs again.
                borderWidth = value;
                penBorder.Width = value;
            }
        }

        // 枠の線の色の既定値は BorderColorDefault
        private int borderColor = BorderColorDefault;
        internal int BorderColor
        {
            get
            {
                return borderColor;
            }

            set
            {
                // The stored int is an ARGB value and is also used as the pixel colour of break
                // columns in buf.
                borderColor = value;
                penBorder.Color = Color.FromArgb(borderColor);
            }
        }

        // 最新値用の幅、設定すると widthLastSet を変更してコントロールに再設定、取得は有効値
        internal int WidthLast
        {
            get
            {
                return widthLast;
            }

            // A change rebuilds all sizes and buffers through SetControl when a control is already
            // attached; without one, the new value takes effect at the next SetControl.
            set
            {
                if (value == widthLastSet)
                    return;

                widthLastSet = value;

                if (cntrl != null)
                    SetControl(cntrl, true);
            }
        }

        // 最新値用の幅の有効値
        internal int WidthLastEffect
        {
            get
            {
                return widthLast;
            }
        }

        /// <summary>
        /// Pixel colours are ARGB ints written directly into buf; ForeColor is for float data,
        /// while ForeColor0 and ForeColor1 fill the Value0 and Value1 segments of double data.
        /// </summary>
        internal int ForeColor = unchecked((int)0xFF58B3CD);    // 波形の描画色、大小値なしまたは大値
        internal int ForeColor0 = Color.LightGreen.ToArgb();// 波形の描画色、小値
        internal int ForeColor1 = Color.Tomato.ToArgb();    // 波形の描画色、大小値なしまたは大値の幅 iA 以上
        internal int BackColor = -1;                        // 波形の描画領域の背景色 (White)、(int)ARGB ARGBの値、属性Aは無視するか常に255
        internal int HotColor = Color.Gray.ToArgb();        // 波形の描画色、高域で波形の頭を太くするための色、描画色より濃い色
        internal int LevelColor = Color.Orange.ToArgb();    // 波形のレベルの描画色
        /// <summary>
        /// Changing ScaleMin or ScaleMax takes effect only after SetScale recomputes ScaleA and
        /// ScaleB.
        /// </summary>
        internal float ScaleMax = 1f;                       // ScaleA, ScaleB を設定する値の最大値、ScaleMin と異なる値の場合は有効
        internal int ScaleLogMin = 4;                       // 対数表示の最小値、ScaleLog 属性 = true で有効、10^ScaleLogMin
        internal int ScaleLogMax = 9;                       // 対数表示の最大値、ScaleLog 属性 = true で有効、10^ScaleLogMax
        internal bool Scale = true;                         // 1/ScaleDiv ごとに目盛線を描画するか、色は ScaleColor
        internal int ScaleDiv = 4;                                                  // 目盛線の分割数
        /// <summary>
        /// Positive draws each grid line as a fixed segment of that length from the left edge;
        /// negative draws grid lines across the data columns but only over background pixels, so
        /// they appear behind the bars.
        /// </summary>
        internal int ScaleLength = -3;                      // 目盛線の長さ (左端から) ≠ 0 の場合有効、< 0 ならば非 BackColor 部を除く
        internal int ScaleColor = BorderColorDefault;       // 目盛線の色
        /// <summary>
        /// When false, UpdateChart changes only the pixel arrays and the caller must invoke a
        /// painting method later.
        /// </summary>
        internal bool PaintControlEnabled = true;           // UpdateChart() で PaintControl() を呼び出すかどうか
        /// <summary>
        /// ChartPaint still draws the border when this is false.
        /// </summary>
        internal bool Enabled = true;                       // false ならば、Paint イベントで Graphics に描画しない
        internal int LevelWidth = 2;        // レベルの線の (偶数の) 幅

        // constructor & disporsor...

        // dataLen: データバッファ初期受信可能データ数、文字列データ用は 0
        // dblData: 受信データが double ならば true、float ならば false、文字列データは不定
        internal StripChart(bool ownerEvent, int dataLen, bool dblData)
        {
            // Must be set before SetControl, which decides from it whether to subscribe to the
            // control's events.
            OwnerEvent = ownerEvent;

            // With dataLen 0 no ring is allocated, so SetData has to be called before SetControl,
            // which reads Data.Length.
            if (dataLen > 0)
                SetData(dataLen, dblData, false);

            penBorder = new System.Drawing.Pen(Color.FromArgb(BorderColor), borderWidth);
        }

        /// <summary>
        /// The bitmap exists only after SetControl, which is why it is disposed only when a control
        /// is attached.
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

        // methods...

        // canvas に bmp を Paint
        internal void ChartPaint(Object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // The bitmap is released in Dispose and recreated in SetControl, so a Paint event
            // arriving outside that window has nothing to draw.
            if (bmp == null)
                return;     // this.Dispose() 後に発生？

            System.Drawing.Graphics g = e.Graphics;

            // The border is drawn even when Enabled is false, so a disabled chart still shows its
            // frame.
            g.DrawRectangle(penBorder, 0, 0, Width - 1, Height - 1);

            if (Enabled)
            {
                // The bitmap is offset by the border width, so bitmap column 0 is control column
                // borderWidth.
                g.DrawImage(bmp, borderWidth, borderWidth);

                if (DrawLast)
                {
                    // This is bitmap column cWidth - 1, the column PaintControl leaves unwritten
                    // between the history and the newest-value strip, so the divider occupies that
                    // gap.
                    int x = cWidth - 1 + borderWidth;
                    g.DrawLine(penBorder, new Point(x, 0), new Point(x, cHeight));
                }
            }
        }

        // グラフに新しいデータ別 (data) を追加し、描画
        internal void UpdateChart(CData data)
        {
            // Any exception goes to Except and is counted and optionally shown but not rethrown,
            // so a bad sample or an unsized buffer does not stop the caller.
            try
            {
                // 新しいデータを登録
                UpdateData(data);

                // vvv イメージ作成 vvv

                // 左に 1 ドットシフト、右端は空(描かないと '0' とは異なる)
                BufShiftLeft();

                // In float mode only Value0 is tested; in double mode a NaN in either value breaks
                // the series.
                if (float.IsNaN(data.Value0) || (doubleData && float.IsNaN(data.Value1)))
                {
                    BufSeparate();
                }
                else
                {
                    // 最新値の描画
                    if (DrawLast)
                    {
                        // Every column of the strip gets the same sample, so the strip is a wide
                        // bar of the newest value.
                        for (int x = 0; x < widthLast; x++)
                            BufPointValue(bufLast, widthLast, x, data);
                    }

                    // 描画ドットのセット
                    BufPointValue(buf, cWidth, cWidth - 1, data);
                }

                // ScaleLength 横線セット
                if (Scale && ScaleLength > 0)
                    BufPointScale(buf, cWidth, ScaleLength - 1);

                // ^^^ イメージ作成 ^^^

                if (PaintControlEnabled)
                    PaintControl();
            }
            catch (Exception ex) { Except("UpdateChart(float val)", ex); }
        }

        /// <summary>
        /// Copies the pixel arrays into the bitmap through LockBits and asks the control to
        /// repaint; SetControl must have created bmp, buf and cntrl first.
        /// </summary>
        protected void PaintControl()
        {
            int width = bmp.Width;

            // Only cHeight rows are locked, and the 32 bpp ARGB format lets each int in buf go
            // unchanged into one pixel, with a row pitch of width ints.
            System.Drawing.Imaging.BitmapData d = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, cHeight),
                                   System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            if (DrawLast)
            {
                int size = Marshal.SizeOf(typeof(int));
                // The last history column is not copied, which leaves the gap where ChartPaint
                // draws the divider; for example Width 200, border 1 and widthLast 20 give cWidth
                // 178 and a bitmap 198 wide, with history in 0..176, the gap at 177 and the strip
                // at 178..197.
                int len = cWidth - 1;
                for (int y = 0; y < cHeight; y++)
                {
                    int pos = y * width;
                    int ofs = y * cWidth;
                    Marshal.Copy(buf, ofs, d.Scan0 + pos * size, len);
                    // Moves to bitmap column cWidth - 1 + borderWidth, which is past the gap, so
                    // the strip ends exactly at the bitmap's right edge.
                    pos += cWidth - 1 + borderWidth;
                    ofs = y * widthLast;
                    Marshal.Copy(bufLast, ofs, d.Scan0 + pos * size, widthLast);
                }
            }
            else
            {
                // Without the strip, cWidth equals the bitmap width, so buf maps one to one onto
                // the locked rows.
                Marshal.Copy(buf, 0, d.Scan0, buf.Length);
            }

            bmp.UnlockBits(d);

            // Invalidate is skipped for a hidden control; the bitmap is still updated, so the next
            // Paint shows the current image.
            if (cntrl.Visible)
                cntrl.Invalidate();     // 再描画
        }

        // data が true ならばデータを消去、backColor が true ならば BackColor、false ならば 0 で塗りつぶす。
        // scaleIf が true で Scale と ScaleLength が有効ならば目盛線を描画、imed が true ならば PaintControl()
        internal void Clear(bool data, bool backColor, bool scaleIf, bool imed)
        {
            // Resetting the count alone makes the old samples unreachable, because every ring
            // index is derived from DataCount.
            if (data)
                DataCount = 0;

            try
            {
                // With backColor false the pixels become 0, which in 32-bit ARGB is fully
                // transparent black.
                for (int i = 0; i < buf.Length; i++)
                    buf[i] = (backColor ? BackColor : 0);       // 黒または白
            }
            catch (Exception ex) { Except("Clear(bool backColor, bool scaleIf, bool imed)", ex); }

            // A failure in the fill is reported through Except, and the grid and painting steps
            // still run.
            if (scaleIf && Scale && ScaleLength != 0)
                BufDrawScale();

            if (imed)
                PaintControl();     // to update graph
        }

        /// <summary>
        /// Marks the newest column, the one just vacated by BufShiftLeft.
        /// </summary>
        internal void BufSeparate() { BufSeparate(cWidth - 1); }    // データ不良等での折れ線切断用

        // データ不良等での折れ線切断用
        protected void BufSeparate(int x)
        {
            // Fills one whole column with the border colour, the same marking RedrawChart uses for
            // NaN samples.
            for (int i = 0; i < cHeight; i++)
                buf[x + i * cWidth] = BorderColor;
        }

        /// <summary>
        /// Each row moves one pixel to the left; the right-hand column keeps its old pixels until
        /// UpdateChart overwrites it.
        /// </summary>
        protected void BufShiftLeft()
        {
            try
            {
                for (int y = 0; y < cHeight; y++)
                {
                    for (int x = 0; x < cWidth - 1; x++)
                    {
                        int pos = cWidth * y + x;
                        buf[pos] = buf[pos + 1];
                    }
                }
            }
            catch (Exception ex) { Except("BufShiftLeft()", ex); }
        }

        // 目盛線を描画
        internal void DrawScaleIf(bool imediate)
        {
            // Does nothing when the grid is off or ScaleLength is 0, even if imediate is true.
            if (Scale && ScaleLength != 0)
            {
                BufDrawScale();

                if (imediate)
                    PaintControl();
            }
        }

        internal void BufDrawScale()
        {
            // For a negative ScaleLength only the sign matters here; the line length comes from
            // how many columns hold data.
            bool eraseOnBack = ScaleLength < 0;

            // With 10 samples and cWidth 178, eraseOnBack draws only the 10 rightmost columns,
            // leaving the empty left part without grid lines.
            int len = eraseOnBack ? (DataCount < cWidth ? DataCount : cWidth) : ScaleLength;

            try
            {
                // 1/ScaleDiv ごとに目盛線を描画
                for (int y = 1; y < ScaleDiv; y++)
                {
                    // Rows fall at cHeight * y / ScaleDiv; with cHeight 101 and ScaleDiv 4 these
                    // are 25.25, 50.5 and 75.75, giving rows 25, 50 (Math.Round rounds halves to
                    // even) and 76.
                    int ypos = (int)Math.Round((float)(cHeight * y) / ScaleDiv);
                    if (ypos >= cHeight)
                        break;

                    for (int xi = 0; xi < len; xi++)
                    {
                        // The negative mode counts from the right edge because data fills the
                        // chart from the right.
                        int x = eraseOnBack ? cWidth - xi - 1 : xi;

                        int pos = cWidth * ypos + x;
                        // Only background pixels are replaced, so bars already drawn keep their
                        // colour.
                        if (!eraseOnBack || buf[pos] == BackColor)
                            buf[pos] = ScaleColor;
                    }
                }
            }
            catch (Exception ex) { Except("BufDrawScale()", ex); }
        }

        // ２色バッファ対応
        protected void BufPointScale(int[] buff, int width, int x)
        {
            try
            {
                // Uses the same row formula as BufDrawScale, so single-column dots line up with
                // full grid lines.
                for (int y = 1; y < ScaleDiv; y++)
                {
                    int ypos = (int)Math.Round((float)(cHeight * y) / ScaleDiv);
                    if (ypos >= cHeight)
                        break;

                    // When UpdateChart passes column ScaleLength - 1, this restores the end of the
                    // fixed grid segment after the left shift has pulled data into it.
                    buff[width * ypos + x] = ScaleColor;
                }
            }
            catch (Exception ex) { Except("BufPointScale()", ex); }
        }

        /// <summary>
        /// Equal bounds are rejected and leave the previous scale unchanged; the return value tells
        /// whether the scale was applied.
        /// </summary>
        internal bool SetScale(float min, float max)
        {
            bool EnaValue = (min != max);   // min と max が異なる場合に有効

            if (EnaValue)
            {
                ScaleMin = min;
                ScaleMax = max;     // ScaleMin != ScaleMax

                SetScale();
            }

            return EnaValue;
        }

        internal bool SetScale()
        {
            bool EnaValue = (ScaleMin != ScaleMax);   // min と max が異なる場合に有効

            if (EnaValue)
            {
                // Maps ScaleMax to row 0 and ScaleMin to row cHeight - 1; for example with cHeight
                // 101, min 0 and max 1 this gives A = -100 and B = 100, so 0.25 lands on row 75.
                ScaleA = (cHeight - 1) / (ScaleMin - ScaleMax);
                ScaleB = -ScaleA * ScaleMax;
            }

            return EnaValue;
        }

        //変更された描画スタイル (ForeColor 等) またはグラフサイズに応じて buf のグラフイメージを更新
        internal void RedrawChart()
        {
            // Rebuilds buf and bufLast from the ring so that changes to colours, scale or size
            // appear without new data arriving.
            try
            {
                // 描画するデータ数、cWidth < DataLen
                int dataLen;

                // With fewer samples than columns, the data is right-aligned and the columns to
                // its left are filled with BackColor.
                if (DataCount < cWidth)
                {
                    // データ不足
                    dataLen = DataCount;

                    // デーが無い部分を背景色の塗りつぶす
                    for (int x = 0; x < cWidth - DataCount; x++)
                        for (int y = 0; y < cHeight; y++)
                            buf[x + y * cWidth] = BackColor;
                }
                else
                {
                    dataLen = cWidth;
                }

                CData data = null;      // 処理対象データ

                // 最初に最新値を確定する、↑↓で処理対象が変わる部分 ---

                // 最新値を描画
                if (DrawLast)
                {
                    // 最新値だけ更新するならば bufLast.Clear(); で良いが、最新データが切断されている場合はそれは不適切、
                    // 最新データ dataLen - 1 が不正な場合は dataLen - 2, ... と遡る。
                    // 最新データ dataLen - 1 が有効な場合は、次行の判定で 1 回のループで抜ける
                    for (int i = dataLen - 1; i >= 0; i--)
                    {
                        // Walks from the newest sample backwards until one has no NaN values, so
                        // the strip shows the last valid value instead of a break.
                        data = Data[(DataCount - dataLen + i) % DataLen];
                        if (!float.IsNaN(data.Value0) && !(doubleData && float.IsNaN(data.Value1)))
                            break;
                    }

                    // data stays null only when there are no samples at all, and then the strip is
                    // zeroed.
                    if (data == null)
                    {
                        for (int i = 0; i < bufLast.Length; i++)
                            bufLast[i] = 0;
                    }
                    else
                    {
                        for (int x = 0; x < widthLast; x++)
                            BufPointValue(bufLast, widthLast, x, data);
                    }
                }

                // そして、最新値以外を描画
                for (int i = 0; i < dataLen; i++)
                {
                    // Right-aligns the samples; with DataCount 10 and cWidth 178, samples 0..9 go
                    // to columns 168..177.
                    int x = cWidth - dataLen + i;

                    // The oldest shown sample is DataCount - dataLen, taken modulo DataLen; cWidth
                    // never exceeds DataLen, because SetControl rejects that size.
                    data = Data[(DataCount - dataLen + i) % DataLen];
                    if (float.IsNaN(data.Value0) || (doubleData && float.IsNaN(data.Value1)))
                        BufSeparate(x);
                    else
                        BufPointValue(buf, cWidth, x, data);
                }

                // The grid is drawn after the bars, so in the negative ScaleLength mode it only
                // fills the background left around them.
                DrawScaleIf(false);

                PaintControl();     // to update graph
            }
            catch (Exception ex) { Except("void RedrawChart()", ex); }
        }

        /// <summary>
        /// num selects Value0 (0), Value1 (1) or their sum (2); full covers every sample still
        /// held, otherwise only as many as fit in cWidth. It returns false with all outputs NaN
        /// when no valid sample exists.
        /// </summary>
        internal bool GetMinMaxAve(int num, bool full, bool except, out float min, out float max, out float ave)
        {
            // Only num 0 is allowed for float data, because Value1 is not drawn in that mode.
            if ((!doubleData && num != 0) || num < 0 || num > 2)
                throw new Exception(String.Format("GetMinMaxAve(): num {0}", num));

            min = float.NaN;
            max = float.NaN;
            ave = float.NaN;

            if (DataCount == 0)
                return false;

            int dataLen;
            // dataLen is min(DataCount, DataLen) when full, otherwise additionally capped at
            // cWidth.
            if (DataCount <= DataLen)
                dataLen = full ? DataCount : Math.Min(cWidth, DataCount);
            else
                dataLen = full ? DataLen : Math.Min(cWidth, DataLen);

            int offset = DataCount - dataLen;

            // except drops the oldest sample in the visible window once the chart has scrolled;
            // for example DataCount 500, cWidth 178 and DataLen 1000 give 177 samples starting at
            // 323.
            if (except && !full && DataCount > cWidth)
            {
                dataLen--;
                offset++;
            }

            int cnt = 0;         // カウンタ
            bool first = true;   // 最初の値
            float tot = 0f;      // 値の合計値

            // Samples with NaN values are skipped and do not count toward the average.
            for (int i = 0; i < dataLen; i++)
            {
                CData dt = Data[(i + offset) % DataLen];

                if (float.IsNaN(dt.Value0))
                    continue;

                if (doubleData && float.IsNaN(dt.Value1))
                    continue;

                // 値を抽出
                float val;

                switch (num)
                {
                case 2:
                    val = dt.Value0 + dt.Value1;
                    break;

                case 1:
                    val = dt.Value1;
                    break;

                default:
                case 0:
                    val = dt.Value0;
                    break;
                }

                // 最初の値ならば、最大値、最小値に代入
                if (first)
                {
                    min = val;
                    max = val;
                    first = false;
                }
                else
                {
                    // The first value initialises both min and max, so later values need only one
                    // of the two comparisons.
                    if (val < min)          // 最小値の比較
                        min = val;
                    else if (val > max)     // 最大値の比較
                        max = val;
                }

                tot += val;        // 合計に加算
                cnt++;             // カウントアップ
            }

            // first is still true only if every sample was skipped, and then ave stays NaN.
            if (!first)     // ave 有効判定
                ave = tot / cnt;     // 平均値を代入

            return (!first);
        }

        // Data[] に data を登録
        internal void UpdateData(CData data)
        {
            // 新しいデータを登録
            Data[DataCount % DataLen] = data;
            // When the ring is full the oldest slot is overwritten; for example with DataLen 1000,
            // DataCount 1004 writes slot 4.
            DataCount++;
        }

        // パネルに初めて描く時は draw を true
        internal void SetControl(System.Windows.Forms.Control control, bool draw = true)
        {
            // Handlers move only when the control actually changes; called again with the same
            // control, for example from the WidthLast setter, this only recomputes sizes and
            // buffers.
            if (!OwnerEvent && cntrl != null && cntrl != control)
            {
                cntrl.Paint -= ChartPaint;
                if (onMouseMove != null)
                {
                    cntrl.MouseMove -= ChartMouseMove;
                    cntrl.MouseLeave -= ChartMouseLeave;
                }
            }

            // Mouse events are subscribed only when a callback is already set; the OnMouseMove
            // setter handles a callback set later.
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

            // 表示サイズに対してそれ以上回転が必要なので、新たな bmp を作る
            if (bmp != null)
                bmp.Dispose();

            // Fixes the layout from widthLastSet, so changes to it apply only through this method.
            DrawLast = (widthLastSet != 0);     // bmp に widthLast を描画するかどうか

            // グラフサイズ変更
            Bounds = cntrl.Bounds;
            Width = Bounds.Width;
            Height = Bounds.Height;

            if (DrawLast)
            {
                if (widthLastSet < 0)
                {
                    // A negative value is a percentage of Width minus three border widths; for
                    // example Width 200, border 1 and -10 give round(19.7) = 20.
                    widthLast = (int)Math.Round((Width - borderWidth * 3) * -widthLastSet / 100.0);

                    if (widthLast <= 0)
                        widthLast = 1;
                }
                else
                    widthLast = widthLastSet;

                if (widthLast == 0)     // セット値が 0 以外で切り捨て後 widthLast が 0 になるのを防ぐ
                    widthLast = 1;

                // Three borders are subtracted: the left and right frame plus the divider between
                // history and strip, and the +1 accounts for the history column that the divider
                // covers.
                cWidth = Width - widthLast - borderWidth * 3 + 1;

                if (cWidth < 1)         // 最新値グラフが太過ぎて、履歴が出ない場合に履歴を出す (1px)
                {
                    // Gives the strip all the space but one history column; afterwards cWidth is
                    // exactly 1.
                    widthLast = Width - borderWidth * 3 + 1 - 1;
                    cWidth = Width - widthLast - borderWidth * 3 + 1;
                }
            }
            else
                cWidth = Width - borderWidth * 2;

            // cHeight is the row count for every pixel array and the scale.
            cHeight = Height - borderWidth * 2;

            cBounds = new System.Drawing.Rectangle(borderWidth, borderWidth, cWidth, cHeight);

            // --- グラフイメージ
            bmp = new System.Drawing.Bitmap(Width - borderWidth * 2, cHeight);

            // buf and bufLast are replaced and start cleared to 0; the draw step below repaints
            // them.
            buf = new int[cWidth * cHeight];

            // bufLast is left as it was when the strip is off, and no code reads it in that mode.
            if (DrawLast)
                bufLast = new int[widthLast * cHeight];
            // ---

            if (cWidth > Data.Length)
                throw new Exception(String.Format("Dataの長さ {0} に対して描画する幅 {1} が大き過ぎます。", Data.Length, cWidth));

            // データ設定時に初めて Bounds と Scale が同時に有効なので Scale 設定
            SetScale();

            // With samples stored, the image is rebuilt from them; otherwise it is filled with 0
            // and pushed to the bitmap.
            if (draw)
            {
                if (DataCount > 0)
                    RedrawChart();
                else
                    Clear(false, false, false, true);
            }
        }

        // Data[] 設定
        internal void SetData(int dataLen, bool dblData, bool copy)
        {
            // Sets the sample mode even when nothing is copied, and this mode decides whether
            // Value1 is used when drawing and in NaN checks.
            doubleData = dblData;

            CData[] data = new CData[dataLen];  // 作業用の新しいバッファ作成

            // 情報元位置、DataCount は増え続ける total 件数なので
            int oldOffset;

            // 旧バッファからコピー、
            // バッファ拡張に対する少数データのコピー未対応
            int dataCount = 0;  // 新しいバッファに格納する旧データ数
            // Copies the newest min(dataLen, samples held) samples in time order into slots
            // 0..n-1; for example DataLen 1000, DataCount 2500 and a new size of 300 copy samples
            // 2200..2499.
            if (copy)
            {
                if (DataCount <= DataLen)
                    dataCount = Math.Min(dataLen, DataCount);
                else
                    dataCount = Math.Min(dataLen, DataLen);

                oldOffset = DataCount - dataCount;

                for (int i = 0; i < dataCount; i++)
                    data[i] = Data[(i + oldOffset) % DataLen];
            }

            // 新たなバッファを有効化
            DataLen = dataLen;  // データバッファサイズ (Data.Length)
            // Setting the count to the number copied makes the next write go to slot n % dataLen,
            // which keeps the ring order; with copy false the ring starts empty.
            DataCount = dataCount;
            Data = data;
        }

        // 最新位置から cWidth 個のデータを返す -- 保存のため
        internal CData[] GetData(bool full, bool esp, out bool bsp)
        {
            // bsp reports whether any sample in the range had a NaN value, even when esp leaves
            // those samples out.
            bsp = false;

            if (DataCount == 0)
                return null;

            int dataLen;
            // The range is chosen the same way as in GetMinMaxAve: every sample held when full,
            // otherwise at most cWidth samples.
            if (DataCount <= DataLen)
                dataLen = full ? DataCount : Math.Min(cWidth, DataCount);
            else
                dataLen = full ? DataLen : Math.Min(cWidth, DataLen);

            List<CData> data = new List<CData>();

            int offsetNew = DataCount - dataLen;

            for (int i = 0; i < dataLen; i++)
            {
                CData dt = Data[(i + offsetNew) % DataLen];
                // Break samples are included unless esp is true, so with esp false the result
                // keeps the gaps in place.
                if (float.IsNaN(dt.Value0) || (doubleData && float.IsNaN(dt.Value1)))
                {
                    bsp = true;
                    if (esp)
                        continue;
                }

                data.Add(dt);
            }

            return (data.ToArray());
        }

        // 環境依存の例外処理 -----------------------------------------

        // 例外発生時の表示 (ShowExcept) を切り替える
        internal static void ShowExceptions() => ShowExcept = !ShowExcept;

        /// <summary>
        /// Shared by all instances: the counter is static and the message box is shown only when
        /// ShowExcept is set.
        /// </summary>
        protected static void Except(string method, Exception ex)
        {
            Excepts++;

            if (ShowExcept)
                MsgBoxA.MBox("StripChart." + method + "\r\n" + ex.Message);
        }

        // ２色バッファ対応
        private void BufPointValue(int[] buff, int width, int x, CData data)
        {
            // Writes one column x of buff (row length width) for one sample, from the top:
            // background, head pixel, then bar colour down to the bottom row.
            if (!doubleData)
            {
                float value = data.Value0;

                // In log mode the value becomes a fraction between 10^ScaleLogMin and
                // 10^ScaleLogMax; with the defaults 4 and 9, 10^6.5 gives 0.5, and 0 stays 0.
                if (ScaleLog)
                    value = (value == 0f) ? 0f : ((float)Math.Log10(value) - ScaleLogMin) / (ScaleLogMax - ScaleLogMin);

                // 値を目盛の位置に変換
                int x0;
                {
                    // The result is clamped to the int range before the cast, so a huge or
                    // infinite product cannot wrap to a wrong row.
                    double t = Math.Round(value * ScaleA + ScaleB);
                    x0 = (int)(t < int.MinValue ? int.MinValue : t > int.MaxValue ? int.MaxValue : t);
                }

                // 範囲調整
                if (x0 < 0)
                    x0 = 0;
                else if (x0 > cHeight)
                    x0 = cHeight;

                // 背景色の垂直線を描画
                for (int i = 0; i < x0; i++)
                    buff[x + i * width] = BackColor;

                // ScaleLength < 0 で値の壁を削っていた時、その部分を描画
                if (Scale && ScaleLength < 0)
                    BufPointScale(buff, width, x);

                // グラフの頭 (前の線から +1 部分) を描画
                if (x0 < cHeight)
                    buff[x + x0 * width] = HotColor;

                // 値の壁を描画
                for (int i = x0 + 1; i < cHeight; i++)
                    buff[x + i * width] = ForeColor;

                // レベルの描画
                if (Level != null)
                {
                    // Centres LevelWidth rows on the level's row; with A -100, B 100, Level 0.5
                    // and width 2 this covers rows 49 and 50, and rows outside the chart are
                    // skipped.
                    x0 = (int)Math.Round((float)Level * ScaleA + ScaleB - LevelWidth / 2f);

                    for (int i = 0; i < LevelWidth; i++)
                    {
                        int j = x0 + i;

                        if (j >= 0 && j < cHeight)
                            buff[x + j * width] = LevelColor;
                    }
                }
            }
            else
            {
                // Double data is drawn as a stacked bar: Value1 at the bottom in ForeColor1, with
                // Value0 above it in ForeColor0.
                float val0;
                float val1;

                if (ScaleLog)
                {
                    // In log mode the sum is log-scaled and each part keeps its share of the sum,
                    // so the stacked heights stay in proportion.
                    float tot = data.Value0 + data.Value1;
                    float rat = tot == 0f ? 0f : ((float)Math.Log10(tot) - ScaleLogMin) / (ScaleLogMax - ScaleLogMin);

                    val0 = tot == 0f ? 0f :  rat * data.Value0 / tot;
                    val1 = tot == 0f ? 0f : rat * data.Value1 / tot;
                }
                else
                {
                    val0 = data.Value0;
                    val1 = data.Value1;
                }

                // 値を目盛の位置に変換
                int p0, p1;
                {
                    // p0 is the row of the stack top (Value0 + Value1) and p1 the row where Value1
                    // begins; for example with A -100, B 100, 0.2 and 0.3 give p0 50 and p1 70.
                    p0 = (int)Math.Round((val0 + val1) * ScaleA + ScaleB);

                    p1 = (int)Math.Round(val1 * ScaleA + ScaleB);
                }

                // 範囲調整
                p0 = p0 < 0 ? 0 : p0 > cHeight ? cHeight : p0;
                // Both rows are clamped to 0..cHeight; cHeight means the segment has no height and
                // nothing is drawn for it.
                p1 = p1 < 0 ? 0 : p1 > cHeight ? cHeight : p1;

                // 背景色の垂直線を描画
                for (int i = 0; i < p0; i++)
                    buff[x + i * width] = BackColor;

                // ScaleLength < 0 で値の壁を削っていた時、その部分を描画
                if (Scale && ScaleLength < 0)
                    BufPointScale(buff, width, x);

                // p0 != p1 ならば、描画色 1 と描画色 0 の境界
                if (p0 < p1)
                    buff[x + p0 * width] = HotColor;

                // グラフの音高線を描画
                for (int i = p0 + 1; i < p1; i++)
                    buff[x + i * width] = ForeColor0;     // 低い線

                // グラフの音高線を描画
                if (p0 == p1 && p1 < cHeight)
                    buff[x + p1 * width] = HotColor;

                // In the example, row 50 gets HotColor, rows 51..69 ForeColor0 and rows 70..100
                // ForeColor1; when both rows are equal, the HotColor row is skipped here.
                for (int i = p0 == p1 ? p1 + 1 : p1; i < cHeight; i++)
                    buff[x + i * width] = ForeColor1;     // 高い線

                // レベルの描画
                if (Level != null)
                {
                    // Same level overlay as in float mode, drawn over both segments.
                    p0 = (int)Math.Round((float)Level * ScaleA + ScaleB - LevelWidth / 2f);

                    for (int i = 0; i < LevelWidth; i++)
                    {
                        int j = p0 + i;

                        if (j >= 0 && j < cHeight)
                            buff[x + j * width] = LevelColor;
                    }
                }
            }
        }

        // 最新の位置を 0 として idx 前の CData
        internal CData GetData(int idx)
        {
            // idx 0 is the newest sample and -1 the one before; any idx above 0 or at or below
            // minus the number of samples held returns null.
            if (DataCount == 0 || idx <= -(DataCount < DataLen ? DataCount : DataLen) || idx > 0)
                return null;

            // With DataCount 5 and idx -2 this reads slot 2, the third sample stored.
            return Data[(DataCount + idx - 1) % DataLen];
        }

        /// <summary>
        /// Converts a pointer position into a sample offset and a scale value and passes them to
        /// the onMouseMove callback; points on the border are ignored.
        /// </summary>
        internal void ChartMouseMove(Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Drawing.Point pt = e.Location;
            if (pt == MousePointPrev)
                return;

            // The rectangle is the drawing area inside the border, including the divider and the
            // strip when they are shown.
            if (!new System.Drawing.Rectangle(BorderWidth, BorderWidth, Width - BorderWidth * 2, Height - BorderWidth * 2).Contains(pt))
                return;

            MousePointPrev = pt;    // ChartMouseMove() 最後の引数

            int x = pt.X;           // クライアント座標
            int y = pt.Y;

            // ix counts columns from the left edge of the history area.
            int ix = x - borderWidth;       // グラフエリアの座標

            // This is the inverse of the value-to-row mapping, offset by the border, and then clamped
            // to the scale range.
            double val = (y - borderWidth - (double)ScaleB) / ScaleA;     // 縦位置の値
            // Clamps to the scale range; for example with A -100 and B 100, pointer row 75 gives
            // (75 - 100) / -100 = 0.25.
            if (val > ScaleMax)                         // cHeight が小さい場合は -1 しても実値 > ScaleMax
                val = ScaleMax;                         // 実値 ≦ ScaleMax に補正
            else if (val < ScaleMin)
                val = ScaleMin;

            // Reverses the log normalisation of BufPointValue, so the callback receives a raw
            // value such as 10^6.5 for 0.5.
            if (ScaleLog)
                val = Math.Pow(10d, val * (ScaleLogMax - ScaleLogMin) + ScaleLogMin);

            EPos pos;
            int ix0;            // 横位置のデータ位置
            if (DrawLast)   // ix がそのままデータ位置になる
            {
                if (ix < cWidth)
                {
                    pos = EPos.Value;
                    // The rightmost history column maps to 0, the newest sample, and each column
                    // to its left maps one sample further back.
                    ix0 = ix - cWidth + 1;
                }
                else
                {
                    pos = EPos.Value;
                    // The divider and the strip both show the newest value, so they map to offset
                    // 0.
                    ix0 = 0;
                }
            }
            else
            {
                // Without the strip, the history covers the whole inner width, so the same mapping
                // applies everywhere.
                ix0 = ix - cWidth + 1;
                pos = EPos.Value;
            }

            CData dt = null;
            if (pos == EPos.Value)
            {
                // Columns left of the stored data return null, and the callback then gets
                // EPos.None with a null sample.
                dt = GetData(ix0);

                if (dt == null)
                    pos = EPos.None;
            }

            // The callback receives the scale value at the pointer's row, not the value of the
            // sample.
            onMouseMove(this, pos, ix0, dt, (float)val);
        }

        /// <summary>
        /// Reports EPos.Leave with offset 0, no sample and y 0.
        /// </summary>
        internal void ChartMouseLeave(Object sender, EventArgs e)
        {
            onMouseMove(this, EPos.Leave, 0, null, 0);
        }

        /// <summary>
        /// One chart sample; a NaN in a value that is used marks a break in the series.
        /// </summary>
        internal class CData     // グラフ用のデータ
        {
            /// <summary>
            /// In float mode this is the only value drawn; in double mode it is the upper segment
            /// of the stack.
            /// </summary>
            internal float Value0;
            /// <summary>
            /// Used only in double mode, where it is the lower segment and part of the stack
            /// height.
            /// </summary>
            internal float Value1;
            /// <summary>
            /// Not read by this class.
            /// </summary>
            internal object Tag;
        }
    }
}
