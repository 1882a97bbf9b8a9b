/*
 * Lets a shift-click on a row's check box in a WPF parameter grid tick a run of rows. The helper
 * listens for check box clicks that bubble up to the grid, remembers the last item clicked, and
 * on a click with Shift held gives every removable item between that one and the clicked one, in
 * the order of the collection the grid shows, the clicked item's new IsSelected value. The
 * callback then lets the window recount.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CYSAREX;

namespace App.Sorting
{
    internal static class GridSelectionHelper
    {
        public static void EnableShiftSelect(DataGrid grid, ObservableCollection<ParameterPurgeItem> items, Action selectionChanged)
        {
            ParameterPurgeItem last = null;
            grid.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) =>
            {
                CheckBox box = e.OriginalSource as CheckBox;
                ParameterPurgeItem item = box == null ? null : box.DataContext as ParameterPurgeItem;
                if (item == null) return;
                int index = items.IndexOf(item);
                int lastIndex = last == null ? -1 : items.IndexOf(last);
                last = item;
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift || index < 0 || lastIndex < 0 || lastIndex == index) return;
                for (int i = Math.Min(lastIndex, index); i <= Math.Max(lastIndex, index); i++)
                {
                    if (items[i].IsDeletable) items[i].IsSelected = item.IsSelected;
                }
                selectionChanged?.Invoke();
            }), true);
        }
    }
}
