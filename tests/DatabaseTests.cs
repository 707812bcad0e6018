using System.Data.SQLite;
using InstrumentManager.Methods;
using Constants = InstrumentManager.Models.Constants;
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

    // A firmware bound that doesn't parse stops the whole load with the E028 warning: no list.
    [Fact]
    public void UnparsableFirmwareVersionGivesNoList()
    {
        AppData.Reset();
        using (var connection = new SQLiteConnection($"Data Source={Constants.Paths.InstrumentsDb}"))
        {
            connection.Open();
            using var command = new SQLiteCommand("UPDATE Instruments SET FWTo = @fw", connection);
            command.Parameters.AddWithValue("@fw", "1.x");
            command.ExecuteNonQuery();
        }

        Assert.Null(DBMethods.LoadInstrumentsList());
    }
}
