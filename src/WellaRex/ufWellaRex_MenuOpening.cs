/*
 * Rebuilds a context menu each time one of the form's strips opens. The handler picks one menu
 * kind from the source control, from the modifier keys (read once) and from the cursor position,
 * and stores it in eMenu. It then removes the previous items and appends the items for that kind.
 * Fields set here, such as ctActive, ctActiveSourceControl, hWndClicked, oProcClicked and
 * oDgActColMenu, carry the opening's context to click handlers that run later. Many submenus
 * attach lambdas or small scope objects that capture the items created in this opening, so their
 * handlers match clicks by item identity or by Tag.
 */
using Library;
using Library.Extension;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Win32Api;
using static Win32Api.W32;

namespace WellaRex
{
  // Ui or Widgets
  partial class ufWellaRex : Form
  {
    // ウインドウ・メニュー
    private void ctMenu_Opening( object sender, CancelEventArgs e )
    {
      // Runs first on every opening, before the menu kind is chosen, so it still happens for
      // openings that later return early or are cancelled.
      RestartTmHomeIf();

      // Records whether the primary window menu is the one opening, before any early return below,
      // so other code sees the flag even when the menu is later cancelled.
      ctMenuVisible = sender == ctMenu;

      // The null check lets callers invoke this method without event arguments instead of through
      // the Opening event.
      if( e != null )
        e.Cancel = false; // ContextMenuStrip結合時はShow()だけだとキャンセル状態で閉じる
      AvertBusy();
      // Kept in a field because the nested menu classes and later click handlers use ctActive, for
      // example to close the strip before acting on a choice.
      ctActive = (ContextMenuStrip)sender;

      // With no active form the source control is treated as absent, and the menu falls through to
      // the no-source branches below.
      Control oCtSrc = ActiveForm == null ? null : ctActive.SourceControl;
      // Stored for click handlers, which run after opening and need to know which control the menu
      // was opened over.
      ctActiveSourceControl = oCtSrc;
      // ModifierKeys is read once here and every branch below tests this copy; the keys are reset
      // after the default is taken, so reading ModifierKeys again later in this method would give
      // a different answer.
      var eMod = ModifierKeys; // ⇒既定値取得後リセットなのでこの後の使用禁止
      // The screen position is taken once; the grid and wait-tab tests below convert this same
      // point into their own client coordinates.
      var oPt = Cursor.Position;
      // The sentinel lies outside any client area, so header and column hit tests fail when the
      // menu was not opened over the grid; int.MinValue is avoided because it makes drawing much
      // heavier.
      var ptDgCl = new Point( -999, -999 ); // 本当は int.MinValue が良いけど描画負荷めっちゃ増える
      // True both when the strip has no source control and when no form of the application is
      // active.
      bool fNoSrc = oCtSrc == null;
      bool fDgSrc = false;
      bool fHeader = false;
      bool fIgSrc = false;
      // The tests below stay false when there is no source control, which sends such openings to
      // the no-source branches.
      bool fExtTrg = false;
      if( !fNoSrc )
      {
        // Only the active process grid itself counts as a grid source; other grids fall through to
        // later tests.
        fDgSrc = oCtSrc.Equals( dgActive );
        if( fDgSrc )
        {
          // Kept in ptDgCl so the column-header branch can find the clicked column from its X
          // coordinate.
          ptDgCl = dgActive.PointToClient( oPt );
          // A click counts as on the header when its client Y is no lower than the top-left header
          // cell's content bottom plus its bottom padding.
          fHeader = ptDgCl.Y <= dgActive.TopLeftHeaderCell.ContentBounds.Bottom
                                 + dgActive.TopLeftHeaderCell.InheritedStyle.Padding.Bottom;
        }

        // The ignore list gets its own menus, chosen by its selection count and by Ctrl.
        fIgSrc = oCtSrc.Equals( lvIgnore );
        // The extend trigger is hit either on the check box itself or on the form when the wait
        // tab is shown and the cursor lies inside the check box bounds mapped to that tab page.
        fExtTrg = oCtSrc == cxExtend ||
                  ( oCtSrc == this && tabWellaRex.SelectedTab == tpWait && cxExtend.Bounds.Contains( tpWait.PointToClient( oPt ) ) );
      }
      // For the grid this counts selected rows and for the ignore list selected items; -1 means
      // neither, so every "> 0" and "== 0" test below is false for other sources.
      int nDgSelected = fDgSrc  ? dgActive.Rows.GetRowCount( DataGridViewElementStates.Selected )
                      : fIgSrc  ? lvIgnore.SelectedItems.Count
                      : -1;

      // Branch order decides the menu: header wins over any modifier, Shift and Ctrl on the grid
      // win over selection, and Settings is the fallback when nothing else matches.
      if( fHeader )
        eMenu = ECtMenu.ActColHeader;

      else if( fDgSrc && eMod == Keys.Shift )
        eMenu = ECtMenu.Imediate;

      else if( fDgSrc && eMod == Keys.Control )
        eMenu = ECtMenu.DblClkActive;

      else if( fDgSrc && nDgSelected > 0 && eMod == Keys.None )
        eMenu = ECtMenu.Manage;

      else if( fDgSrc && ( nDgSelected == 0 || eMod == Keys.Shift ) )
        eMenu = ECtMenu.AllWin;

      else if( fIgSrc && nDgSelected  > 0 )
        eMenu = ECtMenu.Ignore;

      else if( fIgSrc && eMod == Keys.Control )
        eMenu = ECtMenu.DblClkIgnore;

      else if( bExtendActive && eMod == Keys.Shift
               && oSysState != null
               && ( oCtSrc == oSysState.pnCpu || oCtSrc == oSysState.pnPhys || oCtSrc == oSysState.pnCommit
                 || oCtSrc == oSysState.pnIo  || oCtSrc == oSysState.pnDisk || oCtSrc == oSysState.pnNet    ) )
        eMenu = ECtMenu.SysPanel;

      else if( ( ( oCtSrc == pnCpu || oCtSrc == pnRight ) && chartCpu.Enabled && ! bSysState )
               || ( eMod == Keys.None && oSysState != null
                    && ( oCtSrc == oSysState.pnCpu || oCtSrc == oSysState.pnPhys || oCtSrc == oSysState.pnCommit
                      || oCtSrc == oSysState.pnIo  || oCtSrc == oSysState.pnDisk || oCtSrc == oSysState.pnNet     ) ) )
        eMenu = ECtMenu.Chart;

      else if( oSysState != null
               && ( oCtSrc == oSysState.laCpuTitle || oCtSrc == oSysState.laPhysTitle || oCtSrc == oSysState.laCommitTitle
                 || oCtSrc == oSysState.laIoTitle  || oCtSrc == oSysState.laDiskTitle || oCtSrc == oSysState.laNetTitle   ) )
        eMenu = ECtMenu.LaTitle;

      else if( fExtTrg )
        eMenu = ECtMenu.Extend;

      else if( eMod == Keys.None && oCtSrc != null && ( oCtSrc == oWatchProc || oCtSrc == oWatchSys ) )
        eMenu = ECtMenu.Watch;

      else if( eMod == Keys.None && oCtSrc is ufMonitor )
        eMenu = ECtMenu.Monitor;

      else if( fNoSrc && eMod == Keys.None )
        eMenu = ECtMenu.AllWin;

      else if( eMod == Keys.Shift )
        eMenu = ECtMenu.Imediate;

      else
        eMenu = ECtMenu.Settings;

      // Items from the previous opening are removed first, because every branch below only
      // appends.
      DisposeMenuItems( ctActive );
      // Lambdas that read tsmi or tsItem capture the variable, not its value, so they see whatever
      // it holds when they run.
      ToolStripMenuItem tsmi = null;
      ToolStripMenuItem tsItem = null;
      // Reused as the enable flag for item after item; each branch sets it before the item that
      // reads it.
      bool bEnable = false;

      // The whole-window menu, used for a grid with no selection or for a click with no source
      // control.
      if( eMenu == ECtMenu.AllWin )
      {
        SetCheckImageMargin( ctActive, true, false );
        AddMenuItem( csMenuWinListAll, "W" );
        // The system monitor item and the system watch submenu are offered only while the extended
        // view is active.
        if( bExtendActive )
        {
          AddMenuItem( csMenuMoniSys, "M" );
          AddWatchSysMenu( "Y" );
        }

        AddMenuItem( csMenuMinAll, "N", false, true );
        // Restore-all is enabled only while lhMinAll is not empty.
        AddMenuItem( csMenuUnMiniAll, "U", false, false, lhMinAll.Count != 0 );
        AddMenuItem( csMenuLock, "L", false, true );
        AddMenuItem( csMenuMonLowPwr, "E" );

        if( bMenuExtend )
        {
          // The check mirrors Idle.Disable at the moment of opening.
          AddMenuItem( csMenuDisableIdle, "I", Idle.Disable );

          // Element 0 of lnVolume acts as the switch for the volume submenu; the preset levels
          // begin at index 2.
          if( lnVolume[ 0 ] != 0 ) // 音量調節メニューは含めるか
          {
            tsmi = AddMenuItem( csMenuVolume, "V" );
            // VolumeMenuClicked tells the entries apart by Tag: -1 for mute, -2 for the current
            // level, and a preset's index in lnVolume otherwise.
            tsmi.DropDownItemClicked += VolumeMenuClicked;
            // The mute entry is checked from the audio device's current mute state.
            AddMenuItem( tsmi, csMenuMute, "", oAudioVolume.Mute ).Tag = -1;
            tsmi.DropDownItems.Add( new ToolStripSeparator() );

            // The master volume 0.0 to 1.0 is rounded to a percent, for example 0.374 gives 37.4 +
            // 0.5 = 37.
            int iVolCur = (int)(oAudioVolume.MasterVolume * 100f + 0.5f);
            // Becomes true once the current level has been listed, either as its own inserted
            // entry or as a matching preset.
            bool fChecked = false;
            // Counts the entries added so far and gives each one its position in the submenu.
            int n = 0;
            // The current level is inserted, checked and tagged -2, in front of the first preset
            // larger than it, so the list stays sorted; with presets 10, 50 and current 37 the
            // order is 10, 37, 50.
            for( int iVol = 2; iVol < lnVolume.Count; iVol++ )
            {
              // An exact match checks the preset itself, so no separate current entry is inserted;
              // for example, with presets 10 and 50 and a current level of 50, only the 50 preset
              // is checked.
              bool fCur = iVolCur == lnVolume[ iVol ];
              if( ! fChecked && iVolCur < lnVolume[ iVol ] )
              {
                SetVolumeMenu( tsmi, iVolCur, n++, true, -2 );
                fChecked = true;
              }
              SetVolumeMenu( tsmi, lnVolume[ iVol ], n++, fCur, iVol );
              if( fCur )
                fChecked = true;
            }
            // When the current level is above every preset and matches none, it is appended last.
            if( ! fChecked )
              SetVolumeMenu( tsmi, iVolCur, n++, true, -2 );
          }

          AddMenuItem( csMenuScreenActive, "Z", false, true );

          // Copying stays disabled until the capture's earliest allowed time has passed.
          bEnable = oCapture.DateCapture < DateTime.Now;
          // Holds the tooltip; it stays null when copying is allowed and no screen-mode hint is
          // needed.
          string sWhy = null;
          // While a watch display is active, copying is refused and the reason becomes the
          // tooltip.
          if( bEnable && eWatchState >= EWatchState.WaitProcess && eWatchState != EWatchState.ExitShutdown )
          {
            bEnable = false;
            sWhy = "監視表示中はコピーできません。";
          }
          // The label names screen copy or active-window copy, depending on bCopyScreen.
          tsmi = AddMenuItem( bCopyScreen ? csMenuCopyScr : csMenuCopyActv, "Y", false, false, bEnable );
          // The Shift hint is set only when no refusal reason exists, so a refusal tooltip is
          // never replaced by it.
          if( bCopyScreen && sWhy == null )
            sWhy = "Shift を押しながらクリックすると一時的に\r\nWellaRex のアイコンを非表示にします。";
          if( sWhy != null )
            tsmi.ToolTipText = sWhy;

          // The copy target is set on every opening even when the item is disabled, so a later
          // capture uses the mode shown now.
          oCapture.eCopyTrgt = bCopyScreen ? ECopyTarget.Screen : ECopyTarget.Window;
          // The capture submenu is built only for an enabled copy item.
          if( bEnable )
            SetCaptureMenu( tsmi );

          AddMenuItem( csMenuEnd, "X", false, true );
        }
      }

      else if( eMenu == ECtMenu.DblClkActive )
      {
        // This is the menu opened by Ctrl on the grid; a title item drawn with Color.Gainsboro
        // comes first, and the rest is built with AddMenuItemD, the same helper the Manage menu
        // uses.
        SetCheckImageMargin( ctActive, true, false );
        AddMenuItem( csMenuDblClick, "", false, false, true, -1, Color.Gainsboro );
        AddMenuItemD( csMenuIgnore, "I", false, true );
        AddMenuItemD( csMenuCheck, "V", false, true );
        // The Process Explorer and Process Hacker items appear only when their menu flags are set.
        if( bMenuProcExpl ) AddMenuItemD( csMenuProcExpl, "E", true, true );
        // Whichever of these comes first in the list carries the separator, so the group keeps
        // exactly one separator above it.
        if( bMenuProcHack ) AddMenuItemD( csMenuProcHack, "H", !bMenuProcExpl, true );
        AddMenuItemD( csMenuCopy, "C", !bMenuProcExpl && !bMenuProcHack, true );
        AddMenuItemD( csMenuFolder, "F", false, true );
        AddMenuItemD( csMenuProperty, "P", false, true );
        AddMenuItemD( csMenuMonitor, "M", false, true );
        // Bit 0x02 of lnWinList[0] decides whether the window list item is offered, both here and
        // in the Manage menu.
        if( ( lnWinList[ 0 ] & 0x02 ) == 0x02 ) AddMenuItemD( csMenuWinList, "L", false, true );
        AddMenuItemD( csMenuRestore, "R", true, true );
        AddMenuItemD( csMenuMinimize, "N", false, true );
        AddMenuItemD( csMenuMaximize, "X", false, true );
        AddMenuItemD( csMenuBottom, "B", false, true );
        AddMenuItemD( "常に最前面に表示する", "T", false, true );
        AddMenuItemD( csMenuClose, "E", false, true );
        AddMenuItemD( csMenuMove, "M", false, true );
        AddMenuItemD( csMenuResize, "S", false, true );
        if( bMenuExtend ) AddMenuItemD( csMenuCopyImg, "Y", false, true );
        AddMenuItemD( csMenuKill, "K", true, true );
      }

      else if( eMenu == ECtMenu.Manage )
      {
        // This is the menu for a plain right-click on selected grid rows; every item here is
        // enabled from the one process and window found for a single target.
        SetCheckImageMargin( ctActive, true, false );

        // Only the first selected row's PID set is read; the single-target actions below need
        // exactly one row with exactly one PID.
        var iPids = ( (CPid)dgActive.SelectedRows[ 0 ].Cells[ coPid.Index ].Value ).Pids;
        // A grouped row with several PIDs counts as several targets, just like several selected
        // rows.
        bool fOne = nDgSelected == 1 && iPids.Length == 1;
        // Receives the window style from hProcMainWnd; it stays 0 when no lookup is made.
        int nStyle = 0;

        // The previously clicked process is disposed before being replaced, so only one Process
        // object is held at a time.
        if( oProcClicked != null )
        {
          oProcClicked.Dispose();
          oProcClicked = null;
        }
        // Multiple targets get no window handle, so every fPossible-guarded style test below is
        // skipped for them.
        hWndClicked = fOne ? hProcMainWnd( iPids[ 0 ], out oProcClicked, out nStyle ) : IntPtr.Zero;
        // A Process object with a positive Id is required; without one, every window and process
        // action below is disabled.
        bool fProc    = oProcClicked != null && oProcClicked.Id > 0;
        oThisClicked  = this;

        // -999 marks "no single PID"; Process Explorer accepts PID 0 while Process Hacker needs
        // PID > 0.
        int pid = fOne ? iPids[ 0 ] : -999;
        // Each external-tool item carries the PID in Tag, so its click handler can open that exact
        // process.
        if( bMenuProcExpl )
        {
          bEnable = fOne && pid >= 0;
          tsItem = AddMenuItemD( csMenuProcExpl, "E", false, bEnable );
          if( bEnable )
          {
            tsItem.Tag = pid;
            tsItem.ToolTipText = "Process Explorer で Properties を表示します。\r\nリストが表示されたら [Enter] を押します。但し、\r\nAllow Only One Instance で実行中の場合は\r\n手動でのプロセスの選択が必要です。\r\n(Shift を押しながらではメニュー設定を初期化)";
          }
        }

        if( bMenuProcHack )
        {
          bEnable = fOne && pid > 0;
          tsItem = AddMenuItemD( csMenuProcHack, "H", false, bEnable );
          if( bEnable )
          {
            tsItem.Tag = pid;
            tsItem.ToolTipText = "Process Hacker で Properties を表示します。\r\nProcess ページで [Enter] を押します。\r\n(Shift を押しながらではメニュー設定を初期化)";
          }
        }

        // Copy stays enabled for any selection, because it works on all selected rows.
        tsItem = AddMenuItemD( csMenuCopy, "C", false, true );
        tsItem.ToolTipText = "Shift を押しながらでは項目名を省きます。";

        // True only when a single target produced a main window handle.
        bool fPossible = hWndClicked != IntPtr.Zero;
        // A window that is visible but cloaked by DWM, for example on another virtual desktop, is
        // treated as not visible; a failed query also counts as not visible.
        bool fVisible  = fProc && fPossible && IsWindowVisible( hWndClicked );
        if( fVisible )
        {
          int nCloaked = 0;
          // The byte size of an int, passed as the size of the attribute buffer.
          int nSize = Marshal.SizeOf<int>( nCloaked );
          // A result of 0 is S_OK; only then is the cloak value trusted to decide visibility.
          fVisible = DwmGetWindowAttribute( hWndClicked, DWMWA.CLOAKED, out nCloaked, nSize ) == 0 && nCloaked == 0;
        }
        // Folder and Property stay enabled for several targets; the single-target check below
        // replaces this value.
        bEnable = true;
        // For a single target, Folder and Property need a cached entry with a non-empty path; for
        // several targets they stay enabled.
        if( fOne )
        {
          // The executable path comes from loCache, so a process missing from the cache disables
          // both items.
          CProc oP = loCache.Find( p => p.Pid == pid );
          bEnable = oP != null && ! string.IsNullOrEmpty( oP.Path );
        }

        AddMenuItemD( csMenuFolder, "F", false, bEnable );
        AddMenuItemD( csMenuProperty, "P", false, bEnable );

        // Monitoring and watching are offered only in the extended view.
        if( bExtendActive )
        {
          tsmi = AddMenuItem( csMenuMonitor, "M" );
          tsmi.ToolTipText = "Shift を押しながらでは同一ファイルの全プロセスを、\r\nCtrl を押しながらではプロセス・グループを対象にします。";
          // Watching is enabled only while no watch is running, and its Shift/Ctrl hint appears
          // only when it is enabled.
          bEnable = eWatchState == EWatchState.None;
          tsItem = AddMenuItem( csMenuWatch, "W", false, false, bEnable );
          if( bEnable )
            tsItem.ToolTipText = "Shift を押しながらでは同一ファイルの全プロセスを、\r\nCtrl を押しながらではプロセス・グループを対象にします。";
        }

        // For multiple targets the window submenu is enabled, and each item then hinges on fProc
        // alone.
        bEnable = fOne ? fProc : true;
        if( ( lnWinList[ 0 ] & 0x02 ) == 0x02 ) AddMenuItemD( csMenuWinList, "L", false, bEnable );
        // For a single target the window submenu needs a process; each item inside then adds its
        // own style tests.
        tsmi = AddMenuItem( "ウインドウを操作する", "E", false, false, bEnable );
        if( bEnable )
        {
          bEnable = fProc;
          // Without a window handle the style flags are unknown, so only fProc gates the item;
          // with a handle, Restore needs the window minimized or maximized.
          if( fPossible )
            bEnable = bEnable && ( nStyle & (long)( WS.MAXIMIZE | WS.MINIMIZE ) ) != 0;
          var oTsRestore = AddMenuItemD( tsmi, csMenuRestore, "R", false, bEnable );
          bEnable = fProc;
          if( fPossible )
            bEnable = bEnable && ! ( ( nStyle & (long)WS.MINIMIZE ) == (long)WS.MINIMIZE );
          // Minimize is disabled for a window that is already minimized.
          var oTsMinimize = AddMenuItemD( tsmi, csMenuMinimize, "N", false, bEnable );
          bEnable = fProc;
          if( fPossible )
            bEnable = bEnable && ! ( ( nStyle & (long)WS.MAXIMIZE ) == (long)WS.MAXIMIZE );
          // Maximize is disabled for a window that is already maximized.
          var oTsMaximize = AddMenuItemD( tsmi, csMenuMaximize, "X", false, bEnable );
          bEnable = fProc;
          if( fPossible )
            bEnable = bEnable && fVisible && ! ( ( nStyle & (long)WS.MINIMIZE ) == (long)WS.MINIMIZE );
          // Sending to the bottom also needs a visible window that is not minimized.
          var oTsBottom = AddMenuItemD( tsmi, csMenuBottom, "B", false, bEnable );
          bool fTopMost = false;
          if( fProc && fPossible )
            fTopMost = ( GetWindowExStyle( hWndClicked ) & 0x8 ) != 0; // WS_EX_TOPMOST
          // The check shows the window's topmost style read just now, so a click toggles from that
          // state.
          var oTsTopMost = AddMenuItem( tsmi, "常に最前面に表示する", "T", fTopMost );
          // The topmost toggle is disabled for this program's own process.
          oTsTopMost.Enabled = fProc && oProcClicked.Id != iMyPid;
          // Close needs only a process, whatever the window state.
          var oTsClose = AddMenuItemD( tsmi, csMenuClose, "E", false, fProc );
          bEnable = fProc;
          if( fPossible )
            bEnable = bEnable && fVisible && ( nStyle & (long)( WS.MAXIMIZE | WS.MINIMIZE ) ) == 0;
          // Move and Resize need a visible window that is neither minimized nor maximized, and
          // each builds its own submenu only when enabled.
          tsItem = AddMenuItemD( tsmi, csMenuMove, "M", false, bEnable );
          if( bEnable )
            SetMoveMenu( tsItem );
          bEnable = fProc;
          if( fPossible )
            bEnable = bEnable && fVisible && ( nStyle & (long)( WS.MAXIMIZE | WS.MINIMIZE ) ) == 0;
          tsItem = AddMenuItemD( tsmi, csMenuResize, "S", false, bEnable );
          if( bEnable )
            SetResizeMenu( tsItem );

          // The handler matches on the item objects captured here, so it does not rely on Tag or
          // text.
          tsmi.DropDownItemClicked += ( sender2, e2 ) =>
          {
            // A click on Move or Resize matches none of the captured items, so this handler does
            // nothing for them.
            ToolStripMenuItem o2 = e2.ClickedItem as ToolStripMenuItem;

            if( o2 == oTsRestore )
              WinNormal();
            else if( o2 == oTsMinimize )
              WinMinimize();
            else if( o2 == oTsMaximize )
              WinMaximize();
            else if( o2 == oTsBottom )
              WinBottom();
            else if( o2 == oTsTopMost )
              WinTopMost();
            else if( o2 == oTsClose )
              WinClose();
          };
        }

        if( bMenuExtend )
        {
          // Image copy needs a process and the capture's allowed time to have passed; when a
          // window is known, it must also be visible and not minimized.
          bEnable = fProc && oCapture.DateCapture < DateTime.Now;
          if( fPossible )
            bEnable = bEnable && fVisible
                              && ! ( ( nStyle & (long)WS.MINIMIZE ) == (long)WS.MINIMIZE );
          tsmi = AddMenuItemD( csMenuCopyImg, "Y", false, bEnable );
          // The target is set to Window on both sides of SetCaptureMenu, so the capture menu is
          // built and left in window mode.
          oCapture.eCopyTrgt = ECopyTarget.Window;
          if( bEnable )
            SetCaptureMenu( tsmi );
          oCapture.eCopyTrgt = ECopyTarget.Window;
        }

        bEnable = fProc;
        // The priority submenu needs only a process, and SetPriorityMenu fills it only when
        // enabled.
        tsmi = AddMenuItemD( csMenuPriority, "O", true, bEnable );
        if( bEnable )
          SetPriorityMenu( tsmi );

        // Suspend, Resume and Kill need exactly one process other than this one.
        bEnable = fProc && fOne && oProcClicked.Id != iMyPid;
        bool fSuspend = false;
        if( bEnable )
        {
          // A process with no threads in its list leaves Suspend disabled.
          if( oProcClicked.Threads.Count == 0 )
            bEnable = false;
          else
          {
            // Only the first thread's suspend count decides which label is shown; if the count
            // cannot be read, the item is disabled. Mono lists the threads without objects; its first
            // (main) thread has the process's id.
            bEnable = bGetSuspendCount( (uint)( oProcClicked.Threads[ 0 ]?.Id ?? oProcClicked.Id ), out int nCount );
            if( bEnable )
              fSuspend = nCount > 0; // 複数スレッドは非対応、1st だけを見る
          }
        }
        // The label and shortcut switch between Resume (E) and Suspend (U), following the first
        // thread's suspend count.
        AddMenuItemD( fSuspend ? csMenuResume : csMenuSuspend, fSuspend ? "E" : "U", false, bEnable );
        // Kill uses the same rule as Suspend: exactly one process, other than this program's own.
        bEnable = fProc && fOne && oProcClicked.Id != iMyPid;
        AddMenuItemD( csMenuKill, "K", false, bEnable );
      }

      else if( eMenu == ECtMenu.DblClkIgnore )
      {
        // This is the menu for Ctrl on the ignore list; the same grey title item as the grid's
        // Ctrl menu comes first, followed by items added through AddMenuItemD.
        SetCheckImageMargin( ctActive, true, false );
        AddMenuItem( csMenuDblClick, "", false, false, true, -1, Color.Gainsboro );
        AddMenuItemDI( csMenuRemove, "R", false, true );
        AddMenuItemDI( csMenuCopy, "C", false, true );
        AddMenuItemDI( csMenuFolder, "F", false, true );
        AddMenuItemDI( csMenuProperty, "P", false, true );
      }

      else if( eMenu == ECtMenu.Ignore )
      {
        SetCheckImageMargin( ctActive, true, false );
        // Remove and Copy work on any number of selected ignore entries.
        AddMenuItemDI( csMenuRemove, "R", false, nDgSelected >= 1 );
        AddMenuItemDI( csMenuCopy, "C", true, nDgSelected >= 1 );

        // Folder and Property need exactly one selected entry.
        bEnable = nDgSelected == 1;
        // SelectedItems[0] is read before bEnable is tested, so this branch assumes at least one
        // selected item, which the branch condition provides.
        string sPath = lvIgnore.SelectedItems[ 0 ].SubItems[ 2 ].Text;
        // Folder needs a non-empty path whose directory exists; Property further needs the file
        // itself to exist.
        if( bEnable )
          bEnable = sPath != "" && Directory.Exists( Path.GetDirectoryName( sPath ) );
        // Folder is enabled once the entry's directory exists, even if the file itself is gone.
        AddMenuItemDI( csMenuFolder, "F", false, bEnable );
        if( bEnable )
          bEnable = File.Exists( sPath );
        AddMenuItemDI( csMenuProperty, "P", false, bEnable );
      }

      else if( eMenu == ECtMenu.Settings )
      {
        // This is the fallback menu, mirroring the form's settings controls so they can be changed
        // without the main window.
        SetCheckImageMargin( ctActive, true, false );

        // The timer item copies both the checked and the enabled state of cxTimer.
        AddMenuItem( csMenuTimer, "T", cxTimer.Checked, false, cxTimer.Enabled );
        // The execute item takes its label from btExecute's current text.
        AddMenuItem( btExecute.Text, "B", false );

        tsmi = AddMenuItem( csMenuValidIgnore, "I", false, true );
        tsmi.DropDownItemClicked += ( sender2, e2 ) =>
        {
          ToolStripMenuItem oTsmi = e2.ClickedItem as ToolStripMenuItem;
          if( oTsmi == null ) return;
          // The tags 0..2 set below are combo indexes, so the combo's first three items must line
          // up with V, A, I.
          cmIgnoreValid.SelectedIndex = (int)oTsmi.Tag;
        };

        var aTgs = new string[]{ "V", "A", "I" };
        for( int i = 0; i < aTgs.Length; i++ )
        {
          // Combo entries may carry leading spaces, which are trimmed for the menu label.
          string s = ( (string)cmIgnoreValid.Items[ i ] ).TrimStart();
          tsItem = AddMenuItem( tsmi, s, aTgs[ i ], i == cmIgnoreValid.SelectedIndex );
          tsItem.Tag = i;
        }

        // The schedule item's check comes from bSchedule.
        AddMenuItem( csMenuSchedule, "S", false, true, bSchedule );
        // The submenu owner item is tagged with its radio button, and a click compares
        // OwnerItem.Tag against each mode radio button.
        tsmi = AddMenuItem( "動作 ：" + Array.Find( oRbModes, rb => rb.Checked ).Text, "M", false, ctActive.Items.Count > 0 );
        tsmi.Tag = Array.Find( oRbModes, rb => rb.Checked );
        tsmi.DropDownItemClicked += ( sender2, e2 ) =>
        {
          if( e2.ClickedItem.Tag == null ) return;
          ToolStripMenuItem oTsmi = e2.ClickedItem as ToolStripMenuItem;
          // The owner's Tag is the mode that was checked when the menu opened, so sm receives that
          // radio button and the text of the clicked mode.
          for( int i = 0; i < oRbModes.Length; i++ )
            if( oTsmi.OwnerItem.Tag == oRbModes[ i ] )
            {
              // Choosing the mode that is already active does nothing; when sm returns true, the
              // update timer check box is cleared.
              if( oRbModes[ i ].Text != oTsmi.Text )
                if( sm( oRbModes[ i ], oTsmi.Text, false ) )
                  cxTimer.Checked = false;
              return;
            }
        };
        // The mode items use oMenuImage as their image list, and each item is given its own
        // position i.
        tsmi.DropDown.ImageList = oMenuImage;
        SetCheckImageMargin( (ToolStripDropDownMenu)tsmi.DropDown, true, true );
        // The shortcut letters come from SHLRDP in mode order, so oRbModes must have no more than
        // six entries for Substring to stay in range.
        for( int i = 0; i < oRbModes.Length; i++ )
          AddMenuItem( tsmi, oRbModes[ i ].Text, "SHLRDP".Substring( i, 1 ),
                       oRbModes[ i ].Checked, false, true, i, Color.Empty ).Tag = oRbModes[ i ];

        AddMenuItem( cxAllProcess.Text, "A", cxAllProcess.Checked );

        // The timer interval in ms becomes seconds; 500 ms shows as 0.5.
        decimal decPeriod = (decimal)(tmUpdateView.Interval * 0.001);
        // The interval submenu is filled and wired only while the numeric box is enabled.
        bEnable = nudUpdateView.Enabled;
        tsmi = AddMenuItem( string.Format( "画面更新間隔*：{0} 秒", decPeriod ), "U", false, false, bEnable );
        if( bEnable )
        {
          tsmi.DropDownItemClicked += ( sender2, e2 ) =>
          {
            ToolStripMenuItem oTsmi = e2.ClickedItem as ToolStripMenuItem;
            if( oTsmi == null ) return;
            var oTg = oTsmi.Tag;
            if( oTg == null )
              return;
            // A tag of zero marks "other value": the current period is loaded and focus moves to
            // the numeric box for manual entry.
            if( (decimal)oTg != decimal.Zero )
              nudUpdateView.Value = (decimal)oTg;
            else
            {
              // The current period, not the clicked value, is loaded before focus moves, so the
              // box starts from what is in effect.
              nudUpdateView.Value = decPeriod;
              nudUpdateView.Select();
              nudUpdateView.ReadOnly = bInternalProc;
            }
          };
          int n = 0;
          // Decimal equality ignores trailing zeros, so a period of 0.500 still matches the 0.5
          // preset.
          var afTime = new decimal[]{ 0.1M, 0.2M, 0.5M, 1, 2, 3, 4, 5, 6, 10, 20, 30, 60 };
          bool fChecked = false;
          foreach( var dec in afTime )
          {
            AddMenuItem( tsmi, string.Format( "{0} 秒", dec ), sSck( n++, true ), dec == decPeriod ).Tag = dec;
            // If no preset equals the current period, "other value" is checked instead.
            fChecked |= dec == decPeriod;
          }
          tsmi.DropDownItems.Add( new ToolStripSeparator() ); // 以降は常時表示なので区切り線は常時表示
          // The other-value item is tagged with zero, which the handler above treats as manual
          // entry.
          tsItem = AddMenuItem( tsmi, "他の値", sSck( n++, true ), ! fChecked );
          tsItem.Tag = decimal.Zero;
        }

        // Each item in this submenu carries its check box in Tag, and the handler below looks the
        // tag up in afMenuStg.
        tsmi = AddMenuItem( csMenuOtherStgs, "P" );

        AddMenuItem( tsmi, cxForce.Text, "F", cxForce.Checked ).Tag = cxForce;
        tsItem = AddMenuItem( tsmi, cxForceHung.Text, "G", cxForceHung.Checked ); tsItem.Tag = cxForceHung;
          // An item whose check box is disabled is still listed, but disabled.
          if( ! cxForceHung.Enabled )
            tsItem.Enabled = false;

        AddMenuItem( tsmi, cxNetwork.Text, "N", cxNetwork.Checked ).Tag = cxNetwork;
        AddMenuItem( tsmi, cxIgnoreSave.Text, "I", cxIgnoreSave.Checked ).Tag = cxIgnoreSave;
        AddMenuItem( tsmi, cxIgnoreNotShare.Text, "K", cxIgnoreNotShare.Checked ).Tag = cxIgnoreNotShare;
        AddMenuItem( tsmi, cxTopMost.Text, "M", cxTopMost.Checked ).Tag = cxTopMost;
        tsItem = AddMenuItem( tsmi, cxCloseAfter.Text, "E", cxCloseAfter.Checked ); tsItem.Tag = cxCloseAfter;
        if( ! cxCloseAfter.Enabled )
          tsItem.Enabled = false;

        // The battery item is added only while its check box is enabled, and it copies the box's
        // three-state CheckState.
        if( cxNotBattery.Enabled )
        {
          tsItem = AddMenuItem( tsmi, cxNotBattery.Text, "B", false ); tsItem.Tag = cxNotBattery;
          tsItem.CheckState = cxNotBattery.CheckState;
        }

        tsmi.DropDownItemClicked += ( sender2, e2 ) =>
        {
          if( e2.ClickedItem.Tag == null ) return;
          ToolStripMenuItem oMi = e2.ClickedItem as ToolStripMenuItem;
          // Each setting item is matched back to its check box through the item tag in
          // afMenuStg, and the first match is toggled.
          for( int i = 0; i < afMenuStg.Length; i++ )
            for( int j = 0; j < afMenuStg[ i ].Length; j++ )
              if( afMenuStg[ i ][ j ] == oMi.Tag )
              {
                // Setting Checked raises the check box's CheckedChanged event when the value
                // changes, so the form reacts as it would to a click on the box.
                afMenuStg[ i ][ j ].Checked = ! afMenuStg[ i ][ j ].Checked;
                return;
              }
        };

        tsItem = AddMenuItem( "並べ替え自動一時停止*", "R", bSortActiveAuto, true );
        tsItem.ToolTipText = "マウスが「終了待ちのプロセス」リスト上に入る/出る\r\nで行の並べ替えを一時的に停止/再開します。\r\n（手動で行う場合はスラッシュ・キーを押します）";

        // A non-administrator is offered a restart with administrator rights, and an elevated
        // administrator a restart with normal rights; other users see neither item.
        if( ! CMy.Administrator )
          AddMenuItem( csMenuAdmin, "N" ).ToolTipText = "管理者権限での再起動を\r\n試みます。";
        else if( CMy.Elevated )
          AddMenuItem( "通常権限に戻る", "N" ).ToolTipText = "通常のユーザ権限に戻して\r\n再起動します。";

        tsmi = AddMenuItem( btHelp.Text, "H", false );
        var oHelp  = AddMenuItem( tsmi, csMenuHelp, "H", false );
        var oAbout = AddMenuItem( tsmi, csMenuAbout, "A", false );

        tsmi.DropDownItemClicked += ( sender2, e2 ) =>
        {
          ToolStripMenuItem oTsmi = e2.ClickedItem as ToolStripMenuItem;
          if( oTsmi == null ) return;
          // For Help, an information box is shown first, and the help itself follows through
          // HelpMenu.
          if( oTsmi == oHelp )
          {
            MsgBoxA.MBoxOE( "英語で記述しています。(高齢のため現時点で翻訳不明)", "", MessageBoxButtons.OK,
                  MessageBoxIcon.Information );
          }
          // A new HelpMenu is built for each click with the two items and the source control; it
          // closes the menu and acts only on Help or About, ignoring any other item.
          new HelpMenu { oHelp = oHelp, oAbout = oAbout, parent = new MenuScope { oUfWellaRex = this, oSrc = oCtSrc } }.OnHelpItemClicked( sender2, e2 );
        };

        // テストメニュー
        if( CMy.DevEnv && bShowDevMenu )
        {
          // The development submenu appears only in the development environment while bShowDevMenu
          // is set.
          tsmi = AddMenuItem( "開発", "D" );
          tsmi.ToolTipText = "これを選ぶとまとめて解除します。";
          var tsHome = AddMenuItem( tsmi, "時間経過でホーム表示", "H", nHome > 0 );
          // nHome keeps its magnitude when disabled by flipping sign; ms are converted to minutes
          // for display.
          tsHome.ToolTipText = string.Format( "最後の操作から {0} 分経過で並べ替えを\r\n", Math.Abs( nHome ) / 1000.0 / 60.0 )
                             + "「CPU Δ%」にして Idle 選択。\r\nShift で 1 分増加、Ctrl で 1 分減少。";
          var tsHomeIdle = AddMenuItem( tsmi, "ホーム時 Idle を選択する", "L", bHomeIdle );
          var tsShCnt = AddMenuItem( tsmi, "コントロールを表示する", "B", laReset.Enabled );
          bool fBc = oSysState != null ? oSysState.TextBackColor : CSysState.TextBackColor;
          var tsColor = AddMenuItem( tsmi, "数値背景色をグラフと同じにする", "T", fBc );
          var tsMenu = AddMenuItem( tsmi, "メニューを表示する", "M", bShowDevMenu );
          var tsMail = AddMenuItem( tsmi, "メールを送信しない", "N", bNoSendMail );
          tsMenu.ToolTipText = "再度有効にはできない(要再起動)。";
          var tsShExc = AddMenuItem( tsmi, "StripChart 例外を表示する", "S", Library.StripChart.ShowExcept );
          tsShExc.ToolTipText = string.Format( "例外数： {0:#,0}", Library.StripChart.Excepts );
          var tsIconAlt = AddMenuItem( tsmi, "代替アイコン設定", "I", bIconAlt );
          tsIconAlt.ToolTipText = string.Format( "登録数 {0}", loIconAlt.Count );
          // The dispatch below compares these tags with the single letters H, L, B, T, M, N, S and
          // I.
          foreach( ToolStripItem o in tsmi.DropDownItems ) o.Tag = o.Text.Substring( o.Text.Length - 2, 1 );   // the access letter tells the items apart below

          tsmi.DropDownItemClicked += ( sender2, e2 ) =>
          {
            ToolStripMenuItem oTsmi = e2.ClickedItem as ToolStripMenuItem;
            if( oTsmi == null ) return;
            var tg = oTsmi.Tag;
            if( tg == null ) return;

            if( tg as string == "H" )
            {
              // The sign toggles on each click: positive means enabled and negative disabled, with
              // the same duration.
              nHome = nHome > 0 ? -Math.Abs( nHome ) : -nHome;
              // SetHomeDefaultIfNeed receives the value after the sign flip.
              SetHomeDefaultIfNeed( nHome );
              // Holding Alt and Shift during the click also opens a tfTest window with the new
              // enabled state.
              if( Keyboard.Alt && Keyboard.Shift )
                new tfTest( nHome > 0 ).Show();
              return;
            }
            else if( tg as string == "L" )
            {
              bHomeIdle = ! bHomeIdle;
              return;
            }
            else if( tg as string == "B" )
            {
              SwitchShowDevButtons();
              return;
            }
            else if( tg as string == "T" )
            {
              // Without a state window this item changes nothing; with one, the flag flips and
              // everything is redrawn.
              if( oSysState != null )
                oSysState.TextBackColor = ! oSysState.TextBackColor;
              if( oSysState != null )
                oSysState.DrawAll();

              return;
            }
            else if( tg as string == "M" )
            {
              bShowDevMenu = ! bShowDevMenu;
              return;
            }
            else if( tg as string == "N" )
            {
              bNoSendMail = ! bNoSendMail;
              return;
            }
            else if( tg as string == "S" )
            {
              // This item shows the collected StripChart exceptions, whose count is in its
              // tooltip.
              Library.StripChart.ShowExceptions();
              return;
            }
            else if( tg as string == "I" )
            {
              new tfIconAlt().Show();
              return;
            }
          };
        }

        // When the menu is opened for the main form itself, the exit item is left out.
        if( oCtSrc != this )
          AddMenuItem( csMenuEnd, "X", false, true );
      }

      else if( eMenu == ECtMenu.Imediate )
      {
        // This is the one-shot mode list for Shift: one item per mode, none checked, each given
        // its index i.
        SetCheckImageMargin( ctActive, false, true );
        AddMenuItem( csMenuImed, "", false, false, true, -1, Color.Gainsboro );
        for( int i = 0; i < oRbModes.Length; i++ )
          AddMenuItem( oRbModes[ i ].Text, "SHLRDP".Substring( i, 1 ),
                       false, false, true, i );
      }

      else if( eMenu == ECtMenu.ActColHeader )
      {
        SetCheckImageMargin( ctActive, true, false );

        // -1 selects the row header and -2 a point right of the row header but over no column, in
        // which case the menu is cancelled.
        int iCol = -1; // -1 行ヘッダー -2 該当列なし
        // Stays null for the row header; the handlers below use that to tell the row header from a
        // column.
        oDgActColMenu = null;
        int nX   = ptDgCl.X;
        // Column -1 with row -1 is the top-left header cell, whose right edge is the right edge of
        // the row header.
        var oRct = dgActive.GetCellDisplayRectangle( -1, -1, false ); // 行ヘッダー
        var oCol = dgActive.Columns;
        if( nX > oRct.Right )
        {
          iCol = -2;
          // GetCellDisplayRectangle returns an empty rectangle for a column that is not displayed,
          // so a hidden column never matches a point right of the row header.
          foreach( DataGridViewColumn oC in oCol )
          {
            oRct = dgActive.GetCellDisplayRectangle( oC.Index, -1, false );
            if( nX >= oRct.Left && nX <= oRct.Right )
            {
              oDgActColMenu = oC;
              iCol = oC.Index;
              break;
            }
          }
        }
        if( iCol == -2 )
        {
          // Cancelling here closes the menu without items, since the click lies in the header
          // strip past the last column.
          e.Cancel = true;
          return;
        }

        // 列ヘッダー他共通メニュー

        // 非表示
        AddMenuItem( "列を非表示", "H", false, false, iCol != -1 );

        // 表示
        tsmi = AddMenuItem( "列を表示", "S" );
        // 拡張列は「拡張時」のとき限定(既定値がそういう仕様)
        int nno = bExtendActive && bExtActCols ? oCol.Count : coDate.Index + 1;
        // A shown column is also cleared in the current set's hidden flags, so the change persists
        // for that set.
        tsmi.DropDownItemClicked += ( sdr, ea ) =>
          {
            // Each hidden-column item carries its column in Tag.
            var oDg = (DataGridViewColumn)ea.ClickedItem.Tag;
            oDg.Visible = true;
            baColActive[ iColActive ][ oDg.Index ] = false; // 将来とも表示
          };

        int cntH = 0; // 非表示列カウンタ
        // nM numbers only the hidden columns, so their shortcuts run from the first one without
        // gaps.
        int nM = 0;
        for( int i = 0; i < nno; i++ )
        {
          DataGridViewColumn oDgc = oCol[ i ];
          if( !oDgc.Visible )
          {
            cntH++;
            tsItem = AddMenuItem( tsmi, (string)oDgc.Tag, sSck( nM++, false ), false );
            tsItem.Tag = oDgc;
            tsItem.ToolTipText = oDgc.ToolTipText;
          }
        }
        // With no hidden column among the listed ones, the show submenu is disabled.
        if( cntH == 0 )
          tsmi.Enabled = false;

        // 列表示セット
        tsmi = AddMenuItem( "列表示セット " + sColActiveName( iColActive ) + " ", "K" );
        tsmi.DropDownItemClicked += ( sdr, ea ) =>
        {
          ToolStripMenuItem oTsmi = ea.ClickedItem as ToolStripMenuItem;
          if( oTsmi == null ) return;
          // The tag is the set index; Shift replaces it with the index of a newly appended copy.
          int iNew = (int)oTsmi.Tag;

          // Shift では現在セットをコピーして切替
          if( ModifierKeys.HasFlag( Keys.Shift ) )
          {
            // cColActMax caps the number of sets; at the cap, Shift shows a notice and changes
            // nothing.
            if( baColActive.Length >= cColActMax )
            {
              MsgBoxA.MBox( "セット数がこれ以上増やせません。\r\n" +
                            "必要ならだれか教えてください。(大変だけど修正する)",
                            Text, MessageBoxButtons.OK, MessageBoxIcon.Information );
              return;
            }
            // The current set's visibility and width arrays are cloned and appended, so the new
            // set starts as an exact copy of the current one.
            baColActive = baColActive.Append2( (bool[])baColActive[ iColActive ].Clone() );
            iaColWidthActive = iaColWidthActive.Append2( (int[])iaColWidthActive[ iColActive ].Clone() );
            iNew = baColActive.Length - 1;
          }
          else if( ModifierKeys.HasFlag( Keys.Control ) )
          {
            // Ctrl opens the naming dialog for the clicked set and does not switch sets.
            using( var fmNm = new ufSetColActNm( iNew ) )
              fmNm.ShowDialog();
            return;
          }

          // The clicked column index is passed so the view can keep that column in place; -1 when
          // the row header was clicked.
          SetColActive( iNew, oDgActColMenu == null ? -1 : oDgActColMenu.Index );
          // The row-header case passes true to SetColInit, after SetColActive and the two Push
          // calls have run in this order.
          bool fEleviInit = oDgActColMenu == null;
          PushColOrderChark();
          PushColCount();
          SetColInit( fEleviInit );
        };
        for( int i = 0; i < baColActive.Length; i++ )
        {
          // The current set is checked, and every set gets the same Shift/Ctrl hint.
          tsItem = AddMenuItem( tsmi, sColActiveName( i ), sSck( i, false ), i == iColActive );
          tsItem.Tag = i;
          tsItem.ToolTipText = "Shift を押しながらでは現在の\r\nセットをコピーして切替。\r\nCtrl ではセット名を設定。";
        }

        // 列幅調節
        string sColAdj = "列幅調節";
        // The three width-adjust items differ by what they measure: heading plus value, value
        // only, or the displayed value.
        tsmi = AddMenuItem( sColAdj + " 見出し含む", "M", false, true );
        tsmi.ToolTipText = "[Shift] を押しながらでは、現在幅が小さい\r\n場合に限り設定します。(以下同様)";
        AddMenuItem( sColAdj + " 値", "V" );
        AddMenuItem( sColAdj + " 表示値", "D" );

        // 個別列幅既定
        bool fNotSameWidth = !( ( iCol == -1 ? dgActive.RowHeadersWidth 
                                             : oDgActColMenu.Width ) == 50 );

        // Width 50 is disabled when the clicked column, or the row header, is already 50 wide.
        AddMenuItem( "列幅 50", "5", false, false, fNotSameWidth );
        if( CMy.DevEnv && bShowDevMenu )
        {
          // The row header's default width is stored after the column defaults, at index
          // ColumnCount.
          fNotSameWidth = iCol == -1 ? dgActive.RowHeadersWidth != iaColWidthActiveIni[ dgActive.ColumnCount ]
                                     : oDgActColMenu.Width != iaColWidthActiveIni[ oDgActColMenu.Index ];
          AddMenuItem( "列幅を既定に戻す", "J", false, false, fNotSameWidth );
        }

        // The column-order items apply only to a real column; the row header skips them.
        if( iCol >= 0 )
        {
          // 先頭にする
          tsItem = AddMenuItem( "列順を先頭にする", "F", false, true );
          // iCol is at least 0 here, so nDi is always that column's display position.
          int nDi = iCol == -1 ? -1 : oCol[ iCol ].DisplayIndex;
          if( nDi == 0 )
            tsItem.Enabled = false;

          // 最後にする
          tsItem = AddMenuItem( "列順を最後にする", "L" );
          // Move-to-last is disabled when the column already shows last; hidden columns still
          // count among the display positions.
          if( nDi == oCol.Count - 1 ) 
            tsItem.Enabled = false;

          // 既定に戻す
          tsItem = AddMenuItem( "列順を既定に戻す", "K" );
          // Reset order is disabled when the column already sits at its own index.
          if( nDi >= 0 && nDi == iCol ) 
            tsItem.Enabled = false;
        }
        // Everything after this applies only to the row header.
        if( iCol != -1 ) return;

        // 以下は行ヘッダー時
        bool f = (cntH != nno);

        // 全部非表示
        AddMenuItem( "全列を非表示", "I", false, true, f );

        // 全部表示
        AddMenuItem( "全列を表示", "T", false, false, cntH != 0 );

        // 全列幅調節
        tsmi = AddMenuItem( "全" + sColAdj +" 見出し含む", "N", false, true, f );
        // The all-columns items are enabled only while at least one listed column is visible, that
        // is, while cntH differs from nno.
        tsmi.ToolTipText = "全列幅...では非表示列は含みません。";
        AddMenuItem( "全" + sColAdj + " 値", "W", false, false, f );
        AddMenuItem( "全" + sColAdj + " 表示値", "E", false, false, f );

        // 全列幅既定、何か違う場合だけ有効
        if( CMy.DevEnv && bShowDevMenu )
        {
          if( f ) // 表示列の幅が既定と違うか
          {
            // Only the row header and the visible columns among the first nno are compared; the
            // first difference ends the loop and enables the reset item.
            bool fAllVColSame = dgActive.RowHeadersWidth == iaColWidthActiveIni[ dgActive.ColumnCount ];
            for( int i = 0; fAllVColSame && i < nno; i++ )
            {
              var oC = oCol[ i ];
              if( oC.Visible )
                fAllVColSame = oC.Width == iaColWidthActiveIni[ oC.Index ];
            }
            f = ! fAllVColSame;
          }
          AddMenuItem( "全列幅を既定に戻す", "K", false, false, f );
        }

        // The two ellipsis items switch overflow dots separately for values and for headings.
        AddMenuItem( "あふれ時 ... 表示 値", "F", bEllipsis, true );
        AddMenuItem( "あふれ時 ... 表示 見出し", "G", bEllipsisHeader );

        // 列順全部初期化
        f = false;
        for( int i = 0; i < dgActive.ColumnCount; i++ )
        {
          // Stops at the first column whose display position differs from its index.
          f = oCol[ i ].DisplayIndex != i;
          if( f )
            break;
        }
        // Reset-all-order is enabled only when some column is out of place.
        tsmi = AddMenuItem( "全列順を既定に戻す", "R", false, true, f );
        if( f )
          tsmi.ToolTipText = "非表示列、拡張列も含みます。";

        // 並べ替えを色で表示
        tsmi = AddMenuItem( "並べ替えを色で表示", "T", bColorSort );
        tsmi.ToolTipText = "Shift を押しながらでは色を設定します。";

        // ツールチップ関連
        tsmi = AddMenuItem( "「名前」ツールチップ", "P", eTipActive != ETipActive.None );
        tsItem = AddMenuItem( tsmi, "表示しない", "S", eTipActive == ETipActive.None );
        tsItem.Tag = ETipActive.None;
        tsItem.ToolTipText = "解除では全項目を表示にします。";
        AddMultiAddMiTip( coSession, "E", ETipActive.Session ).ToolTipText = "\"Session, PID, 名前\" を同時に指定すると\r\n1 行で表示します。";
        AddMultiAddMiTip( coPid, "P", ETipActive.Pid ).ToolTipText = "\"Session, PID, 名前\" を同時に指定すると\r\n1 行で表示します。";
        // The name item uses the top-left header cell's Tag as its label.
        tsItem = AddMenuItem( tsmi, (string)dgActive.TopLeftHeaderCell.Tag, "N", eTipActive.HasFlag( ETipActive.Name ) );
        tsItem.Tag = ETipActive.Name;
        tsItem.ToolTipText = "\"Session, PID, 名前\" を同時に指定すると\r\n1 行で表示します。";
        AddMultiAddMiTip( coFile, "F", ETipActive.File );
        AddMultiAddMiTip( coDescription, "D", ETipActive.Description );
        AddMultiAddMiTip( coCompany, "C", ETipActive.Company );
        AddMultiAddMiTip( coCertify, "G", ETipActive.Certify );
        AddMultiAddMiTip( coDate, "T", ETipActive.Date );
        tsmi.DropDownItemClicked += ( sdr, ea ) =>
          {
            ToolStripMenuItem oT = ea.ClickedItem as ToolStripMenuItem;
            if( oT == null ) return;
            // The old mask is kept so that SetColInit runs only when the mask actually changed.
            var eTmp = eTipActive;
            if( oT.Tag == null )
            {
              // A click on the untagged parent toggles between none and all.
              eTipActive = eTmp == ETipActive.None ? 0 : ETipActive.All;
              if( eTipActive != eTmp )
                SetColInit( false );
              return;
            }

            // The tagged items flip their own flag in the mask through XOR.
            eTipActive ^= (ETipActive)oT.Tag;
            if( eTipActive != eTmp )
              SetColInit( false );
          };
      }

      // 個別チャートメニュー
      else if( eMenu == ECtMenu.Chart )
      {
        SetCheckImageMargin( ctActive, true, false );

        // Maps the source panel to its chart; a source that is not a Panel passes null.
        StripChartEx oChart = ChartFromPanel( oCtSrc as Panel );
        // The chart's display name, used as a prefix in the item labels below.
        string sNm = ChartText( oChart );

        // In the maximized system panel, a right press on the CPU title shows the title menu
        // instead.
        if( oSysState != null && oCtSrc.FindForm() == oSysState ) // 最大化時にタイトルで右ボタンプレスした時
        {
          Point ptO = oCtSrc.PointToClient( oPt );
          if( oSysState.laCpuTitle.Bounds.Contains( ptO ) )
          {
            new MenuScope { oUfWellaRex = this }.ChartLabelMenu( oChart );
            return;
          }
        }

        // The chart visibility items appear when the state panel is on or when the menu was opened
        // over the right-hand chart.
        if( bSysState || oChart == chartRight )
        {
          bEnable = true;
          // Without a state window, the static CSysState.Chart flags are shown.
          EChart eChart = oSysState != null ? oSysState.Chart : CSysState.Chart;
          var oOrder = CSysState.Order;
          bool fChk;
          // The items follow display order: n is the chart id placed at position i.
          for( int i = 0; i < oOrder.Length; i++ )
          {
            // oOrder maps a chart id to its display position, so this reverse lookup finds the
            // chart at position i; for example, with oOrder [0,2,1], position 1 holds chart 2.
            int n = Array.FindIndex( oOrder, o => o == i );
            switch( n )
            {
              case 0:
                // The CPU item exists only in the state panel; on the main form, CPU is not
                // toggled from here.
                if( bSysState )
                {
                  tsItem = AddMenuItem( "CPU を表示する", "P", (eChart & EChart.CPU) != 0, false, bEnable );
                  if( ! bEnable )
                    tsItem.ToolTipText = "最大化では表示を切り替えられません。";
                }
                break;
              // Outside the panel, an item is checked when its chart is the one occupying the
              // right-hand slot.
              case 1: fChk = bSysState ? (eChart & EChart.Phys) != 0 : chartRight == chartPhys;
                tsItem = AddMenuItem( "メモリーを表示する", "M", fChk, false, bEnable );
                tsItem.ToolTipText = "物理メモリの使用率です。"; break;
              case 2: fChk = bSysState ? (eChart & EChart.Commit) != 0 : chartRight == chartCommit;
                tsItem = AddMenuItem( "コミットを表示する", "T", fChk, false, bEnable );
                tsItem.ToolTipText = "仮想記憶のコミット・チャージ率です。"; break;
              case 3: fChk = bSysState ? (eChart & EChart.IO) != 0 : chartRight == chartIo;
                tsItem = AddMenuItem( "入出力を表示する", "I", fChk, false, bEnable );
                tsItem.ToolTipText = "1 秒あたりの入出力バイト数です。\r\n上は入力 read+other、下は出力 write。"; break;
              case 4: fChk = bSysState ? (eChart & EChart.Disk) != 0 : chartRight == chartDisk;
                tsItem = AddMenuItem( "ディスクを表示する", "D", fChk, false, bEnable );
                tsItem.ToolTipText = tsItem.Enabled ? "1 秒あたりのディスク読み書きバイト数です。\r\n"
                                                    + "上は読み込み、下は書き込み。" : "このシステムでは利用できません。"; break;
              case 5: fChk = bSysState ? (eChart & EChart.Net) != 0 : chartRight == chartNet;
                tsItem = AddMenuItem( "ネットを表示する", "N", fChk, false, bEnable );
                tsItem.ToolTipText = tsItem.Enabled ? "1 秒あたりの送受信バイト数です。\r\n上は受信、下は送信。" : "このシステムでは利用できません。"; break;
              default: break;
            }
          }
          ctActive.Items.Add( new ToolStripSeparator() );
          if( bSysState )
          {
            // The order submenu is offered only while the state panel is on.
            tsmi = AddMenuItem( sNm + "グラフ表示順", "O" );
            tsmi.DropDownItemClicked += ( sndr, ea ) =>
              {
                // Clicks from nested submenus are ignored; only direct children of this submenu
                // count. The item's Tag is the display slot clicked (-1 resets the order).
                if( ea.ClickedItem.OwnerItem != sndr )
                  return;
                // aTag holds the source chart's index in chartAll, and oDest holds the chart now
                // at the clicked slot with that slot; Math.Max keeps the lookup at 0 when the slot
                // is -1 for a reset.
                var aTag = new[]{ Array.IndexOf( chartAll, oChart ) };
                var oDest = new[]{ new EntryChart( chartAll[ Math.Max( 0, Array.IndexOf( CSysState.Order, (int)ea.ClickedItem.Tag ) ) ], (int)ea.ClickedItem.Tag ) };
                ToolStripMenuItem oSrcPar = (ToolStripMenuItem)sndr;
                // A plain click reorders through SetOrderTag; Shift starts drawing this chart over
                // the destination.
                if( ! ModifierKeys.HasFlag( Keys.Shift ) )
                {
                  oSrcPar.CheckState = tsmi.CheckState; // 元に戻す
                  SetOrderTag( !aTag[ 0 ].Equals( 0 ) || ! ReferenceEquals( chartCpu, oDest[ 0 ] )
                             , oDest );
                }
                else // 重ね表示(2, 3, 4, 5 限定)
                {
                  // The lock orders this against overlay setup, and the timer is rebuilt on each
                  // Shift click.
                  lock( laOvlSync ) // 初期化処理が完了したら受け付ける
                  {
                    // An unchecked parent item ends the Shift request without starting an overlay.
                    if( tsmi.CheckState == CheckState.Unchecked )
                      return;
                    // The parent's Tag keeps the check state while the overlay runs and is cleared
                    // when the overlay stops.
                    oSrcPar.Tag = tsmi.CheckState;
                    // Any running overlay timer is disposed before a new one is created, so only
                    // one overlay timer exists at a time.
                    if( tmOverlay != null )
                    {
                      tmOverlay.Dispose();
                      tmOverlay = null;
                    }

                    // With rdbACpu checked and CPU as the destination, autoscale is saved and the
                    // CPU axis is copied to the I/O, memory and commit charts.
                    if( rdbACpu.Checked && ReferenceEquals( chartCpu, oDest[ 0 ] ) )
                    {
                      bSaveAutoScale = true;
                      AutoSizeEx();
                      chartIo.CopyAxis( chartCpu );
                      chartPhys.CopyAxis( chartCpu );
                      chartCommit.CopyAxis( chartCpu );
                    }

                    // Charts at index 2 or above in chartAll are made visible before the overlay
                    // starts.
                    if( aTag[ 0 ] >= 2 )
                      oChart.cntrl.Visible = true;
                    SetOverlayGl();
                    tmOverlay = new System.Windows.Forms.Timer();
                    // The tick spans one pixel column of the destination's data, for example 300
                    // points × 1 s × 1000 / 600 px = 500 ms.
                    tmOverlay.Interval = (int)( oDest[ 0 ].DataCount * nudPeriod.Value * 1000 / oChart.cWidth );
                    tmOverlay.Tick += ( snd, eb ) =>
                      {
                        // The overlay stops when the chart is hidden, has no data, or Ctrl is held
                        // during a tick.
                        if( ! oChart.cntrl.Visible || oChart.DataCount == 0 || ModifierKeys.HasFlag( Keys.Control ) )
                        {
                          lock( laOvlSync )
                          {
                            if( tmOverlay != null )
                            {
                              tmOverlay.Dispose();
                              tmOverlay = null;
                            }
                          }
                          // On stop, a non-CPU destination is deselected in white, the parent is
                          // unchecked and the overlay globals are reset; the source chart is
                          // hidden again only for a non-CPU destination.
                          if( ! ReferenceEquals( chartCpu, oDest[ 0 ] ) )
                            oDest[ 0 ].SelectUpdate( false, cClWhite );
                          oSrcPar.CheckState = CheckState.Unchecked;
                          oSrcPar.Tag = null;
                          ResetOverlayGl();
                          if( ! ReferenceEquals( chartCpu, oDest[ 0 ] ) )
                            oChart.cntrl.Visible = false;
                          return;
                        }
                        // Each ordinary tick draws the source chart onto a non-CPU destination.
                        if( ! ReferenceEquals( chartCpu, oDest[ 0 ] ) )
                          oDest[ 0 ].OverlayDraw( oChart );
                      };
                    tmOverlay.Enabled = true;
                  }
                }
              };
            ctActive.Items.Add( new ToolStripSeparator() );
            string sTg = "PMTIDN";
            for( int i = 0; i < oOrder.Length; i++ )
            {
              int n = Array.FindIndex( oOrder, o => o == i );
              // Slot 0 is the CPU chart, and slot n is chartRights[n - 1].
              StripChartEx oSc = n == 0 ? chartCpu : chartRights[ n - 1 ];
              // The letters come from PMTIDN by position, so this submenu has room for at most six
              // charts.
              tsItem = AddMenuItem( tsmi, ChartText( oSc ), $"{sTg[ i ]}", oSc.cntrl.Visible );
              // The chart the menu was opened on is disabled, since it cannot be its own
              // destination.
              tsItem.Enabled = oSc != oChart;
              tsItem.Tag = i;
            }
            tsmi.DropDownItems.Add( new ToolStripSeparator() );
            // The reset item is tagged -1, which the handler above turns into slot 0 for its
            // lookup.
            tsItem = AddMenuItem( tsmi, "表示順リセット", "R", false );
              tsItem.Tag = -1;
              tsItem.ToolTipText = "全グラフの表示順を既定に\r\n戻します。";
          }
        }

        bEnable = oChart.DataCount > 0;
        // Each chart passes its series names: the total first, then its two parts when it has
        // them.
        if( oChart == chartCpu )
          ContextMenuChartColorScale( new string[]{ "CPU ", "CPU User ", "CPU Kernel " } );

        else if( oChart == chartIo )
          ContextMenuChartColorScale( new string[]{ "入出力", "入力", "出力" } );

        else if( oChart == chartDisk )
          ContextMenuChartColorScale( new string[]{ sNm, "読み込み", "書き込み" } );

        else if( oChart == chartNet )
          ContextMenuChartColorScale( new string[]{ sNm, "受信", "送信" } );

        else
          ContextMenuChartColorScale( new string[] { sNm } );

        tsItem = AddMenuItem( $"{sNm}グラフの値をコピーする", "C" );
        // The chart goes in Tag so the copy handler knows which chart's values to copy.
        tsItem.Tag = oChart;
        tsItem.ToolTipText = csTipCopy;

        // Only the CPU, I/O, disk and network charts get a scale submenu.
        if( oChart == chartCpu || oChart == chartIo || oChart == chartDisk || oChart == chartNet )
        {
          tsmi = AddMenuItem( $"{sNm}グラフのスケール", "S", false, true );

          ToolStripMenuItem tsmiLog = null;
          // CPU has no log option, so tsmiLog stays null for it.
          if( oChart != chartCpu )
          {
            tsmiLog = AddMenuItem( tsmi, "対数で表示する", "L"
                                         , oChart.ScaleLog );
              tsmiLog.ToolTipText = oChart == chartIo ? "read + write は対数、read write の比は線形"
                                  : oChart == chartDisk ? "読み込み＋書き込み は対数、読み込み書き込みの比は線形。"
                                  : oChart == chartNet ? "受信＋送信は対数、受信送信の比は線形" : null;
          }

          // In log mode the submenu offers log maximum and minimum steps; in linear mode it offers
          // the scale modes and fixed steps.
          if( oChart.ScaleLog )
          {
            tsItem = AddMenuItem( tsmi, "最大", "A", false );
            // The last ten log-scale steps are offered as maxima; steps at or below the current
            // minimum are disabled.
            int nMax = ScaleLogTxt.Length - 10;
            // For example, with 13 entries in ScaleLogTxt, the maxima run from 1E3 to 1E12.
            for( int i = nMax; i < ScaleLogTxt.Length; i++ )
            {
              string s = $"1E{i} B/s (約 {ScaleLogTxt[ i ]}/s) ";
              // The shortcut index i - nMax restarts at 0 for the first maximum offered.
              ToolStripMenuItem oTsmi = AddMenuItem( tsItem, s, sSck( i-nMax, false ), i == oChart.ScaleLogMax );
              oTsmi.Tag = i;
              if( i <= oChart.ScaleLogMin )
                oTsmi.Enabled = false;
            }
            tsItem.DropDownItemClicked += ( sender2, e2 ) =>
              {
                ToolStripMenuItem oTsmi2 = e2.ClickedItem as ToolStripMenuItem;
                if( oTsmi2 == null )
                  return;
                int iNew = (int)oTsmi2.Tag;
                // Choosing a maximum pulls the minimum down if needed, so min ≤ max always holds.
                oChart.ScaleLogMin = Math.Min( oChart.ScaleLogMin, iNew );
                // Picking a maximum by hand turns auto-max off.
                oChart.ScaleLogAutoMax = false;
                oChart.ScaleLogMax = iNew;
                SetChartScale( oChart );
               };

            tsItem = AddMenuItem( tsmi, "最小", "I", false );
            for( int i = 0; i < 10; i++ )
            {
              // The minima are the first ten steps, and the lowest three show only the short text.
              string s = i < 3 ? ScaleLogTxt[ i ] + "/s" : $"1E{i} B/s (約 {ScaleLogTxt[ i ]}/s) ";
              ToolStripMenuItem oTsmi = AddMenuItem( tsItem, s, sSck( i, false ), i == oChart.ScaleLogMin );
              oTsmi.Tag = i;
              if( i >= oChart.ScaleLogMax )
                oTsmi.Enabled = false; // 裏で直す訳ではない
            }
            tsItem.DropDownItemClicked += ( sender2, e2 ) =>
              {
                ToolStripMenuItem oTsmi2 = e2.ClickedItem as ToolStripMenuItem;
                if( oTsmi2 == null )
                  return;
                int iNew = (int)oTsmi2.Tag;
                if( iNew > oChart.ScaleLogMax )
                  oChart.ScaleLogAutoMax = false;
                // Choosing a minimum above the current maximum raises the maximum to match and
                // turns auto-max off.
                oChart.ScaleLogMax = Math.Max( oChart.ScaleLogMax, iNew );
                oChart.ScaleLogMin = iNew;
                SetChartScale( oChart );
               };

            // Only the log toggle is handled here; the maximum and minimum submenus have their own
            // handlers.
            tsmi.DropDownItemClicked += ( sender2, e2 ) =>
              {
                ToolStripMenuItem oTsmi3 = e2.ClickedItem as ToolStripMenuItem;
                if( oTsmi3 == tsmiLog )
                {
                  oChart.ScaleLog = ! tsmiLog.Checked;
                  SetScale( oChart, tsmiLog.Checked );
                  // Turning log on with more than one point also computes log limits and passes
                  // them to the sister charts.
                  if( oChart.ScaleLog && oChart.DataCount > 1 )
                  {
                    ScaleLogMinMax( out EntryChart[] stEnt2 ); // 人為操作
                    PropScaleLog( oChart, stEnt2 );//人為操作は姉妹にも影響を与えて良い
                  }

                  // When scales are synced and CompareScaleLog returns false, the chart's kind is
                  // put under managed scale and the leading chart is rescaled.
                  if( bSyncScale && !CompareScaleLog( oChart ) )
                  {
                    if( ReferenceEquals( oChart, chartCpu ) )
                      EnMangeScale( true, EScale.Cpu );
                    else if( ReferenceEquals( oChart, chartIo ) )
                      EnMangeScale( true, EScale.Io );
                    else if( object.ReferenceEquals( oChart, chartDisk ) )
                      EnMangeScale( true, EScale.Disk );
                    else if( object.ReferenceEquals( oChart, chartNet ) )
                      EnMangeScale( true, EScale.Net );
                    SetScale( rdbACpu.Checked ? chartCpu : chartDeltaTotal[ 0 ], true );
                    // Shift with log on also rescales the remaining delta total charts.
                    if( ModifierKeys.HasFlag( Keys.Shift ) && oChart.ScaleLog )
                      for( int i = 1; i < chartDeltaTotal.Length; i++ )
                        SetScale( chartDeltaTotal[ i ], false );
                  }
                  DrawChart( true );
                }
              };
          }
          else
          {
            ToolStripMenuItem oTsmiManual;
            ToolStripMenuItem oTsmiSemiAuto;
            ToolStripMenuItem oTsmiAuto;
            // In linear mode, the log toggle goes through LogItemScope, while the lambda below
            // handles the mode and step items.
            var oScaleMenu = new ChartScaleMenu { chart = oChart, parent = new MenuScope { oUfWellaRex = this, tsmi = tsmi } };
            tsmi.DropDownItemClicked += new LogItemScope { tsmiLog = tsmiLog, chartScope = oScaleMenu }.ctLogItemClicked;
            oTsmiManual = oScaleMenu.AddScaleModeItem( "スケールを手動にする", "M", EScaleMode.Manual );
            if( oChart.ScaleMode != EScaleMode.Manual )
              oTsmiManual.ToolTipText = "手動にするとこのメニューに値が追加表示されます。";
            oTsmiSemiAuto = oScaleMenu.AddScaleModeItem( "スケールを半自動にする", "S", EScaleMode.SemiAuto );
            oTsmiSemiAuto.ToolTipText = "現在値が設定したスケールを\r\n超えた場合自動設定します。" +
                                        "\r\n対数で表示時は対象外です。";
            oTsmiAuto = oScaleMenu.AddScaleModeItem( "スケールを自動にする", "A", EScaleMode.Auto );

            // Fit-to-values and the fixed steps appear unless the chart is in auto mode, either
            // globally or individually.
            if( ! ( eScaleMode == EScaleMode.Auto || ( eScaleMode == EScaleMode.Individual
                                                       && oChart.ScaleMode == EScaleMode.Auto ) ) )
            {
              tsItem = AddMenuItem( tsmi, "値に合わせる", "J", false );
              tsItem.Tag = -1;
              tsItem.ToolTipText = "グラフの上下中位を中ボタンでクリックしても同じ。\r\n"
                                 + "(グラフ上方を中クリック:スケール増加、下方:減少)";
              tsmi.DropDownItems.Add( new ToolStripSeparator() );
              // The CPU chart uses its own step values and labels.
              var aScl = oChart == chartCpu ? StripChartEx.ScaleValueCpu : StripChartEx.ScaleValue;
              for( int i = 0; i < aScl.Length; i++ )
              {
                string s = ( oChart == chartCpu ) ? StripChartEx.ScaleTxtCpu[ i ] : StripChartEx.ScaleTxt[ i ];
                tsItem = AddMenuItem( tsmi, s, sSck( i, false ), false );
                bool fSemi = eScaleMode == EScaleMode.SemiAuto || ( eScaleMode == EScaleMode.Individual
                                                                    && oChart.ScaleMode == EScaleMode.SemiAuto );
                if( i == oChart.ScaleIndex )
                {
                  // In semi-auto the current step is shown as indeterminate, because the scale can
                  // still move by itself.
                  tsItem.CheckState = fSemi ? CheckState.Indeterminate : CheckState.Checked;
                  if( fSemi )
                    tsItem.ToolTipText = "半自動中です。";
                }
                tsItem.Tag = i;
              }
            }

            tsmi.DropDownItemClicked += ( sender2, e2 ) =>
              {
                ToolStripMenuItem oTsmi2 = e2.ClickedItem as ToolStripMenuItem;
                if( oTsmi2 == null )
                  return;

                if( oTsmi2 == oTsmiManual )
                {
                  // EnMangeScale(true) runs before the mode is changed; the kind-specific call
                  // follows only when scales are synced and the chart has data.
                  EnMangeScale( true );
                  oChart.ScaleMode = EScaleMode.Manual;

                  if( bSyncScale && oChart.DataCount > 0 )
                  {
                    if( ReferenceEquals( oChart, chartCpu ) )
                    {
                      EnMangeScale( true, EScale.Cpu );
                      chartCpu.cIx = 1;
                      chartCpu.ScaleValueAt( -1 );
                    }
                    else if( ReferenceEquals( oChart, chartIo ) )
                    {
                      EnMangeScale( true, EScale.Io );
                      chartIo.ScaleValueAt( -1 );
                      // Every delta total chart takes the source chart's cwMngr and copies its
                      // style.
                      for( int i = 0; i < chartDeltaTotal.Length; i++ )
                      {
                        chartDeltaTotal[ i ].cwMngr = chartIo.cwMngr;
                        CopyStyle( chartDeltaTotal[ i ], chartIo );
                      }
                    }
                    else if( ReferenceEquals( oChart, chartDisk ) )
                    {
                      EnMangeScale( true, EScale.Disk );
                      chartDisk.ScaleValueAt( -1 );
                      for( int i = 0; i < chartDeltaTotal.Length; i++ )
                      {
                        chartDeltaTotal[ i ].cwMngr = chartDisk.cwMngr;
                        CopyStyle( chartDeltaTotal[ i ], chartDisk );
                      }
                    }
                    else if( ReferenceEquals( oChart, chartNet ) )
                    {
                      EnMangeScale( true, EScale.Net );
                      chartNet.ScaleValueAt( -1 );
                      for( int i = 0; i < chartDeltaTotal.Length; i++ )
                      {
                        chartDeltaTotal[ i ].cwMngr = chartNet.cwMngr;
                        CopyStyle( chartDeltaTotal[ i ], chartNet );
                      }
                    }
                    DrawChart( false );
                  }
                  return;
                }

                if( oTsmi2 == oTsmiSemiAuto )
                {
                  oChart.ScaleMode = EScaleMode.SemiAuto;

                  if( bSyncScale && oChart.DataCount > 0 )
                  {
                    if( ReferenceEquals( oChart, chartCpu ) )
                    {
                      EnMangeScale( true, EScale.Cpu );
                      // Semi-auto starts from the chart's current step index cIx rather than from
                      // a reset.
                      chartCpu.ScaleValueAt( chartCpu.cIx );
                    }
                    else if( ReferenceEquals( oChart, chartIo ) )
                    {
                      EnMangeScale( true, EScale.Io );
                      chartIo.ScaleValueAt( chartIo.cIx );
                      for( int i = 0; i < chartDeltaTotal.Length; i++ )
                      {
                        chartDeltaTotal[ i ].cwMngr = chartIo.cwMngr;
                        CopyStyle( chartDeltaTotal[ i ], chartIo );
                      }
                    }
                    else if( ReferenceEquals( oChart, chartDisk ) )
                    {
                      EnMangeScale( true, EScale.Disk );
                      chartDisk.ScaleValueAt( chartDisk.cIx );
                      for( int i = 0; i < chartDeltaTotal.Length; i++ )
                      {
                        chartDeltaTotal[ i ].cwMngr = chartDisk.cwMngr;
                        CopyStyle( chartDeltaTotal[ i ], chartDisk );
                      }
                    }
                    else if( ReferenceEquals( oChart, chartNet ) )
                    {
                      EnMangeScale( true, EScale.Net );
                      chartNet.ScaleValueAt( chartNet.cIx );
                      for( int i = 0; i < chartDeltaTotal.Length; i++ )
                      {
                        chartDeltaTotal[ i ].cwMngr = chartNet.cwMngr;
                        CopyStyle( chartDeltaTotal[ i ], chartNet );
                      }
                    }
                    DrawChart();
                  }
                  return;
                }

                if( oTsmi2 == oTsmiAuto )
                {
                  oChart.ScaleMode = EScaleMode.Auto;

                  if( bSyncScale && oChart.DataCount > 0 )
                  {
                    if( ReferenceEquals( oChart, chartCpu ) )
                    {
                      EnMangeScale( true, EScale.Cpu );
                      // Auto mode rescales through SetScale instead of setting a fixed step.
                      SetScale( chartCpu, true );
                    }
                    else if( ReferenceEquals( oChart, chartIo ) )
                    {
                      EnMangeScale( true, EScale.Io );
                      SetScale( chartIo, true );
                      for( int i = 0; i < chartDeltaTotal.Length; i++ )
                      {
                        chartDeltaTotal[ i ].cwMngr = chartIo.cwMngr;
                        CopyStyle( chartDeltaTotal[ i ], chartIo );
                      }
                    }
                    else if( ReferenceEquals( oChart, chartDisk ) )
                    {
                      EnMangeScale( true, EScale.Disk );
                      SetScale( chartDisk, true );
                      for( int i = 0; i < chartDeltaTotal.Length; i++ )
                      {
                        chartDeltaTotal[ i ].cwMngr = chartDisk.cwMngr;
                        CopyStyle( chartDeltaTotal[ i ], chartDisk );
                      }
                    }
                    else if( ReferenceEquals( oChart, chartNet ) )
                    {
                      EnMangeScale( true, EScale.Net );
                      SetScale( chartNet, true );
                      for( int i = 0; i < chartDeltaTotal.Length; i++ )
                      {
                        chartDeltaTotal[ i ].cwMngr = chartNet.cwMngr;
                        CopyStyle( chartDeltaTotal[ i ], chartNet );
                      }
                    }
                    DrawChart( false );
                  }
                  return;
                }

                if( oTsmi2.Tag == null )
                  return;
                // Tags ≥ 0 are scale indexes; -1 is "fit to values". Even-positioned parents set
                // the top index and odd ones the bottom.
                int n = (int)oTsmi2.Tag;
                if( n >= 0 )
                {
                  ToolStripMenuItem oTop = (ToolStripMenuItem)oTsmi2.OwnerItem;
                  var oList = oTop.Owner;
                  int i = oList.Items.IndexOf( oTop );
                  // The parity of the owner's position in its list picks top or bottom.
                  if( i % 2 == 0 )
                    oChart.ScaleTopIx = n;
                  else
                    oChart.ScaleBottomIx = n;
                  // Picking a step switches the chart to manual mode before it is rescaled.
                  oChart.ScaleMode = EScaleMode.Manual;
                  SetScale( oChart, true );
                  if( ReferenceEquals( oChart, chartCpu ) )
                  {
                    EnMangeScale( true, EScale.Cpu );
                    chartCpu.cIx = n;
                  }
                  else if( ReferenceEquals( oChart, chartIo ) )
                  {
                    EnMangeScale( true, EScale.Io );
                    for( int j = 0; j < chartDeltaTotal.Length; j++ )
                    {
                      chartDeltaTotal[ j ].cwMngr = chartIo.cwMngr;
                      CopyStyle( chartDeltaTotal[ j ], chartIo );
                    }
                  }
                  else if( ReferenceEquals( oChart, chartDisk ) )
                  {
                    EnMangeScale( true, EScale.Disk );
                    for( int j = 0; j < chartDeltaTotal.Length; j++ )
                    {
                      chartDeltaTotal[ j ].cwMngr = chartDisk.cwMngr;
                      CopyStyle( chartDeltaTotal[ j ], chartDisk );
                    }
                  }
                  else if( ReferenceEquals( oChart, chartNet ) )
                  {
                    EnMangeScale( true, EScale.Net );
                    for( int j = 0; j < chartDeltaTotal.Length; j++ )
                    {
                      chartDeltaTotal[ j ].cwMngr = chartNet.cwMngr;
                      CopyStyle( chartDeltaTotal[ j ], chartNet );
                    }
                  }

                  // With synced scales, the leading chart is rescaled too: CPU when rdbACpu is
                  // checked, otherwise the first delta total chart.
                  if( bSyncScale )
                  {
                    if( oChart == chartCpu || oChart == chartIo
                          || oChart == chartDisk || oChart == chartNet )
                      SetScale( rdbACpu.Checked ? chartCpu : chartDeltaTotal[ 0 ], true );
                  }//人為操作
                  DrawChart();
                }
              };
          }
        }

        tsmi = AddMenuItem( sNm + "グラフの色", "L" );
        // Colour clicks go to the shared ctMenu_ItemClicked handler, the same one the monitor
        // colour submenu uses.
        tsmi.DropDownItemClicked += ctMenu_ItemClicked;
        if( oChart == chartCpu )
        {
          AddMenuItem( tsmi, "CPU User の色を設定する", "U" );
          AddMenuItem( tsmi, "CPU Kernel の色を設定する", "K" );
        }

        else if( oChart == chartIo )
        {
          AddMenuItem( tsmi, "入力の色を設定する", "R" );
          AddMenuItem( tsmi, "出力の色を設定する", "W" );
        }

        else if( oChart == chartDisk )
        {
          AddMenuItem( tsmi, "読み込みの色を設定する", "R" );
          AddMenuItem( tsmi, "書き込みの色を設定する", "W" );
        }

        else if( oChart == chartNet )
        {
          AddMenuItem( tsmi, "受信の色を設定する", "R" );
          AddMenuItem( tsmi, "送信の色を設定する", "W" );
        }

        else
          AddMenuItem( tsmi, sNm + "の色を設定する", "F" );

        // The background and tip colour items apply to every chart when Shift is held.
        AddMenuItem( tsmi, sNm + "の背景色を設定する", "B" ).ToolTipText = "Shift を押しながらでは全グラフを\r\n対象にします。";
        AddMenuItem( tsmi, sNm + "の値先端色を設定する", "H" ).ToolTipText = "Shift を押しながらでは全グラフを\r\n対象にします。";

        AddMenuItem( "システム状況パネルを表示する", "Y", bSysState, true ).ToolTipText = csTipSysPnl;
      }

      else if( eMenu == ECtMenu.LaTitle )
      {
        // A title label's parent panel identifies the chart.
        StripChartEx oChart = ChartFromPanel( (Panel)oCtSrc.Parent );
        new MenuScope { oUfWellaRex = this }.ChartLabelMenu( oChart );
        return;
      }

      // 個別システム状況表示(右クリック)
      else if( eMenu == ECtMenu.SysPanel )
      {
        SetCheckImageMargin( ctActive, true, false );
        // Only items added before this return are shown when the panel is off.
        if( ! bSysState )
          return;

        // Vertical (列、行)切替
        AddMenuItem( "縦に並べる", "V", oSysState.Vertical );

        // Show Text
        tsItem = AddMenuItem( "数値を表示する", "N" );
          // Indeterminate means text display is on but hidden at the moment, because the chart is
          // small.
          tsItem.CheckState = oSysState.ShowText ? oSysState.ShowTextE ? CheckState.Checked : CheckState.Indeterminate
                                                 : CheckState.Unchecked;
          if( oSysState.ShowText && ! oSysState.ShowTextE )
            tsItem.ToolTipText = "現在、グラフのサイズが小さいため\r\n非表示になっています。\r\n"
                               + "選択するとサイズを大きくして表示\r\nさせます。";
          else
            tsItem.ToolTipText = "グラフのサイズが小さい場合は、この\r\n設定にかかわらず非表示です。";

        // TopMost
        AddMenuItem( "常に最前面に表示する", "T", oSysState.TopMost );

        // Adds the label submenu for the chart under the cursor.
        new MenuScope { oUfWellaRex = this }.ChartLabelMenu( ChartFromPanel( oCtSrc as Panel ) );

        tsmi = AddMenuItem( "パネルの縁", "B" );
        var tsBdrNone   = AddMenuItem( tsmi, "表示しない", "N", oSysState.Border == EBorder.None );
        var tsBdrSingle = AddMenuItem( tsmi, "シングル(影なし)", "S", oSysState.Border == EBorder.Single );
        var tsBdrShadow = AddMenuItem( tsmi, "シングル(影あり)", "H", oSysState.Border == EBorder.SingleShadow );
        var tsBdrResize = AddMenuItem( tsmi, "サイズ変更", "R", oSysState.Border == EBorder.Sizable );
        var tsBdrTitle  = AddMenuItem( tsmi, "タイトルバー", "T", oSysState.Border == EBorder.Title );
        var tsBdrInfo   = AddMenuItem( tsmi, "タイトルバーに情報", "I", oSysState.Border == EBorder.Info );
        tsmi.DropDownItemClicked += ( sdr, ea ) =>
          {
            ToolStripMenuItem oT = ea.ClickedItem as ToolStripMenuItem;
            if( oT == null ) return;
            var oWin = oSysState;
            // Any item not matched above maps to Sizable, which is also the value of the resize
            // item.
            EBorder eNew = oT == tsBdrNone ?   EBorder.None
                         : oT == tsBdrSingle ? EBorder.Single
                         : oT == tsBdrShadow ? EBorder.SingleShadow
                         : oT == tsBdrTitle ?  EBorder.Title
                         : oT == tsBdrInfo ?   EBorder.Info
                                             : EBorder.Sizable;
            // SetBorderStyle runs only when the chosen border differs from the current one.
            if( oWin.Border != eNew )
              oWin.SetBorderStyle( eNew );
          };

        // Builds the width submenu for the state window, measured on the CPU chart.
        new MenuScope { oUfWellaRex = this }.ChartWidthMake( "W", oSysState, chartCpu, true );

        // チャート間マージン
        if( CMy.DevEnv && bShowDevMenu )
        {
          tsmi = AddMenuItem( "グラフ間マージン", "R" );
          // The chart margin offers -1 and 0 to 9, each tagged with its value.
          int iM = -1;
          string sM = $"{iM}";
          AddMenuItem( tsmi, sM + " ", "M", iM == oSysState.MrgnChart ).Tag = iM;
          iM = 0;
          while( iM < 10 )
          {
            sM = iM.ToString();
            AddMenuItem( tsmi, sM + " ", sM, iM == oSysState.MrgnChart ).Tag = iM;
            iM++;
          }
          tsmi.DropDownItemClicked += ( sdr, ea ) =>
            {
              int iT = (int)ea.ClickedItem.Tag;
              // A change reapplies the form layout and then its minimum size.
              if( iT != oSysState.MrgnChart )
              {
                oSysState.MrgnChart = iT;
                oSysState.SetForm( true );
                oSysState.SetMinimumSize();
              }
            };

          // パネルマージン
          tsmi = AddMenuItem( "パネル・マージン", "A" );
          // The panel margin offers 0 to 9 only.
          iM = 0;
          while( iM < 10 )
          {
            sM = iM.ToString();
            AddMenuItem( tsmi, sM + " ", sM, iM == oSysState.MrgnFrame ).Tag = iM;
            iM++;
          }
          tsmi.DropDownItemClicked += ( sdr, ea ) =>
            {
              int iT = (int)ea.ClickedItem.Tag;
              if( iT != oSysState.MrgnFrame )
              {
                oSysState.MrgnFrame = iT;
                oSysState.SetForm( true );
                oSysState.SetMinimumSize();
              }
            };
        }

        // The Maximize and Close items stand in for caption buttons the state window does not
        // show.
        if( ! oSysState.ControlBox || ! oSysState.MaximizeBox )
        {
          bool fMax = oSysState.WindowState == FormWindowState.Maximized;
          AddMenuItem( csMenuMaximize, "M", fMax );
        }
        // Without a control box, the menu ends after Close.
        if( ! oSysState.ControlBox )
        {
          AddMenuItem( csMenuClose, "C" );
          return;
        }
      }

      // 拡張時メニュー
      else if( eMenu == ECtMenu.Extend )
      {
        // Each find item names a grid column to search by; FindProcMenu_ItemClicked handles the
        // clicks.
        tsmi = AddMenuItem( "プロセスを見つける", "F" );
        SetCheckImageMargin( ctActive, true, false );
        AddFindProcMenu( "CPU Δ% が大きい", "C", coCpu );
        AddFindProcMenu( "I/O Δ が大きい", "I", coIoTotalDelta );
        AddFindProcMenu( "Disk Δ が大きい", "D", coDiskTotalDelta );
        tsItem = AddFindProcMenu( "Network Δ が大きい", "N", coNetTotalDelta );
        // The network columns need administrator rights, so without them these items are disabled
        // and the reason becomes the tooltip.
        if( ! CMy.Administrator )
        {
          tsItem.Enabled = false;
          tsItem.ToolTipText = csRequireAdmin;
        }
        tsmi.DropDownItems.Add( new ToolStripSeparator() );
        AddFindProcMenu( "開始日時 が最近", "S", coDate );
        AddFindProcMenu( "CPU が大きい", "U", coCpuTime );
        AddFindProcMenu( "Memory private が大きい", "P", coPrivate );
        AddFindProcMenu( "Memory virtual が大きい", "V", coVirtual );
        AddFindProcMenu( "Memory WS private が大きい", "W", coWsPrivate );
        AddFindProcMenu( "I/O が大きい", "J", coIoTotal );
        AddFindProcMenu( "Disk が大きい", "F", coDiskTotal );
        tsItem = AddFindProcMenu( "Network が大きい", "R", coNetTotal );
        if( ! CMy.Administrator )
        {
          tsItem.Enabled = false;
          tsItem.ToolTipText = csRequireAdmin;
        }
        AddFindProcMenu( "Threads が多い", "E", coThreads );
        AddFindProcMenu( "Handles が多い", "H", coHandles );
        tsmi.DropDownItemClicked += FindProcMenu_ItemClicked;

        // Monitoring needs a selected row in the grid.
        bEnable = dgActive.SelectedRows.Count > 0;
        tsItem = AddMenuItem( csMenuMonitor, "M", false, true, bEnable );
        tsItem.ToolTipText = bEnable ? "Shift を押しながらでは同一ファイルの全プロセスを、\r\nCtrl を押しながらではプロセス・グループを対象にします。"
                                     : "対象が選択されていません。";
        // Watching also needs no watch already running.
        bEnable = bEnable & eWatchState == EWatchState.None;
        tsItem = AddMenuItem( csMenuWatch, "W", false, false, bEnable );
        if( bEnable )
          tsItem.ToolTipText = "Shift を押しながらでは同一ファイルの全プロセスを、\r\nCtrl を押しながらではプロセス・グループを対象にします。";
        AddMenuItem( csMenuMoniSys, "S" );
        bEnable = oWatchProc == null || ! oWatchProc.Visible;
        AddWatchSysMenu( "Y" );

        tsmi = AddMenuItem( "拡張時グラフ表示", "G", bShowChart, true );
        var tsShowChart = AddMenuItem( tsmi, "グラフを表示する", "G", bShowChart );
        var tsSysPanel = AddMenuItem( tsmi, "システム状況パネルを表示する", "Y", bSysState );
        // Indeterminate marks the panel as turned on while its window is hidden.
        if( bExtendActive && bSysState && oSysState != null && ! oSysState.Visible )
          tsSysPanel.CheckState = CheckState.Indeterminate;
        if( tsSysPanel.Enabled )
          tsSysPanel.ToolTipText = csTipSysPnl;
        var tsAllData = AddMenuItem( tsmi, "拡張時は非表示でも値を取得する", "E", bChartAllData );
        tsAllData.ToolTipText = "設定すると右側グラフの内容変更時などに\r\n直前の値を表示できます。";
        var tsShowChartValue = AddMenuItem( tsmi, "グラフ上のマウス移動で値を表示する", "V", false );
        // Three states: None is unchecked, Follow is checked, and any other placement is
        // indeterminate.
        tsShowChartValue.CheckState = eShowChartValue == EShowChartValue.None ? CheckState.Unchecked
                                    : eShowChartValue == EShowChartValue.Follow ? CheckState.Checked
                                    : CheckState.Indeterminate;
        if( tsShowChartValue.Enabled )
          tsShowChartValue.ToolTipText = "Shift を押しながらではグラフ下に\r\nCtrl ではグラフ左下に表示します。";

        // A positive nShowTopProc shows the top processes, and its absolute value is the count.
        bool fTopProc = nShowTopProc > 0;
        var tsTopProc = AddMenuItem( tsmi, "値上位プロセスの記憶と表示", "T", fTopProc );
        if( tsTopProc.Enabled )
        {
          var tsShowMax = AddMenuItem( tsTopProc, "記憶・表示する ", "S", fTopProc );
          tsShowMax.ToolTipText = "設定後に取得した値に限り表示します。";
          tsTopProc.DropDownItems.Add( new ToolStripSeparator() );
          var anProc = new int[]{ 1, 2, 3, 4, 5, 6, 7 };
          // A negative nShowTopProc means disabled, keeping its count; the item flips the sign.
          int nProcCur = Math.Abs( nShowTopProc );
          for( int i = 0; i < anProc.Length; i++ )
          {
            int nProc = anProc[ i ];
            tsItem = AddMenuItem( tsTopProc, string.Format( "{0} プロセス ", nProc ), sSck( i, true ), nProc == nProcCur );
            tsItem.Tag = nProc;
          }
          tsTopProc.DropDownItemClicked += ( sndr, ea ) =>
            {
              ToolStripMenuItem oT = ea.ClickedItem as ToolStripMenuItem;
              if( oT == null )
                return;
              // The toggle flips the sign and keeps the count; a count item stores a positive
              // count, which also turns display on.
              if( oT == tsShowMax )
              {
                nShowTopProc = -nShowTopProc;
                return;
              }
              nShowTopProc = (int)oT.Tag;
            };
        }

        // nWidthLast is 0 for no split, positive for a width in pixels and negative for a
        // percentage.
        var tsSplit = AddMenuItem( tsmi, "現在値の分割表示", "J", nWidthLast != 0 );
        tsItem = AddMenuItem( tsSplit, "分割しない ", "N", nWidthLast == 0 );
        tsItem.Tag = 0;
        tsItem.ToolTipText = "「現在値の幅」を Shift を押しながら\r\n選ぶと単位を" + ( nWidthLast < 0 ? "画素" : " % " ) + "に読み変えます。";
        if( tsSplit.Enabled )
        {
          tsSplit.DropDownItems.Add( new ToolStripSeparator() );
          var anWidth = new int[]{ 1, 2, 5, 10, 20, 50, 100, 200 };
          // A negative width means percent, so presets above 100 are skipped in that mode.
          bool fPer = nWidthLast < 0;
          int nWidthCur = Math.Abs( nWidthLast );
          for( int i = 0; i < anWidth.Length; i++ )
          {
            int nWidth = anWidth[ i ];
            if( fPer && nWidth > 100 )
              break;
            // The % suffix appears only in percent mode; concatenating null adds nothing.
            string s = string.Format( "現在値の幅 {0} ", nWidth ) + ( fPer ? "% " : null );
            tsItem = AddMenuItem( tsSplit, s, sSck( i, true ), nWidthCur == nWidth );
            tsItem.Tag = nWidth;
          }
          tsSplit.DropDownItemClicked += SplitWidthMenu_ItemClicked;
          tsSplit.DropDownItems.Add( new ToolStripSeparator() );
          // The text box starts with the current width, with a % sign in percent mode.
          var tstb = new ToolStripTextBox()
            {
              Text = fPer ? string.Format( "{0:#,0} %", -nWidthLast ) : string.Format( "{0:#,0}", nWidthLast ),
              ToolTipText = "上記以外の場合、値入力後 [Enter] で設定\r\n画素数、または、末尾に % 付加で割合指定"
            };
          tsSplit.DropDownItems.Add( tstb );
          // Enter in the box is handled by WidthInputScope.
          tstb.KeyDown += new WidthInputScope { tstb = tstb, settingScope = new ChartSettingScope { owner = new MenuScope { oUfWellaRex = this } } }.ctWidthKeyDown;
        }

        tsmi.DropDownItems.Add( new ToolStripSeparator() );
        var tsManual = AddScaleModeAllMenu( "スケールを手動にする", "M", EScaleMode.Manual );
        var tsSemi = AddScaleModeAllMenu( "スケールを半自動にする", "S", EScaleMode.SemiAuto );
        tsSemi.ToolTipText = "現在値が設定したスケールを\r\n超えた場合自動設定します。\r\n対数で表示時は対象外です。";
        var tsAuto = AddScaleModeAllMenu( "スケールを自動にする", "A", EScaleMode.Auto );
        var tsIndividual = AddScaleModeAllMenu( "スケール自動手動を個別に設定する", "I", EScaleMode.Individual );
        tsAuto.ToolTipText = "対数で表示時は対象外です。";
        tsmi.DropDownItems.Add( new ToolStripSeparator() );
        var tsScale = AddMenuItem( tsmi, "グラフに目盛りを付ける", "D", chartCpu.Scale );
        tsScale.Enabled = bShowChart;
        // A negative ScaleLength means full-width ticks.
        bool fFull = chartCpu.ScaleLength < 0;
        var tsFull = AddMenuItem( tsmi, "グラフの目盛りを全幅にする", "F", chartCpu.ScaleLength < 0 );
        // The full-width and tick colour items need the chart to be shown and ticks to be on.
        bEnable = bShowChart && chartCpu.Scale;
        tsFull.Enabled = bEnable;
        var tsScaleColor = AddMenuItem( tsmi, "グラフの目盛りの色を設定する", "C", false );
        tsScaleColor.Enabled = bEnable;
        // One scope holds every item of this submenu for its click handler.
        var oSetting = new ChartSettingScope { tsShowChart = tsShowChart, tsAllData = tsAllData, tsSysPanel = tsSysPanel, tsManual = tsManual,
          tsSemi = tsSemi, tsAuto = tsAuto, tsIndividual = tsIndividual, tsScale = tsScale, tsFull = tsFull, full = fFull,
          tsColor = tsScaleColor, tsShowChartValue = tsShowChartValue, owner = new MenuScope { oUfWellaRex = this } };
        tsmi.DropDownItemClicked += oSetting.ctChartItemClicked;

        tsmi = AddMenuItem( "拡張時数値表示", "T", bShowText || bShowTipOnly );
        var tsShowText = AddMenuItem( tsmi, "数値を表示する", "T", bShowText );
        var tsFit = AddMenuItem( tsmi, "幅に合わせて追加表示する", "F", bShowTextWidth );
        // Fit-to-width needs text to be shown and is disabled while all values are shown.
        tsFit.Enabled = bShowText && ! bShowTextAll;
        tsFit.ToolTipText = "表示の幅が広い場合、他の値も表示します。";
        var tsAll = AddMenuItem( tsmi, "すべての値を表示する", "A", bShowTextAll );
        tsAll.Enabled = bShowText;
        if( bShowText )
          tsAll.ToolTipText = "設定時、幅が狭く表示しきれない\r\n場合は、ツールチップ表示します。";
        var tsTip = AddMenuItem( tsmi, "ツールチップだけ表示する", "L", bShowTipOnly );
        // The text submenu gets its own scope, which reuses the first scope's owner.
        tsmi.DropDownItemClicked += new ChartSettingScope { tsShowText = tsShowText, tsFit = tsFit, tsAll = tsAll, tsTip = tsTip, owner = oSetting.owner }.ctTextItemClicked;

        tsItem = AddMenuItem( "拡張時リストに列を追加する", "L", bExtActCols );
        tsItem.ToolTipText = "ネットワークの値取得には管理者権限必要";
        return;
      }

      // 監視ウインドウ
      else if( eMenu == ECtMenu.Watch )
      {
        SetCheckImageMargin( ctActive, true, false );
        // The system watch window is used when it is visible; otherwise the process watch window
        // is used.
        bool fSys = oWatchSys != null && oWatchSys.Visible;
        var oWatch = fSys ? oWatchSys : oWatchProc;
        var oChartW = fSys ? chartWatchSys : chartWatchProc;
        var oStg = fSys ? oWatchSysStg : oWatchProcStg;
        bool fActive = ! oWatch.Disable;
        AddMenuItem( "ステータス履歴をコピーする", "C" );
        AddMenuItem( "開始時にステータス履歴を空にする", "S", oStg.ClearLog );
        AddMenuItem( "直ちにステータス履歴を空にする", "H", false, false, oWatch.stsCount != 0 );
        // These counts are shared by the log maximum submenu and the level width submenu.
        var anNum = new int[]{ 0, 1, 2, 3, 4, 5, 7, 10, 15, 20, 30, 40, 60 };
        tsmi = AddMenuItem( "ステータス履歴項目最大数", "N" );
        int nNum;
        for( int i = 0; i < anNum.Length; i++ )
        {
          nNum = anNum[ i ];
          string s = string.Format( "{0} ", nNum );
          AddMenuItem( tsmi, s, sSck( i, true ), nNum == oStg.LogMax ).Tag = nNum;
        }
        var oWatchScope = new WatchChartScope { oWatch = oWatch, oStg = oStg, chart = oChartW, bSys = fSys, owner = new MenuScope { oUfWellaRex = this } };
        tsmi.DropDownItemClicked += oWatchScope.ctLogMaxItemClicked;

        bEnable = oChartW.Enabled && oChartW.DataCount > 0;
        var tsStat = AddMenuItem( csMenuChartStat, "T", false, true, bEnable );
        var tsFreq = AddMenuItem( csMenuChartFreq, "F", false, false, bEnable );
        // The Shift hints appear only when the data runs past the visible width.
        if( bEnable && oChartW.DataCount > oChartW.cWidth )
        {
          tsStat.ToolTipText = "Shift を押しながらでは表示されていない\r\n部分も含めた全データを対象にします。";
          tsFreq.ToolTipText = "Shift を押しながらでは表示されていない\r\n部分も含めた全データを対象にします。";
        }
        tsItem = AddMenuItem( "グラフの値をコピーする", "C", false, false, bEnable );
        if( tsItem.Enabled && oChartW.DataCount > oChartW.cWidth )
          tsItem.ToolTipText = "Sfift を押しながらでは、表示時間\r\n範囲外を含めてコピーします。";
        AddMenuItem( "直ちにグラフの値を空にする", "G", false, false, bEnable );
        AddMenuItem( "開始時にグラフの値を空にする", "D", oStg.ClearData, false );

        tsmi = AddMenuItem( "グラフの色", "L", false, false );
        tsmi.Enabled = fActive && oChartW.Enabled;
        // -1 cast to EWatchSys marks no watch kind outside the system watch.
        EWatchSys eWatch = (EWatchSys)(-1);
        bool fShareable = false;
        ToolStripMenuItem tsShare = null;
        if( tsmi.Enabled )
        {
          if( fSys )
          {
            eWatch = (EWatchSys)oStg.Watch;
            // Colors can be shared only for watch kinds up to 15, excluding IoRead.
            fShareable = (int)eWatch <= 15 && eWatch != EWatchSys.IoRead;
            if( fShareable )
            {
              tsShare = AddMenuItem( tsmi, "同じ色を使う", "S", oStg.ShareColor );
              tsShare.ToolTipText = "本体、システム状況に設定がある場合は、\r\nその色を使います。(その場合、色の設定\r\nは、本体、システム状況側で行います)";
              tsmi.DropDownItems.Add( new ToolStripSeparator() );
            }
          }
          var tsFore = AddMenuItem( tsmi, "値の色を設定する", "F", false );
          var tsBack = AddMenuItem( tsmi, "背景の色を設定する", "B", false );
          var tsHot  = AddMenuItem( tsmi, "値先端色を設定する", "H", false );
          if( fSys && oStg.ShareColor )
          {
            // fOther covers the watch kinds other than CPU, the I/O kinds, disk and network.
            bool fOther = eWatch != EWatchSys.Cpu && eWatch != EWatchSys.IoRead && eWatch != EWatchSys.IoOther
                       && eWatch != EWatchSys.Io  && eWatch != EWatchSys.Disk   && eWatch != EWatchSys.Net;
            bool fNoFore = fOther & fShareable;
            if( fNoFore )
              tsFore.Enabled = false;
            // With shared colours, the foreground item is disabled for other shareable kinds, and
            // the background and tip colour items for every shareable kind.
            if( fNoFore | fShareable )
            {
              tsBack.Enabled = false;
              tsHot.Enabled = false;
            }
          }
          var tsLevel = AddMenuItem( tsmi, "レベル線の色を設定する", "L", false );
          oWatchScope.tsShare = tsShare;
          tsmi.DropDownItemClicked += new WatchColorScope { tsFore = tsFore, tsBack = tsBack, tsHot = tsHot, tsLevel = tsLevel, watchScope = oWatchScope }.ctColorItemClicked;
        }

        AddMenuAxes( fActive && oChartW.Enabled, oChartW );
        tsmi = AddMenuItem( "グラフのレベル線太さ", "W" );
        tsmi.Enabled = fActive && oChartW.Enabled;
        if( tsmi.Enabled )
        {
          for( int i = 0; i < anNum.Length; i++ )
          {
            nNum = anNum[ i ];
            string s = string.Format( "{0} ", nNum );
            AddMenuItem( tsmi, s, sSck( i, true ), nNum == oChartW.LevelWidth ).Tag = nNum;
          }
          tsmi.DropDownItemClicked += oWatchScope.ctLevelWidthItemClicked;
        }
        new MenuScope { oUfWellaRex = this }.ChartWidthMake( "I", oWatch, oChartW, tsmi.Enabled );
        bEnable = oWatch.tbServer.Enabled;
        tsItem = AddMenuItem( "メール設定を読み込む", "R", false, true, bEnable );
        // The tooltip names the other watch window, process or system, as the source of the mail
        // settings.
        tsItem.ToolTipText = ( fSys ? "プロセス" : "システム" ) + "監視のメール設定を読み込みます。";
        return;
      }

      // モニタ・ウインドウ
      else if( eMenu == ECtMenu.Monitor )
      {
        // When no monitor matches the source, development builds show a message and the menu stays
        // empty.
        CMonitor oMoni = loMonitor.Find( IsSourceMonitor );
        if( oMoni == null )
        {
          if( CMy.DevEnv )
            MsgBoxA.MBox( "ctMenu_Opening(): ECtMenu.Monitor oMoni == null" );
          return;
        }
        var oForm = oMoni.Form;
        bool fActive = ! oMoni.Form.Disable;
        // The cursor is read again here and converted into the monitor form's client coordinates;
        // for example, with pnItem at Y 20 and rows 40 high, Y 105 gives (105 - 20) / 40 = 2.
        int nY = oForm.PointToClient( Cursor.Position ).Y;
        // The item row comes from the cursor's Y below the item panel, assuming all rows share the
        // first item's height; above the panel the result is -1.
        int iItem = nY > oForm.pnItem.Top ? ( nY - oForm.pnItem.Top ) / oMoni.Items[ 0 ].pnItem.Height : -1;
        var oItem = iItem >= 0 ? oMoni.Items[ iItem ] : null;
        StripChartDbl oChartM = oItem != null ? oItem.Chart : null;
        bEnable = fActive && oItem != null;
        // oMo bundles the form and the clicked item and becomes the Tag of the item-level actions.
        var oMo = new CMoni() { Form = oForm, Item = oItem };
        // Adding and deleting items are blocked while the monitor window is maximized.
        bool fNotMax = oForm.WindowState != FormWindowState.Maximized;
        var tsAdd = AddMenuItem( "項目を追加する", "A", false, false, fActive & fNotMax );
        tsAdd.Tag = oMo;
        // Delete also needs a clicked item and more than one item in the monitor.
        var tsDel = AddMenuItem( "項目を削除する", "R", false, false, ( bEnable && oMoni.Items.Count > 1 ) & fNotMax );
        tsDel.Tag = oMo;
        if( fActive && ! fNotMax )
        {
          tsAdd.ToolTipText = "最大化時は追加、削除できません。";
          tsDel.ToolTipText = "最大化時は追加、削除できません。";
        }

        bool fData = oItem != null && oItem.Chart.DataCount > 0;
        var tsStat = AddMenuItem( csMenuChartStat, "T", false, true, fData );
        var tsFreq = AddMenuItem( csMenuChartFreq, "F", false, false, fData );
        if( fData )
        {
          tsStat.Tag = oMo;
          tsStat.ToolTipText = "Shift を押しながらでは表示されていない\r\n部分も含めた全データを対象にします。";
          tsFreq.Tag = oMo;
          tsFreq.ToolTipText = "Shift を押しながらでは表示されていない\r\n部分も含めた全データを対象にします。";
        }
        tsItem = AddMenuItem( "グラフの値をコピーする", "C", false, false, fData );
        tsItem.Tag = oMo;
        tsItem.ToolTipText = csTipCopy;

        tsmi = AddMenuItem( "グラフの色", "L", false, true, bEnable );
        tsmi.DropDownItemClicked += ctMenu_ItemClicked;
        if( bEnable )
        {
          // The Shift hint appears only when the monitor has several items.
          string sTip = oMoni.Items.Count > 1 ? "Shift を押しながらでは全グラフを\r\n対象にします。" : null;
          tsItem = AddMenuItem( tsmi, "値の色を設定する", "F" );
          tsItem.Tag = oMo;
          tsItem.ToolTipText = sTip;
          tsItem = AddMenuItem( tsmi, "背景の色を設定する", "B" );
          tsItem.Tag = oMo;
          tsItem.ToolTipText = sTip;
          tsItem = AddMenuItem( tsmi, "値先端色を設定する", "H" );
          tsItem.Tag = oMo;
          tsItem.ToolTipText = sTip;
        }

        tsmi = AddMenuItem( "スケール", "E", false, false, bEnable );
        if( bEnable )
          new MonitorScaleScope { oMoni = oMoni, moi = oItem, oForm = oForm, owner = new MenuScope { oUfWellaRex = this, tsmi = tsmi } }.MonitorScaleMenu( false );
        AddMenuAxes( bEnable, oChartM );

        // Averaging needs more than one monitored object.
        bool fAverage = fActive && oMoni.Obj.Count > 1;
        tsItem = AddMenuItem( "値を平均する", "M", oMoni.Continue, true, fAverage );
        if( fAverage )
        {
          tsItem.Tag = oMo;
          tsItem.ToolTipText = "設定時は、対象の一部が終了しても\r\nモニタを継続します。";
        }
        AddMenuItem( "全グラフの値を消去する", "D", false, false, fActive ).Tag = oMo;
        // The all-charts scale submenu needs only an active monitor, not a clicked item.
        tsmi = AddMenuItem( "全グラフのスケール", "S", false, false, fActive );
        if( fActive )
          new MonitorScaleScope { oMoni = oMoni, moi = oItem, oForm = oForm, owner = new MenuScope { oUfWellaRex = this, tsmi = tsmi } }.MonitorScaleMenu( true );
        // Without a clicked item, the window menu uses the first item's chart.
        new MenuScope { oUfWellaRex = this }.ChartWidthMake( "W", oForm, oChartM == null ? oForm.oMonitor.Items[ 0 ].Chart : oChartM, fActive );
      }
    }
  }
}
