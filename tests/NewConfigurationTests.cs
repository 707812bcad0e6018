using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Services;
using InstrumentManager.Windows;
using Xunit;

namespace Tests;

public class NewConfigurationTests
{
    // New (Ctrl+N): the instrument's tabs and parameters load from the database with the definition's
    // defaults, each with the named editor its tab registers; the setpoint shows only when its option
    // is chosen (options may be left empty).
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task NewConfigurationHasTheDefinitionsTabsAndDefaults(bool withOption)
    {
        Offline.Start();

        var instrument = await Offline.NewInstrument(withOption);

        Assert.Equal(["tab_Gen", "tab_Com", "tab_Formulas", "tab_JollyLanguage", "tab_Printer", "tab_SetPoints", "tab_WeightFilters"], instrument.Tabs.Select(t => t.Name));
        Assert.Equal(["tab_Gen", "tab_Com"], instrument.Tabs.Where(t => t.ShouldBeShown).Select(t => t.Name));
        Assert.Equal(["ABIL", "ADDR", "DIVI", "FC Filters", "FSCA", "FilterScale", "P4A00", "P5500", "P55300", "SETP", "STATN", "WPS Filters", "ZERO"],
            instrument.ParametersList.Select(p => p.Name));
        var setpoint = ParameterHelper.GetParameter(instrument.ParametersList, "SETP");
        Assert.Equal(50, setpoint.CurrentValue);
        Assert.Equal((10000d, 1d), (ParameterHelper.GetParameter(instrument.ParametersList, "FSCA").CurrentValue, ParameterHelper.GetParameter(instrument.ParametersList, "ADDR").CurrentValue));
        // TabGraphics returns the stand-in's Control, not the one the program was built against. The
        // tab builds no editor for a hidden parameter.
        Assert.All(instrument.ParametersList.Where(p => !p.Hidden), p => Assert.NotEmpty(((dynamic)typeof(TabGraphics).GetMethod(nameof(TabGraphics.ParameterValueControl))!.Invoke(null, [p, 0])!).Name));
        Assert.Equal(3, ParameterHelper.GetParameter(instrument.ParametersList, "DIVI").ComboValues.Count);
        Assert.Equal(withOption ? 1 : 0, ParameterHelper.GetParameter(instrument.ParametersList, "ABIL").CurrentValue);
        Assert.Equal(withOption, setpoint.IsVisible);
    }

    // New with a program of a custom tab: that tab shows, with the service its Tabs row names; the
    // other custom tabs do not.
    [Fact]
    public async Task NewConfigurationOfAProgramShowsItsCustomTab()
    {
        Offline.Start();

        var instrument = await Offline.NewInstrument(program: 15);

        var tab = Assert.Single(instrument.Tabs, t => t.CustomUploadInterface != null && t.ShouldBeShown);
        Assert.IsType<FormulasUploadService>(tab.CustomUploadInterface);
    }

    // NewInstrumentWindow's OK (CreateSelectedInstrument on the rows chosen): option L sets the metric-coding bit
    // on the approval chosen, and a later instrument with that approval but without the option clears it.
    [Fact]
    public void MetricCodingBitFollowsTheOptionOfTheLastNewInstrument()
    {
        Offline.Start();
        var instrument = ApplicationModel.Instance.InstrumentList.First(p => !p.IsHidden);
        var window = RuntimeHelpers.GetUninitializedObject(typeof(NewInstrumentWindow));
        dynamic List(string name, object value)
        {
            dynamic list = new ListBox { SelectedValue = value };
            typeof(NewInstrumentWindow).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(window, (object)list);
            return list;
        }
        List("listPrograms", instrument.Programs.First());
        var approval = (Approval)List("listLegals", instrument.Approvals.First()).SelectedValue;
        List("listModels", instrument.HwCodes.First().Model);
        var options = List("listOptions", null);
        void Create(params Option[] chosen)
        {
            options.SelectedItems = chosen.ToList();
            typeof(NewInstrumentWindow).GetMethod("CreateSelectedInstrument", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(window, [instrument, instrument.FirmwareFrom]);
        }

        Create(new Option { Name = "L" });
        Assert.Equal(1 << 2, approval.CompleteFlagMetrico & (1 << 2));
        Create();
        Assert.Equal(0, approval.CompleteFlagMetrico & (1 << 2));
    }
}
