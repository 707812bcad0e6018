using InstrumentManager.Helpers;
using InstrumentManager.Models;
using System.Collections.Generic;
using System.Linq;

namespace InstrumentManager.Ext
{
    public static class Extensions
    {
        public static V ValueOrDefault<K, V>(this Dictionary<K, V> dictionary, K key, V defaultValue = default)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Index of the first occurrence of pattern in data, or -1.
        /// </summary>
        public static int IndexOfArray(this byte[] data, byte[] pattern)
        {
            for (int i = 0; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// An empty list restricts nothing, so it contains every item.
        /// </summary>
        public static bool WeakContains<T>(this List<T> list, T item)
        {
            return list == null || list.Count == 0 || list.Contains(item);
        }

        /// <summary>
        /// True when the list is empty or each of its items is among the given ones.
        /// </summary>
        public static bool WeakContains<T>(this List<T> list, List<T> items, IEqualityComparer<T> comparer)
        {
            return list == null || list.Count == 0 || list.All(p => items.Contains(p, comparer));
        }

        /// <summary>
        /// The item after current, wrapping to the first; the first when current is not listed.
        /// </summary>
        public static int NextOfCyclic(this List<int> list, int current)
        {
            return list[(list.IndexOf(current) + 1) % list.Count];
        }

        public static Parameter GetParameter(this List<Parameter> parameters, string name)
        {
            return ParameterHelper.GetParameter(parameters, name);
        }

        public static bool DoubleEquals(this double first, double second) => IMUtilities.DoubleEquals(first, second);

        public static bool DoubleEquals(this double first, double second, int decimals) => IMUtilities.DoubleEquals(first, second, decimals);

        public static string ResxOrDefault(this string key, System.Type resources) => IMUtilities.ResxOrDefault(key, resources);

        public static HwType TypeFromCode(this int hwCode) => IMUtilities.TypeFromCode(hwCode);

        public static int ChannelsNumberFromCode(this int hwCode, Instrument instrument) => IMUtilities.ChannelsNumberFromCode(hwCode, instrument);

        public static string VersionToString(this System.Version version) => IMUtilities.VersionToString(version);

        public static string ModbusErrorVerbose(this Constants.Collections.ModbusError error) => ConstantsGetters.ModbusErrorVerbose(error);

        public static string Parenthesed(this string text)
        {
            return $"({text})";
        }
    }
}
