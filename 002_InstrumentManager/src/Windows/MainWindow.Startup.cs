using static InstrumentManager.Ext.ConnectionTimers;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using InstrumentManager.ServiceMode;
using MoreLinq;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
#if false // repeats the base ctor; MainWindow.xaml wires Loaded
        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;
        }
#endif

        #region Event Handlers

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow = this;

            if (Settings.Default.AutoDownload)
            {
                Task.Run(() =>
                {
                    if (ApplicationModel.Instance.IsInternal)
                    {
                        ServiceModeUpdateService sUpdate = new ServiceModeUpdateService(new List<string> { ApplicationModel.Instance.CustomClient }, Paths.BaseAppData);
                        List<(string name, System.IO.FileInfo firmware, System.IO.FileInfo preset)> newFirmwares = sUpdate.SearchForNewFirmwares();
                        sUpdate.CopyNewFirmwares(newFirmwares);
#if !PhonyDebug
                        UpdateManager uManager = new UpdateManager();
                        uManager.CheckForUpdates(false);
#endif
                    }
                    else
                    {
#if !PhonyDebug
                        UpdateManager uManager = new UpdateManager();
                        uManager.CheckForUpdates(false);
#endif
                    }
                });
            }

            IMUtilities.RescaleWindowOnScreenAndCenter(this, 0.85, 0.8);

            //Check to see if user started the application with a local configuration file
            if (!string.IsNullOrEmpty(model.FileOnStartup))
            {
                model.IsMainWindowBusy = true;
                Models.Instrument openedInstrument = await configurationsHelper.LoadInstrumentFromLocalConfiguration(model.FileOnStartup);

                if (openedInstrument != null)
                {
                    model.OpenedInstrument = openedInstrument;

                    homeworks.LoadInstrument(true, true);
                    Parser.LoadParValuesFromFile(openedInstrument.ParametersList, openedInstrument.LocalConfigurationTags);
                    homeworks.RefreshParametersUI();
                    model.RefreshRealTimeSyncExpired();
                    model.ActiveConfiguration = new Configuration();
                    model.ShowHeaderLabel = true;
                    model.IsMainWindowBusy = false;
                }
                else
                    model.IsMainWindowBusy = false;
            }
        }

        private async void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (e.Cancel == true)
                return;

            if (model.IsConnectedInstrument == true)
            {
                if (IMUtilities.ShowMessage(Warnings.I057, Warnings.I, null, null, null, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    model.IsMainWindowBusy = true;
                    await ConnectionHelper.Disconnect(true, true);
                    e.Cancel = false;
                    model.IsMainWindowBusy = false;
                    Close();
                }
                else
                    e.Cancel = true;
            }
        }

#if false // repeats MainWindow.UploadResult.cs's MainWindow_Closed (the backup import)
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            Log.ForContext<MainWindow>().Information(Messages.M116);
            Log.CloseAndFlush();
        }
#endif

        #endregion Event Handlers

        #region Public Methods

        public async void ShowMultichannelWindow()
        {
            if (model.IsConnectedInstrument == false)
                return;

            Models.Parameter p = parameterHelper.GetParameter("RF1_ON");

            if (p == null)
            {
                IMUtilities.ShowMessage(Warnings.I057, Warnings.I, null, null, null, MessageBoxImage.Warning);
                return;
            }

            ChSelectionState chSelection;
            if (IMUtilities.DoubleEquals(p.CurrentValue, 1d, p.Decimals))
                chSelection = ChSelectionState.Channel1;
            else
                chSelection = ChSelectionState.Channel2;

            await timers.StopTimers();
            MultichannelWindow windowMC = new MultichannelWindow(chSelection);
            windowMC.Owner = this;
            windowMC.ShowDialog();

            if (model.IsConnectedInstrument == true)
                await timers.StartConnectionTimer(null);
        }

        public async void ShowNewInstrumentWindow()
        {
            if (model.OpenedInstrument != null)
            {
                if (CheckAndSaveWorkingConfiguration() == false)
                    return;
            }
            NewInstrumentWindow nInstWindow = new NewInstrumentWindow();
            nInstWindow.Owner = this;
            if (nInstWindow.ShowDialog() == true && nInstWindow.CreatedInstrument != null)
            {
                if (model.IsConnectedInstrument == true)
                {
                    if (IMUtilities.ShowMessage(
                        Warnings.I064,
                        Warnings.I015,
                        Messages.Disconnect,
                        Messages.Cancel,
                        null,
                        MessageBoxImage.None) != MessageBoxResult.Yes)
                        return;

                    await ConnectionHelper.Disconnect(true, true);
                }

                model.IsMainWindowBusy = true;
                var loadedInstrument = nInstWindow.CreatedInstrument;

                await parser.PopulateParameters(loadedInstrument);
                model.OpenedInstrument = loadedInstrument;
                homeworks.LoadInstrument(true, true);
                homeworks.UpdateUnitOfMeasurements(loadedInstrument);

                model.ShowHeaderLabel = true;
                model.ActiveConfiguration = new Configuration();
                model.RefreshRealTimeSyncExpired();
                model.IsMainWindowBusy = false;
                Log.ForContext<NewInstrumentWindow>().Information(Messages.M117, loadedInstrument);
            }
        }

        #endregion Public Methods
    }
}
