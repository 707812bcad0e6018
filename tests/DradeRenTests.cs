/*
 * Exercises Rules.ExecRule, which takes a parameter key, the edited value and a dictionary of
 * current values. It returns a code and fills an output dictionary with the keys the edit changes.
 * GetNewValue and GetConditionalMaxValue are checked too. Each test builds its own Rules, so no
 * result carries over between tests.
 */
using DradeRen;
using Xunit;

namespace Tests;

public class DradeRenTests
{
    [Fact]
    public void CapacityEditSetsDivisionIndexAndDerivedKeys()
    {
        var rules = new Rules();
        // A capacity of 15000 with no inputs gives code 0 and three outputs: 5, 1 and the capacity
        // itself.
        int ret = rules.ExecRule(Module.u<string>(828520627), 15000, new Dictionary<string, double>(), out var oList);
        Assert.Equal(0, ret);
        Assert.Equal(5, oList[Module.x<string>(992476727)]);
        Assert.Equal(1, oList[Module.v<string>(-878383039)]);
        Assert.Equal(15000, oList[Module.t<string>(-1287009011)]);
        // The same instance still answers the value it has just set.
        Assert.Equal(5, rules.GetNewValue(Module.x<string>(992476727)));
    }

    [Fact]
    public void TareCheckAnswersErrorPastFullScale()
    {
        var rules = new Rules();
        var iList = new Dictionary<string, double> { [Module.t<string>(2092960471)] = 10 };
        // The input entry of 10 is the bound: 10 passes with 0, and 11 answers 1.
        Assert.Equal(0, rules.ExecRule(Module.v<string>(-683283336), 10, iList, out _));
        Assert.Equal(1, rules.ExecRule(Module.v<string>(-683283336), 11, iList, out _));
    }

    [Fact]
    public void FlagEditSetsBitAndReturnsOldFlags()
    {
        int ret = new Rules().ExecRule(Module.u<string>(1589741883), 5, new Dictionary<string, double>(), out var oList);
        // The returned 19 is the flag value before the edit. The value 5 adds 4, giving 23, and is
        // itself stored under a second key.
        Assert.Equal(19, ret);
        Assert.Equal(23, oList[Module.u<string>(1359276241)]);
        Assert.Equal(5, oList[Module.w<string>(1655106672)]);
        // Zero clears flag bit 8 (27 -> 19), and zero here clears flag bit 4 (23 -> 19); each returns the old flags.
        ret = new Rules().ExecRule(Module.v<string>(-1275628852), 0, new Dictionary<string, double> { [Module.u<string>(1359276241)] = 27 }, out oList);
        Assert.Equal(27, ret);
        Assert.Equal(19, oList[Module.v<string>(151637512)]);
        ret = new Rules().ExecRule(Module.u<string>(1589741883), 0, new Dictionary<string, double> { [Module.x<string>(1976038449)] = 23 }, out oList);
        Assert.Equal(23, ret);
        Assert.Equal(19, oList[Module.u<string>(1359276241)]);
    }

    [Fact]
    public void DivisionEditRoundsEveryIndexedGroupFromItsFirstEntry()
    {
        var iList = new Dictionary<string, double>
        {
            [Module.x<string>(992476727)] = 6, // division index 6: round to 1
            [Module.u<string>(619002284) + "0"] = 1,
            [Module.x<string>(1881902184) + "0"] = 1.4,
            [Module.u<string>(619002284) + "1"] = 1,
            [Module.x<string>(1881902184) + "1"] = 2.6,
            [Module.v<string>(-1888188979) + "0"] = 1,
            [Module.t<string>(870710036) + "0"] = 12.4,
        };
        // Each pair sharing a suffix is rounded to whole units under an output key with the same
        // suffix: 1.4 gives 1, 2.6 gives 3 and 12.4 gives 12.
        Assert.Equal(0, new Rules().ExecRule(Module.t<string>(1328208943), 6, iList, out var oList));
        Assert.Equal(1, oList[Module.v<string>(427595659) + "0"]);
        Assert.Equal(3, oList[Module.v<string>(427595659) + "1"]);
        Assert.Equal(12, oList[Module.w<string>(881942597) + "0"]);
    }

    [Fact]
    public void UnknownParameterChangesNothing()
    {
        // An unknown key answers 0 and leaves the output empty.
        Assert.Equal(0, new Rules().ExecRule("unknown", 5, new Dictionary<string, double>(), out var oList));
        Assert.Empty(oList);
    }

    [Fact]
    public void ConditionalMaxComesFromLimitKeysOrDefaults()
    {
        var rules = new Rules();
        var iList = new Dictionary<string, double> { [Module.u<string>(584090119)] = 3000 };
        Assert.Equal(3000, rules.GetConditionalMaxValue(Module.v<string>(-1255414241), iList));
        // This key answers 32000 regardless of the 3000 entry, and an unknown key answers -1.
        Assert.Equal(32000, rules.GetConditionalMaxValue(Module.x<string>(2080724482), iList));
        Assert.Equal(-1, rules.GetConditionalMaxValue("unknown", iList));
    }
}
