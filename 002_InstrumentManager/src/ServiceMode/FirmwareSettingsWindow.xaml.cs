/*
 * Lets the user choose, for each firmware name prefix, which version from the active customer's
 * Firmware folder to use. On load it groups the folder's files by prefix, turns their name
 * suffixes into version strings and adds one FirmwareSettingsRow per prefix, restoring any choice
 * found in FirmwareUpdateVersionSettings. OK rebuilds that dictionary from the unchecked rows and
 * closes the window. A caller therefore sets the property before the window loads and reads it
 * after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace InstrumentManager.ServiceMode
{
    /// <summary>
    /// Interaktionslogik für FirmwareSettingsWindow.xaml
    /// </summary>
    public partial class FirmwareSettingsWindow : Window
    {
        /// <summary>
        /// Holds the rows in the order they were added to the layout, so that OK can read them
        /// back.
        /// </summary>
        List<FirmwareSettingsRow> rows = new List<FirmwareSettingsRow>();
        public Dictionary<string, string> FirmwareUpdateVersionSettings { get; set; }
        public FirmwareSettingsWindow()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The dictionary is replaced rather than cleared. If the loop returns early, it holds
            // only the rows before the one without a selection, and the window stays open.
            FirmwareUpdateVersionSettings = new Dictionary<string, string>();
            foreach (var row in rows)
            {
                if (row.SelectedValue == null)
                    return;
                // Checked rows add nothing, so the result maps only unchecked prefixes to their
                // selected version or file path.
                if (!row.IsChecked)
                {
                    FirmwareUpdateVersionSettings.Add(row.FwPrefix, row.SelectedValue);
                }
            }
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Files in the active customer's Firmware folder, which the flash picks from, one row per
            // name prefix before the first underscore. A name without an underscore has no version
            // and gets no row, and a missing folder leaves the window without rows.
            if (!System.IO.Directory.Exists(System.IO.Path.Combine(ServiceModeMethods.GetActiveCustomerFolderPath(), "Firmware"))) return;
            var firmwareFiles =
                System.IO.Directory.GetFiles(System.IO.Path.Combine(ServiceModeMethods.GetActiveCustomerFolderPath(), "Firmware"))
                    .Where(f => System.IO.Path.GetFileNameWithoutExtension(f).Contains("_")).ToList();
            var firmwareOptions = firmwareFiles
                .GroupBy(f =>
                {
                    return System.IO.Path.GetFileNameWithoutExtension(f).Split('_')[0];
                });
            foreach (var firmwareOption in firmwareOptions)
            {
                var versions = new List<string>();
                foreach (var file in firmwareOption.ToList())
                {
                    Version version;
                    // The part between the first and second underscore is the version. For
                    // ABC_10203.rly it is 10203.
                    var versionString = System.IO.Path.GetFileNameWithoutExtension(file).Split('_')[1];
                    // Dots go in before the last four digits and before the last two. So 10203
                    // becomes 1.02.03, which parses as 1.2.3. Suffixes of four characters or
                    // fewer, or ones that do not parse, are skipped.
                    if (versionString != null &&
                        versionString.Length > 4 &&
                        Version.TryParse(versionString.Insert(versionString.Length - 4, ".").Insert(versionString.Length - 1, "."), out version))
                    {
                        // Three parts drop the revision, and a version shared by several files is
                        // listed once.
                        var versionTwodigit = version.ToString(3);
                        if (versions.Contains(versionTwodigit))
                            continue;
                        versions.Add(versionTwodigit);
                    }
                }
                // Reverses the order in which the files were found.
                versions.Reverse();

                FirmwareSettingsRow firmwareSettingsRow = null;
                if (FirmwareUpdateVersionSettings != null &&
                   FirmwareUpdateVersionSettings.ContainsKey(firmwareOption.Key))
                {
                    string recentVersion = FirmwareUpdateVersionSettings[firmwareOption.Key];
                    Version tempver;
                    // A saved version that is in the list is selected and its row unchecked. A
                    // saved version not in the list leaves the row checked, with its first version
                    // selected.
                    if (Version.TryParse(recentVersion, out tempver))
                    {
                        firmwareSettingsRow = new FirmwareSettingsRow(firmwareOption.Key, versions);
                        if (versions.Contains(recentVersion))
                        {
                            firmwareSettingsRow.IsChecked = false;
                            firmwareSettingsRow.SelectedValue = recentVersion;
                        }
                    }
                    else
                    {
                        // A saved value that is not a version, such as a file path picked through
                        // Browse, is appended to the list and selected.
                        versions.Add(recentVersion);
                        firmwareSettingsRow = new FirmwareSettingsRow(firmwareOption.Key, versions);
                        firmwareSettingsRow.IsChecked = false;
                        firmwareSettingsRow.SelectedValue = recentVersion;
                    }
                }
                else
                {
                    firmwareSettingsRow = new FirmwareSettingsRow(firmwareOption.Key, versions);
                }

                ContentLayout.Children.Add(firmwareSettingsRow);
                rows.Add(firmwareSettingsRow);
            }
        }
    }
}
