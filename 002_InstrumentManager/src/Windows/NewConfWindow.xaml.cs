/*
 * Dialog that collects a profile, a name and notes for a configuration. It is prefilled from an
 * existing configuration, or with the first profile when none is given. The save button and the
 * Enter key run the same check. When a profile is selected and the name is not empty, it stores
 * the values in its properties and sets DialogResult to true. Callers read ProfileId, ConfName and
 * ConfNotes after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Input;

using System.Linq;
using System.Windows.Controls;

using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;



namespace InstrumentManager.Windows
{
    /// <summary>
    /// Lógica interna para NewConfWindow.xaml
    /// </summary>
    public partial class NewConfWindow : Window
    {
        public long ProfileId { get; set; }
        public string? ConfName { get; set; }
        public string? ConfNotes { get; set; }

        public NewConfWindow(Configuration conf)
        {
            InitializeComponent();
            var clearCommand = new RoutedCommand();
            // Binds Return to the save handler, so pressing Enter anywhere in the window acts like
            // the save button.
            clearCommand.InputGestures.Add(new KeyGesture(Key.Return));
            
            CommandBindings.Add(new CommandBinding(clearCommand, SaveConfigurationButton_Click));
            // Bindings in the window resolve against the shared ApplicationModel instance.
            DataContext = ApplicationModel.Instance;

            if (conf is null)
            {
                // With no profiles, FirstOrDefault returns null and nothing is selected, so saving
                // then fails the profile check.
                NewConfProfileCombo.SelectedValue = ApplicationModel.Instance.MProfiles.FirstOrDefault();
            }
            else
            {
                NewConfProfileCombo.SelectedValue = conf.ConfProfile;
                NewConfNameTextBox.Text = conf.ConfName;
                NewConfNotesTextBox.Text = conf.ConfNotes;
            }
            NewConfProfileCombo.Focus();
        }
        

        private void SaveConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            int selectedIndex = NewConfProfileCombo.SelectedIndex;
            // Both conditions must hold: an index of -1 means no selection, and the selected value
            // must actually be a Profile object.
            if (selectedIndex >= 0 && NewConfProfileCombo.SelectedValue is Profile prof)
            {
                // A name of only spaces is not empty, so it passes this check.
                if (!string.IsNullOrEmpty(NewConfNameTextBox.Text))
                {
                    ProfileId = prof.ProfileId;
                    ConfName = NewConfNameTextBox.Text;
                    ConfNotes = NewConfNotesTextBox.Text;

                    // Setting DialogResult to true closes the dialog and makes ShowDialog return
                    // true.
                    DialogResult = true;
                }
                else
                {
                    // The same I043 template is filled with the missing field's name, and the
                    // dialog stays open so the user can correct it.
                    IMUtilities.ShowMessage(string.Format(Warnings.I043, Messages.Name), Warnings.I,
                        null, null, null, MessageBoxImage.Warning, MessageBoxResult.None);
                }

            }
            else
            {
                IMUtilities.ShowMessage(string.Format(Warnings.I043, Messages.Profile), Warnings.I,
                    null, null, null, MessageBoxImage.Warning, MessageBoxResult.None);
            }
        }
    }
}
