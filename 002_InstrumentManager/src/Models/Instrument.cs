/*
 * Models one instrument for data-contract serialization and data binding, combining catalogue data
 * (firmware range, programs, approvals, hardware codes, options) with the current selection among
 * them. Each selection setter raises PropertyChanged for the read-only properties computed from
 * it, so bound views refresh them. Type is derived from the selected hardware code and drives
 * IsMultichannel, HasSystemReady and IsOnePaged. Equals and GetHashCode compare the firmware range
 * and the selections, with options compared regardless of order. Registers and Commands are plain
 * ushort structs carried inside the instrument.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Services.Data;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using static InstrumentManager.Models.Constants.Collections;
using static InstrumentManager.Ext.Extensions;
using static InstrumentManager.Helpers.IMUtilities;
using static InstrumentManager.Properties.Warnings;

namespace InstrumentManager.Models
{
    /// <summary>
    /// KnownType lets DataContractSerializer read and write instances of these types where a member
    /// is declared with a more general type.
    /// </summary>
    [DataContract]
    [KnownType(typeof(FormulasData))]
    [KnownType(typeof(SetpointsData))]
    [KnownType(typeof(PrinterData))]
    [KnownType(typeof(JollyLangData))]
    public class Instrument : INotifyPropertyChanged
    {
        /// <summary>
        /// Fills every collection and the approval and hardware-code selections with non-null
        /// values (ids of -1, empty strings), so readers such as SelectedIsLegal and Type can use
        /// them at once. DataContractSerializer does not run constructors or field initializers, so
        /// after deserialization any member not in the data, such as Tabs or Serialport, stays
        /// null.
        /// </summary>
        public Instrument()
        {
            Programs = new List<long>();
            Approvals = new List<Approval>();
            Tabs = new List<Tab>();
            HwCodes = new List<HardwareCode>();
            Opzs = new List<Option>();
            SelectedProgram = null;
            SelectedApproval = new Approval(-1, string.Empty, -1, string.Empty, -1);
            SelectedHwCode = new HardwareCode(-1, string.Empty, 0);
            SelectedOpzs = new List<Option>();
            SerialNumber = string.Empty;
            Serialport = new SerialPort();
            DownloadedSectors = new SectorsCollection(false);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name when no name is
        /// passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Shallow copy: Programs, HwCodes, Approvals and Opzs are the same list objects as the
        /// original, and only Tabs gets a new list, still holding the same Tab items. Regs and
        /// Comms are structs and are copied by value. Selections, SerialNumber, BLfile,
        /// CustomParametersValue and Identity are not copied, so the clone keeps its constructor
        /// defaults for the first two and null for the others.
        /// </summary>
        public Instrument Clone() => new Instrument
        {
            ParametersCount = this.ParametersCount,
            FirmwareFrom = this.FirmwareFrom,
            FirmwareTo = this.FirmwareTo,
            Programs = this.Programs,
            IsLegacy = this.IsLegacy,
            IsRecovery = this.IsRecovery,
            IsHidden = this.IsHidden,
            HwCodes = this.HwCodes,
            Approvals = this.Approvals,
            Regs = this.Regs,
            Comms = this.Comms,
            Name = this.Name,
            Tabs = new List<Tab>(Tabs),
            Opzs = this.Opzs,
            Id = this.Id,
            UC = this.UC
        };

        [IgnoreDataMember] public string NameAndFw => string.Format("{0} {1}", Name, SelectedFwVersion);

        [DataMember] public long Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string BLfile { get; set; }
        [DataMember] public Version FirmwareFrom { get; set; }
        [DataMember] public Version FirmwareTo { get; set; }
        [DataMember] public List<long> Programs { get; set; }
        [DataMember] public List<Approval> Approvals { get; set; }
        [DataMember] public string UC { get; set; }
        [DataMember] public List<HardwareCode> HwCodes { get; set; }
        [DataMember] public List<Option> Opzs { get; set; }
        [DataMember] public bool IsLegacy { get; set; }
        [IgnoreDataMember] public bool IsRecovery { get; set; } = false;

        [IgnoreDataMember] public string RecoveryFilePath { get; set; }
        [DataMember] public bool IsHidden { get; set; }

        HardwareCode selectedHwCode;
        [DataMember]
        public HardwareCode SelectedHwCode
        {
            get => selectedHwCode;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // HasSystemReady is raised because it depends on Type, which is computed from this
                // code.
                selectedHwCode = value;
                OnPropertyChanged(nameof(HasSystemReady));
                OnPropertyChanged(nameof(SelectedFirmware));
            }
        }

        [DataMember]
        List<Option> selectedOpzs;
        [DataMember]
        public List<Option> SelectedOpzs
        {
            get => selectedOpzs;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { selectedOpzs = value; OnPropertyChanged(nameof(SelectedOpzs)); OnPropertyChanged(nameof(SelectedOpzsVerbose)); }
        }

        [IgnoreDataMember]
        public string SelectedOpzsVerbose
        {
            get
            {
                #region
                // Null and empty lists both return the I056 resource text.
                if (SelectedOpzs == null || SelectedOpzs.Count == 0)
                    return I056;

                string result = string.Empty;
                // Builds one "- " line per option: options A and B give "- A", newline, "- B";
                // TrimEnd then removes the trailing CR and LF characters.
                SelectedOpzs.ForEach(op => result += "- " + op.DisplayName + Environment.NewLine);
                return result.TrimEnd(Environment.NewLine.ToCharArray());
                #endregion
            }
        }

        [IgnoreDataMember]
        public List<Tab> Tabs { get; set; }

        Version selectedFwVersion;
        [DataMember]
        public Version SelectedFwVersion
        {
            get => selectedFwVersion;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                selectedFwVersion = value;
                OnPropertyChanged(nameof(SelectedFirmware));
                OnPropertyChanged(nameof(HasSystemReady));
            }
        }

        [IgnoreDataMember]
        public string SelectedFirmware
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => SelectedFwVersion != null ? string.Format("{0}.{1}.{2}", SelectedFwVersion.Major, SelectedFwVersion.Minor, SelectedFwVersion.Build) : string.Empty;
        }

        int? selectedProgram;
        [DataMember]
        public int? SelectedProgram
        {
            get => selectedProgram;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { selectedProgram = value; OnPropertyChanged(nameof(SelectedFirmware)); OnPropertyChanged(nameof(SelectedProgramMessage)); }
        }

        [IgnoreDataMember]
        public string SelectedProgramMessage
        {
            get
            {
                #region
                if (SelectedProgram == null)
                    return string.Empty;
                // Casts the number to Programs and looks it up in ExistingPrograms, passing the
                // number's text as the default, so 7 can come back as "7".
                return ExistingPrograms.ValueOrDefault((Programs)SelectedProgram.Value, SelectedProgram.ToString());
                #endregion
            }
        }

        Approval selectedApproval;
        [DataMember]
        public Approval SelectedApproval { get => selectedApproval;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { selectedApproval = value; OnPropertyChanged(nameof(SelectedIsLegal)); OnPropertyChanged(nameof(SelectedApproval)); }
        }

        [IgnoreDataMember]
        public bool SelectedIsLegal
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => SelectedApproval.Code != "None";
        }

        [DataMember]
        public int ParametersCount { get; set; }
        [DataMember]
        public string SerialNumber { get; set; }
        [IgnoreDataMember]
        public SerialPort Serialport { get; set; }

        [DataMember]
        public Registers Regs { get; set; }
        [DataMember]
        public Commands Comms { get; set; }
        [IgnoreDataMember]
        public HwType Type { get => SelectedHwCode == null ? HwType.None : TypeFromCode(SelectedHwCode.Code); }
        [IgnoreDataMember]
        public bool IsMultichannel => Type == HwType.Multichannel;
        /// <summary>
        /// True only for Multichannel and LCB types.
        /// </summary>
        [IgnoreDataMember]
        public bool HasSystemReady => IsMultichannel || Type == HwType.LCB;

        [IgnoreDataMember]
        public bool IsOnePaged => Type == HwType.Tlb;

        [IgnoreDataMember]
        public Dictionary<ICustomTabParameters, object> CustomTabValuesForCompare { get; set; } = new Dictionary<ICustomTabParameters, object>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Reads selectedProgram.Value, so SelectedProgram must be set first; the constructor
            // leaves it null, which would throw InvalidOperationException here.
            return string.Format("{0} with program {1} - firmware {2} under approval {3}",
                 selectedHwCode.Model, ExistingPrograms.ValueOrDefault((Programs)selectedProgram.Value, null), selectedFwVersion, selectedApproval.VerboseName);
        }

        public override bool Equals(object obj)
        {
            Instrument other = obj as Instrument;

            if (other == null)
                return false;

            // Sorts both option lists with Option's default ordering before SequenceEqual, so [A,
            // B] equals [B, A]; Name, Id and SerialNumber take no part in equality.
            IEnumerable<Option> ordSelOpt = SelectedOpzs.OrderBy(o => o), ordOtherSelOpt = other.SelectedOpzs.OrderBy(o => o);

            return FirmwareFrom == other.FirmwareFrom &&
                  FirmwareTo == other.FirmwareTo &&
                  SelectedHwCode == other.SelectedHwCode &&
                  SelectedProgram == other.SelectedProgram &&
                  SelectedApproval == other.SelectedApproval &&
                  ordSelOpt.SequenceEqual(ordOtherSelOpt);

        }

        public override int GetHashCode()
        {
            // Sums the parts so the option term does not depend on list order, matching Equals;
            // null options add 0, and a null SelectedProgram hashes to 0 as Nullable does.
            return SelectedHwCode.GetHashCode() + SelectedProgram.GetHashCode() + SelectedApproval.GetHashCode() + FirmwareFrom.GetHashCode() + FirmwareTo.GetHashCode() + selectedOpzs.Aggregate(0, (h, o) => unchecked(h + (o?.GetHashCode() ?? 0)));
        }

        SectorsCollection downloadedSectors;

        [DataMember]
        public SectorsCollection DownloadedSectors
        {
            get => downloadedSectors;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { downloadedSectors = value; OnPropertyChanged(nameof(DownloadedSectors)); }
        }

        [IgnoreDataMember]
        public Dictionary <String,int> LocalConfigurationTags { get; set; }

        [DataMember]
        public Dictionary<string, IServiceData> CustomParametersValue { get; set; }


        /// <summary>
        /// Recomputed by ParameterHelper from this instance on every read, not cached.
        /// </summary>
        [IgnoreDataMember]
        public List<Parameter> ParametersList => ParameterHelper.GetParameterFunctionalListFromInstrument(this);

        
       /// <summary>
       /// Has no DataMember attribute, so the serializer of this DataContract type skips it.
       /// </summary>
       public ModbusIdentity Identity { get; set; }
    }

    /// <summary>
    /// Value type, so copying an Instrument's Regs copies all nine ushort values.
    /// </summary>
    public struct Registers
    {
        public ushort FlagMetrico { get; set; }

        public ushort InOut { get; set; }

        public ushort Mvv { get; set; }

        public ushort CalibIndex { get; set; }

        public ushort CalibWeight { get; set; }

        public ushort PwdUser { get; set; }

        public ushort PwdSeed { get; set; }

        public ushort Echo { get; set; }

        public ushort Weighte10 { get; set; }

    }

    /// <summary>
    /// Value type with three ushort values, copied whole on assignment just like Registers.
    /// </summary>
    public struct Commands
    {
        public ushort COM_AddPointCalib { get; set; }

        public ushort COM_DelPointCalib { get; set; }

        public ushort COM_ResetCalib { get; set; }

    }
}
