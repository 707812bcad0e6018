/*
 * Applies the side effects of changing one parameter. ExecRule takes the tag being edited, its new
 * value and the current tag/value map, and returns only the tags that must change with it, plus a
 * status code. Each call sets two per-instance dictionaries: currentList is the input, and tmpList
 * is a fresh output that every private helper writes into. The helpers derive step sizes and
 * decimal counts from the divis table, round values to that step, zero indexed tag families and
 * toggle bits in a packed flags word. GetZero and GetNewValue read those same fields, so their
 * results depend on the most recent ExecRule call.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace DradeRen
{
    public partial class Rules
    {
        /// <summary>
        /// Status returned when no check fails; it is also ExecRule's default result.
        /// </summary>
        private static readonly int PARAMETER_OK = 0;
        /// <summary>
        /// Status returned by CheckPTare when the value exceeds an allowed limit.
        /// </summary>
        private static readonly int PARAMETER_ERROR = 1;
        /// <summary>
        /// Step values in descending order. An index into this list is the step used by Round,
        /// GetDecimals and CalcolaDivisTeorica; index 6 is a step of 1 and index 18 is the smallest
        /// step.
        /// </summary>
        private static readonly List<double> divis = new List<double> { 100D, 50D, 20D, 10D, 5D, 2D, 1D, 0.5D, 0.2D, 0.1D, 0.05D, 0.02D, 0.01D, 0.005D, 0.002D, 0.001D, 0.0005D, 0.0002D, 0.0001D };

        /// <summary>
        /// Output of the current ExecRule call, created anew on each call; helpers add the derived
        /// tag values here.
        /// </summary>
        private Dictionary<string, double> tmpList;
        /// <summary>
        /// Input of the current ExecRule call. It is the caller's dictionary itself, assigned by
        /// reference, and it is only read here.
        /// </summary>
        private Dictionary<string, double> currentList = new Dictionary<string, double>();

        public int ExecRule(string par, double val, Dictionary<string, double> iList, out Dictionary<string, double> oList)
        {
            // Most branches leave this at PARAMETER_OK; CheckPTare branches and the flag-word
            // branches overwrite it.
            int ret = PARAMETER_OK;

            int i;
            double capacity = 0;
            int divisIndex;
            double scaleMode, factor, span;
            double filterLevel;
            byte[] floatBytes, shortBytes, disableBytes, enableBytes;
            double limitedValue;
            int decimalIndex;
            double legalValue, stepValue;

            // Both fields must be set before any helper runs, because every helper reads
            // currentList or writes tmpList.
            currentList = iList;
            tmpList = new Dictionary<string, double>();

            // The edited tag is compared against each known tag in turn, and only the first match
            // runs. A tag matching none returns PARAMETER_OK with an empty output.
            if (par == Module.v<string>(-683283336))
            {
                // Only validates the value against the limits in CheckPTare; no other tag is
                // changed.
                ret = CheckPTare(val);
            }
            else if (par == Module.w<string>(806495574))
            {
                // When the edited value equals that tag's current value, the tag is reset to 0.
                if (Extensions.CurrentOrDefault(currentList, Module.u<string>(-1671643917), 0) == val)
                    Extensions.SecureAdd(tmpList, Module.u<string>(-1671643917), 0);
            }
            else if (par == Module.t<string>(201552449))
            {
                // Clamps to a tenth. If val is larger than 10% of one current value, 10% of
                // another current value is written; otherwise val itself is written. With val 150
                // and a limit base of 1000, 150 > 100, so the clamped figure is used.
                if (currentList.ContainsKey(Module.u<string>(-938352393)))
                    Extensions.SecureAdd(tmpList, Module.v<string>(-1612230832),
                        val > Extensions.CurrentOrDefault(currentList, Module.w<string>(957389620), 0) * 0.1
                            ? Extensions.CurrentOrDefault(currentList, Module.v<string>(784412250), 0) * 0.1
                            : val);
            }
            else if (par == Module.u<string>(828520627))
            {
                // A full reset: the PCA and setpoint families are cleared first, then ten tags are
                // zeroed before the value-dependent defaults are written.
                ResetPCA();
                ResetSetpoints();
                Extensions.SecureAdd(tmpList, Module.x<string>(-1539464307), 0);
                Extensions.SecureAdd(tmpList, Module.w<string>(-1739337720), 0);
                Extensions.SecureAdd(tmpList, Module.t<string>(-884162449), 0);
                Extensions.SecureAdd(tmpList, Module.t<string>(-1744507918), 0);
                Extensions.SecureAdd(tmpList, Module.t<string>(1881301791), 0);
                Extensions.SecureAdd(tmpList, Module.x<string>(-2125381433), 0);
                Extensions.SecureAdd(tmpList, Module.x<string>(1379571555), 0);
                Extensions.SecureAdd(tmpList, Module.v<string>(1336328544), 0);
                Extensions.SecureAdd(tmpList, Module.v<string>(-1612230832), 0);
                Extensions.SecureAdd(tmpList, Module.t<string>(-1819631061), 0);

                // A nonzero value becomes the new range. Its step index comes from
                // CalcolaDivisTeorica, and it is copied into four tags. For val 10000 the index is
                // 6, a step of 1.
                if (val != 0)
                {
                    decimalIndex = CalcolaDivisTeorica(val);
                    Extensions.SecureAdd(tmpList, Module.x<string>(992476727), decimalIndex);
                    Extensions.SecureAdd(tmpList, Module.v<string>(-878383039), 1);
                    Extensions.SecureAdd(tmpList, Module.w<string>(-640850336), val);
                    Extensions.SecureAdd(tmpList, Module.x<string>(-174082641), val);
                    Extensions.SecureAdd(tmpList, Module.t<string>(-1287009011), val);
                    Extensions.SecureAdd(tmpList, Module.u<string>(-652027287), val);
                }
                else
                {
                    // A value of 0 writes fixed defaults instead: 6 for one tag, 0 for another,
                    // and 10000 for five others.
                    Extensions.SecureAdd(tmpList, Module.u<string>(-938352393), 6);
                    Extensions.SecureAdd(tmpList, Module.t<string>(-617851424), 0);
                    Extensions.SecureAdd(tmpList, Module.t<string>(1157491859), 10000);
                    Extensions.SecureAdd(tmpList, Module.t<string>(2092960471), 10000);
                    Extensions.SecureAdd(tmpList, Module.v<string>(1376757766), 10000);
                    Extensions.SecureAdd(tmpList, Module.x<string>(-759999767), 10000);
                    Extensions.SecureAdd(tmpList, Module.t<string>(-1287009011), 10000);
                }

                if (tmpList.ContainsKey(Module.v<string>(1713359746)))
                {
                    Extensions.SecureAdd(tmpList, Module.t<string>(-522257483), GetDecimals((int)tmpList[Module.w<string>(-2140108052)]));
                    Extensions.SecureAdd(tmpList, Module.x<string>(1583668737),
                        CurrentlyLegal() ? 0 : 300 / Math.Pow(10, GetDecimals((int)tmpList[Module.v<string>(1713359746)])));
                }
            }
            else if (par == Module.t<string>(1860830993))
            {
                ret = CheckPTare(val);
            }
            else if (par == Module.u<string>(-1671643917))
            {
                if (Extensions.CurrentOrDefault(currentList, Module.t<string>(-1287009011), 10000) == val)
                    Extensions.SecureAdd(tmpList, Module.v<string>(-1827545146), 0);
            }
            else if (par == Module.x<string>(-1152369479))
            {
                InitPrinter(1, val);
            }
            else if (par == Module.v<string>(959297342))
            {
                // The current capacity is read, and 0 is replaced by 10000 so the step lookup
                // below always gets a positive range.
                ResetPCA();
                capacity = Extensions.CurrentOrDefault(currentList, Module.w<string>(556619288), 0);
                if (capacity == 0)
                    capacity = 10000;
                Extensions.SecureAdd(tmpList, Module.t<string>(1157491859), capacity);
                Extensions.SecureAdd(tmpList, Module.u<string>(-1154853169), capacity);
                Extensions.SecureAdd(tmpList, Module.x<string>(-179357525), capacity);
                Extensions.SecureAdd(tmpList, Module.v<string>(-1867974368), capacity);
                Extensions.SecureAdd(tmpList, Module.v<string>(-878383039), 1);
                // With capacity 10000, 10000/10000 = 1 first exceeds divis[7] = 0.5, so index 6 (a
                // step of 1) is stored.
                divisIndex = CalcolaDivisTeorica(capacity);
                Extensions.SecureAdd(tmpList, Module.v<string>(1713359746), divisIndex);
                if (tmpList.ContainsKey(Module.v<string>(1713359746)))
                    Extensions.SecureAdd(tmpList, Module.u<string>(1876066989), GetDecimals(Convert.ToInt32(tmpList[Module.t<string>(1328208943)])));
                // GetNewValue prefers a value written earlier in this call over the current one.
                // GetZero's offset is subtracted before rounding.
                AddRounded(Module.t<string>(-1457726095), GetNewValue(Module.v<string>(784412250), 0) - GetZero());
            }
            else if (par == Module.t<string>(1328208943))
            {
                // The decimal count follows the new step index. For val 9 (a step of 0.1),
                // GetDecimals returns 1.
                Extensions.SecureAdd(tmpList, Module.t<string>(-522257483), GetDecimals(Convert.ToInt32(val)));
                // Each AddRounded call without a value re-rounds a tag only when currentList holds
                // it; absent tags are skipped.
                AddRounded(Module.t<string>(392740331));
                AddRounded(Module.x<string>(-1345916893));
                AddRounded(Module.u<string>(-1154853169));
                AddRounded(Module.v<string>(-1867974368));
                AddRounded(Module.u<string>(2092567765));
                AddRounded(Module.t<string>(1881301791));
                AddRounded(Module.u<string>(-1916074425));
                AddRounded(Module.v<string>(-642854114));
                AddRounded(Module.x<string>(1965488681));
                AddRounded(Module.t<string>(1348679741));
                AddRounded(Module.w<string>(-1739337720));
                AddRounded(Module.v<string>(-1490943166));
                AddRounded(Module.v<string>(-1612230832));
                AddRounded(Module.w<string>(1207265906));
                AddRounded(Module.u<string>(-1671643917));

                // The loop stops at the first missing index, so if index 2 is absent, index 3 and
                // above are never re-rounded.
                i = 0;
                for (; currentList.ContainsKey(string.Format(Module.x<string>(1003026495), i)); i++)
                    AddRounded(string.Format(Module.x<string>(1003026495), i));

                // The same contiguous-index rule applies: the loop ends at the first index whose
                // probe tag is missing.
                for (i = 0; currentList.ContainsKey(Module.u<string>(619002284) + i.ToString()); i++)
                    Extensions.SecureAdd(tmpList, Module.v<string>(427595659) + i.ToString(),
                        Round(currentList[Module.x<string>(1881902184) + i.ToString()]));

                for (i = 0; currentList.ContainsKey(Module.v<string>(-1888188979) + i.ToString()); i++)
                    Extensions.SecureAdd(tmpList, Module.w<string>(881942597) + i.ToString(),
                        Round(currentList[Module.t<string>(870710036) + i.ToString()]));
            }
            else if (par == Module.x<string>(1384846439))
            {
                ret = CheckPTare(val);
            }
            else if (par == Module.v<string>(-1490943166))
            {
                // The value is stored as is and times 100; val 12.5 gives 1250.
                Extensions.SecureAdd(tmpList, Module.x<string>(-1539464307), val);
                Extensions.SecureAdd(tmpList, Module.v<string>(1121014230), val * 100);

                // The scale mode picks which current range is the span: 0, 1, or any other value.
                // Each choice falls back to 10000.
                scaleMode = Extensions.CurrentOrDefault(currentList, Module.x<string>(-655313734), 0);
                factor = Extensions.CurrentOrDefault(currentList, Module.v<string>(959297342), 2);

                if (scaleMode == 0)
                    span = Extensions.CurrentOrDefault(currentList, Module.t<string>(2092960471), 10000);
                else if (scaleMode == 1)
                    span = Extensions.CurrentOrDefault(currentList, Module.u<string>(828520627), 10000);
                else
                    span = Extensions.CurrentOrDefault(currentList, Module.u<string>(612019851), 10000);

                // The ratio is factor×10×val/span. With the default factor 2, val 50 and span
                // 10000, this gives 2×10×50/10000 = 0.1.
                Extensions.SecureAdd(tmpList, Module.t<string>(-1744507918), factor * 10 * val / span);
                // The headroom left in the span, rounded to the current step; with span 10000 and
                // val 50 it is 9950.
                AddRounded(Module.t<string>(-1457726095), span - val);
            }
            else if (par == Module.t<string>(-2010818943))
            {
                ret = CheckPTare(val);
            }
            else if (par == Module.v<string>(-1275628852))
            {
                // A nonzero value turns the value-8 bit on in the low byte of a packed flags word;
                // a missing word defaults to 19.
                if (val != 0)
                {
                    shortBytes = BitConverter.GetBytes((int)Extensions.CurrentOrDefault(currentList, Module.t<string>(-139881719), 19));
                    // On big-endian hosts, GetBytes puts the low byte last. Reversing moves it to
                    // index 0, and the second reversal restores the order before ToInt16.
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(shortBytes);

                    // Only acts when the bit is clear. It returns the original low byte as ret,
                    // sets bit 8 and clears bit 4 (251 masks it off). For 19 this returns 19 and
                    // stores 27.
                    if ((shortBytes[0] & 8) == 0)
                    {
                        ret = shortBytes[0];
                        shortBytes[0] |= 8;
                        shortBytes[0] &= 251;
                        if (!BitConverter.IsLittleEndian)
                            Array.Reverse(shortBytes);
                        Extensions.SecureAdd(tmpList, Module.u<string>(1359276241), BitConverter.ToInt16(shortBytes, 0));
                    }

                    // Clamped to the range 3 to 999: an input of 1 gives 3, and 1500 gives 999.
                    limitedValue = val < 3 ? 3 : val;
                    if (limitedValue > 999)
                        limitedValue = 999;
                    Extensions.SecureAdd(tmpList, Module.v<string>(-1275628852), limitedValue);
                }
                else
                {
                    // A value of 0 clears the value-8 bit again. For 27, ret is 27 and 27 & 247
                    // stores 19. If the bit is already clear, nothing is written and ret stays
                    // PARAMETER_OK.
                    floatBytes = BitConverter.GetBytes((int)Extensions.CurrentOrDefault(currentList, Module.u<string>(1359276241), 19));
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(floatBytes);

                    if ((floatBytes[0] & 8) == 8)
                    {
                        ret = floatBytes[0];
                        floatBytes[0] &= 247;
                        if (!BitConverter.IsLittleEndian)
                            Array.Reverse(floatBytes);
                        Extensions.SecureAdd(tmpList, Module.v<string>(151637512), BitConverter.ToInt16(floatBytes, 0));
                    }
                }
            }
            else if (par == Module.v<string>(1672930524))
            {
                // Choosing 11 here makes DisableLimit move any other input that is also at 11 to
                // another value.
                if (val == 11)
                    DisableLimit(Module.t<string>(1690113909));
            }
            else if (par == Module.w<string>(-692762142))
            {
                // Choosing 14 here makes DisableInclinometer move every other channel that is at
                // 14 to 1.
                if (val == 14)
                    DisableInclinometer(par);
            }
            else if (par == Module.t<string>(-1669384775))
            {
                // Choosing 3 raises a companion flag to 1; other values leave it untouched.
                if (val == 3)
                    Extensions.SecureAdd(tmpList, Module.x<string>(-69396608), 1);
            }
            else if (par == Module.x<string>(605381899))
            {
                if (val == 14)
                    DisableInclinometer(par);
            }
            else if (par == Module.t<string>(945833179))
            {
                if (val == 3)
                    Extensions.SecureAdd(tmpList, Module.w<string>(33331499), 1);
            }
            else if (par == Module.u<string>(1589741883))
            {
                // This mirrors the flag branch above for the value-4 bit: it sets 4 and clears 8
                // (247). For a word of 19, ret is 19 and 23 is stored.
                if (val != 0)
                {
                    enableBytes = BitConverter.GetBytes((int)Extensions.CurrentOrDefault(currentList, Module.v<string>(151637512), 19));
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(enableBytes);

                    if ((enableBytes[0] & 4) == 0)
                    {
                        ret = enableBytes[0];
                        enableBytes[0] |= 4;
                        enableBytes[0] &= 247;
                        if (!BitConverter.IsLittleEndian)
                            Array.Reverse(enableBytes);
                        Extensions.SecureAdd(tmpList, Module.u<string>(1359276241), BitConverter.ToInt16(enableBytes, 0));
                    }

                    // Only an upper clamp applies here: 1500000 becomes 999999, and small or
                    // negative values pass unchanged.
                    Extensions.SecureAdd(tmpList, Module.w<string>(1655106672), val > 999999 ? 999999 : val);
                }
                else
                {
                    // A value of 0 clears the value-4 bit with mask 251. For 23, ret is 23 and 19
                    // is stored.
                    disableBytes = BitConverter.GetBytes((int)Extensions.CurrentOrDefault(currentList, Module.x<string>(1976038449), 19));
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(disableBytes);

                    if ((disableBytes[0] & 4) == 4)
                    {
                        ret = disableBytes[0];
                        disableBytes[0] &= 251;
                        if (!BitConverter.IsLittleEndian)
                            Array.Reverse(disableBytes);
                        Extensions.SecureAdd(tmpList, Module.u<string>(1359276241), BitConverter.ToInt16(disableBytes, 0));
                    }
                }
            }
            else if (par == Module.u<string>(1617671615))
            {
                ret = CheckPTare(val);
            }
            else if (par == Module.t<string>(1116550263))
            {
                if (val == 14)
                    DisableInclinometer(par);
            }
            else if (par == Module.w<string>(-1791249526))
            {
                // The first tag is used when nonzero, otherwise the second. The chosen value is
                // written to three tags, one of them as 2%: 3000 gives 60.
                if (Extensions.CurrentOrDefault(currentList, Module.v<string>(1336328544), 0) == 0)
                    stepValue = Extensions.CurrentOrDefault(currentList, Module.t<string>(-925104045), 0);
                else
                    stepValue = Extensions.CurrentOrDefault(currentList, Module.v<string>(1336328544), 0);

                Extensions.SecureAdd(tmpList, Module.v<string>(366951826), stepValue);
                Extensions.SecureAdd(tmpList, Module.x<string>(1583668737), stepValue * 2 / 100);
                Extensions.SecureAdd(tmpList, Module.w<string>(806495574), stepValue);
            }
            else if (par == Module.t<string>(-733916163))
            {
                // As with the other value-3 checks, only the choice 3 sets the linked flag to 1.
                if (val == 3)
                    Extensions.SecureAdd(tmpList, Module.u<string>(-142218972), 1);
            }
            else if (par == Module.x<string>(-566452353))
            {
                if (val == 3)
                    Extensions.SecureAdd(tmpList, Module.v<string>(1100799619), 1);
            }
            else if (par == Module.x<string>(1777216151))
            {
                // Sets up UART 2; the branches above and below do the same for UARTs 0, 1 and 3.
                InitPrinter(2, val);
            }
            else if (par == Module.w<string>(-1442391000))
            {
                ret = CheckPTare(val);
            }
            else if (par == Module.x<string>(19464773))
            {
                if (val == 3)
                    Extensions.SecureAdd(tmpList, Module.u<string>(-142218972), 1);
            }
            else if (par == Module.u<string>(584090119))
            {
                // Applies only while the legal bit is set. It stores 2% of val and val itself; 500
                // gives 10 and 500.
                if (CurrentlyLegal())
                {
                    Extensions.SecureAdd(tmpList, Module.w<string>(1207265906), val * 2 / 100);
                    Extensions.SecureAdd(tmpList, Module.x<string>(1578393853), val);
                }
            }
            else if (par == Module.x<string>(804204197))
            {
                ret = CheckPTare(val);
            }
            else if (par == Module.v<string>(-1989262034))
            {
                InitPrinter(0, val);
            }
            else if (par == Module.u<string>(-435526511))
            {
                if (val == 11)
                    DisableLimit(Module.v<string>(-939026872));
            }
            else if (par == Module.v<string>(-306252134))
            {
                if (val == 11)
                    DisableLimit(Module.t<string>(10364567));
            }
            else if (par == Module.x<string>(-1931834019))
            {
                InitPrinter(3, val);
            }
            else if (par == Module.v<string>(-1019885316))
            {
                if (val == 14)
                    DisableInclinometer(par);
            }
            else if (par == Module.u<string>(-1930039291))
            {
                ret = CheckPTare(val);
            }
            else if (par == Module.x<string>(-1147094595))
            {
                // One tag gets 4 only when val is 0. The filter level maps 0 or 1 to 20, 2 or 4 to
                // 10, and every other value (such as 3 or 5) to 5.
                Extensions.SecureAdd(tmpList, Module.w<string>(-216544787), val == 0 ? 4 : 0);

                if (val == 0 || val == 1)
                    filterLevel = 20;
                else if (val == 2 || val == 4)
                    filterLevel = 10;
                else
                    filterLevel = 5;

                Extensions.SecureAdd(tmpList, Module.u<string>(1624654048), filterLevel);
            }
            else if (par == Module.u<string>(-1182782901))
            {
                // The override tag wins when nonzero. Its value fills three tags, including 2% of
                // it, so 1500 gives 30.
                if (Extensions.CurrentOrDefault(currentList, Module.u<string>(1848137257), 0) == 0)
                    legalValue = Extensions.CurrentOrDefault(currentList, Module.u<string>(-1182782901), 0);
                else
                    legalValue = Extensions.CurrentOrDefault(currentList, Module.u<string>(1848137257), 0);

                Extensions.SecureAdd(tmpList, Module.u<string>(584090119), legalValue);
                Extensions.SecureAdd(tmpList, Module.w<string>(1207265906), legalValue * 2 / 100);
                Extensions.SecureAdd(tmpList, Module.w<string>(806495574), legalValue);
            }
            else if (par == Module.w<string>(1457142192))
            {
                ret = CheckPTare(val);
            }

            // The caller gets the dictionary built by this call. The next call replaces the field
            // with a new one, so the returned map is not written to again.
            oList = tmpList;
            return ret;
        }

        /// <summary>
        /// A value of 3 writes 4 to one UART-indexed tag; any other value writes 2 to a different
        /// tag. A third tag for the same UART always gets 3.
        /// </summary>
        private void InitPrinter(int uartNumber, double parValue)
        {
            if (parValue == 3)
                Extensions.SecureAdd(tmpList, string.Format(Module.w<string>(382190025), uartNumber), 4);
            else
                Extensions.SecureAdd(tmpList, string.Format(Module.x<string>(903615346), uartNumber), 2);

            Extensions.SecureAdd(tmpList, string.Format(Module.v<string>(2049961726), uartNumber), 3);
        }

        /// <summary>
        /// Matches prefixes case-insensitively under the invariant culture. Returns -1 when no
        /// prefix group applies.
        /// </summary>
        public double GetConditionalMaxValue(string par, Dictionary<string, double> iList)
        {
            var culture = System.Globalization.CultureInfo.InvariantCulture;

            if (par.StartsWith(Module.v<string>(-1255414241), true, culture))
            {
                double maxLoad;
                // TryGetValue leaves 0 when the tag is missing, so a missing or non-positive first
                // tag falls through to the second. If both are missing, the result is 0.
                iList.TryGetValue(Module.u<string>(584090119), out maxLoad);
                if (maxLoad > 0) return maxLoad;
                iList.TryGetValue(Module.v<string>(784412250), out maxLoad);
                return maxLoad;
            }

            if (par.StartsWith(Module.u<string>(-1650696618), true, culture) ||
                par.StartsWith(Module.w<string>(1131818883), true, culture) ||
                par.StartsWith(Module.t<string>(-160352517), true, culture))
            {
                double maxValue;
                if (iList.TryGetValue(Module.v<string>(-582210281), out maxValue) && maxValue > 0)
                    return maxValue;
                iList.TryGetValue(Module.t<string>(2092960471), out maxValue);
                return maxValue;
            }

            // The third group uses 32000 when its range tag is missing or not positive.
            if (par.StartsWith(Module.x<string>(2080724482), true, culture) ||
                par.StartsWith(Module.u<string>(-484403542), true, culture) ||
                par.StartsWith(Module.t<string>(-508546734), true, culture))
            {
                double rangeValue;
                if (iList.TryGetValue(Module.t<string>(679522154), out rangeValue) && rangeValue > 0)
                    return rangeValue;
                return 32000;
            }

            return -1;
        }

        /// <summary>
        /// No conditional minimum exists for any tag, so this always returns -1.
        /// </summary>
        public double GetConditionalMinValue(string par, Dictionary<string, double> iList)
        {
            return -1;
        }

        /// <summary>
        /// True only when the legal state has its value-8 bit set: a state of 10 (binary 1010) is
        /// legal, and 2 is not. A missing state counts as not legal.
        /// </summary>
        private bool CurrentlyLegal()
        {
            if (currentList.ContainsKey(Module.x<string>(129425690)))
                return ((int)currentList[Module.x<string>(129425690)] & 8) == 8;
            return false;
        }

        /// <summary>
        /// With an explicit value, the tag is written even if absent from currentList. Without one,
        /// only existing tags are re-rounded.
        /// </summary>
        private void AddRounded(string p, double? value = null)
        {
            if (value != null)
            {
                Extensions.SecureAdd(tmpList, p, Round((double)value));
                return;
            }
            if (currentList.ContainsKey(p))
                Extensions.SecureAdd(tmpList, p, Round(currentList[p]));
        }

        /// <summary>
        /// Walks indices from 0 until the probe tag is missing, zeroing two tags per index.
        /// </summary>
        private void ResetSetpoints()
        {
            for (int i = 0; ; ++i)
            {
                if (!currentList.ContainsKey(Module.w<string>(1131818883) + i.ToString())) break;
                Extensions.SecureAdd(tmpList, Module.t<string>(-809039306) + i.ToString(), 0);
                Extensions.SecureAdd(tmpList, Module.v<string>(-1888188979) + i.ToString(), 0);
            }
        }

        /// <summary>
        /// Zeroes four tags for each contiguous index whose probe tag exists. Afterwards two tags
        /// are always set to 1.0, even when no index exists.
        /// </summary>
        private void ResetPCA()
        {
            for (int i = 0; currentList.ContainsKey(Module.t<string>(-1997108194) + i.ToString() + Module.x<string>(-1042408562)); ++i)
            {
                Extensions.SecureAdd(tmpList,
                                     Module.t<string>(-1997108194) + i.ToString() + Module.x<string>(-1042408562), 0);
                Extensions.SecureAdd(tmpList,
                                     Module.w<string>(528242699) + i.ToString() + Module.u<string>(1785295360), 0);
                Extensions.SecureAdd(tmpList,
                                     Module.v<string>(521622307) + i.ToString() + Module.x<string>(1688354770), 0);
                Extensions.SecureAdd(tmpList,
                                     Module.x<string>(715342816) + i.ToString() + Module.t<string>(980014726), 0);
            }

            Extensions.SecureAdd(tmpList, Module.x<string>(516520518), (1.0));
            Extensions.SecureAdd(tmpList, Module.u<string>(-226008168), (1.0));
        }

        /// <summary>
        /// Checks channels 0 to 3, skipping the one being edited. Any channel currently at 14 is
        /// set to 1, so the edited channel is left as the only one at 14.
        /// </summary>
        private void DisableInclinometer(string modifiedProtocol)
        {
            string chn;

            for (int i = 0; i < 4; ++i)
            {
                chn = Module.u<string>(-1490055306) + i.ToString();

                if (modifiedProtocol == chn) continue;
                if (currentList.ContainsKey(chn))
                {
                    if (currentList[chn] == 14d)
                        Extensions.SecureAdd(tmpList, chn, 1.0);
                }
            }
        }

        /// <summary>
        /// Checks inputs 0 to 2, skipping the one named by the argument. Any other input at 11 is
        /// set to 1.0, 0.0 or 2.0 by its index.
        /// </summary>
        private void DisableLimit(string modifiedInput)
        {
            string chn;

            for (int i = 0; i < 3; ++i)
            {
                chn = Module.u<string>(1540864852) + i.ToString();

                if (modifiedInput == chn) continue;
                if (!currentList.ContainsKey(chn)) continue;
                if (currentList[chn] != 11d) continue;

                if (i == 0)
                {
                    Extensions.SecureAdd(tmpList, chn, 1.0);
                }
                else if (i == 1)
                {
                    Extensions.SecureAdd(tmpList, chn, 0.0);
                }
                else if (i == 2)
                {
                    Extensions.SecureAdd(tmpList, chn, 2.0);
                }
            }
        }

        /// <summary>
        /// The step index comes from this call's output if present, otherwise from the current map.
        /// When neither has it, the index is 1.0, a step of 50.
        /// </summary>
        private double Round(double editedValue)
        {
            double index = tmpList.ContainsKey(Module.t<string>(1328208943)) ?
                            tmpList[Module.u<string>(-938352393)] :
                            Extensions.CurrentOrDefault(currentList, Module.x<string>(992476727), 1.0);

            // An index past the table uses a divider of 1. Math.Round rounds half to even, so with
            // step 0.5, 7.3 becomes 7.5 but 7.25 becomes 7.0.
            double divider = (index < divis.Count) ? divis[(int)index] : 1.0;
            return Math.Round(editedValue / divider) * divider;
        }

        /// <summary>
        /// Counts the digits after the separator in the step's text. Commas are normalised so that
        /// comma-decimal cultures agree: index 6 (1) gives 0, and index 9 (0.1) gives 1.
        /// </summary>
        private int GetDecimals(int divisIndex)
        {
            if (divisIndex >= divis.Count)
                return 0;
            double divValue = divis[divisIndex];
            if (divValue.ToString().Replace(',', '.').Contains('.'))
                return divValue.ToString().Replace(',', '.').Split('.')[1].Length;
            return 0;
        }

        /// <summary>
        /// Divides the range by 10000 and returns the index just before the first step smaller than
        /// the result. For 3000, 0.3 first exceeds 0.2 at index 8, so 7 (a step of 0.5) is
        /// returned.
        /// </summary>
        private int CalcolaDivisTeorica(double fsTe)
        {
            int count;

            fsTe /= 10000d;

            for (count = 0; count < divis.Count; ++count)
            {
                // Anything above 100 after scaling returns index 0.
                if (fsTe > divis[count])
                    return count > 0 ? count - 1 : 0;
            }
            // When no step is smaller, meaning the scaled value is at most 0.0001, zero or
            // negative, the finest index 18 is used.
            return 18;
        }

        /// <summary>
        /// The zero offset depends on a selector. When it is 2, the first channel meeting all the
        /// listed conditions supplies its value divided by 100, so 250 gives 2.5.
        /// </summary>
        public double GetZero()
        {
            int chn;
            double selFactor;

            if (tmpList.ContainsKey(Module.t<string>(-617851424)))
                selFactor = tmpList[Module.x<string>(-655313734)];
            else
                selFactor = currentList[Module.w<string>(1381695169)];

            if (selFactor == 2)
                for (chn = 0; currentList.ContainsKey(string.Format(Module.w<string>(-546709468), chn)); chn++)
                    if (currentList.ContainsKey(string.Format(Module.t<string>(235733996), chn)) &&
                        currentList[string.Format(Module.u<string>(276817714), chn)] == 1 &&
                        currentList[string.Format(Module.w<string>(-546709468), chn)] == 1 &&
                        currentList.ContainsKey(string.Format(Module.u<string>(367589343), chn)))
                        return currentList[string.Format(Module.x<string>(1003026495), chn)] / 100d;

            // Otherwise, a single fallback tag divided by 100 is used, and 0 if it is missing too.
            if (currentList.ContainsKey(Module.x<string>(997751611))) return currentList[Module.w<string>(-1739337720)] / 100d;

            return 0.0e0d;
        }

        /// <summary>
        /// Values written during the current call take precedence over current ones, and the
        /// default is used only when the tag is in neither.
        /// </summary>
        public double GetNewValue(string tag, double defaultValue = 0)
        {
            if (tmpList.ContainsKey(tag)) return tmpList[tag];
            else if (currentList.ContainsKey(tag)) return currentList[tag];
            else return defaultValue;
        }

        // Checks for electronic's parameter values
        // Returns one of the following statuses
        //    0 - PARAMETER_OK
        //    1 - PARAMETER_ERROR
        private int CheckPTare(double pTval)
        {
            int falg = PARAMETER_OK;
            // Every limit that is missing reads as 0.
            double legalState = Extensions.CurrentOrDefault(currentList, Module.x<string>(129425690), 0);
            double ztraffic = Extensions.CurrentOrDefault(currentList, Module.v<string>(1457616210), 0);
            double ltraffic = Extensions.CurrentOrDefault(currentList, Module.t<string>(1881301791), 0);
            double f_s = Extensions.CurrentOrDefault(currentList, Module.t<string>(2092960471), 0);

            // Outside legal state 10, a ltraffic of 0 makes f_s the only limit. With f_s 10000, a
            // value of 12000 fails.
            if (legalState != 10)
            {
                if (ltraffic == 0)
                    return pTval <= f_s ? PARAMETER_OK : PARAMETER_ERROR;
                // A nonzero ltraffic is checked first and then ztraffic. With ltraffic 5000 and
                // ztraffic 3000, a value of 4000 passes the first check but fails the second.
                if (pTval > ltraffic) return PARAMETER_ERROR;
            }

            // This check also applies in legal state 10, where it is the only one.
            if (pTval > ztraffic) falg = PARAMETER_ERROR;

            return falg;
        }
    }
}
