/*
 * Each test points the program's update URLs at a local server that serves a temporary folder,
 * writes a versions.json index into it, and drives UpdateManager through CheckForUpdates and then
 * InstallUpdates, checking which entries were queued and where the fetched files end up. The
 * constructor resets app data and saves both custom URLs before starting the server. Dispose stops
 * the server, deletes the folder and restores the URLs, resource assembly and settings, so the
 * shared statics start clean for the next test.
 */
using System.Reflection;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using UpdateServer;
using Xunit;

namespace Tests;

public class UpdateTests : IDisposable
{
    readonly string served = Directory.CreateTempSubdirectory("updates").FullName;
    readonly Server server;
    /// <summary>
    /// The two custom URLs as found before the test, put back in Dispose.
    /// </summary>
    readonly (string, string) urls;

    public UpdateTests()
    {
        AppData.Reset();
        urls = (Constants.Update.ServerUrlHttpCustom, Constants.Update.ServerUrlFptCustom);
        server = new Server(served);
        // Both the HTTP and the FTP custom URL go to the same local server.
        Constants.Update.ServerUrlHttpCustom = Constants.Update.ServerUrlFptCustom = server.Url;
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(served, true);
        (Constants.Update.ServerUrlHttpCustom, Constants.Update.ServerUrlFptCustom) = urls;
        // Clears the assembly the first test sets, so later tests don't see its Location.
        System.Windows.Application.ResourceAssembly = null;
        Settings.Default.Reset();
    }

    // The program restarts itself after a new component; `true` stands for its executable here.
    sealed class Executable : Assembly
    {
        public override string Location => "true";
    }

    [Fact]
    public async Task NewerComponentAndFirmwareAreDownloadedAndTheComponentSwappedInAtStart()
    {
        var component = Path.Combine(AppContext.BaseDirectory, Constants.DLL_FILE);
        File.Copy(component, Path.Combine(Constants.Paths.BaseAppData, Constants.DLL_FILE), true);
        // The local and served components are copies of the same built file.
        File.Copy(component, Path.Combine(served, Constants.DLL_FILE));
        Directory.CreateDirectory(Constants.Paths.Fws);
        File.WriteAllText(Path.Combine(Constants.Paths.Fws, "SIM150_10203.hex"), "old");
        File.WriteAllText(Path.Combine(served, "SIM150_10204.hex"), "new");
        // A charset whose local file has the listed hash is not fetched again.
        File.WriteAllText(Path.Combine(Constants.Paths.Charsets, "cyrillic.chr"), "chars");
        File.WriteAllText(Path.Combine(served, "cyrillic.chr"), "chars");
        var hash = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData("chars"u8.ToArray()));
        // Each entry maps a name to a pair of version or hash and path on the server. The charset
        // entry carries the MD5 of its text, which matches the local file, so only the component
        // and SIM150 are expected in the queue.
        File.WriteAllText(Path.Combine(served, "versions.json"),
            $"{{ \"{Constants.DLL_FILE}\": [\"9.0.0.0\", \"/{Constants.DLL_FILE}\"], \"SIM150\": [\"1.2.4\", \"/SIM150_10204.hex\"], \"charsetcyrillic\": [\"{hash}\", \"/cyrillic.chr\"] }}");
        System.Windows.Application.ResourceAssembly = new Executable();

        var manager = new UpdateManager();
        manager.CheckForUpdates(true);
        // filesToDownload is private, so reflection reads the queue that CheckForUpdates built.
        var files = (List<FileDetails>)typeof(UpdateManager).GetField("filesToDownload", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        Assert.Equal(new[] { Constants.DLL_FILE, "SIM150" }, files.Select(f => f.Entry));
        await manager.InstallUpdates();

        Assert.Equal("new", File.ReadAllText(Path.Combine(Constants.Paths.Fws, "SIM150_10204.hex")));
        // The superseded firmware is moved into FwsOld, not deleted.
        Assert.Equal("old", File.ReadAllText(Path.Combine(Constants.Paths.FwsOld, "SIM150_10203.hex")));
        // The new component is first saved under DLL_TEST_FILE. LoadRulesDll consumes that pending
        // file and loads the rules class.
        var pending = Path.Combine(Constants.Paths.BaseAppData, Constants.DLL_TEST_FILE);
        Assert.True(File.Exists(pending));
        ApplicationModel.Instance.LoadRulesDll();
        Assert.False(File.Exists(pending));
        Assert.NotNull(ApplicationModel.Instance.DLLRuleClass);
    }

    // A newer program: its installer, listed under the name the download dialog shows it by, is
    // fetched into the app-data folder (starting it needs Windows).
    [Fact]
    public async Task NewerProgramFetchesItsInstaller()
    {
        File.WriteAllText(Path.Combine(served, "manager.msi"), "setup");
        File.WriteAllText(Path.Combine(served, "versions.json"), "{ \"manager.msi\": [\"99.0.0.0\", \"/manager.msi\"] }");

        var manager = new UpdateManager();
        manager.CheckForUpdates(true);
        var files = (List<FileDetails>)typeof(UpdateManager).GetField("filesToDownload", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        var installer = Assert.Single(files);
        // The installer entry keeps its own name and is not flagged as firmware.
        Assert.Equal(("manager.msi", false), (installer.Entry, installer.IsFirmware));
        await manager.InstallUpdates();

        Assert.Equal("setup", File.ReadAllText(Path.Combine(Constants.Paths.BaseAppData, "manager.msi")));
    }

    [Fact]
    public void NoVersionsFileOnTheServerRemindsOfAnOverdueCheck()
    {
        // Two hundred days back makes the last check overdue. After a check that finds no
        // versions.json, the date is expected to be within the last minute.
        Settings.Default.LastUpdateCheck = DateTime.Now.AddDays(-200);

        new UpdateManager().CheckForUpdates(true);

        Assert.True(Settings.Default.LastUpdateCheck > DateTime.Now.AddMinutes(-1));
    }
}
