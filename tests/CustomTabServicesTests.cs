using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json.Nodes;
using System.Windows.Controls;
using InstrumentManager.Context;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using InstrumentManager.Services;
using InstrumentManager.Services.Data;
using Xunit;

namespace Tests;

public class CustomTabServicesTests
{
    // A tab naming the service gets it as Parser.LoadParametersFromDB does.
    static ICustomUploadInterface Service(string name, Instrument instrument)
    {
        // The full type name is the services namespace plus the short name.
        var service = ApplicationModel.GetCustomUploadServiceNewInstance("InstrumentManager.Services." + name);
        // Callers use the returned service only after this assignment.
        service.Instrument = instrument;
        return service;
    }

    // The tab's Download, an edit, its Upload, then the Download of a fresh service: returns the
    // fresh service's data.
    static async Task<T> RoundTrip<T>(string name, Action<ICustomTabParameters> edit, Action<Instrument> setUp = null)
    {
        AppData.Reset();
        using var standIn = new InstrumentStandIn();
        var instrument = await Connected.Identify(standIn);
        // setUp runs before the service is created, so changes such as SelectedProgram = 15 are
        // already in place when the service is built.
        setUp?.Invoke(instrument);
        var service = Service(name, instrument);
        Assert.True(await service.Download());
        edit((ICustomTabParameters)service);
        Assert.True(await service.Upload());

        var fresh = Service(name, instrument);
        Assert.True(await fresh.Download());
        await ModbusHelper.ClosePort(instrument.Serialport);
        return (T)((ICustomTabParameters)fresh).GetParametersValue();
    }

    [Fact]
    public async Task SetpointsRoundTrip()
    {
        var data = await RoundTrip<SetpointsData>(nameof(SetpointsUploadService),
            tab => ((List<ObservableCollection<Parameter>>)tab.GetParameters())[2][3].SetCurrentValue(1234, false));

        Assert.Equal(1234, data.SetPoints[2][3]);
        // The neighbouring setpoint [2][2] stays 0, showing the edit landed only at its own index.
        Assert.Equal(0, data.SetPoints[2][2]);
    }

    [Fact]
    public async Task FormulasRoundTrip()
    {
        // Program 15: each formula has its steps, and the slow values are there.
        var data = await RoundTrip<FormulasData>(nameof(FormulasUploadService), tab =>
        {
            // Formula 4, step 1: its value and its product index are set separately and come back
            // as the tuple (3, 250).
            var step = ((List<ObservableCollection<FormulaParameter>>)tab.GetParameters())[4][1];
            step.SetCurrentValue(250, false);
            step.ProductIndex = 3;
            var values = (FormulasData)tab.GetParametersValue();
            values.Tolleranza[4] = 7;
            values.Volo[98] = 8;
            values.Lento[29] = 9;
            values.OPZWQMC_qtaTotaleCarico[0] = 100000;
            values.OPZWSCARP_scaricoParzialeFC[1] = 11;
            // The scalar tables are changed on the data object, then handed back through
            // SetParametersValue so the upload carries them.
            tab.SetParametersValue(values);
        }, instrument => instrument.SelectedProgram = 15);

        Assert.Equal(Tuple.Create(3, 250), data.Formulas[4][1]);
        // The untouched step [4][2] reads (0, 0).
        Assert.Equal(Tuple.Create(0, 0), data.Formulas[4][2]);
        Assert.Equal(new double[] { 7, 8, 9, 100000, 11 }, new[] { data.Tolleranza[4], data.Volo[98], data.Lento[29], data.OPZWQMC_qtaTotaleCarico[0], data.OPZWSCARP_scaricoParzialeFC[1] });
    }

    // The formula tables go below the tab's own parameter controls; a rebuild (the step count or
    // the step-edit button) replaces only the tables.
    [Fact]
    public async Task FormulaTablesLeaveTheTabsOwnControls()
    {
        Offline.Start();
        var instrument = await Offline.NewInstrument();
        instrument.SelectedProgram = 15;
        var service = Service(nameof(FormulasUploadService), instrument);
        var panel = new StackPanel();
        var own = new TextBox();
        panel.Children.Add(own);

        ((dynamic)service).RenderParameters(panel, false);
        // The first render appends one StackPanel, holding the tables, after the TextBox that was
        // already at index 0.
        var tables = (StackPanel)panel.Children[1];
        ((dynamic)service).RenderParameters(tables, true);

        Assert.Equal(new object[] { own, tables }, panel.Children);
        // 99 formulas, then the tolerance, fast and slow values.
        Assert.Equal(102, tables.Children.Count);
    }

