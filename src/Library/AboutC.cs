/*
 * Shows an "about" window with fixed build, OS and CPU details, live statistics for one process
 * (CPU time and usage, memory, I/O, modules, handles), and optionally the status of settings
 * files. Callers drive it entirely through static members. They set options such as Title,
 * Interval, Menu and Stgs, may call Prepare to capture the process and schedule a one-time CPU
 * sample, then call Show or ShowDialog; these create the single form instance kept in About.
 * UpdateValue snapshots CPU counters and rebuilds the variable labels, either on demand, from the
 * update button, or from the tmUpdate timer. SetSizeAndBtLocation then fits the window around
 * whichever labels are visible. A user close only hides the form, so its state survives;
 * ReleaseResource sets closeReq so the form really closes, then disposes it along with the sample
 * timer and the process object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;
using static Library.PeDllCharacteristics;
using static Library.NativeMethods;
using static Library.Util;

namespace Library;

/// <summary>
/// アプリの情報画面表示。
/// static メンバからアクセスする static フィールドは、使用に先立って初期化すること (スレッド安全ではない)。
/// </summary>
internal class AboutC : Form{
  #region インターフェイス
  /// <summary>サスペンド回数</summary>
  internal static int SuspendCount= 0;
  /// <summary>開始時の CPU 時間</summary>
  internal static TimeSpan CpuTimeFirst= TimeSpan.Zero;
  /// <summary>CpuTimeFirst を取得した日時</summary>
  internal static DateTime CpuTimeFirstDate;
  /// <summary>ヘッダー行に付加するアプリ名などの表示</summary>
  internal static string? Title= null;
  /// <summary>メニュー左側のイメージ余白表示</summary>
  internal static bool MenuMargin= true;
  /// <summary>Esc キーで終了</summary>
  internal static bool EscapeClose= true;
  /// <summary>文字列ドラッグ可能</summary>
  internal static bool CopyDrag= true;
  /// <summary>最新情報リンクの URL</summary>
  internal static string? LatestInfoUrl= null;
  /// <summary>.exe パスを表示する</summary>
  internal static bool DevEnv= false;

  /// <summary>日時の表示書式</summary>
  private const string csDate= "yyyy/MM/dd H:mm:ss";

  /// <summary>時刻更新要求</summary>
  /// <remarks>&lt; 0 停止中 (絶対値が周期)、1 以上 周期 [ms]</remarks>
  internal static int Interval {
    get=> Interval_;
    set{
      // Setting the current value returns early so a running timer is not restarted; the value is
      // stored even with no form, and RaiseFocusStartUpdateTimerIf applies it when the window
      // appears.
      if( value==Interval_ ) return; else Interval_= value;
      if( About==null ) return;
      // The timer is stopped first so a new period counts from now. It restarts only while the
      // window is visible and the value is positive: 5000 starts 5 s updates, while -5000 stays
      // paused but remembers 5 s for the menu toggle.
      System.Windows.Forms.Timer t= About.tmUpdate;
      t.Stop();
      if( Visible && value>0 ){ t.Interval= value; t.Start(); }
      // Without an explicit UpdateButton choice, the update button appears only while periodic
      // updating is paused, i.e. Interval is negative.
      if( !UpdateButton_.HasValue ) About.btUpdate.Visible= value < 0;
    }
  } static int Interval_= -10000;

  /// <summary>ウィンドウアイコン</summary>
  internal static Icon? Icon{
    get=> Icon_;
    // The icon is kept statically so a form created later receives it in the constructor; the cast
    // reaches Form.Icon, which this static property hides.
    set{ Icon_= value; if( About!=null ) ((Form)About).Icon= value; }
  } static Icon? Icon_;

  /// <summary>ヘルプのアクションデリゲート</summary>
  internal static Action? OnHelp;

  /// <summary>ヘルプボタンを提供する</summary>
  internal static bool HelpButton{
    get=> HelpButton_;
    set=> HelpButton_= value;
  }

  /// <summary>メニューを使用し関連処理を行う</summary>
  internal static bool Menu{
    get=> Menu_;
    set{
      Menu_= value;
      if( About==null ) return;
      // The context menu is built once, on the first enable with a live form; later toggles only
      // attach or detach the existing strip.
      if( Menu_ && cms==null ) About.PrepareContextMenu();
      else          About.ContextMenuStrip= Menu_ ? cms : null;
    }
  } static bool Menu_= true;

  /// <summary>コンテキストメニューのアクセラレータキーをアクセス番号のみにする</summary>
  internal static bool AccKeyNumber= false;

  /// <summary>説明書 URI 文字列</summary>
  internal static string? HelpText= null;

  /// <summary>Windows メッセージ前後処理デリゲート</summary>
  /// <remarks>終了要求時あるいは DestroyHandle 時はデリゲートを null にしてください</remarks>
  internal delegate bool DlgWndProc(ref Message oMsg);
  internal static DlgWndProc? WndProcPre, WndProcPost;

  /// <summary>AboutC 使用時の ToolTip デリゲート</summary>
  internal delegate void DlgSetToolTip(Control control, string tip);
  internal static DlgSetToolTip? SetToolTip;

  /// <summary>ウィンドウ表示状態</summary>
  internal static bool Visible{
    // Reports false when no instance exists, but the setter dereferences About and so needs a form
    // to have been created.
    get=> About!=null && ((Control)About).Visible;
    set=> ((Control)About!).Visible= value;
  }
  #endregion
  #region 非パブリック インスタンス

  /// <summary>AboutC static メンバーのクラスインスタンス。画面表示を利用しないときは不定のまま</summary>
  internal static AboutC? About= null;

  /// <summary>コンテキストメニュー</summary>
  private static ContextMenuStrip? cms;

  /// <summary>メッセージ処理。前後処理デリゲートがあれば呼び出す</summary>
  /// <param name="msg">メッセージ引数</param>
  [PermissionSet( SecurityAction.Demand, Name="FullTrust" )]
  protected override void WndProc(ref Message msg){
    // A true result from WndProcPre marks the message as handled, so neither the base handling nor
    // WndProcPost runs for it.
    if( WndProcPre!=null && WndProcPre( ref msg ) ) return;
    base.WndProc( ref msg );
    if( WndProcPost!=null ) WndProcPost( ref msg );
  }

  #region Windows コード
  /// <summary>コンストラクタ</summary>
  internal AboutC(){
    InitializeComponent();
    // The instance registers itself as About before anything else, so static setters and
    // UpdateValue reach this form from here on.
    About= this;
    Font= SystemFonts.MessageBoxFont!;
    // base.Icon is used because the static Icon property hides the inherited one inside this
    // class.
    base.Icon= Icon_;

    // When the caller has not built the fixed text with MakeFixed, it is built here from the
    // executing assembly's attributes.
    if( partFixed==null ) MakeFixed( null, null, null, null );
    laFixed.Text= partFixed;
    // The form's own ToolTip is the default, unless a caller supplied another SetToolTip delegate.
    if( SetToolTip==null ) SetToolTip= ttGeneral.SetToolTip;
    if( DevEnv ) SetToolTip( laFixed, "DEVENV\r\n"+Application.ExecutablePath );
    // laVar starts right under the fixed label, whose height depends on its multi-line text.
    laVar	.Top= laFixed.Bottom;

    // An explicit UpdateButton value wins; otherwise the button shows only while periodic updates
    // are paused.
    btUpdate.Visible= UpdateButton_ ?? Interval<0;
    Text= Title==null ? "このアプリについて" : Title;
    if( HelpButton_ && OnHelp!=null ){
      // Setting e.Cancel suppresses the built-in help cursor mode, so clicking the caption help
      // button only runs OnHelp.
      base.HelpButton= true; HelpButtonClicked+= ( sender, e )=> { OnHelp(); e.Cancel= true; };
    }
    if( Menu_ ) PrepareContextMenu();
    LlInfoLatest.Visible= LatestInfoUrl!=null;
    if( LatestInfoUrl!=null ) SetToolTip( LlInfoLatest, LatestInfoUrl );
  }

  /// <summary>ヘルプボタン提供</summary>
  private static bool HelpButton_= false;

  /// <summary>ロード時処理</summary>
  /// <param name="sender">送出源オブジェクト</param>
  /// <param name="e">イベント引数</param>
  private void AboutC_Load( object sender, EventArgs e ){
  }

  /// <summary>表示を閉じるときの処理</summary>
  /// <param name="oSender">イベント送出オブジェクト</param>
  /// <param name="e">イベント引数</param>
  private void AboutC_FormClosing( object oSender, FormClosingEventArgs e ){
    tmUpdate.Stop();
    // Close() from Esc or the close button is reported as UserClosing, so those closes also just
    // hide the form and keep the instance for the next Show. Only after ReleaseResource sets
    // closeReq, or for other close reasons, does the form really close.
    bool retain= !closeReq && e.CloseReason==CloseReason.UserClosing;
    e.Cancel= retain; if( retain ) Hide();
    DialogResult= DialogResult.None;
  }

  /// <summary>キー操作</summary>
  private void AboutC_KeyDown( object sender, KeyEventArgs e ){ switch( e.KeyData ){
  case Keys.C | Keys.Control:
    CopyText(); e.Handled= true; return;
  case Keys.C | Keys.Shift | Keys.Control:
    CopyImage(); e.Handled= true; return;
  case Keys.Escape:
    // With EscapeClose off, Esc is left unhandled and passes on as a normal key.
    if( EscapeClose ){ Close(); return; } break;
  case Keys.F1:
    // F1 is marked handled only when a help action exists.
    if( OnHelp!=null ){ OnHelp(); e.Handled= true; } break;
  }}
  #endregion
  #region 情報を取得・表示

  /// <summary>このプロセス情報値</summary>
  private static Process? thisProcess= null;

  /// <summary>thisProcess をこのクラスで解放する</summary>
  private static bool thisProcessRelease;

  /// <summary>プロセス開始時に相当する割込み時間 (サスペンド時間を除く)</summary>
  private static ulong ubitStart;

  /// <summary>OS ビルド番号の表示文字列</summary>
  private static string? OsBuild= null;

  /// <summary>Fixed 部の文字列</summary>
  private static string? partFixed= null;

  /// <summary>Fixed 指定時の設定ファイル部の文字列</summary>
  private static string? partFixedStgs;

  /// <summary>論理プロセッサ数</summary>
  private static int coreCount;

  /// <summary>表示内容を作成した日時</summary>
  private static DateTime aboutDate;

  /// <summary>準備作業をする</summary>
  /// <param name="thisProc">強制的に使用するプロセスの情報。null のときは現在のプロセス</param>
  /// <param name="exceptTime">一回目の計測をする起動後の秒数</param>
  /// <param name="build">OS ビルド番号の表示文字列</param>
  internal static void Prepare( Process? thisProc, double exceptTime, string build ){
    OsBuild= build;
    // Remembers whether the Process object was created here, so ReleaseResource disposes only its
    // own instance and never a caller's.
    thisProcessRelease=   thisProc==null;
    thisProcess=  thisProcessRelease ? Process.GetCurrentProcess() : thisProc!;
    // Unbiased interrupt time does not advance during sleep or hibernation, which is why it serves
    // as the baseline for running time.
    NativeMethods.QueryUnbiasedInterruptTime( out ulong ubitNow );
    // The elapsed time since process start is converted to 100 ns units and subtracted from the
    // current unbiased interrupt time, giving a baseline that excludes suspend time.
    ubitStart= ubitNow
          -(ulong)( ( DateTime.Now-thisProcess.StartTime ).TotalSeconds*10000000 );
    // ARG1 秒経過したときの CPU 使用時間を自動取得する設定
    int      dueTime; for( int sec= 1; ;sec++ ){ dueTime= (int)( thisProcess.StartTime.AddSeconds(exceptTime*sec)-DateTime.Now ).TotalMilliseconds; if( dueTime>0 ) break;}
    // dueTime comes from the loop above: it picks the first multiple of exceptTime after process
    // start that still lies in the future. For example, with exceptTime 10 and a start 25 s ago,
    // sec 1 and 2 give -15000 and -5000 ms, and sec 3 gives 5000 ms, so the sample falls 30 s
    // after start.
    Timer= new System.Timers.Timer(){ Interval= dueTime, AutoReset= false };
    // The one-shot handler records the CPU time and its date, then disposes the timer. The date
    // and time feed the "since" part of the CPU line.
    Timer.Elapsed+= ( sender, e )=> { CpuTimeFirstDate= DateTime.Now; CpuTimeFirst= thisProcess.TotalProcessorTime; ReleaseTimer(); };
    // CancelExceptFirstIf, also called on suspend, drops this pending sample so it cannot be
    // taken.
    Timer.Start();
  }

  /// <summary>Timer を解除し、関連情報を無くします</summary>
  internal static void CancelExceptFirstIf(){ ReleaseTimer(); }

  /// <summary>初回一定秒後の CPU 使用時間を取得するためのタイマー</summary>
  internal static System.Timers.Timer? Timer= null;

  /// <summary>リソースを解放</summary>
  internal static void ReleaseResource(){
    if( About!=null ){
      // Caller delegates are cleared before the close, so messages during teardown no longer reach
      // caller code.
      OnHelp= null; WndProcPre= null; WndProcPost= null;
      // closeReq lets FormClosing proceed instead of hiding. About becomes null so the next Show
      // or ShowDialog builds a new form.
      About.closeReq= true; About.Close(); About.Dispose(); About= null;
    }
    if( Timer!=null ) ReleaseTimer();
    if( thisProcessRelease && thisProcess!=null ) { thisProcess.Dispose(); thisProcess= null; }
  }

  /// <summary>Fixed 部 (変更がない部分) 行を作り出す</summary>
  internal static void MakeFixed( string? title, string? desc, string? conf, DateTime? build ){
    var ver= Environment.OSVersion.Version;
    // Windows 11 still reports major version 10, so builds from 22000 on are shown as 11; for
    // example 10.0.22631 displays as "11.0 22631".
    int majorRev= ver.Major==10 && ver.Build>=22000 ? 11 : ver.Major;
    string osBuild= OsBuild!=null ? OsBuild : $"{ver.Build}";

    // The assembly is looked up only when at least one of the four values must be read from its
    // attributes.
    Assembly? asm= title==null || desc==null || conf==null || build==null ? Assembly.GetExecutingAssembly() : null;
    if( title==null ) title= ( (AssemblyTitleAttribute        )Attribute.GetCustomAttribute( asm!, typeof( AssemblyTitleAttribute         ) ) ).Title;
    if( desc ==null ) desc = ( (AssemblyDescriptionAttribute  )Attribute.GetCustomAttribute( asm!, typeof( AssemblyDescriptionAttribute   ) ) ).Description;
    if( conf ==null ) conf = ( (AssemblyConfigurationAttribute)Attribute.GetCustomAttribute( asm!, typeof( AssemblyConfigurationAttribute ) ) ).Configuration;
    if( build==null ) build= Util.dtBuildDateTime( asm!);

    long[]? cpuCyc= GetSystemProcessorCycleTimeInfo();
    // The core count is the number of per-processor cycle entries, falling back to
    // Environment.ProcessorCount if that query fails.
    coreCount= cpuCyc!=null ? cpuCyc.Length : Environment.ProcessorCount;
    // A floor of 1 keeps the division by coreCount in CpuPer from dividing by zero.
    if( coreCount==0 ) coreCount= 1;

    // Pointer size gives the bitness of this process: 8 bytes gives "64", 4 gives "32".
    int procBit= Marshal.SizeOf<IntPtr>()*8;
    string OneBit= procBit==64 ? "64" : procBit==32 ? "32" : $"{procBit}";
    string OsBit= Environment.Is64BitOperatingSystem ? "64" : "32";

    string least= RuntimeInformation.FrameworkDescription;

    // The PE kind of the module holding System.Object describes the loaded runtime library; AMD64
    // is displayed as "X64".
    typeof( object ).Module.GetPEKind( out PortableExecutableKinds peKinds, out ImageFileMachine machine );
    string machStr= machine==ImageFileMachine.AMD64 ? "X64" : $"{machine}";

    partFixed=
      Application.ProductName+" "+title+"\r\n\r\n"+
        ( desc==null||desc=="" ? null : desc+"\r\n\r\n" )+
      "Version: "+Application.ProductVersion+
        ", Configuration: "+conf+
        ", "+OneBit+" bit"+
        $", {build.Value.ToString(csDate)}\r\n"+
     $"Windows: {majorRev}.{ver.Minor} {osBuild} {ver.MajorRevision}, {OsBit} bit"+
        (     least==null ? null : ", "+least )+"\r\n"+
     $"CPU Architecture: {machStr}, Logical processors: {coreCount}"+
      "\r\nAdministrator: "+
        (Principal.IsAdministrator() ? "Yes"+
            ( Principal.GetTokenElevationType()== NativeMethods.TOKEN_ELEVATION_TYPE.TokenElevationTypeFull ? " (elevated)" : null ) :
              "No");
    // Settings text is cached here only for fixed settings, so UpdateValueBody can reuse it
    // instead of touching the files again.
    partFixedStgs= Stgs!=null && Stgs.Files!=null && Stgs.Files.Length!=0 && Stgs.Fixed ? StgsStr() : null;
  }

  /// <summary>現在表示中でなかった場合表示を Show() する</summary>
  /// <param name="owner">先祖オーナー。null のときはディスクトップトップレベル</param>
  /// <param name="loc">主ディスプレイ画面中央に表示位置の再設定</param>
  internal static void Show( IWin32Window? owner= null, bool loc= false ){
    bool neu= About==null;
    if( neu ) new AboutC();
    // The timer is stopped and values refreshed before display, so the window never shows stale
    // numbers.
    About!.tmUpdate.Stop();
    About.UpdateValue();

    // An already visible window is only brought forward and has its timer restarted; its position
    // is left alone.
    if( Visible ) { About.RaiseFocusStartUpdateTimerIf(); return; }
    if( neu | loc ){
      Rectangle r= Screen.FromPoint( Cursor.Position ).WorkingArea;
      // Centres the window in the working area of the screen under the mouse cursor. For example,
      // a 1920×1040 area and a 400×300 form give Left 760 and Top 370.
      About.Left= r.Left+( r.Width -About.Width )/2; About.Top= r.Top+( r.Height-About.Height )/2;
    }
    Form f= About;
    // Modeless display; the VisibleChanged handler then focuses the close button and starts
    // periodic updates.
    if( owner==null ) f.Show(); else f.Show( owner );
  }

  #region Stgs (設定ファイルの情報)
  /// <summary>ファイルの内容を読み込むオプションを含む、設定ファイルの情報クラス</summary>
  internal class CStgsFile{
    internal string? Name;
    internal bool Read;
  }

  /// <summary>設定ファイルなどを表示するためのクラス</summary>
  internal class CStgs{
    internal string? Directory;
    internal CStgsFile[]? Files;
    internal bool Fixed;
  }

  /// <summary>設定ファイルなどの情報用クラスインスタンス</summary>
  internal static CStgs? Stgs;

  /// <summary>複数ファイルの内容表示</summary>
  /// <param name="dir">ファイルが存在するディレクトリのフルパス</param>
  /// <param name="files">ファイルの情報</param>
  /// <param name="fix">ファイルの状態を表示する</param>
  /// <remarks>null を指定すると表示の対象外になります</remarks>
  internal static void SetSettings( string dir, CStgsFile[] files, bool fix ){
    Stgs= new CStgs(){ Directory= dir, Files= files, Fixed= fix };
  }

  /// <summary>単一ファイルの内容表示</summary>
  /// <param name="path">ファイルのフルパス</param>
  /// <param name="read">内容を読んだとき true を指定する。説明只記載時は false を指定する</param>
  /// <param name="fix">ファイルの状態を表示する</param>
  internal static void SetSettings( string path, bool read, bool fix ){
    // Splits the path, so the single-file case shares the directory-plus-names layout with the
    // multi-file overload.
    var a= new CStgsFile[] { new CStgsFile(){ Name= Path.GetFileName( path ), Read= read }, };
    Stgs = new CStgs(){ Directory= Path.GetDirectoryName( path ), Files= a, Fixed= fix };
  }

  /// <summary>Settings 部 (設定ファイル関連) の文字列を作り出す</summary>
  private static string? StgsStr(){
    // The header line ends with a backslash, so each file name printed below it reads as a
    // continuation of the directory.
    if( Stgs==null||Stgs.Files==null ) return null;
    string sgrs= $"Settings: {Stgs.Directory}"+"\\\r\n";
    foreach( var fileStruct in Stgs.Files ){ string read;
      string path= Path.Combine( Stgs.Directory!, fileStruct.Name! );
      try {
        var fa= new FileInfo( path );
        if( fa.Exists ){
          if( fileStruct.Read ){
            // Size is in kilobytes of 1024 bytes; for example, 1536 bytes prints as "1.5 KB".
            System.DateTime lastWrite= fa.LastWriteTime; float size= fa.Length/1024f;
            read= string.Format( ": last write {0}, size {1:#,0.##} KB", lastWrite.ToString(csDate), size );
          }else{ read= "（未読み込み、内容更新予定）"; }
        }else{ read= "（作成予定）"; }
      } catch( Exception ex ){ read= " " + ex.Message; }
      // Any exception from FileInfo is caught above and its message is shown in place of the file
      // details, so one bad entry does not stop the list.
      sgrs+= "    "+Path.GetFileName( path )+read+"\r\n";
    }
    return sgrs;
  }

  /// <summary>標準の設定ファイルフォルダをエクスプローラで開く</summary>
  private static bool OpenStgsDir(){
    // Returns false without starting anything when no settings directory is known or it does not
    // exist.
    if( Stgs==null || Stgs.Directory==null || !Directory.Exists( Stgs.Directory ) ){ return false; }
    string sel= Stgs.Directory;
    if( Stgs.Files!=null && Stgs.Files.Length!=0 ){
      string sett1= Path.Combine( Stgs.Directory!, Stgs.Files[0].Name! );
      // Explorer's /select switch opens the folder with the first settings file highlighted; if
      // that file does not exist, only the folder is opened.
      if( File.Exists( sett1 ) ) sel= "/select,\""+sett1+"\"";
    }
    // explorer.exe is taken from the parent of the system directory rather than resolved through
    // the search path.
    string explorer= Path.Combine( Path.GetDirectoryName(Environment.SystemDirectory)!, "explorer.exe" );
    // A failure to start Explorer is reported as false; the returned Process object is only
    // disposed.
    try{ Process.Start( explorer, sel )?.Dispose(); }catch{ return false; }
    return true;
  }
  #endregion
  #region CpuTime~ (CPU 時間に纏わる関連定義)

  /// <summary>CPU 時間計測の実働部</summary>
  internal static class CCpuTime{
    internal static bool On= false;
    internal const	 int NumShowOverHeadsDefault= 8;

    internal static DateTime DateStart;
    internal static TimeSpan CpuTimeStart= TimeSpan.Zero;
    internal static bool ShowMenu= true;
    internal static TimeSpan CpuTime, UserTime;
    internal static bool ShowExceptOverHead= true;

    internal static long OverHeadSum= 0; internal static int OverHeadCount= 0;
    internal static int NumShowOverHeads= NumShowOverHeadsDefault;
    internal static List<long> OverHeads= new();

    internal static void Start(){
      // Resets the extra measurement baseline and discards all overhead figures gathered under the
      // previous start.
      On= true; DateStart= DateTime.Now; CpuTimeStart= thisProcess!.TotalProcessorTime;
      OverHeadSum= 0L; OverHeadCount= 0;
      OverHeads.Clear();
    }
    /// <summary>
    /// preSum is the CPU time used since UpdateValue took its CpuTime snapshot, i.e. the cost of
    /// building the display, in ticks.
    /// </summary>
    internal static void OverHeadProc(){ long preSum= ( thisProcess!.TotalProcessorTime-CpuTime ).Ticks;
      OverHeadSum+= preSum; OverHeadCount++;
      if( NumShowOverHeads>0 ){
        // Keeps only the last NumShowOverHeads samples. With 8 and a ninth entry added, i is 1 and
        // the oldest is removed. A zero or negative count stores none, but the sum and count still
        // grow.
        OverHeads.Add( preSum ); int i= OverHeads.Count-NumShowOverHeads; if( i>0 ) OverHeads.RemoveRange( 0, i );
    }}
  }
  #endregion
  #region 各種 UserControl

  /// <summary>値更新処理中</summary>
  private static bool busy= false;

  /// <summary>Aboutウィンドウ 情報表示行更新</summary>
  internal void UpdateValue(){
    // busy makes a call that arrives while an update is running return at once, instead of
    // nesting.
    if( busy ) return;
    busy= true;
    // except1 is fixed before the body runs, so the overhead is recorded consistently for this
    // pass even if settings change meanwhile.
    bool except1= AboutC.CCpuTime.On && AboutC.CCpuTime.ShowExceptOverHead;

    // Without Prepare, the current process is fetched here and marked for disposal by
    // ReleaseResource.
    if( thisProcess==null ){ thisProcess= Process.GetCurrentProcess(); thisProcessRelease= true; }
    // CPU times are snapshotted before the body, so OverHeadProc can measure what the body itself
    // consumed.
    AboutC.CCpuTime.CpuTime = thisProcess!.TotalProcessorTime;
    AboutC.CCpuTime.UserTime= thisProcess.UserProcessorTime;
    UpdateValueBody();

    if( except1 ) AboutC.CCpuTime.OverHeadProc();
    busy= false;
  }

  /// <summary>UpdateValue() の本体</summary>
  void UpdateValueBody(){
    Func<double, string> Byte= ( val )=> {
      // Uses binary units; for example 1023 prints "1,023 B", 1536 prints "1.5 KB" and
      // 3,221,225,472 prints "3 GB".
      return val < 1024.0 ? $"{val:#,0} B" : val < 1048576.0 ? (val/1024.0).ToString("#,0.##")+" KB" :
        val < 1073741824.0 ? (val/1048576.0).ToString("#,0.##")+" MB" :
        val < 1099511627776.0 ? (val/1073741824.0).ToString("#,0.##")+" GB" :
          (val/1099511627776.0).ToString("#,0.##")+" TB";
    };
    Func<TimeSpan, TimeSpan, string> CpuPer= ( TimeSpan @do, TimeSpan dr )=>{
      // Percent of the whole machine: CPU seconds over wall seconds over cores. For example, 2 s
      // of CPU in 10 s on 4 cores is 5 %, and values under 0.1 switch to two significant digits,
      // e.g. "0.012 %".
      double value= @do.TotalSeconds/dr.TotalSeconds/coreCount*100.0;
      return value>=0.1 ? $"{value:#,0.##} %" : $"{value:G2} %";
    };

    var proc= thisProcess;
    // Refresh discards the Process object's cached values, so memory, handle and thread figures
    // are current.
    proc.Refresh();
    var now= DateTime.Now; LastUpdate= now;
    NativeMethods.QueryUnbiasedInterruptTime( out ulong ubitNow );
    TimeSpan cpuExisted= now-proc.StartTime;
    // With no recorded suspends, running time equals wall time. Otherwise it is the unbiased
    // interrupt time since the Prepare baseline, whose 100 ns units times 1e-7 give seconds.
    TimeSpan cpuRunning = SuspendCount==0 ? cpuExisted : TimeSpan.FromSeconds( ( ubitNow-ubitStart )*1.0E-07 );
    // Suspend time is whatever wall time the unbiased clock did not count.
    TimeSpan cpuSuspend = cpuExisted-cpuRunning;

    TimeSpan cpuFirst= CpuTimeFirstDate-proc.StartTime;
    TimeSpan cpu     = AboutC.CCpuTime.CpuTime;
    TimeSpan cpuUser = AboutC.CCpuTime.UserTime;

    // The "since" part is shown only after the first CPU sample exists. It rates CPU used since
    // that sample against running time since it.
    string laFirst= CpuTimeFirst==TimeSpan.Zero ? null : $", since {cpuFirst.TotalSeconds:#,0} s {CpuPer(cpu-CpuTimeFirst,cpuRunning-cpuFirst)}";

    // Run and suspend times appear only after a suspend; the count is added from the second
    // suspend on.
    string stop= SuspendCount==0 ? null : ", run "+SpanStr( cpuRunning, null, 2, false )+
      ", suspend "+SpanStr( cpuSuspend, null, 2, false )+( SuspendCount==1 ? null : $" ({SuspendCount:#,0} times)" );
    IntPtr hwnd= proc.MainWindowHandle;
    string hwndStr= ", Main window: "+( hwnd==IntPtr.Zero ? "None" : "0x"+hwnd.ToString("X") );
    // Marks the main window when it is this about window itself.
    if( hwnd==this.Handle ) hwndStr+= " (this)";

    // The two GUI resource counts are summed into one figure, and the figure is omitted when the
    // query fails.
    uint[] gdiUser= new uint[2]; bool gdiUserOK= GetGuiResourcesCount( ref gdiUser );

    // The I/O line is left out entirely when the counters cannot be read.
    IO_COUNTERS io; bool IOok= GetProcessIoCounters( proc.Handle, out io );

    string text=
      "Started: "+proc.StartTime.ToString(csDate)+" ("+SpanStr( cpuExisted,  null, 2, false )+" ago)"+stop+"\r\n"+
      $"CPU time: {SpanStr( cpu, null, 2, false )} (user {cpuUser.TotalSeconds/cpu.TotalSeconds*100.0:G3} %), "+
         "usage "+CpuPer(cpu,cpuRunning)+laFirst+"\r\n"+
      $"Private: {Byte(proc.PrivateMemorySize64)}, Virtual: {Byte(proc.VirtualMemorySize64)}, WS: {Byte(proc.WorkingSet64)}\r\n"+
      (!IOok ? null : $"I/O: read {Byte((double)io.ReadTransferCount)}, write {Byte((double)io.WriteTransferCount)}, other {Byte((double)io.OtherTransferCount)}\r\n" )+
      $"Modules: {proc.Modules.Count:#,0}, Threads: {proc.Threads.Count:#,0}, "+
        $"Handles: {proc.HandleCount:#,0}"+
        ( !gdiUserOK ? "" : $", GUI objects: {gdiUser[0]+ gdiUser[1]:#,0}" )+"\r\n"+
         $"Process ID: 0x{proc.Id:X} ({proc.Id:#,0})"+hwndStr;

    aboutDate= DateTime.Now;
    // The leading blank line separates this block from the fixed block above it.
    laVar.Text= "\r\n"+text;

    laCpuAdd.Visible= AboutC.CCpuTime.On;
    if( AboutC.CCpuTime.On ){
      laCpuAdd.Top= laVar.Bottom;
      // elapsed and cpu1 measure wall time and CPU time from the moment CCpuTime.Start ran.
      TimeSpan elapsed= now-AboutC.CCpuTime.DateStart;
      TimeSpan cpu1= cpu-AboutC.CCpuTime.CpuTimeStart;
      string? exceptStr= null;
      if( AboutC.CCpuTime.ShowExceptOverHead && AboutC.CCpuTime.OverHeadCount>0 ){
        string? msStrs= null; var ohs= AboutC.CCpuTime.OverHeads;
        // The " ..., " marker appears when more updates were measured than are kept for display.
        if( ohs.Count>0 ){ msStrs= $"count {AboutC.CCpuTime.OverHeadCount}: "+(AboutC.CCpuTime.OverHeadCount>AboutC.CCpuTime.NumShowOverHeads ? " ..., " : null);
          // Ticks divided by 10000 give milliseconds; for example 25000 ticks print as "2.5".
          for( int i= 0; i<ohs.Count; i++ ) msStrs+= ( i==0 ? null : ", " )+ $"{ohs[i]/10000.0:0.##}";
          msStrs+= " ms";
        }
        // Subtracting the summed update costs gives the CPU time the process used apart from
        // refreshing this window.
        TimeSpan oh= cpu1.Subtract( TimeSpan.FromTicks( AboutC.CCpuTime.OverHeadSum ) );
        exceptStr= ", except over head: "+SpanStr( oh, null, 2, false )+", "+CpuPer( oh, elapsed )+"\r\n"+msStrs;
      }
      string addStr= "\r\nCPU 時間追加測定開始: "+AboutC.CCpuTime.DateStart.ToString(csDate)+" ("+SpanStr( elapsed, null, 2, false )+" ago)"+
        "\r\nCPU time: "+SpanStr( cpu1, null, 2, false )+", Usage: "+CpuPer(cpu1,elapsed)+exceptStr;
      laCpuAdd.Text= addStr;
    }
    if( IsStgs ){
      laStgs.Visible= true;
      // The settings label goes under the lowest visible block: the extra CPU label if measuring,
      // else the variable label.
      laStgs.Top= ( AboutC.CCpuTime.On ? laCpuAdd : laVar ).Bottom;
      // Fixed settings text is built once, when the label is still empty; non-fixed text is
      // rebuilt on every update, so file times and sizes stay current.
      if( !Stgs!.Fixed || laStgs.Text=="" ){
        string sgrs= Stgs.Fixed && partFixedStgs!=null ? partFixedStgs : StgsStr()!;
        if( Stgs.Fixed && partFixed==null ) partFixedStgs= sgrs;
        laStgs.Text= "\r\n"+sgrs;
      }
    }else laStgs.Visible= false;
    // The labels are auto-sized, so the window and buttons are relaid out after every text change.
    SetSizeAndBtLocation();
  }
  #endregion
  #endregion
  #region 非パブリック static プロパティー

  /// <summary>Stgs の isSet</summary>
  private static bool IsStgs{ get=> Stgs!=null && Stgs.Files!=null && Stgs.Files.Length!=0; }

  /// <summary>リソース解放用 Timer</summary>
  private static void ReleaseTimer(){ if( Timer==null ) return; Timer.Stop(); Timer.Dispose(); Timer= null; }
  #endregion
  #region 非パブリック メソッド

  /// <summary>終了要求</summary>
  private bool closeReq= false;

  /// <summary>全ラベルを含む領域の大きさに合わせてウィンドウ、ボタンのサイズを変更する</summary>
  private void SetSizeAndBtLocation(){
    bool isStgs= IsStgs;
    // The window width follows the right edge of the widest visible label.
    int wid= Math.Max( laFixed.Right, laVar.Right );
    if( isStgs ) wid= Math.Max( wid, laStgs.Right );
    if( AboutC.CCpuTime.On ) wid= Math.Max( wid, laCpuAdd.Right );
    // Buttons are right-aligned with 10 px gaps. For example, wid 400 and a 75 px close button
    // give right 315, and the update button then sits at 315-75-20 = 220.
    int right= wid-btClose.Width-10;
    // Buttons sit 15 px under the lowest visible label.
    int btTop= ( isStgs ? laStgs : AboutC.CCpuTime.On ? laCpuAdd : laVar ).Bottom+10+5;
    btClose. Location= new Point( right, btTop );
    btUpdate.Location= new Point( right-btUpdate.Width-10-10, btTop );
    ClientSize= new Size( wid+10, btClose.Bottom+10 );
  }

  private void BtOkClick( object sender, EventArgs e ){ Close(); }
  #endregion
  #region コンテキストメニュー ハンドリング

  /// <summary>コンテキストメニューを準備</summary>
  private void PrepareContextMenu(){
    // The container owns the menu, so the form's Dispose also releases it.
    if( components==null ) components= new Container();
    cms= new ContextMenuStrip( components );
    ContextMenuStrip= cms;
    cms.SuspendLayout();

    var tCopy= new ToolStripMenuItem("コピー (&C)");
    tCopy.ToolTipText= "文字列をクリップボードにコピー\r\nShift+ で画像をコピー";
    string txt= "モジュール一覧をコピー (&M)";
    string txtTip= "Shift+ で署名など追加\nCtrl+ で Tab 区切り";
    var tModules= new ToolStripMenuItem{ Text= txt, Tag= txt, ToolTipText= txtTip };
    var tPeriodic= new ToolStripMenuItem("周期的に値更新 (&P)");

    var tb= new ToolStripTextBox{ AutoSize= false, Width= 130 };
    tb.ToolTipText= "値を変更して Enter を押すと値を\r\n読み取り、周期更新します。";
    tb.KeyPress+= ( sndr, ea )=> {
      if( ea.KeyChar != '\r' ) return;
      cms!.Close(); ea.Handled= true;
      // The Substring skips the label prefix, which KeyUp and Opening always restore. The
      // remainder is parsed as whole seconds, allowing spaces, a sign and thousands separators.
      string str= tb.Text.Substring( "更新周期(秒)：".Length );
      string msg= "値が不正です。";
      if( int.TryParse( str, NumberStyles.AllowLeadingWhite|NumberStyles.AllowTrailingWhite|NumberStyles.AllowLeadingSign|
          NumberStyles.AllowThousands, null, out int sec ) ){
        // Accepts 1 to 3600 seconds; for example "30" sets Interval to 30000, which starts the
        // timer if the window is visible.
        if( sec>=1 && sec<=3600 ){ Interval= sec*1000; return; }
        msg= string.Format( "値が範囲外です。\r\n範囲 {0:#,0} ～ {1:#,0}", 1, 3600 );
      }
      MessageBox.Show( AboutC.About, msg, Title, MessageBoxButtons.OK, MessageBoxIcon.Information );
    };
    tb.KeyUp+= ( sndr, ea )=> {
      // If an edit removed the label prefix, the whole text is reset to the prefix plus the
      // current period, with the cursor at the end.
      if( tb.Text.StartsWith("更新周期(秒)：") ) return;
      string text= AboutC.IntervalMenuText();
      tb.Text= text; tb.SelectionStart= text.Length;
    };
    var tUpdate= new ToolStripMenuItem("直ちに値更新 (&U)");
    var tStgs= new ToolStripMenuItem("設定ファイル (&S)");
    if( !MenuMargin ) ((ToolStripDropDownMenu)tStgs.DropDown).ShowImageMargin= false;
    var tStgsShell= new ToolStripMenuItem("シェル・メニュー … (&S)");
    if( !MenuMargin ) ((ToolStripDropDownMenu)tStgsShell.DropDown).ShowImageMargin= false;
    // Each sub-item's Tag holds the full file path, which the click passes on to the shell menu.
    tStgsShell.DropDownItemClicked+= ( sender, e )=> { shellM( (string)e.ClickedItem.Tag ); };
    var tStgsCopy= new ToolStripMenuItem("パスをコピー (&C)");
    if( !MenuMargin ) ((ToolStripDropDownMenu)tStgsCopy.DropDown).ShowImageMargin= false;
    tStgsCopy.DropDownItemClicked+= ( sender, e )=> { CopyPathToClipboard( (string)e.ClickedItem.Tag ); };
    var tStgsDir = new ToolStripMenuItem("フォルダを開く (&O)");

    tStgs.DropDownItems.Add( tStgsShell );
    tStgs.DropDownItems.Add( tStgsCopy );
    tStgs.DropDownItems.Add( tStgsDir );
    tStgs.DropDownItemClicked+= ( sndr, ea )=> {
      ToolStripItem item= ea.ClickedItem;
      if( item==tStgsShell || item==tStgsCopy ){
        // With exactly one settings file, the parent items act on it directly; with several, only
        // the per-file sub-items do.
        if( Stgs.Files!=null && Stgs.Files.Length==1 ){var path= Path.Combine( Stgs.Directory!, Stgs.Files[0].Name! );
          if( item==tStgsShell ) shellM( path ); else CopyPathToClipboard( path );
        }
      }else
      if( item==tStgsDir ){ OpenStgsDir(); }
    };

    var tCpu= new ToolStripMenuItem("CPU 時間追加測定 (&A)");
    tCpu.ToolTipText= "追加で開始時刻を基点に\r\nCPU 時間を表示します。";
    var tCpuStart  = new ToolStripMenuItem("測定開始 (&S)");
    tCpuStart.ToolTipText= "Shift+ で解除\r\n測定中の場合は再開始";
    var tCpuExcOh  = new ToolStripMenuItem("値更新分を除いた値表示 (&W)");
    var tCpuShowOh = new ToolStripMenuItem("値更新分を表示 (&V)");

    tCpu.DropDownItems.AddRange( new ToolStripItem[]{ tCpuStart, tCpuExcOh, tCpuShowOh } );
    tCpu.DropDownItemClicked+= ( sender, e )=> {
      Keys key= ModifierKeys; ToolStripItem item= e.ClickedItem;
      if( item==tCpuStart ){
        // Shift+click stops the extra measurement; a plain click starts it, or restarts it from
        // zero if already running.
        if( key==Keys.Shift ) AboutC.CCpuTime.On= false; else AboutC.CCpuTime.Start();
      }else if( item==tCpuExcOh ){
        // Toggling the overhead option restarts a running measurement, so the summed overhead
        // always matches the measured span.
        AboutC.CCpuTime.ShowExceptOverHead^= true;
          if( AboutC.CCpuTime.On ) AboutC.CCpuTime.Start();
      }else if( item==tCpuShowOh ){
        // Three states: 0 becomes the default of 8, and otherwise the sign flips. So 8 becomes -8,
        // which hides and clears the list, and -8 becomes 8 again.
        AboutC.CCpuTime.NumShowOverHeads= AboutC.CCpuTime.NumShowOverHeads==0 ?
          CCpuTime.NumShowOverHeadsDefault : -AboutC.CCpuTime.NumShowOverHeads;
        if( AboutC.CCpuTime.NumShowOverHeads<=0 ) AboutC.CCpuTime.OverHeads.Clear();
      }
    };

    var  tSep1= new ToolStripSeparator();
    var  tSep2= new ToolStripSeparator();
    var  tHelp= new ToolStripMenuItem( HelpText ?? "説明書を開く (&H)" );

    cms.Items.AddRange( new ToolStripItem[]{ tCopy, tModules, tSep1, tPeriodic, tb, tUpdate, tSep2, tCpu, tStgs, tHelp } );
    cms.Opening+= ( sndr, ea )=> {
      // When Menu is off, the menu is suppressed even though the strip may still be attached.
      ea.Cancel= !AboutC.Menu_; if( !Menu_ ) { return; }

      bool s= AboutC.Stgs!=null && AboutC.Stgs.Directory!=null;
      tStgs.Visible= s;
      if( s ){
        CStgsFile[]? sett1= AboutC.Stgs!.Files;
        bool s1= sett1!=null && sett1.Length!=0;
        tStgsShell.Enabled= s1; tStgsCopy.Enabled= s1;
        if( s1 ){ tStgsShell.DropDownItems.Clear(); tStgsCopy.DropDownItems.Clear();
          if( sett1!.Length>1 ){ for( int i= 0; i<sett1.Length; i++ ){
            // The access key is the upper-cased first letter of the file name, or the 1-based
            // index when AccKeyNumber is set. Only its last character is used, so index 12 gives
            // "2".
            string nam= sett1[i].Name!; string head1= !AccKeyNumber && nam!=null && nam.Length>0 ? nam[0].ToString().ToUpper() : (i+1).ToString();
            txt= $"{nam} (&{head1[head1.Length-1]})";
            string path= Path.Combine( Stgs!.Directory!, nam ); tStgsCopy.DropDownItems.Add( txt ).Tag= path;
            var dropItem= tStgsShell.DropDownItems.Add( txt ); dropItem.Tag= path;
            // Files that do not exist stay copyable but get a disabled shell-menu entry.
            if( !File.Exists( path ) ) dropItem.Enabled= false;
          }}
          else tStgsShell.Enabled= File.Exists( Path.Combine( Stgs.Directory!, sett1[0].Name! ) );
        }
        tStgsDir.Enabled= Directory.Exists( Stgs.Directory );
      }
      tCpu.Visible= AboutC.CCpuTime.ShowMenu;
      if( AboutC.CCpuTime.ShowMenu ){
        // Three-state display: checked when measuring with overhead excluded, indeterminate when
        // measuring without that, unchecked when not measuring.
        tCpu.CheckState= AboutC.CCpuTime.On ? AboutC.CCpuTime.ShowExceptOverHead ? CheckState.Checked : CheckState.Indeterminate : CheckState.Unchecked;
        tCpuStart .Checked= AboutC.CCpuTime.On;
        tCpuExcOh .Checked= AboutC.CCpuTime.ShowExceptOverHead;
        tCpuShowOh.Checked= AboutC.CCpuTime.NumShowOverHeads>0;
      }
      bool p= AboutC.Interval_>0; tPeriodic.Checked= p;
      tb.Text= AboutC.IntervalMenuText();

      bool h= AboutC.OnHelp!=null; tHelp.Visible= h;
    };
    cms.ItemClicked+= ( sndr, ea )=> { Keys key= ModifierKeys; ToolStripItem item= ea.ClickedItem;
      if( item==tCopy ){
        if( key==Keys.Shift ){ cms.Close(); CopyImage(); }else{ CopyText(); }
      }else if( item==tModules ){
        // Shift adds signature, PE security flags and write-time columns, which is slow. Holding
        // Ctrl produces tab-separated text without padding.
        bool f= key.HasFlag( Keys.Shift ), noCtrl= !key.HasFlag( Keys.Control );
        if( f ){
          // Update repaints the menu so the busy text shows before the slow per-module work
          // starts.
          tModules.Text= "署名検証など処理中です。"; tModules.ForeColor= SystemColors.HotTrack; cms.Update(); }
        var tabs= new List<string[]>();
        string[] first= f ?
        new string[]{ "Name", "Base address", "Size KB", "Description", "Version", "Company", "Signature", "ASLR", "DEP", "CF Guard", "Last write", "File path" } :
        new string[]{ "Name", "Base address", "Size KB", "Description", "Version", "Company", "File path" } ;
        tabs.Add( first ); var collect= thisProcess!.Modules;
        IMAGE_DLLCHARACTERISTICS c= default;
        foreach( ProcessModule mod in collect ){
          // The flags are read only in the extended mode; otherwise c stays default and is unused.
          if( f ) c= PeDllCharacteristics.Read( mod.FileName );
          tabs.Add( f ?
        new string[]{ mod.ModuleName,
          "0x"+mod.BaseAddress.ToInt64().ToString("X"),
          string.Format("{0:#,0}", mod.ModuleMemorySize/1024),
          mod.FileVersionInfo.FileDescription, mod.FileVersionInfo.FileVersion,
          mod.FileVersionInfo.CompanyName,
          Util.FileSignature( mod.FileName ),
          c.HasFlag(IMAGE_DLLCHARACTERISTICS.HIGH_ENTROPY_VA) ? "ASLR-H" : c.HasFlag(IMAGE_DLLCHARACTERISTICS.DYNAMIC_BASE) ? "ASLR" : null,
          ( c.HasFlag(IMAGE_DLLCHARACTERISTICS.NX_COMPAT ) ? "DEP" : null ),
          ( c.HasFlag(IMAGE_DLLCHARACTERISTICS.GUARD_CF  ) ? "CF Guard" : null ),
          File.GetLastWriteTime(mod.FileName).ToString(csDate) ?? "", mod.FileName } :
        new string[]{ mod.ModuleName,
          "0x"+mod.BaseAddress.ToInt64().ToString("X"),
          string.Format("{0:#,0}", mod.ModuleMemorySize/1024),
          mod.FileVersionInfo.FileDescription, mod.FileVersionInfo.FileVersion,
          mod.FileVersionInfo.CompanyName,
          mod.FileName } );
        }
        if( noCtrl ){
          // 列幅を揃える (アドレスとサイズは右詰、他は左詰)
          int lines= tabs.Count;
          int[] strLenAll= new int[lines];
          // Every column except the last, the file path, is padded to its widest entry, measured
          // with Util.StringWidth.Count.
          for( int col= 0; col< first.Length-1 /* File path 以外*/; col++ ){ int length= 0;
            for( int line= 0; line<lines; line++ ){ int strWid= Util.StringWidth.Count( tabs[line][col] );
              strLenAll[line]= strWid; length= Math.Max( length, strWid );
            }
            for( int line= 0; line<lines; line++ ){ var row= tabs[line]; string blnk= new string(' ',length-strLenAll[line]);
              // Columns 1 and 2, the base address and the size, are right-aligned; all others are
              // left-aligned.
              if( col==1 || col==2 ) row[col]= blnk+row[col]; else row[col]= row[col]+blnk;
        }}}
        var msgs= new List<string>();
        string delim= noCtrl ? " " : "\t";  // TSV なら "\t"、そうでないなら " "
        // The header line gives the module count, process name, decimal process ID and the current
        // date and time.
        msgs.Add(   string.Format( "{0:#,0}", collect.Count )+delim+"modules"+delim+thisProcess.ProcessName+delim
          +string.Format("({0:#,0})", thisProcess.Id )+delim+ System.DateTime.Now.ToString( csDate ) );
        // The null entries become empty lines when joined, separating the header from the table
        // and ending the text.
        msgs.Add( null );
        foreach( var oneline in tabs ) msgs.Add( string.Join( delim, oneline ) ); msgs.Add( null );
        // Clipboard failures are ignored, so a busy clipboard just leaves the copy undone.
        try{ Clipboard.SetText( string.Join( "\r\n", msgs ) ); }catch{}
        // The original caption is restored from Tag, and the normal colour is borrowed from the
        // Copy item.
        if( f ){ tModules.Text= (string?)(tModules.Tag); tModules.ForeColor= tCopy.ForeColor; }
      }else if( item==tPeriodic ){
        // Negating flips between paused and running while keeping the period; for example -10000
        // becomes 10000, starting 10 s updates.
        AboutC.Interval= -AboutC.Interval_;
      }else if( item==tUpdate ){
        // The timer is stopped around the manual update, so the next periodic tick comes a full
        // period later.
        tmUpdate.Stop(); UpdateValue(); if( AboutC.Interval_>0 ) tmUpdate.Start();
      }else if( item==tHelp ){
        AboutC.OnHelp!();
    }};
    cms.ResumeLayout();
    void shellM( string path ){
      // Shell-menu errors are reported only when DevEnv is set; otherwise they pass silently.
      if( ShellContextMenu.PopupMenu( path, Handle, Cursor.Position )== ShellContextMenu.EResult.Error )
        if( AboutC.DevEnv ) MsgBoxA.MBox( "ShellContextMenu: "+ShellContextMenu.LastError?.Message );
    }
  }
  /// <summary>
  /// Shows whole seconds regardless of pause state; for example -10000 and 10000 both give 10.
  /// </summary>
  internal static string IntervalMenuText(){ return string.Format( "{0} {1:#,0}", "更新周期(秒)：", Math.Abs(Interval_/1000) ); }

  /// <summary>パスをクリップボードにコピー。空白を含む場合は引用符で囲む</summary>
  internal static void CopyPathToClipboard( string path ){
    // A path with a space is wrapped in double quotes, so it can be pasted as a single
    // command-line argument.
    if( path.IndexOf(' ')!=-1 ) path= "\""+path+"\"";
    try{ Clipboard.SetText( path ); }catch{}
  }
  #endregion
  #region 標準的なメニュー操作

  /// <summary>▶文字列をクリップボードにコピー</summary>
  private void CopyText(){
    // The title carries the time the displayed values were built.
    string tit= Text.TrimStart()+" ("+aboutDate.ToString(csDate)+")";
    string content= laFixed.Text+"\r\n"+laVar.Text+"\r\n"+
      ( !IsStgs ? null : laStgs.Text ?? "" );
    // The dashed rule under the title is as wide as the widest line, according to
    // Util.StringWidth.MaxCount.
    int width= Math.Max( Util.StringWidth.MaxCount( tit ), Util.StringWidth.MaxCount( content ) );
    string str= tit+"\r\n"+new string('-',width)+"\r\n"+content;
    try{ Clipboard.SetText( str ); }catch{}
  }

  /// <summary>画像をクリップボードに</summary>
  private void CopyImage(){ SendKeys.Send("%{PRTSC}"); }

  /// <summary>左ボタンでの表示文字列のドラッグ</summary>
  private void ControlMouseDown( object sender, MouseEventArgs e ){
    if( !CopyDrag || e.Button!=MouseButtons.Left ) return;
    // Dragging offers the same window text as DialogText, as a copy operation.
    DoDragDrop( DialogText(), DragDropEffects.Copy );
  }

  /// <summary>ダイアログ全体を文字列にする</summary>
  private string DialogText(){
    // Disabled buttons are left out, and "&" access-key markers are removed from the captions.
    string? BtTxt( Button bt )=> !bt.Enabled ? null : "［"+bt.Text.Replace( "&", "" )+"］";
    string title= Text;
    string? msg= null;
    // Hidden labels are skipped. The settings label already ends with a line break, so it is added
    // without another.
    void AddIf( Control c ){ if( c.Visible ) msg+= c==laStgs ? c.Text : c.Text+"\r\n"; }
    AddIf( laFixed ); AddIf( laVar ); AddIf( laCpuAdd ); AddIf( laStgs );
    string buttons= BtTxt( btUpdate )+BtTxt( btClose );
    int btWid= Util.StringWidth.Count( buttons );
    int width= Math.Max( Math.Max( Util.StringWidth.Count( title ), Util.StringWidth.MaxCount( msg ) ), btWid );
    // Pads the button line on the left, so the buttons appear right-aligned under the rule.
    if( width-btWid>0 ) buttons= new string( ' ', width-btWid )+buttons;
    string line= new string( '-', width );
    return title+"（"+LastUpdate.ToString(csDate)+"）\r\n"+line+"\r\n"+msg+line+"\r\n"+buttons+"\r\n";
  }

  #endregion
  #region イベント ハンドリング
  /// <summary>【更新】ボタンによる値更新を可能にする</summary>
  internal static bool? UpdateButton{ get=> UpdateButton_;
    set{ if( value==UpdateButton_ ) return; else UpdateButton_= value;
      // Null returns control to the automatic rule, which shows the button while updates are not
      // running.
      if( About!=null ) About.btUpdate.Visible= value ?? Interval_<=0;
    }
  } static bool? UpdateButton_;
  /// <summary>【更新】ボタン提供時の btUpdate.Click イベントハンドラ</summary>
  private void BtUpdateClick( object sender, EventArgs e ){
    UpdateValue();
  }
  #endregion

  #region Windows Forms Designer generated code

  /// <summary>クリーンアップ</summary>
  /// <param name="disposing">マネージドリソースは破棄すべき場合 true</param>
  protected override void Dispose( bool disposing ){
    // components owns the timer, tooltip and context menu, so they are released with the form.
    if( disposing && components!=null ){ components.Dispose(); }
    base.Dispose( disposing );
  }

  private IContainer components;

  internal System.Windows.Forms.Button btClose;
  internal Button btUpdate;

  internal System.Windows.Forms.Label laFixed;
  internal System.Windows.Forms.Label laStgs;
  internal Label laCpuAdd;
  internal System.Windows.Forms.Label laVar;

  private System.Windows.Forms.Timer tmUpdate;
  private LinkLabel LlInfoLatest;
  private ToolTip ttGeneral;

  /// <summary>
  /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
  /// コード エディタで変更しないでください。
  /// </summary>
  private void InitializeComponent(){
    components = new Container();
    btClose = new Button();
    laFixed = new Label();
    tmUpdate = new System.Windows.Forms.Timer(components);
    laVar = new Label();
    laStgs = new Label();
    btUpdate = new Button();
    laCpuAdd = new Label();
    LlInfoLatest = new LinkLabel();
    ttGeneral = new ToolTip(components);
    SuspendLayout();
    // 
    // btClose
    // 
    btClose.AutoSize = true;
    btClose.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    btClose.Location = new Point(190, 97);
    btClose.MinimumSize = new Size(75, 25);
    btClose.Name = "btClose";
    btClose.Size = new Size(75, 25);
    btClose.TabIndex = 6;
    btClose.Text = "閉じる(&C)";
    btClose.UseVisualStyleBackColor = true;
    btClose.Click += BtOkClick;
    // 
    // laFixed
    // 
    laFixed.AutoSize = true;
    laFixed.Location = new Point(10, 20);
    laFixed.Name = "laFixed";
    laFixed.Size = new Size(0, 12);
    laFixed.TabIndex = 0;
    laFixed.MouseDown += ControlMouseDown;
    // 
    // tmUpdate
    // 
    tmUpdate.Tick += TmUpdateTick;
    // 
    // laVar
    // 
    laVar.AutoSize = true;
    laVar.Location = new Point(10, 32);
    laVar.Name = "laVar";
    laVar.Size = new Size(0, 12);
    laVar.TabIndex = 1;
    laVar.MouseDown += ControlMouseDown;
    // 
    // laStgs
    // 
    laStgs.AutoSize = true;
    laStgs.Location = new Point(10, 44);
    laStgs.Name = "laStgs";
    laStgs.Size = new Size(0, 12);
    laStgs.TabIndex = 2;
    laStgs.MouseDown += ControlMouseDown;
    // 
    // btUpdate
    // 
    btUpdate.AutoSize = true;
    btUpdate.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    btUpdate.Location = new Point(100, 97);
    btUpdate.MinimumSize = new Size(75, 25);
    btUpdate.Name = "btUpdate";
    btUpdate.Size = new Size(75, 25);
    btUpdate.TabIndex = 5;
    btUpdate.Text = "値更新(&R)";
    btUpdate.UseVisualStyleBackColor = true;
    btUpdate.Click += BtUpdateClick;
    // 
    // laCpuAdd
    // 
    laCpuAdd.AutoSize = true;
    laCpuAdd.Location = new Point(10, 66);
    laCpuAdd.Name = "laCpuAdd";
    laCpuAdd.Size = new Size(0, 12);
    laCpuAdd.TabIndex = 3;
    laCpuAdd.MouseDown += ControlMouseDown;
    // 
    // LlInfoLatest
    // 
    LlInfoLatest.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
    LlInfoLatest.AutoSize = true;
    LlInfoLatest.Location = new Point(34, 97);
    LlInfoLatest.Name = "LlInfoLatest";
    LlInfoLatest.Size = new Size(53, 12);
    LlInfoLatest.TabIndex = 4;
    LlInfoLatest.TabStop = true;
    LlInfoLatest.Text = "最新情報";
    LlInfoLatest.LinkClicked += LlInfoLatestLinkClicked;
    // 
    // ttGeneral
    // 
    ttGeneral.ShowAlways = true;
    // 
    // AboutC
    // 
    AutoScaleDimensions = new SizeF(96F, 96F);
    AutoScaleMode = AutoScaleMode.Dpi;
    ClientSize = new Size(280, 130);
    Controls.Add(LlInfoLatest);
    Controls.Add(laCpuAdd);
    Controls.Add(btUpdate);
    Controls.Add(laStgs);
    Controls.Add(laVar);
    Controls.Add(laFixed);
    Controls.Add(btClose);
    FormBorderStyle = FormBorderStyle.FixedSingle;
    KeyPreview = true;
    MaximizeBox = false;
    MinimizeBox = false;
    Name = "AboutC";
    StartPosition = FormStartPosition.Manual;
    Text = "AboutC";
    FormClosing += AboutC_FormClosing;
    Load += AboutC_Load;
    VisibleChanged += AboutC_VisibleChanged;
    KeyDown += AboutC_KeyDown;
    MouseDown += ControlMouseDown;
    ResumeLayout(false);
    PerformLayout();
  }

  /// <summary>ウィンドウ表示状態が変わったとき発生</summary>
  private void AboutC_VisibleChanged(object sender, EventArgs e){ if( Visible ) RaiseFocusStartUpdateTimerIf();}

  /// <summary>値を更新してモーダル表示する</summary>
  internal static DialogResult ShowDialog( IWin32Window owner ){
    if( About==null ) new AboutC();
    // Reuses the existing instance if there is one, so modal and modeless display share state.
    return About.ShowDialogBody( owner );
  }

  /// <summary>ShowDialog の本体</summary>
  internal DialogResult ShowDialogBody( IWin32Window owner ){
    // A form that is already visible cannot be shown modally, so it is hidden first, then
    // refreshed.
    tmUpdate.Stop(); if( Visible ) Hide(); UpdateValue();
    return base.ShowDialog( owner );
  }

  /// <summary>最前面表現 → ボタンにフォーカスを付けて周期更新タイマー起動</summary>
  private void RaiseFocusStartUpdateTimerIf(){
    // Flipping TopMost on and off raises the window to the front without leaving it permanently
    // topmost.
    bool foreTop= TopMost; TopMost= !foreTop; TopMost= foreTop;
    btClose.Focus();
    // Periodic updates resume only when the interval is positive, i.e. not paused.
    if( Interval_>0 ){ tmUpdate.Interval= Interval_; tmUpdate.Start(); }
  }

  /// <summary>サスペンド・レジュームを通知する</summary>
  /// <param name="suspend">サスペンド状態になったとき true、レジューム操作後 false</param>
  /// <remarks>
  /// 本当にサスペンド状態を検知するのは、コンソール アプリケーションならサービス ハンドラーへの
  /// 要求、GUI アプリならメッセージ WM_POWERBROADCAST 伴うハンドラー要求になります。
  /// </remarks>
  internal static void SuspendResume( bool suspend ){
    // On suspend, the pending first CPU sample is dropped. On resume, a running extra measurement
    // restarts and the suspend is counted, which switches UpdateValueBody to unbiased running
    // time.
    if( suspend ){ CancelExceptFirstIf(); } else { if( AboutC.CCpuTime.On ) AboutC.CCpuTime.Start(); SuspendCount++; }
  }

  /// <summary>直近の値更新日時</summary>
  private static DateTime LastUpdate= DateTime.MinValue;

  #endregion
  #region そのた
  private void TmUpdateTick( object Sender, EventArgs e ){ UpdateValue(); }
  private void LlInfoLatestLinkClicked( object sender, LinkLabelLinkClickedEventArgs e ){
    // The link opens only when a URL is set; it is then marked as visited.
    if( LatestInfoUrl!=null ){ Process.Start( LatestInfoUrl )?.Dispose(); LlInfoLatest.LinkVisited= true; }
  }

  /// <summary>
  /// 論理プロセッサごとの CPU サイクル時間を取得する。失敗時は null
  /// </summary>
  internal static long[]? GetSystemProcessorCycleTimeInfo(){
    const int SystemProcessorCycleTimeInformation= 108;
    // The first guess is one long per logical processor; the loop grows the buffer when the system
    // asks for more.
    int bufSz= Environment.ProcessorCount*SizeOfLong, i= 0; IntPtr temp;
    while( true ){ // NtQuerySystemInformation からメモリサイズ不足を返された場合の調整ループ
      temp= Marshal.AllocHGlobal( bufSz );
      try{
        // On a size mismatch, the last argument receives the buffer size the system requires.
        NTSTATUS status= NtQuerySystemInformation( SystemProcessorCycleTimeInformation, temp, bufSz, out int sortageSz );
        if( status==NTSTATUS.InfoLengthMismatch || status==NTSTATUS.BufferTooSmall ){ // サイズ不足
          // Retries stop after 1000 attempts; finally frees each buffer, including on continue.
          if( ++i > 1000 ){ return null; } bufSz= sortageSz; continue;
        }
        // NTSTATUS values with the high bit set are warnings or errors, so these return null.
        // Otherwise there is one entry per SizeOfLong bytes of the buffer.
        if( (uint)status>= 0x80000000 ){ return null; } int cores= bufSz/SizeOfLong;
        var iArray= new long[cores]; for( i= 0; i<cores; i++ )
          iArray[i]= Marshal.ReadInt64( temp, SizeOfLong*i ); return iArray;
      }finally{ Marshal.FreeHGlobal( temp ); }
  }}
  #endregion
  #endregion
}
