using InstrumentManager.Methods;
using Xunit;

namespace Tests;

public class DatabaseTests
{
    [Fact]
    public void InstrumentListLoadsTheShippedInstrument()
    {
        AppData.Reset();

        var instrument = Assert.Single(DBMethods.LoadInstrumentsList());

        Assert.Equal("SIM-150", instrument.Name);
        Assert.Equal(150, Assert.Single(instrument.HwCodes).Code);
        Assert.Contains(0L, instrument.Programs);
        Assert.NotEmpty(instrument.Approvals);
        Assert.Equal("OPZ1", Assert.Single(instrument.Opzs).Name);
    }
}
