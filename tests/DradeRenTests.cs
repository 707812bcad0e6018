using DradeRen;
using Xunit;

namespace Tests;

public class DradeRenTests
{
    [Fact]
    public void CapacityEditSetsDivisionIndexAndDerivedKeys()
    {
        var rules = new Rules();
        int ret = rules.ExecRule(Module.u<string>(828520627), 15000, new Dictionary<string, double>(), out var oList);
        Assert.Equal(0, ret);
        Assert.Equal(5, oList[Module.x<string>(992476727)]);
        Assert.Equal(1, oList[Module.v<string>(-878383039)]);
        Assert.Equal(15000, oList[Module.t<string>(-1287009011)]);
        Assert.Equal(5, rules.GetNewValue(Module.x<string>(992476727)));
    }

    [Fact]
    public void TareCheckAnswersErrorPastFullScale()
    {
        var rules = new Rules();
        var iList = new Dictionary<string, double> { [Module.t<string>(2092960471)] = 10 };
        Assert.Equal(0, rules.ExecRule(Module.v<string>(-683283336), 10, iList, out _));
        Assert.Equal(1, rules.ExecRule(Module.v<string>(-683283336), 11, iList, out _));
    }

    [Fact]
    public void FlagEditSetsBitAndReturnsOldFlags()
    {
        int ret = new Rules().ExecRule(Module.u<string>(1589741883), 5, new Dictionary<string, double>(), out var oList);
        Assert.Equal(19, ret);
        Assert.Equal(23, oList[Module.u<string>(1359276241)]);
        Assert.Equal(5, oList[Module.w<string>(1655106672)]);
    }

    [Fact]
    public void UnknownParameterChangesNothing()
    {
        Assert.Equal(0, new Rules().ExecRule("unknown", 5, new Dictionary<string, double>(), out var oList));
        Assert.Empty(oList);
    }

    [Fact]
    public void ConditionalMaxComesFromLimitKeysOrDefaults()
    {
        var rules = new Rules();
        var iList = new Dictionary<string, double> { [Module.u<string>(584090119)] = 3000 };
        Assert.Equal(3000, rules.GetConditionalMaxValue(Module.v<string>(-1255414241), iList));
        Assert.Equal(32000, rules.GetConditionalMaxValue(Module.x<string>(2080724482), iList));
        Assert.Equal(-1, rules.GetConditionalMaxValue("unknown", iList));
    }
}
