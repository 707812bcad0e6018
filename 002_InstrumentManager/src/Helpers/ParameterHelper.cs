using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using InstrumentManager.Ext;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using Serilog;

namespace InstrumentManager.Helpers
{
    public sealed class ParameterHelper
    {
        /// <summary>
        /// Captured once when the helper is created; the instance-based list and lookup methods
        /// read the opened instrument through it.
        /// </summary>
        private readonly ApplicationModel model = ApplicationModel.Instance;

        public List<Parameter> ParameterList
        {
            get
            {
                // A new list is built and sorted on every access, so repeated calls in one method
                // repeat the work; with no opened instrument it is empty.
                var parametersList = new List<Parameter>();
                if (model.OpenedInstrument != null)
                    foreach (var tab in model.OpenedInstrument.Tabs)
                        parametersList.AddRange(tab.Parameters);
                // Ordinal comparison sorts by character code, so "P4A" comes before "P4a"
                // regardless of the current culture.
                return parametersList.OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
            }
        }

        public List<Parameter> ParameterFunctionalList =>
            ParameterList
                .Where(p => p.IsIp != IpState.Placeholder && p.Name !=
                            $"{InstrumentParams.I}{InstrumentParams.DecimalsPositions}")
                .ToList();

        public static List<Parameter> GetParameterListFromInstrument(Instrument instrument)
        {
            var parametersList = new List<Parameter>();
            if (instrument != null)
                foreach (var tab in instrument.Tabs)
                    parametersList.AddRange(tab.Parameters);
            return parametersList.OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
        }

        public static List<Parameter> GetParameterFunctionalListFromInstrument(Instrument instrument)
        {
            var parametersList = new List<Parameter>();
            if (instrument != null)
                foreach (var tab in instrument.Tabs)
                    parametersList.AddRange(tab.Parameters);
            // Sorting happens before filtering, which yields the same order as
            // ParameterFunctionalList but for any given instrument; a null instrument gives an
            // empty list.
            return parametersList.OrderBy(p => p.Name, StringComparer.Ordinal)
                .Where(p => p.IsIp != IpState.Placeholder && p.Name !=
                            $"{InstrumentParams.I}{InstrumentParams.DecimalsPositions}")
                .ToList();
        }

        public Parameter GetParameter(string pName)
        {
            // SingleOrDefault returns null when no parameter matches and throws when two tabs hold
            // parameters with the same name.
            return ParameterList?.SingleOrDefault(x => x.Name == pName);
        }

