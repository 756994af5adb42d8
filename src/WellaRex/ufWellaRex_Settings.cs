/*
 * Holds the form's shared static state and the routines that load chart, watch, monitor and
 * process settings from INI entries. Each reader fetches a named entry through bGetIniString,
 * splits it on commas, checks the fields in a fixed order and writes them into the target object.
 * A bad entry is reported through ShowIniError. The AppNameState passed by reference carries the
 * section name, the raw text last read and the error flag from call to call. Alongside these are
 * colour and value setters that redraw a chart only on a real change, a clipboard export of chart
 * data, a signature and publisher check for a named executable, and a ListView column comparer.
 */
namespace WellaRex;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Library;
using Microsoft.Diagnostics.Tracing.Parsers;
using static CIni;
using static CMy;

partial class ufWellaRex : Form {
   /// <summary>
   /// Each row is name, unit and description, with an empty string where a row has no unit or
   /// description. The rows ending in " Δ" repeat the names and descriptions of counters listed
   /// earlier.
   /// </summary>
   internal static readonly string[][] saaContentSys = [
       ["CPU user", "%", "" ], ["CPU kernel", "%", "" ], ["CPU", "%", "" ]
       , ["Physical memory", "%", "" ]
       , ["Commit charge", "%", "" ], ["I/O read+other", "B/s", "read+other" ], ["I/O read", "B/s", "The number of bytes read by all calls to ZwReadFile." ]
       , ["I/O write", "B/s", "The number of bytes written by all calls to ZwWriteFile.", ], ["I/O other", "B/s", "The number of bytes transferred to satisfy all other I/O\r\noperations, such as ZwDeviceIoControlFile." ]
       , ["I/O", "B/s", "read+write+other" ]
       , ["Disk read", "B/s", "The number of bytes read from disk."]
       , ["Disk write", "B/s", "The number of bytes write to disk."]
       , ["Disk", "B/s", "read+write"]
       , ["Network recieve", "B/s", ""]
       , ["Network send", "B/s", ""]
       , ["Network", "B/s", "recieve+send"]
       , ["Process", "", "The current number of processes."]
       , ["Thread", "", "The current number of threads."]
       , ["Handle", "", "The current number of open handles."]
       , ["IoReadOperationCount", "", "The number of calls to ZwReadFile."]
       , ["IoWriteOperationCount", "", "The number of calls to ZwWriteFile."]
       , ["IoOtherOperationCount", "", "The number of calls to all other I/O system services such as ZwDeviceIoControlFile."]
       , ["AvailablePages", "page", "The number of pages of physical memory available to processes running on the system."]
       , ["PeakCommitment", "page", "The peak number of pages of committed virtual memory."]
       , ["PageFaultCount", "", "The number of page faults (both soft and hard)."]
       , ["CopyOnWriteCount", "", "The number of page faults arising from attempts to write to copy-on-write pages."]
       , ["TransitionCount", "", "The number of soft page faults (excluding demand zero faults)."]
       , ["CacheTransitionCount", "", "The number of cached pages fault."]
       , ["DemandZeroCount", "", "The number of demand zero faults."]
       , ["PageReadCount", "", "The number of pages read from disk to resolve page faults."]
       , ["PageReadIoCount", "", "The number of read operations initiated to resolve page faults."]
       , ["CacheReadCount", "", "The number of cached pages read from disk to resolve page faults."]
       , ["CacheIoCount", "", "The number of cached read operations initiated to resolve page faults."]
       , ["DirtyPagesWriteCount", "page", "The number of pages written to the system's pagefiles."]
       , ["DirtyWriteIoCount", "", "The number of write operations performed on the system's pagefiles."]
       , ["MappedPagesWriteCount", "page", "The number of pages written to mapped files."]
       , ["MappedWriteIoCount", "", "The number of write operations performed on mapped files."]
       , ["PagedPoolPages", "page", "The number of pages of virtual memory used by the paged pool."]
       , ["NonPagedPoolPages", "page", "The number of pages of virtual memory used by the nonpaged pool."]
       , ["PagedPoolAllocs", "", "The number of allocations made from the paged pool."]
       , ["PagedPoolFrees", "", "The number of allocations returned to the paged pool."]
       , ["NonPagedPoolAllocs", "", "The number of allocations made from the nonpaged pool."]
       , ["NonPagedPoolFrees", "", "The number of allocations returned to the nonpaged pool."]
       , ["FreeSystemPtes", "", "The number of available System Page Table Entries."]
       , ["AvailablePagedPoolPages", "page", "The number of available page pools."]
       , ["ResidentSystemCachePage", "page", "The number of pages of the system cache in physical memory."]
       , ["ResidentPagedPoolPage", "page", "The number of pages of paged pool in physical memory."]
       , ["ContextSwitches", "", "The number of context switches."]
       , ["IoReadOperationCount Δ", "", "The number of calls to ZwReadFile."]
       , ["IoWriteOperationCount Δ", "", "The number of calls to ZwWriteFile."]
       , ["IoOtherOperationCount Δ", "", "The number of calls to all other I/O system services such as ZwDeviceIoControlFile."]
       , ["PageFaultCount Δ", "", "The number of page faults (both soft and hard)."]
       , ["CopyOnWriteCount Δ", "", "The number of page faults arising from attempts to write to copy-on-write pages."]
       , ["TransitionCount Δ", "", "The number of soft page faults (excluding demand zero faults)."]
       , ["CacheTransitionCount Δ", "", "The number of cached pages fault."]
       , ["DemandZeroCount Δ", "", "The number of demand zero faults."]
       , ["PageReadCount Δ", "page", "The number of pages read from disk to resolve page faults."]
       , ["PageReadIoCount Δ", "", "The number of read operations initiated to resolve page faults."]
       , ["CacheReadCount Δ", "page", "The number of cached pages read from disk to resolve page faults."]
       , ["CacheIoCount Δ", "", "The number of cached read operations initiated to resolve page faults."]
       , ["DirtyPagesWriteCount Δ", "page", "The number of pages written to the system's pagefiles."]
       , ["DirtyWriteIoCount Δ", "", "The number of write operations performed on the system's pagefiles."]
       , ["MappedPagesWriteCount Δ", "page", "The number of pages written to mapped files."]
       , ["MappedWriteIoCount Δ", "", "The number of write operations performed on mapped files."]
       , ["PagedPoolAllocs Δ", "", "The number of allocations made from the paged pool."]
       , ["PagedPoolFrees Δ", "", "The number of allocations returned to the paged pool."]
       , ["NonPagedPoolAllocs Δ", "", "The number of allocations made from the nonpaged pool."]
       , ["NonPagedPoolFrees Δ", "", "The number of allocations returned to the nonpaged pool."]
       , ["ContextSwitches Δ", "", "The number of context switches."]
   ];
   /// <summary>
   /// Looked up by process name in VerifyProcSignature to supply an executable path when the caller
   /// has none.
   /// </summary>
   internal static List<CProc> loCache = new();
   /// <summary>
   /// A size with no practical limit in either direction.
   /// </summary>
   static Size sizeMax = new(int.MaxValue, int.MaxValue);
   internal static readonly Color ColorWarning = Color.PeachPuff;
   internal static bool bExtendActive = false;
   internal static int iMode = -1;
   internal static string[] sMode = ["Standby", "Hibernate", "Logoff", "Reboot", "Shutdown", "PowerOff", "Genaral"];
   static int nHome = -300_000;
   static bool bHomeIdle = false;
   internal static EWatchState eWatchState = EWatchState.None;
   internal static List<CProc> loWatchProc = new();
   internal static List<CProc> loWatchProcEx = new();
   /// <summary>
   /// Created with an initial and maximum count of one, so only one holder at a time can be inside
   /// the section it guards.
   /// </summary>
   internal static SemaphoreSlim seWatchProc = new(1, 1);
   internal static readonly Color oWatchProcColor = Color.Aquamarine;
   internal static bool bWatchProcReset = false;
   static List<CDrive> loDrive = new();
   /// <summary>
   /// Five flag arrays, paired by index with the five names in saColActive; sColActiveName reads
   /// both.
   /// </summary>
   internal static bool[][] baColActive = new bool[5][];
   /// <summary>
   /// A non-empty entry here overrides the generated name for the matching flag array.
   /// </summary>
   internal static String[] saColActive = new string[5];
   static bool bColorSort = false;
   static bool bShowChart = true;
   internal static bool bShowTextAll = false, bShowTextWidth = true;
   static bool bDpiConfirm = true;
   internal static bool bExtActCols = true;
   internal static int nShowTopProc = 3;
   static bool bShowDevMenu = true;
   internal static bool bNoSendMail = true;
   internal static bool bChartAllData = true;

