/*
 * A password prompt window that copies the typed text into Password and closes with a true result
 * when the user presses OK or Enter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DigitalLoadcellConfigurator.Gui
{
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : Window
    {
        /// <summary>
        /// Stays empty until OK or Enter submits the dialog.
        /// </summary>
        public string Password { get; private set; } = "";

        public PasswordDialog()
        {
            InitializeComponent();

            // Binding Return to the OK handler lets Enter submit from any focused control.
            RoutedCommand cmd = new RoutedCommand();
            cmd.InputGestures.Add(new KeyGesture(Key.Return));
            CommandBindings.Add(new CommandBinding(cmd, OkButton_Click));
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Password = Password_Box.Password;
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
