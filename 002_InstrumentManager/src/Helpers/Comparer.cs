/*
 * Builds side-by-side value lists for comparing two parameter sets, each taken from a saved
 * configuration file or read from a connected instrument. Browse loads a configuration chosen in a
 * dialog, and Connect reads an instrument's memory over the serial port. Each returns a dictionary
 * from parameter id to current value and fills the instrument's CustomTabValuesForCompare. Compare
 * then takes two such dictionaries and the instrument that describes their parameters, and
 * produces ComparedParameter rows for the grid. The static helper instances are shared by every
 * Comparer and by the static Compare and Connect methods.
 */
using InstrumentManager.Ext;
using InstrumentManager.Configurations;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.ViewModels;
using InstrumentManager.Windows;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace InstrumentManager.Helpers
{
    public class Comparer
    {
        /// <summary>
        /// Taken from the application model in the constructor and used only by Browse to load the
        /// instrument that matches a configuration file.
        /// </summary>
        private readonly ConfigurationsHelper confHelper;
        /// <summary>
        /// Static, so one sector reader, Modbus helper, parameter helper and parser serve every
        /// call of the static and instance methods.
        /// </summary>
        private static readonly SectorsManager sectorsManager = new SectorsManager();
        private static readonly ModbusHelper modbusHelper = new ModbusHelper();
        private static readonly ParameterHelper pHelper = new ParameterHelper();
        private static readonly ApplicationModel model = ApplicationModel.Instance;
        private static readonly Parser parser = new Parser();
        //Add new parameter's labels to this list if they need to be shown even
        //if the parameter is hidden in the UI settings.
        private static readonly List<string> showAnyway = new List<string> {
            "vn_FullyOpen", "y_islegacyInstr", "y_HasNegativeFlow", "y_HasHumidity",
            "y_Protocol", "y_HasLineVoltageBalance", "y_HasLineCurrentBalance",
            "y_HasCurrentDenseOverlay", "y_HasCurrentProfile", "y_HasDPMet",
            "y_HasDPDewPoint", "y_HasTLoop", "y_HasGasSampler", "y_HasTouchCal",
            "y_PackageNumber", "y_HasPresBaro", "y_HasRedundTemp", "y_HasMeasureBuff",
            "y_HasSCChecksum", "dp_FlowRateTest", "y_SpecialState"
        };

        public Comparer()
        {
            // The singleton model must already hold its configuration helper when a Comparer is
            // created, because the reference is copied once here.
            confHelper = model.configurationHelper;
        }

        //Generic method to show in the datagrid the value of the parameters of 2 configs or instruments
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ComparedParameter> Compare(
            Instrument instrument,
            Dictionary<string, double> values1,
            Dictionary<string, double> values2)
        {
            var result = new List<ComparedParameter>();
            // Only ids present in both dictionaries become rows, so a parameter known to one
            // source alone is silently dropped; ToList fixes the set before iterating.
            foreach (var parId in values1.Keys.Intersect(values2.Keys).ToList())
            {
                var parameter = ParameterHelper.GetParameter(instrument.ParametersList, parId);
                // The unitNumber parameter is always left out. Other parameters need to be
                // currently shown, unless their name is in showAnyway.
                if (parameter != null && !parameter.Name.Equals("unitNumber") && (parameter.IsCurrentlyShown == true || showAnyway.Contains(parameter.Name)))
                {
                    var currentTab = instrument.Tabs.FirstOrDefault(p => p.ID == parameter.TabID);
                    //parameters of this tab and of custom tabs are skipped
                    if (currentTab.Name == "READ" || currentTab.CustomUploadInterface != null)
                    {
                        continue;
                    }

                    string currentTabName = currentTab.Name.ResxOrDefault(typeof(Messages));
                    var parGroupName = parameter.GroupName.ResxOrDefault(typeof(Groups));
                    // When the group name resolves to null or empty, the row is grouped under its
                    // tab name instead, so it still appears under a heading.
                    result.Add(new ComparedParameter
                    {
                        TabName = currentTabName,
                        GroupName = string.IsNullOrEmpty(parGroupName) ? currentTabName : parGroupName,
                        ParameterName = parId.ResxOrDefault(typeof(Parameters)),
                        Value1 = values1[parId],
                        Display1 = parameter.GetLabelValue(values1[parId]),
                        Value2 = values2[parId],
                        Display2 = parameter.GetLabelValue(values2[parId])
                    });
                }

            }

            //add IP parameters manually
            var ips = instrument.ParametersList.Where(p =>
            p.IsIp == IpState.Placeholder).ToList();
            // IP placeholders are handled apart from the loop above because each address is stored
            // as two numeric parameters rather than one value.
            foreach (var par_ph in ips)
            {
                var tab = instrument.Tabs.FirstOrDefault(p => p.ID == par_ph.TabID);
                string tabName = tab?.Name;
                // A null tab gives a null name, which also fails this test, so only placeholders
                // on the READ tab are turned into rows.
                if (tabName != "READ")
                {
                    //if placeholder isn't in this tab, skip
                    continue;
                }

                if (par_ph.IsCurrentlyShown || showAnyway.Contains(par_ph.Name))
                {
                    string tabNameIp = tabName.ResxOrDefault(typeof(Messages));
                    var parGroupNameIp = par_ph.GroupName.ResxOrDefault(typeof(Groups));
                    // The two halves are found by stripping the prefix and adding 1 and 2, e.g. a
                    // placeholder named y_IpAddEth reads the keys Eth1 and Eth2 from each
                    // dictionary.
                    string parName = par_ph.Name.Replace("y_IpAdd", "");

                    var parName1 = $"{parName}1";
                    var parName2 = $"{parName}2";

                    var valueP1 = values1[parName1];
                    var valueP2 = values1[parName2];
                    // Each pair of values is truncated to ushort and combined by AbcdToIp into the
                    // address text shown in the grid and parsed below.
                    string ip1Array = IMUtilities.AbcdToIp((ushort)valueP1, (ushort)valueP2);
                    var valueP3 = values2[parName1];
                    var valueP4 = values2[parName2];
                    string ip2Array = IMUtilities.AbcdToIp((ushort)valueP3, (ushort)valueP4);

                    var ipAdd = IPAddress.Parse(ip1Array).GetAddressBytes();
                    var ipAdd1 = IPAddress.Parse(ip2Array).GetAddressBytes();

                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(ipAdd);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(ipAdd1);

                    // Only building and adding the row is guarded; the dictionary lookups and
                    // address parsing above run outside this try.
                    try
                    {
                        result.Add(new ComparedParameter
                        {
                            TabName = tabNameIp,
                            GroupName = string.IsNullOrEmpty(parGroupNameIp) ? tabNameIp : parGroupNameIp,
                            ParameterName = par_ph.Name.ResxOrDefault(typeof(Parameters)),
                            Value1 = BitConverter.ToUInt32(ipAdd, 0),
                            Display1 = ip1Array,
                            Value2 = BitConverter.ToUInt32(ipAdd1, 0),
                            Display2 = ip2Array
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.ForContext<Comparer>().Error(ex, "IpAdd parameter seems to be null");
                    }
                }
            }

            return result;
        }

        //Browse button click, will open the select configuration window
        public async Task<(Configuration configuration, Dictionary<string, double> parameters)> Browse(Window owner)
        {
            Configuration selectedConfiguration;
            Dictionary<string, double> configParameters;

            configParameters = new Dictionary<string, double>();

            // The dialog opens in select mode. Cancelling it, or closing it with no selection,
            // returns a pair of nulls.
            var confWindow = new ConfigurationsWindow(ConfigurationsWindow.Modes.Select);
            if (owner != null)
            {
                confWindow.Owner = owner;
            }

            confWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (confWindow.ShowDialog() != true)
            {
                return (null, null);
            }

            selectedConfiguration = confWindow.SelectedConfiguration;
            if (selectedConfiguration == null)
            {
                return (null, null);
            }

            try
            {
                // The instrument definition is loaded for the file first, so the tags read next
                // have a parameter list to be applied to.
                var instr = await confHelper.LoadInstrumentFromLocalConfiguration(
                    selectedConfiguration.ConfFullPath);

                // The first 80 bytes of the file are skipped before the remaining bytes are
                // decoded into tags.
                var confData = System.IO.File.ReadAllBytes(selectedConfiguration.ConfFullPath).Skip(80).ToList();
                var tags = SectorsManager.GetTagsFromBytes(confData);
                Parser.LoadParValuesFromFile(instr.ParametersList, tags);

                // Values are taken back from the instrument's parameters after
                // LoadParValuesFromFile, keyed by the tag ids found in the file.
                configParameters = tags.ToDictionary(p => p.Key, p => ParameterHelper.GetParameter(instr.ParametersList, p.Key).CurrentValue);

                // Earlier compare values are cleared so that only the custom tabs of this load are
                // listed.
                instr.CustomTabValuesForCompare.Clear();
                if (instr != null)
                {
                    foreach (var tab in instr.Tabs)
                    {
                        if (tab.ShouldBeShown)
                        {
                            if (tab.CustomUploadInterface is ICustomTabParameters tabParameters)
                            {
                                // Each shown custom tab that implements ICustomTabParameters
                                // supplies its own compare values, keyed by the tab interface.
                                instr.CustomTabValuesForCompare.Add(tabParameters, tabParameters.GetParametersValueForCompare());
                            }
                        }
                    }

                    // The loaded instrument is attached to the configuration so callers get both
                    // from the returned tuple.
                    selectedConfiguration.ConfInstrument = instr;
                    return (selectedConfiguration, configParameters);
                }

                return (null, null);
            }
            catch (Exception)
            {
                // Any failure while loading or parsing the file shows error E050 and returns a
                // pair of nulls.
                IMUtilities.ShowMessageError(Warnings.E050);
                return (null, null);
            }
        }

        //Get parameters values from the connected instrument
        public static async Task<(Instrument instrument, Dictionary<string, double> parameters)> Connect(CompareViewModel owner)
        {
            SelectConnectWindow confWindow = null;
            Instrument instr = null;
            SectorsCollection sectorCollection;
            bool portOpened = false;
            try
            {
                // Any existing connection is closed first, before the user picks the instrument to
                // read.
                await ConnectionHelper.Disconnect(true, true);

                confWindow = new SelectConnectWindow(SelectConnectWindow.Modes.Select)
                {
                    ParentWindow = owner.Owner,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                // This exit happens before IsBusy is set and before the port is opened, so nothing
                // needs undoing.
                if (confWindow.ShowDialog() != true || confWindow.SelectedInstrument == null)
                {
                    return (null, null);
                }

                instr = confWindow.SelectedInstrument;

                owner.IsBusy = true;
                await parser.PopulateParameters(instr);

                // portOpened is set only after Open returns, so the catch block closes the port
                // only when it was actually opened.
                await modbusHelper.Open(instr.Serialport);
                portOpened = true;

                //wait for all sectors to be copied
                sectorCollection = await sectorsManager.ReadFullMemoryAsync(instr, instr.IsLegacy);

                foreach (var tab in instr.Tabs)
                {
                    if (tab.ShouldBeShown && tab.CustomUploadInterface != null)
                    {
                        // Shown custom tabs download their own data while the port is still open.
                        await tab.CustomUploadInterface.Download(true);
                    }
                }

            }
            catch (Exception)
            {
                // On any failure the port is closed if needed, the busy flag is cleared and a pair
                // of nulls is returned.
                if (portOpened)
                {
                    await ModbusHelper.ClosePort(instr.Serialport);
                }
                owner.IsBusy = false;
                return (null, null);
            }
            // The success path closes the port here, after the try, whatever the sector result
            // turns out to be.
            await ModbusHelper.ClosePort(confWindow.SelectedInstrument.Serialport);

            if (sectorCollection != null && sectorCollection.Sectors.Count != 0)
            {
                instr.DownloadedSectors = sectorCollection;

                if (sectorCollection.Sectors != null)
                {
                    // Parameter values are updated from the downloaded sectors before CurrentValue
                    // is read into the dictionary below.
                    pHelper.UpdateValuesAfterReading(instr);

                    var tags = new Dictionary<string, double>();
                    foreach (var sector in sectorCollection.Sectors)
                    {
                        foreach (var tag in sector.Tags)
                        {
                            var par = ParameterHelper.GetParameter(instr.ParametersList, tag.Key);
                            // Tags with no matching parameter in the instrument's list are
                            // skipped.
                            if (par != null)
                            {
                                tags.Add(tag.Key, par.CurrentValue);
                            }
                        }
                    }

                    instr.CustomTabValuesForCompare.Clear();
                    foreach (var tab in instr.Tabs)
                    {
                        if (tab.ShouldBeShown)
                        {
                            if (tab.CustomUploadInterface is ICustomTabParameters tabParameters)
                            {
                                instr.CustomTabValuesForCompare.Add(tabParameters, tabParameters.GetParametersValueForCompare());
                            }
                        }
                    }

                    // IsBusy is cleared on every exit after it was set: here, in the catch block,
                    // and at the end when no sectors were read.
                    owner.IsBusy = false;
                    return (instr, tags);
                }
            }

            owner.IsBusy = false;
            return (null, null);
        }
    }
}
