using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.ViewModels;

namespace Tests;

/// <summary>
/// The state the splash screen leaves (settings, default profile, instrument list, profiles), and a new
/// offline configuration: the instrument, its first firmware range and program (or the ones given), model
/// and approval and the chosen options taken as NewInstrumentWindow's OK handler takes them, then
/// opened as MainWindow.ShowNewInstrumentWindow opens it (below its tabs UI).
/// </summary>
static class Offline
{
    public static void Start()
    {
        AppData.Reset();
        SettingsHelper.InitSettings();
        ProfilesViewModel.CheckProfileExistence();
        new Parser().LoadInstrumentList();
        new ProfilesViewModel().RetrieveDatabase();
    }

    public static async Task<Instrument> NewInstrument(bool withOptions = false, Version firmwareFrom = null, int? program = null)
    {
        var model = ApplicationModel.Instance;
        var instrument = model.InstrumentList.First(p => !p.IsHidden && (firmwareFrom == null || p.FirmwareFrom == firmwareFrom));
        instrument.SelectedFwVersion = instrument.FirmwareFrom;
        instrument.SelectedProgram = program ?? (int)instrument.Programs.First();
        instrument.SelectedApproval = instrument.Approvals.First();
        instrument.SelectedHwCode = instrument.HwCodes.First();
        instrument.SelectedOpzs = withOptions ? instrument.Opzs.ToList() : new List<Option>();

        await new Parser().PopulateParameters(instrument);
        model.OpenedInstrument = instrument;
        new Homeworks().UpdateUnitOfMeasurements(instrument);
        model.ActiveConfiguration = new Configuration();
        return instrument;
    }
}
