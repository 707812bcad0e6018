using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using InstrumentManager.Models;
using InstrumentManager.Windows;

namespace InstrumentManager.Helpers
{
    internal partial class FWUpdateHelper
    {
        #region Events

        public event EventHandler BootRequestEventHandler;
        public event EventHandler RebootRequestEventHandler;
        public event EventHandler ProgressChangedRequest;
        public event EventHandler AlertUserEventHandler;

        #endregion

        #region Variables

        #region Private

        private readonly SectorsManager sectorsManager = new SectorsManager();
        private readonly ModbusHelper modbusHelper = new ModbusHelper();
        private readonly Parser parser = new Parser();

        private FlashProgress progress;
        private Instrument instrument;

        private Stopwatch watch;
        private Process atloaderProcess;
        private Process flashMagicProcess;
#if false
        private XModemCommunicator xmodem;
#endif

        private int updateBaud;

#if false
        private readonly DispatcherTimer selfDestruction = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(5)
        };
#endif

        private TimeSpan partTimeSpan;

        private string atmelLoaderArguments = string.Empty;

        private List<Instrument> loadedInstrumentsList;

        #region Sync

        private readonly AutoResetEvent mre;

        #endregion Sync

        #region Backup

        private FlashProgress.FlashProcessSteps FlashProcessStep;
        private FlashProgress.FlashProcessSteps savedFlashProcessStep;
        private string RestoreFilePath;

        #endregion

        #region Check

        private UpdateMode updateMode;

        private bool procedureAborted;
        private bool attemptFastUpdate = true;

        private HardwareCode startingHwCode;
        private Approval startingApproval;
        private Instrument PreUpdateInstrument;

        #endregion

        #region FM

        private long FMPreviousAddress;

        #endregion FM

        #region Cancellation

        private CancellationTokenSource cts = new CancellationTokenSource();

        #endregion Cancellation

        private string fwFilePath = string.Empty;

        #endregion Private

        #region Protected

        /// <summary>
        /// True only when the current step differs from the last step saved and the step's numeric
        /// value is at least 2. The loop returns on its first pass, so it acts as a single test.
        /// This relies on the numeric order of FlashProcessSteps.
        /// </summary>
        private bool saveRestoreFile
        {
            get
            {
                while (this.savedFlashProcessStep != this.progress.FwUpdateStep)
                {
                    return (int) this.progress.FwUpdateStep >= 2;
                }

                return false;
            }
        }

        #endregion Protected

        #endregion Variables

        #region Methods

        /// <summary>
        /// Cancelling cts at any point runs KillFlashTasks. Once it is cancelled,
        /// StartFlashingProcess leaves its loop on the next check.
        /// </summary>
        public FWUpdateHelper(List<Instrument> loadedInstrumentsList, AutoResetEvent mre)
        {
            this.loadedInstrumentsList = loadedInstrumentsList;
            this.mre = mre;

            var ctsToken = this.cts.Token;
            ctsToken.Register(() =>
            {
                this.KillFlashTasks();
            });
        }

        #region Core

        /// <summary>
        /// Firmware update
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="flashFwFile"></param>
        /// <returns></returns>
        public async Task ExecFWUpdate(Instrument instrument, string flashFwFile)
        {
            this.instrument = instrument;
            this.fwFilePath = flashFwFile;

#if false
            // Illegal, Obsolete and NewFirmware boot hardware codes select a master update. Every
            // other code selects a single-instrument update.
            switch (this.instrument.InstrumentAppData.BootHardwareCode)
            {
                case HardwareCode.Illegal:
                case HardwareCode.Obsolete:
                case HardwareCode.NewFirmware:
                    this.updateMode = UpdateMode.MasterUpdate;
                    break;
                default:
                    this.updateMode = UpdateMode.SingleInstrumentUpdate;
                    break;
            }

            SavedUserSettings.LoadUserSettings(this.loadedInstrumentsList);
#endif

            await this.InitUpdate(instrument, flashFwFile);
        }

