/*
 * Shows a confirmation step before booting and, when AskForRs232 is set, lets the user pick a
 * serial port. Each time the control becomes visible it runs the refresh routine, which loads the
 * port list, preselects PreselectedPort if it is listed and disables Proceed when no port exists.
 * Proceed and Abort store the chosen port in SelectedCom and raise ConfirmEventHandler with true
 * or false.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.Ext;

namespace InstrumentManager.UControls
{
    /// <summary>
    /// Interaction logic for BootConfirmUserControl.xaml
    /// </summary>
    public partial class BootConfirmUserControl : UserControl
    {
        /// <summary>
        /// Raised with true on Proceed and false on Abort; read SelectedCom in the handler, because
        /// it is set just before raising.
        /// </summary>
        public event EventHandler<bool> ConfirmEventHandler;

        /// <summary>
        /// Port name chosen on Proceed; null when no RS232 choice was asked for or the user
        /// aborted.
        /// </summary>
        public string SelectedCom { get; set; }
        #region Dependency properties
        public bool AskForRs232
        {
            get { return (bool) GetValue(AskForRs232Property); }
            set { SetValue(AskForRs232Property, value); }
        }

        public static readonly DependencyProperty AskForRs232Property =
            DependencyProperty.Register("AskForRs232", typeof(bool), typeof(BootConfirmUserControl));


        public string PreselectedPort
        {
            get { return (string) GetValue(PreselectedPortProperty); }
            set { SetValue(PreselectedPortProperty, value); }
        }

        public static readonly DependencyProperty PreselectedPortProperty =
            DependencyProperty.Register("PreselectedPort", typeof(string), typeof(BootConfirmUserControl));
        #endregion

        public BootConfirmUserControl()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void ProceedButton_Click(object sender, RoutedEventArgs e)
        {
            if (!AskForRs232)
            {
                SelectedCom = null;
            }
            else
            {
                // Null if the combo has no selection.
                SelectedCom = Rs232Combo.SelectedItem as string;
            }
            ConfirmEventHandler?.Invoke(this, true);
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedCom = null;
            ConfirmEventHandler?.Invoke(this, false);
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Without the RS232 prompt the port list is never loaded, so Proceed keeps its current
            // enabled state.
            if (!AskForRs232) return;

            var com = SerialPortFactory.GetSerialPorts();
            Rs232Combo.ItemsSource = com;

            // An empty list leaves nothing to proceed with, so Proceed is disabled until a refresh
            // finds a port.
            if (com.Length == 0)
            {
                ProceedButton.IsEnabled = false;
                return;
            }

            ProceedButton.IsEnabled = true;
            // If PreselectedPort is null or not listed, the first port is selected instead, so
            // Proceed never yields a null SelectedCom.
            if (com.Contains(PreselectedPort))
                Rs232Combo.SelectedItem = PreselectedPort;
            else
                Rs232Combo.SelectedIndex = 0; //prevent null exception
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVis = (e.NewValue as bool?) ?? false;

            if ((e.Property.Name == nameof(UserControl.IsVisible)) & isVis)
            {
                // The refresh handler ignores its event args, so passing null here is harmless.
                RefreshButton_Click(sender, null);
            }
        }
    }
}
