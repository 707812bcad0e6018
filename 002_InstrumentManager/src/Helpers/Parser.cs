/*
 * Loads an instrument's tabs and parameters from the database, cleans them up, and converts
 * between those parameters and the tag/value sectors stored on the device.
 * PopulateParametersProcedure runs a fixed pipeline: it builds tabs and parameters, removes
 * same-named duplicates, writes values taken from the instrument's selections, then computes
 * visibility. The sector methods work in the other direction. They rebuild tag dictionaries from
 * parameter values or from a supplied tag map, and serialize them into byte blocks closed by a tag
 * and CRC. The instance members share the ApplicationModel singleton and a ParameterHelper, while
 * the static overloads take their lists explicitly.
 */
using InstrumentManager.Context;
using InstrumentManager.Ext;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using Constants = InstrumentManager.Models.Constants;
using Parameters = InstrumentManager.Context.Parameters;
using InstrumentManager.Properties;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using static InstrumentManager.Models.Constants;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Instance methods read the shared model and pHelper; the static overloads receive instrument,
    /// tabs and parameter lists as arguments and keep no state of their own.
    /// </summary>
    public sealed class Parser
    {
        /// <summary>
        /// CurrentConfToSectors and the three-argument WriteConfTagsToSectors take the hardware
        /// code and firmware version from model.OpenedInstrument, so it must be set before they are
        /// called.
        /// </summary>
        readonly ApplicationModel model = ApplicationModel.Instance;
        /// <summary>
        /// Looked up by name in CurrentConfToSectors and WriteConfTagsToSectors, and its
        /// ParameterList feeds the one-argument LoadParValuesFromFile.
        /// </summary>
        readonly ParameterHelper pHelper = new ParameterHelper();

        public void LoadInstrumentList()
        {
            // Clear empties the old list object itself, so any other holder of that reference sees
            // it empty before the property is pointed at the new list.
            model.InstrumentList.Clear();
            model.InstrumentList = DBMethods.LoadInstrumentsList();
        }

        public async Task PopulateParameters(Instrument instrument)
        {
            // The whole pipeline runs on a thread-pool thread, so the instrument's tabs and
            // parameters are mutated off the caller's thread.
            await Task.Run(() =>
            {
                PopulateParametersProcedure(instrument);
            });
        }
        /// <summary>
        /// The order matters: duplicates are removed before values are written, so values land on
        /// the surviving parameters. Visibility comes last because it reads the CurrentValue of
        /// option parameters that SetSpecificValues has just set.
        /// </summary>
        private void PopulateParametersProcedure(Instrument instrument)
        {
            Parser.LoadParametersFromDB(instrument);

            RemoveDoubleParameters(instrument);
            SetSpecificValues(instrument);

            SetParametersVisibility(instrument);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadParametersFromDB(Instrument SelectedInstrument)
        {
            // Tabs are emptied on every call so that reloading an instrument rebuilds them instead
            // of appending a second copy.
            if (SelectedInstrument.Tabs == null)
            {
                SelectedInstrument.Tabs = new List<Tab>();
            }
            else
            {
                SelectedInstrument.Tabs.Clear();
            }

            using (var ctx = new IContext())
            {
                // Tabs get sequential IDs 0, 1, 2… in load order. Each Parameter.TabID stores this
                // ID, and SetParametersVisibility finds a parameter's tab through it.
                int countMarker = 0;
                // Tabs come ordered by Index, with Name breaking ties.
                var tabList = ctx.InstrumentTabs.AsNoTracking().
                    Where(i => i.InstrumentId == SelectedInstrument.Id).
                    Select(n => n.Tabs).
                    OrderBy(c => c.Index).ThenBy(v => v.Name);
                foreach (var tab in tabList)
                {
                    Tab m = new Tab
                    {
                        ID = countMarker++,
                        Name = tab.Name,
                        Index = tab.Index,

                        CustomUploadInterface = ApplicationModel.GetCustomUploadServiceNewInstance(tab.CustomUploadInterface)
                    };

                    // The upload service, when the tab names one, is given a back-reference to the
                    // instrument it belongs to.
                    if (m.CustomUploadInterface != null) m.CustomUploadInterface.Instrument = SelectedInstrument;

                    // A null GroupName sorts as an empty string, so ungrouped parameters come
                    // first. A null GroupIndex sorts last within its group, and Comment breaks the
                    // remaining ties.
                    foreach (Parameters par in
                        tab.TabParameters.Select(p => p.Parameters).
                        OrderBy(p => p.GroupName ?? String.Empty).
                        ThenBy(p => p.GroupIndex ?? int.MaxValue).
                        ThenBy(p => p.Comment))
                    {
                        var paramEnabled = ctx.ParameterEnabled.AsNoTracking().
                            Where(k => k.ParameterId == par.Id);
                        List<ConditionalVisibility> tmpConditionList = new List<ConditionalVisibility>();
                        // Enable rows are queried once per parameter; with no rows the parameter
                        // keeps an empty condition list.
                        if (paramEnabled.Any())
                        {
                            // Rows are grouped by the controlling parameter, and each group
                            // becomes one ConditionalVisibility. For example, rows (IfParameter 5,
                            // IsValue 1), (5, IsValue 2) and (5, IsNotValue 0) give one entry
                            // tagged with parameter 5's name, with Values [1, 2] and NotValues
                            // [0].
                            var conditions = paramEnabled.GroupBy(cond => cond.IfParameter).
                                Select(grp => grp.ToList());
                            foreach (var condition in conditions)            //For each condition 
                            {
                                var conditionId = condition.First().IfParameter;
                                // The Tag is the controlling parameter's name, or null when no
                                // parameter has that id.
                                var paramSource = ctx.Parameters.AsNoTracking().
                                    FirstOrDefault(pik => pik.Id == conditionId)?.Name;
                                tmpConditionList.Add(new ConditionalVisibility
                                {
                                    Tag = paramSource,
                                    Values = condition.Where(p => p.IsValue != null).Select(p => (double)p.IsValue).ToList(),
                                    NotValues = condition.Where(p => p.IsNotValue != null).Select(p => (double)p.IsNotValue).ToList()
                                });
                            }
                        }

                        var options = par.ParameterOptions;
                        List<ParameterOption> tmpOptionList = new List<ParameterOption>();
                        // Each option records its name, the name of the parameter that switches
                        // it, and the value that activates it; SetParametersVisibility compares
                        // that parameter's current value with ActiveValue.
                        foreach (var popt in options)
                        {
                            var opt = ctx.Options.
                                FirstOrDefault(op => op.Id == popt.OptionId);
                            tmpOptionList.Add(new ParameterOption
                            {
                                Name = opt.Name,
                                OpzParamName = opt.Parameters.Name,
                                ActiveValue = opt.ActiveValue,
                            });
                        }

                        // Min and Max become a numeric limit written with invariant culture (0.5
                        // stays "0.5" in any locale), else the name of another parameter supplying
                        // the limit, else null. IsHidden 1 gives Hidden and not visible; 0 gives
                        // visible; any other value gives neither. A missing GroupIndex becomes
                        // int.MaxValue.
                        Parameter u = new Parameter(SelectedInstrument)
                        {
                            Id = par.Id,
                            Name = par.Name,
                            Comment = par.Comment,
                            SevenSegment = par.SevenSegment,
                            UnitOfMeasurement = par.UnitOfMeasurement,
                            DefaultVal = par.DefaultVal,
                            Min = par.MinVal != null ? par.MinVal.Value.ToString(CultureInfo.InvariantCulture) : par.MinPar != null ? par.Parameters3.Name : null,
                            Max = par.MaxVal != null ? par.MaxVal.Value.ToString(CultureInfo.InvariantCulture) : par.MaxPar != null ? par.Parameters2.Name : null,
                            GroupName = par.GroupName,
                            GroupIndex = par.GroupIndex ?? Int32.MaxValue,
                            Hidden = par.IsHidden == 1,
                            ReadOnly = par.IsReadOnly == 1,
                            Protected = par.IsProtected,
                            IsVisible = par.IsHidden == 0,
                            ConditionalVisibilities = tmpConditionList,
                            TabID = m.ID,
                            Options = tmpOptionList,
                            Programs = par.ParameterPrograms.Select(p => (int)p.Programs.Code).ToList(),
                            Legals = par.ParameterLegals.Select(p => p.Legals.Legal).ToArray(),
                            HwCodes = par.ParameterHWCodes.Select(p => p.HWCodes.Code).ToList(),
                            IsIp = Models.IpState.No,
                        };

                        // Only a parameter with more than one type row gets a TypeNumber, combo
                        // list or current value here; with zero or one row these are left as
                        // constructed.
                        if (par.ParameterTypes?.Count > 1)
                        {
                            // TypeNumber comes from the first type row's Type text and stays
                            // unchanged if that text is not an integer.
                            if (int.TryParse(par.ParameterTypes.ElementAt(0).Type, out int val))
                            {
                                u.TypeNumber = val;
                            }

                            // Type 103 marks the AB half and type 102 the CD half of a split
                            // parameter; neither gets combo items. Every other type becomes a
                            // combo.
                            if (u.TypeNumber == 103)
                            {
                                u.IsIp = Models.IpState.AB;
                            }
                            else if (u.TypeNumber == 102)
                            {
                                u.IsIp = Models.IpState.CD;
                            }
                            else
                            {
                                // Items are sorted by FwValue. The boolean is true when FwValue
                                // has the bit at position DefaultVal set: with DefaultVal 2 the
                                // mask is 4, so FwValue 5 (binary 101) gives true and FwValue 2
                                // gives false.
                                u.ComboValues = par.ParameterTypes.OrderBy(p => p.FwValue).
                                Select(p => new TypeComboItem(
                                    par.Name,
                                    IMUtilities.ResxOrDefault(p.ComboDisplay, typeof(Combos)),
                                    p.FwValue.Value,
                                    p.IsProtected,
                                    (p.FwValue & (1 << (int)par.DefaultVal)) != 0,
                                    p.ParameterTypesLegals.Select(c => c.Parameter.Name).ToList()
                                    )).ToList();
                            }

                            u.SetCurrentValue(par.DefaultVal);
                        }

                        m.Parameters.Add(u);
                    }

                    // Only after the whole tab is built is each AB parameter paired with a CD
                    // parameter of the same tab. The CD parameter must share the first two name
                    // characters and include all of the AB's legals, programs, hardware codes and
                    // options; the first such CD in tab order wins.
                    var ipParametersAB = m.Parameters.Where(p => p.IsIp == IpState.AB).ToList();

                    foreach(var ipAb in ipParametersAB)
                    {
                        var parametersCD = m.Parameters.Where((p) => { return (p.IsIp == IpState.CD) && ipAb.Name.Substring(0, 2) == p.Name.Substring(0, 2); }).ToList();

                        Parameter finalParameter = null;

                        foreach(var lastCD in parametersCD)
                        {
                            if(ipAb.Legals.ToList().All(lastCD.Legals.ToList().Contains) && 
                                ipAb.Programs.All(lastCD.Programs.Contains) &&
                                ipAb.HwCodes.All(lastCD.HwCodes.Contains) &&
                                ipAb.Options.All(lastCD.Options.Contains))
                            {
                                finalParameter = lastCD;
                                break;
                            }
                        }


                        // Without a matching CD no placeholder is built. The AB parameter is still
                        // hidden by the loop below.
                        if(finalParameter == null)
                        {
                            Log.ForContext<Parser>().Information($"No correct CD value for {ipAb.Id}, {ipAb.Name}.");
                            continue;
                        }

                        // The placeholder takes its name from the first two characters plus "XX",
                        // copies the AB parameter's Id and carries type 104. Its default packs the
                        // AB default into the upper 16 bits and the CD default into the lower: AB
                        // 3 and CD 7 give (3 << 16) + 7 = 196615.
                        var parXX = new Parameter(SelectedInstrument)
                        {
                            Id = ipAb.Id,
                            Name = ipAb.Name.Substring(0, 2)+"XX",
                            Comment = ipAb.Comment,
                            SevenSegment = ipAb.SevenSegment,
                            UnitOfMeasurement = ipAb.UnitOfMeasurement,
                            DefaultVal = ((int)ipAb.DefaultVal << 16) + finalParameter.DefaultVal,
                            GroupName = ipAb.GroupName,
                            GroupIndex = ipAb.GroupIndex,
                            Hidden = ipAb.Hidden,
                            ReadOnly = ipAb.ReadOnly,
                            Protected = ipAb.Protected,
                            IsVisible = ipAb.IsVisible,
                            TabID = m.ID,
                            ConditionalVisibilities = ipAb.ConditionalVisibilities,
                            ComboValues = new List<TypeComboItem>(),
                            TypeNumber = 104,
                            Options = ipAb.Options,
                            Programs = ipAb.Programs,
                            Legals = ipAb.Legals,
                            HwCodes = ipAb.HwCodes,
                            IsIp = Models.IpState.Placeholder,
                        };

                        parXX.SetCurrentValue(parXX.DefaultVal);
                        // GroupIndex is used as the list position. An index beyond the number of
                        // parameters already in the tab, such as a missing GroupIndex stored
                        // as int.MaxValue, places it at the end.
                        m.Parameters.Insert(Math.Min((int)parXX.GroupIndex.Value, m.Parameters.Count), parXX);
                    }

                    // Both halves are hidden so that only the combined placeholder, whose IsIp is
                    // Placeholder, stays visible for the pair.
                    foreach(var par in m.Parameters.Where(p => p.IsIp == IpState.AB || p.IsIp == IpState.CD))
                    {
                        par.IsVisible = false;
                    }

                    // The tab joins the instrument only after its parameters and placeholders are
                    // complete.
                    SelectedInstrument.Tabs.Add(m);
                }
            }
        }

        private void RemoveDoubleParameters(Instrument instrument)
        {
            // The flattened parameter list is taken before any removal, and the static overload
            // removes entries from the tabs rather than from that list.
            RemoveDoubleParameters(instrument, instrument.Tabs, ParameterHelper.GetParameterListFromInstrument(instrument));
        }
        /// <summary>
        /// For every name occurring more than once, except "EC" in any letter case, one parameter
        /// is kept and the rest are removed from their tabs. The kept one must fit the selected
        /// hardware code, program, approval and options, with the most options preferred. When none
        /// fits, the first parameter with that name in the list is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveDoubleParameters(Instrument SelectedInstrument, List<Tab> Tabs, List<Parameter> ParameterList)
        {
            var tags = ParameterList.
                        GroupBy(p => p.Name).Where(x => x.Count() > 1 && !string.Equals(x.Key, "EC", StringComparison.InvariantCultureIgnoreCase)).Select(y => y.First().Name);
            foreach (var tag in tags)
            {
                var tmpOptionList = new List<ParameterOption>();
                // Selected options are converted to ParameterOption form so that
                // ParameterOptionComparer can match them against each candidate's Options.
                foreach (Option i in SelectedInstrument.SelectedOpzs)
                    tmpOptionList.Add(new ParameterOption
                    {
                        Name = i.Name,
                        OpzParamName = i.LinkedName,
                        ActiveValue = i.ActiveValue
                    });

                var parList = ParameterList.Where(p => p.Name == tag && p.HwCodes.WeakContains((long)SelectedInstrument.SelectedHwCode.Code) &&
                (p.Programs.WeakContains(SelectedInstrument.SelectedProgram ?? 0)) && (p.Legals.ToList().WeakContains(SelectedInstrument.SelectedApproval.Code)));

                parList = parList.Where(p => p.Options.WeakContains(tmpOptionList, new ParameterOptionComparer()));
                // Sorting by option count descending puts the most specific candidate first.
                // parList stays a lazy query and is re-evaluated by each Count and First call.
                parList = MoreLinq.MoreEnumerable.OrderBy(parList, p => p.Options.Count, MoreLinq.OrderByDirection.Descending);

                var correctOne = parList.Count() > 0 ? parList.First() : ParameterList.First(p => p.Name == tag);
                if (parList.Count() != 1)
                {
                    Log.ForContext<Parser>().Verbose($"{tag}: multiple parameters selected ({parList.Count()}), selecting row with more Options");
                }

                // Every other parameter with the same name but a different Id is treated as a
                // loser, including ones from other tabs.
                var wrongParameter = ParameterList.Where(p => p.Name == tag).Where(p => p.Id != correctOne.Id);

                foreach (var wrongPar in wrongParameter)
                {
                    var wrongTab = Tabs.FirstOrDefault(p => p.Parameters.Where(z => z.Id == wrongPar.Id).Any());
                    long phId = -1;
                    // A placeholder copies its AB parameter's Id, so when a losing parameter is an
                    // AB half, a second removal by the same Id takes out another entry with that
                    // Id in the tab. That entry can be the placeholder built from it. The phId > 0
                    // check skips this for non-positive Ids.
                    if (wrongPar.IsIp == IpState.AB)
                    {
                        phId = wrongPar.Id;
                    }

                    if (wrongTab != null)
                    {
                        wrongTab.Parameters.Remove(wrongTab.Parameters.FirstOrDefault(p => p.Id == wrongPar.Id));
                        if (phId > 0)
                        {
                            wrongTab.Parameters.Remove(wrongTab.Parameters.FirstOrDefault(p => p.Id == phId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the options whose linked tag in the map equals their ActiveValue. A null
        /// instrument or null map gives an empty list, and an empty map returns the instrument's
        /// own SelectedOpzs list object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Option> GetSelectedOptions(Instrument selectedInstrument, Dictionary<string, int> tags)
        {
            var optionList = new List<Option>();
            if (selectedInstrument == null) return optionList;
            if (tags == null) return optionList;

            if (tags.Count == 0)
                return selectedInstrument.SelectedOpzs;
            foreach (Option o in selectedInstrument.Opzs)
            {
                string LinkedName = o.LinkedName;

                if (!tags.ContainsKey(LinkedName))
                    continue;
                // Every option linked to "FLR" is taken when that tag has both bits 4 and 8 set,
                // whatever its ActiveValue: 12 qualifies (12 & 4 = 4, 12 & 8 = 8), 4 does not.
                if (LinkedName != "FLR")
                {
                    if (tags[LinkedName] == o.ActiveValue)
                        optionList.Add(o);
                    continue;
                }
                if ((tags[LinkedName] & 4) == 4 && (tags[LinkedName] & 8) == 8)
                {
                    optionList.Add(o);
                }
            }
            return optionList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetSpecificValues(Instrument instrument)
        {
            if (instrument is null)
            {
                return;
            }
            var parList = instrument.ParametersList;
            string tag = string.Empty;
            // tag is updated before each step, so the fatal log names the parameter being handled
            // when an exception occurs; the exception is then rethrown. Parameters that do not
            // exist are simply skipped.
            try
            {
                Parameter par;

				tag = Methods.Constants.Parameter.HwCodeFromParameter;
				if ((par = ParameterHelper.GetParameter(parList, tag)) != null)
                    par.SetCurrentValue(instrument.SelectedHwCode.Code);

				tag = Methods.Constants.Parameter.SecondaryFirmwareVersionParameter;
				// The firmware parameter is set only when SelectedFirmware, with the primary
				// version string removed, parses as an integer; otherwise it keeps its value.
				if ((par = ParameterHelper.GetParameter(parList, tag)) != null &&
                    int.TryParse(instrument.SelectedFirmware.
                        Replace(Methods.Constants.Parameter.PrimaryFirmwareVersionString, string.Empty), out int firmwareVersion))
					par.SetCurrentValue(firmwareVersion);

				tag = Methods.Constants.Parameter.MainProgram;
				if ((par = ParameterHelper.GetParameter(parList, tag)) != null)
                    par.SetCurrentValue(instrument.SelectedProgram ?? 0);

				tag = Methods.Constants.Parameters.MetrologicalParameters;
				if ((par = ParameterHelper.GetParameter(parList, tag)) != null)
                {
                    // The approval's metrological flag gets bit 4 added when a selected option has
                    // the name stored in MagneteForceValue: FlagMetrico 1 becomes 5.
                    var metricParam = instrument.SelectedApproval.FlagMetrico;
                    if (instrument.SelectedOpzs.Select(p => p.Name).Contains(Methods.Constants.Parameters.MagneteForceValue))
                        metricParam |= 4;
                    par.SetCurrentValue(metricParam);
                }

				tag = Methods.Constants.Parameters.MagneteForceValue;
				if ((par = ParameterHelper.GetParameter(parList, tag)) != null)
                {
                    // The value is 1 when the approval's complete flag has bit 4 set, else 0.
                    var isPh2Flexible = ((instrument.SelectedApproval.CompleteFlagMetrico & 4 ) == 4) ? 1 : 0;
                    par.SetCurrentValue(isPh2Flexible);
                }

				tag = Methods.Constants.Parameter.FieldbusParameter;
				// The fieldbus parameter is set only when the hardware code carries a fieldbus
				// value.
				if ((par = ParameterHelper.GetParameter(parList, tag)) != null && instrument.SelectedHwCode.Fieldbus.HasValue)
                    par.SetCurrentValue(instrument.SelectedHwCode.Fieldbus.Value);

                // These option writes run after the fixed steps above, so an option linked to one
                // of those tags overwrites its value. "FLR" options are skipped.
                foreach (Option option in instrument.SelectedOpzs)
                {
                    tag = option.LinkedName;
                    if (tag == "FLR")
                        continue;
                    if ((par = ParameterHelper.GetParameter(parList, tag)) == null)
                        continue;

                    par.SetCurrentValue(option.ActiveValue);
                }
            }
            catch (Exception e)
            {
                // The parameter list is joined using each parameter's ToString for the log entry.
                Log.ForContext<Parser>().Fatal(e, $"Error while parsing Parameter list: {tag}, current List: " + string.Join(", ", parList));
                throw;
            }
        }

		// Set all Parameters Visibility based on their Option activated value. Check also if all legals are satisfied for the current model.
		private void SetParametersVisibility(Instrument instrument)
        {
            SetParametersVisibility(ParameterHelper.GetParameterListFromInstrument(instrument), instrument, instrument.Tabs);
        }
        /// <summary>
        /// Hidden parameters are skipped entirely. A parameter with options has IsVisible reset to
        /// false, then set true if any option's linked parameter currently equals its ActiveValue;
        /// options whose linked parameter is missing do not count. Program, hardware-code and legal
        /// restrictions can then only turn visibility off.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetParametersVisibility(List<Parameter> parametersList, Instrument selectedInstrument, List<Tab> Tabs)
        {
            foreach (var par in parametersList)
            {
                if (par.Hidden) continue;

                if (par.Options.Any())
                {
                    par.IsVisible = false;
                    foreach (var op in par.Options)
                    {
                        var opzParameter = ParameterHelper.GetParameter(parametersList, op.OpzParamName);
                        if (opzParameter == null)
                            continue;
                        if (IMUtilities.DoubleEquals(opzParameter.CurrentValue, op.ActiveValue))
                        {
                            par.IsVisible = true;
                        }
                    }
                }
                // An empty Programs, HwCodes or Legals collection means no restriction of that
                // kind.
                if (par.Programs.Any())
                {
                    if (!par.Programs.Contains(selectedInstrument.SelectedProgram ?? 0))
                    {
                        par.IsVisible = false;
                    }
                }
                if (par.HwCodes.Any())
                {
                    if (!par.HwCodes.Contains(selectedInstrument.SelectedHwCode.Code))
                    {
                        par.IsVisible = false;
                    }
                }
                if (par.Legals.Any())
                {
                    if (!par.Legals.Contains(selectedInstrument.SelectedApproval.Code))
                    {
                        par.IsVisible = false;
                    }
                }

                // IsCurrentlyShown also requires the parameter's tab not to be the one named
                // "Indirizzamento ID Parametri"; the tab is looked up through TabID.
                par.IsCurrentlyShown = par.IsVisible && (Tabs.FirstOrDefault(p => p.ID == par.TabID).Name != "Indirizzamento ID Parametri");
            }
        }

        /// <summary>
        /// Each sector becomes a byte block made of its tags ordered by ordinal key. Each tag is
        /// written as the key's encoded bytes followed by its 4-byte integer value, and the block
        /// is then closed with the tag and CRC. The result is keyed by sector Index, and
        /// Dictionary.Add throws on a duplicate Index.
        /// </summary>
        public Dictionary<int, List<byte>> GenerateRawSectors(List<Sector> sectors)
        {
            var rawSectors = new Dictionary<int, List<byte>>();
            foreach (Sector sector in sectors)
            {
                var conf = new List<byte>();
                foreach (var tag in sector.Tags.OrderBy(x => x.Key, StringComparer.Ordinal))
                {
                    conf.AddRange(Encoding.Default.GetBytes(tag.Key));
                    conf.AddRange(BitConverter.GetBytes(tag.Value));
                }

                AddCrcToConf(ref conf, false);

                var menuIndex = Ext.Extensions.IndexOfArray(sector.RawBytes.ToArray(), Models.Constants.Tags.MenuBytes);
                // Only with exactly one sector is the menu block found in its raw bytes copied
                // after the CRC. A length is read 4 bytes after the marker and 8 + length bytes
                // are copied from the marker on: a length of 100 copies 108 bytes.
                if (sectors.Count == 1 && menuIndex >= 0)
                {
                    var menuLength = BitConverter.ToInt32(sector.RawBytes.ToArray(), menuIndex + 4);
                    conf.AddRange(sector.RawBytes.Skip(menuIndex).Take(8 + menuLength));
                }

                rawSectors.Add(sector.Index, conf);
            }

            return rawSectors;
        }

        public async Task<List<Sector>> GetSectorToUpload(Instrument instrument, List<Sector> downloadedBeforeUpdate, List<Sector> downloadedAfterUpdate, HardwareCode hwCode, Version version, bool isLegacy)
        {
            // Parameters are loaded first when the instrument has none, since both paths read
            // CurrentIntValue from them.
            if (instrument.ParametersList == null || instrument.ParametersList.Count == 0)
                await PopulateParameters(instrument);

            if (!isLegacy)
                return GetSectorForFirmwareUpdateCurrent(instrument, downloadedBeforeUpdate, downloadedAfterUpdate);

            // The legacy path needs sector 0 from before the update, because identity values are
            // read from its raw bytes; without it the result is null.
            if (!downloadedBeforeUpdate.Any(p => p.Index == 0))
                return null;

            return GetSectorForFirmwareUpdateLegacy(instrument, downloadedBeforeUpdate.First(p => p.Index == 0).RawBytes, downloadedAfterUpdate, hwCode, version);
        }

        /// <summary>
        /// The output follows the reference structure: tags only in the old sectors are dropped. A
        /// tag already present keeps its old value, the first occurrence winning across old
        /// sectors. A new tag takes the matching parameter's CurrentIntValue, else the reference's
        /// own value.
        /// </summary>
        private List<Sector> GetSectorForFirmwareUpdateCurrent(Instrument instrument, List<Sector> oldSectors, List<Sector> referenceStructure)
        {
            var list = new List<Sector>();
            var oldTags = new Dictionary<string, int>();

            foreach (Sector oldSector in oldSectors)
            {
                foreach (var tag in oldSector.Tags)
                {
                    if (!oldTags.ContainsKey(tag.Key))
                        oldTags.Add(tag.Key, tag.Value);
                }
            }

            foreach (Sector reference in referenceStructure)
            {
                Sector tmp = new Sector
                {
                    Index = reference.Index
                };

                foreach (var tag in reference.Tags)
                {
                    if (oldTags.ContainsKey(tag.Key))
                    {
                        tmp.Tags.Add(tag.Key, oldTags[tag.Key]);
                        continue;
                    }

                    var parameter = ParameterHelper.GetParameter(instrument.ParametersList, tag.Key);
                    tmp.Tags.Add(tag.Key, parameter?.CurrentIntValue ?? tag.Value);
                }

                list.Add(tmp);
            }

            return list;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<Sector> GetSectorForFirmwareUpdateLegacy(Instrument instrument, List<byte> oldRomSecret, List<Sector> newSectors, HardwareCode hwCode, Version version)
        {
            var list = new List<Sector>();
            // Only identity entries with a positive size are used; a missing hardware code looks
            // them up as code 0.
            var identityParameters = IdentityParametersLocation.Get(hwCode?.Code ?? 0, version).Where(p => p.Size > 0);

            foreach (Sector newSector in newSectors)
            {
                Sector tmp = new Sector
                {
                    Index = newSector.Index
                };
                int value = 0;

                foreach (var parameter in newSector.Tags)
                {
                    var parameterList = instrument.ParametersList;

                    if (identityParameters.Select(p => p.Name).Contains(parameter.Key))
                    {
                        var identityParameter = identityParameters.First(p => p.Name == parameter.Key);
                        var buffer = new byte[4];
                        // Size bytes at Addr in the old sector 0 are copied into a zeroed 4-byte
                        // buffer and read in machine byte order. On little-endian hardware, bytes
                        // 34 12 with Size 2 give 0x1234 = 4660.
                        Array.Copy(oldRomSecret.ToArray(), identityParameter.Addr, buffer, 0L, identityParameter.Size);
                        value = BitConverter.ToInt32(buffer, 0);
                    }
                    else
                    {
                        string tag = parameter.Key;
                        try
                        {
                            // A tag that matches no parameter keeps the value from the new
                            // firmware's sector.
                            value = ParameterHelper.GetParameter(parameterList, tag)?.CurrentIntValue ?? parameter.Value;
                        }
                        catch (Exception e)
                        {
                            Log.ForContext<Parser>().Fatal(e, $"Error while reading Parameter: {tag}, current List: " + string.Join(", ", parameterList));
                            throw;
                        }
                    }

                    tmp.Tags.Add(parameter.Key, value);
                }

                list.Add(tmp);
            }

            return list;
        }

        /// <summary>
        /// Sectors are copied with each tag replaced by the current parameter value, and RawBytes
        /// is shared with the source sector rather than copied. Identity tags for the opened
        /// instrument keep their stored value unless overwriteAll is set. Tags without a parameter
        /// also keep their stored value.
        /// </summary>
        public List<Sector> CurrentConfToSectors(List<Sector> currentlyStoredSectors, bool overwriteAll)
        {
            var list = new List<Sector>();

            foreach (Sector s in currentlyStoredSectors)
            {
				Sector tmp = new Sector
				{
					Index = s.Index,
					RawBytes = s.RawBytes,
					MetricParameterChanged = false
				};

				foreach (var par in s.Tags)
                {
                    int v = par.Value;

                    if (overwriteAll || !IdentityParametersLocation.Get(model.OpenedInstrument.SelectedHwCode.Code, model.OpenedInstrument.SelectedFwVersion).Any(m => m.Name == par.Key))
                    {
                        Parameter parameter = pHelper.GetParameter(par.Key);

                        if (parameter != null)
                        {
                            v = parameter.CurrentIntValue;

                            // The flag is raised when a value changes on a protected parameter, or
                            // on a combo whose stored value's item is protected. Once raised, it
                            // is not rechecked for the sector's remaining tags.
                            if (!tmp.MetricParameterChanged && v != par.Value &&
                                (parameter.Protected || (parameter.IsCombo && (parameter.ComboValues.FirstOrDefault(c => c.Value == par.Value)?.IsProtected ?? false))))
                            {
                                tmp.MetricParameterChanged = true;
                            }
                        }
                    }

                    tmp.Tags.Add(par.Key, v);
                }

                list.Add(tmp);
            }

            return list;
        }

        public List<Sector> WriteConfTagsToSectors(Dictionary<string, int> tags, List<Sector> currentlyStoredSectors, bool overwriteAll)
        {
            return WriteConfTagsToSectors(model.OpenedInstrument, tags, currentlyStoredSectors, overwriteAll);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Sector> WriteConfTagsToSectors(Instrument instrument, Dictionary<string, int> tags, List<Sector> currentlyStoredSectors, bool overwriteAll)
        {
            var list = new List<Sector>();
            foreach (Sector s in currentlyStoredSectors)
            {
				Sector tmp = new Sector
				{
					Index = s.Index,
					RawBytes = s.RawBytes,
					MetricParameterChanged = false
				};
				

                foreach (var par in s.Tags)
                {
                    var tmpParId = par.Key;

                    if (!tags.ContainsKey(par.Key))
                    {
                        Log.ForContext<Parser>().Warning($"Sector contains a tag {par.Key} not present in the current instrument");
                        continue;
                    }

					var tmpParVal = par.Value;

                    // Identity tags keep their stored value unless overwriteAll is set, even when
                    // the map holds a different value for them.
                    if (overwriteAll || !IdentityParametersLocation.Get(instrument.SelectedHwCode.Code, instrument.SelectedFwVersion).Any(m => m.Name == tmpParId))
                    {
                        tmpParVal = tags[tmpParId];

                        Parameter parameter = pHelper.GetParameter(tmpParId);

                        if (parameter != null && !tmp.MetricParameterChanged && tmpParVal != par.Value &&
                            (parameter.Protected || (parameter.IsCombo && (parameter.ComboValues.FirstOrDefault(c => c.Value == par.Value)?.IsProtected ?? false))))
                        {
                            tmp.MetricParameterChanged = true;
                            Log.ForContext<Parser>().Verbose($"Changing protected Parameter '{parameter.Name} ({parameter.Comment})'");
                        }
                    }

                    tmp.Tags.Add(tmpParId, tmpParVal);
                }

                list.Add(tmp);
            }

            return list;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddCrcToConf(ref List<Byte> conf, bool skipHeader)
        {
			if (conf.Skip(conf.Count - 8).Take(4).ToArray().SequenceEqual(Encoding.Default.GetBytes(Methods.Constants.Tags.SmartSuiteTag)))
			{
				conf = conf.Take(conf.Count - 8).ToList();
			}

			conf.AddRange(Encoding.Default.GetBytes(Methods.Constants.Tags.SmartSuiteTag));
			// The CRC covers the data before the tag, skipping the first 80 bytes when skipHeader
			// is set. With 200 data bytes, the tag occupies bytes 200–203 and the CRC is taken
			// over bytes 0–199, or 80–199. It is written at bytes 204–207.
			if (!skipHeader)
				conf.AddRange(BitConverter.GetBytes((int)CalcHelper.CalcCRCFlash(conf.Take(conf.Count - 4).ToArray())));
			else
				conf.AddRange(BitConverter.GetBytes((int)CalcHelper.CalcCRCFlash(conf.Skip(80).Take(conf.Count - 80 - 4).ToArray())));
		}

        public static Dictionary<string, int> LoadTagsFromFile(string fileName)
        {
            Dictionary<string, int> tags;

			// The first 80 bytes are skipped, and the rest is read as 8-byte records of a 4-byte
			// name and a 4-byte integer. A file ending with the tag and CRC from AddCrcToConf
			// yields one more entry keyed by that tag, and a repeated name makes Dictionary.Add
			// throw.
			byte[] bytesArray = File.ReadAllBytes(fileName).Skip(80).ToArray();
			tags = new Dictionary<string, int>();

			for (int k = 0; k < bytesArray.Length; k += 8)
			{
				string par = Encoding.Default.GetString(bytesArray.Skip(k).Take(4).ToArray());
				int val = BitConverter.ToInt32(bytesArray, k + 4);
				tags.Add(par, val);
			}

			return tags;
		}

        public void LoadParValuesFromFile(Dictionary<string, int> tags)
        {
            LoadParValuesFromFile(pHelper.ParameterList, tags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadParValuesFromFile(List<Parameter> ParametersList, Dictionary<string, int> tags)
        {
            // The raw "EC" value is also copied unscaled into "EC1" before the loop; a later "EC1"
            // entry in the map overwrites it.
            if (tags.ContainsKey("EC"))
            {
                Parameter par;
                if ((par = ParameterHelper.GetParameter(ParametersList, "EC1")) != null)
                    par.SetCurrentValue(tags["EC"]);
            }

            foreach (var tag in tags)
            {
                Parameter par;
                if ((par = ParameterHelper.GetParameter(ParametersList, tag.Key)) != null)
                    par.SetCurrentValue(tag.Value / Math.Pow(10, par.Decimals));
            }
        }
    }

}
