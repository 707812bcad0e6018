/*
 * Drives the program's backup, restore-file, recovery and serial-number paths end to end, each
 * test on a fresh app-data folder from AppData.Reset. Tests that talk to an instrument first load
 * the instrument list through Parser and then work against an InstrumentStandIn on its port.
 * Private steps and window handlers are reached by reflection. Backups invokes Backup's non-public
 * static steps by name, and the nested Handler context runs an async void click handler and hands
 * back a task that ends or faults with it.
 */
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using InstrumentManager.Context;
using InstrumentManager.Helpers;
using InstrumentManager.Properties;
using InstrumentManager.Models;
using InstrumentManager.Windows;
using Xunit;

namespace Tests;

public class RestoreTests
{
    /// <summary>
    /// Looks up a non-public static method of Backup by name and casts what it returns to bool. A
    /// misspelt step name throws NullReferenceException despite the null-forgiving operator, and an
    /// exception inside the step arrives wrapped in TargetInvocationException.
    /// </summary>
    static bool Backups(string step, params object[] args) =>
        (bool)typeof(Backup).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args)!;

    [Fact]
    public void RestoredBackupGivesTheUserDataBack()
    {
        AppData.Reset();
        var conf = Path.Combine(Constants.Paths.ConfigFiles, "a.conf");
        var image = Path.Combine(Constants.Paths.ProfileImages, "a.png");
        var restore = Path.Combine(Constants.Paths.RestoreDataFiles, "150_SIM-150_1234.nitro");
        // The three user files get the same marker text, so the checks after the restore can tell
        // a restored file from a changed or deleted one.
        foreach (var file in new[] { conf, image, restore })
            File.WriteAllText(file, "saved");
        // The profiles database is compared as raw bytes, so the restore must give back this exact
        // SQLite file.
        var profiles = File.ReadAllBytes(Constants.Paths.ProfilesDb);
        var backup = Path.Combine(Directory.CreateTempSubdirectory().FullName, "user.backup");

        // SaveBackup once the user chose the file; the dialogs of both need a screen.
        Assert.True(Backups("CreateBackupFile", backup));
        // Each kind of loss is covered once: a file overwritten, two deleted, and the database
        // replaced with text.
        File.WriteAllText(conf, "changed");
        File.Delete(image);
        File.Delete(restore);
        File.WriteAllText(Constants.Paths.ProfilesDb, "changed");
        // RestoreBackup once the user chose the file and confirmed.
        Backup.ClearBackupDirectory();
        // ZipFile.ExtractToDirectory throws when a target file already exists, so the folder is
        // cleared first; the order is clear, extract, check, move.
        ZipFile.ExtractToDirectory(backup, Constants.Paths.TempBackup);
        Assert.True(Backups("CheckBackupContent"));
        Assert.True(Backups("MoveBackupFiles"));

        Assert.Equal("saved", File.ReadAllText(conf));
        Assert.Equal("saved", File.ReadAllText(image));
        Assert.Equal("saved", File.ReadAllText(restore));
        Assert.Equal(profiles, File.ReadAllBytes(Constants.Paths.ProfilesDb));
    }

    [Fact]
    public async Task RestoreFileGivesBackTheInstrumentItWasSavedFrom()
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        using var inst = new InstrumentStandIn();
        var instrument = await Connection.Download(inst.Port);

        // SaveRestoreData returns the path it wrote, and GetRestoreData reads that same file back
        // into a new Instrument.
        var file = RestoreFunctions.SaveRestoreData(instrument);
        var restored = RestoreFunctions.GetRestoreData(file);

        Assert.Equal(Path.Combine(Constants.Paths.RestoreDataFiles, "150_SIM-150_150241234.nitro"), file);
        Assert.Equal(instrument.SerialNumber, restored.SerialNumber);
        // The restore window (Ctrl+R) lists it.
        Assert.Equal(instrument.SerialNumber, Assert.Single(new RestoreInstrumentWindow().Configurations).SerialNumber);
        Assert.Equal(instrument.SelectedHwCode.Code, restored.SelectedHwCode.Code);
        Assert.Equal(instrument.DownloadedSectors.AllTags, restored.DownloadedSectors.AllTags);
        // A path that does not exist gives null rather than an exception.
        Assert.Null(RestoreFunctions.GetRestoreData(file + ".missing"));
    }

    // Recovery (RecoveryWindow's OK, then FWUpdateWindow) from the restore file of an update that
    // had flashed already: the instrument is restarted, the saved configuration written back and
    // the restore file removed.
    [Fact]
    public async Task RecoveryWritesTheSavedConfigurationBack()
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        using var inst = new InstrumentStandIn();
        var saved = await Connection.Download(inst.Port);
        // SETP is set to 777 before saving, so the final download can only show 777 if the
        // recovery wrote the saved sectors back.
        saved.DownloadedSectors.Sectors.Single(s => s.Tags.ContainsKey("SETP")).Tags["SETP"] = 777;
        // Wait marks the saved update as past flashing, which makes ExecFWUpdate go on to the
        // restore.
        saved.DownloadedSectors.UpdateStep = FlashProgress.FlashProcessSteps.Wait;
        var firmware = Path.Combine(Constants.Paths.Fws, "SIM150_10300.bin");
        File.WriteAllBytes(firmware, new byte[64]);
        var file = RestoreFunctions.SaveRestoreData(saved, firmware);

        var instrument = RestoreFunctions.GetRestoreData(file);
        // The instrument read from the file has no open port, so one is opened with the raised
        // timeouts of Connected.OpenPort.
        instrument.Serialport = await Connected.OpenPort(inst);
        instrument.IsRecovery = true;
        instrument.RecoveryFilePath = file;
        // FWUpdateHelper is given the same AutoResetEvent that the reboot handler sets, so each
        // reboot request is answered at once, without a dialog.
        var mre = new AutoResetEvent(false);
        var helper = new FWUpdateHelper(ApplicationModel.Instance.InstrumentList, mre);
        string alert = null;
        helper.RebootRequestEventHandler += (o, ea) => mre.Set();
        // Only the last alert is kept, and it must be RestoreComplete.
        helper.AlertUserEventHandler += (o, ea) => alert = ((FlashUpdateProgressEventArgs)ea).Progress.UserAlertMessage;
        // Past the flashing step, the restore runs to its end in this call.
        await Task.Run(() => helper.ExecFWUpdate(instrument, Path.Combine(Constants.Paths.RestoreDataFiles, instrument.DownloadedSectors.RecoveryFwFileName))).WaitAsync(TimeSpan.FromSeconds(30));
        // The port is closed before the check so that Download can open the same port again.
        await ModbusHelper.ClosePort(instrument.Serialport);

        Assert.Equal(Messages.RestoreComplete, alert);
        Assert.False(File.Exists(file));
        Assert.Equal(777, (await Connection.Download(inst.Port)).DownloadedSectors.AllTags["SETP"]);
    }

    /// <summary>
    /// Runs an async void handler and gives a task that ends with it.
    /// </summary>
    sealed class Handler : SynchronizationContext
    {
        /// <summary>
        /// It is completed by OperationCompleted or faulted by Post's catch; TrySet keeps whichever
        /// comes first and ignores the other.
        /// </summary>
        readonly TaskCompletionSource done = new();

        /// <summary>
        /// An async void method reports its end to the context it started on, so this marks the
        /// handler's end.
        /// </summary>
        public override void OperationCompleted() => done.TrySetResult();

        // What the handler throws fails its task instead of the test host.
        public override void Post(SendOrPostCallback d, object state) =>
            base.Post(s => { try { d(s); } catch (Exception e) { done.TrySetException(e); } }, state);

        /// <summary>
        /// The context is installed only around the reflective call. The async void method captures
        /// it when it starts, so its continuations after each await are posted here even after the
        /// previous context is back. The two nulls fill the sender and event-args parameters.
        /// </summary>
        public static Task Run(object target, string name)
        {
            var context = new Handler();
            var previous = Current;
            SetSynchronizationContext(context);
            try
            {
                target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(target, new object[] { null, null });
            }
            finally
            {
                // Restoring in finally leaves the test thread's context unchanged even when Invoke
                // throws.
                SetSynchronizationContext(previous);
            }
            return context.done.Task;
        }
    }

    // Recovery without a restore file (RecoveryWindow's OK on the instrument and port chosen): the update window
    // gets the instrument found for the selection, to recover on that port.
    [Fact]
    public async Task ManualRecoveryTakesTheSelectedInstrumentAndPort()
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        using var inst = new InstrumentStandIn();
        // The window is made without its constructor, so no XAML loads; each field the OK handler
        // uses is set by hand below.
        var window = RuntimeHelpers.GetUninitializedObject(typeof(RecoveryWindow));
        HWCodes selected;
        using (var db = new IContext())
            selected = db.HWCodes.First(c => c.Code == 150);
        void Set(string field, object value) => typeof(RecoveryWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(window, value);
        Set("model", ApplicationModel.Instance);
        Set("modbusHelper", new ModbusHelper());
        // Plain ComboBoxes hold only the chosen values, standing for the selections made in the
        // window.
        Set("SelectLegacyComboBox", new ComboBox { SelectedValue = "Main" });
        Set("SelectInstrumentComboBox", new ComboBox { SelectedValue = selected });
        Set("SelectPortComboBox", new ComboBox { SelectedValue = inst.Port });

        await Handler.Run(window, "SelectOkButton_Click");

        // The instrument the handler built is read back from the window's private field.
        var recovered = (Instrument)typeof(RecoveryWindow).GetField("loadedInstrument", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window)!;
        Assert.True(recovered.IsRecovery);
        Assert.Equal(("SIM-150", 150, inst.Port), (recovered.Name, recovered.Identity.HwCode, recovered.Identity.PortName));
        // DialogResult is reached through dynamic on the uninitialized window; true means the
        // handler accepted the selection.
        Assert.True(((dynamic)window).DialogResult);
    }

    /// <summary>
    /// For the first row, "150075678" starts with 150 and has nine digits, so the serial becomes
    /// 5678 and SwCode 7. For the other two rows the instrument keeps serial 1234 and SwCode 1.
    /// </summary>
    [Theory]
    [InlineData("150075678", "5678", 7)]
    [InlineData("151075678", "1234", 1)] // another hardware code
    [InlineData("15007567", "1234", 1)] // not nine digits
    public async Task SerialNumberIsWrittenOnlyWhenItStartsWithTheHardwareCode(string typed, string serial, long swCode)
    {
        AppData.Reset();
        new Parser().LoadInstrumentList();
        using var inst = new InstrumentStandIn();
        // ReadIdentity must return a ModbusIdentity; IsType fails the test otherwise.
        var window = new RestoreSerialNumberWindow(Assert.IsType<ModbusIdentity>(await Connection.ReadIdentity(inst.Port)));
        typeof(RestoreSerialNumberWindow).GetField("SerialTextBox", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(window, new TextBox { Text = typed });

        await Handler.Run(window, "WriteButton_Click");

        // The identity is read again over the port, so the checks see what reached the instrument.
        var identity = await Connection.ReadIdentity(inst.Port);
        Assert.Equal(serial, identity.SerialNumber);
        Assert.Equal(swCode, identity.SwCode);
    }
}
