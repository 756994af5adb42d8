/*
 * Names a target and where its substitute icon comes from, an executable path, an icon file path
 * or a stock shell icon id, with an icon index. IconKind selects which source applies.
 */
using W32 = Win32Api.W32;

namespace WellaRex {
    /// <summary>
    /// アイコン代理情報インデックス
    /// </summary>
    internal class CIconAlt {
        internal string Tgt;
        internal EIcon IconKind;
        internal string IconPath;
        internal W32.SHSTOCKICONID SIID;
        internal int IconIndex;
        internal enum EIcon { ExePath, IconPath, SIID };
    }
}
