using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using Xunit;
using ModbusError = InstrumentManager.Models.Constants.Collections.ModbusError;

namespace Tests;

public class DashboardTests
{
    /// <summary>
    /// Puts the load on the cell and waits for the tick after the first one that shows it (a tick
    /// reads the weight block before the mV/V).
    /// </summary>
    static async Task Read(Connected connected, DashboardViewModel vm, double mvv)
    {
        connected.StandIn.Load(mvv);
        await Connected.Until(vm, () => vm.CurrentWeight.Mvv == (int)Math.Round(mvv * 1e6));
        var shown = vm.CurrentWeight;
        await Connected.Until(vm, () => vm.CurrentWeight != shown);
    }

    /// <summary>
    /// A Net, Gross or Zero button: reading paused, the timers stopped, the command, the timers resumed.
    /// </summary>
    static async Task Button(Connected connected, DashboardViewModel vm, ushort command)
    {
        vm.IsReadingWeight = false;
        var timers = await ConnectionTimers.Instance.StopTimers();
        Assert.Equal(ModbusError.None, (await CommandsHelper.ManageCommandSimple(connected.Instrument, command)).Error);
        vm.IsReadingWeight = true;
        await ConnectionTimers.Instance.StartTimer(timers);
    }

    [Fact]
    public async Task DashboardReadsTheWeightZeroesTaresAndFreezes()
    {
        await using var connected = await Connected.Open();
        var vm = await DashboardViewModel.Create();

        await Read(connected, vm, 0.1);
        Assert.Equal(500, vm.CurrentWeight.CurrentWeight);
        await Button(connected, vm, 8);
        await Read(connected, vm, 0.6);
        Assert.Equal(2500, vm.CurrentWeight.CurrentWeight);
        Assert.Equal(30, vm.CurrentPercentage);
        await Button(connected, vm, 7);
        await Read(connected, vm, 0.8);
        Assert.True(vm.CurrentWeight.IsNet);
        Assert.Equal(1000, vm.CurrentWeight.CurrentWeight);
        await Button(connected, vm, 9);
        await Connected.Until(vm, () => !vm.CurrentWeight.IsNet);
        Assert.Equal(3500, vm.CurrentWeight.CurrentWeight);

        // Freeze: the chart line ends after the last reading.
        await vm.ToggleTimerStatus();
        Assert.False(vm.IsReadingWeight);
        Assert.Equal(3500, vm.WeightPoints[vm.WeightPoints.Count - 2].Weight);
        Assert.True(double.IsNaN(vm.WeightPoints.Last().Weight));
        await vm.ToggleTimerStatus();
        await Read(connected, vm, 0.2);
        await vm.updateSetpointsTimer.StopAsync();
    }

    [Fact]
    public async Task DashboardShowsChannelPercentagesAlsoWhenTheWeightIsInError()
    {
        await using var connected = await Connected.Open(Path.Combine(AppData.Repo, "stubs/Instrument/multichannel.json"));
        var vm = await DashboardViewModel.Create();

        connected.StandIn.Load(0.5);
        await Connected.Until(vm, () => vm.DistributionValues8.Count == 4 && vm.DistributionValues8[0].Percentage == 25);
        Assert.Equal(new[] { 25d, 25, 0, 25 }, vm.DistributionValues8.Select(p => p.Percentage));
        // Overload puts the weight in error: the percentages then come from command 0x17D2 (not
        // zeroed) in the swap area, where channel 4 (selected, no cell) reads as an error.
        connected.StandIn.Load(2.4);
        await Connected.Until(vm, () => vm.DistributionValues8[3].IsError);
        Assert.True(vm.CurrentWeight.IsError);
        Assert.Equal(new[] { false, false, false, true }, vm.DistributionValues8.Select(p => p.IsError));
        Assert.Equal(120, vm.DistributionValues8[0].Percentage);
        await vm.updateSetpointsTimer.StopAsync();
    }

    [Fact]
    public async Task DashboardClosesAndDisconnectsAfterSixReadsTimeOut()
    {
        await using var connected = await Connected.Open();
        var vm = await DashboardViewModel.Create();
        var closing = new TaskCompletionSource();
        vm.ClosingRequest += (_, _) => closing.TrySetResult();
        try
        {
            // The instrument stops answering: requests go to an address it does not have.
            Settings.Default.SPAddress = 2;
            await closing.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }
        finally
        {
            Settings.Default.SPAddress = 1;
            await vm.updateSetpointsTimer.StopAsync();
        }
        Assert.False(ApplicationModel.Instance.IsConnectedInstrument);
        Assert.False(connected.Instrument.Serialport.IsOpen);
    }

    [Fact]
    public async Task AutoMeasureReadsTheCurrentsThenRestartsAndDisconnects()
    {
        await using var connected = await Connected.Open();

        // As OnMenuItemAutoMeasure sends them once confirmed.
        Assert.Equal(CommandError.SucceedForData, (CommandError)(await CommandsHelper.ManageCommandSimple(connected.Instrument, (int)CommandName.READ_CURRENTS, true, false, 150000, 50)).Error);
        Assert.Equal(CommandError.SucceedForData, (CommandError)(await CommandsHelper.ManageCommandSimple(connected.Instrument, 9999, false, false, 60000, 50)).Error);
        await ConnectionHelper.Disconnect(true, true);

        Assert.False(ApplicationModel.Instance.IsConnectedInstrument);
        Assert.False(connected.Instrument.Serialport.IsOpen);
    }
}
