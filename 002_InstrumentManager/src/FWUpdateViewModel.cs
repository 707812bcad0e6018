/*
 * Runs a firmware update or recovery restore for one instrument behind a WPF window. It picks and
 * checks a firmware file, starts a background thread that runs FWUpdateHelper.ExecFWUpdate, and
 * copies the helper's progress reports into bindable properties. ExecFWUpdate must run before the
 * dialog handlers or KillEverything, because it creates the helper and the AutoResetEvent that
 * both sides share. When the helper asks for a boot or reboot confirmation, a handler shows a
 * modal window on the UI thread, writes the answer into the event args and then signals the shared
 * event.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.Windows;
using Microsoft.Win32;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using static InstrumentManager.Module;

namespace InstrumentManager
{
    public class FWUpdateViewModel : ObservableObject
    {
        /// <summary>
        /// Shared application state: it supplies the browse folder remembered between file dialogs
        /// and the instrument list handed to the helper.
        /// </summary>
        [SuppressMessage("Style", "IDE0052:Remove unread private members", Justification = "<Pending>")]
        private readonly ApplicationModel model = ApplicationModel.Instance;
        /// <summary>
        /// Created fresh on each ExecFWUpdate call and given to the helper. The boot and reboot
        /// handlers call Set on it once they have filled in their answer. Being an AutoResetEvent,
        /// it releases one waiter and then resets itself, so each confirmation needs its own Set.
        /// </summary>
        private AutoResetEvent mre;
        /// <summary>
        /// Current flash phase. ShowMinor and FwUpdateStepNumber are derived from it, which is why
        /// its setter raises more than one change notification.
        /// </summary>
        private FlashProgress.FlashProcessSteps fwUpdateStep;
        [SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "<Pending>")]
        private readonly Instrument instrument;
        /// <summary>
        /// Null until ExecFWUpdate runs; KillEverything dereferences it.
        /// </summary>
        private FWUpdateHelper help;
        /// <summary>
        /// Set by the caller; used as the Owner of the boot and reboot dialogs so they open modal
        /// to this window.
        /// </summary>
        public Window owner;
        private double fwMinorProgressValue;
        private int progressPercentage;
        private double fwProgressValue;
        private string statusText;
        private bool isRunning;
        private double progressBps;
        private string progressMinutes;
        private string progressRemaining;
        /// <summary>
        /// Defaults give a 0 to 100 range until the helper reports its own minimum and maximum.
        /// </summary>
        private long progressMax = 100;
        private long progressMin;
        private string headerStatusLabel;
        private bool progressError;
        private EventHandler closingRequest;
        private bool progressIndeterminate;
        private bool preventClosing;

        public FlashProgress.FlashProcessSteps FwUpdateStep
        {
            get => fwUpdateStep;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                fwUpdateStep = value;
                OnPropertyChanged(ps<string>(-978299146));
                OnPropertyChanged(ps<string>(-1018956071));
                OnPropertyChanged(ps<string>(1775466557));
            }
        }

        public double FwMinorProgressValue
        {
            get => fwMinorProgressValue;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                fwMinorProgressValue = value;
                OnPropertyChanged(ps<string>(-1122289425));
            }
        }

        public int ProgressPercentage
        {
            get => progressPercentage;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                progressPercentage = value;
                OnPropertyChanged(ps<string>(1025133577));
            }
        }

        public double FwProgressValue
        {
            get => fwProgressValue;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                fwProgressValue = value;
                OnPropertyChanged(ps<string>(1680883088));
                OnPropertyChanged(ps<string>(-59516242));
                OnPropertyChanged(ps<string>(580612461));
            }
        }

        public string StatusText
        {
            get => statusText;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                statusText = value;
                OnPropertyChanged(ps<string>(1450812126));
            }
        }

        public bool IsRunning
        {
            get => isRunning;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                isRunning = value;
                OnPropertyChanged(ps<string>(2146971858));
                OnPropertyChanged(ps<string>(-1138774639));
            }
        }

        public bool IsNotRunning => !isRunning;

        public double ProgressBps
        {
            get => progressBps;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                progressBps = value;
                OnPropertyChanged(ps<string>(-1186727390));
            }
        }

        public string ProgressMinutes
        {
            get => progressMinutes;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                progressMinutes = value;
                OnPropertyChanged(ps<string>(560194130));
            }
        }

        public string ProgressRemaining
        {
            get => progressRemaining;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                progressRemaining = value;
                OnPropertyChanged(ps<string>(1892825718));
            }
        }

        public long ProgressMin
        {
            get => progressMin;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                progressMin = value;
                OnPropertyChanged(ps<string>(406572528));
            }
        }

        public long ProgressMax
        {
            get => progressMax;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                progressMax = value;
                OnPropertyChanged(ps<string>(-171578300));
                OnPropertyChanged(ps<string>(-985037022));
            }
        }

        /// <summary>
        /// Controls whether the secondary progress indicator is shown: true only during the Read
        /// and Write steps, false for every other step.
        /// </summary>
        public bool ShowMinor => FwUpdateStep == FlashProgress.FlashProcessSteps.Read || FwUpdateStep == FlashProgress.FlashProcessSteps.Write;

        public string HeaderStatusLabel
        {
            get => headerStatusLabel;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                headerStatusLabel = value;
                OnPropertyChanged(ps<string>(-1751141717));
            }
        }

        public bool ProgressError
        {
            get => progressError;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                progressError = value;
                OnPropertyChanged(ps<string>(-1932471043));
                OnPropertyChanged(ps<string>(1164710135));
            }
        }

        /// <summary>
        /// Set by the view. ExecFWUpdate invokes it on every early-abort path without a null check,
        /// so it must be assigned before that call.
        /// </summary>
        public Action CloseAction
        {
            get;
            set;
        }

        public bool PreventClosing
        {
            get => preventClosing;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
set
            {
                preventClosing = value;
                OnPropertyChanged(ps<string>(1913086868));
            }
        }

        /// <summary>
        /// Adds and removes handlers without a lock. It reads the current delegate, builds the
        /// combined one and swaps it in with CompareExchange. If another thread changed the field
        /// in between, the loop retries with the newer value, so no concurrent subscription is
        /// lost.
        /// </summary>
        public event EventHandler ClosingRequest
        {
            add
            {
                var current = closingRequest;
                while (true)
                {
                    var combined = (EventHandler)Delegate.Combine(current, value);
                    var previous = Interlocked.CompareExchange(ref closingRequest, combined, current);
                    if (ReferenceEquals(previous, current))
                    {
                        break;
                    }

                    current = previous;
                }
            }
            remove
            {
                var current = closingRequest;
                while (true)
                {
                    var combined = (EventHandler)Delegate.Remove(current, value);
                    var previous = Interlocked.CompareExchange(ref closingRequest, combined, current);
                    if (ReferenceEquals(previous, current))
                    {
                        break;
                    }

                    current = previous;
                }
            }
        }

        /// <summary>
        /// Uses the null-conditional operator so raising the event with no subscribers does
        /// nothing.
        /// </summary>
        protected void OnClosingRequest() => closingRequest?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// FWFilePath defaults to null and overwrites the field's empty-string initializer, because
        /// initializers run before the constructor body. ExecFWUpdate tests it with IsNullOrEmpty,
        /// so both null and empty mean "ask the user for a file".
        /// </summary>
        public FWUpdateViewModel(Instrument instrument, string FWFilePath = null)
        {
            this.instrument = instrument;
            firmwareUpdateFilePath = FWFilePath;
        }

        private string firmwareUpdateFilePath = string.Empty;

        /// <summary>
        /// Shows an open-file dialog and returns the chosen path only if it passes three checks in
        /// turn: read permission, a .bin extension and FWUpdateMethods.CheckCRC. Cancelling returns
        /// an empty string without touching ProgressError. Each failed check sets ProgressError and
        /// returns an empty string; the permission and extension failures also append a status
        /// line.
        /// </summary>
        public string ReadFirmwareFile()
        {
            // Configure open file dialog box
            OpenFileDialog dlg = new OpenFileDialog
            {
                RestoreDirectory = true,

                // Set filter for file extension
                Title = Messages.Open,
                InitialDirectory = string.IsNullOrEmpty(model.TemporaryBrowseFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) : model.TemporaryBrowseFolder,
                Filter = "PE32 Executables|*.bin;*.BIN",
                Multiselect = false
            };

            // Display OpenFileDialog by calling ShowDialog method
            bool? result = dlg.ShowDialog();

            // Get the selected file name
            if (result != null && result == true)
            {
                // Get the file path
                string filename = dlg.FileName;
                // A confirmed dialog is not assumed to give a name; an empty one counts as an
                // error.
                if (string.IsNullOrEmpty(filename))
                {
                    ProgressError = true;
                    return string.Empty;
                }

                // Remembers the folder so the next dialog opens in the same place.
                model.TemporaryBrowseFolder = Path.GetDirectoryName(filename);

                FileInfo file = new FileInfo(filename);

                // Security Check for the file
                FileIOPermission read = new FileIOPermission(FileIOPermissionAccess.Read, file.FullName);

                // A denied read permission surfaces as a SecurityException from Demand. It is
                // turned into a status line and an empty result instead of being thrown to the
                // caller.
                try
                {
                    read.Demand();
                }
                catch (SecurityException)
                {
                    AddStatusText(ps<string>(1756821461) + Environment.NewLine);
                    ProgressError = true;
                    return string.Empty;
                }

                // Verify Extention
                if (!string.Equals(file.Extension, ".bin", StringComparison.OrdinalIgnoreCase))
                {
                    // The comparison ignores case, so "fw.BIN" and "fw.bin" are both accepted; any
                    // other extension is reported together with the full path.
                    AddStatusText(ps<string>(-2024039688) + filename +
                                  Environment.NewLine);
                    ProgressError = true;
                    return string.Empty;
                }

                // CRC Verify
                if (!FWUpdateMethods.CheckCRC(filename))
                {
                    // A CRC failure sets the error flag here without adding its own status text.
                    ProgressError = true;
                    return string.Empty;
                }

                AddStatusText(ps<string>(-2095656343) + Environment.NewLine);
                // Returns dlg.FileName, the same value already held in filename.
                return dlg.FileName;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Prepares and launches one update run. It creates the helper and the signal event, gets a
        /// file if none was given and, for non-recovery instruments, checks the file name against
        /// the instrument's hardware prefix. It then wires the helper's events and starts the
        /// worker thread. The method returns as soon as the thread starts; results arrive only
        /// through the events.
        /// </summary>
        public void ExecFWUpdate()
        {
            mre = new AutoResetEvent(false);
            help = new FWUpdateHelper(model.InstrumentList, mre);

            // A recovery-mode instrument takes the restore path: it skips the file-name check and
            // shows the restore-aborted message instead of the update-aborted one.
            bool isComPortUpdate = !instrument.IsRecovery;

            // Ask for the file when none was given
            if (string.IsNullOrEmpty(firmwareUpdateFilePath))
            {
                firmwareUpdateFilePath = ReadFirmwareFile();

                // Check the path is valid
                if (string.IsNullOrEmpty(firmwareUpdateFilePath))
                {
                    // Reached both when the dialog is cancelled and when a file fails validation.
                    // Either way the user sees an error and the window is asked to close.
                    ProgressError = true;
                    IMUtilities.ShowMessageError(isComPortUpdate ? Messages.UpdateAbortedMessage : Messages.RestoreAborted);
                    CloseAction.Invoke();
                    return;
                }
            }

            new FileInfo(firmwareUpdateFilePath);
            // The hardware prefix derived from the instrument identity; it is inserted into the
            // regular expression below.
            string hwCode = ConstantsGetters.GetPrefixFromIdentity(instrument.Identity);

            // Check that the file match the instrument type
            if (isComPortUpdate && !Regex.IsMatch(Path.GetFileNameWithoutExtension(firmwareUpdateFilePath), ps<string>(1946776248) + hwCode + "_FW_"))
            {
                // For a normal update, a file whose name lacks the expected prefix, hardware code
                // and "_FW_" pattern is rejected before any flashing starts.
                AddStatusText(ps<string>(1292676100) + Environment.NewLine);
                IMUtilities.ShowMessageError(Messages.WrongFileSelected);
                ProgressError = true;
                CloseAction.Invoke();
                return;
            }

            // Subscribe to events
            help.BootRequestEventHandler += (object o, EventArgs ea) => ShowBootDialog((BootRequestEventArgs)ea);
            // The reboot request uses the same args type and the same signal event as the boot
            // request.
            help.RebootRequestEventHandler += (object o, EventArgs ea) => ShowRebootDialog((BootRequestEventArgs)ea);
            // Copies each progress snapshot into the view-model properties, whose setters raise
            // change notifications. Reports whose args are not FlashUpdateProgressEventArgs, or
            // carry no Progress, are ignored.
            help.ProgressChangedRequest += (object o, EventArgs ea) =>
            {
                FlashProgress item = (ea as FlashUpdateProgressEventArgs)?.Progress;
                if (item != null)
                {
                    ProgressMax = item.ProgressMax;
                    
                    
                    ProgressError = item.ProgressError;
                    ProgressIndeterminate = item.ProgressIndeterminate;
                    PreventClosing = item.PreventClosing;
                    IsRunning = item.IsRunning;
                    // Status text is appended rather than replaced, and AddStatusText skips null
                    // or empty strings, so a snapshot with no new text leaves the log unchanged.
                    AddStatusText(item.StatusText);
                    
                    // The int cast drops the fractional part before the value is stored as a
                    // double, so 42.7 becomes 42.
                    FwProgressValue = (int)item.FwProgressValue;
                    
                    ProgressPercentage = item.ProgressPercentage;
                    FwMinorProgressValue = item.FwMinorProgressValue;
                    FwUpdateStep = item.FwUpdateStep;
                    ProgressMinutes = item.ProgressMinutes;
                    ProgressRemaining = item.ProgressRemaining;
                    ProgressBps = item.ProgressBps;
                    ProgressMin = item.ProgressMin;
                    HeaderStatusLabel = item.InfoStatusText;
                }
            };
            // Shows a message only when the snapshot carries a non-empty alert text.
            help.AlertUserEventHandler += (object o, EventArgs ea) =>
            {
                FlashProgress item = (ea as FlashUpdateProgressEventArgs)?.Progress;
                if (item != null)
                {
                    ShowAlertMessage(item.UserAlertMessage);
                }
            };

            // launch FW update
            Thread t = new Thread(() => help.ExecFWUpdate(instrument, firmwareUpdateFilePath));
            // The update runs on its own thread. The dialog handlers below therefore go through
            // the application dispatcher to show windows on the UI thread.
            t.Start(); //Starts the thread       
        }

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        private void ShowBootDialog(BootRequestEventArgs args)
        {
            BootConfirmWindow confirmDialog = null;
            bool? ret = false;
            Application.Current.Dispatcher.Invoke(() =>
            {
                confirmDialog = new BootConfirmWindow(instrument.SelectedHwCode)
                {
                    Owner = owner
                };
                ret = confirmDialog.ShowDialog();
            });
            if (ret == true)
            {
                // The chosen COM port is passed back to the helper and saved in user settings for
                // the next run.
                args.RS232 = confirmDialog.SelectedCom;
                Settings.Default.RS232Port = confirmDialog.SelectedCom;
                Settings.Default.Save();
            }
            else
            {
                // A cancelled or closed dialog (ShowDialog returning false or null) counts as a
                // refusal; the event is still signalled so the waiting side is released.
                args.status = BootRequestEventArgs.RequestStatus.REFUSED;
                mre.Set();
                return;
            }

            args.status = BootRequestEventArgs.RequestStatus.ACCEPTED;
            mre.Set();
        }

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        private void ShowRebootDialog(BootRequestEventArgs args)
        {
            bool? ret = false;
            RebootConfirmWindow rebootDialog = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                rebootDialog = new RebootConfirmWindow()
                {
                    Owner = owner
                };
                ret = rebootDialog.ShowDialog();
            });

            if (ret == true)
            {
                args.status = BootRequestEventArgs.RequestStatus.ACCEPTED;
            }
            else
            {
                args.status = BootRequestEventArgs.RequestStatus.REFUSED;
            }

            mre.Set();
        }

        private void ShowAlertMessage(string t)
        {
            if (!string.IsNullOrEmpty(t))
            {
                IMUtilities.ShowMessage(t);
            }
        }

        /// <summary>
        /// Appends text on the UI thread through Dispatcher.Invoke, so it can be called from the
        /// update thread; null or empty text is ignored.
        /// </summary>
        private void AddStatusText(string t)
        {
            if (!string.IsNullOrEmpty(t))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    StatusText += t;
                });
            }
        }

        /// <summary>
        /// Asks the helper to abort; the helper exists only after ExecFWUpdate has run.
        /// </summary>
        public void KillEverything() => help.AbortProcess();

        /// <summary>
        /// Looks up a red brush when ProgressError is set and the accent brush otherwise; the
        /// ProgressError setter raises the notifications that make the view read this again.
        /// </summary>
        public SolidColorBrush FwBorderColor => (SolidColorBrush)Application.Current.FindResource(ProgressError ? "MediumRedBrush" : "AccentBaseColor");

        public bool ProgressIndeterminate
        {
            get => progressIndeterminate;
    
            
            [MethodImpl(MethodImplOptions.NoInlining)]
    set
            {
                progressIndeterminate = value;
                OnPropertyChanged(ps<string>(481588597));
            }
        }

        /// <summary>
        /// Turns the current step into its display index through the
        /// FlashProgress.FwUpdateStepsIndex lookup.
        /// </summary>
        public int FwUpdateStepNumber => FlashProgress.FwUpdateStepsIndex[FwUpdateStep];
    }

}
