/*
 * Helpers for dictionaries mapping string tags to double values: insert-or-overwrite, lookup with
 * a fallback, and a check of the "tpSt" entry against fixed values.
 */
namespace DradeRen.Extensions
{
    using System.Collections.Generic;

    public static class Extensions
    {
        /// <summary>
        /// Overwrites an existing tag instead of throwing, which plain Dictionary.Add would do on a
        /// duplicate key.
        /// </summary>
        public static void SecureAdd(this Dictionary<string, double> dict, string tag, double val)
        {
            if (dict.ContainsKey(tag))
            {
                dict[tag] = val;
            }
            else
            {
                dict.Add(tag, val);
            }
        }

        /// <summary>
        /// Returns defaultValue only when tag is absent; a stored value is returned even if zero.
        /// </summary>
        public static double CurrentOrDefault(this Dictionary<string, double> list, string tag, double defaultValue)
        {
            if (!list.ContainsKey(tag))
            {
                return defaultValue;
            }

            return list[tag];
        }

        /// <summary>
        /// True only if "tpSt" exists and is 660, or lies in 600–614 or 620–633 inclusive, so 615
        /// gives false.
        /// </summary>
        public static bool IsMultiChannel(this Dictionary<string, double> list)
        {
            if (list.ContainsKey("tpSt"))
            {
                var val = list["tpSt"];

                if (val == 660)
                {
                    return true;
                }

                if (val >= 600 && val <= 614)
                {
                    return true;
                }

                if (val >= 620 && val <= 633)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
