/*
 * Developer test form: lists the registered substitute icons (ufWellaRex.loIconAlt) with the icon
 * the main window's image list holds for each target, and where the substitute comes from.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WellaRex {
   internal class tfIconAlt : Form {
      internal tfIconAlt()
      {
         ufWellaRex oUfWellaRex = WellaRex.oUfWellaRex;
         var lv = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, SmallImageList = oUfWellaRex.oImageList };
         lv.Columns.Add("対象", 300);
         lv.Columns.Add("アイコン", 300);
         lv.Columns.Add("index", 50);
         foreach (CIconAlt ic in ufWellaRex.loIconAlt) {
            string sIcon = ic.IconKind == CIconAlt.EIcon.SIID ? "SIID_" + ic.SIID : ic.IconPath;
            lv.Items.Add(new ListViewItem(new[] { ic.Tgt, sIcon, ic.IconIndex.ToString() }, oUfWellaRex.iSetImageList(ic.Tgt)));
         }
         Controls.Add(lv);
         Text = $"代替アイコン ({ufWellaRex.loIconAlt.Count})";
         ClientSize = new Size(680, 300);
      }
   }
}
