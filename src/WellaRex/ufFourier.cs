/*
 * Takes one series from a StripChart, builds a complex sample array from a chosen slice, and draws
 * it on its own StripChartDbl, either as time samples or as a magnitude spectrum. ChartFourier is
 * the entry point: GetChartData reads the source data, GetSrc cuts and cleans the slice into Src,
 * the menu labels are refreshed, and UpdateView runs. UpdateView, which every control change also
 * calls, rebuilds DstData from Src through windowing, band removal and a forward or inverse
 * transform. Settings shared between windows live in CFourier and in the static loFourier list and
 * Latest field, and per-view scale limits are swapped through ScaleChart. IgnoreEvent and Enabled
 * keep event handlers quiet while the form is being built or reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Numerics;
using System.Text;
using System.Windows.Forms;
using Library;
using static WellaRex.ufStatistics;
using static Library.MsgBoxA;
using static Library.StripChart;
using static Library.StripChartDbl;
using static Library.Util;

namespace WellaRex;

/// <summary>
/// One form per analysed series; all its data comes from a ChartFourier call and from later
/// UpdateData calls on the same source chart.
/// </summary>
internal class ufFourier : Form
{
    // ******************************************************************************** private 定数・クラス変数・プロパティ
    private const string csTime = "時間";
    private const string csFreq = "周波数";
    private const string csFft = "FFT";
    private const string csDft = "FT";
    private const string csLine = "線形";
    private const string csLog = "対数";
    private static readonly int ChartFgDef = Color.FromArgb(0x58, 0xB3, 0xCD).ToArgb();
    private static readonly int ChartBgDef = Color.FromArgb(0xFF, 0xFF, 0xFF).ToArgb();
    private static readonly int ChartHotDef = Color.FromArgb(0x80, 0x80, 0x80).ToArgb();

    /// <summary>
    /// Each constructed window adds itself here and removes itself in FormClosing. The static
    /// helpers walk this list to push shared settings to every open window, and CloseAll empties
    /// it.
    /// </summary>
    internal static List<ufFourier> loFourier = new List<ufFourier>(); // 開いているこのクラスのインスタンスのアドレス

    /// <summary>
    /// Smallest number of kept samples. GetSrc rejects a shorter slice, length menu items that
    /// would give fewer are disabled, and a length typed in seconds must reach it.
    /// </summary>
    private const int cnDataLenMin = 4;

    /// <summary>
    /// Order matches the cmWinFunc items, because WinFunc casts SelectedIndex straight to this
    /// enum.
    /// </summary>
    internal enum EWinFunc { None, Hanning, Hamming, Blackman, FlatTop };

    // ******************************************************************************** private クラス変数

    // { DataSet されたデータのコピー
    private StripChartDbl Chart;
    /// <summary>
    /// Capacity given to the result chart, taken from the screen width in the constructor.
    /// </summary>
    private int ChartDataLen;
    private StripChart.CData[] Data;
    private StripChartDbl.CData[] DataDbl;
    /// <summary>
    /// True when the source chart is a StripChartDbl; then DataDbl holds the data and Data is null,
    /// otherwise the reverse. GetSrc and SetTipSep read whichever array this selects.
    /// </summary>
    private bool DataDbl_;
    /// <summary>
    /// Chooses the series: 0 reads Value0, 1 reads Value1, and any other number sums both.
    /// </summary>
    private int DataNum;
    private double DataCoef; // データ値に対する周波数分析時の係数のコピー
    /// <summary>
    /// Number of entries read from the source chart; every position and length is checked and
    /// computed against it.
    /// </summary>
    private int DataLength;
    private string DataName; // データ名称のコピー
    private string DataUnitArg;
    private string DataUnit; // " " + データの単位
    private double DataInterval; // データ間隔（秒）のコピー
    private StripChart DataChart; // データを取得したグラフ・オブジェクト
    /// <summary>
    /// Passed to GetData. Shift+click on the update button toggles it, and laA marks it.
    /// </summary>
    private bool DataFull;
    /// <summary>
    /// True when the read data holds separator entries; SetTipSep lists them only when this is set.
    /// </summary>
    private bool DataSep;
    // }
    // { GetSrc作成
    private Complex[] Src; // 窓関数と FFT 前のデータ

    /// <summary>
    /// Set by GetSrc when at least one separator entry inside the slice was dropped, so Src joins
    /// samples that were not adjacent. laA then turns warning-coloured.
    /// </summary>
    private bool DaSep;
    /// <summary>
    /// Start of the slice: 0 head, -1 centre, -2 tail, any other value an absolute index into the
    /// read data.
    /// </summary>
    private int DaPos;
    /// <summary>
    /// Slice length code, read through DaLength: 0 all, a positive value an exact count, -n the
    /// data length divided by n.
    /// </summary>
    private int DaLen;

    // { GetSrc で Src と対応して作成した情報
    private DateTime DaDate; // Src の先頭の日付
    /// <summary>
    /// Parallel to Src: entry i holds the info text of Src[i]. It becomes the tag of time-view
    /// points, which the tooltip and the copy show.
    /// </summary>
    private List<string> DaInfo = new List<string>(); // Src と対応する info
    // }
    // }
    // { DstData 作成
    private StripChartDbl.CData[] DstData; // FFT などの結果
    /// <summary>
    /// Cleared by each UpdateView. ShowLarge sorts DstData in place once and sets this, so later
    /// calls reuse that order.
    /// </summary>
    private bool DstDataSorted;
    /// <summary>
    /// After sorting, DstDataIndex[k] is the original bin or sample number of the k-th largest
    /// value.
    /// </summary>
    private int[] DstDataIndex;
    // }

    private bool Filter; // フィルタを使う
    private bool FilterError; // フィルタの高域低域が誤り
    /// <summary>
    /// Passed to the chart as ScaleDiv. With an automatic log scale, UpdateView also uses it as the
    /// number of decades kept below the maximum.
    /// </summary>
    private int ScaleDiv = 4; // チャートのスケールに使う桁数
    /// <summary>
    /// Numeric format "G" plus ValueDigit, rebuilt by SetTsiDigitAndFormat; all value and scale
    /// text goes through it.
    /// </summary>
    private string ValueFormat;

    internal static ufFourier Latest = null; // アクティブな画面のアドレス

    /// <summary>
    /// Starts true so handlers fired while the constructor sets up controls do nothing. SetFilter
    /// raises it briefly while it selects combo items, and CloseAll raises it on the windows whose
    /// settings must not be saved.
    /// </summary>
    private bool IgnoreEvent = true;

    internal int ValueDigit { get; private set; } = CFourier.ValueDigit; // 表示桁数
    /// <summary>
    /// While this is &gt;= 0, the position menu shows seconds and SetTsiPos recomputes the value
    /// for head, centre and tail.
    /// </summary>
    internal double DaPosSec { get; private set; } = -1; // 開始位置（秒） >= 0 なら秒で設定
    internal double DaLenSec { get; private set; } = -1; // 値数（秒） >= 0 なら秒で設定

    // 表示（時間、周波数、対数）ごとのスケール [表示, 最小/最大]
    private readonly double?[,] ScaleChart = new double?[3, 2];
    private double? ScaleMin = null; // 現スケール最小か null（自動）
    private double? ScaleMax = null; // 現スケール最大か null（自動）
    private bool ChartColorOrg; // 元グラフの色とする
    private string ChartMin; // 結果のチャートの最小値
    private string ChartMax; // 結果のチャートの最大値

    /// <summary>
    /// Backing field; the setter also updates the button, the menu check and the items that are
    /// disabled during auto-update.
    /// </summary>
    private bool AutoUpdateData_;

    // クラス変数 }

    // ******************************************************************************** private プロパティ
    private bool FreqDomain
    {
        // The button's Tag doubles as the flag: non-null means the frequency view.
        get => btDomain.Tag != null;
        set
        {
            // The old view is read before Tag changes, so the limits just in use are stored under
            // it and those of the new view are loaded. This switch leaves the log state as it is,
            // so the same state is passed for old and new.
            var dfPos = btDomain.Tag != null;
            btDomain.Text = value ? csFreq : csTime;
            btDomain.Tag = value ? 0 : null;
            var ckLog = cxLog.Checked;
            SaveAndSetScaleValue(dfPos, value, ckLog, ckLog);
        }
    }

    private bool Fft
    {
        // Tag non-null means FFT, null means plain FT.
        get => btFft.Tag != null;
        set
        {
            btFft.Text = value ? csFft : csDft;
            btFft.Tag = value ? 0 : null;
        }
    }

    private EWinFunc WinFunc
    {
        get
        {
            // A negative index (no selection) maps to None.
            var ix = cmWinFunc.SelectedIndex;
            return ix >= 0 ? (EWinFunc)ix : EWinFunc.None;
        }
        set
        {
            var ix = (int)value;
            cmWinFunc.SelectedIndex = ix < 0 || ix >= cmWinFunc.Items.Count ? 0 : ix; // 範囲外は先頭
        }
    }

    internal bool AutoUpdateData
    {
        get => AutoUpdateData_;
        set
        {
            // While auto-update is on, copy and the largest-first list are disabled, and the
            // update button shows the release text in the watch colour.
            AutoUpdateData_ = value;
            btUpdateData.Text = value ? "更新解除" : "値更新";
            btUpdateData.BackColor = value ? ufWellaRex.oWatchProcColor : Color.Transparent;
            tsmiAutoUpdateData.Checked = value;
            btCopy.Enabled = !value;
            tsmiShowLarge.Enabled = !value;
        }
    }
    // プロパティ }

    internal ufFourier()
    {
        // Order matters here: IgnoreEvent stays true until the end, bounds and settings are taken
        // from Latest before this window joins loFourier, and the chart is bound to pnChart before
        // the menu is built.
        InitializeComponent();
        SizeGripStyle = SizeGripStyle.Hide;
        MinimumSize = Size;
        Icon = ufWellaRex.This.Icon;
        WinFunc = EWinFunc.None;
        // Hooked only after WinFunc = None, so the first selection does not call UpdateView before
        // Src exists.
        cmWinFunc.SelectedIndexChanged += new EventHandler(cmWinFuncSelectedIndexChanged); // 表示開始時に選択完了させず

        var ufFft = Latest;
        ChartColorOrg = ufFft == null ? CFourier.ChartColorOrg : ufFft.ChartColorOrg; // 新規なら設定から、複数なら現在の単一から

        // Runs before loFourier.Add, so the cascade offset counts only the windows that were
        // already open.
        SetBoundsAndSettings();
        loFourier.Add(this);
        // Through Handle, as Windows' Screen.FromControl does: a window whose analysis fails is never shown, and
        // without a handle its Close would not raise FormClosing, so CloseAll would never end (Mono).
        ChartDataLen = Screen.FromHandle(Handle).Bounds.Width;
        Chart = new StripChartDbl(false, ChartDataLen, false) { Scale = true, ScaleLength = -5, ScaleDiv = ScaleDiv, WidthLast = 0 };
        Chart.SetControl(pnChart);
        // The mouse value display is skipped entirely when the main window's setting says no.
        Chart.OnMouseMove = (ufWellaRex.eShowChartValue == EShowChartValue.None) ? null : new StripChartDbl.DlgOnMouseMove(ChartMouseMove);
        pnChart.SizeChanged += new EventHandler(pnChartSizeChanged);

        SetToolStripMenu();
        if (CFourier.Tip) SetToolTip(true);
        // Src is still null here, so btDomainClick only switches to the frequency view and does
        // not draw.
        if (CFourier.Freq) btDomainClick(null, null);

        // From here on, handlers run normally.
        IgnoreEvent = false;
    }

    private void ufFourierKeyDown(object sender, KeyEventArgs e)
    {
        var key = e.KeyData;
        switch (key)
        {
            case Keys.F1:
                WellaRex.ShowHelp("ufFourier"); e.Handled = true;
                break;
            // Ctrl+C copies the chart values; the result tip is placed just inside the form's
            // top-left corner.
            case Keys.C | Keys.Control:
                var ok = CopyChartData();
                var icon = ok ? ToolTipIcon.Info : ToolTipIcon.Error;
                var ptS = PointToScreen(Point.Empty);
                ptS.Offset(5, 5);
                ufWellaRex.TipA.Show(this, null, ok ? "コピーしました。" : "コピーに失敗しました。", icon, ptS);
                e.Handled = true;
                break;
            // Other keys act only as arrow keys that nudge the mouse pointer by one pixel. They
            // work only while the pointer is over the chart and value display is on, and
            // ChartMouseMove then shows the value under the new position.
            default:
                if (WindowState == FormWindowState.Minimized) return;
                if (ufWellaRex.eShowChartValue == EShowChartValue.None) return;
                var pt = Cursor.Position;
                if (pnBase.GetChildAtPoint(pnBase.PointToClient(pt)) != pnChart) return; // グラフの上だけで。

                switch (key)
                {
                    case Keys.Up: --pt.Y; break;
                    case Keys.Down: ++pt.Y; break;
                    case Keys.Left: --pt.X; break;
                    case Keys.Right: ++pt.X; break;
                    default: return;
                }

                // A step that would leave the chart is not applied, but the key is still marked
                // handled.
                if (pnChart.Parent.RectangleToScreen(pnChart.Bounds).Contains(pt)) // グラフ内に留める
                {
                    Cursor.Position = pt;
                }
                e.Handled = true;
                break;
        }
    }

    private void btDomainClick(object sender, EventArgs e)
    {
        FreqDomain = !FreqDomain;
        // The log checkbox only affects the spectrum, so it is enabled only in the frequency view.
        cxLog.Enabled = FreqDomain;
        // Src is null when this is called from the constructor.
        if (Src != null) UpdateView();
    }

    private void btFftClick(object sender, EventArgs e)
    {
        // Toggling FFT changes the number of samples used and so the frequency step. The SetFilter
        // call inside UpdateView then rebuilds the removal lists.
        Fft = !Fft;
        UpdateView();
    }

    private void btCopyClick(object sender, EventArgs e)
    {
        var ok = CopyChartData();
        var icon = ok ? ToolTipIcon.Info : ToolTipIcon.Error;
        ufWellaRex.TipA.Show(btCopy, null, ok ? "コピーしました。" : "コピーに失敗しました。", icon);
    }

    private void btCloseClick(object sender, EventArgs e)
    {
        if (ModifierKeys.HasFlag(Keys.Shift))
        {
            // Form の Close ボタンと同じでなく、このボタンの [Shift] は全部閉じる。
            CloseAll();
        }
        else
        {
            Close();
        }
    }

    private void btUpdateDataClick(object sender, EventArgs e)
    {
        // Shift flips full-data reading, Ctrl turns auto-update on, and either one then reloads. A
        // plain click while auto-update is on only turns it off; a plain click otherwise reloads
        // once.
        var mod = ModifierKeys;
        var shft = mod.HasFlag(Keys.Shift);
        var ctrl = mod.HasFlag(Keys.Control);
        if (shft || ctrl)
        {
            if (shft) DataFull = !DataFull;
            if (ctrl) AutoUpdateData = true;
        }
        else if (AutoUpdateData)
        {
            AutoUpdateData = false;
            return; // データ変更はまだしない
        }

        UpdateData();
    }

    internal void UpdateData() // ufWellaRex.UpdateDataFourier で使う
    {
        // Reads the source chart again and rebuilds Src with the current position and length
        // codes. During auto-update a failure only switches auto-update off; otherwise the user is
        // told. In both cases further updates are disabled for this window.
        if (!GetChartData() || !GetSrc())
        {
            if (AutoUpdateData) AutoUpdateData = false;
            else MBox(this, "値を更新できません。\r\n値が無効になったか、削除されました。", "周波数分析");
            btUpdateData.Enabled = false;
            tsmiAutoUpdateData.Enabled = false;
            ufWellaRex.TipA.bUnsetTooltip(btUpdateData);
            ufWellaRex.TipA.Hide();
            return;
        }

        SetTsiPos();
        SetTsiLen();
        SetChartColor(false);
        UpdateView();
    }

    private void cxLogCheckedChanged(object sender, EventArgs e)
    {
        // Only the log flag changes, so the limits are saved under the state before the change
        // (!ckNew) and loaded from the new one.
        var dfPos = FreqDomain;
        var ckNew = cxLog.Checked;
        SaveAndSetScaleValue(dfPos, dfPos, !ckNew, ckNew);
        UpdateView();
    }

    private void cmWinFuncSelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateView();
    }

    private void pnChartSizeChanged(object sender, EventArgs e)
    {
        // Skipped while minimized; otherwise the chart is bound to the panel again at its new
        // size.
        if (WindowState == FormWindowState.Minimized) return;
        Chart.SetControl(pnChart, true);
    }

    private void pnChartClick(object sender, EventArgs e)
    {
        tbChart.Focus(); // 前カーソルで前に戻れるように
    }

    private void ChartMouseMove(StripChartDbl chart, StripChart.EPos pos, int ix, StripChartDbl.CData data, double y)
    {
        // No points means nothing to show.
        int cnt = chart.DataCount;
        if (cnt == 0) return;

        var df = FreqDomain;
        string ValTxt(double val) => ValStr(val) + (df ? null : DataUnit);

        string st = null;
        Control co = chart.cntrl;
        switch (pos)
        {
            case StripChart.EPos.None:
                if (ufWellaRex.TipA.oOwner == null && ufWellaRex.TipA.oOwnerLast == co) ufWellaRex.TipA.Hide();
                break;
            case StripChart.EPos.Value:
                double valTime = data.Value0;
                // The chart's position becomes a sample or bin number as cnt + ix - 1. The
                // frequency view multiplies it by FreqStep and the time view by the interval.
                // Example: interval 2 s and n 45 give 90 s, and because that is over 60 s, 1.5 m
                // is added.
                var n = cnt + ix - 1;
                string valFD;
                if (df)
                {
                    var freq = FreqStep() * n;
                    valFD = ValStrHz(freq) + " (" + ValStr(1 / freq) + " s)";
                }
                else
                {
                    var time = DataInterval * n;
                    valFD = $"{n} ({ValStr(time)} s" + (time > 60 ? ", " + ValStr(time / 60) + " m" : null) + ")";
                }

                // Shows the point's stored value, then in brackets the value at the pointer height
                // y; the unit is added only in the time view.
                st = ValTxt(valTime) + " (" + ValTxt(y) + ")\r\n" + valFD;

                // Only time-view points carry DaInfo text in Tag; spectrum points have none.
                string dt = (string)data.Tag;
                if (!string.IsNullOrEmpty(dt)) st += "\r\n" + dt;
                break;
            case StripChart.EPos.Leave: // 領域外
                if (ufWellaRex.TipA.oOwner == null && ufWellaRex.TipA.oOwnerLast == co) ufWellaRex.TipA.Hide();
                break;
            default: break;

        }
        if (st == null) return;

        ufWellaRex.ShowTipValue(co, st);
    }

    private void CmFilterSelectedIndexChanged(object sender, EventArgs e)
    {
        if (IgnoreEvent) return; // ResetSettings で自動で起こる。ResetSettings 側から更新する。
        var cm = (ComboBox)sender;
        bool low = cm == cmCutLow; // なら、低域除去
        int ix = cm.SelectedIndex;
        // Both combos share one CFilter on cmCutLow.Tag. It keeps the chosen frequencies rather
        // than indices, so SetFilter can find them again after the step changes.
        var cf = (CFilter)cmCutLow.Tag;
        // Low item k stands for FreqStep*(k-1) and high item k for FreqStep*k, matching the labels
        // SetFilter writes. Index 0 stores NaN, meaning no removal.
        if (low)
            cf.FreqLow = ix == 0 ? double.NaN : cf.FreqStep * (ix - 1);
        else
            cf.FreqHigh = ix == 0 ? double.NaN : cf.FreqStep * ix;

        // Low index L removes bins 0..L-1 and high index H removes bins from H upward. Once L
        // reaches H the two bands cover every bin: equality shows "＝" and anything beyond shows
        // "＞". Example: L 5 and H 5 give "＝". FilterError tints pnFilter through
        // SetFilter.
        int ixL = cmCutLow.SelectedIndex;
        int ixH = cmCutHigh.SelectedIndex;
        string st = null;
        if (ixL > 0 && ixH > 0)
        {
            int ixH2 = ixH;
            st = ixL > ixH2 ? "＞" : ixL == ixH2 ? "＝" : null;
        }

        FilterError = null != st;
        laFilter.Text = st;
        UpdateView();
    }

    private void laFilterMouseDown(object sender, MouseEventArgs e) // (-- = 除去しない)なら MouseDown で無効にする
    {
        var f1 = cmCutLow.SelectedIndex <= 0;
        var f2 = cmCutHigh.SelectedIndex <= 0;
        bool none = f1 && f2;
        if (IgnoreEvent || (Filter && none)) return;

        var bt = e.Button;
        var key = ModifierKeys;

        // A middle click with a band selected resets both combos to "none", and their change
        // handler redraws. A left click toggles whether the selected bands are applied.
        if (Filter && !none && bt == MouseButtons.Middle)
        {
            cmCutLow.SelectedIndex = 0; cmCutHigh.SelectedIndex = 0;
        }
        else if (bt == MouseButtons.Left)
        {
            Filter = !Filter;
            UpdateView();
        }
    }

    private void ufFourierActivated(object sender, EventArgs e)
    {
        // Latest is the last activated window. New windows copy size and settings from it, and
        // CloseAll lets only it save.
        Latest = this;
    }

    private void ufFourierFormClosing(object sender, FormClosingEventArgs e)
    {
        loFourier.Remove(this);

        if (CFourier.Tip)
        {
            SetToolTip(false);
            ufWellaRex.TipA.Hide();
        }

        if (Latest == this) Latest = null;
        if (IgnoreEvent) return; //  以下は ResetSettings または 新しい画面が自動ですぐにある Close で乱れないため。
        // When the window is maximized or minimized, the restore bounds are saved, so the next
        // first window opens at a normal size. The seconds settings are saved only as flags that
        // say whether seconds mode was in use.
        CFourier.Bounds = (WindowState == FormWindowState.Normal ? Bounds : RestoreBounds);
        CFourier.ValueDigit = ValueDigit;
        CFourier.DaLenSec = DaLenSec >= 0;
        CFourier.DaPosSec = DaPosSec >= 0;
        CFourier.ChartColorOrg = ChartColorOrg;
    }

    private void ufFourierShown(object sender, EventArgs e)
    {
        // Runs once the handle exists, which SetUSERDATA needs.
        ufWellaRex.SetPnDoubleBuffered(pnChart);
        WellaRex.SetUSERDATA(Handle, EUserData.ufFourier);
    }

    // ******************************************************************************** internal
    internal bool ChartFourier(IWin32Window owner, StripChart chart, int num, string name, string unit, bool full, int interval, double dCoef) // チャートはデータ保護されているのでそのまま参照を保持する。
    {
        // Returns false without showing the window when the source chart is empty or no slice can
        // be built.
        if (chart.DataCount == 0) return false;

        DataChart = chart;

        DataName = name;
        DataNum = num;
        DataUnitArg = unit;
        DataUnit = string.IsNullOrEmpty(unit) ? null : (" " + unit);
        DataFull = full;
        // The interval arrives in milliseconds; for example, 500 becomes 0.5 s.
        DataInterval = interval * 0.001; // ミリ秒 → 秒
        DataCoef = dCoef;
        // A new analysis always starts at the head with all values.
        DaPos = 0; DaLen = 0;
        if (!GetChartData() || !GetSrc()) return false;

        SetTsiPos();
        SetTsiLen();

        Text = DataName + " 周波数分析";
        // Band removal is applied by default whenever a band is selected.
        Filter = true;
        SetChartColor(false);
        UpdateView();

        tbChart.Focus(); // 上方向キーで戻れる。指定の記憶は残らないが。

        // With CFourier.Indep set, the window is shown without an owner.
        if (CFourier.Indep) Show();
        else Show(owner);

        return true;
    }

    // ******************************************************************************** private
    private void UpdateView()
    {
        if (!Enabled) return; // ResetSettings で最後に Enabled = true にした時、UpdateView が有効扱いになるように。

        // SetFilter runs first because it may rebuild the removal lists and their selections for
        // the current sample count, and the indices below are read after that.
        SetFilter(false);

        // FFT uses only the largest power of two that fits, so 1000 samples give 512. FT uses
        // every sample.
        int cntS = Fft ? FftLen(Src.Length) : Src.Length;
        // Only bins 0..cntS/2 are drawn, from DC to half the sampling rate; for example, 512
        // samples give 257 bins.
        int cntM = cntS / 2 + 1; // パワースペクトルのように使うので。
        // Combo index minus one, so -1 means no band is selected.
        int ixL = cmCutLow.SelectedIndex - 1; // 0 が 未選択なので
        int ixH = cmCutHigh.SelectedIndex - 1;
        bool flL = (ixL >= 0);
        bool flH = (ixH >= 0);

        Complex[] dataT;
        Complex[] dataF = null;
        int i;
        // With a band selected, the window function is ignored (cmWinFunc is disabled then) and an
        // unwindowed copy is used.
        if (flL || flH)
        {
            // 除去データ（一度 FFT する）が必要
            dataT = WindowFunc(EWinFunc.None, Src, cntS);
            if (Filter)
            {
                // FFT する
                dataF = Fft ? FastFourierTrans(false, dataT) : FourierTrans(false, dataT);
                // Low removal zeros bins 0..ixL and high removal zeros bins from ixH+1 upward,
                // each together with the mirrored bins cntS-i of the upper half.
                if (flL) for (i = 0; i <= ixL; i++) { dataF[i] = 0; if (i > 0) dataF[cntS - i] = 0; }
                if (flH) for (i = ixH + 1; i <= cntS - ixH - 1; i++) dataF[i] = 0;

                if (!FreqDomain)
                {
                    // Inverse transform back to samples; only the real part is drawn below.
                    dataT = Fft ? FastFourierTrans(true, dataF) : FourierTrans(true, dataF); // dataT <= dataF
                }
            }
            else if (FreqDomain)
            {
                dataF = Fft ? FastFourierTrans(false, dataT) : FourierTrans(false, dataT);
            }
        }
        else if (FreqDomain)
        {
            // 窓関数が必要
            dataT = WindowFunc(WinFunc, Src, cntS);
            // The windowed samples go through the chosen transform, FFT or FT.
            dataF = Fft ? FastFourierTrans(false, dataT) : FourierTrans(false, dataT);
        }
        else
        {
            // 時間表示なら、窓関数だけ
            dataT = WindowFunc(WinFunc, Src, cntS);
        }

        if (FreqDomain)
        {
            DstData = new StripChartDbl.CData[cntM];
            for (i = 0; i < cntM; i++)
            {
                var d = dataF[i];
                // Each bin's magnitude |X|; the log view stores its log10 instead.
                var val = Math.Sqrt(d.Real * d.Real + d.Imaginary * d.Imaginary);
                DstData[i] = new StripChartDbl.CData { Value0 = cxLog.Checked ? Math.Log10(val) : val };
            }
        }
        else
        {
            DstData = new StripChartDbl.CData[cntS];
            for (i = 0; i < cntS; i++)
            {
                var val = dataT[i].Real;
                // DaInfo has one entry per Src sample, and cntS never exceeds Src.Length.
                DstData[i] = new StripChartDbl.CData { Value0 = val, Tag = DaInfo[i] };
            }
        }

        DstDataSorted = false;

        var width = Chart.BorderWidth * 2 + DstData.Length; // 右端の無駄な空きを無くす為
        if (width != pnChart.Width)
        {
            // 再配置関連がちゃんと働くようにダミートグルしてから位置を左上にセットし、さらに正確なサイズを設定する。
            pnBase.AutoScroll = false;
            pnBase.AutoScroll = true;
            pnChart.Location = new Point(0, 0);
            pnChart.Width = width;
        }

        Chart.Clear(true, false, false, false);
        foreach (var data in DstData) Chart.UpdateData(data);
        // The min, max and average of the points just loaded drive the automatic limits and the
        // summary labels.
        Chart.GetMinMaxAve(0, false, false, out var min, out var max, out var ave);
        // An automatic log minimum keeps at most Chart.ScaleDiv decades below the maximum.
        // Example: max 2 and min -10 with ScaleDiv 4 give a lower limit of -2; with min 0 the
        // limit stays 0.
        var valScaleMin = ScaleMin.HasValue ? ScaleMin.Value : (FreqDomain && cxLog.Checked) ? Math.Max(min, max - Math.Abs(Chart.ScaleDiv)) : min;
        var valScaleMax = ScaleMax.HasValue ? ScaleMax.Value : max;
        Chart.SetScale(valScaleMin, valScaleMax);
        // An automatic limit shows its value in the label, while a fixed limit keeps the text set
        // when it was entered.
        void LaScaleTextAndVisible(Label la, double? sc, double va)
        {
            // 自動であれば、両端の値表示
            if (!sc.HasValue) la.Text = ScaleText(va);
            // 表示するか
            la.Visible = (CFourier.ShowScale != EShowScale.No) && (la.Right <= pnChart.Width); // グラフからはみ出るなら表示しない
        }
        LaScaleTextAndVisible(laMin, ScaleMin, valScaleMin);
        LaScaleTextAndVisible(laMax, ScaleMax, valScaleMax);
        Chart.RedrawChart();

        var ckLg = (FreqDomain && cxLog.Checked ? ", Log10" : null);
        // Summary line: unit, log marker, a discontinuity mark, date of the first kept sample,
        // samples used over samples read, full-data mark and interval.
        laA.Text = $"単位 {DataUnitArg}{ckLg}, {(DaSep ? "不連続, " : null)}最古 {DaDate:M/d HH:mm:ss}, " +
                  $"値数 {cntS}/{DataLength}{(DataFull ? "全" : null)}, 間隔 {ValStr(DataInterval)} s";

        laA.BackColor = DaSep ? ufWellaRex.ColorWarning : laB.BackColor;

        ChartMin = ValStr(min);
        ChartMax = ValStr(max);
        // The frequency view adds the frequency step and the highest frequency, which is half the
        // sampling rate: an interval of 0.5 s gives 1 Hz.
        laB.Text = "最小 " + ChartMin + ", 最大 " + ChartMax +
            (FreqDomain ? null : ", 平均 " + ValStr(ave)) +
            (FreqDomain ? ", F分解能 " + ValStrHz(FreqStep()) + ", F最大 " + ValStrHz(1 / (DataInterval) / 2) : null);
    }

    /// <summary>
    /// Largest power of two not above len, found by truncating log2: 1000 gives 9.97, then 9, then
    /// 512; 1024 stays 1024.
    /// </summary>
    private static int FftLen(int len) => (int)Math.Pow(2, (int)(Math.Log(len) / Math.Log(2)));

    private static Complex[] WindowFunc(EWinFunc win, Complex[] data, int len)
    {
        var da = new Complex[len];
        // Copies the first len samples into a new array, so Src itself is never handed to a window
        // function. None returns the plain copy; every other value applies the matching window to
        // the copy.
        Array.Copy(data, da, len);
        switch (win)
        {
            case EWinFunc.Hamming: Hamming(da); break;
            case EWinFunc.Hanning: Hanning(da); break;
            case EWinFunc.Blackman: Blackman(da); break;
            case EWinFunc.FlatTop: FlatTop(da); break;
        }
        return da;
    }

    // 窓関数 (data をそのまま変更する)
    internal static void Hanning(Complex[] data) => WinCos(data, 0.5, 0.5);
    internal static void Hamming(Complex[] data) => WinCos(data, 0.54, 0.46);
    internal static void Blackman(Complex[] data) => WinCos(data, 0.42, 0.5, 0.08);
    internal static void FlatTop(Complex[] data) => WinCos(data, 0.21557895, 0.41663158, 0.277263158, 0.083578947, 0.006947368);

    /// <summary>
    /// Multiplies sample n of N by the sum over k of (-1)^k a[k] cos(2πkn/(N-1)).
    /// </summary>
    private static void WinCos(Complex[] data, params double[] a)
    {
        int n1 = data.Length - 1;
        for (int n = 0; n <= n1; n++)
        {
            double w = 0;
            for (int k = 0; k < a.Length; k++) w += (k % 2 == 0 ? a[k] : -a[k]) * Math.Cos(2 * Math.PI * k * n / n1);
            data[n] *= w;
        }
    }

    /// <summary>
    /// Discrete Fourier transform of any length. The forward transform is divided by the length,
    /// so bin 0 is the mean and the bins keep the unit of the data; the inverse gives the samples
    /// back.
    /// </summary>
    internal static Complex[] FourierTrans(bool inverse, Complex[] data)
    {
        int len = data.Length;
        var tw = new Complex[len];
        for (int m = 0; m < len; m++) tw[m] = Complex.FromPolarCoordinates(1, (inverse ? 2 : -2) * Math.PI * m / len);
        var res = new Complex[len];
        for (int k = 0; k < len; k++)
        {
            Complex sum = Complex.Zero;
            for (int n = 0; n < len; n++) sum += data[n] * tw[(int)((long)k * n % len)];
            res[k] = inverse ? sum : sum / len;
        }
        return res;
    }

    /// <summary>
    /// Radix-2 FFT; the length must be a power of two. Same scaling as FourierTrans.
    /// </summary>
    internal static Complex[] FastFourierTrans(bool inverse, Complex[] data)
    {
        int len = data.Length;
        var a = new Complex[len];
        // Copies in bit-reversed order: j counts i with its bits reversed.
        for (int i = 0, j = 0; i < len; i++)
        {
            a[j] = data[i];
            for (int b = len >> 1; b > 0 && (j ^= b) < b; b >>= 1) { }
        }
        for (int size = 2; size <= len; size <<= 1)
        {
            int h = size / 2;
            var wn = Complex.FromPolarCoordinates(1, (inverse ? 2 : -2) * Math.PI / size);
            for (int s = 0; s < len; s += size)
            {
                Complex w = Complex.One;
                for (int k = 0; k < h; k++, w *= wn)
                {
                    var u = a[s + k];
                    var t = w * a[s + k + h];
                    a[s + k] = u + t;
                    a[s + k + h] = u - t;
                }
            }
        }
        if (!inverse) for (int i = 0; i < len; i++) a[i] /= len;
        return a;
    }

    /// <summary>
    /// The removal lists hold len/2 bands after a leading "none" item. They are rebuilt only when
    /// forced, on first use, when the frequency step changes or when the sample count changes;
    /// otherwise only enabling and colours are refreshed.
    /// </summary>
    private void SetFilter(bool force)
    {
        int len = Fft ? FftLen(Src.Length) : Src.Length;
        int cnt = len / 2;
        var fStep = FreqStep();

        var cf = (CFilter)cmCutLow.Tag;
        if (force || cf == null || cf.FreqStep != fStep || cmCutHigh.Items.Count != cnt + 1)
        {
            var cms = new ComboBox[] { cmCutLow, cmCutHigh };
            foreach (var cm in cms)
            {
                bool low = (cm == cmCutLow);
                var items = new List<string>();
                items.Add(cm == cmCutLow ? "低域除去しない" : "高域除去しない");
                for (int i = 0; i < cnt; i++)
                {
                    // Low item i (after "none") is fStep*i, starting at DC; high item i is
                    // fStep*(i+1).
                    var freq = fStep * (cm == cmCutLow ? i : (i + 1));
                    // Each frequency is followed by its period 1/freq.
                    items.Add(ValStrHz(freq) + ", " + ValStr(1 / freq) + " s");
                }
                var col = cm.Items;
                col.Clear();
                col.AddRange(items.ToArray());

                int ix = 0;
                if (cf != null)
                {
                    var freq = low ? cf.FreqLow : cf.FreqHigh;
                    // Selects the stored frequency on the new step, rounding to the nearest item
                    // and clamping to the last one. Example: FreqLow 0.02 Hz with a new step of
                    // 0.01 Hz gives round(2)+1 = index 3, the item labelled 0.02 Hz.
                    if (!double.IsNaN(freq)) ix = Math.Min((int)Math.Round(freq / fStep) + (low ? 1 : 0), col.Count - 1);
                }

                // Setting SelectedIndex fires CmFilterSelectedIndexChanged, which would redraw
                // halfway through the rebuild. IgnoreEvent is raised around it and then restored
                // to its earlier value.
                var igS = IgnoreEvent;
                IgnoreEvent = true;
                cm.SelectedIndex = ix;
                IgnoreEvent = igS;
            }

            // The first call creates the store with NaN for both bands, meaning no removal.
            if (cf == null)
            {
                cf = new CFilter { FreqLow = double.NaN, FreqHigh = double.NaN };
                cmCutLow.Tag = cf;
            }
            cf.FreqStep = fStep;
        }

        pnFilter.BackColor = Filter && FilterError ? ufWellaRex.ColorWarning : this.BackColor;
        cmCutLow.Enabled = Filter;
        cmCutHigh.Enabled = Filter;
        laFilter.ForeColor = Filter ? laB.ForeColor : Color.Gray;
        // Window functions apply only when no band is selected, matching the branches in
        // UpdateView.
        cmWinFunc.Enabled = cmCutLow.SelectedIndex == 0 && cmCutHigh.SelectedIndex == 0;

    }

    private string ValStr(double val) => val.ToString(ValueFormat);

    /// <summary>
    /// Values below 0.1 Hz are shown in mHz. 0 Hz follows the step, so the DC entry uses the same
    /// unit as its neighbours. Example: 0.05 Hz prints as 50 mHz.
    /// </summary>
    private string ValStrHz(double hz) => (hz < 0.1 && hz != 0) || (hz == 0 && FreqStep() < 0.1) ? (hz * 1000).ToString(ValueFormat) + " mHz" : hz.ToString(ValueFormat) + " Hz";

    /// <summary>
    /// Builds tab-separated text: a 1-based index, the time in seconds or the frequency with its
    /// period, the value, and the point's info with line breaks turned into commas. A final line
    /// repeats the name and both summary labels, plus the removal bands when removal is on. It
    /// reads Chart.Data, so it copies exactly what is drawn.
    /// </summary>
    private bool CopyChartData()
    {
        var sb = new StringBuilder();
        var df = FreqDomain;
        var st = FreqStep();
        for (int i = 0; i < Chart.DataCount; i++)
        {
            int n = i + 1;
            var data = Chart.Data[i];
            string st2;
            if (df)
            {
                var hz = st * i;
                st2 = $"{n}\t{ValStrHz(hz)} ({ValStr(1 / hz)} s)";
            }
            else
            {
                st2 = $"{n}\t{ValStr(DataInterval * i)} s";
            }
            sb.Append((sb.Length == 0 ? null : "\r\n") + st2 + "\t" + ValStr(data.Value0));

            string tgS = (string)data.Tag;
            if (!string.IsNullOrEmpty(tgS)) sb.Append("\t").Append(string.Join(", ", tgS.Split(new[] { "\r\n" }, StringSplitOptions.None)));
        }
        sb.Append((sb.Length == 0 ? null : "\r\n") + DataName + ", " + laA.Text + ", " + laB.Text);

        if (Filter)
        {
            var ixL = cmCutLow.SelectedIndex;
            var ixH = cmCutHigh.SelectedIndex;

            if (ixL > 0) sb.Append(", 低域除去 " + ValStrHz(st * (ixL - 1)));
            if (ixH > 0) sb.Append(", 高域除去 " + ValStrHz(st * ixH));
        }

        bool ok = false;
        try
        {
            sb.Append("\r\n"); // 最後にも改行
            Clipboard.SetText(sb.ToString());
            ok = true;
        }
        catch { }
        return ok;
    }

    private double FreqStep()
    {
        var cnt = Fft ? FftLen(Src.Length) : Src.Length;
        // Example: FT with 1001 samples uses 1000, so a 1 s interval gives a 0.001 Hz step. FFT
        // with 1000 samples uses 512, giving 1/512 Hz.
        if (cnt % 2 != 0) cnt--; // 変換前と後でピッチをそろえるため変換後の個数は偶数に
        return 1 / (DataInterval) / cnt;
    }

    private void SetToolStripMenu()
    {
        // 位置（先頭、中央、末尾、指定）
        tsmiPos.Tag = tsmiPos.Text.Split(new char[] { ' ' }, 2);
        tsmiPos.DropDownItemClicked += new ToolStripItemClickedEventHandler((s, e) =>
        {
            var itm = e.ClickedItem;
            // Head, centre and tail map to the codes 0, -1 and -2. Any other item keeps DaPos, and
            // the handler returns without doing anything.
            int pd = itm == tsmiHead ? 0 : itm == tsmiCenter ? -1 : itm == tsmiTail ? -2 : DaPos; // 指定時は変化なしを default とする。
            if (pd == DaPos) return;

            DaPos = pd;
            // GetSrc shows its own message when the slice is too short.
            if (!GetSrc()) return;

            UpdateView();
            SetTsiPos();
        });

        // 値数（すべて、1/2～1/5、指定）
        tsmiLen.Tag = tsmiLen.Text.Split(new char[] { ' ' }, 2);
        tsmiLen.DropDownItemClicked += new ToolStripItemClickedEventHandler((s, e) =>
        {
            var itm = e.ClickedItem;
            int len = DaLen;
            // All and 1/2 to 1/5 map to 0 and -2 to -5 for DaLength; any other item keeps DaLen.
            DaLen = (itm == tsmiLenAll) ? 0 : (itm == tsmiLen2) ? -2 : (itm == tsmiLen3) ? -3 : (itm == tsmiLen4) ? -4 : (itm == tsmiLen5) ? -5 : DaLen;
            if (DaLen == len) return;

            cmsMenu.Close();
            if (!GetSrc()) return;

            UpdateView();
            SetTsiLen();
        });

        // Enter in either menu text box applies a typed position or length. A trailing s or 秒
        // means seconds and m or 分 means minutes (times 60). Without a suffix the text must be a
        // whole number; thousands separators and a sign are allowed, so the negative menu codes
        // can be typed too.
        void TsTbKeyPress(object sndr, KeyPressEventArgs ea)
        {
            if (ea.KeyChar != '\r') return;
            cmsMenu.Close();
            ea.Handled = true;

            var tstb = (ToolStripTextBox)sndr;

            string ItemName(ToolStripItem tsi)
            {
                string tx = tsi.OwnerItem.Text;

                int p = tx.IndexOf('：');
                if (p == -1) p = tx.IndexOf(' ');
                if (p != -1) tx = tx.Substring(0, p);

                return tx;
            }

            bool isPos = tstb == tstbPos;
            string st = tstb.Text.Trim();
            int len2 = st.Length - 1;
            bool isSec = false;
            bool isMin = false;
            // Only text of two or more characters is checked for a unit suffix.
            if (len2 > 0)
            {
                var ch = st[len2];
                isSec = (ch == 's' || ch == '秒');
                if (!isSec) isMin = (ch == 'm' || ch == '分');
            }
            bool secmin = isSec || isMin;
            var str = secmin ? st.Substring(0, len2) : st;

            bool ok = false;
            int val = 0; double vald = 0;
            if (secmin)
            {
                ok = double.TryParse(str, System.Globalization.NumberStyles.Float, null, out vald);
                if (isMin) vald *= 60;
            }
            else
            {
                ok = int.TryParse(st, System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign, null, out val);
            }

            if (!ok)
            {
                MBox("「" + ItemName(tstb) + "」の値を読み取れません。" + "\r\n\r\n入力された値: " + st);
                return;
            }

            // Seconds become a sample count through the interval. Example: interval 0.5 s and "2m"
            // give 120 s and 240 samples.
            int val2 = secmin ? (int)(Math.Round(vald / DataInterval)) : 0;
            if (isPos)
            {
                // A count may be -2 up to DataLength-1, which covers the head, centre and tail
                // codes; seconds must land inside the data.
                if (secmin ? (val2 < 0 || val2 >= DataLength) : (val < -2 || val >= DataLength))
                {
                    MBox("「" + ItemName(tstb) + "」の値が範囲外です。" + "\r\n\r\n入力された値: " + st);
                    return;
                }
                // DaPosSec keeps the typed seconds so the menu keeps showing seconds; -1 puts the
                // menu back into counts.
                DaPos = secmin ? (int)(vald / DataInterval) : val;
                DaPosSec = secmin ? vald : -1;
                SetTsiPos();
            }
            else
            {
                // A count may be -5 to -2, 0, or a value up to DataLength. Seconds must give at
                // least cnDataLenMin samples and no more than the data holds.
                if (secmin ? (val2 < cnDataLenMin || val2 > DataLength) : (val < -5 || val == -1 || val > DataLength))
                {
                    MBox("「" + ItemName(tstb) + "」の値が範囲外です。" + "\r\n\r\n入力された値: " + st);
                    return;
                }
                DaLen = secmin ? val2 : val;
                DaLenSec = secmin ? vald : -1;
                SetTsiLen();
            }

            if (!GetSrc()) return;
            UpdateView();
        }
        tstbPos.KeyPress += new KeyPressEventHandler(TsTbKeyPress);
        tstbLen.KeyPress += new KeyPressEventHandler(TsTbKeyPress);

        // 値桁数（2～5）
        for (int i = 2; i <= 5; i++)
        {
            // Builds items for 2 to 5 digits with access keys A to D; each Tag holds its digit
            // count.
            var str = $"{i} 桁 (&{"ABCDE"[i - 2]})";
            var tsmi = new ToolStripMenuItem { Text = str, Checked = i == ValueDigit, Tag = i };
            tsmiDigit.DropDownItems.Add(tsmi);
        }

        tsmiDigit.Tag = tsmiDigit.Text.Split(new char[] { ' ' }, 2);
        tsmiDigit.DropDownItemClicked += new ToolStripItemClickedEventHandler((s, e) =>
        {
            var ix = ValueDigit;
            ValueDigit = (int)e.ClickedItem.Tag;
            if (ValueDigit == ix) return;

            // The removal labels hold formatted frequencies, so SetFilter(true) rebuilds them with
            // the new format.
            SetTsiDigitAndFormat(); SetFilter(true); UpdateView();
        });
        SetTsiDigitAndFormat(); // 初期化

        SetTsmiScale();

        // ChartColorOrg
        tsmiChartColorOrg.Checked = ChartColorOrg;

        // Indep
        tsmiIndep.Checked = CFourier.Indep;

        // Freq
        tsmiFreq.Checked = CFourier.Freq;

        // Tip
        tsmiTip.Checked = CFourier.Tip;

        cmsMenu.ItemClicked += new ToolStripItemClickedEventHandler((s, e) =>
        {
            var itm = e.ClickedItem;
            var key = ModifierKeys;

            if (itm == tsmiAutoUpdateData)
            {
                AutoUpdateData = !AutoUpdateData_;
            }
            else if (itm == tsmiShowLarge)
            {
                cmsMenu.Close();
                ShowLarge();
            }
            else if (itm == tsmiScale)
            {
                // 最小、最大をメッセージボックスで入力して指定
                string st = "グラフのスケールを“最小、最大”で入力します。\r\n" +
              $"（参考）値の最小、最大は {ChartMin}, {ChartMax} です。\r\n\r\n" +
                      "空白にすると自動（値の最小、または、最大）です。\r\n" +
                      "スケールは、時間、周波数、対数、で個別に保持されます。"
                      ;
                // The box's text field starts with the current limits. MBoxTbSetClosing parses and
                // applies the input when OK is pressed, and keeps the box open on bad input.
                if (MBox(new MBData
                {
                    Owner = this,
                    Msg = st,
                    Title = Text,
                    Btns = MBBtns.OKCancel,
                    Icon = MBIcon.None,
                    Dlg = MBoxTbSetClosing,
                    TBox = ScaleText(ScaleMin) + "、" + ScaleText(ScaleMax)
                }) == DialogResult.OK)
                {
                    UpdateView();
                    SetTsmiScale();
                }
            }
            else if (itm == tsmiShowScale)
            {
                var bfSS = CFourier.ShowScale;
                // A plain click toggles between hidden and transparent labels; Shift toggles
                // between opaque and transparent.
                CFourier.ShowScale =
                 key == Keys.Shift ?
                  // 背景不透明なら透明、それ以外なら不透明に。
                  (CFourier.ShowScale == EShowScale.Normal ? EShowScale.BgTransp : EShowScale.Normal) :
                  // 非表示なら透明で表示、それ以外なら非表示に。
                  (CFourier.ShowScale == EShowScale.No ? EShowScale.BgTransp : EShowScale.No);

                if (CFourier.ShowScale != bfSS)
                {
                    SetLaScale();
                    SetTsmiScale();
                    UpdateView(); // もしチャートからはみ出てたら、スケールの非表示が必要になるので。
                }
            }
            else if (itm == tsmiChartColorOrg)
            {
                ChartColorOrg = !ChartColorOrg;
                tsmiChartColorOrg.Checked = ChartColorOrg;
                // Applies the new colours and redraws the chart at once.
                SetChartColor(true);
            }
            else if (itm == tsmiIndep)
            {
                CFourier.Indep = !CFourier.Indep;
                SetTsmiIndepAndClearOwnerFourierStatisticsIf();
            }
            else if (itm == tsmiFreq)
            {
                CFourier.Freq = !CFourier.Freq;
                SetTsmiFreq();
            }
            else if (itm == tsmiTip)
            {
                CFourier.Tip = !CFourier.Tip;
                SetToolTipFourierStatistics();
            }
            else if (itm == tsmiReset)
            {
                cmsMenu.Close();
                // Shift also resets the settings shared by all windows, and Ctrl also resets the
                // window size.
                ResetSettings(key.HasFlag(Keys.Shift), key.HasFlag(Keys.Control));
            }
            else if (itm == tsmiHelp)
            {
                cmsMenu.Close();
                WellaRex.ShowHelp("ufFourier");
            }
        });
    }
    /// <summary>
    /// Parses the input while the box is closing, so invalid text can cancel the close and the user
    /// can correct it. The accepted form is "min、max"; the full-width comma also works, and so does
    /// an ASCII comma when neither appears. An empty side or 自動 means automatic, and empty text
    /// clears both. Example: "、50" keeps the minimum automatic and fixes the maximum at 50.
    /// </summary>
    private void MBoxTbSetClosing(MsgBoxA mb)
    {
        mb.FormClosing += (sndr, ea) =>
        {
            if (mb.DialogResult != DialogResult.OK) return;

            string tx = mb.tbMsg.Text;
            var er = false;

            if (tx == "")
            {
                ScaleMin = ScaleMax = null;
            }
            else
            {
                var sp = tx.Split(new char[] { '、', '，' }); // , は . が多く間違いやすい
                if (sp.Length == 1) sp = tx.Split(new char[] { ',' });
                // Exactly two parts are required.
                if ((er = sp.Length != 2) == false)
                {
                    var sp0 = sp[0];
                    if (string.IsNullOrEmpty(sp0) || sp0 == "自動")
                    {
                        ScaleMin = null;
                    }
                    else
                    {
                        er = !double.TryParse(sp0, out double val);
                        if (!er) ScaleMin = val;
                    }

                    if (!er)
                    {
                        sp0 = sp[1];
                        if (string.IsNullOrEmpty(sp0) || sp0 == "自動")
                        {
                            ScaleMax = null;
                        }
                        else
                        {
                            er = !double.TryParse(sp0, out double val);
                            if (!er) ScaleMax = val;
                        }
                    }

                    if (!er)
                    {
                        // An automatic side is checked against the chart's current scale value, so
                        // a fixed minimum above the current automatic maximum is rejected.
                        var min = ScaleMin == null ? Chart.ScaleMin : ScaleMin.Value;
                        var max = ScaleMax == null ? Chart.ScaleMax : ScaleMax.Value;
                        er = min >= max;
                    }
                }
            }

            if (er)
            {
                MBox(mb, "入力が不正です。修正してください。");
                ea.Cancel = true;
            }
            else
            {
                // Label borders and text are updated before the redraw, so fixed limits show their
                // typed value.
                SetLaScale();

                if (ScaleMin != null) laMin.Text = ScaleText(ScaleMin.Value);
                if (ScaleMax != null) laMax.Text = ScaleText(ScaleMax.Value);
                UpdateView();
            }
        };
    }

    /// <summary>
    /// Pushes CFourier.Tip to every open analysis and statistics window.
    /// </summary>
    internal static void SetToolTipFourierStatistics()
    {
        foreach (var fo in ufFourier.loFourier) { fo.SetToolTip(CFourier.Tip); fo.tsmiTip.Checked = CFourier.Tip; }
        foreach (var st in ufStatistics.loStatistics) { st.SetToolTip(CFourier.Tip); }
    }

    /// <summary>
    /// Turning Indep on detaches every open analysis and statistics window from its owner at once;
    /// turning it off only updates the check marks. Mono moves a form whose owner is cleared under
    /// its hidden foster window; a new handle puts it back on the screen.
    /// </summary>
    internal static void SetTsmiIndepAndClearOwnerFourierStatisticsIf() // CFourier.Indep 変更時
    {
        foreach (var fo in ufFourier.loFourier) { if (CFourier.Indep) { fo.Owner = null; if (Util.bMono) fo.RecreateHandle(); } fo.tsmiIndep.Checked = CFourier.Indep; }
        foreach (var ss in ufStatistics.loStatistics) if (CFourier.Indep) { ss.Owner = null; if (Util.bMono) ss.RecreateHandle(); }
    }

    /// <summary>
    /// Uses either the source chart's colours or the fixed defaults. For a two-series source, the
    /// foreground follows the analysed series: series 0 and 1 take their own colour, and the summed
    /// series takes the default.
    /// </summary>
    private void SetChartColor(bool redraw)
    {
        Chart.BackColor = ChartColorOrg ? DataChart.BackColor : ChartBgDef;
        Chart.ForeColor = ChartColorOrg ? (!DataChart.DblData ? DataChart.ForeColor : DataNum == 0 ? DataChart.ForeColor0 : DataNum == 1 ? DataChart.ForeColor1 : ChartFgDef) : ChartFgDef;
        Chart.HotColor = ChartColorOrg ? (DataChart.HotColor) : ChartHotDef;
        if (redraw) Chart.RedrawChart();
    }

    private void SetTsiPos()
    {
        bool sec = DaPosSec >= 0;
        var interval = DataInterval;
        int len = DataLength;
        if (sec)
        {
            // In seconds mode, head, centre and tail are expressed in seconds from the current
            // length. Example: 1000 samples at 1 s with a 200 s length give 400 s for centre and
            // 800 s for tail; a typed position keeps its seconds.
            if (DaLenSec > 0) DaPosSec = DaPos == 0 ? 0 : DaPos == -1 ? (interval * len - DaLenSec) / 2 : DaPos == -2 ? interval * len - DaLenSec : DaPosSec;
            else
            {
                // Without a seconds length, the sample length is used, and (len - day)/2 is
                // integer division before the multiplication by the interval.
                int day = DaLength(DaLen);
                DaPosSec = DaPos == 0 ? 0 : DaPos == -1 ? (len - day) / 2 * interval : DaPos == -2 ? (len - day) * interval : DaPosSec;
            }
        }

        var st = sec ? ValStr(DaPosSec) + " s" : null;
        var text = (string[])tsmiPos.Tag;
        tsmiPos.Text = text[0] + "：" + (DaPos == 0 ? "先頭" : DaPos == -1 ? "中央" : DaPos == -2 ? "末尾" : sec ? st : $"{DaPos:#,0}") + " " + text[1];

        tsmiHead.Checked = DaPos == 0;
        tsmiCenter.Checked = DaPos == -1;
        tsmiTail.Checked = DaPos == -2;

        tstbPos.Text = sec ? st : $"{DaPos}";
    }

    private void SetTsiLen()
    {
        bool sec = DaLenSec >= 0;
        string LenC(int le) => sec ? ValStr(DataInterval * le) + " s" : $"{le:#,0}";

        int len = DaLength(DaLen);
        // In seconds mode, a length given as a code is expressed in seconds.
        if (sec && DaLen < 0) DaLenSec = DataInterval * len; // 元に戻すか初回にセット

        var text = (string[])tsmiLen.Tag;
        string strCk = null;

        int n = 0;
        // Walks the drop-down items in order until the first one that is not a menu item (the text
        // box). Item n gets the code 0 when n is 0 and -(n+1) otherwise, which gives all, 1/2,
        // 1/3, 1/4 and 1/5.
        while (true)
        {
            int d = n == 0 ? 0 : n + 1;
            var tsmi = tsmiLen.DropDownItems[n] as ToolStripMenuItem;
            if (tsmi == null) break;
            int i = n == 0 ? 0 : -(n + 1);
            int lenS = DaLength(i);
            string st = LenC(lenS);
            var sCk = n == 0 ? "すべて" : $"1/{d}";
            tsmi.Text = sCk + " (" + st + ") " + $" (&{"ABCDEF"[n]})";
            tsmi.Checked = DaLen == i;
            if (tsmi.Checked) strCk = sCk;
            // A fraction that would leave fewer than cnDataLenMin values cannot be chosen.
            tsmi.Enabled = lenS >= cnDataLenMin;
            n++;
        }

        if (DaLen > 0) strCk = LenC(DaLen);
        tsmiLen.Text = text[0] + "：" + strCk + " " + text[1];

        tstbLen.Text = LenC(DaLength(DaLen));

        // The position has no effect when the whole data is used, so its menu is disabled then.
        tsmiPos.Enabled = len < DataLength;
    }

    private bool GetSrc()
    {
        bool ckCoef = DataCoef != 1 && DataCoef != 0; // 「1」は 1 で割らない。元の値を保持する

        DaSep = false;

        var src = new List<Complex>();

        // Src と対応する情報
        DaInfo.Clear();

        int da = Math.Min(DaLength(DaLen), DataLength);
        var last = 0.0;
        // Example: 1000 values with DaLen -4 give da 250; centre then starts at 375 and tail at
        // 750.
        int st = DaPos == 0 ? 0 : DaPos == -1 ? (DataLength - da) / 2 : DaPos == -2 ? DataLength - da : DaPos;
        for (int offset = 0; offset < da && st + offset < DataLength; offset++)
        {
            int ix = st + offset;

            var tag = (CSCDataTag)(DataDbl_ ? DataDbl[ix].Tag : Data[ix].Tag);
            if (tag.Sep != 0)
            {
                DaSep = true;
                continue; // 区切りは除去
            }

            double val;
            if (DataDbl_)
            {
                var d = DataDbl[ix];
                val = DataNum == 0 ? d.Value0 : DataNum == 1 ? d.Value1 : (d.Value0 + d.Value1);
                // A NaN is replaced by the previous kept value, or by 0.0 before the first one, so
                // a gap becomes a flat step.
                if (double.IsNaN(val)) val = last;
            }
            else
            {
                var d = Data[ix];
                float val2 = DataNum == 0 ? d.Value0 : DataNum == 1 ? d.Value1 : (d.Value0 + d.Value1);
                val = float.IsNaN(val2) ? last : val2;
            }

            if (ckCoef) val /= DataCoef;

            // DaDate is the date of the first kept sample, which is later than the slice start
            // when the slice begins with a separator.
            if (src.Count == 0) DaDate = tag.Date;
            src.Add(new Complex(val, 0));
            DaInfo.Add(tag == null ? null : tag.Info);

            last = val;
        }

        int cnt = src.Count;
        // The check counts kept samples, so a slice full of separators can fail even when da is
        // large enough. On failure, Src keeps its previous array.
        if (cnt < cnDataLenMin)
        {
            MBox(DataLength == 0 ? "値がありません。" : $"値数 {cnt} は少な過ぎます。{cnDataLenMin} 以上必要。");
            return false;
        }

        Src = src.ToArray();

        return true;
    }

    private bool ResetSettings(bool com, bool size)
    {
        // Disabling the form makes every UpdateView triggered by the control changes below return
        // at once; one explicit UpdateView runs at the end.
        Enabled = false;

        if (com)
        {
            // Indep
            CFourier.Indep = false;
            SetTsmiIndepAndClearOwnerFourierStatisticsIf();

            // Freq
            CFourier.Freq = true;
            SetTsmiFreq();
            if (!FreqDomain) btDomainClick(null, null);

            // Tip
            CFourier.Tip = true;
            SetToolTipFourierStatistics();

            // ShowScale
            CFourier.ShowScale = EShowScale.BgTransp;
        }

        if (size)
        {
            WindowState = FormWindowState.Normal; // たまに 最大化してたら効かないので
            // Resets to the minimum width and a chart height of 100 pixels.
            Size = new Size(MinimumSize.Width, Height - pnChart.Height + 100);
        }

        AutoUpdateData = false;

        cxLog.Checked = false;

        // Switched back to FT before the removal combos are reset.
        if (Fft) btFftClick(null, null); // FFT サイズを変える前に
        cmWinFunc.SelectedIndex = 0;

        cmCutLow.SelectedIndex = 0;
        cmCutHigh.SelectedIndex = 0;
        Filter = true;

        DaPosSec = -1; DaLenSec = -1; // 秒設定解除
        DaPos = 0;
        DaLen = 0;

        SetTsiPos();
        SetTsiLen();

        ValueDigit = 4;
        if (!ChartColorOrg) { ChartColorOrg = true; tsmiChartColorOrg.Checked = true; }
        SetTsiDigitAndFormat();

        // Setting both combos to index 0 above already stored NaN in the CFilter through their
        // handler, so the forced rebuild selects "none" again for FT and the new format.
        SetFilter(true);

        // Enabled must be true before GetSrc and UpdateView below.
        Enabled = true; // 以下で ValStr を使うので、SetTsiDigitAndFormat より後

        if (!GetSrc()) { ufDebug.Write("ItemClicked tsmiReset GetSrc() failed."); return false; }
        SetChartColor(false);

        {
            // スケール再設定
            for (int a = 0; a <= 2; a++)
                for (int b = 0; b <= 1; b++) ScaleChart[a, b] = null;
            // Clears the stored limits of all three views along with the current pair.
            ScaleMin = ScaleMax = null;
            SetLaScale();
        }
        SetTsmiScale();

        UpdateView();

        tbChart.Focus(); // 前カーソルで前に戻れるように

        return true;
    }

    private static void SetTsmiFreq()
    {
        foreach (var fo in ufFourier.loFourier) fo.tsmiFreq.Checked = CFourier.Freq;
    }

    private void SetTsiDigitAndFormat()
    {
        // Example: 4 gives "G4", so 0.0123456 prints as 0.01235.
        ValueFormat = $"G{ValueDigit}";
        var text = (string[])tsmiDigit.Tag;
        tsmiDigit.Text = $"{text[0]}：{ValueDigit} {text[1]}";
        foreach (ToolStripMenuItem tsmi in tsmiDigit.DropDownItems) tsmi.Checked = (int)tsmi.Tag == ValueDigit;
    }

    /// <summary>
    /// Example with 1000 values: 0 gives 1000, 300 gives 300 and -3 gives 333.
    /// </summary>
    private int DaLength(int daLen) => daLen >= 0 ? (daLen != 0 ? daLen : DataLength) : DataLength / -daLen;

    /// <summary>
    /// Always closes the first window in the list, because each Close removes that window from
    /// loFourier in FormClosing. Only the latest window keeps IgnoreEvent false, so only its
    /// settings are saved.
    /// </summary>
    internal static void CloseAll()
    {
        var lt = Latest;
        while (loFourier.Count != 0)
        {
            var fo = loFourier[0];
            fo.IgnoreEvent = fo != lt;
            fo.Close();
        }
    }

    private void SetToolTip(bool bSet)
    {
        if (!bSet)
        {
            var cs = new Control[] { laA, btDomain, btFft, cmWinFunc, laFilter, btUpdateData, btClose };
            foreach (var c in cs) ufWellaRex.TipA.bUnsetTooltip(c);
            return;
        }

        ufWellaRex.TipA.SetTooltip(btDomain, "横軸を時間/周波数のどちらに" + "\r\n" + "するかを切り替える。");
        ufWellaRex.TipA.SetTooltip(btFft, "FT/FFT を切り替える。" + "\r\n" + "FFT は高速だが値数に制限あり。");
        ufWellaRex.TipA.SetTooltip(cmWinFunc, "窓関数を選択する。");
        ufWellaRex.TipA.SetTooltip(laFilter, "クリックで除去の有効/無効を切り替える。" + "\r\n" + "中クリックでは「..除去しない」にする。");
        ufWellaRex.TipA.SetTooltip(btUpdateData, "Shift を押しながらでは全データ" + "\r\n" + "指定を切り替える。" + "\r\n" + "Ctrl では値自動更新。");
        ufWellaRex.TipA.SetTooltip(btClose, "Shift を押しながらでは全周波数" + "\r\n" + "分析画面をまとめて閉じる。");

        // The separator tooltip on laA depends on the same switch, so it is refreshed here.
        SetTipSep();
    }

    /// <summary>
    /// The first window (no Latest) uses the saved bounds, digits and seconds flags if bounds were
    /// ever saved, and otherwise opens centred with a 100-pixel chart. Later windows copy size,
    /// digits and seconds settings from Latest. They are placed about the screen centre, shifted 30
    /// pixels per open window, and move to the top-left of the working area if they would not fit.
    /// </summary>
    private void SetBoundsAndSettings()
    {
        var lt = Latest;
        int cnt = loFourier.Count;
        if (lt == null)
        {
            if (CFourier.Bounds.Width > 0)
            {
                Bounds = CFourier.Bounds;
                ValueDigit = CFourier.ValueDigit;
                // Saved flags become 0, and SetTsiPos and SetTsiLen then compute the actual
                // seconds.
                DaLenSec = CFourier.DaLenSec ? 0 : -1;
                DaPosSec = CFourier.DaPosSec ? 0 : -1;
            }
            else
            {
                StartPosition = FormStartPosition.CenterScreen;
                Height += 100 - pnChart.Height;
            }
        }
        else
        {
            var rcA = Screen.FromControl(this).WorkingArea;
            int n = 30 * cnt;
            var pt = new Point((rcA.Width - Width - 100) / 2 + n, (rcA.Height - Height - 100) / 2 + n);
            Size = lt.WindowState == FormWindowState.Normal ? lt.Size : lt.RestoreBounds.Size;
            if (CFourier.Bounds.Width <= 0) Height += 100 - pnChart.Height; // サイズが保存されていないとき
            if (!rcA.Contains(new Rectangle(pt, Size))) pt = rcA.Location; // 外にはみ出したなら左上に
            Location = pt;
            ValueDigit = lt.ValueDigit;
            DaLenSec = lt.DaLenSec;
            DaPosSec = lt.DaPosSec;
        }
    }

    private bool GetChartData()
    {
        // A disabled source chart counts as unavailable; callers treat false as a failed update.
        if (!DataChart.Enabled) return false;

        DataDbl_ = DataChart is StripChartDbl;
        if (DataDbl_)
        {
            Data = null;
            // The full flag is passed through, and the out value reports whether separator entries
            // exist.
            DataDbl = ((StripChartDbl)DataChart).GetData(DataFull, false, out var sp);
            DataSep = sp;
        }
        else
        {
            Data = DataChart.GetData(DataFull, false, out var sp);
            DataDbl = null;
            DataSep = sp;
        }
        DataLength = DataDbl_ ? DataDbl.Length : Data.Length;

        SetTipSep();
        return true;
    }

    /// <summary>
    /// Lists at most the first five separator positions, each as an index with seconds, and with
    /// minutes when over 60 s.
    /// </summary>
    private void SetTipSep()
    {
        Action UnsetTooltip = () => { ufWellaRex.TipA.bUnsetTooltip(laA); };

        if (!CFourier.Tip || !DataSep)
        {
            UnsetTooltip();
            return;
        }

        var items = new List<string>();
        for (int i = 0; i < DataLength; i++)
        {
            var tag = (CSCDataTag)(DataDbl_ ? DataDbl[i].Tag : Data[i].Tag);
            if (tag.Sep == 0) continue;

            var time = i * DataInterval;
            items.Add($"{i} ({ValStr(time)} s" + (time > 60 ? ", " + ValStr(time / 60) + " m" : null) + ")");
            if (items.Count >= 5) break;
        }

        if (items.Count == 0)
        {
            UnsetTooltip();
            return;
        }

        ufWellaRex.TipA.SetTooltip(laA, "区切り " + string.Join(", ", items));
    }

    private void ShowLarge()
    {
        if (!DstDataSorted)
        {
            DstDataIndex = new int[DstData.Length];
            for (int j = 0; j < DstDataIndex.Length; j++) DstDataIndex[j] = j;
            // Sorts DstData itself by descending value and moves DstDataIndex along with it, so
            // each sorted value keeps its original bin or sample number.
            Array.Sort(DstData, DstDataIndex, CmpValue); // 値でソートするインスタンスを指定。
            DstDataSorted = true;
        }

        var fd = FreqDomain;
        var st = FreqStep();
        var ufFo = this;
        Point? loc = null;
        string ValTxt(double val) => ValStr(val) + (fd ? null : DataUnit);
        int i = 0;
        // Shows ten entries per message box; OK goes to the next page, Cancel stops, and the last
        // page offers only OK. The box position is remembered, so each page opens where the
        // previous one was left.
        while (i < DstData.Length)
        {
            var items = new List<string>();
            int len = Math.Min(DstData.Length, i + 10);

            for (; i < len; i++)
            {
                var n = DstDataIndex[i];

                string valFD;
                if (fd)
                {
                    var freq = st * n;
                    valFD = ValStrHz(freq) + " (" + ValStr(1 / freq) + " s)";
                }
                else
                {
                    var time = DataInterval * n;
                    valFD = $"{n} ({ValStr(time)} s" + (time > 60 ? ", " + ValStr(time / 60) + " m" : null) + ")";
                }

                // Each line gives a four-digit rank, the value, then the bin frequency with its
                // period or the sample index with its time.
                items.Add($"{i + 1:0000} {ValTxt(DstData[i].Value0)}, {valFD}");
            }

            bool next = i == DstData.Length;
            string tx = items.Count == 0 ? "No data." : string.Join("\r\n", items);
            string tx2 = tx + "\r\n\r\n" + (next ? "最後のページです。" : "次ページを表示します。");
            string msg = tx2 + "（Shift を押しながらでコピー）";
            var btns = next ? MBBtns.OK : MBBtns.OKCancel;
            // The first page defaults to Cancel, and later pages default to OK.
            var defBtn = next || i > 10 ? MBDBtn.Bt1 : MBDBtn.Bt2;
            var rt = MBox(ufFo, msg, "値が大きい順", btns, MBIcon.None, defBtn, loc, 0, true,
                (mbox) =>
                {
                    mbox.FormClosing += (sndr, e) => { MsgBoxA mb = (MsgBoxA)sndr; loc = mb.Location; };
                });
            // Holding Shift while closing a box copies that page and shows it again with the
            // result. If the first box was cancelled, paging then ends.
            if (ModifierKeys == Keys.Shift)
            {
                try
                {
                    Clipboard.SetText(tx + "\r\n"); // 最後にも改行（ほかの機能と同じように）
                    tx2 = tx2 + "（コピー済み）" + "　　　　　　";
                }
                catch (Exception ex)
                {
                    tx2 = tx2 + "（コピー失敗）" + "\r\n" + ex.Message;
                }
                if (rt == DialogResult.Cancel) break;

                rt = MBox(ufFo, tx2, "値が大きい順", btns, MBIcon.None, defBtn, loc, 0, true,
                    (mbox) =>
                    {
                        mbox.FormClosing += (sndr, e) => { MsgBoxA mb = (MsgBoxA)sndr; loc = mb.Location; };
                    });
            }
            if (rt != DialogResult.OK) break;
        }
    }

    private void SetTsmiScale()
    {
        bool auto = !ScaleMin.HasValue && !ScaleMax.HasValue;
        bool both = ScaleMin.HasValue && ScaleMax.HasValue;
        tsmiScale.CheckState = auto ? CheckState.Unchecked : both ? CheckState.Checked : CheckState.Indeterminate;
        tsmiScale.ToolTipText = auto ? null : ScaleText(ScaleMin) + "、" + ScaleText(ScaleMax);
        tsmiShowScale.CheckState = CFourier.ShowScale == EShowScale.No ? CheckState.Unchecked : CFourier.ShowScale == EShowScale.Normal ? CheckState.Indeterminate : CheckState.Checked;
    }

    private string ScaleText(double? sc) => sc.HasValue ? ScaleText(sc.Value) : "自動";

    private string ScaleText(double sc) => sc.ToString(ValueFormat);

    private void SaveAndSetScaleValue(bool freqCur, bool freqNew, bool logCur, bool logNew)
    {
        // 現在の表示のスケールを保存し、新しい表示のスケールに切り替える
        int ix = freqCur ? (logCur ? 2 : 1) : 0;
        ScaleChart[ix, 0] = ScaleMin;
        ScaleChart[ix, 1] = ScaleMax;
        ix = freqNew ? (logNew ? 2 : 1) : 0;
        ScaleMin = ScaleChart[ix, 0];
        ScaleMax = ScaleChart[ix, 1];

        SetLaScale();
        if (ScaleMin.HasValue) laMin.Text = ScaleText(ScaleMin.Value);
        if (ScaleMax.HasValue) laMax.Text = ScaleText(ScaleMax.Value);
        SetTsmiScale();
    }

    private void SetLaScale()
    {
        if (CFourier.ShowScale == EShowScale.No)
        {
            laMin.Visible = false;
            laMax.Visible = false;
            return;
        }

        var color = CFourier.ShowScale == EShowScale.Normal ? BackColor : Color.Transparent;
        laMin.BackColor = color;
        laMax.BackColor = color;
        laMin.BorderStyle = !ScaleMin.HasValue ? BorderStyle.None : BorderStyle.FixedSingle;
        laMax.BorderStyle = !ScaleMax.HasValue ? BorderStyle.None : BorderStyle.FixedSingle;
    }

    private static readonly CompareValue CmpValue = new CompareValue();

    /// <summary>
    /// Orders by Value0, largest first; equal values compare as 0.
    /// </summary>
    private class CompareValue : IComparer
    {
        public int Compare(object x, object y)
        {
            var vx = ((StripChartDbl.CData)x).Value0; var vy = ((StripChartDbl.CData)y).Value0;

            if (vx == vy)
                return 0; // 値が等しいとき 0 を返す。

            // vxが大きいとき負の数、小さい時に正の数を返す。
            return (vx > vy) ? -1 : 1;
        }
    }

    /// <summary>
    /// Holds frequencies rather than combo indices, with NaN meaning no removal, plus the step the
    /// lists were last built with.
    /// </summary>
    private class CFilter
    {
        internal double FreqStep;
        internal double FreqLow;
        internal double FreqHigh;
    }

    // ******************************************************************************** デザイナー
    private IContainer components;
    private Panel pnChart;
    private Label laB;
    private Button btCopy;
    private Button btClose;
    private Button btFft;
    private Button btDomain;
    private ComboBox cmWinFunc;
    private Label laA;
    private ComboBox cmCutLow;
    private ComboBox cmCutHigh;
    private TextBox tbChart;
    private CheckBox cxLog;
    private Panel pnBase;
    private Label laFilter;
    private Panel pnFilter;
    private ContextMenuStrip cmsMenu;
    private ToolStripMenuItem tsmiDigit;
    private ToolStripMenuItem tsmiPos;
    private ToolStripMenuItem tsmiHead;
    private ToolStripTextBox tstbPos;
    private ToolStripMenuItem tsmiLen;
    private ToolStripMenuItem tsmiLenAll;
    private ToolStripTextBox tstbLen;
    private ToolStripMenuItem tsmiCenter;
    private ToolStripMenuItem tsmiTail;
    private ToolStripMenuItem tsmiLen2;
    private ToolStripMenuItem tsmiLen3;
    private ToolStripSeparator tss0;
    private ToolStripMenuItem tsmiReset;
    private ToolStripMenuItem tsmiHelp;
    private ToolStripMenuItem tsmiLen4;
    private ToolStripMenuItem tsmiLen5;
    private ToolStripMenuItem tsmiTip;
    private ToolStripMenuItem tsmiChartColorOrg;
    private ToolStripMenuItem tsmiIndep;
    private ToolStripMenuItem tsmiShowLarge;
    private ToolStripMenuItem tsmiFreq;
    private Button btUpdateData;
    private ToolStripMenuItem tsmiScale;
    private ToolStripMenuItem tsmiAutoUpdateData;
    private Label laMin;
    private Label laMax;
    private ToolStripMenuItem tsmiShowScale;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. cmCutLow and cmCutHigh start with a placeholder item that SetFilter
    /// replaces, and cxLog starts disabled until the frequency view enables it.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        this.pnChart = new Panel();
        this.laMin = new Label();
        this.laMax = new Label();
        this.laB = new Label();
        this.btCopy = new Button();
        this.btClose = new Button();
        this.btFft = new Button();
        this.btDomain = new Button();
        this.cmWinFunc = new ComboBox();
        this.laA = new Label();
        this.cmCutLow = new ComboBox();
        this.cmCutHigh = new ComboBox();
        this.tbChart = new TextBox();
        this.cxLog = new CheckBox();
        this.pnBase = new Panel();
        this.laFilter = new Label();
        this.pnFilter = new Panel();
        this.cmsMenu = new ContextMenuStrip(this.components);
        this.tsmiAutoUpdateData = new ToolStripMenuItem();
        this.tsmiShowLarge = new ToolStripMenuItem();
        this.tsmiLen = new ToolStripMenuItem();
        this.tsmiLenAll = new ToolStripMenuItem();
        this.tsmiLen2 = new ToolStripMenuItem();
        this.tsmiLen3 = new ToolStripMenuItem();
        this.tsmiLen4 = new ToolStripMenuItem();
        this.tsmiLen5 = new ToolStripMenuItem();
        this.tstbLen = new ToolStripTextBox();
        this.tsmiPos = new ToolStripMenuItem();
        this.tsmiHead = new ToolStripMenuItem();
        this.tsmiCenter = new ToolStripMenuItem();
        this.tsmiTail = new ToolStripMenuItem();
        this.tstbPos = new ToolStripTextBox();
        this.tsmiDigit = new ToolStripMenuItem();
        this.tsmiScale = new ToolStripMenuItem();
        this.tsmiShowScale = new ToolStripMenuItem();
        this.tsmiChartColorOrg = new ToolStripMenuItem();
        this.tsmiIndep = new ToolStripMenuItem();
        this.tsmiFreq = new ToolStripMenuItem();
        this.tsmiTip = new ToolStripMenuItem();
        this.tss0 = new ToolStripSeparator();
        this.tsmiReset = new ToolStripMenuItem();
        this.tsmiHelp = new ToolStripMenuItem();
        this.btUpdateData = new Button();
        this.pnChart.SuspendLayout();
        this.pnBase.SuspendLayout();
        this.pnFilter.SuspendLayout();
        this.cmsMenu.SuspendLayout();
        this.SuspendLayout();
        //
        // pnChart
        //
        this.pnChart.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
        this.pnChart.Controls.Add(this.laMin);
        this.pnChart.Controls.Add(this.laMax);
        this.pnChart.Location = new Point(0, 0);
        this.pnChart.Name = "pnChart";
        this.pnChart.Size = new Size(223, 39);
        this.pnChart.TabIndex = 0;
        this.pnChart.Click += new EventHandler(this.pnChartClick);
        //
        // laMin
        //
        this.laMin.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.laMin.AutoSize = true;
        this.laMin.BackColor = Color.Transparent;
        this.laMin.Location = new Point(2, 20);
        this.laMin.Name = "laMin";
        this.laMin.Size = new Size(37, 15);
        this.laMin.TabIndex = 1;
        this.laMin.Text = "laMin";
        this.laMin.Visible = false;
        //
        // laMax
        //
        this.laMax.AutoSize = true;
        this.laMax.BackColor = Color.Transparent;
        this.laMax.Location = new Point(2, 2);
        this.laMax.Name = "laMax";
        this.laMax.Size = new Size(39, 15);
        this.laMax.TabIndex = 0;
        this.laMax.Text = "laMax";
        this.laMax.Visible = false;
        //
        // laB
        //
        this.laB.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.laB.AutoEllipsis = true;
        this.laB.Location = new Point(5, 76);
        this.laB.Margin = new Padding(3);
        this.laB.Name = "laB";
        this.laB.Size = new Size(302, 15);
        this.laB.TabIndex = 3;
        this.laB.Text = "laB";
        //
        // btCopy
        //
        this.btCopy.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.btCopy.Location = new Point(82, 154);
        this.btCopy.Name = "btCopy";
        this.btCopy.Size = new Size(65, 25);
        this.btCopy.TabIndex = 9;
        this.btCopy.Text = "コピー";
        this.btCopy.UseVisualStyleBackColor = true;
        this.btCopy.Click += new EventHandler(this.btCopyClick);
        //
        // btClose
        //
        this.btClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.btClose.Location = new Point(235, 154);
        this.btClose.Name = "btClose";
        this.btClose.Size = new Size(65, 25);
        this.btClose.TabIndex = 11;
        this.btClose.Text = "閉じる";
        this.btClose.UseVisualStyleBackColor = true;
        this.btClose.Click += new EventHandler(this.btCloseClick);
        //
        // btFft
        //
        this.btFft.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.btFft.Location = new Point(135, 94);
        this.btFft.Name = "btFft";
        this.btFft.Size = new Size(65, 25);
        this.btFft.TabIndex = 6;
        this.btFft.Text = csDft;
        this.btFft.UseVisualStyleBackColor = true;
        this.btFft.Click += new EventHandler(this.btFftClick);
        //
        // btDomain
        //
        this.btDomain.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.btDomain.Location = new Point(8, 94);
        this.btDomain.Name = "btDomain";
        this.btDomain.Size = new Size(65, 25);
        this.btDomain.TabIndex = 4;
        this.btDomain.Text = csTime;
        this.btDomain.UseVisualStyleBackColor = true;
        this.btDomain.Click += new EventHandler(this.btDomainClick);
        //
        // cmWinFunc
        //
        this.cmWinFunc.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.cmWinFunc.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cmWinFunc.Items.AddRange(new object[] { "なし（方形）", "ハニング", "ハミング", "ブラックマン", "フラット トップ" });
        this.cmWinFunc.Location = new Point(206, 95);
        this.cmWinFunc.Name = "cmWinFunc";
        this.cmWinFunc.Size = new Size(93, 23);
        this.cmWinFunc.TabIndex = 7;
        //
        // laA
        //
        this.laA.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.laA.AutoEllipsis = true;
        this.laA.Location = new Point(5, 10);
        this.laA.Margin = new Padding(3);
        this.laA.Name = "laA";
        this.laA.Size = new Size(302, 15);
        this.laA.TabIndex = 1;
        this.laA.Text = "laA";
        //
        // cmCutLow
        //
        this.cmCutLow.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cmCutLow.FormattingEnabled = true;
        this.cmCutLow.Items.AddRange(new object[] { "OFF" });
        this.cmCutLow.Location = new Point(3, 3);
        this.cmCutLow.Name = "cmCutLow";
        this.cmCutLow.Size = new Size(138, 23);
        this.cmCutLow.TabIndex = 0;
        this.cmCutLow.SelectedIndexChanged += new EventHandler(this.CmFilterSelectedIndexChanged);
        //
        // cmCutHigh
        //
        this.cmCutHigh.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cmCutHigh.FormattingEnabled = true;
        this.cmCutHigh.Items.AddRange(new object[] { "OFF" });
        this.cmCutHigh.Location = new Point(156, 3);
        this.cmCutHigh.Name = "cmCutHigh";
        this.cmCutHigh.Size = new Size(138, 23);
        this.cmCutHigh.TabIndex = 2;
        this.cmCutHigh.SelectedIndexChanged += new EventHandler(this.CmFilterSelectedIndexChanged);
        //
        // tbChart
        //
        this.tbChart.ImeMode = ImeMode.Off;
        this.tbChart.Location = new Point(0, 2);
        this.tbChart.Multiline = true;
        this.tbChart.Name = "tbChart";
        this.tbChart.Size = new Size(0, 0);
        this.tbChart.TabIndex = 0;
        //
        // cxLog
        //
        this.cxLog.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.cxLog.AutoSize = true;
        this.cxLog.Enabled = false;
        this.cxLog.Location = new Point(80, 97);
        this.cxLog.Name = "cxLog";
        this.cxLog.Size = new Size(50, 19);
        this.cxLog.TabIndex = 5;
        this.cxLog.Text = csLog;
        this.cxLog.UseVisualStyleBackColor = true;
        this.cxLog.CheckedChanged += new EventHandler(this.cxLogCheckedChanged);
        //
        // pnBase
        //
        this.pnBase.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.pnBase.AutoScroll = true;
        this.pnBase.Controls.Add(this.pnChart);
        this.pnBase.Location = new Point(8, 31);
        this.pnBase.Name = "pnBase";
        this.pnBase.Size = new Size(293, 40);
        this.pnBase.TabIndex = 2;
        //
        // laFilter
        //
        this.laFilter.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.laFilter.Font = new Font("Yu Gothic UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 128);
        this.laFilter.Location = new Point(139, 3);
        this.laFilter.Margin = new Padding(0);
        this.laFilter.Name = "laFilter";
        this.laFilter.Size = new Size(20, 23);
        this.laFilter.TabIndex = 1;
        this.laFilter.TextAlign = ContentAlignment.MiddleCenter;
        this.laFilter.MouseDown += new MouseEventHandler(this.laFilterMouseDown);
        //
        // pnFilter
        //
        this.pnFilter.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.pnFilter.BackColor = SystemColors.Control;
        this.pnFilter.Controls.Add(this.cmCutHigh);
        this.pnFilter.Controls.Add(this.cmCutLow);
        this.pnFilter.Controls.Add(this.laFilter);
        this.pnFilter.Location = new Point(5, 122);
        this.pnFilter.Name = "pnFilter";
        this.pnFilter.Size = new Size(297, 29);
        this.pnFilter.TabIndex = 8;
        //
        // cmsMenu
        //
        this.cmsMenu.Items.AddRange(new ToolStripItem[] {
            this.tsmiAutoUpdateData,
            this.tsmiShowLarge,
            this.tsmiLen,
            this.tsmiPos,
            this.tsmiDigit,
            this.tsmiScale,
            this.tsmiShowScale,
            this.tsmiChartColorOrg,
            this.tsmiIndep,
            this.tsmiFreq,
            this.tsmiTip,
            this.tss0,
            this.tsmiReset,
            this.tsmiHelp});
        this.cmsMenu.Name = "cmsMenu";
        this.cmsMenu.ShowCheckMargin = true;
        this.cmsMenu.ShowImageMargin = false;
        this.cmsMenu.Size = new Size(209, 296);
        //
        // tsmiAutoUpdateData
        //
        this.tsmiAutoUpdateData.Name = "tsmiAutoUpdateData";
        this.tsmiAutoUpdateData.Size = new Size(208, 22);
        this.tsmiAutoUpdateData.Text = "値を自動更新する (&U)";
        //
        // tsmiShowLarge
        //
        this.tsmiShowLarge.Name = "tsmiShowLarge";
        this.tsmiShowLarge.Size = new Size(208, 22);
        this.tsmiShowLarge.Text = "値が大きい順に表示する (&L)";
        //
        // tsmiLen
        //
        this.tsmiLen.DropDownItems.AddRange(new ToolStripItem[] {
            this.tsmiLenAll,
            this.tsmiLen2,
            this.tsmiLen3,
            this.tsmiLen4,
            this.tsmiLen5,
            this.tstbLen});
        this.tsmiLen.Name = "tsmiLen";
        this.tsmiLen.Size = new Size(208, 22);
        this.tsmiLen.Text = "値数 (&N)";
        //
        // tsmiLenAll
        //
        this.tsmiLenAll.Name = "tsmiLenAll";
        this.tsmiLenAll.Size = new Size(140, 22);
        //
        // tsmiLen2
        //
        this.tsmiLen2.Name = "tsmiLen2";
        this.tsmiLen2.Size = new Size(140, 22);
        //
        // tsmiLen3
        //
        this.tsmiLen3.Name = "tsmiLen3";
        this.tsmiLen3.Size = new Size(140, 22);
        //
        // tsmiLen4
        //
        this.tsmiLen4.Name = "tsmiLen4";
        this.tsmiLen4.Size = new Size(140, 22);
        //
        // tsmiLen5
        //
        this.tsmiLen5.Name = "tsmiLen5";
        this.tsmiLen5.Size = new Size(140, 22);
        //
        // tstbLen
        //
        this.tstbLen.Font = new Font("Yu Gothic UI", 9F);
        this.tstbLen.Name = "tstbLen";
        this.tstbLen.Size = new Size(80, 23);
        this.tstbLen.ToolTipText = "上記以外を指定する場合、数を入力\r\nして [Enter] を押す。末尾に s を付けて\r\n秒単位での指定も可。";
        //
        // tsmiPos
        //
        this.tsmiPos.DropDownItems.AddRange(new ToolStripItem[] {
            this.tsmiHead,
            this.tsmiCenter,
            this.tsmiTail,
            this.tstbPos});
        this.tsmiPos.Name = "tsmiPos";
        this.tsmiPos.Size = new Size(208, 22);
        this.tsmiPos.Text = "位置 (&P)";
        //
        // tsmiHead
        //
        this.tsmiHead.Name = "tsmiHead";
        this.tsmiHead.Size = new Size(140, 22);
        this.tsmiHead.Text = "先頭 (&H)";
        //
        // tsmiCenter
        //
        this.tsmiCenter.Name = "tsmiCenter";
        this.tsmiCenter.Size = new Size(140, 22);
        this.tsmiCenter.Text = "中央 (&C)";
        //
        // tsmiTail
        //
        this.tsmiTail.Name = "tsmiTail";
        this.tsmiTail.Size = new Size(140, 22);
        this.tsmiTail.Text = "末尾 (&T)";
        //
        // tstbPos
        //
        this.tstbPos.Font = new Font("Yu Gothic UI", 9F);
        this.tstbPos.Name = "tstbPos";
        this.tstbPos.Size = new Size(80, 23);
        this.tstbPos.ToolTipText = "上記以外を指定する場合、開始位置を\r\n入力して [Enter] を押す。末尾に s を付け\r\nて秒単位での指定も可。先頭は 0, 0 s。";
        //
        // tsmiDigit
        //
        this.tsmiDigit.Name = "tsmiDigit";
        this.tsmiDigit.Size = new Size(208, 22);
        this.tsmiDigit.Text = "表示桁数 (&D)";
        //
        // tsmiScale
        //
        this.tsmiScale.Name = "tsmiScale";
        this.tsmiScale.Size = new Size(208, 22);
        this.tsmiScale.Text = "スケールを設定する (&S)";
        //
        // tsmiShowScale
        //
        this.tsmiShowScale.Name = "tsmiShowScale";
        this.tsmiShowScale.Size = new Size(208, 22);
        this.tsmiShowScale.Text = "スケールを表示する (&W)";
        this.tsmiShowScale.ToolTipText = "グラフ内にスケール値を表示する。但し、\r\nグラフ幅が足りない場合は表示しない。\r\nShift+ では背景を不透明にする。 ";
        //
        // tsmiChartColorOrg
        //
        this.tsmiChartColorOrg.Name = "tsmiChartColorOrg";
        this.tsmiChartColorOrg.Size = new Size(208, 22);
        this.tsmiChartColorOrg.Text = "元グラフの色にする (C)";
        //
        // tsmiIndep
        //
        this.tsmiIndep.Name = "tsmiIndep";
        this.tsmiIndep.Size = new Size(208, 22);
        this.tsmiIndep.Text = "独立に表示する (&I)";
        this.tsmiIndep.ToolTipText = "元グラフの表示から独立して表示します。\r\n独立表示へは直ちに行いますが、解除は\r\n次に新たに表示した時から有効です。\r\nこの設定は、全ての周波数分析、統計値\r\nで共通です。";
        //
        // tsmiFreq
        //
        this.tsmiFreq.Name = "tsmiFreq";
        this.tsmiFreq.Size = new Size(208, 22);
        this.tsmiFreq.Text = "最初周波数で表示する (&F)";
        //
        // tsmiTip
        //
        this.tsmiTip.Name = "tsmiTip";
        this.tsmiTip.Size = new Size(208, 22);
        this.tsmiTip.Text = "ツールチップを表示する (&T)";
        this.tsmiTip.ToolTipText = "この設定は、全ての周波数分析、\r\n統計値で共通です。";
        //
        // tss0
        //
        this.tss0.Name = "tss0";
        this.tss0.Size = new Size(205, 6);
        //
        // tsmiReset
        //
        this.tsmiReset.Name = "tsmiReset";
        this.tsmiReset.Size = new Size(208, 22);
        this.tsmiReset.Text = "設定を既定に戻す (&R)";
        this.tsmiReset.ToolTipText = "このメニューでの設定と画面での設定の両方\r\nを既定に戻す。Shift を押しながらでは、独立\r\n表示、ツールチップ、最初周波数、スケール表\r\n示の共通設定も戻す。\r\nCtrl を押しながらでは、表示サイズも戻す。";
        //
        // tsmiHelp
        //
        this.tsmiHelp.Name = "tsmiHelp";
        this.tsmiHelp.Size = new Size(208, 22);
        this.tsmiHelp.Text = "説明書を開く (&H)";
        //
        // btUpdateData
        //
        this.btUpdateData.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.btUpdateData.Location = new Point(159, 154);
        this.btUpdateData.Name = "btUpdateData";
        this.btUpdateData.Size = new Size(65, 25);
        this.btUpdateData.TabIndex = 10;
        this.btUpdateData.Text = "値更新";
        this.btUpdateData.UseVisualStyleBackColor = true;
        this.btUpdateData.Click += new EventHandler(this.btUpdateDataClick);
        //
        // ufFourier
        //
        this.AutoScaleDimensions = new SizeF(96F, 96F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.ClientSize = new Size(309, 186);
        this.ContextMenuStrip = this.cmsMenu;
        this.Controls.Add(this.btUpdateData);
        this.Controls.Add(this.pnFilter);
        this.Controls.Add(this.pnBase);
        this.Controls.Add(this.cxLog);
        this.Controls.Add(this.btCopy);
        this.Controls.Add(this.btClose);
        this.Controls.Add(this.laA);
        this.Controls.Add(this.cmWinFunc);
        this.Controls.Add(this.btDomain);
        this.Controls.Add(this.btFft);
        this.Controls.Add(this.laB);
        this.Controls.Add(this.tbChart);
        this.Font = new Font("Yu Gothic UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 128);
        this.KeyPreview = true;
        this.Name = "ufFourier";
        this.StartPosition = FormStartPosition.Manual;
        this.Text = "ufFourier";
        this.Activated += new EventHandler(this.ufFourierActivated);
        this.FormClosing += new FormClosingEventHandler(this.ufFourierFormClosing);
        this.Shown += new EventHandler(this.ufFourierShown);
        this.KeyDown += new KeyEventHandler(this.ufFourierKeyDown);
        this.pnChart.ResumeLayout(false);
        this.pnChart.PerformLayout();
        this.pnBase.ResumeLayout(false);
        this.pnFilter.ResumeLayout(false);
        this.cmsMenu.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
