/*
 * Backs a weight-filter tab that pairs a filter scale with FC and WPS filter parameters read from
 * the current instrument's parameter list. The lookup step caches those three parameters in
 * fields, and later steps read those fields: the radio-button handler, the scale-change handler,
 * printing and comparison. Checking a FilterRadioButton writes its FC/WPS pair into the two filter
 * parameters. A change of scale re-renders the panel, and scale 0 forces WPS to 0. The error
 * check, printing and comparison branch on ActiveScale or the scale value, with scale 0 meaning a
 * single FC level and no WPS choice.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using InstrumentManager.Context;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Properties;

namespace InstrumentManager.Services
{
    public partial class WeightFiltersService : ObservableObject, ICustomUploadInterface, ICustomTabParameters
    {
        /// <summary>
        /// Radio button for one FC/WPS filter combination; its tooltip shows both labels joined by
        /// " | ".
        /// </summary>
        public class FilterRadioButton : RadioButton
        {
            public WpsFilter Wpsfilter { get; set; }
            public Fcfilter Fcfilter { get; set; }
            public WpsFcMatch FilterMatch { get; private set; }

            /// <summary>
            /// Checks the button only when both firmware values equal the current ones; for
            /// example, FC 3 and WPS 1 against current values 3 and 2 leave it unchecked.
            /// </summary>
            public void UpdateCheckedStatus(int currentFCFilter, int currentWpsFilter)
            {
                IsChecked = (Fcfilter.FwValue == currentFCFilter) && (Wpsfilter.FwValue == currentWpsFilter);
            }
            public FilterRadioButton(Fcfilter fcfilter, WpsFilter wpsfilter, int scale)
            {
                Wpsfilter = wpsfilter;
                Fcfilter = fcfilter;
                ToolTip = fcfilter.LabelValue + " | " + wpsfilter.LabelValue;
            }

        }

        #region Props & private members

        private Panel customPanel;
        private ICollection<WpsFilter> wpsFilters;
        private ICollection<Fcfilter> fcFilters;
        private List<FilterRadioButton> filterRadioButtonList;
        private Parameter filterScaleParameter;
        private Parameter fcParameter;
        private Parameter wpsParameter;
        /// <summary>
        /// Raises change notification so bound UI can reflect whether a valid filter pair is
        /// selected; AnyParameterError sets it.
        /// </summary>
        public bool IsMatchCorrect
        {
            get => isMatchCorrect;
            set
            {
                isMatchCorrect = value;
                OnPropertyChanged(nameof(IsMatchCorrect));
            }
        }

        /// <summary>
        /// Last scale value seen by the scale-change handler; 0 selects the level-only layout in
        /// printing and error checking.
        /// </summary>
        public int ActiveScale { get; set; }

        private readonly ParameterBodyguard parameterBodyguard = new ParameterBodyguard();
        private readonly ParameterHelper parameterHelper = new ParameterHelper();

        readonly ApplicationModel model = ApplicationModel.Instance;

        private bool isMatchCorrect;
        private Instrument instrument;
        /// <summary>
        /// Falls back to the model's opened instrument whenever no instrument was assigned
        /// explicitly.
        /// </summary>
        public Instrument Instrument { get => instrument == null ? model.OpenedInstrument : instrument; set => instrument = value; }

        public bool AutoUpload => true;
        public bool AutoDownload => true;

        public event EventHandler MinorProgressChangedRequest;

        public void OnMinorProgressChangedRequest(double val)
        {
            // The progress value is wrapped in ProgressEventArgs and raised as plain EventArgs, so
            // handlers must cast to read it.
            MinorProgressChangedRequest?.Invoke(this, (EventArgs)new ProgressEventArgs(val));
        }

        public event EventHandler ProgressChangedRequest;

        public void OnProgressChangedRequest(double value)
        {
            ProgressChangedRequest?.Invoke(this, (EventArgs)new ProgressEventArgs(value));
        }

        #endregion

        public WeightFiltersService()
        {
        }

        /// <summary>
        /// Completes at once with true.
        /// </summary>
        public Task<bool> Download(bool isInit = false)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Completes at once with true.
        /// </summary>
        public Task<bool> Upload()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Caches the scale, FC and WPS parameters in fields. A missing scale parameter ends the
        /// lookup silently, while a missing FC or WPS parameter is logged as an error.
        /// </summary>
        public object GetParameters()
        {
            // Only the scale is checked first, so when it is absent the FC and WPS fields keep
            // their previous values.
            filterScaleParameter = ParameterHelper.GetParameter(Instrument.ParametersList, "FilterScale");
            if (filterScaleParameter == null)
            {
                return null;
            }
            fcParameter = ParameterHelper.GetParameter(Instrument.ParametersList, "FC Filters");
            wpsParameter = ParameterHelper.GetParameter(Instrument.ParametersList, "WPS Filters");
            if (fcParameter == null || wpsParameter == null)
            {
                Log.ForContext<WeightFiltersService>().Error(Messages.FiltersParamsNotFoundToAssemblyCustomTab);
                return null;
            }
            return null;
        }

        public void ResetParameters()
        {
        }

        public void SetParametersValue(IServiceData data = null)
        {
        }

        public IServiceData GetParametersValue()
        {
            return null;
        }

        public object GetParametersValueForCompare()
        {
            // Order matters: Compare reads index 0 as the scale, index 1 as FC and index 2 as WPS.
            List<Parameter> list = new List<Parameter>();
            // Runs the lookup lazily; if a parameter is still missing afterwards, the list holds a
            // null, and Compare then returns no rows.
            if (this.filterScaleParameter == null || this.wpsParameter == null || this.fcParameter == null)
            {
                GetParameters();
            }
            list.Add(filterScaleParameter);
            list.Add(fcParameter);
            list.Add(wpsParameter);
            return list;
        }

        public void ResetParametersValueToDefault()
        {
        }

        /// <summary>
        /// Runs when a filter radio button becomes checked and copies its FC and WPS firmware
        /// values into the two parameters before refreshing the model's sync and tab-error state.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            FilterRadioButton filterRadioButton = sender as FilterRadioButton;
            if (filterRadioButton != null)
            {
                fcParameter.SetCurrentValue(filterRadioButton.Fcfilter.FwValue, false);
                wpsParameter.SetCurrentValue(filterRadioButton.Wpsfilter.FwValue, false);
                model.RefreshRealTimeSyncExpired();
                model.RefreshTabErrorStatus();
            }
        }
        /// <summary>
        /// Reacts only to CurrentValue changes on the scale parameter; notifications with an empty
        /// or other property name are ignored.
        /// </summary>
        private void FilterScaleParameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.PropertyName))
            {
                return;
            }
            if (e.PropertyName.Equals("CurrentValue"))
            {
                Parameter p = sender as Parameter;
                if (p != null)
                {
                    // An unchanged scale returns early, so repeated notifications don't re-render
                    // the panel.
                    if (ActiveScale == p.CurrentIntValue)
                    {
                        return;
                    }
                    ActiveScale = p.CurrentIntValue;
                    // At scale 0 no WPS filter applies, so WPS is zeroed. FC falls back to its
                    // default if its current value is not one of its combo values.
                    if (ActiveScale == 0)
                    {
                        wpsParameter.SetCurrentValue(0, false);
                        if (!fcParameter.ComboValues.Any(f => f.Value == fcParameter.CurrentIntValue))
                        {
                            fcParameter.SetCurrentValue(fcParameter.DefaultVal, false);
                        }
                    }
                    RenderParameters(customPanel, false);
                    // While the model is loading initial values, the sync and error refreshes are
                    // skipped.
                    if (!model.InitValues)
                    {
                        model.RefreshRealTimeSyncExpired();
                        model.RefreshTabErrorStatus();
                    }
                }
            }
        }

        /// <summary>
        /// Only clears the panel; nothing is added to it.
        /// </summary>
        public void PopulateServicePanel(StackPanel servicePanel)
        {
            servicePanel.Children.Clear();
        }

        /// <summary>
        /// Builds a printable two-column table with a bold header that spans both columns and one
        /// row group per parameter. At scale 0, FC is printed under the Level caption with its
        /// label text. Otherwise FC and WPS are printed as raw integer values.
        /// </summary>
        public System.Windows.Documents.Table PrintParameters(double fontSize)
        {
            Table table = new Table
            {
                CellSpacing = 0,
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Black
            };
            table.Columns.Add(new TableColumn() { Width = GridLength.Auto });
            table.Columns.Add(new TableColumn());
            //Fill header
            TableRow tableHeaderRow = new TableRow();
            TableCellCollection tableRowHeadersCells = tableHeaderRow.Cells;
            TableCell cell = new TableCell(new Paragraph(new Run(Messages.WeightFilter)))
            {
                ColumnSpan = 2,
                Padding = new Thickness(5, 3, 5, 3),
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = Brushes.Black,
                FontSize = fontSize + 2,
                FontWeight = FontWeights.Bold,
                Background = Brushes.LightGray,
            };
            tableRowHeadersCells.Add(cell);
            TableRowGroup headerRowGroup = new TableRowGroup();
            headerRowGroup.Rows.Add(tableHeaderRow);
            table.RowGroups.Add(headerRowGroup);

            if (ActiveScale == 0)
            {
                table.RowGroups.Add(GetRowGroup(filterScaleParameter, fontSize));
                table.RowGroups.Add(GetRowGroup(fcParameter, fontSize, true, Messages.Level));
            }
            else
            {
                table.RowGroups.Add(GetRowGroup(filterScaleParameter, fontSize));
                table.RowGroups.Add(GetRowGroup(fcParameter, fontSize, false));
                table.RowGroups.Add(GetRowGroup(wpsParameter, fontSize, false));
            }
            return table;
        }

        /// <summary>
        /// Produces a single name/value row. The name is parameterName when given, otherwise the
        /// parameter's verbose name. The value is the label text when labelValue is true, otherwise
        /// CurrentIntValue as text.
        /// </summary>
        private TableRowGroup GetRowGroup(Parameter parameter, double fontSize, bool labelValue = true, string parameterName = null)
        {
            var tableRowGroup = new TableRowGroup();
            var tableRow = new TableRow() { FontSize = fontSize, };
            var tableRowCells = tableRow.Cells;
            TableCell nameCell = default(TableCell);
            TableCell valueCell = default(TableCell);
            if (!string.IsNullOrEmpty(parameterName))
            {
                nameCell = new TableCell(new Paragraph(new Run(parameterName)))
                {
                    Padding = new Thickness(25, 2, 5, 2),
                    BorderThickness = new Thickness(0, 0, 0, 0.5),
                    BorderBrush = Brushes.Black,
                };
            }
            else
            {
                nameCell = new TableCell(new Paragraph(new Run(IMUtilities.GetParameterVerbose(parameter))))
                {
                    Padding = new Thickness(25, 2, 5, 2),
                    BorderThickness = new Thickness(0, 0, 0, 0.5),
                    BorderBrush = Brushes.Black,
                };
            }
            if (labelValue)
            {
                valueCell = new TableCell(new Paragraph(new Run(parameter.LabelValue)))
                {
                    Padding = new Thickness(5, 2, 5, 2),
                    BorderThickness = new Thickness(0, 0, 0, 0.5),
                    BorderBrush = Brushes.Black
                };
            }
            else
            {
                var val = parameter.CurrentIntValue;
                valueCell = new TableCell(new Paragraph(new Run(val.ToString())))
                {
                    Padding = new Thickness(5, 2, 5, 2),
                    BorderThickness = new Thickness(0, 0, 0, 0.5),
                    BorderBrush = Brushes.Black
                };
            }
            tableRowCells.Add(nameCell);
            tableRowCells.Add(valueCell);
            tableRowGroup.Rows.Add(tableRow);
            return tableRowGroup;
        }

        public bool AnyParameterError()
        {
            // Scale 0 never counts as an error; any other scale needs at least one checked button.
            // For example, scale 2 with no button checked sets IsMatchCorrect false, and the
            // method returns true.
            IsMatchCorrect = ActiveScale == 0 || filterRadioButtonList.Any(p => p.IsChecked == true);
            return !IsMatchCorrect;
        }

        public bool AnyValueChanged()
        {
            return false;
        }

        public void SaveParameters()
        {
        }

        public void SetParameterUom(string uom)
        {
        }

        /// <summary>
        /// Compares two lists built by GetParametersValueForCompare, producing one row per compared
        /// parameter. It returns an empty collection when either argument is not a parameter list,
        /// or when either list contains a null.
        /// </summary>
        public ObservableCollection<ComparedParameter> Compare(object Conf1, object Conf2)
        {
            int n;
            List<Parameter> List1 = Conf1 as List<Parameter>;
            List<Parameter> List2 = Conf2 as List<Parameter>;
            ObservableCollection<ComparedParameter> matches = new ObservableCollection<ComparedParameter>();
            if (Conf1 is List<Parameter> && Conf2 is List<Parameter> && !List1.Contains(null) && !List2.Contains(null))
            {
                int i1 = List1[0].CurrentIntValue;
                int i2 = List2[0].CurrentIntValue;
                // Differing scales where either is zero or negative produce no rows. For example,
                // 0 against 3 returns empty, while 2 against 3 goes on to compare all three
                // parameters.
                if (i1 != i2 && (i1 <= 0 || i2 <= 0))
                {
                    return matches;
                }
                // Reaching here with i1 == 0 implies i2 == 0 as well, so only the scale and the FC
                // level rows are compared.
                if (i1 == 0)
                {
                    n = 2;
                }
                else
                {
                    n = 3;
                }
                for (int i = 0; i < n; i++)
                {
                    // For an int, GetHashCode returns the value itself, so Value1 and Value2 hold
                    // the raw integers, while Display1 and Display2 carry the label text.
                    ComparedParameter match = new ComparedParameter
                    {
                        TabName = Messages.Filters,
                        GroupName = Messages.Filters,
                        ParameterName = (i == 1 && i1 == 0) ? Messages.Level : IMUtilities.GetParameterVerbose(List1[i]),
                        Value1 = List1[i].CurrentIntValue.GetHashCode(),
                        Display1 = List1[i].LabelValue,
                        Value2 = List2[i].CurrentIntValue.GetHashCode(),
                        Display2 = List2[i].LabelValue
                    };
                    matches.Add(match);

                }

            }
            return matches;
        }
    }
}
