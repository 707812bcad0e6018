/*
 * Shows a serial-port settings dialog: the constructor fills the controls from the stored
 * application settings, and Save (or the Return key) reads them back and hands them to
 * SettingsHelper before closing the dialog. A defaults link resets only the on-screen controls
 * after confirmation, so nothing is stored until Save runs.
 */
using System.Windows;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Controls;
using InstrumentManager.Helpers;
using InstrumentManager.Properties;
using System.Windows.Controls.Primitives;

namespace InstrumentManager.Windows
{
    public partial class PortSettingsWindow : Window
    {
        /// <summary>
        /// Baud-rate choices; each Tag holds the rate as a boxed int, and "Auto" uses 0.
        /// </summary>
        private readonly List<ComboBoxItem> comboItems;

        public PortSettingsWindow()
        {

            comboItems = new List<ComboBoxItem> {
                new ComboBoxItem { Content = "Auto", Tag = 0 },
                new ComboBoxItem { Content = "2400", Tag = 2400 },
                new ComboBoxItem { Content = "4800", Tag = 4800 },
                new ComboBoxItem { Content = "9600", Tag = 9600 },
                new ComboBoxItem { Content = "19200", Tag = 19200 },
                new ComboBoxItem { Content = "38400", Tag = 38400 },
                new ComboBoxItem { Content = "115200", Tag = 115200 },
            };    

            InitializeComponent();

            // Binding Return to a window-level command makes Enter act as Save from anywhere in
            // the dialog.
            var command = new RoutedCommand();
            command.InputGestures.Add(new KeyGesture(Key.Return));
            CommandBindings.Add(new CommandBinding(command, SaveButton_Click));


            SPBaudComboBox.ItemsSource = comboItems;
            // If the stored rate matches no Tag, FirstOrDefault yields null and the combo box
            // stays unselected.
            SPBaudComboBox.SelectedItem = SPBaudComboBox.Items.Cast<ComboBoxItem>()
                                            .FirstOrDefault(p => (int)p.Tag == Settings.Default.SPBaudRate);


            SPAddressIUD.Text = Settings.Default.SPAddress.ToString();
            SPDelayIUD.Text = Settings.Default.SPDelay.ToString();

            // If the stored parity matches none of these strings, no parity button starts checked.
            if (Settings.Default.SPParity == "None")    SPParityNone.IsChecked = true;
            if (Settings.Default.SPParity == "Odd")     SPParityOdd.IsChecked = true;
            if (Settings.Default.SPParity == "Even")    SPParityEven.IsChecked = true;

            if (Settings.Default.SPStopBit == "1")  SPStop1.IsChecked = true;
            if (Settings.Default.SPStopBit == "2")  SPStop2.IsChecked = true;

        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection the stored rate is kept; the result is object, hence the int
            // cast below.
            var baudIndex = (SPBaudComboBox.SelectedItem as ComboBoxItem)?.Tag ?? Settings.Default.SPBaudRate;
            var address = SPAddressIUD.Value != null ? (byte)SPAddressIUD.Value : (byte)1;
            var delay = SPDelayIUD.Value != null ? SPDelayIUD.Value.Value : 1;
            // IsChecked is bool?, so "!= false" also treats an unset state as checked; for
            // example, None unset and Even unchecked gives "Odd".
            var parity = SPParityNone.IsChecked != false ? "None" : ((bool)SPParityEven.IsChecked == true ? "Even" : "Odd");
            var stopbits = SPStop1.IsChecked != false ? "1" : "2";

            SettingsHelper.SaveSerialPortSettings((int)baudIndex, address, delay, parity, stopbits);

            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        private void DefaultLink_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a Yes answer resets the controls: 9600 baud, address 1, delay 50, parity None,
            // one stop bit.
            if (IMUtilities.ShowMessage(Warnings.I021, Warnings.I015, Messages.Yes, Messages.Cancel) == MessageBoxResult.Yes)
            {
                SPBaudComboBox.SelectedItem = SPBaudComboBox.Items.Cast<ComboBoxItem>()
                                            .FirstOrDefault(p => (int)p.Tag == 9600);

                SPAddressIUD.Text = "1";
                SPDelayIUD.Text = "50";

                SPParityNone.IsChecked = true;
                SPStop1.IsChecked = true;
            }
            
        }
    }
}
