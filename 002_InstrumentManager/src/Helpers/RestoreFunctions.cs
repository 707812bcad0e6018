/*
 * Saves an instrument as serialized text in the restore-data folder, optionally with a copy of a
 * firmware binary, and later reads the file back, deletes it, or writes sectors to a device.
 * SaveRestoreData stores the firmware copy's file name inside the instrument before serializing
 * it. DeleteRestoreData reads that name back from the restore file to find and remove the copy.
 * GetRestoreData opens a file dialog when no path is given. UploadIdentity chooses sectors either
 * directly or through the shared parser, converts them to raw sectors and writes them through a
 * SectorsManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using Microsoft.Win32;
using RestoreData;
using Serilog;

namespace InstrumentManager.Helpers
{
    public class RestoreFunctions
    {
        private static readonly ApplicationModel model = ApplicationModel.Instance;
        private static readonly Parser parser = new Parser();

        /// <param name="instrument">Instrument to be serialized and saved</param>
        /// <param name="binaryFilePath">path of the opened fw to be saved along with the instrument if present</param>
        /// <returns>the path of the file to which the restore data was saved or null if not saved</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string SaveRestoreData(Instrument instrument, string binaryFilePath = null)
        {
            var fwLocation = string.Empty;
            var filePath = string.Empty;
            // The hardware code, name and serial number form one stem shared by the restore file
            // and the firmware copy.
            var fileName = string.Format(RestoreData.Resources.BinaryFormat,
                instrument.SelectedHwCode.Code,
                instrument.Name,
                instrument.SerialNumber);

            var saveLocation = Path.Combine(Models.Constants.Paths.RestoreDataFiles,
                fileName + RestoreData.Resources.NitroText);

            if (binaryFilePath != null)
            {
                // The firmware copy keeps its own file name after the stem, so its original name
                // remains visible in the restore folder.
                fwLocation = Path.Combine(Models.Constants.Paths.RestoreDataFiles,
                    fileName + RestoreData.Resources.FWText + Path.GetFileName(binaryFilePath));
                // This is set before serializing, so the saved data carries the copy's name; it
                // changes the passed instrument even if the save then fails.
                instrument.DownloadedSectors.RecoveryFwFileName = Path.GetFileName(fwLocation);
            }

            try
            {
                var serializedData = IMUtilities.Serialize(instrument);

                // The folder is created first so the write does not fail on a missing directory.
                CheckRestoreDirectory();
                File.WriteAllText(saveLocation, serializedData);

                // An existing copy is kept as is; File.Copy without overwrite would throw if the
                // target already existed.
                if (binaryFilePath != null && !File.Exists(fwLocation))
                {
                    File.Copy(binaryFilePath, fwLocation);
                }

                filePath = saveLocation;
            }
            catch (Exception ex)
            {
                // Any failure in serializing, writing or copying returns null, though the text
                // file may already be written when only the copy fails.
                Log.ForContext<RestoreFunctions>().Error(RestoreData.Resources.SaveFailed + ex.Message);
                return null;
            }

            return filePath;
        }

        /// <summary>
        /// open restore file, deserialize the obj and return it
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Instrument GetRestoreData(string filePath = null)
        {
            if (filePath == null)
            {
                var d = new OpenFileDialog() { RestoreDirectory = true, Title = Messages.Open, DefaultExt = RestoreData.Resources.NitroText, Filter = RestoreData.Resources.FileDialogFilter, Multiselect = false };
                var t= d.ShowDialog();
                if (t == false)
                {
                    return null;
                }

                filePath = d.FileName;
            }

            string data;
            try
            {
                // A read failure shows E050; a file whose content does not deserialize to an
                // Instrument shows E026 below.
                data = File.ReadAllText(filePath);
            }
            catch (Exception)
            {
                IMUtilities.ShowMessageError(Warnings.E050);
                return null;
            }

            if (IMUtilities.Deserialize(data, typeof(Instrument)) is Instrument restore)
            {
                return restore;
            }

            IMUtilities.ShowMessageError(Warnings.E026);
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteRestoreData(string restoreFilePath)
        {
            // A null or missing path does nothing.
            if (restoreFilePath != null && File.Exists(restoreFilePath))
            {
                try
                {
                    var instrumentData = IMUtilities.Deserialize(File.ReadAllText(restoreFilePath), typeof(Instrument)) as
                        Instrument;

                    var restoreDirectory = Path.GetDirectoryName(restoreFilePath);
                    // If the content is not an Instrument, neither file is deleted.
                    if (instrumentData != null)
                    {
                        // GetFileName drops any directory from the stored name, so the copy is
                        // looked for beside the restore file.
                        var fileToDelete = Path.Combine(restoreDirectory, Path.GetFileName(instrumentData.DownloadedSectors.RecoveryFwFileName));
                        if (File.Exists(fileToDelete))
                        {
                            File.Delete(fileToDelete);
                        }

                        File.Delete(restoreFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Log.ForContext<RestoreFunctions>().Error("Error while deleting restoreDate along with the file", ex);
                }
            }

            return;
        }

        public static async Task<ModbusError> UploadIdentity(Instrument oldInstrument, bool migrate,
            SectorsManager sectorsManager = null)
        {
            // This overload uses the currently opened instrument as the new instrument.
            return await UploadIdentity(model.OpenedInstrument, oldInstrument, migrate, sectorsManager);
        }

            public static async Task<ModbusError> UploadIdentity(Instrument newInstrument, Instrument oldInstrument,
            bool migrate, SectorsManager sectorsManager = null)
        {
            ModbusError error;

            List<Sector> sectors = null;

            // When migrating, all of the new instrument's downloaded sectors are uploaded
            // unchanged. Otherwise the parser compares the old and new sector lists, using the old
            // instrument's hardware code, firmware version and legacy flag.
            if (migrate)
            {
                sectors = newInstrument.DownloadedSectors.Sectors;
            }
            else
            {
                sectors = await parser.GetSectorToUpload(newInstrument, oldInstrument.DownloadedSectors.Sectors,
                    newInstrument.DownloadedSectors.Sectors, oldInstrument.SelectedHwCode,
                    oldInstrument.SelectedFwVersion, oldInstrument.IsLegacy);
            }

            // No sectors means nothing is written to the device; the user sees E058 and
            // InternalError is returned.
            if (sectors == null)
            {
                IMUtilities.ShowMessageError(Warnings.E058);
                return ModbusError.InternalError;
            }

            var rawSectors = parser.GenerateRawSectors(sectors);

            // Callers may pass their own manager; otherwise a new one is created for this single
            // write.
            if (sectorsManager == null)
            {
                sectorsManager = new SectorsManager();
            }

            error = await sectorsManager.WriteFullMemoryAsync(newInstrument, rawSectors);

            return error;
        }

        public static void CheckRestoreDirectory()
        {
            // Used before each save, so a deleted restore folder is recreated on demand.
            if (!Directory.Exists(Models.Constants.Paths.RestoreDataFiles))
            {
                Directory.CreateDirectory(Models.Constants.Paths.RestoreDataFiles);
            }
        }
    }
}
