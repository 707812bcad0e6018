using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using InstrumentManager.Windows;

namespace InstrumentManager.Helpers
{
    partial class FWUpdateHelper
    {
        #region Public Methods

#if false
        /// <summary>
        /// Restore data or update firmware
        /// </summary>
        public async Task UpdateData()
        {
            // Progress is reset to a 0–100 scale and marked as not running before either branch,
            // so later steps report against a fresh bar.
            progress.ProgressMax = 100;
            progress.IsRunning = false;

            // With an error already flagged, the identity is not reread. The restore file is saved
            // and the procedure is finished as failed.
            if (progress.ProgressError)
            {
                var restoreFileSaved = SaveRestoreProcedure();

                if (saveRestoreFile && !restoreFileSaved)
                {
                    AddStatusText(InstrumentManager.Properties.Resources.SaveRestoreFileError);
                }

                await FinalizeUpdate(restoreFileSaved);
            }
            else
            {
                // Only a non-zero return leads on to saving and finalizing from this method.
                int returnCode = await ReWriteIdentityData();

                if (returnCode != 0)
                {
                    // The error must be flagged before FinalizeUpdate, which picks the failed step
                    // and the failure alerts from ProgressError.
                    progress.ProgressError = true;

                    var restoreFileSaved = SaveRestoreProcedure();

                    if (saveRestoreFile && !restoreFileSaved)
                    {
                        AddStatusText(InstrumentManager.Properties.Resources.SaveRestoreFileError);
                    }

                    await FinalizeUpdate(restoreFileSaved);
                }
            }
        }

#endif
        /// <summary>
        /// Sends the closing command, removes the restore file and sends finish alerts
        /// </summary>
        public async Task FinalizeUpdate(bool? restoreFileSaved = null)
        {
            // The step is chosen from ProgressError, so every error flag has to be set before this
            // method is called.
            progress.FwUpdateStep = progress.ProgressError ? FlashProgress.FlashProcessSteps.Error : FlashProgress.FlashProcessSteps.Complete;
            progress.PreventClosing = false;
            progress.IsRunning = false;

            await modbusHelper.SendCommandAsync(instrument.Serialport, 19, false, 0, 60000, 50);

            AddStatusText("Procedure finished.");
            AddStatusText(progress.ProgressError ? "Procedure failed!" : instrument.Name + " - " + instrument.SelectedFirmware);

            // The stopwatch may never have been started, so time is reported only when it exists.
            if (watch != null)
            {
                watch.Stop();
                AddStatusText("\r\nTime: " + IMUtilities.GetMinutes(watch.Elapsed));
            }

            AddStatusText(string.Format("Date: {0}", DateTime.Now));

            progress.InfoStatusText = progress.ProgressError ? Warnings.FW017 : Warnings.FW016;

            // The restore file is deleted only on success, so after a failure it stays available
            // for a later restore.
            if (!progress.ProgressError)
            {
                AddAlertMessage(updateMode == UpdateMode.UPDATE ? Warnings.FW016 : Messages.RestoreComplete);

                //Remove the file if exists
                if (RestoreFilePath != null)
                {
                    AddStatusText("Removing restore file...");
                    RestoreFunctions.DeleteRestoreData(RestoreFilePath);
                }
            }
            else if (updateMode == UpdateMode.UPDATE)
                AddAlertMessage(procedureAborted ? Messages.UpdateAbortedMessage : restoreFileSaved == true ? Messages.UpdateFailedMessageRestoreFile : Messages.UpdateFailedMessage);
            else
                AddAlertMessage(procedureAborted ? Messages.RestoreAborted : Messages.RestoreFailed);
        }

        #endregion