        public static Parameter GetParameter(List<Parameter> parametersList, string pName)
        {
            return parametersList.SingleOrDefault(x => x.Name == pName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetCurrentDecimals()
        {
            // Decimals are the characters after the separator in the DivIs text, so "0,05" splits
            // into "0" and "05" and gives 2, while "5" gives 0.
            var divisStr = DivisStringValue();
            if (divisStr.Contains(","))
                return (divisStr.Split(',', '.'))[1].Length;
            if (divisStr.Contains(".")) 
                return (divisStr.Split(',', '.'))[1].Length;
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetCurrentDecimals(Instrument instrument)
        {
            // Same count, but taken from the DivIs0 parameter of the given instrument.
            var divisStr = DivisStringValue(instrument);
            if (divisStr.Contains(","))
                return (divisStr.Split(',', '.'))[1].Length;
            if (divisStr.Contains(".")) 
                return (divisStr.Split(',', '.'))[1].Length;
            return 0;
        }

        public string DivisStringValue()
        {
            // The opened-instrument lookup uses the name DivIs with no suffix, while the overload
            // below looks up DivIs0.
            var divisParameter = ParameterList.SingleOrDefault(x => x.Name == $"{InstrumentParams.DivIs}");
            // Returns the ResourceText of the combo entry whose Value equals the current int
            // value, or an empty string when the parameter or a matching entry is absent.
            return divisParameter?.ComboValues.FirstOrDefault(p => p.Value == divisParameter.CurrentIntValue)?.ResourceText ?? string.Empty;
        }

        public string DivisStringValue(Instrument instrument)
        {
            var divisParameter = GetParameterListFromInstrument(instrument).SingleOrDefault(x => x.Name == $"{InstrumentParams.DivIs}0" );
            return divisParameter?.ComboValues.FirstOrDefault(p => p.Value == divisParameter.CurrentIntValue)?.ResourceText ?? string.Empty;
        }

        public double? GetRoundedValue(double original)
        {
            // The comma is replaced so that "0,05" parses under the invariant culture; empty or
            // non-numeric text gives null.
            if (!double.TryParse(DivisStringValue().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var val)) return null;
            // Rounds to the nearest multiple of the division: 1.23 with 0.05 gives 24.6, rounded
            // to 25, times 0.05 is about 1.25; Math.Round sends exact halves to the even
            // neighbour.
            return Math.Round(original / val) * val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> IsEveryValueCorrect()
        {
            // Each incorrect parameter adds one line with its localized tab and parameter names,
            // and each shown custom tab that reports an error adds one more.
            var problems = new List<string>();
            foreach (var tab in InstrumentManager.Models.ApplicationModel.Instance.OpenedInstrument.Tabs)
            {
                foreach (var parameter in tab.Parameters)
                    if (!parameter.CorrectValue)
                        problems.Add($"{Properties.Messages.Tab} {IMUtilities.ResxOrDefault(tab.Name, typeof(Messages))} " +
                                     $"{Properties.Messages.Parameter} {IMUtilities.ResxOrDefault(parameter.Name, typeof(Parameters))}");

                // Custom tabs that are hidden, or whose interface does not implement
                // ICustomTabParameters, are not checked.
                if (tab.CustomUploadInterface != null)
                {
                    if (tab.ShouldBeShown)
                        if (tab.CustomUploadInterface is ICustomTabParameters ctp)
                            if (ctp.AnyParameterError())
                                problems.Add($"{Properties.Messages.Tab} {Properties.Messages.Parameter} " +
                                             $"{IMUtilities.ResxOrDefault(tab.Name, typeof(Messages))}");
                }
            }

            return problems;
        }

        public Dictionary<string, double> GetParameterDictionary()
        {
            // On duplicate names the first parameter in sorted order wins and later ones are
            // skipped.
            var parameters = new Dictionary<string, double>();
            foreach (var par in ParameterList)
                if (!parameters.ContainsKey(par.Name))
                    parameters.Add(par.Name, par.CurrentValue);
            return parameters;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, int> GetParameterIntDictionary()
        {
            var parameters = new Dictionary<string, int>();
            foreach (var par in ParameterFunctionalList)
                if (!parameters.ContainsKey(par.Name))
                    try
                    {
                        parameters[par.Name] = par.CurrentIntValue;
                    }
                    catch (Exception e)
                    {
                        // An exception thrown while reading or storing the int value is logged as
                        // fatal and that parameter is left out; the loop continues.
                        Log.ForContext<ParameterHelper>().Fatal(string.Concat("Duplicated key in GetParameterIntDictionary ", par.Name),
                            e);
                    }

            return parameters;
        }

        public bool HasSomeValueChanged()
        {
            // Values count as changed only when they differ at the parameter's own decimal
            // precision.
            var notifyOriginal = ParameterList.Any(p => !IMUtilities.DoubleEquals(p.CurrentValue, p.OriginalValue, p.Decimals));
            if (Settings.Default.UseVerboseLogging)
                ParameterList.ForEach(p =>
                {
                    if (!IMUtilities.DoubleEquals(p.CurrentValue, p.OriginalValue, p.Decimals))
                        Log.ForContext<ParameterHelper>().Verbose($"{string.Format("Parameter {0} changed from {1} to {2}", p.Name, p.OriginalValue, p.CurrentValue)}");
                });

            var notifyCustom = false;
            // Stops at the first shown custom tab that reports a change; tabs after it are not
            // asked.
            foreach (var tab in InstrumentManager.Models.ApplicationModel.Instance.OpenedInstrument.Tabs)
            {
                if (tab.CustomUploadInterface != null)
                    if (tab.ShouldBeShown)
                        if (tab.CustomUploadInterface is ICustomTabParameters ctp)
                        {
                            notifyCustom = ctp.AnyValueChanged();
                            if (notifyCustom)
                                break;
                        }
            }

            return notifyOriginal || notifyCustom;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool VerifyAndShowParamErrors()
        {
            // Without the CanSeeEverything right, any problem blocks and returns false after
            // listing every problem in one error message.
            if (!PasswordHelper.Instance.CanSeeEverything)
            {
                var problems = IsEveryValueCorrect();
                if (problems.Count == 0)
                    return true;

                // E001 receives the number of problems as its format argument, and each problem
                // follows on its own tab-indented line.
                var errorMsg = string.Format(Properties.Warnings.E001 + Environment.NewLine, problems.Count);
                foreach (var problem in problems)
                    errorMsg += string.Format(Environment.NewLine + "\t{0}", problem);
                IMUtilities.ShowMessageError(errorMsg);
                return false;
            }

            var msg = Properties.Warnings.I079 + Environment.NewLine;
            var count = 0;
            // Privileged users are only warned about incorrect values they cannot edit, those
            // hidden or read-only, and the method still returns true.
            foreach (var p in ParameterList.Where(p => !p.EffectiveCorrectValue && (!p.IsVisible || p.IsCurrentlyReadOnly)))
            {
                msg += Environment.NewLine + $"\t{p.Comment}" + Environment.NewLine + $"\t{p.Name}";
                count++;
            }

            msg += Environment.NewLine + Environment.NewLine;

            msg += Properties.Warnings.I080;

            if (count > 0)
            {
                Log.ForContext<ParameterHelper>().Warning(msg);
                IMUtilities.ShowMessageError(msg);
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopulateRealCalibrationPoints()
        {
            // Missing parameters count as 0 throughout, so an absent P4C or P4D leaves the point
            // values unshifted.
            var returnStroke = GetParameter("P4C")?.CurrentValue ?? 0;
            var zeroWeight = GetParameter("P4B")?.CurrentValue ?? 0;
            var displaySubstractor = GetParameter("P4D")?.CurrentValue ?? 0;
            // The number of slots is the count of parameters whose names start with P55 and end in
            // 0.
            model.RealCalibrationMaxPoints = ParameterList
                .Where(p => p.Name.StartsWith("P55") && char.IsDigit(p.Name[2]) && p.Name.EndsWith("0"))
                .Count();
            model.CurrentRealCalibration = new List<RealCalibrationPoint>();
            // Slot names use two digits, so i = 3 reads P5503 for the raw value, P55303 for the
            // flag and P4A03 for the weight; only slots whose flag equals 1 are added.
            for (var i = 0; i < model.RealCalibrationMaxPoints; i++)
                if (GetParameter($"P55{i:00}") != null)
                    if ((GetParameter($"P553{i:00}")?.CurrentValue ?? 0).DoubleEquals(1.0))
                        model.CurrentRealCalibration.Add(
                            new RealCalibrationPoint(
                                GetParameter($"P4A{i:00}")?.CurrentValue ??
                                0,
                                (GetParameter($"P553{i:00}")?.CurrentValue ?? 0).DoubleEquals(1.0),
                                null,
                                ((GetParameter($"P55{i:00}")?.CurrentValue ?? 0) -
                                 returnStroke -
                                 displaySubstractor) / 100));

            var calibrationMode = GetParameter("P4E")?.CurrentValue ?? 0;
            // With no zero point and calibration mode other than 3, a zero point is appended:
            // weight P4B when P4D is 0, otherwise 0, at value -P4D.
            if (!model.CurrentRealCalibration.Any(p => p.Zero))
                if (calibrationMode != 3)
                    model.CurrentRealCalibration.Add(
                        new RealCalibrationPoint(displaySubstractor == 0 ? zeroWeight : 0, true, null, 0 - displaySubstractor));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateValuesAfterReading(Instrument instrument)
        {
            // Without downloaded sectors nothing is copied and InitValues stays true, marking the
            // values as not yet loaded.
            if (instrument.DownloadedSectors == null)
            {
                model.InitValues = true;
                return;
            }

            var parametersList = GetParameterListFromInstrument(instrument);
            foreach (var sector in instrument.DownloadedSectors.Sectors)
            {
                // The status word is stored in P38 without decimal scaling; when several sectors
                // carry it, the last one wins.
                if (!sector.Tags.TryGetValue("@@STATUS_WORD@@", out var status)) continue;
                var statusParam = GetParameter(parametersList, "P38");
                if (statusParam != null)
                {
                    var val = status;
                    statusParam.SetCurrentValue(val, true);
                }
            }

            foreach (var sector in instrument.DownloadedSectors.Sectors)
            foreach (var tag in sector.Tags)
            {
                var intParam = GetParameter(parametersList, tag.Key);
                if (intParam == null) continue;
                // Tags are stored as integers and scaled by the parameter's decimals, so 1234 with
                // 2 decimals becomes 12.34; tags with no parameter of the same name are ignored.
                var numVal = tag.Value / Math.Pow(10, intParam.Decimals);
                intParam.SetCurrentValue(numVal, true);
            }

            foreach (var tab in instrument.Tabs.Where(t => t.CustomUploadInterface != null && t.ShouldBeShown))
            {
                IServiceData customParamValue = null;
                // Stored custom values are keyed by the full type name of the tab's custom
                // interface; a missing entry passes null to SetParametersValue.
                instrument.CustomParametersValue?.TryGetValue(tab.CustomUploadInterface.GetType().ToString(),
                    out customParamValue);
                (tab.CustomUploadInterface as ICustomTabParameters)?.SetParametersValue(customParamValue);
            }

            model.InitValues = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetCurrentMax()
        {
            // For a legal selection whose approval code is not "C", the maximum is the largest of
            // P4F, P50 and P54, for example 3000, 6000 and 15000 give 15000, or 0 if any is
            // missing; otherwise it is P35 or 0.
            if (model.OpenedInstrument.SelectedIsLegal &&
                !string.Equals(model.OpenedInstrument.SelectedApproval.Code, "C"))
            {
                var realDiv = GetParameter("P4F")?.CurrentValue;
                var divByRealMin = GetParameter("P50")?.CurrentValue;
                var divByRealMax = GetParameter("P54")?.CurrentValue;
                if (realDiv.HasValue && divByRealMin.HasValue && divByRealMax.HasValue)
                    return Math.Max(realDiv.Value, Math.Max(divByRealMin.Value, divByRealMax.Value));
                return 0;
            }
            return GetParameter("P35")?.CurrentValue ?? 0;
        }
    }
}
