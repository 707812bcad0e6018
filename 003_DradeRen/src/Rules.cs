using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DradeRen
{
    public partial class Rules
    {
#if false // Rules.ExecRule.cs defines these members for the build (Module keys); this copy keeps plain-text and "" keys.
        private const int PARAMETER_OK = 0;
        private const int PARAMETER_ERROR = 1;
        /// <summary>
        /// Allowed division steps in descending order. A stored division index selects an entry, so
        /// the valid indexes are 0 to 18.
        /// </summary>
        private static readonly List<double> divis = new List<double>
        {
            100,
            50,
            20,
            10,
            5,
            2,
            1,
            0.5,
            0.2,
            0.1,
            0.05,
            0.02,
            0.01,
            0.005,
            0.002,
            0.001,
            0.0005,
            0.0002,
            0.0001
        };

        private Dictionary<string, double> tmpList;
        private Dictionary<string, double> currentList = new Dictionary<string, double>();
#endif

        public Rules()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckUartPrinterSelection(int skipPro)
        {
            // Only ports 0 to 5 are checked. Any port other than skipPro whose printer type is 7
            // is reset to 0, so one port at most keeps type 7.
            for (int i = 0; i < 6; i++)
            {
                if (i != skipPro)
                {
                    string printerTypeKey = string.Format("Gen.uart_{0}_printer_type", i);
                    double num = Extensions.CurrentOrDefault(currentList, printerTypeKey, 0d);
                    if (num == 7.0)
                    {
                        Extensions.SecureAdd(tmpList, printerTypeKey, 0d);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckCLM16Selection(int skipPro)
        {
            // Only CLM16 slots 0 and 2 are considered. The slot being edited is dropped, and the
            // other one is reset to 0 if its type is 8 or 9.
            List<int> list = new List<int>
             {
                 0, 2
             };
            list.Remove(skipPro);
            using (List<int>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    int current = enumerator.Current;
                    if (current != skipPro)
                    {
                        string clmTypeKey = string.Format("Hardware.CLM16_{0}_type", current);
                        double clmType = Extensions.CurrentOrDefault(currentList, clmTypeKey, 0d);
                        if (clmType == 8.0 || clmType == 9.0)
                        {
                            Extensions.SecureAdd(tmpList, clmTypeKey, 0d);
                        }
                    }
                }
            }
        }

#if false // Rules.ExecRule.cs defines these members for the build (Module keys); this copy keeps plain-text and "" keys.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitPrinter(int uartNumber, double parValue)
        {
            Extensions.SecureAdd(tmpList, string.Format("Gen.uart_{0}_printer_type", uartNumber), 2d);
            Extensions.SecureAdd(tmpList, string.Format("Gen.uart_{0}_printer_expansion", uartNumber), 3d);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetConditionalMaxValue(string par, Dictionary<string, double> iList)
        {
            if (par.StartsWith("Limit.RangePossibile", true, CultureInfo.InvariantCulture)
                && !par.StartsWith("Limit.RangePossibileSoft", true, CultureInfo.InvariantCulture))
            {
                double maxValue = -1d;
                iList.TryGetValue("", out maxValue);
                // A positive value wins. Otherwise Limit.maxSelected is returned, or 0 if that key
                // is missing, because TryGetValue then yields the default.
                if (maxValue > 0d)
                {
                    return maxValue;
                }

                iList.TryGetValue("Limit.maxSelected", out maxValue);
                return maxValue;
            }

            if (par.StartsWith("Limit.RangePossibileSoft", true, CultureInfo.InvariantCulture)
                || par.StartsWith("", true, CultureInfo.InvariantCulture)
                || par.StartsWith("", true, CultureInfo.InvariantCulture))
            {
                double rangeValue = -1d;
                if (iList.TryGetValue("", out rangeValue) && rangeValue > 0d)
                {
                    return rangeValue;
                }

                iList.TryGetValue("", out rangeValue);
                return rangeValue;
            }

            if (par.StartsWith("", true, CultureInfo.InvariantCulture)
                || par.StartsWith("", true, CultureInfo.InvariantCulture)
                || par.StartsWith("", true, CultureInfo.InvariantCulture))
            {
                double capacityValue = -1d;
                if (iList.TryGetValue("", out capacityValue) && capacityValue > 0d)
                {
                    return capacityValue;
                }

                // Used when no positive capacity is stored.
                return 32000d;
            }

            // -1 means no conditional maximum applies to par.
            return -1d;
        }

        public double GetConditionalMinValue(string par, Dictionary<string, double> iList)
        {
            return -1d;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CurrentlyLegal()
        {
            if (currentList.ContainsKey("Hardware.startVersion"))
            {
                // When Hardware.startVersion exists, Hardware.legalFlags must exist too, or the
                // indexer throws. Bit value 8 marks the legal state.
                return ((int)currentList["Hardware.legalFlags"] & 8) == 8;
            }

            return false;
        }

        /// <summary>
        /// With no explicit value, the current value is re-rounded to the active step. A key with
        /// no current value is left out of the change list.
        /// </summary>
        private void AddRounded(string p, double? value = null)
        {
            if (value != null)
            {
                Extensions.SecureAdd(tmpList, p, Round((double)value));
            }
            else
            {
                if (!currentList.ContainsKey(p))
                {
                    return;
                }

                Extensions.SecureAdd(tmpList, p, Round(currentList[p]));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetSetpoints()
        {
            int i = 0;
            // Setpoints are counted from 0 up to the first missing colour key, so a gap hides
            // later setpoints.
            while (currentList.ContainsKey("Discret.setpoint_color_" + i.ToString()))
            {
                Extensions.SecureAdd(tmpList, "Discret.UI_SP_N" + i.ToString(), 0d);
                Extensions.SecureAdd(tmpList, "Discret.UI_Tare_SP_N" + i.ToString(), 0d);
                i++;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetPCA()
        {
            int num = 0;
            // Channels are counted up to the first missing key. The status and new flags are set
            // even when no channel exists.
            while (currentList.ContainsKey("Prn." + num.ToString() + "type"))
            {
                Extensions.SecureAdd(tmpList, "Hardware.UI_CH" + num.ToString() + "_open_color_B", 0d);
                Extensions.SecureAdd(tmpList, "Hardware.UI_CH" + num.ToString() + "_open_color_W", 0d);

                Extensions.SecureAdd(tmpList, "Hardware.UI_CH" + num.ToString() + "_closed_color_B", 0d);
                Extensions.SecureAdd(tmpList, "Hardware.UI_CH" + num.ToString() + "_closed_color_W", 0d);

                num++;
            }

            Extensions.SecureAdd(tmpList, "Prn.status", 1d);
            Extensions.SecureAdd(tmpList, "Prn.new", 1d);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisableInclinometer(string modifiedProtocol)
        {
            string par_IN;
            for (int i = 0; i < 4; i++)
            {
                par_IN = "Sys.Piani_" + i.ToString();
                // The protocol being edited keeps its value. Any other entry set to 14 is moved to
                // 1.
                if (par_IN != modifiedProtocol && currentList.ContainsKey(par_IN) && currentList[par_IN] == 14.0)
                {
                    Extensions.SecureAdd(tmpList, par_IN, 1d);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisableLimit(string modifiedInput)
        {
            string limitKey;
            for (int i = 0; i < 3; i++)
            {
                limitKey = "" + i.ToString();
                // Each other slot set to 11 gets its own replacement value: slot 0 becomes 1, slot
                // 1 becomes 0 and slot 2 becomes 2.
                if (limitKey != modifiedInput && currentList.ContainsKey(limitKey) && currentList[limitKey] == 11d)
                {
                    if (i == 0)
                    {
                        Extensions.SecureAdd(tmpList, limitKey, 1d);
                    }
                    else if (i == 1)
                    {
                        Extensions.SecureAdd(tmpList, limitKey, 0d);
                    }
                    else if (i == 2)
                    {
                        Extensions.SecureAdd(tmpList, limitKey, 2d);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private double Round(double editedValue)
        {
            double divisIndex = tmpList.ContainsKey("Gen.legal_divis")
                ? tmpList[""]
                : Extensions.CurrentOrDefault(currentList, "Gen.legal_divis", 1d);
            // An index past the table falls back to a step of 1. With index 9 (step 0.1), 12.34
            // becomes 12.3. Math.Round sends exact midpoints to the even neighbour.
            double step = divisIndex < divis.Count ? divis[(int)divisIndex] : 1d;
            return Math.Round(editedValue / step) * step;
        }

        private int GetDecimals(int divisIndex)
        {
            if (divisIndex >= divis.Count)
            {
                // An out-of-range index means an integer step, matching the step-1 fallback in
                // Round.
                return 0;
            }

            // double.ToString follows the current culture, so a decimal comma is normalised first.
            // For example, index 14 (0.002) gives 3 decimals and index 18 gives 4.
            string text = divis[divisIndex].ToString().Replace(',', '.');
            if (!text.Contains('.'))
            {
                return 0;
            }

            return text.Split(new char[] { '.' })[1].Length;
        }

        /// <summary>
        /// Returns the index of the smallest step that is still at least capacity / 10000, so the
        /// scale has at most 10000 divisions. For a capacity of 15000, fsTe is 1.5 and index 6
        /// (step 1) is the first smaller entry, so this returns 5 (step 2), giving 7500 divisions.
        /// </summary>
        private int CalcolaDivisTeorica(double fsTe)
        {
            fsTe /= 10000d;
            for (int i = 0; i < 19; i++)
            {
                if (fsTe > divis[i])
                {
                    // A capacity above 1,000,000 (step 100 is already too fine) yields index 0.
                    return i <= 0 ? 0 : i - 1;
                }
            }

            // Reached when capacity / 10000 is at most 0.0001, including a capacity of zero.
            return 18;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetZero()
        {
            double zeroType = tmpList.ContainsKey("") ? tmpList[""] : currentList[""];
            if (zeroType == 2d)
            {
                for (int i = 0; currentList.ContainsKey(string.Format("", i)); i++)
                {
                    if (currentList.ContainsKey(string.Format("", i))
                        && currentList[string.Format("", i)] == 1d
                        && currentList[string.Format("", i)] == 1d
                        && currentList.ContainsKey(string.Format("", i)))
                    {
                        return currentList[string.Format("", i)] / 100d;
                    }
                }
            }

            if (!currentList.ContainsKey(""))
            {
                return 0d;
            }

            // Stored in hundredths, so 250 becomes 2.5.
            return currentList[""] / 100d;
        }

        /// <summary>
        /// A pending change takes precedence over the current value, which takes precedence over
        /// defaultValue.
        /// </summary>
        public double GetNewValue(string tag, double defaultValue = 0d)
        {
            if (tmpList.ContainsKey(tag))
            {
                return tmpList[tag];
            }

            if (currentList.ContainsKey(tag))
            {
                return currentList[tag];
            }

            return defaultValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int CheckPTare(double pTval)
        {
            int result = PARAMETER_OK;
            double legalFlags = Extensions.CurrentOrDefault(currentList, "Hardware.legalFlags", 0d);
            double legalTareLimit = Extensions.CurrentOrDefault(currentList, "", 0d);
            double tareLimit = Extensions.CurrentOrDefault(currentList, "", 0d);
            double maxSelected = Extensions.CurrentOrDefault(currentList, "Limit.maxSelected", 0d);
            // The checks are exclusive and are tried in order. A value equal to a limit passes.
            // The legal limit applies only when legalFlags is exactly 10, and a tare limit of 0
            // means no limit.
            if (legalFlags == 10d && pTval > legalTareLimit)
            {
                result = PARAMETER_ERROR;
            }
            else if (tareLimit != 0d && pTval > tareLimit)
            {
                result = PARAMETER_ERROR;
            }
            else if (pTval > maxSelected)
            {
                result = PARAMETER_ERROR;
            }

            return result;
        }
#endif
    }
}
