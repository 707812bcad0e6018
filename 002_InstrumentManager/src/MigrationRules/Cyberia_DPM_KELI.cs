/*
 * Adjusts the MODO_ENSAIO tag for hidden instruments when the application's custom client setting
 * equals a fixed name. An old value of 7 becomes 15 in the new data.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using System.Collections.Generic;

namespace InstrumentManager.MigrationRules
{
    class Cyberia_DPM_KELI : AbstractStandardTagsDataDefaultRule
    {
        public override bool CheckPreConditions(Instrument instrument, Dictionary<string, int> oldData, Dictionary<string, int> newData, bool isUpdating = false)
        {
            // Both the client match and instrument.IsHidden must hold; any other case skips the
            // rule.
            if (ApplicationModel.Instance.CustomClient.Equals("CYBERIA"))
            {
                if (instrument.IsHidden) return true;
            }
            return false;
        }

        public override string Description()
        {
            return "Corŕigindo Temperatura Cyberia em Super Zeros + KELI Por cima";
        }

        public override void Execute(Dictionary<string, int> oldData, ref Dictionary<string, int> newData, ref Dictionary<string, int> unprocessedData)
        {
            var tag = "MODO_ENSAIO";
            if(oldData.ContainsKey(tag))
            {
                // If the new data lacks the tag, the tag stays in unprocessedData.
                if (!newData.ContainsKey(tag)) return;
                if (oldData[tag] == 7)
                    newData[tag] = 15;
                // Runs whether or not the value changed, so an old value such as 3 keeps newData's
                // own value yet is still marked handled.
                unprocessedData.Remove(tag);
            }
        }
    }
}
