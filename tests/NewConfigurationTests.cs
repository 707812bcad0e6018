using InstrumentManager.Helpers;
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

        Assert.Equal(["tab_Gen", "tab_Com"], instrument.Tabs.Select(t => t.Name));
        Assert.Equal(["ABIL", "ADDR", "DIVI", "FSCA", "SETP", "ZERO"], instrument.ParametersList.Select(p => p.Name));
        var setpoint = ParameterHelper.GetParameter(instrument.ParametersList, "SETP");
        Assert.Equal(50, setpoint.CurrentValue);
        Assert.Equal((10000d, 1d), (ParameterHelper.GetParameter(instrument.ParametersList, "FSCA").CurrentValue, ParameterHelper.GetParameter(instrument.ParametersList, "ADDR").CurrentValue));
        // TabGraphics returns the stand-in's Control, not the one the program was built against.
        Assert.All(instrument.ParametersList, p => Assert.NotEmpty(((dynamic)typeof(TabGraphics).GetMethod(nameof(TabGraphics.ParameterValueControl))!.Invoke(null, [p, 0])!).Name));
        Assert.Equal(3, ParameterHelper.GetParameter(instrument.ParametersList, "DIVI").ComboValues.Count);
        Assert.Equal(withOption ? 1 : 0, ParameterHelper.GetParameter(instrument.ParametersList, "ABIL").CurrentValue);
        Assert.Equal(withOption, setpoint.IsVisible);
    }
}
