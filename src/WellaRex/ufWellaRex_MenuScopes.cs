/*
 * Builds and handles the right-click menus for the charts of the main window, the system-state
 * window, the watch windows and the monitor window. MenuScope builds the chart-width list and the
 * label menu, and it keeps tsmi, tsItem and eMod for the menu being built or clicked. Each small
 * scope class holds the menu items it created and a link back to its owner. Its click handler
 * compares the clicked item with those references and then changes charts or settings. Names used
 * here without an instance, such as chartRights, chartCpu, oSysState, nWidthLast and bShowChart,
 * are static members of ufWellaRex, so a change reaches every window that reads them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using Library;
using System.Numerics;

namespace WellaRex {
  internal partial class ufWellaRex : Form {

    //--------------------

    private sealed partial class MenuScope {
      /// <summary>
      /// Back link to the form; the nested classes reach its instance members, such as AddMenuItem,
      /// ctActive and SetChartTooltip, through this field.
      /// </summary>
      internal ufWellaRex oUfWellaRex;
      /// <summary>
      /// tsmi is the parent menu item currently being filled, and tsItem is the item most recently
      /// added or clicked; later builders and handlers overwrite both.
      /// </summary>
      internal ToolStripMenuItem tsmi, tsItem;
      internal Keys eMod;
      internal Control oSrc;
      internal bool bEnable;

      // 現在値の分割表示の幅を設定する。負は割合(%)。
      internal void SetWidthLast(int wi) {
        // c carries the new value and is passed by ref to both watch-chart calls below, so the
        // second call sees whatever the first one stored in it.
        WidthState c = new() { wi = wi };
        // The static nWidthLast is stored before the charts are set, because ChartWidthMake later
        // reads it to choose between percent and pixel arithmetic.
        nWidthLast = wi;
        chartCpu.WidthLast = wi;
        foreach (StripChartEx chart in chartRights)
          chart.WidthLast = wi;
        SetChartWidthLast(oWatchProc, chartWatchProc, ref c);
        SetChartWidthLast(oWatchSys, chartWatchSys, ref c);
        // Tooltips are rebuilt last, after every chart holds the new value.
        oUfWellaRex.SetChartTooltip();
      }

      // グラフの幅の設定のメニューの作成。
      internal void ChartWidthMake(string sc, Form form, StripChart chrt, bool bEn) {
        ChartWidthMenu cw = new ChartWidthMenu();
        int i, nn, nIdx, v;
        int[] nts;
        bool bMax, bChang;

        cw.parent = this;
        cw.chrt = chrt;
        cw.form = form;
        cw.ti = oUfWellaRex.AddMenuItem("グラフの幅", sc, false);
        // The item is disabled while the form is maximized, because the width choices are computed
        // from the current form width; the tooltip below explains why it is disabled.
        cw.ti.Enabled = bEn && cw.chrt.Enabled && cw.form.WindowState != FormWindowState.Maximized;
        if ( cw.chrt.Enabled && cw.form.WindowState == FormWindowState.Maximized) {
          cw.ti.ToolTipText = "最大化中です。";
        }
        // A value of -100 or lower means the current-value area takes the full width, so cWidth
        // plus WidthLastEffect is treated as one width.
        cw.full = (nWidthLast <= -100);
        if ( cw.form is ufSysState) {
          // Side-by-side charts share the form width, so per-chart sizes are divided by the chart
          // count; a vertical layout divides by 1.
          nn = (oSysState.Vertical) ? 1 : oSysState.ChtCount;
          if ( nWidthLast < 0) {
            // fix is the part of the form width that is not chart. Example: form 1000, cWidth 280,
            // WidthLastEffect 20, three charts gives fix 1000 - 300*3 = 100.
            cw.fix = cw.form.Width - (cw.chrt.cWidth + cw.chrt.WidthLastEffect) * nn;
            // The minimum is never below the panel's minimum width. The maximum comes from the
            // screen's working area, not from the form's MaximumSize.
            cw.min = Math.Max((cw.form.MinimumSize.Width - cw.fix) / nn, CSysState.PnMin.Width);
            cw.max = (Screen.FromControl(cw.form).WorkingArea.Width - cw.fix) / nn;
            if ( !cw.full) {
              // For a percent split, the limits are scaled to the chart part only. Example:
              // nWidthLast -25 gives a factor of 0.75, so a minimum of 200 becomes 150.
              cw.min = (int)Math.Round(cw.min * (1d + (double)nWidthLast / 100d));
              cw.max = (int)Math.Round(cw.max * (1d + (double)nWidthLast / 100d));
            }
          } else {
            cw.fix = cw.form.Width - cw.chrt.cWidth * nn;
            cw.min = Math.Max((cw.form.MinimumSize.Width - cw.fix) / nn, CSysState.PnMin.Width);
            cw.max = (Screen.FromControl(cw.form).WorkingArea.Width - cw.fix) / nn;
          }
        } else {
          if ( nWidthLast < 0) {
            // A single-chart form uses its own MinimumSize and MaximumSize, minus the fixed part,
            // as limits.
            cw.fix = cw.form.Width - cw.chrt.cWidth - cw.chrt.WidthLastEffect;
            cw.min = cw.form.MinimumSize.Width - cw.fix;
            cw.max = cw.form.MaximumSize.Width - cw.fix;
            if ( !cw.full) {
              cw.min = (int)Math.Round(cw.min * (1d + (double)nWidthLast / 100d));
              cw.max = (int)Math.Round(cw.max * (1d + (double)nWidthLast / 100d));
            }
          } else {
            cw.fix = cw.form.Width - cw.chrt.cWidth;
            cw.min = cw.form.MinimumSize.Width - cw.fix;
            cw.max = cw.form.MaximumSize.Width - cw.fix;
          }
        }
        // The minimum is always the first entry, labelled "M".
        cw.AddWidthItem( cw.min, "M");

        if ( bChartWidtnTime) {
          int[] ns = new int[] { 10, 15, 20, 30, 60, 120, 180, 300, 600, 900, 1200, 1800, 3600, 7200, 10800, 18000 };
          nts = new int[ns.Length];
          for ( i = 0; i < ns.Length; i += 1) {
            // In time mode, each preset in seconds becomes a sample count. Example: 60 s at an
            // nUpdateInterval of 500 ms gives 60 / 0.5 = 120 samples.
            nts[i] = (int)Math.Round(ns[i] / (oUfWellaRex.nUpdateInterval * .001));
          }
        } else {
          nts = new int[] {
              20, 50, 100, 200, 300, 400, 500, 600, 1000, 2000, 3000, 4000, 5000, 10000 };
        }
        nIdx = 0;
        bChang = false;
        // nn is the current chart width, in the same units as the presets, so it can be placed
        // into the list in order.
        nn = cw.full ? (cw.chrt.cWidth + cw.chrt.WidthLastEffect) : cw.chrt.cWidth;
        for ( i = 0; i < nts.Length; i += 1) {
          v = nts[i];
          // Presets at or below the minimum are skipped, because "M" already covers them.
          if ( v <= cw.min) {
            continue;
          }
          // The first preset at or above the maximum is clamped to it, labelled "X", and ends the
          // list; if no preset reaches the maximum, no "X" entry is added.
          bMax = v >= cw.max;
          if ( v > cw.max) {
            v = cw.max;
          }
          // The current width is put in once, just before the first preset that is not below it.
          // It is left out when it equals the minimum (already "M") or equals this preset (added
          // just after).
          if ( !bChang && v >= nn) {
            if ( nn != cw.min && v != nn) {
              cw.AddWidthItem( nn, sSck( nIdx++, false));
            }
            bChang = true;
          }
          cw.AddWidthItem( v, (bMax) ? "X" : sSck( nIdx++, false));
          if ( bMax) {
            break;
          }
        }
        // Clicks on the preset items are handled by ChartWidthMenu, which keeps the limits and the
        // form captured in cw.
        cw.ti.DropDownItemClicked += new ToolStripItemClickedEventHandler(cw.OnWidthItemClicked);
        cw.ti.DropDownItems.Add(new ToolStripSeparator());
        // The text box starts at the current width. The h/m/s hint is shown only when the width is
        // not full.
        cw.tstb = new ToolStripTextBox() { Text = (cw.full) ? string.Format("{0}", cw.chrt.cWidth + cw.chrt.WidthLastEffect) : string.Format("{0}", cw.chrt.cWidth),
          ToolTipText = "上記以外の場合、値入力後 [Enter] で設定" + ((cw.full) ? null : "\r\n時間では、末尾に hms(時分秒) の何れかを付加"),
        };
        cw.ti.DropDownItems.Add(cw.tstb);
        cw.tstb.KeyDown += new KeyEventHandler(cw.OnWidthTextKeyDown);
      }

      // グラフのラベルのメニューの作成
      internal void ChartLabelMenu(StripChartEx chart) {
        ChartLabelMenu cl = new ChartLabelMenu();

        cl.parent = this;
        cl.chart = chart;
        // The index comes from finding this chart in chartAll; cl.IsChart is the predicate used for the
        // match.
        cl.chartIdx = Array.FindIndex(chartAll, new Predicate<StripChartEx>(cl.IsChart));
        // The label flags come from the system-state settings for this chart's position in
        // chartAll.
        cl.eChLa = oSysState.ChartLabel(cl.chartIdx);
        cl.show = cl.eChLa.HasFlag(EChartLa.Show);
        tsmi = oUfWellaRex.AddMenuItem("グラフ・ラベル", "L", cl.show);

        // tsmi is now the label menu, so the items added to tsmi below become its children.
        cl.tEach = oUfWellaRex.AddMenuItem(tsmi, "個別に設定する", "E", oSysState.ChartLaEach);
        if ( oSysState.ChartLaEach) {
          cl.tEach.ToolTipText = "Shift を押しながらでは、他のグラフも\r\n同じ個別設定内容にします。";
        }

        tsItem = oUfWellaRex.AddMenuItem(tsmi, "表示する", "S", cl.show, true, true, 0, Color.Empty);
        // The Tag holds the flag that this item toggles, for OnLabelItemClicked.
        tsItem.Tag = EChartLa.Show;
        string sToTip = (oSysState.ChartLaEach) ? "\r\nShift を押しながらでは、他のグラフも\r\n同じ設定にします。" : null;
        tsItem.ToolTipText = "表示項目がない状態で設定すると\r\n全項目を表示します。" + sToTip;

        string s2 = (oSysState.ChartLaEach) ? "Shift を押しながらでは、他のグラフも\r\n同じ設定にします。" : null;
        cl.AddLabelItem("背景を透明にする", "B", EChartLa.BgTransp, s2);

        string s3 = "値の先頭に内容を示す文字を表示\r\nします。S スケール最大、M 最大、\r\nN 最小、A 平均、L 最新" + sToTip;
        cl.AddLabelItem("値内容文字を表示する", "I", EChartLa.Id, s3);

        cl.AddLabelItem("単位を表示する", "U", EChartLa.Unit, s2);

        tsmi.DropDownItems.Add(new ToolStripSeparator());

        // The "Shift shows only this item" hint is given only when at least one item in
        // EChartLa.All is already shown.
        s3 = ((cl.eChLa & EChartLa.All) == 0) ? null : "Shift を押しながらでは、その\r\n項目だけ表示にします。";
        cl.AddLabelItem("タイトルを表示する", "T", EChartLa.Title, s3);
        cl.AddLabelItem("スケール最大を表示する", "C", EChartLa.ScaleMax, s3);
        cl.AddLabelItem("値の最大を表示する", "M", EChartLa.Max, s3);
        cl.AddLabelItem("値の最小を表示する", "N", EChartLa.Min, s3);
        cl.AddLabelItem("値の平均を表示する", "A", EChartLa.Average, s3);
        cl.AddLabelItem("最新の値を表示する", "L", EChartLa.Latest, s3);
        tsmi.DropDownItemClicked += new ToolStripItemClickedEventHandler(cl.OnLabelItemClicked);
      }
    }

    private sealed class PidMatch {
      public int pid;
      public MenuScope owner;

      public PidMatch() { }

      internal bool IsPid(ufWellaRex.CProc c) {
        // Used as a Predicate to find a process entry by its pid.
        return c.Pid == pid;
      }
    }

    private sealed class LogItemScope {
      public ToolStripMenuItem tsmiLog;
      public ChartScaleMenu chartScope;

      public LogItemScope() { }

      internal void ctLogItemClicked(object sdr, ToolStripItemClickedEventArgs ea) {
        // Only the log item is handled here; any other clicked item is ignored.
        if ( ea.ClickedItem == tsmiLog) {
          chartScope.ToggleScaleLog();
          return;
        }
      }
    }

    private sealed class ScaleItemScope {
      public ToolStripMenuItem tsManual, tsSemi, tsAuto;
      public LogItemScope logScope;

      public ScaleItemScope() { }

      internal void ctScaleItemClicked(object sdr, ToolStripItemClickedEventArgs ea) {
        ToolStripItem ti;
        EScaleMode eSM, eC;

        ti = ea.ClickedItem;
        // The log item shares this dropdown, so it is checked first.
        if ( ti == logScope.tsmiLog) {
          logScope.chartScope.ToggleScaleLog();
        } else if ( ti == tsManual || ti == tsSemi || ti == tsAuto) {
          eC = logScope.chartScope.parent.oUfWellaRex.eScaleMode;
          eSM = (EScaleMode)ti.Tag;
          // When a global scale mode was in force, the mode becomes Individual and every right
          // chart keeps the old global mode. Only the clicked chart then takes the newly chosen
          // mode.
          if ( eC != EScaleMode.Individual) {
            logScope.chartScope.parent.oUfWellaRex.eScaleMode = EScaleMode.Individual;
            foreach ( StripChartEx chart in chartRights) {
              chart.ScaleMode = eC;
            }
          }
          logScope.chartScope.chart.ScaleMode = eSM;
          logScope.chartScope.parent.oUfWellaRex.SetChartTooltip();
        } else {
          // Any other item carries a scale index in its Tag. The value -1 means fit the scale to
          // the data; the same index as the current one does nothing.
          int nI = (int)ti.Tag;
          if ( nI == -1) {
            logScope.chartScope.parent.oUfWellaRex.FitChartScale(logScope.chartScope.chart);
          } else if ( nI != logScope.chartScope.chart.ScaleIndex) {
            logScope.chartScope.chart.ScaleIndex = nI;
            logScope.chartScope.parent.oUfWellaRex.SetChartScale(logScope.chartScope.chart);
          }
        }
        // Runs after every branch, including the log toggle, so the list view follows the change.
        logScope.chartScope.parent.oUfWellaRex.bUpdateListIf();
      }
    }

    private sealed class BorderScope {
      public ToolStripMenuItem tsBdrNone, tsBdrSingle, tsBdrShadow, tsBdrResize, tsBdrTitle, tsBdrInfo;
      public MenuScope owner;

      public BorderScope() { }

      internal void ctBorderItemClicked(object sdr, ToolStripItemClickedEventArgs ea) {
        // The menu is closed before the border is changed.
        owner.oUfWellaRex.ctActive.Close();
        ToolStripItem ti = ea.ClickedItem;
        // The clicked item is mapped to a border style; an item that matches none of them falls
        // back to Sizable.
        EBorder eBdr = ti == tsBdrNone ? EBorder.None
          : (ti == tsBdrSingle ? EBorder.Single
          : (ti == tsBdrShadow ? EBorder.SingleShadow
          : (ti == tsBdrResize ? EBorder.Sizable
          : (ti == tsBdrTitle ? EBorder.Title
          : (ti == tsBdrInfo ? EBorder.Info
          : EBorder.Sizable)))));
        // The style is only set when it differs from the current one. Only the Info style also
        // updates the list.
        if ( eBdr != oSysState.Border) {
          oSysState.SetBorderStyle(eBdr);
          if ( eBdr == EBorder.Info) {
            owner.oUfWellaRex.bUpdateListIf();
          }
        }
        return;
      }
    }

    private sealed class ChartSettingScope {
      public ToolStripMenuItem tsShowChart, tsAllData, tsSysPanel, tsManual, tsSemi, tsAuto, tsIndividual, tsScale, tsFull;
      public bool full;
      public ToolStripMenuItem tsColor, tsShowChartValue, tsShowText, tsTip, tsAll, tsFit;
      public MenuScope owner;

      public ChartSettingScope() { }

      internal void ctChartItemClicked(object sdr, ToolStripItemClickedEventArgs ea) {
        ToolStripItem ti = ea.ClickedItem;
        bool bReq = false;

        if ( ti == tsShowChart) {
          // The static flag always flips; the chart is only shown or hidden right away when the
          // extended view is active.
          bShowChart = !bShowChart;
          if ( bExtendActive) {
            owner.oUfWellaRex.ShowHideChart(bShowChart, !bChartAllData);
          }
        } else if ( ti == tsAllData) {
          bChartAllData = !bChartAllData;
          owner.oUfWellaRex.SetChartEnabled(bShowChart);
          if ( bChartAllData && bExtendActive) {
            foreach ( StripChartEx chart in chartRights) {
              // When all-data mode is turned on, the stored data of the right charts is cleared.
              // Charts being displayed are kept: the system charts in system-state mode, otherwise
              // chartRight.
              if ( chartCpu.Enabled && ((owner.oUfWellaRex.bSysState) ? owner.oUfWellaRex.IsSysChart(chart) : chart == owner.oUfWellaRex.chartRight)) {
                continue;
              }
              chart.DataCount = 0;
            }
          }
        } else if ( ti == tsSysPanel) {
          owner.oUfWellaRex.SysPanelMenuSelected();
        } else if ( ti == tsManual || ti == tsSemi || ti == tsAuto || ti == tsIndividual) {
          // The Tag of each scale-mode item holds its EScaleMode, and it becomes the global mode.
          owner.oUfWellaRex.eScaleMode = (EScaleMode)ti.Tag;
          owner.oUfWellaRex.SetChartTooltip();
        } else if ( ti == tsScale) {
          bool bb = !chartCpu.Scale;
          chartCpu.Scale = bb;
          foreach ( StripChartEx chart in chartRights) {
            chart.Scale = bb;
          }
          if ( chartWatchProc != null) {
            chartWatchProc.Scale = bb;
          }
          bReq = true;
        } else if ( ti == tsFull) {
          // The sign of ScaleLength encodes the full option, and `full` holds the state when the
          // menu was built. Example: with full false and a length of 5, every chart gets -5.
          int n = full ? Math.Abs( chartCpu.ScaleLength) : -Math.Abs( chartCpu.ScaleLength);
          chartCpu.ScaleLength = n;
          foreach ( StripChartEx chart in chartRights) {
            chart.ScaleLength = n;
          }
          if ( chartWatchProc != null) {
            chartWatchProc.ScaleLength = n;
          }
          bReq = true;
        } else if ( ti == tsColor) {
          // The menu is closed before the color dialog opens. A cancelled dialog, or the same
          // color, returns without any redraw.
          owner.oUfWellaRex.ctActive.Close();
          Color cT = Color.FromArgb( chartCpu.ScaleColor);
          if ( !owner.oUfWellaRex.SetColor(ref cT, "グラフの目盛りの色")) {
            return;
          }
          int n = cT.ToArgb();
          if ( n == chartCpu.ScaleColor) {
            return;
          }
          chartCpu.ScaleColor = n;
          foreach ( StripChartEx chart in chartRights) {
            chart.ScaleColor = n;
          }
          if ( chartWatchProc != null) {
            chartWatchProc.ScaleColor = n;
          }
          bReq = true;
        } else if ( ti == tsShowChartValue) {
          owner.eMod = Control.ModifierKeys;
          // Shift alone picks FollowX and Ctrl alone picks ChartEdge; exact equality means
          // Shift+Ctrl or no modifier toggles between None and Follow.
          eShowChartValue = (owner.eMod == Keys.Shift) ? EShowChartValue.FollowX :
            ((owner.eMod == Keys.Control) ? EShowChartValue.ChartEdge :
            (eShowChartValue == EShowChartValue.None ? EShowChartValue.Follow : EShowChartValue.None));
          // Every window that shows charts refreshes its mouse-move handling, so the new mode
          // applies everywhere.
          owner.oUfWellaRex.SetChartMouseMove();
          ufMonitor.SetChartMouseMove();
          if ( ufWellaRex.oWatchProc != null) {
            ufWellaRex.oWatchProc.SetChartMouseMove();
          }
          if ( ufWellaRex.oWatchSys != null) {
            ufWellaRex.oWatchSys.SetChartMouseMove();
          }
        }

        // Scale changes redraw only the charts that are visible: the CPU chart, then either the
        // system charts or chartRight, plus the process watch chart.
        if ( bReq) {
          if ( chartCpu.Enabled) {
            chartCpu.RedrawChart();
            if ( owner.oUfWellaRex.bSysState) {
              foreach ( StripChartEx chart in chartRights) {
                if ( owner.oUfWellaRex.IsSysChart(chart)) {
                  chart.RedrawChart();
                }
              }
            } else {
              owner.oUfWellaRex.chartRight.RedrawChart();
            }
          }
          if ( chartWatchProc != null) {
            chartWatchProc.RedrawChart();
          }
        }
      }

      internal void ctTextItemClicked(object sdr, ToolStripItemClickedEventArgs ea) {
        ToolStripItem ti = ea.ClickedItem;

        if ( ti == tsShowText) {
          owner.oUfWellaRex.bShowText = !owner.oUfWellaRex.bShowText;
        } else if ( ti == tsTip) {
          owner.oUfWellaRex.bShowTipOnly = !owner.oUfWellaRex.bShowTipOnly;
          // Turning tip-only on switches off the text in the main window only when the extended
          // view is active and system-state mode is not.
          if ( owner.oUfWellaRex.bShowTipOnly && bExtendActive && !owner.oUfWellaRex.bSysState) {
            owner.oUfWellaRex.OffShowText();
          }
          if ( !owner.oUfWellaRex.bShowTipOnly) {
            // Turning tip-only off removes the tooltip left on laWait.
            TipA.bUnsetTooltip(owner.oUfWellaRex.laWait);
          }
        } else if ( ti == tsAll) {
          bShowTextAll = !bShowTextAll;
        } else if ( ti == tsFit) {
          bShowTextWidth = !bShowTextWidth;
        }

        // The system-state window is refreshed only while it is visible. Its text layout is
        // refreshed for every item except tsShowText, and then its minimum size is recomputed.
        if ( oSysState != null && oSysState.Visible) {
          if ( ti != tsShowText) {
            oSysState.ShowTextChange();
          }
          oSysState.SetMinimumSize();
          owner.oUfWellaRex.bUpdateListIf();
        }
      }
    }

    private sealed class WidthInputScope {
      public ToolStripTextBox tstb;
      public bool per;
      public ChartSettingScope settingScope;

      public WidthInputScope() { }

      internal void ctWidthKeyDown(object sndr, KeyEventArgs ke) {
        if ( ke.KeyCode == Keys.Return) {
          // Full-width characters are turned into half-width ones first, so full-width digits and
          // "%" are accepted.
          string s = ufWellaRex.sZenToHan( tstb.Text, Win32Api.W32.MapFlags.LCMAP_NARROW).Trim();
          if ( s == "") {
            return;
          }
          char c = s[s.Length - 1];
          // A trailing % marks a percentage, which is stored as a negative value. Example: "25%"
          // becomes -25, while "300" stays 300 pixels.
          per = c == '%';
          if ( per) {
            s = s.Substring(0, s.Length - 1);
          }
          decimal dcm;
          // NumberStyles.AllowLeadingSign は、正と負の値を許可する。
          if ( !decimal.TryParse(s, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
            NumberStyles.AllowThousands | NumberStyles.AllowExponent,
            null, out dcm)) {
            return;
          }
          if ( per) {
            dcm = -dcm;
          }
          // Values below -100 are rejected, so "150%" does nothing and "100%" gives -100, the full
          // width. The cast below drops any fraction: "12.7" sets 12, and "1e3" sets 1000.
          if ( dcm < -100 || dcm > int.MaxValue) {
            return;
          }
          settingScope.owner.oUfWellaRex.ctActive.Close();
          settingScope.owner.SetWidthLast( (int)dcm);
          // The Enter key is marked as handled, so it is not processed any further.
          ke.SuppressKeyPress = true;
        }
      }
    }

    private sealed class WatchChartScope {
      public ufWatch oWatch;
      public ToolStripMenuItem tsShare;
      public ufWellaRex.CWatchStg oStg;
      public StripChartDbl chart;
      public bool bSys;
      public int m;
      public MenuScope owner;

      public WatchChartScope() { }

      internal void ctLogMaxItemClicked(object sdr, ToolStripItemClickedEventArgs ea) {
        owner.oUfWellaRex.ctActive.Close();
        // The Tag of the clicked item holds the new log maximum.
        oWatch.SetLogMax( (int)ea.ClickedItem.Tag);
      }

      internal bool SetChartColor(ref int tgt, ref ClickedState c) {
        Color cT = Color.FromArgb( tgt);
        // The dialog title is the window kind followed by the clicked item's text up to "を設定する".
        string s = (bSys ? "システム" : "プロセス") + "監視グラフ： " + c.sClicked.Substring( 0, c.sClicked.IndexOf("を設定する"));
        if ( !owner.oUfWellaRex.SetColor(ref cT, s)) {
          return false;
        }
        int n = cT.ToArgb();
        // false means nothing changed: the dialog was cancelled or the same color was picked. The
        // target is written back through ref only when the color is new, and then the chart is
        // redrawn.
        if ( n == tgt) {
          return false;
        }
        tgt = n;
        chart.RedrawChart();
        return true;
      }

      internal void ctLevelWidthItemClicked(object sdr, ToolStripItemClickedEventArgs ea) {
        // The Tag holds the level width. It is stored in m, and the chart is redrawn only when the
        // value changes.
        m = (int)ea.ClickedItem.Tag;
        if ( m != chart.LevelWidth) {
          chart.LevelWidth = m;
          chart.RedrawChart();
        }
        return;
      }
    }

    private sealed class WindowItemScope {
      public ToolStripMenuItem tsRestore, tsMinimize, tsMaximize, tsBottom, tsTopMost, tsClose;
      public PidMatch pidScope;

      public WindowItemScope() { }

      internal void ctWindowItemClicked(object sdr, ToolStripItemClickedEventArgs ea) {
        ToolStripItem ti = ea.ClickedItem;
        // Each window item calls its matching form method and returns; an item that matches none
        // of them does nothing.
        if ( ti == tsRestore) {
          pidScope.owner.oUfWellaRex.RestoreWindowItem();
          return;
        }
        if ( ti == tsMinimize) {
          pidScope.owner.oUfWellaRex.MinimizeWindowItem();
          return;
        }
        if ( ti == tsMaximize) {
          pidScope.owner.oUfWellaRex.MaximizeWindowItem();
          return;
        }
        if ( ti == tsBottom) {
          pidScope.owner.oUfWellaRex.BottomWindowItem();
          return;
        }
        if ( ti == tsTopMost) {
          pidScope.owner.oUfWellaRex.TopMostWindowItem();
          return;
        }
        if ( ti == tsClose) {               // 閉じる
          pidScope.owner.oUfWellaRex.CloseWindowItem();
        }
        return;
      }
    }

    private sealed class WatchColorScope {
      public ToolStripMenuItem tsFore, tsBack, tsHot, tsLevel;
      public WatchChartScope watchScope;

      public WatchColorScope() { }

      internal void ctColorItemClicked(object sdr, ToolStripItemClickedEventArgs ea) {
        // Non-menu items are ignored. The clicked item is kept in the owner's shared tsItem.
        watchScope.owner.tsItem = ea.ClickedItem as ToolStripMenuItem;
        if ( watchScope.owner.tsItem == null) {
          return;
        }
        watchScope.owner.oUfWellaRex.ctActive.Close();
        ClickedState c;
        c.sClicked = watchScope.owner.tsItem.Text;
        if ( watchScope.owner.tsItem == watchScope.tsShare) {
          // When sharing is turned on, the colors of this chart are copied into the settings, so
          // the shared colors start from this chart.
          watchScope.oStg.ShareColor = !watchScope.oStg.ShareColor;
          if ( watchScope.oStg.ShareColor) {
            watchScope.oStg.ForeColor = watchScope.chart.ForeColor;
            watchScope.oStg.BackColor = watchScope.chart.BackColor;
            watchScope.oStg.HotColor = watchScope.chart.HotColor;
          }
          SetWatchChartColor( true, true);
        } else if ( watchScope.owner.tsItem == tsFore) {
          // Each color is passed by ref as the chart's own field, so SetChartColor writes the new
          // value straight into the chart.
          watchScope.SetChartColor(ref watchScope.chart.ForeColor, ref c);
        } else if ( watchScope.owner.tsItem == tsBack) {
          watchScope.SetChartColor(ref watchScope.chart.BackColor, ref c);
        } else if ( watchScope.owner.tsItem == tsHot) {
          watchScope.SetChartColor(ref watchScope.chart.HotColor, ref c);
        } else if ( watchScope.owner.tsItem == tsLevel) {
          watchScope.SetChartColor(ref watchScope.chart.LevelColor, ref c);
        }
        return;
      }
    }

    private sealed class MonitorScaleScope {
      public ufWellaRex.CMonitor oMoni;
      public ufWellaRex.CMoniItem moi;
      public ufMonitor oForm;
      public MenuScope owner;

      public MonitorScaleScope() { }

      // プロセス監視のスケール設定のメニューの作成
      internal void MonitorScaleMenu(bool scaleAll) {
        ToolStripMenuItem tsShowScale, tsUnit;
        ToolStripMenuItem[] tss;
        string s23 = "MIAB????";
        int[] vs;
        int i;
        System.Windows.Forms.ComboBox cb;
        List<ufWellaRex.CMoniItem> li;

        // The scale names come from the first item's combo box, so oMoni.Items must have at least
        // one item. vs counts, for each scale index, how many items use it.
        cb = oMoni.Items[0].cmScale;
        tss = new ToolStripMenuItem[cb.Items.Count];
        vs = new int[cb.Items.Count];

        li = oMoni.Items;
        ufMonitor Form = oMoni.Form;
        tsUnit = null;

        if ( scaleAll) {
          for ( i = 0; i < li.Count; i += 1) {
            // Example with three items using scales 0, 0 and 2: vs[0] is 2 and vs[2] is 1. Both
            // are shown as Indeterminate, because neither count equals 3.
            vs[ (int)li[i].Scale] += 1;
          }
        } else {
          // A single item's menu also gets a unit submenu, and its clicks are handled by the
          // monitor form.
          tsUnit = owner.oUfWellaRex.AddMenuItem(owner.tsmi, "表示単位", "U", false);
          tsUnit.DropDownItemClicked += new ToolStripItemClickedEventHandler(Form.ctCoefItemClicked);
          Form.AddMenuItemCoef(tsUnit.DropDown, moi);
          owner.tsmi.DropDownItems.Add(new ToolStripSeparator());
          // For a single item, its own scale gets the full count, so that entry alone shows as
          // Checked.
          vs[ (int)moi.Scale] = li.Count;
        }

        for ( i = 0; i < cb.Items.Count; i += 1) {
          int vc = vs[i];
          // The mnemonic key is the character at the same index in s23, and the Tag holds the
          // scale index for the click handler.
          owner.tsItem = owner.oUfWellaRex.AddMenuItem(owner.tsmi, (string)cb.Items[i], s23[i].ToString(), false);
          owner.tsItem.CheckState = (vc == 0) ? CheckState.Unchecked : ((vc == li.Count) ? CheckState.Checked : CheckState.Indeterminate);
          owner.tsItem.Tag = i;
          tss[i] = owner.tsItem;
        }
        owner.tsmi.DropDownItems.Add(new ToolStripSeparator());

        bool bEn;
        CheckState cs;
        // The semi-auto item is enabled unless scale index 0 is Checked, which means every item in
        // scope uses it.
        bEn = tss[0].CheckState != CheckState.Checked;
        if (scaleAll) {
          cs = (oMoni.Items[0].SemiAuto) ? CheckState.Checked : CheckState.Unchecked;
          // Across all items, semi-auto shows Indeterminate as soon as one item differs from the
          // first.
          for (i = 1; i < oMoni.Items.Count; i += 1) {
            if ( ((oMoni.Items[i].SemiAuto) ? CheckState.Checked : CheckState.Unchecked) != cs) {
              cs = CheckState.Indeterminate;
              break;
            }
          }
        } else {
          cs = (moi.SemiAuto) ? CheckState.Checked : CheckState.Unchecked;
        }
        ToolStripMenuItem tsSemi = owner.oUfWellaRex.AddMenuItem( owner.tsmi, "値に合わせるを半自動にする", "J", false);
        tsSemi.Enabled = bEn;
        tsSemi.CheckState = cs;
        if ( bEn) {
          tsSemi.ToolTipText = "スケール設定が「値に合わせる」で、値が\r\n表示範囲外に限りスケールを更新します。";
        }

        tsShowScale = null;
        if (scaleAll) {
          tsShowScale = owner.oUfWellaRex.AddMenuItem(owner.tsmi, "スケール設定を表示する", "S", oMoni.ShowScale);
          if ( oMoni.ShowScale) {
            tsShowScale.ToolTipText = "解除するとより高さを低くできます。\r\n(項目をたくさん表示できます)";
          }
        }

        owner.tsmi.DropDownItemClicked += delegate(Object sdr, ToolStripItemClickedEventArgs ea) {
          ToolStripItem ti;
          ToolStripMenuItem t;
          int j;

          ti = ea.ClickedItem;
          // A click on the unit item returns before ctActive is closed, so the menu stays open.
          if (ti == tsUnit) {
            return;
          }
          owner.oUfWellaRex.ctActive.Close();

          foreach (ToolStripMenuItem tsm in tss) {
            if (tsm == ti) {
              j = (int)ea.ClickedItem.Tag;
              if (scaleAll) {
                foreach ( ufWellaRex.CMoniItem itm in oMoni.Items) {
                  // The scale is applied by setting SelectedIndex on each item's combo box. The
                  // message drops the last four characters of the item text.
                  itm.cmScale.SelectedIndex = j;
                }
                string s = ti.Text.Substring(0, ti.Text.Length - 4);
                oForm.ShowMessage("全グラフのスケールを「" + s + "」にしました。", true, false);
              } else {
                moi.cmScale.SelectedIndex = j;
              }
              return;
            }
          }
          if ( ti == tsShowScale) {
            bool b = !oMoni.ShowScale;
            // ShowScaleChanged can refuse the change. Then a message box says the display would
            // grow too tall, and ShowScale stays as it was.
            if ( oForm.ShowScaleChanged( b)) {
              oMoni.ShowScale = b;
              oForm.SetMinimumSize( oMoni.Items.Count);
            } else {
              MsgBoxA.MBox( oForm, "表示の高さが大きくなり過ぎます。項目を減らす必要があります。");
            }
            return;
          }

          if ( ti == tsSemi) {
            t = (ToolStripMenuItem)ea.ClickedItem;
            // Anything other than Checked, Indeterminate included, turns semi-auto on. Example:
            // mixed items all become semi-auto after one click.
            bool b = t.CheckState != CheckState.Checked;
            if (scaleAll) {
              foreach ( ufWellaRex.CMoniItem itm in oMoni.Items) {
                itm.SemiAuto = b;
              }
              string s = "全グラフの「値に合わせるを半自動にする」を" + ((b) ? "設定" : "解除") + "しました。";
              oForm.ShowMessage( s, true, false);
            } else {
              moi.SemiAuto = b;
            }
          }
          return;
        };
      }
    }
  }
}
