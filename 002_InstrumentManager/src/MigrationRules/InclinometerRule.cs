/*
 * Sets the channel count tag in the new data to 0 unless one of the first five channel slots held
 * 14 in the old data. It leaves unprocessedData untouched.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using System.Collections.Generic;

namespace InstrumentManager.MigrationRules
{
    class InclinometerRule : AbstractStandardTagsDataDefaultRule
    {
        public override bool CheckPreConditions(Instrument instrument, Dictionary<string, int> oldData, Dictionary<string, int> newData, bool isUpdating = false)
        {
            if (oldData == null)return false;
            return true;
        }

        public override string Description()
        {
            return "Padronizando dados do Inclinômetro";
        }

        public override void Execute(Dictionary<string, int> oldData, ref Dictionary<string, int> newData, ref Dictionary<string, int> unprocessedData)
        {
            var hasChannels = false;

            string tag = "CHAVE_TAG_CANAL_QTD";

            // Without the count tag in the new data there is nothing to reset.
            if (!newData.ContainsKey(tag))
            {
                return;
            }

            // Only CANAL0 to CANAL4 are inspected, and a channel counts only if present in both
            // dictionaries with old value 14. Example: old CANAL2 = 14 keeps the count, while a 14
            // only in CANAL5 gives 0.
            for (var idx = 0; idx < 5; idx++)
            {
                string key = "CANAL" + idx;

                if (!oldData.ContainsKey(key)) continue;
                if (!newData.ContainsKey(key)) continue;
                if (oldData[key] != 14) continue;

                hasChannels = true;
                break;
            }

            if (!hasChannels)
            {
                newData[tag] = 0; //Qtd de canais
            }
        }
    }
}
