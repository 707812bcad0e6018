/*
 * View model for a dialog that scans serial ports for Modbus device identities, then either lets
 * the user pick one or runs a firmware update on the picked one. Refresh fills the bound
 * ScannedIdentities collection through the instance ModbusHelper while SearchingForIdentities is
 * true. StartFirmwareProcedure turns the selected identity into an Instrument, opens its serial
 * port on that helper, asks which firmware file to use, shows a modal update window, and then
 * closes the port. Mode is set in the constructor and decides the dialog title and which columns
 * are hidden.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.Windows;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static InstrumentManager.Windows.SelectConnectWindow;
using static System.Windows.MessageBoxButton;
using static System.Windows.MessageBoxImage;
using static System.Windows.MessageBoxResult;

namespace InstrumentManager.ViewModels
{
    public class SelectConnectViewModel : ObservableObject
    {
        readonly ModbusHelper modbusHelper = new ModbusHelper();
        /// <summary>
        /// Names of ModbusIdentity properties the view should hide. In Select mode the constructor
        /// adds the higher firmware file column.
        /// </summary>
        List<string> hiddenColumns = new List<string>();
        public List<string> HiddenColumns
        {
            get { return hiddenColumns; }
            set
            {
                hiddenColumns = value;
                OnPropertyChanged(nameof(HiddenColumns));
            }
        }
        #region Properties

        private ModbusIdentity selectedIdentity;
        public ModbusIdentity SelectedIdentity
        {
            get => selectedIdentity;
            set
            {
                selectedIdentity = value;
                OnPropertyChanged(nameof(SelectedIdentity));
            }
        }

        private ObservableCollection<ModbusIdentity> scannedIdentities;
        public ObservableCollection<ModbusIdentity> ScannedIdentities
        {
            get => scannedIdentities;
            set
            {
                scannedIdentities = value;
                OnPropertyChanged(nameof(ScannedIdentities));
            }
        }

        private bool searchingForIdentities;
        public bool SearchingForIdentities
        {
            get => searchingForIdentities;
            set
            {
                searchingForIdentities = value;
                // Raises a change for ButtonRefreshEnabled rather than for this property, so that
                // a binding to the refresh button's enabled state is re-evaluated whenever a scan
                // starts or ends.
                OnPropertyChanged("ButtonRefreshEnabled");
            }
        }
        #endregion

        private readonly System.Windows.Window parentWindow;

        #region Constructors
        public SelectConnectViewModel(Modes mode, System.Windows.Window parentWindow)
        {
            ScannedIdentities = new ObservableCollection<ModbusIdentity>();

            this.Mode = mode;
            this.parentWindow = parentWindow;
            if (mode == Modes.Select)
                HiddenColumns.Add(nameof(ModbusIdentity.HigherFirmwareFile));
        }
        #endregion
        #region Calculated properties
        public string DialogTitle => IsModeFirmware ? Messages.FWUpdate : Messages.SelectInstrument;
        public Modes Mode { get; set; }
        public bool IsModeFirmware => Mode == Modes.Firmware;
        public bool IsModeSelect => Mode == Modes.Select;
        #endregion
        #region Funcs
        public async Task Refresh()
        {
            SearchingForIdentities = true;
            // The collection is cleared in place rather than replaced. The helper then adds
            // results to the same instance the view is already bound to.
            ScannedIdentities.Clear();
            #region whole list of identities
            await modbusHelper.SearchForSerialIdentities(ScannedIdentities);
            #endregion
            SearchingForIdentities = false;
        }
        public Instrument GetInstrument()
        {
            var instrument = IMUtilities.GetInstrumentFromIdentity(SelectedIdentity);
            // Returns null when the identity fails the firmware-update check.
            // StartFirmwareProcedure treats null as a reason to abort.
            if (!ConnectionHelper.CheckIdentity(instrument, ConnectionHelper.CheckMode.FirmwareUpdate))
                return null;
            return instrument;
        }
        public async Task<bool> StartFirmwareProcedure()
        {
            if (SelectedIdentity == null)
                return false;
            var instrument = GetInstrument();
            if (instrument == null)
                return false;
            #region open serial port
            // The port stays open from here on, so every exit after this point closes it again.
            // Both the prompt's cancel branch and the end of the update do so.
            if (!await modbusHelper.Open(instrument.Serialport))
                return false;
            #endregion
            #region Get higher firmware file
            string filePath = null;
            // When no higher firmware file is known, no prompt is shown and filePath stays null.
            // For example, a No answer passes the known file to the update window. A Yes answer
            // leaves filePath null. Any other answer closes the port and returns false.
            if (SelectedIdentity.HigherFirmwareFile != null)
            {
                var msgResult = IMUtilities.ShowMessage(string.Format(Messages.FWUpdateMess, SelectedIdentity.HigherFirmwareVersion),
                    Messages.FWUpdate, Messages.Browse, SelectedIdentity.HigherFirmwareVersion);
                if (msgResult == No)
                    filePath = SelectedIdentity.HigherFirmwareFile;
                else if (msgResult != Yes)
                {
                    await ModbusHelper.ClosePort(instrument.Serialport);
                    return false;
                }
            }
            #endregion

            #region FW Update procedure
            var fwUpdateWindow = new FWUpdateWindow(instrument, filePath);
            fwUpdateWindow.Owner = parentWindow;
            // ShowDialog blocks until the update window closes. The port is then closed whatever
            // the update result was.
            fwUpdateWindow.ShowDialog();
            await ModbusHelper.ClosePort(instrument.Serialport);
            if (fwUpdateWindow.UpdateResult)
                return true;
            // When the update fails, the identity list is rescanned before returning false.
            await Refresh();
            return false;
            #endregion
        }
        #endregion
    }
}