        /// <summary>
        /// Main flashing core of the assembly
        /// </summary>
        /// <returns></returns>
        private async Task StartFlashingProcess()
        {
            this.procedureAborted = false;
            this.mre.Reset();

#if false
            while (!this.cts.IsCancellationRequested)
            {
                switch (this.progress.FwUpdateStep)
                {
                    case FlashProgress.FlashProcessSteps.UpdateStartStep:
                        {
                            this.progress.FlashProcessStartTime = DateTime.Now;
                            this.progress.FlashStartTime = DateTime.Now;
                            // FlashEndTime is set a day ahead as a placeholder until boot mode is
                            // confirmed. It is reset to the current time once CheckBootMode
                            // succeeds.
                            this.progress.FlashEndTime = DateTime.Now + TimeSpan.FromDays(1);

                            this.progress.UpdateStatus(Module.rk<string>(-540814025));
                            this.RequestInstrumentBootMode();

                            var bootMode = RebootMode.BootMode;
                            var err = await sectorsManager.CheckBootMode(this.instrument.Instrument,
                                bootMode);
                            if (err != null)
                            {
                                this.AddStatusText(Module.rk<string>(413025789));
                                err.Dialog();

                                await this.FinalizeUpdate();
                                return;
                            }

                            this.progress.FlashEndTime = DateTime.Now;


                            if (this.saveRestoreFile)
                                this.SaveRestoreProcedure();

                            // "COM7" splits to ["7"]. A port name with nothing after "COM" leaves
                            // p empty, and p[0] throws.
                            var p = this.instrument.InstrumentAppData.PortName.Split(new[] {"COM"},
                                StringSplitOptions.RemoveEmptyEntries);

                            //Create serial port for connection
                            IdentityData.AppPortName = Module.rk<string>(992425535) + p[0];
                            var modbusPort = this.SetupModbusPort(IdentityData.AppPortName);

                            this.AddStatusText(Module.rj<string>(-1148090656) + IdentityData.AppPortName);

                            this.progress.UpdateStatus(Module.rf<string>(1247506113));

                            if (this.updateMode == UpdateMode.MasterUpdate)
                                this.progress.UpdateTasks(1, 10, 2);

                            // Measures the time from boot-mode confirmation to here, which covers
                            // the restore save and the port setup. For example, 3 minutes gives
                            // 0.05 h. FinalizeUpdate later uses it as 1 - 0.05 * 2 = 0.9.
                            this.partTimeSpan = DateTime.Now - this.progress.FlashEndTime;

                            this.progress.PartialOverall = this.partTimeSpan.TotalHours;
                            this.progress.FlashStartTime = DateTime.Now;

                            if (this.instrument.Instrument.UseExtendedFunctions &&
                                this.instrument.InstrumentAppData.BootHardwareCode !=
                                this.instrument.InstrumentAppData.AppHardwareCode)
                                this.AddStatusText(Module.rg<string>(-1191346239));
                            else this.AddStatusText(Module.rk<string>(187531635));

                            // A master update transfers at 1150000 baud and a single instrument at
                            // 921600.
                            this.updateBaud = this.updateMode == UpdateMode.MasterUpdate
                                ? (1150000)
                                : (921600);

                            await this.StartParallelUpdate(modbusPort);
                            break;
                        }

                    case FlashProgress.FlashProcessSteps.VerificationStep:
                        {
                            this.progress.UpdateStatus(Module.rk<string>(1100283042));

                            // OnAfter becomes the progress baseline. The XModem packet handler
                            // scales the remaining 1 - OnAfter by the share of bytes sent.
                            this.progress.OnAfter = this.progress.Total;
                            this.progress.UpdateTasks(3, 7.0 / 8);

                            // Continue mode does not wait for a restart and uses the stored
                            // application data as the identity.
                            var identity = this.progress.FlashMode == FlashMode.Continue
                                ? this.instrument.InstrumentAppData
                                : await this.WaitRestart();

                            if (identity == null) break;

                            this.watch.Stop();
                            this.progress.UpdateOverallCompletion(0);

                            switch (this.progress.FlashMode)
                            {
                                case FlashMode.Normal:
                                    {
                                        //Spawn device: Read memory: General info
                                        var di = await this.instrument.Instrument.ReloadIdentity();
                                        this.instrument.UpdateIdentity(di);

                                        if (this.updateMode == UpdateMode.MasterUpdate)
                                        {
                                            // On a master update, redundant children hosted by
                                            // this serial number take the new identity as sibling
                                            // data.
                                            foreach (var childInstrument in this.loadedInstrumentsList.Where(child =>
                                                child.GetHostAddress == this.instrument.Instrument.SerialNumber &&
                                                child.IsRedundant)) childInstrument.UpdateSiblingData(di);
                                        }

                                        break;
                                    }
                                case FlashMode.Increasing:
                                    {
                                        if (this.updateMode != UpdateMode.MasterUpdate) break;

                                        // ReWriteIdentityData returns 0 after writing, and 1 when
                                        // the model code is excluded or the application data write
                                        // fails.
                                        var performed = await this.ReWriteIdentityData();
                                        if (performed == 0) break;

                                        this.AddStatusText(performed == 1
                                            ? Module.rk<string>(1916037874)
                                            : Module.rj<string>(-403263710), LogType.Warning);

                                        break;
                                    }
                            }

                            this.progress.UpdateStatus(Module.rj<string>(-960415679));

                            var strappedApproval = InstrumentFunctions.StrapApproval(this.startingApproval);
                            var strappedHardware = InstrumentFunctions.StrapAppHardwareCode(this.startingHwCode);

                            switch (this.progress.FlashMode)
                            {
                                case FlashMode.Normal:
                                    {
                                        // Both starting codes, after strapping, must be less than
                                        // or equal to the reported ones. Otherwise no step change
                                        // happens here and verification repeats.
                                        if (!(strappedApproval <= identity.ModelCode) || !(strappedHardware <= identity.HardwareCode)) break;

                                        if (strappedHardware == identity.HardwareCode)
                                            this.AddStatusText(Module.rk<string>(-1404912200) +
                                                 InstrumentFunctions.StringType(identity.HardwareCode));

                                        if (strappedApproval == identity.ModelCode)
                                            this.AddStatusText(Module.rk<string>(-1148095524) +
                                                 InstrumentFunctions.ApprovalType(identity.ModelCode));

                                        // Normal mode falls into Continue, then FinaliseClean,
                                        // then Finalise.
                                        goto case FlashMode.Continue;
                                    }
                                case FlashMode.Increasing:
                                {
                                    if (!(strappedApproval <= identity.ModelCode) || !(strappedHardware <= identity.HardwareCode)) break;

                                    if (strappedHardware == identity.HardwareCode &&
                                        strappedApproval == identity.ModelCode &&
                                        this.updateMode == UpdateMode.MasterUpdate)
                                        goto case FlashMode.Continue;

                                    Thread.Sleep(1000);

                                    if (strappedHardware != identity.HardwareCode) break;

                                    this.AddStatusText(Module.rj<string>(-410816359) +
                                        InstrumentFunctions.StringType(this.startingHwCode));
                                    this.AddStatusText(Module.rj<string>(-1158496739) +
                                        InstrumentFunctions.StringType(identity.HardwareCode));

                                    this.progress.UpdateStatus(Module.rj<string>(-1437518395));
                                    goto case FlashMode.Continue;
                                }

                                case FlashMode.Masked:
                                {
                                    this.AddStatusText(Module.rk<string>(-1144147649) + this.PreUpdateInstrument.InstrumentAppData.ModelCode);
                                    this.AddStatusText(Module.rk<string>(392291544) + this.PreUpdateInstrument.InstrumentAppData.HardwareCode);
                                    this.AddStatusText(Module.rk<string>(255983458));

                                    this.progress.UpdateStatus(Module.rk<string>(-1969149878));
                                    goto case FlashMode.Continue;
                                }

                                case FlashMode.Continue:
                                {
                                    this.progress.UpdateTasks(4);

                                    // The version is the second token after splitting the file
                                    // name on '_' and '.'. For "motor_0315.bin" that is "0315". A
                                    // name with fewer than two tokens throws here.
                                    var updateVersion = string.Format(Module.rn<string>(1584709521), this.fwFilePath.Split(
                                        new[] {'_', '.'}, StringSplitOptions.RemoveEmptyEntries)[1]);

                                    var areIdenticalVersions = identity.ConfigVersion.Equals(updateVersion);

                                    this.watch.Stop();
                                    // When the versions match or the mode is Continue, a
                                    // non-master update requests boot mode again. With extended
                                    // functions it stops here without reaching Finalise.
                                    if ((areIdenticalVersions || this.progress.FlashMode == FlashMode.Continue) && this.updateMode != UpdateMode.MasterUpdate)
                                    {
                                        this.progress.UpdateOverallCompletion(0);

                                        if (this.instrument.Instrument.UseExtendedFunctions &&
                                            this.instrument.InstrumentAppData.BootHardwareCode !=
                                            this.instrument.InstrumentAppData.AppHardwareCode)
                                            this.progress.UpdateStatus(Module.rk<string>(485252631));

                                        this.progress.UpdateStatus(Module.rj<string>(128823857));
                                        Thread.Sleep(1000);

                                        this.RequestInstrumentBootMode();

                                        if (this.instrument.Instrument.UseExtendedFunctions)
                                            break;

                                        goto case FlashMode.FinaliseClean;
                                    }

                                    this.progress.UpdateStatus(Module.rk<string>(1950686239));
                                    Thread.Sleep(2000);

                                    goto case FlashMode.FinaliseClean;
                                }

                                case FlashMode.FinaliseClean:
                                {
                                    goto case FlashMode.Finalise;
                                }

                                case FlashMode.Finalise:
                                {
                                    this.progress.UpdateStatus(Module.rk<string>(1229784129));
                                    this.AddStatusText(Module.rfi<string>(-1473767309));

                                    Thread.Sleep(1000);
                                    var identity2 = await this.WaitRestart();

                                    this.instrument.UpdateIdentity(identity2);

                                    // On a master update, each redundant child of this host
                                    // re-reads its own identity over its own port settings.
                                    // Children whose read fails are left as they were.
                                    if (this.updateMode == UpdateMode.MasterUpdate)
                                        foreach (var childInstrument in this.loadedInstrumentsList)
                                        {
                                            if (!childInstrument.IsRedundant ||
                                                childInstrument.GetHostAddress !=
                                                this.instrument.Instrument.SerialNumber) continue;

                                            var di = new DeviceIdentification(
                                                (ushort)childInstrument.Instrument.ModbusAddress,
                                                childInstrument.Instrument.PortConfiguration.PortName,
                                                childInstrument.Instrument.PortConfiguration.BaudRate);

                                            if (!di.ReadIdentityData())
                                                continue;

                                            childInstrument.Instrument.HardwareCode = di.HardwareCode;
                                            childInstrument.Instrument.ModelCode = di.ModelCode;
                                            childInstrument.Instrument.FirmwareVersion =
                                                di.FirmwareVersion;

                                            childInstrument.UpdateIdentity(identity2);
                                        }

                                    this.progress.UpdateOverallCompletion(0);
                                    // This is the only place that moves FwUpdateStep to
                                    // FinalizingStep. Any branch above that breaks earlier leaves
                                    // the step at VerificationStep, so the outer loop runs the
                                    // verification case again and waits for another restart.
                                    this.progress.FwUpdateStep = FlashProgress.FlashProcessSteps.FinalizingStep;
                                    break;
                                }
                            }

                            break;
                        }

                    case FlashProgress.FlashProcessSteps.FinalizingStep:
                        {
                            // After this, ExitFlashing does nothing, because it acts only at
                            // UpdateStartStep.
                            FlashProcessStep = FlashProgress.FlashProcessSteps.Done;
                            this.progress.UpdateTasks(5);

                            var strappedApproval = InstrumentFunctions.StrapApproval(this.startingApproval);
                            var strappedHardware = InstrumentFunctions.StrapAppHardwareCode(this.startingHwCode);

                            var approvalsMatch = strappedApproval ==
                                                 this.instrument.InstrumentAppData.ModelCode;
                            var hardwareMatches = strappedHardware ==
                                                  this.instrument.InstrumentAppData.HardwareCode;

                            // An approval mismatch is expected in Increasing mode. Only Normal
                            // mode logs the before and after values. A hardware mismatch is
                            // handled by the next switch.
                            switch (approvalsMatch)
                            {
                                case true when hardwareMatches:
                                    break;
                                case false when this.progress.FlashMode == FlashMode.Increasing:
                                    break;
                                case false when this.progress.FlashMode == FlashMode.Normal:
                                    this.AddStatusText(Module.rk<string>(983649486) +
                                             InstrumentFunctions.ApprovalType(this.startingApproval));
                                    this.AddStatusText(Module.rk<string>(-1148111908) +
                                             InstrumentFunctions.ApprovalType(this.instrument.InstrumentAppData.ModelCode));
                                    break;
                            }

                            switch (hardwareMatches)
                            {
                                case false when this.progress.FlashMode == FlashMode.Increasing:
                                    break;
                                case false when this.progress.FlashMode == FlashMode.Normal:
                                    this.AddStatusText(Module.rk<string>(-410816359) +
                                             InstrumentFunctions.StringType(this.startingHwCode));
                                    this.AddStatusText(Module.rk<string>(-1437520467) +
                                             InstrumentFunctions.StringType(this.instrument.InstrumentAppData.HardwareCode));
                                    break;
                            }

                            this.progress.UpdateOverallCompletion(0);

                            // A single-instrument update resets AppModelCode to 0; a master update
                            // keeps it.
                            if (this.updateMode != UpdateMode.MasterUpdate)
                                this.instrument.Instrument.AppModelCode = 0;

                            this.progress.ProcessSucceed = true;

                            this.Status(Module.rg<string>(1731074381));
                            this.AddStatusText(Module.rk<string>(-1752443018));

                            this.progress.UpdateStatus(Module.rj<string>(-1866896213));
                            return;
                        }
                    default:
                        return;
                }
            }
#endif
            await this.StartFirmwareUpdate();

            if (!this.cts.IsCancellationRequested) return;

            this.AddStatusText(Module.rk<string>(55451364));
            this.procedureAborted = true;

            await this.FinalizeUpdate();
        }

#if false
        /// <summary>
        /// Acts only while FlashProcessStep is UpdateStartStep. It marks the mode as aborted, kills
        /// the tools and restores the pre-update identity and status. It reloads the restore file
        /// only when saveRestoreFile is true.
        /// </summary>
        private async Task ExitFlashing()
        {
            switch (this.FlashProcessStep)
            {
                case FlashProgress.FlashProcessSteps.UpdateStartStep:
                    this.updateMode = UpdateMode.Abort;
                    this.AddStatusText(Module.rc<string>(329774369));

                    this.KillFlashTasks();

                    this.instrument.UpdateIdentity(this.PreUpdateInstrument.InstrumentAppData);
                    this.instrument.InstrumentAppData.RevertStatus(this.PreUpdateInstrument.InstrumentAppData.GetInstrumentData());

                    if (this.saveRestoreFile)
                        RestoreFunctions.LoadRestoreData(this.instrument, this.RestoreFilePath, false);

                    return;
            }
        }
#endif
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveRestoreProcedure()
        {
            if (!this.saveRestoreFile) return false;

            this.instrument.DownloadedSectors.UpdateStep = this.progress.FwUpdateStep;

            if (string.IsNullOrEmpty(this.RestoreFilePath))
            {
                var restorePath = RestoreFunctions.SaveRestoreData(this.instrument, this.fwFilePath);
                if (restorePath == null) return false;

                this.RestoreFilePath = restorePath;

                this.savedFlashProcessStep = this.progress.FwUpdateStep;
                this.AddStatusText(Module.rj<string>(-427961709));

                return true;
            }

            if (RestoreFunctions.SaveRestoreData(this.instrument, null) == null) return false;

            this.savedFlashProcessStep = this.progress.FwUpdateStep;
            this.AddStatusText(Module.rk<string>(1948889371));

            return true;
        }

#if false
        /// <summary>
        /// An aborted run only sets the completion flags. Otherwise the instrument is reached at
        /// 230400 baud or, failing that, reopened at 1150000 before being reset to normal mode.
        /// </summary>
        private async Task FinalizeUpdate(bool? restoreFileSaved = null)
        {
            if (this.procedureAborted)
            {
                this.progress.ProcessSucceed = true;
                this.progress.ProcessCompleted = true;
            }
            else
            {
                if (!(await this.instrument.Instrument.TestCommunication(this.instrument.InstrumentAppData.PortName, 230400)).Succeed) 
                    await this.instrument.Instrument.OpenConnection(this.instrument.InstrumentAppData.PortName, 1150000);
                
                await this.instrument.Instrument.ResetToNormalMode();

                NotificationService.UpdateCaption(Module.rg<string>(-1580254385));

                this.progress.UpdateStatus(Module.rk<string>(-1864571387));
                // If FinalizeUpdate runs before partTimeSpan was measured, partTimeSpan is zero
                // and this passes 1.
                this.progress.UpdateTasks(4, 1 - this.partTimeSpan.TotalHours * 2);

                this.instrument.InstrumentAppData.Instrument = this.instrument.Instrument;

                this.progress.ProcessSucceed = true;
                this.progress.ProcessCompleted = true;

                this.progress.UpdateOverallCompletion(0);
                this.progress.UpdateStatus(Module.rk<string>(-1710957175));

                // The restore-file path is logged only when the caller passes true.
                if (restoreFileSaved == true)
                {
                    this.AddStatusText(Module.rt<string>(348688777) + this.RestoreFilePath +  Module.rl<string>(-1282288055), LogType.Warning);
                }
            }
        }

