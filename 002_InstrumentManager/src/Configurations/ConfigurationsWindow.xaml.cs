/*
 * A dialog that lists stored configurations and lets the user browse, choose or delete them,
 * depending on the mode given to the constructor. The constructor creates the view model and makes
 * it the DataContext. On load, the view model fills the list, and the mode decides which panel
 * appears, whether row buttons show and whether three filters are locked. Filtering happens here
 * in code-behind: each filter change puts a predicate on the grid's default collection view, which
 * checks every configuration against all filter controls. SelectedConfiguration passes through the
 * view model's current choice.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;

namespace InstrumentManager.Configurations
{
    public partial class ConfigurationsWindow
    {
        /// <summary>
        /// Load shows row buttons, Select shows the select panel and locks the instrument, model
        /// and version filters, and Save shows the save panel.
        /// </summary>
        public enum Modes { Load, Select, Save }
        private readonly ConfigurationsWindowViewModel viewModel;
        private readonly Modes mode;
        public Configuration SelectedConfiguration => viewModel.SelectedConfiguration;

        public ConfigurationsWindow(Modes mode)
        {
            this.mode = mode;
            viewModel = new ConfigurationsWindowViewModel();
            // Set before InitializeComponent so bindings created from the XAML find the view model
            // from the start.
            DataContext = viewModel;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A provisional value only; every branch of the switch below sets ShowRowButtons
            // again.
            viewModel.ShowRowButtons = mode == Modes.Load;

            viewModel.LoadConfigurations();

            switch (mode)
            {
                case Modes.Select:
                    SelectPanel.Visibility = Visibility.Visible;
                    viewModel.ShowRowButtons = false;
                    // Disabling does not clear these filters, so whatever values they hold still
                    // restrict the list in ConfigurationsFilter.
                    cFilterInstrumentCombo.IsEnabled = false;
                    cFilterModelTextBox.IsEnabled = false;
                    cFilterVersionTextBox.IsEnabled = false;
                    break;
                case Modes.Save:
                    SavePanel.Visibility = Visibility.Visible;
                    viewModel.ShowRowButtons = false;
                    break;
                default:
                    viewModel.ShowRowButtons = true;
                    break;
            }
        }

        private void SelectConfiguration_ButtonClick(object sender, RoutedEventArgs e)
        {
            if (viewModel.SelectedConfiguration != null)
            {
                // Setting DialogResult closes a modal window; with nothing selected the dialog
                // simply stays open.
                DialogResult = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            var delConf = viewModel.SelectedConfiguration;
            if (delConf != null)
            {
                // Deletion happens only when the message box returns Yes; any other result leaves
                // the configuration untouched.
                if (IMUtilities.ShowMessage(string.Format(Warnings.I007, delConf.ConfName + delConf.ConfNotesBraced), Warnings.I015, Messages.Delete, Messages.Cancel, null, MessageBoxImage.None) == MessageBoxResult.Yes)
                {
                    viewModel.DeleteConfiguration();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ConfigurationsFilter(object filterObject)
        {
            // Items that are not Configuration objects are always hidden.
            if (!(filterObject is Configuration conf)) return false;

            Version ftVersion = null;
            if (!string.IsNullOrEmpty(cFilterVersionTextBox.Text))
            {
                var versionText = cFilterVersionTextBox.Text;
                // A trailing dot from typing in progress is dropped, so "2.1." is read as "2.1"
                // instead of failing to parse.
                if (versionText.EndsWith(".")) // incomplete version
                {
                    versionText = versionText.Remove(versionText.Length - 1);
                }

                // A single number such as "3" does not parse as a Version, so ftVersion stays null
                // and the version filter is skipped.
                Version.TryParse(versionText, out var parsedVersion);
                if (parsedVersion != null)
                {
                    // Unspecified parts come back negative (Build is -1 for "2.1") and are raised
                    // to 0, giving 2.1.0; any revision part is dropped.
                    ftVersion = new Version(parsedVersion.Major > 0 ? parsedVersion.Major : 0, parsedVersion.Minor > 0 ? parsedVersion.Minor : 0, parsedVersion.Build > 0 ? parsedVersion.Build : 0);
                }
            }

            // The chosen profile must match the configuration's profile under the != operator,
            // otherwise the row is hidden.
            if (cFilterProfilesCombo.SelectedItem != null && cFilterProfilesCombo.SelectedItem as Profile != conf.ConfProfile) return false;

            if (cFilterInstrumentCombo.SelectedItem != null)
            {
                // Instruments are matched by Name rather than by object.
                if (conf.ConfInstrument?.Name != (cFilterInstrumentCombo.SelectedItem as Instrument).Name) return false;
            }

            // The model match is a case-insensitive substring. If ConfInstrument is null, the
            // comparison is null < 0, which is false, so the row passes.
            if (!string.IsNullOrEmpty(cFilterModelTextBox.Text) && conf.ConfInstrument?.SelectedHwCode.Model.IndexOf(cFilterModelTextBox.Text, StringComparison.OrdinalIgnoreCase) < 0) return false;

            if (!string.IsNullOrEmpty(cFilterVersionTextBox.Text) && ftVersion != null)
            {
                // Keeps the row only if FirmwareFrom ≤ version ≤ FirmwareTo; e.g. 2.1.0 passes for
                // a 2.0.0–2.5.0 range.
                if (!(conf.ConfInstrument?.FirmwareFrom <= ftVersion)) return false;
                if (!(conf.ConfInstrument?.FirmwareTo >= ftVersion)) return false;
            }

            // Name and details filters are case-insensitive substring matches.
            if (!string.IsNullOrEmpty(cFilterNameTextBox.Text) && conf.ConfName.IndexOf(cFilterNameTextBox.Text, StringComparison.OrdinalIgnoreCase) < 0) return false;

            if (!string.IsNullOrEmpty(cFilterDetailsTextBox.Text) && conf.ConfNotes.IndexOf(cFilterDetailsTextBox.Text, StringComparison.OrdinalIgnoreCase) < 0) return false;

            // Only calendar dates are compared and both ends are inclusive, so a "from" of 5 March
            // keeps a configuration added at any time that day.
            if (cFilterDateFrom.SelectedDate.HasValue)
            {
                var filterDate = cFilterDateFrom.SelectedDate.Value.Date;
                if (filterDate > conf.ConfAdded.Date) return false;
            }

            if (cFilterDateTo.SelectedDate.HasValue)
            {
                var filterDate = cFilterDateTo.SelectedDate.Value.Date;
                if (filterDate < conf.ConfAdded.Date) return false;
            }

            // The last-edit range follows the same inclusive, date-only rule as the added range.
            if (cFilterLastEditFrom.SelectedDate.HasValue)
            {
                var filterDate = cFilterLastEditFrom.SelectedDate.Value.Date;
                if (filterDate > conf.ConfLastEdit.Date) return false;
            }

            if (cFilterLastEditTo.SelectedDate.HasValue)
            {
                var filterDate = cFilterLastEditTo.SelectedDate.Value.Date;
                if (filterDate < conf.ConfLastEdit.Date) return false;
            }

            return true;
        }

        private void TriggerFilters()
        {
            // The default view is shared by everything bound to the same source; assigning Filter
            // makes it re-evaluate every item. A null ItemsSource yields no view, so nothing is
            // filtered.
            var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(ConfigurationsDataGrid.ItemsSource);
            if (collectionView != null) collectionView.Filter = ConfigurationsFilter;
        }

        private void ClearFilters()
        {
            cFilterProfilesCombo.SelectedItem = null;
            cFilterInstrumentCombo.SelectedItem = null;
            cFilterModelTextBox.Text = string.Empty;
            cFilterVersionTextBox.Text = string.Empty;
            cFilterNameTextBox.Text = string.Empty;
            cFilterDetailsTextBox.Text = string.Empty;
            cFilterDateFrom.SelectedDate = null;
            cFilterDateFrom.Text = string.Empty;
            cFilterDateTo.SelectedDate = null;
            cFilterDateTo.Text = string.Empty;
            cFilterLastEditFrom.SelectedDate = null;
            cFilterLastEditFrom.Text = string.Empty;
            cFilterLastEditTo.SelectedDate = null;
            cFilterLastEditTo.Text = string.Empty;

            // With every control emptied, ConfigurationsFilter accepts every Configuration, so
            // this refresh shows the full list again.
            TriggerFilters();
        }

        private void ConfFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TriggerFilters();
        }

        private void ConfFilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TriggerFilters();
        }

        private void ConfFilterClear_Click(object sender, RoutedEventArgs e)
        {
            ClearFilters();
        }
    }
}
