/*
 * Moves formula settings between the parameter tables in the panel and FormulasData objects.
 * SetParametersValue loads saved or last-downloaded values: it first rebuilds the tables when the
 * saved step count differs, then UpdateCurrentValues writes each formula group and the optional
 * extra lists. GetParametersValue turns the tables back into FormulasData, storing integer values,
 * so its output can be loaded again. Any change of values ends with ForceRefreshPanel, so the
 * panel's group headers show the new state.
 */
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Services.Data;
using InstrumentManager.UControls;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.Services
{
    partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
    {
        #region GENERIC Custom Tab methods
        public void SetParametersValue(IServiceData data = null)
        {
            if (data == null)
            {
                // With no data passed, the values kept from the last download are reapplied, but
                // only if that download succeeded; otherwise nothing changes.
                if (downloadSuccessful)
                    UpdateCurrentValues(formulasReadValues, this.tolleranzaReadValues, this.voloReadValues, this.lentoReadValues, OPZWQMC_readValues, OPZWSCARP_readValues);
                return;
            }

            var readValues = ((FormulasData)data).Formulas;
            // The tables are built again to the step count the values were saved with.
            var savedSteps = readValues.Values.FirstOrDefault()?.Count;
            // savedSteps is null when the dictionary is empty, and then no rebuild happens. For
            // example, values saved with 8 steps while the tables hold 5 set maxFormulaProductStep
            // to 8 and rebuild the tables before any value is written, so the later ElementAt
            // lookups have rows to fill.
            if (savedSteps != null && savedSteps != formulaProductStep)
            {
                maxFormulaProductStep = savedSteps.Value;
                if (panel == null)
                    ResetParameters();
                else
                    HandleMaxStepChange();
            }
            // Any of these lists may be null; UpdateCurrentValues skips a null list, so those
            // parameters keep their current values.
            var tolleranzaReadValues = ((FormulasData)data).Tolleranza;
            var voloReadValues = ((FormulasData)data).Volo;
            var lentoReadValues = ((FormulasData)data).Lento;
            var OPZWQMC_qtaTotaleCarico = ((FormulasData)data).OPZWQMC_qtaTotaleCarico;
            var OPZWSCARP_scaricoParzialeFC = ((FormulasData)data).OPZWSCARP_scaricoParzialeFC;

            UpdateCurrentValues(readValues, tolleranzaReadValues, voloReadValues, lentoReadValues, OPZWQMC_qtaTotaleCarico, OPZWSCARP_scaricoParzialeFC);
        }

        private void UpdateCurrentValues(Dictionary<int, List<Tuple<int, int>>> readValues, List<double> tolleranzaReadValues, List<double> voloReadValues, 
            List<double> lentoReadValues, List<double> OPZWQMC_readValues, List<double> OPZWSCARP_readValues)
        {
            // sensorIndex is the group's position and matches the dictionary keys written by
            // GetParametersValue; formulasIndex is the position inside the group and goes back to
            // 0 for each group.
            int sensorIndex = 0;
            int formulasIndex = 0;
            // GetParameters() must return a List of ObservableCollection<FormulaParameter> for
            // this loop to run.
            foreach (var item in (GetParameters() as List< ObservableCollection<FormulaParameter>> ))
            {
                foreach(var parameter in item)
                {
                    List<Tuple<int, int>> values;
                    // A group position missing from readValues keeps its values; a present one
                    // must hold at least as many entries as that group has parameters, in order.
                    if (!readValues.TryGetValue(sensorIndex,out values))
                        break;

                    parameter.ProductIndex = values.ElementAt(formulasIndex).Item1;
                    // The loaded index becomes the baseline for this parameter's ProductIndex.
                    parameter.ProductIndexOriginalValue = parameter.ProductIndex;
                    // Stored values are integers scaled by 10^Decimals: Item2 = 1250 with Decimals
                    // = 2 gives 12.5.
                    double computedValue = values.ElementAt(formulasIndex).Item2 / Math.Pow(10, parameter.Decimals);
                    parameter.SetCurrentValue(computedValue, true);
                    formulasIndex++;
                }
                sensorIndex++;
                formulasIndex = 0;
            }

            // The extra lists are applied after the formula groups and before the panel refresh,
            // so the headers reflect every change.
            if (lentoReadValues != null)
                SetLento(lentoReadValues);

            if (tolleranzaReadValues != null)
                SetTolleranza(tolleranzaReadValues);

            if (voloReadValues != null)
                SetVolo(voloReadValues);

            if (OPZWQMC_readValues != null)
                SetOPZWQMC(OPZWQMC_readValues);

            if (OPZWSCARP_readValues != null)
                SetOPZWSCARP(OPZWSCARP_readValues);

            ForceRefreshPanel();
        }

        //This method is used to update the bar on top of the values
        private void ForceRefreshPanel()
        {
            // Without a panel there is nothing to redraw; children that are not
            // CollapsableControlGroup are skipped.
            if (panel != null)
            {
                foreach (UIElement element in panel.Children)
                {
                    var item = element as CollapsableControlGroup;
                    //If it's not null we can access to the update method
                    if (item != null)
                        item.RefreshEditedValue();
                }
            }
        }

        public void ResetParameters()
        {
            // Anything reading Parameters sees null until it is set again; GetParametersValue
            // treats that as no formula groups.
            Parameters = null;
        }

        public IServiceData GetParametersValue()
        {
            // Keys are group positions taken from Parameters.IndexOf, which is the same numbering
            // that UpdateCurrentValues reads back.
            Dictionary<int, List<Tuple<int,int>>> values = new Dictionary<int, List<Tuple<int, int>>>();

            if (Parameters != null)
            {
                foreach (var item in Parameters)
                {
                    var valuesTuple = new List<Tuple<int, int>>();
                    foreach (var par in item)
                    {
                        // CurrentIntValue is stored, the integer form that UpdateCurrentValues
                        // divides by 10^Decimals when loading.
                        valuesTuple.Add(new Tuple<int, int>(par.ProductIndex, par.CurrentIntValue));
                    }
                    values.Add(Parameters.IndexOf(item), valuesTuple);
                }
            }

            // A null collection gives an empty list, not null, so loading the result calls the
            // matching setter with no values.
            List<double> tolleranzaValues = new List<double>();

            if (Tolleranza != null)
            {
                foreach (var item in Tolleranza)
                {
                    tolleranzaValues.Add(item.CurrentIntValue);
                }
            }

            List<double> voloValues = new List<double>();

            if (Volo != null)
            {
                foreach (var item in Volo)
                {
                    voloValues.Add(item.CurrentIntValue);
                }
            }

            List<double> lentoValues = new List<double>();
            if (Lento != null)
            {
                foreach (var item in Lento)
                {
                    lentoValues.Add(item.CurrentIntValue);
                }
            }

            List<double> OPZWQMC_values = new List<double>();
            if (OPZWQMC_qtaTotaleCarico != null)
            {
                foreach (var item in OPZWQMC_qtaTotaleCarico)
                {
                    OPZWQMC_values.Add(item.CurrentIntValue);
                }
            }

            List<double> OPZWSCARP_values = new List<double>();
            if (OPZWSCARP_scaricoParzialeFC != null)
            {
                foreach (var item in OPZWSCARP_scaricoParzialeFC)
                {
                    OPZWSCARP_values.Add(item.CurrentIntValue);
                }
            }

            // The argument order matches the FormulasData properties read in SetParametersValue:
            // formulas, Tolleranza, Volo, Lento, OPZWQMC, OPZWSCARP.
            return new FormulasData(values, tolleranzaValues, voloValues, lentoValues, OPZWQMC_values,OPZWSCARP_values);
        }

        public object GetParametersValueForCompare()
        {
            // Unlike GetParametersValue, this pairs each ProductIndex with the scaled
            // CurrentValue, keyed by group position in the same way.
            Dictionary<int, List<Tuple<int, double>>> values = new Dictionary<int, List<Tuple<int, double>>>();

            foreach (var item in Parameters)
            {
                var valuesTuple = new List<Tuple<int, double>>();
                foreach (var par in item)
                {
                    valuesTuple.Add(new Tuple<int, double>(par.ProductIndex, par.CurrentValue));
                }
                values.Add(Parameters.IndexOf(item), valuesTuple);
            }
            return values;
        }

        public void ResetParametersValueToDefault()
        {

            var anyFormula = GetParameters() as List<ObservableCollection<FormulaParameter>>;

            foreach (ObservableCollection<FormulaParameter> parameters in anyFormula)
            {
                foreach (FormulaParameter parameter in parameters)
                {
                    // CorrectValue is set to true alongside each default, so every reset parameter
                    // is flagged as correct.
                    parameter.CurrentValue = parameter.DefaultVal;
                    parameter.ProductIndex = parameter.ProductIndexDefaultValue;
                    parameter.CorrectValue = true;
                }
            }
            // Only the formula groups and the Tolleranza, Lento and Volo lists return to defaults
            // here; the OPZWQMC and OPZWSCARP lists keep their values.
            if (Tolleranza != null)
                foreach (Parameter parameters1 in Tolleranza)
                {
                    parameters1.CurrentValue = parameters1.DefaultVal;
                    parameters1.CorrectValue = true;
                }
            if (Lento != null)
                foreach (Parameter parameters2 in Lento)
                {
                    parameters2.CurrentValue = parameters2.DefaultVal;
                    parameters2.CorrectValue = true;
                }
            if (Volo != null)
                foreach (Parameter parameters3 in Volo)
                {
                    parameters3.CurrentValue = parameters3.DefaultVal;
                    parameters3.CorrectValue = true;
                }

            ForceRefreshPanel();
        }
        #endregion
    }
}
