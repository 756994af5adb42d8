/*
 * Keeps INI settings as an in-memory list of lines, parses comma-separated numeric settings,
 * builds a path-keyed icon image list for processes, and shuts the form down. bGetIniString reads
 * from lsIniFile and WriteIniFile writes the whole list back to disk. iSetImageList adds each path
 * to lsImageList at the same time as its image goes into oImageList, so a path's position in
 * lsImageList is its image index. nImageIndex turns a process id into that index through loCache.
 * The closing handler stops timers and hooks, saves settings unless told not to, then closes
 * windows and disposes resources.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Library;
using Microsoft.Win32;
using Win32Api;
using static AudioVolume;
using static System.Net.Mime.MediaTypeNames;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using static WellaRex.ufWellaRex;
using static Win32Api.W32;
using MsgBoxA = Library.MsgBoxA;

namespace WellaRex;



internal partial class ufWellaRex : Form {

    /// <summary>
    /// Finds the exact line "[section]", then scans the lines after it until the next line starting
    /// with "[". Returns the text after the first line that starts with "item=". Example: under
    /// [Main], the line "Pos=10,20" yields "10,20" for item "Pos". Matching is exact and
    /// case-sensitive, so spaces around "=" or in the header make the lookup fail.
    /// </summary>
    private bool bGetIniString(string sSection, string sItem, out string sString) {
        sString = "";

        int nLine = lsIniFile.IndexOf("[" + sSection + "]");
        if (nLine < 0) {
            return false;
        }

        string sLabel = sItem + "=";
        for (int i = nLine + 1 ; i < lsIniFile.Count ; i++) {
            if (lsIniFile[i].StartsWith(sLabel)) {
                sString = lsIniFile[i].Substring(sLabel.Length);
                return true;
            }
            if (lsIniFile[i].StartsWith("[")) {
                break;
            }
        }

        return false;
    }

    /// <summary>
    /// Sets the form-level bError so callers can tell that some setting was rejected.
    /// </summary>
    private void ShowIniError(string sSection, string sItem, string sSettings) {
        MsgBoxA.MBox(Path.GetFileName(sIniFile) + $" [{sSection}] {sItem} の記述は不正です。\r\n\r\n記述： " + sSettings);
        bError = true;
    }

    /// <summary>
    /// Returns the image index for a path, reusing the cached entry when the path was seen before.
    /// </summary>
    internal int iSetImageList( string sPath ) {
        int n = lsImageList.IndexOf(sPath);
        if (n >= 0) {
            return n;
        }
       
        Icon? ic = null;

        // This local hides the form-level bError, so icon load failures here do not mark the
        // settings as bad.
        bool bError = false;
        if (bIconAlt) {
            // An alternate icon applies only when its Tgt equals the path exactly.
            CIconAlt? cIC = loIconAlt.Find(ic => ic.Tgt == sPath);
            if (cIC != null) {
                try {
                    switch (cIC!.IconKind) {
                    case CIconAlt.EIcon.ExePath:
                        IntPtr[] phicon = [IntPtr.Zero];
                        uint nIcon = ExtractIconEx(cIC.IconPath, cIC.IconIndex, null, phicon, 1);
                        // A count of 0 means no icon exists at that index, and uint.MaxValue is
                        // treated as a load failure.
                        if ((nIcon == 0)) {
                            bError = true;
                            MsgBoxA.MBox("代替アイコンに指定されたファイルにアイコンがないかindexが不正です。\r\n" + string.Format("{0}\r\n{1} index {2}", sPath, cIC.IconPath, cIC.IconIndex));
                        } else if (nIcon == uint.MaxValue) {
                            bError = true;
                            MsgBoxA.MBox("代替アイコンを読み込めません。\r\n" + W32.sLastWin32Error());
                        } else {
                            IntPtr hp = phicon[0];
                            if (hp != IntPtr.Zero) {
                                // Clone gives an Icon independent of the native handle, so the
                                // handle can be destroyed right away.
                                ic = (Icon)Icon.FromHandle(hp).Clone();
                                DestroyIcon(hp);
                            }
                        }
                        break;

                    case CIconAlt.EIcon.IconPath:
                        ic = new Icon(cIC.IconPath);
                        break;

                    case CIconAlt.EIcon.SIID:
                        ic = Util.GetShellStockIcon((Util.SIID)cIC.SIID, true);
                        break;
                    }
                } catch ( Exception e ) {
                    bError = true;
                    MsgBoxA.MBox("代替アイコンを読み込めません。\r\n" + sPath + "\r\n" + e.Message);
                }

                // When an alternate entry exists but produced no icon, nothing is cached, so a
                // later call tries again and may show the message again.
                if (ic == null) {
                    return -1;
                }
            }
        }

        if (ic == null && !bError) {
            // A relative path or a bare process name gets the application icon. A rooted path
            // tries oGetIcon and falls back to IconApp.
            ic = (string.IsNullOrEmpty(sPath) || !Path.IsPathRooted(sPath)) ? IconApp : oGetIcon(sPath) ?? IconApp;
        }

        n = lsImageList.Count;
        lsImageList.Add(sPath);
        oImageList.Images.Add(ic!);
        // The image list keeps its own copy, so the loaded icon is disposed here. IconApp is
        // shared and is disposed only when the form closes.
        if (ic != null && !ReferenceEquals(ic, IconApp)) {
            ic.Dispose();
        }
        return n;
    }

    /// <summary>
    /// Returns -1 when the pid is not in loCache. Otherwise the key is PathLower, or Name when
    /// PathLower is null.
    /// </summary>
    internal int nImageIndex( int nProcId ) {
        int n = -1;
        CProc? cps = loCache.Find(c=>c.Pid == nProcId);
        if (cps != null) {
            n = iSetImageList(cps.PathLower ?? cps.Name);
        }
        return n;
    }

    /// <summary>
    /// Any value that fails to parse or lies out of range returns false, leaving the values parsed
    /// so far in iArray. Equal bounds turn off the range check. Example: "1,5,9" with 0..8 fails at
    /// 9. An empty string splits into one empty item and fails to parse.
    /// </summary>
    private bool bParseIntArray(string sBuff, int iMin, int iMax, List<int> iArray) {

        var buff = sBuff.Split(',');
        iArray.Clear();

        for (int i = 0 ; i < buff.Length ; i++) {

            try {
                iArray.Add(int.Parse(buff[i]));
            } catch {
                return false;//format unmatch
            }

            //exit if not setting check
            if (iMin == iMax) {
                continue;
            }

            //value check
            if (iArray[i] < iMin) {
                return false;
            }

            if (iArray[i] > iMax) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Works the same as bParseIntArray, but for doubles. double.Parse follows the current
    /// culture's number format.
    /// </summary>
    private bool bParseDoubleArray(string sBuff, double dMin, double dMax, ref List<double> dArray) {

        var buff = sBuff.Split(',');
        dArray.Clear();

        for (int i = 0 ; i < buff.Length ; i++) {

            try {
                dArray.Add(double.Parse(buff[i]));
            } catch {
                return false;//format unmatch
            }

            //exit if not setting check
            if (dMin == dMax) {
                continue;
            }

            //value check
            if (dArray[i] < dMin) {
                return false;
            }

            if (dArray[i] > dMax) {
                return false;
            }
        }

        return true;
    }

    private void ufWellaRex_FormClosing(object sender, FormClosingEventArgs e) {

        // The timers and the mouse hook are stopped before anything is disposed.
        tmUpdateView!.Stop();
        tmHome!.Stop();
        tmWaitExecute!.Stop();
        MouseHook.Unhook();

        Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEventsDisplaySettingsChanged;
        if (pwrRegHandle != IntPtr.Zero) {
            PowerUnregisterSuspendResumeNotification(pwrRegHandle);
            pwrRegHandle = IntPtr.Zero;
        }

        //stop watching if operating
        if (eWatchState > EWatchState.Stop) {
            cxTimer.Checked = false;
        }

        //save settings
        if(!cxIgnoreSave.Checked ) {
            // Settings are first gathered into lsIniFile, then written in one step.
            SaveIniData(true, cxIgnoreNotShare.Checked);
            WriteIniFile();
        }

        //close win
        while (loWinList.Count > 0) {
            DisposeMenuItems(loWinList[0].ctMenuWin);
            loWinList[0].Close();
        }

        //release menu icons
        niWellaRex.Visible = false;
        ctMenu.Close();
        DisposeMenuItems(ctMenu);

        oBattery?.Dispose();
        oSchedule?.Dispose();
        oWatchSys?.Dispose();
        oWatchProc?.Dispose();
        oAudioVolume?.Dispose();

        if(ufStatistics.loStatistics.Count > 0) {
            ufStatistics.CloseAll();
        }

        if(ufFourier.loFourier.Count > 0) {
            ufFourier.CloseAll();
        }

        seIgnore.Dispose();
        seWatchProc.Dispose();

        ProcessInfo.FreeHGlobal();

        brBackLimit.Dispose();
        brAscending?.Dispose();
        brDescending?.Dispose();
        pnGrid?.Dispose();
        strFmt.Dispose();
        strFmtHdr.Dispose();

        if (chartCpu != null) {
            chartCpu.Dispose();
            chartPhys.Dispose();
            chartCommit.Dispose();
            chartIo.Dispose();
            chartDisk.Dispose();
            chartNet.Dispose();
        }

        chartWatchSys?.Dispose();
        chartWatchProc?.Dispose();
        oSysState?.Dispose();

        cdColor?.Dispose();

        if(netReporter != null) {
            NetPerf.StopPresenter(ref netReporter);
        }

        // As with loWinList, each Close must remove its monitor from loMonitor for this loop to
        // end.
        while(loMonitor.Count > 0) {
            loMonitor[0].Form.Close();
        }

        if(oBtWatchProc != null) {
            pbWatchProc.Image = null;
            oBtWatchProc!.Dispose();
        }

        AboutC.ReleaseResource();

        if (TipA != null && !TipA.IsDisposed) {
            TipA.bDisableShowNew = true;
            TipA.Dispose();
        }

        if (SoundA != null) {
            SoundA.Dispose();
        }
        IconApp.Dispose();
    }

    /// <summary>
    /// A deleted INI file is not recreated.
    /// </summary>
    private void WriteIniFile() {

        //file is deleted
        if (!File.Exists(sIniFile)) {
            return;
        }

        try {
            File.WriteAllLines(sIniFile, lsIniFile.ToArray(), oIniEncoding);
        } catch {
            // Write failures, such as the file being in use, are ignored, so changes made in this
            // session are lost.
            ;//may be current use, so skip.
        }
    }
}
