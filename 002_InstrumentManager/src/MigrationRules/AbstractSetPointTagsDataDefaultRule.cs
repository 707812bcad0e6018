/*
 * Fixes the migration rule contract to set-point tag data: int keys mapping to lists of int.
 * Because newData and unprocessedData are ref parameters, Execute may swap in a different
 * dictionary for the caller.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using System.Collections.Generic;

namespace InstrumentManager.MigrationRules
{
    abstract class AbstractSetPointTagsDataDefaultRule : IConfMigrationRule<int, List<int>>
    {
        public abstract bool CheckPreConditions(Instrument instrument, Dictionary<int, List<int>> oldData, Dictionary<int, List<int>> newData, bool isUpdating = false);

        public abstract string Description();

        public abstract void Execute(Dictionary<int, List<int>> oldData, ref Dictionary<int, List<int>> newData, ref Dictionary<int, List<int>> unprocessedData);
    }
}
