/*
 * Confirmation control that binds its markup to itself and raises ConfirmEventHandler on the
 * proceed click, leaving any reboot to subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.UControls
{
	public partial class RebootConfirmUserControl : UserControl
    {
        public event EventHandler ConfirmEventHandler;

        public RebootConfirmUserControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        private void ProceedButton_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing.
            ConfirmEventHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