    [Fact]
    public async Task PrinterHeaderRoundTrip()
    {
        var data = await RoundTrip<PrinterData>(nameof(PrinterHeaderService), tab =>
        {
            var rows = (List<string>)tab.GetParameters();
            rows[0] = "WEIGHING LTD";
            rows[6] = "THANK YOU";
        });

        // Seven header/footer rows come back; the rows that were not edited come back as empty
        // strings.
        Assert.Equal(new[] { "WEIGHING LTD", "", "", "", "", "", "THANK YOU" }, data.PrinterHeadersFooters);
    }

    [Fact]
    public async Task JollyLanguageRoundTripSendsTheCharsetFile()
    {
        // net48 knows every code page; net10 needs them added.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // setUp writes a 1024-byte cyrillic.chr into the charsets folder before the service
        // exists, so Upload has a charset file to send.
        var data = await RoundTrip<JollyLangData>(nameof(JollyLanguageService), tab =>
            {
                // The editor's length limit: each message fits its 17-byte record.
                Assert.All((IEnumerable<object>)tab.GetParameters(), m => Assert.InRange(((Lcdmessages)m.GetType().GetProperty("Message")!.GetValue(m)!).MaxLen, 1, 17));
                // Encoding 2 with a single user message under key 2; both come back in the fresh
                // download.
                tab.SetParametersValue(new JollyLangData(2, new Dictionary<int, string> { [2] = "ТАРА" }));
            },
            instrument => File.WriteAllBytes(Path.Combine(InstrumentManager.Models.Constants.Paths.Charsets, "cyrillic.chr"), new byte[1024]));

        Assert.Equal(2, data.ActiveEncoding);
        Assert.Equal("ТАРА", Assert.Single(data.UserMessages).Value);
    }

    [Fact]
    public async Task WeightFiltersOfferThePairsOfTheInstrumentsDatabase()
    {
        AppData.Reset();
        var instrument = DBMethods.LoadInstrumentsList().First();
        // Three parameters with the names the service looks for, each set to 2, are the only
        // parameters on the instrument's only tab.
        var parameters = new[] { "FilterScale", "FC Filters", "WPS Filters" }.Select(n => new Parameter(instrument) { Name = n }).ToList();
        parameters.ForEach(p => p.SetCurrentValue(2));
        var tab = new Tab();
        parameters.ForEach(tab.Parameters.Add);
        instrument.Tabs = new List<Tab> { tab };
        var service = Service(nameof(WeightFiltersService), instrument);
        var panel = new StackPanel();
        var own = new TextBox();
        panel.Children.Add(own);

        // Panel is named by the stand-in's assembly, not the one the program was built against.
        ((dynamic)service).RenderParameters(panel, false);
        // The render adds one panel after the TextBox, holding the two filter rows.
        var pairs = (StackPanel)panel.Children[1];
        Assert.Equal(2, pairs.Children.Count);
        // With every value at 2, no error is reported.
        Assert.False(((ICustomTabParameters)service).AnyParameterError());

        // FC 1 with WPS 2 is no pair of the instrument. A render (a change of scale) keeps the tab's own rows.
        parameters[1].SetCurrentValue(1);
        ((dynamic)service).RenderParameters(pairs, false);
        // After FC Filters is set to 1 and the panel is rendered again, the error shows up, and
        // the panel still holds only the TextBox and the rows panel.
        Assert.True(((ICustomTabParameters)service).AnyParameterError());
        Assert.Equal(new object[] { own, pairs }, panel.Children);
        // Its values are configuration parameters: the tab's own transfers move nothing.
        Assert.True(await service.Upload());
        Assert.True(await service.Download());
    }

