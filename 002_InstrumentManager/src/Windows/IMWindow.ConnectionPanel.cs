/*
 * Handles the remaining connection-window buttons: rescanning the serial ports, starting a
 * firmware update, opening remote access, and saving a range of raw sectors to a binary file. The
 * firmware-update and sector-save handlers open the selected instrument's port through
 * modbusHelper and close it with ModbusHelper.ClosePort once they finish with it. After the
 * firmware-update and remote-access dialogs close, SearchInstrumentOnSerial re-applies the
 * combo-box selection so the action buttons match the instrument's new state. Rescan and remote
 * access keep canUserClose false while they run.
 */
using InstrumentManager.CustomMessageBox;
using InstrumentManager.Helpers;
using InstrumentManager.Languages;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.RemoteAccess;
using InstrumentManager.Services;
using InstrumentManager.Services.Messages;
using InstrumentManager.ViewModels;
using InstrumentManager.Windows.Dialogs;
using InstrumentManager.Windows.Dialogs.Login;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using static InstrumentManager.Models.Constants.Collections;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Window to manage connection and update proccess 
    /// </summary>
    public partial class ConnectionWindow : Window
    {

        #region Window Operations
        /// <summary>
        /// Rescans the ports and selects the first identity found. An empty result leaves the
        /// selection as it was. The finally block restores canUserClose even after an error.
        /// </summary>
        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                canUserClose = false;

                await viewModel.SearchForSerialIdentities();

                if (viewModel.SerialIdentities.Count > 0)
                {
                    IdentitiesComboBox.SelectedItem = viewModel.SerialIdentities.First();
                }

            }
            catch (Exception ex)
            {
                IMUtilities.ShowMessageException(ex);
            }
            finally
            {
                canUserClose = true;
            }
        }

        private async void Update_Click(object sender, RoutedEventArgs e)
        {
            ModbusIdentity identity = viewModel.SelectedIdentity;

            // Declared outside the try so the catch can format the port name. If
            // GetInstrumentFromIdentity threw, instrument is null there and the ?. operators give
            // a null name.
            Instrument instrument = null;

            try
            {
                instrument = IMUtilities.GetInstrumentFromIdentity(identity);

                if (instrument is null) return;

                bool result = await modbusHelper.Open(instrument.Serialport, false);

                if (!result)
                {
                    // An empty port name gets E001 instead of the port-specific E029.
                    if (string.IsNullOrEmpty(instrument.Serialport.PortName))
                        IMUtilities.ShowMessageError(Warnings.E001);
                    else
                        IMUtilities.ShowMessageError(string.Format(Warnings.E029, instrument.Serialport.PortName));
                    return;
                }
            }
            catch (Exception ex)
            {
                IMUtilities.ShowMessageError(string.Format(Warnings.E029, instrument?.Serialport?.PortName));
                IMUtilities.GetLogger<ConnectionWindow>().Error($"{System.Reflection.MethodBase.GetCurrentMethod().Name} - Error {ex.Message}");
                return;
            }

            // connected

            if (!ConnectionHelper.CheckIdentity(instrument, ConnectionHelper.CheckMode.FirmwareUpdate))
            {
                // A failed firmware-update identity check closes the port and returns without a
                // message.
                await ModbusHelper.ClosePort(instrument.Serialport);
                return;
            }

            // An instrument that needs no update has its port closed and gets message I078 instead
            // of the update window.
            if (!instrument.RequiresUpdate)
            {
                await ModbusHelper.ClosePort(instrument.Serialport);
                IMUtilities.ShowMessage(Warnings.I078, Warnings.I, Messages.Update);
                return;
            }

            // FWUpdateWindow receives the identity's HigherFirmwareFile. ShowDialog blocks this
            // handler until that window closes, and only then is the port closed and the selection
            // re-evaluated.
            FWUpdateWindow fwUpdateWindow = new FWUpdateWindow(instrument, identity.HigherFirmwareFile);

            fwUpdateWindow.Owner = this;

            fwUpdateWindow.ShowDialog();

            await ModbusHelper.ClosePort(instrument.Serialport);

            await SearchInstrumentOnSerial();
        }

        /// <summary>
        /// The HTTP port text must parse as an int; for example, "8080" sets ServerPort to 8080.
        /// Text that is not a number throws, the error is logged, and no window opens.
        /// </summary>
        private async void RemoteAccessButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                canUserClose = false;

                ModbusIdentity identity = (ModbusIdentity)IdentitiesComboBox.SelectedItem;
                identity.ServerPort = Int32.Parse(httpPortTextBox.Text);

                // The same settings service and message service are handed to both the view model
                // and the window.
                ISettingsService deviceService = new SettingsService("auth/auth.xml");
                IMQTTRemoteService mqttRemoteService = new IMMQTTRemoteService();
                IMessageService messageService = new MessageService();
                RemoteAccessVM remoteAccessVM = new( identity, deviceService, messageService);

                RemoteAccessWindow remoteAccessWindow = new(deviceService, mqttRemoteService, messageService, remoteAccessVM);
                remoteAccessWindow.Owner = this;
                remoteAccessWindow.ShowDialog();

                await SearchInstrumentOnSerial();
            }
            catch (Exception ex)
            {
                IMUtilities.GetLogger<ConnectionWindow>().Error($"{MethodBase.GetCurrentMethod().Name} - Error {ex.Message}");
            }
            finally
            {
                canUserClose = true;
            }
        }

        /// <summary>
        /// Reads a count of raw sectors starting from a 1-based sector number typed by the user,
        /// and writes their bytes unchanged to a .bin file. Both inputs are checked before the port
        /// is opened, so invalid input never reaches the instrument.
        /// </summary>
        private async void SaveFirstToFile_Click(object sender, RoutedEventArgs e)
        {
            // gets identity and instrument and checks
            ModbusIdentity identity = viewModel.SelectedIdentity;

            Instrument instrument = IMUtilities.GetInstrumentFromIdentity(identity);

            if (instrument is null)
                return;

            int start;

            // An empty or non-numeric start value reports sector 0 in E069, while a value below 1
            // reports the number that was typed.
            if (string.IsNullOrEmpty(SaveFromSector.Text))
            {
                IMUtilities.ShowMessageError(string.Format(Warnings.E069, 0));
                return;
            }

            if(!int.TryParse(SaveFromSector.Text, out start))
            {
                IMUtilities.ShowMessageError(string.Format(Warnings.E069, 0));
                return;
            }

            if (start < 1)
            {
                IMUtilities.ShowMessageError(string.Format(Warnings.E069, start));
                return;
            }

            // Converts to a zero-based index: typing 1 reads from sector 0, and typing 5 reads
            // from sector 4.
            start--;

            int nOfSectors = 0;

            if (string.IsNullOrEmpty(SaveNOfSectors.Text))
            {
                IMUtilities.ShowMessageError(Warnings.E104);
                return;
            }

            // The count only has to parse, so zero or negative counts are passed on to
            // ReadRawSectorsAsync unchanged.
            if(!int.TryParse(SaveNOfSectors.Text, out nOfSectors))
            {
                IMUtilities.ShowMessageError(Warnings.E104);
                return;
            }

            try
            {
                bool result = await modbusHelper.Open(instrument.Serialport, false);

                if (!result)
                {
                    IMUtilities.ShowMessageError(string.Format(Warnings.E029, instrument.Serialport.PortName));
                    return;
                }
            }
            catch(Exception error)
            {
                // A thrown open error and a returned failure both give the same E029 message.
                IMUtilities.ShowMessageError(string.Format(Warnings.E029, instrument.Serialport.PortName));
                return;
            }

            UpdateUI(true);

            WorkingInstrument = instrument;

            var result2 = await sectorsManager.ReadRawSectorsAsync(instrument, start, nOfSectors);

            // The port is closed right after the read, before the save dialog appears.
            await ModbusHelper.ClosePort(instrument.Serialport);

            WorkingInstrument = null;

            UpdateUI(false);

            // A null read result returns without an error message and leaves the window open.
            if (result2 is null)
                return;

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                RestoreDirectory = true,
                Title = Messages.Save,
                DefaultExt = ".bin",
                Filter = "bin files (*.bin)|*.bin",
                FileName = identity.InstrumentName + "_FIRST" + DateTime.Now
            .ToString("_dd_MM_yyyy_HH_mm")
            };

            var result3 = saveFileDialog.ShowDialog();

            if (result3 is not null && (bool)result3)
            {
                var fullPath = saveFileDialog.FileName;

                // The bytes are written as they are, with no serialization, so the file holds the
                // raw sector data.
                var fileContent = result2.ToArray();

                try
                {
                    // writes sectors content to file
                    File.WriteAllBytes(fullPath, fileContent);

                    // shows saved file message
                    IMUtilities.ShowMessage(Warnings.I020, string.Empty, null, null, null, MessageBoxImage.None);
                }
                catch (Exception ex)
                {
                    // shows error saving file
                    IMUtilities.ShowMessageException(ex);
                }
            }

            // The window closes with SaveToFile whether the user saved the file or cancelled the
            // dialog.
            ExitCode = ExitCodeType.SaveToFile;

            DialogResult = false;
        }
        #endregion
    }
}
