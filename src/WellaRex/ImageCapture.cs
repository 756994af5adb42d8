/*
 * Carries the settings and working state of one image capture: range, shadow margins for two
 * window kinds, colors, timer, pointer option, output target and file numbering. The constructor
 * fills only the settings. The bitmap, the panel lists and the remaining flags keep their initial
 * values until other code sets them; TimerMulti starts at 1, Sound at true, and DateCapture at the
 * time of construction.
 */
using Library;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace WellaRex {

    /// <summary>
    /// イメージキャプチャ情報
    /// </summary>
    internal class ImageCapture {
        internal ECapture CaptureRange;
        /// <summary>
        /// A struct held in a field, so the constructor can set its members one by one in place; as
        /// a property it would return a copy and those assignments would not compile.
        /// </summary>
        internal Win32Api.W32.RECT Shadow;
        internal Win32Api.W32.RECT ShadowN; //ノーマルウィンドウ用シャドウ
        internal Color ColorShadow;
        internal Color ColorGrass;
        internal bool TimerOn;
        internal int TimerSec;
        internal double TimerMulti = 1;
        internal Bitmap CaptureImage;
        internal bool WithPointer;
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them without creating
        /// them first.
        /// </summary>
        internal List<ufPanel> Panel = new List<ufPanel>();
        internal List<nint> PanelRegion = new List<nint>();
        internal bool NoPanel;
        internal ECaptureOut OutputTo;
        internal string FileNumberFormat;
        internal int FileNumber;
        internal bool Sound = true;
        internal int EllipseW;
        internal int EllipseH = 10;
        internal bool Active;
        internal DateTime DateCapture = DateTime.Now;
        internal bool PosFail;
        internal int Pause;
        internal ECopyTarget eCopyTrgt;
        internal bool HideMe;

        /// <summary>
        /// アクションキャプチャ情報初期化
        /// </summary>
        internal ImageCapture(ECapture eCaptureRange, int nShadowLeft, int nShadowRight, int nShadowTop, int nShadowBottom, int nShadowLeftN, int nShadowRightN, int nShadowTopN, int nShadowBottomN, int nEllipseW, int nEllipseH, bool bNoPanel, Color oColorShadow, Color oColorGrass, ECaptureOut eOutputTo, string sFileNumFmt, int nFileNumber, int nTimerSec, bool bWithPointer, bool bActive, int nPause) {
            CaptureRange = eCaptureRange;
            Shadow.Left = nShadowLeft;
            Shadow.Right = nShadowRight;
            Shadow.Top = nShadowTop;
            Shadow.Bottom = nShadowBottom;
            ShadowN.Left = nShadowLeftN;
            ShadowN.Right = nShadowRightN;
            ShadowN.Top = nShadowTopN;
            ShadowN.Bottom = nShadowBottomN;
            EllipseW = nEllipseW;
            EllipseH = nEllipseH;
            NoPanel = bNoPanel;
            ColorShadow = oColorShadow;
            ColorGrass = oColorGrass;
            TimerSec = nTimerSec;
            WithPointer = bWithPointer;
            OutputTo = eOutputTo;
            FileNumberFormat = sFileNumFmt;
            FileNumber = nFileNumber;
            Active = bActive;
            Pause = nPause;
        }
    }
}
