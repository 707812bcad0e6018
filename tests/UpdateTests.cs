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
    readonly (string, string) urls;

    public UpdateTests()
    {
        AppData.Reset();
        urls = (Constants.Update.ServerUrlHttpCustom, Constants.Update.ServerUrlFptCustom);
        server = new Server(served);
        Constants.Update.ServerUrlHttpCustom = Constants.Update.ServerUrlFptCustom = server.Url;
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(served, true);
        (Constants.Update.ServerUrlHttpCustom, Constants.Update.ServerUrlFptCustom) = urls;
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
        File.Copy(component, Path.Combine(served, Constants.DLL_FILE));
        Directory.CreateDirectory(Constants.Paths.Fws);
        File.WriteAllText(Path.Combine(Constants.Paths.Fws, "SIM150_10203.hex"), "old");
        File.WriteAllText(Path.Combine(served, "SIM150_10204.hex"), "new");
        File.WriteAllText(Path.Combine(served, "versions.json"),
            $"{{ \"{Constants.DLL_FILE}\": [\"9.0.0.0\", \"/{Constants.DLL_FILE}\"], \"SIM150\": [\"1.2.4\", \"/SIM150_10204.hex\"] }}");
        System.Windows.Application.ResourceAssembly = new Executable();

        var manager = new UpdateManager();
        manager.CheckForUpdates(true);
        var files = (List<FileDetails>)typeof(UpdateManager).GetField("filesToDownload", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        Assert.Equal(new[] { Constants.DLL_FILE, "SIM150" }, files.Select(f => f.Entry));
        await manager.InstallUpdates();

        Assert.Equal("new", File.ReadAllText(Path.Combine(Constants.Paths.Fws, "SIM150_10204.hex")));
        Assert.Equal("old", File.ReadAllText(Path.Combine(Constants.Paths.FwsOld, "SIM150_10203.hex")));
        var pending = Path.Combine(Constants.Paths.BaseAppData, Constants.DLL_TEST_FILE);
        Assert.True(File.Exists(pending));
        ApplicationModel.Instance.LoadRulesDll();
        Assert.False(File.Exists(pending));
        Assert.NotNull(ApplicationModel.Instance.DLLRuleClass);
    }

    [Fact]
    public void NoVersionsFileOnTheServerRemindsOfAnOverdueCheck()
    {
        Settings.Default.LastUpdateCheck = DateTime.Now.AddDays(-200);

        new UpdateManager().CheckForUpdates(true);

        Assert.True(Settings.Default.LastUpdateCheck > DateTime.Now.AddMinutes(-1));
    }
}
