using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using InstrumentManager.Configurations;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.ProfileDb;
using InstrumentManager.Properties;
using InstrumentManager.UControls;
using Microsoft.Win32;

namespace InstrumentManager.Windows
{
    public partial class MainWindow : Window
    {
        #region attributes

        private readonly ConfigurationsHelper configurationsHelper;
        private readonly ParameterHelper parameterHelper = new ParameterHelper();
        private readonly PasswordHelper passwordHelper = PasswordHelper.Instance;
        private readonly SectorsManager sectorsManager = new SectorsManager();
        private readonly ConnectionTimers timers = ConnectionTimers.Instance;
        private readonly ApplicationModel model = ApplicationModel.Instance;
        private readonly Homeworks homeworks = new Homeworks();
        private readonly PasswordHelper pwdHelper = PasswordHelper.Instance;
        private readonly Parser parser = new Parser();
        private readonly ModbusHelper modbusHelper = new ModbusHelper();

        #endregion
        #region methods

        public MainWindow()
        {
            InitializeComponent();

            DataContext = model;
            // The helper is shared with the model. It is assigned here because the field is
            // readonly.
            configurationsHelper = model.configurationHelper;
            model.configurationsDao.RetrieveConfigurations();
            // The Help menu appears only when a manual PDF path is found.
            HelpMenu.Visibility = IMUtilities.GetManualPdfPath() != null ? Visibility.Visible : Visibility.Collapsed;
            FooterLabel.Visibility = !string.IsNullOrEmpty(model.CustomFooter) ? Visibility.Visible : Visibility.Collapsed;

            #region DLL
            // A missing rule class is reported, but the window still opens.
            if (model.DLLRuleClass == null) { IMUtilities.ShowMessageError(Warnings.E002); }
            #endregion

            #region File menu item binding action

            // Keyboard shortcuts route to the same handlers as the menu items. Ctrl+K toggles the
            // connection.
            RoutedCommand newCmd = new RoutedCommand();
            newCmd.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(newCmd, NewMenuItem_Click));

            RoutedCommand connectCmd = new RoutedCommand();
            connectCmd.InputGestures.Add(new KeyGesture(Key.K, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(connectCmd, HandleNewConnection));

            RoutedCommand loadCmd = new RoutedCommand();
            loadCmd.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(loadCmd, OpenMenu_Click));

            RoutedCommand saveCmd = new RoutedCommand();
            saveCmd.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(saveCmd, SaveMenu_Click));

            RoutedCommand updateCmd = new RoutedCommand();
            updateCmd.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(updateCmd, ConnectButton_Click));

            RoutedCommand restoreCmd = new RoutedCommand();
            restoreCmd.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(restoreCmd, RestoreInstrumentMenuItem_Click));

            RoutedCommand authenticateCmd = new RoutedCommand();
            authenticateCmd.InputGestures.Add(new KeyGesture(Key.U, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(authenticateCmd, AuthenticateMenu_Click));

            RoutedCommand printCmd = new RoutedCommand();
            printCmd.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(printCmd, PrintMenu_Click));

            #endregion
        }


        #region File menu methods

        private async void NewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowNewInstrumentWindow();
