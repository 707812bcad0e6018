/*
 * Checks that a rule from the rules library runs when a parameter is edited. ApplicationModel
 * loads the library, the opened instrument holds both parameters on one tab, and
 * ParameterBodyguard applies the rule to them.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using Xunit;

namespace Tests;

public class RulesJoinTests
{
    [Fact]
    public void EditRunsTheRuleOfTheLoadedLibrary()
    {
        AppData.Reset();
        // The library is copied under Constants.DLL_FILE in the base app-data folder, the file
        // LoadRulesDll then loads.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "DradeRen.dll"), Path.Combine(Constants.Paths.BaseAppData, Constants.DLL_FILE), true);
        var model = ApplicationModel.Instance;
        model.LoadRulesDll();
        Assert.NotNull(model.DLLRuleClass);

        // A rule of the library: editing the first parameter to the second one's value resets the second.
        var instrument = new Instrument();
        var edited = new Parameter(instrument) { Name = DradeRen.Module.w<string>(806495574) };
        var dependent = new Parameter(instrument) { Name = DradeRen.Module.u<string>(-1671643917) };
        edited.SetCurrentValue(5);
        dependent.SetCurrentValue(5);
        var tab = new Tab();
        tab.Parameters.Add(edited);
        tab.Parameters.Add(dependent);
        instrument.Tabs = new List<Tab> { tab };
        model.OpenedInstrument = instrument;

        new ParameterBodyguard().ExecRulesFromDll(edited.Name, 5);

        // The edit set the value both parameters already held, so the dependent one drops to 0.
        Assert.Equal(0, dependent.CurrentValue);
    }
}
