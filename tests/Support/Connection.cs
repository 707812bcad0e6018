using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using Xunit;

namespace Tests;

/// <summary>
/// The connection window's steps on the stand-in's port, as its handlers take them.
/// </summary>
static class Connection
{
    /// <summary>
    /// The identity read as the port scan reads it on each port (ModbusHelper.SearchForSerialIdentities).
    /// </summary>
    public static async Task<ModbusIdentity> ReadIdentity(string portName)
    {
        var port = SerialPortFactory.CreateSerialPort(portName);
        var modbus = new ModbusHelper();
        Assert.True(await modbus.Open(port));
        var identity = await new ModbusIdentityMethods(modbus).ReadIdentityProcedure(port);
        await ModbusHelper.ClosePort(port);
        return identity;
    }

    /// <summary>
    /// ConnectionWindow's Download (the instrument of the identity, checked, its configuration read) and
    /// MainWindow's HandleNewConnection after it (opened, values taken from the tags).
    /// </summary>
    public static async Task<Instrument> Download(string portName)
    {
        var instrument = IMUtilities.GetInstrumentFromIdentity(await ReadIdentity(portName));
        Assert.True(ConnectionHelper.CheckIdentity(instrument, ConnectionHelper.CheckMode.Connection));
        Assert.True(await new ModbusHelper().Open(instrument.Serialport));
        await new Parser().PopulateParameters(instrument);
        instrument.DownloadedSectors = await new SectorsManager().ReadFullMemoryAsync(instrument, false);
        instrument.SelectedOpzs = Parser.GetSelectedOptions(instrument, instrument.DownloadedSectors?.AllTags);
        await ModbusHelper.ClosePort(instrument.Serialport);

        ApplicationModel.Instance.OpenedInstrument = instrument;
        await new Parser().PopulateParameters(instrument);
        new ParameterHelper().UpdateValuesAfterReading(instrument);
        return instrument;
    }
}
