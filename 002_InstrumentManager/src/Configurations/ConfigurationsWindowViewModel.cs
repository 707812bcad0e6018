/*
 * Exposes the configuration collections of the shared DAO taken from ApplicationModel.Instance,
 * and wraps deleting and reloading configurations. The collection properties read straight through
 * to that DAO, so the view sees whatever its last retrieval produced. Both actions retrieve the
 * configurations again and then raise a property change.
 */
using InstrumentManager.Ext;
using InstrumentManager.Models;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace InstrumentManager.Configurations
{
    public class ConfigurationsWindowViewModel : ObservableObject
    {
        private readonly ConfigurationsDao configurationsDao;

        public bool ShowRowButtons { get; set; }

        public Configuration SelectedConfiguration { get; set; }

        public ObservableCollection<Configuration> LoadedConfigurations => configurationsDao.LoadedConfigurations;

        public ObservableCollection<Profile> MConfsProfiles => configurationsDao.MConfsProfiles;

        public ObservableCollection<Instrument> MConfsInstruments => configurationsDao.MConfsInstruments;

        public ConfigurationsWindowViewModel()
        {
            this.configurationsDao = ApplicationModel.Instance.configurationsDao;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteConfiguration()
        {
            // SelectedConfiguration must be set before this is called. The list is retrieved again
            // only after the delete call returns.
            configurationsDao.DeleteConfiguration(SelectedConfiguration.ConfId);

            configurationsDao.RetrieveConfigurations();
            OnPropertyChanged(Module.rj<string>(-1649866724));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadConfigurations()
        {
            configurationsDao.RetrieveConfigurations();
            OnPropertyChanged(Module.ri<string>(-1509069384));
        }
    }

}
