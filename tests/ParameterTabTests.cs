using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.UControls;
using Xunit;

namespace Tests;

/// <summary>
/// A home page tab: its controls carry the names TabGraphics gives them, and the edit handlers,
/// show/hide rules and locks find their parameter and row by those names.
/// </summary>
public class ParameterTabTests
{
    // The opened instrument with one tab holding the parameters, and the tab's control in the home page as
    // Homeworks.CreateTabs puts it. The rows need the XAML's panels, which the stand-in does not load, so the
    // tab starts empty and each test registers the controls TabGraphics builds, as the tab's constructor does.
    static dynamic OpenTab(Instrument instrument, params Parameter[] parameters)
    {
        AppData.Reset();
        var model = ApplicationModel.Instance;
        instrument.Tabs = new List<Tab> { new Tab { ID = 1 } };
        model.OpenedInstrument = instrument;
        object control = new TabContentUserControl(1, false);
        foreach (var parameter in parameters)
            instrument.Tabs[0].Parameters.Add(parameter);
        ((dynamic)model).HomeTabItems = new ObservableCollection<TabItem> { new TabItem { Header = new StackPanel(), Content = control } };
        return control;
    }

    // A control TabGraphics builds for the parameter, registered by its name.
    static dynamic Control(dynamic tab, string builder, params object[] args)
    {
        dynamic control = typeof(TabGraphics).GetMethod(builder)!.Invoke(null, args)!;
        tab.RegisterName(control.Name, control);
        return control;
    }

    static void Handle(object tab, string handler, object sender) =>
        typeof(TabContentUserControl).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(tab, new[] { sender, null });

    [Fact]
    public void EditInATabControlWritesItsParameterAndShowsTheRowsConditionedOnIt()
    {
        var instrument = new Instrument();
        var check = new Parameter(instrument) { Name = "ABIL", TypeNumber = 101, IsVisible = true };
        var row = new Parameter(instrument) { Name = "TARE", TypeNumber = 0, IsVisible = true, TabID = 1 };
        row.ConditionalVisibilities.Add(new ConditionalVisibility { Tag = "ABIL", Values = new List<double> { 1 }, NotValues = new List<double>() });
        var bits = new Parameter(instrument) { Name = "OUTS", TypeNumber = 106, IsVisible = true };
        bits.ComboValues.Add(new TypeComboItem("OUTS", "1", 0, false, false));
        bits.ComboValues.Add(new TypeComboItem("OUTS", "2", 2, false, true));
        var ip = new Parameter(instrument) { Name = "IPABCD", IsIp = IpState.Placeholder, IsVisible = true };
        var ab = new Parameter(instrument) { Name = "IPAB", IsIp = IpState.AB };
        var cd = new Parameter(instrument) { Name = "IPCD", IsIp = IpState.CD };
        var tab = OpenTab(instrument, check, row, bits, ip, ab, cd);
        var border = Control(tab, nameof(TabGraphics.ParameterBorder), row);

        var box = Control(tab, nameof(TabGraphics.ParameterValueControl), check, 0);
        box.IsChecked = true;
        Handle(tab, "CheckBox_Toggled", box);
        Assert.Equal(1, check.CurrentValue);
        Assert.Equal(Visibility.Visible, (Visibility)border.Visibility);
        box.IsChecked = false;
        Handle(tab, "CheckBox_Toggled", box);
        Assert.Equal(0, check.CurrentValue);
        Assert.Equal(Visibility.Collapsed, (Visibility)border.Visibility);

        // The bit-array list gets its items through a binding, which the stand-in does not apply.
        var list = Control(tab, nameof(TabGraphics.ParameterValueControl), bits, 0);
        list.ItemsSource = bits.ComboValues;
        Handle(tab, "MultiComboBox_Toggled", list);
        Assert.Equal(4, bits.CurrentValue);

        var ipBox = Control(tab, nameof(TabGraphics.ParameterValueControl), ip, 0);
        ipBox.Text = "10.1.2.3";
        Handle(tab, "IpTextBox_LostFocus", ipBox);
        Assert.Equal((10d + 256, 2d + 3 * 256), (ab.CurrentValue, cd.CurrentValue));
        // An address cut short is flagged; the stored one typed back clears the flag.
        ipBox.Text = "10.1.2";
        Handle(tab, "IpTextBox_LostFocus", ipBox);
        Assert.False(ip.CorrectValue);
        ipBox.Text = "10.1.2.3";
        Handle(tab, "IpTextBox_LostFocus", ipBox);
        Assert.True(ip.CorrectValue);
    }

    [Fact]
    public void ProtectedComboShowsItsLockAndIsDisabledWithoutSignIn()
    {
        var instrument = new Instrument();
        var combo = new Parameter(instrument) { Name = "MODE", TypeNumber = 105, IsVisible = true, Protected = true };
        combo.ComboValues.Add(new TypeComboItem("MODE", "1", 0, false, true, new List<string>()));
        var tab = OpenTab(instrument, combo);
        var icon = Control(tab, nameof(TabGraphics.LockIcon), combo);
        var box = Control(tab, nameof(TabGraphics.ParameterValueControl), combo, 0);
        PasswordHelper.Instance.QualifyOnSw(0, 0, 0, false);

        // Homeworks.RefreshParametersUI does this for each parameter of each tab.
        ((dynamic)new Homeworks()).UpdateLockStatus(tab, combo);

        Assert.Equal(Visibility.Visible, (Visibility)icon.Visibility);
        Assert.False(box.IsEnabled);
    }
}
