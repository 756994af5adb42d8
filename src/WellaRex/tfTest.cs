/*
 * Developer test form opened from the developer menu (Alt+Shift on the Home item); shows whether
 * the Home timer was switched on.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WellaRex {
   internal class tfTest : Form {
      internal tfTest(bool bHome)
      {
         Controls.Add(new Label { Text = "時間経過でホーム表示： " + (bHome ? "有効" : "無効"), AutoSize = true, Location = new Point(12, 12) });
         Text = "tfTest";
         ClientSize = new Size(260, 44);
      }
   }
}
