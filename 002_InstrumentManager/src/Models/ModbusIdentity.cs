/*
 * Describes one instrument reached over a serial Modbus link: port and baud rate, raw codes and
 * strings read from the device, and firmware-update flags. Most readable values are derived on
 * demand. Name, model and prefix come from ConstantsGetters lookups on HwCode, firmware text is
 * reshaped from VersionString and parsed into a System.Version, and IsModbusError judges whether
 * the read data is usable. Nothing is cached, so each getter reflects the current property values.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using System.Runtime.Serialization;

namespace InstrumentManager.Models
{
    [DataContract]
    public sealed class ModbusIdentity
    {
        private int hwCode;

        [IgnoreDataMember]
        public string InstrumentName => ConstantsGetters.GetInstrumentNameFromHWCode(this.HwCode);

        [IgnoreDataMember]
        public string InstrumentFirmwarePrefix => ConstantsGetters.GetPrefixFromIdentity(this);

        [IgnoreDataMember]
        public string Model => ConstantsGetters.GetModelFromHWCode(this.HwCode);

        /// <summary>
        /// Built from OriginalHwCode, not HwCode, so after HwCode changes the serial still starts
        /// with the earlier code; code 12, year "19" and serial "0042" give "12190042".
        /// </summary>
        [IgnoreDataMember]
        public string CompleteSerialNumber => $"{this.OriginalHwCode}{this.ProductionYear}{this.SerialNumber}";

        public string PortName { get; set; }

        public int
            BaudRate { get; set; }

        /// <summary>
        /// Setting HwCode moves the previous value into OriginalHwCode, so OriginalHwCode takes
        /// the first assignment's value and lags one assignment behind afterwards.
        /// </summary>
        public int HwCode
        {
            get => this.hwCode;
            set
            {
                // A zero backing field counts as "never set", so after HwCode is set to zero the
                // next assignment is treated as a first one again.
                this.OriginalHwCode = this.hwCode == 0 ? value : this.hwCode;
                this.hwCode = value;
            }
        }

        public long SwCode { get; set; }

        public int OriginalHwCode
        {
            get;
            private set;
        }

        public string ProductionYear { get; set; }
        public string SerialNumber { get; set; }
        public string VersionString { get; set; }

        public int ActiveProgram { get; set; }

        public int Flag_metrico { get; set; }

        public bool HasFirmwareUpdate { get; set; }

        /// <summary>
        /// String == is ordinal and case-sensitive, so only the exact client value "generico" shows
        /// an available update.
        /// </summary>
        public bool ShowFirmwareUpdate =>
            ApplicationModel.Instance.CustomClient == "generico" && HasFirmwareUpdate;

        public bool RequiresUpdate { get; set; }
        public string HigherFirmwareVersion { get; set; }

        public string HigherFirmwareFile { get; set; }
        [IgnoreDataMember]
        public string ProgramMessage =>
            Constants.Collections.ExistingPrograms.ValueOrDefault((Constants.Collections.Programs)this.ActiveProgram, Properties.Messages.Program + ": " + string.Format(Properties.Warnings.E035, this.ActiveProgram));
        [IgnoreDataMember]
        public Approval Approval => ConstantsGetters.GetApproval(this.Flag_metrico);
        [IgnoreDataMember]
        public string Firmware
        {
            get
            {
                // The last four digits become two dotted pairs: "10203" gives "1.02.03". Four or
                // fewer characters, or a null VersionString, give "9.9.9".
                return this.VersionString?.Length > 4 ? this.VersionString.Insert(this.VersionString.Length - 4, ".").Insert(this.VersionString.Length - 1, ".") : "9.9.9";
            }
        }

        [IgnoreDataMember]
        public string FirwmareVersionLabel
        {
            get
            {
                if (!this.IsUnsupported)
                    return this.Firmware;
                return string.Format(this.Firmware + " " + Properties.Warnings.I074);
            }
        }

        [IgnoreDataMember]
        public System.Version FirmwareVersion
        {
            get
            {
                // "1.02.03" parses to 1.2.3; a VersionString containing letters fails to parse and
                // yields null.
                if (System.Version.TryParse(this.Firmware, out System.Version version))
                    return version;
                return null;
            }
        }

        [IgnoreDataMember]
        public string MainIPAddress { get; set; }

        [IgnoreDataMember]
        public bool IsModbusError
        {
            get
            {
                // Any one condition flags an error: HwCode not positive, no VersionString,
                // firmware "0.0.0", or an ActiveProgram for which ValueOrDefault returns null.
                return string.IsNullOrEmpty(this.Firmware) || this.HwCode <= 0 || string.IsNullOrEmpty(this.VersionString) ||
                    this.Firmware == "0.0.0" ||
                    Constants.Collections.ExistingPrograms.ValueOrDefault((Constants.Collections.Programs)this.ActiveProgram, null) == null;
            }
        }

        public bool IsUnsupported { get; set; }

        public override string ToString() => $"{this.Model} {this.CompleteSerialNumber} {this.ActiveProgram} {this.FirmwareVersion} {this.Approval?.VerboseName} {this.PortName}";
    }
}
