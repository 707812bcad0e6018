using InstrumentManager.Models;
using InstrumentManager.Properties;
using Xunit;

namespace Tests;

public class PrintTests
{
    // Print (Ctrl+P) with a stored configuration open: its header, then the shown parameters of the
    // opened instrument's tabs with their value labels.
    [Fact]
    public async Task PrintedConfigurationHasItsHeaderAndShownParameters()
    {
        Offline.Start();
        var model = ApplicationModel.Instance;
        var instrument = await Offline.NewInstrument();
        model.ActiveConfiguration = model.configurationHelper.SaveConfiguration(instrument, new Configuration { ConfName = "c1" }, 1);

        var rows = Document.Rows("GetConfigurationDocument", new PrintConfigurationHelper(model.ActiveConfiguration, instrument.Tabs));

        Assert.Contains($"{Messages.Profile} | Default Profile", rows);
        Assert.Contains($"{Messages.Conf} | c1", rows);
        Assert.Contains("Division | 1", rows);
        Assert.Contains("Setpoint enable | Manual", rows);
        Assert.DoesNotContain(rows, r => r.StartsWith("Setpoint |"));
    }
}
