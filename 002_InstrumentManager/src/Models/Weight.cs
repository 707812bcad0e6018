/*
 * Decodes one weight reading from an instrument: integer magnitudes scaled by Decimals, a unit
 * code, and two status registers whose bits carry sign, net or gross mode, stability and error
 * flags. The flag properties each read one bit. IsError combines every error bit and gates Gross,
 * Net and the formatted strings, which give null, "N/D" or "Err." while any error is set.
 * CurrentWeight and the labels choose gross or net by the net-mode bit, and Clone copies the raw
 * fields.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Properties;
using System;

namespace InstrumentManager.Models
{
    public sealed class Weight : ICloneable
    {
        private readonly int decimals;

        /// <summary>
        /// Clone runs this constructor too, so every copy calls GetCurrentDecimals again.
        /// </summary>
        public Weight()
        {
            this.decimals = new ParameterHelper().GetCurrentDecimals();
        }

        public long IntGross { get; set; }
        public long IntNet { get; set; }
        public long IntPeak { get; set; }
        public int Decimals { get; set; }

        public int Udm { get; set; }

        /// <summary>
        /// Unit text comes from a (short, long) pair keyed by Udm; an unknown code gives empty
        /// strings.
        /// </summary>
        public string UdmLong => Constants.Collections.UnitOfMeasurementString.ValueOrDefault(this.Udm, (string.Empty, string.Empty)).Item2;
        public string UdmShort => Constants.Collections.UnitOfMeasurementString.ValueOrDefault(this.Udm, (string.Empty, string.Empty)).Item1;

        public int Coeff { get; set; }

        public ushort StatusReg { get; set; }
        public ushort StatusReg2 { get; set; }

        public int Mvv { get; set; }

        /// <summary>
        /// IntGross holds only the magnitude and bit 7 gives the sign. StatusReg 3200 = 128 + 1024
        /// + 2048 means negative gross, net mode and stable.
        /// </summary>
        public bool IsGrossNegative
        {
            get
            {
                return (this.StatusReg & 128) != 0;
            }
        }

        public bool IsNetNegative
        {
            get
            {
                return (this.StatusReg & 256) != 0;
            }
        }

        /// <summary>
        /// Follows the displayed mode: with StatusReg 3200 the net bit is set and bit 8 is clear,
        /// so this is false although gross is negative.
        /// </summary>
        public bool IsNegative => this.IsNet ? this.IsNetNegative : this.IsGrossNegative;

        public bool IsStable
        {
            get
            {
                return (this.StatusReg & 2048) != 0;
            }
        }

        public bool IsNet
        {
            get
            {
                return (this.StatusReg & 1024) != 0;
            }
        }

        public bool IsGross => !this.IsNet;

        /// <summary>
        /// Error bits are 0 to 6 and 15 of StatusReg; the bus error is bit 7 of StatusReg2.
        /// </summary>
        public bool ErrorCell
        {
            get
            {
                return (this.StatusReg & 1) != 0;
            }
        }

        public bool ErrorAD
        {
            get
            {
                return (this.StatusReg & 2) != 0;
            }
        }

        public bool Error9Div
        {
            get
            {
                return (this.StatusReg & 4) != 0;
            }
        }

        public bool ErrorOL
        {
            get
            {
                return (this.StatusReg & 8) != 0;
            }
        }

        public bool ErrorGrossLimit
        {
            get
            {
                return (this.StatusReg & 16) != 0;
            }
        }

        public bool ErrorNetLimit
        {
            get
            {
                return (this.StatusReg & 32) != 0;
            }
        }

        public bool ErrorMNeg
        {
            get
            {
                return (this.StatusReg & 64) != 0;
            }
        }

        public bool ErrorRef
        {
            get
            {
                return (this.StatusReg & 32768) != 0;
            }
        }

        public bool ErrorBus
        {
            get
            {
                return (this.StatusReg2 & 128) != 0;
            }
        }

        public bool IsError
        {
            get
            {
                return this.ErrorCell || this.ErrorAD || (this.Error9Div || this.ErrorOL) || (this.ErrorGrossLimit || this.ErrorNetLimit || (this.ErrorMNeg || this.ErrorRef)) || this.ErrorBus;
            }
        }

        public string ErrorLabel
        {
            get
            {
                string message;
                // Only the first set error is reported, tested in the same order IsError lists
                // them.
                if (this.ErrorCell)
                    message = Messages.ErCel;
                else if (this.ErrorAD)
                    message = Messages.ErAD;
                else if (this.Error9Div)
                    message = Messages.Er9Div;
                else if (this.ErrorOL)
                    message = Messages.ErOL;
                else if (this.ErrorGrossLimit)
                    message = Messages.ErGrossLimit;
                else if (this.ErrorNetLimit)
                    message = Messages.ErNetLimit;
                else if (this.ErrorMNeg)
                    message = Messages.ErMNeg;
                else if (this.ErrorRef)
                    message = Messages.ErRef;
                else if (this.ErrorBus)
                    return Warnings.E + " " + Warnings.EBus;
                else
                    return string.Empty;
                // Bus errors return earlier with the Warnings.E prefix; every other error shares
                // E020.
                return Warnings.E020 + " " + message;
            }
        }

        public double? Gross
        {
            get
            {
                // Any error bit, even the net-limit one, nulls the gross value. IntGross 12345,
                // Decimals 2 and bit 7 set give -123.45.
                return !this.IsError ? new double?(this.IntGross / Math.Pow(10.0, this.Decimals) * (this.IsGrossNegative ? -1.0 : 1.0)) : new double?();
            }
        }

        public string GrossFormatted
        {
            get
            {
                var gross = this.Gross;
                if (gross != null)
                {
                    double? nullable = this.Gross;
                    double num = nullable.Value;
                    // "F" with Decimals pads to that many places, so -123.45 with Decimals 3
                    // prints "-123.450"; separators follow the current culture.
                    return num.ToString("F" + this.Decimals);
                }
                return "N/D";
            }
        }

        /// <summary>
        /// Same scaling as Gross but ignores every error bit.
        /// </summary>
        public double GrossDespiteError => this.IntGross / Math.Pow(10.0, this.Decimals) * (this.IsGrossNegative ? -1.0 : 1.0);

        public double? Net
        {
            get
            {
                return !this.IsError ? new double?(this.IntNet / Math.Pow(10.0, this.Decimals) * (this.IsNetNegative ? -1.0 : 1.0)) : new double?();
            }
        }

        public string NetFormatted
        {
            get
            {
                // Tests the same condition Net uses, so Value is never read from an empty
                // nullable.
                if (!this.IsError)
                {
                    double? net = this.Net;
                    double num = net.Value;
                    return num.ToString("F" + this.Decimals);
                }
                return "N/D";
            }
        }

        public bool IsZero
        {
            get
            {
                // False during any error; otherwise true only when the integer reading for the
                // current mode is zero.
                double? currentWeight = this.CurrentWeight;
                return currentWeight != null && this.CurrentWeight.Value == 0.0;
            }
        }

        public double? CurrentWeight => !this.IsNet ? this.Gross : this.Net;

        public string CurrentFormatted => !this.IsNet ? this.GrossFormatted : this.NetFormatted;

        public string GrossNetLabel => !this.IsNet ? Messages.GrossLabel : Messages.NetLabel;

        public string CurrentWeightAndUdm
        {
            get
            {
                // Uses default double formatting, not the fixed Decimals format of CurrentFormatted.
                if (!this.IsError)
                    return string.Format("{0}{1}", this.CurrentWeight, this.UdmShort);
                return "Err.";
            }
        }

        public object Clone()
        {
            // Copies each settable property into a new instance; a newly added property must be
            // listed here as well or clones lose it.
            return new Weight()
            {
                Coeff = this.Coeff,
                Decimals = this.Decimals,
                IntGross = this.IntGross,
                IntNet = this.IntNet,
                IntPeak = this.IntPeak,
                Mvv = this.Mvv,
                StatusReg = this.StatusReg,
                StatusReg2 = this.StatusReg2,
                Udm = this.Udm
            };
        }
    }
}
