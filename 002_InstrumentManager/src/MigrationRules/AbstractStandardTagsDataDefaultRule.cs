/*
 * Fixes the migration rule contract to standard tag data, keyed by tag name with one int each.
 * Execute gets newData and unprocessedData by ref, letting a subclass replace either dictionary.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using System.Collections.Generic;

namespace InstrumentManager.MigrationRules
{
    abstract class AbstractStandardTagsDataDefaultRule : IConfMigrationRule<string, int>
    {
        public abstract bool CheckPreConditions(Instrument instrument, Dictionary<string, int> oldData, Dictionary<string, int> newData, bool isUpdating = false);

        public abstract string Description();

        public abstract void Execute(Dictionary<string, int> oldData, ref Dictionary<string, int> newData, ref Dictionary<string, int> unprocessedData);
    }
}
