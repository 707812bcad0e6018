/*
 * Defines a configuration migration rule over key-value dictionaries: it describes itself, checks
 * preconditions against an instrument and old and new data, and then executes.
 */
using InstrumentManager.Models;
using System.Collections.Generic;

namespace InstrumentManager.Interfaces
{
    internal interface IConfMigrationRule<K,V>
    {
        string Description();
        bool CheckPreConditions(Instrument instrument, Dictionary<K, V> oldData, Dictionary<K, V> newData, bool isUpdating);
        /// <summary>
        /// newData and unprocessedData are passed by ref, so an implementation may replace either
        /// dictionary and not only fill it.
        /// </summary>
        void Execute(Dictionary<K, V> oldData, ref Dictionary<K, V> newData, ref Dictionary<K, V> unprocessedData);
    }
}
