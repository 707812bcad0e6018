/*
 * Marks every unprocessed standard tag that the new data also defines as handled. FIXO is forced
 * to 150, and the other such tags keep their new-data values.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using System.Collections.Generic;

namespace InstrumentManager.MigrationRules
{
    class TestingStandardTagsRule : AbstractStandardTagsDataDefaultRule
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
            // A snapshot is enumerated so that unprocessedData can shrink inside the loop.
            var unprocessedCopy = new Dictionary<string, int>(unprocessedData);
            foreach (var kv in unprocessedCopy)
            {
                if (!newData.ContainsKey(kv.Key))
                    continue;
                if (kv.Key.Equals("FIXO"))
                {
                    newData[kv.Key] = 150;
                }
                // Removal happens for every key present in newData, so a tag other than FIXO
                // leaves unprocessedData without any value being copied.
                unprocessedData.Remove(kv.Key);
            }
        }
    }
}
