/*
 * Overwrites the first element of every set-point list in the new data with a rising sequence,
 * ignoring oldData and unprocessedData.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using System.Collections.Generic;

namespace InstrumentManager.MigrationRules
{
    class TestingSetPointTagsRule : AbstractSetPointTagsDataDefaultRule
    {
        public override bool CheckPreConditions(Instrument instrument, Dictionary<int, List<int>> oldData, Dictionary<int, List<int>> newData, bool isUpdating = false)
        {
            if (oldData == null)return false;
            return true;
        }

        public override string Description()
        {
            return "Padronizando dados dos SetPoints de Tags";
        }

        public override void Execute(Dictionary<int, List<int>> oldData, ref Dictionary<int, List<int>> newData, ref Dictionary<int, List<int>> unprocessedData)
        {
            int baseValue = 100;
            // Values follow dictionary enumeration order: the first list gets 100, the second 150,
            // the third 200. Each list needs at least one element, or the index throws.
            foreach (var kv in newData)
            {
                kv.Value[0] = baseValue;
                baseValue += 50;
            }
        }
    }
}
