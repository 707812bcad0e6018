using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Methods;
using InstrumentManager.Models;

namespace Tests;

/// <summary>
/// The stand-in's instrument as the program's connection finds it: the port opened, the identity
/// read and matched to the instruments list (ApplicationModel.InstrumentList, loaded from the DB).
/// </summary>
static class Connected
{
    public static async Task<Instrument> Identify(InstrumentStandIn standIn)
    {
        var model = ApplicationModel.Instance;
        model.InstrumentList = DBMethods.LoadInstrumentsList();
        var port = SerialPortFactory.CreateSerialPort(standIn.Port);
        await new ModbusHelper().Open(port);
        var identity = await new ModbusIdentityMethods().ReadIdentityProcedure(port);
        return IMUtilities.GetInstrumentFromIdentity(model.InstrumentList, identity, port);
    }
}
