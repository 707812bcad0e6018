/*
 * Draws a tab's calibration view: a table of the current real calibration points beside a chart of
 * manual weight against mV/V. RefreshRealCalibPlot is the entry point; on first use it calls
 * AddRealCalibPlot to build the chart and grid and register their names on the tab, then finds
 * them again by name on every refresh. Each refresh rebuilds every series from the current
 * calibration list and parameters. It draws the measured points and a line from a start point to
 * an end point, plus dashed-style extension segments from the measured range out to those two
 * points.
 */
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using MoreLinq;
using InstrumentManager.Ext;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using InstrumentManager.UControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Stateless helper; all chart state lives in the controls registered on the tab.
    /// </summary>
    public sealed class RealCalibPlotCreator
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddRealCalibPlot(TabContentUserControl tabUserControl)
        {
            // The grid is docked left and the chart is added last, so with the DockPanel default
            // of filling with the last child the chart takes the remaining width.
            DockPanel dockPanel = new DockPanel();
            CartesianChart cartesianChart = new CartesianChart()
            {
                BorderThickness = new Thickness(0.0),
                Name = Module.rk<string>(-759318176),
                Margin = new Thickness(0.0),
                DisableAnimations = true,
                Hoverable = false
            };
            // Registering the name lets RefreshRealCalibPlot find the chart later through
            // FindName.
            tabUserControl.RegisterName(cartesianChart.Name, cartesianChart);
            AxesCollection axisX = cartesianChart.AxisX;
            Axis axis = new Axis();
            axis.Foreground = System.Windows.Application.Current.Resources[Module.rh<string>(-415441161)] as SolidColorBrush;
            axis.Title = Module.ri<string>(-711538637);
            // X values are raw mV/V scaled by a million, so labels divide back. For example,
            // 1,500,000 is shown as 1.5. NaN gives an empty label.
            axis.LabelFormatter = value => !double.IsNaN(value) ? (value / 1000000.0).ToString(Module.rk<string>(-2137632423)) : "";
            Axis axis1 = axis;
            LiveCharts.Wpf.Separator separator1 = new LiveCharts.Wpf.Separator();
            separator1.Stroke = System.Windows.Application.Current.Resources[Module.ri<string>(-1059618503)] as SolidColorBrush;
            // A step of 500000 puts a grid line every 0.5 in label units.
            separator1.Step = 500000.0;
            axis1.Separator = separator1;
            axisX.Add(axis);
            Parameter parameter = new ParameterHelper().GetParameter(Module.ri<string>(-941609599));
            // The title is the unit text picked by the parameter's integer value. If the parameter
            // is missing the title is empty, and if the value is not in the table the default
            // tuple's null Item2 is used.
            cartesianChart.AxisY.Add(new Axis()
            {
                Title = parameter == null ? string.Empty : InstrumentManager.Models.Constants.Collections.UnitOfMeasurementString.ValueOrDefault<int, (string, string)>(parameter.CurrentIntValue, default((string, string))).Item2,
                Foreground = System.Windows.Application.Current.Resources[Module.ri<string>(1692776780)] as SolidColorBrush,
                LabelFormatter = x => x.ToString(string.Format(Module.rk<string>(-713837513), new ParameterHelper().GetCurrentDecimals())),
                Separator = new LiveCharts.Wpf.Separator()
                {
                    Stroke = System.Windows.Application.Current.Resources[Module.rg<string>(429589384)] as SolidColorBrush
                },
                Sections = new SectionsCollection()
                {
                    new AxisSection()
                    {
                        // This section draws a horizontal reference line at weight zero.
                        Value = 0.0,
                        Stroke = System.Windows.Application.Current.Resources[Module.rh<string>(-415441161)] as SolidColorBrush,
                        StrokeThickness = 1.0,
                        Opacity = 1.0
                    }
                }
            });
            cartesianChart.DataTooltip = new WeightChartTooltip();
            // Registers a global mapping so every chart series of RealCalibrationPoint plots Mvv
            // on X and ManualWeight on Y.
            LiveCharts.Charting.For<RealCalibrationPoint>(Mappers.Xy<RealCalibrationPoint>().X(p => p.Mvv).Y(p => p.ManualWeight), SeriesOrientation.All);

            // Columns are defined below by hand, and the grid is read-only with no row adding or
            // deleting.
            DataGrid dataGrid = new DataGrid()
            {
                Name = Module.rk<string>(568472050),
                Style = (Style)System.Windows.Application.Current.FindResource(Module.rg<string>(-832864822)),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserDeleteRows = false,
                CanUserAddRows = false,
                Margin = new Thickness(5.0, 5.0, 5.0, 0.0)
            };
            string name = dataGrid.Name;
            object dataGrid1 = dataGrid;
            tabUserControl.RegisterName(name, dataGrid1);
            dataGrid.Columns.Add(new DataGridTextColumn()
            {
                Binding = new Binding(Module.rj<string>(-1241853953)),
                Header = Module.rg<string>(737034714)
            });
            dataGrid.Columns.Add(new DataGridTextColumn()
            {
                Binding = new Binding(Module.ri<string>(497081984)),
                Header = Messages.CorPoints
            });
            DockPanel.SetDock(dataGrid, Dock.Left);
            dockPanel.Children.Add(dataGrid);
            dockPanel.Children.Add(cartesianChart);
            tabUserControl.MainDock.Children.Add(dockPanel);
            // Users without full visibility get the tab's scroll viewer collapsed, leaving this
            // panel as the visible content.
            if (!PasswordHelper.Instance.CanSeeEverything)
                tabUserControl.mainScrollViewer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds the chart series and rebinds the grid. A null tab does nothing, and the
        /// controls are created lazily the first time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RefreshRealCalibPlot(TabContentUserControl tabUserControl)
        {
            if (tabUserControl == null)
                return;

            ParameterHelper param = new ParameterHelper();
            CartesianChart cartesianChart = (CartesianChart)tabUserControl.FindName(Module.rj<string>(-1130594800));
            if (cartesianChart == null)
            {
                AddRealCalibPlot(tabUserControl);
                cartesianChart = (CartesianChart)tabUserControl.FindName(Module.rg<string>(-641835609));
            }
            // Old series are dropped first so repeated refreshes do not stack lines.
            cartesianChart.Series.Clear();

            ChartValues<RealCalibrationPoint> source = new ChartValues<RealCalibrationPoint>(ApplicationModel.Instance.CurrentRealCalibration);
            // Missing zero-weight or capacity parameters count as 0, and a capacity of 0 is then
            // replaced by 10000.
            double zeroWeight = param.GetParameter(Module.rj<string>(-461361249))?.CurrentValue ?? 0.0;
            double capacity = param.GetParameter(Module.rg<string>(-474211958))?.CurrentValue ?? 0.0;
            if (capacity == 0.0)
                capacity = 10000.0;
            Parameter nominalParameter = param.GetParameter(Module.rj<string>(1443795309));
            // The nominal parameter is in mV/V units, so it is scaled like the stored points. For
            // example, 2 becomes 2,000,000. Without the parameter the default is 2,000,000.
            double nominalMvv = nominalParameter == null ? 2000000.0 : nominalParameter.CurrentValue * 1000000;

            double nominalWeight;
            // With two or more points, the weight at nominal mV/V comes from the line through the
            // two points with the largest Mvv, rounded to the current decimals. With fewer points
            // it is capacity minus zero weight; for example, 10000 − 200 gives 9800.
            if (source.Count > 1)
            {
                List<RealCalibrationPoint> highestPoints = source.OrderByDescending(p => p.Mvv).Take(2).ToList();
                nominalWeight = Math.Round(
                    IMUtilities.GetYInLine(
                        new ObservablePoint(highestPoints[0].Mvv, highestPoints[0].ManualWeight),
                        new ObservablePoint(highestPoints[1].Mvv, highestPoints[1].ManualWeight),
                        nominalMvv),
                    param.GetCurrentDecimals());
            }
            else
            {
                nominalWeight = capacity - zeroWeight;
            }

            SeriesCollection series = new SeriesCollection()
            {
                new LineSeries()
                {
                    Values = source,
                    Stroke = System.Windows.Application.Current.Resources[Module.rh<string>(-415441161)] as SolidColorBrush,
                    Fill = Brushes.Transparent,
                    LineSmoothness = 0.0
                }
            };

            // With no points only the empty measured series is set. The Min and Max calls below
            // would throw on an empty sequence.
            if (source.Count == 0)
            {
                cartesianChart.Series = series;
                ((DataGrid)tabUserControl.FindName(Module.rk<string>(568472050))).ItemsSource = ApplicationModel.Instance.CurrentRealCalibration;
                return;
            }

            double intercept;
            // A single point is paired with the nominal point to get the value at mV/V 0.
            // Otherwise the two lowest-Mvv points are used.
            if (source.Count < 2)
            {
                intercept = IMUtilities.GetYInLine(
                    new ObservablePoint(source[0].Mvv, source[0].ManualWeight),
                    new ObservablePoint(nominalMvv, nominalWeight),
                    0.0);
            }
            else
            {
                List<RealCalibrationPoint> lowestPoints = source.OrderBy(p => p.Mvv).Take(2).ToList();
                intercept = IMUtilities.GetYInLine(
                    new ObservablePoint(lowestPoints[0].Mvv, lowestPoints[0].ManualWeight),
                    new ObservablePoint(lowestPoints[1].Mvv, lowestPoints[1].ManualWeight),
                    0.0);
            }

            // If any point has negative Mvv, the line starts at the lowest point instead of at the
            // intercept. MinBy can return several tied points, and the first one is used.
            ObservablePoint startPoint = source.Min(p => p.Mvv) < 0.0
                ? new ObservablePoint(source.Min(p => p.Mvv), source.MinBy(p => p.Mvv).FirstOrDefault().ManualWeight)
                : new ObservablePoint(0.0, intercept);
            // Likewise, the line ends at the highest point when it goes past nominal mV/V, and
            // otherwise at the nominal point.
            ObservablePoint endPoint = source.Max(p => p.Mvv) > nominalMvv
                ? new ObservablePoint(source.Max(p => p.Mvv), source.MaxBy(p => p.Mvv).FirstOrDefault().ManualWeight)
                : new ObservablePoint(nominalMvv, nominalWeight);

            // With exactly two points no separate start-to-end line is added. The measured line
            // and the two extension segments below already run from the start point to the end
            // point.
            if (source.Count != 2)
            {
                series.Add(new LineSeries()
                {
                    Values = new ChartValues<ObservablePoint>() { startPoint, endPoint },
                    Stroke = System.Windows.Application.Current.Resources[Module.ri<string>(-1059618503)] as SolidColorBrush,
                    StrokeThickness = 1.0,
                    Fill = Brushes.Transparent,
                    PointGeometrySize = 0.0
                });
            }

            // The extension segments join the start point to the lowest measured point and the
            // highest measured point to the end point. When the start or end point is itself a
            // measured point, the segment has zero length.
            if (source.Count > 1)
            {
                series.Add(new LineSeries()
                {
                    Values = new ChartValues<ObservablePoint>()
                    {
                        startPoint,
                        new ObservablePoint(source.Min(p => p.Mvv), source.MinBy(p => p.Mvv).FirstOrDefault().ManualWeight)
                    },
                    Stroke = System.Windows.Application.Current.Resources[Module.rh<string>(-1754954226)] as SolidColorBrush,
                    StrokeThickness = 1.0,
                    Fill = Brushes.Transparent,
                    PointGeometrySize = 0.0
                });
                series.Add(new LineSeries()
                {
                    Values = new ChartValues<ObservablePoint>()
                    {
                        new ObservablePoint(source.Max(p => p.Mvv), source.MaxBy(p => p.Mvv).FirstOrDefault().ManualWeight),
                        endPoint
                    },
                    Stroke = System.Windows.Application.Current.Resources[Module.rh<string>(-1754954226)] as SolidColorBrush,
                    StrokeThickness = 1.0,
                    Fill = Brushes.Transparent,
                    PointGeometrySize = 0.0
                });
            }

            // The grid is bound to the same list the chart values were copied from, so the table
            // and the chart show the same points.
            cartesianChart.Series = series;
            ((DataGrid)tabUserControl.FindName(Module.rk<string>(568472050))).ItemsSource = ApplicationModel.Instance.CurrentRealCalibration;
        }
    }
}
