/*
 * Code-behind for a window that compares two configurations and shows the result in a grid. The
 * constructor creates a view model that holds a reference to this window and makes it the binding
 * source; every handler then hands its work to that view model. After a comparison the grid is
 * sorted on three rank columns, and each loaded row is coloured when its two values differ. The
 * radio buttons choose between showing all rows and only differing rows, then reapply the filter.
 */
using InstrumentManager.Models;
using InstrumentManager.Services;
using InstrumentManager.UControls;
using InstrumentManager.ViewModels;
using InstrumentManager.Windows;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace InstrumentManager.Windows
{
    public partial class CompareWindow : Window
    {
        public CompareWindow()
        {
            InitializeComponent();
            // The view model is created after InitializeComponent, so it receives the window with
            // its named controls already built.
            vm = new(this);
            DataContext = vm;
            FilterAllRadio.IsChecked = true;
        }
        readonly CompareViewModel vm;
        private async void BrowseConf1Button_Click(object sender, RoutedEventArgs e)
        {
            // The busy flag is set only around the awaited local selection and is cleared when
            // that await completes.
            vm.IsBusy = true;
            await vm.SelectLocal(CompareViewModel.ConfNumber.First);
            vm.IsBusy = false;
        }

        private async void BrowseConf2Button_Click(object sender, RoutedEventArgs e)
        {
            vm.IsBusy = true;
            await vm.SelectLocal(CompareViewModel.ConfNumber.Second);
            vm.IsBusy = false;
        }

        private async void ConnectConf1Button_Click(object sender, RoutedEventArgs e)
        {
            await vm.SelectConnected(CompareViewModel.ConfNumber.First);
        }

        private async void ConnectConf2Button_Click(object sender, RoutedEventArgs e)
        {
            await vm.SelectConnected(CompareViewModel.ConfNumber.Second);
        }
        private void PrintDifferenceButton_Click(object sender, RoutedEventArgs e)
        {
            vm.PrintDiff();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CompareConfButton_Click(object sender, RoutedEventArgs e)
        {
            // Sort descriptions apply in the order added, so rows sort first by BlockRank, then by
            // ParRank, then by AuthorityRank.
            vm.ExecCompare();
            ComparedGrid.Items.SortDescriptions.Add(new SortDescription("BlockRank", ListSortDirection.Ascending));
            ComparedGrid.Items.SortDescriptions.Add(new SortDescription("ParRank", ListSortDirection.Ascending));
            ComparedGrid.Items.SortDescriptions.Add(new SortDescription("AuthorityRank", ListSortDirection.Ascending));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            try
            {
                // Rows whose item is not a ComparedParameter are left with their default
                // background.
                ComparedParameter? item = e.Row.Item as ComparedParameter;
                if (item == null)
                {
                    return;
                }
                double? val1 = item.Value1;
                double? val2 = item.Value2;
                // This is lifted nullable equality: two nulls count as equal and are not
                // highlighted, while 1.5 against null counts as a mismatch.
                if (val1 == val2)
                {
                    return;
                }
                // If the resource lookup throws, the empty catch swallows it and the row keeps its
                // default background.
                e.Row.Background = (SolidColorBrush)FindResource("BackColorMismatch");
            }
            catch { }
        }
        private void FilterRadio_Click(object sender, RoutedEventArgs e)
        {
            // Both radios share this handler, which reads only the All radio; any state other than
            // checked selects differences.
            vm.SelectedFilter = FilterAllRadio.IsChecked.Value ? CompareFilter.ShowAll : CompareFilter.ShowDifferences;
            vm.FilterRows();
        }
    }
}
