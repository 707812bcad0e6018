/*
 * Runs the application's startup work on a background worker while this splash window shows
 * progress. The constructor wires the worker's handlers, the Loaded event starts it, and DoWork
 * runs the steps in order: it removes a stale database file, checks the database's custom-client
 * value, loads rules, prepares folders, sets the UI language, initialises settings and profiles,
 * and loads the instrument list and profile database. Each step reports a percentage, which
 * ProgressChanged animates on the bar. When the worker finishes, the main window opens and the
 * splash closes, or the error is logged and the application shuts down.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using InstrumentManager.Context;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using Serilog;
using Constants = InstrumentManager.Models.Constants;

namespace InstrumentManager.Windows
{
    /// <summary>
    ///     Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen
    {
        /// <summary>
        /// Filled by RetrieveDatabase as the last startup step in DoWork.
        /// </summary>
        private readonly ProfilesViewModel profilesHelper = new ProfilesViewModel();
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public SplashScreen()
        {
            InitializeComponent();
            DataContext = this;
            // ReportProgress throws InvalidOperationException unless this is enabled.
            worker.WorkerReportsProgress = true;
            // ProgressChanged is raised on the UI thread that started the worker, so it can touch
            // SplashProgressBar directly.
            worker.ProgressChanged += ProgressChanged;
            worker.DoWork += DoWork;
            worker.RunWorkerCompleted += WorkerCompleted;
        }

        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A nonzero value animates from the current bar value over 250 ms, while zero jumps at
            // once with a zero-length animation, as at the start of DoWork. Compose hands off from
            // any running animation without a jump.
            if (e.ProgressPercentage != 0)
            {
                var duration = new TimeSpan(0, 0, 0, 0, 250);
                var ani = new System.Windows.Media.Animation.DoubleAnimation(SplashProgressBar.Value,
                    e.ProgressPercentage, duration);
                SplashProgressBar.BeginAnimation(RangeBase.ValueProperty, ani,
                    System.Windows.Media.Animation.HandoffBehavior.Compose);
            }
            else
            {
                var duration = new TimeSpan(0L);
                var ani = new System.Windows.Media.Animation.DoubleAnimation(SplashProgressBar.Value,
                    e.ProgressPercentage, duration);
                SplashProgressBar.BeginAnimation(RangeBase.ValueProperty, ani,
                    System.Windows.Media.Animation.HandoffBehavior.Compose);
            }
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, so only left clicks start a drag.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                DragMove();
        }

        private void SplashScreen_Loaded(object sender, EventArgs e)
        {
            worker.RunWorkerAsync();
        }

        private void DoWork(object o, DoWorkEventArgs ea)
        {
            // Resets the bar to empty before any step runs.
            worker.ReportProgress(0);

            var dbFile = new FileInfo(Path.Combine(Paths.BaseAppData, Constants.DbFileName));
            if (dbFile.Exists)
                try
                {
                    // Opening with FileShare.None raises IOException when another process holds
                    // the file open. The delete is then skipped, so the file is only removed when
                    // it is free.
                    using (var stream = dbFile.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        stream.Close();
                    }

                    File.Delete(dbFile.FullName);
                }
                catch (IOException)
                {
                    //do nothing if it's in use.
                }

            IContext context = null;
            try
            {
                context = new IContext();
            }
            catch (Exception ex)
            {
                // DoWork runs off the UI thread, so Shutdown is marshalled through the dispatcher,
                // and the early return stops the remaining steps.
                Log.ForContext<App>().Fatal(Warnings.E063, ex);
                System.Windows.MessageBox.Show(Warnings.E062);
                Application.Current.Dispatcher.Invoke(() => { Application.Current.Shutdown(); });
                return;
            }


            try
            {
                // First throws on an empty table, which ends up in the catch below and logs E064.
                var versions = context.DBVersion.First();
                // The stored value is trimmed and compared case-insensitively, so "Abc " matches
                // "ABC".
                if (!versions.Custom.Trim().Equals(ApplicationModel.Instance.CustomClient,
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    Log.ForContext<App>().Fatal("Database Class " + ApplicationModel.Instance.CustomClient +
                                                " expected " + versions.Custom.Trim());
                    System.Windows.MessageBox.Show(Warnings.E062);
                    Application.Current.Dispatcher.Invoke(() => { Application.Current.Shutdown(); });
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.ForContext<App>().Fatal(Warnings.E064, ex);
                System.Windows.MessageBox.Show(Warnings.E062);
                Application.Current.Dispatcher.Invoke(() => { Application.Current.Shutdown(); });
                return;
            }
            finally
            {
                // Runs on every path, including the early returns, so the context is released
                // before startup continues or stops.
                context?.Dispose();
            }

            worker.ReportProgress(10);
            {
                ApplicationModel.Instance.LoadRulesDll();
            }
            {
                worker.ReportProgress(20);
            }

            {
                Directory.CreateDirectory(Paths.RestoreDataFiles);
                Directory.CreateDirectory(Paths.ProfileImages);
                Directory.CreateDirectory(Paths.ConfigFiles);
                Directory.CreateDirectory(Paths.Fws);

                // Sums the sizes of all files under Paths.FwsOld, including subfolders. A missing
                // folder gives an empty array and a total of 0.
                var filesize = 0L;
                var fwOldDirectory = new DirectoryInfo(Paths.FwsOld);
                var files = fwOldDirectory.Exists
                    ? fwOldDirectory.GetFiles("*", SearchOption.AllDirectories)
                    : new FileInfo[0];
                for (var i = 0; i < files.Length; i++)
                {
                    var file = files[i];
                    filesize += file.Length;
                }

                // Above 73400320 bytes, every file is deleted, but the subfolders stay.
                if (filesize > 73400320L)
                {
                    if (Directory.Exists(Paths.FwsOld))
                    {
                        Log.ForContext<ApplicationModel>().Information(string.Format(@"FW Dir size: {0}", filesize));
                        try
                        {
                            // The first failed delete ends the loop and leaves the remaining files
                            // in place. The error is logged and startup goes on.
                            files = fwOldDirectory.GetFiles("*", SearchOption.AllDirectories);
                            for (var i = 0; i < files.Length; i++)
                            {
                                files[i].Delete();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.ForContext<ApplicationModel>().Error(ex, ex.Message);
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(Paths.FwsOld);
                    }
                }
            }
            {
                worker.ReportProgress(30);
            }

            {
                // Makes WPF elements format values with the current culture instead of the default
                // language. Overriding metadata for the same type twice throws, so this must run
                // only once per process.
                FrameworkElement.LanguageProperty
                    .OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(
                        System.Windows.Markup.XmlLanguage.GetLanguage(
                            System.Globalization.CultureInfo.CurrentCulture.Name)));
            }

            {
                // Settings are initialised before the profile check.
                SettingsHelper.InitSettings();
                ProfilesViewModel.CheckProfileExistence();
            }
            {
                worker.ReportProgress(60);
            }

            {
                var parser = new Parser();
                parser.LoadInstrumentList();
            }
            {
                worker.ReportProgress(80);
            }

            {
                profilesHelper.RetrieveDatabase();
            }
            {
                worker.ReportProgress(100);
                // Holds the full bar on screen briefly before the main window replaces the splash.
                Thread.Sleep(500);
            }
        }

        private void WorkerCompleted(object o, RunWorkerCompletedEventArgs ea)
        {
            // An exception thrown in DoWork arrives here in ea.Error. This handler already runs on
            // the UI thread, so Shutdown is called directly.
            if (ea.Error != null)
            {
                Log.ForContext<App>().Fatal(ea.Error, ea.Error.Message);
                System.Windows.MessageBox.Show(Warnings.E062);
                Application.Current.Shutdown();
                return;
            }

            var window = new MainWindow();
            window.Show();
            Close();
        }
    }
}
