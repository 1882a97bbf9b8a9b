/*
 * Lets a shift-click tick a run of rows in a WinForms list. Each list remembers the last row
 * clicked; a click with Shift held then gives every row between that one and the clicked one the
 * clicked row's check state after the click (a list view row clicked outside its check box ticks
 * the run) and, in a list view, selects them. Setting the checks raises the lists' own
 * ItemCheck/ItemChecked events, so the windows' remembered sets stay in step.
 */
using System;
using System.Windows.Forms;

namespace App.Sorting
{
    internal static class ShiftClickSelection
    {
        public static void EnableShiftClick(ListView listView)
        {
            int lastIndex = -1;
            listView.MouseUp += (sender, e) =>
            {
                if (e.Button != MouseButtons.Left) return;
                ListViewHitTestInfo hit = listView.HitTest(e.Location);
                if (hit.Item == null) return;
                int index = hit.Item.Index;
                if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && lastIndex >= 0 && lastIndex < listView.Items.Count && lastIndex != index)
                {
                    bool check = hit.Location == ListViewHitTestLocations.StateImage ? hit.Item.Checked : true;
                    for (int i = Math.Min(lastIndex, index); i <= Math.Max(lastIndex, index); i++)
                    {
                        listView.Items[i].Checked = check;
                        listView.Items[i].Selected = true;
                    }
                }
                lastIndex = index;
            };
        }

        public static void EnableShiftClick(CheckedListBox listBox)
        {
            int lastIndex = -1;
            listBox.MouseUp += (sender, e) =>
            {
                if (e.Button != MouseButtons.Left) return;
                int index = listBox.IndexFromPoint(e.Location);
                if (index < 0) return;
                if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && lastIndex >= 0 && lastIndex < listBox.Items.Count && lastIndex != index)
                {
                    bool check = listBox.GetItemChecked(index);
                    for (int i = Math.Min(lastIndex, index); i <= Math.Max(lastIndex, index); i++)
                        listBox.SetItemChecked(i, check);
                }
                lastIndex = index;
            };
        }
    }
}
