using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InstrumentManager.Models;
using InstrumentManager.Helpers;
using InstrumentManager.Properties;
using InstrumentManager.UControls;
using InstrumentManager.ViewModels;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml
    /// This is the class for all the methods(logic) related to connection between the tool and CMIM
    /// </summary>
    public partial class ConnectionWindow
    {
        public Instrument WorkingInstrument { get; private set; } // Stores the complate container, for internal use
        private ConnectionWindowViewModel viewModel;

        private readonly ConnectionHelper connectionHelper = new ConnectionHelper();
        private readonly ParameterHelper parameterHelper = new ParameterHelper();
        private readonly PasswordHelper passwordHelper = PasswordHelper.Instance;
        private readonly SectorsManager sectorsManager = new SectorsManager();
        private readonly ModbusHelper modbusHelper = new ModbusHelper();
        private readonly Parser parser = new Parser();
        private readonly ApplicationModel model = ApplicationModel.Instance;
        private readonly Homeworks homeworks = new Homeworks(); // I know this is a wierd name, kindly don't edit here :-) 
        private readonly bool directUpload;
        private bool canUserClose = true;
        private Instrument progressInstrument;

        /// <summary>
        /// Constructor for our Connection Window
        /// </summary>
        /// <param name="directUpload">
        ///     indicates whether we need to automatically start uploading
        ///     the opened profile (used for shortcuts)
        /// </param>
        public ConnectionWindow(bool directUpload = false)
        {
            InitializeComponent();
            viewModel = new ConnectionWindowViewModel();
            DataContext = viewModel;

            // Ctrl+R runs the same handler as the reload button.
            var reloadCommand = new RoutedCommand();
            reloadCommand.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(reloadCommand, (o, a) => StartSearchOnSerial()));

            // Admin controls are shown only for a manager, and only as decided at construction
            // time.
            AdminPanel.Visibility = PasswordHelper.Instance.IsManager ? Visibility.Visible : Visibility.Collapsed;
            this.directUpload = directUpload;
        }

#if false // other version (Config, StatusCode, PhysicalInstrument)
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await SearchInstrumentOnSerial();

                // Auto-upload happens only when requested and when both a search result and an
                // opened profile exist. In this window FoundInstruments is assigned only when
                // SearchInstrumentOnSerial succeeds.
                if (!directUpload || viewModel.FoundInstruments == null || viewModel.OpenedInstrumentConfiguration == null)
                    return;

                Config.GetInstance().ActiveCommunicationInterface = CommunicationInterfaceType.SERIAL;

                // Search instrument on serial that matches the opened profile
                var opticalCom = Config.GetInstance().SerialCom;
            
                Log.InfoFormat(Log.I017, $"SERIAL [{opticalCom}]");
                var message = string.Format(Language.I017, "SERIAL");
                viewModel.SearchedInstrumentMessage(message);
            
                var statusCode = modbusHelper.Search(unlockPassword:"000000");

                if (statusCode == StatusCode.SUCCEEDED)
                {
                    var identity = PhysicalInstrument.Parameters[0].Value.ToString();
                    var configuration = SQLiteHelper.GetConfigurationByIdentity(identity);

                    if (configuration == null)
                    {
                        statusCode = StatusCode.I011;
                        goto statusCodeHandler;
                    }

                    var currentVersion = PhysicalInstrument.Parameters[5].Value.ToString();
                    var designFirmware = viewModel.OpenedInstrumentConfiguration.Parameters[5].Value.ToString();
                    var physicalInstrumentOptionString = PhysicalInstrument.Parameters[1].Value.ToString();

                    ApplicationModel.Instance.PhysicalInstrumentDS0 = PhysicalInstrument.Parameters[19]
                        .Value.ToString();

                    // Restore the selected options
                    var selectedOptions = OpzHelper.ParseOpzRegister(physicalInstrumentOptionString);
                    // Parsed options are added only when no option with the same Code is already
                    // present. Example: existing {A} and parsed {A, B} add only B, so repeated
                    // loads do not duplicate options.
                    PhysicalInstrument.SelectedOpzs.AddRange(
                        selectedOptions.Where(x => !PhysicalInstrument.SelectedOpzs.Any(y => y.Code == x.Code)));

                    if (currentVersion != designFirmware &&
                        identity == viewModel.OpenedInstrumentConfiguration.Identity)
                    {
                        ExitCode = ExitCodeType.SUCCESS;
                        statusCode = StatusCode.W012;
                        goto statusCodeHandler;
                    }

                    // The mismatch message was already shown inside CheckOptionsForWriting. E106
                    // only sets the exit code in the switch below.
                    if (!CheckOptionsForWriting(viewModel.OpenedInstrumentConfiguration,
                        PhysicalInstrument.SelectedOpzs))
                    {
                        ExitCode = ExitCodeType.SUCCESS;
                        statusCode = StatusCode.E106;
                        goto statusCodeHandler;
                    }

                    var uploadResult =  await UpgradeAndUploadOpenedConfiguration(
                        viewModel.OpenedInstrumentConfiguration,
                        sectorsManager,
                        currentVersion != designFirmware &&
                        identity == viewModel.OpenedInstrumentConfiguration.Identity,
                        false);

                    // A null upload result is reported as IDLE, which the switch treats as a
                    // failure.
                    statusCode = uploadResult == null ? StatusCode.IDLE : StatusCode.SUCCEEDED;
                }

                statusCodeHandler:

                switch (statusCode)
                {
                    case StatusCode.SUCCEEDED:
                    case StatusCode.W012:
                        button_connect.Content = Language.IDS__DISCONNECT;
                        button_connect.Background =
                            (System.Windows.Media.Brush)Application.Current.Resources["ColorFailure"];
                        viewModel.IsInstrumentConnected = true;
                        viewModel.SetTabsStatusMessage(string.Format(Language.IDS__UPLOAD_SUCCESS));
                        break;

                    case StatusCode.E106:
                    case StatusCode.W010:
                        ExitCode = ExitCodeType.SUCCESS;
                        break;

                    // Covers I011, a configuration missing from the database, and every search
                    // failure. The opened Identity must be at least 10 characters here, or
                    // Substring throws into ExceptionManager.
                    default:
                        viewModel.ReSearchEnable = true;
                        viewModel.SearchedInstrumentMessage(
                            viewModel.OpenedInstrumentConfiguration != null
                                ? string.Format(Language.I001,
                                    viewModel.OpenedInstrumentConfiguration.Identity.Substring(0, 10) + "...")
                                : Language.I019);
                        break;
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.Manage(exception);
            }
        }
#endif

        /// <summary>
        /// Every long operation sets canUserClose to false. Each of its exit paths must set it
        /// back, or the window cannot be closed.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!canUserClose)
                e.Cancel = true;
        }

