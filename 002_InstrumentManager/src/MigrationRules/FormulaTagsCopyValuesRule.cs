/*
 * Carries formula tag data over unchanged by handing the old dictionary to the caller as the new
 * one and leaving nothing unprocessed.
 */
using System;
using System.Collections.Generic;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;

namespace InstrumentManager.MigrationRules
{
    class FormulaTagsCopyValuesRule : AbstractFormulaTagsDataDefaultRule
    {
        public override bool CheckPreConditions(Instrument instrument, Dictionary<int, List<Tuple<int, int>>> oldData, Dictionary<int, List<Tuple<int, int>>> newData, bool isUpdating = false)
        {
            if (oldData == null)return false;
            return true;
        }

        public override string Description()
        {
            return "Copiando dados das Tags de Formula";
        }

        public override void Execute(Dictionary<int, List<Tuple<int, int>>> oldData, ref Dictionary<int, List<Tuple<int, int>>> newData, ref Dictionary<int, List<Tuple<int, int>>> unprocessedData)
        {
            // This is a reference assignment: afterwards newData and oldData are the same
            // dictionary, so a later edit through either shows in both.
            newData = oldData;
            unprocessedData.Clear();
        }
    }
}
