/*
 * Runs a service-mode window that loads the instrument database, looks for new firmware files and
 * shows one flash panel for each saved serial port that is currently attached. The database load
 * and the firmware searches are queued as background workers in backgroundWorkers. UpdateWorkers
 * runs them strictly one after another: each finished worker removes itself and starts the next. A
 * timer repeats the firmware and software check every hour, and backs off to ten-minute retries
 * while any panel is flashing. Panels are rebuilt after each database load or port change and take
 * the firmware version choices made in this session. Settings dialogs and closing are guarded by
 * IsUpdating.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using Constants = InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using InstrumentManager.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace InstrumentManager.ServiceMode
{
    /// <summary>
    /// Interaction logic for ServiceWindow.xaml
    /// </summary>
    public partial class ServiceWindow : INotifyPropertyChanged
    {
        #region Events/INotifyPropertyChanged

        /// <summary>
        /// occurs when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Fields

        /// <summary>
        /// Null until the database load finishes, and it stays null if the load fails.
        /// EnableStartButtons treats null as a reason to keep every start button off, and
        /// RefreshPorts hands it to each new panel as it is.
        /// </summary>
        private List<Instrument> loadedInstrumentsList;
        private string activeCustomer;
        /// <summary>
        /// Drives SearchForFwsUpdates(object, EventArgs). Its interval switches between the hourly
        /// default and a ten-minute retry.
        /// </summary>
        private DispatcherTimer updateTimer;
        /// <summary>
        /// Firmware found by the last search and not yet copied. ShowUpdatesButton_Click uses Item1
        /// as the grouping heading and takes the listed version from the file name of Item3.
        /// </summary>
        private List<(string, FileInfo, FileInfo)> newFirmwares;
        /// <summary>
        /// Works as a first-in, first-out queue: only the first entry is ever started, and it
        /// removes itself when it completes so the next one can run. A worker added while another
        /// is running waits its turn.
        /// </summary>
        private readonly List<BackgroundWorker> backgroundWorkers = new List<BackgroundWorker>();
        /// <summary>
        /// The timer handler restores this interval once no panel is flashing.
        /// </summary>
        private TimeSpan updateTimerDefaultInterval = TimeSpan.FromHours(1);

        #endregion

        #region Properties

        /// <summary>
        /// Gets the main window title with current version wich is read from the executing assembly.
        /// </summary>
        /// <value>
        /// The main window title.
        /// </value>
        public string MainTitle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                return ApplicationModel.Instance.CustomClient.Equals("Legacy")
                    ? string.Format("IM_UpdateHelperSM v{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build,
                        version.Revision)
                    : $"IM_UpdateHelperSM v{version.Major}.{version.Minor}.{version.Build}";
            }
        }

        public List<Instrument> LoadedInstrumentsList => loadedInstrumentsList;

        /// <summary>
        /// Computed on each read. Bindings see a new value only when PropertyChanged is raised for
        /// this name, which this window does when the database load completes.
        /// </summary>
        public bool NoRunningUpdate => !IsUpdating();
        
        /// <summary>
        /// Gets or sets the active customer.
        /// </summary>
        /// <value>
        /// The active customer.
        /// </value>
        public string ActiveCustomer
        {
            // A null or empty value shows as "N.A.", so an unset customer never appears blank.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => !string.IsNullOrEmpty(activeCustomer) ? activeCustomer : "N.A.";
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                activeCustomer = value;
                OnPropertyChanged(nameof(ActiveCustomer));
            }
        }

        /// <summary>
        /// Gets or sets the new firmwares.
        /// </summary>
        /// <value>
        /// The new firmwares.
        /// </value>
        private List<(string, FileInfo, FileInfo)> NewFirmwares
        {
            get => newFirmwares;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Raises UpdatesAvailable rather than this property's own name, because
                // UpdatesAvailable is the public value that depends on this list.
                newFirmwares = value;
                OnPropertyChanged(nameof(UpdatesAvailable));
            }
        }

        /// <summary>
        /// Gets a value indicating whether [updates available].
        /// </summary>
        /// <value>
        /// <c>true</c> if [updates available]; otherwise, <c>false</c>.
        /// </value>
        public bool UpdatesAvailable => NewFirmwares?.Count > 0;
        /// <summary>
        /// Firmware version choices from FirmwareSettingsWindow, which UpdateFirmwareUpdateSettings
        /// copies to every panel. Null means nothing has been chosen this session; changing the
        /// path in the settings resets it to null.
        /// </summary>
        public Dictionary<string, string> FirmwareUpdateVersionSettings { get; set; }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Init queues the database load and then a firmware search that copies whatever it finds,
        /// and starts the queue. The first timer tick comes one hour later.
        /// </summary>
        public ServiceWindow()
        {
            DataContext = this;
            Init();
            updateTimer = new DispatcherTimer();
            updateTimer.Interval = updateTimerDefaultInterval;
            updateTimer.Tick += SearchForFwsUpdates;
            updateTimer.Start();
            InitializeComponent();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Closing" /> event. While updates are running the user is asked
        /// whether to close anyway; closing aborts the running updates.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnClosing(CancelEventArgs e)
        {
            // Only Yes lets the window close, and it aborts every panel that is still flashing. Any
            // other answer, including the default No, keeps the window open and the flashes going.
            if (IsUpdating())
            {
                if (InstrumentManager.Helpers.IMUtilities.ShowMessage(InstrumentManager.Properties.Messages.UpdateCancellationWarning,
                        InstrumentManager.Properties.Messages.Warning, InstrumentManager.Properties.Messages.Exit,
                        InstrumentManager.Properties.Messages.Cancel, null, MessageBoxImage.None, MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }

                foreach (ComFlashComponent componentEntry in ComFlashComponentsGrid.Children)
                {
                    if (componentEntry.IsUpdating)
                    {
                        componentEntry.AbortProcess();
                    }
                }
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Init()
        {
            // Queue order sets run order, so the database is loaded before the firmware search
            // that copies files.
            LoadDatabase();
            SearchForFwsUpdates(true);
            UpdateWorkers();
        }

        /// <summary>
        /// Enables the start buttons.
        /// </summary>
        private void EnableStartButtons(bool state)
        {
            // A missing instrument list overrides the request, so no panel can be started without
            // loaded data.
            bool newState = state;
            if (loadedInstrumentsList == null)
            {
                newState = false;
            }

            StartAllButton.IsEnabled = newState;

            foreach (ComFlashComponent componentEntry in ComFlashComponentsGrid.Children)
            {
                componentEntry.EnableStartButton(newState);
            }
        }

        #endregion

        #region Database (Load/Refresh/Update)

        /// <summary>
        /// Only queues the worker; it runs when UpdateWorkers reaches it. When it completes, the
        /// port panels are rebuilt with the new list and starting is enabled again.
        /// </summary>
        private void LoadDatabase()
        {
            BackgroundWorker loadDatabaseWorker = new BackgroundWorker();
            loadDatabaseWorker.WorkerReportsProgress = true;

            // What to do when progress changed (update the progress bar for example)
            loadDatabaseWorker.ProgressChanged += (o, ea) =>
            {
                // Runs on the UI thread through the worker's progress report, so controls can be
                // touched here. Start buttons stay off while the data loads.
                StatusInfoText.Text = Messages.LoadingDatabase;
                StatusProgressBar.Visibility = Visibility.Visible;
                EnableStartButtons(false);
            };

            // What to do in the background thread
            loadDatabaseWorker.DoWork += (o, ea) =>
            {
                // A single progress report at the start switches the status bar into its loading
                // state.
                loadDatabaseWorker.ReportProgress(0);

                // Sets the AppDomain's DataDirectory value to the active customer's folder. When
                // that folder is the base app-data path, the value is left untouched.
                if (!ServiceModeMethods.GetActiveCustomerFolderPath().Equals(Constants.Paths.BaseAppData))
                {
                    AppDomain.CurrentDomain.SetData("DataDirectory", ServiceModeMethods.GetActiveCustomerFolderPath());
                }

                loadedInstrumentsList = DBMethods.LoadInstrumentsList();
                // Shares the result with ApplicationModel, including null when the load failed.
                InstrumentManager.Models.ApplicationModel.Instance.InstrumentList = loadedInstrumentsList;

                // A null list means the load failed. The customer label shows "Error", and
                // EnableStartButtons keeps every start button disabled.
                if (loadedInstrumentsList != null)
                {
                    // Title-cases the saved customer name, so "north site" becomes "North Site". A
                    // null setting gives "", which the getter shows as "N.A.".
                    ActiveCustomer = Settings.Default.ServiceModeSelectedCustomer != null
                        ? CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Settings.Default.ServiceModeSelectedCustomer)
                        : "";
                }
                else
                {
                    ActiveCustomer = "Error";
                    InstrumentManager.Helpers.IMUtilities.ShowMessageError(Messages.LoadingDatabaseFailed);
                }
            };

            // What to do when worker completes its task (notify the user)
            loadDatabaseWorker.RunWorkerCompleted += (o, ea) =>
            {
                // Refreshes NoRunningUpdate, rebuilds the panels with the loaded list, then
                // enables the start buttons, which stay off if the list is null.
                OnPropertyChanged(nameof(NoRunningUpdate));
                RefreshPorts();
                EnableStartButtons(true);
            };

            backgroundWorkers.Add(loadDatabaseWorker);
        }

        /// <summary>
        /// While any panel is flashing, the check is skipped and retried in ten minutes, so no
        /// search runs during a flash. Once the panels are idle, the hourly interval returns, a
        /// search that only records new firmware is queued, software updates are checked and the
        /// queue is run.
        /// </summary>
        private void SearchForFwsUpdates(object sender, EventArgs e)
        {
            if (IsUpdating())
            {
                updateTimer.Interval = TimeSpan.FromMinutes(10);
                return;
            }

            if (updateTimer.Interval != updateTimerDefaultInterval)
            {
                updateTimer.Interval = updateTimerDefaultInterval;
            }

            // With false, new files are only recorded in NewFirmwares for ShowUpdatesButton_Click
            // and are not copied.
            SearchForFwsUpdates(false);
            SearchForSWUpdates();
            UpdateWorkers();
        }

        private void SearchForSWUpdates()
        {
            UpdateManager updateManager = new UpdateManager();
            updateManager.CheckForUpdates(false);
        }

        /// <summary>
        /// The customer list and the update service are built now on the calling thread, so the
        /// worker searches the customers known when it was queued. With copyNewFiles set, as at
        /// startup, everything found is copied and NewFirmwares is cleared, so UpdatesAvailable
        /// ends false.
        /// </summary>
        private void SearchForFwsUpdates(bool copyNewFiles = false)
        {
            string serviceModeFwPath = ServiceModeMethods.GetFwFolder();
            List<string> availableCustomers = GetAvailableCustomers(serviceModeFwPath);
                
            BackgroundWorker updateFwsWorker = new BackgroundWorker();
            updateFwsWorker.WorkerReportsProgress = true;

            // What to do when progress changed (update the progress bar for example)
            updateFwsWorker.ProgressChanged += (o, ea) =>
            {
                this.StatusInfoText.Text = Messages.SearchingForUpdates;
                this.StatusProgressBar.Visibility = Visibility.Visible;
                EnableStartButtons(false);
            };

            ServiceModeUpdateService updateService = new ServiceModeUpdateService(availableCustomers, serviceModeFwPath);

            // What to do in the background thread
            updateFwsWorker.DoWork += (o, ea) =>
            {
                updateFwsWorker.ReportProgress(0);
                // Assigning through the property raises the change notice for UpdatesAvailable.
                NewFirmwares = updateService.SearchForNewFirmwares();

                if (copyNewFiles)
                {
                    updateService.CopyNewFirmwares(NewFirmwares);
                    NewFirmwares = null;
                }
            };

            // What to do when worker completes its task (notify the user)
            updateFwsWorker.RunWorkerCompleted += (o, ea) =>
            {
                // Re-enables the start buttons after the search; they stay off if there is no
                // instrument list.
                EnableStartButtons(true);
            };

            backgroundWorkers.Add(updateFwsWorker);
        }

        /// <summary>
        /// Puts "Default" first only when the given path is the service-mode default path. It then
        /// appends the customers that ServiceModeMethods finds in the folder returned by
        /// GetFwFolder().
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "LocalizableElement")]
        private static List<string> GetAvailableCustomers(string fwsPath)
        {
            List<string> availableCustomers = new List<string>();

            if (fwsPath == ServiceModeMethods.SMDefaultPath)
            {
                availableCustomers.Add("Default");
            }
                
            availableCustomers.AddRange(ServiceModeMethods.GetAvailableCustomers(ServiceModeMethods.GetFwFolder()));

            return availableCustomers;
        }

        #endregion

        #region Ports (refresh/get)

        /// <summary>
        /// Each old panel is disposed before the grid is cleared. A new panel is created for each
        /// saved port that is currently present, in the saved order. Saved ports that are not
        /// attached are skipped, and no panels appear when the saved list is null.
        /// </summary>
        private void RefreshPorts()
        {
            foreach (ComFlashComponent componentEntry in ComFlashComponentsGrid.Children)
            {
                componentEntry.Dispose();
            }

            ComFlashComponentsGrid.Children.Clear();

            string[] availablePorts = SerialPortFactory.GetSerialPorts();
            if (Settings.Default.ServiceModePortsList != null)
            {
                foreach (string serialPort in Settings.Default.ServiceModePortsList)
                {
                    if (availablePorts.Contains(serialPort))
                    {
                        ComFlashComponentsGrid.Children.Add(new ComFlashComponent(serialPort, loadedInstrumentsList));
                    }
                }
            }
            // The new panels take the firmware versions chosen in this session.
            UpdateFirmwareUpdateSettings();
        }

        #endregion

        #region UI Control

        /// <summary>
        /// Refused while a panel is flashing. After the modal dialog closes, a changed path queues
        /// a database reload, which rebuilds the panels when it finishes, and discards the firmware
        /// version choices. Otherwise only the panels are rebuilt for the port list, which may have
        /// changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "LocalizableElement")]
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsUpdating())
            {
                IMUtilities.ShowMessageError("Waehrend laufender Aktualisierung nicht moeglich.");
                return;
            }

            SettingsWindow settingsWindow = new SettingsWindow(SerialPortFactory.GetSerialPorts())
            {
                Owner = this
            };

            settingsWindow.ShowDialog();

            if (settingsWindow.RefreshPath)
            {
                LoadDatabase();
                UpdateWorkers();
                FirmwareUpdateVersionSettings = null;
                // Pushes the null now, so the existing panels drop the old choices before the
                // reload replaces them.
                UpdateFirmwareUpdateSettings();
            }
            else
            {
                RefreshPorts();
            }
        }

        /// <summary>
        /// Panels that are already flashing are skipped, so a second press does not restart a
        /// running flash. Every other panel gets its own start handler, as if its button had been
        /// clicked.
        /// </summary>
        private void StartAllButton_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (ComFlashComponent componentEntry in ComFlashComponentsGrid.Children)
            {
                if (!componentEntry.IsUpdating)
                {
                    componentEntry.StartButton_Click(this, new RoutedEventArgs());
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "LocalizableElement")]
        private void OpenManualButton_Click(object sender, RoutedEventArgs e)
        {
            string manualName = Path.Combine(Constants.Paths.Docs, @"Anlagenwartung3_170410.pdf");

            // A missing manual is ignored without any message.
            if (!File.Exists(manualName))
            {
                return;
            }

            IMUtilities.ShowPdf(manualName);
        }

        private void RestoreButton_onClick(object sender, RoutedEventArgs e)
        {
            var restoreDialog = new RestoreInstrumentWindow
            {
                Owner = this
            };
            restoreDialog.ShowDialog();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns false when the grid has no panels; otherwise it returns true as soon as one
        /// panel reports IsUpdating.
        /// </summary>
        private bool IsUpdating()
        {
            foreach (ComFlashComponent componentEntry in ComFlashComponentsGrid.Children)
            {
                if (componentEntry.IsUpdating)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts the head of the queue if it is idle. The completion handler added here comes
        /// after the worker's own handlers, so it runs after them; it removes the worker and calls
        /// this method again, chaining through the queue. If the head is already running, nothing
        /// happens and its chain later reaches any new entries. An empty queue sets the status to
        /// Ready and hides the progress bar.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateWorkers()
        {
            BackgroundWorker worker = backgroundWorkers.FirstOrDefault();

            if (worker != null)
            {
                if (!worker.IsBusy)
                {
                    worker.RunWorkerCompleted += (s, ea) =>
                    {
                        backgroundWorkers.Remove(worker);
                        UpdateWorkers();
                    };
                    worker.RunWorkerAsync();
                }
            }
            else
            {
                StatusInfoText.Text = Messages.Ready;
                StatusProgressBar.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        /// <summary>
        /// Checks for software updates once on load; the timer repeats the check every hour.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SearchForSWUpdates();
        }

        /// <summary>
        /// Lists the pending firmware grouped by Item1, with each version shown once per group. If
        /// the user confirms, the files are copied and the pending list is cleared.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            if (NewFirmwares != null && NewFirmwares.Count > 0)
            {
                string latestUpdates = "Die folgenden Versionen sind verfuegbar.\nWollen Sie sie installieren?\n\n";

                foreach (var updatesPerComponent in from f in NewFirmwares group f by f.Item1)
                {
                    latestUpdates += $"{updatesPerComponent.Key.ToUpper()}: \n";

                    // With key "abc" and an Item3 named "abc_2.1.hex", the name without its
                    // extension is "abc_2.1", and removing the key leaves the line "_2.1" under
                    // the heading "ABC:".
                    foreach (string version in updatesPerComponent.Select(i => Path.GetFileNameWithoutExtension(i.Item3.Name)).Distinct().ToList())
                    {
                        latestUpdates += $"  {version.Replace(updatesPerComponent.Key, "")}\n";
                    }

                    latestUpdates += "\n";
                }

                // Only a Yes result copies anything; any other result leaves the pending list as
                // it is.
                if (IMUtilities.ShowMessage(latestUpdates, "Neuestens Versionen",
                        "Update", "Cancel", null, MessageBoxImage.None, MessageBoxResult.None) == MessageBoxResult.Yes)
                {
                    string serviceModeFwPath = ServiceModeMethods.GetFwFolder();
                    List<string> availableCustomers = GetAvailableCustomers(serviceModeFwPath);

                    ServiceModeUpdateService updateAll = new ServiceModeUpdateService(availableCustomers, serviceModeFwPath);
                    // The copy runs synchronously on the UI thread. Clearing the list afterwards
                    // turns UpdatesAvailable false until a later search fills it again.
                    updateAll.CopyNewFirmwares(NewFirmwares);
                    NewFirmwares = null;
                }
            }
        }

        /// <summary>
        /// Refused while a panel is flashing. The session's choices are passed into the dialog only
        /// when they exist. Whatever the dialog holds after it closes, however it was closed, is
        /// stored and copied to every panel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "LocalizableElement")]
        private void FirmwareSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsUpdating())
            {
                IMUtilities.ShowMessageError("Waehrend laufender Aktualisierung nicht moeglich.");
                return;
            }

            FirmwareSettingsWindow firmwareSettingsWindow = new FirmwareSettingsWindow()
            {
                Owner = this
            };

            if (FirmwareUpdateVersionSettings != null)
            {
                firmwareSettingsWindow.FirmwareUpdateVersionSettings = FirmwareUpdateVersionSettings;
            }

            firmwareSettingsWindow.ShowDialog();

            FirmwareUpdateVersionSettings = firmwareSettingsWindow.FirmwareUpdateVersionSettings;
            UpdateFirmwareUpdateSettings();
        }

        /// <summary>
        /// The same dictionary reference goes to each panel, and null is passed on as null.
        /// </summary>
        private void UpdateFirmwareUpdateSettings()
        {
            foreach (ComFlashComponent componentEntry in ComFlashComponentsGrid.Children)
            {
                componentEntry.FirmwareUpdateVersionSettings = this.FirmwareUpdateVersionSettings;
            }
        }
    }
}
