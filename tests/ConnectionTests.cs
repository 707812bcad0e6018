using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Windows.Controls;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.Services;
using InstrumentManager.Services.Data;
using InstrumentManager.ViewModels;
using InstrumentManager.Windows;
using Xunit;
using static InstrumentManager.Models.Constants.Collections;

namespace Tests;

public class ConnectionTests
{
    /// <summary>
    /// The shipped instrument's data file with some values changed.
    /// </summary>
    static string Data(Action<JsonNode> change)
    {
        var json = JsonNode.Parse(File.ReadAllText(Path.Combine(AppData.Repo, "stubs/Instrument/instrument.json")))!;
        change(json);
        var file = Path.GetTempFileName();
        File.WriteAllText(file, json.ToJsonString());
        return file;
    }

    // 25 more tags push the menu tag off the first page of sector 0, and the stand-in refuses that page.
    static string FirstPageRefused() => Data(d => { for (int i = 0; i < 25; i++) d["sectors"]![0]!["tags"]![$"T{i:000}"] = i; });

    [Theory]
    [InlineData(ConnectionWindow.ExitCodeType.Download)]
    [InlineData(ConnectionWindow.ExitCodeType.New)]
    public async Task DownloadAndNewReadTheInstrumentsConfigurationIntoItsParameters(ConnectionWindow.ExitCodeType button)
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        // Program 1 shows the setpoints tab; its memory area holds bytes of 1.
        using var inst = new InstrumentStandIn(Data(json => { json["registers"]!["4"] = 1; json["areas"]!["1140"]!["fill"] = 1; }));

        var instrument = await Connection.Download(inst.Port, button);

