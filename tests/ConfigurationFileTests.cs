using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Text;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.ProfileDb;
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
        // A configuration whose instrument the list no longer holds leaves the others listed.
        var unknown = helper.SaveConfiguration(instrument, new Configuration { ConfName = "c2" }, 1);
        using (var context = new ProfileContext())
        {
            context.Configurations.Single(c => c.Id == unknown.ConfId).Instrument = "Unknown";
            context.SaveChanges();
        }
        model.configurationsDao.RetrieveConfigurations();
        Assert.Equal(2, model.configurationsDao.LoadedConfigurations.Count);
        Assert.Single(model.configurationsDao.MConfsInstruments);
        var recent = Assert.Single(model.configurationsDao.LoadedConfigurations, c => c.ConfInstrument != null);

        var opened = await helper.LoadInstrumentFromLocalConfiguration(recent.ConfFullPath);
        Parser.LoadParValuesFromFile(opened.ParametersList, opened.LocalConfigurationTags);
        Assert.Equal(-5, ParameterHelper.GetParameter(opened.ParametersList, "ZERO").CurrentValue);
        Assert.True(ParameterHelper.GetParameter(opened.ParametersList, "SETP").IsVisible);

        var exported = Path.Combine(Constants.Paths.BaseAppData, "export.lac");
        Assert.True(helper.ExportConfiguration(opened, exported));
        Assert.Equal(-500, (await helper.LoadInstrumentFromLocalConfiguration(exported)).LocalConfigurationTags["ZERO"]);
    }

    // The configuration saved (Save As) and opened again: the service of its one shown custom tab. With
    // olderFormat, the custom tab file is first replaced by that data alone, as older versions saved it.
    static async Task<ICustomTabParameters> SavedAndOpened(Instrument instrument, IServiceData olderFormat = null)
    {
        var helper = ApplicationModel.Instance.configurationHelper;
        var file = helper.SaveConfiguration(instrument, new Configuration { ConfName = "c1" }, 1).ConfFullPath;
        if (olderFormat != null)
        {
            using var stream = File.Create(file.Replace(Constants.ConfigurationFileExtension, Constants.CustomTabConfigurationFileExtension));
            new DataContractSerializer(olderFormat.GetType()).WriteObject(stream, olderFormat);
        }
        var opened = await helper.LoadInstrumentFromLocalConfiguration(file);
        return (ICustomTabParameters)Assert.Single(opened.Tabs, t => t.CustomUploadInterface != null && t.ShouldBeShown).CustomUploadInterface;
    }

    // Save and Open of a configuration of the setpoints program: its setpoints tab, edited as the tab
    // renders it, saves its data beside the file, and Open gives it back to that tab, also from a
    // file in the older format.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task OpenedConfigurationGivesItsCustomTabDataBack(bool olderFormat)
    {
        Offline.Start();
        var instrument = await Offline.NewInstrument(program: 1);
        var setpoints = (ICustomTabParameters)instrument.Tabs.Single(t => t.CustomUploadInterface is SetpointsUploadService).CustomUploadInterface;
        // Saved before the tab was ever shown, the configuration opens with the tab's own values.
        Assert.Equal(0, ((SetpointsData)(await SavedAndOpened(instrument)).GetParametersValue()).SetPoints[2][3]);
        ((List<ObservableCollection<Parameter>>)setpoints.GetParameters())[2][3].SetCurrentValue(1234, false);

        var opened = await SavedAndOpened(instrument, olderFormat ? setpoints.GetParametersValue() : null);

        Assert.Equal(1234, ((SetpointsData)opened.GetParametersValue()).SetPoints[2][3]);
    }

    // A formulas configuration saved with another step count than a new tab's opens with its own count.
    [Fact]
    public async Task FormulasSavedWithAnotherStepCountOpen()
    {
        Offline.Start();
        var instrument = await Offline.NewInstrument(program: 15);
        var formulas = (ICustomTabParameters)instrument.Tabs.Single(t => t.CustomUploadInterface is FormulasUploadService).CustomUploadInterface;
        // Saved before the tab was ever shown, the configuration opens.
        await SavedAndOpened(instrument);
        formulas.GetParameters();
        var data = (FormulasData)formulas.GetParametersValue();
        foreach (var key in data.Formulas.Keys.ToList())
            data.Formulas[key] = data.Formulas[key].Take(5).ToList();
        data.Formulas[7][4] = Tuple.Create(2, 15);
        formulas.SetParametersValue(data);

        var opened = await SavedAndOpened(instrument);

        var steps = ((FormulasData)opened.GetParametersValue()).Formulas[7];
        Assert.Equal((5, Tuple.Create(2, 15)), (steps.Count, steps[4]));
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
