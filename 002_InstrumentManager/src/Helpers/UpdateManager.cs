/*
 * Checks a remote version list against the installed program, database, application component,
 * firmware files and charset files, then downloads whatever is newer or different. CheckForUpdates
 * first reads the online version JSON and the changelog JSON, then builds filesToDownload. If a
 * newer installer exists, the installer is the only file queued and the other checks are skipped.
 * LaunchUpdateWindow removes files whose size cannot be read from the server and shows a
 * confirmation dialog, which receives this manager and the shared progress model. InstallUpdates
 * downloads the queued files concurrently, then either starts the installer and shuts down, or
 * moves replaced firmware aside and restarts if the component changed.
 */
using InstrumentManager.Context;
using InstrumentManager.Ext;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using InstrumentManager.Windows;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Warning = InstrumentManager.Properties.Warnings;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Manage update operations.
    /// </summary>
    public sealed class UpdateManager
    {
        /// <summary>
        /// One credential object is shared by the version check, the size queries and every file
        /// download.
        /// </summary>
        private static readonly NetworkCredential FTP_CREDENTIALS = new NetworkCredential(Update.ServerFtpUsr, Update.ServerFtpPwd);

        /// <summary>
        /// Shared with the confirmation dialog and updated by every download's progress handler, so
        /// it holds the combined progress of all files.
        /// </summary>
        private readonly DownloadConfirmDialogViewModel model = new DownloadConfirmDialogViewModel();

        /// <summary>
        /// Parsed online version list. Each value is an array whose element 0 is a version string
        /// (an MD5 hash for charsets) and whose element 1 is a path appended to
        /// Update.ServerUrlFptCustom.
        /// </summary>
        private JObject onlineJsonObj;
        /// <summary>
        /// Optional changelog, filled as a side effect of GetOnlineVersions. Every read uses ?. so
        /// a missing changelog only leaves the text null.
        /// </summary>
        private JObject changelogJsonObj;
        /// <summary>
        /// Set by CheckForUpdates. It decides whether the wait cursor, error popups and the
        /// "nothing to update" message are shown.
        /// </summary>
        private bool verbose;
        private List<FileDetails> filesToDownload;
        /// <summary>
        /// Snapshot of Paths.Fws taken before downloading. InstallUpdates relies on it to find the
        /// old firmware files to move away.
        /// </summary>
        private List<FileDetails> currentFwFiles;
        /// <summary>
        /// Rebuilt by DownloadFiles. Each entry's Url is the local path the file was saved to, not
        /// the server URL.
        /// </summary>
        private List<FileDetails> downloadedFiles;

        #region Public Methods		

        /// <summary>
        /// Check for updates
        /// </summary>
        /// <param name="verbose">Tell if errors have to be shown to the user</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckForUpdates(bool verbose)
        {
            // The list is reset on every call, so entries from an earlier check never carry over.
            this.verbose = verbose;
            filesToDownload = new List<FileDetails>();

            onlineJsonObj = GetOnlineVersions();
            if (onlineJsonObj == null)
            {
                // The online list could not be read. GetOnlineVersions has already logged or shown
                // the error, so no window opens.
                return;
            }

            //Check for new version
            Version localVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // Installer check comes first. When it wins, this method returns early and the
            // database, component, firmware and charset checks do not run.
            if (ShouldDownloadFile(Update.ServerFtpReleaseInstaller, localVersion, out Version onlineVersion))
            {
                // The version comes from the installer key, but the download path is element 1 of
                // the Update.ServerFtpRelease entry.
                filesToDownload.Add(new FileDetails(Update.ServerFtpReleaseInstaller, Update.ServerUrlFptCustom + onlineJsonObj[Update.ServerFtpRelease].ToArray()[1].ToString(), onlineVersion, false, changelogJsonObj?[Update.ServerFtpReleaseInstaller]?.ToArray()[0]?.ToString()));

                // For this one custom client, the update is installed in the background without
                // the confirmation dialog.
                if (ApplicationModel.Instance.CustomClient.Equals(Update.ClienteObrirexCustom))
                {
                    // Install without asking the user
                    ApplicationModel.Instance.IsMainWindowBusy = true;
                    IMUtilities.ShowMessage(Update.DownloadInProgressMessage, "");
                    // Runs on the thread pool, which is why InstallUpdates marshals Shutdown
                    // through the Dispatcher.
                    Task.Run(() => InstallUpdates());
                    return;
                }

                LaunchUpdateWindow();
                return;
            }

            using (IContext context = new IContext())
            {
                // Check database version
                if (!Version.TryParse(context.DBVersion.First().VersionString.Trim(), out var localVerDB))
                {
                    // An unparsable database version ends the whole check here. No component,
                    // firmware or charset check runs and no window is shown.
                    Log.ForContext<UpdateManager>().Error(ExceptionMessages.ReadingDbVersion_E008);
                    return;
                }
                if (ShouldDownloadFile(Update.ServerFtpDb, localVerDB, out Version onlineVerDB))
                {
                    // The database is queued under a fixed local file name, and its changelog is
                    // looked up under a fixed key rather than under Update.ServerFtpDb.
                    filesToDownload.Add(new FileDetails("VAAdb.fdb", Update.ServerUrlFptCustom + onlineJsonObj[Update.ServerFtpDb].ToArray()[1].ToString(), onlineVerDB, false, changelogJsonObj?["db.fdb"]?.ToArray()[0]?.ToString()));
                }
            }

            // Check for new application component
            Version localComponentVersion = AssemblyName.GetAssemblyName(Path.Combine(Paths.BaseAppData, Paths.AppFileName)).Version;
            if (ShouldDownloadFile(Paths.AppFileName, localComponentVersion, out Version onlineComponentVersion))
            {
                filesToDownload.Add(new FileDetails(Paths.AppFileName, Update.ServerUrlFptCustom + onlineJsonObj[Paths.AppFileName].ToArray()[1].ToString(), onlineComponentVersion, false, changelogJsonObj?[Paths.AppFileName]?.ToArray()[0]?.ToString()));
            }
            // Stored in a field so that MoveDeprecatedFiles can later compare against the files
            // that existed before downloading.
            currentFwFiles = GetLocalFwFiles();

            // Check for new FW
            foreach (var fw in onlineJsonObj)
            {
                // Every key that is not the database, the component, the release or a charset is
                // treated as a firmware entry name.
                var instrument = fw.Key;

                // Skip entries that are not firmware
                if (instrument == Update.ServerFtpDb || instrument == Paths.AppFileName || instrument == Update.ServerFtpRelease || instrument.StartsWith(Update.ServerFtpCharset))
                {
                    continue;
                }
                if (!Version.TryParse(fw.Value.ToArray()[0].ToString(), out Version onlineFwVer))
                {
                    // Entries whose element 0 is not a valid version are ignored silently.
                    continue;
                }
                //Remove useless suffix
                if (instrument.Contains("6.2023."))
                {
                    // This fixed fragment is stripped from the key so that it matches the entry
                    // part of local file names such as "ENTRY_version.ext".
                    instrument = instrument.Replace("6.2023.", "");
                }

                // Picks the highest local version of the same entry (case-insensitive) that also
                // has the same extension as the online file. For example, local ABC_1.0.0.bin and
                // ABC_1.2.0.bin against online ABC .bin selects 1.2.0.
                FileDetails localFw = currentFwFiles.OrderByDescending(p => p.Vers).FirstOrDefault(p => p.Entry.Equals(instrument, StringComparison.InvariantCultureIgnoreCase) && p.Extension == Path.GetExtension(fw.Value?.ToArray()[1]?.ToString()));

                // Queued when there is no matching local file or the online version is newer. A
                // matching local file with a null version is never replaced.
                if (localFw is null || (localFw.Vers != null && onlineFwVer > localFw.Vers))
                {
                    filesToDownload.Add(new FileDetails(instrument, Update.ServerUrlFptCustom + fw.Value.ToArray()[1]?.ToString(), onlineFwVer, true, changelogJsonObj?[instrument]?.ToArray()[0]?.ToString()));
                }
            }

            // Check for new charset
            string[] localCharsets = Directory.GetFiles(Paths.Charsets);
            using (var md5 = MD5.Create())
            {
                foreach (var charset in onlineJsonObj)
                {
                    // Charsets are compared by content hash, not by version.
                    string chName = charset.Key;
                    if (!chName.StartsWith("charset"))
                    {
                        continue;
                    }

                    bool isToDownload = false;
                    // Removing the charset prefix from the key gives the local base name, which is
                    // compared against local file names without their extension.
                    string localName = chName.Replace(Update.ServerFtpCharset, "");
                    string onlineHash = charset.Value?.ToArray()[0].ToString();
                    string localCharsetPath = localCharsets.FirstOrDefault(p => Path.GetFileNameWithoutExtension(p).Equals(localName, StringComparison.InvariantCultureIgnoreCase));

                    if (string.IsNullOrEmpty(localCharsetPath))
                    {
                        isToDownload = true;
                    }
                    else
                    {
                        using (var stream = File.OpenRead(localCharsetPath))
                        {
                            // BitConverter produces text like "A1-B2-C3". Removing the dashes and
                            // lowercasing gives "a1b2c3", the form compared with the online hash.
                            string localMd5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                            if (!onlineHash.Equals(localMd5))
                            {
                                isToDownload = true;
                            }
                        }
                    }
                    if (isToDownload)
                    {
                        // Charsets carry no real version, so a fixed 1.0.0 is stored just to fill
                        // the field.
                        filesToDownload.Add(new FileDetails(chName, Update.ServerUrlFptCustom + charset.Value.ToArray()[1]?.ToString(), new Version(1, 0, 0), false, changelogJsonObj?[chName]?.ToArray()[0]?.ToString()));
                    }
                }
            }

            LaunchUpdateWindow();
        }

        /// <summary>
        /// Download and install updates
        /// </summary>
        public async Task InstallUpdates()
        {
            // Download failures are reported per file inside DownloadFileAsync and do not stop
            // this method.
            await DownloadFiles(filesToDownload);

            // Tests the queued list, not the downloaded one. If the installer download failed,
            // First below throws and the catch reports it.
            if (filesToDownload.Any(p => p.Entry == Update.ServerFtpReleaseInstaller))
            {
                try
                {
                    // Open setup
                    if (ApplicationModel.Instance.CustomClient.Equals(Update.ClienteObrirexCustom))
                    {
                        // Url here is the local path where DownloadFileAsync saved the installer.
                        // This client gets the silent-install arguments.
                        Process.Start(downloadedFiles.First(p => p.Entry == Update.ServerFtpReleaseInstaller).Url, Update.SilentInstallArgs);
                    }
                    else
                    {
                        Process.Start(downloadedFiles.First(p => p.Entry == Update.ServerFtpReleaseInstaller).Url);
                    }
                    // Shutdown must run on the UI thread, and this method can be running on a
                    // thread-pool thread.
                    Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
                }
                catch (Exception e)
                {
                    IMUtilities.ShowMessageException(e, null);
                    Log.ForContext<UpdateManager>().Error(e.StackTrace);
                }
            }
            else
            {
                // Uses the snapshot taken before downloading, so newly saved firmware is never
                // moved.
                MoveDeprecatedFiles(currentFwFiles);

                // The component was saved under Update.NewFileSuffix next to the current file, and
                // the application then relaunches itself and exits.
                if (downloadedFiles.Any(p => p.Entry == Paths.AppFileName))
                {
                    // Restart to effect changes
                    Process.Start(Application.ResourceAssembly.Location);
                    Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
                }
                else
                {
                    // Shown whenever the installer is not queued and no component was downloaded,
                    // even if some files failed.
                    IMUtilities.ShowMessage(Warning.DL003, Warning.DL);
                }
            }
        }

        /// <summary>
        /// Get selected files
        /// </summary>
        /// <param name="files">Online files</param>
        private async Task DownloadFiles(List<FileDetails> files)
        {
            //General operations
            downloadedFiles = new List<FileDetails>();

            //some Garbage Collector related operations (beware of "Why too much garbage collections may slow down programs?")
            GC.Collect();
            // A full collection is forced and finalizers are waited for before any download
            // starts.
            GC.WaitForPendingFinalizers();

            // Download updated files
            await Task.WhenAll(files.Select(DownloadFileAsync));
        }

        /// <summary>
        /// Download selected file
        /// </summary>
        /// <param name="f">File to download</param>
        private async Task DownloadFileAsync(FileDetails f)
        {
            // The destination keeps the server's file name. The folder is chosen by name:
            // database, component, release, charset by entry prefix, and anything else goes to
            // firmware.
            string fileName = Path.GetFileName(f.Url);
            string tempPath;

            if (fileName.Equals(Update.ServerFtpDb))
            {
                tempPath = Path.Combine(Paths.Dbs, fileName);
            }
            else if (fileName.Equals(Paths.AppFileName))
            {
                // The component is not written over the running file but saved with a suffix.
                tempPath = Path.Combine(Paths.BaseAppData, fileName + Update.NewFileSuffix);
            }
            else if (fileName.Equals(Update.ServerFtpRelease))
            {
                tempPath = Path.Combine(Paths.BaseAppData, fileName);
            }
            else if (f.Entry.StartsWith("charset"))
            {
                tempPath = Path.Combine(Paths.Charsets, fileName);
            }
            else
            {
                tempPath = Path.Combine(Paths.Fws, fileName);
            }

            try
            {
                // Create WebClient
                using (WebClient wc = new WebClient())
                {
                    // Each handler captures its own FileDetails, so byte counts are tracked per
                    // file even though downloads run at the same time.
                    wc.DownloadProgressChanged += (sender, e) => WebClient_DownloadProgressChanged(sender, e, f);
                    wc.Credentials = FTP_CREDENTIALS;

                    await wc.DownloadFileTaskAsync(f.Url, tempPath);
                    // Only successful downloads are recorded, with Url replaced by the local
                    // destination path.
                    downloadedFiles.Add(new FileDetails(f.Entry, tempPath, f.Vers, f.IsFirmware, f.ChangeLog));
                }
            }
            catch (Exception e)
            {
                // A failed file is reported and skipped, and the remaining downloads continue.
                IMUtilities.ShowMessageException(e, string.Format(Warning.DL005, fileName, e.Message));
            }
        }

        /// <summary>
        /// Move file that are to be deprecated from Fws folder
        /// </summary>
        /// <param name="localFilesBeforeDownload"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MoveDeprecatedFiles(List<FileDetails> localFilesBeforeDownload)
        {
            // Paths are collected first and moved afterwards, so the input list is never changed
            // while it is being read.
            List<string> fwToDeprecate = new List<string>();
            foreach (var local in localFilesBeforeDownload)
            {
                // A local file is replaced when a downloaded firmware has the same entry and
                // extension but a different version. For example, local ABC_1.0.0.bin with a
                // downloaded ABC 1.1.0 .bin moves ABC_1.0.0.bin.
                if (downloadedFiles.Any(p=> p.IsFirmware && p.Extension == local?.Extension && p.Vers!= local.Vers && p.Entry == local.Entry))
                {
                    fwToDeprecate.Add(local.Url);
                }
            }
            foreach (var fw in fwToDeprecate)
            {
                try
                {
                    // File.Move throws if the destination already exists in Paths.FwsOld.
                    File.Move(fw, Path.Combine(Paths.FwsOld, Path.GetFileName(fw)));
                }
                catch (Exception e)
                {
                    Log.ForContext<UpdateManager>().Error(Warning.EX001 + e.Message);
                    // If the move fails, the old file is deleted instead, so it no longer sits
                    // beside the new version in Paths.Fws.
                    File.Delete(fw);
                }
            }
        }
		#endregion

		#region Private Methods

		/// <summary>
		/// Get file details
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void GetFilesInfo()
        {
            // Failed entries are collected and removed after the loop, because filesToDownload
            // cannot be changed while it is being enumerated.
            List<FileDetails> notAvailableFiles = new List<FileDetails>();
            foreach (FileDetails d in filesToDownload)
            {
                try
                {
                    // Uses the FTP size command. A server error or a missing file throws and lands
                    // in the catch.
                    WebRequest sizeReq = WebRequest.Create(new Uri(d.Url));
                    // The request goes directly, without any system proxy.
                    sizeReq.Proxy = null;
                    sizeReq.Credentials = FTP_CREDENTIALS;
                    sizeReq.Method = WebRequestMethods.Ftp.GetFileSize;

                    using (WebResponse sizeRes = sizeReq.GetResponse())
                    {
                        // Size is recorded for the confirmation dialog. ContentLength carries the
                        // size the FTP server returned.
                        d.Size = sizeRes.ContentLength;
                        sizeRes.Close();
                    }
                }
                catch (Exception e)
                {
                    Log.ForContext<UpdateManager>().Error(Warning.InternetConnection_E056 + d.Url + Warning.Because_E057 + e.Message);

                    // removing from files list item not available on FPT
                    notAvailableFiles.Add(d);
                }
            }
            // Replaces the list, so the dialog and InstallUpdates see only the files that answered
            // the size query.
            filesToDownload = filesToDownload.Except(notAvailableFiles).ToList();
        }


        /// <summary>
        /// Show dialog to present download details
        /// </summary>
        private void LaunchUpdateWindow()
        {
            // Download file info
            GetFilesInfo();

            // Show update window
            if (filesToDownload.Count > 0)
            {
                //this view interacts with user interface
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Created inside Dispatcher.Invoke because this can run off the UI thread.
                    // Invoke blocks until the modal dialog closes.
                    DownloadConfirmDialog downloadConfirmDialog = new DownloadConfirmDialog(filesToDownload, this, model)
                    {
                        Owner = Application.Current.MainWindow
                    };
                    // Show dialog
                    downloadConfirmDialog.ShowDialog();
                });
            }
            else
            {
                // Automatic checks stay silent when there is nothing to update.
                if (verbose)
                {
                    IMUtilities.ShowMessage(Warning.DL004, Warning.DL);
                }
            }
        }

        /// <summary>
        /// Compare element between local and online version
        /// </summary>
        /// <param name="entry">Element to compare</param>
        /// <param name="localVersion">Local file version</param>
        /// <param name="onlineVersion">Online file version</param>
        /// <returns>True if local version has to be updated</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShouldDownloadFile(string entry, Version localVersion, out Version onlineVersion)
        {
            // Gives the out parameter a value on every path. A failed TryParse sets it to null.
            onlineVersion = new Version();

            // If the file exists in the online version json
            if (onlineJsonObj != null)
            {
                // Requires the key to be present and element 0 to parse as a version. For example,
                // online 2.1 against local 2.0.5 returns true, and equal versions return false.
                if (onlineJsonObj.ContainsKey(entry) && Version.TryParse(onlineJsonObj[entry].ToArray()[0].ToString(), out onlineVersion))
                {
                    // Only update to newer versions, never downgrade
                    return onlineVersion > localVersion;
                }
                
                // Version file cannot be found in the online repository 
                Log.ForContext<UpdateManager>().Error(Warning.inexistentEntry_E021 + entry + Warning.OnlineVersion_E022);
            }
            else
            {                
                // Version file is not even available. FTP server fails or unreacheable.
                Log.ForContext<UpdateManager>().Error(Warning.inexistentEntry_E021 + entry + Warning.onlineVersionFile_E023);
            }
            // A missing or unparsable entry never triggers a download.
            return false; // The file it is missing from the repository or there is a generic failure
        }

        /// <summary>
        /// Get online FW and FW version from json file stored in the update server
        /// </summary>
        /// <returns>Json object</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private JObject GetOnlineVersions()
        {
            // Both the version list and the changelog are fetched with this client.
            using (TimedWebClient wc = new TimedWebClient(5000))
            {
                try
                {
                    // The wait cursor is shown only for manual checks and is reset in finally.
                    if (verbose)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    }

                    wc.Credentials = FTP_CREDENTIALS;

                    // Get FW version online file
                    JObject versions = JObject.Parse(wc.DownloadString(Update.ServerUrlHttpCustom + Update.ServerGeneralUpdateInfoFile));

                    try
                    {
                        CultureInfo culture = CultureInfo.CurrentCulture;
                        // The changelog is first tried in the current culture's two-letter
                        // language. If that fails, the English file is tried, and if both fail the
                        // previous value is kept.
                        string changeLogFile = Update.ServerUrlHttpCustom + Update.ServerChangelogFileCust + culture.TwoLetterISOLanguageName + Update.ServerChangelogFileExt;
                        changelogJsonObj = JObject.Parse(wc.DownloadString(changeLogFile));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            changelogJsonObj = JObject.Parse(wc.DownloadString(Update.ServerUrlHttpCustom + Update.ServerChangelogFileEn));
                        }
                        catch (Exception)
                        {
                            // if changelog is not available do nothing
                        }
                    }

                    // Manually store last check
                    Settings.Default.LastUpdateCheck = DateTime.Now;
                    // The last-check time is saved only after the version list has been read and
                    // parsed.
                    Settings.Default.Save();
                    // Returned from inside try, so finally still resets the cursor.
                    return versions;

                }
                catch (WebException ex) // Failure in FTP or web server
                {
                    // Network failures are shown to the user only during a manual check, but the
                    // overdue alert below runs in both cases.
                    if (verbose) // Log only when manual update check
                    {
                        // Exception management
                        IMUtilities.ShowMessageError(Warning.E060);
                        Log.ForContext<UpdateManager>().Error(ExceptionMessages.ExceptionGetOnlineVersions_E024 + ex.Message);
                    }
                    // Check if user does not correctly perform updates and do not remember about them
                    ManualUpdateAlert();
                    return null;
                }
                catch (Exception ex) // Generic exceptions thrown by web client and json library
                {
                    // Parse and other failures are always logged, with no popup for them.
                    Log.ForContext<UpdateManager>().Error(ExceptionMessages.ExceptionGetOnlineVersions_E024 + ex.Message);
                    // Check if user does not correctly perform updates and do not remember about them
                    ManualUpdateAlert();
                    return null;
                }
                finally
                {
                    if (verbose)
                    {
                        Mouse.OverrideCursor = null;
                    }
                }
            }
        }

        // Check if user does not correctly perform updates and do not remember about them
        private void ManualUpdateAlert()
        {
            // Check if user has already updated VAA within latest 5 months
            DateTime lastCheck = Settings.Default.LastUpdateCheck;
            // Compares against 150 days. For example, a last successful check 151 days ago shows
            // the alert, while one 149 days ago does not.
            if ((DateTime.Now - lastCheck) > TimeSpan.FromDays(150))
            {
                // Alert
                IMUtilities.ShowMessage(Warning.I081 + ApplicationModel.Instance.CustomLink, Messages.Update);

                // Update last check manually
                Settings.Default.LastUpdateCheck = DateTime.Now;
                // Resetting the timestamp limits the alert to at most once every 150 days while
                // checks keep failing.
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Get local version files
        /// </summary>
        /// <returns>File details list</returns>
        private List<FileDetails> GetLocalFwFiles()
        {
            // Get files in Fws folder
            List<FileDetails> localFwFiles = new List<FileDetails>();
            // Only files named "ENTRY_VERSION.ext" with exactly one underscore are recognised. A
            // name such as "A_B_1.0.bin" splits into three parts and is ignored.
            var files = Directory.GetFiles(Paths.Fws);
            for (int i = 0; i < files.Length; i++)
            {
                var filename = files[i];

                var tmp = Path.GetFileNameWithoutExtension(filename).Split('_');
                // get FW details
                if (tmp.Length == 2)
                {
                    // Url holds the local path, which MoveDeprecatedFiles later moves.
                    localFwFiles.Add(new FileDetails(tmp[0], filename, IMUtilities.StringToVersion(tmp[1]), true, null));
                }
            }

            return localFwFiles;
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e, FileDetails fd)
        {
            // Adds only the bytes received since this file's previous event. For example, if 400
            // bytes were already counted and the event reports 1000, then 600 are added to the
            // shared total.
            model.UpdateDownloadReceived += e.BytesReceived - fd.Received;
            // Percentage of all files combined. For example, 2500 bytes received of a 10000-byte
            // total gives 25.
            model.UpdateDownloadPerc = (int)(model.UpdateDownloadReceived * 100d / model.UpdateDownloadTotal);
            fd.Received = e.BytesReceived;
        }
        #endregion
    }
}