        /// <summary>
        /// The listed model codes return 1 without writing anything. Otherwise the home position is
        /// reset, then the application data and the device data are written one second apart, and
        /// the instrument is disconnected.
        /// </summary>
        private async Task<int> ReWriteIdentityData()
        {
            this.progress.StartProgress(this.instrument.InstrumentAppData.PortName, this.updateBaud);

            Status(Module.rj<string>(-379271773));

            switch (this.instrument.Instrument.ModelCode)
            {
                case ModelCode.StepperMotorD:
                case ModelCode.CommutatedBLDC:
                case ModelCode.TrapeziumBLDC:
                case ModelCode.BLDCTrapeziumDriver:
                    return 1;
            }

            this.instrument.Instrument.DefaultHomePosition();

            if (!this.instrument.InstrumentAppData.WriteDeviceData()) return 1;

            Thread.Sleep(1000);

            this.instrument.Instrument.WriteDeviceData();
            this.instrument.Instrument.Disconnect();

            return 0;
        }

        /// <summary>
        /// Makes up to 31 attempts, with t running from 30 down to 0. The tests are tried only when
        /// IsEmptyResponse returns true. When both tests fail, the attempt adds 3 s to the 0.5 s
        /// wait, so the worst case is about 31 × 3.5 = 108.5 s plus the test time. Returns null if
        /// no attempt succeeds.
        /// </summary>
        private async Task<ModbusIdentity> WaitRestart()
        {
            ModbusIdentity identity = null;

            for (var t = 30; t >= 0; --t)
            {
                Thread.Sleep(500);

                this.progress.FlashEndTime = DateTime.Now;
                this.updateBaud = this.instrument.InstrumentAppData.IAPBaudRate;

                if (!this.instrument.Instrument.IsEmptyResponse(out var response)) continue;

                this.progress.UpdateStatus(Module.rc<string>(1933278152) + this.instrument.InstrumentAppData.PortName + Module.rg<string>(-636054345) + this.updateBaud + Module.ri<string>(-1382040818));

                // The default test comes first, then the IAP baud rate.
                if (this.instrument.Instrument.TestCommunication(out response))
                {
                    identity = response.InstrumentIdentity;
                    break;
                }

                if (this.instrument.Instrument.TestCommunication(out response, this.updateBaud))
                {
                    identity = response.InstrumentIdentity;
                    break;
                }

                this.progress.UpdateStatus(Module.rj<string>(-1642991640));
                Thread.Sleep(3000);
            }

            // The port is closed whether or not an identity was read.
            this.instrument.Instrument.ClosePort();
            
            return identity;
        }

