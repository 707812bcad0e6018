/*
 * Handles connecting to the selected instrument and cleanup when the window closes. A connect
 * attempt checks the selection, finds the matching instrument and opens its serial port. It then
 * either uploads the configuration or fills in the instrument data. The cancel and
 * populate-failure paths close the port again. On success, setting DialogResult to true closes the
 * modal window, which raises Window_Closing; that handler disconnects if the model reports a
 * connected instrument.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Properties;
using Serilog;
using System;
using System.Windows;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection, warn and stop before any port is opened.
            if (viewModel.SelectedIdentity == null)
            {
                IMUtilities.ShowMessage(string.Format(Warnings.I001, Messages.Instrum), "", null, null);
                return;
            }

            var identity = viewModel.SelectedIdentity;
            var instrument = IMUtilities.GetInstrumentFromIdentity(identity);
            if (instrument == null)
            {
                // The format string uses only index 1, so the log line shows the instrument name
                // but not the firmware.
                Log.ForContext<ConnectionWindow>().Warning(string.Format("Unable to connect to instrument '{1}'", identity.Firmware, identity.InstrumentName));
                IMUtilities.ShowMessageError(string.Format(Warnings.I003, identity.Firmware, identity.InstrumentName));
                return;
            }

            if (!await modbusHelper.Open(instrument.Serialport, false))
            {
                IMUtilities.ShowMessageError(Warnings.E029);
                Log.ForContext<ConnectionWindow>().Error("Unable to connect.");
                return;
            }

            bool upload = false;
            // The user is asked to choose a direction only when the chosen instrument equals the
            // one already opened in the model; otherwise the flow always goes on to
            // PopulateInstrument.
            if (model.OpenedInstrument != null && model.OpenedInstrument.Equals(instrument))
            {
                var dialogResult = IMUtilities.ShowMessage(
                    Messages.ConnectAlert,
                    Messages.menu_Connect,
                    Messages.CustomUploadButtonTooltip,
                    Messages.CustomDownloadButtonTooltip);

                // Yes selects upload, and Cancel closes the port just opened and stops. Any other
                // result falls through to PopulateInstrument.
                if (dialogResult == MessageBoxResult.Yes)
                {
                    upload = true;
                }
                else if (dialogResult == MessageBoxResult.Cancel)
                {
                    await ModbusHelper.ClosePort(instrument.Serialport);
                    return;
                }
            }

            if (upload)
            {
                // Returning here leaves DialogResult unset, so the window stays open after the
                // upload.
                await UploadConfiguration(instrument);
                return;
            }

            if (!await PopulateInstrument(instrument))
            {
                // Close the port opened above so a failed populate does not leave it open.
                await ModbusHelper.ClosePort(instrument.Serialport);
                return;
            }

            DialogResult = true;
        }

        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Disconnect runs only when the model reports a connected instrument.
            if (model.IsConnectedInstrument)
            {
                await ConnectionHelper.Disconnect(true, true);
            }
        }
    }
}
