/*
 * Holds a set of menu items together with one index.
 */
using System;
using System.Windows.Forms;

namespace WellaRex {
    /// <summary>
    /// 係数設定メニュー情報
    /// </summary>
    internal class CCoefMenu {
        internal ToolStripMenuItem[] Menus;
        internal int Index;
    }
}
