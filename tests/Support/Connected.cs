using System.ComponentModel;
using System.IO.Ports;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using Xunit;

namespace Tests;

/// <summary>
/// The stand-in instrument opened as the program's connect path leaves it: the DB entry for the
/// identity read over the port, its parameters and memory read, the model connected to it.
/// Disposing stops the program's timers, closes the port and stops the stand-in.
/// </summary>
sealed class Connected : IAsyncDisposable
{
    public InstrumentStandIn StandIn { get; }
    public Instrument Instrument { get; private set; }
    SerialPort port;

    Connected(string data) => StandIn = new InstrumentStandIn(data);

    public static async Task<Connected> Open(string data = null)
    {
        AppData.Reset();
        var connected = new Connected(data);
        try
        {
            await connected.Connect();
        }
        catch
        {
            await connected.DisposeAsync();
            throw;
        }
        return connected;
    }

    /// <summary>
    /// The port made with the port settings' delay raised (its timeouts are 100 ms + delay): the
    /// stand-in shares a loaded machine. The setting goes back at once.
    /// </summary>
    public static async Task<SerialPort> OpenPort(InstrumentStandIn standIn)
    {
        var delay = Settings.Default.SPDelay;
        Settings.Default.SPDelay = 1000;
        var port = SerialPortFactory.CreateSerialPort(standIn.Port);
        Settings.Default.SPDelay = delay;
        Assert.True(await new ModbusHelper().Open(port));
        return port;
    }

    /// <summary>
    /// The port opened and the identity read and matched to the instruments list, as the
    /// connection finds it. The test closes the port (ModbusHelper.ClosePort) before the stand-in
    /// goes: a port left open on a vanished pty keeps System.IO.Ports busy.
    /// </summary>
    public static async Task<Instrument> Identify(InstrumentStandIn standIn)
    {
        var model = ApplicationModel.Instance;
        model.InstrumentList = DBMethods.LoadInstrumentsList();
        var port = await OpenPort(standIn);
        return IMUtilities.GetInstrumentFromIdentity(model.InstrumentList, await new ModbusIdentityMethods().ReadIdentityProcedure(port), port);
    }

    async Task Connect()
    {
        var model = ApplicationModel.Instance;
        var instrument = await Identify(StandIn);
        port = instrument.Serialport;
        await new Parser().PopulateParameters(instrument);
        instrument.DownloadedSectors = await new SectorsManager().ReadFullMemoryAsync(instrument, false);
        model.OpenedInstrument = Instrument = instrument;
        new ParameterHelper().UpdateValuesAfterReading(instrument);
        new ParameterHelper().PopulateRealCalibrationPoints();
        model.IsConnectedInstrument = true;
    }

    /// <summary>
    /// Completes when a change of the view model (its timer tick's read) leaves the condition true.
    /// </summary>
    public static async Task Until(INotifyPropertyChanged source, Func<bool> condition)
    {
        var done = new TaskCompletionSource();
        PropertyChangedEventHandler handler = (_, _) => { if (condition()) done.TrySetResult(); };
        source.PropertyChanged += handler;
        try
        {
            await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
        finally
        {
            source.PropertyChanged -= handler;
        }
    }

    public async ValueTask DisposeAsync()
    {
        await ConnectionTimers.Instance.StopTimers();
        if (port != null)
            await ModbusHelper.ClosePort(port);
        ApplicationModel.Instance.IsConnectedInstrument = false;
        StandIn.Dispose();
    }
}
