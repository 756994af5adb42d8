/*
 * Computes summary statistics and a least-squares time trend for one strip-chart series and shows
 * them as text in a window that keeps its own query parameters. ChartStatistics stores its
 * arguments in a CParam and runs ChartStatisticsBody. ChartStatisticsBody reads the data, scales
 * it, aggregates it, writes the report into laB, resizes the form and, on the first call only,
 * places and shows it. The update button and UpdateData rerun the body from the stored CParam, so
 * ChartStatistics must come first. All open windows share the static loStatistics list, the
 * last-activated form Latest and the saved position LocLatest, which decide where a new window
 * appears and let CloseAll close them all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WellaRex {
//++++++++++++++++++++
// 統計表示フォーム
//++++++++++++++++++++

internal class ufStatistics : Form {
  //================
  // 出力
  //================

  internal static ufStatistics? Latest;		// 最新のフォーム
  /// <summary>
  /// Saved when the Latest form closes or after a Shift-click close of all windows, and reused only
  /// when no statistics window is open.
  /// </summary>
  internal static Point LocLatest;		// 先頭フォームの位置
  /// <summary>
  /// Forms join this list when first shown and leave it in FormClosing, which lets CloseAll loop
  /// until it is empty.
  /// </summary>
  internal static List<ufStatistics> loStatistics = [];
						// すべてのフォーム
  internal new void RecreateHandle() => base.RecreateHandle();	// for ufFourier's owner clearing under Mono

  // 自動更新
  internal bool AutoUpdateData {
    get => AutoUpdateData_;
    // Only the button faces change here; UpdateData reads the flag to decide whether a disabled
    // chart is reported with a message box or by silently leaving auto mode.
    set {
      AutoUpdateData_ = value;
      btUpdateData.Text = value ? "更新解除" : "値更新";
      btUpdateData.BackColor = value ? ufWellaRex.oWatchProcColor :
						       Color.Transparent;
      btCopy.Enabled = !value;
    }
  }

  //================
  // 宣言部
  //================

  private class CParam {
    /// <summary>
    /// Holds the ChartStatistics arguments so that UpdateData can recompute the same series;
    /// afterwards only full changes, toggled by Shift on the update button.
    /// </summary>
    internal IWin32Window owner = null!;
    internal Library.StripChart chart = null!;
    internal int num;
    internal object typ = null!;
    internal string? name;
    internal string? unit;
    internal bool full;
    internal int interval;
    internal double dCoef;
  }

  private bool AutoUpdateData_;			// 自動更新
  private CParam param = null!;			// 値更新用のパラメータ

  private System.ComponentModel.IContainer? components = null;
  private Label laB = null!;
  private Button btCopy = null!;
  private Button btClose = null!;
  private Panel pnButton = null!;
  private Label laA = null!;
  private Button btUpdateData = null!;

  //================
  // 動作定義部
  //================

  // 生成処理
  internal ufStatistics() {
    InitializeComponent();
    Icon = ufWellaRex.This.Icon;
    // Fixing the minimum width at the initial client width keeps the auto-sized result label at
    // least as wide as the form.
    laB.MinimumSize = new Size(ClientSize.Width, laB.Height);
    SetToolTip(CFourier.Tip);
    // The warning text is set once here; ChartStatisticsBody only toggles its visibility from the
    // bFilled value that GetData returns.
    laA.Text = "（注意）値が連続していません。（間隔変更、スタンバイ、等）";
    laA.BackColor = ufWellaRex.ColorWarning;
  }

  // ツールチップ設定
  internal void SetToolTip(bool bTip) {
    if (!bTip) {
      ufWellaRex.TipA.bUnsetTooltip(btUpdateData);
      ufWellaRex.TipA.bUnsetTooltip(btClose);
      return;
    }
    ufWellaRex.TipA.SetTooltip(btUpdateData,
	"Shift を押しながらでは全\r\nデータ指定を切り替える。\r\nCtrl では値自動更新。");
    ufWellaRex.TipA.SetTooltip(btClose,
		    "Shift を押しながらでは全統\r\n計値表示をまとめて閉じる。");
  }
  //================

  // 「コピー」ボタン
  private void btCopyClick(object sender, EventArgs e) {
    bool bOK = CopyResult();
    ufWellaRex.TipA.Show(this, null, bOK ? "コピーしました。" :
					     "コピーに失敗しました。",
			  bOK ? ToolTipIcon.Info : ToolTipIcon.Error);
  }

  // 「閉じる」ボタン
  private void btCloseClick(object sender, EventArgs e) {
    // The location is read before CloseAll because each closing form may overwrite LocLatest;
    // assigning it afterwards makes this window's position the one reused next.
    if ((ModifierKeys).HasFlag(Keys.Shift)){
      Point loc = Location;
      CloseAll();
      LocLatest = loc;
    }else
      Close();
  }

  // 「値更新」ボタン
  private void btUpdateDataClick(object sender, EventArgs e) {
    var nModi = ModifierKeys;
    bool bShift = nModi.HasFlag(Keys.Shift);
    bool bCtrl  = nModi.HasFlag(Keys.Control);
    // A plain click in auto mode only turns auto off, without recomputing. Every other combination
    // recomputes once; for example, Shift+Ctrl toggles full data, turns auto on and refreshes.
    if (!(bShift || bCtrl) && AutoUpdateData) {	// 自動から手動
      AutoUpdateData = false;
    }else{
      if (bShift) param.full = !param.full; 	// 全データ ⇒ 一部 ⇒ ...
      if (bCtrl)  AutoUpdateData = true;	// 手動 ⇒ 自動
      UpdateData();
    }
  }

  // 値更新
  internal void UpdateData() {
    CParam p = param;
    Library.StripChart ch = p.chart;
    if (ch.Enabled) {
      // A false result closes the form instead of leaving stale figures on screen.
      if (!ChartStatisticsBody(p.owner, ch, p.num, p.typ, p.name!, p.unit!,
					     p.full, p.interval, p.dCoef)){
	Close();
	return;
      }
    }else{
      if (AutoUpdateData)
	AutoUpdateData = false;
      else
	Library.MsgBoxA.MBox(this, "値を更新できません。\r\n" +
					    "値が無効になったか、削除されました。",
				   "統計値");
      // A disabled chart cannot be read again, so updating stays disabled for this form from then
      // on.
      btUpdateData.Enabled = false;
      Library.TooltipA tmpTip = ufWellaRex.TipA;
      tmpTip.bUnsetTooltip(btUpdateData);
      tmpTip.Hide();
    }
  }

  // 統計値表示
  internal bool ChartStatistics(
		IWin32Window owner, Library.StripChart chart, int num, object typ,
		string name, string unit, bool full, int interval, double dCoef
  ) {
    Text = name.Trim() + " 統計値";
    param = new CParam{
      owner = owner, chart = chart, num = num, typ = typ, name = name,
      unit = unit, full = full, interval = interval, dCoef = dCoef
    };
    return ChartStatisticsBody(owner, chart, num, typ, name, unit, full,
							  interval, dCoef);
  }

  private bool ChartStatisticsBody(
		IWin32Window owner, Library.StripChart chart, int num, object typ,
		string name, string unit, bool full, int interval, double dCoef
  ) {
    // A false return closes the form when called from UpdateData, and is passed back to the caller
    // on the first call.
    if (chart.DataCount == 0) return false;	// データなしは無効

    //---------------- ローカル関数 ----------------
    static string TimeSpanStr(double tt) {
      // A NaN value is shown as zero because TimeSpan.FromSeconds rejects NaN.
      TimeSpan ts = TimeSpan.FromSeconds(double.IsNaN(tt) ? 0 : tt);
      return Library.Util.TimeSpanString(ts);
    }
    //----------------------------------------------

    //---------------- データ ----------------
    double[] datA;
    double[] time;
    bool bFilled;
    DateTime dtLast;
    string fmt = "#,0.000";
    if (chart is Library.StripChartDbl db) {	// 実数
      Library.StripChartDbl.CData[] dtD = db.GetData(full, true, out bFilled);
      int nData = dtD.Length;
      datA = new double[nData];
      time = new double[nData];
      dtLast = nData == 0 ? default : ((CSCDataTag)dtD[nData - 1].Tag).Date;
      DateTime dtTop  = nData == 0 ? default : ((CSCDataTag)dtD[0].Tag).Date;
      for (int i = 0; i < nData; ++i) {
	Library.StripChartDbl.CData d = dtD[i];
	// num 0 selects Value0, num 1 selects Value1, and any other value selects their sum.
	datA[i] = num == 0 ? d.Value0
	       : num == 1 ? d.Value1 : d.Value0 + d.Value1;
	// Times are seconds since the first sample, so the fitted intercept is the value at the first
	// sample's time.
	time[i] = (((CSCDataTag)d.Tag).Date - dtTop).TotalSeconds;
      }
      // The integer format applies only when no scaling is used (dCoef is 1 or 0) and typ is not a
      // floating type.
      if (!(dCoef != 1.0 && dCoef != 0) && !ufWellaRex.IsFloat(typ))
	fmt = "#,0";
    }else{					// 実数以外
      Library.StripChart.CData[] dtD = chart.GetData(full, true, out bFilled);
      int nData = dtD.Length;
      datA = new double[nData];
      time = new double[nData];
      dtLast = nData == 0 ? default : ((CSCDataTag)dtD[nData - 1].Tag).Date;
      DateTime dtTop  = nData == 0 ? default : ((CSCDataTag)dtD[0].Tag).Date;
      for (int i = 0; i < nData; ++i) {
	Library.StripChart.CData d = dtD[i];
	datA[i] = num == 0 ? d.Value0
	       : num == 1 ? d.Value1 : d.Value0 + d.Value1;
	time[i] = (((CSCDataTag)d.Tag).Date - dtTop).TotalSeconds;
      }
      // With typ now a double, the TimeSpan display below never applies to this branch.
      typ = 0.0;				// 整数（TimeSpan を除く）
    }
    if (datA.Length == 0) {
      Library.MsgBoxA.MBox("対象データがありません。");
      return false;
    }
    // Both 0 and 1 mean no scaling, so the division never uses zero.
    if (dCoef != 1.0 && dCoef != 0)		// 指定倍率に変換
      for (int i = 0; i < datA.Length; ++i)
	datA[i] /= dCoef;

    //---------------- 集計 ----------------
    double lowerVal = datA[0];
    double upperVal = datA[0];
    for (int i = 1; i < datA.Length; ++i) {
      double dd = datA[i];
      if (dd < lowerVal) lowerVal = dd;
      else if (dd > upperVal) upperVal = dd;
    }
    double add = 0, sq = 0;
    foreach (double dd in datA) {
      add += dd;
      sq  += dd * dd;
    }
    double aveVal = add / datA.Length;
    string aveStr = aveVal.ToString(fmt);
    double  avem2val = sq / datA.Length;
    double rmsVal = Math.Sqrt(avem2val);
    string rmsStr = rmsVal.ToString(fmt);
    // This is the population variance: the mean of squares minus the squared mean. For example, 1,
    // 2, 3 give 14/3 − 4 = 0.667, with a standard deviation of 0.816.
    double vrcVal = avem2val - aveVal * aveVal;
    string vrcStr = vrcVal.ToString("G4");
    string lowStr = lowerVal.ToString(fmt);
    string upeStr = upperVal.ToString(fmt);
    double sdvVal = Math.Sqrt(vrcVal);		// 標準偏差
    string sdvStr = sdvVal.ToString("G4");

    //---------------- 直線近似 ----------------
    // x:時間、y:データ、a:傾き、b:ｙ切片、◎最小二乗、内積(v,w)=Σv[i]w[i]
    // ∂(内積(y-ax-b,y-ax-b))/∂a =0 ┬ 内積(x,y) - a内積(x,x) - b内積(x,e)=0
    //   ∂(内積(y-ax-b,y-ax-b))/∂b=0 └ 内積(e,y) - a内積(e,x) - b内積(e,e)=0
    //   ⇒ 内積(x,e)==0, 内積(e,e)==n として
    //	 	a = { 内積(x,y) - 内積(e,y)内積(e,x) / n } /{ 内積(x,x) - 内積(e,x)^2 / n }
    //		b = 内積(e,(y-ax)) / n
    double tiMean = 0;				// 時間の平均
    for (int i = 0; i < datA.Length; ++i) tiMean += time[i];
    tiMean /= datA.Length;
    double xyAdd = 0, xxAdd = 0;
    for (int i = 0; i < datA.Length; ++i) {
      // Centring the times on their mean makes the inner product of x and e zero, as the
      // derivation assumes, so the slope is Σ(t−t̄)(y−ȳ)/Σ(t−t̄)².
      double tt = time[i] - tiMean;		// 平均値からの時間
      xyAdd += tt * (datA[i] - aveVal);
      xxAdd += tt * tt;
    }
    double coef_a = xyAdd / xxAdd;
    // Example: times 0, 60, 120 with values 10, 12, 14 give tiMean 60, xyAdd 240, xxAdd 7200, a
    // slope of 1/30 per second and b = 12 − 2 = 10.
    double coef_b = aveVal - coef_a * tiMean;	// ( coef_a * (0 - tiMean) + coef_b）
    double abs_b = Math.Abs(coef_b);
    double sqrAdd = 0;
    // Two points lie exactly on their fitted line, so the residual sum stays 0 for two or fewer
    // values.
    if (datA.Length > 2) {			// ３個以上では二乗和を集計
      for (int i = 0; i < datA.Length; ++i) {
	double dd = coef_a * time[i] + coef_b - datA[i];
	sqrAdd += dd * dd;
      }
    }				// 中央値（データを昇順にして中間の値。偶数なら中間の平均
    // A copy is sorted so that datA stays aligned with time.
    double[] ary = new double[datA.Length];
    Array.Copy(datA, ary, datA.Length);
    Array.Sort(ary);
    int pos = datA.Length / 2;
    // Four sorted values 1, 3, 5, 9 give pos 2 and a median of (3+5)/2 = 4; with five values the
    // median is ary[2].
    double  midVal = (datA.Length % 2 == 0) ? (ary[pos - 1] + ary[pos]) / 2
						                : ary[pos];
    string sA = coef_a.ToString("G4");
    // The slope is per second; multiplying by 60 and by 3600 gives the rate per minute and per
    // hour.
    string tA = (coef_a * 60).ToString("G4");
    string hA = (coef_a * 3600).ToString("G4");
    string sB = (coef_b < 0 ? "- " : "+ ") + abs_b.ToString("G4");
    string midStr = midVal.ToString(fmt);

    //---------------- 表示 ----------------
    double dIntv = interval * 0.001;
    // interval is in milliseconds, so 1500 is shown as 1.5 seconds.
    string intvStr = (bFilled ? "最新" : "") + $"間隔 {dIntv} 秒";
    bool bTimeSpan = false;
    if (typ is TimeSpan) {
      // Clock-style values are added only when the mean exceeds 200 seconds; the unit becomes
      // seconds unless a scale factor was given.
      bTimeSpan = aveVal > 200;
      if (!(dCoef != 1.0 && dCoef != 0)) unit = "秒";
      if (bTimeSpan) unit += " (日:時:分:秒)";
    }
    string res = $"最新値日時 {dtLast:M/d H:mm:ss}" +
		 $"、値数 {datA.Length:#,0}" +
		 (full ? "全" : "") +
		 "、" + intvStr + "\r\n" +
		 "\r\n単位  " + unit + "\r\n";
    string? abs = null;
    if (bTimeSpan) {
      string aveTStr = TimeSpanStr(aveVal);
      string rmsTStr = TimeSpanStr(rmsVal);
      string midTStr = TimeSpanStr(midVal);
      string lowTStr = TimeSpanStr(lowerVal);
      string upeTStr = TimeSpanStr(upperVal);
      abs = " (" + TimeSpanStr(abs_b) + ")";
      res += "平均  " + aveStr + " (" + aveTStr + ")\r\n" +
	     "RMS  " + rmsStr + " (" + rmsTStr + ")\r\n" +
	     "中央  " + midStr + " (" + midTStr + ")\r\n" +
	     "最大  " + upeStr + " (" + upeTStr + ")\r\n" +
	     "最小  " + lowStr + " (" + lowTStr + ")\r\n";
    }else
      res += "平均  " + aveStr + "\r\n" +
	     "RMS  " + rmsStr + "\r\n" +
	     "中央  " + midStr + "\r\n" +
	     "最大  " + upeStr + "\r\n" +
	     "最小  " + lowStr + "\r\n";
    res += "分散  " + vrcStr + "（標準偏差 " + sdvStr + "）";
    if (datA.Length > 1) {
      // The trend needs at least two values; the unit suffix is seconds for TimeSpan data,
      // otherwise the unit with a leading space, or nothing when the unit is empty.
      string? uniWS = (typ is TimeSpan) ? " 秒" :
		      string.IsNullOrEmpty(unit) ? null : " " + unit;
      string hei = "    " + name + uniWS;
      res += "\r\n" +
	     $"\r\n直線近似係数（二乗平均誤差 {Math.Sqrt(sqrAdd / datA.Length):G4}{uniWS}）\r\n" +
	     $"{hei} = {hA} x 時間 {sB}{abs}\r\n" +
	     $"{hei} = {tA} x 分 {sB}{abs}\r\n" +
	     $"{hei} = {sA} x 秒 {sB}{abs}";
    }
    laA.Visible = bFilled;
    // When the warning is hidden, laB moves up into its place.
    laB.Top = bFilled ? laA.Bottom + 1 : laA.Top;
    laB.Text = res;
    // The width is the wider label plus a margin equal to laA's left edge, but never less than the
    // panel's minimum width; the height stacks the labels above the docked panel.
    int wd = Math.Max(Math.Max(bFilled ? laA.Right : 0, laB.Right) + laA.Left,
							  pnButton.MinimumSize.Width);
    ClientSize = new Size(wd, laA.Top + laB.Bottom + pnButton.Height);

    // 最初の表示
    if (!Visible) {
      // This runs only on the first successful computation. If earlier windows have all closed,
      // the new one reopens at the saved spot; otherwise it is centred and cascaded 30 pixels per
      // open window, falling back to the working area's corner when it would not fit.
      if (Latest != null && loStatistics.Count == 0) {
	Location = LocLatest;
      }else{
	Rectangle tmpBox = Screen.FromControl(this).WorkingArea;
	int cnt = 30 * loStatistics.Count;
	Point loc = new ((tmpBox.Width - Width) / 2 + cnt,
			 (tmpBox.Height - Height) / 2 + cnt);
	if (!tmpBox.Contains(new Rectangle(loc, Size))) loc = tmpBox.Location;
	Location = loc;
      }
      btClose.Select();
      // Registering here means a form whose first computation failed never joins the list.
      loStatistics.Add(this);
      if (CFourier.Indep) Show();
      else Show(owner);
    }
    return true;
  }
  //================

  // フォーム表示設定
  private void ufStatisticsShown(object sender, EventArgs e) {
    WellaRex.SetUSERDATA(Handle, EUserData.ufStatistics);
  }

  // フォーム破棄前
  private void ufStatisticsFormClosing(object sender, FormClosingEventArgs e) {
    // Only the last-activated form saves its position.
    if (Latest == this) LocLatest = Location;
    loStatistics.Remove(this);
    SetToolTip(false);
    ufWellaRex.TipA.Hide();
  }

  // 最新のフォームを記録
  private void ufStatisticsActivated(object sender, EventArgs e) {
    Latest = this;
  }
  //================

  // すべての統計ウィンドウを閉じる
  internal static void CloseAll() {
    while (loStatistics.Count != 0) {
      // Each Close runs FormClosing, which removes the form from the list, so index 0 moves on to
      // the next form.
      loStatistics[0].Close();
    }
  }

  // 表示値をコピー
  private bool CopyResult() {
    // laB sits below laA only while the warning is shown, so the two positions reveal whether it
    // is visible.
    bool isAlarm = laB.Top != laA.Top;
    // The dash rule matches the widest of the title, the warning and the result as measured by
    // StringWidth.MaxCount.
    int wid = Math.Max(Math.Max(Library.Util.StringWidth.MaxCount(Text),
					isAlarm ? Library.Util.StringWidth.MaxCount(laA.Text) : 0),
				        Library.Util.StringWidth.MaxCount(laB.Text));
    string line = new string('-', wid);
    bool bOK = false;
    // Any clipboard exception just leaves bOK false, which the callers show as an error tip.
    try {
      Clipboard.SetText(Text + "\r\n" + line + "\r\n" +
			(isAlarm ? laA.Text + "\r\n" : "") +
			laB.Text + "\r\n");
      bOK = true;
    }catch{ //例外処理不要
    }
    return bOK;
  }

  // キー押下
  private void ufStatisticsDown(object sender, KeyEventArgs e) {
    switch (e.KeyData) {
    case Keys.F1: 					// ヘルプ
      WellaRex.ShowHelp("ufStatistics");
      e.Handled = true;
      break;
    case Keys.C | Keys.Control: {			// ^C::コピー
      bool bOK = CopyResult();
      // The tip is placed 5 pixels inside the client area's top-left corner.
      Point loc = PointToScreen(Point.Empty); loc.Offset(5, 5);
      ufWellaRex.TipA.Show(this, null, bOK ? "コピーしました。" :
					       "コピーに失敗しました。",
			    bOK ? ToolTipIcon.Info : ToolTipIcon.Error, loc);
    }
      e.Handled = true;
      break;
    }
  }
  //================

  // 破棄
  protected override void Dispose(bool disposing) {
    if (disposing && components != null) components.Dispose();
    base.Dispose(disposing);
  }

  // コントロール配置
  private void InitializeComponent() {
    laB = new Label();
    btCopy = new Button();
    btClose = new Button();
    pnButton = new Panel();
    btUpdateData = new Button();
    laA = new Label();
    pnButton.SuspendLayout();
    SuspendLayout();
    // laB
    laB.AutoSize = true;
    laB.Location = new Point(10, 31);
    laB.Margin = new Padding(3);
    laB.Name = "laB";
    laB.Size = new Size(23, 15);
    laB.TabIndex = 1;
    laB.Text = "laB";
    // btCopy
    btCopy.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    btCopy.Location = new Point(18, 9);
    btCopy.Name = "btCopy";
    btCopy.Size = new Size(75, 25);
    btCopy.TabIndex = 0;
    btCopy.Text = "コピー";
    btCopy.UseVisualStyleBackColor = true;
    btCopy.Click += btCopyClick;
    // btClose
    btClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    btClose.Location = new Point(188, 9);
    btClose.Name = "btClose";
    btClose.Size = new Size(75, 25);
    btClose.TabIndex = 2;
    btClose.Text = "閉じる";
    btClose.UseVisualStyleBackColor = true;
    btClose.Click += btCloseClick;
    // pnButton
    pnButton.BackColor = SystemColors.Control;
    pnButton.Controls.Add(btUpdateData);
    pnButton.Controls.Add(btCopy);
    pnButton.Controls.Add(btClose);
    pnButton.Dock = DockStyle.Bottom;
    pnButton.Location = new Point(0, 58);
    pnButton.Name = "pnButton";
    pnButton.Size = new Size(275, 43);
    pnButton.TabIndex = 2;
    // btUpdateData
    btUpdateData.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    btUpdateData.Location = new Point(103, 9);
    btUpdateData.Name = "btUpdateData";
    btUpdateData.Size = new Size(75, 25);
    btUpdateData.TabIndex = 1;
    btUpdateData.Text = "値更新";
    btUpdateData.UseVisualStyleBackColor = true;
    btUpdateData.Click += btUpdateDataClick;
    // laA
    laA.AutoSize = true;
    laA.Location = new Point(10, 10);
    laA.Margin = new Padding(3);
    laA.Name = "laA";
    laA.Size = new Size(24, 15);
    laA.TabIndex = 0;
    laA.Text = "laA";
    // ufStatistics
    AutoScaleDimensions = new SizeF(96F, 96F);
    AutoScaleMode = AutoScaleMode.Dpi;
    AutoSizeMode = AutoSizeMode.GrowAndShrink;
    BackColor = SystemColors.Window;
    ClientSize = new Size(275, 101);
    Controls.Add(laA);
    Controls.Add(pnButton);
    Controls.Add(laB);
    Font = new Font("Yu Gothic UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 128);
    FormBorderStyle = FormBorderStyle.FixedSingle;
    KeyPreview = true;
    MaximizeBox = false;
    MinimizeBox = false;
    MinimumSize = new Size(230, 120);
    Name = "ufStatistics";
    StartPosition = FormStartPosition.Manual;
    Text = "ufStatistics";
    Activated += ufStatisticsActivated;
    FormClosing += ufStatisticsFormClosing;
    Shown += ufStatisticsShown;
    KeyDown += ufStatisticsDown;
    pnButton.ResumeLayout(false);
    ResumeLayout(false);
    PerformLayout();
  }
}
}
