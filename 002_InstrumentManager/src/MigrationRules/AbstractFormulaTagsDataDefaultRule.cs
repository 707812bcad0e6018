/*
 * Fixes the migration rule contract to formula tag data: int keys mapping to lists of int pairs.
 * Execute takes newData and unprocessedData by ref, so a subclass may replace either dictionary,
 * not just edit it.
 */
using System;
using System.Collections.Generic;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;

namespace InstrumentManager.MigrationRules
{
    abstract class AbstractFormulaTagsDataDefaultRule : IConfMigrationRule<int, List<Tuple<int, int>>>
    {
        public abstract bool CheckPreConditions(Instrument instrument, Dictionary<int, List<Tuple<int, int>>> oldData, Dictionary<int, List<Tuple<int, int>>> newData, bool isUpdating = false);

        public abstract string Description();

        public abstract void Execute(Dictionary<int, List<Tuple<int, int>>> oldData, ref Dictionary<int, List<Tuple<int, int>>> newData, ref Dictionary<int, List<Tuple<int, int>>> unprocessedData);
    }
}
