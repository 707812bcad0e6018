/*
 * Hides a grid's columns by name. Setting HiddenColumns to a set of strings collapses each column
 * whose SortMemberPath is in the set and shows every other column. The work is done only when the
 * property value changes, so columns added later keep their visibility until a new value is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.UControls
{
    class HiddenColumnsDataGrid : DataGrid
    {
        public static readonly DependencyProperty HiddenColumnsProperty =
            DependencyProperty.Register("HiddenColumns",
                typeof(IEnumerable<string>),
                typeof(HiddenColumnsDataGrid),
                new PropertyMetadata(HiddenColumnsChanged));
        public IEnumerable<string> HiddenColumns
        {
            get => (IEnumerable<string>)GetValue(HiddenColumnsProperty);
            set => SetValue(HiddenColumnsProperty, value);
        }
        private static void HiddenColumnsChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var _this = sender as DataGrid;
            if (args.NewValue == args.OldValue || _this == null) return;
            // A null set is treated as empty, so clearing the property makes every column visible.
            var hidden = (IEnumerable<string>)args.NewValue ?? Enumerable.Empty<string>();

            foreach (var column in _this.Columns)
            {
                // Matching is exact and uses SortMemberPath, not the header text.
                if (hidden.Contains(column.SortMemberPath))
                    column.Visibility = Visibility.Collapsed;
                else
                    column.Visibility = Visibility.Visible;
            }
        }
    }
}
