using System.IO.Ports;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.Windows;
using Xunit;

namespace Tests;

public class SettingsTests : IDisposable
{
    public void Dispose() => Settings.Default.Reset();

    [Fact]
    public void PortSettingsSavedAreTheOnesThePortOpensWith()
    {
        SettingsHelper.SaveSerialPortSettings(19200, 3, 20, "Even", "2");
        Settings.Default.Reload();

        var port = SerialPortFactory.CreateSerialPort("COM1");

        Assert.Equal((19200, (byte)3), (Settings.Default.SPBaudRate, Settings.Default.SPAddress));
        Assert.Equal((Parity.Even, StopBits.Two, 120), (port.Parity, port.StopBits, port.ReadTimeout));
    }

    // What the settings window lists and stores, read back as the next start reads it.
    [Fact]
    public void LanguageThemeAndOptionsAreStoredForTheNextStart()
    {
        AppData.Reset();
        Directory.CreateDirectory(Constants.Paths.Themes);
        File.Copy(Path.Combine(AppData.Repo, "002_InstrumentManager/data/themes/Default.xaml"), Path.Combine(Constants.Paths.Themes, "Default.xaml"), true);
        var theme = new ThemeItem(Directory.GetFiles(Constants.Paths.Themes).Single());
        // The window opens on the stored language; Save stores nothing while none of its list is
        // selected, so the default is one of them.
        Settings.Default.Reset();
        Assert.Single(SettingsWindow.Languages, l => l.LangCulture == Settings.Default.Language);

        Settings.Default.Language = SettingsWindow.Languages.Single(l => l.LangText == "Italiano").LangCulture;
        Settings.Default.Theme = theme.ThemeName;
        Settings.Default.AutoDownload = true;
        Settings.Default.UseVerboseLogging = true;
        Settings.Default.Save();
        Settings.Default.Reload();

        Assert.Equal(("it-IT", "Default", true, true), (Settings.Default.Language, Settings.Default.Theme, Settings.Default.AutoDownload, Settings.Default.UseVerboseLogging));
    }
}
