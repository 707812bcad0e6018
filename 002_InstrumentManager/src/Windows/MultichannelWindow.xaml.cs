/*
 * Hosts the multichannel settings window: the view model is the binding source, and a channel
 * selection control feeds its channel list back into it. An equalization wizard is built in code
 * as a hidden overlay and shown on demand. The equalize and delete actions check the password
 * first when SelectedIsLegal is set, and deleting also asks for confirmation. Loading fills the
 * view model before the selection control is set up, and closing stops the connection timers.
 */
using InstrumentManager.Models;
using InstrumentManager.UControls;
using System;
using System.Linq;
using System.Windows;

using InstrumentManager.ViewModels;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using InstrumentManager.Helpers;
using InstrumentManager.Properties;
using InstrumentManager.Ext;
using static InstrumentManager.Properties.Messages;
using Xceed.Wpf.Toolkit;
using static InstrumentManager.Properties.Warnings;
using MoreLinq;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for Multichannel.xaml
    /// </summary>
    public partial class MultichannelWindow : Window
    {
        private readonly MultichannelViewModel vm = new MultichannelViewModel();
        private readonly ApplicationModel model = ApplicationModel.Instance;
        /// <summary>
        /// Kept only until Window_Loaded, which passes it to the selection control once the model
        /// is loaded.
        /// </summary>
        private readonly ChSelectionState initialChSelState;
        public MultichannelWindow(ChSelectionState initialChSelState)
        {
            InitializeComponent();
            DataContext = vm;
            vm.ClosingRequest += (sender, e) => this.Close();
            this.initialChSelState = initialChSelState;
            ChSelectionControl.StateChangeRequest += this.ChSelectionControl_StateChangeRequest;
            // The wizard is not declared in XAML, so RegisterName below is what lets
            // FindName("equalizationWizard") in EqualizeButton_Click find it.
            var equalizationWizard = new EqualizationWizard(this)
            {
                Name = "equalizationWizard",
                Visibility = Visibility.Collapsed,
            };
            TestWindowMainGrid.Children.Add(equalizationWizard);
            RegisterName(equalizationWizard.Name, equalizationWizard);
            // Spanning every row and column, counted at construction, makes the wizard cover the
            // whole grid when visible.
            Grid.SetRowSpan(equalizationWizard, TestWindowMainGrid.RowDefinitions.Count);
            Grid.SetColumnSpan(equalizationWizard, TestWindowMainGrid.ColumnDefinitions.Count);
        }

        private void ChSelectionControl_StateChangeRequest(object sender, System.EventArgs e)
        {
            // Replaces the whole collection with clones of the control's items rather than sharing
            // the control's own item instances.
            this.vm.ChannelStatus = new ObservableCollection<ChannelListItem>(this.ChSelectionControl.ChannelObjects.Select(p => p.Clone() as ChannelListItem));
        }
        private async void EqualizeButton_Click(object sender, RoutedEventArgs e)
        {
            // The password check runs only when SelectedIsLegal is true; otherwise the wizard
            // opens directly.
            if (model.OpenedInstrument.SelectedIsLegal && !await PasswordHelper.Instance.IsAuthenticated(model.OpenedInstrument))
            {
                IMUtilities.ShowMessage(I048, I, null, null, null, MessageBoxImage.Exclamation);
                return;
            }
            (FindName("equalizationWizard") as EqualizationWizard).Reset();
            (FindName("equalizationWizard") as EqualizationWizard).Visibility = Visibility.Visible;
        }
        private async void DeleteEqButton_Click(object sender, RoutedEventArgs e)
        {
            if (model.OpenedInstrument.SelectedIsLegal && !await PasswordHelper.Instance.IsAuthenticated(model.OpenedInstrument))
            {
                IMUtilities.ShowMessage(I048, I, null, null, null, MessageBoxImage.Exclamation);
                return;
            }
            // Cancel is mapped to No, so closing the dialog without choosing Delete also aborts.
            if (IMUtilities.ShowMessage(I058, I015, Delete, Cancel, onCancel: MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }
            // The confirmation message appears only when the delete reports true.
            if (await Helpers.ExtendedModbus.DeleteEqualization())
            {
                IMUtilities.ShowMessage(I013);
            }
        }
        private async void Window_Closed(object sender, EventArgs e)
        {
            await Ext.ConnectionTimers.Instance.StopTimers();
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadModel must finish first, because SetInitialValues reads ChannelNumber and
            // ChannelStatus from the loaded view model.
            await this.vm.LoadModel();
            this.ChSelectionControl.SetInitialValues(this.vm.ChannelNumber, this.vm.ChannelStatus, this.initialChSelState, this.vm);
        }
    }
}
