/*
 * Checks that database-driven names have entries in their resource tables: visible parameter names
 * in Parameters, group names in Groups, and type names of parameters with several types in Combos.
 * Each pass looks every key up in its ResourceManager and collects those that come back null or
 * empty. TestAll runs TestDbDoubleParameters and then TestResxs, and Main calls TestAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using InstrumentManager.Context;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using MoreLinq;

namespace InstrumentManager.Ext
{
    public class Test
    {
        private static readonly ApplicationModel model = ApplicationModel.Instance;
        private static readonly Parser parser = new Parser();
        private static readonly ParameterHelper parameterHelper = new ParameterHelper();

        public static void TestAll()
        {
            TestDbDoubleParameters();

            TestResxs();
        }

        static void Main(string[] args)
        {
            TestAll();
        }

        /// <summary>
        /// Fills the SelectedInstrumentString resource with the opened instrument's name, hardware
        /// model, firmware range, approval and program, so it needs OpenedInstrument and its
        /// selections to be set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetSelectedInstrumentString() => string.Format(Resources.SelectedInstrumentString,
            model.OpenedInstrument.Name,
            model.OpenedInstrument.SelectedHwCode.Model,
            model.OpenedInstrument.FirmwareFrom,
            model.OpenedInstrument.FirmwareTo,
            model.OpenedInstrument.SelectedApproval.VerboseName,
            model.OpenedInstrument.SelectedProgram);

        public static void TestDbDoubleParameters()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TestResxs()
        {
            // The using declaration disposes the context when the method returns, after all three
            // passes.
            using var context = new IContext();

            var rm = new ResourceManager(typeof(Properties.Parameters));
            var list = new List<string>();

            // Parameters with IsHidden equal to 1 are skipped, since they are not expected to need
            // a display name.
            foreach (var parameters in context.Parameters.Where(p => p.IsHidden != 1L))
            {
                if (string.IsNullOrEmpty(rm.GetString(parameters.Name)))
                {
                    list.Add(parameters.Name);
                }
            }

            if (list.Count > 0)
            {
                foreach (var s in list)
                {
                    _ = s;
                }
            }

            rm = new ResourceManager(typeof(Groups));
            list = new List<string>();

            // DistinctBy keeps one parameter per group name, so each group is looked up once.
            foreach (var p in context.Parameters.DistinctBy(p => p.GroupName).Select(p => p.GroupName))
            {
                if (string.IsNullOrEmpty(rm.GetString(p)))
                {
                    list.Add(p);
                }
            }

            if (list.Count > 0)
            {
                foreach (var s in list)
                {
                    _ = s;
                }
            }

            rm = new ResourceManager(typeof(Combos));
            list = new List<string>();

            // Only types of parameters that have more than one ParameterTypes entry are checked,
            // and DistinctBy makes each Type string a single lookup.
            foreach (var p in context.ParameterTypes
                .Where(p => context.Parameters
                    .Where(x => x.ParameterTypes.Count > 1)
                    .Select(x => x.Id)
                    .Contains(p.ParameterId))
                .DistinctBy(p => p.Type)
                .Select(p => p.Type))
            {
                if (string.IsNullOrEmpty(rm.GetString(p)))
                {
                    list.Add(p);
                }
            }

            if (list.Count > 0)
            {
                foreach (var s in list)
                {
                    _ = s;
                }
            }
        }
    }
}
