/*
 * Gathers a configuration's tabs and a name-sorted flat list of their parameters. It can be built
 * from a configuration with given tabs, or from given tabs alone, wrapped around the opened
 * instrument. It can also be built from a configuration alone. In that case GetTabs loads the
 * file's tags and selected options onto the configuration's instrument, then the database
 * parameters, values and visibility.
 */
using InstrumentManager.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstrumentManager.Models
{
    public class PrintConfigurationHelper
    {
        public PrintConfigurationHelper(Configuration conf, List<Tab> tabs)
        {
            Conf = conf;
            Tabs = tabs;
        }

        public PrintConfigurationHelper(Configuration conf)
        {
            Conf = conf;
            // Tabs keeps its empty initial list here; only ParameterList is filled.
            GetTabs();
        }

        public PrintConfigurationHelper(List<Tab> tabs)
        {
            Tabs = tabs;
            // An empty Configuration wrapping the currently opened instrument, so Conf is not null
            // on this path.
            Conf = new Configuration() { ConfInstrument = ApplicationModel.Instance.OpenedInstrument};
        }

        private List<Parameter> parameterList = new List<Parameter>();
        private List<Tab> tabs = new List<Tab>();

        #region Properties

        public Configuration Conf { get; }
        public List<Parameter> ParameterList { get => parameterList; set => parameterList = value; }
        public List<Tab> Tabs { get => tabs; set => tabs = value; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets instrument's tabs, inventoried the parameters and assigned the saved corrections
        /// </summary>
        private void GetTabs()
        {
            var confFilePath = Conf.ConfFullPath;
            var Tags = Parser.LoadTagsFromFile(confFilePath);
            // Requires a non-null ConfInstrument, which the database constructor leaves null when
            // no instrument matches.
            Conf.ConfInstrument.SelectedOpzs = Parser.GetSelectedOptions(Conf.ConfInstrument, Tags);
            Parser.LoadParametersFromDB(Conf.ConfInstrument);
            var temp = Conf.ConfInstrument.Tabs;
            // Double-parameter removal runs only when the file yields no identity, and
            // ParameterList is still the empty initial list at this point.
            if (Configurations.ConfigurationsHelper.GetIdentityFromConfigurationFile(confFilePath) is null) Parser.RemoveDoubleParameters(Conf.ConfInstrument, temp, ParameterList);
            ParameterList = GetParameterListFromTabs(temp);
            // Values from the file's tags are applied to the flattened list, whose entries are the
            // tabs' own parameter objects.
            Parser.LoadParValuesFromFile(ParameterList, Tags);
            Parser.SetParametersVisibility(ParameterList, Conf.ConfInstrument, temp);
            ParameterBodyguard.CheckParametersConditionalVisibility(ParameterList, temp, null);
            ParameterList = GetParameterListFromTabs(temp);
        }

        public List<Parameter> GetParameterListFromTabs(List<Tab> Tabs)
        {
            var pars = new List<Parameter>();
            foreach (var tab in Tabs)
            {
                pars.AddRange(tab.Parameters);
            }
            // Ordinal sorting compares character codes, so uppercase names come first, e.g. "Zeta"
            // sorts before "alpha".
            return pars.OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
        }

        #endregion
    }
}
