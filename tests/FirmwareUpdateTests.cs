/*
 * Drives a firmware update against InstrumentStandIn in three ways. The first runs FWUpdateHelper
 * on its own thread, with handlers that accept every boot request and collect progress, then
 * inspects the loader process it kept. The other two go through FWUpdateViewModel: a refused boot
 * ends in the Error step with no restore file, and firmware named for another model is rejected
 * while the step is still Idle. FirmwareFile writes a 64-byte file whose name joins a fixed start,
 * the prefix and a version tail.
 */
using System.Diagnostics;
using System.Reflection;
using InstrumentManager;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using Xunit;

namespace Tests;

public class FirmwareUpdateTests
{
    // A firmware file of the shipped instrument, named as FWUpdateViewModel requires.
    static string FirmwareFile(string prefix = "SIM150")
    {
        // Only the prefix differs between tests, and a different one names firmware for another
        // model.
        var file = Path.Combine(Constants.Paths.Fws, InstrumentManager.Module.ps<string>(1946776248) + prefix + "_FW_10300.bin");
        File.WriteAllBytes(file, new byte[64]);
        return file;
    }

    [Fact]
    public async Task AcceptedBootFlashesThroughTheLoaderAndEndsWithItsResult()
    {
        AppData.Reset();
        using var standIn = new InstrumentStandIn();
        var instrument = await Connected.Identify(standIn);
        var file = FirmwareFile();

        // Subscribed as FWUpdateViewModel.ExecFWUpdate does, the dialogs answering at once.
        var mre = new AutoResetEvent(false);
        var helper = new FWUpdateHelper(ApplicationModel.Instance.InstrumentList, mre);
        int boots = 0;
        var statuses = new List<string>();
        string alert = null;
        var done = new ManualResetEventSlim();
        helper.BootRequestEventHandler += (o, ea) =>
        {
            boots++;
            ((BootRequestEventArgs)ea).status = BootRequestEventArgs.RequestStatus.ACCEPTED;
            mre.Set();
        };
        helper.RebootRequestEventHandler += (o, ea) => mre.Set();
        helper.ProgressChangedRequest += (o, ea) =>
        {
            // Progress is raised away from the test thread, so additions to the list are locked.
            lock (statuses)
                statuses.Add(((FlashUpdateProgressEventArgs)ea).Progress.StatusText);
        };
        helper.AlertUserEventHandler += (o, ea) =>
        {
            alert = ((FlashUpdateProgressEventArgs)ea).Progress.UserAlertMessage;
            done.Set();
        };
        // The update runs on its own thread while the test waits for the alert, for at most 30
        // seconds.
        new Thread(() => helper.ExecFWUpdate(instrument, file)).Start();
        Assert.True(done.Wait(30000));

        // The loader printed its usage (the stand-in texts make one argument of the string): each
        // line reached the output handler, no success marker came, so the fast attempt failed and
        // the one slow retry did too. The restore file saved before flashing stays.
        var loader = (Process)typeof(FWUpdateHelper).GetField("atloaderProcess", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(helper)!;
        Assert.Equal(2, boots);
        Assert.Contains(standIn.Port + InstrumentManager.Module.rk<string>(-1154739737) + "9600", loader.StartInfo.Arguments);
        Assert.Contains(file, loader.StartInfo.Arguments);
        Assert.Contains(statuses, s => s.StartsWith(InstrumentManager.Module.rg<string>(348481736)));
        Assert.Equal(Messages.UpdateFailedMessageRestoreFile, alert);
        // Exactly one file other than a .bin must remain, and it holds the connected instrument's
        // serial number.
        var restore = Directory.GetFiles(Constants.Paths.RestoreDataFiles).Single(f => !f.EndsWith(".bin"));
        Assert.Equal(instrument.SerialNumber, RestoreFunctions.GetRestoreData(restore).SerialNumber);
    }

    [Fact]
    public async Task RefusedBootStopsBeforeFlashing()
    {
        AppData.Reset();
        using var standIn = new InstrumentStandIn();
        var instrument = await Connected.Identify(standIn);
        // Earlier restore files are removed, so the emptiness checked at the end can only mean
        // that none was written.
        foreach (var old in Directory.GetFiles(Constants.Paths.RestoreDataFiles))
            File.Delete(old);

        // The window's boot dialog does not show here, so the view model refuses the request.
        var vm = new FWUpdateViewModel(instrument, FirmwareFile());
        vm.ExecFWUpdate();
        // Polls for at most 100 times 100 ms, ten seconds in all, for the Error step.
        for (int i = 0; i < 100 && vm.FwUpdateStep != FlashProgress.FlashProcessSteps.Error; i++)
            Thread.Sleep(100);

        Assert.Equal(FlashProgress.FlashProcessSteps.Error, vm.FwUpdateStep);
        Assert.False(instrument.Serialport.IsOpen);
        Assert.Empty(Directory.GetFiles(Constants.Paths.RestoreDataFiles));
    }

    [Fact]
    public async Task FirmwareOfAnotherInstrumentIsRefused()
    {
        AppData.Reset();
        using var standIn = new InstrumentStandIn();
        var instrument = await Connected.Identify(standIn);
        bool closed = false;

        // The prefix is SIM151 instead of the shipped SIM150, and CloseAction records that the
        // view model asked to close.
        var vm = new FWUpdateViewModel(instrument, FirmwareFile("SIM151")) { CloseAction = () => closed = true };
        vm.ExecFWUpdate();

        await ModbusHelper.ClosePort(instrument.Serialport);
        Assert.True(closed);
        Assert.True(vm.ProgressError);
        Assert.Equal(FlashProgress.FlashProcessSteps.Idle, vm.FwUpdateStep);
    }
}
