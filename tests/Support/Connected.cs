using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using InstrumentManager.Properties;

namespace Tests;

/// <summary>
/// The stand-in's instrument as the program's connection finds it: the port opened, the identity
/// read and matched to the instruments list (ApplicationModel.InstrumentList, loaded from the DB).
/// The test closes the port (ModbusHelper.ClosePort) before the stand-in goes: a port left open on
/// a vanished pty keeps System.IO.Ports busy and slows the tests after it.
/// </summary>
static class Connected
{
    /// <summary>
    /// The port is made with the port settings' delay raised (its timeouts are 100 ms + delay): the
    /// stand-in shares a loaded machine. The setting goes back at once.
    /// </summary>
    public static async Task<System.IO.Ports.SerialPort> OpenPort(InstrumentStandIn standIn)
    {
        var delay = Settings.Default.SPDelay;
        Settings.Default.SPDelay = 1000;
        var port = SerialPortFactory.CreateSerialPort(standIn.Port);
        Settings.Default.SPDelay = delay;
        await new ModbusHelper().Open(port);
        return port;
    }

    public static async Task<Instrument> Identify(InstrumentStandIn standIn)
    {
        var model = ApplicationModel.Instance;
        model.InstrumentList = DBMethods.LoadInstrumentsList();
        var port = await OpenPort(standIn);
        var identity = await new ModbusIdentityMethods().ReadIdentityProcedure(port);
        return IMUtilities.GetInstrumentFromIdentity(model.InstrumentList, identity, port);
    }
}