        Assert.Equal("SIM-150", instrument.Identity.InstrumentName);
        Assert.Equal("150241234", instrument.SerialNumber);
        var helper = new ParameterHelper();
        Assert.Equal(10000, helper.GetParameter("FSCA").CurrentValue);
        Assert.Equal(50.0, helper.GetParameter("SETP").CurrentValue);
        var setpoints = Assert.Single(instrument.Tabs, t => t.CustomUploadInterface != null && t.ShouldBeShown).CustomUploadInterface;
        Assert.Equal(0x01010101, ((SetpointsData)((ICustomTabParameters)setpoints).GetParametersValue()).SetPoints[2][3]);
    }

    // Download on an instrument whose memory read fails ends with the port closed and the window open: nothing is
    // handed on as downloaded.
    [Fact]
    public async Task DownloadWhoseMemoryReadFailsHandsNothingOn()
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        using var inst = new InstrumentStandIn(FirstPageRefused());
        var ended = false;
        var window = await Connection.Press(inst.Port, ConnectionWindow.ExitCodeType.Download,
            (o, e) => ended |= e.PropertyName == "IsTransferring" && !((ConnectionWindowViewModel)o!).IsTransferring);
        for (var until = DateTime.Now.AddSeconds(60); !ended; await Task.Delay(100))
            Assert.True(DateTime.Now < until);
        await Task.Delay(500);

        Assert.NotEqual(ConnectionWindow.ExitCodeType.Download, window.ExitCode);
        Assert.Null(window.WorkingInstrument);
    }

    // ConnectionWindow's Connect button (PopulateInstrument, for an instrument that is not legacy) on one whose only
    // shown custom tab (program 2: the language tab) is not read on connecting.
    [Fact]
    public async Task ConnectReadsAnInstrumentWhoseCustomTabIsNotDownloaded()
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        using var inst = new InstrumentStandIn(Data(json => json["registers"]!["4"] = 2));
        var instrument = IMUtilities.GetInstrumentFromIdentity(await Connection.ReadIdentity(inst.Port));
        instrument.IsLegacy = false;
        var window = (ConnectionWindow)RuntimeHelpers.GetUninitializedObject(typeof(ConnectionWindow));
        foreach (var (field, value) in new (string, object)[] { ("viewModel", new ConnectionWindowViewModel()), ("sectorsManager", new SectorsManager()) })
            typeof(ConnectionWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(window, value);
        Assert.True(await new ModbusHelper().Open(instrument.Serialport, false));

        Assert.True(await (Task<bool>)typeof(ConnectionWindow).GetMethod("PopulateInstrument")!.Invoke(window, new object[] { instrument })!);

        Assert.Contains(instrument.Tabs, t => t.CustomUploadInterface is JollyLanguageService && t.ShouldBeShown);
        Assert.Empty(instrument.CustomParametersValue);
        Assert.Equal(10000, instrument.DownloadedSectors.AllTags["FSCA"]);
        await ModbusHelper.ClosePort(instrument.Serialport);
    }

    [Theory]
    [InlineData("0", 30000)] // firmware 3.00.00, beyond the instrument's ranges
    [InlineData("1", 151)] // a hardware code of no instrument
    [InlineData("59", 8)] // a legal approval the instrument does not have
    public async Task IdentityOfAnotherInstrumentIsRefused(string register, int value)
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        using var inst = new InstrumentStandIn(Data(d => d["registers"]![register] = value));

        var identity = await Connection.ReadIdentity(inst.Port);

        // An identity refused as unsupported still carries the serial with its own hardware code.
        Assert.Equal((register == "1" ? "151" : "150") + "241234", identity.CompleteSerialNumber);
        Assert.False(ConnectionHelper.CheckIdentity(identity == null ? null : IMUtilities.GetInstrumentFromIdentity(identity), ConnectionHelper.CheckMode.Connection));
    }

    // A port that does not open (gone or held elsewhere) counts as closed and is not saved as the last port.
    [Fact]
    public async Task PortThatDoesNotOpenIsNotTakenAsOpened()
    {
        AppData.Reset();
        var port = SerialPortFactory.CreateSerialPort(Path.Combine(InstrumentManager.Models.Constants.Paths.BaseAppData, "ttyNone"));

        Assert.False(await new ModbusHelper().Open(port, true));
        Assert.NotEqual(port.PortName, Settings.Default.CPort);
    }

    [Theory]
    [InlineData(3, true)]
    [InlineData(4, false)]
    public async Task ReplyWithAWrongCrcIsAskedAgainThreeTimes(int badReplies, bool read)
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        using var inst = new InstrumentStandIn(Data(d => d["badCrcReplies"] = badReplies));

        Assert.Equal(read, await Connection.ReadIdentity(inst.Port) != null);
    }

    [Fact]
    public async Task EditWithinLimitsIsUploadedAndOneBeyondThemRefused()
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        using var inst = new InstrumentStandIn();
        var instrument = await Connection.Download(inst.Port);
        var fsca = new ParameterHelper().GetParameter("FSCA");
        // The tabs the main window shows: their controls need the XAML, so the home page stays empty.
        new Homeworks().EmptyHomePage();

        // The value typed into the parameter's cell, as the tab's grid hands it to the bodyguard.
        void Edit(string text) => ((dynamic)new ParameterBodyguard()).DataGrid_LostFocus(new DataGrid { SelectedItem = fsca },
            new DataGridCellEditEndingEventArgs { Column = new DataGridTextColumn { SortMemberPath = "CurrentString" }, EditingElement = new TextBox { Text = text } });
        Edit("1000000");
        Assert.False(fsca.CorrectValue);
        Assert.Equal(10000, fsca.CurrentValue);
        // A cleared cell is refused too and keeps the stored value.
        Edit("");
        Assert.Equal(10000, fsca.CurrentValue);
        Edit("20000");
        Assert.Equal(20000, fsca.CurrentValue);

        // ConnectionWindow's UploadConfiguration and Upload: the memory read, the configuration put into its sectors and written.
        Assert.True(new ConnectionHelper().CheckSelectedIdentityForWriting(instrument));
        Assert.True(await new ModbusHelper().Open(instrument.Serialport));
        var sectorsManager = new SectorsManager();
        var parser = new Parser();
        var sectors = await sectorsManager.ReadFullMemoryAsync(instrument, false);
        sectors.Sectors = parser.CurrentConfToSectors(sectors.Sectors, false);
        Assert.Equal(ModbusError.Ok, await sectorsManager.WriteFullMemoryAsync(instrument, parser.GenerateRawSectors(sectors.Sectors)));

        Assert.Equal(20000, (await sectorsManager.ReadFullMemoryAsync(instrument, false)).AllTags["FSCA"]);
        await ModbusHelper.ClosePort(instrument.Serialport);

        // A sector whose first page is refused (25 more tags push the menu tag off it) fails the read, not a cut sector.
        using var refusing = new InstrumentStandIn(FirstPageRefused());
        instrument.Serialport = IMUtilities.GetInstrumentFromIdentity(await Connection.ReadIdentity(refusing.Port)).Serialport;
        Assert.True(await new ModbusHelper().Open(instrument.Serialport));
        Assert.Null(await sectorsManager.ReadFullMemoryAsync(instrument, false));
        Assert.Null(await sectorsManager.ReadRawSectorsAsync(instrument, 0, 1));
        await ModbusHelper.ClosePort(instrument.Serialport);
    }

    [Theory]
    [InlineData(0x5A5A, true)]
    [InlineData(0x1234, false)]
    public async Task MetricCommandRunsOnlyOnceTheInstrumentTookThePassword(int passwordKey, bool taken)
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        using var inst = new InstrumentStandIn(Data(d =>
        {
            d["registers"]!["59"] = 8;
            d["passwordKey"] = passwordKey;
        }));
        var instrument = IMUtilities.GetInstrumentFromIdentity(await Connection.ReadIdentity(inst.Port));
        var modbus = new ModbusHelper();
        Assert.True(await modbus.Open(instrument.Serialport));
        // The identity read enabled the software code before reading it (ModbusHelper.ReadSoftwareCode).
        var enabled = new ushort[1];
        Assert.Equal(ModbusError.Ok, await modbus.ReadMultipleRegistersAsync(instrument.Serialport, 99, 1, enabled));
        Assert.Equal(1, enabled[0]);
        Assert.Equal(ModbusError.Metric, (await modbus.SendCommandAsync(instrument.Serialport, CommandsHelper.SetZero, true, instrument.Regs.Echo)).Error);

        // MainWindow's HandleNewConnection for a legal instrument.
        Assert.True(instrument.SelectedIsLegal);
        Assert.Equal(taken, await PasswordHelper.Instance.IsAuthenticated(instrument));

        Assert.Equal(taken ? ModbusError.Ok : ModbusError.Metric, (await modbus.SendCommandAsync(instrument.Serialport, CommandsHelper.SetZero, true, instrument.Regs.Echo)).Error);
        await ModbusHelper.ClosePort(instrument.Serialport);
    }

    [Fact]
    public void SoftwareSignInTakesOnlyAStoredPassword()
    {
        var pwds = Settings.Default.Pwds;
        Settings.Default.Pwds = new StringCollection { "stored" };
        PasswordHelper.Instance.QualifyOnSw(0, 0, 0, false);

        // What the authentication window (Ctrl+U) does with the password given when it closes with OK.
        Assert.False(PasswordHelper.Instance.QualifyWithPassword("other"));
        Assert.True(PasswordHelper.Instance.QualifyWithPassword("stored"));

        PasswordHelper.Instance.QualifyOnSw(0, 0, 0, false);
        Settings.Default.Pwds = pwds;
    }
}