    [Fact]
    public async Task UploadOfAnotherVersionsConfigurationMigratesItsValues()
    {
        AppData.Reset();
        // The instrument stores a tag the configuration does not know.
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppData.Repo, "stubs/Instrument/instrument.json")))!;
        data["sectors"]![0]!["tags"]!["NEWT"] = 3;
        var file = Path.Combine(Directory.CreateTempSubdirectory("migration").FullName, "instrument.json");
        File.WriteAllText(file, data.ToJsonString());
        using var standIn = new InstrumentStandIn(file);
        var instrument = await Connected.Identify(standIn);
        // A new configuration of the SIM-150 2.x, uploaded to this 1.x: ConnectionWindow's
        // UploadConfiguration migrates when the firmware ranges differ.
        var opened = await Offline.NewInstrument(firmwareFrom: new Version(2, 0, 0));
        // The firmware ranges differ, which is the case where upload goes through migration.
        Assert.NotEqual(instrument.FirmwareFrom, opened.FirmwareFrom);
        new ParameterHelper().GetParameter("FSCA").SetCurrentValue(20000, false);

        // As ConnectionWindow.Upload does with migrate.
        instrument.Tabs = opened.Tabs;
        var sectors = await new SectorsManager().ReadFullMemoryAsync(instrument, false);
        // UpgradeConfiguration merges the configuration's integer values with the tags read from
        // the instrument, and the result is written back into the sectors.
        var modifications = ConfMigrationService.Instance.UpgradeConfiguration(instrument, new ParameterHelper().GetParameterIntDictionary(), sectors.AllTags, false);
        sectors.Sectors = new Parser().WriteConfTagsToSectors(modifications, sectors.Sectors, false);

        await ModbusHelper.ClosePort(instrument.Serialport);
        // FSCA takes the configuration's 20000, while NEWT keeps the instrument's 3.
        Assert.Equal(20000, sectors.AllTags["FSCA"]);
        Assert.Equal(3, sectors.AllTags["NEWT"]);
    }

    [Fact]
    public void CustomDataMigratesOnlyBetweenDataOfOneKind()
    {
        var old = new SetpointsData(new Dictionary<int, List<int>> { [0] = new List<int> { 5, 6 } });
        var current = new SetpointsData(new Dictionary<int, List<int>> { [0] = new List<int> { 0, 0 } });
        var migration = ConfMigrationService.Instance;

        // Old and current data of the same kind: the old setpoints are carried over.
        Assert.Equal(old.SetPoints, ((SetpointsData)migration.UpgradeCustomConfiguration(null, old, current)).SetPoints);
        // A different data kind on the current side, or no old data, yields null.
        Assert.Null(migration.UpgradeCustomConfiguration(null, old, new PrinterData(new List<string>())));
        Assert.Null(migration.UpgradeCustomConfiguration(null, null, current));
    }

    [Theory]
    [InlineData(null)]
    [InlineData(" ")]
    [InlineData("InstrumentManager.Services.NoSuchService")]
    public void TabWithoutAKnownServiceGetsNone(string name)
    {
        // A null, blank or unknown type name yields null rather than an exception.
        Assert.Null(ApplicationModel.GetCustomUploadServiceNewInstance(name));
    }

    [Fact]
    public void SetpointOutOfRangeIsRefusedAndMarksTheTab()
    {
        var model = ApplicationModel.Instance;
        // An opened instrument with no tabs and an empty HomeTabItems give the range check
        // something to refresh when it marks errors.
        model.OpenedInstrument = new Instrument { Tabs = new List<Tab>() };
        // The main window's tabs, whose error marks the check refreshes.
        ((dynamic)model).HomeTabItems = new ObservableCollection<TabItem>();
        var tab = (ICustomTabParameters)Service(nameof(SetpointsUploadService), model.OpenedInstrument);
        var setpoint = ((List<ObservableCollection<Parameter>>)tab.GetParameters())[0][0];
        var bodyguard = new ParameterBodyguard();

        // -5 is refused and marks the tab as in error; accepting 5 afterwards clears the mark, so
        // AnyParameterError follows the latest check.
        Assert.False(bodyguard.CheckMinMax(setpoint, -5));
        Assert.True(tab.AnyParameterError());
        Assert.True(bodyguard.CheckMinMax(setpoint, 5));
        Assert.False(tab.AnyParameterError());
    }

    [Fact]
    public async Task CharsetWhoseFileIsMissingIsNotUploaded()
    {
        AppData.Reset();
        File.Delete(Path.Combine(InstrumentManager.Models.Constants.Paths.Charsets, "cyrillic.chr"));
        using var standIn = new InstrumentStandIn();
        var instrument = await Connected.Identify(standIn);
        var service = Service(nameof(JollyLanguageService), instrument);
        // Download still succeeds without the charset file; only the Upload of encoding 2 fails.
        Assert.True(await service.Download());

        ((ICustomTabParameters)service).SetParametersValue(new JollyLangData(2, new Dictionary<int, string>()));

        Assert.False(await service.Upload());
        await ModbusHelper.ClosePort(instrument.Serialport);
    }
}
