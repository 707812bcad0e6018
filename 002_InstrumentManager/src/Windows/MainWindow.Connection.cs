/*
 * Handles the main window's connection actions: opening an instrument from the connection dialog,
 * showing the dashboard, and probing a connected instrument's link. The connection dialog's exit
 * code picks a branch. The New and Download/Connect branches both replace the opened instrument,
 * populate its parameters through the parser, load it into the UI and refresh the model's derived
 * flags, with the busy flag held around that work. Only the Connect exit code marks the instrument
 * connected and starts the periodic connection timer, which the dashboard handler pauses while its
 * dialog is open.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Serilog;
using System;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private async void HandleNewConnection(object sender, RoutedEventArgs e)
        {
            ConnectionWindow connectionWindow = new ConnectionWindow(false)
            {
                Owner = this
            };
            connectionWindow.ShowDialog();
            // ShowDialog returns only after the dialog closes, so ExitCode holds the user's final
            // choice; any exit code not tested below falls through every branch and leaves the
            // model untouched.
            if (connectionWindow.ExitCode == ConnectionWindow.ExitCodeType.New)
            {
                // The save check runs only when the dialog produced an instrument; if it returns
                // false, the current session is kept as it is.
                if (connectionWindow.WorkingInstrument != null && CheckAndSaveWorkingConfiguration())
                {
                    model.IsMainWindowBusy = true;
                    // Unlike the Download/Connect branch, an existing configuration is kept when a
                    // new instrument is created.
                    if (model.ActiveConfiguration == null)
                    {
                        model.ActiveConfiguration = new Configuration();
                    }
                    model.OpenedInstrument = connectionWindow.WorkingInstrument;
                    await parser.PopulateParameters(model.OpenedInstrument);
                    homeworks.LoadInstrument(true, true);
                    parameterHelper.UpdateValuesAfterReading(model.OpenedInstrument);
                    model.RefreshRealCalibrationEnabled();
                    homeworks.RefreshParametersUI();
                    model.RefreshRealTimeSyncExpired();
                    model.ShowHeaderLabel = true;
                    model.IsMainWindowBusy = false;
                }
            }
            else if (connectionWindow.ExitCode == ConnectionWindow.ExitCodeType.Download || connectionWindow.ExitCode == ConnectionWindow.ExitCodeType.Connect)
            {
                if (connectionWindow.WorkingInstrument != null && CheckAndSaveWorkingConfiguration())
                {
                    model.ActiveConfiguration = new Configuration();
                    model.OpenedInstrument = connectionWindow.WorkingInstrument;
                    // Legal instruments qualify the software level only after authentication
                    // succeeds; a failed check just skips qualification, and loading still
                    // continues.
                    if (model.OpenedInstrument.SelectedIsLegal)
                    {
                        if (await passwordHelper.IsAuthenticated(model.OpenedInstrument))
                        {
                            passwordHelper.QualifyOnSw(0, 0, 0, true);
                        }
                    }
                    if (!pwdHelper.IsManager)
                    {
                        await modbusHelper.SendCommandAsync(model.OpenedInstrument.Serialport, 20, false, 0, 60000, 50);
                    }
                    model.IsMainWindowBusy = true;
                    await parser.PopulateParameters(model.OpenedInstrument);
                    homeworks.LoadInstrument(false, true);
                    parameterHelper.UpdateValuesAfterReading(model.OpenedInstrument);
                    model.RefreshRealCalibrationEnabled();
                    homeworks.RefreshParametersUI();
                    model.ShowHeaderLabel = true;
                    // Download shares every loading step above; only Connect keeps the live link,
                    // stamping the connection time and starting the timer with
                    // ConnectionAsyncTimer_Tick as its callback.
                    if (connectionWindow.ExitCode == ConnectionWindow.ExitCodeType.Connect)
                    {
                        model.IsConnectedInstrument = true;
                        model.LastConnectionTime = DateTime.Now;
                        await ConnectionTimers.Instance.StartConnectionTimer(ConnectionAsyncTimer_Tick);
                    }
                    model.RefreshRealTimeSyncExpired();
                    model.IsMainWindowBusy = false;
                }
            }
            else if (connectionWindow.ExitCode == ConnectionWindow.ExitCodeType.Upload || connectionWindow.ExitCode == ConnectionWindow.ExitCodeType.UploadedMigrated)
            {
                // The migrated case re-reads values on the instrument already opened in the model,
                // not on the dialog's WorkingInstrument, before the upload analysis shared with
                // plain Upload.
                if (connectionWindow.ExitCode == ConnectionWindow.ExitCodeType.UploadedMigrated)
                {
                    parameterHelper.UpdateValuesAfterReading(model.OpenedInstrument);
                }
                await AnalyzeUploadResult(connectionWindow);
            }
        }

        private async void HandleViewDashboard(object sender, RoutedEventArgs e)
        {
            // Timers are stopped only for a live connection, so the dashboard dialog runs without
            // the periodic tick.
            if (model.IsConnectedInstrument)
            {
                await timers.StopTimers();
            }
            DashboardWindow dashboardWindow = new DashboardWindow()
            {
                Owner = this
            };
            dashboardWindow.ShowDialog();
            // The flag is checked again after the dialog closes, so if the connection ended
            // meanwhile the timer is not restarted.
            if (model.IsConnectedInstrument)
            {
                await timers.StartConnectionTimer(null);
            }
        }

        private async Task SetInstrumentCommunicationReset()
        {
            ushort[] x = new ushort[1];//read any register
            // A one-register read at address 0 with Modbus function code 3 (read holding
            // registers) serves as a link probe; the value placed in x is never used.
            ModbusError result = await modbusHelper.ReadMultipleRegistersAsync(model.OpenedInstrument.Serialport, 0, 1, x, 3);//serial port, start address, num. counters, returned registers, function
            // Any result other than NoError counts as a lost link: the user is warned, the failure
            // is logged, and the instrument is disconnected.
            if (result != ModbusError.NoError)
            {
                InstrumentManager.Helpers.IMUtilities.ShowMessageError(Warnings.E005);
                Log.ForContext<ConnectionWindow>().Error("SetInstrumentCommunicationReset fail");
                await ConnectionHelper.Disconnect(true, false);
            }
        }
        
    }
}
