/*
 * Two button handlers on the connection window talk to the selected instrument over its serial
 * port through modbusHelper and sectorsManager. Each one bracketing its busy work with
 * UpdateUI(true) and UpdateUI(false). The download path resolves the instrument from
 * viewModel.SelectedIdentity, checks it, opens the port and reads the full memory. It then runs
 * any auto-downloading custom tabs, closes the port and ends the dialog with
 * ExitCodeType.Download. The sector path checks a one-based start sector and a sector count from
 * the text boxes and asks for confirmation. It then writes those sectors filled with
 * byte.MaxValue, closes the port, reports the outcome and searches the serial ports again.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace InstrumentManager.Windows
{
    /// <summary>
    /// Logica di interazione per ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        #region Events
        /// <summary>
        /// Does nothing when no identity is selected, so the dialog stays open with no message.
        /// </summary>
        private async void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            var identity = viewModel.SelectedIdentity;
            if (identity == null)
            {
                return;
            }

            var instrument = InstrumentManager.Helpers.IMUtilities.GetInstrumentFromIdentity(identity);
            // Assigned before the null check, so a failed lookup leaves progressInstrument null.
            progressInstrument = instrument;
            if (instrument == null)
            {
                Serilog.Log.ForContext<ConnectionWindow>().Warning(string.Format("Cannot know the firmware version to download. Fw: {0} Instrument: {1}",
                    identity.Firmware,
                    identity.InstrumentName));
                IMUtilities.ShowMessageError(string.Format(Warnings.I003, identity.Firmware, identity.InstrumentName));
                return;
            }

            // Controllo che il firmware letto sia compatibile col software
            if (!ConnectionHelper.CheckIdentity(instrument, ConnectionHelper.CheckMode.Connection))
            {
                // An incompatible identity returns here without any message from this handler.
                return;
            }
            else if (instrument.IsHidden)
            {
                IMUtilities.ShowMessageError(string.Format(Warnings.I002, string.Format("{0} {1}", identity.InstrumentName, identity.FirmwareVersion)));
                return;
            }

            // The UI is not yet in its busy state, so the failure branch below only reports and
            // returns.
            var openResult = await modbusHelper.Open(instrument.Serialport, false);
            if (!openResult)
            {
                IMUtilities.ShowMessageError(Warnings.E029);
                Serilog.Log.ForContext<ConnectionWindow>().Error("Failed to open serialport '{Serialport}' in DataContext ButtonDownload_Click");
                return;
            }

            // Lettura
            UpdateUI(true);
            // Parameters are populated before the memory read, so the instrument's parameter set
            // is ready when the sectors are read.
            await new Parser().PopulateParameters(instrument);

            var rawDevice = await sectorsManager.ReadFullMemoryAsync(instrument, false);

            // A failed read downloads nothing: the port is closed and the window stays open.
            if (rawDevice == null)
            {
                IMUtilities.ShowMessageError(Warnings.E029);
                await ModbusHelper.ClosePort(instrument.Serialport);
                UpdateUI(false);
                return;
            }

            instrument.DownloadedSectors = rawDevice;

            instrument.SelectedOpzs = Parser.GetSelectedOptions(instrument, rawDevice?.AllTags);

            // Deferred query: the tab filter is evaluated when the foreach enumerates it.
            var tabsCustomD = instrument.Tabs.Where(t => t.CustomUploadInterface != null && t.ShouldBeShown);
            // Kept for the services MainWindow makes anew (ParameterHelper.UpdateValuesAfterReading).
            instrument.CustomParametersValue = new Dictionary<string, IServiceData>();
            foreach (var t in tabsCustomD)
            {
                // The progress handler is attached to every shown custom tab, including ones
                // skipped below because AutoDownload is false.
                t.CustomUploadInterface.ProgressChangedRequest += (object o, EventArgs ea) =>
                {
                    viewModel.CurrentProgress = (ea as ProgressEventArgs).CurrentValue;
                };

                if (!t.CustomUploadInterface.AutoDownload)
                {
                    continue;
                }

                await t.CustomUploadInterface.Download(true);
                // SetParametersValue with no data applies what the download stored.
                ((ICustomTabParameters)t.CustomUploadInterface).SetParametersValue();
                // Keyed by the interface's runtime type name, so two shown auto-download tabs with
                // the same interface type would make Add throw.
                instrument.CustomParametersValue.Add(t.CustomUploadInterface.GetType().ToString(),
                    ((ICustomTabParameters)t.CustomUploadInterface).GetParametersValue());
            }

            // Setting DialogResult to true closes the window when it was opened as a dialog,
            // handing WorkingInstrument and ExitCode to the caller.
            await ModbusHelper.ClosePort(instrument.Serialport);
            UpdateUI(false);
            WorkingInstrument = instrument;
            ExitCode = ExitCodeType.Download;
            DialogResult = true;
        }

        #region SaveSectors

        /// <summary>
        /// Overwrites a range of memory sectors with byte.MaxValue after the user confirms.
        /// </summary>
        private async void SaveSectorsButton_Click(object sender, RoutedEventArgs e)
        {
            var identity = viewModel.SelectedIdentity;
            if (identity == null)
            {
                return;
            }

            // Controllo che al settore 0 si possa scrivere un valore maggiore di 0,
            // che siano stati scritti numeri negli ultimi due campi, aver scelto uno strumento
            int startSector, endSector;
            if (string.IsNullOrEmpty(SaveFromSector.Text) ||
                !int.TryParse(SaveFromSector.Text, out startSector) ||
                startSector < 1)
            {
                IMUtilities.ShowMessageError("Cannot accept 0 as starting sector");
                return;
            }

            // Converts the one-based sector typed by the user to the zero-based key used below:
            // "3" becomes 2.
            startSector--;

            // endSector holds a count, not a last index: start "3" with count "2" writes keys 2
            // and 3.
            if (string.IsNullOrEmpty(SaveNOfSectors.Text) ||
                !int.TryParse(SaveNOfSectors.Text, out endSector) ||
                endSector < 1)
            {
                IMUtilities.ShowMessageError("Cannot accept 0 as number of sectors");
                return;
            }

            // A No, Cancel or dismissed result cancels the erase.
            var confirmResult = IMUtilities.ShowMessage(Warnings.I037, Warnings.I015, Messages.Reset, Messages.Cancel);
            // Only Yes or OK go on to the write.
            if (confirmResult == MessageBoxResult.No || confirmResult == MessageBoxResult.Cancel || confirmResult == MessageBoxResult.None)
            {
                return;
            }

            InstrumentManager.Models.Instrument instrument = InstrumentManager.Helpers.IMUtilities.GetInstrumentFromIdentity(identity);
            if (instrument == null)
            {
                IMUtilities.ShowMessageError(string.Format(Warnings.I003, identity.Firmware, identity.InstrumentName));
                return;
            }

            var errorOpening = await modbusHelper.Open(instrument.Serialport, false);
            if (!errorOpening)
            {
                IMUtilities.ShowMessageError(string.Format(Warnings.E029, instrument.Serialport.PortName));
                return;
            }

            UpdateUI(true);

            // One buffer of 256 bytes per page, times the maximum page count for the identity's
            // hardware code. Every dictionary entry below refers to this same list.
            var data = new List<byte>(Enumerable.Repeat<byte>(byte.MaxValue, 256 * ConstantsGetters.GetMaxEepromPages(identity.HwCode)));
            var sectors = new Dictionary<int, List<byte>>();
            for (int i = 0; i < endSector; i++)
            {
                sectors.Add(startSector + i, data);
            }

            var maybeError = await sectorsManager.WriteFullMemoryAsync(instrument, sectors);
            // The port is closed whatever the write result was.
            await ModbusHelper.ClosePort(instrument.Serialport);

            if (maybeError != ModbusError.Success)
            {
                IMUtilities.ShowMessageError(string.Format("{0} Ci sono stati dei problemi nella lettura dei settori. Errore : {1}", Warnings.E, maybeError));
            }
            else
            {
                IMUtilities.ShowMessageError(Warnings.I013);
            }

            UpdateUI(false);
            // Runs after the UI is re-enabled, so the instrument list is refreshed once the write
            // has finished.
            await SearchInstrumentOnSerial();
        }
        #endregion SaveSectors

        #endregion Events
    }
}
