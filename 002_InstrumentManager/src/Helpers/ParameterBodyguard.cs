/*
 * Validates numeric parameter edits from text boxes, data grid cells and combo boxes, then updates
 * each parameter's error state, the conditional visibility of parameters in their tabs, and values
 * derived by a loaded rule class. Text edits go through CheckParameterValidity, which rounds the
 * value, checks it with CheckMinMax and re-checks dependent parameters with CheckDependence. Once
 * the value is stored, it re-evaluates conditional visibility and runs ExecRulesFromDll. All
 * instance methods share the ApplicationModel and PasswordHelper singletons and a ParameterHelper
 * owned by this guard, and most validation steps return early while model.Starting is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Serilog;
using InstrumentManager.Models;
using InstrumentManager.UControls;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Globalization;

namespace InstrumentManager.Helpers
{
    public sealed class ParameterBodyguard
    {
        readonly ApplicationModel model = ApplicationModel.Instance;
        /// <summary>
        /// Each guard creates its own ParameterHelper, through which ParameterList, GetParameter
        /// and GetParameterDictionary are reached.
        /// </summary>
        readonly ParameterHelper pHelper = new ParameterHelper();
        readonly PasswordHelper passwordHelper = PasswordHelper.Instance;

        /// <summary>
        /// Re-checks parameters whose Min or Max names pName, using editedValue as that bound. For
        /// example, if par.Min is "A", A is edited to 5 and par.CurrentValue is 3, then MinValue is
        /// 5 and 3 &lt; 5, so par is flagged with E033.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckDependence(string pName, double editedValue)
        {
            if (model.Starting) return;
            // With CanSeeEverything every parameter is checked; otherwise only those with
            // IsVisible.
            var currentlyShownParameters = pHelper.ParameterList.Where(x => (passwordHelper.CanSeeEverything ? true : x.IsVisible) == true);
            double? MinValue, MaxValue;
            foreach (var par in currentlyShownParameters)
            {
                // Only a bound that references pName by name gets a value; the other stays null
                // and is ignored in the comparison below.
                MinValue = par.Min == pName ? (double?)editedValue : null;
                MaxValue = par.Max == pName ? (double?)editedValue : null;
                if (MinValue == null && MaxValue == null) continue;

                new Homeworks().GetTabControl(par.TabID);
                if ((MinValue != null && par.CurrentValue < MinValue.Value) || (MaxValue != null && par.CurrentValue > MaxValue.Value))
                {
                    par.CorrectValue = false;
                    SetErrorStatusGui(par, string.Format(Properties.Warnings.E033, pName == par.Min ? pName + " " : string.Empty, MinValue, Environment.NewLine, pName == par.Max ? pName + " " : string.Empty, MaxValue));
                    continue;
                }
                par.CorrectValue = true;
                SetErrorStatusGui(par);
            }
        }

        /// <summary>
        /// Ranges start unbounded, then conditional limits from the rule class apply. A non-null
        /// par.Min or par.Max then replaces that limit, either as a literal number or as the
        /// current value of the parameter it names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckMinMax(Parameter par, double editedValue, TabContentUserControl thisTab = null)
        {
            if (model.Starting) return true;

            double ValueMax = double.MaxValue, ValueMin = double.MinValue;
            string minString = string.Empty, maxString = string.Empty;

            //Dynamically checking the range via DLL
            if (model.DLLRuleClass != null)
            {
                // A conditional limit of exactly -1 from the rule class is read as no limit, so
                // the sentinel extremes stay.
                double maxPlus = (double)model.DLLRuleClass.GetConditionalMaxValue(par.Name, pHelper.GetParameterDictionary());
                if (maxPlus != -1) ValueMax = maxPlus;
                double minPlus = (double)model.DLLRuleClass.GetConditionalMinValue(par.Name, pHelper.GetParameterDictionary());
                if (minPlus != -1) ValueMin = minPlus;
            }

            // A comma counts as the decimal point, so "12,5" gives 12.5. Text that fails to parse
            // is treated as a parameter name: its current value becomes the bound and its resource
            // label goes into the message. An unknown name leaves the bound open.
            if (par.Max != null && !double.TryParse(par.Max.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out ValueMax))
            {
                ValueMax = pHelper.GetParameter(par.Max)?.CurrentValue ?? double.MaxValue;
                maxString = pHelper.GetParameter(par.Max) != null ? IMUtilities.ResxOrDefault(par.Max, typeof(Properties.Parameters)) : string.Empty;
            }
            if (par.Min != null && !double.TryParse(par.Min.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out ValueMin))
            {
                ValueMin = pHelper.GetParameter(par.Min)?.CurrentValue ?? double.MinValue;
                minString = pHelper.GetParameter(par.Min) != null ? IMUtilities.ResxOrDefault(par.Min, typeof(Properties.Parameters)) : string.Empty;
            }

            // Both bounds are inclusive. The error is cleared only if the parameter was flagged,
            // so valid edits don't refresh the tab status needlessly.
            if ((editedValue >= ValueMin) && (editedValue <= ValueMax))
            {
                if (!par.CorrectValue)
                {
                    par.CorrectValue = true;
                    SetErrorStatusGui(par);
                }
                return true;
            }
            else
            {
                par.CorrectValue = false;
                // Message arguments are min label, min value (blank when there is no lower bound),
                // line break, max label and max value. The max value is printed even when it is
                // double.MaxValue.
                SetErrorStatusGui(par, string.Format(Properties.Warnings.E033,
                    string.IsNullOrEmpty(minString) ? string.Empty : minString + " ",
                    ValueMin == double.MinValue ? string.Empty : ValueMin.ToString(),
                    Environment.NewLine,
                    string.IsNullOrEmpty(maxString) ? string.Empty : maxString + " ",
                    ValueMax));
                return false;
            }
        }

        /// <summary>
        /// This function toggles, for each Parameter, the value of CurrentlyShown
        /// starting of the evaluation of its ConditionalVisibilities
        /// </summary>
        public void CheckParametersConditionalVisibility(string editedTag = null)
        {
            // Uses the loaded parameter list and the opened instrument's tabs.
            CheckParametersConditionalVisibility(pHelper.ParameterList, model.OpenedInstrument.Tabs, editedTag);
        }

        /// <summary>
        /// Parameters are checked only if they are not the edited one and have a condition on
        /// editedTag; with a null tag, every parameter with conditions is checked. A parameter is
        /// visible when at least one condition has no Values or contains its reference's value, and
        /// no condition's NotValues contains it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckParametersConditionalVisibility(List<Parameter> ParametersList, List<Tab> Tabs, string editedTag = null)
        {
            List<long> tabsToUpdate = new List<long>();
            // Example: conditions {Tag A, Values {1,2}} and {Tag B, NotValues {0}} with A=2 and
            // B=0 give andValue true and orValue false, so the parameter is hidden.
            foreach (var par in ParametersList.Where(p => p.Name != editedTag && p.ConditionalVisibilities.Any(x => editedTag == null || x.Tag == editedTag)))
            {
                bool andValue = false,
                    orValue = true;
                foreach (var condVisIT in par.ConditionalVisibilities)
                {
                    var refPar = ParameterHelper.GetParameter(ParametersList, condVisIT.Tag);
                    //check for null: when adding a new Parameter, and its Tag is not found in Parameter (e.g. during the refresh after adding it), the visibility of everything
                    //stops refreshing. 
                    if (refPar == null)
                    {
                        Log.ForContext<ParameterBodyguard>().Verbose("Evaluating p." + par.Name + " with only 1 condition Tag dependent from " + condVisIT.Tag);
                        // A condition whose tag matches no parameter is skipped. If it is the only
                        // condition, the parameter is shown.
                        if (par.ConditionalVisibilities.Count() == 1)
                        {
                            andValue = true;
                            orValue = true;
                        }
                        continue;
                    }
                    andValue = andValue || condVisIT.Values.Count == 0 || condVisIT.Values.Contains(refPar.CurrentValue);
                    orValue = orValue && !condVisIT.NotValues.Contains(refPar.CurrentValue);
                }

                bool isVisible = andValue & orValue;
                // 17/05/2021: ok, sometimes, the UC is NOT found (well, to be exact... WE do NOT know which tab it is during startup- so look for all
                // tabs).
                TabContentUserControl temp = new Homeworks().GetTabControl(par.TabID);
                // Parameters whose tab control isn't found are skipped entirely, including the
                // IsCurrentlyShown update below.
                if (temp == null) continue;

                //01/03/2021 ip parameters are displayed in tabitemsUC in a diff way. Also, original code crashed during startup.
                //so let's do a check here
                Border grid = (Border)temp.FindName("parameter" + par.Name + "Border");

                // Parameters without a Border named parameter{Name}Border only get
                // IsCurrentlyShown updated.
                if (grid != null)
                {
                    // Refresh conditionally shown parameters grid and finally also the banner content
                    grid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                    // The group banner is refreshed after a border's visibility changes.
                    var banner = temp.FindName($"GROUP_TEXT_{par.GroupName}") as GroupBannerControl;
                    banner?.ForceRefresh();
                }
                // A tab is queued only when one of its parameters actually changes shown state.
                if (par.IsCurrentlyShown != isVisible)
                {
                    if (!tabsToUpdate.Contains(par.TabID))
                    {
                        tabsToUpdate.Add(par.TabID);
                    }
                    par.IsCurrentlyShown = isVisible;
                }
            }
            if (editedTag != null)
            {
                // Each chosen tab's Parameters is reassigned to itself so that its setter runs
                // again. For a single edit this covers only the tabs queued above; otherwise it
                // covers every tab.
                Tabs.Where(p => tabsToUpdate.Contains(p.ID)).ToList().ForEach(p => p.Parameters = p.Parameters);
            }
            else Tabs.ForEach(p => p.Parameters = p.Parameters);
        }

        /// <summary>
        /// The rule class returns name-to-value pairs for related parameters. Values that differ at
        /// the parameter's Decimals precision are written, and the UI is refreshed once if anything
        /// changed. These writes do not go through CheckMinMax or visibility evaluation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExecRulesFromDll(string editedParName, double editedValue)
        {
            if (model.DLLRuleClass != null && !model.Starting)
            {
                Parameter relatedPar;
                Dictionary<string, double> parReactivetyDictionary;
                model.DLLRuleClass.ExecRule(editedParName, editedValue, pHelper.GetParameterDictionary(), out parReactivetyDictionary);
                bool somethingChanged = false;
                foreach (var rP in parReactivetyDictionary)
                {

                    relatedPar = pHelper.GetParameter(rP.Key);
                    if (relatedPar != null)
                    {
                        if (!IMUtilities.DoubleEquals(relatedPar.CurrentValue, rP.Value, relatedPar.Decimals))
                        {
                            relatedPar.SetCurrentValue(rP.Value, false);
                            somethingChanged = true;
                        }
                    }
                    else
                    {
                        // Names the rule class returns that match no parameter are logged and
                        // skipped.
                        Log.ForContext<ParameterBodyguard>().Warning("Unable to find parameter n.{p} in loadedTemplate", rP.Key);
                    }
                }
                if (somethingChanged)
                {
                    new Homeworks().RefreshParametersUI();
                }
            }
        }

        /// <summary>
        /// Passing no message sets the tooltip to null, which is how callers clear the error text.
        /// </summary>
        public void SetErrorStatusGui(Parameter parameter, string tooltipMessage = null)
        {
            model.RefreshTabErrorStatus();
            parameter.TooltipErrorString = tooltipMessage;
        }

        public void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox)) return;
            TextBox tb = (TextBox)sender;
            // Handles only text boxes whose Text binding resolves to a Parameter.
            Parameter param = tb.GetBindingExpression(TextBox.TextProperty).ResolvedSource as Parameter;
            if (param == null) return;
            CheckParameterValidity(tb.Text, param);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DataGrid_LostFocus(object sender, DataGridCellEditEndingEventArgs e)
        {
            DataGrid dg = (DataGrid)sender;
            Parameter param = (Parameter)dg.SelectedItem;

            // Only edits in the column whose SortMemberPath is "CurrentString" are validated; the
            // row is then deselected.
            if (param != null && e.EditingElement is TextBox && e.Column.SortMemberPath.Equals("CurrentString"))
            {
                TextBox tb = (TextBox)e.EditingElement;
                CheckParameterValidity(tb.Text, param);
                dg.SelectedIndex = -1;
            }
        }

        public void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb == null || cb.SelectedItem == null) return;
            Parameter param = cb.GetBindingExpression(ComboBox.SelectedValueProperty).ResolvedSource as Parameter;
            TypeComboItem comboItem = (TypeComboItem)cb.SelectedItem;

            // Combo values skip rounding and CheckMinMax. When the value differs, the same
            // visibility, rule and sync steps as a text edit follow.
            if (!IMUtilities.DoubleEquals((double)comboItem.Value, param.CurrentValue, param.Decimals))
            {
                param.SetCurrentValue(comboItem.Value, false);
                this.CheckParametersConditionalVisibility(param.Name);
                ExecRulesFromDll(param.Name, comboItem.Value);
                model.RefreshRealTimeSyncExpired();
            }
        }

        /// <summary>
        /// Blocks empty input. Text starting with '.', ',' or '-' is accepted as is; otherwise its
        /// last character must be a digit, so "a" is blocked.
        /// </summary>
        public static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text)) { e.Handled = true; return; }

            switch (e.Text.ToCharArray()[0])
            {
                case '.':
                case ',':
                case '-':
                    break;

                default:
                    if (!char.IsDigit(e.Text, e.Text.Length - 1)) e.Handled = true;
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CheckParameterValidity(string text, Parameter par)
        {
            if (double.TryParse(text.Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
            {
                // A null TypeNumber fails both comparisons, so nothing is rounded. For example,
                // TypeNumber 2 turns "3,14159" into 3.14, while 100 defers to GetRoundedValue.
                if (!par.IsMultipleChoice && !par.AvoidRounding)
                {
                    if (par.TypeNumber == 100)
                    {
                        double? v = pHelper.GetRoundedValue(value);
                        if (v != null) value = v.Value;
                    }
                    else if (par.TypeNumber < 100)
                    {
                        value = Math.Round(value, par.TypeNumber.Value);
                    }
                }

                // An out-of-range value is not stored; CheckMinMax has already flagged it.
                if (!CheckMinMax(par, value)) return;

                // An unchanged value (within Decimals precision) or a startup edit only refreshes
                // the tab error and sync state.
                if (IMUtilities.DoubleEquals(par.CurrentValue, value, par.Decimals) || model.Starting)
                {
                    model.RefreshTabErrorStatus();
                    model.RefreshRealTimeSyncExpired();
                    return;
                }

                // Dependents are checked against the new value before any confirmation. On cancel
                // they are re-checked with the old value, which clears flags set by the rejected
                // one.
                CheckDependence(par.Name, value);

                if (par.Name == "LIMIT")
                {
                    // The prompt text depends on whether the new LIMIT is zero. Any answer other
                    // than Yes keeps the old value and sets it again.
                    if (IMUtilities.ShowMessage(value == 0d ? Properties.Warnings.I040 : Properties.Warnings.I041, Properties.Warnings.I015, Properties.Messages.SetValue, Properties.Messages.Cancel) != System.Windows.MessageBoxResult.Yes)
                    {
                        CheckDependence(par.Name, par.CurrentValue);
                        par.SetCurrentValue(par.CurrentValue, false);
                        return;
                    }
                }
                else if (par.Name == "HBW2draw")
                {
                    if (IMUtilities.ShowMessage(Properties.Warnings.I072, Properties.Warnings.I015, Properties.Messages.SetValue, Properties.Messages.Cancel) != System.Windows.MessageBoxResult.Yes)
                    {
                        CheckDependence(par.Name, par.CurrentValue);
                        par.SetCurrentValue(par.CurrentValue, false);
                        return;
                    }
                }

                // Visibility is evaluated after the store because conditions read CurrentValue.
                // Rule execution follows so it sees the new value.
                par.SetCurrentValue(value, false);
                par.CorrectValue = true;
                this.CheckParametersConditionalVisibility(par.Name);
                ExecRulesFromDll(par.Name, value);
                model.RefreshRealTimeSyncExpired();
            }
            else
            {
                // Unparseable text flags E022 and sets the stored value again instead of the typed
                // text.
                par.CorrectValue = false;
                SetErrorStatusGui(par, Properties.Warnings.E022);
                par.SetCurrentValue(par.CurrentValue, false);
            }
        }
    }
}