#if false // other version (IoModel); New is MainWindow.Startup.cs's ShowNewInstrumentWindow
            // Every other path returns, so the dialog is shown again only when a required serial
            // number is missing.
            while (true)
            {
                model.NewInstrument = new NewInstrumetWindow();
                if (model.NewInstrument.ShowDialog() == true)
                {
                    // The dialog was accepted without a file, so the method stops instead of
                    // showing the dialog again.
                    if (model.NewInstrument.SelectedFile == null) { IMUtilities.ShowMessageError(Warnings.E046); return; }
                    try
                    {
                        XElement root = parser.LoadSpecifications(model.NewInstrument.SelectedFile);
                        definitionOpening openingParams = parser.DefinitionOpening(root);
                        if (parser.ValidateConfigurationFile(root, model.DLLRuleClass))
                        {
                            // Up to two connection attempts are made while the definition needs a
                            // serial number and none has been read yet.
                            for (int i = 0; i < 2; i++) { if (model.SerialNum == null && openingParams.hasSerialNumber) { ConnectMenu_Click(null, null); } }
                            // Still no serial number, so the warning is shown and the loop reopens
                            // the new-instrument dialog. This is the only path that repeats.
                            if (model.SerialNum == null && openingParams.hasSerialNumber) { IMUtilities.ShowMessageError(Warnings.I003); continue; }
                            IoModel io = new IoModel()
                            {
                                sectorNumberList = parser.LoadSectorNumbers(root),
                                groupParameters = parser.LoadGroupsParameters(root),
                                modbus = parser.LoadModbus(root),
                                sectorEepromBackup = new List<byte[]>(),
                            };
                            // The io model is built first because LoadOpeningParam needs
                            // io.NumAddresses.
                            model.OpenedInstrument = new ModelInstrument(new InstrDefinition(parser.LoadOpeningParam(root, io.NumAddresses),
                                parser.LoadCalibrations(root,false), parser.LoadCommands(root), parser.LoadToolTipMessages(root), parser.LoadProgram(root)), io);
                            // A new configuration starts on the calibration set the definition
                            // selects.
                            model.OpenedInstrument.Conf.CalibrationSet = model.OpenedInstrument.Definition.Calibration.CalibSelect;
                            await parameterHelper.ReadFromNew();
                        }
                        // A file that fails validation leaves the current state unchanged.
                        return;
                    }
                    catch (Exception ex2)
                    {
                        // ApplicationException messages are shown as they are. Any other failure
                        // shows the generic E028 message.
                        if (ex2 is ApplicationException) { IMUtilities.ShowMessageError(ex2.Message); }
                        else { IMUtilities.ShowMessageError(Warnings.E028); }
                        return;
                    }
                }
                return;
            }
#endif
        }

