/*
 * A step-by-step WPF wizard that sends channel equalization commands over ExtendedModbus and shows
 * progress as a per-channel bar chart. Each Next click first runs the device action for the
 * current page in HandleNextClick, then picks the following page from GetNextIndex, or the Error
 * page if the device returned a code. ChangePage stores the state and SetNewPageUI redraws texts
 * and buttons for it. The fields currentPage, currentPoint, currentError and equalizationMaxPoints
 * carry the wizard's progress between clicks. Reset must be called to start a new run, because
 * closing only hides the control.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using InstrumentManager.Windows;
using LiveCharts.Configurations;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InstrumentManager.UControls
{
    /// <summary>
    /// Lógica de interacción para EqualizationWizard.xaml
    /// </summary>
    public partial class EqualizationWizard : UserControl
    {
        /// <summary>
        /// Taken from the parent window's DataContext; it also becomes this control's DataContext,
        /// so the XAML bindings and the device calls share one view model.
        /// </summary>
        private readonly MultichannelViewModel multichannelVm;
        private EqualizationState currentPage;
        /// <summary>
        /// Index of the next equalization point to send; it starts at 0 on the SetZero page and
        /// goes up by one after each accepted point.
        /// </summary>
        private int currentPoint;
        /// <summary>
        /// Zero means no error; any other value is a device or wizard code that SetNewPageUI turns
        /// into a message and a visible warning icon.
        /// </summary>
        private int currentError;
        private EqualizationMode selectedEqualizationMode;
        /// <summary>
        /// Stays 0 until the first Next click has finished, since it is only recalculated at the
        /// end of WizardNextButton_Click.
        /// </summary>
        private int equalizationMaxPoints;

        public EqualizationWizard(MultichannelWindow parent)
        {
	        InitializeComponent();
            multichannelVm = parent.DataContext as MultichannelViewModel;
	        // Reset draws the Welcome page, which reads multichannelVm, so the view model must be
	        // assigned before this call.
	        Reset();

            // The bar colour is picked per channel whenever the chart draws: on the Goodbye page
            // every bar is green. On other pages a bar is green only if the matching ChannelStatus
            // entry is equalized, and red otherwise.
            EqualizationSeries.Configuration = Mappers.Xy<DistributionModel>()
            .X(p => p.Channel)
            .Y(p => p.ChannelMvv)
            .Fill(p => currentPage == EqualizationState.Goodbye ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(176, 0, 255, 0))
                : multichannelVm.ChannelStatus.FirstOrDefault(q => p.Channel == q.Id).IsEqualized ?
                    new SolidColorBrush(System.Windows.Media.Color.FromArgb(176, 0, 255, 0))
                    : new SolidColorBrush(System.Windows.Media.Color.FromArgb(176, 255, 0, 0)));

            DataContext = multichannelVm;
        }

        /// <summary>
        /// Restarts the wizard at the Welcome page with no point sent and no error;
        /// selectedEqualizationMode and equalizationMaxPoints keep their old values.
        /// </summary>
        public void Reset()
        {
            currentPoint = 0;
            currentError = 0;
            ChangePage(EqualizationState.Welcome);
        }

        /// <summary>
        /// Shows only the panel and buttons that belong to currentPage, then sets the warning icon
        /// and the cancel button from the shared state.
        /// </summary>
        private void SetNewPageUI()
        {
            switch (currentPage)
            {
                case EqualizationState.Welcome: //Bienvenida
                    Title.Text = Warnings.EQ;
                    Description.Text = Warnings.EQ01 + Environment.NewLine + Environment.NewLine + Warnings.EQ02;

                    DisplayPanel.Visibility = System.Windows.Visibility.Collapsed;

                    WizardStartButton.Visibility = System.Windows.Visibility.Visible;
                    WizardNextButton.Visibility = System.Windows.Visibility.Collapsed;
                    WizardFinishButton.Visibility = System.Windows.Visibility.Collapsed;

                    // When the device offers several modes, the mode buttons replace the start
                    // button, so a mode must be picked before the wizard can start.
                    if (multichannelVm.MultipleEQModesAvailable == true)
                    {
                        EqualizationModePanel.Visibility = System.Windows.Visibility.Visible;
                        WizardStartButton.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        EqualizationModePanel.Visibility = System.Windows.Visibility.Collapsed;
                        WizardStartButton.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case EqualizationState.SetZero:
	                Title.Text = Warnings.EQ03;
                    Description.Text = Warnings.EQ04;
                    DisplayPanel.Visibility = System.Windows.Visibility.Visible;
                    EqualizationModePanel.Visibility = System.Windows.Visibility.Collapsed;
                    WizardStartButton.Visibility = System.Windows.Visibility.Collapsed;
                    WizardNextButton.Visibility = System.Windows.Visibility.Visible;
                    WizardFinishButton.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case EqualizationState.SetChannel:
                    Title.Text = string.Format(Warnings.EQ07, currentPoint);

                    // The default mode is only still selected when no mode was parsed from a
                    // button tag, because a parsed default is swapped for CORNER.
                    if (selectedEqualizationMode == default(EqualizationMode))
                        Description.Text = Warnings.EQ08 + Environment.NewLine + Environment.NewLine + Warnings.EQ09;
                    else
                        Description.Text = Warnings.EQ19 + Environment.NewLine + Environment.NewLine + Warnings.EQ20;

                    DisplayPanel.Visibility = System.Windows.Visibility.Visible;
                    EqualizationModePanel.Visibility = System.Windows.Visibility.Collapsed;
                    WizardStartButton.Visibility = System.Windows.Visibility.Collapsed;
                    WizardNextButton.Visibility = System.Windows.Visibility.Visible;
                    WizardFinishButton.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case EqualizationState.Goodbye: //Despedida
                    Title.Text = Warnings.EQ05;
                    Description.Text = Warnings.EQ06;
                    DisplayPanel.Visibility = System.Windows.Visibility.Visible;
                    EqualizationModePanel.Visibility = System.Windows.Visibility.Collapsed;
                    WizardStartButton.Visibility = System.Windows.Visibility.Collapsed;
                    WizardNextButton.Visibility = System.Windows.Visibility.Collapsed;
                    WizardFinishButton.Visibility = System.Windows.Visibility.Visible;
                    break;
                case EqualizationState.Error: //Error
                    Title.Text = Warnings.E.ToUpper();

                    string errorText;
                    // Codes 2, 4, 8, 16 and 32 have their own messages; any other code, such as
                    // one returned by the device, is written into the generic message.
                    switch (currentError)
                    {
                        case 2:
                            errorText = Warnings.EQ10;
                            break;
                        case 4:
                            errorText = Warnings.EQ11;
                            break;
                        case 8:
                            errorText = Warnings.EQ12;
                            break;
                        case 16:
                            errorText = Warnings.EQ13;
                            break;
                        case 32:
                            errorText = Warnings.EQ21;
                            break;
                        default:
	                        errorText = string.Format(Warnings.EQ14, currentError);
	                        break;
                    }

                    Description.Text = errorText + Environment.NewLine + Environment.NewLine + Warnings.EQ15;

                    DisplayPanel.Visibility = System.Windows.Visibility.Collapsed;
                    EqualizationModePanel.Visibility = System.Windows.Visibility.Collapsed;
                    WizardStartButton.Visibility = System.Windows.Visibility.Collapsed;
                    WizardNextButton.Visibility = System.Windows.Visibility.Collapsed;
                    WizardFinishButton.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                default:
                    // Reaching an unknown state counts as error 1, so the warning icon below is
                    // shown.
                    currentError = 1;
                    Title.Text = Warnings.EQ16;
                    Description.Text = string.Format(Warnings.EQ17, currentPage);
                    DisplayPanel.Visibility = System.Windows.Visibility.Collapsed;
                    EqualizationModePanel.Visibility = System.Windows.Visibility.Collapsed;
                    WizardStartButton.Visibility = System.Windows.Visibility.Collapsed;
                    WizardNextButton.Visibility = System.Windows.Visibility.Collapsed;
                    WizardFinishButton.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }

            if (currentError == 0)
                WarningIcon.Visibility = System.Windows.Visibility.Collapsed;
            else
                WarningIcon.Visibility = System.Windows.Visibility.Visible;

            // Cancel is disabled only on the Goodbye page, where the run is already complete.
            if (currentPage != EqualizationState.Goodbye)
                WizardCancelButton.IsEnabled = true;
            else
                WizardCancelButton.IsEnabled = false;
        }

        private void ChangePage(EqualizationState value)
        {
            currentPage = value;
            SetNewPageUI();
        }

        /// <summary>
        /// SetChannel repeats while currentPoint is at most equalizationMaxPoints. With 4 active
        /// channels the maximum is 2. Points 0, 1 and 2 are sent, and after point 2 currentPoint
        /// becomes 3, which moves the wizard to Goodbye.
        /// </summary>
        private EqualizationState GetNextIndex(EqualizationState current) {
            switch (current) {
                case EqualizationState.Welcome:
                    return EqualizationState.SetZero;
                case EqualizationState.SetZero:
                    return EqualizationState.SetChannel;
                case EqualizationState.SetChannel:
                    return currentPoint < equalizationMaxPoints + 1 ? EqualizationState.SetChannel : EqualizationState.Goodbye;
                case EqualizationState.Goodbye:
                    return EqualizationState.Welcome;
                default:
                    return EqualizationState.NotFound;
            }
        }

        /// <summary>
        /// Returns true when the wizard should move on, to the next page or to the Error page.
        /// Returns false to stay on the current page, for example after a failed device call, or
        /// when the wizard has been closed.
        /// </summary>
        private async Task<bool> HandleNextClick()
        {
            switch (currentPage)
            {
                case EqualizationState.Welcome:
                    // The mode is sent to the device only when several modes exist; if that call
                    // fails, the Welcome page stays so the user can try again.
                    if (multichannelVm.MultipleEQModesAvailable && !await multichannelVm.SetEqualizationMode(selectedEqualizationMode))
                        return false;
                    multichannelVm.SetEqualizedChannel(false, true, selectedEqualizationMode);
                    return await ExtendedModbus.TerminateEqualization();
                case EqualizationState.SetZero:
                case EqualizationState.SetChannel:
                    var res = await ExtendedModbus.SetEqualizationPoint(currentPoint);
                    // A nonzero device result is kept as currentError and true is returned so the
                    // caller shows the Error page; currentPoint is not increased.
                    if (res != 0)
                    {
                        currentError = res;
                        return true;
                    }

                    // After the last point the channels are marked as equalized and the device
                    // flag is set. If setting the flag fails, currentPoint is not increased, so
                    // the next click sends the same point again.
                    if (currentPoint >= equalizationMaxPoints)
                    {
                        multichannelVm.SetEqualizedChannel(true, false, selectedEqualizationMode);
                        if (!await ExtendedModbus.ActivateEqualizationFlag())
                            return false;
                    }

                    currentPoint++;
                    return true;
                case EqualizationState.Goodbye:
                case EqualizationState.Error:
                    CloseWizard();
                    return false;
                default:
                    return false;
            }
        }

        private void CloseWizard()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// On the Welcome page the mode comes from the clicked button's Tag, which must parse as an
        /// EqualizationMode name.
        /// </summary>
        private async void WizardNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentPage == EqualizationState.Welcome)
            {
                IconButton button = (IconButton)sender;
                EqualizationMode equalizationMode;

                if (button != null && button.Tag != null && Enum.TryParse(button.Tag.ToString(), out equalizationMode))
                {
                    if (equalizationMode == default(EqualizationMode))
                        equalizationMode = EqualizationMode.CORNER;
                    selectedEqualizationMode = equalizationMode;
                }

                // AXIS mode needs an even number of active channels; with an odd number the wizard
                // goes straight to error 32 without contacting the device.
                if (selectedEqualizationMode == EqualizationMode.AXIS && multichannelVm.ActiveChannelNumber % 2 != 0)
                {
                    currentError = 32;
                    ChangePage(EqualizationState.Error);
                    return;
                }
            }

	        // IsBusy stays true while the device calls run and is cleared only at the end of the
	        // handler.
	        multichannelVm.IsBusy = true;
            var proceed = await HandleNextClick();

            if (proceed)
            {
                if (currentError != 0)
                    ChangePage(EqualizationState.Error);
                else
                    ChangePage(GetNextIndex(currentPage));
            }

            // Up to 3 active channels, each channel count is used as the last point index; above
            // 3, half the count is used with integer division, so 5 channels give 2.
            if (multichannelVm.ActiveChannelNumber <= 3)
                equalizationMaxPoints = multichannelVm.ActiveChannelNumber;
            else
                equalizationMaxPoints = multichannelVm.ActiveChannelNumber / 2;
            
            multichannelVm.IsBusy = false;
        }

        private void WizardCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Once device steps have begun, leaving needs confirmation; any answer other than Yes
            // keeps the wizard open.
            if (currentPage != EqualizationState.Welcome && currentPage != EqualizationState.Error && currentPage != EqualizationState.NotFound)
            {
                var res = IMUtilities.ShowMessage(Warnings.EQ18, Warnings.I015, Messages.Exit, Messages.ContinueEq, null, MessageBoxImage.Exclamation);
                if (res != MessageBoxResult.Yes)
                    return;
            }

            CloseWizard();
        }
    }
}
