/*
 * The dashboard window first refuses to open without a connected instrument. It then builds its
 * view model asynchronously, restores three display checkboxes from saved settings and, when the
 * hardware has inputs and outputs, builds read-only indicator rows bound to the view model. The
 * Net, Gross and Zero buttons share one sequence: set the wait flag, stop weight reading and the
 * connection timers, send a simple command by id, report a failure, then restart the same timers
 * and ask for a setpoint refresh. The Space key toggles freezing, and closing the window stops
 * both timer sources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.ViewModels;
using InstrumentManager.Properties;
using CommandErrors = InstrumentManager.Models.Constants.Collections.ModbusError;
using Serilog;

namespace InstrumentManager.Windows
{
    /// <summary>
    ///     Interaction logic for DashboardWindow.xaml
    /// </summary>
    public partial class DashboardWindow
    {
        /// <summary>
        /// Used only to look up the W_Tare parameter for the Net button check.
        /// </summary>
        private readonly ParameterHelper parameterHelper = new ParameterHelper();
        /// <summary>
        /// True while a Net, Gross or Zero sequence is between stopping and restarting the timers,
        /// so a further click during the awaits returns at once instead of starting an overlapping
        /// sequence.
        /// </summary>
        private bool wait;

        /// <summary>
        /// Stays null until Window_Loaded finishes awaiting Create, so the freeze and command
        /// handlers return early when it is null.
        /// </summary>
        private DashboardViewModel vm;

        #region Init

        /// <summary>
        ///     Dashboard window constructor.
        /// </summary>
        public DashboardWindow()
        {
            #region SHORTCUTS

            //freeze display shortcut
            var freezeDisplayCommand = new RoutedCommand();
            // The gesture and its binding are added before InitializeComponent, and the handler is
            // accepted because ExecutedRoutedEventArgs derives from RoutedEventArgs.
            freezeDisplayCommand.InputGestures.Add(new KeyGesture(Key.Space));
            CommandBindings.Add(new CommandBinding(freezeDisplayCommand, FreezeButton_Click));

            #endregion

            InitializeComponent();
        }

        /// <summary>
        ///     Loads vm and updates the view according to settings.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, which assumes it was opened with ShowDialog,
            // since WPF only allows DialogResult on dialogs.
            if (ApplicationModel.Instance.IsNotConnectedInstrument)
            {
                DialogResult = false;
                return;
            }

            // View Model Stuff
            vm = await DashboardViewModel.Create();
            // Assigned only after the await, so XAML bindings resolve against the created view
            // model.
            DataContext = vm;

            // Apply previous sesion UI settings
            ShowSetpointsCheckBox.IsChecked = Settings.Default.DashSetp;
            ShowStabilityCheckBox.IsChecked = Settings.Default.DashStab;
            Showe10CheckBox.IsChecked = Settings.Default.Dashe10;

            // Prepare for updating setpoints after close window.
            wait = false;

            // Closing request from the view model
            vm.ClosingRequest += (o, ea) => Close();

            // Setup necessary UI for Inputs/Outputs from HWX
            InOutUISetup();
        }

        #endregion

        #region EventHandlers

        /// <summary>
        ///     Freeze the dashboard vm to not update anything in the UI.
        /// </summary>
        private async void FreezeButton_Click(object sender, RoutedEventArgs e)
        {
            if (vm == null)
                return;
            // Does nothing when vm is null, as happens when Space is pressed before loading
            // completes.
            await vm.ToggleTimerStatus();
        }

        private async void NetButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (wait || vm == null)
                return;

            // The zero-tare check applies only to Wxxx hardware with an existing W_Tare parameter,
            // whose value is compared with zero at that parameter's number of decimals.
            Parameter tare = parameterHelper.GetParameter("W_Tare");
            if (IMUtilities.TypeFromCode(ApplicationModel.Instance.OpenedInstrument.SelectedHwCode.Code) == HwType.Wxxx &&
                tare != null && IMUtilities.DoubleEquals(tare.CurrentValue, 0d, tare.Decimals))
            {
                // If tare is 0, there's no actual change on this button function
                IMUtilities.ShowMessage(Warnings.I082);
                // Logs the handler name and returns without sending anything, leaving the timers
                // and the wait flag untouched.
                Log.ForContext<DashboardWindow>().Information(nameof(NetButton_OnClick));
                return;
            }

            // The flag is set before the first await, so a second click arriving during the stop,
            // command or restart is ignored.
            wait = true;
            vm.IsReadingWeight = false;
            // The timers returned here are handed back to StartTimer, so only these timers are
            // resumed after the command.
            ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();
            // Magic numbers == SETTARE paramId == 7
            CommandResult result = await CommandsHelper.ManageCommandSimple(ApplicationModel.Instance.OpenedInstrument, 7);
            // A failed command only shows E070, and the code still restores weight reading and the
            // timers.
            if (result.Error != CommandErrors.None)
            {
                IMUtilities.ShowMessageError(Warnings.E070);
                // Still attempt resuming polling
            }
            vm.IsReadingWeight = true;
            await ConnectionTimers.Instance.StartTimer(timers);
            // Set after the timers restart, so the setpoint refresh happens with polling running
            // again.
            vm.UpdateSetPoints = true;
            wait = false;
        }

        /// <summary>
        /// Runs the same stop, command and restart sequence as Net, with command id 9 and no tare
        /// check.
        /// </summary>
        private async void GrossButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (wait || vm == null)
                return;

            wait = true;
            vm.IsReadingWeight = false;
            ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();
            // "magic" number == 9; Id for Command 09 -> Set Gross or Net
            CommandResult result = await CommandsHelper.ManageCommandSimple(ApplicationModel.Instance.OpenedInstrument, 9);
            if (result.Error != CommandErrors.None)
            {
                IMUtilities.ShowMessageError(Warnings.E070);
                // Still attempt resuming polling
            }
            vm.IsReadingWeight = true;
            await ConnectionTimers.Instance.StartTimer(timers);
            vm.UpdateSetPoints = true;
            wait = false;
        }

        /// <summary>
        /// Runs the same sequence as Gross, using command id 8.
        /// </summary>
        private async void ZeroButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (wait || vm == null)
                return;

            wait = true;
            vm.IsReadingWeight = false;
            ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();
            // Magic numbers == SETZERO paramId == 8
            CommandResult result = await CommandsHelper.ManageCommandSimple(ApplicationModel.Instance.OpenedInstrument, 8);
            if (result.Error != CommandErrors.None)
            {
                IMUtilities.ShowMessageError(Warnings.E070);
                // Still attempt resuming polling
            }
            vm.IsReadingWeight = true;
            await ConnectionTimers.Instance.StartTimer(timers);
            vm.UpdateSetPoints = true;
            wait = false;
        }

        /// <summary>
        ///     Shows/hides the setpoints on dash and erases/redraw them on the histogram.
        /// </summary>
        private void ShowSetpointsCheckBox_Toggled(object sender, RoutedEventArgs e)
        {
            // The null-conditional treats a missing checkbox as unchecked, which takes the
            // hide-and-erase branch.
            bool? isChecked = ShowSetpointsCheckBox?.IsChecked;
            if (isChecked == true)
            {
                vm.IsSetpointsVisible = true;
            }
            else
            {
                vm.IsSetpointsVisible = false;
                // Setpoints are removed from the chart only when hiding them, while showing them
                // only sets the visibility flag.
                vm.EraseSetpointsOnChart();
            }

            // Config persistence
            Settings.Default.DashSetp = (ShowSetpointsCheckBox?.IsChecked).GetValueOrDefault();
            // Saving here lets Window_Loaded restore this choice in the next session.
            Settings.Default.Save();
        }

        /// <summary>
        ///     Shows/hides the stability on dash.
        /// </summary>
        private void ShowStabilityCheckBox_Toggled(object sender, RoutedEventArgs e)
        {
            // Config persistence
            Settings.Default.DashStab = ShowStabilityCheckBox.IsChecked.GetValueOrDefault();
            // Only persists the value, and the visible effect presumably comes from XAML bindings.
            Settings.Default.Save();
        }

        /// <summary>
        ///     Shows/hides the step on dash.
        /// </summary>
        private void Showe10CheckBox_Toggled(object sender, RoutedEventArgs e)
        {
            // Config persistence
            Settings.Default.Dashe10 = Showe10CheckBox.IsChecked.GetValueOrDefault();
            // Persists the checkbox state for Window_Loaded to restore.
            Settings.Default.Save();
        }

        /// <summary>
        ///     Stops the Realtime worker before closing the window.
        /// </summary>
        private async void DashboardWindow_Closing(object sender, CancelEventArgs e)
        {
            // e.Cancel is never set, so closing proceeds while these awaits run, and neither timer
            // source is restarted afterwards.
            if (vm != null)
                await vm.updateSetpointsTimer.StopAsync();
            // Called even when vm is null, so connection timers are stopped whether or not loading
            // completed.
            await ConnectionTimers.Instance.StopTimers();
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Sets up dynamically the golden strip UI in function of avaliable amount of I/O
        /// </summary>
        private void InOutUISetup()
        {
            // Assigned before the hardware check, so InStatus is an empty list rather than null
            // when there is no I/O, while OutStatus is left unset in that case.
            vm.InStatus = new List<bool>();

            if (!IMUtilities.AnyInOutFromCode(ApplicationModel.Instance.OpenedInstrument.SelectedHwCode.Code))
            {
                return;
            }

            // Only set here, and only for hardware reported as having inputs and outputs.
            vm.AnyInOut = true;

            // The input count is fixed at three, whatever the hardware code.
            for (int i = 0; i < 3; i++)
            {
                vm.InStatus.Add(false);
            }

            // For i = 0 this adds row 0 and a checkbox named InCheckBox0 showing the Input message
            // with 1, bound to InStatus[0]; IsHitTestVisible and Focusable are false, so only the
            // binding changes its state.
            for (int i = 0; i < vm.InStatus.Count; i++)
            {
                //Add row
                InputsGrid.RowDefinitions.Add(new RowDefinition());

                //Create UI
                var cb = new CheckBox
                {
                    Name = $"InCheckBox{i}",
                    Content = $"{Messages.Input} {i + 1}",
                    HorizontalAlignment = HorizontalAlignment.Center,
                    IsHitTestVisible = false,
                    Focusable = false,
                    Margin = new Thickness(2),
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };

                //Create binding
                var binding = new Binding
                {
                    Source = vm,
                    Path = new PropertyPath($"InStatus[{i}]"),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                //Setup UI of i - row
                Grid.SetRow(cb, i);
                // The checkbox is added to InputsGrid in the row set just before, and that row was
                // created at the start of this iteration.
                InputsGrid.Children.Add(cb);
                // Registering the name in the window's namescope lets the checkbox be found later
                // with FindName.
                RegisterName(cb.Name, cb);

                //Bind - Inputs
                cb.SetBinding(CheckBox.IsCheckedProperty, binding);
            }

            //Outputs
            vm.OutStatus = new List<bool>();

            // The output count is fixed at five, so OutputsGrid gets rows 0 to 4.
            for (int i = 0; i < 5; i++)
            {
                vm.OutStatus.Add(false);
            }

            for (int i = 0; i < vm.OutStatus.Count; i++)
            {
                //Add row
                OutputsGrid.RowDefinitions.Add(new RowDefinition());

                // Built the same way as the input checkboxes: display-only and centered, with a
                // number one higher than its index.
                CheckBox cb2 = new CheckBox
                {
                    Name = $"OutCheckBox{i}",
                    Content = $"{Messages.Output} {i + 1}",
                    HorizontalAlignment = HorizontalAlignment.Center,
                    IsHitTestVisible = false,
                    Focusable = false,
                    Margin = new Thickness(2),
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };

                // Points at OutStatus[i] on the view model, and the TwoWay mode has no user path
                // here because the checkbox cannot be clicked.
                Binding binding2 = new Binding
                {
                    Source = vm,
                    Path = new PropertyPath($"OutStatus[{i}]"),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                // Binding configuration for golden strip of outputs
                Grid.SetRow(cb2, i);
                OutputsGrid.Children.Add(cb2);
                RegisterName(cb2.Name, cb2);
                // Bound after being placed and registered, matching the input loop.
                cb2.SetBinding(CheckBox.IsCheckedProperty, binding2);
            }
        }

        #endregion
    }
}
