/*
 * Static display settings. Each setting has a constant default with a D suffix and a mutable field
 * initialized from it, so a default can be restored by copying the constant back. Bounds holds a
 * rectangle.
 */
using Library;

namespace WellaRex {
    /// <summary>
    /// フーリエ変換関係
    /// </summary>
    static internal class CFourier {
        internal static System.Drawing.Rectangle Bounds;

        internal const int ValueDigitD = 4;
        internal static int ValueDigit = ValueDigitD;

        internal const bool DaLenSecD = false;
        internal static bool DaLenSec = DaLenSecD;
        internal const bool DaPosSecD = false;
        internal static bool DaPosSec = DaPosSecD;
        internal const bool ChartColorOrgD = true;
        internal static bool ChartColorOrg = ChartColorOrgD;
        internal const bool FreqD = true;
        internal static bool Freq = FreqD;
        internal const bool TipD = true;
        internal static bool Tip = TipD;
        internal const bool IndepD = false;
        internal static bool Indep = IndepD;
        internal const EShowScale ShowScaleD = EShowScale.BgTransp;
        internal static EShowScale ShowScale = ShowScaleD;
    }
}
