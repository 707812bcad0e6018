/*
 * Handles three stages of the main window's instrument session: taking over the instrument a
 * connection window returns, tearing down when the window closes, and re-reading memory after the
 * certificate calibration dialog. Each path reads and writes the shared model's OpenedInstrument
 * and connection flags. After a connection, the instrument is stored and marked connected, may be
 * qualified by password, and the connection timer is started. Closing saves, disconnects if
 * connected, clears the model and restores a backup, while the exit button stops timers before the
 * dialog and restarts the connection timer only while still connected.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using InstrumentManager.Models;
using InstrumentManager.Helpers;
using InstrumentManager.Ext;
using InstrumentManager.Configurations;
using Serilog;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private async Task AnalyzeUploadResult(ConnectionWindow cw)
        {
            // With no instrument from the connection window the method returns at once, so the
            // model keeps whatever it held.
            if (cw.WorkingInstrument == null)
                return;

            this.model.OpenedInstrument = cw.WorkingInstrument;

            this.model.IsConnectedInstrument = true;
            this.model.LastConnectionTime = DateTime.Now;

            // Device qualification runs only when all three hold: the software session is
            // authenticated, the selected approval is legal, and that approval permits password
            // login.
            if (this.passwordHelper.IsSwAuthenticated && this.model.OpenedInstrument.SelectedIsLegal && this.model.OpenedInstrument.SelectedApproval.PasswordLoginPermitted)
            {
                await this.passwordHelper.QualifyOnDevice(this.model.OpenedInstrument);
            }

#pragma warning disable CS0618
            // The obsolete-member warning is silenced only around this call; the tick handler is
            // handed to the timer to invoke.
            await ConnectionTimers.Instance.StartConnectionTimer(ConnectionAsyncTimer_Tick);
#pragma warning restore CS0618

            // Only a migrated upload logs, shows the information message and saves the
            // configuration.
            if (cw.ExitCode == ConnectionWindow.ExitCodeType.UploadedMigrated)
            {
                Log.ForContext<MainWindow>().Information("Application opened.");
                IMUtilities.ShowMessage(Properties.Warnings.I077);
                SaveConfiguration(true);
            }

            // Change tracking is reset after any save, so the opened instrument starts with no
            // pending parameter changes.
            ConfigurationsHelper.ResetParameterChanges(this.model.OpenedInstrument);
            this.model.RefreshRealTimeSyncExpired();
        }

        private async void MainWindow_Closed(object sender, EventArgs e)
        {
            // If the configuration check or save fails, closing skips disconnecting, clearing the
            // model and restoring the backup.
            if (!CheckAndSaveWorkingConfiguration())
                return;

            if (this.model.IsConnectedInstrument)
            {
                await ConnectionHelper.Disconnect(true, true);
            }
            this.homeworks.EmptyHomePage();

            this.model.OpenedInstrument = null;
            this.model.ActiveConfiguration = null;

            // The backup is restored after the model is cleared; false shows an error, anything
            // else an information message.
            if (Backup.RestoreBackup() == false)
            {
                IMUtilities.ShowMessageError(Properties.Warnings.E026);
            }
            else
            {
                IMUtilities.ShowMessage(Properties.Warnings.I013);
            }
        }

        private async void ExitBtn_Click(object sender, RoutedEventArgs e)
        {
            await this.timers.StopTimers();

            CalibrationFromCertificateWindow calibrationWindow = new CalibrationFromCertificateWindow();
            calibrationWindow.Owner = this;
            calibrationWindow.ShowDialog();
            Instrument workingInstrument = this.model.OpenedInstrument;

            if (calibrationWindow.SomethingChanged)
            {
                // After a successful import of the certificate the sectors are read again off the instrument

                this.model.IsMainWindowBusy = true;

                await Task.Delay(2000);

                var readSectorResults = await this.sectorsManager.ReadFullMemoryAsync(workingInstrument, false);

                workingInstrument.DownloadedSectors = readSectorResults;

                // DownloadedSectors is replaced even when null or empty, but parameters and UI
                // refresh only when at least one sector was read.
                if (workingInstrument.DownloadedSectors != null && workingInstrument.DownloadedSectors.Sectors.Count > 0)
                {
                    this.parameterHelper.UpdateValuesAfterReading(workingInstrument);

                    this.homeworks.RefreshParametersUI();
                }

                this.model.IsMainWindowBusy = false;

                foreach (var item in workingInstrument.Tabs)
                {
                    // Each shown tab with a custom upload interface downloads again; the returned
                    // value is not used here.
                    if (item.CustomUploadInterface != null && item.ShouldBeShown == true)
                    {
                        var ds = await item.CustomUploadInterface.Download(false);
                    }
                }
            }

            // The connection timer is restarted only while the model still reports a connected
            // instrument.
            if (this.model.IsConnectedInstrument)
            {
                await this.timers.StartConnectionTimer(null);
            }
        }
    }
}