        private void SetupXModem(SerialPort instrumentPort, byte[] fileBytes)
        {
            // Each call to SetupXModem adds another handler to the same timer. The handler stops
            // the timer when the port name is empty or the port is already open. Otherwise it
            // opens the port at the IAP baud rate and writes a fixed string. Each while loop runs
            // at most once.
            this.selfDestruction.Tick += (sender, _) =>
            {
                while (string.IsNullOrEmpty(this.instrument.InstrumentAppData.PortName))
                {
                    this.selfDestruction.Stop();
                    break;
                }

                while (instrumentPort.IsOpen)
                {
                    this.selfDestruction.Stop();
                    break;
                }

                while (!string.IsNullOrEmpty(this.instrument.InstrumentAppData.PortName))
                {
                    instrumentPort.PortName = this.instrument.InstrumentAppData.PortName;
                    break;
                }

                while (!instrumentPort.IsOpen)
                {
                    instrumentPort.Open();
                    break;
                }

                instrumentPort.BaudRate = this.instrument.InstrumentAppData.IAPBaudRate;
                instrumentPort.Write(Module.rl<string>(582148601));
            };

            var sCounter = 0;

            this.xmodem = new XModemCommunicator
            {
                Port = instrumentPort,
                Mode = XModemMode.Checksum,
                Data = fileBytes
            };

            this.xmodem.PacketToSend += (s, arg) =>
            {
                // sCounter is a running sum of every packet byte across the whole transfer, shown
                // in Scd.
                for (var i = 0; i < arg.Packet.Count; i++)
                    sCounter += arg.Packet[i];

                // Shows the packet count, the packet size and the first byte of the packet.
                this.progress.Xcd = $"\t {arg.PacketCount} \t {arg.Packet.Count} \t {arg.Packet[0]}";
                this.progress.Scd = $"{sCounter}";

                this.progress.OnResult = this.progress.OnAfter;

                // Caps the transfer share so OverallCompletion stays below 100 until Completed
                // fires. With OnAfter = 0.4, 50% sent gives 0.4 + 0.6 × 0.5 = 0.7, which is 70%.
                // At the cap it gives about 99.9994%.
                var per = 100.0 * arg.BytesSent / arg.TotalSize;

                if (per >= 100) per = 99.999;

                var sent = this.progress.OnResult + (1 - this.progress.OnAfter) * per / 100;

                this.progress.OverallCompletion = 100.0 * sent;
            };

            this.xmodem.Completed += (_, _) =>
            {
                AddStatusText(string.Format(Module.rk<string>(323388458), this.fwFilePath), LogType.Complaint);

                instrumentPort.Close();
                this.xmodem.Dispose();

                this.watch.Stop();
            };

            this.xmodem.Aborted += (_, _) => { this.watch.Stop(); };
        }