#if false // other version (Config, StatusCode, PhysicalInstrument)
        private async Task SearchInstrumentOnSerial()
        {
            // The whole search runs on a thread-pool thread, so everything in this lambda,
            // view-model updates included, runs off the UI thread.
            await Task.Run(() =>
            {
                string message;
                var statusCode = StatusCode.IDLE;

                var opticalCom = Config.GetInstance().SerialCom;

                // Only an empty port name stops the search here. A null name passes and the search
                // runs.
                if (opticalCom != null && opticalCom.Length == 0)
                {
                    statusCode = StatusCode.I019;
                    Log.InfoFormat(Log.I019, $"Baudrate [{Config.Baudrate.ToString()}]");
                    message = string.Format(Language.I019);
                    viewModel.SearchedInstrumentMessage(message);
                    goto statusCodeHandler;
                }

                Log.InfoFormat(Log.I017, $"SERIAL [{opticalCom}]");
                message = string.Format(Language.I017, "SERIAL");
                viewModel.SearchedInstrumentMessage(message);

                statusCode = connectionHelper.SearchInstrument(CommunicationInterfaceType.SERIAL);

                // A session already in progress overrides whatever the search returned. E129 falls
                // into the default branch.
                if (ApplicationModel.Instance.IsConfSessionInProgress == true)
                {
                    statusCode = StatusCode.E129;
                    Log.Error(Log.E129);
                    goto statusCodeHandler;
                }



                statusCodeHandler:

                switch (statusCode)
                {
                    case StatusCode.SUCCEEDED:
                        var identity = PhysicalInstrument.Parameters[0].Value.ToString();
                        if (viewModel.OpenedInstrumentConfiguration != null)
                        {
                            // With a profile open, the connected identity must equal the profile
                            // identity exactly, ordinal and case-sensitive. An empty or whitespace
                            // identity is always a mismatch.
                            if (string.IsNullOrWhiteSpace(identity) ||
                                !identity.Equals(viewModel.OpenedInstrumentConfiguration.Identity))
                            {
                                statusCode = StatusCode.E103;
                                Log.ErrorFormat(
                                    Log.E103,
                                    $@"Identity on physical instrument ""{identity}"" does not match with the opened tab ""{viewModel.OpenedInstrumentConfiguration.Identity}""");
                                message = string.Format(Language.E103);
                                viewModel.SearchedInstrumentMessage(message);
                                // E103 re-enters the switch and lands in default, which replaces
                                // the E103 message just shown with I001 or I019 and re-enables
                                // searching.
                                goto statusCodeHandler;
                            }
                        }

                        // The found list is replaced with a single-element list, never appended
                        // to.
                        viewModel.FoundInstruments = new List<Instrument>() {PhysicalInstrument};
                        viewModel.ReSearchEnable = false;
                        Log.InfoFormat(Log.I018, viewModel.FoundInstruments.Count);
                        message = string.Format(Language.I018, viewModel.FoundInstruments.Count);
                        viewModel.SearchedInstrumentMessage(message);
                        ExitCode = ExitCodeType.SUCCESS;
                        break;

                    // E114 marks a configuration session as in progress and jumps back as I001,
                    // which takes the default branch. Because the flag is now set, the next search
                    // on this path returns E129.
                    case StatusCode.E114:
                        ApplicationModel.Instance.IsConfSessionInProgress = true;
                        statusCode = StatusCode.I001;
                        message = string.Format(Language.I013);
                        viewModel.SearchedInstrumentMessage(message);
                        Log.Error(Log.I001);
                        goto statusCodeHandler;

                    default:
                        viewModel.ReSearchEnable = true;
                        viewModel.SearchedInstrumentMessage(
                            viewModel.OpenedInstrumentConfiguration != null
                                ? string.Format(Language.I001,
                                    viewModel.OpenedInstrumentConfiguration.Identity.Substring(0, 10) + "...")
                                : Language.I019);
                        break;
                }
            });
        }

        private async void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                canUserClose = false;
                if (viewModel.IsInstrumentConnected)
                    ConnectButton_Click(sender, e);

                await SearchInstrumentOnSerial();
                canUserClose = true;
            }
            catch (Exception exception)
            {
                canUserClose = true;
                ExceptionManager.Manage(exception);
            }
        }
        private void ConnectOrUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.SelectedIdentity == null)
                return;

            if (viewModel.SelectedIdentity.RequiresUpdate)
                UpdateFirmwareButton_OnClick(sender, e);
            else
                ConnectButton_Click(sender, e);
        }

        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            canUserClose = false;
            viewModel.IsTransferring = true;
            // Pending changes are undone before anything is checked, even when no instrument is
            // selected.
            homeworks.UndoChanges();

            var selectedInstrument = viewModel.SelectedIdentity;
            if (selectedInstrument == null)
            {
                canUserClose = true;
                return;
            }

            viewModel.ReconnectMode = false;

            // The button panel is docked left from here on, whether or not the connection
            // succeeds.
            DockPanel.SetDock(
                ButtonsDockPanel,
                Dock.Left);

            try
            {
                PhysicalInstrument = selectedInstrument;

                if (PhysicalInstrument == null)
                {
                    Log.ErrorFormat(
                        Log.E016,
                        $@"Identity ""{selectedInstrument.Parameters[0].Value}""");
                    throw new Exception();
                }

                // Cancelling the firmware prompt does not abort. The upload below still runs.
                if (selectedInstrument.RequiresUpdate)
                {
                    var dialog = new MessageWindow(
                        string.Format(Language.MSG__FIRMWARE_UPDATE_REQUIRED, selectedInstrument.Parameters[0].Value),
                        Language.IDS__WARNING,
                        MessageWindow.Buttons.OKCANCEL,
                        MessageWindow.Image.WARNING)
                    { Owner = this };
                    if (dialog.ShowDialog()== true)
                    {
                        UpdateFirmwareButton_OnClick(sender, e);
                        return;
                    }
                }

                if (PhysicalInstrument != null)
                {
                    await UploadConfiguration(PhysicalInstrument);
                }

                ApplicationModel.Instance.CommunicationInterface = Config.GetInstance().ActiveCommunicationInterface;
                ExitCode = ExitCodeType.SUCCESS;
                Log.InfoFormat(Log.NONE,Log.END_CONNECTION);
                canUserClose = true;
                viewModel.IsTransferring = false;
            }
            catch (Exception exception)
            {
                ExceptionManager.Manage(exception);
                canUserClose = true;
                viewModel.IsTransferring = false;
            }
        }

        /// <summary>
        /// Returns true even when the download gives back null, in which case PhysicalInstrument
        /// stays unchanged. Only an exception gives false.
        /// </summary>
        private async Task<bool> ConnectAndOpenConfiguration(Instrument selectedInstrument)
        {
            viewModel.ReconnectMode = false;
            try
            {
                ApplicationModel.Instance.IsConfSessionInProgress = true;

                homeworks.UndoChanges();
                Serilog.Log.ForContext<SectorsManager>().Information(Log.I001);
                var downloadedInstrument = await DownloadButton_Click_2(new Instrument(selectedInstrument));
                if (downloadedInstrument != null)
                {
                    PhysicalInstrument = downloadedInstrument;
                    Serilog.Log.ForContext<SectorsManager>().Information(Log.I004);
                }

                ExitCode = ExitCodeType.SUCCESS;

                return true;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(
                    Log.GENERIC_ERROR_FORMAT,
                    ex.Message);

                ExceptionManager.Manage(ex);
                return false;
            }
        }

        private async void NewButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                canUserClose = false;
                ApplicationModel.Instance.CommunicationInterface = CommunicationInterfaceType.OPEN_FILE;

                var newPhysicalInstrument = new Instrument(WorkingInstrument);

                var opzPopup = new OptionSelectionWindow(newPhysicalInstrument, ApplicationModel.Instance.SelectedOpzs);
                var res = opzPopup.ShowDialog();
                newPhysicalInstrument = opzPopup.Instrument;
                var selectedOptions = opzPopup.SelectedOpzs;

                if (res != true)
                {
                    canUserClose = true;
                    return;
                }

                newPhysicalInstrument.SelectedOpzs.AddRange(selectedOptions.Where(x =>
                    !newPhysicalInstrument.SelectedOpzs.Exists(y => y.Code == x.Code)));

                LogoutButton.IsEnabled = false;
                button_disconnect.IsEnabled = false;

                WorkingInstrument = newPhysicalInstrument;

                (FoundDataGrid.ItemsSource as List<Instrument>)?.Clear();
                button_connect.IsEnabled = false;

                if (WorkingInstrument.IsOffline)
                    Homeworks.PerformAction();

                // Setting this flag sends a later UploadConfiguration down its
                // firmware-configuration branch.
                ApplicationModel.Instance.IsCurrentConfigurationTheFirmwareOne = true;
                // Short-circuits, so a null WorkingInstrument counts as a failed connection and
                // never reaches ConnectAndOpenConfiguration.
                var connectSuccess = WorkingInstrument != null && await ConnectAndOpenConfiguration(WorkingInstrument);

                if (!connectSuccess)
                {
                    LogoutButton.IsEnabled = true;
                    button_disconnect.IsEnabled = true;
                    button_connect.IsEnabled = true;

                    canUserClose = true;
                }
                else
                {
                    viewModel.OpenedInstrumentConfiguration = WorkingInstrument;
                    string information;

                    var warningType = ExtendedConfigs.ShowAlertOnProfileOrFirmwareWarnings;
                    var warningViewModel = new AlertViewModel
                    {
                        WarningType = warningType,
                        FirmwareWarningsText = Language.W064
                    };

                    if (WorkingInstrument.IsOffline)
                    {
                        // Offline, the alert appears only for the All or OnlyFirmware settings.
                        // Online it always appears, with the profile-and-firmware setting.
                        if (warningType == WarningType.All || warningType == WarningType.OnlyFirmware)
                        {
                            var alert = new AlertWindow(warningViewModel);
                            alert.ShowDialog();
                        }

                        information = string.Format(
                            Language.IV019, viewModel.OpenedInstrumentConfiguration.Identity.Substring(0, 10) + "...");
                    }
                    else
                    {
                        warningViewModel.WarningType = ExtendedConfigs.ShowAlertOnProfileAndFirmwareWarnings;
                        var alert = new AlertWindow(warningViewModel);
                        alert.ShowDialog();
                        information = string.Format(
                            Language.IV019, viewModel.OpenedInstrumentConfiguration.Identity.Substring(0, 10) + "...");
                    }

                    button_connect.IsEnabled = true;

                    viewModel.ConnectInformationMessage(information);

                    canUserClose = true;
                }

                // Set on success and on failure alike, so a later serial search returns E129.
                ApplicationModel.Instance.IsConfSessionInProgress = true;
            }
            catch (Exception ex)
            {
                ExceptionManager.Manage(ex);
            }
        }

        private async void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            canUserClose = false;
            ApplicationModel.Instance.IsCurrentConfigurationTheFirmwareOne = false;
            ApplicationModel.Instance.IsNewInstrumentCreation = false;
            ApplicationModel.Instance.CommunicationInterface = CommunicationInterfaceType.OTHER_BAUD_RATE;
            await DownloadButton_Click_2();
        }

        private async void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            canUserClose = false;
            viewModel.IsTransferring = true;

            try
            {
                var selectedInstrument = viewModel.SelectedIdentity;

                var opzPopup =
                    new OptionSelectionWindow(
                        new Instrument(viewModel.OpenedInstrumentConfiguration),
                        ApplicationModel.Instance.SelectedOpzs);
                var res = opzPopup.ShowDialog();
                // The dialog's instrument replaces the opened configuration before the result is
                // checked, so even a cancelled dialog leaves its instrument as the opened profile.
                viewModel.OpenedInstrumentConfiguration = opzPopup.Instrument;
                var selectedOptions = opzPopup.SelectedOpzs;

                if (res != true)
                {
                    canUserClose = true;
                    return;
                }

                viewModel.OpenedInstrumentConfiguration.SelectedOpzs.AddRange(selectedOptions.Where(x =>
                    !viewModel.OpenedInstrumentConfiguration.SelectedOpzs.Exists(y => y.Code == x.Code)));

                // Only an explicit Cancel aborts. A dialog closed without a result lets the upload
                // continue.
                if (selectedInstrument != null && selectedInstrument.Parameters[0].Value
                        .Equals(viewModel.OpenedInstrumentConfiguration.Parameters[0].Value))
                {
                    var dialogMessage = string.Format(Language.IDS__SELECTED_INST_AND_NEW_INST_SAME_ID,
                        viewModel.OpenedInstrumentConfiguration.Identity);

                    // Conferma dalla'utente chiedendo se scrivere 
                    var dialogResult = new MessageWindow(
                        message: dialogMessage,
                        windowTitle: Language.IDS__WARNING,
                        buttonType: MessageWindow.Buttons.OKCANCEL,
                        imageType: MessageWindow.Image.WARNING)
                    {
                        Owner = this
                    }.ShowDialog();
                    if (dialogResult == false)
                    {
                        canUserClose = true;
                        return;
                    }
                }

                Instrument newPhysicalInstrument = null;

                // On an option conflict, OK continues with an instrument built from the opened
                // profile and the physical instrument's options.
                if (selectedInstrument != null &&
                    selectedInstrument.Identity == viewModel.OpenedInstrumentConfiguration.Identity &&
                    !CheckOptionsForWriting(viewModel.OpenedInstrumentConfiguration, selectedInstrument.SelectedOpzs))

                {
                    viewModel.IsTransferring = false;

                    var dialogResult = new MessageWindow(
                        Language.IDS__SE107,
                        Language.IDS__WARNING,
                        MessageWindow.Buttons.OKCANCEL,
                        MessageWindow.Image.WARNING)
                    {
                        Owner = this
                    }.ShowDialog();
                    if (dialogResult == false)
                    {
                        canUserClose = true;
                        return;
                    }

                    canUserClose = true;
                    viewModel.IsTransferring = true;
                    newPhysicalInstrument = new Instrument(
                        viewModel.OpenedInstrumentConfiguration,
                        PhysicalInstrument.SelectedOpzs,
                        true,
                        true);
                }


                if (newPhysicalInstrument == null)
                    newPhysicalInstrument = new Instrument(
                        viewModel.OpenedInstrumentConfiguration);

                UpdateUI(true);

                // A firmware version check runs only when the selected instrument maps
                // FIRMWARE_VERSION to an attribute ID. First() requires a parameter carrying that
                // ID.
                if (selectedInstrument != null && selectedInstrument.AttributeIDs.
                        TryGetValue(FirmwareParameter.FIRMWARE_VERSION, out int firmwareVessionAttributeID))
                {
                    var firmwareVession = selectedInstrument.Parameters.Where(ip => ip.Attribute.ID == (UInt32)firmwareVessionAttributeID).First();

                    // An unparsable version skips the check. Otherwise the upload is refused when
                    // the application version is unknown or older than the instrument's. Example:
                    // instrument 1.6.0 against application 1.5.30 is refused.
                    if (Version.TryParse(firmwareVession.Value, out Version selectedVersion))
                    {
                        if (ApplicationModel.Instance.Version == null || selectedVersion.CompareTo(ApplicationModel.Instance.Version) > 0)
                        {

                            var dialogResult = new MessageWindow(
                                Language.MSG__UPLOADING_OLDER_FIRMWARE_FAIL,
                                Language.IDS__ERROR,
                                MessageWindow.Buttons.OK,
                                MessageWindow.Image.ERROR)
                            {
                                Owner = this
                            }.ShowDialog();

                            viewModel.IsTransferring = false;
                            return;
                        }
                    }
                }

                // Each needed option conversion is confirmed one at a time. Answering No returns
                // before the Clear below, so the pending results stay for the next attempt.
                foreach (var opzResult in ApplicationModel.Instance.NeededOpzResults.Values)
                {
                    var opz = ApplicationModel.Instance.AvailableOpzs.Find(x => x.Code == opzResult.Code);
                    if (opz == null)
                        continue;

                    // Utilizzatore funzione di yes/no 

                    if (opzResult.State == FileState.UsableAndConvertable)
                    {
                        var answer = new MessageWindow(
                            message: string.Format(Language.IDS__CONVERT_OPZ, opzResult.Code,
                                opzResult.MatchedOpz.Replace(Language.IDS__HEADER_OPZ, "")),
                            windowTitle: Language.IDS__WARNING,
                            buttonType: MessageWindow.Buttons.YESNO,
                            imageType: MessageWindow.Image.QUESTION)
                        {
                            Owner = this
                        }.ShowDialog();

                        if (answer == false)
                            return;

                        opz.IsMatched = opzResult.MatchedOpz;
                    }
                    else
                    {
                        // A non-convertible option is marked matched to its own name when an
                        // opened option's IsMatched equals this option's Code.
                        if (viewModel.OpenedInstrumentConfiguration.SelectedOpzs.Exists(c => c.IsMatched == opz.Code))
                            opz.IsMatched = opz.Name;
                    }
                }

                // Cleared only after every prompt has been answered.
                ApplicationModel.Instance.NeededOpzResults.Clear();

                Log.InfoFormat(Log.I025,
                    newPhysicalInstrument.ToString(),
                    newPhysicalInstrument.Identity);

                await Homeworks.PerformAction();
                // Upload configuration
                // Clone the new instrument
                var uploadResult = await UpgradeAndUploadOpenedConfiguration(
                    new Instrument(newPhysicalInstrument),
                    sectorsManager,
                    newPhysicalInstrument.FirmwareId != PhysicalInstrument.FirmwareId,
                    false);

                // Null or a firmware change ends the upload here, before the connected-state UI is
                // set.
                if (uploadResult == null || uploadResult.HaveFirmwareChanged == true)
                    return;


                Log.InfoFormat(Log.I020, newPhysicalInstrument.Identity);


                viewModel.ReconnectMode = false;
                button_connect.Content = Language.IDS__DISCONNECT;
                button_connect.Background = (System.Windows.Media.Brush)Application.Current.Resources["ColorFailure"];
                button_connect.IsEnabled = true;
                LogoutButton.IsEnabled = true;
                button_disconnect.IsEnabled = true;
                viewModel.IsInstrumentConnected = true;
                viewModel.GridSadroVisibility = Visibility.Collapsed;

                if (uploadResult == null)
                {
                    throw new Exception("Upload result was null");
                }
                else if (uploadResult == new UploadResult())
                {
                    Log.WarningFormat(Log.W012);
                    Log.ErrorFormat(Log.I026,Language.IDS__DISCONNECT);
                    viewModel.SetTabsStatusMessage(string.Format(Language.IDS__UPLOAD_IDENTITY_ALREADY_EXIST));
                }
                else
                {
                    Log.ErrorFormat(Log.I026, Language.IDS__DISCONNECT);
                    viewModel.SetTabsStatusMessage(string.Format(Language.IDS__UPLOAD_SUCCESS));
                    Homeworks.PerformAction();
                }

                Serilog.Log.ForContext<SectorsManager>().Information(Log.I003);
            }
            catch (Exception exception)
            {
                ExceptionManager.Manage(exception);
            }
            finally
            {
                canUserClose = true;
            }
        }

        public async Task UploadConfiguration(Instrument selectedInstrument)
        {
            try
            {
                canUserClose = false;

                var newPhysicalInstrument = new Instrument(
                    viewModel.OpenedInstrumentConfiguration);

                Log.InfoFormat(
                    Log.I115,
                    newPhysicalInstrument.ProductCode,
                    newPhysicalInstrument.FirmwareVersion
                );
				viewModel.IsTransferring = true;

                // Both branches upload WorkingInstrument with migrate=true. This one is taken
                // after NewButton_Click sets IsCurrentConfigurationTheFirmwareOne.
                if (ApplicationModel.Instance.IsCurrentConfigurationTheFirmwareOne)
                {
                    Log.InfoFormat(
                        Log.I115,
                        PhysicalInstrument.ProductCode,
                        PhysicalInstrument.FirmwareVersion
                    );
                    var uploadResult = await UpgradeAndUploadOpenedConfiguration(
                        WorkingInstrument,
                        sectorsManager,
                        true,
                        false);

                    if (uploadResult == null || uploadResult.HaveFirmwareChanged == true)
                        return;

                    if (uploadResult == new UploadResult())
                        goto finishOperation;


                    if (uploadResult.AttributesThatHaveBeenNotWritten.Count > 0)
                    {
                        Log.ErrorFormat(
                            Log.GENERIC_ERROR_FORMAT,
                            Language.SE102 + "\n\r\t\t\t" + string.Join("\n\r\t\t\t",
                                uploadResult.AttributesThatHaveBeenNotWritten.Select(x =>
                                    $@"* {x.Item1} : {x.Item2} [{x.Item3}]").ToArray()));
                    }

                    if (uploadResult.AttributesThatHaveBeenOverwritten != null)
                    {
                        Log.DebugFormat(
                            Log.DEBUG_FORMAT,
                            uploadResult.AttributesThatHaveBeenOverwritten.ToString());

                        // Each description-section path is overwritten once, even when several
                        // overwritten attributes share it.
                        foreach (var dsPath in uploadResult.AttributesThatHaveBeenOverwritten.Select(x => x.Item1)
                            .Distinct()
                            .ToList())
                        {
                            sectorsManager.OverwriteDescriptionSection(dsPath, false);
                        }
                    }

                    if (uploadResult.LossesOpz.Count > 0)
                    {
                        Log.DebugFormat(
                            Log.DEBUG_FORMAT, "uploadResult.LossesOpz");

                        Log.Debug("SID the attributes that have been added due to the losses in the opzs");
                        Log.Debug(string.Join(Environment.NewLine, uploadResult.LossesOpz));

                        sectorsManager.Overwrite(uploadResult.LossesOpz);
                    }

                    finishOperation:

                        var message = "";
                        if (uploadResult == new UploadResult() &&
                            opzsChanged == false)
                        {
                            Log.WarningFormat(Log.W012);
                            message = string.Format(Language.IDS__UPLOAD_IDENTITY_ALREADY_EXIST);
                        }
                        else
                        {
                            Log.InfoFormat(Log.I021, newPhysicalInstrument.Identity);
                            message = string.Format(Language.IDS__UPLOAD_SUCCESS);
                        }
                        viewModel.SetTabsStatusMessage(message);

                    button_connect.Background = (System.Windows.Media.Brush)Application.Current.Resources["ColorFailure"];
                        viewModel.IsInstrumentConnected = true;
                }
                else
                {
                    var uploadResult = await UpgradeAndUploadOpenedConfiguration(
                        WorkingInstrument,
                        sectorsManager,
                        true,
                        false);

                    if (uploadResult == null || uploadResult.HaveFirmwareChanged == true)
                        return;

                    if (uploadResult == new UploadResult())
                    {
                        if (opzsChanged == false)
                        {
                            Log.WarningFormat(Log.W012);
                            viewModel.SetTabsStatusMessage(string.Format(Language.IDS__UPLOAD_IDENTITY_ALREADY_EXIST));
                        }
                        else
                        {
                            Log.InfoFormat(Log.I021, newPhysicalInstrument.Identity);
                            viewModel.SetTabsStatusMessage(string.Format(Language.IDS__UPLOAD_SUCCESS));
                        }

                        button_connect.Background = (System.Windows.Media.Brush)Application.Current.Resources["ColorFailure"];
                        viewModel.IsInstrumentConnected = true;
                        return;
                    }
                    
                    // The attributes the connected mode reports as not written are passed to
                    // sectorsManager before the result is logged.
                    var nonWrittenDiagFromFile = ApplicationModel.Instance.ConnectedMode.GetAttributesThatHaveBeenNotWritten();
                    sectorsManager.UpdateNonWrittenAttributes(nonWrittenDiagFromFile);
                    
                    if (uploadResult.AttributesThatHaveBeenNotWritten.Count > 0)
                    {
                        Log.ErrorFormat(
							Log.GENERIC_ERROR_FORMAT,
							Language.SE102 + "\n\r\t\t\t" + string.Join("\n\r\t\t\t",
								uploadResult.AttributesThatHaveBeenNotWritten.Select(x => $@"* {x.Item1} : {x.Item2} [{x.Item3}]").ToArray()));
                    }

                    if (uploadResult.AttributesThatHaveBeenOverwritten != null)
                    {
                        Log.DebugFormat(Log.DEBUG_FORMAT, uploadResult.AttributesThatHaveBeenOverwritten.ToString());

                        foreach (var dsPath in uploadResult.AttributesThatHaveBeenOverwritten.Select(x => x.Item1)
                            .Distinct()
                            .ToList())
                        {
                            sectorsManager.OverwriteDescriptionSection(dsPath, false);
                        }
                    }

                    if (uploadResult.LossesOpz.Count > 0)
                    {
                        Log.Debug("SID the attributes that have been added due to the losses in the opzs");

                        Log.Debug(string.Join(Environment.NewLine, uploadResult.LossesOpz));

                        sectorsManager.Overwrite(uploadResult.LossesOpz);
                    }

                    // Success is reported only when nothing failed and at least one attribute was
                    // written. An upload that wrote nothing is logged as I102.
                    if (uploadResult.AttributesThatHaveBeenNotWritten.Count == 0 &&
                        uploadResult.AttributesThatHaveBeenWritten.Count > 0)
                    {
                        Log.InfoFormat(Log.I021, newPhysicalInstrument.Identity);
                        viewModel.SetTabsStatusMessage(string.Format(Language.IDS__UPLOAD_SUCCESS));
                    }
                    else
                    {
                        Log.ErrorFormat(Log.I102, newPhysicalInstrument.Identity);
                    }

                    Log.InfoFormat(Log.NONE, Log.I026, Language.IDS__DISCONNECT);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.Manage(exception);
            }
        }

        public async Task<UploadResult> UpgradeAndUploadOpenedConfiguration(
            Instrument instrument,
            SectorsManager sectorsManager,
            bool migrate,
            bool overwriteAll)
        {
            try
            {
                #region checking_if_the_physical_meter_is_locked

                Log.InfoFormat("START check if instrument is in lock state.");
                // The application-level interface is nullable and wins when set. Config's
                // interface is only the fallback.
                CommunicationInterfaceType activeInterface = ApplicationModel.Instance.ActiveCommunicationInterface
                    .GetValueOrDefault(Config.GetInstance().ActiveCommunicationInterface);

                // Locked sectors are read on every interface, but the upload is refused only on
                // OPTICAL or SERIAL. They come back in AttributesThatHaveBeenNotWritten, so
                // callers log them as not written, and HaveFirmwareChanged stays unset.
                var lockedSectors = sectorsManager.ConnectedMode.GetLockedSectors();
                if (activeInterface == CommunicationInterfaceType.OPTICAL ||
                    activeInterface == CommunicationInterfaceType.SERIAL)
                {
                    // controll is meter locked
                    if (lockedSectors.Count > 0)
                    {
                        Log.Info("Meter locked.");

                        return new UploadResult()
                        {
                            AttributesThatHaveBeenNotWritten = lockedSectors
                        };
                    }
                }

                Log.Info("END check if instrument is in lock state.");


                #endregion checking_if_the_physical_meter_is_locked

                if (ApplicationModel.Instance.SelectedOpzs == null)
                    ApplicationModel.Instance.SelectedOpzs = new List<Option>();

                {
                    // Options with an empty or null code are dropped, and the rest are reduced to
                    // one per Code, keeping the first one met. Example: [B(idx 2), A(idx 1),
                    // B'(idx 2), ""] becomes [B, A] and then [A, B] after the sort below.
                    var withoutEmptyCodeOpz = instrument.SelectedOpzs.Where(x => !string.IsNullOrEmpty(x.Code));
                    var distinctSelectedOptions = withoutEmptyCodeOpz.GroupBy(n => n.Code);

                    // The chained assignment makes Instrument.SelectedOpzs and
                    // ApplicationModel.SelectedOpzs the same List, so the in-place sort below
                    // reorders both. List.Sort is not stable, so options with equal Index may come
                    // out in any order.
                    ApplicationModel.Instance.Instrument.SelectedOpzs =
                        ApplicationModel.Instance.SelectedOpzs =
                            distinctSelectedOptions.Select(n => n.First()).ToList();
                    ApplicationModel.Instance.Instrument.SelectedOpzs.Sort(
                        (x, y) => x.Index.CompareTo(y.Index));
                    // Each pass clears this collection before writing. Whatever it holds after
                    // UpgradeConfigurationAsync was added since this clear, and that decides the
                    // recursion further down.
                    ApplicationModel.Instance.NeededOpzResults.Clear();

                }

                // The beta gate runs on the deduplicated list and before anything is written. The
                // only signal is a single E121 entry in the not-written list.
                if (!ApplicationModel.Instance.IsBetaEnable &&
                    ApplicationModel.Instance.Instrument.SelectedOpzs.Any(x => x.Code == "M20999"))
                {
                    return new UploadResult()
                    {
                        AttributesThatHaveBeenNotWritten = new List<Tuple<string, string, string>>
                        {
                            new Tuple<string, string, string>("E121", "E121", "Beta mode is not enable")
                        }
                    };
                }

                var writeResult = await homeworks.UpgradeConfigurationAsync(sectorsManager, instrument, migrate);
                // ToList takes a snapshot first, so removing from AvailableOpzs in the loop does
                // not change the sequence being enumerated.
                var toBeRemoved = ApplicationModel.Instance.AvailableOpzs.Where(x => string.IsNullOrEmpty(x.Code)).ToList();

                foreach (var option in toBeRemoved)
                {
                    ApplicationModel.Instance.AvailableOpzs.Remove(option);
                }

                // A firmware change returns before the option-loss overwrite below. Every caller
                // treats HaveFirmwareChanged == true as the point to stop.
                if (writeResult.HaveFirmwareChanged == true)
                {
                    return writeResult;
                }

                #region check_if_changed_feature_requires_firmware_update_needed_to_flash_the_instrument

                // from UpdateCommand
                if (migrate == true && writeResult.RequiresFeatureUpdate == true)
                {
                    string message = string.Format(Language.MSG__ADDING_FEATURE_REQUIRE_PERFORM_FULL_UPDATE,
                        PhysicalInstrument.Features.Find(x => x.Code == "FW-READY").Title);

                    var dialog = new MessageWindow(
                        message,
                        Language.IDS__INFORMATION,
                        MessageWindow.Buttons.OKCANCEL,
                        MessageWindow.Image.INFORMATION)
                    { Owner = this };

                    viewModel.IsTransferring = false;
                    if (dialog.ShowDialog() == true)
                    {
                        UpdateFirmwareButton_OnClick(null, null);
                    }

                    return null;
                }

                #endregion check_if_changed_feature_requires_firmware_update_needed_to_flash_the_instrument


                if (writeResult.LossesOpz.Count > 0)
                {
                    Log.Debug("SID the attributes that have been added due to the losses in the opzs");
                    Log.Debug(string.Join(Environment.NewLine, writeResult.LossesOpz));

                    sectorsManager.Overwrite(writeResult.LossesOpz);
                }

                // Three outcomes. For the firmware configuration with nothing left to convert, the
                // write result returns as is. If conversions are pending, the method runs again on
                // WorkingInstrument with migrate=true and passes on null or a firmware change from
                // that run. Otherwise the write result returns.
                if (ApplicationModel.Instance.IsCurrentConfigurationTheFirmwareOne &&
                    ApplicationModel.Instance.NeededOpzResults.Count == 0)
                    return writeResult;
                else if (ApplicationModel.Instance.NeededOpzResults.Count != 0)
                {
                    // The nested call repeats the lock check, the option normalisation and the
                    // write. It returns the outer writeResult, not its own, unless the nested one
                    // signals a stop.
                    var uploadResult = await UpgradeAndUploadOpenedConfiguration(
                        WorkingInstrument,
                        sectorsManager,
                        true,
                        false);

                    if (uploadResult == null || uploadResult.HaveFirmwareChanged == true)
                        return null;
                    return writeResult;
                }
                else
                    return writeResult;
            }
            catch (WriteConfigurationException ex)
            {
                Log.ErrorFormat(
                    Log.GENERIC_ERROR_FORMAT, ex.Message);

                viewModel.IsTransferring = false;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(
                    Log.GENERIC_ERROR_FORMAT, ex.Message);

                viewModel.IsTransferring = false;
                await Wait.Until(() => canUserClose == false && viewModel.IsTransferring == false);
            }
            finally
            {
                // This runs after every return, including successful ones, so the transfer flag is
                // always false when this method ends. Callers that keep transferring must set it
                // again.
                viewModel.IsTransferring = false;
                viewModel.GridSadroVisibility = Visibility.Collapsed;
            }

            // Reached only after one of the catches above. Null tells every caller to stop.
            return null;
        }
#endif

        /// <summary>
        ///     This method checks if the option currently on the read instrument
        ///     allow the connection. Actually in case of conflict we may proceed
        ///     and let the user decide whether keeping the current configuration
        ///     or remove it from the current profile.
        /// </summary>
        /// <param name="openedInstrumentConfiguration"></param>
        /// <param name="connectedOptions"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckOptionsForWriting(Instrument openedInstrumentConfiguration, List<Option> connectedOptions)
        {
            var selectedOptions = openedInstrumentConfiguration.SelectedOpzs;

            // An option counts as a conflict when it is on only one side, using whatever equality
            // Option defines. Example: profile {A, B} and instrument {B, C} give {A} ∪ {C}, so the
            // method returns false. A is listed as only on the profile and C as missing from it.
            // Except also collapses duplicates, so the same option listed twice on one side is not
            // a conflict.
            if (Enumerable.Union(Enumerable.Except(selectedOptions, connectedOptions),
                        Enumerable.Except(connectedOptions, selectedOptions))
                    .ToList()
                    .Count != 0)
            {
                var logMessage = Warnings.E067 + Environment.NewLine + Environment.NewLine;
                var optMessage = Warnings.E067 + Environment.NewLine + Environment.NewLine;

                if (Enumerable.Except(selectedOptions, connectedOptions).Any())
                {
                    logMessage += Warnings.E068 + Environment.NewLine;
                    optMessage += Warnings.E068 + Environment.NewLine;

                    Enumerable.Except(selectedOptions, connectedOptions)
                        .ToList()
                        .ForEach(x =>
                        {
                            logMessage += $@"[{x.Id}] {x.DisplayName} / ";
                            optMessage += $"• {x.DisplayName} [{x.Id}]\n";
                        });
                }

                if (Enumerable.Except(connectedOptions, selectedOptions).Any())
                {
                    logMessage += Warnings.E069 + Environment.NewLine;
                    optMessage += Warnings.E069 + Environment.NewLine;

                    Enumerable.Except(connectedOptions, selectedOptions)
                        .ToList()
                        .ForEach(x =>
                        {
                            logMessage += $@"[{x.Id}] {x.DisplayName} / ";
                            optMessage += $"• {x.DisplayName} [{x.Id}]\n";
                        });
                }

                Serilog.Log.ForContext<ConnectionWindow>().Warning(logMessage);
                IMUtilities.ShowMessageError(optMessage);

                // The mismatch has already been logged and shown to the user at this point.
                // Callers only decide whether to stop or ask for confirmation.
                return false;
            }

            return true;
        }
        
#if false // other version (Config, StatusCode, PhysicalInstrument)
        private async void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ReconnectMode = true;
            viewModel.SetTabsStatusMessage(string.Format(Language.IV004));
            button_connect.Content = Language.IDS__CONNECT;
            button_connect.Background = (System.Windows.Media.Brush)Application.Current.Resources["LogoPink"];
            viewModel.IsInstrumentConnected = false;

            Log.InfoFormat(Log.NONE, Log.I026, Language.IDS__DISCONNECT);

            LogoutButton.IsEnabled = true;
            button_disconnect.IsEnabled = true;
            viewModel.IsTransferring = true;
            
            // The move to ADS1 is awaited while the window can still be closed. The close lock
            // starts only for the search wait that follows.
            await ApplicationModel.Instance.Communication.MoveToADS1();
            
            canUserClose = false;

            await Homeworks.PerformSearchWaitingAction();
            canUserClose = true;
            viewModel.IsTransferring = false;

            // Secure write is switched off and the physical instrument is forgotten, so the next
            // connection starts from SERIAL with no carried-over state.
            secureWrite.IsChecked = false;
            ApplicationModel.Instance.IsSecureWriteEnable = false;
            PhysicalInstrument = null;
            Config.GetInstance().ActiveCommunicationInterface = CommunicationInterfaceType.SERIAL;
            canUserClose = true;
        }

        private async void UpdateFirmwareButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                viewModel.IsTransferring = true;
                canUserClose = false;

                if (ApplicationModel.Instance.Version < new Version(1, 5, 30, 0))
                {
                    try
                    {
                        bool fwResult = PhysicalInstrument.Features.Exists(x => x.Code == "FW-READY");
                        if (!fwResult)
                        {
                            string featureMessage = string.Format(Language.MSG__ADDING_FEATURE_REQUIRE_PERFORM_FULL_UPDATE, "FW-READY");
                            var dialog = new MessageWindow(
                                featureMessage,
                                Language.IDS__INFORMATION,
                                MessageWindow.Buttons.OKCANCEL,
                                MessageWindow.Image.INFORMATION)
                            { Owner = this };

                            viewModel.IsTransferring = false;
                            // Only an explicit Cancel stops here. OK or a dialog closed without a
                            // result continues into the update.
                            if (dialog.ShowDialog() == false)
                            {
                                return;
                            }
                        }

                        ApplicationModel.Instance.UpdateFW = true;
                        Config.GetInstance().ActiveCommunicationInterface = CommunicationInterfaceType.SERIAL;
                        ApplicationModel.Instance.CommunicationInterface = CommunicationInterfaceType.SERIAL;
                        ApplicationModel.Instance.ReSearchArm = true;
                        var checkUnlockPassword = passwordHelper.CheckUnlockPassword();

                        Log.InfoFormat(Log.NONE, Log.I109, checkUnlockPassword.ToString());

                        // The firmware-update connection uses the unlock password checked above. A
                        // failure throws into the inner catch, which reports through
                        // ExceptionManager.
                        if (connectionHelper.Connect(
                                configCommunication: CommunicationInterfaceType.SERIAL,
                                firmwareUpdate: true,
                                unlockPassword: checkUnlockPassword) != StatusCode.SUCCEEDED)
                        {
                            throw new Exception("Connection not established");
                        }

                        var fwresult = new FlashingChoice();
                        fwresult.Owner = this;
                        if (fwresult.ShowDialog() == false)
                        {
                            return;
                        }

                        var updateModeCode = fwresult.UpdateMode;

                        // close boot
                        var statusCode = connectionHelper.CloseBootloader();
                        Log.InfoFormat(Log.I112, statusCode.ToString());
                        if (statusCode != StatusCode.SUCCEEDED)
                        {
                            return;
                        }
                        // Capsule mode also needs a reset, a fresh connection and a write of UINT
                        // 1 to the DS0 address the parser gives for register 17. Each step must
                        // succeed before the next.
                        if (updateModeCode == UpdateMode.Capsule)
                        {
                            statusCode = connectionHelper.CloseBootloaderWithReset();
                            Log.InfoFormat(Log.I113, statusCode.ToString());
                            if (statusCode != StatusCode.SUCCEEDED)
                            {
                                return;
                            }

                            statusCode = connectionHelper.Connect();
                            Log.InfoFormat(Log.I114, statusCode.ToString());
                            if (statusCode != StatusCode.SUCCEEDED)
                            {
                                return;
                            }

                            //  Reset FW
                            ushort newFWGenetarionAddr = parser.GetRegisterAddress(Sector.DS0, 17);
                            connectionHelper.Write(
                                Sector.DS0,
                                0,
                                newFWGenetarionAddr,
                                Types.UINT,
                                1);


                        }

                        // Group 2 is the alphanumeric run after the last underscore that follows
                        // "v" and a digit, because ".*" is greedy. Example: "v1.2_B_rel.bin" gives
                        // group 1 "1.2_B" and group 2 "rel".
                        var versionMatch = new Regex(@"v([0-9].*)_([a-zA-Z0-9]*)").Match(fwresult.ComboBoxFW);

                        Log.InfoFormat(Log.I117, updateModeCode.ToString());
                        // For a mode that is neither DS0 nor Capsule, nothing is written.
                        // statusCode still holds SUCCEEDED from closing the bootloader, so the
                        // success branch below runs.
                        if (updateModeCode == UpdateMode.DS0)
                            statusCode = connectionHelper.WriteFirmware(fwresult.ComboBoxFW, versionMatch.Groups[2].Value);
                        else if (updateModeCode == UpdateMode.Capsule)
                            statusCode = connectionHelper.WriteFirmwareCapsule(fwresult.ComboBoxFW, versionMatch.Groups[2].Value);


                        var message = "";
                        if (statusCode == StatusCode.SUCCEEDED)
                        {
                            message = "Uploading new flash succeded.";
                            Log.InfoFormat(Log.NONE, Log.I110, Language.IDS__DISCONNECT);
                            ApplicationModel.Instance.UpdateFW = false;
                            button_connect.Content = Language.IDS__DISCONNECT;
                            button_connect.Background = (System.Windows.Media.Brush)Application.Current.Resources["ColorFailure"];
                            viewModel.IsInstrumentConnected = true;

                            // manage reset
                            message += " Closing Bootloader...";
                            Log.InfoFormat(Log.DEBUG_FORMAT, message);
                            statusCode = connectionHelper.CloseBootloaderWithReset();
                            if (statusCode != StatusCode.SUCCEEDED)
                            {
                                message += " Closing Bootloader failed.";
                                Log.ErrorFormat(Log.E122);
                                viewModel.SetTabsStatusMessage(message);
                            }
                            await Task.Delay(1000);
                            message += " Searchin new firware...";
                            Log.InfoFormat(Log.DEBUG_FORMAT, message);
                            try
                            {
                                await SearchInstrumentOnSerial();
                            }
                            catch (Exception)
                            {
                                DisconnectionProcedure();
                            }
                            message += " New firware found.";
                            Log.InfoFormat(Log.DEBUG_FORMAT,message);
                            viewModel.SetTabsStatusMessage(message);
                        }
                        else
                        {
                            message = $"Uploading new flash not success, response {statusCode.ToString()}.";
                            DisconnectButton_Click(null, null);
                            Log.ErrorFormat(Log.E123);
                            viewModel.SetTabsStatusMessage(message);
                        }

                    }
                    catch (Exception exception)
                    {
                        ExceptionManager.Manage(exception);
                    }
                }
                else
                {
                    // This is the file name suggested in the open dialog. Dots are removed from
                    // ProtocolVersion and the program number is padded to three digits. Example:
                    // product P, protocol "1.2", applicativo "3", firmware F, year Y, prog 7 give
                    // "Firmware_P_123_F_S11706-20-Y-007.zip".
                    string fileTitle =
                        string.Format(
                            "Firmware_{0}_{1}_{2}_S11706-20-{3}-{4:000}.zip",
                            PhysicalInstrument.ProductCode,
                            PhysicalInstrument.ProtocolVersion.Replace(".", "") + PhysicalInstrument.ApplicativoVersion,
                            PhysicalInstrument.FirmwareVersion,
                            PhysicalInstrument.FirmwareYear,
                            PhysicalInstrument.FirmwareProg);

                    var file = FileExplorer.OpenFileDialog(
                        Language.IDS__FW_UPDATE_OPEN_FILE,
                        fileTitle,
                        Application.Current.MainWindow);

                    // With no file chosen, an error is shown and the method returns. The finally
                    // block still resets the close lock and the flags.
                    if (file == null)
                    {
                        viewModel.IsTransferring = false;

                        var result = new MessageWindow(
                            string.Format("CMIM Protocol file not found / not selected"),
                            Language.IDS__ERROR,
                            MessageWindow.Buttons.OKCANCEL,
                            MessageWindow.Image.ERROR)
                        {
                            Owner = this
                        }.ShowDialog();

                        return;
                    }

                    var firmwareUpdater = new FirmwareUpdater(file.FullName);

                    if (firmwareUpdater.ShowDialog() == true)
                    {
                        viewModel.IsTransferring = true;
                        viewModel.SetTabsStatusMessage(string.Format(Language.IDS__FW_UPDATE_SUCCESS));
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.Manage(exception);
            }
            finally
            {
                // Runs on every exit path, so the window can always be closed again once the
                // update ends or fails.
                canUserClose = true;
                ApplicationModel.Instance.UpdateFW = false;
                viewModel.IsTransferring = false;
            }
        }

        private async void EraseButton_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.IsTransferring = true;
            canUserClose = false;

            var result = await connectionHelper.Erase();
            // A failed erase only shows a warning. The flags below are reset either way.
            if (result != StatusCode.SUCCEEDED)
            {

                var dialogResult = new MessageWindow(
                    "Erase instrument returned a failure",
                    Language.IDS__WARNING,
                    MessageWindow.Buttons.OK,
                    MessageWindow.Image.WARNING) { Owner = this }.ShowDialog();

            }
            viewModel.IsTransferring = false;
            canUserClose = true;
            ApplicationModel.Instance.UpdateFW = false;
        }

        private async void SaveFileButton_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.IsTransferring = true;
            canUserClose = false;

            // Both fields must parse as integers, or the save is skipped without a message. No
            // range check is done here. Example: "10" and "4" call Save(10, 4).
            if (!int.TryParse(SaveFromSector.Text, out int sector))
                goto exit;
            if (!int.TryParse(SaveNOfSectors.Text, out int nroSectors))
                goto exit;

            await connectionHelper.Save(sector, nroSectors);

            exit:
            viewModel.IsTransferring = false;
            canUserClose = true;
            ApplicationModel.Instance.UpdateFW = false;
        }
#endif

        /// <summary>
        /// Starting a transfer resets both progress bars and blocks closing. Passing false releases
        /// the window.
        /// </summary>
        private void UpdateUI(bool downloading)
        {
            viewModel.CurrentProgress = 0;
            viewModel.CurrentMinorProgress = 0;
            viewModel.IsTransferring = downloading;
            canUserClose = !downloading;
        }

        public ExitCodeType ExitCode { get; set; }
    }
}
