/*
 * Models one instrument parameter as an observable object. It holds the current numeric value plus
 * its metadata (limits, options, visibility rules, type code) and raises change notifications for
 * bound views. A value enters through SetCurrentValue, which updates CurrentValue and can record
 * OriginalValue as the baseline that SaveParameter later resets. It also pushes IP halves into a
 * paired placeholder parameter of the same instrument. TypeNumber drives how Decimals,
 * CurrentIntValue and GetLabelValue format the value, and CorrectValue combines validity,
 * visibility and read-only state, which in turn depends on the shared PasswordHelper instance.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace InstrumentManager.Models
{
    public class Parameter : ObservableObject
    {
        /// <summary>
        /// Owning instrument, used to find sibling parameters and the instrument-wide decimals; it
        /// is set once in the constructor.
        /// </summary>
        public readonly Instrument instrument;

        public Parameter(Instrument instrument)
        {
            // A new parameter starts as valid, and its collections start empty rather than null so
            // callers can enumerate them straight away.
            CorrectValue = true;
            Options = new List<ParameterOption>();
            HwCodes = new List<long>();
            ConditionalVisibilities = new List<ConditionalVisibility>();
            ComboValues = new List<TypeComboItem>();
            Programs = new List<int>();
            this.instrument = instrument;
        }

        /// <summary>
        /// Reads or writes a public property by its name through reflection; an unknown name yields
        /// null on read and is ignored on write.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                var myPropInfo = GetType().GetProperty(propertyName);
                return myPropInfo != null ? myPropInfo.GetValue(this, null) : null;
            }
            set
            {
                var myPropInfo = GetType().GetProperty(propertyName);
                if (myPropInfo != null)
                {
                    myPropInfo.SetValue(this, value, null);
                }
            }
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public string SevenSegment { get; set; }
        
        
        private string tooltipErrorString;
        public string TooltipErrorString
        {
            get { return tooltipErrorString; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                tooltipErrorString = value;
                OnPropertyChanged(nameof(TooltipErrorString));
            }
        }

        public int TabID { get; set; }

        private bool correctValue;
        public bool CorrectValue
        {
            // The stored flag only counts while the parameter is editable and visible; a read-only
            // or hidden parameter always reports true, so it never shows as invalid.
            get => !IsCurrentlyReadOnly && IsVisible ? correctValue : true;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                correctValue = value;
                // Both CorrectValue and EffectiveCorrectValue, which exposes the raw flag, are
                // notified.
                OnPropertyChanged(nameof(CorrectValue));
                OnPropertyChanged(nameof(EffectiveCorrectValue));
            }
        }

        public bool EffectiveCorrectValue
        {
            get
            {
                return correctValue;
            }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        private bool isCurrentlyShown;
        public bool IsCurrentlyShown
        {
            get { return isCurrentlyShown; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                isCurrentlyShown = value;
                OnPropertyChanged(nameof(IsCurrentlyShown));
            }
        }

        private string groupName;
        public string GroupName
        {
            // A null group name reads as an empty string.
            get { return groupName ?? string.Empty; }
            set { groupName = value; }
        }
        public long? GroupIndex { get; set; }
        public bool Hidden { get; set; }

        private bool readOnly;
        public bool ReadOnly
        {
            get { return readOnly; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                readOnly = value;
                OnPropertyChanged(nameof(ReadOnly));
                OnPropertyChanged(nameof(EffectiveCorrectValue));
            }
        }

        public bool IsCurrentlyReadOnly
        {
            get
            {
                // ReadOnly only takes effect when the current PasswordHelper level cannot edit
                // everything; this computed value raises no notification of its own.
                return ReadOnly ? !PasswordHelper.Instance.CanEditEverything : false;
            }
        }

        public bool Protected { get; set; }

        public List<ParameterOption> Options { get; set; }
        public string[] Legals { get; set; }
        public List<int> Programs { get; set; }
        public List<long> HwCodes { get; set; }
        public int? TypeNumber { get; set; }
        public List<TypeComboItem> ComboValues { get; set; }
        /// <summary>
        /// Type code 105 marks a combo and 106 a bit array whose ComboValues act as flags; both
        /// count as multiple choice, which forces zero decimals.
        /// </summary>
        public bool IsCombo { get { return TypeNumber == 105; } }
        public bool IsBitArray { get { return TypeNumber == 106; } }
        public bool IsMultipleChoice { get { return IsCombo || IsBitArray; } }
        
        public double DefaultVal { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        
        public List<ConditionalVisibility> ConditionalVisibilities { get; set; }
        public IpState IsIp { get; set; }

        private string unitOfMeasurement;
        public string UnitOfMeasurement
        {
            get { return unitOfMeasurement; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                unitOfMeasurement = value;
                OnPropertyChanged(nameof(UnitOfMeasurement));
            }
        }

        private double currentValue;
        public double CurrentValue
        {
            get => currentValue;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                currentValue = value;
                OnPropertyChanged(nameof(CurrentValue));
                OnPropertyChanged(nameof(CurrentIntValue));
                OnPropertyChanged(nameof(LabelValue));
                // For a bit array, each combo item's selection is re-derived from the new value
                // before ComboValues is announced.
                if (IsBitArray)
                    UpdateComboValues(value);
                OnPropertyChanged(nameof(ComboValues));
            }
        }

        private void UpdateComboValues(double val)
        {
            foreach (var item in ComboValues)
                item.IsSelected = ((int)val & (1 << item.Value)) != 0;
        }

        /// <summary>
        /// Scales the value by 10 to the power Decimals and rounds halves away from zero via
        /// decimal: 1.25 with Decimals 1 becomes 12.5 and then 13.
        /// </summary>
        public int CurrentIntValue { get { return (int)Math.Round((decimal)(CurrentValue * Math.Pow(10, Decimals)), MidpointRounding.AwayFromZero); } }
        public string LabelValue { get { return GetLabelValue(CurrentValue); } }
        public double OriginalValue { get; private set; }

        /// <summary>
        /// -1 means no explicit count, so the getter falls back to the type-based rule.
        /// </summary>
        private int decimals = -1;

        public int Decimals
        {
            get
            {
                if (decimals != -1)
                    return decimals;

                if (IsMultipleChoice)
                    return 0;

                var formatBase = TypeNumber;

                // Type codes below 100 are the decimal count itself, 100 takes the instrument's
                // current decimals, and anything else, including a null TypeNumber, gives 0.
                return formatBase < 100 ? formatBase.Value : formatBase == 100 ? new ParameterHelper().GetCurrentDecimals(instrument) : 0;
            }
            set
            {
                decimals = value;
            }
        }

        public bool AvoidRounding { get; internal set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCurrentValue(double newValue, bool isInit = true)
        {
            // With isInit the value also becomes OriginalValue; with isInit false the baseline
            // stays until SaveParameter copies CurrentValue into it.
            CurrentValue = newValue;

            if (isInit)
                OriginalValue = newValue;

            if (IsIp != default(IpState) && IsIp != IpState.Placeholder)
            {
                // The partner is the parameter named from the first two characters of Name plus
                // the fixed suffix, so Name must have at least two characters here.
                var ipv6Ms = ParameterHelper.GetParameter(ParameterHelper.GetParameterListFromInstrument(instrument), Name.Substring(0, 2) + "  IPv6 M.S. 16 Bits");

                if (ipv6Ms != null && ipv6Ms.IsIp == IpState.Placeholder)
                {
                    // AB supplies the upper 16 bits and CD the lower 16: with the placeholder at
                    // 0x12345678, AB 0xABCD gives 0xABCD5678 and CD 0x9ABC gives 0x12349ABC.
                    // Because the placeholder's own IsIp is Placeholder, the nested call stops
                    // there.
                    if (IsIp == IpState.AB)
                        ipv6Ms.SetCurrentValue(((long)ipv6Ms.CurrentValue & 0xFFFF) + ((long)newValue << 16), isInit);
                    else if (IsIp == IpState.CD)
                        ipv6Ms.SetCurrentValue(((long)ipv6Ms.CurrentValue & 0xFFFF0000) + (long)newValue, isInit);
                }
            }

            // Changing the software version parameter refreshes units of measurement across the
            // whole instrument.
            if (Name == "Software version")
                new Homeworks().UpdateUnitOfMeasurements(instrument);
        }

        public void SaveParameter()
        {
            OriginalValue = CurrentValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLabelValue(double currentValue)
        {
            var formatBase = TypeNumber;

            // Type codes 102 to 104 render through the IP converter with the configured UI
            // language; checks run in order, so these codes win over the combo lookup.
            if (formatBase >= 102 && formatBase <= 104)
                return new DoubleToIpConverter().Convert(currentValue, null, this, CultureInfo.GetCultureInfo(Properties.Settings.Default.Language)).ToString();

            if (formatBase == 101)
                return (int)currentValue == 1 ? "Automatic" : "Manual";

            if (IsCombo)
                return ComboValues.FirstOrDefault(p => p.Value == (int)currentValue)?.ResourceText ?? string.Empty;

            // Other values use the current culture's default double formatting.
            return currentValue.ToString();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
