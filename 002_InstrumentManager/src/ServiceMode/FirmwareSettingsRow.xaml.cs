/*
 * One row of the firmware settings window: it shows a firmware name prefix, a list of versions to
 * choose from and a check box, and it binds to itself so that the XAML reads AvailableVersions,
 * SelectedValue and IsChecked through change notifications. The owning window builds the row from
 * the prefix and the versions, may override IsChecked and SelectedValue afterwards, and reads both
 * back when confirmed. Browse lets the user add a firmware file from disk, and its full path then
 * becomes both a list entry and the selection.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Methods;
using InstrumentManager.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.ServiceMode
{
    /// <summary>
    /// Interaktionslogik für FirmwareSettingsRow.xaml
    /// </summary>
    public partial class FirmwareSettingsRow : UserControl, INotifyPropertyChanged
    {
        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string FwPrefix { get; }

        public ObservableCollection<string> AvailableVersions
        {
            get { return availableVersions; }
            set
            {
                this.availableVersions = value;
                OnPropertyChanged("AvailableVersions");
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                this.isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string SelectedValue
        {
            get { return selectedValue; }
            set
            {
                this.selectedValue = value;
                OnPropertyChanged("SelectedValue");
            }

        }

        private ObservableCollection<string> availableVersions;
        private string selectedValue;
        /// <summary>
        /// Rows start checked. The owning window clears this only when a saved setting applies, and
        /// only unchecked rows end up in its result.
        /// </summary>
        private bool isChecked = true;
        #endregion
        public FirmwareSettingsRow(string fwPrefix, List<string> availableVersions)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
            FwPrefix = fwPrefix;

            // The caller's list is copied into a new collection, so later additions from Browse do
            // not change it. An empty list leaves SelectedValue null.
            AvailableVersions = new ObservableCollection<string>();
            foreach (var item in availableVersions)
            {
                AvailableVersions.Add(item);
            }
            SelectedValue = AvailableVersions.FirstOrDefault();
            FwPrefixLabel.Content = FwPrefix;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var OpenFileDialog = new OpenFileDialog
            {
                RestoreDirectory = true,
                Title = Messages.Open,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                Filter = Messages.RallyFWFiles,
                Multiselect = false,
            };
            bool? dialogOpened = OpenFileDialog.ShowDialog();

            if (dialogOpened == true)
            {
                // The name without its extension must contain the prefix followed by a dot and
                // three capital letters, anywhere in the name because the pattern is not anchored.
                // For prefix ABC, ABC.XYZ.rly passes, while ABC_10203.rly fails.
                if (!Regex.IsMatch(Path.GetFileNameWithoutExtension(OpenFileDialog.FileName), FwPrefix + @"\.[A-Z]{3}"))
                {
                    IMUtilities.ShowMessageError(Messages.WrongFileSelected);
                }
                else if (string.Equals(Path.GetExtension(OpenFileDialog.FileName), @".rly", StringComparison.OrdinalIgnoreCase) && !FWUpdateMethods.CheckCRC(OpenFileDialog.FileName))
                {
                    // This branch is reached for a .rly file whose CRC check fails. Files with
                    // other extensions are not CRC-checked.
                    IMUtilities.ShowMessageError(Messages.WrongFileSelected);
                }
                else if (!string.IsNullOrEmpty(OpenFileDialog.FileName))
                {
                    var f = new FileInfo(OpenFileDialog.FileName);

                    // The full path, not a version number, becomes the entry and the selection.
                    // The owning window therefore receives a path for this prefix when the row is
                    // unchecked.
                    AvailableVersions.Add(f.FullName);
                    FwVersionsCombo.ItemsSource = AvailableVersions;
                    SelectedValue = f.FullName;
                }
            }
        }
    }
}
