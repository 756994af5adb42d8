/*
 * Builds the form's menu items. Each AddMenuItem helper formats the text with a "(&X)" access-key
 * suffix, sets the check mark, enabled state, image and back colour, and adds the item either to a
 * ContextMenuStrip (ctActive by default) or to a parent item's drop-down. The AddMenuItemD/DI
 * variants tick an item when its text matches the current double-click option. SetPriorityMenu
 * uses oSelectedProcess to resolve one selected process, reads its priority class and stores a
 * ProcessPriorityClass in each item's Tag. Two properties switch ellipsis trimming on strFmt and
 * strFmtHdr.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WellaRex
{
  internal partial class ufWellaRex : Form
  {
    /// <summary>
    /// Adds one child item whose access key is the letter 'A' + nAcc; for example nValue 50 and
    /// nAcc 2 give "50 (&amp;C)". nTagValue is kept in Tag so a click handler can read it back.
    /// </summary>
    internal void SetVolumeMenu(ToolStripMenuItem oItem, int nValue, int nAcc, bool bChecked, int nTagValue)
    {
      // &A&B&C&D&E&F&G&H&I&J&K&L&M は制御文字の連続でエラー
      // https://stackoverflow.com/questions/35991184/menu-item-ampersand-character-doubling-if-at-specific-position
      // メソッド名をSetVolumeMenuに変更
      // V5.0.5
      string s = string.Format("{0} (&{1})", nValue, (char)('A' + nAcc));

      // https://stackoverflow.com/questions/48087701/is-there-a-way-to-attach-a-tag-to-raw-windows-form-control-so-it-doesnt-get-lost
      object obj = oItem.DropDownItems.Add(s);
      // Add(string) returns a ToolStripItem; the cast relies on the drop-down creating a
      // ToolStripMenuItem for plain text.
      ToolStripMenuItem mi = (ToolStripMenuItem)obj;
      mi.Tag = nTagValue;
      mi.Checked = bChecked;
    }

    // V2.8.7
    private void SetPriorityMenu(ToolStripMenuItem oItem)
    {
      // The handler is attached before the null check below, so it is wired even when no priority
      // items get added.
      oItem.DropDownItemClicked += ChangePriorityClicked;

      string sProc;
      // csMenuPriority is only the command name shown in the error messages.
      System.Diagnostics.Process oPs = oSelectedProcess(out sProc, csMenuPriority);
      if (oPs == null)
        return;

      System.Diagnostics.ProcessPriorityClass cCurrent;
      // Reading PriorityClass can throw, for example when access is denied or the process has
      // exited.
      try {
        cCurrent = oPs.PriorityClass;
      }
      catch { // テーブル上は Idle  システムでは Normal だったりする場合 //v4.2.8
        // -1 matches no enum member, so no item will be checked.
        cCurrent = (System.Diagnostics.ProcessPriorityClass)(-1);
      }
      finally {
        // The Process handle is released whether or not the read succeeded; oPs is not used after
        // this.
        oPs.Dispose();
      }

      int i = 0;
      // Access keys are digits in dictionary enumeration order, so the third entry gets "(&2)".
      foreach (KeyValuePair <System.Diagnostics.ProcessPriorityClass, string> kv in dcPriority) {
        object obj = oItem.DropDownItems.Add(kv.Value + "(&" + (i++).ToString() + ")");
        ToolStripMenuItem mi = (ToolStripMenuItem)obj;

        mi.Tag = kv.Key; // プロセス優先クラスを保存する
        if (kv.Key == cCurrent) { // 現在値
          mi.Checked = true;
        }
      }
    }

    // V2.8.7
    // プロセスが１つと限らないメソッドの場合は下記は使用しない
    private System.Diagnostics.Process oSelectedProcess(out string sProc, string sCmd)
    {
      // The out parameter must be assigned before any of the early returns below.
      sProc = "";

      // V3.9.8
      int nRows = dgActive.SelectedRows.Count;
      // With no selected row it returns null without showing a message.
      if (nRows <= 0)
        return null;
      DataGridViewRow dr = dgActive.SelectedRows[0];

      // PID を取得する
      int[] PID = ((CPid)dr.Cells[coPid.Index].Value).Pids; // V4.2.0

      // V2.8.7
      if (nRows > 1 || PID.Length > 1)
      {
        Library.MsgBoxA.MBox($"「{sCmd}」は、" +
          $"同時に複数プロセスを指定できません。");
        return null;
      }

      // プロセス名を取得する
      string sProcName = ((CName)dr.HeaderCell.Value).Name;
      // V3.9.8...
      int nPid = PID[0];

      // Caller-facing label, for example "プロセス foo PID 1234", reused in the error message below.
      sProc = "プロセス " + sProcName + " PID " + nPid;

      // プロセスを取得する
      System.Diagnostics.Process oPs;
      try {
        // GetProcessById throws when no process with that id is running; the caller owns and must
        // dispose the returned Process.
        oPs = System.Diagnostics.Process.GetProcessById(nPid);
      }
      catch (Exception e) {
        Library.MsgBoxA.MBox(sProc + "\n" +
          "PID からのプロセス取得に失敗しました。\n" + e.Message);
        return null;
      }
      return oPs;
    }

    // V3.1.0 -----------------------------
    private ToolStripMenuItem AddMenuItemDI(string sText, string sSC, bool bSeparate, bool bEnable)
    {
      // Ticked when the text equals the entry of lsDblClickIgnore selected by iDblClickIgnore.
      bool bChecked = (sText == lsDblClickIgnore[iDblClickIgnore]);
      return AddMenuItem(sText, sSC, bChecked, bSeparate, bEnable);
    }

    // V2.8.0 -----------------------------
    private ToolStripMenuItem AddMenuItemD(string sText, string sSC, bool bSeparate, bool bEnable)
    {
      bool bChecked = (sText == lsDblClickActive[iDblClickActive]);
      // nImage -1 means no image is set.
      return AddMenuItem(sText, sSC, bChecked, bSeparate, bEnable, -1);
    }
    private ToolStripMenuItem AddMenuItemD(ToolStripMenuItem tsmi, string sText, string sSC, bool bSep, bool bEnable)
    {
      bool bChecked = (sText == lsDblClickActive[iDblClickActive]);
      return AddMenuItem(tsmi, sText, sSC, bChecked, bSep, bEnable, -1, Color.Empty);
    }
    //-----------------------------------
    private ToolStripMenuItem AddMenuItem(string sText, string sSC)
    {
      // Defaults: unchecked, no separator, enabled, no image, default back colour.
      return AddMenuItem(sText, sSC, false, false, true, -1, Color.Empty);
    }

    private ToolStripMenuItem AddMenuItem(string sText, string sSC, bool bChecked)
    {
      return AddMenuItem(sText, sSC, bChecked, false, true, -1, Color.Empty);
    }
    private ToolStripMenuItem AddMenuItem(string sText, string sSC, bool bChecked, bool bSeparate)
    {
      return AddMenuItem(sText, sSC, bChecked, bSeparate, true, -1, Color.Empty);
    }
    private ToolStripMenuItem AddMenuItem(string sText, string sSC, bool bChecked, bool bSeparate, bool bEnable)
    {
      return AddMenuItem(sText, sSC, bChecked, bSeparate, bEnable, -1, Color.Empty);
    }
    private ToolStripMenuItem AddMenuItem(string sText, string sSC, bool bChecked, bool bSeparate, bool bEnable, int nImage)
    {
      return AddMenuItem(sText, sSC, bChecked, bSeparate, bEnable, nImage, Color.Empty);
    }
    private ToolStripMenuItem AddMenuItem(string sText, string sSC, bool bChecked, bool bSeparate, bool bEnable, int nImage, Color oBackColor)
    {
      // These overloads without a menu strip all end up adding to ctActive.
      return AddMenuItem(sText, sSC, bChecked, bSeparate, bEnable, nImage, oBackColor, ctActive);
    }
    internal ToolStripMenuItem AddMenuItem(
      string sText, string sSC, bool bChecked, bool bSeparate,
      bool bEnable, int nImage, Color oBackColor, ContextMenuStrip ctMenuStrip)
    {
      ToolStripMenuItem tsi = new ToolStripMenuItem();
      if (bSeparate)
      {
        // The separator is added first, so it sits directly above the new item.
        ctMenuStrip.Items.Add(new ToolStripSeparator());
      }
      // ToolStripMenuItemでのショートキーの記述方法： (&N)
      string s = sText;
      // Only an empty sSC skips the suffix; for example "Copy" with "C" becomes "Copy(&C)".
      if (sSC != "")
      {
        s += "(&" + sSC + ")";
      }
      tsi.Text = s;
      tsi.Checked = bChecked;
      // A negative nImage leaves ImageIndex untouched.
      if (nImage >= 0)
      {
        tsi.ImageIndex = nImage;
      }
      tsi.Enabled = bEnable;
      // Color.Empty serves as "keep the default colour".
      if (oBackColor != Color.Empty)
      {
        tsi.BackColor = oBackColor;
      }
      ctMenuStrip.Items.Add(tsi);
      return tsi;
    }
    // ToolStripDropDownItemでのメニューリストの追加方法 // V2.0.8
    internal ToolStripMenuItem AddMenuItem(
      ToolStripMenuItem tsmi, string sText, string sSC, bool bChecked, 
      bool bSeparate, bool bEnable, int nImage, Color oBackColor)
    {
      // Same steps as the overload above, but the item goes into tsmi's drop-down instead of a
      // context menu.
      ToolStripMenuItem tsi = new ToolStripMenuItem();
      if (bSeparate)
      {
        tsmi.DropDownItems.Add(new ToolStripSeparator());
      }
      // ToolStripMenuItemでのショートキーの記述方法： (&N)
      string s = sText;
      if (sSC != "")
      {
        s += "(&" + sSC + ")";
      }
      tsi.Text = s;
      tsi.Checked = bChecked;
      if (nImage >= 0)
      {
        tsi.ImageIndex = nImage;
      }
      tsi.Enabled = bEnable;
      if (oBackColor != Color.Empty)
      {
        tsi.BackColor = oBackColor;
      }
      tsmi.DropDownItems.Add(tsi);
      return tsi;
    }

    private ToolStripMenuItem AddMenuItem(
      ToolStripMenuItem oTsdd, string sText, string sSC)
    {
      string sT = sText;
      // Unlike the overloads above, a null sSC also skips the suffix.
      if (!string.IsNullOrEmpty(sSC))
      {
        sT += "(&" + sSC + ")";
      }
      return (ToolStripMenuItem)oTsdd.DropDownItems.Add(sT);
    }
    private ToolStripMenuItem AddMenuItem(
      ToolStripMenuItem oTsdd, string sText, string sSC, bool bChecked)
    {
      string sT = sText;
      if (!string.IsNullOrEmpty(sSC))
      {
        sT += "(&" + sSC + ")";
      }
      ToolStripMenuItem oR = (ToolStripMenuItem)oTsdd.DropDownItems.Add(sT);
      // Checked is set only when true, so an unchecked item keeps the default state.
      if (bChecked)
      {
        oR.Checked = true;
      }
      return oR;
    }

    private bool bEllipsis
    { // 三点リーダのPトークン

      get
      {
        // Tests Trimming with a bitwise AND against EllipsisCharacter (value 3): None gives false
        // and EllipsisCharacter gives true.
        return (strFmt.Trimming & StringTrimming.EllipsisCharacter) != 0;
      }

      set
      {
        if (value)
        {
          // Setting from None yields EllipsisCharacter, and clearing from EllipsisCharacter yields
          // None.
          strFmt.Trimming |= StringTrimming.EllipsisCharacter;
        }
        else
        {
          strFmt.Trimming &= ~StringTrimming.EllipsisCharacter;
        }
      }
    }
    private bool bEllipsisHeader
    { // 三点リーダのPトークン // V2.8.7

      get
      {
        // Same bit test as bEllipsis, but on the header format strFmtHdr.
        return (strFmtHdr.Trimming & StringTrimming.EllipsisCharacter) != 0;
      }

      set
      {
        if (value)
        {
          strFmtHdr.Trimming |= StringTrimming.EllipsisCharacter;
        }
        else
        {
          strFmtHdr.Trimming &= ~StringTrimming.EllipsisCharacter;
        }
      }
    }
  }
}
