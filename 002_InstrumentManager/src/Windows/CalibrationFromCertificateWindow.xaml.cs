/*
 * Builds a real calibration from certificate data: typed weight and mV/V pairs, or a single zero
 * mV/V reading, are parsed and handed to the view model, which returns a CalibErrors status. After
 * every insert or delete, the window rereads the instrument's full memory, rebuilds the model's
 * calibration points and redraws a LiveCharts plot inside CalibrationChartBorder. The plot shows
 * the entered points plus lines extended out to zero mV/V and to the load cell's nominal value.
 * The view model's BusyWindow flag is raised around each reread and redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Linq;
using System;
using InstrumentManager.Helpers;
using InstrumentManager.ViewModels;
using InstrumentManager.UControls;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using LiveCharts.Wpf;
using LiveCharts;
using LiveCharts.Defaults;
using InstrumentManager.Ext;
using static InstrumentManager.Models.Constants;
using LiveCharts.Configurations;
using MoreLinq;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// Interaction logic for CalibrationFromCertificateWindow.xaml
    /// </summary>
    public partial class CalibrationFromCertificateWindow : Window
    {
        /// <summary>
        /// Created in the constructor. The click handlers await its insert and remove methods, and
        /// RefreshParameters replaces its CalibrationPoints after every reread.
        /// </summary>
        CalibrationFromCertificateViewModel vm;
        
        /// <summary>
        /// Shared application model. RefreshParameters reads OpenedInstrument from it, and the plot
        /// draws its CurrentRealCalibration.
        /// </summary>
        private readonly ApplicationModel model = ApplicationModel.Instance;
        /// <summary>
        /// Used by RefreshParameters to apply the read values and rebuild the points, and by
        /// Window_Loaded for the user level. RefreshRealCalibPlot uses its own local instance
        /// instead.
        /// </summary>
        private readonly ParameterHelper pHelper = new ParameterHelper();
        /// <summary>
        /// settori scaricati dalla centralina
        /// </summary>
        readonly SectorsManager sectorsManager = new SectorsManager();


        public CalibrationFromCertificateWindow ()
        {
            // The DataContext is set before InitializeComponent, so the XAML bindings find the
            // view model as soon as the markup loads.
            vm = new CalibrationFromCertificateViewModel();
            this.DataContext = vm;
            InitializeComponent();
            
        }

        private async void AddCalibrationPointButton_Click (object sender, RoutedEventArgs e)
        {
            //check ranges
            if (string.IsNullOrEmpty(ManualWeightTextBox.Text) || string.IsNullOrEmpty(ManualMvvTextBox.Text))
            {
                // If either box is empty, the handler returns silently: no message is shown and
                // nothing is sent.
                return;
            }

            // The app's decimal-point character is replaced with the configured separator, and the
            // text is then parsed with the invariant culture. A failed parse shows E022 and stops
            // before any insert.
            if (!double.TryParse(ManualWeightTextBox.Text.Replace(GlobalMembers.DECIMALPOINTCHAR, Settings.Default.DecimalSeparator), NumberStyles.Any, CultureInfo.InvariantCulture, out double manualWeight))
            {
                IMUtilities.ShowMessageError(Warnings.E022);
                return;
            }

            if (!double.TryParse(ManualMvvTextBox.Text.Replace(GlobalMembers.DECIMALPOINTCHAR, Settings.Default.DecimalSeparator), NumberStyles.Any, CultureInfo.InvariantCulture, out double manualMvv))
            {
                IMUtilities.ShowMessageError(Warnings.E022);
                return;
            }
            var taskPointInsert = vm.InsertPointFromCertificate(manualWeight, manualMvv);
            // The task is awaited only if it is still running. After that, reading Result cannot
            // block, because the task has completed.
            if (!taskPointInsert.IsCompleted) { await taskPointInsert; }

            var editStatus = taskPointInsert.Result;

            // Only refused, duplicate and full statuses get a message. Any other status, success
            // included, goes on without one.
            if (editStatus == CalibErrors.ModbusRefused)
            {
                IMUtilities.ShowMessageError(Warnings.E037);
            }

            else if (editStatus == CalibErrors.PointAlreadyExists)
            {
                Helpers.IMUtilities.ShowMessage(Warnings.I010, Warnings.I, null, null, null, MessageBoxImage.Exclamation);
            }
            else if (editStatus == CalibErrors.PointsFull)
            {
                // The full-points message is filled with the model's maximum point count.
                IMUtilities.ShowMessage(string.Format(Warnings.I011, model.RealCalibrationMaxPoints), Warnings.I, null, null, null, MessageBoxImage.Exclamation);
            }

            // The boxes are cleared and the instrument is reread whatever the status, so the list
            // and chart show the instrument's state even after a refused insert.
            ManualWeightTextBox.Text = string.Empty;
            ManualMvvTextBox.Text = string.Empty;
            // The busy flag covers only the reread and redraw, not the insert that came before
            // them.
            vm.BusyWindow = true;
            await RefreshParameters();
            RefreshRealCalibPlot(CalibrationChartBorder);
            vm.BusyWindow = false;
        }

        private async void AddCalibrationZeroPointButton_Click (object sender, RoutedEventArgs e)
        {
            //check ranges
            if (!double.TryParse(ManualZeroMvv.Text.Replace(GlobalMembers.DECIMALPOINTCHAR, Settings.Default.DecimalSeparator), NumberStyles.Any, CultureInfo.InvariantCulture, out double manualMvv))
            {
                // An empty zero box also lands here, because TryParse fails on empty text.
                IMUtilities.ShowMessageError(Warnings.E022);
                return;
            }

            var taskPointInsert = vm.InsertZeroPoint(manualMvv);
            if (!taskPointInsert.IsCompleted) { await taskPointInsert; }

            var editStatus = taskPointInsert.Result;

            if (editStatus == CalibErrors.ModbusRefused)
            {
                // A refused zero point reports E046, while a refused weighted point reports E037.
                IMUtilities.ShowMessageError(Warnings.E046);
            }

            else if (editStatus == CalibErrors.PointAlreadyExists)
            {
                IMUtilities.ShowMessage(Warnings.I010, Warnings.I, null, null, null, MessageBoxImage.Exclamation);
            }
            else if (editStatus == CalibErrors.PointsFull)
            {
                IMUtilities.ShowMessage(string.Format(Warnings.I011, model.RealCalibrationMaxPoints), Warnings.I, null, null, null, MessageBoxImage.Exclamation);
            }

            ManualZeroMvv.Text = string.Empty;
            vm.BusyWindow = true;
            await RefreshParameters();
            RefreshRealCalibPlot(CalibrationChartBorder);
            vm.BusyWindow = false;
        }

        private async void DeletePointButton_Click (object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row's RealCalibrationPoint, so this works only for
            // buttons inside the point list template. Any other sender is ignored.
            if (sender is Button senderButton && senderButton.DataContext is RealCalibrationPoint pointToRemove)
            {
                // The point is removed only when the dialog returns Yes, which is the Delete
                // choice.
                if (Helpers.IMUtilities.ShowMessage(Warnings.I070, Warnings.I015, Messages.Delete, Messages.Cancel, null, MessageBoxImage.None) == MessageBoxResult.Yes)
                {
                    var task = vm.RemovePoint(pointToRemove);
                    if (!task.IsCompleted) { await task; }
                    vm.BusyWindow = true;
                    await RefreshParameters();
                    RefreshRealCalibPlot(CalibrationChartBorder);
                    vm.BusyWindow = false;
                }
            }
        }

        private async void DeleteAllButton_Click (object sender, RoutedEventArgs e)
        {
            if (Helpers.IMUtilities.ShowMessage(Warnings.I063, Warnings.I015, Messages.Delete, Messages.Cancel, null, MessageBoxImage.None) == MessageBoxResult.Yes)
            {
                // Unlike single-point removal, here the busy flag is raised before the removal, so
                // it covers the whole operation.
                vm.BusyWindow = true;
                var task = vm.RemoveEveryPoint();
                if (!task.IsCompleted) { await task; }
                await RefreshParameters();
                RefreshRealCalibPlot(CalibrationChartBorder);
                vm.BusyWindow = false;
            }
        }

        /// <summary>
        /// Passes the view model's change flag on to whoever opened the window, so they can check
        /// it after the window closes.
        /// </summary>
        public bool SomethingChanged => vm.SomethingChanged;

        private void Window_Loaded (object sender, RoutedEventArgs e)
        {
            // A missing User_Level counts as 0. Only level 3 draws the plot on load. Other levels
            // see I083, and the chart stays empty until a handler redraws it.
            if ((pHelper.GetParameter(ParamNames.User_Level)?.CurrentValue ?? 0) == 3)
            {
                IMUtilities.ShowMessage(Warnings.RealCalibrationWarning, Messages.TaratCalib, null, null, null, MessageBoxImage.None);
                RefreshRealCalibPlot(CalibrationChartBorder);
            }
            else
            {
                IMUtilities.ShowMessage(Warnings.I083, Messages.TaratCalib, null, null, null, MessageBoxImage.None);
            }
        }


        /// <summary>
        /// Crea oggetto cartesianchart e lo associa al Border tramite un DockPanel
        /// </summary>
        /// <param name="tabUserControl">Border</param>
        private static void AddRealCalibPlot (Border tabUserControl)
        {
            // Builds the chart, registers it under its name in the Border's name scope, and places
            // it in a DockPanel as the Border's only child.
            CartesianChart calibChart;

            var moduleParam = new ParameterHelper().GetParameter(ParamNames.UnitOfMeasurement);

            DockPanel dockCalibPanel = new DockPanel();

            calibChart = new CartesianChart
            {
                BorderThickness = new Thickness(0),
                Name = "RealCalibPlot",
                Margin = new Thickness(0),
                DisableAnimations = true,
                Hoverable = false
            };
            // Registering the name in the Border's scope lets FindName on that Border return this
            // chart later, so a later redraw can reuse it.
            tabUserControl.RegisterName(calibChart.Name, calibChart);
            // X values are Mvv in millionths, as the label dividing by 1,000,000 shows. For
            // example, 1,500,000 is labelled "1.5", and the separator step of 500,000 puts a grid
            // line every 0.5.
            calibChart.AxisX.Add(new Axis
            {
                Foreground = Application.Current.Resources[GlobalMembers.YELLOWCHART_BRUSH] as SolidColorBrush,
                Title = Properties.Resources.Mvv,
                LabelFormatter = val => double.IsNaN(val) ? "" : (val / 1000000).ToString("G5"), //milli
                Separator = new LiveCharts.Wpf.Separator { Stroke = Application.Current.Resources[GlobalMembers.MDGRAYBRUSH] as SolidColorBrush, Step = 500000 }//milli
            });
            // The title is the second string of the unit lookup. A missing unit entry yields the
            // default tuple, whose null Item2 leaves the title empty. Labels read the current
            // decimals on each formatting call, so with 2 decimals 12.5 shows as "12.50".
            calibChart.AxisY.Add(new Axis
            {
                Foreground = Application.Current.Resources[GlobalMembers.YELLOWCHART_BRUSH] as SolidColorBrush,
                Title = (moduleParam != null) ? Collections.UnitOfMeasurementString.ValueOrDefault(moduleParam.CurrentIntValue, default((string, string))).Item2 : string.Empty,
                LabelFormatter = x => x.ToString($"F{new ParameterHelper().GetCurrentDecimals()}"),
                Separator = new LiveCharts.Wpf.Separator { Stroke = Application.Current.Resources[GlobalMembers.CHARTTOOLTIP_BORDER_BRUSH] as SolidColorBrush },
                Sections = new SectionsCollection //asse X in corrispondenza dello 0
                {
                    new AxisSection
                    {
                        // A section at value 0 draws a horizontal grey reference line at zero
                        // weight.
                        Value = 0,
                        Stroke = Application.Current.Resources[GlobalMembers.MDGRAYBRUSH] as SolidColorBrush,
                        StrokeThickness = 1,
                        Opacity = 1
                    }
                }
            });
            // Hovering is disabled on the chart, although a tooltip control is still assigned.
            calibChart.DataTooltip = new InstrumentManager.UControls.WeightChartTooltip();

            // This registers globally how LiveCharts plots RealCalibrationPoint: X from Mvv, Y
            // from ManualWeight. Without it, the ChartValues of points below could not be drawn.
            // Each chart build registers the same mapping again.
            Charting.For<RealCalibrationPoint>(Mappers.Xy<RealCalibrationPoint>().X(p => p.Mvv).Y(p => p.ManualWeight));

            dockCalibPanel.Children.Add(calibChart);
            tabUserControl.Child = dockCalibPanel;
        }


        /// <summary>
        /// Aggiorna il grafico con i punti di peso/Mvv della calibrazione presente nel Model
        /// </summary>
        /// <param name="tabUserControl"></param>
        public void RefreshRealCalibPlot (Border tabUserControl)
        {
            // A null border makes the method a no-op.
            if (tabUserControl == null)
                return;
            ParameterHelper pHelper = new ParameterHelper();


            // The chart is looked up by the resource name. If it is not found, the chart is built
            // and looked up again.
            CartesianChart calibChart = (CartesianChart)tabUserControl.FindName(Properties.Resources.CalibrationChart);
            if (calibChart == null)
            {
                AddRealCalibPlot(tabUserControl);
                calibChart = (CartesianChart)tabUserControl.FindName(Properties.Resources.CalibrationChart);
            }

            // Series are cleared before the empty check, so removing every point leaves a blank
            // chart.
            calibChart.Series.Clear();

            // The points are plotted in the model's list order and joined by straight segments,
            // since LineSmoothness is 0.
            var realCalibPoints = new ChartValues<RealCalibrationPoint>(model.CurrentRealCalibration);
            if (realCalibPoints.Count == 0)
            {
                return;
            }

            double preload = pHelper.GetParameter(ParamNames.Preload)?.CurrentValue ?? 0;

            double decimali = pHelper.GetParameter(ParamNames.Range_Load_Cell_Decimals)?.CurrentValue ?? 0;

            // A missing or zero value falls back to 10000. This value is used only for the
            // single-point maxY.
            if (decimali == 0)
            {
                decimali = 10000;
            }

            // The nominal load is scaled by 1,000,000 to match the X units. If it is missing,
            // 2,000,000 is used, which the axis labels as "2".
            double caricoNomLC;
            if (pHelper.GetParameter(ParamNames.LC_Nominal_Load) == null)
            {
                caricoNomLC = 2000000;
            }
            else
            {
                caricoNomLC = pHelper.GetParameter(ParamNames.LC_Nominal_Load).CurrentValue * 1000000;
            }

            double maxY;

            // Empty lists have already returned, so this branch means exactly one point. Then maxY
            // is decimali minus preload, for example 10000 - 500 = 9500.
            if (realCalibPoints.Count <= 1)
            {
                maxY = decimali - preload;
            }
            else
            {
                // The two points with the highest Mvv are extended to the nominal X, and the
                // result is rounded to the current decimals. If GetYInLine reads the straight line
                // through its two points, then (1,000,000; 500) and (1,500,000; 750) at X
                // 2,000,000 give 1000.
                var highestPoints = realCalibPoints.OrderByDescending(p => p.Mvv).Take(2).ToList();
                maxY = Math.Round(IMUtilities.GetYInLine(
                    new ObservablePoint(highestPoints[0].Mvv, highestPoints[0].ManualWeight),
                    new ObservablePoint(highestPoints[1].Mvv, highestPoints[1].ManualWeight),
                    caricoNomLC), pHelper.GetCurrentDecimals());
            }

            var seriesCollection = new SeriesCollection
            {
                new LineSeries
                {
                    Values = realCalibPoints,
                    Stroke = Application.Current.Resources[GlobalMembers.MDGRAYBRUSH] as SolidColorBrush,
                    Fill = Brushes.Transparent,
                    LineSmoothness = 0
                }
            };

            double zeroY;
            // With two or more points, the weight at zero mV/V comes from the two lowest-Mvv
            // points. A single point is instead joined to (nominal, maxY) and read at X 0.
            if (realCalibPoints.Count >= 2)
            {
                var lowestPoints = realCalibPoints.OrderBy(p => p.Mvv).Take(2).ToList();
                zeroY = IMUtilities.GetYInLine(
                    new ObservablePoint(lowestPoints[0].Mvv, lowestPoints[0].ManualWeight),
                    new ObservablePoint(lowestPoints[1].Mvv, lowestPoints[1].ManualWeight),
                    0);
            }
            else
            {
                zeroY = IMUtilities.GetYInLine(
                    new ObservablePoint(realCalibPoints[0].Mvv, realCalibPoints[0].ManualWeight),
                    new ObservablePoint(caricoNomLC, maxY),
                    0);
            }

            ObservablePoint minPoint;
            // If any Mvv is negative, the lowest point itself becomes the left end, so no line is
            // drawn beyond the data. Otherwise the left end is (0, zeroY).
            if (realCalibPoints.Min(p => p.Mvv) < 0)
            {
                minPoint = new ObservablePoint(realCalibPoints.Min(p => p.Mvv), realCalibPoints.MinBy(p => p.Mvv).FirstOrDefault().ManualWeight);
            }
            else
            {
                minPoint = new ObservablePoint(0, zeroY);
            }

            ObservablePoint maxPoint;
            // Mirrors the left end: a point beyond the nominal load becomes the right end itself.
            // Otherwise the right end is (nominal, maxY).
            if (realCalibPoints.Max(p => p.Mvv) > caricoNomLC)
            {
                maxPoint = new ObservablePoint(realCalibPoints.Max(p => p.Mvv), realCalibPoints.MaxBy(p => p.Mvv).FirstOrDefault().ManualWeight);
            }
            else
            {
                maxPoint = new ObservablePoint(caricoNomLC, maxY);
            }

            // A yellow reference line from the left end to the right end is added for one point or
            // three or more, but not for exactly two.
            if (realCalibPoints.Count != 2)
            {
                seriesCollection.Add(new LineSeries
                {
                    Values = new ChartValues<ObservablePoint> { minPoint, maxPoint },
                    Stroke = Application.Current.Resources[GlobalMembers.YELLOWCHART_BRUSH] as SolidColorBrush,
                    StrokeThickness = 1,
                    Fill = Brushes.Transparent,
                    PointGeometrySize = 0
                });
            }

            // With two or more points, a grey segment runs from the left end to the lowest point
            // and a yellow one from the highest point to the right end. When the lowest Mvv is
            // negative, the left segment's two ends coincide, and likewise on the right side.
            if (realCalibPoints.Count > 1)
            {
                seriesCollection.Add(new LineSeries
                {
                    Values = new ChartValues<ObservablePoint> {
                        minPoint,
                        new ObservablePoint(realCalibPoints.Min(p => p.Mvv), realCalibPoints.MinBy(p => p.Mvv).FirstOrDefault().ManualWeight)
                    },
                    Stroke = Application.Current.Resources[GlobalMembers.MDGRAYBRUSH] as SolidColorBrush,
                    StrokeThickness = 1,
                    Fill = Brushes.Transparent,
                    PointGeometrySize = 0
                });
                seriesCollection.Add(new LineSeries
                {
                    Values = new ChartValues<ObservablePoint> {
                        new ObservablePoint(realCalibPoints.Max(p => p.Mvv), realCalibPoints.MaxBy(p => p.Mvv).FirstOrDefault().ManualWeight),
                        maxPoint
                    },
                    Stroke = Application.Current.Resources[GlobalMembers.YELLOWCHART_BRUSH] as SolidColorBrush,
                    StrokeThickness = 1,
                    Fill = Brushes.Transparent,
                    PointGeometrySize = 0
                });
            }

            // Assigning the new collection replaces everything the chart showed before.
            calibChart.Series = seriesCollection;
        }


        /// <summary>
        /// legge i parametri dalla centralina e ricarica il modello
        /// </summary>
        public async Task RefreshParameters ()
        {
            // The full memory read must finish before the values are applied and the points
            // rebuilt from them. The view model is then given the model's rebuilt list to display.
            var instrument = model.OpenedInstrument;
            instrument.DownloadedSectors = await sectorsManager.ReadFullMemoryAsync(instrument, false);
            pHelper.UpdateValuesAfterReading(instrument);
            pHelper.PopulateRealCalibrationPoints();
            vm.CalibrationPoints = model.CurrentRealCalibration;
        }
    }
}
