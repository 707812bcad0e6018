/*
 * Checks the compare feature end to end. It saves the same offline instrument twice, with only
 * ZERO changed between the saves. It then loads both stored files as the configuration browser
 * would and runs the view model's background compare. Finally it filters the rows down to
 * differences and checks both the shown row and the text of the print document. Browse rebuilds
 * each side's instrument and its Values dictionary from the stored file.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using InstrumentManager.Windows;
using Xunit;

namespace Tests;

public class CompareTests
{
    // CompareWindow: Browse picks two stored configurations, Compare, the Different filter, then Print
    // differences builds its document from the rows shown.
    [Fact]
    public async Task ComparedConfigurationsShowAndPrintTheEditedParameter()
    {
        Offline.Start();
        var model = ApplicationModel.Instance;
        var instrument = await Offline.NewInstrument();
        model.configurationHelper.SaveConfiguration(instrument, new Configuration { ConfName = "a" }, 1);
        // Configuration "a" was saved before this edit and "b" after it, so ZERO reads 0 on side 1
        // and 1.5 on side 2 further down.
        ParameterHelper.GetParameter(instrument.ParametersList, "ZERO").SetCurrentValue(1.5, false);
        // Stored files are named to the second.
        var second = DateTime.Now.Second;
        SpinWait.SpinUntil(() => DateTime.Now.Second != second);
        model.configurationHelper.SaveConfiguration(instrument, new Configuration { ConfName = "b" }, 1);
        model.configurationsDao.RetrieveConfigurations();

        var compare = new CompareViewModel(null);
        (compare.SelectedConfiguration1, compare.Values1) = await Browse(model.configurationsDao.LoadedConfigurations[0]);
        (compare.SelectedConfiguration2, compare.Values2) = await Browse(model.configurationsDao.LoadedConfigurations[1]);
        compare.ExecCompare();
        // ExecCompare returns while the work is still running, so the rows are read only once
        // IsBusy drops. The wait polls every 10 ms.
        while (compare.IsBusy)
            await Task.Delay(10);
        // Before filtering, every compared row is listed, not just the ones that differ.
        Assert.Equal(5, compare.ShownComparedValues.Count);
        compare.SelectedFilter = CompareFilter.ShowDifferences;
        compare.FilterRows();

        var row = Assert.Single(compare.ShownComparedValues);
        Assert.Equal(("ZERO", "0", "1.5"), (row.ParameterName, row.Display1, row.Display2));
        Assert.Contains($"ZERO | 0 | 1.5 | {Messages.Print_Different}",
            Document.Rows("GetCompareDocument", compare.ShownComparedValues, compare.SelectedConfiguration1, compare.SelectedConfiguration2));
        // A side read from an instrument prints its serial number.
        instrument.SerialNumber = "150241234";
        // With the instrument itself passed as side 1, its serial number is printed there, while
        // the stored configuration on side 2 prints "-".
        Assert.Contains($"{Messages.SerialNumber} | 150241234 | -",
            Document.Rows("GetCompareDocument", compare.ShownComparedValues, instrument, compare.SelectedConfiguration2));
    }

    // Comparer.Browse once its ConfigurationsWindow has given the chosen configuration.
    static async Task<(Configuration, Dictionary<string, double>)> Browse(Configuration configuration)
    {
        var instrument = await ApplicationModel.Instance.configurationHelper.LoadInstrumentFromLocalConfiguration(configuration.ConfFullPath);
        // The first 80 bytes of the stored file are skipped, and the remainder is parsed into tag
        // name/value pairs.
        var tags = SectorsManager.GetTagsFromBytes(File.ReadAllBytes(configuration.ConfFullPath).Skip(80).ToList());
        Parser.LoadParValuesFromFile(instrument.ParametersList, tags);
        configuration.ConfInstrument = instrument;
        // Values are the parameters' current values after LoadParValuesFromFile applied the tags,
        // not the raw tag numbers, and they are keyed by each tag name.
        return (configuration, tags.ToDictionary(p => p.Key, p => ParameterHelper.GetParameter(instrument.ParametersList, p.Key).CurrentValue));
    }
}
