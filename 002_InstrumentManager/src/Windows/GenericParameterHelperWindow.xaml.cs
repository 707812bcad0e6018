/*
 * Menu handlers for the main window that connect or disconnect the instrument, upload parameters
 * and open the restore and real calibration dialogs. Each dialog is modal, so the code after
 * ShowDialog runs only once it closes. The calibration handler stops the connection timers before
 * its dialog and restarts them afterwards only if the instrument is still connected.
 */
using InstrumentManager.Ext;
using static InstrumentManager.Ext.ConnectionTimers;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using LiveCharts;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private async void InstrumentMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (model.IsConnectedInstrument)
            {
                if (IMUtilities.ShowMessage(Warnings.I064, Warnings.I015, Messages.Disconnect, Messages.Cancel) == MessageBoxResult.Yes)
                {
                    await ConnectionHelper.Disconnect(true, true);
                }
            }
            else
            {
                // When no instrument is connected, this raises the Connect menu's click event so
                // that its existing handler does the connecting.
                ConnectMenu.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.MenuItem.ClickEvent));
            }
        }

        private async void Upload_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (parameterHelper.VerifyAndShowParamErrors())
            {
                // Any answer other than an explicit No goes on to the upload.
                if (IMUtilities.ShowMessage(Warnings.I014, Warnings.I015, Messages.Upload, Messages.Cancel) != MessageBoxResult.No)
                {
                    ConnectionWindow rsw = new ConnectionWindow(true);
                    rsw.Owner = this;
                    rsw.ShowDialog();

                    // Runs only after the modal connection dialog has closed, so the result is
                    // read from the finished dialog.
                    await AnalyzeUploadResult(rsw);
                }
            }
        }

        private async void RestoreInstrumentMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (model.IsConnectedInstrument)
            {
                // An open connection is closed before the restore dialog is shown.
                await ConnectionHelper.Disconnect(true, true);
            }

            RestoreInstrumentWindow window = new RestoreInstrumentWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private async void RealCalibrationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Without an opened, named instrument the handler returns silently.
            if (model.OpenedInstrument == null || string.IsNullOrEmpty(model.OpenedInstrument.Name))
                return;

            if (parameterHelper.GetParameter("") == null)
            {
                IMUtilities.ShowMessage(Warnings.E014);
                return;
            }

            // Because of the short-circuit, authentication is only checked for instruments marked
            // legal.
            if (model.OpenedInstrument.SelectedIsLegal && !await passwordHelper.IsAuthenticated(model.OpenedInstrument))
            {
                IMUtilities.ShowMessage(Warnings.I048, Warnings.I, null, null, null, MessageBoxImage.Exclamation);
                return;
            }

            // The timers stay stopped while the dialog is open and are only restarted at the end
            // of this handler.
            await timers.StopTimers();

            RealCalibrationWindow calWindow = new RealCalibrationWindow();
            calWindow.Owner = this;
            calWindow.ShowDialog();

            // Check if any data changed
            if (calWindow.SomethingChanged)
            {
                // The window stays busy through the two-second wait and the full memory read.
                model.IsMainWindowBusy = true;

                await Task.Delay(2000);

                // Read full memory
                SectorsCollection sectors = await sectorsManager.ReadFullMemoryAsync(model.OpenedInstrument, false);

                // Asign on model
                model.OpenedInstrument.DownloadedSectors = sectors;

                // Show data in ui
                if (model.OpenedInstrument.DownloadedSectors != null)
                {
                    // A null or empty read still replaces DownloadedSectors, but the parameters
                    // and UI are only refreshed when at least one sector was read.
                    if (model.OpenedInstrument.DownloadedSectors.Sectors.Count > 0)
                    {
                        parameterHelper.UpdateValuesAfterReading(model.OpenedInstrument);

                        model.RefreshRealCalibrationEnabled();

                        // Set parameters to visor
                        homeworks.RefreshParametersUI();
                    }
                }

                // Busy is cleared before the tab downloads, so they run while the window is
                // usable.
                model.IsMainWindowBusy = false;

                // Tabs for modes
                foreach (Tab tab in model.OpenedInstrument.Tabs)
                {
                    // Only shown tabs that have a custom upload interface download, one after
                    // another.
                    if (tab.ShouldBeShown)
                    {
                        if (tab.CustomUploadInterface != null)
                        {
                            await tab.CustomUploadInterface.Download();
                        }
                    }
                }
            }

            if (model.IsConnectedInstrument)
            {
                // If calibration left the instrument disconnected, the timers stay stopped.
                await timers.StartConnectionTimer();
            }
        }
    }
}
