/*
 * Keeps the connection window's instrument list, selection and action buttons in step with what
 * the view model finds on the serial ports. It also runs the connect and full-dump actions. A
 * timer handler reruns the serial search while isTimedSearch and canUserClose both hold, and
 * reselects the first result only when the serialized list changed. Choosing an identity, in the
 * combo box or through SearchInstrumentOnSerial, sets viewModel.SelectedIdentity and then calls
 * UpdateActionButtons, which enables controls from the identity's status flags and lastAccessTime.
 * Handlers that use the port clear canUserClose or set WorkingInstrument while busy, and
 * Window_Closing stops the timed search and detaches the application events.
 */
using InstrumentManager.CustomMessageBox;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using MoreLinq;
using Serilog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Window to manage connection and update proccess 
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        /// <summary>
        /// Re-applies the combo box's current selection to the view model. The selected item is
        /// matched by serial number against viewModel.Identities, so SelectedIdentity becomes the
        /// view model's own instance rather than the combo-box item. No match clears the selection
        /// without touching the buttons, while a match refreshes them. The firmware-update and
        /// remote-access handlers call this after their dialogs close.
        /// </summary>
        public async Task SearchInstrumentOnSerial()
        {
            try
            {
                // With no currentIdentity the selection is cleared first, but a valid combo-box
                // match further down sets it again.
                if (currentIdentity is null)
                    viewModel.SelectedIdentity = null;

                // SelectedIndex is -1 when nothing is selected or the list is empty, and then the
                // view model is left as it is.
                if (IdentitiesComboBox.SelectedIndex < 0)
                    return;

                ModbusIdentity currentInstrument = (ModbusIdentity)IdentitiesComboBox.SelectedItem;

                var model = viewModel.Identities.FirstOrDefault(d => d.SerialNumber == currentInstrument.SerialNumber);

                if (model is null)
                {
                    viewModel.SelectedIdentity = null;
                    return;
                }

                viewModel.SelectedIdentity = model;

                UpdateActionButtons(model);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers awaiting this method never see an exception
                // from it.
                IMUtilities.GetLogger<ConnectionWindow>().Error($"{System.Reflection.MethodBase.GetCurrentMethod().Name} - Error {ex.Message}");
            }
        }

        #region Instrument Search on Serial Port Events
        /// <summary>
        /// Runs on a timer thread, so UI properties are only touched through the Dispatcher. The
        /// progress bar pulses for 350 ms on every tick, even when no search follows.
        /// </summary>
        private async void SearchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            await Dispatcher.InvokeAsync(()  => progressBar.IsIndeterminate = true);

            await Task.Delay(350);

            await Dispatcher.InvokeAsync(() => progressBar.IsIndeterminate = false);

            // isTimedSearch is cleared by Window_Closing. canUserClose is false while another
            // search or port operation runs, so a tick during that time skips its search.
            if (!isTimedSearch)
                return;

            if (!canUserClose)
                return;

            // Comparing serialized snapshots from before and after the search detects any change
            // in the found identities. For example, an instrument plugged in between ticks changes
            // the string, so the first identity is selected, which runs
            // IdentitiesComboBox_SelectionChanged if the selection actually changes.
            string oldSearchResult = viewModel.SerialIdentities.Serialize();

            await viewModel.SearchForSerialIdentities();

            string newSearchResult = viewModel.SerialIdentities.Serialize();

            if (oldSearchResult != newSearchResult)
            {
                await Dispatcher.InvokeAsync(() => IdentitiesComboBox.SelectedItem = viewModel.SerialIdentities.FirstOrDefault());
            }
        }
        #endregion

        #region Update UI

        /// <summary>
        /// Sets each action control's enabled state from the identity. A null identity disables the
        /// connect button and every button in AdvancedActionsPanel, and shows the firmware warning.
        /// Otherwise the rules combine three status flags with lastAccessTime, where a non-null
        /// lastAccessTime counts the same as the Unlocked flag.
        /// </summary>
        void UpdateActionButtons(ModbusIdentity identity)
        {
            if (identity is null)
            {
                connectButton.IsEnabled = false;

                // Only Button children are changed; any other control in the panel keeps its
                // state.
                foreach (var control in AdvancedActionsPanel.Children)
                {
                    if (!(control is Button))
                        continue;

                    var button = (Button)control;

                    button.IsEnabled = false;
                }

                FirmwareWarning.Visibility = Visibility.Visible;

                return;
            }

            UpdateUI(false);

            // Status is a flags value, so HasFlag tests each bit on its own. For example,
            // Match|Unlocked makes hwMatch and wpUnlocked true and migrable false.
            bool hwMatch = identity.Status.HasFlag(IndentityStatus.Match);
            bool migrable = identity.Status.HasFlag(IndentityStatus.MigrableConfiguration);
            bool wpUnlocked = identity.Status.HasFlag(IndentityStatus.Unlocked);

            // The advanced buttons also need at least one RawSector entry in the instrument's
            // Modbus map, and an empty map disables them.
            bool hasRawSectors = identity.Instrument.ModbusMap.Maps.Any(d => d.Property.Type == MapType.RawSector);

            foreach (var control in AdvancedActionsPanel.Children)
            {
                if (!(control is Button))
                    continue;

                var button = (Button)control;

                // Worked example: hwMatch is true, the instrument is not unlocked, lastAccessTime
                // is set and the map has one RawSector entry. Every advanced button is then
                // enabled, except updateFirmwareButton, which is decided on the next line.
                button.IsEnabled = hwMatch && (wpUnlocked || lastAccessTime is not null) && hasRawSectors;

                // update / firmware
                if (button == updateFirmwareButton)
                {

                    // The firmware button replaces the general rule. It does not need raw sectors,
                    // but it does need the identity to be in bootloader mode and flagged as
                    // needing an update.
                    button.IsEnabled = hwMatch && (wpUnlocked || lastAccessTime is not null) && identity.BootloaderMode && identity.RequiresUpdate;
                }
            }

            foreach (var control in MigrationActionsPanel.Children)
            {
                if (!(control is Button))
                    continue;

                var button = (Button)control;

                button.IsEnabled = hwMatch && (wpUnlocked || lastAccessTime is not null);
            }

            // The password warning shows only for matching hardware whose protection is not
            // unlocked, whatever lastAccessTime holds.
            WarningPasswordUnlockImage.Visibility = (hwMatch && !wpUnlocked) ? Visibility.Visible : Visibility.Hidden;

            // update / overwrite
            AlarmsRadioButton2.IsEnabled = hwMatch && (wpUnlocked || lastAccessTime is not null) && migrable;

            // advanced
            uploadButton.IsEnabled = hwMatch && (wpUnlocked || lastAccessTime is not null);
            remoteAccessButton.IsEnabled = hwMatch && (wpUnlocked || lastAccessTime is not null);

            // One of the two radio choices is checked on each call. Option 3 is checked when the
            // configuration is migrable and access is granted; otherwise option 2 is checked, even
            // if the rule above disabled it.
            if (hwMatch && migrable && (wpUnlocked || lastAccessTime is not null))
            {
                AlarmsRadioButton3.IsEnabled = true;
                AlarmsRadioButton3.IsChecked = true;
            }
            else
            {
                AlarmsRadioButton3.IsEnabled = false;
                AlarmsRadioButton2.IsChecked = true;
            }
        }

        #endregion


        #region Search

        /// <summary>
        /// canUserClose is false only while the search runs, which also makes SearchTimer_Elapsed
        /// skip its own search during that time.
        /// </summary>
        private async Task SearchForInstruments()
        {
            canUserClose = false;

            await viewModel.SearchForSerialIdentities();

            canUserClose = true;
        }

        /// <summary>
        /// A non-null item becomes the selected identity and refreshes the buttons. A null item
        /// with currentIdentity set clears ItemsSource and the view model's selection. A null item
        /// with no currentIdentity changes nothing.
        /// </summary>
        private void IdentitiesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // select row
            ModbusIdentity identity = (ModbusIdentity)IdentitiesComboBox.SelectedItem;

            if (identity is not null)
            {
                viewModel.SelectedIdentity = identity;
                UpdateActionButtons(identity);

                return;
            }

            if (currentIdentity is null)
                return;

            IdentitiesComboBox.ItemsSource = null;
            viewModel.SelectedIdentity = null;


        }

        /// <summary>
        /// Builds an Instrument from the selected identity and prepares the instrument panel,
        /// showing warning W006 meanwhile. On success the window closes with DialogResult true and
        /// the port is not closed here. On failure the port is closed and the window stays open. In
        /// both cases the finally block clears ActiveInstrument and restores canUserClose.
        /// </summary>
        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                canUserClose = false;
                ModbusIdentity options = viewModel.SelectedIdentity;
                ActiveInstrument = IMUtilities.GetInstrumentFromIdentity(options);

                UpdateUI(true, Warnings.W006);
                bool result = await IMUtilities.PrepareInstrumentPanel(ActiveInstrument, sectorsManager);
                UpdateUI(false);

                if (result)
                {
                    // Setting DialogResult closes a window shown with ShowDialog and hands true
                    // back to its caller.
                    DialogResult = true;
                }
                else
                {
                    await ModbusHelper.ClosePort(ActiveInstrument.Serialport);
                }

                return;
            }
            catch (Exception ex)
            {
                IMUtilities.GetLogger<ConnectionWindow>().Error($"{MethodBase.GetCurrentMethod().Name} - Error {ex.Message}");
            }
            finally
            {
                canUserClose = true;
                ActiveInstrument = null;
            }
        }

        /// <summary>
        /// Reads every raw sector of the selected instrument, then asks for a file name and writes
        /// the sectors as serialized text. Cancelling the dialog closes the port and leaves the
        /// window open. After a save attempt, successful or not, the port is closed and the window
        /// closes with ExitCode SaveToFile.
        /// </summary>
        private async void SaveFullToFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // gets identity and instrument and checks
                ModbusIdentity identity = viewModel.SelectedIdentity;

                Instrument instrument = IMUtilities.GetInstrumentFromIdentity(identity);

                if (instrument is null)
                    return;

                var modbusOpenResult = await modbusHelper.Open(instrument.Serialport, false);

                if (!modbusOpenResult)
                {
                    IMUtilities.ShowMessageError(string.Format(Warnings.E029, instrument.Serialport.PortName));
                    IMUtilities.GetLogger<ConnectionWindow>().Error($"{MethodBase.GetCurrentMethod().Name} - Error error opening on SaveFullToFile_Click");
                    return;
                }

                // updates ui
                UpdateUI(true);

                // gets full content
                WorkingInstrument = instrument;

                // WorkingInstrument marks the instrument being read, and the finally block clears
                // it again even if the read throws.
                var result3 = await sectorsManager.ReadOnlyRawSectorsAsync(instrument);
             
                WorkingInstrument = null;
                
                UpdateUI(false);

                // gets file path
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    RestoreDirectory = true,
                    Title = Messages.Save,
                    DefaultExt = ".bin",
                    Filter = "bin files (*.bin)|*.bin",
                    FileName = identity.InstrumentName + "_FIRST" + DateTime.Now
                        .ToString("_dd_MM_yyyy_HH_mm")
                };

                // checks file dialog result
                var result2 = saveFileDialog.ShowDialog();
                // ShowDialog returns bool?, and both null and false mean the user did not confirm
                // a file.
                if (!(result2 is not null && (bool)result2))
                {
                    await ModbusHelper.ClosePort(instrument.Serialport);
                    return;
                }

                var fullPath = saveFileDialog.FileName;

                // gets sectors content
                var fileContent = result3.ToList().Serialize();

                // A failed write is shown to the user, but the port is still closed and the window
                // still closes afterwards.
                try
                {
                    // writes sectors content to file
                    System.IO.File.WriteAllText(fullPath, fileContent);

                    // shows saved file message
                    IMUtilities.ShowMessageInfo(Warnings.I020);
                }
                catch (Exception saveError)
                {
                    // shows error saving file
                    IMUtilities.ShowMessageException(saveError);
                }

                await ModbusHelper.ClosePort(instrument.Serialport);

                ExitCode = ExitCodeType.SaveToFile;

                DialogResult = false;
            }
            finally
            {
                WorkingInstrument = null;
            }
        }
        #endregion

        #region Window Operations
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clearing isTimedSearch makes any later timer tick return before it searches. The two
        /// handlers are removed so the application object no longer references this window through
        /// them.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            isTimedSearch = false;

            // disable events

            if (WindowUtilities.IMApp is not null)
            {
                WindowUtilities.IMApp.OnConfigurationUploaded -= this.OnConfigurationUploaded;
                WindowUtilities.IMApp.OnFirmwareUploaded -= this.OnFirmwareUploaded;
            }
        }
        #endregion
    }
}
