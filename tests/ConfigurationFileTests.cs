using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Text;
using InstrumentManager.Configurations;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Services;
using InstrumentManager.Services.Data;
using Xunit;

namespace Tests;

public class ConfigurationFileTests
{
    // Save As (NewConfWindow's name and notes), Save over it, Open from the recent list (OpenMenu_Click's
    // path), then Export and the exported file opened (import, drag and drop).
    [Fact]
    public async Task SavedAndExportedConfigurationsOpenWithTheirValues()
    {
        Offline.Start();
        var model = ApplicationModel.Instance;
        var helper = model.configurationHelper;
        var instrument = await Offline.NewInstrument(withOptions: true);
        var zero = ParameterHelper.GetParameter(instrument.ParametersList, "ZERO");
        zero.SetCurrentValue(12.34, false);

        model.ActiveConfiguration = helper.SaveConfiguration(instrument, new Configuration { ConfName = "c1", ConfNotes = "n" }, 1);
        Assert.False(new ParameterHelper().HasSomeValueChanged());
        zero.SetCurrentValue(-5, false);
        helper.SaveConfiguration(instrument, model.ActiveConfiguration, model.ActiveConfiguration.ConfProfile.ProfileId);
        model.configurationsDao.RetrieveConfigurations();
        var recent = Assert.Single(model.configurationsDao.LoadedConfigurations);

        var opened = await helper.LoadInstrumentFromLocalConfiguration(recent.ConfFullPath);
        Parser.LoadParValuesFromFile(opened.ParametersList, opened.LocalConfigurationTags);
        Assert.Equal(-5, ParameterHelper.GetParameter(opened.ParametersList, "ZERO").CurrentValue);
        Assert.True(ParameterHelper.GetParameter(opened.ParametersList, "SETP").IsVisible);

        var exported = Path.Combine(Constants.Paths.BaseAppData, "export.lac");
        Assert.True(helper.ExportConfiguration(opened, exported));
        Assert.Equal(-500, (await helper.LoadInstrumentFromLocalConfiguration(exported)).LocalConfigurationTags["ZERO"]);
    }

    // Open gives a saved configuration's custom tab data to the tab of the opened instrument: a
    // setpoints tab, shown by its STATN parameter. The tab is added once the configuration is
    // saved, as the conf file holds only 4-character tags.
    [Fact]
    public async Task OpenedConfigurationGivesItsCustomTabDataBack()
    {
        Offline.Start();
        var helper = ApplicationModel.Instance.configurationHelper;
        var file = helper.SaveConfiguration(await Offline.NewInstrument(), new Configuration { ConfName = "c1" }, 1).ConfFullPath;
        var saved = (ICustomTabParameters)ApplicationModel.GetCustomUploadServiceNewInstance(typeof(SetpointsUploadService).FullName);
        ((List<ObservableCollection<Parameter>>)saved.GetParameters())[2][3].SetCurrentValue(1234, false);
        ConfigurationsDao.SaveConfigurationFiles(file, File.ReadAllBytes(file), new List<IServiceData> { saved.GetParametersValue() });
        using (var db = new SQLiteConnection($"Data Source={Constants.Paths.InstrumentsDb}"))
        {
            db.Open();
            using var command = new SQLiteCommand("""
                INSERT INTO "Parameters" ("Id", "Name", "DefaultVal", "IsHidden", "IsReadOnly", "IsProtected") VALUES (90, @statn, 0, 0, 0, 0);
                INSERT INTO "Tabs" ("Id", "Name", "Index", "CustomUploadInterface") VALUES (90, @tab, 90, @service);
                INSERT INTO "InstrumentTabs" ("InstrumentId", "TabId") VALUES (1, 90);
                INSERT INTO "TabParameters" ("TabId", "ParameterId") VALUES (90, 90);
                """, db);
            command.Parameters.AddWithValue("@statn", "STATN");
            command.Parameters.AddWithValue("@tab", "tab_Setp");
            command.Parameters.AddWithValue("@service", typeof(SetpointsUploadService).FullName);
            command.ExecuteNonQuery();
        }

        var opened = await helper.LoadInstrumentFromLocalConfiguration(file);

        var tab = opened.Tabs.Last(t => t.CustomUploadInterface is SetpointsUploadService);
        Assert.True(tab.ShouldBeShown);
        Assert.Equal(1234, ((SetpointsData)((ICustomTabParameters)tab.CustomUploadInterface).GetParametersValue()).SetPoints[2][3]);
    }

    // Open refuses a file of another instrument (E027), a cut-off file and an empty one (E026).
    [Theory]
    [InlineData("other")]
    [InlineData("cut")]
    [InlineData("empty")]
    public async Task ForeignOrDamagedFileIsNotOpened(string damage)
    {
        Offline.Start();
        var helper = ApplicationModel.Instance.configurationHelper;
        var file = helper.SaveConfiguration(await Offline.NewInstrument(), new Configuration { ConfName = "c1" }, 1).ConfFullPath;
        var bytes = File.ReadAllBytes(file);

        File.WriteAllBytes(file, damage switch
        {
            "other" => [.. Encoding.ASCII.GetBytes("OTHER-1".PadRight(16)), .. bytes.Skip(16)],
            "cut" => bytes[..^3],
            _ => [],
        });

        Assert.Null(await helper.LoadInstrumentFromLocalConfiguration(file));
    }
}
