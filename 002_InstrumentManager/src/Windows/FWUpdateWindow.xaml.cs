/*
 * Hosts the firmware update view model and starts the update as soon as the window loads. The view
 * model can close the window through CloseAction or its ClosingRequest event, and both paths pass
 * through the Closing handler. While an update is running, that handler asks the user before
 * letting the window close. Once a close is allowed, the handler stops all update work.
 * UpdateResult is set to true when the view model reports no progress error.
 */
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.Models;
using InstrumentManager.ViewModels;


using InstrumentManager.Properties;
using System.ComponentModel;
using InstrumentManager.Helpers;
using Serilog;

namespace InstrumentManager.Windows
{
    public partial class FWUpdateWindow : Window
    {
        private readonly FWUpdateViewModel vm;
        public bool UpdateResult { set; get; }
        public Instrument Instrument { get; }
        
        public FWUpdateWindow(Instrument instrument, string? fileName = null)
        {
            InitializeComponent();

            // The view model gets a reference to this window through its owner field.
            vm = new FWUpdateViewModel(instrument, fileName) { owner = this };
            this.Closing += FWUpdateWindow_Closing;
            UpdateResult = false;

            DataContext = vm;

            // A CloseAction the view model already set is kept, and Close is only the fallback.
            if (vm.CloseAction == null) vm.CloseAction = Close;
            vm.ClosingRequest += (sender, e) => Close();
            Instrument = instrument;
        }

        private void StatusTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest status line in view as text is appended.
            StatusTextBox.ScrollToEnd();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void FWUpdateWindow_Closing(object? sender, CancelEventArgs e)
        {
            bool cancelClosing = false;
            if (vm.PreventClosing)
            {
                Log.ForContext<FWUpdateWindow>().Warning($"FirmWareUpdate kill everything -> user opted not to exit");
                // The default answer is No, and any result except Yes, including dismissing the
                // box, cancels the close and lets the update continue.
                if (IMUtilities.ShowMessage(Warnings.I053, Warnings.I, Messages.Exit,
                    Messages.ContinueUpdate, null, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    cancelClosing = true;
                }
            }

            if (!cancelClosing)
            {
                if (vm.PreventClosing)
                    Log.ForContext<FWUpdateWindow>().Warning("FirmWareUpdate kill everything -> had sucessfully run");
                // This runs on every close that is not cancelled, whether or not an update was
                // still running.
                vm.KillEverything();
            }

            // This is recorded even when the close is cancelled, so UpdateResult follows
            // ProgressError at each close attempt.
            UpdateResult = vm.ProgressError == false;
            e.Cancel = cancelClosing;
        }

        private void FWUpdateWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            vm.ExecFWUpdate();
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the whole status log text to the clipboard.
            Clipboard.SetText(StatusTextBox.Text);
        }
    }
}
