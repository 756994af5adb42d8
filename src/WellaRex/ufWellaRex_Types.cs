/*
 * Nested helper types for the ufWellaRex form: comparers that order ListView items and
 * DataGridView rows, plain data holders for processes, watch and monitor settings and mail, and
 * cell classes that size grid cells from their text width. The grid comparers do not get a sort
 * column or direction; they read the form's iSortActive, bAscendingActive and This, so those must
 * be set before a sort runs. Grid rows carry a CName in the row header and CPid and CDate objects
 * in the pid and date cells, and CDgComparer unwraps these to their first entry. The sizing cells
 * share StringWidth and ciIconSize from the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Library;

namespace WellaRex
{
    internal partial class ufWellaRex : Form
    {
        private partial class ListViewItemComparer : IComparer
        {
            /// <summary>
            /// Moves the sort mark to the clicked column and picks the new direction. Clicking the
            /// same column flips it; a new column starts descending when it is a date column (bDate
            /// true gives !bDate false) and ascending otherwise. Example: iCurrent 2, iNew 2,
            /// ascending true gives descending; iCurrent 2, iNew 5, bDate true gives descending.
            /// The result is written back through the ref parameter so the caller's flag matches
            /// the comparer's.
            /// </summary>
            internal void ColumnClick(int iCurrent, int iNew, ref bool bAscending, bool bIgnoreCase, bool bTag, bool bDate)
            {
                string sText = oListView.Columns[iCurrent].Text;
                string sMark = bAscending ? csAscending : csDescending;
                // The suffix is checked against the mark for the old direction, since that is what
                // WriteOrderMark appended; a header without that suffix is left unchanged.
                if (sText.EndsWith(sMark))
                {
                    oListView.Columns[iCurrent].Text = sText.Substring(0, sText.Length - sMark.Length);
                }
                // Must run after the old mark is stripped, because sMark above was chosen from the
                // direction before this change.
                bAscending = iNew == iCurrent ? !bAscending : !bDate;
                iColumn = iNew;
                this.bAscending = bAscending;
                this.bTag = bTag;
                this.bIgnoreCase = bIgnoreCase;
                WriteOrderMark(iNew, bAscending);
            }

            /// <summary>
            /// Appends without checking, so calling it twice without the strip in ColumnClick
            /// leaves two marks on the header.
            /// </summary>
            private void WriteOrderMark(int iColumn, bool bAscending)
            {
                string sMark = bAscending ? csAscending : csDescending;
                oListView.Columns[iColumn].Text += sMark;
            }
        }

        private class CDgComparer : IComparer
        {
            /// <summary>
            /// Rows are compared on the active column's value, with -1 meaning the row header.
            /// Wrapped values are reduced first: CName to its Name, CPid to its first pid, CDate to
            /// its first date. Null sorts before any value. Only the listed types are compared; any
            /// other type leaves the result at 0 and falls to the date and pid tie-break.
            /// </summary>
            public int Compare(object x, object y)
            {
                int iResult = 0;
                DataGridViewRow rowX = (DataGridViewRow)x;
                DataGridViewRow rowY = (DataGridViewRow)y;
                object oX, oY;
                if (iSortActive == -1)
                {
                    oX = rowX.HeaderCell.Value;
                    oY = rowY.HeaderCell.Value;
                }
                else
                {
                    oX = rowX.Cells[iSortActive].Value;
                    oY = rowY.Cells[iSortActive].Value;
                }
                if (iSortActive == -1)
                {
                    // Header cells must hold a CName; a null header value makes this cast yield
                    // null, but the Name access then throws.
                    oX = ((CName)oX).Name;
                    oY = ((CName)oY).Name;
                }
                if (iSortActive == This.coPid.Index)
                {
                    // Uses only the first pid, and the Pids array must not be empty.
                    oX = ((CPid)oX).Pids[0];
                    oY = ((CPid)oY).Pids[0];
                }
                else if (iSortActive == This.coDate.Index)
                {
                    // Dates[0] is a DateTime?, and boxing one without a value gives null, so rows
                    // without a date reach the null branches below.
                    oX = ((CDate)oX).Dates[0];
                    oY = ((CDate)oY).Dates[0];
                }

                if (oX == null && oY == null)
                {
                    iResult = 0;
                }
                else if (oX == null)
                {
                    iResult = -1;
                }
                else if (oY == null)
                {
                    iResult = 1;
                }
                else
                {
                    string sX = oX as string;
                    if (sX != null)
                    {
                        // The third argument of string.Compare is ignoreCase, so only the file
                        // column compares without case.
                        iResult = string.Compare(sX, (string)oY, iSortActive == This.coFile.Index);
                    }
                    else if (oX is int)
                    {
                        // The sign of the difference gives the order: 5 and 9 give -4, so x comes
                        // first.
                        iResult = (int)oX - (int)oY;
                    }
                    else if (oX is long)
                    {
                        long lX = (long)oX;
                        long lY = (long)oY;
                        // These wider types are compared directly instead of subtracted, because
                        // their difference may not fit in an int.
                        iResult = lX == lY ? 0 : lX > lY ? 1 : -1;
                    }
                    else if (oX is uint)
                    {
                        uint uX = (uint)oX;
                        uint uY = (uint)oY;
                        iResult = uX == uY ? 0 : uX > uY ? 1 : -1;
                    }
                    else if (oX is ulong)
                    {
                        ulong ulX = (ulong)oX;
                        ulong ulY = (ulong)oY;
                        iResult = ulX == ulY ? 0 : ulX > ulY ? 1 : -1;
                    }
                    else if (oX is DateTime)
                    {
                        iResult = DateTime.Compare((DateTime)oX, (DateTime)oY);
                    }
                    else if (oX is TimeSpan)
                    {
                        iResult = TimeSpan.Compare((TimeSpan)oX, (TimeSpan)oY);
                    }
                    else if (oX is float)
                    {
                        float fX = (float)oX;
                        float fY = (float)oY;
                        iResult = fX == fY ? 0 : fX > fY ? 1 : -1;
                    }
                    else if (oX is double)
                    {
                        double dX = (double)oX;
                        double dY = (double)oY;
                        iResult = dX == dY ? 0 : dX > dY ? 1 : -1;
                    }
                }

                // Ties on a real column are broken by the date column and then by the pid column.
                // Example: equal names with dates 10:00 and 11:00 give -1. When the date column
                // itself is active no tie-break runs. If either date is missing the result stays 0
                // and the pids decide.
                if (iResult == 0 && iSortActive != -1)
                {
                    int iCol = This.coDate.Index;
                    if (iSortActive != iCol)
                    {
                        // The date and pid cells must hold CDate and CPid objects in every row,
                        // because these casts run for any column that ties.
                        oX = ((CDate)rowX.Cells[iCol].Value).Dates[0];
                        oY = ((CDate)rowY.Cells[iCol].Value).Dates[0];
                        if (oX != null && oY != null)
                        {
                            iResult = DateTime.Compare((DateTime)oX, (DateTime)oY);
                        }
                        if (iResult == 0)
                        {
                            iCol = This.coPid.Index;
                            iResult = ((CPid)rowX.Cells[iCol].Value).Pids[0] - ((CPid)rowY.Cells[iCol].Value).Pids[0];
                        }
                    }
                }
                // The reversal runs after the tie-break, so tied rows also flip when sorting
                // descending.
                if (!bAscendingActive)
                {
                    iResult *= -1;
                }
                return iResult;
            }
        }

        public class CCompareDate : IComparer
        {
            /// <summary>
            /// Compares boxed pids or dates rather than rows. x == y is reference equality, so two
            /// nulls give 0, while equal values in separate boxes still go through the compare and
            /// also give 0. Values are cast to int when the pid column is active and to DateTime
            /// otherwise. The order is reversed for descending only when the pid or date column is
            /// active.
            /// </summary>
            int IComparer.Compare(object x, object y)
            {
                int iResult;
                if (x == y)
                {
                    iResult = 0;
                }
                else if (x == null)
                {
                    iResult = -1;
                }
                else if (y == null)
                {
                    iResult = 1;
                }
                else
                {
                    bool bPid = iSortActive == This.coPid.Index;
                    iResult = bPid ? (int)x - (int)y : ((DateTime)x).CompareTo((DateTime)y);
                    if (bPid || iSortActive == This.coDate.Index)
                    {
                        if (!bAscendingActive)
                        {
                            iResult *= -1;
                        }
                    }
                }
                return iResult;
            }
        }

        internal class CProc
        {
            internal int Pid;
            internal string Name;
            internal string Description;
            internal string Company;
            internal string Path;
            internal string PathLower;
            internal string Certify;
            internal DateTime? Date;
            internal bool CanAccess;
            internal string CmdLine;
            internal int ParentPid;
            internal int Session;
            internal bool Ignore;
        }

        private class CDrive
        {
            internal string Device;
            internal string Root;
        }

        internal class CActive
        {
            /// <summary>
            /// Ties the grid row to the same CPid and CDate objects that its cells show and
            /// CDgComparer unwraps.
            /// </summary>
            internal DataGridViewRow DgvRow;
            internal string Name;
            internal string PathLower;
            internal CPid Pid;
            internal CDate Date;
        }

        private class CName
        {
            internal Image Image;
            internal string Name;
            internal int Count;

            /// <summary>
            /// A count other than 1 is appended in parentheses: Name "x" with Count 3 gives "x
            /// (3)", and Count 0 gives "x (0)".
            /// </summary>
            public override string ToString()
            {
                if (Count != 1)
                {
                    return Name + string.Format(" ({0})", Count);
                }
                return Name;
            }
        }

        internal class CPid
        {
            internal int[] Pids;

            /// <summary>
            /// Joins the pids with ", ": {4, 12} gives "4, 12", and an empty array gives an empty
            /// string.
            /// </summary>
            public override string ToString()
            {
                string sText = "";
                for (int i = 0; i < Pids.Length; i++)
                {
                    if (i != 0)
                    {
                        sText += ", ";
                    }
                    sText += string.Format("{0}", Pids[i]);
                }
                return sText;
            }
        }

        internal class CDate
        {
            internal DateTime?[] Dates;

            /// <summary>
            /// Entries without a value add nothing but still get a separator, so {null, value}
            /// gives text starting with ", ".
            /// </summary>
            public override string ToString()
            {
                string sText = "";
                for (int i = 0; i < Dates.Length; i++)
                {
                    if (i != 0)
                    {
                        sText += ", ";
                    }
                    if (Dates[i].HasValue)
                    {
                        sText += string.Format("{0:MM/dd HH:mm:ss}", Dates[i]);
                    }
                }
                return sText;
            }
        }

        public class CDgvRowHeaderCell : DataGridViewRowHeaderCell
        {
            /// <summary>
            /// Width is the icon with 3 pixels of padding on each side, plus the name's width, 3
            /// more pixels and 1 extra when a name exists. A null header value gives a null name
            /// through ?. and an icon-only width. The height always comes from the constraint.
            /// </summary>
            protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
            {
                string sName = ((CName)DataGridView.Rows[rowIndex].HeaderCell.Value)?.Name;
                if (string.IsNullOrEmpty(sName))
                {
                    return new Size(3 + ciIconSize + 3, constraintSize.Height);
                }
                return new Size(3 + ciIconSize + 3 + StringWidth(sName, cellStyle.Font) + 3 + 1, constraintSize.Height);
            }
        }

        public class CDgvColHdrCell : DataGridViewColumnHeaderCell
        {
            /// <summary>
            /// An empty header gets a fixed width of 6 and the grid's header height; otherwise the
            /// width is the text width plus 1.
            /// </summary>
            protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
            {
                string sText = DataGridView.Columns[ColumnIndex].HeaderText;
                if (string.IsNullOrEmpty(sText))
                {
                    return new Size(6, DataGridView.ColumnHeadersHeight);
                }
                return new Size(StringWidth(sText, cellStyle.Font) + 1, constraintSize.Height);
            }
        }

        public class CDgvColCell : DataGridViewTextBoxCell
        {
            protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
            {
                // rowIndex -1 means the size is asked for the header, so the column's Tag stands
                // in for a cell value; Tag must be a string or null, or the cast throws.
                string sText = rowIndex == -1 ? (string)DataGridView.Columns[ColumnIndex].Tag : (string)FormattedValue;
                if (string.IsNullOrEmpty(sText))
                {
                    return new Size(6, DataGridView.ColumnHeadersHeight);
                }
                // Same padding as the row header: 3 pixels each side plus 1, around the text
                // width.
                return new Size(3 + StringWidth(sText, cellStyle.Font) + 3 + 1, constraintSize.Height);
            }
        }

        /// <summary>
        /// Settings for one watch. The defaults below apply to a freshly created instance, and
        /// colors are held as ARGB integers in the form that Color.ToArgb returns.
        /// </summary>
        internal class CWatchStg
        {
            internal int Watch;
            internal string ScaleMin;
            internal string ScaleMax;
            internal string Level;
            internal bool Continue;
            internal string Command;
            internal int Left;
            internal int Top;
            internal int Width;
            internal int Height;
            internal bool ClearLog;
            internal bool ClearData;
            internal bool ShareColor;
            internal int UnitCoef;
            internal bool Exit = true;
            internal bool ShowChart = true;
            internal EScale Scale = EScale.FitWithLevel;
            internal int ScaleDiv = 4;
            internal int ScaleLength = -4;
            internal int ForeColor = -10964019;
            internal int BackColor = -2166539;
            internal int HotColor = Color.Gray.ToArgb();
            internal int LevelColor = Color.Orange.ToArgb();
            internal bool Over = true;
            internal EWatchExe Exe = EWatchExe.Notify;
            internal int LevelWidth = 2;
            /// <summary>
            /// Each watch setting gets its own CMail instance; it starts with TLS on and a simple
            /// body.
            /// </summary>
            internal CMail Mail = new CMail();
            internal int LogMax = 20;
            internal EWatchSts Minimize = EWatchSts.Meet;
            internal bool MinReturn = true;
            internal EWatchSts Sound = EWatchSts.Meet;
            internal string SoundFile = "Windows Notify System Generic";
            internal bool SoundMonitor = true;
        }

        internal class CSysState
        {
            /// <summary>
            /// Default label flags combining title, unit and show, used for the single ChartLabel
            /// and for each entry of ChartLaE.
            /// </summary>
            private const EChartLa ceChLaDef = EChartLa.Title | EChartLa.Unit | EChartLa.Show;

            internal static bool Vertical;
            internal static Point? Loc;
            internal static FormWindowState WindowState;
            internal static bool TopMost;
            internal static bool TextBackColor;
            internal static bool ChartLaEach;
            internal static EChartData ChartData = EChartData.Screen;
            internal static int DataFixed = 256;
            internal static int MrgnChart = 3;
            internal static int MrgnFrame = 3;
            internal static Size PnMin = new Size(10, 10);
            internal static Size PnMinText = new Size(102, 10);
            /// <summary>
            /// Both Order and ChartLaE start with six entries.
            /// </summary>
            internal static int[] Order = new int[] { 0, 1, 2, 3, 4, 5 };
            internal static EChart Chart = EChart.All;
            internal static Size PnSize = new Size(107, 73);
            internal static bool ShowTextE = true;
            internal static EChartLa ChartLabel = ceChLaDef;
            internal static EBorder BdrStyle = EBorder.Title;
            internal static EChartLa[] ChartLaE = new EChartLa[]
            {
                ceChLaDef, ceChLaDef, ceChLaDef, ceChLaDef, ceChLaDef, ceChLaDef
            };
        }

        /// <summary>
        /// Static fields, so one set of command values is shared by the whole process.
        /// </summary>
        internal class CCommand
        {
            internal static bool NoConsole;
            internal static string File;
            internal static string Args;
        }

        internal class CMail
        {
            internal string Port;
            internal string Server;
            internal ECre Cre;
            internal string User;
            internal string Pass;
            internal string PassSecure;
            internal string MailFrom;
            internal string MailTo;
            internal bool UseTLS = true;
            internal EMailBody Body = EMailBody.Simple;
        }

        internal class CProcN
        {
            internal string PathLower;
            internal string Name;
            /// <summary>
            /// A list, so more than one pid can be kept under the same PathLower and Name.
            /// </summary>
            internal List<int> Pids;
        }

        private class CStat
        {
            internal StripChartEx Chart;
            internal int Data;
            internal string Name;
        }

        internal class CMonitor : ICloneable
        {
            internal ufMonitor Form;
            internal List<CProc> Obj;
            internal List<CMoniItem> Items;
            internal int Left;
            internal int Top;
            internal int Width;
            internal int Height;
            internal bool Continue;
            internal bool ShowScale = true;

            /// <summary>
            /// MemberwiseClone is shallow: the clone shares the Form, Obj and Items references with
            /// the original, so changing a list through one changes it for both.
            /// </summary>
            public object Clone()
            {
                return MemberwiseClone();
            }
        }

        internal class CMoniItem : ICloneable
        {
            internal int Monitor;
            internal string ScaleMin;
            internal string ScaleMax;
            internal bool ScaleChanged;
            internal double? scMax;
            internal double? scMin;
            internal object curValue;
            internal double curValueDbl;
            internal object curValueType;
            internal Panel pnItem;
            internal Label laMoniL;
            internal ComboBox cmMonitor;
            internal Label laCurrent;
            internal Label laScaleL;
            internal Panel pnChart;
            internal TextBox tbScaleMin;
            internal TextBox tbScaleMax;
            internal ComboBox cmScale;
            internal StripChartDbl Chart;
            internal bool SemiAuto;
            internal int UnitCoef;
            internal string UnitBase;
            internal string Unit;
            internal bool Removed;
            internal string TextFormat;
            internal bool ReadScaleTextIf;
            internal string[] saUnitCoef;
            internal double[] daUnitCoef;
            internal double dUnitCoef;
            internal CCoefMenu CoefMenu;
            internal EScale Scale = EScale.FitMinMax;
            internal int ScaleDiv = 4;
            internal int ScaleLength = -4;
            internal int ForeColor = -10964019;
            internal int BackColor = -2166539;
            internal int HotColor = Color.Gray.ToArgb();

            /// <summary>
            /// Also shallow: the clone refers to the same panels, labels, combo boxes, text boxes,
            /// chart, CoefMenu and unit arrays as the original.
            /// </summary>
            public object Clone()
            {
                return MemberwiseClone();
            }
        }

        internal class CMoni
        {
            internal ufMonitor Form;
            internal CMoniItem Item;
        }
    }
}
