/*
 * Reads, writes and stores instrument configuration files, whose content begins with five 16-byte
 * text fields (instrument name, firmware, hardware code, program, approval), followed by
 * name/value records and a CRC. Loading accepts a zip archive or a plain file, reads the identity
 * header, matches it against ApplicationModel.Instance.InstrumentList, clones the match, fills its
 * parameters and then applies any custom tab data found beside the file. Exporting writes the conf
 * and the custom tab data into Paths.TempBackup and zips that directory, so an exported archive
 * unpacks to the same layout that loading expects. Saving goes through the ConfigurationsDao and,
 * on success, calls ResetParameterChanges. Paths.TempBackup is scratch space shared by loading and
 * exporting, and each of them clears it before use.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Runtime.Serialization;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Services.Data;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Services;
using System.IO.Compression;
using InstrumentManager.Helpers;
using InstrumentManager.ProfileDb;
using Serilog;
using InstrumentManager.Properties;

namespace InstrumentManager.Configurations
{
    public class ConfigurationsHelper
    {
        /// <summary>
        /// Used only by SaveConfiguration; ExportConfiguration calls the static
        /// ConfigurationsDao.SaveConfigurationFiles instead.
        /// </summary>
        private readonly ConfigurationsDao configurationsDao;


        public ConfigurationsHelper(ConfigurationsDao configurationsDao)
        {
            this.configurationsDao = configurationsDao;
        }


        /// <summary>
        /// Returns a configured clone of a known instrument, or null after a message has been shown
        /// when the file cannot be identified, matches no instrument, or any step throws.
        /// </summary>
        public async Task<Instrument?> LoadInstrumentFromLocalConfiguration(string confFullPath)
        {
            try
            {
                // Any exception in this block, whether from opening a non-zip file or from finding
                // no usable entry, leaves confFullPath unchanged, so the file is then read as a
                // plain conf.
                try
                {
                    using var uncompressedConfs = ZipFile.Open(confFullPath, ZipArchiveMode.Read);
                    // The directory is cleared first because extracting without overwrite throws
                    // if an entry's file already exists.
                    Backup.ClearBackupDirectory();
                    uncompressedConfs.ExtractToDirectory(Paths.TempBackup);
                    // The conf is taken to be the first extracted file that is not the custom tab
                    // file; the custom tab file is found again later from this path.
                    var firstFile = Directory.GetFiles(Paths.TempBackup).First(f => !f.Contains(DataFiles.CustomTabFileName));
                    confFullPath = firstFile;
                }
                catch (Exception)
                {
                //This conf is not zipped
                }
                // Null here means the file was empty or its version field would not parse.
                var identity = GetIdentityFromConfigurationFile(confFullPath);

                if (identity != null)
                {
                    // Every condition must hold: same name, hardware code listed, program listed,
                    // an approval with the same code, and firmware within the inclusive range, for
                    // example 2.1 matches From 2.0 and To 2.5 but 2.6 does not.
                    Instrument? inst = ApplicationModel.Instance.InstrumentList.FirstOrDefault(x => x.Name == identity.InstrumentName && x.HwCodes.Where(p => p.Code == identity.HwCode).Any() && x.Programs.Contains(identity.Program) && x.FirmwareFrom <= identity.FirmwareVersion && x.FirmwareTo >= identity.FirmwareVersion && x.Approvals.Select(p => p.Code).Contains(identity.Legal));

                    if (inst == null)
                    {
                        IMUtilities.ShowMessage(string.Format(Warnings.E027, identity.InstrumentName, identity.FirmwareVersion, identity.HwCode, identity.Program, identity.Legal));
                        return null;
                    }
                    
                    // These selections are set on the clone, because Clone does not copy them.
                    inst = inst.Clone();
                    inst.SelectedFwVersion = identity.FirmwareVersion;
                    inst.SelectedHwCode = inst.HwCodes.FirstOrDefault(p => p.Code == identity.HwCode);
                    inst.SelectedProgram = identity.Program;
                    
                    // The tags are read from the conf itself (the extracted one for an archive),
                    // and the selected options below are derived from them.
                    inst.LocalConfigurationTags = Helpers.Parser.LoadTagsFromFile(confFullPath);

                    inst.SelectedApproval = Models.Constants.Collections.ExistingApprovalStates.FirstOrDefault(p => p.Code == identity.Legal);
                    inst.SelectedOpzs = Helpers.Parser.GetSelectedOptions(inst, inst.LocalConfigurationTags);
                    await new Helpers.Parser().PopulateParameters(inst);

                    // The custom tab data goes to the tabs PopulateParameters has just made, and before
                    // TempBackup is deleted, because for an archive the custom tab file sits beside the
                    // extracted conf there.
                    LoadCustomTabConfiguration(inst, confFullPath);
                    if (Directory.Exists(Paths.TempBackup))
                        Directory.Delete(Paths.TempBackup, true);

                    return inst;
                }

                IMUtilities.ShowMessageError(Warnings.E026);
            }
            catch (Exception ex)
            {
                IMUtilities.ShowMessageException(ex, null);
            }
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static FileIdentity? GetIdentityFromConfigurationFile(string filePath)
        {
            Version version;
            byte[] fileBytes = File.ReadAllBytes(filePath);

            if (fileBytes is null || !fileBytes.Any())
                return null;

            // A leading "v" is removed before parsing, so "v1.2.3" and "1.2.3" give the same
            // version; an unparsable version returns null instead of throwing.
            if (!Version.TryParse(Encoding.Default.GetString(fileBytes.Skip(16).Take(16).ToArray()).Replace("v", string.Empty), out version))
                return null;

            return new FileIdentity
            {
                InstrumentName = Encoding.Default.GetString(fileBytes.Skip(0).Take(16).ToArray()).TrimEnd(),
                FirmwareVersion = version,
                HwCode = int.Parse(Encoding.Default.GetString(fileBytes.Skip(32).Take(16).ToArray()).Replace("v", string.Empty)),
                Program = int.Parse(Encoding.Default.GetString(fileBytes.Skip(48).Take(16).ToArray()).Replace(" ", string.Empty)),
                Legal = Encoding.Default.GetString(fileBytes.Skip(64).Take(16).ToArray()).Replace(" ", string.Empty),
            };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadCustomTabConfiguration(Instrument inst, string confFullPath)
        {
            var filePath = confFullPath.Replace(DataFiles.ConfExtension, DataFiles.CustomTabFileName);

            if (File.Exists(filePath))
            {
                FileStream fs = new FileStream(filePath, FileMode.Open);
                CustomDataStore? store = null;

                fs.Position = 0;
                try
                {
                    // The current format is a whole CustomDataStore; if it does not deserialize,
                    // the same stream is retried against the older single-record formats.
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas());
                    store = (CustomDataStore)new DataContractSerializer(typeof(CustomDataStore)).ReadObject(reader, true);

                    reader.Close();
                }
                catch
                {
                    store = LoadCustomTabConfigurationOldVersion(fs);
                }

                fs.Close();

                // Null means neither the current nor an older format could be read, and the tabs
                // keep the values PopulateParameters gave them.
                if (store == null)
                    return;

                // For each stored record, the exact runtime type selects a pair from
                // CustomDataStore.ServicesDataTypes, and the record is given to every shown tab
                // whose custom interface is the pair's second type or derives from it, so one
                // record can reach several tabs.
                var dataTypes = store.ServiceDatas.GetEnumerator();
                (Type, Type) typeEnumerate;
                IEnumerable<Tab> serviceParameters;
                while (dataTypes.MoveNext())
                {
                    typeEnumerate = CustomDataStore.ServicesDataTypes.FirstOrDefault(p => p.Item1 == dataTypes.Current.GetType());
                    serviceParameters = inst.Tabs.Where(p => p.CustomUploadInterface != null && p.ShouldBeShown);
                    if (serviceParameters != null)
                    {
                        Tab? tab;
                        var parameterEnumerate = serviceParameters.GetEnumerator();
                        while (parameterEnumerate.MoveNext())
                        {
                            tab = parameterEnumerate.Current;

                            if (tab is not null)
                            {
                                if (tab.CustomUploadInterface != null && (tab.CustomUploadInterface.GetType().IsSubclassOf(typeEnumerate.Item2) || tab.CustomUploadInterface.GetType().Equals(typeEnumerate.Item2)))
                                {
                                    var ser = (tab.CustomUploadInterface as ICustomTabParameters);

                                    if (ser != null)
                                    {
                                        ser.GetParameters();
                                        ser.SetParametersValue(dataTypes.Current);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries FormulasData, then SetpointsData, and wraps the first record that deserializes in
        /// a one-item store; null if neither does.
        /// </summary>
        private CustomDataStore? LoadCustomTabConfigurationOldVersion(FileStream fs)
        {
            List<Type> variousProtocols = new List<Type>();
            variousProtocols.Add(typeof(FormulasData));
            variousProtocols.Add(typeof(SetpointsData));

            foreach (Type protocol in variousProtocols)
            {
                try
                {
                    // Each try reads the file from its start again.
                    fs.Position = 0;
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas());
                    IServiceData service = (IServiceData)new DataContractSerializer(protocol).ReadObject(reader, true);
                    CustomDataStore store = new CustomDataStore(new List<IServiceData>() { service });
                    reader.Close();
                    return store;
                }
                catch
                { }
            }

            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ExportConfiguration(Instrument instrument, string filePath)
        {
            try
            {
                Backup.ClearBackupDirectory();
                byte[] fileContent = GenerateConfFile(instrument);
                List<IServiceData> customProtocols = GetCustomData(instrument);
                // The conf inside the archive takes the name of the target file, so the custom tab
                // file name can be derived from it again on loading.
                ConfigurationsDao.SaveConfigurationFiles(Path.Combine(Paths.TempBackup, Path.GetFileName(filePath)), fileContent, customProtocols);
                ZipFile.CreateFromDirectory(Paths.TempBackup, filePath, CompressionLevel.Fastest, false);
                Directory.Delete(Paths.TempBackup, true);
            }
            catch (Exception ex)
            {
                Log.ForContext<ConfigurationsHelper>().Error(ex, Logger.ExceptionMessage);
                return false;
            }
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Configuration? SaveConfiguration(Instrument instrument, Configuration configuration, long confProfileId)
        {
            // Only a new record uses this name; "hh" is the 12-hour clock, so a save at 14:05:09
            // writes 020509 as the time part.
            var confName = instrument.Name + "_" + DateTime.Now.ToString("yyyyMMdd_hhmmss") + DataFiles.ConfExtension;

            InstrumentManager.ProfileDb.Configurations? confDb;
            // An existing record keeps its FilePath, so saving it again overwrites the same file
            // instead of adding a new one.
            if (configuration.DBConf != null)
                confDb = configuration.DBConf;
            else
                confDb = new InstrumentManager.ProfileDb.Configurations {
                    ProfileId = confProfileId,
                    Name = configuration.ConfName,
                    Instrument = instrument.Name,
                    HWCode = instrument.SelectedHwCode.Code,
                    FW = instrument.SelectedFirmware,
                    Program = instrument.SelectedProgram.ToString(),
                    Legal = instrument.SelectedApproval.Code,
                    Added = DateTime.Now,
                    LastEdit = DateTime.Now,
                    FilePath = confName,
                    Notes = configuration.ConfNotes,
                };

            var currentConfigPath = Path.Combine(Paths.ConfigFiles, confDb.FilePath);

            byte[] configFile = GenerateConfFile(instrument);
            List<IServiceData> customProtocols = GetCustomData(instrument);
            // Change tracking is reset only after the DAO reports success; the returned
            // Configuration gets a null profile if no profile has confProfileId.
            if (configurationsDao.AddNewOrOverwriteConfiguration(currentConfigPath, confDb, configFile, customProtocols))
            {
                ResetParameterChanges(instrument);
                return new Configuration(confDb, ApplicationModel.Instance.MProfiles.FirstOrDefault(p => p.ProfileId == confProfileId));
            }

            return null;
        }

        /// <summary>
        /// Calls SaveParameter on every parameter of the instrument and SaveParameters on each
        /// custom interface of a shown tab; hidden tabs are left as they are.
        /// </summary>
        public static void ResetParameterChanges(Instrument instrument)
        {
            foreach (var parameter in ParameterHelper.GetParameterListFromInstrument(instrument))
                parameter.SaveParameter();

            ICustomTabParameters? customIntf;
            foreach (var tab in instrument.Tabs)
                if (tab.ShouldBeShown)
                {
                    customIntf = tab.CustomUploadInterface as ICustomTabParameters;
                    if (customIntf != null)
                    {
                        customIntf.SaveParameters();
                    }
                }
        }

        /// <summary>
        /// Collects one record per shown tab with a custom interface, skipping tabs whose
        /// GetParametersValue returns null; this is the list written beside the conf on export and
        /// save.
        /// </summary>
        private List<IServiceData> GetCustomData(Instrument instrument)
        {
            ICustomTabParameters? custom;
            var customProtocols = new List<IServiceData>();

            foreach (Tab tab in instrument.Tabs.Where(p => p.CustomUploadInterface != null && p.ShouldBeShown))
            {
                custom = tab?.CustomUploadInterface as ICustomTabParameters;
                if (custom?.GetParametersValue() != null)
                    customProtocols.Add(custom.GetParametersValue());
            }

            return customProtocols;
        }

        /// <summary>
        /// Each header field is padded with spaces to 16 characters but not cut, for example "ABC"
        /// becomes "ABC" plus 13 spaces; a longer value, or characters taking more than one byte in
        /// Encoding.Default, would move every later field off the offsets
        /// GetIdentityFromConfigurationFile reads.
        /// </summary>
        public byte[] GenerateConfFile(Instrument instrument)
        {
            List<byte> conf = new List<byte>();

            conf.AddRange(Encoding.Default.GetBytes(instrument.Name.PadRight(16)));
            conf.AddRange(Encoding.Default.GetBytes(instrument.SelectedFirmware.PadRight(16)));
            conf.AddRange(Encoding.Default.GetBytes(instrument.SelectedHwCode.Code.ToString().PadRight(16)));
            conf.AddRange(Encoding.Default.GetBytes(instrument.SelectedProgram.ToString().PadRight(16)));
            conf.AddRange(Encoding.Default.GetBytes(instrument.SelectedApproval.Code.PadRight(16)));

            // Each record is a 4-character name followed directly by its value bytes in the
            // machine's byte order, the 8 bytes Parser.LoadTagsFromFile reads; other names are
            // not written.
            foreach (Parameter ch in instrument.ParametersList.Where(p => p.Name.Length == 4))
            {
                conf.AddRange(Encoding.Default.GetBytes(ch.Name));
                conf.AddRange(BitConverter.GetBytes(ch.CurrentIntValue));
            }
            // The CRC is computed over the header and records and added through the list passed by
            // ref before the array is returned.
            Helpers.Parser.AddCrcToConf(ref conf, true);

            return conf.ToArray();
        }
    }
}
