using InstrumentManager.Models;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Properties;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Form for connecting with the instrument.
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        #region Public interface

#if false // another ExitCodeType; ConnectionWindow.cs has the one in use
        /// <summary>
        /// Determines how the window has been closed.
        /// </summary>
        public enum ExitCodeType { Back, New, Evdarix, Ip }
#endif

        #endregion
        #region Private Methods

        /// <summary>
        /// Connects with the instrument of the selected identity.
        /// </summary>
        private async void NewButton_Click(object sender, RoutedEventArgs e)
        {
            ModbusIdentity selIdentity = viewModel.SelectedIdentity;
            // With no identity selected, nothing is shown or logged.
            if (selIdentity == null)
            {
                return;
            }

            Instrument selInstrument = IMUtilities.GetInstrumentFromIdentity(selIdentity);
            // Recorded before the null check, so it can be null when no instrument matches.
            progressInstrument = selInstrument;
            if (selInstrument != null)
            {
                // Connection stage: connects with the Instrument and gets its necessary information to start working
                if (ConnectionHelper.CheckIdentity(selInstrument, ConnectionHelper.CheckMode.Connection))
                {
                    // Hidden instruments never open the port; only a message with name and
                    // firmware version is shown.
                    if (!selInstrument.IsHidden)
                    {
                        if (await modbusHelper.Open(selInstrument.Serialport, false))
                        {
                            UpdateUI(true);

                            await new Parser().PopulateParameters(selInstrument);

                            // Read full memory
                            SectorsCollection completeMemory = await sectorsManager.ReadFullMemoryAsync(selInstrument, false);
                            selInstrument.DownloadedSectors = completeMemory;
                            // If the memory read returns null, null tags are passed on to the
                            // option selection.
                            selInstrument.SelectedOpzs = Parser.GetSelectedOptions(selInstrument, completeMemory?.AllTags);

                            // CUSTOM UPLOADER
                            IEnumerable<Tab> toBeShownTabs = selInstrument.Tabs.Where(t => t.CustomUploadInterface != null && t.ShouldBeShown);
                            // Kept for the services MainWindow makes anew (ParameterHelper.UpdateValuesAfterReading).
                            selInstrument.CustomParametersValue = new Dictionary<string, IServiceData>();
                            foreach (Tab tab in toBeShownTabs)
                            {
                                // Every custom tab that is shown reports progress to the shared
                                // bar, even if it does not auto-download.
                                tab.CustomUploadInterface.ProgressChangedRequest += (o, ea) => viewModel.CurrentProgress = (ea as ProgressEventArgs).CurrentValue;
                                if (tab.CustomUploadInterface.AutoDownload)
                                {
                                    // Auto downloads run one at a time in tab order while the port
                                    // is still open, and all finish before the port is closed
                                    // below.
                                    await tab.CustomUploadInterface.Download(true);
                                    // SetParametersValue with no data applies what the download stored.
                                    ((ICustomTabParameters)tab.CustomUploadInterface).SetParametersValue();
                                    selInstrument.CustomParametersValue.Add(tab.CustomUploadInterface.GetType().ToString(),
                                        ((ICustomTabParameters)tab.CustomUploadInterface).GetParametersValue());
                                }
                            }

                            // Close port (we'll open them later again)
                            await ModbusHelper.ClosePort(selInstrument.Serialport);
                            UpdateUI(false);
                            // Set the result values before DialogResult, because setting
                            // DialogResult closes a modal WPF window and the caller reads them
                            // right after.
                            WorkingInstrument = selInstrument;
                            ExitCode = ExitCodeType.New;
                            DialogResult = true;
                        }
                        else
                        {
                            // UpdateUI is not called on this path, so the UI stays as it was.
                            IMUtilities.ShowMessageError(Warnings.E029);
                            Log.ForContext<ConnectionWindow>().Error("Could not open the serial port of the instrument");
                        }
                    }
                    else
                    {
                        IMUtilities.ShowMessageError(string.Format(Warnings.I002, string.Format("{0} {1}", selIdentity.InstrumentName, selIdentity.FirmwareVersion)));
                    }
                }
            }
            else
            {
                const string strWarningNoFirmware = "Instrument not detected when probing firmware: {0} {1}";

                Log.ForContext<ConnectionWindow>().Warning(string.Format(strWarningNoFirmware, selIdentity.Firmware, selIdentity.InstrumentName));
                IMUtilities.ShowMessageError(string.Format(Warnings.I003, selIdentity.Firmware, selIdentity.InstrumentName));
            }
        }

        /// <summary>
        /// Searches the instrument on the serial port.
        /// </summary>
        private async void StartSearchOnSerial()
        {
            await SearchInstrumentOnSerial();
        }

        private void ReloadButton_Click(object sender, RoutedEventArgs e) => StartSearchOnSerial();

        #endregion
    }
}
