/*
 * WPF code-behind for a calibration window where the user adds weighted calibration points, sets
 * or shifts the zero point and deletes points; each action is handed to a view model that is built
 * asynchronously once the window has loaded. Every action that reaches the view model runs in the
 * same order: stop the shared connection timers, await the view model call, then restart the
 * real-calibration timer. Weight text may use a comma or a dot as decimal separator, because
 * commas are replaced by dots before parsing with the invariant culture. Closing the window stops
 * the timers, and the view model can ask for the window to close through its ClosingRequest event.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using static InstrumentManager.Ext.ConnectionTimers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.UControls;
using InstrumentManager.ViewModels;
using Window = System.Windows.Window;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for RealCalibrationWindow.xaml
    /// </summary>
    public partial class RealCalibrationWindow : Window
    {
        /// <summary>
        /// Used only to round the manual weight when its text box loses focus.
        /// </summary>
        private readonly ParameterHelper pHelper = new ParameterHelper();

        /// <summary>
        /// Shared singleton, so stopping or starting it here also affects every other user of the
        /// same instance.
        /// </summary>
        private readonly ConnectionTimers timers =
            Ext.ConnectionTimers.Instance;

        private readonly ApplicationModel model = ApplicationModel.Instance;

        /// <summary>
        /// Stays null until Window_Loaded finishes, so reading SomethingChanged before then throws
        /// a NullReferenceException.
        /// </summary>
        private RealCalibrationViewModel vm;

        public bool SomethingChanged => vm.SomethingChanged;

        public RealCalibrationWindow()
        {
            InitializeComponent();
        }

        private async void AddCalibrationPointButton_Click(
            object sender,
            RoutedEventArgs e
        )
        {
            // An empty box is ignored without any message.
            if (string.IsNullOrEmpty(ManualWeightTextBox.Text))
            {
                return;
            }

            // Because commas become dots, "1,5" parses as 1.5, but "1,000.5" becomes "1.000.5" and
            // fails, which shows the error E022.
            if (!double.TryParse(
                ManualWeightTextBox.Text.Replace(",", "."),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out double weightValue
            ))
            {
                IMUtilities.ShowMessageError(
                    Warnings.E022
                );
                return;
            }

            //We don't want zero points
            if (IMUtilities.DoubleEquals(weightValue, 0))
            {
                // Any weight that DoubleEquals treats as zero is rejected with a warning, and the
                // timers are left untouched.
                IMUtilities.ShowMessage(
                    Warnings.I073,
                    Warnings.I,
                    image: MessageBoxImage.Exclamation
                );
                return;
            }

            await timers.StopTimers();
            CalibErrors err = await vm.InsertCurrentPoint(weightValue);
            // The timer restarts before any result message is shown, so it is already running
            // while the message box is open.
            await timers.StartRealCalibTimer();
            // Error values with no case here, including the default value, show nothing.
            switch (err)
            {
                case CalibErrors.ModbusRefused:
                    IMUtilities.ShowMessageError(
                        Warnings.E007
                    );
                    break;

                case CalibErrors.PointAlreadyExists:
                    IMUtilities.ShowMessage(
                        Warnings.I010,
                        Warnings.I,
                        image: MessageBoxImage.Exclamation
                    );
                    break;

                case CalibErrors.PointsFull:
                    IMUtilities.ShowMessage(
                        string.Format(Warnings.I011, model.RealCalibrationMaxPoints),
                        Warnings.I,
                        image: MessageBoxImage.Exclamation
                    );
                    // The message is filled with the model's maximum point count.
                    break;
            }
        }

        private async void SetZeroButton_OnClick(object sender, RoutedEventArgs e)
        {
            await timers.StopTimers();
            await vm.SetCurrentZeroPoint();
            await timers.StartRealCalibTimer();
        }

        private async void MoveZeroPointButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ManualZeroWeightTextBox.Text))
            {
                return;
            }

            // Thanks to the short-circuit &&, confirmation is only asked after a successful parse;
            // text that fails to parse is ignored without a message.
            if (double.TryParse(
                ManualZeroWeightTextBox.Text.Replace(",", "."),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out double value
            ) && IMUtilities.ShowMessage(
                Formats.I067,
                Warnings.I015,
                Messages.SetValue,
                Messages.Cancel,
                image: MessageBoxImage.Question
            ) == MessageBoxResult.Yes)
            {
                await timers.StopTimers();
                CalibErrors err = await vm.MoveZeroPoint(value);
                await timers.StartRealCalibTimer();
                // Only default(CalibErrors) counts as success; any other value shows the same
                // error E007, whatever it is.
                if (err != default(CalibErrors))
                {
                    IMUtilities.ShowMessageError(
                        Warnings.E007
                    );
                }
            }
        }

        private async void DeletePointButton_Click(object sender, RoutedEventArgs e)
        {
            // The point comes from the clicked button's DataContext; if the sender is not a Button
            // or the context is not a point, nothing happens.
            RealCalibrationPoint p = (sender as Button)?.DataContext as RealCalibrationPoint;
            if (p != null)
            {
                if (IMUtilities.ShowMessage(
                    Warnings.I070,
                    Warnings.I015,
                    Messages.Delete,
                    Messages.Cancel
                ) == MessageBoxResult.Yes)
                {
                    await timers.StopTimers();
                    await vm.RemovePoint(p);
                    await timers.StartRealCalibTimer();
                }
            }
        }

        private async void DeleteAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (IMUtilities.ShowMessage(
                Warnings.I063,
                Warnings.I015,
                Messages.Delete,
                Messages.Cancel
            ) == MessageBoxResult.Yes)
            {
                await timers.StopTimers();
                await vm.RemoveEveryPoint();
                await timers.StartRealCalibTimer();
            }
        }

        private void ManualWeightTextBox_OnLostKeyboardFocus(
            object sender,
            KeyboardFocusChangedEventArgs e
        )
        {
            if (double.TryParse(
                ManualWeightTextBox.Text.Replace(",", "."),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out double value
            ))
            {
                // Invalid text is left as typed. ToString uses the current culture and may write a
                // comma, which the parsing above accepts.
                ManualWeightTextBox.Text = pHelper.GetRoundedValue(value).ToString();
            }
        }

        private void ManualWeightTextBox_OnPreviewTextInput(
            object sender,
            TextCompositionEventArgs e
        )
        {
            // Only the last character of the input is tested for a digit; otherwise the input
            // passes only if its first character is '-', '.' or ','. For example, "a" is blocked
            // and "," passes.
            if (!char.IsDigit(e.Text, e.Text.Length - 1))
            {
                if (!e.Text[0].Equals('-') && !e.Text[0].Equals('.') && !e.Text[0].Equals(','))
                {
                    e.Handled = true;
                }
            }
        }

        private async void RealCalibrationWindow_Closing(
            object sender,
            CancelEventArgs e
        )
        {
            // The close is not cancelled or delayed; the timers are only told to stop.
            await timers.StopTimers();
        }

        #region VM Events

        //Needed to convert async to sync (mandatory if I wish to show a message instead of showing an errored window)
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The warning below is modal and shown before DataContext is set, so the window's
            // bindings have no data while it is open.
            vm = await RealCalibrationViewModel.Create();
            IMUtilities.ShowMessage(
                Warnings.RealCalibrationWarning,
                Warnings.RealCalibrationMessageTitle,
                null,
                null,
                null,
                MessageBoxImage.None,
                MessageBoxResult.None
            );

            DataContext = vm;
            // Closing here raises the Closing event, which stops the timers.
            vm.ClosingRequest += (o, ea) => { Close(); };
        }
        #endregion
    }
}
