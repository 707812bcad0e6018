using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using LiveCharts;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static InstrumentManager.Helpers.ModbusHelper;
namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow : Window
    {
#if false // repeats ConnectionWindow.cs's UploadResult
        private enum UploadResult
        {
            UPLOAD_FAIL = 0,
            GROUPFILE_FAIL = 1,
            MIGRATED = 2,
            UPLOAD_SUCCESS = 3
        }
#endif

        /// <summary>
        /// Checks run in order and stop at the first one that fails, before the confirmation
        /// prompt.
        /// </summary>
        private async void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            if (model.OpenedInstrument == null)
            {
                IMUtilities.ShowMessage(Properties.Warnings.I005, "");
                return;
            }
            if (!parameterHelper.VerifyAndShowParamErrors())
                return;
            ModbusIdentity identity = viewModel.SelectedIdentity;
            if (identity == null) return;
            Instrument instr = IMUtilities.GetInstrumentFromIdentity(identity);
            if (instr == null)
            {
                Log.ForContext<ConnectionWindow>().Warning(String.Format(Properties.Warnings.I003, identity.Firmware, identity.InstrumentName));
                IMUtilities.ShowMessageError(String.Format(Properties.Warnings.I003, identity.Firmware, identity.InstrumentName));
                return;
            }
            if (IMUtilities.ShowMessage(Properties.Warnings.I014, Properties.Warnings.I015,
                                 Properties.Messages.Upload, Properties.Messages.Cancel) == MessageBoxResult.No)
                return;
            await UploadConfiguration(instr);
        }

        /// <summary>
        /// Uploads the opened configuration to the given device, waits for the reboot, and restores
        /// or closes the connection on failure.
        /// </summary>
        private async Task UploadConfiguration(Instrument selectedInstrument)
        {
            bool overwriteGroupConf = false;
            bool uploadIfNewer = false;

            progressInstrument = selectedInstrument;
            if (model.IsConnectedInstrument)
            {
                // Timers are stopped so they do not run while the upload is in progress.
                await ConnectionTimers.Instance.StopTimers();
            }
            else
            {
                if (!ConnectionHelper.CheckIdentity(selectedInstrument, ConnectionHelper.CheckMode.Connection))
                    return;
                if (!connectionHelper.CheckSelectedIdentityForWriting(selectedInstrument))
                    return;
                // A device not connected yet must pass both identity checks before its port is
                // opened.
                if (!await modbusHelper.Open(selectedInstrument.Serialport, false))
                {
                    UpdateUI(false);
                    IMUtilities.ShowMessageError(Properties.Warnings.E029);
                    Log.ForContext<ConnectionWindow>().Error(Properties.Warnings.E029);
                    return;
                }
            }
            if (passwordHelper.CanOverwriteIdentity)
            {
                // Yes overwrites the identity, No (the default) uploads but keeps it, and Cancel
                // aborts.
                MessageBoxResult result = IMUtilities.ShowMessage(Properties.Warnings.I030, Properties.Warnings.I,
                                 Properties.Messages.Overwrite, Properties.Messages.Upload, Properties.Messages.Cancel, MessageBoxImage.Warning, MessageBoxResult.No);
                if (result == MessageBoxResult.Cancel)
                {
                    if (!model.IsConnectedInstrument)
                        await ModbusHelper.ClosePort(selectedInstrument.Serialport);
                    return;
                }
                overwriteGroupConf = result == MessageBoxResult.Yes;
            }
            UpdateUI(true);
            // A differing firmware range sets uploadIfNewer after the user is warned.
            if (model.OpenedInstrument.FirmwareFrom != selectedInstrument.FirmwareFrom
                || model.OpenedInstrument.FirmwareTo != selectedInstrument.FirmwareTo)
            {
                Log.ForContext<ConnectionWindow>().Information(String.Format(Properties.Warnings.I075, model.OpenedInstrument.NameAndFw, selectedInstrument.NameAndFw));
                IMUtilities.ShowMessage(string.Join(Environment.NewLine, String.Format(Properties.Warnings.I075, model.OpenedInstrument.NameAndFw, selectedInstrument.NameAndFw),
                Properties.Warnings.I076), "");
                uploadIfNewer = true;
            }
            UploadResult uploadResult = await Upload(selectedInstrument, sectorsManager, overwriteGroupConf, uploadIfNewer);
            UpdateUI(false);
            bool restoreConnection = false;
            // Only UPLOAD_FAIL skips the reboot wait; GROUPFILE_FAIL still counts as uploaded and
            // goes on to the wait.
            if (uploadResult != UploadResult.ERROR)
            {
                viewModel.SearchingForIdentities = true;
                viewModel.ConnectionWindowBusyMessage = Properties.Messages.ConnAndLoadConf;
                WorkingInstrument = selectedInstrument;
                // A null result means the device did not come back within the timeout: 12000 ms
                // for Tlb hardware, 2000 ms otherwise.
                if (await CommandsHelper.WaitForReboot(selectedInstrument, null, selectedInstrument.Type == HwType.Tlb ? 12000 : 2000) != null)
                {
                    // Only MIGRATED gets its own exit code; GROUPFILE_FAIL and UPLOAD_SUCCESS both
                    // report a plain upload.
                    if (uploadResult == UploadResult.MIGRATED)
                        ExitCode = ExitCodeType.UploadedMigrated;
                    else
                        ExitCode = ExitCodeType.Upload;
                    DialogResult = true;
                }
                else
                {
                    restoreConnection = true;
                }
                viewModel.SearchingForIdentities = false;
            }
            else
            {
                restoreConnection = true;
            }
            if (restoreConnection)
            {
                // A session that was connected before is re-found on serial; otherwise the port
                // was opened by this method and is closed again.
                if (model.IsConnectedInstrument)
                    await SearchInstrumentOnSerial();
                else
                    await ModbusHelper.ClosePort(selectedInstrument.Serialport);
            }
        }
    }
}