        #region Private Methods

#if false
        private async Task<int> ReWriteIdentityData()
        {
            // In bench restore mode, sectors with these names are neither read nor written back.
            string[] benchtests = { "BT", "FC" };

            // On an earlier error the restore path is left as it was, and no new one is chosen.
            if (!progress.ProgressError)
            {
                SetupRestoreFile();
            }

            var applicationDataPackage = FeatureRegisterStructure.DataPackageDefinition;
            var completeInstrumentSectors = new SectorsCollection();

            var sectorNames = new List<string>();
            var applicationRegisterSections = FeatureRegisterStructure.GetSections();

            // Package sections are read at once with one unnamed call, while Data sections are
            // only collected by name and read after the loop.
            foreach (var section in applicationRegisterSections)
            {
                switch (section.Action)
                {
                    case RegisterActionTypes.Data:
                        sectorNames.Add(section.Name);
                        break;
                    case RegisterActionTypes.Package:
                        var sectors = await ConfigurationFactory.ReadApplicationDataAsync(instrument.Serialport);
                        completeInstrumentSectors.AddRange(sectors);
                        break;
                    default:
                        break;
                }
            }

            for (int i = 0; i < sectorNames.Count; i++)
            {
                var sectors = await ConfigurationFactory.ReadApplicationDataAsync(instrument.Serialport, sectorNames[i]);
                completeInstrumentSectors.AddRange(sectors);
            }

            bool deviceIdentified = false;
            var currentMBAddress = completeInstrumentSectors.GetParameterValue(Localization.CurrentMBAddress).Value;
            var isRestoreBenchMode= RestoreFunctions.SelectedMode== RestoreFunctions.RestoreMode.BenchMode;
            var serialNumber = completeInstrumentSectors.GetParameterValue(Constants.DefaultParameters.SerialNumberRow).Value;

            var se = serialNumber.ToString();
            int sn = 0;
            // The text must be a plain integer with an optional sign. If parsing fails, sn stays 0
            // and the identity is still requested with 0.
            int.TryParse(se, NumberStyles.AllowLeadingSign, new CultureInfo(3081), out sn);
            var identityResult = await modbusHelper.GetModbusIdentity(instrument.Serialport, (byte)currentMBAddress, sn);

            // This result reads each tab's first sector, skipping bench sectors in bench mode, and
            // reports success without writing anything to the instrument.
            if (identityResult.Result == ModbusError.ID035)
            {
                foreach (var tab in tabs)
                {
                    if(isRestoreBenchMode && benchtests.Contains(tab.Sectors[0].Name))
                        continue;

                    var activateSectors = await ConfigurationFactory.ReadApplicationDataAsync(instrument.Serialport, tab.Sectors[0].Name);
                    completeInstrumentSectors.AddRange(activateSectors);
                }
                return 0;
            }

            if (identityResult.Result != ModbusError.OK)
            {
                // During an earlier error, a failed identity ends the procedure with no prompt or
                // alert.
                if (progress.ProgressError)
                {
                    return (int)ExitCodes.InstrumentNotUpdated;
                }

                AddAlertMessage(Constants.ModbusErrorDescriptions.GetModbusErrorDescription(identityResult));
                AddStatusText(Constants.ModbusErrorDescriptions.GetModbusErrorDescription(identityResult));
                var result= MessageBox.Show(Messages.Instrument7761NoCommunication, Messages.Information, MessageBoxButton.YesNo, MessageBoxImage.Question);

                // Answering Yes treats the communication error as success.
                if(result== MessageBoxResult.Yes)
                {
                    AddStatusText("The user ignored the instrument communication error!");
                    return 0;
                }

                return (int)ExitCodes.CommunicationError;
            }

            // The configuration is written back only when the device ID matches the package
            // definition or an error is already flagged. Otherwise deviceIdentified stays false
            // and the mismatch code is returned.
            if (((ModbusIdentity)identityResult.Value).DeviceID == applicationDataPackage.DeviceID || progress.ProgressError)
            {
                progress.FwUpdateStep = updateMode == UpdateMode.FIRMWARE ? FlashProgress.FlashProcessSteps.UPDATE_INITIALIZE : FlashProgress.FlashProcessSteps.RESTORE_INITIALIZE;
                SectorsCollection applicationSectors = new SectorsCollection();
                // The last tab receives the collected configuration and is read on its own below,
                // so tabs must not be empty here.
                var activateTab = tabs.LastOrDefault();

                // Tabs are read from last to first. The last one is skipped here because it is
                // read after this loop.
                foreach (var tab in tabs.Reverse())
                {
                    if (progress.ProgressError)
                        break;

                    if (tab == tabs.Last())
                        continue;

                    if(isRestoreBenchMode && benchtests.Contains(tab.Sectors[0].Name))
                        continue;

                    var sectors = await ConfigurationFactory.ReadApplicationDataAsync(instrument.Serialport, tab.Sectors[0].Name);
                    applicationSectors.AddRange(sectors);
                }

                if (!progress.ProgressError)
                    deviceIdentified = true;

                activateTab.FirmwareConfiguration = applicationSectors;
                progress.FwUpdateStep = FlashProgress.FlashProcessSteps.UPDATE_APP_DATA;

                var activateSectors = await ConfigurationFactory.ReadApplicationDataAsync(instrument.Serialport, activateTab.Sectors[0].Name);
                completeInstrumentSectors.AddRange(activateSectors);

                if (identityResult.Result == ModbusError.OK)//modified for 7761
                {
                    // A non-zero Offset is used as it is. Otherwise, for example, StartingAddress
                    // 100 and ApplicationParamCount 20 give 100 + 20 * 2 = 140.
                    var pacakgeStartIndex = FeatureRegisterStructure.DataPackageDefinition.Offset!=0? FeatureRegisterStructure.DataPackageDefinition.Offset : FeatureRegisterStructure.DataPackageDefinition.StartingAddress + (((ModbusIdentity)identityResult.Value).ApplicationParamCount * 2);

                    var sections = FeatureRegisterStructure.GetSections();
                    foreach (var section in sections)
                    {
                       // Only the APP_DATA package section is moved to the computed start.
                       if(section.Action== RegisterActionTypes.Package && section.Name== "APP_DATA")
                            section.Offset =  pacakgeStartIndex;
                    }
                }

                int returnCode = await instrument.WriteToInstrument(FeatureRegisterStructure, modbusHelper, progressReporter);

                // A failed write returns before the restore path is set or any file is written.
                if (returnCode != 0)
                {
                    return (int)ExitCodes.WriteToFlashMemoryFailed;
                }

                // The port text and serial number are joined with no separator.
                restoreFilePath = IMUtilities.GetDefaultDirectory() + "/Restore/" + instrument.Serialport.ToString() + instrument.SerialNo;

                if (saveRestoreFile)
                {
                    WriteCompleteConfigurationToDisk(restoreFilePath, completeInstrumentSectors);
                }
            }

            if (!deviceIdentified)
            {
                return (int)ExitCodes.FWDataMismatch;
            }

            if (progress.ProgressError)
            {
                progress.FwUpdateStep = updateMode == UpdateMode.FIRMWARE ? FlashProgress.FlashProcessSteps.UPDATE_RESET_FAILED : FlashProgress.FlashProcessSteps.RESTORE_RESET_FAILED;
                return (int)ExitCodes.InstrumentNotUpdated;
            }

            return 0;
        }

