/*
 * Runs the welcome screen: it shows the eight most recently edited configurations from the shared
 * configurations DAO and passes button clicks and picks from the list out as request events. The
 * list fills when the control loads and again on every ConfigurationsUpdated event. The control
 * subscribes on Loaded and unsubscribes on Unloaded, so while it is off screen the DAO holds no
 * reference to it. Its host decides what each request event does.
 */
using InstrumentManager.Configurations;
using InstrumentManager.Models;
using Serilog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace InstrumentManager.UControls
{
    /// <summary>
    /// Interaction logic for WelcomeControl.xaml
    /// </summary>
    public partial class WelcomeControl : UserControl
    {
        ApplicationModel model = ApplicationModel.Instance;
        readonly ConfigurationsDao configurationsDao;

        public WelcomeControl()
        {
            InitializeComponent();
            // The DAO comes from the shared ApplicationModel singleton, so every view sees the
            // same loaded configurations.
            this.configurationsDao = model.configurationsDao;
            Unloaded += UserControl_Unloaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // Loaded can fire more than once. Removing the handler before adding it keeps a single
            // subscription, so one update does not rebuild the list several times.
            configurationsDao.ConfigurationsUpdated -= ConfigurationsDao_ConfigurationsUpdated;
            configurationsDao.ConfigurationsUpdated += ConfigurationsDao_ConfigurationsUpdated;
            // The list is filled at once rather than waiting for the next update.
            ConfigurationsDao_ConfigurationsUpdated(sender, e);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (configurationsDao != null)
                configurationsDao.ConfigurationsUpdated -= ConfigurationsDao_ConfigurationsUpdated;
        }

        private void ConfigurationsDao_ConfigurationsUpdated(object sender, EventArgs e)
        {
            // Sorts newest first by ConfLastEdit and keeps at most eight. The tooltip has four
            // lines: profile, instrument, name and braced notes. A null instrument leaves the
            // second line empty.
            RecentList.ItemsSource = configurationsDao.LoadedConfigurations
                .OrderByDescending(p => p.ConfLastEdit)
                .Take(8)
                .Select(p => new RecentListItem(p.ConfId, p.ConfName + " " + p.ConfNotesBraced, 
                    string.Concat(p.ConfProfile.ProfileName, "\n", p.ConfInstrument?.Name, "\n", p.ConfName, "\n", p.ConfNotesBraced)));
            // Clears the selection so the open action does nothing until the user picks an item
            // again.
            RecentList.SelectedIndex = -1;
        }

        private void NewWelcomeButton_Click(object sender, RoutedEventArgs e)
        {
            OnOpenNewRequest();
        }

        private void LoadWelcomeButton_Click(object sender, RoutedEventArgs e)
        {
            OnOpenLoadRequest();
        }

        private void ConnectWelcomeButton_Click(object sender, RoutedEventArgs e)
        {
            OnOpenConnectRequest();
        }

        private void UpdateWelcomeButton_Click(object sender, RoutedEventArgs e)
        {
            OnOpenUpdateRequest();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            OnOpenHelpRequest();
        }

        private void RecentList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element and stops at the first Control.
            // Only a ListBoxItem opens a configuration, so double-clicking a scrollbar or the
            // list's own border does nothing.
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while (dep != null)
            {
                if (dep is Control)
                {
                    if (dep is ListBoxItem)
                        OpenConfigurationHandler();

                    return;
                }

                dep = VisualTreeHelper.GetParent(dep);
            }
        }

        private void OpenWelcomeButton_Click(object sender, RoutedEventArgs e)
        {
            OpenConfigurationHandler();
        }

        /// <summary>
        /// Does nothing when no item is selected. Otherwise it raises OpenLoadRequest with the
        /// item's configuration id.
        /// </summary>
        private void OpenConfigurationHandler()
        {
            RecentListItem item = RecentList.SelectedItem as RecentListItem;

            if (item == null)
                return;

            OnOpenLoadRequest(item.Id);
        }

        public event EventHandler OpenNewRequest;
        protected void OnOpenNewRequest() => OpenNewRequest?.Invoke(this, EventArgs.Empty);
        public event EventHandler<long> OpenLoadRequest;
        /// <summary>
        /// The default of -1 is what the plain Load button sends, since it names no specific
        /// configuration. The recent list passes a real id.
        /// </summary>
        protected void OnOpenLoadRequest(long confId = -1) => OpenLoadRequest?.Invoke(this, confId);
        public event EventHandler OpenConnectRequest;
        protected void OnOpenConnectRequest() => OpenConnectRequest?.Invoke(this, EventArgs.Empty);
        public event EventHandler OpenUpdateRequest;
        protected void OnOpenUpdateRequest() => OpenUpdateRequest?.Invoke(this, EventArgs.Empty);
        public event EventHandler OpenHelpRequest;
        protected void OnOpenHelpRequest() => OpenHelpRequest?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// One row of the recent list: the configuration id used to open it, the shown text and the
    /// tooltip text.
    /// </summary>
    class RecentListItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Tooltip { get; set; }

        public RecentListItem(long id, string name, string tooltip)
        {
            Id = id;
            Name = name;
            Tooltip = tooltip;
        }
    }
}
