/*
 * Records a date, an EChartSep value and an info text as one tag.
 */
using Library;
using System;

namespace WellaRex {

    /// <summary>
    /// SynoTraデータベースUNIXヘッダTAG情報
    /// </summary>
    internal class CSCDataTag {
        internal DateTime Date;
        internal EChartSep Sep;
        internal string Info;
    }
}
