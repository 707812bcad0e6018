/*
 * Builds and edits the parameters behind the formula tab, and wires the WPF grid events that
 * validate and re-render them. GetParameters reads the instrument's selected program and options
 * to build one FormulaParameter collection per formula, then caches the result in Parameters. Each
 * build also refills the per-formula option lists (QMC, QPF, FCT, FSC) and the per-step FSV list.
 * Edits that change the number of formulas done, or toggle step editing, store a new step limit or
 * flip model.FsStepsEnabled, then clear the panel and render again. Grid handlers check product
 * indexes against the current step count and pass other cells on to parameterBodyguard.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.UControls;

namespace InstrumentManager.Services
{
    partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
    {
        /// <summary>
        /// Returns the cached list, or builds it on first call. The outer list holds one collection
        /// per formula, numberOfFormulas in all. Each collection holds formulaProductStep entries
        /// that alternate Preset and Set.
        /// </summary>
        public object GetParameters()
        {
            // Nothing below runs again while Parameters is non-null, so a changed
            // maxFormulaProductStep only takes effect once Parameters has been cleared.
            if (Parameters == null)
            {
                Parameters = new List<ObservableCollection<FormulaParameter>>();

                string setname = "Set";
                string msgpreset = "Preset";
                string sevenSegment = "";
                string msgpreset_fs = "";
                int formulasCount = numberOfFormulas;
                int tid = 1;
                // Programs other than 13 to 17 leave this at 0, so each formula still gets a
                // collection, but it is empty, and no FSV parameters are made.
                formulaProductStep = 0;

                // With option Id 8 selected, steps work in Preset/Set pairs. The step count
                // doubles, and the index checks below halve their limit to match.
                OPZWSCARI = Instrument.SelectedOpzs.Any(o => o.Id == 8);

                // Only programs 13 and 14 change the labels and seven-segment texts; for 15 to 17
                // the Set steps keep an empty segment and the Preset steps an empty one too.
                switch (Instrument.SelectedProgram.Value)
                {
                    case 13:
                    case 14:
                        setname = Messages.Set;
                        sevenSegment = "SET";
                        msgpreset = Messages.Preset;
                        msgpreset_fs = "PRE";
                        formulaProductStep = 2;
                        break;
                    case 15:
                        // A stored maxFormulaProductStep overrides the default. For example,
                        // program 15 with OPZWSCARI and no stored limit gives 3 * 2 = 6 steps.
                        formulaProductStep = maxFormulaProductStep == 0 ? 3 * (OPZWSCARI ? 2 : 1) : maxFormulaProductStep;
                        break;
                    case 16:
                        formulaProductStep = maxFormulaProductStep == 0 ? 6 * (OPZWSCARI ? 2 : 1) : maxFormulaProductStep;
                        break;
                    case 17:
                        formulaProductStep = maxFormulaProductStep == 0 ? 14 * (OPZWSCARI ? 2 : 1) : maxFormulaProductStep;
                        break;
                }

                // The option lists are recreated on each build so that the Add calls below don't
                // append to lists from an earlier build.
                InitOptions();

                var variableSteps = false;
                // Option Id 5 switches every step to the variable-step form: one decimal, no
                // rounding, a 0 to 100 range and seconds as unit. Otherwise Max stays null.
                if (Instrument.SelectedOpzs.Any(o => o.Id == 5))
                {
                    variableSteps = true;
                }

                // tid is not reset per formula, so TabIDs keep rising across formulas. With 6
                // steps, formula 1 uses 1 to 6 and its option parameters get 7, formula 2 uses 7
                // to 12, and so on.
                for (var formula = 1; formula <= formulasCount; formula++)
                {
                    var collection = new ObservableCollection<FormulaParameter>();
                    var stepIndex = 1;

                    for (var step = 1; step <= formulaProductStep; step++)
                    {
                        // Odd steps become Preset entries and even steps Set entries, whatever
                        // OPZWSCARI holds.
                        var name = step % 2 == 0 ? setname : msgpreset;
                        var segment = step % 2 == 0 ? sevenSegment : msgpreset_fs;
                        int productIndex;
                        // With OPZWSCARI, a Preset step points at product stepIndex and a Set step
                        // at 0. Six steps give product indexes 1,0,2,0,3,0 and FormulaStepIndex
                        // 1,1,2,2,3,3. Without it, the product index and FormulaStepIndex both
                        // equal the step.
                        if (OPZWSCARI)
                        {
                            productIndex = step % 2 == 0 ? 0 : stepIndex;
                        }
                        else
                        {
                            productIndex = step;
                        }

                        if (variableSteps)
                        {
                            // The original and default product index start equal to the current
                            // one; DatagridLostFocus later compares against the original to decide
                            // whether a 0 or 1000 entry is allowed.
                            var formulaProductParameters = new FormulaParameter(instrument)
                            {
                                Name = name,
                                Comment = name,
                                SevenSegment = segment,
                                TypeNumber = 100,
                                DefaultVal = 0,
                                FormulaStepIndex = stepIndex,
                                ProductIndex = productIndex,
                                ProductIndexOriginalValue = productIndex,
                                ProductIndexDefaultValue = productIndex,
                                Decimals = 1,
                                AvoidRounding = true,
                                Min = 0.ToString(),
                                Max = 100.ToString(),
                                GroupName = string.Format(Messages.FormulaGroupName, formula),
                                GroupIndex = step,
                                Hidden = false,
                                ReadOnly = false,
                                Protected = false,
                                IsVisible = true,
                                IsCurrentlyShown = true,
                                TabID = tid,
                                UnitOfMeasurement = "s",
                                IsIp = IpState.No
                            };

                            collection.Add(formulaProductParameters);
                        }
                        else
                        {
                            var formulaParameters = new FormulaParameter(instrument)
                            {
                                Name = name,
                                Comment = name,
                                SevenSegment = segment,
                                TypeNumber = 100,
                                DefaultVal = 0,
                                FormulaStepIndex = stepIndex,
                                ProductIndex = productIndex,
                                ProductIndexOriginalValue = productIndex,
                                ProductIndexDefaultValue = productIndex,
                                Min = 0.ToString(),
                                Max = null,
                                GroupName = string.Format(Messages.FormulaGroupName, formula),
                                GroupIndex = step,
                                Hidden = false,
                                ReadOnly = false,
                                Protected = false,
                                IsVisible = true,
                                IsCurrentlyShown = true,
                                TabID = tid,
                                IsIp = IpState.No
                            };

                            collection.Add(formulaParameters);
                        }

                        // stepIndex advances only after a Set step in paired mode, so a Preset and
                        // its Set share one FormulaStepIndex.
                        if (OPZWSCARI)
                        {
                            if (step % 2 == 0)
                            {
                                stepIndex++;
                            }
                        }
                        else
                        {
                            stepIndex = step + 1;
                        }

                        tid++;
                    }

                    // The collection is added even when it is empty, so Parameters always has
                    // numberOfFormulas entries.
                    Parameters.Add(collection);

                    // The QMC, QPF, FCT and FSC parameters below are added for every formula,
                    // whatever the OPZWQMC and OPZWSCARP flags hold. Each list therefore ends with
                    // one entry per formula, all of them using the TabID reached after that
                    // formula's steps.
                    OPZWQMC = Instrument.SelectedOpzs.Any(o => o.Id == 6);
                    OPZWQMC_qtaTotaleCarico.Add(new Parameter(instrument)
                    {
                        Name = Messages.TotalQty,
                        SevenSegment = "QMC",
                        TypeNumber = 100,
                        DefaultVal = 0,
                        Min = 0.ToString(),
                        Max = "65535",
                        GroupName = string.Format("Formula {0}", formula),
                        GroupIndex = formula,
                        Hidden = false,
                        ReadOnly = false,
                        Protected = false,
                        IsVisible = true,
                        TabID = tid,
                        IsIp = IpState.No
                    });

                    OPZWSCARP = Instrument.SelectedOpzs.Any(o => o.Id == 9);
                    OPZWSCARP_scaricoParzialeFC.Add(new Parameter(instrument)
                    {
                        Name = Properties.Parameters.setunl,
                        SevenSegment = "QPF",
                        TypeNumber = 100,
                        DefaultVal = 0,
                        Min = 0.ToString(),
                        Max = "0xFEFF",
                        GroupName = string.Format("Formula {0}", formula),
                        GroupIndex = formula,
                        Hidden = false,
                        ReadOnly = false,
                        Protected = false,
                        IsVisible = true,
                        TabID = tid,
                        IsIp = IpState.No
                    });

                    // The tolerance and flight parameters carry the formula number in their
                    // seven-segment text, e.g. FCT2 and FSC2 for formula 2.
                    Tolleranza.Add(new Parameter(instrument)
                    {
                        Name = "FCT",
                        SevenSegment = string.Format("FCT{0}", formula),
                        TypeNumber = 100,
                        DefaultVal = 0,
                        Min = 0.ToString(),
                        Max = null,
                        GroupName = string.Format("Formula {0}", formula),
                        GroupIndex = formula,
                        Hidden = false,
                        ReadOnly = false,
                        Protected = false,
                        IsVisible = true,
                        TabID = tid,
                        IsIp = IpState.No
                    });
                    Volo.Add(new Parameter(instrument)
                    {
                        Name = "FST",
                        SevenSegment = string.Format("FSC{0}", formula),
                        TypeNumber = 100,
                        DefaultVal = 0,
                        Min = 0.ToString(),
                        Max = null,
                        GroupName = string.Format("Formula {0}", formula),
                        GroupIndex = formula,
                        Hidden = false,
                        ReadOnly = false,
                        Protected = false,
                        IsVisible = true,
                        TabID = tid,
                        IsIp = IpState.No
                    });
                }

                // FSV parameters are made once, after all formulas and only for programs 15 to 17,
                // with one per step numbered by y. All of them share the final tid.
                if (Instrument.SelectedProgram.Value > 14)
                {
                    for (var y = 1; y <= formulaProductStep; y++)
                    {
                        Lento.Add(new Parameter(instrument)
                        {
                            Name = "FSV",
                            SevenSegment = string.Format("FSV{0}", y),
                            TypeNumber = 100,
                            DefaultVal = 0,
                            Min = 0.ToString(),
                            Max = null,
                            GroupName = string.Format("Formula {0}", y),
                            GroupIndex = y,
                            Hidden = false,
                            ReadOnly = false,
                            Protected = false,
                            IsVisible = true,
                            TabID = tid,
                            IsIp = IpState.No
                        });
                    }
                }
            }

            return Parameters;
        }

        /// <summary>
        /// Gives the five option lists fresh empty collections; GetParameters calls it before
        /// filling them.
        /// </summary>
        private void InitOptions()
        {
            OPZWQMC_qtaTotaleCarico = new ObservableCollection<Parameter>();
            OPZWSCARP_scaricoParzialeFC = new ObservableCollection<Parameter>();
            Tolleranza = new ObservableCollection<Parameter>();
            Volo = new ObservableCollection<Parameter>();
            Lento = new ObservableCollection<Parameter>();
        }

        /// <summary>
        /// Reacts only to changes of AreFormulasDone. The count is doubled with OPZWSCARI so it
        /// compares in steps. For example, a value of 4 with OPZWSCARI gives 8; if the current step
        /// count is 6, 8 is stored and the tab is rebuilt.
        /// </summary>
        private void HandleMahprUserChange(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AreFormulasDone")
            {
                var parameter = ((Parameter) sender);

                // An invalid value, or one that gives the current step count again, triggers no
                // rebuild.
                if (parameter.CorrectValue &&
                    parameter.CurrentIntValue * (OPZWSCARI ? 2 : 1) != formulaProductStep)
                {
                    maxFormulaProductStep = parameter.CurrentIntValue * (OPZWSCARI ? 2 : 1);
                    HandleMaxStepChange();
                }
            }
        }

        /// <summary>
        /// Resets, then clears the panel and renders it again. The render comes last so it works
        /// from the reset state rather than the old children.
        /// </summary>
        private void HandleMaxStepChange()
        {
            ResetParameters();
            panel.Children.Clear();
            RenderParameters(panel, true);
        }

        /// <summary>
        /// Toggles model.FsStepsEnabled. Only enabling asks for confirmation. Disabling, the Save
        /// click, re-renders the panel at once.
        /// </summary>
        private void EditFStepButton_Click(object sender, RoutedEventArgs e)
        {
            // When steps are disabled, any answer other than Yes leaves everything unchanged.
            if (!model.FsStepsEnabled && IMUtilities.ShowMessage(Messages.FormulaTypeQ, Properties.Parameters.foap, Messages.Yes,
                    Messages.No) != MessageBoxResult.Yes)
            {
                return;
            }

            (sender as Button).Content = Messages.Save;

            model.FsStepsEnabled = !model.FsStepsEnabled;

            // After this toggle, false means the user has just saved, so the grids are rebuilt
            // from the edited parameters.
            if (!model.FsStepsEnabled)
            {
                panel.Children.Clear();
                RenderParameters(panel, true);
            }
        }

        /// <summary>
        /// Builds a formula grid with the shared styles and this class's focus and checkbox
        /// handlers. PreviewTextInput is routed to ParameterBodyguard so that typed text is checked
        /// before it reaches a cell. The cell style uses FindResource, which throws when the key is
        /// missing, while the indexer lookup yields null.
        /// </summary>
        private DataGrid CreateDataGrid(IEnumerable<Parameter> itemsSource)
        {
            var datagrid = new FormulaDataGrid
            {
                DataGridStyle = Application.Current.Resources["FormulaDataGridStyle"] as Style,
                DataGridCellStyle = Application.Current.FindResource("DataGridFormulaCellStyle") as Style,
                OnDataGridLostFocus = DatagridLostFocus,
                OnFormulaCheckboxChecked = DataGridCheckboxChecked,
                Selected = false,
                Grouping = false,
                CanCheck = false,
                NeedsMin = false,
                ItemsSource = itemsSource,
            };

            // hook up validation
            datagrid.AddHandler(TextBox.PreviewTextInputEvent, new TextCompositionEventHandler(ParameterBodyguard.TextBox_PreviewTextInput));

            return datagrid;
        }

        /// <summary>
        /// Any checkbox change only marks the real-time sync as expired.
        /// </summary>
        private void DataGridCheckboxChecked(object sender, DataTransferEventArgs e)
        {
            model.RefreshRealTimeSyncExpired();
        }

        /// <summary>
        /// Checks a FormulaParameter's product index when a cell edit ends; a rejected value
        /// returns before the general bodyguard check runs.
        /// </summary>
        private void DatagridLostFocus(object sender, DataGridCellEditEndingEventArgs e)
        {
            var parameter = (Parameter)((DataGrid)sender).SelectedItem;

            if (parameter == null)
            {
                return;
            }

            var fsParameter = parameter as FormulaParameter;

            if (fsParameter != null)
            {
                // 0 and 1000 are accepted only when the step started with one of them. On a step
                // that started with a real product index they set ProductIndex to -1 and flag the
                // parameter as invalid.
                if (fsParameter.ProductIndex == 0 || fsParameter.ProductIndex == 1000)
                {
                    if (fsParameter.ProductIndexOriginalValue != 0 &&
                        fsParameter.ProductIndexOriginalValue != 1000)
                    {
                        fsParameter.ProductIndex = -1;
                        fsParameter.CorrectValue = false;

                        model.RefreshTabErrorStatus();
                        model.RefreshRealTimeSyncExpired();
                        return;
                    }
                }
                else
                {
                    // Allowed indexes run from 1 to the number of products. In paired mode that is
                    // half the steps, so with 6 steps and OPZWSCARI the limit is 3, and 4 is
                    // rejected.
                    var maxProductIndex = OPZWSCARI ? formulaProductStep / 2 : formulaProductStep;

                    if (fsParameter.ProductIndex < 0 ||
                        fsParameter.ProductIndex > maxProductIndex)
                    {
                        fsParameter.CorrectValue = false;

                        model.RefreshTabErrorStatus();
                        model.RefreshRealTimeSyncExpired();
                        return;
                    }

                    fsParameter.CorrectValue = true;
                    // A valid value only marks the sync as expired when it was entered in the Set
                    // column.
                    if (e.Column.Header.ToString() == Messages.Set)
                    {
                        model.RefreshRealTimeSyncExpired();
                    }
                }
            }

            // Reached for non-formula parameters and for formula parameters that passed the checks
            // above.
            parameterBodyguard.DataGrid_LostFocus(sender, e);
        }

        /// <summary>
        /// Moves focus into the editable cell of the selected row and starts editing it. With
        /// passiVariabili or OPZWSCARI that is the first selected cell, otherwise the third.
        /// </summary>
        private void DataGridFormulaCell_Selected(object sender, RoutedEventArgs e)
        {
            var selectedDataGrid = (DataGrid)sender;
            DataGridCellInfo currentCellInfo;
            if (selectedDataGrid.SelectedCells.Count <= 0)
            {
                return;
            }

            if (passiVariabili || OPZWSCARI)
            {
                currentCellInfo = selectedDataGrid.SelectedCells[0];
            }
            else
            {
                currentCellInfo = selectedDataGrid.SelectedCells[2];
            }

            // GetCellContent can return null when the row's visuals are not generated, and then no
            // edit is started.
            var fe = currentCellInfo.Column.GetCellContent(currentCellInfo.Item);
            if (fe != null)
            {
                var cell = (DataGridCell)fe.Parent;
                cell.Focus();
                selectedDataGrid.BeginEdit();
            }
        }

        /// <summary>
        /// Starts editing the first selected cell, then selects the same row index in every other
        /// options grid so that all of them highlight one row.
        /// </summary>
        private void DataGridOptionsCell_Selected(object sender, RoutedEventArgs e)
        {
            var selectedDataGrid = (DataGrid)sender;
            var index = selectedDataGrid.SelectedIndex;
            if (selectedDataGrid.SelectedCells.Count > 0)
            {
                var currentCellInfo = selectedDataGrid.SelectedCells[0];
                var fe = currentCellInfo.Column.GetCellContent(currentCellInfo.Item);
                if (fe != null)
                {
                    var cell = (DataGridCell)fe.Parent;
                    selectedDataGrid.BeginEdit();
                }
            }

            // The copy lets the sender be removed without changing OptionsDataGrids itself.
            var dgs = new List<DataGrid>(OptionsDataGrids);
            dgs.Remove(selectedDataGrid);
            foreach (var dg in dgs)
            {
                dg.SelectedIndex = index;
            }
        }
    }
}
