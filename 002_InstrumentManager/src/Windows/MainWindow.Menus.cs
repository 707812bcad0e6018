using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using Microsoft.Win32;
using Newtonsoft.Json;
using Serilog;
using File = System.IO.File;
using Messages = InstrumentManager.Properties.Messages;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
#if false // repeats the base ctor; the rest is another version (Helpers.Calibration, hex windows)
        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
            // The shared application model is read from App, so every window works on the same
            // state.
            model = ((App) Application.Current).Model;
        }

        /// <summary>
        /// Perform operation for REAL calib menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private async void RealCalibMenu_Click(object sender, RoutedEventArgs e)
        {
            // Calibration is loaded before each of these dialogs opens, and the dialog opens only
            // if that load reports success. The busy flag covers the load so the window cannot be
            // closed meanwhile.
            model.IsMainWindowBusy = true;
            var isCalibrationSaved = await Helpers.Calibration.LoadCalibrationAsync();
            model.IsMainWindowBusy = false;
            if (isCalibrationSaved)
            {
                var calib = new CalibrationWindow();
                calib.Owner = this;
                calib.ShowDialog();
            }
        }

        private async void CertificateCalibMenu_Click(object sender, RoutedEventArgs e)
        {
            model.IsMainWindowBusy = true;
            var isCalibrationSaved = await Helpers.Calibration.LoadCalibrationAsync();
            model.IsMainWindowBusy = false;
            if (isCalibrationSaved)
            {
                var calib = new CertificationWindow();
                calib.Owner = this;
                calib.ShowDialog();
            }
        }

        /// <summary>
        /// Perform operation to just load the Firmware Update window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private async void FWUpdateMenu_Click(object sender, RoutedEventArgs e)
        {
            {
                model.IsMainWindowBusy = true;
                var result = await Helpers.Calibration.LoadCalibrationAsync();
                model.IsMainWindowBusy = false;
                if (result)
                {
                    var p = new FirmwareUpdateWindow();
                    p.Owner = this;
                    p.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Restores the calibration offset values from hexdump file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private async void RestoreMenu_Click(object sender, RoutedEventArgs e)
        {
            model.IsMainWindowBusy = true;
            var isCalibrationSaved = await Helpers.Calibration.LoadCalibrationAsync();
            model.IsMainWindowBusy = false;
            if (isCalibrationSaved)
            {
                var window = new RestoreCalibrationWindow();
                window.Owner = this;
                var result = window.ShowDialog();

                // The calibration is written to the device only when the restore dialog returned
                // true. Cancelling leaves the device untouched.
                if (result == true)
                {
                    model.IsMainWindowBusy = true;
                    // Saving runs on a worker thread so the UI stays responsive; the busy flag
                    // blocks closing until it finishes.
                    var success = await Task.Run(() => Communication.SaveCalibration());
                    model.IsMainWindowBusy = false;
                    if (success)
                    {
                        // A reported error-log status takes precedence over the result, so a save
                        // that reported success can still end with a warning.
                        if (ErrorLogHandler.CheckStatus())
                        {
                            model.ProvidingEvent(Messages.M10002, Helpers.TraceEventType.Warning);
                            return;
                        }

                        // After a successful save, the calibration is verified. The OK sound plays
                        // only when test sounds are on, and a failed check gives a warning instead
                        // of the success message.
                        if (Helpers.Calibration.VerifyCalibrations())
                        {
                            if (App.TestSound)
                            {
                                var player = new SoundPlayer(Settings.Default.OkSoundLocation);
                                player.Play();
                            }

                            model.ProvidingEvent(Messages.M10003, Helpers.TraceEventType.Information);
                        }
                        else
                        {
                            model.ProvidingEvent(Messages.M10004, Helpers.TraceEventType.Warning);
                        }
                    }
                    else
                    {
                        // On a failed save, a reported error-log status gives a warning; otherwise
                        // a generic error is raised.
                        if (ErrorLogHandler.CheckStatus())
                        {
                            model.ProvidingEvent(Messages.M10005, Helpers.TraceEventType.Warning);
                            return;
                        }

                        model.ProvidingEvent(Messages.M10006, Helpers.TraceEventType.Error);
                    }
                }
            }
        }
#endif

        private void ConfigurationsMenu_Click(object sender, RoutedEventArgs e)
        {
            // Toolbox, welcome and menu shortcuts raise the Click event of the matching menu item,
            // so the logic for each action stays in one handler.
            LoadHexMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void ProfileMenu_Click(object sender, RoutedEventArgs e)
        {
            var window = new ProfilesWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void CompareMenu_Click(object sender, RoutedEventArgs e)
        {
            var window = new CompareWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void BackupExport_Click(object sender, RoutedEventArgs e)
        {
            Backup.SaveBackup();
        }

#if false // another version (Helpers.Calibration)
        private async void BackupImport_Click(object sender, RoutedEventArgs e)
        {
            model.IsMainWindowBusy = true;
            var isCalibrationSaved = await Helpers.Calibration.LoadCalibrationAsync();
            model.IsMainWindowBusy = false;
            if (isCalibrationSaved)
            {
                Backup.RestoreBackup();
            }
        }
#endif

        private void AuthenticateMenu_Click(object sender, RoutedEventArgs e)
        {
            var window = new AuthenticationWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void UpdatesMenu_Click(object sender, RoutedEventArgs e)
        {
            var manager = new UpdateManager();
            manager.CheckForUpdates(true);
        }

        private void HelpMenu_Click(object sender, RoutedEventArgs e)
        {
            IMUtilities.ShowPdf(IMUtilities.GetManualPdfPath());
        }

        private void AboutMenu_Click(object sender, RoutedEventArgs e)
        {
            var window = new AboutWindow();
            window.Owner = this;
            window.ShowDialog();
        }

#if false // Constants.Product exists nowhere in this version
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogExport_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new SaveFileDialog();
            sfd.OverwritePrompt = true;
            sfd.Title = Messages.Save;
            sfd.Filter = "Log Files (.zip)|*.zip";
            sfd.InitialDirectory =
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); //Preselect Desktop
            // The default name is the serial prefix followed by the date as
            // day_month_two-digit-year, with a .zip extension.
            sfd.FileName =
                string.Format(Constants.Product.SerialPrefix + "_{0}.zip", DateTime.Now.ToString("dd_MM_yy"));
            if (sfd.ShowDialog() == true)
            {
                try
                {
                    Backup.ClearBackupDirectory();
                    foreach (var file in Directory.GetFiles(Constants.Paths.LogFolder)
                        .Select(p => new FileInfo(p)))
                    {
                        file.CopyTo(Path.Combine(Constants.Paths.TempBackup, file.Name));
                    }

                    // An existing target is deleted because ZipFile.CreateFromDirectory throws if
                    // the destination file already exists. The overwrite prompt above has already
                    // confirmed replacing it.
                    if (File.Exists(sfd.FileName))
                    {
                        File.Delete(sfd.FileName);
                    }
                    // Passing false for the base directory puts the log files at the archive root
                    // instead of inside a TempBackup folder.
                    ZipFile.CreateFromDirectory(Constants.Paths.TempBackup, sfd.FileName,
                        CompressionLevel.Fastest, false);
                    // The temporary folder is removed on both success and failure, so copied logs
                    // are never left behind.
                    Directory.Delete(Constants.Paths.TempBackup, true);
                }
                catch (Exception exception)
                {
                    Log.ForContext<MainWindow>().Error(exception, "Log export failed");
                    MessageBox.Show(exception.Message, Messages.ApplicationName, MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    Directory.Delete(Constants.Paths.TempBackup, true);
                }
            }
        }
#endif

        private void ToolboxNew_OnClick(object sender, RoutedEventArgs e)
        {
            NewMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void ToolboxLoad_OnClick(object sender, RoutedEventArgs e)
        {
            LoadHexMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void ToolboxSave_OnClick(object sender, RoutedEventArgs e)
        {
            SaveHexMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

#if false // another version (Helpers.Calibration, ToolboxFileWindow)
        private async void ToolboxConnect_OnClick(object sender, RoutedEventArgs e)
        {
            model.IsMainWindowBusy = true;
            var isCalibrationSaved = await Helpers.Calibration.LoadCalibrationAsync();
            model.IsMainWindowBusy = false;
            if (isCalibrationSaved)
            {
                // Unlike the welcome control's connect request, the toolbox path loads calibration
                // before connecting, and connects only if the load succeeds.
                ConnectMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            }
        }

        private async void ToolboxUpload_OnClick(object sender, RoutedEventArgs e)
        {
            model.IsMainWindowBusy = true;
            var isCalibrationSaved = await Helpers.Calibration.LoadCalibrationAsync();
            model.IsMainWindowBusy = false;
            if (isCalibrationSaved)
            {
                var window = new ToolboxFileWindow(Common.ToolboxType.Upload);
                window.Owner = this;
                window.ShowDialog();
            }
        }
#endif

        private void ToolboxDashboard_OnClick(object sender, RoutedEventArgs e)
        {
            DashboardMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void ToolboxFirmware_OnClick(object sender, RoutedEventArgs e)
        {
            FWUpdateMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void MainWelcomeControl_OpenNewRequest(object sender, System.EventArgs e)
        {
            NewMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void MainWelcomeControl_OpenLoadRequest(object sender, long e)
        {
            // The long value from the welcome control is carried in OpenConfEventArgs, so the load
            // handler can tell which configuration was requested.
            LoadHexMenu.RaiseEvent(new OpenConfEventArgs(MenuItem.ClickEvent, e));
        }

        private void MainWelcomeControl_OpenConnectRequest(object sender, EventArgs e)
        {
            ConnectMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void MainWelcomeControl_OpenUpdateRequest(object sender, EventArgs e)
        {
            FWUpdateMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void MainWelcomeControl_OpenHelpRequest(object sender, EventArgs e)
        {
            HelpMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

#if false // another version (Communication, ErrorLogHandler, hex files)
        private async void CommandRestartMenu_OnClick(object sender, RoutedEventArgs e)
        {
            model.IsMainWindowBusy = true;
            // Reset and reconnect run on a worker thread. On success the warning depends on
            // whether calibration is loaded again; on failure the error message depends on the
            // error-log status.
            var result = await Task.Run(() => Communication.ResetAndReconnect());
            model.IsMainWindowBusy = false;
            if (result)
            {
                if (model.InstrumentStatusOperations.InitFlags.CalibLoaded)
                    model.ProvidingEvent(Messages.M10007, Helpers.TraceEventType.Warning);
                else
                {
                    model.ProvidingEvent(Messages.M10008, Helpers.TraceEventType.Warning);
                }
            }
            else
            {
                if (ErrorLogHandler.CheckStatus())
                {
                    model.ProvidingEvent(Messages.M10009, Helpers.TraceEventType.Error);
                }
                else
                {
                    model.ProvidingEvent(Messages.M10010, Helpers.TraceEventType.Error);
                }
            }
        }

        private async void CommandFactoryMenu_OnClick(object sender, RoutedEventArgs e)
        {
            model.IsMainWindowBusy = true;
            var isCalibrationSaved = await Helpers.Calibration.LoadCalibrationAsync();
            model.IsMainWindowBusy = false;
            if (isCalibrationSaved)
            {
                var window = new FactoryModeWindow();
                window.Owner = this;
                window.ShowDialog();
            }
        }

        private void CommandCalibMenu_OnClick(object sender, RoutedEventArgs e)
        {
            model.IsMainWindowBusy = true;

            model.IsMainWindowBusy = false;
        }

        private bool isCloseConfirmed;

        private async void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (isCloseConfirmed)
            {
                return;
            }
            // Closing is refused while an operation has the window busy, so a running device or
            // file task is never cut off by closing the window.
            if (model.IsMainWindowBusy)
            {
                e.Cancel = true;
                return;
            }

            if (MessageBox.Show(Messages.Q2000015, Messages.ApplicationName, MessageBoxButton.YesNo) ==
                MessageBoxResult.Yes)
            {
                // Settings are persisted only when the user confirms, an instrument is connected
                // and the Halted flag is set. The profile is updated first (only if one is
                // selected), then the backup is written, and the return state is set last.
                if (model.IsInstrumentConnected && model.InstrumentStatusOperations.InitFlags.Halted)
                {
                    var flags = model.InstrumentStatusOperations.InitFlags;
                    if (model.Profiles.CurrentProfile != null)
                    {
                        model.Profiles.UpdateChanges(flags);
                    }

                    Backup.SaveBackupOnClose(false);
                    e.Cancel = true;
                    model.IsMainWindowBusy = true;
                    await Calibration.SetReturnState(false);
                    model.IsMainWindowBusy = false;
                    isCloseConfirmed = true;
                    Close();
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The startup work below runs only while a LoadingWindow is open. That window is
            // closed here, before anything else, so the main window can take focus.
            foreach (Window window in Application.Current.Windows)
            {
                if (window is LoadingWindow loading)
                {
                    loading.Close();
                    this.Activate();
                    var flags = model.InstrumentStatusOperations.InitFlags;
                    // When the wrong instrument is connected, startup stops here. The voice line
                    // plays only if its file exists, so a missing sound file is skipped silently.
                    if (flags.WrongInstrumentConnected)
                    {
                        if (File.Exists(Settings.Default.WrongDeviceVoiceLine))
                        {
                            var player = new SoundPlayer(Settings.Default.WrongDeviceVoiceLine);
                            player.Play();
                        }

                        return;
                    }

                    // An unverified calibration always marks offsets as needed. The return to the
                    // connect state happens only when disconnecting on invalid calibration is
                    // enabled, the application is not restricted, and either the reg file exists
                    // or the serial number check demands it.
                    if (!Helpers.Calibration.VerifyCalibrations())
                    {
                        Calibration.SetOffsetsNeeded(true);
                        if (model.Instrument.DeviceInfo.DisconnectIfInvalidCalibrationLoaded
                            && !model.Instrument.RestrictApplication
                            && (File.Exists(Constants.Paths.RegFile) ||
                                model.Instrument.DeviceInfo.DisconnectIfSerialNumberNotCompatible))
                        {
                            await Calibration.SetReturnState(true);
                            return;
                        }
                    }

                    model.EepromOperations.InitializeInstrumentConfiguration();
                    if (model.Instrument.DeviceInfo.ProfileConfigurationEnabled)
                    {
                        // Restored toolbox files are applied only when a configuration became
                        // current. An upload or download file is taken over only if it was edited;
                        // otherwise the loaded files stay as they are.
                        var backupToolBox = model.Profiles.RestoreCurrentConfiguration(flags);
                        if (Common.CurrentConfiguration != null)
                        {
                            if (backupToolBox != null)
                            {
                                if (backupToolBox.TbUpload != null &&
                                    backupToolBox.TbUpload.IsEditedHex)
                                {
                                    model.Fileops.Hexfile = backupToolBox.TbUpload;
                                    model.HexfileName = backupToolBox.TbUploadFileName;
                                    model.HexfileName = backupToolBox.TbUploadFileName;
                                    model.Profiles.UpdateToolboxHistory();
                                    model.ProvidingEvent(Messages.M10011, Helpers.TraceEventType.Information);
                                }

                                if (backupToolBox.TbDownload != null && backupToolBox.TbDownload.IsEditedHex)
                                {
                                    model.Fileops.CompareHex = backupToolBox.TbDownload;
                                    model.BackupFileName = backupToolBox.TbDownloadFileName;

                                    model.Profiles.UpdateToolboxHistory();
                                    model.ProvidingEvent(Messages.M10012, Helpers.TraceEventType.Information);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without profile configuration, the manual-entry welcome flags are always
                        // reset, so no manual calibration or certificate entry carries over.
                        flags.FlagsManualEntry.InitWelcomeManualEnteredCalibration = false;
                        flags.FlagsManualEntry.InitWelcomeManualEnteredCertificate = false;
                    }

                    // Null file names get the empty-file placeholder, so the comparisons below
                    // never run against null.
                    if (model.BackupFileName == null)
                    {
                        model.BackupFileName = Constants.DialogFilters.EmptyHxmFile;
                    }

                    if (model.HexfileName == null)
                    {
                        model.HexfileName = Constants.DialogFilters.EmptyHxmFile;
                    }

                    // A remembered upload location is reloaded only if it differs from the current
                    // file name. It is cleared afterwards, so it applies only to this startup.
                    if (Common.LastUploadHexFileLocation != null)
                    {
                        if (!Common.LastUploadHexFileLocation.Equals(model.HexfileName))
                        {
                            model.Fileops.LoadHexFile(Common.LastUploadHexFileLocation);
                        }

                        Common.LastUploadHexFileLocation = null;
                    }

                    // The download side mirrors the upload side: CompareHex is replaced and the
                    // original hex is reloaded from the same path. It is then cleared for one-time
                    // use.
                    if (Common.LastDownloadHexFileLocation != null)
                    {
                        if (!Common.LastDownloadHexFileLocation.Equals(model.BackupFileName))
                        {
                            model.Fileops.CompareHex = new Hexfile(Common.LastDownloadHexFileLocation);
                            model.Fileops.LoadOriginalHexFile(Common.LastDownloadHexFileLocation);
                        }

                        Common.LastDownloadHexFileLocation = null;
                    }

                    ErrorLogHandler.CheckStatus();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            {
                // Only a single dropped file with the .HXM extension is accepted, compared
                // case-insensitively. Multiple files or anything that is not a file drop shows the
                // no-drop cursor.
                if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
                {
                    var files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                    if (files.Length > 1)
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        return;
                    }

                    if (!Path.GetExtension(files[0]).ToUpper().Equals(".HXM"))
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        private async void Grid_Drop(object sender, DragEventArgs e)
        {
            // Calibration must load successfully before a dropped file is opened; if it does not,
            // the drop is ignored.
            model.IsMainWindowBusy = true;
            var isCalibrationSaved = await Helpers.Calibration.LoadCalibrationAsync();
            model.IsMainWindowBusy = false;
            if (isCalibrationSaved)
            {
                // The LoadingWindow is shown without an owner while the file opens. Any failure is
                // only logged, so the window is always closed afterwards.
                var window = new LoadingWindow();
                window.WindowState = WindowState.Normal;
                window.Owner = null;
                window.Show();
                try
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
                    {
                        var files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                        HxmPreProcessor.OpenFromDrop(files[0]);
                    }
                }
                catch (Exception qw)
                {
                    Log.ForContext<MainWindow>().Error(qw, "While Drag and drop");
                }

                window.Close();
            }
        }

        private void CloseConfiguration_OnClick(object sender, RoutedEventArgs e)
        {
            model.Profiles.SetConfiguration();
        }

        private async void CommandChangeProgramMenu_OnClick(object sender, RoutedEventArgs e)
        {
            model.IsMainWindowBusy = true;
            var isCalibrationSaved = await Helpers.Calibration.LoadCalibrationAsync();
            model.IsMainWindowBusy = false;
            if (isCalibrationSaved)
            {
                // The file is restored from backup before the load menu is raised, so loading
                // starts from the backed-up state.
                model.Fileops.UpdateFromBackup();
                LoadHexMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            }
        }
#endif
    }
}
