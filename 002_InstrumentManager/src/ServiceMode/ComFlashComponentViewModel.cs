/*
 * Detects an instrument on a serial port and flashes new firmware to it, exposing every step as
 * bindable properties for a service-mode screen. ExecFWUpdate first runs TryDetectDevice, which
 * tries each baud rate until an identity is read and then chooses the firmware file. If an
 * instrument and a file are found, it builds an FWUpdateHelper that shares an AutoResetEvent with
 * this view model, subscribes to the helper's boot, reboot and progress events, and starts the
 * flash on a new thread. Boot and reboot events raise dialog flags. ConfirmBoot and ConfirmReboot
 * write the user's answer into the stored event args and signal the shared event. FwUpdateStep
 * drives the derived properties IsUpdating, ShowMinor, EnableStartButton and
 * ProgressBarTextStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using InstrumentManager.Helpers;
using InstrumentManager.Ext;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using Constants = InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using InstrumentManager.Windows;
using Serilog;

namespace InstrumentManager.ServiceMode
{
    public sealed class ComFlashComponentViewModel : ObservableObject
    {
        /// <summary>
        /// A new helper is created by each ExecFWUpdate call that finds both an instrument and a
        /// firmware file, and AbortProcess forwards to the most recent one.
        /// </summary>
        private FWUpdateHelper help;

        /// <summary>
        /// The same port is used for detection, whose loop changes its BaudRate, and is passed to
        /// GetInstrumentFromIdentity afterwards.
        /// </summary>
        public SerialPort Port
        {
            get;
            set;
        }

        private readonly List<Instrument> loadedInstrumentsList;
        private readonly ModbusHelper modbusHelper = new ModbusHelper();
        private readonly ModbusIdentityMethods identityMethods = new ModbusIdentityMethods(null);

        private string _selectedInstrumentName;
        /// <summary>
        /// Setting the name also replaces UpdateFirmwareLabel with the name plus " firmware", so a
        /// name "X" gives the label "X firmware".
        /// </summary>
        public string SelectedInstrumentName
        {
            get => _selectedInstrumentName;
            set
            {
                _selectedInstrumentName = value;
                OnPropertyChanged(nameof(SelectedInstrumentName));
                UpdateFirmwareLabel = _selectedInstrumentName + " firmware";
            }
        }

        private string hwCode;

        public string HwCode
        {
            get => hwCode;
            set
            {
                hwCode = value;
                OnPropertyChanged(nameof(HwCode));
            }
        }

        private string serialNumber;

        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        private ModbusIdentity detectedInstrumentIdentity;

        /// <summary>
        /// The setter writes _selectedInstrumentName directly instead of going through
        /// SelectedInstrumentName, so UpdateFirmwareLabel is left unchanged. Setting null also
        /// clears the selected name.
        /// </summary>
        public ModbusIdentity DetectedInstrumentIdentity
        {
            get => detectedInstrumentIdentity;
            set
            {
                detectedInstrumentIdentity = value;

                _selectedInstrumentName = detectedInstrumentIdentity?.InstrumentName;
                OnPropertyChanged(nameof(SelectedInstrumentName));
                OnPropertyChanged(nameof(DetectedInstrumentIdentity));
            }
        }

        private string firmwareLabel;

        /// <summary>
        /// Also raises a change for FirmwareUpdateVersionSettings, even though that property's
        /// value does not depend on the label.
        /// </summary>
        public string UpdateFirmwareLabel
        {
            get => firmwareLabel;
            set
            {
                firmwareLabel = value;
                OnPropertyChanged(nameof(UpdateFirmwareLabel));
                OnPropertyChanged(nameof(FirmwareUpdateVersionSettings));
            }
        }

        private string updateFirmwareFile;

        public string UpdateFirmwareFile
        {
            get => updateFirmwareFile;
            set
            {
                updateFirmwareFile = value;
                OnPropertyChanged(nameof(UpdateFirmwareFile));
            }
        }

        private string actualFirmware;

        public string ActualFirmware
        {
            get => actualFirmware;
            set
            {
                actualFirmware = value;
                OnPropertyChanged(nameof(ActualFirmware));
            }
        }

        private IOrderedEnumerable<string> instruments;

        public IOrderedEnumerable<string> Instruments
        {
            get => instruments;
            set
            {
                instruments = value;
                OnPropertyChanged(nameof(Instruments));
            }
        }

        private bool progressIndeterminate;

        public bool ProgressIndeterminate
        {
            get => progressIndeterminate;
            set
            {
                progressIndeterminate = value;
                OnPropertyChanged(nameof(ProgressIndeterminate));
            }
        }

        private int isLegacyFirmware;
        /// <summary>
        /// TryDetectDevice sets this to 1 when ComputeIsLegacy returns false and to 0 when it
        /// returns true.
        /// </summary>
        public int IsLegacyFirmware
        {
            get => isLegacyFirmware;
            set
            {
                isLegacyFirmware = value;
                OnPropertyChanged(nameof(IsLegacyFirmware));
            }
        }

        private bool enableStartButton = true;

        public bool EnableStartButton
        {
            // The stored flag is ANDed with !IsUpdating, so the button reads as disabled while a
            // flash is in progress, whatever was last assigned. The FwUpdateStep setter raises
            // this change so bindings pick it up.
            get => enableStartButton && !IsUpdating;
            set
            {
                enableStartButton = value;

                OnPropertyChanged(nameof(EnableStartButton));
            }
        }
        private string progressBarTextStatus = string.Empty;
        public string ProgressBarTextStatus
        {
            // For the Complete and Error steps the getter returns a fixed warning and discards the
            // stored text, so that text is not shown again after the step returns to Idle.
            get
            {
                if (FwUpdateStep == FlashProgress.FlashProcessSteps.Complete)
                {
                    progressBarTextStatus = string.Empty;
                    return Warnings.FW016;
                }

                if (FwUpdateStep == FlashProgress.FlashProcessSteps.Error)
                {
                    progressBarTextStatus = string.Empty;
                    return Warnings.FW017;
                }

                return progressBarTextStatus;
            }
            set
            {
                progressBarTextStatus = value;
                OnPropertyChanged(nameof(ProgressBarTextStatus));
            }
        }

        private FlashProgress.FlashProcessSteps fwUpdateStep;

        public FlashProgress.FlashProcessSteps FwUpdateStep
        {
            get => fwUpdateStep;
            set
            {
                // The setter raises changes for every property computed from the step, because
                // those properties have no setters of their own.
                fwUpdateStep = value;
                OnPropertyChanged(nameof(FwUpdateStep));
                OnPropertyChanged(nameof(ProgressBarTextStatus));
                OnPropertyChanged(nameof(ShowMinor));
                OnPropertyChanged(nameof(EnableStartButton));
            }
        }

        private double fwMinorProgressValue;

        public double FwMinorProgressValue
        {
            get => fwMinorProgressValue;
            set
            {
                fwMinorProgressValue = value;
                OnPropertyChanged(nameof(FwMinorProgressValue));
            }
        }

        private int progressPercentage;
        public int ProgressPercentage
        {
            get => progressPercentage;
            set
            {
                progressPercentage = value;
                OnPropertyChanged(nameof(ProgressPercentage));
            }
        }

        private double fwProgressValue;
        public double FwProgressValue
        {
            get => fwProgressValue;
            set
            {
                fwProgressValue = value;
                OnPropertyChanged(nameof(FwProgressValue));
            }
        }

        private string statusText;

        public string StatusText
        {
            get => statusText;
            set
            {
                statusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }
        /// <summary>
        /// True for every step except Complete, Error and Idle, so any intermediate flashing step
        /// counts as an update in progress.
        /// </summary>
        public bool IsUpdating => fwUpdateStep != FlashProgress.FlashProcessSteps.Complete && fwUpdateStep != FlashProgress.FlashProcessSteps.Error && fwUpdateStep != FlashProgress.FlashProcessSteps.Idle;

        private double progressBps;
        public double ProgressBps
        {
            get => progressBps;
            set
            {
                progressBps = value;
                OnPropertyChanged(nameof(ProgressBps));
            }
        }

        private string progressMinutes;

        public string ProgressMinutes
        {
            get => progressMinutes;
            set
            {
                progressMinutes = value;
                OnPropertyChanged(nameof(ProgressMinutes));
            }
        }

        private string progressRemaining;

        public string ProgressRemaining
        {
            get => progressRemaining;
            set
            {
                progressRemaining = value;
                OnPropertyChanged(nameof(ProgressRemaining));
            }
        }

        private long progressMin;

        public long ProgressMin
        {
            get => progressMin;
            set
            {
                progressMin = value;
                OnPropertyChanged(nameof(ProgressMin));
            }
        }
        private long progressMax = 100;

        public long ProgressMax
        {
            get => progressMax;
            set
            {
                progressMax = value;
                OnPropertyChanged(nameof(ProgressMax));
            }
        }

        private bool requestBootWithRS232;

        public bool RequestBootWithRS232
        {
            get => requestBootWithRS232;
            set
            {
                requestBootWithRS232 = value;

                OnPropertyChanged(nameof(RequestBootWithRS232));
                OnPropertyChanged(nameof(ShowStatusText));
            }
        }

        private bool showBootRequestDialog;

        public bool ShowBootRequestDialog
        {
            get => showBootRequestDialog;
            set
            {
                showBootRequestDialog = value;

                OnPropertyChanged(nameof(ShowBootRequestDialog));
                OnPropertyChanged(nameof(ShowStatusText));
            }
        }

        /// <summary>
        /// The status text is hidden while either the boot dialog or the reboot confirmation is
        /// visible.
        /// </summary>
        public bool ShowStatusText => !ShowBootRequestDialog && !ShowRebootConfirm;

        private bool showRebootConfirm;
        public bool ShowRebootConfirm
        {
            get => showRebootConfirm;
            set
            {
                showRebootConfirm = value;

                OnPropertyChanged(nameof(ShowRebootConfirm));
                OnPropertyChanged(nameof(ShowStatusText));
            }
        }
        /// <summary>
        /// Stored by the helper's boot event handler and filled in later by ConfirmBoot before the
        /// shared event is signalled.
        /// </summary>
        private BootRequestEventArgs bootEventArgs;

        private BootRequestEventArgs rebootEventArgs;

        /// <summary>
        /// Passed to the helper and set by ConfirmBoot and ConfirmReboot. An AutoResetEvent
        /// releases one waiting thread and then resets itself, so each answer releases exactly one
        /// wait.
        /// </summary>
        private AutoResetEvent mre;
        /// <summary>
        /// Maps an identity's firmware prefix to either a version string or a firmware file path.
        /// TryDetectDevice decides which it is by attempting Version.TryParse.
        /// </summary>
        public Dictionary<string, string> FirmwareUpdateVersionSettings
        {
            get;
            set;
        }

        /// <summary>
        /// True only during the Read and Write steps, when FwMinorProgressValue carries meaningful
        /// progress.
        /// </summary>
        public bool ShowMinor => FwUpdateStep == FlashProgress.FlashProcessSteps.Read || FwUpdateStep == FlashProgress.FlashProcessSteps.Write;

        public ComFlashComponentViewModel(SerialPort port, List<Instrument> loadedInstrumentsList)
        {
            this.Port = port;
            this.loadedInstrumentsList = loadedInstrumentsList;

            if(loadedInstrumentsList == null)
            {
                // With no instrument list nothing can be matched, so starting is disabled and Init
                // leaves Instruments null.
                EnableStartButton = false;
            }
            Init();
        }

        private void Init()
        {
            // Keeps only instruments that are not hidden, removes duplicate names and sorts the
            // rest alphabetically.
            Instruments = loadedInstrumentsList?.Where(p => !p.IsHidden).Select(p => p.Name).Distinct().OrderBy(p => p);
        }

        private async Task TryDetectDevice()
        {
            // Clears any earlier detection result, so a failed attempt leaves every field null and
            // never shows stale data.
            DetectedInstrumentIdentity = null;
            HwCode = null;
            UpdateFirmwareFile = null;
            SerialNumber = null;
            ActualFirmware = null;
            UpdateFirmwareLabel = null;
            FwUpdateStep = FlashProgress.FlashProcessSteps.Idle;
            StatusText = string.Empty;

            ShowOnProgress(Warnings.FW004, true);

            // The scan runs on a pool thread, and .Result blocks that thread on each identity
            // read. The return exits the lambda at the first baud rate that answers, and the port
            // keeps that rate.
            await Task.Run(() =>
            {
                foreach (var baud in Constants.Collections.BaudRates)
                {
                    Port.BaudRate = baud;
                    var identity = identityMethods.ReadIdentityProcedure(Port).Result;

                    if (identity != null)
                    {
                        string instrFirmwarePrefix = identity.InstrumentFirmwarePrefix;

                        // When the prefix has a setting that parses as a version, the best update
                        // is computed against that version in the customer Firmware folder.
                        // Otherwise the value is used as a file path, so "C:\fw\a.bin" gives the
                        // label "a.bin".
                        if (FirmwareUpdateVersionSettings != null && FirmwareUpdateVersionSettings.ContainsKey(instrFirmwarePrefix))
                        {
                            var firmware = FirmwareUpdateVersionSettings[instrFirmwarePrefix];

                            if (Version.TryParse(firmware, out var higherFirmwareVersion))
                            {
                                FWUpdateMethods.ComputeHigherFirmwareUpdate(identity, higherFirmwareVersion, Path.Combine(ServiceModeMethods.GetActiveCustomerFolderPath(), "Firmware\\"));
                            }
                            else
                            {
                                identity.HigherFirmwareFile = firmware;
                                identity.HigherFirmwareVersion = Path.GetFileName(firmware);
                            }
                        }
                        else
                        {
                            // Without a configured entry, the update is computed from the customer
                            // Firmware folder alone.
                            FWUpdateMethods.ComputeHigherFirmwareUpdate(identity, Path.Combine(ServiceModeMethods.GetActiveCustomerFolderPath(), "Firmware"));
                        }

                        DetectedInstrumentIdentity = identity;

                        UpdateFirmwareLabel = identity.HigherFirmwareVersion;
                        UpdateFirmwareFile = identity.HigherFirmwareFile;

                        ActualFirmware = identity.FirmwareVersion.ToString();
                        // This must come after DetectedInstrumentIdentity is set, because
                        // ComputeIsLegacy filters on SelectedInstrumentName, which that setter
                        // fills in.
                        IsLegacyFirmware = (this.ComputeIsLegacy(identity.FirmwareVersion) == false) ? 1 : 0;

                        HwCode = identity.HwCode.ToString();
                        SerialNumber = identity.CompleteSerialNumber;

                        return;
                    }
                }
            });

            // Clears the indeterminate spinner and the text before choosing the final message. A
            // found instrument with an available file leaves the text empty.
            ShowOnProgress();

            if (DetectedInstrumentIdentity == null)
            {
                ShowOnProgress("No instrument detected");
            }
            else if (UpdateFirmwareFile == null)
            {
                ShowOnProgress("No firmware update available");
            }
        }

        private bool ComputeIsLegacy(Version firmwareVersion)
        {
           // Matches entries by selected name and by a FirmwareFrom..FirmwareTo range that
           // includes both ends. It returns false when no entry matches, and returns the first
           // entry's flag when the matching entries disagree.
           return loadedInstrumentsList
               .Where(i => i.Name == SelectedInstrumentName && i.FirmwareFrom <= firmwareVersion && i.FirmwareTo >= firmwareVersion)
               .Select(i=> i.IsLegacy)
               .Distinct().FirstOrDefault();
        }

        public async Task ExecFWUpdate()
        {
            // Detection always runs first. If it finds no instrument or no firmware file, the
            // method returns without creating a helper.
            await TryDetectDevice();

            if (detectedInstrumentIdentity != null && updateFirmwareFile != null)
            {
                Instrument instrument = null;

                // A fresh event is created for every run so that a signal left from an earlier
                // flash cannot release the new one.
                mre = new AutoResetEvent(false);

                help = new FWUpdateHelper(loadedInstrumentsList, mre);

                help.BootRequestEventHandler += (object o, EventArgs ea) =>
                {
                    bootEventArgs = (BootRequestEventArgs)ea;

                    // The lambda captures the local instrument, which is assigned below before the
                    // flashing thread starts, so it is set by the time the helper can raise this
                    // event.
                    RequestBootWithRS232 = BootConfirmWindow.CheckIfAskForRS232(instrument.SelectedHwCode.Code);

                    ShowBootRequestDialog = true;
                };

                help.RebootRequestEventHandler += (object o, EventArgs ea) =>
                {
                    rebootEventArgs = (BootRequestEventArgs)ea;

                    ShowRebootConfirm = true;
                };

                help.ProgressChangedRequest += (object o, EventArgs ea) =>
                {
                    // Arguments of any other type give null through the as cast and are ignored.
                    var flashEventResult = (ea as FlashUpdateProgressEventArgs)?.Progress;

                    if (flashEventResult != null)
                    {
                        // The cast to int truncates the value before it is stored as a double, so
                        // 42.7 becomes 42.
                        this.FwProgressValue = (int)flashEventResult.FwProgressValue;
                        this.ProgressPercentage = flashEventResult.ProgressPercentage;
                        this.FwMinorProgressValue = flashEventResult.FwMinorProgressValue;
                        this.FwUpdateStep = flashEventResult.FwUpdateStep;
                        this.ProgressMinutes = flashEventResult.ProgressMinutes;
                        this.ProgressRemaining = flashEventResult.ProgressRemaining;
                        this.ProgressBps = flashEventResult.ProgressBps;
                        this.ProgressMin = flashEventResult.ProgressMin;
                        this.ProgressMax = flashEventResult.ProgressMax;
                        
                        // Appends this event's text to StatusText rather than replacing it,
                        // building a running log.
                        this.AddStatusText(flashEventResult.StatusText);
                    }
                };

                instrument = IMUtilities.GetInstrumentFromIdentity(loadedInstrumentsList, detectedInstrumentIdentity, Port);

                if (instrument != null)
                {
                    // Copies the approval and active program read from the device onto the matched
                    // instrument before it is flashed.
                    instrument.SelectedApproval = detectedInstrumentIdentity.Approval;
                    instrument.SelectedProgram = detectedInstrumentIdentity.ActiveProgram;

                    // The flash runs on a dedicated thread, so this method returns without waiting
                    // for it to finish.
                    new Thread(() => help.ExecFWUpdate(instrument, updateFirmwareFile)).Start();
                }
                else
                {
                    // No loaded instrument matched the detected identity, so only a warning is
                    // appended and nothing is flashed.
                    AddStatusText(Warnings.FW007);
                }
            }
        }


        public void AbortProcess() => help.AbortProcess();

        private void AddStatusText(string t)
        {
            // Null or empty texts are skipped so that progress events without a message add
            // nothing.
            if (string.IsNullOrEmpty(t))
            {
                return;
            }

            Dispatcher mainThread = Application.Current.Dispatcher;

            // Invoke marshals the append onto the UI dispatcher and blocks the caller until it
            // completes. Texts are joined with no separator, so any line breaks must come from the
            // texts themselves.
            mainThread.Invoke(() => StatusText += $"{t}");
        }

        /// <summary>
        /// Called with no arguments it clears the text and stops the indeterminate animation.
        /// </summary>
        private void ShowOnProgress(string text="", bool isIndeterminate = false)
        {
            ProgressIndeterminate = isIndeterminate;
            ProgressBarTextStatus = text;
        }

        internal void ConfirmBoot(string RS232, bool confirmed)
        {
            // The dialog is hidden first so the status text comes back whatever the answer was.
            ShowBootRequestDialog = false;

            if (confirmed)
            {
                // The RS232 value is recorded only when the user confirmed, and a refusal leaves
                // the earlier value unchanged.
                bootEventArgs.RS232 = RS232;
                bootEventArgs.status = BootRequestEventArgs.RequestStatus.ACCEPTED;
            }
            else
            {
                bootEventArgs.status = BootRequestEventArgs.RequestStatus.REFUSED;
            }

            // Signalling after writing the status lets the waiting thread read the answer that was
            // just written.
            mre.Set();
        }
        public void ConfirmReboot()
        {
            // The reboot confirmation has no refuse path, so the status is always set to ACCEPTED
            // before the shared event is signalled.
            ShowRebootConfirm = false;

            rebootEventArgs.status = BootRequestEventArgs.RequestStatus.ACCEPTED;

            mre.Set();
        }
    }
}
