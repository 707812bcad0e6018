/*
 * Keeps a database-backed list of configuration records in step with the files on disk that belong
 * to each. RetrieveConfigurations reads every record, keeps those whose file still exists and
 * pairs each with its profile, removes the rest, and publishes the result through
 * LoadedConfigurations, whose setter raises ConfigurationsUpdated. Saving writes the standard
 * bytes and a companion custom-data file before the record is inserted or timestamped; deleting
 * removes the record first and then both files. The profile and instrument lists are rebuilt from
 * LoadedConfigurations on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.ProfileDb;
using InstrumentManager.Properties;
using InstrumentManager.Services.Data;
using MoreLinq;
using Serilog;
using Paths = InstrumentManager.Models.Constants.Paths;

namespace InstrumentManager.Configurations
{
    /// <summary>
    /// A data access class for configurations
    /// </summary>
    public class ConfigurationsDao
    {
        /// <summary>
        /// Raised only when LoadedConfigurations is assigned, not when items inside the collection
        /// are added or removed.
        /// </summary>
        public event EventHandler ConfigurationsUpdated;

        private ObservableCollection<Models.Configuration> loadedConfigurations;

        /// <summary>
        /// The configurations loaded from the database
        /// </summary>
        public ObservableCollection<Models.Configuration> LoadedConfigurations
        {
            get => loadedConfigurations;
            set
            {
                loadedConfigurations = value;
                // Fires even when the same collection is assigned again, so listeners should
                // re-read the whole list rather than compare references.
                ConfigurationsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The collection of distinct profiles from the configurations
        /// </summary>
        public ObservableCollection<Profile> MConfsProfiles => new ObservableCollection<Profile>(
            LoadedConfigurations.Select(p => p.ConfProfile).Distinct());

        /// <summary>
        /// The collection of distinct instruments from the configurations
        /// </summary>
        public ObservableCollection<Instrument> MConfsInstruments => new ObservableCollection<Instrument>(
            LoadedConfigurations.Select(p => p.ConfInstrument).Where(p => p != null).DistinctBy(p => p.Name));

        /// <summary>
        /// Adds a new configuration to the database or overwrites an existing design configuration 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddNewOrOverwriteConfiguration(string fullPath, ProfileDb.Configurations conf, byte[] standardData, List<IServiceData> customData)
        {
            // Files are written before the database step, so a failure in the context leaves the
            // new files on disk while the method logs and returns false.
            try
            {
                SaveConfigurationFiles(fullPath, standardData, customData);

                using (var context = new ProfileContext())
                {
                    // An Id of 0 marks a new record, which is added and stamped directly;
                    // otherwise the stored row with that Id is fetched and stamped, and if no such
                    // row exists the null result throws and the method returns false.
                    if (conf.Id == 0)
                        context.Configurations.Add(conf);

                    // mark as last updated
                    (conf.Id == 0 ? conf : context.Configurations.FirstOrDefault(p => p.Id == conf.Id)).LastEdit = DateTime.Now;

                    context.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Log.ForContext<ConfigurationsDao>().Error(e, Strings.E003);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the standard configuration data and the custom configuration data to their files
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveConfigurationFiles(string fullPath, byte[] standardData, List<IServiceData> customData)
        {
            // Overwrites any existing file at fullPath with the standard data.
            File.WriteAllBytes(fullPath, standardData);

            // check/compose destination path
            string destPath = fullPath.Replace(Strings.CFG, Paths.McConfDatasExt);
            // The companion path is fullPath with the CFG string replaced; an existing file is
            // truncated rather than appended to, so old custom data never survives a save.
            FileStream fs = File.Exists(destPath)
                ? new FileStream(destPath, FileMode.Truncate, FileAccess.Write)
                : new FileStream(destPath, FileMode.Create, FileAccess.Write);

            try
            {
                // With an empty list nothing is serialized and the companion file is left at zero
                // length.
                if (customData.Count > 0)
                {
                    CustomDataStore serializableCustomData = new CustomDataStore(customData);
                    var serializer = new System.Runtime.Serialization.DataContractSerializer(serializableCustomData.GetType());
                    serializer.WriteObject(fs, serializableCustomData);
                }
            }
            finally
            {
                // Closes the stream even if serialization throws; the exception still reaches the
                // caller, where AddNewOrOverwriteConfiguration turns it into false.
                fs.Close();
            }
        }

        /// <summary>
        /// Deletes the configuration from the database
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DeleteConfiguration(long confId)
        {
            try
            {
                using (var context = new ProfileContext())
                {
                    // An unknown id changes nothing and the method still returns true.
                    var itemToRemove = context.Configurations.FirstOrDefault(conf => conf.Id == confId);
                    if (itemToRemove != null)
                    {
                        context.Configurations.Remove(itemToRemove);
                        // The record is committed as removed before the files are touched, so a
                        // failing file delete returns false although the row is already gone.
                        context.SaveChanges();
                        var filePath = Path.Combine(Paths.ConfigFiles, itemToRemove.FilePath);
                        File.Delete(filePath);

                        // remove custom data file
                        string path = filePath.Replace(Paths.McConfs, Paths.McConfDatasExt);
                        if (File.Exists(path))
                            File.Delete(path);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads configurations from the database and filters them against all profiles then assigns to <see cref="LoadedConfigurations"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RetrieveConfigurations()
        {
            try
            {
                ObservableCollection<Models.Configuration> profileAssignedConfigurations = new ObservableCollection<Models.Configuration>();
                using (var context = new ProfileContext())
                {
                    var failed = 0;
                    // ToList loads all rows first, so removing entities inside the loop does not
                    // alter the query being enumerated.
                    foreach (var conf in context.Configurations.ToList())
                    {
                        var fileExists = File.Exists(Path.Combine(Paths.ConfigFiles, conf.FilePath));
                        if (fileExists)
                        {
                            // The profile is null when no loaded profile has a matching ProfileId;
                            // the configuration is kept anyway.
                            profileAssignedConfigurations.Add(new Models.Configuration(conf, ApplicationModel.Instance.MProfiles.FirstOrDefault(p => p.ProfileId == conf.ProfileId)));
                            continue;
                        }

                        // Rows whose file is missing are removed, but the removals are saved only
                        // once after the loop, together with one warning that reports the count.
                        context.Configurations.Remove(context.Configurations.First(p => p.Id == conf.Id));
                        failed++;
                    }

                    if (failed > 0)
                    {
                        context.SaveChanges();
                        IMUtilities.ShowMessage(string.Format(Warnings.I042, failed), Warnings.I, null, null, null, MessageBoxImage.Exclamation, MessageBoxResult.None);
                    }

                    // Assigning raises ConfigurationsUpdated; if anything above throws, the
                    // previous collection stays in place.
                    LoadedConfigurations = profileAssignedConfigurations;
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so callers get no signal that the list was not
                // refreshed.
                Log.ForContext<ConfigurationsDao>().Error(e, Strings.E002);
            }
        }
    }
}
