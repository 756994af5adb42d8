/*
 * Moves a process-list column to a display position, marks it as the scroll target, and refreshes
 * the list.
 */
using System;
using System.Windows.Forms;
using Library;

namespace WellaRex
{
    partial class ufWellaRex : Form
    { /* ********************** instance ********************** */
        void SetDgColOrder(DataGridViewColumn col, int dispIdx)
        {
            col.DisplayIndex = dispIdx;
            iScrollCol = col.Index;
            bUpdateListIf();
        }
    }
}
