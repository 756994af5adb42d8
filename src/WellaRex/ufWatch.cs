/*
 * Sets up and runs one watch, either on a system value or on a value of the selected processes (or
 * on their exit), and shows the current value and a strip chart. When the condition has held for
 * the main form's wait time, it runs the chosen actions: a notification, a command, a mail, and a
 * shutdown-type action. The main form feeds samples through UpdateValue and calls WatchProc on
 * each tick; WatchProc advances eWatchState using bOutLevel and the dtExec deadline. Command and
 * mail run asynchronously, and their completion handlers (CommandExited, SendCompleted) call
 * StopWatchIfCompleted, which ends the watch once nothing is pending. The expected order is
 * constructor, Load, Show (state Setting), then btWatchClick to start or stop. Static DES/AES
 * helpers encrypt text with a key built by sCodeKey.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using static WellaRex.ufWellaRex;
using static Library.MsgBoxA;
using static Library.Sound;
using static Library.StripChart;

namespace WellaRex;
/// <summary>
/// 監視の設定と表示を行うフォーム
/// </summary>
internal class ufWatch : Form
   { internal static readonly string[] saMailBody =
      { "なし", "シンプル", "詳細", "＋値の推移", "＋プロセス・リスト", "＋表示画像" } ;
   /// <summary>
   /// Forward to the shared DPI helpers so the sizes in SetForDpiScaleIf can be written as
   /// design-time pixels.
   /// </summary>
   static int DpiScl( int iSize ) => WellaRex.DpiScl( iSize ) ;
   static int DpiUnS( int iSize ) => WellaRex.DpiUnS( iSize ) ;

   const int cnPortNoTls = 25 ;
   const int cnPortTls = 587 ;
   /// <summary>
   /// Upper bound for the port check in bCheckAndPrepareMail, which accepts 1 to 65535 inclusive.
   /// </summary>
   const int cnPortMax = 65535 ;
   /// <summary>
   /// MIME types for attachments: UTF-8 text for the process list and chart data, PNG for the
   /// window captures.
   /// </summary>
   const string csMimeUtf8 = "text/plain; charset=utf-8" ;
   const string csMimePng = "image/png" ;
   /// <summary>
   /// Created on the first mail check and reused afterwards, with SendCompleted hooked once at
   /// creation; disposed in Dispose.
   /// </summary>
   SmtpClient oSmtpClient ;
   /// <summary>
   /// Filled by ReadMailTo: addresses before the ';' go to To, addresses after it go to Bcc.
   /// </summary>
   List<MailAddress> loMailTo, loMailBcc ;
   MailAddress oMailFrom ;
   /// <summary>
   /// Time the send started, used by SendCompleted to report how long the send took.
   /// </summary>
   DateTime dtMail ;
   /// <summary>
   /// Message built by bCheckAndPrepareMail and given attachments in WatchProc; DisposeMail
   /// releases it after completion, on Hide, or on failure.
   /// </summary>
   MailMessage oMail ;
   /// <summary>
   /// Body text collected when the condition is first met and completed with the status history
   /// just before sending.
   /// </summary>
   string sMailBody ;
   /// <summary>
   /// True from the start of a send until SendCompleted; while set the watch stays Waiting, and a
   /// new mail check asks whether to cancel.
   /// </summary>
   bool bMailSending ;

   const string csSetting = "監視を設定します。" ;
   const string csLevel = "値を監視しています。" ;
   const string csShutdow = "プロセスの終了を監視しています。" ;

   /// <summary>
   /// Set by ShowMsgAndCancel when the watch can no longer run, e.g. every target process has gone;
   /// SetText then shows 無効, and UpdateViewIntervalChanged skips the form.
   /// </summary>
   internal bool Disable ;
   /// <summary>
   /// Update interval in milliseconds that the current samples were taken at; SetUnit scales
   /// per-second units with it.
   /// </summary>
   internal int dataLastInterval ;
   ufWellaRex oUfWellaRex ;
   DataGridView dgActive ;
   /// <summary>
   /// Chart scale bounds in base units; null while the matching text box holds no valid value.
   /// </summary>
   double? scMax, scMin ;
   /// <summary>
   /// Last sample as received, or null when there is none; curValueDbl holds it as a double, with
   /// TimeSpan values in seconds.
   /// </summary>
   object curValue ; 
   double curValueDbl ;
   /// <summary>
   /// Sample object for the selected content taken from oaWatchType; only its runtime type is used,
   /// e.g. "is TimeSpan".
   /// </summary>
   object curValueType ;
   internal string sValueFmt ;
   /// <summary>
   /// SetEnabledWatch disables the first list when a watch starts and re-enables only the second
   /// list when it stops; the other controls are then restored from their labels' Enabled state.
   /// </summary>
   Control[] oaWatchDisable, oaWatchEnable ;
   double levelDbl ;
   /// <summary>
   /// True when the current value is at or beyond the level in the chosen direction, false when
   /// inside it, null when there is no level or no value.
   /// </summary>
   bool? bOutLevel ;
   /// <summary>
   /// The checked one of rbOver and rbUnder; its text is used in messages and its colors show the
   /// out-of-level highlight.
   /// </summary>
   RadioButton rbOverUnder ;

   /// <summary>
   /// Null until the condition is met; then either the time at which the actions run, or
   /// DateTime.MaxValue meaning "met, but the timer is off".
   /// </summary>
   DateTime? dtExec ;
   /// <summary>
   /// Settings object shared with the main form (system or process settings); controls write their
   /// changes straight into it.
   /// </summary>
   internal CWatchStg oWatchStg ;
   Color rbOverUnderBg, rbOverUnderFg ;
   Process oCommand ;
   /// <summary>
   /// Number of lines currently held in StatusLog.
   /// </summary>
   internal int stsCount ;
   bool bWatchSys ;
   /// <summary>
   /// Sample objects indexed like the content combo box; they give the value type of each content.
   /// </summary>
   internal object[] oaWatchType ;
   Library.StripChartDbl chart ;
   DateTime dtCommand ;
   /// <summary>
   /// Whichever of cmSys and cmProc this form uses.
   /// </summary>
   internal ComboBox cmWatch ;
   /// <summary>
   /// Set when ShowMessage restored the window from minimized because the condition was met, so
   /// that a later return inside the level can minimize it again.
   /// </summary>
   bool ProgNormal ;
   bool bWatchProcMulti ;

   /// <summary>
   /// Same order as the first four items of ctExe, which ctExe_Opening tags with these check boxes.
   /// </summary>
   CheckBox[] cxaExe ;

   /// <summary>
   /// Set by SetViewUnit when the content is a per-interval delta; cmUnit then gets a second,
   /// per-second half.
   /// </summary>
   bool bDelta ;
   /// <summary>
   /// When true, starting with no action selected asks for confirmation; Show sets it again each
   /// time.
   /// </summary>
   bool bAskExeNone ;
   /// <summary>
   /// Set while tbNumTextChanged changes cmScale itself, so the scale handler doesn't read the
   /// texts a second time.
   /// </summary>
   bool cmScaleNoUpdate ;
   /// <summary>
   /// Set when the scale texts could not be read yet (no data); UpdateValue reads them after the
   /// next sample.
   /// </summary>
   bool bReadScaleTextIf ;
   /// <summary>
   /// Status history: one line per ShowMessage call, joined with CRLF, at most oWatchStg.LogMax
   /// lines.
   /// </summary>
   string StatusLog ;
   /// <summary>
   /// Unit coefficient state: bCoef tells whether cmUnit is in use, daUnitCoef holds the divisors
   /// per item, dUnitCoef the active divisor and UnitText the active unit text.
   /// </summary>
   bool bCoef ;
   double[] daUnitCoef ;
   internal double dUnitCoef ;
   internal string UnitText ;

   IContainer components ;
   Label laWatchL ;
   Button btWatch ;
   Label laLevelL ;
   Label laStatus ;
   Label laCurrentL ;
   Panel pnOverUnder ;
   Label laUnit ;
   internal Panel pnChart ;
   internal RadioButton rbOver ;
   internal RadioButton rbUnder ;
   Label laObjectL ;
   internal ComboBox cmProc ;
   internal CheckBox cxWatchExit ;
   internal ComboBox cmScale ;
   Label laScaleL ;
   Label laCurrent ;
   internal TextBox tbScaleMax ;
   internal TextBox tbScaleMin ;
   internal TextBox tbLevel ;
   internal CheckBox cxChart ;
   ToolTip ttGeneral ;
   Label laExeL ;
   internal CheckBox cxContinue ;
   Label laContinueL ;
   internal TextBox tbCommand ;
   Label laPortL ;
   Label laConnectL ;
   Label laMailToL ;
   Label laPassL ;
   Label laCredentialL ;
   Label laUserL ;
   Label laServerL ;
   Label laMail ;
   internal CheckBox cxShutdown ;
   internal TextBox tbPort ;
   internal TextBox tbMailTo ;
   internal TextBox tbPass ;
   internal TextBox tbUser ;
   internal TextBox tbServer ;
   internal CheckBox cxUseTls ;
   internal ComboBox cmSys ;
   internal CheckBox cxMail ;
   internal CheckBox cxCommand ;
   internal TabControl taWatch ;
   internal TabPage tpWatch ;
   internal TabPage tpMail ;
   internal ComboBox cmBody ;
   Label laBodyL ;
   internal RadioButton rbCreAnony ;
   internal RadioButton rbCreSystem ;
   internal RadioButton rbCreUser ;
   internal Label laObject ;
   Label laExe ;
   TabPage tpExecute ;
   GroupBox grExecute ;
   Button btSoundFile ;
   ComboBox cmSoundFile ;
   Label laExecute ;
   GroupBox grSound ;
   ComboBox cmSound ;
   GroupBox grMinimize ;
   CheckBox cxMinReturn ;
   ComboBox cmMinimize ;
   Label laCommand ;
   internal CheckBox cxNotify ;
   ContextMenuStrip ctExe ;
   ToolStripMenuItem tsmiNotify ;
   ToolStripMenuItem tsmiCommand ;
   ToolStripMenuItem tsmiMail ;
   ToolStripMenuItem tsmiShutdown ;
   ToolStripSeparator tss00 ;
   ToolStripMenuItem tsmiMinimize ;
   ToolStripMenuItem tsmiSound ;
   internal ComboBox cmUnit ;
   internal TextBox tbMailFrom ;
   Label laMailFromL ;

   /// <summary>
   /// bSys selects the system watch (cmSys, system settings) or the process watch (cmProc, process
   /// settings). The designer leaves the form disabled, so handlers that check Enabled don't write
   /// to the settings while the controls are filled here.
   /// </summary>
   internal ufWatch( bool bSys )
     { InitializeComponent() ;

       // Kept in the same order as the action items of ctExe.
       cxaExe = new CheckBox[]
                   { cxNotify, cxCommand, cxMail, cxShutdown } ;

       cmScale.DrawItem += ComboBoxDrawItem ;
       cmScale.Items.AddRange( ufWellaRex.saScale ) ;
       // cmScale items are indexed by EScale, so the entry appended after saScale stands for the
       // EScale value that follows those in saScale.
       cmScale.Items.Add( "レベルを含めて合わせる" ) ;
       cmBody.Items.AddRange( saMailBody ) ;
       bWatchSys = bSys ;
       // The main form provides the icon, the process grid and the context menu.
       oUfWellaRex = ufWellaRex.This ;
       this.Icon = oUfWellaRex.Icon ;
       this.dgActive = oUfWellaRex.dgActive ;

       this.ContextMenuStrip = oUfWellaRex.ctMenu ;

       rbOverUnderBg = rbOver.BackColor ;
       rbOverUnderFg = rbOver.ForeColor ;

       if ( bWatchSys )
          { oWatchStg = oWatchSysStg ;
            oaWatchType = oaWatchTypeSys ;
            cmWatch = cmSys ;
            cmSys.Items.AddRange( ufWellaRex.saWatchS ) ; }
       else
          { oWatchStg = oWatchProcStg ;
            oaWatchType = oaWatchTypeProc ;
            cmWatch = cmProc ;
            cmProc.Items.AddRange( ufWellaRex.saNumColumn ) ;
          }

       // Built after cmWatch is chosen because both lists contain the active content combo box.
       oaWatchDisable = new Control[] {
                                        cxWatchExit, cmWatch, tbLevel, cxCommand, cxMail, cxShutdown, cxContinue, pnOverUnder
                                      } ;
       oaWatchEnable = new Control[] {
                                       cxWatchExit, cxCommand, cxMail, cxShutdown
                                     } ;
       curValueType = oaWatchType[ oWatchStg.Watch ] ;
       // The chart is registered on the main form so that the main form can reach it; its look
       // comes from the saved settings and the CPU chart.
       chart = new Library.StripChartDbl( false, ufWellaRex.ChartDataLen, false )
                  { Scale = true,
                    ScaleLength = oWatchStg.ScaleLength,
                    LevelColor = oWatchStg.LevelColor,
                    ScaleColor = ufWellaRex.chartCpu.ScaleColor,
                    ScaleDiv = oWatchStg.ScaleDiv,
                    LevelWidth = oWatchStg.LevelWidth,
                    WidthLast = ufWellaRex.nWidthLast } ;
       if ( bWatchSys ) ufWellaRex.chartWatchSys = chart ;
       else ufWellaRex.chartWatchProc = chart ;
       // Colors are applied before the chart is bound to the panel and before the mouse-move
       // handler is attached.
       SetWatchChartColor( bSys, false ) ;
       chart.SetControl( pnChart, false ) ;
       SetChartMouseMove() ;

       dataLastInterval = oUfWellaRex.tmUpdateView.Interval ;
       
       // Fires CmWatchSelectedIndexChanged; because bReproduce is still true the handler runs even
       // though the index equals the stored one, and SetViewUnit restores the saved unit index.
       cmWatch.SelectedIndex = oWatchStg.Watch ;

       // From here on, selection handlers react only to real changes and reset the unit to the
       // first entry.
       bReproduce = false ;

       // Keeps the chart panel at least as large as two borders plus one pixel, so the chart never
       // gets a negative drawing area.
       int iPad = ufWellaRex.chartCpu.BorderWidth * 2 + 1 ;
       pnChart.MinimumSize = new Size( iPad, iPad ) ;

       cxChart.Checked = oWatchStg.ShowChart ;
       cmScale.SelectedIndex = (int)oWatchStg.Scale ;
       tbScaleMax.Text = oWatchStg.ScaleMax ;
       tbScaleMin.Text = oWatchStg.ScaleMin ;
       tbLevel.Text = oWatchStg.Level ;
       ( oWatchStg.Over ? rbOver : rbUnder ).Checked = true ;

       // The shutdown check box shows the mode currently chosen on the main form (e.g. standby).
       cxShutdown.Text = oRbModes[iMode].Text ;

       // These check boxes are set while the form is disabled, so cxExeCheckedChanged does
       // nothing; SetExecute afterwards rebuilds oWatchStg.Exe and the action label once from all
       // four.
       cxNotify.Checked = IsExe( EWatchExe.Notify ) ;
       cxCommand.Checked = IsExe( EWatchExe.Command ) ;
       tbCommand.Text = oWatchStg.Command ;
       cxMail.Checked = IsExe( EWatchExe.Mail ) ;
       SetNoSendMail() ;
       cxShutdown.Checked = IsExe( EWatchExe.Shutdown ) ;
       SetExecute() ;

       EWatchSts eMin = oWatchStg.Minimize ;
       // cmMinimize has no entry for enum value 3, so stored values above 2 move down one index:
       // stored 4 shows as index 3. ReadMinimize maps back the other way.
       cmMinimize.SelectedIndex = (int)eMin <= 2 ? (int)eMin : (int)eMin - 1 ;
       cxMinReturn.Checked = oWatchStg.MinReturn ;
       SetCxMinReturnEnabled() ;

       cmSound.SelectedIndex = (int)oWatchStg.Sound ;
       cmSoundFile.Items.AddRange( Library.Sound.saSound ) ;
       // An empty name selects the first sound; a name not in the list also falls back to index 0,
       // and the result is clamped to the item count.
       int iFind = ( oWatchStg.SoundFile == "" ) ?
                      0 :
                      Array.FindIndex( Library.Sound.saSound, ( string s ) => s == oWatchStg.SoundFile ) ;
       cmSoundFile.SelectedIndex = Math.Min( (iFind == -1) ? 0 : iFind, cmSoundFile.Items.Count - 1 ) ;
       // Changing the button text makes it repaint, so btSoundFile_Paint draws the glyph for the
       // current preview state.
       SetBtSoundFile() ;

       CMail stgML = oWatchStg.Mail ;
       cxUseTls.Checked = stgML.UseTLS ;
       tbPort.Text = stgML.Port ;
       tbServer.Text = stgML.Server ;
       ( stgML.Cre == ECre.UserPass ? rbCreUser :
            (stgML.Cre == ECre.System ? rbCreSystem : rbCreAnony ) ).Checked = true ;
       tbUser.Text = stgML.User ;
       tbPass.Text = stgML.Pass ;
       tbMailFrom.Text = stgML.MailFrom ;
       tbMailTo.Text = stgML.MailTo ;
       cmBody.SelectedIndex = (int)stgML.Body ;

       // The process-only controls (exit watch, continue option) are hidden for the system watch,
       // and the unused content combo box is hidden in both cases.
       if ( bWatchSys )
          { cxWatchExit.Hide() ;
            cmProc.Hide() ;
            laContinueL.Hide() ;
            cxContinue.Hide() ; }
       else
          { cmSys.Hide() ;
            cxWatchExit.Checked = oWatchStg.Exit ;
            cxContinue.Checked = oWatchStg.Continue ;
            SetEnabledContinue() ; }

       // The designer size is the minimum; the maximum is the working area of the screen the form
       // is on.
       this.MinimumSize = Size ;
       this.MaximumSize = Screen.FromControl( this ).WorkingArea.Size ;
       
       // From here on, handlers that check Enabled write user changes into oWatchStg.
       this.Enabled = true ;
     } // ufWatch()


   /// <summary>
   /// Checks the mail tab, configures oSmtpClient and builds a fresh oMail with sender, recipients
   /// and UTF-8 subject. Before each check sError and oError are set to that step's message and
   /// control, so an early return or an exception (failed DNS lookup, malformed address) reports
   /// the step that failed. Returns true only when the message was built.
   /// </summary>
   bool bCheckAndPrepareMail( out Control oError, out string sError )
     { oError = null ;
       sError = null ;

       const string cs変更しました = "前回のメール送信が完了していません。このままでは、監視を開始できません。前回のメール送信を中止しますか？" ;

       // The client is created on first use; if a previous send is still running, the user must
       // agree to cancel it, otherwise the check fails.
       if ( oSmtpClient == null )
          { oSmtpClient = new SmtpClient() ;
            oSmtpClient.SendCompleted += SendCompleted ; }
       else if ( bMailSending )
          { if ( MBox( this, cs変更しました, MBBtns.YesNo, MBDBtn.Bt2 ) != DialogResult.Yes )
               return false ;
            // Cancelling the running send; bMailSending is cleared here so the new watch can
            // proceed.
            oSmtpClient.SendAsyncCancel() ;
            bMailSending = false ; }

       string sFrom = tbMailFrom.Text.Trim() ;
       string sTo = tbMailTo.Text.Trim() ;
       try
          { sError = "「" + laServerL.Text + "」が入力されていません。" ; oError = tbServer ;
            string sServer = tbServer.Text.Trim() ;
            if ( sServer == "" )
               return false ;
            sError = "「" + laServerL.Text + "」が見つからないか、不正です。" ;
            // Resolving the name throws for an unknown host, which ends in the catch below with
            // the "not found or invalid" message already set.
            Dns.GetHostEntry( sServer ) ;
            oSmtpClient.Host = sServer ;
            bool bUseTls = cxUseTls.Checked ;
            oSmtpClient.EnableSsl = bUseTls ;

            sError = "「" + laPortL.Text + "」が入力されていません。" ; oError = tbPort ;
            string sPort = tbPort.Text.Trim() ;
            if ( sPort == "" )
               return false ;
            sError = "「" + laPortL.Text + "」の指定に誤りがあります。" ;
            // Rejects non-numbers and ports outside 1 to 65535.
            if ( ! int.TryParse( sPort, out int iPort ) || iPort < 1 || iPort > cnPortMax )
               return false ;
            oSmtpClient.Port = iPort ;

            string sUser = tbUser.Text.Trim() ; string sPass = tbPass.Text ;
            // No control is focused for a credential error unless the user name is missing.
            sError = "「" + laCredentialL.Text + "」の指定に誤りがあります。" ; oError = null ;
            if ( rbCreAnony.Checked )
               { oSmtpClient.Credentials = null ;
                 oSmtpClient.UseDefaultCredentials = false ; }
            else if ( rbCreUser.Checked )
               { sError = "「" + laCredentialL.Text + "」で「" + rbCreUser.Text + "」が指定されていますが「" + laUserL.Text + "」が入力されていません。" ; oError = tbUser ;
                 if ( sUser == "" )
                    return false ;
                 sError = "ユーザとパスワードの指定に誤りがあります。" ;
                 oSmtpClient.Credentials = new NetworkCredential( sUser, sPass ) ; }
            else if ( rbCreSystem.Checked )
               { oSmtpClient.Credentials = CredentialCache.DefaultNetworkCredentials ; }
            else
               { sError = "「" + laCredentialL.Text + "」が選択されていません。" ;
                 return false ; }

            oError = tbMailFrom ;
            sError = "「" + laMailFromL.Text + "」の指定に誤りがあります。" ;
            // Without a sender, the address is built from the program name, the host name and the
            // domain.
            oMailFrom = new MailAddress( sFrom == "" ?
                                            sMailAddress( ufWellaRex.sMyName ) :
                                            sFrom ) ;

            oError = tbMailTo ;
            // ReadMailTo reports its own errors through sError; null means success.
            ReadMailTo( sTo, out loMailTo, out loMailBcc, out sError ) ;
            if ( sError != null )
               return false ;
          } // try
       catch ( Exception e )
          { if ( CMy.DevEnv )
               MBox( "bCheckAndPrepareMail(): " + e.Message ) ;
            return false ; } // catch()

       try
          { if ( oMail != null )
               DisposeMail() ;

            oMail = new MailMessage() ;
            oMail.From = oMailFrom ;
            foreach ( MailAddress oToo in loMailTo )
               oMail.To.Add( oToo ) ;
            foreach ( MailAddress oBcc in loMailBcc )
               oMail.Bcc.Add( oBcc ) ;
            oMail.SubjectEncoding = Encoding.UTF8 ;
            // The subject names the program and whether this is the system or the process watch.
            oMail.Subject = ufWellaRex.sMyName + " " + ( bWatchSys ? "システム" : "プロセス" ) + "監視" ;
            oMail.BodyEncoding = Encoding.UTF8 ;

            sError = null ;
          }
       catch ( Exception e )
          { sError = "メール初期化失敗。" + e.Message ; }

       // A message half built before a failure is released, so oMail is either complete or null.
       if ( sError != null && oMail != null )
            DisposeMail() ;

       return sError == null ;
     } // bCheckAndPrepareMail()

   /// <summary>
   /// Parses the recipient text: addresses before a ';' (half or full width) go to To, addresses
   /// after it to Bcc, separated by commas in ASCII, ideographic or full-width form. For example
   /// "a@x, b@y; c@z" gives To a@x and b@y and Bcc c@z. More than one ';', a malformed address, or
   /// no address at all sets sError; on success sError is null.
   /// </summary>
   void ReadMailTo( string sTo, out List<MailAddress> loTo,
                                out List<MailAddress> loBcc,
                                out string sError           )
     { const string cs指定誤り = "To 指定に誤りがあります。" ;
       const string cs入力されてない = "が入力されていません。" ;
       const string csBcc指定誤り = "Bcc 指定に誤りがあります。" ;

       var sMailArea = "「" + laMailToL.Text + "」" ;

       loTo = new() ;
       loBcc = new() ;
       sError = sMailArea + cs指定誤り ;

       // Two or more ';' give three or more parts, which is rejected with the To error.
       string[] sList = sTo.Split( [';', '；'] ) ; // or '\u003B' or '\uFF1B'
       if ( sList.Length > 2 )
          return ;

       try
          { string[] saToo = sList[0].Split( [',', '、', '，'] ) ; // or '\u002C' or '\u3001' or '\uFF0C'
            // Blank entries, e.g. from a trailing comma, are skipped; MailAddress throws on a
            // malformed entry, and its message is appended to the current error.
            foreach ( string sToo in saToo )
             { string s = sToo.Trim() ;
               if ( s.Length != 0 )
                  loTo.Add( new MailAddress( s ) ) ; }
            if ( sList.Length > 1 )
               { sError = sMailArea + csBcc指定誤り ;
                 string[] saBcc = sList[1].Split( [',', '、', '，'] ) ;
                 foreach ( string sBcc in saBcc )
                    { string s = sBcc.Trim() ;
                      if ( s.Length != 0 )
                         loBcc.Add( new MailAddress( s ) ) ; } }
          } // try
       catch ( Exception e )
          { sError += e.Message ;
            return ; } // catch

       // Only Bcc entries are enough; both lists empty is reported as "not entered".
       sError = sMailArea + cs入力されてない ;
       if ( loTo.Count == 0 && loBcc.Count == 0 )
          return ;

       sError = null ;
     } // ReadMailTo()

   /// <summary>
   /// Runs when SmtpClient finishes, or is called directly by the development path in WatchProc. A
   /// completion whose user state is another message than the current oMail is ignored. Otherwise
   /// the message is released; if a watch is running, an error or cancel stops it, and success is
   /// reported with its duration before StopWatchIfCompleted runs the remaining steps.
   /// </summary>
   internal void SendCompleted( object sender, AsyncCompletedEventArgs e )
     { if ( e.UserState is MailMessage oSent && oMail != null && oSent != oMail )
          return ;

       bMailSending = false ;

       if ( oMail != null )
          DisposeMail() ;

       // A watch that is already stopped or back in Setting needs no further handling.
       if ( eWatchState <= EWatchState.Setting )
          return ;

       bool bErr = ( e.Error != null ) ;
       bool bCanceled = e.Cancelled ;
       if ( bErr || bCanceled )
          { string s = bErr ? "メール送信エラー。" + e.Error.Message : null ;
            if ( bCanceled && ! bErr ) s = "メールはキャンセルされました。" ;
            ShowMsgAndCancel( s, oWatchStg.Exit, EWatchSts.ChangeMain ) ;
            return ; }

      double dSec = (DateTime.Now - dtMail).TotalSeconds ;
      // Under 10 seconds three decimals are shown (2.5 becomes "2.500"), otherwise one (12.34
      // becomes "12.3").
      string sSec = ( dSec < 10 ) ? "#,0.000" : "#,0.0" ;
      ShowMessage( "メール送信終了（送信時間 " + dSec.ToString( sSec ) + " 秒）", true, EWatchSts.ChangeMain ) ;

      StopWatchIfCompleted() ;
     } // SendCompleted()

   string sMailAddress( string sName )
     { IPGlobalProperties oProp = IPGlobalProperties.GetIPGlobalProperties() ;
       string s = sName + "@" + oProp.HostName ;
       if ( ! string.IsNullOrEmpty( oProp.DomainName ) )
          s += "." + oProp.DomainName ;
       return s ;
     } // sMailAddress()

   /// <summary>
   /// Encrypts UTF-8 text with DES. The key and IV are both folded from the same key bytes by
   /// bAdjustSize, and the result is Base64 with the trailing '=' padding removed. sDecryptDes with
   /// the same key reverses it.
   /// </summary>
   internal static string sEncryptDes( string sSource, string sKey )
     { byte[] baSrc = Encoding.UTF8.GetBytes( sSource ) ;
       byte[] baKey = Encoding.UTF8.GetBytes( sKey ) ;

       DESCryptoServiceProvider oCSP = new() ;
       oCSP.Key = bAdjustSize( baKey, oCSP.Key.Length ) ;
       oCSP.IV = bAdjustSize( baKey, oCSP.IV.Length ) ;

       MemoryStream oMS = new() ;
       ICryptoTransform oCT = oCSP.CreateEncryptor() ;
       CryptoStream oCS = new( oMS, oCT, CryptoStreamMode.Write ) ;

       oCS.Write( baSrc, 0, baSrc.Length ) ;
       oCS.FlushFinalBlock() ;

       byte[] baRet = oMS.ToArray() ;

       oCS.Close() ;
       oMS.Close() ;

       // The '=' padding is removed here; the decrypt side adds it back from the length.
       return Convert.ToBase64String( baRet ).TrimEnd( '=' ) ;
     } // sEncryptDes()

   /// <summary>
   /// Reverses sEncryptDes: restores the Base64 padding, decodes, and decrypts with a key and IV
   /// derived the same way. Returns "" when the text is not valid Base64 or decryption fails, for
   /// instance with another key.
   /// </summary>
   internal static string sDecryptDes( string sSource, string sKey )
     { DESCryptoServiceProvider oCSP = new() ;

       // Base64 length must be a multiple of 4: a 22-character input gets "==" appended to reach
       // 24.
       int iRem = sSource.Length % 4 ;
       if ( iRem != 0 )
          sSource += "".PadRight( 4 - iRem, '=' ) ;
       byte[] baSrc ;
       try
          { baSrc = Convert.FromBase64String( sSource ) ; }
       catch
          { return "" ; }

       byte[] baKey = Encoding.UTF8.GetBytes( sKey ) ;
       oCSP.Key = bAdjustSize( baKey, oCSP.Key.Length ) ;
       oCSP.IV = bAdjustSize( baKey, oCSP.IV.Length ) ;

       MemoryStream oMS = new( baSrc ) ;
       ICryptoTransform oCT = oCSP.CreateDecryptor() ;
       CryptoStream oCS = new( oMS, oCT, CryptoStreamMode.Read ) ;
       StreamReader oSR = new( oCS, Encoding.UTF8 ) ;

       string sRet ;
       try
          { sRet = oSR.ReadToEnd() ; }
       catch
          { return "" ; }

       oSR.Close() ;
       oCS.Close() ;
       oMS.Close() ;

       return sRet ;
     } // sDecryptDes()

   /// <summary>
   /// XOR-folds any number of key bytes into an array of exactly iSize bytes: byte i goes to
   /// position i mod iSize. For example, 10 bytes into 8 XOR bytes 8 and 9 into positions 0 and 1.
   /// A source shorter than iSize fills only its first positions.
   /// </summary>
   internal static byte[] bAdjustSize( byte[] bSource, int iSize )
     { byte[] baRet = new byte[iSize] ;
       for ( int i = 0 ; i < bSource.Length ; i++ )
           baRet[i % baRet.Length] ^= bSource[i] ;

       return baRet ;
     } // bAdjustSize()

   /// <summary>
   /// Same scheme as sEncryptDes with AES: key and IV folded from the key bytes, Base64 output
   /// without '=' padding.
   /// </summary>
   internal static string sEncryptAes( string sSource, string sKey )
     { byte[] baSrc = Encoding.UTF8.GetBytes( sSource ) ;
       byte[] baKey = Encoding.UTF8.GetBytes( sKey ) ;

       AesCryptoServiceProvider oCSP = new() ;
       oCSP.Key = bAdjustSize( baKey, oCSP.Key.Length ) ;
       oCSP.IV = bAdjustSize( baKey, oCSP.IV.Length ) ;

       MemoryStream oMS = new() ;
       ICryptoTransform oCT = oCSP.CreateEncryptor() ;
       CryptoStream oCS = new( oMS, oCT, CryptoStreamMode.Write ) ;

       oCS.Write( baSrc, 0, baSrc.Length ) ;
       oCS.FlushFinalBlock() ;

       byte[] baRet = oMS.ToArray() ;

       oCS.Close() ;
       oMS.Close() ;

       return Convert.ToBase64String( baRet ).TrimEnd( '=' ) ;
     } // sEncryptAes()

   /// <summary>
   /// Same scheme as sDecryptDes with AES; returns "" for bad Base64 or a failed decryption.
   /// </summary>
   internal static string sDecryptAes( string sSource, string sKey )
     { AesCryptoServiceProvider oCSP = new() ;
       int iRem = sSource.Length % 4 ;
       if ( iRem != 0 )
          sSource += "".PadRight( 4 - iRem, '=' ) ;

       byte[] baSrc ;
       try
          { baSrc = Convert.FromBase64String( sSource ) ; }
       catch
          { return "" ; }

       byte[] baKey = Encoding.UTF8.GetBytes( sKey ) ;
       oCSP.Key = bAdjustSize( baKey, oCSP.Key.Length ) ;
       oCSP.IV = bAdjustSize( baKey, oCSP.IV.Length ) ;

       MemoryStream oMS = new( baSrc ) ;
       ICryptoTransform oCT = oCSP.CreateDecryptor() ;
       CryptoStream oCS = new( oMS, oCT, CryptoStreamMode.Read ) ;
       StreamReader oSR = new( oCS, Encoding.UTF8 ) ;

       string sRet ;
       try
          { sRet = oSR.ReadToEnd() ; }
       catch
          { return "" ; }

       oSR.Close() ;
       oCS.Close() ;
       oMS.Close() ;

       return sRet ;
     } // sDecryptAes()

   /// <summary>
   /// Builds the key text used with the encrypt and decrypt helpers: a fixed prefix, then
   /// user@machine, then every 12-hex-digit physical address in enumeration order. A change of
   /// user, machine name or network adapters changes the key, so text encrypted earlier no longer
   /// decrypts to the original.
   /// </summary>
   internal static string sCodeKey()
     { StringBuilder oSB = new() ;
       foreach ( var oNI in NetworkInterface.GetAllNetworkInterfaces() )
          { string si = oNI.GetPhysicalAddress().ToString() ;
            // Only addresses written as 12 hex digits (6 bytes) are used; empty addresses such as
            // loopback and longer ones are skipped.
            if ( si.Length == 1 * 12 )
               { oSB.Append( si ) ; } }

       string sUserHost ;
       string sUserName = Environment.UserName ;
       // If the machine name can't be read, the user name alone is used.
       try
          { sUserHost = sUserName + "@" + Environment.MachineName ; }
       catch
          { sUserHost = sUserName ; }

       return "KEY-SALT-PLACEHOLDER" + sUserHost + oSB ;
     } // sCodeKey()

   /// <summary>
   /// Attachments and their streams are released first, then the message; oMail is set to null so
   /// later null checks see that no message exists.
   /// </summary>
   void DisposeMail()
     { ClearMailAttachment() ;
       oMail.Dispose() ;
       oMail = null ;
     } // DisposeMail()

   /// <summary>
   /// Takes a copy of the list so the collection can be cleared before each attachment and its
   /// stream are disposed; WatchProc calls this before adding a new process list so attachments
   /// don't pile up.
   /// </summary>
   void ClearMailAttachment()
     { var ats = new List<Attachment>( oMail.Attachments ) ;
       oMail.Attachments.Clear() ;
       foreach ( Attachment at in ats )
          { if ( at.ContentStream != null )
               at.ContentStream.Dispose() ;
            at.Dispose() ; }
     }

   /// <summary>
   /// Text colors for invalid and valid numeric input in the level and scale boxes.
   /// </summary>
   Color erTbColor = Color.Red ;
   Color okTbColor = SystemColors.ControlText ;

   /// <summary>
   /// Colors used to highlight the status, the target label and the level direction.
   /// </summary>
   Color highlightBg = SystemColors.Highlight ;
   Color highlightFg = SystemColors.HighlightText ;

   /// <summary>
   /// True only during construction, so the first content selection restores the saved unit index
   /// instead of resetting it.
   /// </summary>
   bool bReproduce = true ;

   /// <summary>
   /// Runs when the form loads: applies DPI sizes, refreshes the action label, restores the saved
   /// size and position, and reads the saved scale and level texts.
   /// </summary>
   void ufWatchLoad( object sender, EventArgs e )
     { SetForDpiScaleIf() ;

       // With no action saved, the handler runs once now that the form is enabled, so SetExecute
       // marks the action label red.
       if ( oWatchStg.Exe == 0 )
          cxExeCheckedChanged( null, null ) ;
       SetLaExeL_Tooltip() ;

       bool bInvalid = oWatchStg.Width <= 0 ;
       int iWidth = bInvalid ? Width : oWatchStg.Width ;
       if ( bInvalid )
          iWidth = Width - pnChart.Width +
                           ufWellaRex.chartCpu.BorderWidth * 3 + 100 - 1 + 5 ;
       int iHeight = bInvalid || oWatchStg.Height <= 0 ? Height : oWatchStg.Height ;
       Size = new Size( iWidth, iHeight ) ;

       // A saved size also means a saved position, so the form opens where it was.
       if ( !bInvalid )
          { StartPosition = FormStartPosition.Manual ;
            Location = new Point( oWatchStg.Left, oWatchStg.Top ) ; }

       chart.Enabled = ! cxWatchExit.Checked ;

       ReadScaleTextIf( oWatchStg.Watch ) ;

       SetChartTooltip() ;

       SetPnDoubleBuffered( pnChart ) ;
     } // ufWatchLoad()

   /// <summary>
   /// Hides the form (which also stops the watch) and cancels a close by the user, so the same form
   /// instance is shown again later; other close reasons let the form close.
   /// </summary>
   void ufWatchFormClosing( object sender, FormClosingEventArgs e )
     { Hide() ;

       oUfWellaRex.ClearChartDataCountIf() ;

       if ( e.CloseReason == CloseReason.UserClosing )
          { e.Cancel = true ;
            return ; }
     } // ufWatchFormClosing()

   /// <summary>
   /// Replaces Form.Show, so only calls made through this type run it. Resets the form for setting
   /// up a new watch: state Setting, empty status and history, no highlight, interval and unit
   /// refreshed, then shows the window.
   /// </summary>
   internal new void Show()
    { eWatchState = EWatchState.Setting ;
      Disable = false ;

      chart.Enabled = cxChart.Checked ;

      SetWatchObject() ;

      laStatus.Text = csSetting ;
      // A new setup starts with an empty status history.
      ufWellaRex.TipA.bUnsetTooltip( laStatus ) ;
      this.StatusLog = null ;
      ttGeneral.SetToolTip( laObject, null ) ;
      stsCount = 0 ;
      OutLevelClear() ;

      SetEnabledContinue() ;
      SetBtWatch( false ) ;
      btWatch.Enabled = true ;

      taWatch.SelectedTab = tpWatch ; // 説明の位置のため。

      ufWellaRex.bWatchDataClear = false ;

      // Samples from now on are taken at the main form's current interval.
      dataLastInterval = oUfWellaRex.tmUpdateView.Interval ;

      SetUnit() ;

      // Asks again about an empty action set after each Show.
      bAskExeNone = true ;

      base.Show() ;
    } // Show()

   /// <summary>
   /// Replaces Form.Hide: disables the chart, gives the main form back its controls, and when
   /// visible hides the window in its normal state with cleared values and colors. Unless the state
   /// is ExitShutdown, it also stops the watch on the main form. The command process object and the
   /// mail are released; disposing the Process object doesn't end the process.
   /// </summary>
   internal new void Hide()
     { chart.Enabled = false ;

       if ( ! bWatchSys )
          oUfWellaRex.nudUpdateView.Enabled = true ;
       oUfWellaRex.SetCxExtendEnabled( true, null ) ; // 比較時は変更できないので戻す。

       if ( Visible )
          { if ( WindowState != FormWindowState.Normal )
               { Opacity = 0 ; // 完了する前に元の位置に戻していることが見えるので隠す。
                 WindowState = FormWindowState.Normal ; } // 最小化で非表示になり Opacity = 1 にできないため。
            base.Hide() ;
            Opacity = 1 ;

            ClearCurAndChart() ;

            Color oBgL = laObjectL.BackColor,
                  oFgL = laObjectL.ForeColor ;
            laStatus.BackColor = oBgL ;
            laStatus.ForeColor = oFgL ;
            laObject.BackColor = oBgL ;
            laObject.ForeColor = oFgL ;
          }

       // An ExitShutdown watch goes on running after the form is hidden, so it isn't stopped here.
       if ( eWatchState != EWatchState.ExitShutdown )
          { eWatchState = EWatchState.None ;

            oUfWellaRex.SetWatch( EWatch.Stop, false ) ;

            eWatchState = EWatchState.None ;

            SetEnabledWatch( false ) ;

            // Raising the grid selection handler again updates the colors of items chosen as
            // comparison targets.
            if ( dgActive.SelectedRows.Count > 0 )
               oUfWellaRex.dgActive_SelectionChanged( dgActive, null ) ; // 項目選択で比較対象に設定されたものの色の更新。
          }

       if ( oCommand != null )
            DisposeCommand() ;
       if ( oMail != null )
            DisposeMail() ;
     } // Hide()

   /// <summary>
   /// Applies a new content choice: stores it, changes value type, format, tooltip and unit, clears
   /// the chart, and re-reads the scale and level texts.
   /// </summary>
   void CmWatchSelectedIndexChanged( object sender, EventArgs e )
     { ComboBox oCm = (ComboBox)sender ;
       int i = oCm.SelectedIndex ;
       // A repeat of the stored index is ignored except during construction, when bReproduce lets
       // the saved state be applied.
       if ( i < 0 || ( i == oWatchStg.Watch && !bReproduce ) )
          return ;

       oWatchStg.Watch = i ;
       curValueType = oaWatchType[i] ;
       sValueFmt = WatchValueFormat( i, bWatchSys ) ;
       ttGeneral.SetToolTip( oCm, ContentTip( bWatchSys, i ) ) ;
       ResetScaleError() ;
       SetViewUnit( i ) ;
       ClearCurAndChart() ;
       // Skipped during construction (form still disabled), where the constructor applies the
       // colors itself.
       if ( this.Enabled && bWatchSys && oWatchStg.ShareColor )
          SetWatchChartColor( true, true ) ;
       oUfWellaRex.bUpdateListIf() ;
       ReadScaleTextIf( i ) ;
     } // CmWatchSelectedIndexChanged() 

   /// <summary>
   /// Scale controls are usable only for a value watch with the chart shown.
   /// </summary>
   void SetScaleEnabled()
     { bool b = ! cxWatchExit.Checked  &&
                cxChart.Checked ;
       laScaleL.Enabled = b ;
       cmScale.Enabled = b ;
       tbScaleMax.Enabled = b ;
       tbScaleMin.Enabled = b ;
     } // SetScaleEnabled()

   /// <summary>
   /// Starts or stops the watch. When running, the click stops it and reports pending command or
   /// mail. Otherwise it checks in order: special processes in an exit watch, network columns
   /// without admin rights, the level, an already-met level, an empty action set, the command text,
   /// and the mail settings; any refusal returns before the state changes. Then it sets the new
   /// state, updates the controls and the main form.
   /// </summary>
   void btWatchClick( object sender, EventArgs e )
     { if ( eWatchState > EWatchState.Setting )
          { bool bC = ( oCommand != null ) ;
            string s = ! bC && ! bMailSending ? null :
                         bC && ! bMailSending ? "コマンド実行中" :
                         ! bC &&  bMailSending ? "メール送信中" :
                                               "コマンド実行中、メール送信中" ;
            s = "監視停止。" + ( s == null ? null :
                                           "（" + s + "）" ) ;
            // A process watch whose target list is empty becomes disabled; otherwise it only
            // returns to Setting.
            ShowMsgAndCancel( s, !bWatchSys  &&  ufWellaRex.loWatchProc.Count == 0,
                              EWatchSts.None ) ;
            return ; }

       // Warns when the exit watch includes process ids 0, 4 or -1, or this program itself.
       if ( ! bWatchSys  &&  cxWatchExit.Checked )
          { const int pidPSs = 0 ;
            const int pidWinLogon = 4 ;
            const int pidT = -1 ;
            var pids = new int[] { pidPSs, pidWinLogon, pidT, CMy.Process.Id } ;
            var loP = ufWellaRex.loWatchProc.FindAll( p => Array.Exists( pids, q => p.Pid == q ) ) ;
            if ( loP.Count > 0 )
               { string s = "終了を監視するプロセスに以下が含まれています。継続しますか？\r\n" ;
                 foreach ( var o in loP )
                    s += "\r\n" + o.Name + " " + ( o.Pid < 0 ? ""
                                                            : "" + o.Pid ) ;
                 if ( MBox( this, s, MBBtns.OKCancel ) != DialogResult.OK )
                    return ; } }

       // Not an exit watch gives Level; an exit watch whose only action is the shutdown-type
       // action gives ExitShutdown, which runs with the form hidden; any other exit watch gives
       // Exit.
       EWatchState eSt = !cxWatchExit.Checked ? EWatchState.Level :
                            ( oWatchStg.Exe == EWatchExe.Shutdown ?
                                 EWatchState.ExitShutdown : EWatchState.Exit ) ;
       if ( eSt == EWatchState.Level )
          { if ( !bWatchSys  &&  !CMy.Administrator )
               { int iP = cmProc.SelectedIndex ;
                 if ( iP < 0 ) return ;
                 DataGridViewColumn coN = ufWellaRex.oaNumColumn[iP] ;
                 if ( coN == oUfWellaRex.coNetReceive ||
                      coN == oUfWellaRex.coNetReceiveDelta ||
                      coN == oUfWellaRex.coNetSend ||
                      coN == oUfWellaRex.coNetSendDelta ||
                      coN == oUfWellaRex.coNetTotal ||
                      coN == oUfWellaRex.coNetTotalDelta )
                    { MBox( this, "通常権限ではプロセスの「" + coN.HeaderText + "」は取得できず、監視できません。" ) ;
                      return ; } }

            // Before any data ReadScaleTextIf postpones reading, so the level text is parsed here
            // to get chart.Level.
            if ( chart.DataCount == 0 )
               ReadTbText( tbLevel, oWatchStg.Watch ) ;
            if ( chart.Level == null )
               { tbLevel.Select() ;
                 MBox( this, "レベルが不正、または未入力です。監視を開始できません。" ) ;
                 return ; }

            // If the current value already meets the level, starting would act at once, so the
            // user confirms first.
            if ( curValue != null )
               { if ( rbOver.Checked ? curValueDbl >= levelDbl :
                                       curValueDbl <= levelDbl )
                    { tbLevel.Select() ;
                      if ( MBox( this, "既に値がレベル" + rbOverUnder.Text + "です。\r\n監視を開始しますか。", MBBtns.OKCancel ) !=
                             DialogResult.OK )
                         return ; } }
          } // EWatchState.Level

       // After one confirmation, an empty action set isn't asked about again until the next Show.
       if ( bAskExeNone && oWatchStg.Exe == 0 )
          { string sT = "「" + grExecute.Text + "」の動作が一つも設定されていません。良いですか。" +
                        "\r\n\r\n（［OK］時、新たに監視画面を表示するまで、この表示はされません）" ;
            if ( MBox( this, sT, MBBtns.OKCancel ) != DialogResult.OK )
               return ;
            bAskExeNone = false ;
          } // oWatchStg.Exe == 0

       if ( IsExe( EWatchExe.Command ) )
          { if ( oCommand != null )
               { string sT = string.Format( "以前に起動したコマンド({0} {1})がまだ実行中です。", oCommand.ProcessName, oCommand.Id ) +
                             "監視を開始すると、このプロセスの終了は通知(表示)されません。継続しますか？" ;
                 if ( MBox( this, sT, MBBtns.OKCancel ) != DialogResult.OK )
                    return ;

                 DisposeCommand() ; }

            string sCmd = tbCommand.Text.Trim() ;
            if ( string.IsNullOrEmpty( sCmd) )
               { taWatch.SelectedTab = tpExecute ;
                 tbCommand.Select() ;
                 string sMsg = "「" + laExeL.Text + "に" + cxCommand.Text + "」が指定されていますが、コマンドが未入力です。監視を開始できません。" ;
                 MBox( this, sMsg ) ;
                 return ; }

            // The parsed file, arguments and console flag are stored in CCommand, which WatchProc
            // uses when it runs the command.
            if ( ! oUfWellaRex.ParseCmdWellaRex( sCmd, out CCommand.File, out CCommand.Args, out CCommand.NoConsole,
                                                     false ) )
               { taWatch.SelectedTab = tpExecute ;
                 tbCommand.Select() ;
                 MBox( this, "コマンド入力が不正です。監視を開始できません。" ) ;
                 return ; }
          } // if ( IsExe( EWatchExe.Command ) )

       Control oCtl ;
       string sErr ;
       // Any mail error switches to the mail tab and focuses the control named by
       // bCheckAndPrepareMail.
       if ( IsExe( EWatchExe.Mail ) && ! bCheckAndPrepareMail( out oCtl, out sErr ) )
          { if ( oCtl != null )
               { taWatch.SelectedTab = tpMail ;
                 oCtl.Select() ; }
            MBox( this, sErr + "監視を開始できません。" ) ;
            return ; }

       // A true result from the main form's check cancels the start.
       if ( IsExe( EWatchExe.Shutdown ) && oUfWellaRex.StandbyAoAcAcMsgResCancel( this ) )
          return ;

       eWatchState = eSt ;

       // The exit-plus-shutdown watch continues hidden; Hide skips stopping because of the state
       // set just above.
       if ( eWatchState == EWatchState.ExitShutdown )
          Hide() ;

       if ( eWatchState != EWatchState.ExitShutdown )
          { bool bWatch = ( eWatchState != EWatchState.Setting ) ;
            // Depending on the settings, the status history and the chart data are cleared when a
            // watch starts.
            if ( bWatch )
               { if ( oWatchStg.ClearLog )
                    ClearStatusLog() ;
                 if ( oWatchStg.ClearData )
                    { ClearChartData() ;
                      if ( bWatchSys )
                         ufWellaRex.bWatchDataClear = true ; } }

            string msg = bWatch ? cxWatchExit.Checked ? csShutdow :
                                  ( bWatchSys ? "システムの" : "プロセスの" ) + csLevel
                                : csSetting ;
            ShowMessage( msg, true, EWatchSts.None ) ;

            SetEnabledWatch( bWatch ) ;
            SetEnabledContinue() ;
            SetBtWatch( bWatch ) ;

            if ( bWatch )
               { dtExec = null ;
                 sMailBody = "" ;

                 // For several target processes, the tooltip keeps the target list as it was at
                 // the start.
                 bWatchProcMulti = ! bWatchSys && ufWellaRex.loWatchProc.Count > 1 ;
                 if ( bWatchProcMulti )
                    ufWellaRex.TipA.SetTooltip( laObject, "開始時の対象", laObject.Text ) ;
                 else ufWellaRex.TipA.bUnsetTooltip( laObject ) ; }
          }

       // Null makes SetText build the title from the current process list.
       string sObj = null ;
       SetText( sObj ) ;

       oUfWellaRex.WatchUpdate() ;

       ProgNormal = false ;
   } // btWatchClick()

   /// <summary>
   /// The button reads 停止 (stop) and is colored while watching, and reads 開始 (start) otherwise.
   /// </summary>
   internal void SetBtWatch( bool bWatch )
     { btWatch.Text = bWatch ? "停止" : "開始" ;
       btWatch.BackColor = bWatch ? oWatchProcColor : Color.Transparent ; }

   /// <summary>
   /// Turns the chart on or off and re-reads the scale texts when it is turned on, since the data
   /// may have changed while it was off.
   /// </summary>
   void cxChartCheckedChanged( object sender, EventArgs e )
     { SetScaleEnabled() ;

       bool b = cxChart.Checked ;
       OnOffChart( b ) ;
       if ( b )
          ReadScaleTextIf( oWatchStg.Watch ) ;

       SetChartTooltip() ;
     } // cxChartCheckedChanged()
   
   /// <summary>
   /// Ends the running watch and returns to Setting with an optional message. When dis is true the
   /// form is marked disabled: the start button stays off and the controls stay locked, and the
   /// current value is cleared the first time this happens.
   /// </summary>
   internal void ShowMsgAndCancel( string msg, bool dis, EWatchSts st )
     { if ( dis && !Disable )
          { Disable = dis ;
            laCurrent.Text = null ; }
       btWatch.Enabled = !dis ;
       oUfWellaRex.SetWatch( EWatch.Stop, false ) ;
       eWatchState = EWatchState.Setting ;

       SetBtWatch( false ) ;
       SetEnabledWatch( dis ) ;
       if ( msg != null )
          ShowMessage( msg, true, st ) ;

       oUfWellaRex.WatchUpdate() ;

       SetText( null ) ;
     } // ShowMsgAndCancel()

   /// <summary>
   /// Shows the target: the fixed system text, or the process list read under the semaphore that
   /// guards loWatchProc.
   /// </summary>
   internal void SetWatchObject()
     { string sTitle = null ;
       string sObj = null ;
       if ( bWatchSys )
          { sObj = "システム" ;
            sTitle = "システム監視" ; }
       else
          { ufWellaRex.seWatchProc.Wait() ;
            sTitle = ObjectText( ufWellaRex.loWatchProc, out sObj ) ;
            ufWellaRex.seWatchProc.Release() ; }

       SetText( sTitle ) ;
       laObject.Text = sObj ;
     } // SetWatchObject()

   /// <summary>
   /// Summarizes processes grouped by lowered path (by name when there is no path). For notepad
   /// 1234 and 2345 on one path and abc 3456, the result is "notepad(2), abc" and obj is "1234 2345
   /// notepad, 3456 abc".
   /// </summary>
   internal static string ObjectText( List<CProc> loP, out string obj )
     { string ret = null ;
       obj = null ;
       var loN = new List<CProcN>() ;
       foreach ( CProc p in loP )
          { int pid = p.Pid ;
            string path = p.PathLower ;
            string name = p.Name ;
            // Processes without a known path are grouped by name, others by lowered path.
            CProcN n = loN.Find( path == null ? (Predicate<CProcN>)( q => q.Name == name ) :
                                                                     q => q.PathLower == path ) ;
            if ( n == null )
               { n = new CProcN() { PathLower = path, Name = name, Pids = new List<int>() } ;
                 loN.Add( n ) ; }
            n.Pids.Add( pid ) ; }

       foreach ( CProcN n in loN )
          { string nm = n.Name ;
            string s = n.Pids.Count == 1 ? nm : string.Format( "{0}({1})", n.Name, n.Pids.Count ) ;
            ret += ret == null ? s : ", " + s ;
            s = null ;
            foreach ( int pid in n.Pids )
               s += s == null ? string.Format( "{0}", pid ) : string.Format( " {0}", pid ) ;
            obj = obj + ( obj == null ? s : ", " + s ) + " " + nm ; }

       return ret ;
     } // ObjectText()

   /// <summary>
   /// Switching to an exit watch disables the value, scale, chart and level controls; switching
   /// back re-enables them and re-reads the chart scale and level texts.
   /// </summary>
   void cxWatchExitCheckedChanged( object sender, EventArgs e )
     { bool b = ! cxWatchExit.Checked ;
       ( bWatchSys ? cmSys : cmProc ).Enabled = b ;
       laCurrentL.Enabled = b ;
       laCurrent.Enabled = b ;
       laUnit.Enabled = b ;
       cmUnit.Enabled = b ;
       cxChart.Enabled = b ;
       SetScaleEnabled() ;
       laLevelL.Enabled = b ;
       tbLevel.Enabled = b ;
       pnOverUnder.Enabled = b ;
       SetEnabledContinue() ;

       bool bChart = b && cxChart.Checked ;
       OnOffChart( bChart ) ;
       if ( bChart )
          ReadScaleTextIf( oWatchStg.Watch ) ;
       if ( b )
          ReadTbText( tbLevel, oWatchStg.Watch ) ;
       if ( cxWatchExit.Checked )
          OutLevelClear() ;

       oUfWellaRex.bUpdateListIf() ;
       SetChartTooltip() ;
     } // cxWatchExitCheckedChanged()

   /// <summary>
   /// Handles typing in the scale and level boxes; ignored while the form is disabled. In a scale
   /// box, an 'f' typed first switches that bound to fit mode: Manual with min becomes FitMin and
   /// the text becomes "m", so ReadTbText fills in the data minimum; FitMax with min becomes
   /// FitWithLevel. Any other typing in a fitted bound makes it manual again: FitMin edits in min
   /// give Manual, FitMinMax or later give FitMax.
   /// </summary>
   void tbNumTextChanged( object sender, EventArgs e )
     { if ( ! this.Enabled )
          return ;

       TextBox tb = (TextBox)sender ;
       if ( tb != tbLevel )
          { bool bMin = ( tb == tbScaleMin ) ;
            EScale eSc = oWatchStg.Scale ;
            if ( ( eSc == EScale.Manual || eSc == ( bMin ? EScale.FitMax : EScale.FitMin ) )
                    && tb.Text.Length > 0 && tb.Text[0] == 'f' )
               { eSc = eSc == EScale.Manual ? ( bMin ? EScale.FitMin : EScale.FitMax ) :
                                              EScale.FitWithLevel ;
                 // SetTbNumText replaces the text without calling this handler again; ReadTbText
                 // below then reads the new shortcut letter.
                 SetTbNumText( tb, bMin ? "m" : "n" ) ; }
            else if ( eSc != EScale.Manual )
               { if ( bMin )
                    { if ( eSc == EScale.FitMin )
                         eSc = EScale.Manual ;
                      else if ( eSc >= EScale.FitMinMax )
                         eSc = EScale.FitMax ; }
                 else if ( eSc == EScale.FitMax )
                    eSc = EScale.Manual ;
                 else if ( eSc >= EScale.FitMinMax )
                    eSc = EScale.FitMin ; }

            if ( eSc != oWatchStg.Scale )
               { cmScaleNoUpdate = true ;
                 cmScale.SelectedIndex = (int)eSc ;
                 cmScaleNoUpdate = false ; } }

       ReadTbText( tb, oWatchStg.Watch ) ;
     } // tbNumTextChanged()

   /// <summary>
   /// Reads one of the level or scale boxes. A first letter is a shortcut: c copies the current
   /// value, C the current value moved 10% of the data range in the level direction, m/n the data
   /// minimum/maximum, M/N those widened by 10%, s/t the scale bounds, S/T those widened by 10%;
   /// the letters other than c and C work only with the chart shown. A shortcut's value replaces
   /// the text; other text is parsed in display units and scaled to base units. Level results go to
   /// chart.Level and OutLevel; scale results to scMin/scMax and, when max is above min, to the
   /// chart.
   /// </summary>
   internal void ReadTbText( TextBox tb, int iWatch )
     { object oType = oaWatchType[iWatch] ;
       string sText = tb.Text ;
       // An empty level removes the level from the chart and recomputes bOutLevel; an empty box
       // always marks its label red.
       if ( sText.Length == 0 )
          { bool bLevel = ( tb == tbLevel ) ;
            if ( bLevel )
               { chart.Level = null ;
                 chart.RedrawChart() ;
                 OutLevel() ; }
            ( bLevel ? laLevelL : laScaleL ).ForeColor = erTbColor ;
            return ; }

       char c0 = sText[0] ;
       string sNew = null ;
       double? dNew = null ;
       bool bCoefOn = ( oWatchStg.UnitCoef != 0 ) ;

       if ( c0 == 'c' )
          { if ( curValue != null )
               { string sCur = laCurrent.Text ;
                 // With no unit coefficient, c copies the displayed text as it is; with one, the
                 // value is reformatted through CoefValue.
                 if ( ! bCoefOn && sCur != "" )
                    sNew = sCur ;
                 dNew = curValueDbl ; } }
       else if ( c0 == 'C' )
          { if ( curValue != null && chart.GetMinMaxAve( 0, false, false, out double dMinC, out double dMaxC, out _ ) )
               { double dMgn = ( dMaxC - dMinC ) * 0.1 ;
                 dNew = curValueDbl + ( rbOver.Checked ? dMgn : -dMgn ) ; } }
       else if ( cxChart.Enabled && cxChart.Checked )
          { if ( c0 == 'm' || c0 == 'n' || c0 == 'M' || c0 == 'N' )
               { if ( chart.GetMinMaxAve( 0, false, false, out double dMin, out double dMax, out _ ) )
                    { if ( c0 == 'm' || c0 == 'n' )
                         dNew = c0 == 'm' ? dMin : dMax ;
                      else
                         { double dMgn = ( dMax - dMin ) * 0.1 ;
                           // Data from 20 to 80 gives 14 for M and 86 for N.
                           dNew = c0 == 'M' ? dMin - dMgn : dMax + dMgn ; } } }
            else if ( c0 == 's' || c0 == 't' )
               dNew = c0 == 's' ? chart.ScaleMin : chart.ScaleMax ;
            else if ( c0 == 'S' || c0 == 'T' )
               { double dMgn = ( chart.ScaleMax - chart.ScaleMin ) * 0.1 ;
                 dNew = c0 == 'S' ? chart.ScaleMin - dMgn : chart.ScaleMax + dMgn ; } }

       EScale eSc = oWatchStg.Scale ;
       bool bMin = ( tb == tbScaleMin ) ;
       // With FitWithLevel, a copied bound is widened to include the level, so the level stays on
       // the chart.
       if ( tb != tbLevel && dNew != null && eSc == EScale.FitWithLevel && chart.Level != null )
          { if ( bMin ? levelDbl < dNew.Value : levelDbl > dNew.Value )
               { dNew = levelDbl ;
                 sNew = null ; } }

       if ( sNew == null && dNew != null )
          sNew = CoefValue( dNew.Value ) ;
       if ( sNew != null )
          SetTbNumText( tb, sNew ) ;

       bool bOk = true ;
       double dVal ;
       if ( dNew != null )
          dVal = dNew.Value ;
       else
          { bOk = ufMonitor.ParseScale( sText, oType, out dVal ) ;
            // Text is in the selected display unit: 2 typed with MB selected (divisor 1048576)
            // becomes 2097152.
            if ( bOk && bCoefOn )
               dVal *= dUnitCoef ; }

       if ( tb == tbLevel )
          { tb.ForeColor = bOk ? okTbColor : erTbColor ;
            laLevelL.ForeColor = bOk ? okTbColor : erTbColor ;
            chart.Level = bOk ? dVal : (double?)null ;
            chart.RedrawChart() ;
            if ( bOk )
               { levelDbl = dVal ;
                 OutLevel() ;
                 // A new level changes the fitted range with FitWithLevel, so the list update runs
                 // again.
                 if ( eSc == EScale.FitWithLevel && scMin != null && scMax != null )
                    oUfWellaRex.bUpdateListIf() ; }
            return ; }

       if ( bMin )
          scMin = bOk ? dVal : (double?)null ;
       else
          scMax = bOk ? dVal : (double?)null ;

       bool bReverse = false ;
       if ( bOk )
          { bOk = scMin != null && scMax != null ;
            if ( bOk )
               { bReverse = scMax <= scMin ;
                 bOk = ! bReverse ; } }

       if ( bOk )
          { chart.SetScale( scMin.Value, scMax.Value ) ;
            if ( chart.DataCount > 0 )
               chart.RedrawChart() ; }

       // A bound in fit mode never shows red; otherwise the failing box, or both when reversed,
       // turns red.
       tbScaleMin.ForeColor = eSc == EScale.FitMin || ! ( ( bMin && ! bOk ) || bReverse ) ? okTbColor : erTbColor ;
       tbScaleMax.ForeColor = eSc == EScale.FitMax || ! ( ( ! bMin && ! bOk ) || bReverse ) ? okTbColor : erTbColor ;
       laScaleL.ForeColor = bOk ? okTbColor : erTbColor ;
     } // ReadTbText()

   /// <summary>
   /// Stores the chosen scale mode and re-reads the texts unless the change came from
   /// tbNumTextChanged.
   /// </summary>
   void cmScaleSelectedIndexChanged( object sender, EventArgs e )
     { oWatchStg.Scale = (EScale)cmScale.SelectedIndex ;
       ResetScaleError() ;
       if ( ! cmScaleNoUpdate )
          ReadScaleTextIf( oWatchStg.Watch ) ;
     } // cmScaleSelectedIndexChanged()

   /// <summary>
   /// Takes one sample for the selected content from the main form; samples for another content are
   /// ignored. It formats the value for the current-value label, updates bOutLevel, and builds a
   /// chart entry (NaN with a tag for a separator). In a fit mode it widens the range to include
   /// the sample, rescales when the bounds change, then appends the entry.
   /// </summary>
   internal void UpdateValue( object val, int iWatch, CChartSep csep, bool bByTimer )
     { if ( iWatch != oWatchStg.Watch )
          return ;

       bool bSep = ( csep != null ) ;
       // Only timer-driven samples update the interval that the samples are taken at.
       if ( bByTimer )
          dataLastInterval = oUfWellaRex.tmUpdateView.Interval ;

       string sVal = null ;
       bool bCur = laCurrent.Enabled ;
       // Remembers whether the scale was unusable, so error colors can be reset once an automatic
       // scale is valid.
       bool bScaleWasInvalid = scMin == null || scMax == null || scMin == scMax ;
       double dV = 0 ;
       // Value in the selected unit with two decimals: 3145728 with divisor 1048576 gives "3.00".
       string CoefV() => ( dV / dUnitCoef ).ToString( "#,0.00" ) ;
       bool bCoefOn = ( oWatchStg.UnitCoef != 0 ) ;

       // Each numeric type is turned into a double; a TimeSpan becomes seconds. Any other type
       // leaves dV at 0 and no text.
       if ( val is int iv )
          { dV = iv ;
            if ( bCur ) sVal = bCoefOn ? CoefV() : iv.ToString( sValueFmt ) ; }
       else if ( val is uint uv )
          { dV = uv ;
            if ( bCur ) sVal = bCoefOn ? CoefV() : uv.ToString( sValueFmt ) ; }
       else if ( val is long lv )
          { dV = lv ;
            if ( bCur ) sVal = bCoefOn ? CoefV() : lv.ToString( sValueFmt ) ; }
       else if ( val is ulong ulv )
          { dV = ulv ;
            if ( bCur ) sVal = bCoefOn ? CoefV() : ulv.ToString( sValueFmt ) ; }
       else if ( val is float fv )
          { dV = fv ;
            if ( bCur ) sVal = bCoefOn ? CoefV() : fv.ToString( sValueFmt ) ; }
       else if ( val is double dv )
          { dV = dv ;
            if ( bCur ) sVal = bCoefOn ? CoefV() : dV.ToString( sValueFmt ) ; }
       else if ( val is TimeSpan ts )
          { dV = ts.TotalSeconds ;
            if ( bCur ) sVal = bCoefOn ? CoefV() : ts.ToString( sValueFmt ) ; }

       // The current value and level check are updated only while the value controls are enabled,
       // i.e. not during an exit watch.
       if ( bCur )
          { laCurrent.Text = sVal ;
            curValue = val ;
            curValueDbl = dV ;
            OutLevel() ; }

       var data = new Library.StripChartDbl.CData()
                     { Value0 = bSep ? double.NaN : dV,
                       Tag = new CSCDataTag()
                                { Date = ufWellaRex.dtUpdNow,
                                  Sep = bSep ? (EChartSep)csep.Sep : EChartSep.None,
                                  Info = bSep ? csep.Desc : null } } ;

       if ( ! cxChart.Checked || ! cxChart.Enabled )
          { if ( ufWellaRex.bChartAllData
                   && ( ( bSep && chart.DataCount != 0 ) || ( ! bSep && bByTimer ) ) )
               chart.UpdateData( data ) ;
            return ; }

       if ( val == null )
          { if ( bSep && chart.DataCount != 0 )
               chart.UpdateData( data ) ;
            return ; }

       EScale eScale = oWatchStg.Scale ;
       if ( eScale != EScale.Manual )
          { double min, max ;

            // Writes the fitted bounds back to the boxes and to scMin/scMax. Equal bounds are
            // moved 1e-6 apart so the scale keeps a positive height. With FitWithLevel the level
            // is taken into the range, but for TimeSpan content a level above the TimeSpan range
            // is left out because it can't be formatted.
            void UpdateScMinMaxAuto()
               { switch ( eScale )
                    { case EScale.FitMin :
                         scMin = min == chart.ScaleMax ? min - 1e-6 : min ;
                         SetTbNumText( tbScaleMin, CoefValue( min ) ) ;
                         break ;

                      case EScale.FitMax :
                         scMax = max == chart.ScaleMin ? max + 1e-6 : max ;
                         SetTbNumText( tbScaleMax, CoefValue( max ) ) ;
                         break ;

                      case EScale.FitMinMax :
                      case EScale.FitWithLevel :
                         if ( eScale == EScale.FitWithLevel && chart.Level != null )
                            { if ( levelDbl < min )
                                 min = levelDbl ;
                              else if ( levelDbl > max
                                          && ( ! ( curValueType is TimeSpan )
                                                 || levelDbl <= TimeSpan.MaxValue.TotalSeconds ) )
                                 max = levelDbl ; }
                         SetTbNumText( tbScaleMin, CoefValue( min ) ) ;
                         SetTbNumText( tbScaleMax, CoefValue( max ) ) ;
                         if ( min == max )
                            { scMin = scMin == 0 ? min : min - 1e-6 ;
                              scMax = max + 1e-6 ; }
                         else
                            { scMin = min ;
                              scMax = max ; }
                         break ;

                      default :
                         break ; }
               } // UpdateScMinMaxAuto()

            // The range of the stored data is widened by the new sample; with no stored data the
            // sample alone sets both bounds.
            if ( chart.GetMinMaxAve( 0, false, true, out min, out max, out _ ) )
               { if ( ! double.IsNaN( dV ) )
                    { if ( dV < min )
                         min = dV ;
                      else if ( dV > max )
                         max = dV ;
                      UpdateScMinMaxAuto() ; } }
            else if ( ! double.IsNaN( dV ) )
               { min = dV ;
                 max = dV ;
                 UpdateScMinMaxAuto() ; } }

       bool bRedrawn = false ;
       // The chart is rescaled and redrawn only when the bounds are valid and have changed.
       if ( scMin != null && scMax != null && scMax > scMin
              && ! ( scMin == chart.ScaleMin && scMax == chart.ScaleMax ) )
          { chart.SetScale( scMin.Value, scMax.Value ) ;
            chart.RedrawChart() ;
            if ( bScaleWasInvalid )
               ResetScaleError() ;
            bRedrawn = true ; }

       // Without data the scale is still drawn, so the empty chart shows its axis.
       if ( ! bRedrawn && chart.DataCount == 0 )
          chart.DrawScaleIf( false ) ;

       // Same rule as the hidden-chart case: separators only after data, samples only from the
       // timer.
       if ( ( bSep && chart.DataCount != 0 ) || ( ! bSep && bByTimer ) )
          chart.UpdateChart( data ) ;

       // Reading postponed by ReadScaleTextIf is done now that there is data.
       if ( bReadScaleTextIf )
          { bReadScaleTextIf = false ;
            ReadScaleTextIf( oWatchStg.Watch ) ; }
     } // UpdateValue()

   /// <summary>
   /// Binds the chart to the new panel size; skipped while minimized, when the panel has no usable
   /// size.
   /// </summary>
   void pnChartSizeChanged( object sender, EventArgs e )
     { if ( chart == null || WindowState == FormWindowState.Minimized )
          return ;
       chart.SetControl( pnChart, true ) ;
       SetChartTooltip() ;
     } // pnChartSizeChanged()

   /// <summary>
   /// Turns drawing on or off; switching off clears the drawing but keeps the stored data for the
   /// next redraw.
   /// </summary>
   void OnOffChart( bool on )
     { chart.Enabled = on ;
       if ( chart.cntrl == null )
          return ;
       if ( on )
          { if ( chart.DataCount > 0 )
               chart.RedrawChart() ; }
       else
          chart.Clear( true, false, false, true ) ;
     } // OnOffChart()

   internal void ClearCurAndChart()
     { curValue = null ;
       laCurrent.Text = null ;
       ClearChartData() ;
     } // ClearCurAndChart()

   internal void ClearChartData()
     { if ( chart.DataCount > 0 )
          chart.Clear( true, false, false, true ) ;
     } // ClearChartData()

   void pnChartPaint( object sender, PaintEventArgs e )
     { if ( cxChart.Enabled && cxChart.Checked )
          chart.ChartPaint( sender, e ) ;
     } // pnChartPaint()

   /// <summary>
   /// Reads the manual scale bounds and the level. Fitted bounds are left alone because UpdateValue
   /// writes them. Without data (in a fit mode) or without a data range, reading is postponed to
   /// the next UpdateValue.
   /// </summary>
   internal void ReadScaleTextIf( int iWatch )
     { EScale eSc = oWatchStg.Scale ;
       if ( ( eSc != EScale.Manual && chart.DataCount == 0 )
              || ! chart.GetMinMaxAve( 0, false, true, out _, out _, out _ ) )
          { bReadScaleTextIf = true ;
            return ; }

       if ( tbScaleMin.Enabled && ( eSc == EScale.Manual || eSc == EScale.FitMax ) )
          ReadTbText( tbScaleMin, iWatch ) ;
       if ( tbScaleMax.Enabled && ( eSc == EScale.Manual || eSc == EScale.FitMin ) )
          ReadTbText( tbScaleMax, iWatch ) ;
       ReadTbText( tbLevel, iWatch ) ;
     } // ReadScaleTextIf()

   /// <summary>
   /// The chart tooltip shows the time span covered by the chart width; it is removed when the
   /// chart is off or has no width.
   /// </summary>
   internal void SetChartTooltip()
     { string s = cxChart.Enabled && cxChart.Checked && chart.cWidth > 0 ?
                     oUfWellaRex.ChartTimeString( chart.cWidth, true ) :
                     null ;
       ufWellaRex.TipA.SetTooltip( pnChart, s ) ;
     } // SetChartTooltip()

   /// <summary>
   /// Locks the settings while watching and restores them afterwards. On the mail tab, every
   /// control is disabled while watching; after stopping, user and password are left to
   /// SetUserPassEnabled. A process column whose header contains Δ also locks the main form's
   /// update-interval control while watching.
   /// </summary>
   void SetEnabledWatch( bool bWatch )
     { bool b = ! bWatch ;
       foreach ( Control o in bWatch ? oaWatchDisable : oaWatchEnable )
          o.Enabled = b ;
       if ( bWatchSys )
          cmSys.Enabled = ! bWatch ;
       else
          cmProc.Enabled = ! bWatch && ! cxWatchExit.Checked ;
       grExecute.Enabled = b ;
       foreach ( Control o in tpMail.Controls )
          { if ( ! b || ( o != laUserL && o != tbUser && o != laPassL && o != tbPass ) )
               o.Enabled = b ; }
       SetUserPassEnabled( bWatch ) ;

       if ( bWatch )
          { if ( ! bWatchSys && ufWellaRex.oaNumColumn[cmProc.SelectedIndex].HeaderText.Contains( "Δ" ) )
               oUfWellaRex.nudUpdateView.Enabled = false ; }
       else
          { tbLevel.Enabled = laLevelL.Enabled ;
            pnOverUnder.Enabled = laLevelL.Enabled ;
            cxContinue.Enabled = laContinueL.Enabled ;
            if ( ! bWatchSys )
               oUfWellaRex.nudUpdateView.Enabled = true ; }
     } // SetEnabledWatch()

   /// <summary>
   /// The continue option applies only to a value watch of more than one process, and only while
   /// not watching.
   /// </summary>
   void SetEnabledContinue()
     { bool b = eWatchState <= EWatchState.Setting  &&
                ufWellaRex.loWatchProc.Count > 1  &&
                ! cxWatchExit.Checked ;
       laContinueL.Enabled = b ;
       cxContinue.Enabled = b ;
     } // SetEnabledContinue()

   /// <summary>
   /// Called when a target process exits. With none left (outside a running exit watch), or during
   /// a value watch without the continue option, the watch is cancelled and marked disabled.
   /// Otherwise the target text is refreshed, highlighted for a value watch, and a separator and
   /// message list the exited processes.
   /// </summary>
   internal void ProcExited()
     { int c = ufWellaRex.loWatchProc.Count ;
       bool bExit = cxWatchExit.Checked  &&  eWatchState > EWatchState.Setting ;
       // A running exit watch with no processes left is handled by WatchProc, which then meets its
       // condition.
       if ( ! Visible  || ( c == 0  &&  bExit ) )
          return ;

       if ( c == 0 
             || ( ! cxWatchExit.Checked  &&  eWatchState > EWatchState.Setting  &&  ! cxContinue.Checked ) )
          { if ( ! Disable )
               ShowMsgAndCancel( "対象プロセスが終了しました。（監視無効）",
                                 true, EWatchSts.ChangeMain ) ; }
       else
          { SetWatchObject() ;

            if ( ! bExit )
               { laObject.BackColor = highlightBg ;
                 laObject.ForeColor = highlightFg ;
               }

            string sPIDNM = null ;
            foreach ( CProc p in ufWellaRex.loWatchProcEx )
               { if ( sPIDNM != null )
                     sPIDNM += ", " ;
                 sPIDNM += string.Format( "{0} {1}", p.Pid, p.Name ) ; }
            if ( cxChart.Enabled && cxChart.Checked )
               chart.UpdateChart( new Library.StripChartDbl.CData()
                                   { Value0 = Double.NaN,
                                     Tag = new CSCDataTag()
                                              { Date = DateTime.Now,
                                                Sep = EChartSep.All,
                                                Info = "対象の一部終了。(" + sPIDNM + ")" } } ) ;
            ShowMessage( "対象の一部が終了しました。(" + sPIDNM + ")", true, EWatchSts.ChangeMain ) ;
          }
     } // ProcExited()

   /// <summary>
   /// Runs on each main-form tick and returns the status text. In Level state, a met condition
   /// starts or checks the dtExec deadline and a return inside the level resets it; in Exit state
   /// the same happens once no target is left. When the deadline passes, the actions run in order:
   /// notify, command, mail, then the shutdown-type action only if no command or mail is pending;
   /// otherwise the state becomes Waiting and the completion handlers finish the watch.
   /// </summary>
   internal string WatchProc()
     { string ret = null ;
       EWatchSts eSt ;
       string s ;

       bool bExec = false ;
       DateTime dtNow = DateTime.Now ;
       bool bDtNull = ( ! dtExec.HasValue ) ;
       bool bT = oUfWellaRex.cxTimer.Checked ;

       // First call after the condition is met: the deadline is now plus the wait time when the
       // timer is on, else MaxValue; a wait of 0 runs at once. The mail body is built at this
       // moment, so it shows the state when the condition was met. On later calls the deadline is
       // checked; a timer switched on later starts a new wait from then, and a timer switched off
       // sets MaxValue again. Example: wait 30 s, met at 10:00:00, the actions run on the first
       // tick at or after 10:00:30.
       void SetDtExecAndExec()
          { if ( dtExec.HasValue )
               { if ( bT )
                    { if ( dtExec.Value == DateTime.MaxValue )
                         dtExec = dtNow.AddSeconds( (double)oUfWellaRex.nudWaitTime.Value ) ;
                      bExec = ( dtNow >= dtExec.Value ) ; }
                 else
                    dtExec = DateTime.MaxValue ; }
            else
               { dtExec = bT ? dtNow.AddSeconds( (double)oUfWellaRex.nudWaitTime.Value ) : DateTime.MaxValue ;
                 if ( bT && 0 == oUfWellaRex.nudWaitTime.Value )
                    bExec = true ;
                 if ( ! IsExe( EWatchExe.Mail ) )
                    return ;
                 // The body choices add up in order: simple text, then details, then chart data,
                 // then the process list, then window captures.
                 EMailBody eMailBody = oWatchStg.Mail.Body ;
                 if ( eMailBody == EMailBody.None )
                    return ;
                 sMailBody = "対象： " + laObject.Text + "\r\n" ;

                 if ( eMailBody == EMailBody.Simple )
                    { sMailBody += ( eWatchState == EWatchState.Exit ?
                                        "対象プロセスが終了しました。" :
                                        eWatchState == EWatchState.Level ?
                                           ( bWatchSys ? "システム" : "プロセス" ) + "の値がレベル" + rbOverUnder.Text + "になりました。" :
                                           string.Format( "? Unknown state: {0}", eWatchState ) ) +
                                     "\r\n" ;
                 }
                 else if ( eMailBody >= EMailBody.Detail )
                    { bool bRow = cxWatchExit.Checked ;
                      string sWatch ;
                      if ( bRow )
                         sWatch = cxWatchExit.Text ;
                      else
                         sWatch = (string)( bWatchSys ? cmSys : cmProc ).Items[oWatchStg.Watch] ;
                      sMailBody += "内容： " + sWatch + "\r\n" ;
                      if ( ! bRow )
                       { string sUnit = UnitText ;
                         sMailBody += "検出時の値： " + laCurrent.Text + sUnit + "\r\n" +
                                      "レベル： " + tbLevel.Text + sUnit + " " +
                                                                    rbOverUnder.Text + "\r\n" ;
                       }

                      // Attachment names carry the update time as MMddHHmmss, e.g.
                      // "P0315143005.txt".
                      string dt = eMailBody >= EMailBody.PList ? dtUpdate.ToString( "MMddHHmmss" ) : null ;
                      if ( eMailBody >= EMailBody.PList )
                       { ClearMailAttachment() ;
                         object o = dgActive.TopLeftHeaderCell.Value ;
                         string sH = o == null ? "" : string.Format( "{0}", o ) ;

                         // Columns are written in display order: for each display position the
                         // column with that DisplayIndex is found, and hidden columns are skipped.
                         // The rows follow the same order, tab-separated.
                         int iC = dgActive.ColumnCount ;
                         for ( int iiC = 0 ; iiC < iC ; iiC++ )
                            { int iCi = -1 ;
                              for ( int ii = 0 ; ii < iC ; ii++ )
                                 if ( dgActive.Columns[ii].DisplayIndex == iiC )
                                    { iCi = ii ;
                                      break ; }
                              if ( iCi != -1  &&  dgActive.Columns[iCi].Visible )
                                  sH += "\t" + dgActive.Columns[iCi].HeaderText ; }

                         string sT = sH + "\r\n" ;
                         foreach ( DataGridViewRow row in dgActive.Rows )
                          { o = row.HeaderCell.FormattedValue ;
                            sH = o == null ? "" : string.Format( "{0}", o ) ;

                            for ( int iiC = 0 ; iiC < iC ; iiC++ )
                               { int iCi = -1 ;
                                 for ( int ii = 0 ; ii < iC ; ii++ )
                                    if ( dgActive.Columns[ii].DisplayIndex == iiC )
                                       { iCi = ii ;
                                         break ; }
                                 if ( iCi != -1  &&  dgActive.Columns[iCi].Visible )
                                   { o = row.Cells[iCi].FormattedValue ;
                                     sH += "\t" + ( o == null ? "" : string.Format( "{0}", o ) ) ; } }

                            sT += sH + "\r\n" ; }

                         // The stream belongs to the attachment and is released by
                         // ClearMailAttachment.
                         var oms = new MemoryStream( Encoding.UTF8.GetBytes( sT ) ) ;
                         oms.Position = 0 ;
                         oMail.Attachments.Add( new Attachment( oms, new System.Net.Mime.ContentType( csMimeUtf8 )
                                                                        { Name = "P" + dt + ".txt" } ) ) ; }

                      if ( eMailBody >= EMailBody.PImage )
                       { TabPage oTabB = taWatch.SelectedTab ;
                         if ( oTabB != tpWatch )
                            taWatch.SelectedTab = tpWatch ;

                         // Pass 0 captures this form ("W"), pass 1 the system state form ("S");
                         // minimized or hidden forms are skipped. A failed capture is reported and
                         // the mail goes without it.
                         for ( int iF = 0 ; iF < 2 ; iF++ )
                            { Form oF = iF == 0 ? this
                                                : ufWellaRex.oSysState ;
                              if ( oF != null
                                     && oF.WindowState != FormWindowState.Minimized
                                     && oF.Visible )
                               { string s5 = iF == 0 ? "W" : "S" ;
                                 try
                                    { var omi = new MemoryStream() ;
                                      using ( Bitmap oBm = new Bitmap( oF.Width, oF.Height ) )
                                         { oF.DrawToBitmap( oBm, new Rectangle( 0, 0, oF.Width, oF.Height ) ) ;
                                           oBm.Save( omi, System.Drawing.Imaging.ImageFormat.Png ) ;
                                           omi.Flush() ;
                                           omi.Position = 0 ;
                                           oMail.Attachments.Add( new Attachment( omi, s5 + dt + ".png",
                                                                             csMimePng ) ) ; } }
                                 catch ( Exception e5 )
                                    { eSt = EWatchSts.ChangeMain ;
                                      ShowMessage( e5.Message, true, eSt ) ;
                                      s = "メールで" + "画像の作成/" + "複製保存/" + "添付に失敗。(" + s5 + ")" ;
                                      ShowMessage( s, true, eSt ) ; }
                               } // if ( oF != null )
                            } // for iF

                         if ( oTabB != tpWatch )
                            taWatch.SelectedTab = oTabB ;

                         // Every monitor form is captured as M00, M01 and so on.
                         for ( int iP = 0 ; iP < ufWellaRex.loMonitor.Count ; iP++ )
                            { ufMonitor oM = ufWellaRex.loMonitor[iP].Form ;
                              string s5 = String.Format( "M{0:00}", iP ) ;
                              try
                                 { var omi = new MemoryStream() ;
                                   using ( Bitmap oBm = new Bitmap( oM.Width, oM.Height ) )
                                      { oM.DrawToBitmap( oBm, new Rectangle( 0, 0, oM.Width, oM.Height ) ) ;
                                        oBm.Save( omi, System.Drawing.Imaging.ImageFormat.Png ) ;
                                        omi.Flush() ;
                                        omi.Position = 0 ;
                                        oMail.Attachments.Add( new Attachment( omi, s5 + dt + ".png",
                                                                             csMimePng ) ) ; } }
                              catch ( Exception e5 )
                                 { eSt = EWatchSts.ChangeMain ;
                                   ShowMessage( e5.Message, true, eSt ) ;
                                   s = "メールで" + "画像の作成/" + "複製保存/" + "添付に失敗。(" + s5 + ")" ;
                                   ShowMessage( s, true, eSt ) ; } // catch()
                            } // iP
                       } // eMailBody 画像
                    } // else if ( eMailBody 追加情報 )

             } // else dtExec = null
          } // SetDtExecAndExec()

       if ( eWatchState == EWatchState.Setting )
          ret = ( bWatchSys ? "システムの" : "プロセスの" ) + "監視を設定しています。" ;
       else if ( eWatchState == EWatchState.Level )
          { if ( bOutLevel == true )
               { if ( bDtNull )
                    { s = "値がレベル" + rbOverUnder.Text + "になりました。" +
                          laCurrent.Text + " " + UnitText + " " +
                          ( bT ? null : "(タイマー無効)" ) ;
                      ShowMessage( s, true, EWatchSts.Meet ) ; }
                 SetDtExecAndExec() ; }
            else
               { if ( dtExec != null )
                    { dtExec = null ;
                      s = "値がレベル内に戻りました。" +
                          laCurrent.Text + " " + UnitText ;
                      ShowMessage( s, true, EWatchSts.Return ) ; } }

            ret = ( bWatchSys ? "システムの" : "プロセスの" ) + csLevel ; }
       else if ( eWatchState == EWatchState.Exit )
          { int iC = ufWellaRex.loWatchProc.Count ;
            // The exit watch is met only once every target process has exited.
            if ( iC == 0 ) // 終了
               { if ( bDtNull )
                    { s = "対象が" + ( bWatchProcMulti ? "すべて" : "" ) + "終了しました。" +
                          ( bT ? "" : "(タイマー無効)" ) ;
                      ShowMessage( s, true, EWatchSts.Meet ) ; }
                 SetDtExecAndExec() ; }

            ret = csShutdow ; }
       else if ( CMy.DevEnv && eWatchState != EWatchState.Waiting )
          { // assert
            MBox( string.Format( "WatchProc(): eWatchProc {0}", eWatchState ) ) ;
            ret = "Error" ; }

       if ( bExec )
          { if ( IsExe( EWatchExe.Notify ) )
               { ufWellaRex.This.ShowNotify( bWatchSys ? "システム監視" : "プロセス監視", "条件が継続しました。", ToolTipIcon.Info ) ;

                 s = "通知しました。" ;
                 eSt = EWatchSts.Continue ;
                 // When notify is the only action, the watch ends right away; otherwise it goes on
                 // to the next actions.
                 if ( oWatchStg.Exe == EWatchExe.Notify )
                    ShowMsgAndCancel( s, cxWatchExit.Checked, eSt ) ;
                 else ShowMessage( s, true, eSt ) ; }

            if ( IsExe( EWatchExe.Command ) )
               { if ( oCommand != null )
                    DisposeCommand() ;

                 oCommand = oUfWellaRex.RunCommand( CCommand.File, CCommand.Args,
                                                      CCommand.NoConsole ) ;
                 // A command that can't start cancels the watch.
                 if ( oCommand == null )
                    { s = "コマンドを起動できません。監視を中止します。" ;
                      ShowMsgAndCancel( s, false, EWatchSts.ChangeMain ) ;

                      return s ; }

                 dtCommand = DateTime.Now ;

                 ShowMessage( string.Format( "コマンド起動。({0} {1})", oCommand.ProcessName, oCommand.Id ),
                              true, EWatchSts.Continue ) ;

                 // The exit event is delivered on this form's thread; raising events is enabled
                 // only after the handler is attached.
                 oCommand.Exited += CommandExited ;
                 oCommand.SynchronizingObject = this ;
                 oCommand.EnableRaisingEvents = true ; }

            if ( IsExe( EWatchExe.Mail ) )
               { EMailBody eMailBody = oWatchStg.Mail.Body ;

                 // The status history is added when the mail is sent, so it includes the messages
                 // shown after the condition was met.
                 if ( eMailBody >= EMailBody.Detail )
                    sMailBody += "\r\nステータス履歴：\r\n" + this.StatusLog + "\r\n" ;
                 // Chart data exists only for a value watch, so an exit watch never attaches it.
                 if ( ! cxWatchExit.Checked  &&  ( eMailBody >= EMailBody.PData ) )
                   { var oms = new MemoryStream( Encoding.UTF8.GetBytes( ChartDataString( false ) ) ) ;
                     oms.Position = 0 ;
                     string dt = "D" + dtUpdate.ToString( "MMddHHmmss" ) + ".txt" ;
                     oMail.Attachments.Add( new Attachment( oms, new System.Net.Mime.ContentType( csMimeUtf8 ) { Name = dt } ) ) ; }

                 try
                    { oMail.Body = sMailBody ;
                      dtMail = DateTime.Now ;
                      bMailSending = true ;
                      // Development path: instead of sending, shows the mail in pages of 1500
                      // characters, offers to save the attachments to sAppData, lets the developer
                      // choose success, error or cancel, and passes that to SendCompleted. A
                      // 3200-character text gives 3 pages.
                      if ( CMy.DevEnv  &&  bNoSendMail )
                         { // 開発時用
                           ShowMessage( "メール送信開始。", true, EWatchSts.Continue ) ;
                           string s2 = string.Format( "From： {0}\r\nSubject： {1}\r\n", oMail.From, oMail.Subject ) +
                                       laMailToL.Text + "： " + tbMailTo.Text + "\r\n" ;

                           string s4 = null ;
                           if ( oMail.Attachments.Count > 0 )
                              { for ( int i = 0 ; i < oMail.Attachments.Count ; i++ )
                                   { string s0 = oMail.Attachments[i].Name ;
                                     s4 += i == 0 ? s0 :
                                                    ", " + s0 ; }
                                s2 += "添付： " + s4 ; }
                           s2 += "\r\n\r\n" + sMailBody ;

                           int iLine = 1500 ;
                           int iPages = s2.Length / iLine ;
                           if ( s2.Length % iLine != 0 )
                               ++iPages ;

                           s = "メール確認" ;
                           MBIcon eIcon = MBIcon.None ;
                           for ( int i = 0 ; i < iPages ; i++ )
                              { int j = i * iLine ;
                                int iRem = s2.Length - j ;
                                int iLenstr = iRem > iLine ? iLine : iRem ;
                                string si = "" + ( i + 1 ) + "/" + iPages + " " +
                                            ( ( iRem > iLine ) ? "次頁を表示します。" : "最後の頁です。" ) + "\r\n\r\n" +
                                            s2.Substring( j, iLenstr ) ;
                                if ( MBox( this, si, s, iRem > iLine ? MBBtns.OKCancel : MBBtns.OK, eIcon ) != DialogResult.OK )
                                   break ; }

                           if ( oMail.Attachments.Count > 0 &&
                                  MBox( this, s4 + "\r\n\r\n添付ファイルを保存しますか？\r\n保存先： " + sAppData, s,
                                        MBBtns.YesNo, eIcon, MBDBtn.Bt1 ) == DialogResult.Yes )
                             { const int iBu = 4096 ;
                               byte[] bu = new byte[iBu] ;
                               string sErr = null ;
                               int iErr = 0 ;
                               foreach ( Attachment at in oMail.Attachments )
                                  { string sA = at.Name ;
                                    string sAF = Path.Combine( sAppData, sA ) ;
                                    try
                                       { at.ContentStream.Position = 0 ;
                                         using ( var ofstr = new FileStream( sAF, FileMode.Create ) )
                                            { while ( true )
                                                 { int iLen = at.ContentStream.Read( bu, 0, iBu ) ;
                                                   if ( iLen == 0 )
                                                       break ;
                                                   ofstr.Write( bu, 0, iLen ) ; } } }
                                    catch ( Exception e5 )
                                       { sErr += ( sErr == null ? "" : "\r\n" ) +
                                                 sA + ": " + e5.Message ;
                                         ++iErr ; } }

                               if ( sErr != null )
                                   { s = string.Format( "添付ファイル保存失敗。失敗数：{0}/{1}\r\n{2}", iErr, oMail.Attachments.Count, sErr ) ;
                                     MBox( this, s, "メール送信" ) ; } }

                           DialogResult eDr = MBox( this, "メールを正常完了しますか？\r\n\r\n" +
                                                           "［はい］正常完了" +
                                                            "\r\n［いいえ］エラーにする" +
                                                             "\r\n［キャンセル］中止にする" ,
                                                          "メール確認", MBBtns.YesNoCancel, eIcon ) ;
                           // No becomes an error, Cancel a cancelled send, Yes a successful one.
                           var oEA = new AsyncCompletedEventArgs( eDr == DialogResult.No ?
                                                                     new Exception( "開発用エラー" ) :
                                                                     null,
                                                                  eDr == DialogResult.Cancel,
                                                                  null ) ;
                           SendCompleted( oSmtpClient, oEA ) ; }
                       else
                         { oSmtpClient.SendAsync( oMail, oMail ) ;
                           ShowMessage( "メール送信開始。", true, EWatchSts.Continue ) ; } }
                 catch ( Exception e )
                    { eSt = EWatchSts.ChangeMain ;
                      ShowMessage( e.Message, true, eSt ) ;
                      s = "メール送信を開始できません。監視を中止します。" ;
                      ShowMsgAndCancel( s, false, eSt ) ;
                      if ( CMy.DevEnv )
                         MBox( "WatchProc(): oSmtpClient.SendAsync(): " + e.Message ) ;
                      DisposeMail() ;

                      return s ;
                    } // catch()
             } // if ( IsExe( EWatchExe.Mail ) )

            // With a command or mail pending the watch waits; CommandExited and SendCompleted then
            // call StopWatchIfCompleted, which runs the shutdown-type action.
            if ( oCommand != null  ||  bMailSending )
               eWatchState = EWatchState.Waiting ;
            else if ( IsExe( EWatchExe.Shutdown ) )
               { if ( eWatchState > EWatchState.Setting )
                    { eSt = oWatchStg.Exe == EWatchExe.Shutdown ? EWatchSts.Continue : EWatchSts.ChangeMain ;
                      DoShutdown( eSt ) ; } } }

       // With no state-specific text, a general "watching" text is returned.
       string sL = ret ;
       if ( ret == null )
          sL = ( bWatchSys ? "システム" : "プロセス" ) + @"を監視しています。" ;
       return sL ;
     } // WatchProc()

   /// <summary>
   /// Tracks the checked direction button. Unless the value is known to be inside the level, the
   /// other button's colors are reset, and the highlight is recomputed for the new direction.
   /// </summary>
   void rbOverUnderCheckedChanged( object sender, EventArgs e )
     { RadioButton oRb = (RadioButton)sender ;
       if ( oRb.Checked )
          { rbOverUnder = oRb ;
            if ( bOutLevel != false )
               { RadioButton rb = oRb == rbOver ? rbUnder : rbOver ;
                 rb.BackColor = rbOverUnderBg ;
                 rb.ForeColor = rbOverUnderFg ; }
            OutLevel() ; }
     } // rbOverUnderCheckedChanged()

   /// <summary>
   /// The comparison includes the level: level 80 "over" with value 80 gives true. Colors change
   /// only when the result changes.
   /// </summary>
   void OutLevel()
     { bool? bOld = bOutLevel ;
       bOutLevel = chart.Level != null && curValue != null ?
                      ( rbOver.Checked ? curValueDbl >= levelDbl :
                                         curValueDbl <= levelDbl ) :
                      null ;
       if ( bOutLevel != bOld ) // 初期化で以前の値がオーバーされないようnullが必要。
          { rbOverUnder.BackColor = ( bOutLevel == true ) ? highlightBg : rbOverUnderBg ;
            rbOverUnder.ForeColor = ( bOutLevel == true ) ? highlightFg : rbOverUnderFg ; }
     } // OutLevel()

   void OutLevelClear()
     { rbOverUnder.BackColor = rbOverUnderBg ;
       rbOverUnder.ForeColor = rbOverUnderFg ; } // OutLevelClear()

   /// <summary>
   /// Shows a status line, with the time when bDate is set. A non-zero status may restore the
   /// window from minimized (when it is at or below the Minimize setting), minimize it again on a
   /// return, or bring it to the front, and may play the sound; every setting covers all statuses
   /// at or below it. Statuses up to ChangeMain are highlighted. With LogMax above 0 the line is
   /// added to StatusLog and its tooltip.
   /// </summary>
   void ShowMessage( string sMsg, bool bDate, EWatchSts st )
     { laStatus.Text = bDate ? string.Format( "{0:M/d HH:mm:ss} {1}", DateTime.Now, sMsg )
                             : sMsg ;
       if ( st != 0 )
          { if ( WindowState == FormWindowState.Minimized )
               { if ( st <= oWatchStg.Minimize )
                   { taWatch.SelectedTab = tpWatch ;
                     // Making the window topmost for a moment while restoring brings it in front
                     // of other windows.
                     bool bTop = !TopMost ;
                     if ( bTop )
                        TopMost = true ;
                     WindowState = FormWindowState.Normal ;
                     if ( bTop )
                        TopMost = false ;
                     ProgNormal = ( st == EWatchSts.Meet ) ; } }
            else if ( ProgNormal  &&  st == EWatchSts.Return
                        &&  oWatchStg.Minimize >= EWatchSts.Meet  &&  oWatchStg.MinReturn )
               { ProgNormal = false ;
                 WindowState = FormWindowState.Minimized ; }
            else
               { bool bTop = TopMost ;
                 TopMost = true ; //このウインドウを最前面に表示する
                 if ( !bTop )
                    TopMost = false ; //TopMostプロパティを元に戻す
               }
            // No sound is started while one is already playing.
            if ( oWatchStg.Sound != 0 && st <= oWatchStg.Sound && ! ufWellaRex.SoundA.IsPlaying )
                   ufWellaRex.SoundA.Play( Library.Sound.MediaPath( oWatchStg.SoundFile ), true ) ;
          } // if ( st != 0 )

       Color oBg = st == 0 || st > EWatchSts.ChangeMain ? this.BackColor : highlightBg ;
       Color oFg = st == 0 || st > EWatchSts.ChangeMain ? this.ForeColor : highlightFg ;
       laStatus.BackColor = oBg ;
       laStatus.ForeColor = oFg ;

       if ( oWatchStg.LogMax > 0 )
          { ++this.stsCount ;
            string s ;
            if ( this.stsCount == 1 )
               s = laStatus.Text ;
            else
                 { s = this.StatusLog ;

                   // Beyond LogMax the oldest line is dropped: with LogMax 3, the fourth message
                   // removes the first line.
                   if ( this.stsCount > oWatchStg.LogMax )
                      { s = s.Substring( s.IndexOf( '\n' ) + 1 ) ;
                        --this.stsCount ; }

                   s += "\r\n" + laStatus.Text ; }

              ufWellaRex.TipA.SetTooltip( laStatus, "履歴", s ) ;
            this.StatusLog = s ;
          } // if ( oWatchStg.LogMax > 0 )
     } // ShowMessage()

   /// <summary>
   /// True when every flag of exe is set in the stored actions.
   /// </summary>
   internal bool IsExe( EWatchExe exe ) => ( oWatchStg.Exe & exe ) == exe ;

   /// <summary>
   /// Ignored during construction, when the constructor calls SetExecute once itself.
   /// </summary>
   void cxExeCheckedChanged( object sender, EventArgs e )
     { if ( this.Enabled )
          SetExecute() ;
     } // cxExeCheckedChanged()

   /// <summary>
   /// Runs on the form's thread when the started command exits: reports exit code and run time,
   /// releases the process object and, if the watch is still running, lets StopWatchIfCompleted
   /// finish it.
   /// </summary>
   void CommandExited( object sender, EventArgs e )
     { bool bExit = (eWatchState > EWatchState.Setting) ;
       double s = ( DateTime.Now - dtCommand ).TotalSeconds ;
       string sec = s.ToString( s < 10 ? "#,0.000" : "#,0.0" ) ;
       string msg = string.Format( "コマンド終了（終了コード {0}、実行時間 {1} 秒）",
                                   oCommand.ExitCode, sec ) ;
       ShowMessage( msg, true, EWatchSts.ChangeMain ) ;
       DisposeCommand() ;

       if ( ! bExit )
          return ;

       StopWatchIfCompleted() ;
     } // CommandExited()

   /// <summary>
   /// For standby and hibernate the watch is cancelled first, so the form is back in Setting when
   /// the machine resumes; then the main form executes the mode.
   /// </summary>
   void DoShutdown( EWatchSts st )
     { string s = oRbModes[iMode].Text + "します。" ;
       var eM = (EMode)iMode ;
       if ( eM == EMode.Standby || eM == EMode.Hibernate )
          { ShowMsgAndCancel( s, cxWatchExit.Checked, st ) ;
            eWatchState = EWatchState.Setting ;
            oUfWellaRex.WatchUpdate() ; }
       oUfWellaRex.ExecuteImediate( s ) ;
     } // DoShutdown()

   /// <summary>
   /// Finishes a watch whose actions were started: while a command or mail is pending it only shows
   /// what it waits for and returns false. Otherwise it runs the shutdown-type action if chosen, or
   /// cancels the watch, and returns true.
   /// </summary>
   bool StopWatchIfCompleted()
     { bool b = ( oCommand != null ) ;
       if ( b || bMailSending )
          { string s = ( b && ! bMailSending ? "コマンド終了" :
                         ! b &&  bMailSending ? "メール終了" :
                                                "コマンドとメールの終了" ) +
                       "を待っています。" ;
            ShowMessage( s, true, EWatchSts.None ) ;
            return false ; }
       if ( IsExe( EWatchExe.Shutdown ) )
          { DoShutdown( EWatchSts.ChangeMain ) ;
            SetText( null ) ; }
       else
          ShowMsgAndCancel( null,
                            ! bWatchSys && ufWellaRex.loWatchProc.Count == 0,
                            EWatchSts.None ) ;
       return true ;
     } // StopWatchIfCompleted()

   /// <summary>
   /// Double-click toggles between masked and plain password text and puts the caret at the end.
   /// </summary>
   void tbPassDoubleClick( object sender, EventArgs e )
     { char c = tbPass.PasswordChar == 0 ? '*' : '\0' ;
       tbPass.PasswordChar = c ;
       tbPass.Select( tbPass.Text.Length, 0 ) ;
     } // tbPassDoubleClick()

   /// <summary>
   /// Format for values of a content: "#,0" or "#,0.0" for system values, the column format for
   /// process values. Only the part before ';' is kept, so "#,0;-#,0" becomes "#,0".
   /// </summary>
   internal static string WatchValueFormat( int watch, bool bWatchSys )
     { string s = bWatchSys ? (  ufWellaRex.IsIntWatchSysValue( (EWatchSys) watch ) ? "#,0" :
                                                                                        "#,0.0" ) :
                             ufWellaRex.oaNumColumn[watch].InheritedStyle.Format ;
       int iPos = s.IndexOf( ';' ) ;
       if ( iPos >= 0 )
          s = s.Substring( 0, iPos ) ;

       return s ;
     } // WatchValueFormat()

   /// <summary>
   /// Copies the mail settings from the other watch: from its saved settings when src is null,
   /// otherwise from the controls of the form src. The body choice is kept when copying from a
   /// form.
   /// </summary>
   internal void LoadMailStg( ufWatch src )
     { taWatch.SelectedTab = tpMail ;

       const string csOウ = "このページで「内容」を除くすべての設定は、読み込んだ値で上書き破棄されます。" ;
       if ( MBox( this, csOウ, MBBtns.OKCancel, MBDBtn.Bt2 ) != DialogResult.OK )
          return ;

       bool bP = src == null ;
       CMail stg = bP ? ( bWatchSys ? oWatchProcStg : oWatchSysStg ).Mail : null ;
       tbServer.Text = bP ? stg.Server : src.tbServer.Text ;
       cxUseTls.Checked = bP ? stg.UseTLS : src.cxUseTls.Checked ;
       tbPort.Text = bP ? stg.Port : src.tbPort.Text ;
       if ( bP ? stg.Cre == ECre.UserPass : src.rbCreUser.Checked )
            rbCreUser.Checked = true ;
       if ( bP ? stg.Cre == ECre.System : src.rbCreSystem.Checked )
            rbCreSystem.Checked = true ;
       if ( bP ? stg.Cre == ECre.Anonymouse : src.rbCreAnony.Checked )
            rbCreAnony.Checked = true ;
       tbUser.Text = bP ? stg.User : src.tbUser.Text ;
       tbPass.Text = bP ? stg.Pass : src.tbPass.Text ;
       tbMailFrom.Text = bP ? stg.MailFrom : src.tbMailFrom.Text ;
       tbMailTo.Text = bP ? stg.MailTo : src.tbMailTo.Text ;
       cmBody.SelectedIndex = bP ? (int)stg.Body : cmBody.SelectedIndex ; // 本体のまま
     } // LoadMailStg()

   /// <summary>
   /// Sets the history limit. With more lines than max, the user must confirm and the newest max
   /// lines are kept. For "a\r\nb\r\nc" and max 2, the search goes back two line breaks and keeps
   /// "b\r\nc"; max 0 clears the history.
   /// </summary>
   internal void SetLogMax( int max )
     { if ( stsCount > max )
          { string s = ( max == 0 ? "すべての" : "" + max + " を超える古い" ) + "履歴項目は破棄されます。" ;
            if ( MBox( this, s, MBBtns.OKCancel, MBDBtn.Bt2 ) != DialogResult.OK )
               return ;
            string sT = null ;
            if ( max > 0 )
               { sT = this.StatusLog ;
                 int iPs = sT.Length ;
                 for ( int i = 0 ; i < max ; i++ )
                     { iPs = sT.LastIndexOf( '\n', iPs - 2 ) ; }
                 if ( iPs >= 0 )
                     sT = sT.Substring( iPs + 1 ) ; }
             ufWellaRex.TipA.SetTooltip( laStatus, sT ) ;
             this.StatusLog = sT ;
             stsCount = max ; }
       oWatchStg.LogMax = max ;
     } // SetLogMax()

   internal void ClearStatusLog()
     { stsCount = 0 ;
       ufWellaRex.TipA.bUnsetTooltip( laStatus ) ;
       this.StatusLog = null ;
    } // ClearStatusLog()

   /// <summary>
   /// Stores the body choice once the form is enabled; during construction the value comes from the
   /// settings anyway.
   /// </summary>
   void cmBodySelectedIndexChanged( object sender, EventArgs e )
     { if ( ! this.Enabled )
          return ;
       oWatchStg.Mail.Body = (EMailBody)cmBody.SelectedIndex ;
     } // cmBodySelectedIndexChanged()

   /// <summary>
   /// F1 opens help for the system or process watch. When chart values are shown, the arrow keys
   /// move the mouse cursor one pixel, which works because the form gets keys first (KeyPreview).
   /// </summary>
   void ufWatchKeyDown( object sender, KeyEventArgs e )
     { Keys k = e.KeyData ;
       if ( k == Keys.F1 )
          { WellaRex.ShowHelp( bWatchSys ? "ufWatchSys" : "ufWatchProc" ) ;
            e.Handled = true ;
            return ; }

       if ( eShowChartValue == EShowChartValue.None )
          return ;
       if ( ! pnChart.Visible )
          return ;
       Point oP = Cursor.Position ;
       
       if ( k == Keys.Up )
          oP.Y-- ;
       else if ( k == Keys.Down )
          oP.Y++ ;
       else if ( k == Keys.Left )
          oP.X-- ;
       else if ( k == Keys.Right )
          oP.X++ ;
       else return ;

       // The cursor only moves while it stays inside the chart panel.
       if ( pnChart.Parent.RectangleToScreen( pnChart.Bounds ).Contains( oP ) )
            { Cursor.Position = oP ; }
       e.Handled = true ;
     } // ufWatchKeyDown()

   /// <summary>
   /// Changing the continue option clears the current value and chart, as the data may now cover
   /// another set of processes.
   /// </summary>
   void cxContinueCheckedChanged( object sender, EventArgs e )
     { if ( this.Enabled )
          ClearCurAndChart() ;
     } // cxContinueCheckedChanged()

   /// <summary>
   /// In the development environment with sending turned off, the mail check box reads "メール確認" and
   /// the mail is only shown.
   /// </summary>
   internal void SetNoSendMail()
     { cxMail.Text = bNoSendMail  &&  CMy.DevEnv ? "メール確認" :
                                                   "メール送信" ;
       ttGeneral.SetToolTip( cxMail, bNoSendMail ? "bNoSendMail" :
                                                   null ) ;
     } // SetNoSendMail()

   /// <summary>
   /// Chart data as tab-separated text for the mail, followed by a line with target, content, unit
   /// and the extra text returned by the main form. TimeSpan values without a coefficient use the
   /// value format, values with a coefficient or of floating type use three decimals, all others
   /// integers.
   /// </summary>
   internal string ChartDataString( bool full )
     { object t = oaWatchType[oWatchStg.Watch] ;

       bool bCoef = ( oWatchStg.UnitCoef != 0 ) ;
       string sSep = "----- データ間隔(画面更新間隔)変更またはスリープ、休止" ;
       if ( ! bWatchSys )
          sSep += "、対象の一部終了" ;
       bool bTS = !bCoef  &&  ( t is TimeSpan ) ;
       string sFmt = bTS         ? sValueFmt :
                     bCoef || IsFloat( t ) ? "#,0.000" :
                                           "#,0" ;
       double dCf = bTS ? 0 :
                    bCoef ? dUnitCoef : 1 ;

       string sU = ufWellaRex.ChartDataString( chart, full, dCf, sFmt, "\t", sSep,
                                                 out _, out string sX ) ;

       string s = laObject.Text + "、" + (bWatchSys ? cmSys : cmProc).SelectedItem.ToString().TrimEnd() +
                                 ( UnitText == "" ? null : " [" + UnitText + "]" ) +
                                 ( sX == null ? null : "、" + sX )
               + "\r\n" ;
       return sU + s ;
     } // ChartDataString()

   /// <summary>
   /// Only the newly checked button acts, so each change of credential mode updates the
   /// user/password controls once.
   /// </summary>
   void rbCreCheckedChanged( object sender, EventArgs e )
     { if ( ( (RadioButton)sender ).Checked )
          SetUserPassEnabled( false ) ;
     } // rbCreCheckedChanged()

   /// <summary>
   /// User and password are usable only with the user/password mode and while not watching.
   /// </summary>
   void SetUserPassEnabled( bool bWatch )
     { bool b = rbCreUser.Checked && ! bWatch ;
       laUserL.Enabled = b ;
       laPassL.Enabled = b ;
       tbUser.Enabled = b ;
       tbPass.Enabled = b ;
     } // SetUserPassEnabled()

   /// <summary>
   /// Double-click on the scale label switches between index 0 and index 4 of the scale modes.
   /// </summary>
   void laScaleL_DoubleClick( object sender, EventArgs e )
     { cmScale.SelectedIndex = oWatchStg.Scale == EScale.FitWithLevel ? 0 : 4 ; } // レベルを含めた最小最大を固定に⇔合わせる最大最小を固定に

   void ResetScaleError()
     { laScaleL.ForeColor = okTbColor ;
       tbScaleMin.ForeColor = okTbColor ;
       tbScaleMax.ForeColor = okTbColor ;
     } // ResetScaleError()

   void CmWatchDrawItem( object sender, DrawItemEventArgs e )
     { CmContentDrawItem( bWatchSys, sender, e, ttGeneral) ; }

   /// <summary>
   /// Draws a content entry shortened with an ellipsis, gray when disabled. While the list is open,
   /// the highlighted entry's description is shown as a tooltip just below the cursor; otherwise
   /// the tooltip is hidden.
   /// </summary>
   internal static void CmContentDrawItem(
          bool sys, object sender, DrawItemEventArgs e, ToolTip tt )
     { bool Is( DrawItemState s ) => ( e.State & s ) == s ;
       var oCm = (ComboBox)sender ;
       int iIdx = e.Index ;

       e.DrawBackground() ;
       if ( iIdx >= 0 )
          { string s = (string)oCm.Items[iIdx] ;
            Color col = Is( DrawItemState.Disabled ) ? Color.Gray :
                                                       e.ForeColor ;

            TextRenderer.DrawText( e.Graphics, s, e.Font, e.Bounds, col,
                                   TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter ) ;
            if ( oCm.DroppedDown && Is( DrawItemState.Selected ) )
               { Point o = oCm.PointToClient(
                              new Point( Cursor.Position.X,
                                         Cursor.Position.Y +
                                            ufWellaRex.This.Cursor.Size.Height ) ) ;
                 tt.Show( ContentDescription( sys, iIdx, true ), oCm, o ) ; }
            else
               tt.Hide( oCm ) ; }

       e.DrawFocusRectangle() ;
     } // CmContentDrawItem()

   /// <summary>
   /// Tags the window handle as the system or process watch window once it exists.
   /// </summary>
   void ufWatchShown( object sender, EventArgs e )
     { WellaRex.SetUSERDATA( Handle, bWatchSys ? EUserData.WatchSys :
                                                   EUserData.WatchProc ) ; }

   /// <summary>
   /// Rebuilds the action flags from the four check boxes and the label text from their names
   /// joined with 、, e.g. "通知、メール送信". No action marks the label red; the command box is usable only
   /// with the command action.
   /// </summary>
   void SetExecute()
     { EWatchExe eNw = EWatchExe.None ;
       string s = null ;

       void hu( CheckBox cx, EWatchExe ex )
          { if ( ! cx.Checked )
               return ;
            eNw |= ex ;
            s += ( s == null ? cx.Text : "、" + cx.Text ) ; } // hu()

       hu( cxNotify, EWatchExe.Notify ) ;
       hu( cxCommand, EWatchExe.Command ) ;
       hu( cxMail, EWatchExe.Mail ) ;
       hu( cxShutdown, EWatchExe.Shutdown ) ;

       oWatchStg.Exe = eNw ;

       laExeL.ForeColor = ( eNw == EWatchExe.None ) ? erTbColor : laUnit.ForeColor ;
       
       laExe.Text = s ;

       tbCommand.Enabled = IsExe( EWatchExe.Command ) ;
     } // SetExecute()

   /// <summary>
   /// The sound choice is stored as a status level; "no sound" disables the sound file and preview
   /// controls.
   /// </summary>
   void cmSound_SelectedIndexChanged( object sender, EventArgs e )
     { if ( ! this.Enabled )
          return ;
       int i = cmSound.SelectedIndex ;
       if ( i < 0 )
          return ;
       oWatchStg.Sound = (EWatchSts) i ;
       bool bEnabled = ( i != 0 ) ;
       cmSoundFile.Enabled = bEnabled ;
       btSoundFile.Enabled = bEnabled ;
       SetLaExeL_Tooltip() ;
    } // cmSound_SelectedIndexChanged()

   /// <summary>
   /// Stores the chosen sound file and plays it when preview is on.
   /// </summary>
   void cmSoundFile_SelectedIndexChanged( object sender, EventArgs e )
     { if ( ! this.Enabled )
          return ;
       int i = cmSoundFile.SelectedIndex ;
       if ( i < 0 )
          return ;
       oWatchStg.SoundFile = Library.Sound.saSound[i] ;
       if ( ! oWatchStg.SoundMonitor )
          return ;
       ufWellaRex.SoundA.Play( i, false ) ;
     } // cmSoundFile_SelectedIndexChanged()

   /// <summary>
   /// Toggles preview: turning it off stops any sound, turning it on plays the selected file.
   /// </summary>
   void btSoundFile_Click( object sender, EventArgs e )
     { oWatchStg.SoundMonitor = ! oWatchStg.SoundMonitor ;
       SetBtSoundFile() ;
       if ( ! oWatchStg.SoundMonitor )
            ufWellaRex.SoundA.Stop() ;
       else
          { int i = cmSoundFile.SelectedIndex ;
            if ( i >= 0 )
               ufWellaRex.SoundA.Play( i, false ) ; }
     } // btSoundFile_Click()

   /// <summary>
   /// The text only toggles between empty and a space so the button repaints; btSoundFile_Paint
   /// draws the real glyph.
   /// </summary>
   internal void SetBtSoundFile() { btSoundFile.Text = ( btSoundFile.Text == "" ) ? " " : "" ; }

   /// <summary>
   /// Draws one of two glyph characters depending on the preview state, dimmed when the button is
   /// disabled.
   /// </summary>
   void btSoundFile_Paint( object sender, PaintEventArgs e )
     { string s = oWatchStg.SoundMonitor ? "\uE247" : "\uE246" ;
       e.Graphics.DrawString( s, btSoundFile.Font,
                                 ( btSoundFile.Enabled ) ? SystemBrushes.ControlText :
                                                           SystemBrushes.ControlDarkDark,
                              0, 2 ) ; }

   /// <summary>
   /// Once the form is enabled the choice is stored; the return option is updated in every case.
   /// </summary>
   void cmMinimize_SelectedIndexChanged( object sender, EventArgs e )
     { if ( this.Enabled )
          ReadMinimize() ;
       SetCxMinReturnEnabled() ;
     }

   /// <summary>
   /// Maps the combo index back to the enum, skipping value 3: index 3 is stored as 4 and index 4
   /// as 5.
   /// </summary>
   void ReadMinimize()
     { int i = cmMinimize.SelectedIndex ;
       if ( i < 0 ) return ;

       oWatchStg.MinReturn = cxMinReturn.Checked ;
       var eI = (EWatchSts) i ;
       oWatchStg.Minimize = eI <= EWatchSts.Meet ? eI :
                                                   (EWatchSts) ( (int) eI + 1 ) ; }

   /// <summary>
   /// The return option only makes sense when the window is restored at least when the condition is
   /// met.
   /// </summary>
   void SetCxMinReturnEnabled()
     { cxMinReturn.Enabled = ( oWatchStg.Minimize >= EWatchSts.Meet ) ;
       SetLaExeL_Tooltip() ; }

   void cxMinReturn_CheckedChanged( object sender, EventArgs e )
     { if ( ! this.Enabled )
          return ;
       ReadMinimize() ;
       SetLaExeL_Tooltip() ;
     } // cxMinReturn_CheckedChanged()

   /// <summary>
   /// Copies the status history; a clipboard failure is ignored.
   /// </summary>
   internal void CopyStatus()
     { try
          { Clipboard.SetText( this.StatusLog + "\r\n" ) ; }
       catch
          {} }

   /// <summary>
   /// A left click on the action label opens the action menu just below it.
   /// </summary>
   void laExe_MouseUp( object sender, MouseEventArgs e )
     { if ( e.Button != MouseButtons.Left )
          return ;
       ctExe.Show( laExe.PointToScreen( new Point( -1, laExe.Height - 2 ) ) ) ;
     } // laExe_MouseUp()

   /// <summary>
   /// Syncs the action menu with the form controls before it opens. On the first opening (the
   /// minimize item has no subitems yet) it tags the first four items with their check boxes, adds
   /// the minimize and sound submenus, and adds handlers: a click on a tagged item toggles its
   /// check box and keeps the menu open. Each opening then copies checked and enabled states from
   /// the controls.
   /// </summary>
   void ctExe_Opening( object sender, CancelEventArgs e )
     { void CheckedMenuItems( ToolStripMenuItem tsmi, ComboBox cm )
          { var ddis = tsmi.DropDownItems ;
            var cmis = cm.Items ;
            int idx = cm.SelectedIndex ;
            tsmi.Checked = ( idx != 0 ) ;
            for ( int n = 0 ; n < cmis.Count ; n++ )
               ( (ToolStripMenuItem) ddis[n] ).Checked = ( n == idx ) ;
          } // CheckedMenuItems()

       void AddMenuItems( ToolStripMenuItem tsmi, ComboBox cm, string sc )
          { var ddis = tsmi.DropDownItems ;
            var cmis = cm.Items ;
            for ( int n = 0 ; n < cmis.Count ; n++ )
               ddis.Add( string.Format( "{0}(&{1})", cmis[n], sc[n] ) ).Tag = n ;
            tsmi.DropDownItemClicked += ( sndr, ea ) =>
               { if ( ea.ClickedItem.Tag is int idx )
                    cm.SelectedIndex = idx ; } ;
          } // AddMenuItems()

       if ( ! tsmiMinimize.HasDropDownItems )
          { var tsmi = ctExe.Items ;
            for ( int i = 0 ; i < cxaExe.Length ; i++ )
               tsmi[i].Tag = cxaExe[i] ;
            bool bCanceClose = false ;
            ctExe.ItemClicked += ( sndr, ea ) =>
               { if ( ea.ClickedItem is ToolStripMenuItem o )
                    { if ( o.Tag is CheckBox cx )
                        { cx.Checked = !cx.Checked ;
                          o.Checked = cx.Checked ;
                          bCanceClose = true ; } } } ;
            // Cancels the close that follows a toggle, so several actions can be toggled in one
            // go.
            ctExe.Closing += ( sndr, ea ) =>
               { if ( bCanceClose )
                    { bCanceClose = false ;
                      if ( ea.CloseReason == ToolStripDropDownCloseReason.ItemClicked )
                         ea.Cancel = true ; } } ;

            AddMenuItems( tsmiMinimize, cmMinimize, "NCMST" ) ;
            tsmiMinimize.DropDownItems.Add( new ToolStripSeparator() ) ;
            tsmiMinimize.DropDownItems.Add( cxMinReturn.Text + "(&R)" ) ;
            AddMenuItems( tsmiSound, cmSound, "NCMRST" ) ;
          } // init

       bool bEnabled = cxNotify.Enabled ;
       for ( int i = 0 ; i < cxaExe.Length ; i++ )
           { CheckBox cx = cxaExe[i] ;
             var cmi = (ToolStripMenuItem) ctExe.Items[i] ;
             // Mail and shutdown items take the current check box text, which can change
             // (development mail text, main-form mode).
             if ( cx == cxMail  ||  cx == cxShutdown )
                 cmi.Text = cx.Text + "(&" + ( cx == cxMail ? "M" : "S" ) + ")" ;
             cmi.Checked = cx.Checked ;
             cmi.Enabled = bEnabled ; }
       tsmiMinimize.Enabled = cmMinimize.Enabled ;
       CheckedMenuItems( tsmiMinimize, cmMinimize ) ;
       var ddi = tsmiMinimize.DropDownItems ;
       // The last minimize subitem stands for the return option and mirrors its state.
       var mi = (ToolStripMenuItem) ddi[ddi.Count - 1] ;
       mi.Checked = cxMinReturn.Checked ; mi.Enabled = cxMinReturn.Enabled ;
       tsmiSound.Enabled = cmSound.Enabled ;
       CheckedMenuItems( tsmiSound, cmSound ) ;
     } // ctExe_Opening()

   /// <summary>
   /// Describes the minimize and sound settings in the action label's tooltip; empty when both are
   /// off.
   /// </summary>
   void SetLaExeL_Tooltip()
     { if ( cmMinimize.SelectedItem == null  ||  cmSound.SelectedItem == null )
           return ;
       bool n = ( cmMinimize.SelectedIndex == 0 ) ;
       string sMi = n ? null : cmMinimize.SelectedItem.ToString() ;
       bool n2 = ( cmSound.SelectedIndex == 0 ) ;
       string sSo = n2 ? null : cmSound.SelectedItem.ToString() ;

       bool bin = cxMinReturn.Enabled  &&  cxMinReturn.Checked ;
       string s = n ? null : sMi + "に通常表示に" + ( bin ? "し、" + cxMinReturn.Text
                                                          : "戻す" ) ;
       if ( ! n2 )
          s = s + ( s != null ? "\r\n" : null ) + sSo + "に音を出す" ;
       ttGeneral.SetToolTip( laExeL, s ) ;
     } // SetLaExeL_Tooltip()

   /// <summary>
   /// A checked mail or shutdown box whose text changes rebuilds the action label.
   /// </summary>
   void CxMailCxShutdownTextChanged( object sender, EventArgs e )
     { var cx = sender as CheckBox ;
       if ( cx == null || ! cx.Checked )
          return ;
       SetExecute() ;
     } // CxMailCxShutdownTextChanged()

   /// <summary>
   /// Sets the title to "&lt;name&gt; - 監視" plus 無効 when disabled or 中 while watching. The name is
   /// the system text, objTxt when given, or the process list. With no process left, or in a value
   /// watch without continue, the name already in the title is kept, so it still shows the targets
   /// at start.
   /// </summary>
   void SetText( string objTxt )
     { string n = null ;
       string s ;

       if ( bWatchSys )
          n = "システム" ;
       else if ( objTxt != null )
          n = objTxt ;
       else if ( ufWellaRex.loWatchProc.Count == 0 ||
                          ( eWatchState == EWatchState.Level && !oWatchStg.Continue ) )
             n = this.Text.Substring( 0, this.Text.IndexOf( " - " + "監視" ) ) ;
       else
          { ufWellaRex.seWatchProc.Wait() ;
            string sPj ;
            n = ObjectText( ufWellaRex.loWatchProc, out sPj ) ;
            ufWellaRex.seWatchProc.Release() ; }

       s = Disable ? "無効" :
                     eWatchState > EWatchState.Setting ? "中" :
                                                         null ;

       this.Text = n + " - " + "監視" + s ;
     } // SetText()
     
   /// <summary>
   /// Releases the process object only; the command keeps running if it hasn't exited.
   /// </summary>
   void DisposeCommand()
     { oCommand.Dispose() ;
       oCommand = null ;
     } // DisposeCommand()

   /// <summary>
   /// Shows the value under the mouse with its time, and the value at the cursor height in
   /// brackets. A NaN entry shows its separator text (or 区切り), and leaving the chart hides the
   /// tooltip it owns.
   /// </summary>
   void ChartMouseMove( Library.StripChartDbl chrt, EPos pos, int ix, Library.StripChartDbl.CData data, double y )
     { string ValTxt( double val )
          { string u = string.IsNullOrEmpty( UnitText ) ? null : " " + UnitText ;
            return ( double.IsNaN( val ) ? "-" : CoefValue( val ) ) + u ; } // ValTxt()

       if ( chrt.DataCount == 0 )
          return ;

       string s = null ;
       Control cn = chrt.cntrl ;
       switch ( pos )
          { case EPos.Value :
               double v0 = data.Value0 ;
               if ( Double.IsNaN( v0 ) )
                  { var cData = (CSCDataTag) data.Tag ;
                    bool bTag = ( cData.Sep != EChartSep.None ) ;
                    s = ( bTag ? cData.Info : "区切り" ) + " (" + ValTxt( y ) + ")\r\n" +
                        TimeText( data ) ; }
               else
                  s = ValTxt( v0 ) + " (" + ValTxt( y ) + ")\r\n" +
                        TimeText( data ) ;
               break ;

            case EPos.Leave :
               if ( TipA.oOwner == null && TipA.oOwnerLast == cn )
                   TipA.Hide() ;
               break ;

            default :
               break ; } // switch

       if ( s == null )
          return ;

       ShowTipValue( chrt.cntrl, s ) ;
     } // ChartMouseMove()

   /// <summary>
   /// The mouse handler is attached only when chart values are to be shown.
   /// </summary>
   internal void SetChartMouseMove()
     { chart.OnMouseMove = eShowChartValue == EShowChartValue.None ? null :
                                                                     ChartMouseMove ; }

   /// <summary>
   /// Builds the unit choices and divisors from the content's base unit. For example "B" offers B,
   /// KB (1024), MB, GB and TB; "page" also offers KB with divisor 1/4, so 10 pages show as 40 KB.
   /// A delta content gets the same units again with "/s". Units without a list show a fixed label
   /// and switch the coefficient off.
   /// </summary>
   void SetViewUnit( int idx )
     { string u = UnitString( bWatchSys, oWatchStg.Watch, out bDelta ) ;

       string[] saU = null ;
       if ( u == "" )
          { daUnitCoef = new[] { 1.0, 1000, 1e6, 1e9, 1e12, 1e15, 1e18 } ;
            saU = new string[] { "", "x1E3", "x1E6", "x1E9", "x1E12", "x1E15", "x1E18" } ; }
       else if ( u == "%" )
          { daUnitCoef = new[] { 1.0, .1 } ;
            saU = new string[] { "%", "‰" } ; }
       else if ( u == "B" )
          { daUnitCoef = new[] { 1.0, 1024, 1024 * 1024, 1024 * 1024 * 1024, 1024.0 * 1024 * 1024 * 1024 } ;
            saU = new string[] { "B", "KB", "MB", "GB", "TB" } ; }
       else if ( u == "B/s" )
          { daUnitCoef = new[] { 1.0, 1024, 1024 * 1024, 1024 * 1024 * 1024, 1024.0 * 1024 * 1024 * 1024 } ;
            saU = new string[] { "B/s", "KB/s", "MB/s", "GB/s", "TB/s" } ; }
       else if ( u == "KB" )
          { daUnitCoef = new[] { 1.0, 1024, 1024 * 1024, 1024 * 1024 * 1024 } ;
            saU = new string[] { "KB", "MB", "GB", "TB" } ; }
       else if ( u == "日:時:分:秒" )
          { daUnitCoef = new[] { 1.0, 1, 60, 60 * 60, 60 * 60 * 24 } ;
            saU = new string[] { "日:時:分:秒", "秒", "分", "時間", "日" } ; }
       else if ( u == "page" )
          { daUnitCoef = new[] { 1.0, 1024, 1024 * 1024, 1024 * 1024 * 1024, 1 / 4.0, 256, 256 * 1024, 256 * 1024 * 1024 } ;
            saU = new string[] { u, "K " + u, "M " + u, "G " + u, "KB", "MB", "GB", "TB" } ; }

       bCoef = ( saU != null ) ;

       if ( bCoef )
          { cmUnit.Items.Clear() ;
            cmUnit.Items.AddRange( saU ) ;
            if ( bDelta ) // ＋/s、-/sも。
               { for ( int i = 0 ; i < saU.Length ; i++ )
                    saU[i] += "/s" ;
                 cmUnit.Items.AddRange( saU ) ; }
            // During construction the saved unit is restored; a later content change starts at the
            // first unit.
            cmUnit.SelectedIndex = bReproduce ? oWatchStg.UnitCoef : 0 ; }
       else
          { laUnit.Text = u ;
            oWatchStg.UnitCoef = 0 ; }

       laUnit.Visible = ! bCoef ;
       cmUnit.Visible = bCoef ;
       SetUnit() ;
     } // SetViewUnit()

   /// <summary>
   /// Formats a base-unit value for display. Without a coefficient it uses the content format
   /// (TimeSpan values built from seconds, null above the TimeSpan range); with one it divides and
   /// shows two decimals.
   /// </summary>
   string CoefValue( double d )
     { return oWatchStg.UnitCoef == 0 ?
                 ( ( curValueType is TimeSpan ) ?
                      ( d > TimeSpan.MaxValue.TotalSeconds ?
                           null :
                           TimeSpan.FromSeconds( d ).ToString( sValueFmt ) ) :
                      d.ToString( sValueFmt ) ) :
                ( d / dUnitCoef ).ToString( "#,0.00" ) ;
     } // CoefValue()

   /// <summary>
   /// Stores the chosen unit, recomputes the divisor and reformats the current value, the scale
   /// bounds and the level in the new unit.
   /// </summary>
   void CmUnitSelectedIndexChanged( object sender, EventArgs e )
     { int i = cmUnit.SelectedIndex ;
       if ( i < 0 ) return ;

       oWatchStg.UnitCoef = i ;

       SetUnit() ;

       sValueFmt = ( i == 0 ) ? WatchValueFormat( oWatchStg.Watch, bWatchSys ) :
                                "#,0.00" ;
       if ( curValue != null )
          laCurrent.Text = CoefValue( curValueDbl ) ;
       SetTbNumText( tbScaleMax, CoefValue( chart.ScaleMax ) ) ;
       SetTbNumText( tbScaleMin, CoefValue( chart.ScaleMin ) ) ;
       if ( chart.Level != null )
          SetTbNumText( tbLevel, CoefValue( (double)chart.Level ) ) ;
     } // CmUnitSelectedIndexChanged()

   /// <summary>
   /// Sets the text without tbNumTextChanged, so the new text isn't parsed again.
   /// </summary>
   void SetTbNumText( TextBox tb, string txt )
     { tb.TextChanged -= tbNumTextChanged ;
       tb.Text = txt ;
       tb.TextChanged += tbNumTextChanged ; }

   /// <summary>
   /// Owner-draw for cmScale: plain text, gray when disabled.
   /// </summary>
   internal static void ComboBoxDrawItem( object sender, DrawItemEventArgs e )
     { var cm = (ComboBox)sender ;
       e.DrawBackground() ;
       string s = e.Index < 0 ? null :
                                (string) cm.Items[e.Index] ;
       Color oCr = ( e.State & DrawItemState.Disabled ) == 0 ? e.ForeColor :
                                                               Color.Gray ;
       TextRenderer.DrawText( e.Graphics, s, e.Font, e.Bounds.Location, oCr ) ;
       e.DrawFocusRectangle() ;
     } // ComboBoxDrawItem()

   /// <summary>
   /// In the open list of a delta content, the per-second second half of the entries gets the main
   /// form's per-second brush as background; the selected entry and other cases use the normal
   /// background.
   /// </summary>
   void cmUnitDrawItem( object sender, DrawItemEventArgs e )
     { bool Is( DrawItemState s ) => ( e.State & s ) == s ;
       int idx = e.Index ;
       Graphics g = e.Graphics ;
       if ( ! cmUnit.DroppedDown
             || Is( DrawItemState.Selected )
             || ! bDelta
             || idx < cmUnit.Items.Count / 2 )
          e.DrawBackground() ;
       else g.FillRectangle( ufWellaRex.coUnitPsBrush, e.Bounds ) ;

       string s = idx < 0 ? null :
                            (string) cmUnit.Items[idx] ;
       Color oCr = Is( DrawItemState.Disabled ) ? Color.Gray : e.ForeColor ;
       TextRenderer.DrawText( g, s, e.Font, e.Bounds.Location, oCr ) ;
       e.DrawFocusRectangle() ;
     } // cmUnitDrawItem()

   /// <summary>
   /// Description of a content. System: the text (or the name when the text is empty) with the unit
   /// in brackets. Process: the column tooltip; with unit false the first bracketed part is
   /// removed, so "Memory [KB]" becomes "Memory".
   /// </summary>
   internal static string ContentDescription( bool bSys, int idx, bool unit )
     { string ret ;
       if ( bSys )
          { string[] sa = ufWellaRex.saaContentSys[idx] ;
            string sU = sa[1] ;
            string sT = sa[2] ;
            if ( sT.Length == 0 )
               sT = sa[0] ;
            ret = ! unit || sU.Length != 0 ? sT + " [" + sU + "]" :
                                             sT ; }
       else
          { ret = ufWellaRex.oaNumColumn[idx].ToolTipText ;
            if ( ! unit )
               { int iL = ret.Length ;
                 if ( iL > 3 )
                    { int i = ret.IndexOf( '[' ) ;
                      if ( i >= 0 && i < iL - 2 )
                          { int j = ret.IndexOf( ']', i + 1 ) ;
                            if ( j >= 0 )
                                { ret = ret.Substring( 0, i ).TrimEnd( ' ' ) + ret.Substring( j + 1 ).TrimStart( ' ' ) ; } } } } }

       return ret ;
     } // ContentDescription()

   /// <summary>
   /// An index inside the divisor array uses that divisor; a higher index is a per-second entry of
   /// a delta content, whose divisor is scaled by the interval. For B/s (5 entries, 10 items) index
   /// 6 gives 1024 × 500 / 1000 = 512 at a 500 ms interval, so the per-interval delta shows as KB
   /// per second.
   /// </summary>
   void SetUnit()
     { double[] u = daUnitCoef ;

       if ( bCoef )
          { int idx = oWatchStg.UnitCoef ;
            int iCount = cmUnit.Items.Count ;
            if ( idx < u.Length )
               dUnitCoef = u[idx] ;
            else
                 { int i = idx - iCount /2 ;
                   dUnitCoef = u[i] * dataLastInterval / 1000 ; }
            UnitText = cmUnit.Items[idx].ToString() ; }
       else
          { dUnitCoef = 1 ;
            UnitText = laUnit.Text ; }
     } // SetUnit()

   /// <summary>
   /// Passes a new update interval to both watch forms that are in use. A per-second unit depends
   /// on the interval, so its divisor is recomputed, the chart data from the old interval is
   /// cleared, and the scale texts are read again after the next sample.
   /// </summary>
   internal static void UpdateViewIntervalChanged( int intvl )
     { foreach ( ufWatch oW in new ufWatch[] { ufWellaRex.oWatchProc, ufWellaRex.oWatchSys } )
          { if ( oW != null && ! oW.Disable )
               { oW.SetChartTooltip() ;
                 oW.dataLastInterval = intvl ;
                 if ( oW.bCoef && oW.oWatchStg.UnitCoef >= oW.daUnitCoef.Length )
                   { oW.bReadScaleTextIf = true ;
                     oW.chart.Clear( true, false, false, true ) ;
                     oW.SetUnit() ; } } } } // UpdateViewIntervalChanged()

   /// <summary>
   /// Tooltip for the content combo box: for system contents the name with the description on a
   /// second line; for process contents the description without its unit.
   /// </summary>
   internal static string ContentTip( bool bSys, int idx )
     { string sc ;
       if ( bSys )
          { string[] ssT = ufWellaRex.saaContentSys[idx] ;
            string sD = ssT[0] ;
            string sU = ssT[2] ;
            sc = sU.Length == 0 ? sD : sD + "\r\n" + sU ; }
       else
          sc = ContentDescription( bSys, idx, false ) ;
       return sc ;
     } // ContentTip()

   /// <summary>
   /// When DPI scaling is on, resizes the tabs, aligns label widths to the first input column of
   /// each tab, and stretches the chart and action label to the right edge of cmUnit.
   /// </summary>
   void SetForDpiScaleIf()
     { if ( ! WellaRex.DpiScaling )
          return ;

       taWatch.ItemSize = new Size( DpiScl( 75 ),  DpiScl( 20 ) ) ;
       laCurrent.Width = tbScaleMax.Width ;
       laExe.Size = new Size( cmUnit.Right - laExe.Left, DpiScl( 22 ) ) ;
       tbMailTo.Width = tbMailFrom.Width ;

       Label[] aLa = new Label[] { laObjectL, laWatchL, laCurrentL, laScaleL, laLevelL,
                                   laExeL, laContinueL } ;
       int iWidth = tbLevel.Left - laLevelL.Left ;
       foreach ( Label la in aLa )
          la.Width = iWidth ;

       Label[] aLa2 = new Label[] { laServerL, laConnectL, laCredentialL, laUserL, laPassL,
                                    laMailFromL, laMailToL, laBodyL } ;
       iWidth = tbServer.Left - laServerL.Left ;
       foreach ( Label la in aLa2 )
          la.Width = iWidth ;

      pnChart.Width = cmUnit.Right - pnChart.Left ;
      Invalidate() ;
     } // SetForDpiScaleIf()

   /// <summary>
   /// Releases the designer components and the SMTP client.
   /// </summary>
   protected override void Dispose( bool disposing )
     { if ( disposing && ( components != null ) ) // bool disposing: true ならマネージドリソースとアンマネージド リソースの両方を破棄し、false ならアンマネージド リソースだけを破棄します。
          { components.Dispose() ;

            if ( oSmtpClient != null )
               oSmtpClient.Dispose() ; }
       base.Dispose( disposing ) ;
     } // Dispose()

   /// <summary>
   /// Designer layout: creates and places the controls and wires their handlers. It leaves the form
   /// disabled, which the constructor relies on while filling the controls, and turns on KeyPreview
   /// for ufWatchKeyDown.
   /// </summary>
   void InitializeComponent()
     { components = new System.ComponentModel.Container() ;
       cmProc = new ComboBox() ;
       laWatchL = new Label() ;
       btWatch = new Button() ;
       laLevelL = new Label() ;
       tbCommand = new TextBox() ;
       laStatus = new Label() ;
       rbOver = new RadioButton() ;
       rbUnder = new RadioButton() ;
       laCurrentL = new Label() ;
       laCurrent = new Label() ;
       cxChart = new CheckBox() ;
       pnChart = new Panel() ;
       pnOverUnder = new Panel() ;
       tbScaleMax = new TextBox() ;
       tbScaleMin = new TextBox() ;
       tbLevel = new TextBox() ;
       laUnit = new Label() ;
       laObjectL = new Label() ;
       laObject = new Label() ;
       cxWatchExit = new CheckBox() ;
       cmScale = new ComboBox() ;
       laScaleL = new Label() ;
       ttGeneral = new ToolTip( components ) ;
       cxShutdown = new CheckBox() ;
       tbPass = new TextBox() ;
       tbMailTo = new TextBox() ;
       cxMinReturn = new CheckBox() ;
       btSoundFile = new Button() ;
       tbMailFrom = new TextBox() ;
       laExeL = new Label() ;
       cxContinue = new CheckBox() ;
       laContinueL = new Label() ;
       taWatch = new TabControl() ;
       tpWatch = new TabPage() ;
       laExe = new Label() ;
       cmSys = new ComboBox() ;
       cmUnit = new ComboBox() ;
       tpExecute = new TabPage() ;
       grSound = new GroupBox() ;
       cmSound = new ComboBox() ;
       cmSoundFile = new ComboBox() ;
       grMinimize = new GroupBox() ;
       cmMinimize = new ComboBox() ;
       grExecute = new GroupBox() ;
       cxNotify = new CheckBox() ;
       cxMail = new CheckBox() ;
       laCommand = new Label() ;
       cxCommand = new CheckBox() ;
       laExecute = new Label() ;
       tpMail = new TabPage() ;
       rbCreSystem = new RadioButton() ;
       rbCreAnony = new RadioButton() ;
       cmBody = new ComboBox() ;
       rbCreUser = new RadioButton() ;
       tbPort = new TextBox() ;
       laPortL = new Label() ;
       tbUser = new TextBox() ;
       tbServer = new TextBox() ;
       laMail = new Label() ;
       cxUseTls = new CheckBox() ;
       laMailFromL = new Label() ;
       laBodyL = new Label() ;
       laCredentialL = new Label() ;
       laConnectL = new Label() ;
       laMailToL = new Label() ;
       laPassL = new Label() ;
       laUserL = new Label() ;
       laServerL = new Label() ;
       ctExe = new ContextMenuStrip( components ) ;
       tsmiNotify = new ToolStripMenuItem() ;
       tsmiCommand = new ToolStripMenuItem() ;
       tsmiMail = new ToolStripMenuItem() ;
       tsmiShutdown = new ToolStripMenuItem() ;
       tss00 = new ToolStripSeparator() ;
       tsmiMinimize = new ToolStripMenuItem() ;
       tsmiSound = new ToolStripMenuItem() ;
       pnOverUnder.SuspendLayout() ;
       taWatch.SuspendLayout() ;
       tpWatch.SuspendLayout() ;
       tpExecute.SuspendLayout() ;
       grSound.SuspendLayout() ;
       grMinimize.SuspendLayout() ;
       grExecute.SuspendLayout() ;
       tpMail.SuspendLayout() ;
       ctExe.SuspendLayout() ;
       SuspendLayout() ;
       // 
       // cmProc
       // 
       cmProc.DrawMode = DrawMode.OwnerDrawFixed ;
       cmProc.DropDownHeight = 287 ;
       cmProc.DropDownStyle = ComboBoxStyle.DropDownList ;
       cmProc.IntegralHeight = false ;
       cmProc.Location = new Point( 163, 28 ) ;
       cmProc.Margin = new Padding( 3, 4, 3, 4 ) ;
       cmProc.MaxDropDownItems = 16 ;
       cmProc.Name = "cmProc" ;
       cmProc.Size = new Size( 152, 24 ) ;
       cmProc.TabIndex = 6 ;
       cmProc.DrawItem += CmWatchDrawItem ;
       cmProc.SelectedIndexChanged += CmWatchSelectedIndexChanged ;
       // 
       // laWatchL
       // 
       laWatchL.Location = new Point( 5, 31 ) ;
       laWatchL.Margin = new Padding( 0, 0, 3, 0 ) ;
       laWatchL.Name = "laWatchL" ;
       laWatchL.Size = new Size( 55, 15 ) ;
       laWatchL.TabIndex = 2 ;
       laWatchL.Text = "内容" ;
       laWatchL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // btWatch
       // 
       btWatch.Anchor = AnchorStyles.Bottom ;
       btWatch.AutoSize = true ;
       btWatch.Location = new Point( 126, 230 ) ;
       btWatch.Name = "btWatch" ;
       btWatch.Size = new Size( 65, 25 ) ;
       btWatch.TabIndex = 0 ;
       btWatch.Text = "監視開始" ;
       btWatch.UseVisualStyleBackColor = true ;
       btWatch.Click += btWatchClick ;
       // 
       // laLevelL
       // 
       laLevelL.Anchor = AnchorStyles.Bottom | AnchorStyles.Left ;
       laLevelL.Location = new Point( 5, 162 ) ;
       laLevelL.Margin = new Padding( 0, 0, 3, 0 ) ;
       laLevelL.Name = "laLevelL" ;
       laLevelL.Size = new Size( 55, 15 ) ;
       laLevelL.TabIndex = 17 ;
       laLevelL.Text = "レベル" ;
       laLevelL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // tbCommand
       // 
       tbCommand.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right ;
       tbCommand.Location = new Point( 8, 39 ) ;
       tbCommand.MaxLength = 256 ;
       tbCommand.Name = "tbCommand" ;
       tbCommand.Size = new Size( 292, 23 ) ;
       tbCommand.TabIndex = 3 ;
       ttGeneral.SetToolTip( tbCommand, "・ ファイルのパスにスペースを含む場合は \" で括ります。\r\n・ コンソール・アプリの場合、先頭に : を付けるとウインドウが開く\r\n   のを抑止します。\r\n・ 実行可能でない一般のファイルを指定した場合、そのファイル\r\n   を関連するアプリで開こうとします。\r\n・ 環境変数 PATH,  PATHEXT が有効ですが、安全で確実\r\n   な絶対パスで指定することを勧めます。\r\n" ) ;
       // 
       // laStatus
       // 
       laStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right ;
       laStatus.AutoEllipsis = true ;
       laStatus.Location = new Point( 3, 3 ) ;
       laStatus.Margin = new Padding( 0, 0, 3, 0 ) ;
       laStatus.Name = "laStatus" ;
       laStatus.Padding = new Padding( 3 ) ;
       laStatus.Size = new Size( 320, 21 ) ;
       laStatus.TabIndex = 0 ;
       laStatus.Text = "監視を設定します。" ;
       // 
       // rbOver
       // 
       rbOver.AutoSize = true ;
       rbOver.Location = new Point( 3, 3 ) ;
       rbOver.Name = "rbOver" ;
       rbOver.Padding = new Padding( 3, 0, 0, 0 ) ;
       rbOver.Size = new Size( 52, 19 ) ;
       rbOver.TabIndex = 0 ;
       rbOver.Text = "以上" ;
       rbOver.UseVisualStyleBackColor = true ;
       rbOver.CheckedChanged += rbOverUnderCheckedChanged ;
       // 
       // rbUnder
       // 
       rbUnder.AutoSize = true ;
       rbUnder.Location = new Point( 57, 3 ) ;
       rbUnder.Name = "rbUnder" ;
       rbUnder.Padding = new Padding( 3, 0, 0, 0 ) ;
       rbUnder.Size = new Size( 52, 19 ) ;
       rbUnder.TabIndex = 1 ;
       rbUnder.Text = "以下" ;
       rbUnder.UseVisualStyleBackColor = true ;
       rbUnder.CheckedChanged += rbOverUnderCheckedChanged ;
       // 
       // laCurrentL
       // 
       laCurrentL.Location = new Point( 5, 59 ) ;
       laCurrentL.Margin = new Padding( 0, 0, 3, 0 ) ;
       laCurrentL.Name = "laCurrentL" ;
       laCurrentL.Size = new Size( 55, 15 ) ;
       laCurrentL.TabIndex = 7 ;
       laCurrentL.Text = "現在値" ;
       laCurrentL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // laCurrent
       // 
       laCurrent.AutoEllipsis = true ;
       laCurrent.Location = new Point( 64, 58 ) ;
       laCurrent.Margin = new Padding( 0, 3, 0, 3 ) ;
       laCurrent.Name = "laCurrent" ;
       laCurrent.Size = new Size( 140, 16 ) ;
       laCurrent.TabIndex = 8 ;
       laCurrent.Text = "1,234,567,890" ;
       laCurrent.TextAlign = ContentAlignment.TopRight ;
       // 
       // cxChart
       // 
       cxChart.AutoSize = true ;
       cxChart.Checked = true ;
       cxChart.CheckState = CheckState.Checked ;
       cxChart.Location = new Point( 8, 83 ) ;
       cxChart.Name = "cxChart" ;
       cxChart.Size = new Size( 51, 19 ) ;
       cxChart.TabIndex = 11 ;
       cxChart.Text = "グラフ" ;
       cxChart.UseVisualStyleBackColor = true ;
       cxChart.CheckedChanged += cxChartCheckedChanged ;
       // 
       // pnChart
       // 
       pnChart.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right ;
       pnChart.Location = new Point( 207, 80 ) ;
       pnChart.Name = "pnChart" ;
       pnChart.Size = new Size( 107, 75 ) ;
       pnChart.TabIndex = 16 ;
       pnChart.SizeChanged += pnChartSizeChanged ;
       pnChart.Paint += pnChartPaint ;
       // 
       // pnOverUnder
       // 
       pnOverUnder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left ;
       pnOverUnder.AutoSize = true ;
       pnOverUnder.AutoSizeMode = AutoSizeMode.GrowAndShrink ;
       pnOverUnder.Controls.Add( rbUnder ) ;
       pnOverUnder.Controls.Add( rbOver ) ;
       pnOverUnder.Location = new Point( 206, 157 ) ;
       pnOverUnder.Margin = new Padding( 0 ) ;
       pnOverUnder.Name = "pnOverUnder" ;
       pnOverUnder.Size = new Size( 112, 25 ) ;
       pnOverUnder.TabIndex = 19 ;
       // 
       // tbScaleMax
       // 
       tbScaleMax.Location = new Point( 64, 80 ) ;
       tbScaleMax.Margin = new Padding( 3, 3, 1, 0 ) ;
       tbScaleMax.MaxLength = 128 ;
       tbScaleMax.Name = "tbScaleMax" ;
       tbScaleMax.Size = new Size( 138, 23 ) ;
       tbScaleMax.TabIndex = 12 ;
       tbScaleMax.Text = "100" ;
       tbScaleMax.TextAlign = HorizontalAlignment.Right ;
       ttGeneral.SetToolTip( tbScaleMax, "先頭に次の 1 文字入力で値を転記します。\r\nc 現在値、m 値の最小、n 値の最大、\r\ns スケール最小、t スケール最大。\r\n大文字ではマージンを加えた値を転記します。" ) ;
       tbScaleMax.TextChanged += tbNumTextChanged ;
       // 
       // tbScaleMin
       // 
       tbScaleMin.Anchor = AnchorStyles.Bottom | AnchorStyles.Left ;
       tbScaleMin.Location = new Point( 64, 132 ) ;
       tbScaleMin.Margin = new Padding( 3, 0, 1, 3 ) ;
       tbScaleMin.MaxLength = 128 ;
       tbScaleMin.Name = "tbScaleMin" ;
       tbScaleMin.Size = new Size( 138, 23 ) ;
       tbScaleMin.TabIndex = 15 ;
       tbScaleMin.Text = "0" ;
       tbScaleMin.TextAlign = HorizontalAlignment.Right ;
       ttGeneral.SetToolTip( tbScaleMin, "先頭に次の 1 文字入力で値を転記します。\r\nc 現在値、m 値の最小、n 値の最大、\r\ns スケール最小、t スケール最大。\r\n大文字ではマージンを加えた値を転記します。" ) ;
       tbScaleMin.TextChanged += tbNumTextChanged ;
       // 
       // tbLevel
       // 
       tbLevel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left ;
       tbLevel.Location = new Point( 64, 158 ) ;
       tbLevel.MaxLength = 128 ;
       tbLevel.Name = "tbLevel" ;
       tbLevel.Size = new Size( 138, 23 ) ;
       tbLevel.TabIndex = 18 ;
       tbLevel.Text = "1,234,567,890" ;
       tbLevel.TextAlign = HorizontalAlignment.Right ;
       ttGeneral.SetToolTip( tbLevel, "先頭に c 入力で現在値を転記します。グラフ設定\r\n時は m 値の最小、n 値の最大、s スケール最小、\r\nt スケール最大 を転記します。\r\n大文字ではマージンを加えた値を転記します。" ) ;
       tbLevel.TextChanged += tbNumTextChanged ;
       // 
       // laUnit
       // 
       laUnit.AutoSize = true ;
       laUnit.Location = new Point( 204, 58 ) ;
       laUnit.Margin = new Padding( 0, 0, 3, 0 ) ;
       laUnit.Name = "laUnit" ;
       laUnit.Size = new Size( 23, 15 ) ;
       laUnit.TabIndex = 9 ;
       laUnit.Text = "KB" ;
       // 
       // laObjectL
       // 
       laObjectL.Location = new Point( 5, 9 ) ;
       laObjectL.Margin = new Padding( 0, 0, 3, 0 ) ;
       laObjectL.Name = "laObjectL" ;
       laObjectL.Size = new Size( 55, 15 ) ;
       laObjectL.TabIndex = 0 ;
       laObjectL.Text = "対象" ;
       laObjectL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // laObject
       // 
       laObject.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right ;
       laObject.AutoEllipsis = true ;
       laObject.Location = new Point( 62, 8 ) ;
       laObject.Margin = new Padding( 0, 3, 0, 3 ) ;
       laObject.Name = "laObject" ;
       laObject.Size = new Size( 253, 16 ) ;
       laObject.TabIndex = 1 ;
       laObject.Text = "1234 notepad, 2345 abc" ;
       // 
       // cxWatchExit
       // 
       cxWatchExit.AutoSize = true ;
       cxWatchExit.Location = new Point( 64, 30 ) ;
       cxWatchExit.Name = "cxWatchExit" ;
       cxWatchExit.Size = new Size( 74, 19 ) ;
       cxWatchExit.TabIndex = 4 ;
       cxWatchExit.Text = "対象終了" ;
       cxWatchExit.UseVisualStyleBackColor = true ;
       cxWatchExit.CheckedChanged += cxWatchExitCheckedChanged ;
       // 
       // cmScale
       // 
       cmScale.Anchor = AnchorStyles.Left ;
       cmScale.DrawMode = DrawMode.OwnerDrawFixed ;
       cmScale.DropDownStyle = ComboBoxStyle.DropDownList ;
       cmScale.Location = new Point( 64, 106 ) ;
       cmScale.Margin = new Padding( 3, 4, 3, 4 ) ;
       cmScale.Name = "cmScale" ;
       cmScale.Size = new Size( 138, 24 ) ;
       cmScale.TabIndex = 14 ;
       cmScale.SelectedIndexChanged += cmScaleSelectedIndexChanged ;
       // 
       // laScaleL
       // 
       laScaleL.Anchor = AnchorStyles.Left ;
       laScaleL.Location = new Point( 5, 109 ) ;
       laScaleL.Margin = new Padding( 0, 0, 3, 0 ) ;
       laScaleL.Name = "laScaleL" ;
       laScaleL.Size = new Size( 55, 15 ) ;
       laScaleL.TabIndex = 13 ;
       laScaleL.Text = "スケール" ;
       laScaleL.TextAlign = ContentAlignment.TopCenter ;
       laScaleL.DoubleClick += laScaleL_DoubleClick ;
       // 
       // ttGeneral
       // 
       ttGeneral.AutoPopDelay = 10000 ;
       ttGeneral.InitialDelay = 500 ;
       ttGeneral.ReshowDelay = 100 ;
       ttGeneral.ShowAlways = true ;
       // 
       // cxShutdown
       // 
       cxShutdown.AutoSize = true ;
       cxShutdown.Location = new Point( 234, 18 ) ;
       cxShutdown.Name = "cxShutdown" ;
       cxShutdown.Size = new Size( 71, 19 ) ;
       cxShutdown.TabIndex = 5 ;
       cxShutdown.Text = "スタンバイ" ;
       ttGeneral.SetToolTip( cxShutdown, "・ 動作は、本体で設定します。\r\n・ 他の項目と同時に設定した場合は、\r\n   他の項目が終了してから実行します。" ) ;
       cxShutdown.UseVisualStyleBackColor = true ;
       cxShutdown.CheckedChanged += cxExeCheckedChanged ;
       cxShutdown.TextChanged += CxMailCxShutdownTextChanged ;
       // 
       // tbPass
       // 
       tbPass.Location = new Point( 73, 145 ) ;
       tbPass.Margin = new Padding( 2 ) ;
       tbPass.MaxLength = 128 ;
       tbPass.Name = "tbPass" ;
       tbPass.PasswordChar = '*' ;
       tbPass.Size = new Size( 241, 23 ) ;
       tbPass.TabIndex = 14 ;
       ttGeneral.SetToolTip( tbPass, "ダブル・クリックで表示を切り替えます。" ) ;
       tbPass.DoubleClick += tbPassDoubleClick ;
       // 
       // tbMailTo
       // 
       tbMailTo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right ;
       tbMailTo.Location = new Point( 73, 199 ) ;
       tbMailTo.Margin = new Padding( 2 ) ;
       tbMailTo.MaxLength = 512 ;
       tbMailTo.Name = "tbMailTo" ;
       tbMailTo.Size = new Size( 241, 23 ) ;
       tbMailTo.TabIndex = 18 ;
       ttGeneral.SetToolTip( tbMailTo, "複数の場合は , で区切ります。\r\n; 以降は Bcc で配信します。" ) ;
       // 
       // cxMinReturn
       // 
       cxMinReturn.AutoSize = true ;
       cxMinReturn.Location = new Point( 194, 21 ) ;
       cxMinReturn.Name = "cxMinReturn" ;
       cxMinReturn.Size = new Size( 106, 19 ) ;
       cxMinReturn.TabIndex = 1 ;
       cxMinReturn.Text = "条件外時は戻す" ;
       ttGeneral.SetToolTip( cxMinReturn, "条件になって通常表示にした後に\r\n条件外に戻った時、最小化します。" ) ;
       cxMinReturn.UseVisualStyleBackColor = true ;
       cxMinReturn.CheckedChanged += cxMinReturn_CheckedChanged ;
       // 
       // btSoundFile
       // 
       btSoundFile.Font = new Font( "Yu Gothic UI", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte)128 ) ;
       btSoundFile.Location = new Point( 243, 46 ) ;
       btSoundFile.Name = "btSoundFile" ;
       btSoundFile.Size = new Size( 25, 25 ) ;
       btSoundFile.TabIndex = 2 ;
       ttGeneral.SetToolTip( btSoundFile, "事前確認切替" ) ;
       btSoundFile.UseVisualStyleBackColor = false ;
       btSoundFile.Click += btSoundFile_Click ;
       btSoundFile.Paint += btSoundFile_Paint ;
       // 
       // tbMailFrom
       // 
       tbMailFrom.Location = new Point( 73, 172 ) ;
       tbMailFrom.Margin = new Padding( 2 ) ;
       tbMailFrom.MaxLength = 128 ;
       tbMailFrom.Name = "tbMailFrom" ;
       tbMailFrom.Size = new Size( 241, 23 ) ;
       tbMailFrom.TabIndex = 16 ;
       ttGeneral.SetToolTip( tbMailFrom, "指定がない場合、既定の値を割り当てます。\r\n但し、SMTP サーバによっては、期待する値でない場合\r\nエラーとすることがあるため指定することを強く勧めます。" ) ;
       // 
       // laExeL
       // 
       laExeL.Anchor = AnchorStyles.Bottom | AnchorStyles.Left ;
       laExeL.Location = new Point( 5, 188 ) ;
       laExeL.Margin = new Padding( 0, 0, 3, 0 ) ;
       laExeL.Name = "laExeL" ;
       laExeL.Size = new Size( 55, 15 ) ;
       laExeL.TabIndex = 20 ;
       laExeL.Text = "動作" ;
       laExeL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // cxContinue
       // 
       cxContinue.Anchor = AnchorStyles.Bottom | AnchorStyles.Left ;
       cxContinue.AutoSize = true ;
       cxContinue.Location = new Point( 64, 209 ) ;
       cxContinue.Name = "cxContinue" ;
       cxContinue.Size = new Size( 230, 19 ) ;
       cxContinue.TabIndex = 23 ;
       cxContinue.Text = "平均して対象の一部が終了しても継続する" ;
       cxContinue.UseVisualStyleBackColor = true ;
       cxContinue.CheckedChanged += cxContinueCheckedChanged ;
       // 
       // laContinueL
       // 
       laContinueL.Anchor = AnchorStyles.Bottom | AnchorStyles.Left ;
       laContinueL.Location = new Point( 5, 210 ) ;
       laContinueL.Margin = new Padding( 0, 0, 3, 0 ) ;
       laContinueL.Name = "laContinueL" ;
       laContinueL.Size = new Size( 55, 15 ) ;
       laContinueL.TabIndex = 22 ;
       laContinueL.Text = "継続" ;
       laContinueL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // taWatch
       // 
       taWatch.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right ;
       taWatch.Controls.Add( tpWatch ) ;
       taWatch.Controls.Add( tpExecute ) ;
       taWatch.Controls.Add( tpMail ) ;
       taWatch.ItemSize = new Size( 75, 20 ) ;
       taWatch.Location = new Point( 0, 28 ) ;
       taWatch.Name = "taWatch" ;
       taWatch.SelectedIndex = 0 ;
       taWatch.Size = new Size( 328, 285 ) ;
       taWatch.SizeMode = TabSizeMode.Fixed ;
       taWatch.TabIndex = 1 ;
       // 
       // tpWatch
       // 
       tpWatch.Controls.Add( tbScaleMax ) ;
       tpWatch.Controls.Add( laExe ) ;
       tpWatch.Controls.Add( laUnit ) ;
       tpWatch.Controls.Add( cxContinue ) ;
       tpWatch.Controls.Add( pnOverUnder ) ;
       tpWatch.Controls.Add( btWatch ) ;
       tpWatch.Controls.Add( cmScale ) ;
       tpWatch.Controls.Add( cxWatchExit ) ;
       tpWatch.Controls.Add( laObject ) ;
       tpWatch.Controls.Add( laCurrent ) ;
       tpWatch.Controls.Add( cxChart ) ;
       tpWatch.Controls.Add( pnChart ) ;
       tpWatch.Controls.Add( tbLevel ) ;
       tpWatch.Controls.Add( tbScaleMin ) ;
       tpWatch.Controls.Add( cmSys ) ;
       tpWatch.Controls.Add( cmProc ) ;
       tpWatch.Controls.Add( cmUnit ) ;
       tpWatch.Controls.Add( laContinueL ) ;
       tpWatch.Controls.Add( laExeL ) ;
       tpWatch.Controls.Add( laWatchL ) ;
       tpWatch.Controls.Add( laScaleL ) ;
       tpWatch.Controls.Add( laLevelL ) ;
       tpWatch.Controls.Add( laCurrentL ) ;
       tpWatch.Controls.Add( laObjectL ) ;
       tpWatch.Location = new Point( 4, 24 ) ;
       tpWatch.Name = "tpWatch" ;
       tpWatch.Padding = new Padding( 3 ) ;
       tpWatch.Size = new Size( 320, 257 ) ;
       tpWatch.TabIndex = 0 ;
       tpWatch.Text = "監視" ;
       tpWatch.UseVisualStyleBackColor = true ;
       // 
       // laExe
       // 
       laExe.Anchor = AnchorStyles.Bottom | AnchorStyles.Left ;
       laExe.AutoEllipsis = true ;
       laExe.BorderStyle = BorderStyle.FixedSingle ;
       laExe.Image = Properties.Resources.v ;
       laExe.ImageAlign = ContentAlignment.MiddleRight ;
       laExe.Location = new Point( 64, 185 ) ;
       laExe.Margin = new Padding( 0, 0, 3, 0 ) ;
       laExe.Name = "laExe" ;
       laExe.Size = new Size( 251, 22 ) ;
       laExe.TabIndex = 21 ;
       laExe.Text = "通知" ;
       laExe.TextAlign = ContentAlignment.MiddleLeft ;
       laExe.MouseUp += laExe_MouseUp ;
       // 
       // cmSys
       // 
       cmSys.DrawMode = DrawMode.OwnerDrawFixed ;
       cmSys.DropDownStyle = ComboBoxStyle.DropDownList ;
       cmSys.DropDownWidth = 200 ;
       cmSys.IntegralHeight = false ;
       cmSys.Location = new Point( 64, 28 ) ;
       cmSys.Margin = new Padding( 3, 4, 3, 4 ) ;
       cmSys.MaxDropDownItems = 16 ;
       cmSys.Name = "cmSys" ;
       cmSys.Size = new Size( 138, 24 ) ;
       cmSys.TabIndex = 5 ;
       cmSys.DrawItem += CmWatchDrawItem ;
       cmSys.SelectedIndexChanged += CmWatchSelectedIndexChanged ;
       // 
       // cmUnit
       // 
       cmUnit.DrawMode = DrawMode.OwnerDrawFixed ;
       cmUnit.DropDownStyle = ComboBoxStyle.DropDownList ;
       cmUnit.FormattingEnabled = true ;
       cmUnit.Location = new Point( 207, 54 ) ;
       cmUnit.Margin = new Padding( 3, 4, 3, 4 ) ;
       cmUnit.Name = "cmUnit" ;
       cmUnit.Size = new Size( 108, 24 ) ;
       cmUnit.TabIndex = 10 ;
       cmUnit.DrawItem += cmUnitDrawItem ;
       cmUnit.SelectedIndexChanged += CmUnitSelectedIndexChanged ;
       // 
       // tpExecute
       // 
       tpExecute.Controls.Add( grSound ) ;
       tpExecute.Controls.Add( grMinimize ) ;
       tpExecute.Controls.Add( grExecute ) ;
       tpExecute.Controls.Add( laExecute ) ;
       tpExecute.Location = new Point( 4, 24 ) ;
       tpExecute.Name = "tpExecute" ;
       tpExecute.Size = new Size( 320, 257 ) ;
       tpExecute.TabIndex = 3 ;
       tpExecute.Text = "動作" ;
       tpExecute.UseVisualStyleBackColor = true ;
       // 
       // grSound
       // 
       grSound.Controls.Add( cmSound ) ;
       grSound.Controls.Add( cmSoundFile ) ;
       grSound.Controls.Add( btSoundFile ) ;
       grSound.Location = new Point( 5, 168 ) ;
       grSound.Name = "grSound" ;
       grSound.Size = new Size( 308, 78 ) ;
       grSound.TabIndex = 3 ;
       grSound.TabStop = false ;
       grSound.Text = "音を出す" ;
       // 
       // cmSound
       // 
       cmSound.DropDownStyle = ComboBoxStyle.DropDownList ;
       cmSound.FormattingEnabled = true ;
       cmSound.Items.AddRange( new object[] { "出さない", "条件が継続した時", "条件となった時", "条件外に戻った時", "主要な状態が変わった時", "状態が変わった時" } ) ;
       cmSound.Location = new Point( 8, 19 ) ;
       cmSound.Margin = new Padding( 3, 0, 3, 3 ) ;
       cmSound.Name = "cmSound" ;
       cmSound.Size = new Size( 160, 23 ) ;
       cmSound.TabIndex = 0 ;
       cmSound.SelectedIndexChanged += cmSound_SelectedIndexChanged ;
       // 
       // cmSoundFile
       // 
       cmSoundFile.DropDownStyle = ComboBoxStyle.DropDownList ;
       cmSoundFile.FormattingEnabled = true ;
       cmSoundFile.IntegralHeight = false ;
       cmSoundFile.Location = new Point( 8, 47 ) ;
       cmSoundFile.MaxDropDownItems = 16 ;
       cmSoundFile.Name = "cmSoundFile" ;
       cmSoundFile.Size = new Size( 230, 23 ) ;
       cmSoundFile.TabIndex = 1 ;
       cmSoundFile.SelectedIndexChanged += cmSoundFile_SelectedIndexChanged ;
       // 
       // grMinimize
       // 
       grMinimize.Controls.Add( cxMinReturn ) ;
       grMinimize.Controls.Add( cmMinimize ) ;
       grMinimize.Location = new Point( 5, 112 ) ;
       grMinimize.Name = "grMinimize" ;
       grMinimize.Size = new Size( 308, 50 ) ;
       grMinimize.TabIndex = 2 ;
       grMinimize.TabStop = false ;
       grMinimize.Text = "最小化時は通常表示に戻す" ;
       // 
       // cmMinimize
       // 
       cmMinimize.DropDownStyle = ComboBoxStyle.DropDownList ;
       cmMinimize.FormattingEnabled = true ;
       cmMinimize.Items.AddRange( new object[] { "戻さない", "条件が継続した時", "条件となった時", "主要な状態が変わった時", "状態が変わった時" } ) ;
       cmMinimize.Location = new Point( 8, 19 ) ;
       cmMinimize.Name = "cmMinimize" ;
       cmMinimize.Size = new Size( 160, 23 ) ;
       cmMinimize.TabIndex = 0 ;
       cmMinimize.SelectedIndexChanged += cmMinimize_SelectedIndexChanged ;
       // 
       // grExecute
       // 
       grExecute.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right ;
       grExecute.Controls.Add( cxNotify ) ;
       grExecute.Controls.Add( tbCommand ) ;
       grExecute.Controls.Add( cxMail ) ;
       grExecute.Controls.Add( cxShutdown ) ;
       grExecute.Controls.Add( laCommand ) ;
       grExecute.Controls.Add( cxCommand ) ;
       grExecute.Location = new Point( 5, 35 ) ;
       grExecute.Name = "grExecute" ;
       grExecute.Size = new Size( 308, 70 ) ;
       grExecute.TabIndex = 1 ;
       grExecute.TabStop = false ;
       grExecute.Text = "条件が継続した時" ;
       // 
       // cxNotify
       // 
       cxNotify.AutoSize = true ;
       cxNotify.Location = new Point( 10, 18 ) ;
       cxNotify.Name = "cxNotify" ;
       cxNotify.Size = new Size( 50, 19 ) ;
       cxNotify.TabIndex = 0 ;
       cxNotify.Text = "通知" ;
       cxNotify.UseVisualStyleBackColor = true ;
       cxNotify.CheckedChanged += cxExeCheckedChanged ;
       // 
       // cxMail
       // 
       cxMail.AutoSize = true ;
       cxMail.Location = new Point( 152, 18 ) ;
       cxMail.Name = "cxMail" ;
       cxMail.Size = new Size( 78, 19 ) ;
       cxMail.TabIndex = 4 ;
       cxMail.Text = "メール送信" ;
       cxMail.UseVisualStyleBackColor = true ;
       cxMail.CheckedChanged += cxExeCheckedChanged ;
       cxMail.TextChanged += CxMailCxShutdownTextChanged ;
       // 
       // laCommand
       // 
       laCommand.BorderStyle = BorderStyle.FixedSingle ;
       laCommand.Location = new Point( 70, 33 ) ;
       laCommand.Name = "laCommand" ;
       laCommand.Size = new Size( 1, 12 ) ;
       laCommand.TabIndex = 2 ;
       laCommand.Text = " " ;
       // 
       // cxCommand
       // 
       cxCommand.AutoSize = true ;
       cxCommand.Location = new Point( 64, 18 ) ;
       cxCommand.Name = "cxCommand" ;
       cxCommand.Size = new Size( 84, 19 ) ;
       cxCommand.TabIndex = 1 ;
       cxCommand.Text = "コマンド実行" ;
       cxCommand.UseVisualStyleBackColor = true ;
       cxCommand.CheckedChanged += cxExeCheckedChanged ;
       // 
       // laExecute
       // 
       laExecute.AutoSize = true ;
       laExecute.Location = new Point( 5, 10 ) ;
       laExecute.Margin = new Padding( 3 ) ;
       laExecute.Name = "laExecute" ;
       laExecute.Size = new Size( 100, 15 ) ;
       laExecute.TabIndex = 0 ;
       laExecute.Text = "動作を設定します。" ;
       // 
       // tpMail
       // 
       tpMail.Controls.Add( tbMailFrom ) ;
       tpMail.Controls.Add( rbCreSystem ) ;
       tpMail.Controls.Add( rbCreAnony ) ;
       tpMail.Controls.Add( cmBody ) ;
       tpMail.Controls.Add( rbCreUser ) ;
       tpMail.Controls.Add( tbPort ) ;
       tpMail.Controls.Add( laPortL ) ;
       tpMail.Controls.Add( tbMailTo ) ;
       tpMail.Controls.Add( tbPass ) ;
       tpMail.Controls.Add( tbUser ) ;
       tpMail.Controls.Add( tbServer ) ;
       tpMail.Controls.Add( laMail ) ;
       tpMail.Controls.Add( cxUseTls ) ;
       tpMail.Controls.Add( laMailFromL ) ;
       tpMail.Controls.Add( laBodyL ) ;
       tpMail.Controls.Add( laCredentialL ) ;
       tpMail.Controls.Add( laConnectL ) ;
       tpMail.Controls.Add( laMailToL ) ;
       tpMail.Controls.Add( laPassL ) ;
       tpMail.Controls.Add( laUserL ) ;
       tpMail.Controls.Add( laServerL ) ;
       tpMail.Location = new Point( 4, 24 ) ;
       tpMail.Name = "tpMail" ;
       tpMail.Padding = new Padding( 3 ) ;
       tpMail.Size = new Size( 320, 257 ) ;
       tpMail.TabIndex = 1 ;
       tpMail.Text = "メール" ;
       tpMail.UseVisualStyleBackColor = true ;
       // 
       // rbCreSystem
       // 
       rbCreSystem.AutoSize = true ;
       rbCreSystem.Location = new Point( 180, 92 ) ;
       rbCreSystem.Margin = new Padding( 0 ) ;
       rbCreSystem.Name = "rbCreSystem" ;
       rbCreSystem.Size = new Size( 87, 19 ) ;
       rbCreSystem.TabIndex = 9 ;
       rbCreSystem.Text = "システム資格" ;
       rbCreSystem.UseVisualStyleBackColor = true ;
       rbCreSystem.CheckedChanged += rbCreCheckedChanged ;
       // 
       // rbCreAnony
       // 
       rbCreAnony.AutoSize = true ;
       rbCreAnony.Location = new Point( 267, 92 ) ;
       rbCreAnony.Margin = new Padding( 0 ) ;
       rbCreAnony.Name = "rbCreAnony" ;
       rbCreAnony.Size = new Size( 49, 19 ) ;
       rbCreAnony.TabIndex = 10 ;
       rbCreAnony.Text = "匿名" ;
       rbCreAnony.UseVisualStyleBackColor = true ;
       rbCreAnony.CheckedChanged += rbCreCheckedChanged ;
       // 
       // cmBody
       // 
       cmBody.DropDownStyle = ComboBoxStyle.DropDownList ;
       cmBody.Location = new Point( 73, 227 ) ;
       cmBody.Margin = new Padding( 3, 4, 3, 4 ) ;
       cmBody.Name = "cmBody" ;
       cmBody.Size = new Size( 110, 23 ) ;
       cmBody.TabIndex = 20 ;
       cmBody.SelectedIndexChanged += cmBodySelectedIndexChanged ;
       // 
       // rbCreUser
       // 
       rbCreUser.AutoSize = true ;
       rbCreUser.Checked = true ;
       rbCreUser.Location = new Point( 73, 92 ) ;
       rbCreUser.Margin = new Padding( 0 ) ;
       rbCreUser.Name = "rbCreUser" ;
       rbCreUser.Size = new Size( 107, 19 ) ;
       rbCreUser.TabIndex = 8 ;
       rbCreUser.TabStop = true ;
       rbCreUser.Text = "ユーザ・パスワード" ;
       rbCreUser.UseVisualStyleBackColor = true ;
       rbCreUser.CheckedChanged += rbCreCheckedChanged ;
       // 
       // tbPort
       // 
       tbPort.Location = new Point( 253, 64 ) ;
       tbPort.Margin = new Padding( 2 ) ;
       tbPort.MaxLength = 128 ;
       tbPort.Name = "tbPort" ;
       tbPort.Size = new Size( 60, 23 ) ;
       tbPort.TabIndex = 6 ;
       tbPort.TextAlign = HorizontalAlignment.Center ;
       // 
       // laPortL
       // 
       laPortL.AutoSize = true ;
       laPortL.Location = new Point( 212, 68 ) ;
       laPortL.Margin = new Padding( 3, 3, 0, 3 ) ;
       laPortL.Name = "laPortL" ;
       laPortL.Size = new Size( 35, 15 ) ;
       laPortL.TabIndex = 5 ;
       laPortL.Text = "ポート" ;
       // 
       // tbUser
       // 
       tbUser.Location = new Point( 73, 118 ) ;
       tbUser.Margin = new Padding( 2 ) ;
       tbUser.MaxLength = 128 ;
       tbUser.Name = "tbUser" ;
       tbUser.Size = new Size( 241, 23 ) ;
       tbUser.TabIndex = 12 ;
       // 
       // tbServer
       // 
       tbServer.Location = new Point( 73, 36 ) ;
       tbServer.Margin = new Padding( 0, 2, 2, 2 ) ;
       tbServer.MaxLength = 128 ;
       tbServer.Name = "tbServer" ;
       tbServer.Size = new Size( 241, 23 ) ;
       tbServer.TabIndex = 2 ;
       // 
       // laMail
       // 
       laMail.AutoSize = true ;
       laMail.Location = new Point( 5, 10 ) ;
       laMail.Margin = new Padding( 3 ) ;
       laMail.Name = "laMail" ;
       laMail.Size = new Size( 128, 15 ) ;
       laMail.TabIndex = 0 ;
       laMail.Text = "メール送信を設定します。" ;
       // 
       // cxUseTls
       // 
       cxUseTls.AutoSize = true ;
       cxUseTls.Location = new Point( 73, 67 ) ;
       cxUseTls.Name = "cxUseTls" ;
       cxUseTls.Size = new Size( 105, 19 ) ;
       cxUseTls.TabIndex = 4 ;
       cxUseTls.Text = "TLS を使用する" ;
       cxUseTls.UseVisualStyleBackColor = true ;
       // 
       // laMailFromL
       // 
       laMailFromL.Location = new Point( 5, 175 ) ;
       laMailFromL.Margin = new Padding( 3 ) ;
       laMailFromL.Name = "laMailFromL" ;
       laMailFromL.Size = new Size( 66, 15 ) ;
       laMailFromL.TabIndex = 15 ;
       laMailFromL.Text = "差出人" ;
       laMailFromL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // laBodyL
       // 
       laBodyL.Location = new Point( 5, 230 ) ;
       laBodyL.Margin = new Padding( 3 ) ;
       laBodyL.Name = "laBodyL" ;
       laBodyL.Size = new Size( 66, 15 ) ;
       laBodyL.TabIndex = 19 ;
       laBodyL.Text = "内容" ;
       laBodyL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // laCredentialL
       // 
       laCredentialL.Location = new Point( 5, 94 ) ;
       laCredentialL.Margin = new Padding( 3 ) ;
       laCredentialL.Name = "laCredentialL" ;
       laCredentialL.Size = new Size( 66, 15 ) ;
       laCredentialL.TabIndex = 7 ;
       laCredentialL.Text = "認証方式" ;
       laCredentialL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // laConnectL
       // 
       laConnectL.Location = new Point( 5, 68 ) ;
       laConnectL.Margin = new Padding( 3 ) ;
       laConnectL.Name = "laConnectL" ;
       laConnectL.Size = new Size( 66, 15 ) ;
       laConnectL.TabIndex = 3 ;
       laConnectL.Text = "接続" ;
       laConnectL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // laMailToL
       // 
       laMailToL.Location = new Point( 5, 202 ) ;
       laMailToL.Margin = new Padding( 3 ) ;
       laMailToL.Name = "laMailToL" ;
       laMailToL.Size = new Size( 66, 15 ) ;
       laMailToL.TabIndex = 17 ;
       laMailToL.Text = "送信先" ;
       laMailToL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // laPassL
       // 
       laPassL.Location = new Point( 5, 148 ) ;
       laPassL.Margin = new Padding( 3 ) ;
       laPassL.Name = "laPassL" ;
       laPassL.Size = new Size( 66, 15 ) ;
       laPassL.TabIndex = 13 ;
       laPassL.Text = "パスワード" ;
       laPassL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // laUserL
       // 
       laUserL.Location = new Point( 5, 121 ) ;
       laUserL.Margin = new Padding( 3 ) ;
       laUserL.Name = "laUserL" ;
       laUserL.Size = new Size( 66, 15 ) ;
       laUserL.TabIndex = 11 ;
       laUserL.Text = "ユーザ" ;
       laUserL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // laServerL
       // 
       laServerL.Font = new Font( "Yu Gothic UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)128 ) ;
       laServerL.Location = new Point( 5, 40 ) ;
       laServerL.Margin = new Padding( 3, 3, 0, 3 ) ;
       laServerL.Name = "laServerL" ;
       laServerL.Size = new Size( 66, 15 ) ;
       laServerL.TabIndex = 1 ;
       laServerL.Text = "SMTPサーバ" ;
       laServerL.TextAlign = ContentAlignment.TopCenter ;
       // 
       // ctExe
       // 
       ctExe.Items.AddRange( new ToolStripItem[] { tsmiNotify, tsmiCommand, tsmiMail, tsmiShutdown, tss00, tsmiMinimize, tsmiSound } ) ;
       ctExe.Name = "ctExe" ;
       ctExe.ShowCheckMargin = true ;
       ctExe.ShowImageMargin = false ;
       ctExe.Size = new Size( 169, 142 ) ;
       ctExe.Opening += ctExe_Opening ;
       // 
       // tsmiNotify
       // 
       tsmiNotify.Name = "tsmiNotify" ;
       tsmiNotify.Size = new Size( 168, 22 ) ;
       tsmiNotify.Text = "通知(&N)" ;
       // 
       // tsmiCommand
       // 
       tsmiCommand.Name = "tsmiCommand" ;
       tsmiCommand.Size = new Size( 168, 22 ) ;
       tsmiCommand.Text = "コマンド実行(&C)" ;
       // 
       // tsmiMail
       // 
       tsmiMail.Name = "tsmiMail" ;
       tsmiMail.Size = new Size( 168, 22 ) ;
       tsmiMail.Text = "メール" ;
       // 
       // tsmiShutdown
       // 
       tsmiShutdown.Name = "tsmiShutdown" ;
       tsmiShutdown.Size = new Size( 168, 22 ) ;
       tsmiShutdown.Text = "シャットダウン" ;
       // 
       // tss00
       // 
       tss00.Name = "tss00" ;
       tss00.Size = new Size( 165, 6 ) ;
       // 
       // tsmiMinimize
       // 
       tsmiMinimize.Name = "tsmiMinimize" ;
       tsmiMinimize.Size = new Size( 168, 22 ) ;
       tsmiMinimize.Text = "通常表示に戻す(&R)" ;
       // 
       // tsmiSound
       // 
       tsmiSound.Name = "tsmiSound" ;
       tsmiSound.Size = new Size( 168, 22 ) ;
       tsmiSound.Text = "音を出す(&A)" ;
       // 
       // ufWatch
       // 
       AutoScaleDimensions = new SizeF( 96F, 96F ) ;
       AutoScaleMode = AutoScaleMode.Dpi ;
       BackgroundImageLayout = ImageLayout.None ;
       ClientSize = new Size( 326, 311 ) ;
       Controls.Add( taWatch ) ;
       Controls.Add( laStatus ) ;
       Enabled = false ;
       Font = new Font( "Meiryo UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)128 ) ;
       KeyPreview = true ;
       Margin = new Padding( 3, 4, 3, 4 ) ;
       Name = "ufWatch" ;
       Text = "ufWatch" ;
       FormClosing += ufWatchFormClosing ;
       Load += ufWatchLoad ;
       Shown += ufWatchShown ;
       KeyDown += ufWatchKeyDown ;
       pnOverUnder.ResumeLayout( false ) ;
       pnOverUnder.PerformLayout() ;
       taWatch.ResumeLayout( false ) ;
       tpWatch.ResumeLayout( false ) ;
       tpWatch.PerformLayout() ;
       tpExecute.ResumeLayout( false ) ;
       tpExecute.PerformLayout() ;
       grSound.ResumeLayout( false ) ;
       grMinimize.ResumeLayout( false ) ;
       grMinimize.PerformLayout() ;
       grExecute.ResumeLayout( false ) ;
       grExecute.PerformLayout() ;
       tpMail.ResumeLayout( false ) ;
       tpMail.PerformLayout() ;
       ctExe.ResumeLayout( false ) ;
       ResumeLayout( false ) ;
     } // InitializeComponent()
   } // ufWatch
