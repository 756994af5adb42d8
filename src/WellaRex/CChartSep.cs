/*
 * Pairs an EChartSep value with a description text.
 */
using Library;

namespace WellaRex {
    /// <summary>区切り有り情報</summary>
    internal class CChartSep {
        internal EChartSep Sep;
        internal string Desc;
    }
}
