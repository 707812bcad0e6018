using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.UControls;
using InstrumentManager.ViewModels;
using Xunit;

namespace Tests;

public class MultichannelTests
{
    // Four channels (HW 620): cells on channels 1-3, channels 1, 2 and 4 selected.
    static readonly string Data = Path.Combine(AppData.Repo, "stubs/Instrument/multichannel.json");

    static bool[] Active(MultichannelViewModel vm) => vm.ChannelStatus.Select(c => c.IsActive).ToArray();

    /// <summary>
    /// The window opened (any earlier one closed, its timer stopped): its view model loaded.
    /// </summary>
    static async Task<MultichannelViewModel> OpenWindow()
    {
        await ConnectionTimers.Instance.StopTimers();
        var vm = new MultichannelViewModel();
        await vm.LoadModel();
        return vm;
    }

    [Fact]
    public async Task ChannelsAreReadScannedSelectedAndSaved()
    {
        await using var connected = await Connected.Open(Data);
        // The main window opens it only for an instrument with RF1_ON; ChannelSelectionUC records
        // the mode in Modbus_state and ActiveA_Num.
        Assert.All(new[] { "RF1_ON", "Modbus_state", "ActiveA_Num" }, n => Assert.NotNull(new ParameterHelper().GetParameter(n)));
        var vm = await OpenWindow();
        Assert.Equal(new[] { true, true, false, true }, Active(vm));
        connected.StandIn.Load(0.5);
        await Connected.Until(vm, () => vm.DistributionValues.Count == 4 && vm.DistributionValues[0].ChannelMvv == 500);
        Assert.Equal(new[] { 25d, 25, 0, 25 }, vm.DistributionValues.Select(p => p.Percentage));

        // ChannelSelectionUC: scan, then save channels 1 and 3 (manual).
        Assert.Equal((ushort)0b0111, await ExtendedModbus.SearchActiveChannels());
        var timers = await ConnectionTimers.Instance.StopTimers();
        Assert.True(await ExtendedModbus.WriteActiveChannel(0b0101));
        await ConnectionTimers.Instance.StartTimer(timers);
        Assert.True(await ExtendedModbus.DisableAutoSearchAtStartup());
        Assert.Equal(new[] { true, false, true, false }, Active(await OpenWindow()));

        // Auto: the instrument selects the channels it finds.
        Assert.True(await ExtendedModbus.EnableAutoSearchAtStartup());
        Assert.Equal(new[] { true, true, true, false }, Active(await OpenWindow()));
    }

    [Fact]
    public async Task EqualizationWizardSendsItsSteps()
    {
        await using var connected = await Connected.Open(Data);
        connected.Instrument.FirmwareFrom = new Version(1, 9, 0);
        var vm = await OpenWindow();
        connected.StandIn.Load(0.5);
        await Connected.Until(vm, () => vm.DistributionValues.Count == 4);

        // Welcome, then zero (point 0) and one point a channel (3 active), as HandleNextClick sends them.
        Assert.True(vm.MultipleEQModesAvailable);
        Assert.True(await vm.SetEqualizationMode(EqualizationMode.CORNER));
        vm.SetEqualizedChannel(false, true, EqualizationMode.CORNER);
        Assert.Single(vm.ChannelStatus, c => c.IsEqualized);
        Assert.True(await ExtendedModbus.TerminateEqualization());
        for (int point = 0; point <= vm.ActiveChannelNumber; point++)
            Assert.Equal(0, await ExtendedModbus.SetEqualizationPoint(point));
        vm.SetEqualizedChannel(true, false, EqualizationMode.CORNER);
        Assert.True(await ExtendedModbus.ActivateEqualizationFlag());
        Assert.DoesNotContain(vm.ChannelStatus, c => c.IsEqualized);

        // A point the instrument refuses: the wizard's error is the point read back.
        Assert.Equal(5, await ExtendedModbus.SetEqualizationPoint(5));
        Assert.True(await ExtendedModbus.DeleteEqualization());
    }
}
