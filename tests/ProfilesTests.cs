using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using InstrumentManager.Configurations;
using InstrumentManager.Models;
using InstrumentManager.ProfileDb;
using InstrumentManager.ViewModels;
using InstrumentManager.Windows;
using Xunit;

namespace Tests;

/// <summary>
/// The profile work is done in NewProfileWindow's and ProfilesWindow's handlers themselves, so those run.
/// NewProfileWindow's constructor focuses a XAML element the stand-in does not create: its handler runs on
/// an instance holding what its field initializers and the picture dialog set.
/// </summary>
public class ProfilesTests
{
    // New profile with a picture, edited; a configuration saved under it, listed, selected and deleted in
    // ConfigurationsWindow; then the profile deleted in ProfilesWindow, and its picture with it.
    [Fact]
    public async Task ProfileWithImageHoldsConfigurationsUntilDeleted()
    {
        Offline.Start();
        var model = ApplicationModel.Instance;
        model.ManagedProfile = new Profile { ProfileName = "Shop", ProfileNotes = "n" };
        SaveProfile(Path.Combine(AppData.Repo, "002_InstrumentManager/data/custom/About.png"));
        model.ManagedProfile = model.MProfiles.Single(p => p.ProfileName == "Shop");
        model.ManagedProfile.ProfileName = "Shop 2";
        SaveProfile("");
        var profile = model.MProfiles.Single(p => p.ProfileName == "Shop 2");
        Assert.True(File.Exists(profile.ProfileImageFullPath));

        var file = model.configurationHelper.SaveConfiguration(await Offline.NewInstrument(), new Configuration { ConfName = "c1" }, profile.ProfileId).ConfFullPath;
        var configurations = new ConfigurationsWindowViewModel();
        configurations.LoadConfigurations();
        configurations.SelectedConfiguration = Assert.Single(configurations.LoadedConfigurations);
        Assert.Same(profile, Assert.Single(configurations.MConfsProfiles));
        configurations.DeleteConfiguration();
        Assert.Empty(configurations.LoadedConfigurations);
        Assert.False(File.Exists(file));

        DeleteProfile(profile);
        Assert.Equal(["Default Profile"], model.MProfiles.Select(p => p.ProfileName));
        Assert.False(File.Exists(profile.ProfileImageFullPath));
    }

    // Refused: a new profile under a taken name (E018), Delete with no row selected, Delete of the last
    // profile (I050).
    [Fact]
    public void TakenNameNoSelectionOrLastProfileChangeNothing()
    {
        Offline.Start();
        var model = ApplicationModel.Instance;
        model.ManagedProfile = new Profile { ProfileName = model.MProfiles.Single().ProfileName };

        SaveProfile("");
        DeleteProfile(null);
        DeleteProfile(model.MProfiles.Single());

        using var context = new ProfileContext();
        Assert.Single(context.Profiles);
    }

    static void SaveProfile(string picture)
    {
        var window = RuntimeHelpers.GetUninitializedObject(typeof(NewProfileWindow));
        Set(window, "model", ApplicationModel.Instance);
        Set(window, "profilesVm", new ProfilesViewModel());
        Set(window, "newImg", picture);
        Handler(window, "SaveNewProfileButton_Click");
    }

    static void DeleteProfile(Profile selectedRow)
    {
        var window = new ProfilesWindow();
        Set(window, "ProfilesDataGrid", new DataGrid { SelectedItem = selectedRow });
        Handler(window, "DeleteHandler");
    }

    static void Set(object window, string field, object value) =>
        window.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, value);

    static void Handler(object window, string name)
    {
        var handler = window.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
        handler.Invoke(window, new object[handler.GetParameters().Length]);
    }
}
