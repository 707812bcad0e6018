/*
 * Runs startup pieces of App and the splash sequence without showing a window. Private App members
 * are reached by reflection on an App made by GetUninitializedObject, so neither its constructor
 * nor WPF start-up runs.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using InstrumentManager;
using InstrumentManager.Context;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.ViewModels;
using Xunit;

namespace Tests;

public class StartupTests
{
    [Fact]
    public void StartRefusesAnAppDataFolderWithoutTheLicenceFile()
    {
        AppData.Reset();
        Directory.CreateDirectory(Constants.Paths.Themes);
        // A theme is provided so that the check must fail on something other than a missing theme.
        File.Copy(Path.Combine(AppData.Repo, "002_InstrumentManager/data/themes/Default.xaml"), Path.Combine(Constants.Paths.Themes, "Default.xaml"), true);

        var check = typeof(App).GetMethod("CheckStartupFileFolders", BindingFlags.NonPublic | BindingFlags.Instance);

        Assert.False((bool)check.Invoke(RuntimeHelpers.GetUninitializedObject(typeof(App)), null));
    }

    // A restart (settings, program update) starts the new instance while the old one still holds the
    // instance mutex: the new one waits for the old one's end, which leaves the mutex abandoned.
    [Fact]
    public void RestartedInstanceStartsOnceTheOldOneHasEnded()
    {
        // This event is set once the other thread owns the named mutex, so IsFirstInstance only
        // runs while the mutex is held.
        var taken = new ManualResetEventSlim();
        Mutex old = null;
        var oldInstance = new Thread(() =>
        {
            old = new Mutex(true, "Global\\" + nameof(InstrumentManager));
            taken.Set();
            // The thread ends without ReleaseMutex, leaving the mutex abandoned; a waiter then
            // gets ownership together with an AbandonedMutexException.
            Thread.Sleep(500);
        });
        oldInstance.Start();
        taken.Wait();
        var app = RuntimeHelpers.GetUninitializedObject(typeof(App));

        Assert.True((bool)typeof(App).GetMethod("IsFirstInstance", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, null));
        var mutex = (Mutex)typeof(App).GetField("instanceMutex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
        // The test thread now owns the mutex and must release it before disposing.
        mutex.ReleaseMutex();
        mutex.Dispose();
        old.Dispose();
    }

    // The splash screen's work, in its order.
    [Fact]
    public void SplashLoadsRulesSettingsProfilesAndInstruments()
    {
        AppData.Reset();
        File.Copy(Path.Combine(AppContext.BaseDirectory, Constants.DLL_FILE), Path.Combine(Constants.Paths.BaseAppData, Constants.DLL_FILE), true);
        var model = ApplicationModel.Instance;

        using (var context = new IContext())
            Assert.Equal(model.CustomClient, context.DBVersion.First().Custom.Trim(), ignoreCase: true);
        model.LoadRulesDll();
        SettingsHelper.InitSettings();
        ProfilesViewModel.CheckProfileExistence();
        new Parser().LoadInstrumentList();
        new ProfilesViewModel().RetrieveDatabase();

        Assert.NotNull(model.DLLRuleClass);
        // Three entries are expected, two of them SIM-150.
        Assert.Equal(["SIM-150", "SIM-150", "MC-620"], model.InstrumentList.Select(i => i.Name));
        Assert.Equal("Default Profile", Assert.Single(model.MProfiles).ProfileName);
    }
}
