/*
 * Copies each still-unprocessed standard tag value into the new data when the new data defines
 * that tag, then marks it handled. Tags the new layout lacks stay in unprocessedData.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using System.Collections.Generic;

namespace InstrumentManager.MigrationRules
{
    class StandardTagsCopyknownValuesRule : AbstractStandardTagsDataDefaultRule
    {
        public override bool CheckPreConditions(Instrument instrument, Dictionary<string, int> oldData, Dictionary<string, int> newData, bool isUpdating = false)
        {
            if (oldData == null) return false;

            return true;
        }

        public override string Description()
        {
            return "Padronizando dados das Tags Gerais (simples)";
        }

        public override void Execute(Dictionary<string, int> oldData, ref Dictionary<string, int> newData, ref Dictionary<string, int> unprocessedData)
        {
            // Iterating a snapshot lets the loop remove keys from unprocessedData without
            // invalidating the enumerator.
            var unprocessedCopy = new Dictionary<string, int>(unprocessedData);
            foreach (var kv in unprocessedCopy)
            {
                if (!newData.ContainsKey(kv.Key)) continue;

                // The value is taken from unprocessedData rather than from oldData.
                newData[kv.Key] = kv.Value;
                unprocessedData.Remove(kv.Key);
            }
        }
    }
}
