/*
 * Shows a dialog with a boot instruction picture chosen by instrument model and a list of serial
 * ports. Refresh fills the port list on load and on Ctrl+R, and enables Proceed only when a port
 * exists. Proceed, by button or Enter, stores the chosen port in SelectedCom and the saved
 * settings, then closes the dialog with a true result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using InstrumentManager.Ext;

namespace InstrumentManager.Windows
{
    [Obsolete]
    public partial class BootInstructionsWindow
    {

        public string SelectedCom { get; set; }
        public BootInstructionsWindow(Int64 InstrumentModel)
        {
            InitializeComponent();
            DataContext = this;

            // Models below 620 get a picture only from 600 to 614, so 615 to 619 show none; 634 to
            // 659 and anything above 661 also leave the image empty.
            if (InstrumentModel < 620)
            {
                if (InstrumentModel >= 600 && InstrumentModel <= 614)
                {
                    InstructionImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/InstDB/Resources/boot_instructions_before_620.png"));
                }
            }else if (InstrumentModel <= 633)
            {
                InstructionImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/InstDB/Resources/boot_instructions_620_to_633.png"));
            }
            else if (InstrumentModel >= 660 && InstrumentModel <= 661)
            {
                InstructionImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/InstDB/Resources/boot_instructions_660.png"));
            }

            var RefreshCommand = new RoutedCommand();
            RefreshCommand.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(RefreshCommand, RefreshButton_Click));

            var OkCommand = new RoutedCommand();
            OkCommand.InputGestures.Add(new KeyGesture(Key.Return));
            // Enter runs Proceed only while the button is enabled, so it does nothing when Refresh
            // found no ports.
            CommandBindings.Add(new CommandBinding(OkCommand, ProceedButton_Click, (s, e) => e.CanExecute = ProceedButton.IsEnabled));
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Refresh();

        }

        private void ProceedButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedCom = Rs232Combo.SelectedItem as string;

            Properties.Settings.Default.RS232Port = SelectedCom;
            Properties.Settings.Default.Save();

            DialogResult = true;
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {

            string[] comPorts = SerialPortFactory.GetSerialPorts();
            Rs232Combo.ItemsSource = comPorts;

            if (comPorts.Length == 0)
            {
                ProceedButton.IsEnabled = false;
                return;
            }

            ProceedButton.IsEnabled = true;

            // Reselects the port saved by an earlier Proceed when it is still listed, otherwise
            // falls back to the first port.
            if (comPorts.Contains(Properties.Settings.Default.RS232Port))

                Rs232Combo.SelectedItem = Properties.Settings.Default.RS232Port;

            else
                Rs232Combo.SelectedIndex = 0;

            
        }
    }
}
