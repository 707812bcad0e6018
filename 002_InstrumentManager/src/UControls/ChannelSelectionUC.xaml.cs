/*
 * A WPF user control lets the user choose between automatic and manual channel selection for a
 * multichannel instrument and edit which channels are active. A host calls SetInitialValues with
 * the channel count, a channel list that is cloned item by item, the starting state and the view
 * model whose IsBusy flag is raised during device work. A mode change from the combo box passes an
 * authentication check and a confirmation prompt, then runs ExtendedModbus calls in
 * ExecSelectionChange, and the combo box is put back if any step fails. Edits always swap in a
 * freshly cloned ChannelObjects collection so bindings refresh, and currentState is only assigned
 * in SetCurrentState, which also updates the UI and raises StateChangeRequest.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.UControls
{
    public partial class ChannelSelectionUC : UserControl, INotifyPropertyChanged
    {
        private readonly ParameterHelper pHelper = new ParameterHelper();
        /// <summary>
        /// Snapshot taken when editing starts so Cancel can restore it; null until the edit button
        /// has been used once.
        /// </summary>
        ObservableCollection<ChannelListItem> initialStatus;
        private bool showScanIcons;

        public bool ShowScanIcons
        {
            get { return showScanIcons; }
            set { showScanIcons = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// Built once by the static constructor and shared by every instance; each item's Tag holds
        /// the ChSelectionState it stands for, which is how selections are matched both ways.
        /// </summary>
        private static readonly List<ComboBoxItem> comboItems;

        public ChannelSelectionUC()
        {
            // While init is true the SelectionChanged handler returns at once, so assigning
            // ItemsSource or SelectedItem from code does not start the confirmation and device
            // flow.
            init = true;
            InitializeComponent();
            this.DataContext = this;

            SelectionModeComboBox.ItemsSource = comboItems;
            init = false;
        }

        private int channelNumber;
        private bool init;
        private InstrumentManager.ViewModels.MultichannelViewModel vm;
        /// <summary>
        /// Last committed state; RestorePreviousSelection reverts the combo box to the item tagged
        /// with it.
        /// </summary>
        private ChSelectionState currentState;

        static ChannelSelectionUC()
        {
            comboItems = new List<ComboBoxItem>();
            comboItems.Add(new ComboBoxItem()
            {
                Content = Messages.Automatic,
                Tag = ChSelectionState.Auto
            });
            comboItems.Add(new ComboBoxItem()
            {
                Content = Messages.Manual,
                Tag = ChSelectionState.ManualReadOnly
            });
        }

        public void SetInitialValues(int chNumber, ObservableCollection<ChannelListItem> list, ChSelectionState state, MultichannelViewModel vm)
        {
            init = true;
            this.channelNumber = chNumber;
            this.vm = vm;
            // No combo item is tagged ManualEdit, so that state leaves the combo box with no
            // selection.
            SelectionModeComboBox.SelectedItem = comboItems.FirstOrDefault(p => (ChSelectionState)p.Tag == state);
            init = false;

            // Each item is cloned so later edits never change the caller's list.
            ChannelObjects = new ObservableCollection<ChannelListItem>(
                list.Select(p => p.Clone() as ChannelListItem).ToList()
                );
            SetCurrentState(state);
        }

        private ObservableCollection<ChannelListItem> channelObjects;
        public ObservableCollection<ChannelListItem> ChannelObjects
        {
            get { return channelObjects; }
            set
            {
                channelObjects = value;
                OnPropertyChanged();
            }
        }

        private async void SelectionModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (sender as ComboBox).SelectedItem as ComboBoxItem;
            if (item == null)
                return;

            if (init)
                return;

            ChSelectionState newState = (ChSelectionState)item.Tag;
            // RestorePreviousSelection sets SelectedItem back to currentState's item, which raises
            // this handler again; this check makes that re-entry return without prompting.
            if (currentState == newState)
                return;

            // On a legally relevant instrument without software authentication, the mode may not
            // change: warn and revert.
            if (InstrumentManager.Models.ApplicationModel.Instance.OpenedInstrument.SelectedIsLegal && PasswordHelper.Instance.IsNotSwAuthenticated)
            {
                Helpers.IMUtilities.ShowMessage(Warnings.I048, Warnings.I, null, null, null, MessageBoxImage.Exclamation, MessageBoxResult.None);
                RestorePreviousSelection();
                return;
            }

            string message = newState == ChSelectionState.Auto ? Messages.ChannelAutoSetting : Messages.ChannelManualSetting;
            if (Helpers.IMUtilities.ShowMessage(message, Warnings.I015, Messages.Proceed, Messages.Cancel, null, MessageBoxImage.Exclamation, MessageBoxResult.Yes) != MessageBoxResult.Yes)
            {
                RestorePreviousSelection();
                return;
            }

            vm.IsBusy = true;
            var result = await ExecSelectionChange(newState);
            vm.IsBusy = false;

            // Only a successful device change commits the new state; otherwise the combo box goes
            // back to the old mode.
            if (result)
                SetCurrentState(newState);
            else
                RestorePreviousSelection();
        }

        private void RestorePreviousSelection()
        {
            SelectionModeComboBox.SelectedItem = comboItems.FirstOrDefault(p => (ChSelectionState)p.Tag == currentState);
        }

        private async Task<bool> ExecSelectionChange(ChSelectionState state)
        {
            // Auto mode: scan and mark every detected channel active, then enable auto search on
            // the device. A missing "Modbus_state" parameter still counts as success.
            if (state == ChSelectionState.Auto)
            {
                await ScanChannels(true);

                if (!await ExtendedModbus.EnableAutoSearchAtStartup())
                    return false;

                Parameter pfw = pHelper.GetParameter("Modbus_state");
                if (pfw == null) return true;
                pfw.SetCurrentValue(1, false);

                return true;
            }

            // Manual mode writes the current channel mask before disabling auto search; each
            // failure shows its own error and returns false so the caller reverts the combo box.
            // If the write succeeds and the disable fails, the mask stays written.
            if (state == ChSelectionState.ManualReadOnly)
            {
                var result = await WriteChannelSelection();
                if (!result)
                {
                    Helpers.IMUtilities.ShowMessageError(Warnings.E042);
                    return false;
                }

                if (!await ExtendedModbus.DisableAutoSearchAtStartup())
                {
                    Helpers.IMUtilities.ShowMessageError(Warnings.E043);
                    return false;
                }

                Parameter pd = pHelper.GetParameter("ActiveA_Num");
                if (pd == null) return true;
                pd.SetCurrentValue(0, false);
            }

            // Other states, such as ManualEdit, need no device work and report success.
            return true;
        }

        /// <summary>
        /// Bit i of the returned mask marks channel Id i as detected: a value of 0b0101 with
        /// channelNumber 4 marks channels 0 and 2 detected and 1 and 3 not. ChannelObjects must
        /// hold an item for every Id from 0 to channelNumber - 1, or the lookup below throws. A
        /// null mask leaves the flags unchanged.
        /// </summary>
        private async Task ScanChannels(bool activateScannelChannels)
        {
            var activeChannels = await ExtendedModbus.SearchActiveChannels();

            var list = new ObservableCollection<ChannelListItem>(
                ChannelObjects.Select(p => p.Clone() as ChannelListItem).ToList()
                );

            if (activeChannels != null)
            {
                for (int i = 0; i < channelNumber; i++)
                {
                    list.FirstOrDefault(p => p.Id == i).IsDetected = ((activeChannels.Value >> i) & 1) == 1;

                    if (activateScannelChannels)
                        list.FirstOrDefault(p => p.Id == i).IsActive = ((activeChannels.Value >> i) & 1) == 1;
                }
            }

            // A new collection is assigned so the ChannelObjects setter raises PropertyChanged and
            // the list rebinds.
            ChannelObjects = new ObservableCollection<ChannelListItem>(
                list.Select(p => p.Clone() as ChannelListItem).ToList()
                );
        }

        /// <summary>
        /// Connection timers are stopped for the write and restarted from the set StopTimers
        /// returned, whether or not the write succeeded. Bit i is set for each active channel Id i:
        /// channels 0, 1 and 3 active give 1 + 2 + 8 = 11.
        /// </summary>
        private async Task<bool> WriteChannelSelection()
        {
            ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();

            ushort output = 0;
            for (int i = 0; i < channelNumber; i++)
            {
                if (ChannelObjects.FirstOrDefault(p => p.Id == i).IsActive)
                    output = (ushort)(output | 1 << i);
            }
            var result = await ExtendedModbus.WriteActiveChannel(output);

            await ConnectionTimers.Instance.StartTimer(timers);

            return result;
        }

        private async void SaveChannelEditButton_Click(object sender, RoutedEventArgs e)
        {
            // All returns true on an empty collection, so an empty list is refused the same way as
            // one with no active channel.
            if (ChannelObjects.All(p => !p.IsActive))
            {
                IMUtilities.ShowMessage(Warnings.I059, "", null, null, null, MessageBoxImage.None, MessageBoxResult.None);
                return;
            }
            vm.IsBusy = true;

            // Errors below are reported, but the control still returns to ManualReadOnly whatever
            // the results.
            var selectionResult = await WriteChannelSelection();

            if (!selectionResult)
            {
                Helpers.IMUtilities.ShowMessageError(Warnings.E042);
            }

            var autoSearchResult = await ExtendedModbus.DisableAutoSearchAtStartup();

            if (!autoSearchResult)
            {
                Helpers.IMUtilities.ShowMessageError(Warnings.E043);
            }

            vm.IsBusy = false;
            SetCurrentState(ChSelectionState.ManualReadOnly);
        }

        /// <summary>
        /// Restores the snapshot taken on entering edit mode, if any, and leaves edit mode without
        /// writing to the device.
        /// </summary>
        private void CancelEditButton_Click(object sender, RoutedEventArgs e)
        {
            if (initialStatus != null)
                ChannelObjects = new ObservableCollection<ChannelListItem>(
                initialStatus.Select(p => p.Clone() as ChannelListItem).ToList()
                );
            SetCurrentState(ChSelectionState.ManualReadOnly);
        }

        /// <summary>
        /// Uses the same authentication rule as the mode combo box, then snapshots the list so
        /// Cancel can undo the edits.
        /// </summary>
        private void EditChannelsButton_Click(object sender, RoutedEventArgs e)
        {
            if (InstrumentManager.Models.ApplicationModel.Instance.OpenedInstrument.SelectedIsLegal && PasswordHelper.Instance.IsNotSwAuthenticated)
            {
                InstrumentManager.Helpers.IMUtilities.ShowMessage(InstrumentManager.Properties.Warnings.I048, InstrumentManager.Properties.Warnings.I, null, null, null, MessageBoxImage.Exclamation, MessageBoxResult.None);
                return;
            }

            if (ChannelObjects == null)
                return;

            initialStatus = new ObservableCollection<ChannelListItem>(
                ChannelObjects.Select(p => p.Clone() as ChannelListItem).ToList()
                );

            SetCurrentState(ChSelectionState.ManualEdit);
        }

        /// <summary>
        /// Scans with activation off, so only IsDetected changes; the scan icons then show until
        /// the next SetCurrentState, which hides them in every state.
        /// </summary>
        private async void ScanChanelsButton_Click(object sender, RoutedEventArgs e)
        {
            vm.IsBusy = true;
            await ScanChannels(false);
            ShowScanIcons = true;
            vm.IsBusy = false;
        }

        /// <summary>
        /// State is stored before UpdateUI reads it, and listeners are notified only after the UI
        /// matches the new state.
        /// </summary>
        public void SetCurrentState(ChSelectionState state)
        {
            currentState = state;
            UpdateUI();
            this.OnStateChangeRequest();
        }

        /// <summary>
        /// Auto disables the list and hides the buttons panel; ManualReadOnly shows the panel with
        /// the edit button; ManualEdit enables the list and hides the edit button.
        /// </summary>
        private void UpdateUI()
        {
            ChSelectionState state = currentState;
            switch (state)
            {
                case ChSelectionState.Auto:
                    ChannelList.IsEnabled = false;
                    ButtonsPanel.Visibility = System.Windows.Visibility.Collapsed;
                    ShowScanIcons = false;
                    break;

                case ChSelectionState.ManualReadOnly:
                    ChannelList.IsEnabled = false;
                    ButtonsPanel.Visibility = System.Windows.Visibility.Visible;
                    EditChannelsButton.Visibility = System.Windows.Visibility.Visible;
                    ShowScanIcons = false;
                    break;

                case ChSelectionState.ManualEdit:
                    ChannelList.IsEnabled = true;
                    ButtonsPanel.Visibility = System.Windows.Visibility.Visible;
                    EditChannelsButton.Visibility = System.Windows.Visibility.Collapsed;
                    ShowScanIcons = false;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Raised after every call to SetCurrentState; it carries no data about the new state.
        /// </summary>
        public event EventHandler StateChangeRequest;

        protected void OnStateChangeRequest()
        {
            this.StateChangeRequest?.Invoke(this, EventArgs.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void DeselectAllButton_Click(object sender, RoutedEventArgs e)
        {
            CheckListHandler(false, true);
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            CheckListHandler(true, true);
        }

        private void SelectScannedButton_Click(object sender, RoutedEventArgs e)
        {
            CheckListHandler(true, false);
        }

        /// <summary>
        /// With all true every IsActive is set to check; with all false check is ignored and each
        /// IsActive copies IsDetected from the last scan, which is what the select-scanned button
        /// relies on.
        /// </summary>
        private void CheckListHandler(bool check, bool all)
        {
            var list = new ObservableCollection<ChannelListItem>(
                ChannelObjects.Select(p => p.Clone() as ChannelListItem).ToList()
                );

            foreach (var s in list)
            {
                s.IsActive = all ? check : s.IsDetected;
            }

            // Assigned as a new collection so the setter raises PropertyChanged and bound views
            // refresh.
            ChannelObjects = new ObservableCollection<ChannelListItem>(
                list.Select(p => p.Clone() as ChannelListItem).ToList()
                );
        }
    }
}
