using System.ComponentModel;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.ViewModels;
using Xunit;

namespace Tests;

public class CalibrationTests
{
    /// <summary>
    /// Puts the load on the cell and lets the window's timer read it (each button handler then
    /// stops the timers before its call).
    /// </summary>
    static async Task Measure(Connected connected, RealCalibrationViewModel vm, double mvv)
    {
        await ConnectionTimers.Instance.StartRealCalibTimer();
        connected.StandIn.Load(mvv);
        await Connected.Until(vm, () => vm.CurrentWeight?.Mvv == (int)Math.Round(mvv * 1e6));
        await ConnectionTimers.Instance.StopTimers();
    }

    /// <summary>
    /// The instrument's weight once it reads the load given (the read after the first one that
    /// shows it: the weight block and the mV/V are read apart).
    /// </summary>
    static async Task<double?> WeightAt(Connected connected, double mvv)
    {
        connected.StandIn.Load(mvv);
        var until = DateTime.Now.AddSeconds(10);
        while ((await new ModbusHelper().ReadWeightAsync(connected.Instrument))?.Mvv != (int)Math.Round(mvv * 1e6) && DateTime.Now < until) { }
        return (await new ModbusHelper().ReadWeightAsync(connected.Instrument)).CurrentWeight;
    }

    // The Real calibration menu binds IsRealCalibrationEnabled; it follows the connection (Connect, or an
    // Upload's AnalyzeUploadResult).
    [Fact]
    public async Task RealCalibrationMenuIsEnabledOnceConnected()
    {
        Offline.Start();
        await Offline.NewInstrument();
        var model = ApplicationModel.Instance;
        var raised = new List<string>();
        PropertyChangedEventHandler handler = (_, e) => raised.Add(e.PropertyName);
        model.PropertyChanged += handler;
        model.IsConnectedInstrument = true;
        model.PropertyChanged -= handler;
        model.IsConnectedInstrument = false;

        Assert.Contains(nameof(model.IsRealCalibrationEnabled), raised);
    }

    [Fact]
    public async Task RealCalibrationSetsZeroAddsAndDeletesPoints()
    {
        // The capacity comes from the shipped point parameters, read on connection: the zero and one point.
        await using var connected = await Connected.Open();
        var vm = await RealCalibrationViewModel.Create();

        await Measure(connected, vm, 0.2);
        await vm.SetCurrentZeroPoint();
        Assert.Equal(200000, Assert.Single(vm.CalibrationPoints).Mvv);

        await Measure(connected, vm, 0.7);
        Assert.Equal(CalibErrors.NoError, await vm.InsertCurrentPoint(2000));
        // The full scale lies on the line through the points at the cell's 2 mV/V; the plot ends there.
        Assert.Equal((2000000d, 7200d), (vm.HighLinearization[1].X, vm.HighLinearization[1].Y));
        Assert.Equal((0d, -800d), (vm.LowLinearization[0].X, vm.LowLinearization[0].Y));
        Assert.Equal(2000, await WeightAt(connected, 0.7));

        await vm.RemovePoint(vm.CalibrationPoints[1]);
        Assert.Single(vm.CalibrationPoints);
        Assert.Equal(2500, await WeightAt(connected, 0.7));
        Assert.True(vm.SomethingChanged);
    }

    [Fact]
    public async Task RealCalibrationPointIsRefusedWhenFullKnownOrAtAKnownMvv()
    {
        await using var connected = await Connected.Open();
        ApplicationModel.Instance.RealCalibrationMaxPoints = 3;
        var vm = await RealCalibrationViewModel.Create();

        await Measure(connected, vm, 0.5);
        Assert.Equal(CalibErrors.NoError, await vm.InsertCurrentPoint(1000));
        Assert.Equal(CalibErrors.PointAlreadyExists, await vm.InsertCurrentPoint(1000));
        // Another weight at the same mV/V passes the view model; the instrument refuses it.
        Assert.Equal(CalibErrors.ModbusRefused, await vm.InsertCurrentPoint(1500));
        await Measure(connected, vm, 1.0);
        Assert.Equal(CalibErrors.NoError, await vm.InsertCurrentPoint(2000));
        Assert.Equal(CalibErrors.PointsFull, await vm.InsertCurrentPoint(3000));
        Assert.Equal(3, vm.CalibrationPoints.Count);
    }

    [Fact]
    public async Task CertificatePointsCalibrateTheInstrument()
    {
        await using var connected = await Connected.Open();
        ApplicationModel.Instance.RealCalibrationMaxPoints = 4;
        var vm = new CalibrationFromCertificateViewModel();

        Assert.Equal(CalibErrors.NoError, await vm.InsertZeroPoint(0.1));
        Assert.Equal(CalibErrors.NoError, await vm.InsertPointFromCertificate(4000, 1.1));
        Assert.Equal(CalibErrors.ModbusRefused, await vm.InsertPointFromCertificate(6000, 1.1));
        Assert.Equal(2000, await WeightAt(connected, 0.6));

        await vm.RemoveEveryPoint();
        Assert.Equal(2500, await WeightAt(connected, 0.6));
        Assert.True(vm.SomethingChanged);
    }
}