        private BackgroundWorker SetupXModemWorker(SerialPort instrumentPort)
        {
            var modbusXmodem = new BackgroundWorker
            {
                WorkerReportsProgress = true
            };

            modbusXmodem.DoWork += (s, _) =>
            {
                // Everything from the fourth character of instrumentPort.PortName is kept. For "COM7"
                // this is "7".
                this.modbusHelper.Instrument.PortConfiguration.PortName = Module.rn<string>(992425535) + instrumentPort.PortName.Substring(3);
                // The baud follows the same rule as updateBaud: 1150000 for a master update and
                // 921600 otherwise.
                this.modbusHelper.Instrument.PortConfiguration.BaudRate = this.updateMode == UpdateMode.MasterUpdate ? (1150000) : (921600);

                this.modbusHelper.OpenPort();
                this.instrument.Instrument.PortConfiguration.PortName = Module.rn<string>(992425535) + instrumentPort.PortName.Substring(3);
                this.instrument.Instrument.PortConfiguration.BaudRate = this.updateMode == UpdateMode.MasterUpdate ? (1150000) : (921600);

                // The port is closed and reopened so the new port name and baud take effect.
                this.instrument.Instrument.ClosePort();
                this.instrument.Instrument.OpenPort();

                while (!instrumentPort.IsOpen)
                    instrumentPort.Open();

                this.xmodem.Open();
                // Waits a second after opening XModem before timing starts.
                Thread.Sleep(1000);

                this.watch = Stopwatch.StartNew();

                // Communicate keeps running after a cancellation; Abort only requests the stop,
                // and the loop exits once Communicate returns false.
                while (this.xmodem.Communicate())
                    if (this.cts.IsCancellationRequested)
                        this.xmodem.Abort();

                // Masked mode skips WriteHNV after the transfer.
                if (this.progress.FlashMode != FlashMode.Masked)
                this.instrument.Instrument.WriteHNV();
            };

            // Cancelling cts when the worker finishes ends the StartFlashingProcess loop and runs
            // KillFlashTasks through the registration made in the constructor. An XModem transfer,
            // finished or aborted, therefore always goes down the cancellation path.
            modbusXmodem.RunWorkerCompleted += (_, _) => { this.cts.Cancel(); };

            return modbusXmodem;
        }

