/*
 * Extension methods on string-to-double dictionaries: insert-or-overwrite, lookup with a fallback,
 * and a test of whether one stored value is 660 or lies in one of two ranges.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DradeRen
{
	public static class Extensions
	{
		public static void SecureAdd(this Dictionary<string, double> dict, string tag, double val)
		{
			// An existing tag is overwritten instead of letting Add throw on a duplicate key.
			if (dict.ContainsKey(tag))
			{
				dict[tag] = val;
			}
			else
			{
				dict.Add(tag, val);
			}
		}

		public static double CurrentOrDefault(this Dictionary<string, double> list, string tag, double defaultValue)
		{
			return list.ContainsKey(tag) ? list[tag] : defaultValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsMultiChannel(this Dictionary<string, double> list)
		{
			if (!list.ContainsKey("UNREADABLE_MODEL_KEY"))
			{
				return false;
			}

			double model = list["UNREADABLE_MODEL_KEY"];

			if (model == 660d)
			{
				return true;
			}

			// Both ranges are inclusive, so 600 and 614 both return true.
			if (model >= 600d && model <= 614d)
			{
				return true;
			}

			if (model >= 620d && model <= 633d)
			{
				return true;
			}

			return false;
		}
	}
}
