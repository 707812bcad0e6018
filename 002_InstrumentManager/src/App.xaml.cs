/*
 * Runs the WPF startup for a single running copy; a second launch brings the existing copy's
 * window forward and exits. For the first copy it hooks crash reporting and configures Serilog
 * from the verbose-logging setting. It then logs a boot banner and checks that the data folders
 * and databases exist, before upgrading settings, loading the chosen theme dictionary and culture,
 * and reading command-line switches. Depending on the switches and the client setting, it opens
 * the service window, stops after saving a language, or lets internal builds pick a sub-customer
 * before the splash screen shows. HandleException appends a crash report to the fatal log and
 * flushes Serilog.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using Constants = InstrumentManager.Models.Constants;
using InstrumentManager.ServiceMode;
using InstrumentManager.Services;
using InstrumentManager.Windows;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace InstrumentManager
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Win32 calls used by ShowExistingInstance to raise another process's main window.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            if (this.IsFirstInstance())
            {
                // The switch starts at Information and is set from settings only after crash
                // handling is hooked. The logger reads the switch rather than a fixed level, so
                // the level follows the switch.
                var logLevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
                this.SetupExceptionHandling();

                logLevelSwitch.MinimumLevel = InstrumentManager.Properties.Settings.Default.UseVerboseLogging ? LogEventLevel.Verbose : LogEventLevel.Information;

                // The console sink accepts Verbose, but the switch filters every event first; the
                // file sink starts a new file each day.
                Log.Logger = new LoggerConfiguration()
                            .MinimumLevel.ControlledBy(logLevelSwitch)
                            .WriteTo.Console(LogEventLevel.Verbose, InstrumentManager.Resources.Strings.LogFormat)
                            .WriteTo.File(Path.Combine(Constants.Paths.LogFolder, "Dalnenor.log"), outputTemplate: InstrumentManager.Resources.Strings.LogFormat, rollingInterval: RollingInterval.Day)
                            .CreateLogger();

                BootUpMessage(e);

                // This must pass before the theme folder or databases are read; on failure the app
                // exits with code -1 before any window appears.
                if (!this.CheckStartupFileFolders())
                {
                    Log.ForContext<App>().Fatal("Startup files or folders not found");
                    MessageBox.Show(InstrumentManager.Properties.Warnings.E062);
                    Shutdown(-1);
                    return;
                }

                // The test asks whether "/PATCH" contains an argument, so "/PATCH" or "/P" counts
                // as a match; only when none matches is PatchService created.
                if (!e.Args.Any("/PATCH".Contains))
                {
                    new PatchService();
                }

                // Upgrade copies values saved by an earlier install; clearing the flag and saving
                // keeps this to a single run.
                if (InstrumentManager.Properties.Settings.Default.UpgradeRequired)
                {
                    InstrumentManager.Properties.Settings.Default.Upgrade();
                    InstrumentManager.Properties.Settings.Default.UpgradeRequired = false;
                    InstrumentManager.Properties.Settings.Default.Save();
                }

                // DateTime.MinValue marks a date that was never set; it is replaced with the
                // current time and saved.
                if(InstrumentManager.Properties.Settings.Default.LastUpdateCheck == DateTime.MinValue)
                {
                    InstrumentManager.Properties.Settings.Default.LastUpdateCheck = DateTime.Now;
                    InstrumentManager.Properties.Settings.Default.Save();
                }

                AppDomain.CurrentDomain.SetData("DataDirectory", Constants.Paths.BaseAppData);
                // Tooltips stay open for Int32.MaxValue milliseconds (about 24.8 days), so in
                // practice until the pointer leaves.
                ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
                // Every Timeline without its own rate now defaults to 30 frames per second.
                Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata {DefaultValue = 30});

                try
                {
                    // Picks the Themes file whose name without extension equals the saved Theme,
                    // e.g. "Dark.xaml" for "Dark". If none matches, it takes the first file and
                    // saves its name. With an empty folder the theme stays null, the Uri
                    // constructor throws, and the catch shuts down with -1.
                    var theme = Directory.GetFiles(Constants.Paths.Themes).FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == InstrumentManager.Properties.Settings.Default.Theme);
                    if (theme is null)
                    {
                        theme = Directory.GetFiles(Constants.Paths.Themes).FirstOrDefault();
                        InstrumentManager.Properties.Settings.Default.Theme = Path.GetFileNameWithoutExtension(theme);
                        InstrumentManager.Properties.Settings.Default.Save();
                    }

                    var uri         = new Uri(theme);

                    // Clearing first leaves the theme as the only merged application dictionary.
                    ResourceDictionary dict = new ResourceDictionary() {Source = uri};
                    Current.Resources.MergedDictionaries.Clear();
                    Current.Resources.MergedDictionaries.Add(dict);
                }
                catch
                {
                    MessageBox.Show(InstrumentManager.Properties.Warnings.E062);
                    Shutdown(-1);
                    return;
                }

                InstrumentManager.Helpers.IMUtilities.SetGlobalCulture(CultureInfo.GetCultureInfo(InstrumentManager.Properties.Settings.Default.Language));

                // An index loop is used because "-l" consumes the argument after it by advancing
                // i.
                for(int i=0;i< e.Args.Length;i++)
                {
                    // "-s" returns before the multicustomer step and the splash. When the client
                    // is not "Service", the flag falls through to the file check instead.
                    if (e.Args[i].Trim().Equals("-s", StringComparison.CurrentCultureIgnoreCase) &&
                        ApplicationModel.Instance.CustomClient.Equals("Service"))
                    {
                        var serviceWindow = new ServiceWindow();
                        Application.Current.MainWindow = serviceWindow;
                        serviceWindow.Show();
                        return;
                    }
                    else if (e.Args[i].Trim().Equals("-l", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The code after "-l" is compared with each culture's two-letter ISO name.
                        // A match such as "-l en" is saved and the app exits with 0; an unknown
                        // code is ignored and startup continues.
                        var language = e.Args[++i].Trim();
                        var allCultures = CultureInfo.GetCultures(CultureTypes.AllCultures);

                        if (allCultures.Any(p => p.TwoLetterISOLanguageName.Equals(language,StringComparison.CurrentCultureIgnoreCase)))
                        {
                            InstrumentManager.Properties.Settings.Default.Language = language;
                            InstrumentManager.Properties.Settings.Default.Save();
                            Log.ForContext<App>().Information("Language: " + language.ToUpper());
                            Log.ForContext<App>().Information("Finalizacion lectura parametros inicio");
                            Shutdown(0);
                            return;
                        }
                    }
                    else if (File.Exists(e.Args[i]))
                    {
                        // Only a path whose extension is exactly ".EXE" is kept, since the
                        // comparison is case-sensitive.
                        var fi = new FileInfo(e.Args[i]);
                        if (fi.Exists && fi.Extension == ".EXE")
                        {
                            ApplicationModel.Instance.FileOnStartup = fi.FullName;
                        }
                    }
                }

                // Runs only for the "Internal" client when the sub-customer folder exists;
                // choosing "Default" or nothing keeps the standard paths.
                if (ApplicationModel.Instance.CustomClient.Equals("Internal") && Directory.Exists(Constants.Paths.SubCustomersFolder))
                {
                    ApplicationModel.Instance.IsInternal = true;
                    var multicustomerWindow = new MulticustomerWindow();
                    multicustomerWindow.ShowDialog();
                    // The dialog leaves OnMainWindowClose, under which closing the splash (the next main
                    // window) would end the program before the main window is up; the default mode goes on.
                    ShutdownMode = ShutdownMode.OnLastWindowClose;
                    var customer = multicustomerWindow.SelectedCustomer;
                    if(customer != null && !customer.Equals("Default"))
                    {
                        Log.Information("Customer: " + customer);
                        Constants.Paths.UpdatePaths(customer);
                        // The customer's databases are opened through |DataDirectory|.
                        AppDomain.CurrentDomain.SetData("DataDirectory", Constants.Paths.BaseAppData);
                        ApplicationModel.Instance.ReadCustomStrings();
                    }
                }

                // Reached unless a switch returned earlier; the splash is the next window shown.
                new InstrumentManager.Windows.SplashScreen().Show();
            }
            else
            {
                this.ShowExistingInstance();
                Shutdown(0);
            }
        }

        private void SetupExceptionHandling()
        {
            // Only AppDomain-level exceptions are routed here; HandleInitException covers
            // dispatcher exceptions when it is attached to that event.
            AppDomain.CurrentDomain.UnhandledException += (_sender, _args) => HandleException(_args.ExceptionObject as Exception);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BootUpMessage(StartupEventArgs e)
        {
            Log.Information("************************ Start Up ************************");

            // The executable's last write time is logged as the build date.
            var buildDate = System.IO.File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
            Log.Information(string.Format("InstrumentManager - Version: {2} {0} - Customer: {1}", buildDate.ToString(InstrumentManager.Resources.Strings.LogDateFormat), ApplicationModel.Instance.CustomClient, Assembly.GetExecutingAssembly().GetName().Version));

            Log.Information($"System: OS version: {Environment.OSVersion.VersionString}");

            if (e.Args.Length != 0)
            {
                // Arguments go out as a structured property, only when at least one was passed.
                Log.Information<string[]>("Args: {Args}", e.Args);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckStartupFileFolders()
        {
            // Passes only when the base folder holds either the .rsm or the .rsk file, both the
            // Dbs and Themes folders exist, and both the instruments and profiles databases are
            // present.
            if (Directory.Exists(Constants.Paths.BaseAppData))
            {
                if ((File.Exists(Path.Combine(Constants.Paths.BaseAppData, "Dalnenor.rsm")) ||
                     File.Exists(Path.Combine(Constants.Paths.BaseAppData, "Dalnenor.rsk"))) &&
                    Directory.Exists(Constants.Paths.Dbs) &&
                    Directory.Exists(Constants.Paths.Themes) &&
                    File.Exists(Constants.Paths.InstrumentsDb) &&
                    File.Exists(Constants.Paths.ProfilesDb))
                {
                    return true;
                }
            }
            return false;
        }


        private void ShowExistingInstance()
        {
            // Processes are matched by name, so the current process is among the results; the
            // first one with a main window handle is raised, and the loop stops there.
            var processes = System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName);

            for (int i = 0; i < processes.Length; i++)
            {
                System.Diagnostics.Process p = processes[i];
                if (p.MainWindowHandle != IntPtr.Zero)
                {
                    SetForegroundWindow(p.MainWindowHandle);
                    // Command 1 is SW_SHOWNORMAL, which restores a minimised window to its normal
                    // size.
                    ShowWindow(p.MainWindowHandle, 1);
                    break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void HandleException(Exception ex)
        {
            string crashReport = Environment.NewLine;
            crashReport              += string.Format("InstrumentManager - Version: {0} - Customer: {1} - {2}", Assembly.GetExecutingAssembly().GetName().Version, ApplicationModel.Instance.CustomClient, DateTime.Now);
            crashReport              += Environment.NewLine;
            crashReport              += "Relanzado desde " + IMUtilities.GetExceptionCaller(ex);
            crashReport              += Environment.NewLine;
            crashReport              += " Iniciado en Full CLR";
            crashReport              += Environment.NewLine;
            crashReport              += ex.ToString() + Environment.NewLine;
            crashReport              += Environment.NewLine;

            var fiLog = new FileInfo(Constants.Paths.FatalLog);
            // Once the fatal log passes 128 * 1024 = 131072 bytes, it is overwritten with just
            // this report; otherwise the report is appended.
            if (fiLog.Exists && fiLog.Length > 128 * 1024) File.WriteAllText(Constants.Paths.FatalLog, crashReport);
            else File.AppendAllText(Constants.Paths.FatalLog, crashReport);

            Log.Fatal(crashReport);
            // CloseAndFlush writes out any buffered events and then replaces Log.Logger with a
            // silent logger, so later Log calls go nowhere.
            Log.CloseAndFlush();
        }

        private void HandleInitException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            HandleException(e.Exception);
            // Marking the event handled stops WPF from ending the application after the report is
            // written.
            e.Handled = true;
        }
    }
}
