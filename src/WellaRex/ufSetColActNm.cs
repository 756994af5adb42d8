/*
 * Dialog that names column-display set i of the active list (ufWellaRex.saColActive[i]). OK stores
 * the text; an empty name brings back the numbered default of sColActiveName.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WellaRex {
   internal class ufSetColActNm : Form {
      readonly int iSet;
      readonly TextBox tbName = new TextBox { Location = new Point(12, 12), Width = 260 };

      internal ufSetColActNm(int i)
      {
         iSet = i;
         Text = $"列表示セット {i + 1} の名前";
         tbName.Text = ufWellaRex.saColActive[i];
         var btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, 44) };
         var btCancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point(197, 44) };
         btOK.Click += (s, e) => ufWellaRex.saColActive[iSet] = tbName.Text.Trim();
         Controls.AddRange(new Control[] { tbName, btOK, btCancel });
         AcceptButton = btOK;
         CancelButton = btCancel;
         ClientSize = new Size(284, 79);
         FormBorderStyle = FormBorderStyle.FixedDialog;
         MaximizeBox = MinimizeBox = ShowInTaskbar = false;
         StartPosition = FormStartPosition.CenterParent;
      }
   }
}
