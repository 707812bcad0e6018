/*
 * Handles the main window's menu, toolbox, drag-and-drop and lifecycle events, turning them into
 * calls on the shared presenter and into changes to which tab, button and menu item is visible or
 * enabled. Menu handlers open file or connection dialogs, return early when the user cancels, and
 * then hand the result to helpers that export or import configurations or update the currently
 * opened configuration. The port settings flow writes the chosen connection details into that
 * configuration, saves it, and connects unless the connection type is simulated. A dropped JSON
 * path is kept and only acted on once a matching message arrives through ParseMessage.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using InstrumentManager.ConnectionProviders;
using InstrumentManager.DataRepository;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.UControls;
using InstrumentManager.Utils;
using Microsoft.Win32;
using XModemProtocol;
using System.Runtime.CompilerServices;
using InstrumentManager.RepeatabilityCalibration;
using static InstrumentManager.Helpers.AzureHelper;
using MoreLinq;
using Newtonsoft.Json;
using Serilog;
using InstrumentManager.Helpers.Extensions;

namespace InstrumentManager.Windows
{
    public partial class MainWindow
    {
        #region PUBLIC METHODS
        public MainWindow()
        {
            // The logger is created before InitializeComponent so it exists before any event
            // raised while the XAML loads; _presenter is already set by its field initializer when
            // the DataContext is assigned.
            _logger = this.Logger()
                        .ForContext<MainWindow>();
                        
            InitializeComponent();
            
            PresenterBinder.DataContext = _presenter;
        }
        #endregion PUBLIC METHODS

        #region PRIVATE METHODS
        private void ExportMenu_Click(object sender, RoutedEventArgs e)
        {
            // The graph viewer is reset before every export and before entering multichannel mode.
            GraphViewer.Reset(0, 4);
            
            ExportSingleFile(JsonHelpers.DefaultSerializerSettings());
        }

        private void ExportSingleFile(JsonSerializerSettings settings)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Configuration Files (*.json)|*.json",
                DefaultExt = "json",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel
            // (false) and no result (null) as abort.
            if (saveFileDialog.ShowDialog() != true) return;

            ExportConfiguration(saveFileDialog.FileName, settings);
        }
    
        private void ImportMenu_Click(object sender, RoutedEventArgs e)
        {
            var openDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                Filter = "JSON Files (*.json)|*.json",
                RestoreDirectory = true
            };

            // Only one file can be picked, and the dialog itself rejects paths that do not exist.
            if (openDialog.ShowDialog() != true) return;
            ImportConfigurationFile(openDialog.FileName);
        }

        private void DashboardMenu_Click(object sender, RoutedEventArgs e)
        {
            GridFooter.Visibility = Visibility.Visible;
            HideAllTabs();
            DashboardTab.Visibility = Visibility.Visible;
            FooterLabel.Content = "Eszközök adatai";
        }

        private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height-only resizes are ignored; only the tabs currently visible are refreshed, so
            // hidden ones keep their old layout.
            if (e.NewSize.Width != e.PreviousSize.Width)
            {
                if (DashboardTab.Visibility == Visibility.Visible)
                    DashboardTabControl.Dashboard_RefreshLayout();
                
                if (GraphViewerTab.Visibility == Visibility.Visible)
                    GraphViewer.Refresh(false);
                
                if (XYGraphTab.Visibility == Visibility.Visible)
                    XYGraph.Refresh();
            }
        }

        private void HelpMenu_Click(object sender, RoutedEventArgs e)
        {
            var v = new HistoryViewWindow();
            // Opened modally, so the main window is blocked until the history window closes.
            v.ShowDialog();
        }

        private void ConnectMenu_Click(object sender, RoutedEventArgs e)
        {
        }

        private async void PortSettingsMenu_Click(object sender, EventArgs e)
        {
            var parent = (Window) this.FindLogicalParent(typeof(Window));
            var connectionSelectionWin = new ConnectionWindow { Owner = parent };

            // The window owner is the logical parent window, so the dialog stays centred on and
            // above it.
            var result = connectionSelectionWin.ShowDialog();
            if (result == null || result == false) return;

            // Changes below are written straight into the opened configuration object before it is
            // saved.
            var config = Presenter.CurrentOpenedConfiguration;
            
            // update config based on the results
            config.ConnectionType = connectionSelectionWin.ResultConnType;

            // Connection types with no case here, such as Simulated, only get ConnectionType
            // updated and keep their earlier port, baud rate and key.
            switch (connectionSelectionWin.ResultConnType)
            {
                case ConnectionType.Serial:
                    config.BaudRate = connectionSelectionWin.PComms.BaudRate;
                    config.ComPort = connectionSelectionWin.PComms.PortName;
                    config.AuthKey = connectionSelectionWin.PComms.AuthString;
                    break;
                case ConnectionType.WifiPerformance:
                    // Pairing is awaited first so the Wi-Fi port settings and vessel host name
                    // read next reflect the finished pairing.
                    if (connectionSelectionWin.PairAction != null)
                        await connectionSelectionWin.PairAction;
                    
                    config.BaudRate = connectionSelectionWin.WifiComms.BaudRate;
                    config.ComPort = connectionSelectionWin.WifiComms.PortName;
                    config.AuthKey = connectionSelectionWin.WifiComms.AuthString;
                    config.HostName = connectionSelectionWin.VesselHostname;
                    break;
                case ConnectionType.Azure:
                    config.BaudRate = connectionSelectionWin.AzComms.BaudRate;
                    config.ComPort = connectionSelectionWin.AzComms.PortName;
                    config.AuthKey = connectionSelectionWin.AzComms.AuthString;
                    config.EnrollmentGroupKey = connectionSelectionWin.AzComms.EnrollmentKey;
                    break;
            }
            
            // save the configuration and connect unless the connection is simulated
            _presenter.SetAndSaveConfigurationComPort(config);
            // Any non-simulated choice reconnects at once by reusing the toolbox connect handler.
            if (_presenter.CurrentOpenedConfiguration.ConnectionType != ConnectionType.Simulated)
                ToolboxConnect_OnClick(sender, new RoutedEventArgs());
        }

        public void UpdateDataContext()
        {
            // _tabBasic is created with the window, so this check passes once the field is set;
            // the other checks guard controls from XAML.
            if (_tabBasic != null) PresenterBinder.DataContext = _presenter;
            if (RealCalibrationTab != null) RealCalibrationTab.DataContext = Presenter;
            if (GraphViewer != null) GraphViewer.DataContext = Presenter;
            if (GraphViewerTab != null) GraphViewerTab.DataContext = Presenter;
                
            DashboardTabControl.ResetDashboardContent();
        }

        public void TogglePortRelatedControls(bool flag)
        {
            // Passing true enables every port-dependent toolbox button and menu item and shows the
            // Connect icon; false disables them and shows the Disconnect icon.
            ToolboxConnect.IsEnabled = flag;
            ToolboxDashboard.IsEnabled = flag;
            ToolboxMultichannel.IsEnabled = flag;
            ToolboxRealCalibration.IsEnabled = flag;
            ToolboxUpload.IsEnabled = flag;
            RealCalibExportCertBtn.IsEnabled = flag;

            ConnectMenu.IsEnabled = flag;
            DashboardMenu.IsEnabled = flag;
            MultichannelMenu.IsEnabled = flag;
            PrintMenu.IsEnabled = flag;
            RealCalibMenu.IsEnabled = flag;
            CertificateCalibMenu.IsEnabled = flag;
            UpdatesMenu.IsEnabled = flag;

            ToolboxConnect.Content = flag ? IconHelper.GetImgForIconInTab("Connect") : IconHelper.GetImgForIconInTab("Disconnect");
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            // Drops that carry no files are ignored and leave the event unhandled.
            if (!e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop, true))
                return;

            // Get the path from the Dropped event.
            if((e.Data.GetData(System.Windows.DataFormats.FileDrop, true) is string[] urls))
            {
                // Only the first of several dropped files is considered.
                var url = urls[0];
                var extension = Path.GetExtension(url);
                // A file without an extension gives an empty extension, which also fails this
                // check, so only .json files are kept.
                if (extension != null && extension.ToLower() != ".json")
                    return;
                
                // The path is only stored here; loading happens later in ParseMessage when a
                // message equal to this path arrives.
                DroppedFilePath = url;
            }
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            // Every drag is shown as a copy, whatever it carries; filtering is left to Grid_Drop.
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        public void ParseMessage(string message)
        {
            // Any message that does not exactly match the last dropped path is ignored.
            if (message == DroppedFilePath)
            {
                LoadLocalConfigurationMenu_Click(this, null);
            }
        }

        private void MultichannelMenu_Click(object sender, EventArgs e)
        {
            GraphViewer.Reset(0, 4);

            // Without the multi-sensor feature the handler stops here, before any tab switch or
            // toolbox change.
            if (VesselInit.HasMultiSensorFeature == false)
            {
                MultichannelSensorsTextBlock.Text = "Ez a funkció nem támogatott.";
                return;
            }

            Presenter.SetupSensors(Presenter.CurrentOpenedConfiguration, false);

            // An empty sensor list only sets the message text; the method still goes on to open
            // the multichannel view.
            if (Presenter.Sensors == null || Presenter.Sensors.Count <= 0)
            {
                MultichannelSensorsTextBlock.Text = "Nincs csatlakoztatva szenzor.";
            }

            // A closed connection or a missing auth key shows the message and disables the
            // calibration, upload and multichannel toolbox buttons; otherwise the message is
            // hidden and they are enabled.
            if (ConnectionProvider.Singleton.IsOpen == false || string.IsNullOrEmpty(Presenter.CurrentOpenedConfiguration.AuthKey))
            {
                MultichannelSensorsTextBlock.Visibility = Visibility.Visible;
                ToolboxMultichannel.IsEnabled = false;
                ToolboxRealCalibration.IsEnabled = false;
                ToolboxUpload.IsEnabled = false;
            }
            else
            {
                MultichannelSensorsTextBlock.Visibility = Visibility.Collapsed;
                ToolboxMultichannel.IsEnabled = true;
                ToolboxRealCalibration.IsEnabled = true;
                ToolboxUpload.IsEnabled = true;
            }

            FooterLabel.Content = "Több szenzoros mód";
            HideAllTabs();
            MultiChannelWindow.Visibility = Visibility.Visible;
            // Clearing the selection and setting the mode flag before UpdateCalculation lets the
            // recalculation run in multichannel mode.
            Presenter.SelectedMultichannel = null;
            Presenter.IsMutlichannelMode = true;
            Presenter.UpdateCalculation(true);
            // The disabled-sensor hint appears only when there are no multichannel sensor
            // profiles.
            SensorDisabledInfo.Visibility = Presenter.MultichannelSensorProfiles.Count < 1 ? Visibility.Visible : Visibility.Collapsed;

            _pastMultiChannelMode = true;
        }

        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            // Resources held by the graph display are released first, then cached crash reports
            // are dropped.
            GraphViewer.AnLibDisplay.DisposeAL();

            CrashReportDtos.Clear();
            
            _logger.Debug("Application exited.");
            // Flushing comes last so the exit message above is still written to the log sinks.
            Log.CloseAndFlush();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // setup subscription button animation
            var myStoryBoard = new Storyboard();
            (myStoryBoard.Children).Add(((Storyboard)FindResource("LowOpacityShowFooter")).Children[0]);

            // The label gets a registered name so the storyboard can resolve its animation target
            // by name when begun on it.
            AlertLabel.SetValue(NameProperty, "alertLabel");
            RegisterName("alertLabel", AlertLabel);
            AlertLabel.Visibility = Visibility.Visible;
            myStoryBoard.Begin(AlertLabel);
            
            // The dashboard backup is filled from the saved configurations and current sensors
            // before the dashboard tab is shown.
            _presenter.DashboardBackup.Initialize(_presenter.GetConfigurations(), _presenter.Sensors);
            DashboardTab.Visibility = Visibility.Visible;
            ConnectedUpdaterControl();
        }
        #endregion PRIVATE METHODS

        #region MEMBER VARIABLES
        /// <summary>
        /// Created when the window is constructed and shared by every handler in this class.
        /// </summary>
        private readonly IPresenter _presenter = new Presenter();

        private readonly bool _singleFileWrite = true;
        private readonly TabBasic _tabBasic = new TabBasic();
        /// <summary>
        /// Set to true once multichannel mode has been opened.
        /// </summary>
        private bool _pastMultiChannelMode;
        #endregion MEMBER VARIABLES

        #region NESTED TYPES
        /// <summary>
        /// Routed event arguments that carry the id of the configuration to open along with the
        /// event.
        /// </summary>
        private class OpenConfEventArgs : RoutedEventArgs
        {
            public long ConfId;

            public OpenConfEventArgs(RoutedEvent routedEvent, long confId) : base(routedEvent)
            {
                ConfId = confId;
            }
        }
        #endregion NESTED TYPES
    }
}
