/*
 * Holds metadata for a saved configuration, built either empty or from a database record plus its
 * profile. The record constructor copies the record's fields, then finds a matching instrument in
 * the application's instrument list and clones it. It sets the selected hardware code, approval,
 * program and firmware version on that clone from the record. The full file path joins a fixed
 * configuration folder with the stored file name.
 */
using InstrumentManager.Ext;
using System;
using System.IO;
using System.Linq;

namespace InstrumentManager.Models
{
    /// <summary>
    /// Class that holds the configuration metadata
    /// </summary>
    public class Configuration
    {
        #region Properties

        public long ConfId { get; set; }
        public string ConfName { get; set; }
        public string ConfNotes { get; set; }
        public string ConfNotesBraced => ConfNotes?.Parenthesed();
        public DateTime ConfAdded { get; set; }
        public DateTime ConfLastEdit { get; set; }
        public string ConfFileName { get; set; }
        /// <summary>
        /// Path.Combine throws while ConfFileName is null, as after the empty constructor.
        /// </summary>
        public string ConfFullPath => Path.Combine(Constants.Paths.ConfigFiles, ConfFileName);
        public Instrument ConfInstrument { get; set; }
        public Profile ConfProfile { get; set; }

        /// <summary>
        /// Database stored configuration
        /// </summary>
        public ProfileDb.Configurations DBConf { get; private set; }
        #endregion

        /// <summary>
        /// Make configuration instance out of DB configuration
        /// </summary>
        /// <param name="conf"></param>
        /// <param name="profile"></param>
        public Configuration(ProfileDb.Configurations conf, Profile profile)
        {
            DBConf = conf;
            ConfId = conf.Id;
            ConfName = conf.Name;
            ConfNotes = conf.Notes;
            ConfAdded = conf.Added;
            ConfLastEdit = conf.LastEdit;
            // Takes the first instrument whose name matches, whose inclusive firmware range holds
            // the stored FW, and whose hardware codes include the stored code; Version.Parse
            // throws on a malformed FW.
            ConfInstrument = ApplicationModel.Instance.InstrumentList.FirstOrDefault(p => Equals(p.Name, conf.Instrument) && p.FirmwareFrom <= Version.Parse(conf.FW) && Version.Parse(conf.FW) <= p.FirmwareTo && p.HwCodes.Select(x => x.Code).ToList().Contains((int)conf.HWCode))?.Clone();
            // With no match, ConfInstrument stays null and the selections below are skipped.
            if (ConfInstrument != null)
            {
                ConfInstrument.SelectedHwCode = ConfInstrument.HwCodes.FirstOrDefault(p => p.Code == conf.HWCode);
                ConfInstrument.SelectedApproval = Constants.Collections.ExistingApprovalStates.FirstOrDefault(p => Equals(p.Code, conf.Legal));
                // int.Parse throws if the stored Program text is not an integer.
                ConfInstrument.SelectedProgram = int.Parse(conf.Program);
                ConfInstrument.SelectedFwVersion = Version.Parse(conf.FW);
            }
            ConfFileName = conf.FilePath;
            ConfProfile = profile;
        }

        public Configuration()
        {
        }
    }
}
