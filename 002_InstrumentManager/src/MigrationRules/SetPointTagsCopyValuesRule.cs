/*
 * Carries set-point data over unchanged: the caller's newData becomes the old dictionary and
 * unprocessedData is emptied.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using System.Collections.Generic;

namespace InstrumentManager.MigrationRules
{
    class SetPointTagsCopyValuesRule : AbstractSetPointTagsDataDefaultRule
    {
        public override bool CheckPreConditions(Instrument instrument, Dictionary<int, List<int>> oldData, Dictionary<int, List<int>> newData, bool isUpdating = false)
        {
            if (oldData == null)return false;
            return true;                        
        }

        public override string Description()
        {
            return "Copiando dados dos SetPoints de Tags";
        }

        public override void Execute(Dictionary<int, List<int>> oldData, ref Dictionary<int, List<int>> newData, ref Dictionary<int, List<int>> unprocessedData)
        {
            // Both the dictionary and its lists are now shared with oldData, so a later rule that
            // edits a list through newData also changes oldData.
            newData = oldData;
            unprocessedData.Clear();
        }
    }
}
