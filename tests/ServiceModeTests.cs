using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.ServiceMode;
using Xunit;

namespace Tests;

public class ServiceModeTests
{
    [Fact]
    public async Task StartDetectsTheInstrumentAndFlashesItsHigherFirmware()
    {
        AppData.Reset();
        using var standIn = new InstrumentStandIn();
        // As the service window loads the database and makes a port's component.
        var instruments = DBMethods.LoadInstrumentsList();
        ApplicationModel.Instance.InstrumentList = instruments;
        // The customer's Firmware folder, as the set-up makes it.
        var firmwares = Path.Combine(ServiceModeMethods.GetActiveCustomerFolderPath(), "Firmware");
        foreach (var name in new[] { "SIM150_10100.bin", "SIM150_10300.bin", "SIM150_10200.bin" })
            File.WriteAllBytes(Path.Combine(firmwares, name), new byte[64]);
        var vm = new ComFlashComponentViewModel(await Connected.OpenPort(standIn), instruments);

        await vm.ExecFWUpdate();
        Assert.Equal(Path.Combine(firmwares, "SIM150_10300.bin"), vm.UpdateFirmwareFile);
        Assert.Equal("150", vm.HwCode);

        // Each boot request is confirmed as the component's confirm control does; the loader
        // cannot flash with the stand-in texts, so the update ends as failed.
        int confirmed = 0;
        for (int i = 0; i < 300 && vm.FwUpdateStep < FlashProgress.FlashProcessSteps.Complete; i++)
        {
            if (vm.ShowBootRequestDialog)
            {
                vm.ConfirmBoot(standIn.Port, true);
                confirmed++;
            }
            Thread.Sleep(100);
        }
        Assert.Equal(FlashProgress.FlashProcessSteps.Error, vm.FwUpdateStep);
        Assert.Equal(2, confirmed);
    }

    // The service window's firmware settings (FirmwareSettingsWindow's Loaded): a file of the customer's Firmware
    // folder without a version gives no row, and a missing folder no rows. (A row needs its XAML's label, which
    // the stand-in does not load.)
    [Fact]
    public void FirmwareSettingsLeaveOutWhatHoldsNoFirmwareVersion()
    {
        AppData.Reset();
        var firmwares = Path.Combine(ServiceModeMethods.GetActiveCustomerFolderPath(), "Firmware");
        File.WriteAllText(Path.Combine(firmwares, "readme.txt"), "");
        List<FirmwareSettingsRow> Loaded()
        {
            var window = new FirmwareSettingsWindow();
            typeof(FirmwareSettingsWindow).GetMethod("Window_Loaded", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(window, new object[2]);
            return (List<FirmwareSettingsRow>)typeof(FirmwareSettingsWindow).GetField("rows", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window)!;
        }

        Assert.Empty(Loaded());
        Directory.Delete(firmwares, true);
        Assert.Empty(Loaded());
    }

    // Closing the service window while a panel flashes: the default answer (No) keeps the window and the flash.
    [Fact]
    public void ClosingWhileFlashingKeepsTheWindowAndTheFlashUnlessConfirmed()
    {
        AppData.Reset();
        // A panel of the window, as ServiceWindow's RefreshPorts adds one for a port, flashing.
        var component = RuntimeHelpers.GetUninitializedObject(typeof(ComFlashComponent));
        var vm = new ComFlashComponentViewModel(SerialPortFactory.CreateSerialPort("ttyNone"), new List<Instrument>());
        typeof(ComFlashComponent).GetField("vm", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(component, vm);
        var help = new FWUpdateHelper(new List<Instrument>(), new AutoResetEvent(false));
        typeof(ComFlashComponentViewModel).GetField("help", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(vm, help);
        vm.FwUpdateStep = FlashProgress.FlashProcessSteps.Flashing;
        var window = RuntimeHelpers.GetUninitializedObject(typeof(ServiceWindow));
        dynamic grid = new WrapPanel();
        grid.Children.Add(component);
        typeof(ServiceWindow).GetField("ComFlashComponentsGrid", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(window, (object)grid);
        var closing = new CancelEventArgs();

        typeof(ServiceWindow).GetMethod("OnClosing", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(window, new object[] { closing });

        Assert.True(closing.Cancel);
        var cts = (CancellationTokenSource)typeof(FWUpdateHelper).GetField("cts", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(help)!;
        Assert.False(cts.IsCancellationRequested);
    }

    [Fact]
    public void NewLibraryFirmwaresAreCopiedToTheCustomerFolder()
    {
        AppData.Reset();
        var root = Directory.CreateTempSubdirectory("servicefw").FullName;
        Directory.CreateDirectory(Path.Combine(root, "Jalvotor"));
        // The library's family folders are looked up from the working folder.
        var library = Directory.CreateDirectory(Path.Combine(Directory.CreateTempSubdirectory("library").FullName, "TLB4")).FullName;
        foreach (var name in new[] { "TLB4_Jalvotor_10523.mot", "TLB4_Cyberia_10523.mot", "TLB4_1052.mot", "TLB4_10524.txt" })
            File.WriteAllText(Path.Combine(library, name), "S0");
        var workingFolder = Directory.GetCurrentDirectory();
        Settings.Default.ServiceModeFWFolder = root;
        try
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(library)!);
            var fwFolder = ServiceModeMethods.GetFwFolder();
            var service = new ServiceModeUpdateService(ServiceModeMethods.GetAvailableCustomers(fwFolder), fwFolder);

            var found = Assert.Single(service.SearchForNewFirmwares());
            service.CopyNewFirmwares(new() { found });

            Assert.Equal(("Jalvotor", "TLB4_Jalvotor_10523.mot", "TLB4_10523.mot"), (found.Item1, found.Item2.Name, found.Item3.Name));
            Assert.True(File.Exists(found.Item3.FullName));
            Assert.Empty(service.SearchForNewFirmwares());
        }
        finally
        {
            Directory.SetCurrentDirectory(workingFolder);
            Settings.Default.ServiceModeFWFolder = null;
        }
    }
}
