/*
 * Writes the app's instrument choice, the identity read from a device and the serial-port
 * parameters into Settings.Default, then saves after each group. InitSettings swaps null
 * collections and text settings for empty ones, so later reads get empty values, not null. The
 * methods share no state but that store.
 */
using System.Collections.Specialized;
using System.Linq;
using InstrumentManager.Models;
using InstrumentManager.Properties;

namespace InstrumentManager.Helpers
{
    public sealed class SettingsHelper
    {
        /// <summary>
        /// CPort is written here but COptions is not, so the options stored by the last instrument
        /// save stay in place.
        /// </summary>
        public static void SaveIdentitySettings(ModbusIdentity selectedIdentity)
        {
            Settings.Default.CInstrument = selectedIdentity.InstrumentName;
            Settings.Default.CFw = selectedIdentity.Firmware;
            Settings.Default.CModel = selectedIdentity.HwCode;
            Settings.Default.CPort = selectedIdentity.PortName;
            Settings.Default.CProgram = selectedIdentity.ActiveProgram;
            Settings.Default.CLegal = selectedIdentity.Approval.Code;
            Settings.Default.Save();
        }

        /// <summary>
        /// Unlike the identity save, this leaves CPort as it was and replaces the whole option
        /// list.
        /// </summary>
        public static void SaveInstrumentSettings(Instrument i)
        {
            Settings.Default.CInstrument = i.Name;

            // Only option names are kept, in SelectedOpzs order; an empty selection stores an
            // empty collection, not null.
            var oCollection = new StringCollection();
            oCollection.AddRange(i.SelectedOpzs.Select(p => p.Name).ToArray());
            Settings.Default.COptions = oCollection;

            Settings.Default.CModel = i.SelectedHwCode.Code;

            Settings.Default.CLegal = i.SelectedApproval.Code;
            Settings.Default.CProgram = i.SelectedProgram.Value;
            Settings.Default.CFw = i.SelectedFirmware;
            Settings.Default.Save();
        }

        public static void InitSettings()
        {
            if (Settings.Default.COptions == null)
            {
                Settings.Default.COptions = new StringCollection();
            }

            if (Settings.Default.Pwds == null)
            {
                Settings.Default.Pwds = new StringCollection();
            }

            if (Settings.Default.CInstrument == null)
            {
                Settings.Default.CInstrument = string.Empty;
            }

            if (Settings.Default.CPort == null)
            {
                Settings.Default.CPort = string.Empty;
            }

            if (Settings.Default.CLegal == null)
            {
                Settings.Default.CLegal = string.Empty;
            }

            if (Settings.Default.CFw == null)
            {
                Settings.Default.CFw = string.Empty;
            }

            // Saves even when no setting was null.
            Settings.Default.Save();
        }

        /// <summary>
        /// Each value is stored as given, with parity and stop bits kept as text.
        /// </summary>
        public static void SaveSerialPortSettings(int baud, byte addr, int del, string par, string stop)
        {
            Settings.Default.SPBaudRate = baud;
            Settings.Default.SPAddress = addr;
            Settings.Default.SPDelay = del;
            Settings.Default.SPParity = par;
            Settings.Default.SPStopBit = stop;
            Settings.Default.Save();
        }
    }
}
