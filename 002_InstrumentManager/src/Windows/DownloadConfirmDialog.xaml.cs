/*
 * Shows a confirmation window listing the pending update files and their total size, then runs the
 * install when the user confirms. The constructor resets the shared view model's download counters
 * and builds the message text from the file list. The download handler awaits the update manager's
 * install and closes with a true result. Two flags link the cancel, download and closing handlers:
 * cancelling mid-download asks first, and an install that finishes after the window closed sets no
 * result.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using InstrumentManager.Windows;
using Microsoft.Win32;
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace InstrumentManager.Windows {
    /// <summary>
    /// Interaction logic for DownloadConfirmDialog.xaml
    /// </summary>
    public partial class DownloadConfirmDialog : Window {

        DownloadConfirmDialogViewModel model;
        private readonly UpdateManager master;

        public DownloadConfirmDialog(List<FileDetails> files, UpdateManager master, DownloadConfirmDialogViewModel model) {
            InitializeComponent();

            this.model = model;
            this.DataContext = model;
            this.master = master;
            // Stays true until Window_Closing clears it, whichever way the window closes.
            model.IsDownloadingUpdates = true;
            model.UpdateDownloadPerc = 0;
            model.UpdateDownloadReceived = 0;

            // download command binding
            var cmd = new RoutedCommand();
            // Enter runs the same handler as the button, and CanExecute follows the button's
            // IsEnabled, so once a download starts Enter cannot launch a second install.
            cmd.InputGestures.Add(new KeyGesture(Key.Return));
            CommandBindings.Add(new CommandBinding(cmd, DownloadButton_Click, (s, e) => e.CanExecute = DownloadButton.IsEnabled));

            model.UpdateDownloadTotal = files.Sum(p => p.Size);
            // With no files the dialog closes with false as soon as it loads; the result is set in
            // Loaded because DialogResult is only valid once the window is shown as a dialog.
            if (files.Count == 0)
                Loaded += (s, e) => this.DialogResult = false;

            // An installer entry takes precedence over every other message, and its text uses the
            // first file's version and change log.
            if (files.Any(p => p.Entry == "manager.msi")) {
                MiddleText.Text = String.Format(Properties.Warnings.DL007, files[0].Vers);
                // Gets the text's bytes in the system default code page and decodes them as UTF-8;
                // a null change log becomes an empty string.
                var bytes = Encoding.Default.GetBytes(files[0].ChangeLog ?? "");
                var changeLog = Encoding.UTF8.GetString(bytes);
                BottomText.Text = Environment.NewLine + changeLog + Environment.NewLine + Environment.NewLine + Warnings.DL009;
            } else {
                MiddleText.Visibility = Visibility.Collapsed;
                // StartsWith also matches resource archives whose names carry a suffix after
                // "resources.zip".
                if (files.Any(p => p.Entry == "library.zip" || p.Entry == "catalog.zip" || p.Entry.StartsWith("resources.zip"))) {
                    BottomText.Text = Warnings.DL010 + Environment.NewLine + Warnings.DL009;
                    if (files.Any(p => p.Entry == "all-mods.txt"))
                        BottomText.Text = BottomText.Text + Environment.NewLine + Warnings.DL002;
                    BottomText.Text = BottomText.Text + Environment.NewLine + Environment.NewLine;
                }

                if (files.Any(p => p.IsFirmware)) {
                    // The count includes repeated entries, but the listing below shows each entry
                    // once (DistinctBy keeps the first): three firmware files, two sharing a name,
                    // give a count of 3 and two listed.
                    var firmwareCount = files.Count(p => p.IsFirmware);
                    BottomText.Text = BottomText.Text + String.Format(Warnings.DL011, firmwareCount) + Environment.NewLine;

                    foreach (var entry in files.Where(p => p.IsFirmware).DistinctBy(x => x.Entry)) {
                        // The colon is added only when change log lines follow.
                        BottomText.Text = BottomText.Text + Environment.NewLine + "Firmware: " + entry.Entry + " [" + IMUtilities.VersionToString(entry.Vers) + (entry.ChangeLog == null ? "" : ":");
                        if (entry.ChangeLog != null) {
                            foreach (var change in entry.ChangeLog.Split('\n')) {
                                var bytes = Encoding.Default.GetBytes(change);
                                var changeLog = Encoding.UTF8.GetString(bytes);
                                BottomText.Text = BottomText.Text + Environment.NewLine + "    " + changeLog;
                            }
                        }
                        BottomText.Text = BottomText.Text + Environment.NewLine;
                    }
                }
            }

            // The total summed earlier is cast to long for formatting.
            ConfirmText.Text = String.Format(Warnings.DL012, IMUtilities.BytesToReadable((long)model.UpdateDownloadTotal)) + Environment.NewLine + Warnings.DL013;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            // While the install runs, the dialog closes only if the user answers Yes; otherwise
            // the download continues.
            if (isActuallyDownloading) {
                if (IMUtilities.ShowMessage(Warnings.I065, Warnings.I, Properties.Messages.Exit, Properties.Messages.ContinueDownload) == MessageBoxResult.Yes)
                    this.DialogResult = false;
                return;
            }
            this.DialogResult = false;
        }

        private async void DownloadButton_Click(object sender, RoutedEventArgs e) {
            DownloadButton.IsEnabled = false;
            // Read by CancelButton_Click to decide whether to ask before closing.
            isActuallyDownloading = true;
            await master.InstallUpdates();
            isActuallyDownloading = false;
            // Window_Closing sets isClosed, so if the user exited during the download, no result
            // is set on the closed window.
            if (!isClosed)
                this.DialogResult = true;
        }
        private bool isActuallyDownloading = false;
        private bool isClosed = false;

        private void Window_Closing(object sender, CancelEventArgs e) {
            model.IsDownloadingUpdates = false;
            isClosed = true;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                // Dragging with the left button anywhere on the window moves it.
                DragMove();
            }
        }
    }
}