   internal static List<CMonitor> loMonitor = new();
   internal static string[] saScale = ["手動", "最小を値に合わせる", "最大を値に合わせる", "両方値に合わせる"];
   internal static int nWidthLast = 5;
   internal static bool bMoniSys = false;

   internal static EShowChartValue eShowChartValue = EShowChartValue.Follow;
   internal static readonly Color coUnitPsColor = Color.FromArgb(200, 230, 238);
   internal static readonly SolidBrush coUnitPsBrush = new(coUnitPsColor);
   internal static bool bAoAcMsg = true;
   internal static List<CIconAlt> loIconAlt = new();
   static FormWindowState eWinState = FormWindowState.Normal;
   internal static DateTime dtUpdate = DateTime.MinValue;

   internal static double dUpdate = 0;
   internal static float fUpdate = float.MaxValue;

   internal static List<CActive> loActive = new();
   /// <summary>
   /// Module handle of the first module of the running assembly, resolved once when the class is
   /// first used.
   /// </summary>
   static readonly nint hInstance = Marshal.GetHINSTANCE(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0]);

   internal static bool bAeroDesable = false;
   static bool bCtMenuCancelClose = false;
   static string KernelFileName_ = null;

   /// <summary>
   /// Typographic layout that counts trailing spaces, never wraps and centres text vertically.
   /// strFmtHdr below is built with the same settings as a separate object.
   /// </summary>
   static StringFormat strFmt = new(StringFormat.GenericTypographic) {
      FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap,
      LineAlignment = StringAlignment.Center
   };
   static StringFormat strFmtHdr = new(StringFormat.GenericTypographic) {
      FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap,
      LineAlignment = StringAlignment.Center
   };

   internal static Win32Api.W32.WINDOWPLACEMENT oPlace = new();
   /// <summary>
   /// Byte size of an int, taken from the marshaller rather than written as a literal.
   /// </summary>
   static readonly int intSize = Marshal.SizeOf(typeof(int));

   /// <summary>
   /// Shortcuts to the scaling pair defined on WellaRex. The readers pass stored widths and heights
   /// through DpiScl before assigning them.
   /// </summary>
   static readonly Func<int, int> DpiScl = WellaRex.DpiScl, DpiUnS = WellaRex.DpiUnS;

   /// <summary>
   /// Reads the next integer and advances idx even when it is rejected, so later reads stay
   /// aligned. bVal changes only for 0 or 1, and the return value says whether it did.
   /// </summary>
   private static bool bReadBool(ref bool bVal, ref List<int> nArray, ref int idx) {
      int n = nArray[idx++];
      bool c0 = n == 0 || n == 1;
      if (c0)
         bVal = n == 1;
      return c0;
   }
   
   /// <summary>
   /// Returns false without any report when the entry is absent. Otherwise every failure path ends
   /// in ShowIniError, because bErr is set before parsing and cleared only by a full valid read.
   /// </summary>
   private bool bReadChartStg(string sItem, StripChartEx chart, ref AppNameState c, ref IntArrayState d) {
      if (!bGetIniString(c.sAppName, sItem, out c.sBuff)) return false;
      c.bErr = true;
      // The expected count depends on the chart. The CPU chart needs 16 values (5 colours, 5 scale
      // values, 6 border and scale-mark values), the I/O, disk and network charts need 10 (colours
      // and scale), and all others take only the 5 colours.
      int len = chart == chartCpu ? 16 : (chart == chartIo || chart == chartDisk || chart == chartNet ? 10 : 5);
      if (bParseIntArray(c.sBuff, 0, 0, d.nArray) && d.nArray.Count == len) {
         int idx = 0;
         chart.ForeColor = d.nArray[idx++];
         chart.ForeColor0 = d.nArray[idx++];
         chart.ForeColor1 = d.nArray[idx++];
         chart.BackColor = d.nArray[idx++];
         chart.HotColor = d.nArray[idx++];
         // A five-value entry ends here with the colours applied and true returned.
         if (idx >= len) return true;
         int scaleMode = d.nArray[idx++];
         int scaleIndex = d.nArray[idx++];
         int scaleLog = d.nArray[idx++];
         int scaleLogMin = d.nArray[idx++];
         int scaleLogMax = d.nArray[idx++];
         // The five scale values are applied together or not at all. For example, mode 2, index 0,
         // log 0, min 1 and max 3 pass if index 0 is within the chart's scale text table and 3 is
         // below the ScaleLogTxt length. Min 3 with max 3 fails, because min must be strictly
         // lower than max.
         if (scaleMode >= 0 && scaleMode <= 3 && scaleIndex >= 0) {
            if (scaleIndex < (chart == chartCpu ? StripChartEx.ScaleTxtCpu : StripChartEx.ScaleTxt).Length) {
               // A log scale (1) is accepted only for charts other than the CPU chart.
               if (scaleLog == 0 || (chart != chartCpu && scaleLog == 1)) {
                  if (scaleLogMin >= 0 && scaleLogMin < scaleLogMax && scaleLogMax < ScaleLogTxt.Length) {
                     chart.ScaleMode = (EScaleMode)scaleMode;
                     chart.ScaleIndex = scaleIndex;
                     chart.ScaleLog = scaleLog != 0;
                     chart.ScaleLogMin = scaleLogMin;
                     chart.ScaleLogMax = scaleLogMax;
                     c.bErr = false;
                  }
               }
            }
         }
         if (chart == chartCpu) {
            int borderWidth = d.nArray[idx++];
            int borderColor = d.nArray[idx++];
            int scale = d.nArray[idx++];
            // The fourth value of this group is read and discarded so the next two land on the
            // right fields.
            _ = d.nArray[idx++];
            int scaleLength = d.nArray[idx++];
            int scaleColor = d.nArray[idx++];
            bool bScaleErr = c.bErr;
            // The border width must be positive and below half the CPU panel width. The scale flag
            // must be 0 or 1, and the scale length must be non-zero, though it may be negative.
            c.bErr = borderWidth <= 0 || borderWidth >= pnCpu.Width / 2 || !bIsBool(scale) || scaleLength == 0;
            if (!c.bErr) {
               chart.BorderWidth = borderWidth;
               chart.BorderColor = borderColor;
               chart.Scale = scale != 0;
               chart.ScaleLength = scaleLength;
               chart.ScaleColor = scaleColor;
            }
            // The earlier scale result is folded back in, so a bad scale still reports the entry
            // even when the border values were applied.
            c.bErr |= bScaleErr;
         }
      }
      if (c.bErr)
         ShowIniError(c.sAppName, sItem, c.sBuff);
      return !c.bErr;
   }
   /// <summary>
   /// Three entries are read, named csWatch plus sTyp plus "0", "1" and "2": the display and action
   /// settings, the command text and the mail settings. A missing entry leaves those fields as they
   /// were.
   /// </summary>
   private void ReadWatchStg(string sTyp, CWatchStg oStg, int nWatchMax, ref AppNameState c) {
      string sKey = $"{csWatch}{sTyp}";
      string sItem = sKey + "0";
      if (bGetIniString(c.sAppName, sItem, out c.sBuff)) {
         string[] a = c.sBuff.Split(',');
         c.bErr = true;
         // Exactly 31 comma-separated fields are required. They are checked one by one in order,
         // and each accepted field is stored at once. A failure partway through therefore leaves
         // the earlier fields updated and the later ones unchanged.
         if (a.Length == 31) {
            int i = 0;
            if (bParseBool(a[i++], ref oStg.Exit)) {
               int n;
               if (int.TryParse(a[i++], out n) && n >= 0 && n < nWatchMax) {
                  oStg.Watch = n;
                  if (bParseBool(a[i++], ref oStg.ShowChart)) {
                     if (int.TryParse(a[i++], out n) && n >= 0 && n <= 4) {
                        oStg.Scale = (EScale)n;
                        // Free-text fields store commas as '§' so they survive the comma split;
                        // they are turned back into commas here.
                        oStg.ScaleMin = a[i++].Replace('§', ',');
                        oStg.ScaleMax = a[i++].Replace('§', ',');
                        if (int.TryParse(a[i++], out n) && n >= 0) {
                           oStg.ScaleDiv = n;
                           // The scale length is accepted from -5000 to 5000.
                           if (int.TryParse(a[i++], out n) && Math.Abs(n) <= 5000) {
                              oStg.ScaleLength = n;
                              if (int.TryParse(a[i++], out oStg.ForeColor)) {
                                 if (int.TryParse(a[i++], out oStg.BackColor)) {
                                    if (int.TryParse(a[i++], out oStg.HotColor)) {
                                       if (int.TryParse(a[i++], out oStg.LevelColor)) {
                                          oStg.Level = a[i++].Replace('§', ',');
                                          if (bParseBool(a[i++], ref oStg.Over)) {
                                             // Exe accepts 0 to 15; Minimize and Sound below
                                             // accept 0 to 5.
                                             if (int.TryParse(a[i++], out n) && n >= 0 && n < 16) {
                                                oStg.Exe = (EWatchExe)n;
                                                if (int.TryParse(a[i++], out n) && n >= 0 && n <= 5) {
                                                   oStg.Minimize = (EWatchSts)n;
                                                   if (bParseBool(a[i++], ref oStg.MinReturn)) {
                                                      if (int.TryParse(a[i++], out n) && n >= 0 && n <= 5) {
                                                         oStg.Sound = (EWatchSts)n;
                                                         if (bParseBool(a[i++], ref oStg.Continue)) {
                                                            if (int.TryParse(a[i++], out n) && n >= 0) {
                                                               oStg.LevelWidth = n;
                                                               if (int.TryParse(a[i++], out n) && n >= 0) {
                                                                  oStg.LogMax = n;
                                                                  if (bParseBool(a[i++], ref oStg.ClearLog)) {
                                                                     if (bParseBool(a[i++], ref oStg.ClearData)) {
                                                                        if (bParseBool(a[i++], ref oStg.ShareColor)) {
                                                                           if (int.TryParse(a[i++], out oStg.Left)) {
                                                                              if (int.TryParse(a[i++], out oStg.Top)) {
                                                                                 if (int.TryParse(a[i++], out n) && n >= 0) {
                                                                                    // Width and height are stored unscaled and scaled
                                                                                    // for the current DPI on load.
                                                                                    oStg.Width = DpiScl(n);
                                                                                    if (int.TryParse(a[i++], out n) && n >= 0) {
                                                                                       oStg.Height = DpiScl(n);
                                                                                       if (bParseBool(a[i++], ref oStg.SoundMonitor)) {
                                                                                          oStg.SoundFile = a[i++];
                                                                                          if (int.TryParse(a[i++], out n) && n >= 0) {
                                                                                             oStg.UnitCoef = n;
                                                                                             c.bErr = false;
                                                                                          }
                                                                                       }
                                                                                    }
                                                                                 }
                                                                              }
                                                                           }
                                                                        }
                                                                     }
                                                                  }
                                                               }
                                                            }
                                                         }
                                                      }
                                                   }
                                                }
                                             }
                                          }
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
         if (c.bErr)
            ShowIniError(c.sAppName, sItem, c.sBuff);
      }
      sItem = sKey + "1";
      // The command entry is taken verbatim, with no '§' conversion and no error report.
      bGetIniString(c.sAppName, sItem, out oStg.Command);
      sItem = sKey + "2";
      if (bGetIniString(c.sAppName, sItem, out c.sBuff)) {
         CMail mail = oStg.Mail;
         // The split is capped at nine parts, so the ninth field (MailTo) keeps any literal commas
         // that follow.
         string[] a = c.sBuff.Split(new[] { ',' }, 9);
         c.bErr = true;
         if (a.Length == 9) {
            int i = 0;
            if (bParseBool(a[i++], ref mail.UseTLS)) {
               mail.Port = a[i++].Replace('§', ',');
               mail.Server = a[i++].Replace('§', ',');
               int n;
               // The credential kind and the body kind must each fall inside the count of their
               // enum's defined values.
               if (int.TryParse(a[i++], out n) && n >= 0 && n < Enum.GetValues(typeof(ECre)).Length) {
                  mail.Cre = (ECre)n;
                  mail.User = a[i++].Replace('§', ',');
                  mail.PassSecure = a[i++];

                  // The stored password is decrypted, then read as a three-digit length prefix
                  // followed by that many characters. For example, "005" followed by five
                  // characters yields those five characters. Text shorter than three characters,
                  // or with a non-numeric prefix, sets Pass to null without flagging the entry.
                  string s = ufWatch.sDecryptAes(mail.PassSecure.Replace('§', ','), ufWatch.sCodeKey());
                  mail.Pass = (s.Length < 3 || !int.TryParse(s.Substring(0, 3), out n)) ? null : s.Substring(3, n);

                  if (int.TryParse(a[i++], out n) && n >= 0 && n < Enum.GetValues(typeof(EMailBody)).Length) {
                     mail.Body = (EMailBody)n;
                     mail.MailFrom = a[i++].Replace('§', ',');
                     mail.MailTo = a[i++].Replace('§', ',');
                     c.bErr = false;
                  }
               }
            }
         }
         if (c.bErr)
            ShowIniError(c.sAppName, sItem, c.sBuff);
      }
   }
   /// <summary>
   /// Reads a seven-field header entry, then nCount item entries. The monitor is kept only if every
   /// item parses. If the header entry is missing, the method returns without touching oMon.
   /// </summary>
   private void ReadMonitorStg(string sTyp, ref CMonitor oMon, ref AppNameState c) {
      string sItem;
      if (!bGetIniString(c.sAppName, sItem = csMoni + sTyp, out c.sBuff))
         return;
      string[] a = c.sBuff.Split(',');
      c.bErr = true;
      // oMon is replaced with a fresh CMonitor as soon as the header has seven fields. A later
      // failure leaves that partly filled object in place.
      if (a.Length == 7) {
         oMon = new CMonitor();
         int i = 0;
         int nCount, n;
         // The item count must be 1 to 32.
         if (int.TryParse(a[i++], out nCount) && nCount > 0 && nCount <= 32) {
            if (int.TryParse(a[i++], out oMon.Left)) {
               if (int.TryParse(a[i++], out oMon.Top)) {
                  if (int.TryParse(a[i++], out n) && n >= 0) {
                     oMon.Width = DpiScl(n);
                     if (int.TryParse(a[i++], out n) && n >= 0) {
                        oMon.Height = DpiScl(n);
                        if (bParseBool(a[i++], ref oMon.Continue)) {
                           if (bParseBool(a[i++], ref oMon.ShowScale)) {
                              oMon.Items = new();
                              int j = 0;
                              for (; j < nCount; j++) {
                                 CMoniItem item = new();
                                 // Item keys are csMoni, the first character of sTyp and a
                                 // two-digit index. For a type starting with 'X', item 3 is read
                                 // from csMoni + "X03". Because sItem is reassigned here, an error
                                 // report names the failing item rather than the header.
                                 sItem = string.Format("{0}{1}{2:00}", csMoni, sTyp[0], j);
                                 if (!bGetIniString(c.sAppName, sItem, out c.sBuff))
                                    break;
                                 a = c.sBuff.Split(',');
                                 if (a.Length != 11)
                                    break;
                                 i = 0;
                                 if (!int.TryParse(a[i++], out n) || n < 0)
                                    break;
                                 item.Monitor = n;
                                 // Items accept scale kinds 0 to 3 and a scale length of -100 to
                                 // 100.
                                 if (!int.TryParse(a[i++], out n) || n < 0 || n > 3)
                                    break;
                                 item.Scale = (EScale)n;
                                 item.ScaleMin = a[i++].Replace('§', ',');
                                 item.ScaleMax = a[i++].Replace('§', ',');
                                 if (!int.TryParse(a[i++], out n) || n < 0)
                                    break;
                                 item.ScaleDiv = n;
                                 if (!int.TryParse(a[i++], out n) || n < -100 || n > 100)
                                    break;
                                 item.ScaleLength = n;
                                 if (!int.TryParse(a[i++], out item.ForeColor))
                                    break;
                                 if (!int.TryParse(a[i++], out item.BackColor))
                                    break;
                                 if (!int.TryParse(a[i++], out item.HotColor))
                                    break;
                                 if (!bParseBool(a[i++], ref item.SemiAuto))
                                    break;
                                 if (!int.TryParse(a[i++], out n) || n < 0)
                                    break;
                                 item.UnitCoef = n;
                                 oMon.Items.Add(item);
                              }
                              // Any break leaves j below nCount, so the whole monitor is reported
                              // in error even though the items before the break were added.
                              if (j >= nCount)
                                 c.bErr = false;
                           }
                        }
                     }
                  }
               }
            }
         }
      }
      if (c.bErr)
         ShowIniError(c.sAppName, sItem, c.sBuff);
   }
   /// <summary>
   /// Expects "flag,text" with the flag as 0 or 1. The text is taken as is, and only when the flag
   /// parses.
   /// </summary>
   private void ReadProcStg(string sItem, ref bool bProc, ref string sProc, ref AppNameState c) {
      if (bGetIniString(c.sAppName, sItem, out c.sBuff)) {
         string[] a = c.sBuff.Split(',');
         c.bErr = a.Length != 2;
         if (!c.bErr) {
            c.bErr = !bParseBool(a[0], ref bProc);
            if (!c.bErr) {
               sProc = a[1];
            }
         }
         if (c.bErr)
            ShowIniError(c.sAppName, sItem, c.sBuff);
      }
   }
   /// <summary>
   /// Only the exact strings "0" and "1" are accepted; spaces or other numbers fail and leave
   /// bValue unchanged.
   /// </summary>
   internal static bool bParseBool(string str, ref bool bValue) {
      if (str == "0") {
         bValue = false;
         return true;
      } else if (str == "1") {
         bValue = true;
         return true;
      } else {
         return false;
      }
   }
   internal static bool bIsBool(int val) => val == 0 || val == 1;

   /// <summary>
   /// A custom name wins. Otherwise the result is the 1-based number, plus " 全非表示" when every flag
   /// is true (a true flag marks a hidden column) or " 全表示" when every flag is false; mixed flags
   /// get no suffix. An empty flag array reads as all hidden.
   /// </summary>
   internal static string sColActiveName(int idx) {
      string s = saColActive[idx];
      if (!string.IsNullOrEmpty(s))
         return s;
      // Both flags are tracked so the loop can stop at the first mix; an empty array leaves both
      // false.
      bool bFalse = false, bTrue = false;
      foreach (bool b in baColActive[idx]) {
         if (b)
            bTrue = true;
         else
            bFalse = true;
         if (bFalse && bTrue)
            break;
      }
      return $"{idx + 1}" + (bFalse && bTrue ? null : " 全" + (bFalse ? null : "非") + "表示");
   }

   /// <summary>
   /// Applies the width from the shared state to the chart and refreshes the watch window's chart
   /// tooltip when that window exists; a null chart is ignored.
   /// </summary>
   private static void SetChartWidthLast(ufWatch watch, StripChartDbl cht, ref WidthState c) {
      if (cht == null)
         return;
      cht.WidthLast = c.wi;
      watch?.SetChartTooltip();
   }

   /// <summary>
   /// Without Shift, or with iobj 0, only tgt changes. With Shift, iobj 1 sets the background of
   /// every chart and iobj 2 sets every chart's hot colour. Returns whether any colour actually
   /// changed, and returns false if the colour picker is cancelled.
   /// </summary>
   private bool bSetChartColor(ref int tgt, StripChartEx cht, int iobj, string sClicked, Keys eMod) {
      ColorState e = default;
      Color color = Color.FromArgb(tgt);
      bool bSingle = eMod != Keys.Shift || iobj == 0;
      // In single mode the title is the clicked menu text with its fixed "を設定する" suffix removed.
      string sTitle = bSingle ? sClicked.Substring(0, sClicked.Length - "を設定する".Length) : iobj == 1 ? "全グラフの背景色" : "全グラフの値先頭色";
      if (!SetColor(ref color, sTitle))
         return false;
      e.argb = color.ToArgb();
      e.upd = false;
      if (bSingle) {
         // A pick equal to the current colour is not counted as a change, so nothing is redrawn.
         e.upd = e.argb != tgt;
         if (e.upd) {
            tgt = e.argb;
            cht.RedrawChart();
         }
      } else {
         foreach (StripChartEx chart in chartAll) {
            ChartState p = default;
            p.ch = chart;
            if (iobj == 1) {
               UpdateChartColor(ref p.ch.BackColor, ref e, ref p);
               oSysState?.SetTextAndTitleColor(p.ch.Chart);
            } else if (iobj == 2) {
               UpdateChartColor(ref p.ch.HotColor, ref e, ref p);
            }
         }
      }
      // When the system watch window shares colours, any change is pushed to its charts as well.
      if (e.upd && oWatchSys != null && oWatchSysStg.ShareColor)
         SetWatchChartColor(true, true);
      return e.upd;
   }

   /// <summary>
   /// Redraws and marks the shared state as updated only when the colour really differs.
   /// </summary>
   private static void UpdateChartColor(ref int tg, ref ColorState c, ref ChartState d) {
      if (c.argb == tg)
         return;
      c.upd = true;
      tg = c.argb;
      d.ch.RedrawChart();
   }

   /// <summary>
   /// Appends the chart's data, its title and a unit in brackets to txt, then copies all of it to
   /// the clipboard. A chart with no data adds nothing.
   /// </summary>
   private void CopyChartData(StripChartEx chrt, System.Text.StringBuilder txt, bool allData) {
      if (chrt == null || chrt.DataCount <= 0)
         return;
      string sFormat = csCoefFormatData;
      bool bPercent = chrt == chartCpu || chrt == chartPhys || chrt == chartCommit;
      float fCoef = 1f;
      string sUnit = "%";
      // Non-percent charts use their scale index minus one (index 0 stays at 0), so indexes 0 and
      // 1 share the first unit. Values are divided by that unit, and the bracketed unit is the
      // last four characters of its scale text.
      if (!bPercent) {
         int idx = chrt.ScaleIndex;
         if (idx > 0)
            idx--;
         fCoef = 1f / StripChartEx.ScaleUnit[idx];
         string sScale = StripChartEx.ScaleTxt[idx];
         sUnit = sScale.Substring(sScale.Length - 4);
      }
      txt.Append(ChartDataString((StripChart)chrt, allData, fCoef, sFormat, "\t", csChartSep, out _, out string sNote));
      txt.Append(ChartText(chrt).TrimEnd());
      txt.Append(" [").Append(sUnit).Append("]");
      if (sNote != null)
         txt.Append("、").Append(sNote);
      txt.Append("\r\n");
      // A clipboard failure is swallowed, so the copy simply does not happen.
      try {
         Clipboard.SetText(txt.ToString());
      } catch {
      }
   }

   /// <summary>
   /// Copies the new value and redraws only when it differs.
   /// </summary>
   private static void UpdateChartValue(ref int tgt, ref int to, StripChartDbl c) {
      if (to == tgt)
         return;
      tgt = to;
      c.RedrawChart();
   }

   /// <summary>
   /// Opens the system watch window if it is absent or hidden, restores it if minimized, and
   /// otherwise brings it to the front.
   /// </summary>
   private void ShowWatchSys() {
      if (oWatchSys == null || !oWatchSys.Visible) {
         SetWatch(EWatch.System, false);
      } else if (oWatchSys.WindowState == FormWindowState.Minimized) {
         oWatchSys.WindowState = FormWindowState.Normal;
      } else {
         oWatchSys.Activate();
      }
   }

   /// <summary>
   /// On return, bProc is true only if the file at sPath has a valid embedded signature and its
   /// certificate subject has an organisation part exactly equal to sO. When bProc is false on
   /// entry, a path is first looked up from the process cache by name.
   /// </summary>
   internal static void VerifyProcSignature(string sName, ref bool bProc, ref string sPath, string sO) {
      if (!bProc) {
         CProc proc = loCache.Find(p => p.Name == sName);
         if (proc != null) {
            sPath = proc.Path;
            // A cached path counts only if it is non-empty and the file exists; otherwise the
            // method ends with bProc false.
            bProc = !string.IsNullOrEmpty(sPath) && File.Exists(sPath);
         }
         if (!bProc)
            return;
      }
      try {
         WinVerifyTrustResult rs = WinTrust.VerifyEmbeddedSignature(sPath);
         bProc = rs == WinVerifyTrustResult.Success;
         if (!bProc) {
            if (CMy.DevEnv) {
               MsgBoxA.MBox($"InitProcessExplorerHackerStg({sName}): VerifyEmbeddedSignature(): {rs}");
            }
            return;
         }
         // The certificate is read from the signed file and disposed when the method leaves this
         // block.
         using var certificate = new X509Certificate2(sPath);
         string issuerName = certificate.Subject;
         string[] issuerNames = issuerName.Split(',');
         string sOrg = "O=" + sO;
         // The subject is split on commas, and each part is compared after its leading spaces are
         // trimmed. For sO "Example", a subject "CN=App, O=Example, C=US" matches on " O=Example".
         bProc = Array.Exists(issuerNames, s => s.TrimStart() == sOrg);
         if (!bProc && CMy.DevEnv) {
            MsgBoxA.MBox($"InitProcessExplorerHackerStg({sName}): Record「{sOrg}」not exist.\r\n{issuerName}");
         }
      } catch (Exception ex) {
         bProc = false;
         if (CMy.DevEnv) {
            MsgBoxA.MBox($"InitProcessExplorerHackerStg({sName}): {ex.Message}");
         }
      }
   }

   private partial class ListViewItemComparer : IComparer {
      /// <summary>
      /// Compares list items by one column, either by sub-item text or by the object stored in the
      /// sub-item's Tag. Constructing it also calls WriteOrderMark with the column and direction.
      /// </summary>
      private ListView oListView;
      private int iColumn;
      private bool bIgnoreCase;
      private bool bTag;
      private bool bAscending = true;

      internal ListViewItemComparer(ListView oListView, int iColumn, bool bAscending, bool bIgnoreCase, bool bTag) {
         this.oListView = oListView;
         this.iColumn = iColumn;
         this.bAscending = bAscending;
         this.bIgnoreCase = bIgnoreCase;
         this.bTag = bTag;
         WriteOrderMark(iColumn, bAscending);
      }

      public int Compare(object x, object y) {
         ListViewItem.ListViewSubItem itemX = ((ListViewItem)x).SubItems[iColumn];
         ListViewItem.ListViewSubItem itemY = ((ListViewItem)y).SubItems[iColumn];
         int result;
         if (bTag) {
            object tagX = itemX.Tag;
            object tagY = itemY.Tag;
            // Identical references, including two nulls, compare equal, and a null tag sorts
            // before any value. Otherwise both tags are treated as DateTime or both as int,
            // decided by the first tag.
            if (tagX == tagY)
               result = 0;
            else if (tagX == null)
               result = -1;
            else if (tagY == null)
               result = 1;
            else
               result = tagX is DateTime dtX ? DateTime.Compare(dtX, (DateTime)tagY) : (int)tagX - (int)tagY;
         } else {
            // Text mode uses the ordinary string comparison, ignoring case when requested.
            result = string.Compare(itemX.Text, itemY.Text, bIgnoreCase);
         }
         // Descending order is made by negating the ascending result.
         if (!bAscending)
            result *= -1;
         return result;
      }
   }
}
