/*
 * Handles the main window's file and connection commands: connecting, dropping or browsing for a
 * configuration file, opening a stored configuration, and closing. The three load paths await
 * configurationsHelper.LoadInstrumentFromLocalConfiguration. When that returns an instrument, they
 * set model.OpenedInstrument, call homeworks.LoadInstrument, fill parameter values with
 * Parser.LoadParValuesFromFile and then call homeworks.RefreshParametersUI, so the values are in
 * place before the UI refresh. model.IsMainWindowBusy is raised around each load.
 */
using InstrumentManager.Configurations;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using Microsoft.Win32;
using Serilog;
using System;
using System.Linq;
using System.Windows;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // An existing connection is closed before the selection dialog opens, so the dialog
            // starts from a disconnected state.
            if (model.IsConnectedInstrument)
                await ConnectionHelper.Disconnect(true, true);
            var scw = new SelectConnectWindow(SelectConnectWindow.Modes.Firmware) { Owner = this };
            scw.ShowDialog();
        }

        private async void Window_Drop(object sender, DragEventArgs e)
        {
            // Only file drops are handled; any other data, or an empty file list, leaves the
            // window untouched.
            if (!(e.Data.GetData(DataFormats.FileDrop) is string[] files) || files.Length == 0)
                return;
            model.IsMainWindowBusy = true;
            // When several files are dropped, only the first one is loaded.
            string fileName = files[0];

            // ConfigureAwait(true) resumes on the UI thread, which the model and window updates
            // that follow need.
            Instrument instrument = await configurationsHelper.LoadInstrumentFromLocalConfiguration(fileName).ConfigureAwait(true);
            if (instrument != null)
            {
                // A file loaded from disk is not one of the stored configurations, so a new
                // Configuration is made active instead.
                model.ActiveConfiguration = new Configuration();
                model.ShowHeaderLabel = true;
                IMUtilities.ShowMessage(Properties.Warnings.I052, "", null, null, null, MessageBoxImage.None, MessageBoxResult.None);

                model.OpenedInstrument = instrument;
                homeworks.LoadInstrument(true, true);
                Parser.LoadParValuesFromFile(instrument.ParametersList, instrument.LocalConfigurationTags);

                homeworks.RefreshParametersUI();
                model.RefreshRealTimeSyncExpired();
            }
            model.IsMainWindowBusy = false;
        }

        private async void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                RestoreDirectory = true,
                Title = Properties.Messages.Open,
                Filter = "Text documents |*.hws",
                Multiselect = false
            };
            // The load runs only when the user confirms a file; cancelling the dialog changes
            // nothing.
            if (dialog.ShowDialog() == true)

            {
                try
                {
                    model.IsMainWindowBusy = true;

                    Instrument instrument = await configurationsHelper.LoadInstrumentFromLocalConfiguration(dialog.FileName).ConfigureAwait(true);
                    if (instrument != null)
                    {
                        model.RefreshRealTimeSyncExpired();

                        model.ActiveConfiguration = new Configuration();
                        model.ShowHeaderLabel = true;

                        model.OpenedInstrument = instrument;
                        homeworks.LoadInstrument(true, true);
                        Parser.LoadParValuesFromFile(instrument.ParametersList, instrument.LocalConfigurationTags);
                        homeworks.RefreshParametersUI();
                        // The imported instrument is the one saved.
                        SaveMenu_Click(sender, e);
                    }
                }
                catch (Exception)
                {
                    // Any exception from loading or saving is logged as a cancelled open, and the
                    // busy flag is still cleared below.
                    Log.ForContext<MainWindow>().Information("OPEN CONFIGURATION FROM FILE CANCELED");
                }
                model.IsMainWindowBusy = false;
            }

        }

        private async void OpenMenu_Click(object sender, RoutedEventArgs e)
        {
            // -1 means no id was passed. An OpenConfEventArgs carrying a ConfId opens that
            // configuration directly, skipping the selection dialog and the disconnect and save
            // checks.
            long confId = -1;
            if (e is OpenConfEventArgs)
                confId = (e as OpenConfEventArgs).ConfId;

            Configuration configuration = null;

            if (confId != -1)
            {
                // If no loaded configuration has this id, configuration stays null and nothing is
                // opened.
                configuration = model.configurationsDao.LoadedConfigurations.FirstOrDefault(conf => conf.ConfId == confId);
            }
            else
            {
                ConfigurationsWindow cw = new ConfigurationsWindow(ConfigurationsWindow.Modes.Load) { Owner = this };
                cw.ShowDialog();

                if (cw.DialogResult != true)
                    return;

                // With an instrument connected, the user must confirm before it is disconnected.
                // Without one, CheckAndSaveWorkingConfiguration must return true, or the open is
                // abandoned.
                if (model.IsConnectedInstrument)
                {
                    if (IMUtilities.ShowMessage(Properties.Warnings.I069, Properties.Warnings.I015, Properties.Messages.menu_Load, Properties.Messages.Cancel, null, MessageBoxImage.None, MessageBoxResult.None) != MessageBoxResult.Yes)
                        return;

                    await ConnectionHelper.Disconnect(true, true);
                }
                else if (!CheckAndSaveWorkingConfiguration())
                    return;

                configuration = cw.SelectedConfiguration;
                cw = null;
            }

            if (configuration != null)
            {
                model.IsMainWindowBusy = true;
                Instrument instrument = await configurationsHelper.LoadInstrumentFromLocalConfiguration(configuration.ConfFullPath).ConfigureAwait(true);

                if (instrument != null)
                {
                    model.OpenedInstrument = instrument;
                    homeworks.LoadInstrument(true, true);
                    Parser.LoadParValuesFromFile(instrument.ParametersList, instrument.LocalConfigurationTags);
                    homeworks.RefreshParametersUI();

                    model.RefreshRealTimeSyncExpired();

                    // Unlike the file loads, the stored configuration itself becomes active, and
                    // only after its instrument has loaded.
                    model.ActiveConfiguration = configuration;
                    model.ShowHeaderLabel = true;
                }
                model.IsMainWindowBusy = false;
            }
        }

        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing goes ahead only when no instrument is open or
            // CheckAndSaveWorkingConfiguration returns true; otherwise it is cancelled. Before
            // closing, the connection is dropped and the Serilog log is flushed.
            if (model.OpenedInstrument == null || CheckAndSaveWorkingConfiguration())
            {
                await ConnectionHelper.Disconnect(false, true);
                Log.CloseAndFlush();
                e.Cancel = false;
            }
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Routed event arguments that carry a configuration id into OpenMenu_Click, letting
        /// callers open a known configuration without the dialog.
        /// </summary>
        private class OpenConfEventArgs : RoutedEventArgs
        {
            public long ConfId;

            public OpenConfEventArgs(RoutedEvent routedEvent, long confId) : base(routedEvent)
            {
                ConfId = confId;
            }
        }
    }
}
