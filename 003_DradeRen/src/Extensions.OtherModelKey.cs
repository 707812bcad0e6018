/*
 * Extension helpers over string-keyed double dictionaries: insert-or-overwrite, lookup with a
 * fallback value, and a test of the "V" entry against fixed numeric ranges.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DradeRen
{
    public static class Extensions
    {
        /// <summary>
        /// Overwrites the value of an existing tag instead of throwing on a duplicate key as Add
        /// would.
        /// </summary>
        public static void SecureAdd(this Dictionary<string, double> dict, string tag, double val)
        {
            if (dict.ContainsKey(tag))
                dict[tag] = val;
            else
                dict.Add(tag, val);
        }

        public static double CurrentOrDefault(this Dictionary<string, double> list, string tag,
            double defaultValue)
        {
            return !list.ContainsKey(tag) ? defaultValue : list[tag];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsMultiChannel(this Dictionary<string, double> list)
        {
            if (!list.ContainsKey("V"))
                return false;
            var res = list["V"];
            // True when V is exactly 660 or lies in 600–614 or 620–633 inclusive, so 610 gives
            // true and 617 gives false.
            if (res == 660d)
                return true;
            if (res < 600d)
                return false;
            if (res <= 614d)
                return true;
            if (res < 620d)
                return false;
            return res <= 633d;
        }
    }
}