#if false // other version (Communicator, ConfigurationFile); Connect and Open are MainWindow.Connection.cs's and MainWindow.Files.cs's
        private async void ConnectMenu_Click(object sender, RoutedEventArgs e)
        {
            // The same handler serves connect and disconnect. A disabled ToolboxConnect means a
            // connection is active, so the click disconnects.
            if (!ToolboxConnect.IsEnabled)
            {
                // DISCONNECT
                try
                {
                    model.Communicator.Connected = false;
                }
                catch (Exception ex)
                {
                    IMUtilities.ShowMessageError(ex.Message);
                    // The flag is set again after the error so the toolbox still moves to the
                    // disconnected state.
                    model.Communicator.Connected = false;
                }
                ToolboxDisconnect();
                return;
            }

            // CONNECT
            ConnectionOperationReturn result;
            // The loop repeats only on Retry. Incomplete and Abort both reset the toolbox.
            do
            {
                result = await Connecting();
                switch (result)
                {
                    case ConnectionOperationReturn.Incomplete: ToolboxDisconnect(); break;
                    case ConnectionOperationReturn.Success:
                        // The identification check runs only with an open instrument, a working
                        // message queue and the UID check left enabled in settings.
                        if (model.OpenedInstrument != null && model.MsgQueueOK && !model.ConfigurationSettings.DoNotCheckUID)
                            CompareIdentification();
                        model.DashBoardSyncExpired = false;
                        break;
                    case ConnectionOperationReturn.Retry: break;
                    case ConnectionOperationReturn.Abort: ToolboxDisconnect(); break;
                }
            } while (result == ConnectionOperationReturn.Retry);
        }

        private void LoadLocalConfigurationMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!(bool)GetType().GetProperty(Module.rj<string>(-1882409188)).GetValue(this)) { } else return;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = Messages.Open;
            ofd.Filter = Module.rg<string>(-402812615);

            Nullable<bool> dialogResult = ofd.ShowDialog();
            if (dialogResult == false) { return; }
            string file = ofd.FileName;
            string data = File.ReadAllText(file, System.Text.Encoding.UTF8);
            int profileId;
            // A file with this ending is a wrapper that carries its own profile id. Any other file
            // is a raw stream, and the user picks the profile.
            if (data.EndsWith(Module.rg<string>(-2016595709)))
            {
                ConfigurationFile cf = JSONTypedSerializator.Deseserialize<ConfigurationFile>(data);
                profileId = cf.ProfileId;
                data = cf.Data;
            }
            else
            {
                ConfigurationReadStream cs = new ConfigurationReadStream(data);
                cs.GetUint();
                // The header and the type and sector table are read to move the stream past them;
                // none of these values are kept.
                int version = (int)cs.GetUint();
                cs.GetByte();
                int numTypes = (int)cs.GetUint();

                for (int i = 0; i < numTypes; i++)
                {
                    string typeFullName = cs.GetString();
                    int numSectors = (int)cs.GetUint();
                    uint[] sectors = new uint[numSectors];
                    for (int s = 0; s < numSectors; s++)
                        sectors[s] = cs.GetUint();
                }
                cs.Refresh();

                string pwd = cs.GetString();
                // The password stored in the file is registered as a candidate for later
                // authentication.
                PasswordHelper.Instance.AddPossiblePassword(pwd);

                // The timestamp is read with the other byte order setting.
                cs.SetByteOrder(false);
                long seconds = (long)cs.GetULong();
                cs.Refresh();
                // The unsigned value is cast to long, so values above long.MaxValue become
                // negative. For example, 2^63 becomes -2^63, which gives DateTime.MinValue.
                DateTime date = seconds < 0 ? DateTime.MinValue : Ext.DateTimeExtension.FromUnixTime(seconds);
                // Without a valid date, no name is proposed in the dialog.
                string name = date == DateTime.MinValue ? null : date.ToString(Module.rl<string>(-539562925));

                List<Profiles> profiles = model.configurationsDao.GetValidProfiles();
                Canvas schema = new Canvas(), scalableSchemas = new Canvas();
                DateTime modelDate;
                ProfilesSelectionWindow pw = new ProfilesSelectionWindow(new NewConfWindow(true) { ConfName = name }, profiles, schema, scalableSchemas, out modelDate);
                pw.Owner = this;
                // Cancelling here returns before anything is closed, so the open instrument stays
                // intact.
                if ((bool)pw.ShowDialog())
                    profileId = pw.ProfileId;
                else
                    return;
            }

            // The current configuration and instrument are closed only after the file is read and
            // a profile is known.
            model.ActiveConfiguration = null;
            CloseInstrument();
            // The data ending decides between a restore-task XML and a binary configuration.
            if (data.EndsWith(Module.ri<string>(1101018131)))
            {
                try
                {
                    parser.ParseRestoreTaskXML(data);
                }
                catch (Exception ex)
                {
                    if (ex is ApplicationException) { IMUtilities.ShowMessageError(ex.Message); return; }
                    else { IMUtilities.ShowMessageError(Warnings.E028); return; }
                }
            }
            else
            {
                RetrieveConfBin(data, profileId);
            }
        }
