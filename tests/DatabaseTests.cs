/*
 * Loads the instrument list from the database that AppData.Reset restores and checks its three
 * shipped rows, plus the first row's codes, programs, approvals and options. It then corrupts the
 * firmware bounds to make the load fail.
 */
using System.Data.SQLite;
using InstrumentManager.Methods;
using Constants = InstrumentManager.Models.Constants;
using Xunit;

namespace Tests;

public class DatabaseTests
{
    [Fact]
    public void InstrumentListLoadsTheShippedInstruments()
    {
        AppData.Reset();

        var instruments = DBMethods.LoadInstrumentsList();
        var instrument = instruments[0];

        // Rows come back in this order, each shown as its name followed by its lower firmware
        // bound.
        Assert.Equal(["SIM-150 1.0.0", "SIM-150 2.0.0", "MC-620 1.0.0"], instruments.Select(i => $"{i.Name} {i.FirmwareFrom}"));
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
            // There is no WHERE clause, so every row gets the unparsable bound. The using blocks
            // dispose the command and the connection before the load runs.
            using var command = new SQLiteCommand("UPDATE Instruments SET FWTo = @fw", connection);
            command.Parameters.AddWithValue("@fw", "1.x");
            command.ExecuteNonQuery();
        }

        Assert.Null(DBMethods.LoadInstrumentsList());
    }
}
