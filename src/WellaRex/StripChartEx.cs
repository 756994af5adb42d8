/*
 * Speed chart whose vertical maximum comes from a fixed table of scales, with a separate percent
 * table for the CPU chart. Assigning ScaleIndex sets ScaleMax and can refresh the chart's label on
 * the status form.
 */
using Library;
using System;

namespace WellaRex {

    /// <summary>
    /// 速度表示用グラフ
    /// </summary>
    internal class StripChartEx : StripChart {
        private const float toKB = 1 / 1024f;
        private const float toMB = 1 / 1048576f;
        private const float toGB = 1 / 1073741824f;

        internal EChart Chart;

        /// <summary>
        /// The initializer bypasses the setter, so ScaleMax is not set from this value until
        /// ScaleIndex is assigned.
        /// </summary>
        private int scaleIndex = 6;
        internal int ScaleIndex {
            get => scaleIndex;
            set {
                scaleIndex = value;
                // The index must fit the chosen table: 0 to 6 for the CPU chart and 0 to 18
                // otherwise.
                ScaleMax = (this == ufWellaRex.chartCpu ? ScaleValueCpu : ScaleValue)[value];
                if (ufWellaRex.oSysState is ufSysState f) {
                    int i = Array.FindIndex(ufWellaRex.chartAll, c => c == this);
                    // Only labels whose flags include a MaskRelUnit bit depend on the scale, so
                    // only those are redrawn.
                    if ((f.ChartLabel(i) & EChartLa.MaskRelUnit) != 0) { f.SetChartLabel(i); }
                }
            }
        }

        internal EScaleMode ScaleMode = EScaleMode.Auto;

        /// <summary>Chart that manages this chart's scale; charts with the same one are scale sisters.</summary>
        internal StripChartEx cwMngr;
        /// <summary>Scale step set by hand, from which semi-auto starts again.</summary>
        internal int cIx;
        /// <summary>Step chosen from the top or the bottom list of the scale menu, applied by SetScale in manual mode (-1: none).</summary>
        internal int ScaleTopIx = -1, ScaleBottomIx = -1;
        /// <summary>The log maximum follows the data until it is chosen by hand.</summary>
        internal bool ScaleLogAutoMax = true;

        internal StripChartEx(bool ownerPaint, int dataLen, bool doubleData) : base(ownerPaint, dataLen, doubleData) {
            cwMngr = this;
        }

        /// <summary>Copies the scale lines (axis) of src.</summary>
        internal void CopyAxis(StripChartEx src) {
            Scale = src.Scale;
            ScaleDiv = src.ScaleDiv;
            ScaleLength = src.ScaleLength;
            ScaleColor = src.ScaleColor;
            if (cntrl != null) RedrawChart();
        }

        /// <summary>Sets the scale to step ix, with -1 to the first step above the data, and returns the step's value.</summary>
        internal float ScaleValueAt(int ix) {
            float[] tbl = this == ufWellaRex.chartCpu ? ScaleValueCpu : ScaleValue;
            if (ix < 0 && GetMinMaxAve(DblData ? 2 : 0, false, false, out _, out float max, out _))
                for (ix = 0; ix < tbl.Length - 1 && max >= tbl[ix]; ix++) { }
            if (ix >= 0) ScaleIndex = Math.Min(ix, tbl.Length - 1);
            return tbl[ScaleIndex];
        }

        /// <summary>速度目盛数値</summary>
        internal static string[] ScaleTxt = new string[] { "10 KB/s", "20 KB/s", "50 KB/s", "100 KB/s", "200 KB/s", "500 KB/s", "1 MB/s", "2 MB/s", "5 MB/s", "10 MB/s", "20 MB/s", "50 MB/s", "100 MB/s", "200 MB/s", "500 MB/s", "1 GB/s", "2 GB/s", "5 GB/s", "10 GB/s" };
        /// <summary>
        /// The (float)1024 factor keeps the last three products out of int arithmetic;
        /// 2*1024*1024*1024 is 2^31, beyond int.MaxValue.
        /// </summary>
        internal static float[] ScaleValue = new float[] { 10 * 1024, 20 * 1024, 50 * 1024, 100 * 1024, 200 * 1024, 500 * 1024, 1024 * 1024, 2 * 1024 * 1024, 5 * 1024 * 1024, 10 * 1024 * 1024, 20 * 1024 * 1024, 50 * 1024 * 1024, 100 * 1024 * 1024, 200 * 1024 * 1024, 500 * 1024 * 1024, 1024 * 1024 * 1024, 2 * 1024 * 1024 * (float)1024, 5 * 1024 * 1024 * (float)1024, 10 * 1024 * 1024 * (float)1024 };
        internal static string[] ScaleTxtCpu = new string[] { "1 %", "2 %", "5 %", "10 %", "20 %", "50 %", "100 %" };
        internal static float[] ScaleValueCpu = new float[] { 1, 2, 5, 10, 20, 50, 100 };

        /// <summary>
        /// Parallel to ScaleTxt and ScaleValue: index 7 is 2 MB/s, and 2097152 × toMB = 2, the
        /// number in that scale's unit.
        /// </summary>
        internal static float[] ScaleUnit = new float[] { toKB, toKB, toKB, toKB, toKB, toKB, toMB, toMB, toMB, toMB, toMB, toMB, toMB, toMB, toMB, toGB, toGB, toGB, toGB };
    }
}