#endif

        /// <summary>
        /// Returns false only when the user cancels. It returns true with no instrument open, with
        /// no changes, after Don't Save, and after Save.
        /// </summary>
        private bool CheckAndSaveWorkingConfiguration()
        {
            if (model.OpenedInstrument != null)
            {
                if (parameterHelper.HasSomeValueChanged())
                {
                    MessageBoxResult result = IMUtilities.ShowMessage(Warnings.I061, Messages.Save, Messages.Save, Messages.DontSave, Messages.Cancel, MessageBoxImage.None, MessageBoxResult.Yes);
                    if (result == MessageBoxResult.Cancel)
                    { return false; /* Cancel operation. */ }
                    else if (result == MessageBoxResult.Yes)
                        SaveConfiguration(false);
                }
            }
            return true;
        }

        /// <summary>
        /// The real-time sync expiry is refreshed even when SaveConfiguration returns without
        /// saving.
        /// </summary>
        private void SaveMenu_Click(object sender, RoutedEventArgs e) { SaveConfiguration(false); model.RefreshRealTimeSyncExpired(); }

        private void SaveAsMenu_Click(object sender, RoutedEventArgs e) { SaveConfiguration(true); model.RefreshRealTimeSyncExpired(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveConfiguration(bool createNew)
        {
            if (model.OpenedInstrument == null) { return; }
            // Parameter errors stop the save before any dialog opens.
            if (!parameterHelper.VerifyAndShowParamErrors()) { return; }

            InstrumentManager.Models.Configuration confHeader;
            long profileId;

            // Save As and a configuration never saved before both ask for a name. Otherwise the
            // existing record is overwritten after confirmation.
            if (createNew || !model.IsConfigurationSaved)
            {
                // First save will always open the dialog to get de name and notes from the configuration.
                string confName, confNotes;
                bool found;
                // The dialog repeats until the name is unused within the chosen profile. The same
                // name may exist under another profile.
                do
                {
                    NewConfWindow dialog = new NewConfWindow(null);
                    dialog.Owner = this;
                    if (dialog.ShowDialog() != true) { return; }

                    profileId = dialog.ProfileId;
                    confName = dialog.ConfName;
                    confNotes = dialog.ConfNotes;

                    // Check for profile.
                    found = false;
                    using (var ctx = new ProfileContext())
                    {
                        if (ctx.Configurations.Any(q => q.Name == confName && q.ProfileId == profileId))
                        {
                            found = true;
                            IMUtilities.ShowMessageError(string.Format(Warnings.E025, confName, ctx.Profiles.First(p => p.Id == profileId).Name));
                        }
                    }
                } while (found);

                confHeader = new InstrumentManager.Models.Configuration();
                confHeader.ConfName = confName;
                confHeader.ConfNotes = confNotes;
            }
            else
            {
                // Update will show an overwrite confirmation message.
                if (IMUtilities.ShowMessage(string.Format(Warnings.I033, model.ActiveConfiguration.ConfName + model.ActiveConfiguration.ConfNotesBraced), Warnings.I015, Messages.Overwrite, Messages.Cancel) != MessageBoxResult.Yes) { return; }
                // An overwrite keeps the existing header and its profile.
                confHeader = model.ActiveConfiguration;
                profileId = confHeader.ConfProfile.ProfileId;
            }

            // A null result means the save failed. The active configuration is replaced only on
            // success.
            InstrumentManager.Models.Configuration newConfHeader = configurationsHelper.SaveConfiguration(model.OpenedInstrument, confHeader, profileId);
            if (newConfHeader != null)
            {
                model.ActiveConfiguration = newConfHeader;
                IMUtilities.ShowMessage(Warnings.I020, "", null, null, null, MessageBoxImage.None, MessageBoxResult.None);
            }
            else
            {
                IMUtilities.ShowMessageError(Warnings.E019);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportMenu_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog;
            if (model.OpenedInstrument == null) { return; }
            // The default file name joins seven parts: the instrument name, the firmware and
            // program message with a fixed substring removed, separators and the current
            // timestamp.
            string[] fileNameElements = new string[7] { model.OpenedInstrument.Name, Module.rh<string>(-2119433533), model.OpenedInstrument.SelectedFirmware.Replace(Module.rk<string>(-712153044), string.Empty), Module.rg<string>(1153252475), model.OpenedInstrument.SelectedProgramMessage.Replace(Module.rj<string>(-2125805846), string.Empty), Module.rj<string>(-600595764), DateTime.Now.ToString(Module.rk<string>(42907673)) };
            string fileName = string.Concat(fileNameElements);
            saveFileDialog = new SaveFileDialog
            {
                RestoreDirectory = true,
                Title = Messages.Save,
                DefaultExt = Module.rj<string>(-1428506000),
                Filter = Module.rg<string>(845807145),
                FileName = fileName
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                string filePath = saveFileDialog.FileName;
                if (configurationsHelper.ExportConfiguration(model.OpenedInstrument, filePath)) { IMUtilities.ShowMessage(Warnings.I020, "", null, null, null, MessageBoxImage.None, MessageBoxResult.None); } else { IMUtilities.ShowMessageError(Warnings.E056); }
            }
        }

        private void PrintMenu_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty parameter list prints nothing and shows the empty notice.
            if (parameterHelper.ParameterList != null)
            {
                if (parameterHelper.ParameterList.Count != 0)
                {
                    // A missing configuration or ConfId 0 means nothing is stored in the database,
                    // so only the tabs are printed.
                    if (model.ActiveConfiguration == null || model.ActiveConfiguration.ConfId == 0)
                        Printer.PrintCurrentConfiguration(new PrintConfigurationHelper(model.OpenedInstrument.Tabs));
                    else
                        Printer.PrintCurrentConfiguration(new PrintConfigurationHelper(model.ActiveConfiguration, model.OpenedInstrument.Tabs));
                    return;
                }
            }
            IMUtilities.ShowMessage(Messages.Print_Empty, "", null, null, null, MessageBoxImage.None, MessageBoxResult.None);
        }

        #endregion

        #region Commands menu

        private void SettingsMenu_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow sw = new SettingsWindow();
            sw.Owner = this;
            sw.ShowDialog();
        }

        private void PortSettingsMenu_Click(object sender, RoutedEventArgs e)
        {
            PortSettingsWindow psw = new PortSettingsWindow();
            psw.Owner = this;
            psw.ShowDialog();
        }

        #endregion

        #region New Connection screen methods

        private async Task ConnectionAsyncTimer_Tick()
        {
            await SetInstrumentCommunicationReset();
#if false // other version (RTData); the tick probes the link (MainWindow.Connection.cs)
            // When communication is not allowed, the status shows no data, and only while the
            // status is visible.
            if (model.CommunicationAllowed)
                await ReadModbusRealtime();
            else if (model.ShowConnectionStatus is true)
            {
                RTData.StatusData.SetNoData();
            }
#endif
        }

        #endregion

        #endregion

        #region Multi Channel
        private async void MultichannelMenu_Click(object sender, RoutedEventArgs e)
        {
            ShowMultichannelWindow();
#if false // other version (RTData); MainWindow.Startup.cs opens the multichannel window
            await RTData.ReadDashboard(false, 0);

            // ItemsSource must be cleared before Items.Clear, because WPF throws
            // InvalidOperationException when Items is changed while ItemsSource is set.
            mainTab.ItemsSource = null;

            mainTab.Items.Clear();

            // The timer is stopped and the status is hidden while the tab content is swapped. Both
            // are restored once the new view is in place.
            timers.AsyncTimerControl.Stop();

            model.ShowConnectionStatus = false;

            mainTab.Items.Add(new MultichannelMenu());

            model.ShowConnectionStatus = true;

            timers.AsyncTimerControl.Start();

            MultichannelMenu.IsChecked = true;
#endif
        }
        #endregion

        #region DashBoard
#if false // other version (RTData); the dashboard is MainWindow.Connection.cs's HandleViewDashboard
        private async void DashboardMenu_Click(object sender, RoutedEventArgs e)
        {
            // The dashboard opens only when CheckIfLuxes passes. Otherwise I077 is shown and the
            // current view stays.
            if (!homeworks.CheckIfLuxes()) { IMUtilities.ShowMessage(Warnings.I077); return; }
            await RTData.ReadDashboard(false, 0);
            model.ShowConnectionStatus = false;
            timers.AsyncTimerControl.Stop();
            mainTab.ItemsSource = null;
            mainTab.Items.Clear();
            mainTab.Items.Add(new DashBoardMenu());
            model.ShowConnectionStatus = true;
            timers.AsyncTimerControl.Start();
            DashboardMenu.IsChecked = true; 
        }
#endif
        #endregion
    }
}
