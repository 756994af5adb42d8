/*
 * Implements a borderless, non-activating form that acts as a tooltip for registered controls,
 * tool strip items and notify icons, and can also be shown directly at a point. Mouse events on
 * each target queue it as oTooltipNext and start tmShow. After the show delay, ShowTooltip
 * resolves the text and ShowBody lays it out, positions the window and fades it in. tmHide then
 * steps through its states (display time or position watching, hide delay, fade-out) until Hide
 * runs. That can chain straight into the next queued target. Both timers share the opacity start
 * fields and the parameter set captured in oParamShow and oParamHide.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// <see cref="ToolTip"/> 代替クラス。<para/>
	/// <see cref="TooltipA.SetTooltip(object, string)"/> 等でツールチップを設定可能。<br/>
	/// 表示の上書きが可能。<br/>
	/// 滑らかな表示切替とフェードインアウト機能を搭載。<br/>
	/// 多くのパラメータを変更可能。<br/>
	/// 文字列はコントロールの <see cref="Control.Text"/> でなく、パラメータで指定。'\0' 区切りで2つ目の本文を罫線で区切って表示する。<br/>
	/// <see cref="TooltipA.onExcept"/> を差し替えて例外の通知方法を変更可能。
	/// </summary>
	internal class TooltipA : Form
	{
		/// <summary>
		/// Windows shell stock icon IDs; MAX_ICONS sets the length of the loaTtIcon cache array,
		/// and only INFO, WARNING, ERROR and HELP are mapped to a system icon in LoadIcon.
		/// </summary>
		internal enum	SHSTOCKICONID : uint
		{
			DOCNOASSOC				= 0,
			DOCASSOC				= 1,
			APPLICATION				= 2,
			FOLDER					= 3,
			FOLDEROPEN				= 4,
			DRIVE525				= 5,
			DRIVE35					= 6,
			DRIVEREMOVE				= 7,
			DRIVEFIXED				= 8,
			DRIVENET				= 9,
			DRIVENETDISABLED		= 10,
			DRIVECD					= 11,
			DRIVERAM				= 12,
			WORLD					= 13,
			SERVER					= 15,
			PRINTER					= 16,
			MYNETWORK				= 17,
			FIND					= 22,
			HELP					= 23,
			SHARE					= 28,
			LINK					= 29,
			SLOWFILE				= 30,
			RECYCLER				= 31,
			RECYCLERFULL			= 32,
			MEDIACDAUDIO			= 40,
			LOCK					= 47,
			AUTOLIST				= 49,
			PRINTERNET				= 50,
			SERVERSHARE				= 51,
			PRINTERFAX				= 52,
			PRINTERFAXNET			= 53,
			PRINTERFILE				= 54,
			STACK					= 55,
			MEDIASVCD				= 56,
			STUFFEDFOLDER			= 57,
			DRIVEUNKNOWN			= 58,
			DRIVEDVD				= 59,
			MEDIADVD				= 60,
			MEDIADVDRAM				= 61,
			MEDIADVDRW				= 62,
			MEDIADVDR				= 63,
			MEDIADVDROM				= 64,
			MEDIACDAUDIOPLUS		= 65,
			MEDIACDRW				= 66,
			MEDIACDR				= 67,
			MEDIACDBURN				= 68,
			MEDIABLANKCD			= 69,
			MEDIACDROM				= 70,
			AUDIOFILES				= 71,
			IMAGEFILES				= 72,
			VIDEOFILES				= 73,
			MIXEDFILES				= 74,
			FOLDERBACK				= 75,
			FOLDERFRONT				= 76,
			SHIELD					= 77,
			WARNING					= 78,
			INFO					= 79,
			ERROR					= 80,
			KEY						= 81,
			SOFTWARE				= 82,
			RENAME					= 83,
			DELETE					= 84,
			MEDIAAUDIODVD			= 85,
			MEDIAMOVIEDVD			= 86,
			MEDIAENHANCEDCD			= 87,
			MEDIAENHANCEDDVD		= 88,
			MEDIAHDDVD				= 89,
			MEDIABLURAY				= 90,
			MEDIAVCD				= 91,
			MEDIADVDPLUSR			= 92,
			MEDIADVDPLUSRW			= 93,
			DESKTOPPC				= 94,
			MOBILEPC				= 95,
			USERS					= 96,
			MEDIASMARTMEDIA			= 97,
			MEDIACOMPACTFLASH		= 98,
			DEVICECELLPHONE			= 99,
			DEVICECAMERA			= 100,
			DEVICEVIDEOCAMERA		= 101,
			DEVICEAUDIOPLAYER		= 102,
			NETWORKCONNECT			= 103,
			INTERNET				= 104,
			ZIPFILE					= 105,
			SETTINGS				= 106,
			DRIVEHDDVD				= 132,
			DRIVEBD					= 133,
			MEDIAHDDVDROM			= 134,
			MEDIAHDDVDR				= 135,
			MEDIAHDDVDRAM			= 136,
			MEDIABDROM				= 137,
			MEDIABDR				= 138,
			MEDIABDRE				= 139,
			CLUSTEREDDRIVE			= 140,
			MAX_ICONS				= 175 // オペレーティング システムでサポートされている SHSTOCKICONID 列挙定数の数を表します
		}

		/// <summary>
		/// Sentinel meaning "no point recorded", used for oMouseLoc and oCursorPrev.
		/// </summary>
		private	static readonly Point	oPointM1	= new(-1, -1);
		/// <summary>
		/// Static and read in CreateParams, so a change only affects window handles created
		/// afterwards.
		/// </summary>
		internal static			bool	bShadow		= true;
		/// <summary>
		/// True only when a project folder named after the executing assembly exists at a fixed
		/// relative path under the user's Documents folder; OnException shows nothing otherwise.
		/// </summary>
		private static readonly bool bDevelopEnv =
				Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Visual Studio 2013\Projects\" + Assembly.GetExecutingAssembly().GetName().Name));

		internal enum	EMouseLoc		// ツールチップの表示位置
		{
			TopLeftMouse	,// マウスカーソルの下 左端をカーソル位置に
			TopCenterMouse	,// マウスカーソルの下 中央をカーソル位置に
			TopRightMouse	,// マウスカーソルの下 右端をカーソル位置に
			TopLeft			,// 左上をカーソル位置に
			TopRight		,// 右上をカーソル位置に
			BottomLeft		,// 左下をカーソル位置に
			BottomRight		,// 右下をカーソル位置に
			Center			,// 中央をカーソル位置に
		}

		/// <summary>
		/// The normal order is Duration (or Location for notify icons), then Delay, then Opacity,
		/// then Hide; tmHide_Tick can send Location, Delay or Opacity back to Location at full
		/// opacity while the cursor stays on the target or the tooltip.
		/// </summary>
		internal enum	EHideTimer		// 非表示タイマーが設定する次状態
		{
			None,				// 非表示タイマー停止
			Duration,			// 表示時間の経過待ち
			Location,			// マウス位置の監視
			Delay,				// 非表示遅延の経過待ち
			Opacity,			// 非表示不透明度調整中
		}

		/// <summary>
		/// Delay leads to ShowTooltip and then Opacity (fade-in); when the fade reaches 1, control
		/// passes to the hide timer and this returns to None.
		/// </summary>
		private enum	EShowTimer		// 表示タイマーが設定する次状態
		{
			None,				// 表示タイマー停止
			Delay,				// 表示処理 表示遅延時間まで経過したら表示不透明度表示を開始
			Opacity,			// 表示不透明度 表示不透明度調整中
		}

		internal delegate void	onException(Exception ex, params string[] infs);
		internal delegate void	onTooltipHide();
		/// <summary>
		/// Called just before showing, so the text can be built from current state; returning null
		/// for both title and text cancels the show.
		/// </summary>
		internal delegate void	onTooltipShowing(object sender, out string? sTitle, out string? sText, out ToolTipIcon eIcon);
		internal delegate void	onTooltipShowingSIID(object sender, out string? sTitle, out string? sText, out SHSTOCKICONID? eSIID);

		// パラメータ
		internal class CParameter
		{
			/// <summary>
			/// All times in this class are milliseconds, as passed to Timer.Interval and compared
			/// with elapsed TotalMilliseconds.
			/// </summary>
			internal bool	bNotHideMouseIn;	// 自身の表示矩形にマウスがあるときは非表示にしない
			internal bool	bNotHideDuration;	// 対象矩形にマウスがあるときは非表示にしない
			internal bool	bShowAlways;		// false ならアクティブフォーム外のコントロールでは表示しない
			internal bool	bWorkingArea;		// 作業領域に収める
			internal int	iShowDelay;			// 表示遅延
			internal int	iLocInterval;		// 位置監視間隔
			internal int	iHideDelay;			// 非表示遅延
			internal int	iShowOpaTime;		// フェードイン時間
			internal int	iHideOpaTime;		// フェードアウト時間
			internal int	iOpacityInterval;	// 表示非表示不透明度調整間隔
			internal int	iShowDuration;		// 非表示遅延を含まない表示時間
			internal double dMaxSizeRatio;		// 表示最大サイズ 作業領域の幅、高さに対する倍率

			/// <summary>
			/// Every field is a value type, so the shallow copy is fully independent of the source.
			/// </summary>
			internal CParameter	Clone()			// フィールド値をコピーした新しいオブジェクトを返します。
			{
				return (CParameter)MemberwiseClone();
			}
		}

		internal const		char				ccDelim		= '\0';			// 本文の区切り文字
		/// <summary>
		/// When false, notify icons use the same parameter set as controls (see oTooltipParameter).
		/// </summary>
		internal	bool				bNiParam	= true;
		internal	EMouseLoc			MouseLocShow= EMouseLoc.BottomRight;// bMouseLocShow 使用時の表示位置
		internal	EMouseLoc?			MenuMouse	= EMouseLoc.TopRightMouse;// ToolStripItem の表示位置
		internal	bool				bPartition	= true;			// 本文と本文2 の間に罫線を表示
		/// <summary>
		/// Example: a cursor 32 pixels high and 0.65 give an offset of (int)20.8 = 20 pixels below
		/// the hot spot.
		/// </summary>
		internal	float				MouseLocY	= 0.65f;		// マウスカーソル高さに対する下方向のずらし比率
		/// <summary>
		/// Instance delegate, so each tooltip can route its own exceptions; the default is the
		/// static OnException.
		/// </summary>
		internal	onException			onExcept	= OnException;
		internal	bool				InMouse;					// マウス側へ寄せて表示
		internal	EMouseLoc			MouseLoc;					// 表示位置
		internal	bool				bMouseLocShow;				// Show() での表示に MouseLocShow を使う
		/// <summary>
		/// Set only for tooltips started from a registration; Control_MouseLeave ignores events
		/// from anything else.
		/// </summary>
		internal	object?				oOwner;						// 表示中のツールチップの対象
		internal	object?				oOwnerLast;					// 最後に表示したときの対象
		private		int					_InMousePixcels = 10;	// InMouse 時にマウス側へ寄せるピクセル数
		private		Point				oMouseLoc	= oPointM1;
		/// <summary>
		/// Start time of the current fade, shared by fade-in and fade-out together with dOpaStart.
		/// </summary>
		private		DateTime			dtOpacity	= DateTime.MinValue;
		/// <summary>
		/// Holds at most one entry per component, because SetTooltip updates an existing entry
		/// instead of adding another.
		/// </summary>
		private		List<CTooltip>		loTooltip	= new ();
		/// <summary>
		/// Last cursor position seen by NotifyIcon_MouseMove, used to ignore repeated events at the
		/// same point.
		/// </summary>
		private		Point				oCursorPrev	= oPointM1;
		private		int					iIconIndex	= -1;			// loaTtIcon 使用インデックス
		private		Rectangle			oRectPrev	= new (0 ,0, Int32.MaxValue, Int32.MaxValue);

		internal CParameter? oTtParam
		{
			get
			{
				return _oTtParam;
			}
			set
			{
				if (value != null)
				{
					// Both intervals drive repeating timer states; StartHideTimer and
					// StartShowTimer tick synchronously instead of starting the timer when an
					// interval is 0 or less.
					if (value.iLocInterval < 1 || value.iOpacityInterval < 1)
					{
						throw new ArgumentOutOfRangeException("iLocInterval,iOpacityInterval", value.iLocInterval.ToString() + "," + value.iOpacityInterval.ToString());
					}
				}
				_oTtParam = value;
			}
		}
		internal CParameter? oTtParamNi
		{
			get
			{
				return _oTtParamNi;
			}
			set
			{
				if (value != null)
				{
					if (value.iLocInterval < 1 || value.iOpacityInterval < 1)
					{
						throw new ArgumentOutOfRangeException("iLocInterval,iOpacityInterval", value.iLocInterval.ToString() + "," + value.iOpacityInterval.ToString());
					}
				}
				_oTtParamNi = value;
			}
		}
		internal Font TitleFont
		{
			get
			{
				return lbTitle.Font;
			}
			set
			{
				lbTitle.Font = value;
			}
		}
		/// <summary>
		/// lbText and lbTextB always share a font so the two bodies line up.
		/// </summary>
		internal Font TextFont
		{
			get
			{
				return lbText.Font;
			}
			set
			{
				lbText.Font = value;
				lbTextB.Font = value;
			}
		}
		internal	int InMousePixcels
		{
			get
			{
				return _InMousePixcels;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException(nameof(value), "値 " + value.ToString());
				}
				_InMousePixcels = value;
			}
		}

		private CParameter? _oTtParam;			// 非通知領域アイコンのツールチップのパラメータ
		private CParameter? _oTtParamNi;		// 通知領域アイコンのツールチップのパラメータ

		private List<Icon>[]? loaTtIcon;		// Icon 表示用アイコンリスト [SHSTOCKICONID]

		private EShowTimer		eShowTimer;			// 表示タイマーの現在状態
		internal EHideTimer		eHideTimer;			// 非表示タイマーの現在状態
		/// <summary>
		/// Opacity at the moment a fade starts, so a fade that begins mid-way continues from the
		/// current value.
		/// </summary>
		private double dOpaStart;					// 不透明度開始値
		/// <summary>
		/// Set once a show delay has elapsed; after that, a fade-out that ends with a target queued
		/// shows it directly without another delay.
		/// </summary>
		private bool			bShowDelay;			// 表示遅延があった
		private CTooltip?		oTooltipNext;		// 次に表示するオブジェクト、そのツールチップ情報
		private CTooltip?		oTooltip;			// 表示がありなら (Visible or 遅延)
		/// <summary>
		/// Screen rectangle the cursor must stay in: the client area of a control, the bounds of a
		/// form or tool strip item, or a 32x32 square around the cursor for a notify icon.
		/// </summary>
		private Rectangle		oOwnerBounds;		// Visible であるとき表示オーナー範囲 非 Visible でない場合 定義されない
		private DateTime		dtHideOpa;			// 通知領域アイコンで不透明度を維持する期限
		/// <summary>
		/// oParamShow is chosen when a show is requested; ShowBody copies it into oParamHide, so
		/// the hide phase keeps the parameters of the tooltip actually shown even if oParamShow
		/// changes meanwhile.
		/// </summary>
		private CParameter?		oParamShow;			// 表示時アクセス等のパラメータ
		private CParameter?		oParamHide;			// 非表示時アクセス等のパラメータ
		private int				iDuration;			// 非表示遅延を含まない表示時間
		internal bool			bDisableShowNew;	// 新規表示を抑制
		internal onTooltipHide?	onHide;				// ツールチップが完全に隠れたときのイベントハンドラ
		private System.Windows.Forms.Timer		tmHide;
		private PictureBox		pbIcon;
		private System.Windows.Forms.Timer		tmShow;
		private Panel			pnPanel;
		private System.ComponentModel.IContainer components;

		#region Designer
		internal ContextMenuStrip ctmTooltip;
		internal Label lbText;
		internal Label lbTitle;
		internal Label lbTextB;
		internal Label lbSep;
		#endregion Designer

		/// <summary>
		/// The icon cache starts with every slot null; slots are filled lazily by LoadIcon when
		/// UpdateView first needs an ID.
		/// </summary>
		internal TooltipA()
		{
			InitializeComponent();
			Disposed	+= TooltipA_Disposed;

			// lbSep is drawn only through its border, so it has no text and a fixed size that
			// UpdateView sets as 1 pixel high or wide.
			lbSep.Text	= null;
			lbSep.AutoSize	= false;
			loaTtIcon	= new List<Icon>[(int)SHSTOCKICONID.MAX_ICONS];
		}

		protected override CreateParams CreateParams
		{
			[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)] get
			{
				CreateParams cp;
				// If the base property throws, a blank CreateParams is used and the exception is
				// reported, so the drop-shadow style is still applied.
				try
				{
					cp = base.CreateParams;
				}
				catch (Exception ex)
				{
					cp = new CreateParams();
					onExcept(ex, "CreateParams");
				}
				if (TooltipA.bShadow)
				{
					cp.ClassStyle |= 0x00020000;	// CS_DROPSHADOW
				}
				return cp;
			}
		}

		/// <summary>
		/// Keeps focus in the application window when the tooltip appears.
		/// </summary>
		protected override bool ShowWithoutActivation
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// コンポーネントのツールチップ設定を解除する。設定が無ければ処理は無い。
		/// </summary>
		/// <param name="oComponent">設定対象</param>
		/// <returns>設定があったか</returns>
		internal	bool bUnsetTooltip(object oComponent)
		{
			// Removes only the first match found from the end; that is enough because each
			// component has at most one entry.
			for (int i = loTooltip.Count -1; i >= 0; i--)
			{
				if (loTooltip[i].oComponent == oComponent)
				{
					if (oComponent is Control)
					{
						((Control)oComponent).MouseEnter	-= Control_MouseEnter;
						((Control)oComponent).MouseLeave	-= Control_MouseLeave;
					}
					else if (oComponent is ToolStripItem)
					{
						((ToolStripItem)oComponent).MouseEnter	-= Control_MouseEnter;
						((ToolStripItem)oComponent).MouseLeave	-= Control_MouseLeave;
					}
					else // NotifyIcon
					{
						((NotifyIcon)oComponent).MouseMove	-= NotifyIcon_MouseMove;
					}

					loTooltip.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		// 表示中の Title、Text、TextB を、幅の最大値の罫線で区切ってクリップボードへコピー
		internal void CopyText()
		{
			// Lines are collected only from the visible labels, so the copy matches what is on
			// screen.
			List<string> ls = new();
			int max = 0;
			void AddAndMaxWidth(string str)
			{
				max = Math.Max(max, Util.StringWidth.MaxCount(str));
				ls.Add(str);
			}

			if (lbTitle.Visible)
				AddAndMaxWidth(lbTitle.Text);
			if (lbText.Visible)
				AddAndMaxWidth(lbText.Text);
			if (lbTextB.Visible)
				AddAndMaxWidth(lbTextB.Text);

			string? str = null;
			switch (ls.Count)
			{
			case 0:
				break;
			case 1:
				str = ls[0];
				break;
			default:
				// The separator is as many '-' characters as the largest Util.StringWidth.MaxCount
				// result; if it gives 4 for "Info" and 5 for "Hello", the result is
				// "Info\r\n-----\r\nHello".
				str = string.Join("\r\n" + new string('-', max) + "\r\n", ls.ToArray());
				break;
			}
			try
			{
				// With no visible label, str is null and only the line break is copied.
				Clipboard.SetText(str + "\r\n");
			}
			catch (Exception ex)
			{
				onExcept(ex, "CopyText", "Clipboard.SetText()");
			}
		}

		/// <summary>
		/// チップアイコンの当該定数を返す。
		/// </summary>
		/// <param name="eIcon"></param>
		/// <returns></returns>
		private SHSTOCKICONID? eStockIconId(ToolTipIcon eIcon)
		{
			// ToolTipIcon.None and any other value give null, which UpdateView treats as "no
			// icon".
			SHSTOCKICONID? eSIID = null;
			switch (eIcon)
			{
			case ToolTipIcon.Info:		eSIID = SHSTOCKICONID.INFO;		break;
			case ToolTipIcon.Warning:	eSIID = SHSTOCKICONID.WARNING;	break;
			case ToolTipIcon.Error:		eSIID = SHSTOCKICONID.ERROR;	break;
			default:													break;
			}
			return eSIID;
		}

		/// <summary>
		/// 即時非表示にして、表示先のオーナーフォームの関係を解除する
		/// </summary>
		internal void Hide()
		{
			// Stops the hide timer first, so a pending tick cannot act on a tooltip that is
			// already hidden.
			tmHide.Stop();

			eHideTimer	= EHideTimer.None;
			try
			{
				Opacity		= 0.0;
			}
			catch (Exception ex)
			{
				onExcept(ex, "Hide", "Opacity = 0\r\n" + ex.Message);
			}
			base.Hide();
			// Clearing Owner releases the link to the owner form, so the next show can attach to
			// another window.
			Owner		= null;
			oTooltip	= null;
			oOwner		= null;
			if (onHide != null)
			{
				// Raised on every Hide, including the internal hide that ShowBody does before
				// replacing a visible tooltip.
				onHide();
			}
		}

		/// <summary>
		/// パラメータを設定する
		/// </summary>
		/// <param name="bNormal">非通知領域アイコンを含む場合</param>
		/// <param name="bNi">通知領域アイコンを含む場合</param>
		/// <remarks>通常用では <see cref="MouseLoc"/>、<see cref="InMouse"/>、<see cref="InMousePixcels"/> も初期化する。</remarks>
		internal void InitParameter(bool bNormal, bool bNi)
		{
			if (bNormal)
			{
				// Defaults for controls and tool strip items: 500 ms show delay, 300 ms fade-in, 5
				// s display, 500 ms hide delay and 500 ms fade-out.
				oTtParam = new CParameter()
				{
					bNotHideMouseIn = true,
					bNotHideDuration= true,
					bShowAlways		= true,
					bWorkingArea	= false,
					iShowDelay		= 500,
					iLocInterval	= 100,
					iHideDelay		= 500,
					iShowOpaTime	= 300,
					iHideOpaTime	= 500,
					iOpacityInterval= 50,
					iShowDuration	= 5000,
					dMaxSizeRatio	= 1
				};

				MouseLoc		= EMouseLoc.TopLeftMouse;
				InMouse			= false;
				InMousePixcels	= 10;
			}
			if (bNi)
			{
				// Notify icons get shorter delays and fades, and a 10 s display, which tmShow_Tick
				// turns into a position-watching deadline.
				oTtParamNi = new CParameter()
				{
					bNotHideMouseIn = true,
					bNotHideDuration= true,
					bShowAlways		= true,
					bWorkingArea	= false,
					iShowDelay		= 100,
					iLocInterval	= 100,
					iHideDelay		= 100,
					iShowOpaTime	= 200,
					iHideOpaTime	= 200,
					iOpacityInterval= 50,
					iShowDuration	= 10000,
					dMaxSizeRatio	= 1
				};
			}
		}

		private void LoadIcon(SHSTOCKICONID eIcon)
		{
			Icon? icon = null;
			switch (eIcon)
			{
			case SHSTOCKICONID.INFO:	icon = SystemIcons.Information;	break;
			case SHSTOCKICONID.WARNING:	icon = SystemIcons.Warning;			break;
			case SHSTOCKICONID.ERROR:	icon = SystemIcons.Error;			break;
			case SHSTOCKICONID.HELP:	icon = SystemIcons.Question;		break;
			}
			// The list has one entry per slot; UpdateView only searches further entries when a
			// list holds more than one icon, and a null icon leaves the drawn bitmap blank.
			loaTtIcon![(int)eIcon] = new List<Icon>() { icon! };
		}

		/// <summary>
		/// 通知領域アイコン用か否かに応じた <see cref="CParameter"/> を返す
		/// </summary>
		/// <param name="bNotifyIcon"></param>
		/// <returns></returns>
		private CParameter oTooltipParameter(bool bNotifyIcon)
		{
			// Lazily creates whichever set is missing, so callers always receive a non-null
			// parameter object.
			if (bNiParam && bNotifyIcon)
			{
				if (oTtParamNi == null)
				{
					InitParameter(false, true);
				}
				return oTtParamNi!;
			}
			else
			{
				if (oTtParam == null)
				{
					InitParameter(true, false);
				}
				return oTtParam!;
			}
		}

		/// <summary>
		/// 初期化も含めてリセット処理をする
		/// </summary>
		internal void Reset()
		{
			// Besides re-enabling new shows, this overwrites both parameter sets and the normal
			// position settings with their defaults.
			bDisableShowNew	= false;
			bNiParam		= true;
			InitParameter(true, true);
		}

		/// <summary>
		/// コンポーネントのツールチップを設定する、<see cref="Control"/>、<see cref="ToolStripItem"/>、<see cref="NotifyIcon"/> を対象とする。<br/>
		/// <paramref name="sText"/> に null を指定した設定は、設定削除を行なう。
		/// </summary>
		/// <param name="oComponent"><see cref="Control"/>、<see cref="ToolStripItem"/> か <see cref="NotifyIcon"/></param>
		/// <param name="sTitle">null 指定可能</param>
		/// <param name="sText">null 指定で設定削除</param>
		/// <param name="eIcon"></param>
		internal	void SetTooltip(object oComponent, string sText)
		{
			// Stored as a plain string, so ShowTooltip and GetTooltip give it text with no title
			// or icon.
			SetTooltip(oComponent, (object)sText);
		}
		internal	void SetTooltip(object oComponent, string? sTitle, string? sText, ToolTipIcon eIcon)
		{
			SetTooltip(oComponent, sTitle, sText, eStockIconId(eIcon));
		}
		internal	void SetTooltip(object oComponent, string? sTitle, string? sText, SHSTOCKICONID? eSIID = null)
		{
			// Packs title, text and icon into an object array, resolved later in ShowTooltip; a
			// null text becomes null and removes the registration.
			SetTooltip(oComponent, sText == null ? null : new object?[] {sTitle, sText, eSIID});
		}
		internal	void SetTooltip(object oComponent, onTooltipShowingSIID? onShowing)
		{
			SetTooltip(oComponent, (object?)onShowing);
		}
		internal	void SetTooltip(object oComponent, onTooltipShowing? onShowing)
		{
			SetTooltip(oComponent, (object)onShowing);
		}
		/// <summary>
		/// Registration can be added, replaced in place or removed; a null onShowing with no
		/// existing entry does nothing, so event handlers are never attached twice.
		/// </summary>
		private		void SetTooltip(object oComponent, object? onShowing)
		{
			// 登録の有無確認
			int ix = loTooltip.FindIndex(o => o.oComponent == oComponent);// ラムダ式
			if (ix != -1)		// 登録あり
			{
				if (onShowing == null)
				{
					// Handlers are detached before the entry is removed so the component no longer
					// triggers this tooltip.
					if (oComponent is Control oControl)
					{
						oControl.MouseEnter		-= Control_MouseEnter;
						oControl.MouseLeave		-= Control_MouseLeave;
					}
					else if (oComponent is ToolStripItem oItem)
					{
						oItem.MouseEnter		-= Control_MouseEnter;
						oItem.MouseLeave		-= Control_MouseLeave;
					}
					else
					{
						((NotifyIcon)oComponent).MouseMove	-= NotifyIcon_MouseMove;
					}
					loTooltip.RemoveAt(ix);
				}
				else
				{
					loTooltip[ix].onShowing		= onShowing;
				}
				return;
			}
			if (onShowing == null)
			{
				return;		// 未登録に無指定
			}
			// 登録なし
			if (oComponent is Control)
			{
				Control oControl	= (Control)oComponent;
				oControl.MouseEnter	+= Control_MouseEnter;
				oControl.MouseLeave	+= Control_MouseLeave;
			}
			else if (oComponent is ToolStripItem)
			{
				ToolStripItem oItem	= (ToolStripItem)oComponent;
				oItem.MouseEnter	+= Control_MouseEnter;
				oItem.MouseLeave	+= Control_MouseLeave;
			}
			else // NotifyIcon
			{
				((NotifyIcon)oComponent).MouseMove	+= NotifyIcon_MouseMove;
			}
			loTooltip.Add(new CTooltip()
			{
				oComponent		= oComponent,
				onShowing		= onShowing,
			});
		}

		/// <summary>
		/// 指定位置かマウス位置にツールチップを表示する (<see cref="ShowBody"/> 処理をする)
		/// </summary>
		/// <param name="oOwner"><see cref="Form"/>/<see cref="Control"/>/<see cref="IWin32Window"/>/<c>null</c></param>
		/// <param name="sTitle"></param>
		/// <param name="sText"></param>
		/// <param name="eIcon"></param>
		/// <param name="oLocation"></param>
		internal void Show(IWin32Window? oOwner, string? sTitle, string? sText, ToolTipIcon eIcon, Point? oLocation = null)
		{
			// Creates the normal parameters on first use so their display time can serve as the
			// default duration.
			if (oTtParam == null)
			{
				InitParameter(true, false);
			}
			Show(oOwner, sTitle, sText, eIcon, oLocation, oTtParam!.iShowDuration);
		}
		internal void Show(IWin32Window? oOwner, string? sTitle, string? sText, SHSTOCKICONID? eIcon, Point? oLocation)
		{
			if (oTtParam == null)
			{
				InitParameter(true, false);
			}
			Show(oOwner, sTitle, sText, eIcon, oLocation, oTtParam!.iShowDuration);
		}
		internal void Show(IWin32Window? oOwner, string? sTitle, string? sText, ToolTipIcon eIcon, Point? oLocation, int iDuration)
		{
			Show(oOwner, sTitle, sText, eStockIconId(eIcon), oLocation, iDuration);
		}
		internal void Show(IWin32Window? oOwner, string? sTitle, string? sText, SHSTOCKICONID? eIcon, Point? oLocation, int iDuration)
		{
			// Nothing to show, so an already visible tooltip is left as it is.
			if (sTitle == null && sText == null)
				return;

			// A direct show has no registration, so UpdateView(true) will not re-query it and
			// Control_MouseLeave will not hide it.
			oTooltip		= null;
			oParamShow		= oTooltipParameter(false);
			ShowBody(oOwner, sTitle, sText, eIcon, oLocation, iDuration, true);
		}

		/// <summary>
		/// 表示中なら <see cref="Hide"/> し、最大サイズと位置を設定して <see cref="Form.Show(IWin32Window)"/> で表示し、フェードインを開始する
		/// </summary>
		/// <param name="oOwner"></param>
		/// <param name="sTitle"></param>
		/// <param name="sText"></param>
		/// <param name="eIcon"></param>
		/// <param name="oLocation"></param>
		/// <param name="iDuration"></param>
		/// <param name="bShow"></param>
		private	void	ShowBody(object? oOwner, string? sTitle, string? sText, SHSTOCKICONID? eIcon, Point? oLocation, int iDuration, bool bShow)
		{
			// bDisableShowNew blocks every new show here, whether it comes from Show or from a
			// registered target.
			if (IsDisposed || bDisableShowNew)
				return;

			// A visible tooltip is hidden through Hide, which raises onHide; oTooltip and oOwner
			// set for the new target are kept. A hidden one only has its timers stopped and opacity zeroed.
			if (Visible)
			{
				CTooltip? oTooltipKeep	= oTooltip;
				Hide();
				oTooltip		= oTooltipKeep;
				this.oOwner		= oTooltipKeep?.oComponent;
			}
			else
			{
				tmShow.Stop();
				tmHide.Stop();

				try
				{
					Opacity		= 0.0;
				}
				catch (Exception ex)
				{
					onExcept(ex, "ShowBody", "Opacity = 0\r\n" + ex.Message);
				}
				base.Hide();
			}

			// From here on, the hide timer, SetLocationAndMaxSize and the fade use the parameters
			// captured for this show.
			oParamHide		= oParamShow;
			// Layout runs before positioning, because SetLocationAndMaxSize uses the new Width and
			// Height.
			UpdateView(sTitle, sText, eIcon);
			this.iDuration = iDuration;
			// A direct Show uses MouseLocShow when bMouseLocShow is set; a tool strip item uses
			// MenuMouse when it has a value; every other case uses MouseLoc.
			EMouseLoc emLoc = bShow && bMouseLocShow ? MouseLocShow : (oOwner is ToolStripItem && MenuMouse.HasValue) ? MenuMouse.Value : MouseLoc;
			SetLocationAndMaxSize(oOwner, oLocation, emLoc);

			// HWND_TOPMOST, SWP_NOSIZE | SWP_NOMOVE | SWP_NOREDRAW | SWP_NOACTIVATE
			IWin32Window? oWindow = oOwner is Control ? (Control)oOwner : oOwner as IWin32Window;
			NativeMethods.SetWindowPos(Handle, NativeMethods.HWND_TOPMOST, 0, 0,0, 0,   // トップ位置
					(uint)(0		// HWND_*MOST の指定に関わらず z-order 変更
						| 0b0000_0000_0000_0000_0001 // SWP_NOSIZE		// サイズ変更を無視(cx および cy パラメータを無視)
						| 0b0000_0000_0000_0000_0010 // SWP_NOMOVE		// 現在位置は無視する(x および y パラメータを無視)
						| 0b0000_0000_0000_0000_1000 // SWP_NOREDRAW	// 再描画しない
						| 0b0000_0000_0000_0001_0000 // SWP_NOACTIVATE	// ウィンドウがアクティブになることは不可
					));

			try
			{
				Show(Util.bMono ? null : oWindow);	// Mono: no owner, so Hide's Owner = null does not move it under Mono's hidden foster window
			}
			catch (Exception ex)
			{
				onExcept(ex, "ShowBody", "Show(win)");
				return;
			}

			// Kept after Hide clears oOwner, so the last target shown stays known.
			oOwnerLast		= oOwner;

			eShowTimer		= EShowTimer.Opacity;
			dtOpacity		= DateTime.Now;
			// Opacity was set to 0 above, so the fade-in normally starts from 0.
			dOpaStart		= Opacity;
			// With no fade-in time, one synchronous tick sets full opacity and starts the hide
			// timer at once.
			if (oParamHide.iShowOpaTime <= 0)
			{
				tmShow_Tick(tmShow, null);
				return;
			}
			StartShowTimer();
		}

		/// <summary>
		/// 位置を引数値もしくは引数ない場合<see cref="Cursor.Position"/> を基準に <paramref name="loc"/> に従って決め、作業域か画面外になる場合は内に収める。
		/// </summary>
		/// <param name="oOwner">未使用</param>
		/// <param name="oLocation">指定すると <paramref name="loc"/> は無視</param>
		/// <param name="loc"><see cref="EMouseLoc"/> での局所指定位置</param>
		internal void SetLocationAndMaxSize(object? oOwner, Point? oLocation, EMouseLoc loc)
		{
			// A given location is used as it is; only the cursor position goes through the
			// loc-based offsets.
			Point pt		= oLocation == null ? Cursor.Position : (Point)oLocation;

			Screen	screen	= Screen.FromPoint(pt);
			Rectangle rect	= oParamHide.bWorkingArea ? screen.WorkingArea : screen.Bounds;
			// Example: a 1920x1080 area with dMaxSizeRatio 1 caps the tooltip at 1920x1080; 0.5
			// would cap it at 960x540.
			MaximumSize		= new Size((int)(rect.Width *oParamHide.dMaxSizeRatio), (int)(rect.Height *oParamHide.dMaxSizeRatio));
			if (oLocation == null)
			{
				switch (loc)
				{
				case EMouseLoc.TopLeftMouse:
				case EMouseLoc.TopCenterMouse:
				case EMouseLoc.TopRightMouse:
					Size oJustUnder = Cursor.Size;
					// Example: cursor at (100, 200), cursor height 32 and MouseLocY 0.65 give y =
					// 220; a 50-pixel-high tooltip goes at 220 if 270 fits above rect.Bottom, and
					// otherwise at 150, just above the cursor.
					int y = pt.Y + (int)(oJustUnder.Height *MouseLocY);
					pt.Y = y + Height <= rect.Bottom ? y : pt.Y - Height;

					switch (loc)
					{
					case EMouseLoc.TopLeftMouse:												break;
					case EMouseLoc.TopCenterMouse:		pt.X -= Width /2;						break;
					case EMouseLoc.TopRightMouse:		pt.X -= Width;							break;
					default:																	break;
					}
					break;
				// With InMouse, each corner case shifts the window InMousePixcels toward the
				// cursor diagonally, so the cursor sits inside the tooltip near that corner.
				case EMouseLoc.TopLeft:						if (InMouse) pt.Offset(-InMousePixcels, -InMousePixcels);	break;
				case EMouseLoc.TopRight:			pt.X -= Width;if (InMouse) pt.Offset(+InMousePixcels, -InMousePixcels);	break;
				case EMouseLoc.BottomLeft:			pt.Y -= Height;if (InMouse) pt.Offset(-InMousePixcels, +InMousePixcels);break;
				case EMouseLoc.BottomRight:			pt.Offset(-Width, -Height);if (InMouse) pt.Offset(+InMousePixcels, +InMousePixcels);		break;
				case EMouseLoc.Center:				pt.Offset(-Width /2, -Height /2);										break;
				default:																											break;
				}
			}
			// Util.bAdjustLocation gives the final point for the window rectangle within rect
			// (working area or screen bounds).
			Util.bAdjustLocation(new Rectangle(pt, Size), rect, out pt);
			Location		= pt;
		}

		/// <summary>
		/// ツールチップを表示する処理
		/// </summary>
		private void ShowTooltip()
		{
			// Consumes the pending target, so a later tick cannot show it a second time.
			CTooltip	oTT	= oTooltipNext!;
			if (oTT == null)
			{
				return;
			}
			oTooltipNext	= null;
			string?	sTitle	= null;
			string?	sText	= null;
			SHSTOCKICONID? eSIID	= null;
			// Handles each stored form of onShowing: a plain string, a title and text string
			// array, either delegate type, or the title/text/icon array packed by SetTooltip.
			if (oTT.onShowing is string)
			{
				sText		= (string)oTT.onShowing;
			}
			else if (oTT.onShowing is string[])
			{
				string[] ssText	= (string[])oTT.onShowing;
				if (ssText.Length != 0)
					sTitle	= ssText[0];
				if (ssText.Length > 1)
					sText	= ssText[1];
			}
			else if (oTT.onShowing is onTooltipShowing)
			{
				ToolTipIcon eIcon;
				((onTooltipShowing)oTT.onShowing)(oTT.oComponent, out sTitle, out sText, out eIcon);
				eSIID	= eStockIconId(eIcon);
			}
			else if (oTT.onShowing is onTooltipShowingSIID)
			{
				((onTooltipShowingSIID)oTT.onShowing)(oTT.oComponent, out sTitle, out sText, out eSIID);
			}
			else if (oTT.onShowing is object?[])		// onShowing
			{
				object?[] ooShow = (object?[])oTT.onShowing;
				sTitle			= (string?)ooShow[0];
				sText			= (string?)ooShow[1];
				eSIID			= (SHSTOCKICONID?)ooShow[2];
			}
			else
			{
				((onTooltipShowingSIID)oTT.onShowing)(oTT.oComponent, out sTitle, out sText, out eSIID);
			}

			if (sTitle == null && sText == null)
				return;

			try
			{
				// The window is made fully transparent before the bounds check, so a target that
				// is no longer under the cursor leaves nothing visible.
				Opacity		= 0.0;
			}
			catch (Exception ex)
			{
				onExcept(ex, "ShowTooltip", "Opacity = 0\r\n" + ex.Message);
			}

			// マウスが対象から外れていれば表示しない
			if (!oOwnerBounds.Contains(Cursor.Position))
			{
				return;
			}
			oTooltip		= (CTooltip)oTT;
			oOwner			= oTT.oComponent;
			// Passes bShow false, so MouseLocShow is never used for registered targets.
			ShowBody(oTT.oComponent, sTitle, sText, eSIID, null, oParamShow!.iShowDuration, false);
		}

		/// <summary>
		/// <see cref="eHideTimer"/> に応じた間隔で非表示タイマーを開始する。
		/// </summary>
		internal void StartHideTimer()
		{
			tmHide.Stop();

			int iTime = 0;
			switch (eHideTimer)
			{
			// Duration uses the per-show iDuration instead of a parameter, because direct Show
			// calls can pass their own duration.
			case EHideTimer.Duration:	iTime = iDuration;				break;
			case EHideTimer.Location:	iTime = oParamHide!.iLocInterval;	break;
			case EHideTimer.Delay:		iTime = oParamHide!.iHideDelay;		break;
			case EHideTimer.Opacity:	iTime = oParamHide!.iOpacityInterval;break;
			case EHideTimer.None:		return;
			}

			// A zero or negative interval advances the state machine synchronously instead of
			// waiting.
			if (iTime <= 0)
			{
				tmHide_Tick(tmHide, null);
				return;
			}
			else
			{
				tmHide.Interval		= iTime;
				tmHide.Start();
			}
		}

		/// <summary>
		/// <see cref="eShowTimer"/> に応じた間隔で表示タイマーを開始する。
		/// </summary>
		private void StartShowTimer()
		{
			tmShow.Stop();


			int iTime = 0;
			switch (eShowTimer)
			{
			// Show intervals come from oParamShow because oParamHide still belongs to whatever
			// tooltip is currently visible.
			case EShowTimer.Delay:		iTime = oParamShow!.iShowDelay;		break;
			case EShowTimer.Opacity:	iTime = oParamShow!.iOpacityInterval;break;
			case EShowTimer.None:		return;
			}

			if (iTime <= 0)
			{
				tmShow_Tick(tmShow, null);
				return;
			}
			else
			{
				tmShow.Interval		= iTime;
				tmShow.Start();
			}
		}

		/// <summary>
		/// ツールチップの <see cref="Label.Text"/> を更新する
		/// </summary>
		internal	void UpdateView(bool bOnShow = false)
		{
			string? sTitle		= null;
			string? sText		= null;
			SHSTOCKICONID? eSIID;
			eSIID				= null;
			// With bOnShow, delegate registrations are asked again for their current text.
			if (bOnShow && oTooltip != null && (oTooltip.onShowing is onTooltipShowing || oTooltip.onShowing is onTooltipShowingSIID))
			{
				// With bOnShow only delegate registrations are re-queried; other registrations
				// keep the current view.
				if (oTooltip.onShowing is onTooltipShowing)
				{
					ToolTipIcon eIcon;
					((onTooltipShowing)oTooltip.onShowing!)(oTooltip.oComponent, out sTitle, out sText, out eIcon);
					eSIID		= eStockIconId(eIcon);
				}
				else
				{
					((onTooltipShowingSIID)oTooltip!.onShowing!)(oTooltip.oComponent, out sTitle, out sText, out eSIID);
				}
			}
			else
			{
				if (lbTitle.Visible)
				{
					sTitle		= lbTitle.Text;
				}
				if (lbText.Visible)
				{
					if (lbTextB.Visible)
					{
						// Equal left edges mean the second body sits under the first, so two '\0'
						// characters are put back; one '\0' means side by side. The result is the
						// form the string overload parses.
						if (lbTextB.Left == lbText.Left)
						{
							sText	= "\0\0" + lbText.Text + '\0' + lbTextB.Text;
						}
						else
						{
							sText	= '\0' + lbText.Text + '\0' + lbTextB.Text;
						}
					}
					else
					{
						sText		= lbText.Text;
					}
				}
				if (pbIcon.Visible)
				{
					// Rebuilds the icon from the index of the icon now drawn.
					eSIID		= (SHSTOCKICONID)iIconIndex;
				}
			}
			UpdateView(sTitle, sText, eSIID);
		}
		internal	void UpdateView(string? sTitle, string? sText, ToolTipIcon eIcon)
		{
			UpdateView(sTitle, sText, eStockIconId(eIcon));
		}
		internal	void UpdateView(string? sTitle, string? sText, SHSTOCKICONID? eSIID = null)
		{
			SuspendLayout();

			string? sTextB	= null;
			bool bTab		= false;
			// Example: "\0\0AB\0CD" gives text "AB" over text B "CD" with a horizontal rule;
			// "\0AB\0CD" places "CD" to the right with a vertical rule. Text without a leading
			// '\0' is used as it is.
			if (sText != null && sText != "" && sText[0] == '\0')					// '\0' 開始なら本文2あり
			{
				bTab		= sText.Length > 2 && sText[1] == '\0';					// '\0' が2つなら上下に配置
				sText		= sText.Substring(bTab ? 2 : 1);
				string[] ss	= sText.Split('\0');
				sText		= ss[0];
				if (ss.Length >= 2)
				{
					sTextB	= ss[1];
				}
			}
			bool bTextB		= sTextB != null && sTextB != "";

			// Running timers mean the tooltip is showing or fading, so they are stopped during
			// layout and restarted at the end.
			bool bTimer		= tmShow.Enabled || tmHide.Enabled;
			if (bTimer)
			{
				tmShow.Stop();
				tmHide.Stop();
			}

			bool? b					= eSIID.HasValue;
			// The local iIconIndex shadows the field; comparing the two below decides whether the
			// bitmap must be redrawn.
			int		iIconIndex		= b.Value ? (int)eSIID!.Value : -1;
			bool bTitle		= sTitle != null;
			bool bText		= sText != null;
	
			int iTitleH		= lbTitle.Height;
			// Example: a 9-point font gives (int)2.25 = 2 pixels; a 12-point font gives 3; the
			// padding is never below 2.
			int iPanelPad	= Math.Max((int)(Font.SizeInPoints /4), 2);
			pnPanel.Padding	= new Padding(iPanelPad);

			pbIcon.Visible	= b.Value;
			Icon? icon		= null;

			// AutoScroll is turned off during layout and back on once the labels are placed.
			AutoScroll		= false;

			if (b.Value)
			{
				int iIconWidth			= pbIcon.Width;
				pbIcon.Location			= new Point(iTitleH /3, iTitleH /3);

				if (loaTtIcon![iIconIndex] == null)
				{
					LoadIcon((SHSTOCKICONID)iIconIndex);
				}
				List<Icon> logIcon	= loaTtIcon![iIconIndex]!;
				icon				= logIcon[0];
				int iIcons			= logIcon.Count;
				// Walks further cached sizes in list order and keeps the last one no wider than
				// the title height or 64 pixels, stopping at the first that is too wide.
				if (iIcons != 1)
				{
					for (int i = 1; i < iIcons; i++)
					{
						Icon oIcon	= logIcon[i];
						if (oIcon.Width > iTitleH || oIcon.Width > 64)
							break;
						icon		= oIcon;
					}
				}
				// Example: a 12-pixel title gives (int)10.1 = 10, raised to the 16-pixel minimum;
				// a 30-pixel title gives 24.
				int iBitMapSide		= Math.Max((int)(iTitleH *0.8f + 0.5f), 16);

				// アイコンかサイズが変わったときだけ描き直す
				if ((this.iIconIndex != iIconIndex || iBitMapSide != iIconWidth))
				{
					pbIcon.Size		= new Size(iBitMapSide, iBitMapSide);

					{
						// The previous image is disposed only after the new bitmap is assigned, so
						// the PictureBox never holds a disposed image.
						Image? imgPrev	= pbIcon.Image;
						Bitmap bmp		= new(iBitMapSide, iBitMapSide);
						using (Graphics g = Graphics.FromImage(bmp))
						{
							g.InterpolationMode	= System.Drawing.Drawing2D.InterpolationMode.High;
							if (icon != null)
							using (Bitmap bmpIcon = icon.ToBitmap())
							{
								g.DrawImage(bmpIcon, pbIcon.ClientRectangle);
							}

							pbIcon.Image	= bmp;
							if (imgPrev != null)
							{
								imgPrev.Dispose();
							}
						}
					}

					this.iIconIndex	= iIconIndex;
				}
			}

			int x			= iPanelPad;

			bool b1			= bTitle;
			lbTitle.Visible	= b1;
			if (b1)
			{
				lbTitle.Top	= iPanelPad;
				lbTitle.Left= b.Value ? pbIcon.Right : x;
				lbTitle.Text= sTitle;
			}
			// テキスト
			bool b2			= bText;
			lbText.Visible	= b2;
			if (b2)
			{
				lbText.Left	= b.Value ? pbIcon.Right : x;
				lbText.Text	= sText;
				// Below the title with half a pad of gap; without a title and with an icon taller
				// than the text, centred on the icon, for example top 4, icon 16 and text 12 give
				// 6; otherwise at the padding.
				lbText.Top	= b1 ? lbTitle.Bottom + x/2 : b.Value && lbText.Height < pbIcon.Height ? pbIcon.Top + (pbIcon.Height - lbText.Height)/2 : x;
			}

			// テキスト(2)
			if (bTextB)
			{
				lbTextB.Text	= sTextB;
				if (bTab)		// 上下
				{
					lbSep.Left	= lbText.Left;
					lbSep.Top	= lbText.Bottom;
					lbSep.Height= 1;
					lbSep.Width	= Math.Max(lbText.Width, lbTextB.Width);
					// The rule is 1 pixel high, so text B starts 1 pixel below it plus one more
					// pixel of gap.
					lbTextB.Top	= lbSep.Bottom +1;
					lbTextB.Left= lbSep.Left;
				}
				else			// 左右
				{
					lbSep.Left	= lbText.Right;
					lbSep.Top	= lbText.Top;
					lbSep.Width	= 1;
					lbSep.Height= Math.Max(lbText.Height, lbTextB.Height);
					lbTextB.Top	= lbSep.Top;
					// Text B is offset past the rule's position even when bPartition hides the
					// rule, so the spacing stays the same.
					lbTextB.Left= lbSep.Right +1;
				}
			}
			lbTextB.Visible	= bTextB;
			lbSep.Visible	= bPartition & bTextB;
			AutoScroll		= true;

			ResumeLayout();

			// 表示中の更新ならタイマーを表示時間からやり直す
			if (bTimer)
			{
				// A content change while showing restarts the display time at full opacity, which
				// also cancels a fade-out in progress.
				eHideTimer		= EHideTimer.Duration;
				Opacity			= 1.0;
				StartHideTimer();
			}
		}

		/// <summary>
		/// コンポーネントに紐づくツールチップをコンポーネントから取得
		/// </summary>
		/// <param name="oComp"></param>
		/// <param name="sTitle"></param>
		/// <param name="sText"></param>
		/// <param name="eSIID"></param>
		/// <returns>成否 記録されたコンポーネントだけ通る</returns>
		internal	bool GetTooltip(object oComp, out string? sTitle, out string? sText, out SHSTOCKICONID? eSIID)
		{
			// Delegate registrations are invoked here, so the result is what the tooltip would
			// show now; the return value is false only for an unregistered component.
			CTooltip? oTT	= loTooltip.Find(t => t.oComponent == oComp);
			sTitle			= null;
			sText			= null;
			eSIID			= null;
			if (oTT == null)
			{
				return false;
			}
			if (oTT.onShowing is string)
			{
				sText			= (string)oTT.onShowing;
			}
			else if (oTT.onShowing is string[])
			{
				string[] ssText	= (string[])oTT.onShowing;
				if (ssText.Length != 0)
					sTitle		= ssText[0];
				if (ssText.Length > 1)
					sText		= ssText[1];
			}
			else if (oTT.onShowing is onTooltipShowing)
			{
				ToolTipIcon eIcon;
				((onTooltipShowing)oTT.onShowing)(oTT.oComponent, out sTitle, out sText, out eIcon);
				eSIID		= eStockIconId(eIcon);
			}
			else if (oTT.onShowing is onTooltipShowingSIID)
			{
				((onTooltipShowingSIID)oTT.onShowing)(oTT.oComponent, out sTitle, out sText, out eSIID);
			}
			else if (oTT.onShowing is object?[])		// onShowing
			{
				object?[] ooShow = (object?[])oTT.onShowing;
				sTitle		= (string?)ooShow[0];
				sText		= (string?)ooShow[1];
				eSIID		= (SHSTOCKICONID?)ooShow[2];
			}
			else
			{
				((onTooltipShowingSIID)oTT.onShowing)(oTT.oComponent, out sTitle, out sText, out eSIID);
			}
			return true;
		}


		// ここから↓はイベント関連

		/// <summary>
		/// TooltipA で発生する例外処理 開発環境でのみ表示する
		/// </summary>
		/// <param name="ex"></param>
		/// <param name="infs">空白で連結して表示する付加情報</param>
		private static void OnException(Exception ex, params string[] infs)
		{
			// Outside the development environment exceptions are dropped silently; replace
			// onExcept to report them in other ways.
			if (!TooltipA.bDevelopEnv)
			{
				return;
			}

			MessageBox.Show("TooltipA: " + string.Join(" ", infs) + "\r\n" + ex.Message, "DEVENV");
		}

		/// <summary>
		/// 非表示遅延中に対象外へ離れたなら非表示タイマーを開始し直す
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void	TooltipA_MouseLeave(object? sender, EventArgs e)
		{
			Point pt	= Cursor.Position;
			// Stays visible while the cursor is over the tooltip itself or, for a registered
			// target, back over its owner.
			if (oParamHide!.bNotHideMouseIn && Bounds.Contains(pt) || oParamHide!.bNotHideDuration && oTooltip != null && oOwnerBounds.Contains(pt))
			{
				return;
			}
			// Restarting only during Delay makes the hide delay count from the moment the cursor
			// leaves the tooltip window.
			if (eHideTimer == EHideTimer.Delay)
			{
				StartHideTimer();
			}
		}

		/// <summary>
		/// 登録したコンポーネントにマウスが入ったら <see cref="tmShow"/> で表示遅延を開始する。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void	Control_MouseEnter(object? sender, EventArgs e)
		{
			if (bDisableShowNew)
			{
				return;
			}
			if (oTtParam == null)
			{
				InitParameter(true, false);
			}
			Control?		oControl	= sender as Control;
			ToolStripItem?	oItem= sender as ToolStripItem;
			if (oControl != null)
			{
				// With bShowAlways false, controls on forms other than the active form get no
				// tooltip; tool strip items skip this check.
				if (!oTtParam!.bShowAlways && oControl.FindForm() != Form.ActiveForm)		// アクティブフォーム外は表示しない
				{
					return;
				}
			}

			// ツールチップ対象検索
			CTooltip?	oTT	= null;
			foreach (CTooltip tt in loTooltip)
			{
				if (sender == tt.oComponent)
				{
					oTT	= tt;
					break;
				}
			}
			if (oTT == null)
			{
				return;
			}

			Point pt	= Cursor.Position;
			// Re-entering a target whose tooltip is still shown and still under the cursor keeps
			// the current display and its timers.
			if (Visible && oTooltip != null && oTooltip.oComponent == oTT.oComponent && oOwnerBounds.Contains(pt))		// 同じ対象を表示中
			{
				return;
			}
			oMouseLoc		= oPointM1;

			// 表示要求処理
			oTooltipNext	= oTT;

			if (oControl != null)
			{
				oOwnerBounds	= oControl is Form ? oControl.Bounds : oControl.RectangleToScreen(oControl.ClientRectangle);
			}
			else if (oItem != null)
			{
				// Item bounds are relative to the owning strip, so the strip's client origin in
				// screen coordinates is added.
				Point pt1	= oItem.Owner!.PointToScreen(Point.Empty);
				oOwnerBounds	= new Rectangle(oItem.Bounds.X + pt1.X, oItem.Bounds.Y + pt1.Y, oItem.Width, oItem.Height);
			}
			// Set before the visible branch, so a later show tick still treats the request as a
			// delay.
			eShowTimer		= EShowTimer.Delay;

			// A visible tooltip that is not already fading jumps straight into fade-out; when the
			// fade ends, tmHide_Tick shows the queued target if a show delay has run before.
			if (Visible && eHideTimer != EHideTimer.Opacity)
			{
				// 表示中のツールチップを先に隠す
				tmHide.Stop();
				eHideTimer		= EHideTimer.Delay;
				tmHide_Tick(tmHide, null);
				return;
			}

			// Controls and tool strip items always use the normal parameters, even when bNiParam
			// is set.
			oParamShow		= oTtParam;
			StartShowTimer();
		}

		/// <summary>
		/// 表示中の対象からマウスが出たら非表示遅延を開始する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Control_MouseLeave(object? sender, EventArgs e)
		{
			// A target that is only pending has not become oOwner, so leaving it returns here and
			// ShowTooltip drops it later.
			if (sender != oOwner)
			{
				return;
			}
			tmShow.Stop();

			// Does not restart a hide delay or fade-out that is already running.
			if (eHideTimer != EHideTimer.Delay && eHideTimer != EHideTimer.Opacity)
			{
				eHideTimer	= EHideTimer.Delay;
				StartHideTimer();
			}
		}

		/// <summary>
		/// <see cref="NotifyIcon"/> 上でマウスが移動したら表示遅延を開始する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NotifyIcon_MouseMove(object? sender, MouseEventArgs e)
		{
			if (bDisableShowNew)
			{
				return;
			}
			Point pt		= Cursor.Position;
			// Position (0, 0) counts as no position, and repeated events at the same point are
			// ignored.
			if (pt.IsEmpty || (pt.X == oCursorPrev.X && pt.Y == oCursorPrev.Y))			// 移動なし
			{
				return;
			}
			// Only positions outside the screen's working area, such as over a taskbar, are
			// handled.
			if (Screen.FromPoint(pt).WorkingArea.Contains(pt))	// 作業域外のみ対象
			{
				return;
			}
			oCursorPrev		= pt;					// 場所記憶
			if (this.ctmTooltip.Visible)
			{
				return;
			}

			// ツールチップ対象検索
			CTooltip?	oTT	= null;
			foreach (CTooltip tt in loTooltip)
			{
				if (sender == tt.oComponent)
				{
					oTT	= tt;
					break;
				}
			}
			if (oTT == null)
			{
				return;
			}
			// Updated on every move, so the Location check in tmHide_Tick keeps the tooltip only
			// while the cursor rests where the last icon event reported it.
			oMouseLoc		= pt;

			if (oTT == oTooltipNext || oTT == oTooltip)
			{
				return;
			}

			// 表示要求処理
			oOwnerBounds	= new Rectangle(pt.X -16, pt.Y -16, 16 *2, 16 *2);
			oTooltipNext	= oTT;

			eShowTimer		= EShowTimer.Delay;

			if (Visible && eHideTimer != EHideTimer.Opacity)
			{
				// 表示中のツールチップを先に隠す
				tmHide.Stop();
				eHideTimer		= EHideTimer.Delay;
				tmHide_Tick(tmHide, null);
				return;
			}

			oParamShow		= oTooltipParameter(true);
			StartShowTimer();
		}

		/// <summary>
		/// 表示遅延後の表示と、<see cref="Opacity"/> によるフェードイン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tmShow_Tick(object? sender, EventArgs e)
		{
			switch (eShowTimer)
			{
			case EShowTimer.Delay:
				tmShow.Stop();
				bShowDelay			= true;			// 遅延あり
				eShowTimer			= EShowTimer.None;
				if (oTooltipNext != null)
					ShowTooltip();
				break;
			case EShowTimer.Opacity:
				// Opacity comes from Util.dCalcLinearValue, given the fade time, the start and end
				// opacities and the milliseconds elapsed since dtOpacity; with no fade time it is
				// 1 at once.
				double dOpacity		= oParamShow!.iShowOpaTime > 0 ? Util.dCalcLinearValue(0, oParamShow.iShowOpaTime, dOpaStart, 1, (DateTime.Now -dtOpacity).TotalMilliseconds): 1;
				if (dOpacity >= 1)
				{
					tmShow.Stop();
					try
					{
						Opacity			= 1.0;
					}
					catch (Exception ex)
					{
						onExcept(ex, "tmShow_Tick", "Opacity = 1\r\n" + ex.Message);
					}
					eShowTimer		= EShowTimer.None;

					eHideTimer		= EHideTimer.Duration;
					// For notify icons, Location polling replaces the plain display timer, and
					// dtHideOpa marks when holding at full opacity ends unless bNotHideDuration is
					// set.
					if (oTooltip != null && oTooltip.oComponent is NotifyIcon)
					{
						// 通知領域アイコンは表示時間までマウス位置を監視する
						dtHideOpa	= DateTime.Now.AddMilliseconds(iDuration);
						eHideTimer	= EHideTimer.Location;
					}
					StartHideTimer();
				}
				else
				{
					try
					{
						Opacity		= dOpacity;			// 0 < ? < 1.0
					}
					catch (Exception ex)
					{
						onExcept(ex, "tmShow_Tick", $"Opacity = {dOpacity}\r\n" + ex.Message);
					}
				}
				break;
			case EShowTimer.None:
				break;
			}
		}

		/// <summary>
		/// 表示時間、位置監視、非表示遅延と、<see cref="Opacity"/> によるフェードアウト
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tmHide_Tick(object? sender, EventArgs e)
		{
			// Skipped in Duration and while a new target is queued, so the display time always
			// runs out and a pending switch is not held back by the cursor position.
			if (eHideTimer != EHideTimer.Duration && oTooltipNext == null)
			{
				// 対象か自身にマウスがあるときは不透明に戻して位置監視を続ける
				Point pt	= Cursor.Position;
				bool b		= false;
				if (this.oTooltip != null)
				{
					object oComp = oTooltip.oComponent;
					// Controls and tool strip items stay while bNotHideDuration is set and the
					// cursor is in oOwnerBounds; a notify icon stays while the cursor equals
					// oMouseLoc and either bNotHideDuration is set or dtHideOpa has not passed.
					if (oParamHide!.bNotHideDuration &&
						((oComp is Control || oComp is ToolStripItem) && oOwnerBounds.Contains(pt))
						||
						(oComp is NotifyIcon && pt == oMouseLoc
							&& (oParamHide.bNotHideDuration || DateTime.Now < dtHideOpa)))
					{
						b		= true;
					}
				}
				// Hovering over the tooltip keeps it, which lets the user open its context menu or
				// read long text.
				if (oParamHide!.bNotHideMouseIn && Bounds.Contains(pt))
				{
					b		= true;
				}

				if (b)
				{
					try
					{
						Opacity		= 1.0;
					}
					catch (Exception ex)
					{
						onExcept(ex, "tmHide_Tick", "Opacity = 1\r\n" + ex.Message);
					}
					eHideTimer		= EHideTimer.Location;
					StartHideTimer();
					return;
				}
			}

			switch (eHideTimer)
			{
			case EHideTimer.Duration:
			case EHideTimer.Location:
				// Duration and Location both lead into the hide delay.
				eHideTimer		= EHideTimer.Delay;
				StartHideTimer();
				break;
			case EHideTimer.Delay:
				eHideTimer		= EHideTimer.Opacity;
				dtOpacity		= DateTime.Now;
				// The fade-out starts from the current opacity, which may be below 1 when a
				// fade-in was cut short.
				dOpaStart		= Opacity;
				StartHideTimer();
				break;
			case EHideTimer.Opacity:
				// コンテキストメニュー表示中は隠さない
				if (ctmTooltip.Visible)
				{
					try
					{
						Opacity		= 1.0;
					}
					catch (Exception ex)
					{
						onExcept(ex, "tmHide_Tick", "Opacity = 1\r\n" + ex.Message);
					}
					eHideTimer		= EHideTimer.Location;
					StartHideTimer();
					break;
				}

				double dOpacity = oParamHide!.iHideOpaTime > 0 ? Util.dCalcLinearValue(0, oParamHide.iHideOpaTime, dOpaStart, 0, (DateTime.Now -dtOpacity).TotalMilliseconds): 0;
				if (dOpacity <= 0)
				{
					// Hide runs only on a tick after opacity was already set to 0, so 0 is applied
					// for one interval before the window is removed.
					if (Opacity == 0.0)
					{
						Hide();
						// Together with Control_MouseEnter and NotifyIcon_MouseMove, this hands
						// over directly from the old tooltip to the queued one.
						if (oTooltipNext != null && bShowDelay)
							ShowTooltip();
						break;
					}
					else
						dOpacity	= 0;
				}
				else if (dOpacity > 1)
				{
					dOpacity	= 1;
				}
				try
				{
					Opacity			= dOpacity;
				}
				catch (Exception ex)
				{
					onExcept(ex, "tmHide_Tick", $"Opacity = {dOpacity}\r\n" + ex.Message);
				}
				break;
			default:
				break;
			}
		}

		private void TooltipA_Disposed(object? sender, EventArgs e)
		{
			if (loaTtIcon != null)
			{
				// Cache slots never loaded stay null and are skipped.
				foreach (List<Icon> logIcon in loaTtIcon)
				{
					if (logIcon != null)
						foreach (Icon icon in logIcon)
							icon?.Dispose();
				}
				loaTtIcon	= null;
			}
		}

		/// <summary>
		///  表示停止、表示予約中止、<see cref="tmShow"/>.Stop()
		/// </summary>
		internal	void HideAndCancel()
		{
			Hide();
			tmShow.Stop();
			// Setting None makes a tmShow tick that is already queued do nothing.
			eShowTimer		= EShowTimer.None;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tmHide = new System.Windows.Forms.Timer(this.components);
			this.lbText = new System.Windows.Forms.Label();
			this.lbTitle = new System.Windows.Forms.Label();
			this.pbIcon = new System.Windows.Forms.PictureBox();
			this.tmShow = new System.Windows.Forms.Timer(this.components);
			this.pnPanel = new System.Windows.Forms.Panel();
			this.lbSep = new System.Windows.Forms.Label();
			this.lbTextB = new System.Windows.Forms.Label();
			this.ctmTooltip = new System.Windows.Forms.ContextMenuStrip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
			this.pnPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tmHide
			// 
			this.tmHide.Tick += new System.EventHandler(this.tmHide_Tick);
			// 
			// lbText
			// 
			this.lbText.AutoSize = true;
			this.lbText.Location = new System.Drawing.Point(67, 28);
			this.lbText.Margin = new System.Windows.Forms.Padding(0);
			this.lbText.Name = "lbText";
			this.lbText.Size = new System.Drawing.Size(37, 12);
			this.lbText.TabIndex = 0;
			this.lbText.Text = "lbText";
			this.lbText.Visible = false;
			// 
			// lbTitle
			// 
			this.lbTitle.AutoSize = true;
			this.lbTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lbTitle.Location = new System.Drawing.Point(67, 10);
			this.lbTitle.Margin = new System.Windows.Forms.Padding(0);
			this.lbTitle.Name = "lbTitle";
			this.lbTitle.Size = new System.Drawing.Size(37, 12);
			this.lbTitle.TabIndex = 1;
			this.lbTitle.Text = "lbTitle";
			this.lbTitle.Visible = false;
			// 
			// pbIcon
			// 
			this.pbIcon.Location = new System.Drawing.Point(9, 9);
			this.pbIcon.Margin = new System.Windows.Forms.Padding(0);
			this.pbIcon.Name = "pbIcon";
			this.pbIcon.Size = new System.Drawing.Size(28, 28);
			this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbIcon.TabIndex = 2;
			this.pbIcon.TabStop = false;
			// 
			// tmShow
			// 
			this.tmShow.Tick += new System.EventHandler(this.tmShow_Tick);
			// 
			// pnPanel
			// 
			this.pnPanel.AutoSize = true;
			this.pnPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.pnPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnPanel.Controls.Add(this.lbSep);
			this.pnPanel.Controls.Add(this.lbTextB);
			this.pnPanel.Controls.Add(this.lbText);
			this.pnPanel.Controls.Add(this.pbIcon);
			this.pnPanel.Controls.Add(this.lbTitle);
			this.pnPanel.Location = new System.Drawing.Point(0, 0);
			this.pnPanel.Margin = new System.Windows.Forms.Padding(0);
			this.pnPanel.Name = "pnPanel";
			this.pnPanel.Size = new System.Drawing.Size(159, 42);
			this.pnPanel.TabIndex = 3;
			// 
			// lbSep
			// 
			this.lbSep.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbSep.Location = new System.Drawing.Point(112, 9);
			this.lbSep.Margin = new System.Windows.Forms.Padding(0);
			this.lbSep.Name = "lbSep";
			this.lbSep.Size = new System.Drawing.Size(35, 14);
			this.lbSep.TabIndex = 4;
			this.lbSep.Text = "lbSep";
			this.lbSep.Visible = false;
			// 
			// lbTextB
			// 
			this.lbTextB.AutoSize = true;
			this.lbTextB.Location = new System.Drawing.Point(112, 28);
			this.lbTextB.Margin = new System.Windows.Forms.Padding(0);
			this.lbTextB.Name = "lbTextB";
			this.lbTextB.Size = new System.Drawing.Size(45, 12);
			this.lbTextB.TabIndex = 3;
			this.lbTextB.Text = "lbTextB";
			this.lbTextB.Visible = false;
			// 
			// ctmTooltip
			// 
			this.ctmTooltip.Name = "ctmTooltip";
			this.ctmTooltip.Size = new System.Drawing.Size(61, 4);
			// 
			// TooltipA
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.ClientSize = new System.Drawing.Size(170, 52);
			this.ContextMenuStrip = this.ctmTooltip;
			this.Controls.Add(this.pnPanel);
			this.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(87)))), ((int)(((byte)(87)))), ((int)(((byte)(87)))));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TooltipA";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "TooltipA";
			this.MouseLeave += new System.EventHandler(this.TooltipA_MouseLeave);
			((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
			this.pnPanel.ResumeLayout(false);
			this.pnPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		/// <summary>
		/// パラメータ情報
		/// </summary>
		private class CTooltip
		{
			/// <summary>
			/// Entries are matched by reference equality against event senders and caller
			/// arguments.
			/// </summary>
			internal object		oComponent;		// 対象 Control, ToolStripItem, NotifyIcon
			/// <summary>
			/// Holds a string, a string array, an object array from SetTooltip or one of the two
			/// showing delegates.
			/// </summary>
			internal object		onShowing;		// 固定の文字列か、表示時に文字列を返すデリゲート

			public CTooltip()
			{}
		}
	}
}
