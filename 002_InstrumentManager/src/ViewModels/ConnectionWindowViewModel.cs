/*
 * Runs a scan of serial ports for Modbus identities and exposes its state to a bound view.
 * SearchForSerialIdentities clears the shared ScannedIdentities collection and sets the busy flag.
 * It then passes the collection and a progress reporter to ModbusHelper and reads the results back
 * from that same collection. Afterwards it logs the results, clears the busy flag and selects the
 * result automatically when exactly one was found. HiddenColumns hides the device index column
 * during a scan and empties after it.
 */
using InstrumentManager.Models;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using InstrumentManager.Helpers;
using InstrumentManager.Properties;
using InstrumentManager.Ext;

namespace InstrumentManager.ViewModels
{
    public class ConnectionWindowViewModel : ObservableObject
    {

        /// <summary>
        /// Reads through to the application-wide singleton and raises no change notification here,
        /// so a view sees a new value only when it reads the property again.
        /// </summary>
        public bool IsConfigurationActive => ApplicationModel.Instance.IsConfigurationActive;


        ModbusHelper modbusHelper;


        #region props

        ObservableCollection<ModbusIdentity> scannedIdentities;
        public ObservableCollection<ModbusIdentity> ScannedIdentities
        {
            get => scannedIdentities;
            set
            {
                scannedIdentities = value;

                OnPropertyChanged(nameof(ScannedIdentities));
            }
        }

        ModbusIdentity selectedIdentity;
        public ModbusIdentity SelectedIdentity
        {
            get => selectedIdentity;
            set
            {
                selectedIdentity = value;

                OnPropertyChanged(nameof(SelectedIdentity));
            }
        }

        /// <summary>
        /// Starts with the device index column hidden, matching the list the scan method sets
        /// before each scan.
        /// </summary>
        IEnumerable<string> _hiddenColumns = new List<string> { Constants.DeviceIndex };

        public IEnumerable<string> HiddenColumns
        {
            get => _hiddenColumns;
            set
            {
                // This is a reference comparison, so assigning a new list object raises the
                // notification even when its contents are equal.
                if (value != _hiddenColumns)
                {
                    _hiddenColumns = value;

                    OnPropertyChanged("HiddenColumns");
                }
            }
        }



        bool isTransferring;
        public bool IsTransferring
        {
            get => isTransferring;
            set
            {
                isTransferring = value;

                OnPropertyChanged(nameof(IsTransferring));
            }
        }


        double currentProgress;
        public double CurrentProgress
        {
            get => currentProgress;
            set
            {
                currentProgress = value;

                OnPropertyChanged(nameof(CurrentProgress));
            }
        }

        double currentMinorProgress;
        public double CurrentMinorProgress
        {
            get => currentMinorProgress;
            set
            {
                currentMinorProgress = value;

                OnPropertyChanged(nameof(CurrentMinorProgress));
            }
        }

        bool searchingForIdentities;
        public bool SearchingForIdentities
        {
            get => searchingForIdentities;
            set
            {
                // Leaving the searching state resets the busy message to the scan text, so a
                // message set during a search does not carry over to the next one.
                if (!value)
                    ConnectionWindowBusyMessage = Messages.BusyScanPorts;

                searchingForIdentities = value;

                OnPropertyChanged(nameof(SearchingForIdentities));
            }
        }

        string connectionWindowBusyMessage = Messages.BusyScanPorts;

        public string ConnectionWindowBusyMessage { get => connectionWindowBusyMessage; set { connectionWindowBusyMessage = value; OnPropertyChanged(nameof(ConnectionWindowBusyMessage)); } }
        #endregion
        public ConnectionWindowViewModel()
        {
            // The scan clears and refills this one instance rather than replacing it, so bindings
            // to it stay attached.
            ScannedIdentities = new ObservableCollection<ModbusIdentity>();

            modbusHelper = new ModbusHelper();

        }

        public async Task SearchForSerialIdentities()
        {

            HiddenColumns = new List<string> { Constants.DeviceIndex };


            ScannedIdentities.Clear();

            SearchingForIdentities = true;

            // Progress<double> captures the synchronization context at creation, so when created
            // on the UI thread the handler updates CurrentProgress on that thread.
            var progress = new Progress<double>();

            progress.ProgressChanged += (o, e) => { CurrentProgress = e; };

            bool result = await modbusHelper.SearchForSerialIdentities(ScannedIdentities, progress);

            Log.ForContext<ConnectionHelper>().Information("Scanned identity {@Result}", ScannedIdentities);

            SearchingForIdentities = false;

            // The selection is made only when the result is unambiguous. With zero or several
            // matches, SelectedIdentity keeps its previous value.
            if (ScannedIdentities.Count == 1)
                SelectedIdentity = ScannedIdentities.First();

            HiddenColumns = new List<string>();
        }

    }
}