        /// <summary>
        /// Saves the configurations into a bin file
        /// </summary>
        void WriteCompleteConfigurationToDisk(string savePath, SectorsCollection restoreConfiguration)
        {
            AddStatusText(Resources.SaveRestoreFileWrite);
            CommandResult result = ConfigurationFactory.WriteCompleteConfigurationToDisk(restoreConfiguration.ToSectorArray(), savePath);

            // On failure, the write is retried under a fallback name. For
            // example, a savePath ending "COM3123" and a serial value "456" give
            // "COM3123_456.bin".
            if (result.ReturnCode != 0)
            {
                result.ReturnValue = null;
                result.ReturnCode = (int)ExitCodes.RestoreFileSaveError;
                SectorDefinition restoredBoardSN = restoreConfiguration.GetSectorByName(Constants.DefaultParameters.SerialNumberRow);
                ParameterRow restoredBoardSerialNo;

                // Without a sector under the serial number name, the first sector is searched
                // instead.
                if (restoredBoardSN == null) //Try to guess the name of the SN parameter if not defined in config
                {
                    restoredBoardSN = restoreConfiguration[0];
                }
                // The first row whose register name contains "ERN" is taken as the board serial
                // number.
                restoredBoardSerialNo = restoredBoardSN.ParameterRows.FirstOrDefault(x => x.RegisterName != null &&
                                                                                          x.RegisterName.Contains("ERN"));
                //Use the Base Board SN
                if (restoredBoardSerialNo != null)
                    savePath += "_" + restoredBoardSerialNo.Value;

                CommandResult retryResult = ConfigurationFactory.WriteCompleteConfigurationToDisk(restoreConfiguration.ToSectorArray(), savePath);
                if (retryResult.ReturnCode == 0)
                {
                    result = retryResult;
                    restoreFilePath = savePath;
                }
                else
                    result.ReturnValue = savePath + ".bin";
            }
            AddStatusText(result.ResultMessage);
        }

        void SetupRestoreFile()
        {
            // The user's file option takes precedence over every search below.
            if (restorefileOption)
                restoreFilePath = IMUtilities.GetHomeDirectory() + "/" + restoreFileName;
            else
            {
                //A specific file will be used set by version model
                certifiedVersions=certifiedVersions.Where(fl => File.Exists(IMUtilities.GetDefaultDirectory() + "/FW/" + fl + "/" + restoreFileName)).ToArray();
                // Only versions that contain the file are kept, and the last one in array order
                // wins.
                if (certifiedVersions.Any())
                    restoreFilePath = IMUtilities.GetDefaultDirectory() + "/FW/" + certifiedVersions.LastOrDefault() + "/" + restoreFileName;
                else
                {
                    // Without an error, restoreFilePath keeps its previous value as the candidate.
                    if (progress.ProgressError)
                    {
                        var directory = IMUtilities.GetDefaultDirectory() + "/Restore";
                        restoreFilePath = directory + "/" + restoreFileName;
                    }

                    // Falls back to the catalog file's folder only when the catalog file name
                    // contains the asset name.
                    if (!File.Exists(restoreFilePath))
                    {
                        //try to get the asset restore file
                        var appXmlFileInfo = new FileInfo(instrument.AppCatalogFile);
                        if (appXmlFileInfo.Name.Contains(instrument.Asset))
                            restoreFilePath = appXmlFileInfo.DirectoryName + "/" + restoreFileName;
                    }

                    // This search runs even when an earlier candidate exists, and the first asset
                    // folder whose header lists the file overrides it.
                    var foundDir = Directory.GetDirectories(instrument.AssetsPath);
                    for (int i = 0; i < foundDir.Length; i++)
                    {
                        var hdrFilePath = foundDir[i] + "/Assets.hdr";
                        if (File.Exists(hdrFilePath))
                        {
                            var srwzFile = AssetsHdrAndFilesHandler.findFile(restoreFileName, hdrFilePath);
                            if (!string.IsNullOrEmpty(srwzFile))
                            {
                                restoreFilePath = foundDir[i] + "/" + restoreFileName;
                                break;
                            }
                        }
                    }
                }
            }
        }
#endif

        #endregion
    }
}