        /// <summary>
        /// The block count is floor(length / 1024) + 1. A 2500-byte file gives 3, and an exact 2048
        /// bytes also gives 3.
        /// </summary>
        private async Task UpdateViaXModem1K(SerialPort port, string fileName)
        {
            var fileBytes = File.ReadAllBytes(fileName);
            this.AddStatusText(string.Format(Module.rk<string>(-1472274723), Math.Floor((double)fileBytes.Length / 1024) + 1));

            this.SetupXModem(port, fileBytes);

            // The port is closed and the transfer aborted here so the worker can reopen both with
            // its own port settings.
            port.Close();
            this.xmodem.Abort();

            var modbusXmodem = this.SetupXModemWorker(port);

            if (!modbusXmodem.IsBusy)
                modbusXmodem.RunWorkerAsync(this.cts.Token);

            while (modbusXmodem.IsBusy) Thread.Sleep(1000);
        }

#endif

        /// <summary>
        /// When the loader process exits, the result is read (PerformUpdateBOSSA), unless the run was aborted.
        /// Exited can come before the last output lines are handled, and the last line decides ProgressError:
        /// WaitForExit without a timeout returns only once the redirected output has ended.
        /// </summary>
        private async void UpdateViaAtmelLoader_Exited(object sender, EventArgs e)
        {
            ((Process)sender).WaitForExit();
            if (!this.cts.IsCancellationRequested) this.PerformUpdateBOSSA();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateViaAtmelLoader_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data)) return;

            if (e.Data.IndexOf(Module.rh<string>(393537391), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The text before the first '%' is read with a comma taken as a decimal point. For
                // example, "45,5%" gives 45.5, stored as 45. The value is set through the
                // dispatcher because process output events arrive off the UI thread.
                if (double.TryParse(e.Data.Split('%')[0].Replace(',', '.'),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out var perc))
                    this.SetLoaderProgress(perc);

                return;
            }

            this.AddStatusText(string.Format(Module.rg<string>(348481736), e.Data));

            if (e.Data.IndexOf(Module.rg<string>(823550717), StringComparison.OrdinalIgnoreCase) >= 0)
                this.AddStatusText(string.Format(Module.rk<string>(1940467026), this.atmelLoaderArguments));

            // Every logged line sets ProgressError, so the last non-progress line decides its
            // value.
            this.progress.ProgressError = e.Data.IndexOf(Module.rh<string>(-362555176), StringComparison.OrdinalIgnoreCase) < 0;
        }



        /// <summary>
        /// Apart from the handler, so that the handler itself names no WPF type. The loader prints a
        /// percentage; the bar's scale is the file size (ProgressMax).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetLoaderProgress(double perc) =>
            App.Current.Dispatcher.Invoke(() =>
            {
                this.progress.FwProgressValue = (int)(perc * this.progress.ProgressMax / 100);
            });

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateViaAtmelLoader_OnError(object sender, DataReceivedEventArgs e)
        {
            // Null data marks the end of the stream and is ignored. A matching line sets
            // ProgressError; nothing here clears it.
            while (e.Data != null)
            {
                while (e.Data.IndexOf(Module.rk<string>(-920598546), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    this.progress.ProgressError = true;
                    break;
                }

                break;
            }
        }

#if false
        /// <summary>
        /// fileName is the executable that is run. Returns -1 if the process exits without a result
        /// line, 1 or 0 from the result text, and 1 when the alert is shown.
        /// </summary>
        private async Task<int> UpdateViaFlashMagic(SerialPort port, string fileName)
        {
            var retVal = -1;

            this.flashMagicProcess = new Process
            {
                StartInfo =
                {
                    FileName = fileName,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                },
                EnableRaisingEvents = true
            };

            var isOpenPort = port.IsOpen ? Module.rn<string>(-970900231) : string.Empty;
            AddStatusText(Module.rn<string>(-735370624) + Path.GetFileName(fileName).Split('_')[0] +
                          Module.rk<string>(379706353) + port.PortName +
                          Module.rj<string>(2142587) + this.updateBaud +
                          Module.rs<string>(489200744) + isOpenPort);

            var after = TimeSpan.FromSeconds(30);
            var seconds = int.Parse(this.instrument.Instrument.GetAppParameter(Module.rg<string>(941263729), Module.rj<string>(112548992))[1]);

            // The timeout is at least 30 s, whatever the instrument parameter holds.
            if (seconds < after.TotalSeconds) seconds = (int)after.TotalSeconds;

            this.flashMagicProcess.Start();
            long readCount = 0;
            while (!this.flashMagicProcess.HasExited || !this.flashMagicProcess.StandardOutput.EndOfStream)
            {
                var memoryStreamReader = this.flashMagicProcess.StandardOutput;
                // Progress is the count of output characters read so far scaled by seconds. For
                // example, 15 characters with 30 s gives 50.
                this.progress.ProgressValue = (int)(readCount * 100.0 / seconds);

                var dData = await memoryStreamReader.ReadLineAsync();
                if (dData != null) readCount += dData.Length + Environment.NewLine.Length;

                while (dData != null)
                {
                    while (dData.Contains(Module.rm<string>(-1348838131)))
                    {
                        var idata = dData.Split(':');
                        // A value of 4 after the ':' gives 100 × 5 / 105 ≈ 4.76.
                        this.progress.OverallCompletion = (100.0 * (1 + double.Parse(idata[1]))) / 105.0;
                        break;
                    }

                    while (dData.IndexOf(Module.rp<string>(-903064211), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Stores the start address that later address lines are measured against.
                        this.FMPreviousAddress = long.Parse(dData.Split(':')[1]);
                        break;
                    }

                    while (dData.IndexOf(Module.ri<string>(-627663322), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        var iData = dData.Split(':');
                        // An inner value of 99 gives 100 × 105 / 105 = 100.
                        this.progress.OverallCompletion = (100.0 * (Module.CalcPercentageOf3(99.0, (double)(long.Parse(iData[1]) - this.FMPreviousAddress)) + 6)) / 105.0;
                        break;
                    }

                    while (dData.IndexOf(Module.rf<string>(506620010), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        AddStatusText(dData);

                        // The result is the text after the first ':'. A line without ':' throws
                        // here.
                        var result = dData.Split(':')[1];

                        if (result.IndexOf(Module.rf<string>(507702442), StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            retVal = 1;

                            await App.Current.Dispatcher.Invoke(async () =>
                            {
                                var alert = new UserAlert(
                                    Module.rr<string>(-1638903504), 
                                    Module.rp<string>(-1781708470) + this.instrument.InstrumentAppData.HardwareCode + Module.rb<string>(1468063814) + this.instrument.InstrumentAppData.BootLoaderVersion + Module.rg<string>(-1582107075) + this.instrument.InstrumentAppData.ModelCode + Module.rt<string>(-1435213664))
                                        {
                                            Owner = Globals.MainWin,
                                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                            ShowInTaskbar = false
                                        };

                                    alert.ShowDialog();

                                    // Both dialog outcomes cancel the update.
                                    if (alert.DialogResult.Equals(false))
                                        this.cts.Cancel();
                                    else this.cts.Cancel();
                            });

                            break;
                        }

                        retVal = (result.Contains(Module.rl<string>(413063547))) ? (1) : (0);

                        break;
                    }

                    break;
                }
            }

            this.flashMagicProcess?.Close();

            return retVal;
        }
#endif

        #endregion Core

        #endregion Methods
    }
}
