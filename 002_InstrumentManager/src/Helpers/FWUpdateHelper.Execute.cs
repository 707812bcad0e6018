/*
 * Runs a firmware update on a connected instrument as a chain of awaited steps and returns 0 on
 * completion or a nonzero code at the first step that fails. Execute identifies the device, reads
 * its parameters and full memory, and collects each custom tab's values. It then backs up the
 * current state into PreUpdateInstrument, optionally migrates configuration tags, and sends
 * command 701. After that it writes the rebuilt sectors and the custom tab data, sends command
 * 702, and for Wxxx hardware restores serial number, IP address and digit count.
 * ExecuteWithOnlyUpdate starts directly at the write step, taking sector metadata and custom
 * values from PreUpdateInstrument, and both methods share progress, parser, sectorsManager and mre
 * with the rest of the partial class.
 */
using InstrumentManager.Models;
using InstrumentManager.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace InstrumentManager.Helpers
{
    partial class FWUpdateHelper
    {
        /// <summary>
        /// Return codes: 1 when identification, the read-step guard, the memory read or a backup
        /// fails; 2 when writing the rebuilt image fails; 3 when command 701, command 702 or the
        /// digit-count restore reports an error; 0 after the final wait on mre.
        /// </summary>
        public async Task<int> Execute()
        {
            // A null identity ends the run with 1 before any state in this method is changed.
            Task<ModbusIdentity> identityTask = GetIdentity();
            ModbusIdentity i = await identityTask;
            if (i == null)
                return 1;

            // A new dictionary on every run, so values from an earlier run are discarded; the
            // first tab loop fills it, keyed by each tab's GetParameters() result, and the second
            // tab loop reads it back.
            instrument.CustomParametersValue = new Dictionary<string, Interfaces.IServiceData>();

            // instrumentFound is the loaded-instrument entry matched to this identity and port;
            // it, not instrument, is what later receives the write image and commands 701 and 702.
            Instrument instrumentFound = IMUtilities.GetInstrumentFromIdentity(loadedInstrumentsList, i, instrument.Serialport);
            // Captured once; it decides whether the backup runs before or after the configuration
            // migration block.
            bool isLegacy = instrument.IsLegacy;

            // Make sure the info is up to date
            var readStepTask = parser.PopulateParameters(instrument);
            await readStepTask;
            // If progress is already on a step ordered after Read, the update stops here, reports
            // FW005 and saves a restore procedure instead of reading again; otherwise the step is
            // set to Read.
            if (progress.FwUpdateStep > FlashProgress.FlashProcessSteps.Read)
            {
                AddStatusText(InstrumentManager.Properties.Warnings.FW005);
                SaveRestoreProcedure();
                return 1;
            }
            else
            {
                progress.FwUpdateStep = FlashProgress.FlashProcessSteps.Read;
            }

            // Note that actual number of steps might be greater because of custom reports
            AddStatusText(InstrumentManager.Properties.Warnings.FW003);

            // FW004 is formatted with the identified instrument name and version string.
            AddStatusText(string.Format(InstrumentManager.Properties.Warnings.FW004, i.InstrumentName, i.VersionString));

            progress.InfoStatusText = InstrumentManager.Properties.Warnings.FW024;
            // A null collection counts as a failure. The result s is reused: it becomes
            // instrument.DownloadedSectors, the backup's sectors, the new tag set for migration
            // and the base sectors for the write.
            Task<SectorsCollection> t2 = sectorsManager.ReadFullMemoryAsync(instrument, isLegacy);
            SectorsCollection s = await t2;
            if (s == null)
            {
                return 1;
            }
            instrument.DownloadedSectors = s;

            //Read the custom parameters before updating
            foreach (Tab tab in instrument.Tabs.Where(tab => tab.CustomUploadInterface != null && tab.ShouldBeShown))
            {
                // The handler is kept in a local so the same delegate instance can be removed in
                // finally; a second lambda with the same body would be a different delegate and
                // would not unsubscribe this one.
                EventHandler progressHandler = new EventHandler((object o, EventArgs ea) =>
                {
                    progress.FwProgressValue = ((ProgressEventArgs)ea).CurrentValue;
                });
                try
                {
                    tab.CustomUploadInterface.ProgressChangedRequest += progressHandler;

                    // Progress restarts at 0 of 100 for every tab, so the bar follows the
                    // CurrentValue each tab reports.
                    progress.FwProgressValue = 0;
                    progress.ProgressMax = 100;
                    progress.ProgressError = false;

                    bool downloaded = await tab.CustomUploadInterface.Download(false);

                    // A null value is skipped. Dictionary.Add throws on a duplicate
                    // GetParameters() key, and a failed cast to ICustomTabParameters throws as
                    // well; both land in the catch below.
                    Interfaces.IServiceData value = ((Interfaces.ICustomTabParameters)tab.CustomUploadInterface).GetParametersValue();
                    if (value != null)
                    {
                        instrument.CustomParametersValue.Add(tab.CustomUploadInterface.GetParameters(), value);
                    }
                }
                catch (Exception e)
                {
                    // Tab errors are logged and swallowed, so a failing tab simply leaves no entry
                    // and the loop continues with the next tab.
                    Log.Fatal("CustomUploadInterface Exception {0}", ExceptionHelper.ExtractExceptionDetails(e));
                }
                finally
                {
                    tab.CustomUploadInterface.ProgressChangedRequest -= progressHandler;
                }
            }

            // Passed as false to every UploadIdentity call in this method.
            bool flagCalibDates = false;

            // Non-legacy instruments are backed up here, before migration; legacy ones get the
            // identical backup after it. An error returns 1; on success PreUpdateInstrument takes
            // the sectors just read, and the migration check below reads them.
            if (!isLegacy) //BACKUP new instruments BEFORE UPGRADING CONF
            {
                //BACKUP
                Task<Constants.Collections.ModbusError> t5 = RestoreFunctions.UploadIdentity(instrument, PreUpdateInstrument, flagCalibDates, sectorsManager);
                Constants.Collections.ModbusError e5 = await t5;
                if (e5 != Constants.Collections.ModbusError.None)
                {
                    return 1;
                }
                PreUpdateInstrument.DownloadedSectors = s;
                AddStatusText(InstrumentManager.Properties.Warnings.FW012);
            }

            dynamic newConfTags = null;
            // Migration runs only when the read sectors carry a starting family version and the
            // found entry's FirmwareFrom and FirmwareTo are each at least its From and To.
            // Example: From 3 and To 5 against an entry with 4 and 5 passes, while 2 and 6 fails.
            // Otherwise newConfTags stays null.
            if (instrument.DownloadedSectors.StartingFwFamilyVersion != null)
            {
                if (instrumentFound.FirmwareFrom >= PreUpdateInstrument.DownloadedSectors.StartingFwFamilyVersion.From
                && instrumentFound.FirmwareTo >= PreUpdateInstrument.DownloadedSectors.StartingFwFamilyVersion.To)
                {
                    AddStatusText(InstrumentManager.Properties.Warnings.E051);
                    //load new conf
                    AddStatusText(InstrumentManager.Properties.Warnings.E063);
                    // The backed-up tags are the old set and s.AllTags the new one; the dynamic
                    // result is handed to WriteConfTagsToSectors.
                    newConfTags = ConfMigrationService.Instance.UpgradeConfiguration(PreUpdateInstrument, PreUpdateInstrument.DownloadedSectors.AllTags, s.AllTags, false);
                }
            }

            if (isLegacy) //BACKUP calibration values on legacy instrument BEFORE UPGRADE
            {
                //BACKUP
                Task<Constants.Collections.ModbusError> t5 = RestoreFunctions.UploadIdentity(instrument, PreUpdateInstrument, flagCalibDates, sectorsManager);
                Constants.Collections.ModbusError e5 = await t5;
                if (e5 != Constants.Collections.ModbusError.None)
                {
                    return 1;
                }
                PreUpdateInstrument.DownloadedSectors = s;
                AddStatusText(InstrumentManager.Properties.Warnings.FW012);
            }

            // Marks the Reset step before the found entry is prepared and command 701 is sent to
            // it.
            progress.FwUpdateStep = FlashProgress.FlashProcessSteps.Reset;
            //Possible race condition when making these assignments when read subtask could still not be finished

            instrumentFound.SelectedApproval = startingApproval;

            // The starting hardware code is copied only when its Code equals 660; otherwise
            // instrumentFound keeps its own SelectedHwCode, which the Wxxx check near the end
            // reads.
            if (startingHwCode.Code == 660)
            {
                instrumentFound.SelectedHwCode = startingHwCode;
            }

            // Program and serial number come from the live instrument so the entry being written
            // carries the current values.
            instrumentFound.SelectedProgram = instrument.SelectedProgram;
            instrumentFound.SerialNumber = instrument.SerialNumber;

            
            AddStatusText(InstrumentManager.Properties.Warnings.FW006);

            // Command 701 on the found entry, with 150000 as its last argument; an error reports
            // E001 with the error and echo and returns 3.
            Task<CommandResult> t7 = CommandsHelper.ManageCommandSimple(instrumentFound, 701, true, false, 150000);
            CommandResult c7 = await t7;
            if ((c7.Error) != CommandResult.CommandError.None)
            {
                AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E001, c7.Error, c7.Echo));
                return 3;
            }

            progress.FwUpdateStep = FlashProgress.FlashProcessSteps.Write;

            AddStatusText(InstrumentManager.Properties.Warnings.FW007);

            progress.FwProgressValue = 20;

            // The write image is built on instrumentFound: sectors come from writing newConfTags,
            // possibly null, over the read sectors s. Recovery file name, port name, family
            // version, legacy flag and software code are copied from the read sectors.
            instrumentFound.DownloadedSectors = new SectorsCollection();
            instrumentFound.DownloadedSectors.Sectors = parser.WriteConfTagsToSectors(instrumentFound, newConfTags, s.Sectors, true);
            instrumentFound.DownloadedSectors.RecoveryFwFileName = instrument.DownloadedSectors.RecoveryFwFileName;
            instrumentFound.DownloadedSectors.FWPortName = instrument.DownloadedSectors.FWPortName;
            instrumentFound.DownloadedSectors.StartingFwFamilyVersion = instrument.DownloadedSectors.StartingFwFamilyVersion;
            instrumentFound.DownloadedSectors.IsLegacy = instrument.DownloadedSectors.IsLegacy;
            instrumentFound.DownloadedSectors.SWCode = instrument.DownloadedSectors.SWCode;

            //Custom updates
            //Check for custom update
            foreach (Tab t in instrumentFound.Tabs.Where(t => t.CustomUploadInterface != null && t.ShouldBeShown))
            {
                // Second pass over the found entry's tabs: each tab is read again, the value saved
                // in the first pass is migrated against the new reading and set on the tab, then
                // uploaded. An Upload returning false stops the loop for the remaining tabs, while
                // exceptions are logged and the loop moves on.
                try
                {
                    t.CustomUploadInterface.ProgressChangedRequest += new EventHandler((object o, EventArgs ea) =>
                    {
                        progress.FwProgressValue = ((ProgressEventArgs)ea).CurrentValue;
                    });

                    progress.FwProgressValue = 0;
                    progress.ProgressMax = 100;
                    progress.ProgressError = false;

                    bool resultCustomUploader = await t.CustomUploadInterface.Download(false);

                    dynamic paramOld = ((Interfaces.ICustomTabParameters)t.CustomUploadInterface).GetParametersValue();
                    Interfaces.IServiceData ex = null;
                    // ex stays null when the first pass stored nothing under this key, and that
                    // null is what SetParametersValue then receives.
                    instrument.CustomParametersValue.TryGetValue(t.CustomUploadInterface.GetParameters(), out ex);
                        
                    ConfMigrationService.Instance.UpgradeConfiguration(PreUpdateInstrument, t, paramOld, ex);
                    ((Interfaces.ICustomTabParameters)t.CustomUploadInterface).SetParametersValue(ex);

                    // Progress restarts at 0 of 100 for the upload phase.
                    progress.ProgressMax = 100;
                    progress.FwProgressValue = 0;

                    bool result = await t.CustomUploadInterface.Upload();

                    if (result == false)
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Log.Fatal("CustomUploadInterface Exception {0}", ExceptionHelper.ExtractExceptionDetails(e));
                }
            }

            if (instrumentFound.DownloadedSectors == null)
            {
                return 1;
            }


            // Note that actual number of steps might be greater because of custom reports
            AddStatusText(InstrumentManager.Properties.Warnings.FW008);

            // Writes the rebuilt image; unlike the backup failures, an error here returns 2.
            Constants.Collections.ModbusError errorModbus = await RestoreFunctions.UploadIdentity(instrumentFound, PreUpdateInstrument, flagCalibDates, sectorsManager);

            if (errorModbus != Constants.Collections.ModbusError.None)
            {
                return 2;
            }
            // Fixed progress marker after the write; command 702 follows.
            progress.FwProgressValue = 80;

            // Command 702 on the found entry, with 60000 as its last argument; an error reports
            // E002 and returns 3.
            Task<CommandResult> t10 = CommandsHelper.ManageCommandSimple(instrumentFound, 702, true, true, 60000);
            CommandResult c10 = await t10;
            if ((c10.Error) != CommandResult.CommandError.None)
            {
                AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E002, c10.Error, c10.Echo));
                return 3;
            }

            AddStatusText(InstrumentManager.Properties.Warnings.FW025);

            // Only Wxxx hardware gets the identity restore. The code checked is the found entry's
            // SelectedHwCode, which was overwritten from startingHwCode only for code 660.
            if (IMUtilities.TypeFromCode(instrumentFound.SelectedHwCode.Code) == HwType.Wxxx)
            {
                string preUpdateIpAddress = PreUpdateInstrument.IpAddress;
                // The digit count defaults to 16 when PreUpdateInstrument has none and is forced
                // to 16 for a legacy instrument.
                int preUpdateDigits = PreUpdateInstrument.SerialNumberDigits.GetValueOrDefault(16);
                if (PreUpdateInstrument.IsLegacy)
                {
                    preUpdateDigits = 16;
                }

                //Reset the serial number and IP after upgrade, since on some cases they may be
                //derived from others and not set to be overwritten
                Task<CommandResult> t11 = CommandsHelper.ManageCommandSimple(instrument, 9999, false);
                // Command 9999 goes to instrument, not to instrumentFound. An error only reports
                // E035 and skips the restore, and the method still reaches FW026 and returns 0.
                CommandResult c11 = await t11;

                if ((c11.Error) != CommandResult.CommandError.None)
                {
                    AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E035, instrument.SerialNumber, instrument.IpAddress, c11.Error, c11.Echo));
                }
                else
                {
                    AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E026, instrument.SerialNumber, instrument.IpAddress));

                    // Serial number and IP address are written from the pre-update values; if
                    // either fails, E027 is reported and the sequence continues.
                    Task<CommandResult> t13 = CommandsHelper.ManageCommandSimple(PreUpdateInstrument, CommandsHelper.cmdSetSerialNumber(PreUpdateInstrument.SerialNumber).Identificator, true);
                    CommandResult c13 = await t13;

                    Task<CommandResult> t15 = CommandsHelper.ManageCommandSimple(PreUpdateInstrument, CommandsHelper.cmdSetIpAddress(preUpdateIpAddress).Identificator, true);
                    CommandResult c15 = await t15;

                    if ((c13.Error) != CommandResult.CommandError.None || (c15.Error) != CommandResult.CommandError.None)
                    {
                        AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E027, PreUpdateInstrument.SerialNumber, c13.Error, c13.Echo, preUpdateIpAddress, c15.Error, c15.Echo));
                    }
                    else
                    {
                        AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E028, PreUpdateInstrument.SerialNumber, preUpdateIpAddress));
                    }

                    AddStatusText(InstrumentManager.Properties.Warnings.E029);
                    // One-second pause between E029 and E030, before the digit count is set.
                    await Task.Delay(1000);
                    AddStatusText(InstrumentManager.Properties.Warnings.E030);

                    Task<CommandResult> t17 = CommandsHelper.ManageCommandSimple(PreUpdateInstrument, CommandsHelper.cmdSetSerialNumberDigits(preUpdateDigits).Identificator, true);
                    CommandResult c17 = await t17;

                    bool preUpdateIsLegacy = PreUpdateInstrument.IsLegacy;
                    // On legacy the digit-count result is ignored; otherwise an error reports E036
                    // and returns 3.
                    bool success = preUpdateIsLegacy || c17.Error == CommandResult.CommandError.None; //There's no command to set ndigits on legacy FW, so we must not fail

                    if (!success)
                    {
                        AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E036, c17.Error, c17.Echo));
                        return 3;
                    }
                    AddStatusText(InstrumentManager.Properties.Warnings.E037);
                }
            }

            AddStatusText(InstrumentManager.Properties.Warnings.FW026);
            RebootRequestEventArgs rebootArgs = new RebootRequestEventArgs();
            // Blocks the calling thread until mre is set elsewhere; 0 is returned only after that.
            mre.WaitOne();

            return 0;
        }

        /// <summary>
        /// Write-only path with no identification, memory read, backup or command 701. It
        /// dereferences PreUpdateInstrument.DownloadedSectors, so that must be set before the call.
        /// Returns 1 on null sectors, 2 on write failure, 3 on a command 702 or digit-count error,
        /// and 0 otherwise.
        /// </summary>
        public async Task<int> ExecuteWithOnlyUpdate()
        {
            progress.ProgressIndeterminate = false;
            //Step 1. Setup the recovery application
            progress.FwUpdateStep = FlashProgress.FlashProcessSteps.Write;

            AddStatusText(InstrumentManager.Properties.Warnings.FW007);

            progress.FwProgressValue = 20;

            instrument.DownloadedSectors = new SectorsCollection();
            // With null tags and null base sectors the image comes from the parser and instrument
            // alone; the sector metadata is copied from PreUpdateInstrument's sectors.
            instrument.DownloadedSectors.Sectors = parser.WriteConfTagsToSectors(instrument, null, null, true);
            instrument.DownloadedSectors.RecoveryFwFileName = PreUpdateInstrument.DownloadedSectors.RecoveryFwFileName;
            instrument.DownloadedSectors.FWPortName = PreUpdateInstrument.DownloadedSectors.FWPortName;
            instrument.DownloadedSectors.StartingFwFamilyVersion = PreUpdateInstrument.DownloadedSectors.StartingFwFamilyVersion;
            instrument.DownloadedSectors.IsLegacy = PreUpdateInstrument.DownloadedSectors.IsLegacy;
            instrument.DownloadedSectors.SWCode = PreUpdateInstrument.DownloadedSectors.SWCode;

            //Custom updates
            //Check for custom update
            foreach (Tab t in instrument.Tabs.Where(t => t.CustomUploadInterface != null && t.ShouldBeShown))
            {
                Interfaces.IServiceData ex = null;
                Dictionary<string, Interfaces.IServiceData> paramPreUpdate = PreUpdateInstrument.CustomParametersValue;
                // A null dictionary or a missing key leaves ex null. Here the stored value is set
                // on the tab before Download, and the migration result is not set on the tab
                // afterwards.
                paramPreUpdate?.TryGetValue(t.CustomUploadInterface.GetParameters(), out ex);
                ((Interfaces.ICustomTabParameters)t.CustomUploadInterface).SetParametersValue(ex);

                t.CustomUploadInterface.ProgressChangedRequest += new EventHandler((object o, EventArgs ea) =>
                {
                    progress.FwProgressValue = ((ProgressEventArgs)ea).CurrentValue;
                });

                progress.FwProgressValue = 0;
                progress.ProgressMax = 100;
                progress.ProgressError = false;

                bool resultCustomUploader = await t.CustomUploadInterface.Download(false);

                dynamic paramOld = ((Interfaces.ICustomTabParameters)t.CustomUploadInterface).GetParametersValue();
                ConfMigrationService.Instance.UpgradeConfiguration(PreUpdateInstrument, t, paramOld, ex);

                progress.ProgressMax = 100;
                progress.FwProgressValue = 0;

                bool result = await t.CustomUploadInterface.Upload();

                if (result == false)
                {
                    break;
                }
            }

            if (instrument.DownloadedSectors == null)
            {
                return 1;
            }

            // Note that actual number of steps might be greater because of custom reports
            AddStatusText(InstrumentManager.Properties.Warnings.FW008);

            // The calibration-date flag is passed as the literal false.
            Constants.Collections.ModbusError errorModbus = await RestoreFunctions.UploadIdentity(instrument, PreUpdateInstrument, false, sectorsManager);

            if (errorModbus != Constants.Collections.ModbusError.None)
            {
                return 2;
            }
            progress.FwProgressValue = 80;

            Task<CommandResult> t10 = CommandsHelper.ManageCommandSimple(instrument, 702, true, true, 60000);
            CommandResult c10 = await t10;
            if ((c10.Error) != CommandResult.CommandError.None)
            {
                AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E002, c10.Error, c10.Echo));
                return 3;
            }

            AddStatusText(InstrumentManager.Properties.Warnings.FW025);

            // Besides the Wxxx check, the identity restore here also needs a starting family
            // version in PreUpdateInstrument's sectors.
            if (PreUpdateInstrument.DownloadedSectors.StartingFwFamilyVersion != null)
            {
                if (IMUtilities.TypeFromCode(instrument.SelectedHwCode.Code) == HwType.Wxxx)
                {
                    //Reset the serial number and IP after upgrade, since on some cases they may be
                    //derived from others and not set to be overwritten
                    Task<CommandResult> t11 = CommandsHelper.ManageCommandSimple(instrument, 9999, false, false, 60000);
                    // Command 9999 here passes 60000 as its last argument; an error reports E035
                    // and skips the restore without failing the update.
                    CommandResult c11 = await t11;

                    if ((c11.Error) != CommandResult.CommandError.None)
                    {
                        AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E035, instrument.SerialNumber, instrument.IpAddress, c11.Error, c11.Echo));
                    }
                    else
                    {
                        AddStatusText(InstrumentManager.Properties.Warnings.FW027);

                        string preUpdateIpAddress = PreUpdateInstrument.IpAddress;
                        // The digit count defaults to 16 when none is stored, and is forced to 16
                        // for a legacy instrument.
                        int preUpdateDigits = PreUpdateInstrument.SerialNumberDigits.GetValueOrDefault(16);
                        if (PreUpdateInstrument.IsLegacy)
                        {
                            preUpdateDigits = 16;
                        }

                        Task<CommandResult> t13 = CommandsHelper.ManageCommandSimple(PreUpdateInstrument, CommandsHelper.cmdSetSerialNumber(PreUpdateInstrument.SerialNumber).Identificator, true);
                        CommandResult c13 = await t13;

                        Task<CommandResult> t15 = CommandsHelper.ManageCommandSimple(PreUpdateInstrument, CommandsHelper.cmdSetIpAddress(preUpdateIpAddress).Identificator, true);
                        CommandResult c15 = await t15;

                        if ((c13.Error) != CommandResult.CommandError.None || (c15.Error) != CommandResult.CommandError.None)
                        {
                            AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E027, PreUpdateInstrument.SerialNumber, c13.Error, c13.Echo, preUpdateIpAddress, c15.Error, c15.Echo));
                        }
                        else
                        {
                            AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E028, PreUpdateInstrument.SerialNumber, preUpdateIpAddress));
                        }

                        AddStatusText(InstrumentManager.Properties.Warnings.E029);
                        await Task.Delay(1000);
                        AddStatusText(InstrumentManager.Properties.Warnings.E030);

                        Task<CommandResult> t17 = CommandsHelper.ManageCommandSimple(PreUpdateInstrument, CommandsHelper.cmdSetSerialNumberDigits(preUpdateDigits).Identificator, true);
                        CommandResult c17 = await t17;

                        bool isLegacy = PreUpdateInstrument.IsLegacy;
                        // A legacy instrument ignores the digit-count result; otherwise an error
                        // reports E036 and returns 3.
                        bool success = isLegacy || c17.Error == CommandResult.CommandError.None; //There's no command to set ndigits on legacy FW, so we must not fail

                        if (!success)
                        {
                            AddStatusText(string.Format(InstrumentManager.Properties.Warnings.E036, c17.Error, c17.Echo));
                            return 3;
                        }
                        AddStatusText(InstrumentManager.Properties.Warnings.E037);
                    }
                }
            }

            AddStatusText(InstrumentManager.Properties.Warnings.FW026);
            RebootRequestEventArgs rebootArgs = new RebootRequestEventArgs();
            // Blocks until mre is set; 0 is returned only afterwards.
            mre.WaitOne();

            return 0;
        }
    }
}
