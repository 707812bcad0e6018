/*
 * A dialog that lists instruments found by SelectConnectViewModel and either returns the chosen
 * one or runs a firmware procedure, depending on the mode passed to the constructor. The view
 * model gets a reference to the window and serves as its data context. A list refresh runs on load
 * and on Ctrl+R, and Return confirms in whichever mode is active. A context menu action gates
 * opening RestoreSerialNumberWindow behind a password check.
 */
using InstrumentManager.Models;
using InstrumentManager.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for SelectConnectWindow.xaml
    /// </summary>
    public partial class SelectConnectWindow : Window
    {
        SelectConnectViewModel viewModel;

        /// <summary>
        /// Chooses which confirm action the Return key is bound to: SelectButton_Click in Select
        /// mode, StartFirmwareButton_Click in Firmware mode.
        /// </summary>
        public enum Modes { Firmware, Select }

        /// <summary>
        /// Forwards to Window.Owner, so setting it places this dialog over the given window.
        /// </summary>
        public Window ParentWindow { get => Owner; set => Owner = value; }
        public Instrument SelectedInstrument { get; set; }

        public ModbusIdentity SelectedIdentity { get; set; }

        public SelectConnectWindow(Modes mode)
        {
            InitializeComponent();

            this.viewModel = new SelectConnectViewModel(mode, this);

            DataContext = this.viewModel;

            {
                var command = new RoutedCommand();
                command.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));

                this.CommandBindings.Add(new CommandBinding(command, RefreshButton_Click));
            }

            {
                // Both Return bindings are created, but only the one matching the mode is added,
                // so Return never triggers both actions.
                var command = new RoutedCommand();
                command.InputGestures.Add(new KeyGesture(Key.Return));

                if (mode == Modes.Select) {
                    this.CommandBindings.Add(new CommandBinding(command, SelectButton_Click));
                }
            }

            {
                var command = new RoutedCommand();
                command.InputGestures.Add(new KeyGesture(Key.Return));

                if (mode == Modes.Firmware) {
                    this.CommandBindings.Add(new CommandBinding(command, StartFirmwareButton_Click));
                }
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await viewModel.Refresh();
        }

        private async void StartFirmwareButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes with a true result only when the procedure reports success;
            // otherwise it stays open.
            if (await viewModel.StartFirmwareProcedure()) {
                DialogResult = true;
            }
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedInstrument = viewModel.GetInstrument();

            // With no instrument chosen, the dialog stays open and DialogResult is left unset.
            if (SelectedInstrument == null) {
                return;
            }

            DialogResult = true;
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            await viewModel.Refresh();
        }


        void RestoreSerial_MenuClick(object sender, RoutedEventArgs e)
        {
            if (viewModel.SelectedIdentity == null) {
                return;
            }

            var isCompromised = false;

            // Only the one CustomClient value named here skips the password prompt and sets
            // isCompromised directly.
            if (ApplicationModel.Instance.CustomClient != "Dimensión") { 

                var passwordDialog = new DigitalLoadcellConfigurator.Gui.PasswordDialog();
                passwordDialog.Owner = this;
                if (passwordDialog.ShowDialog() != true) {
                    return;
                }

                var password = passwordDialog.Password;
                var fixedDateStr = "2221212113041303";
                // A password starting with this fixed prefix is accepted without the time check
                // below.
                if (password.StartsWith(fixedDateStr)) {
                    isCompromised = true;
                }
                else {
                    // Example: "05-20" becomes "0520", so hours = 24 - 5 = 19 and day = 31 - 20 =
                    // 11. It is accepted if now falls within one day before or after the 11th of
                    // the current month at 19:00.
                    password = password.Replace("-", "");
                    try {
                        var hex = password.Substring(0, 2);
                        var hex1 = password.Substring(2, 2);
                        var hours = int.Parse(hex);
                        var day = int.Parse(hex1);
                        hours = 24 - hours;
                        day = 31 - day;

                        var d = DateTime.Now;
                        var d1 = new DateTime(d.Year, d.Month, day, hours, 0, 0);

                        if (d < d1.Subtract(TimeSpan.FromDays(1)) || d > d1.AddDays(1)) {
                            return;
                        }
                        isCompromised = true;
                    }
                    catch (Exception) {
                        // Short input, non-numeric digits or a day or hour that DateTime rejects
                        // all end here, without any message.
                        return;
                    }
                }                
            }
            else {
                isCompromised = true;
            }

            if (isCompromised) {
                // The window is built from the identity selected in the view model, which was
                // checked for null at the start.
                var window = new RestoreSerialNumberWindow(viewModel.SelectedIdentity);
                window.Owner = this;
                window.ShowDialog();
            }
        }

    }
}
