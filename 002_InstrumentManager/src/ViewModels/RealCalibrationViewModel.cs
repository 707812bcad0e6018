/*
 * A view model for a live calibration session: Create runs Init, which starts a timer that keeps
 * polling the opened instrument's weight, loads the zero and full-scale parameters and sets up the
 * chart. Each user action (add, remove or reset points, set or move zero) first sends Modbus
 * register writes and commands to the instrument, and only changes the local point list if those
 * succeed. Every assignment to CalibrationPoints recomputes residualFullScale and then rebuilds
 * the three straight-line chart series from it. The zero and full-scale fields are shared by every
 * calculation and change as the zero is set or moved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using MoreLinq;

namespace InstrumentManager.ViewModels
{
    public class RealCalibrationViewModel : ObservableObject
    {
        private readonly ParameterHelper pHelper = new ParameterHelper();
        private readonly ModbusHelper modbusHelper = new ModbusHelper();
        private readonly ApplicationModel model = ApplicationModel.Instance;
        private bool realCalibrationStarted = true;

        /// <summary>
        /// The constructor is private so that instances only come from Create, which has already
        /// awaited Init before the caller gets them.
        /// </summary>
        private RealCalibrationViewModel() { }

        public static async Task<RealCalibrationViewModel> Create()
        {
            var rcvm = new RealCalibrationViewModel();
            await rcvm.Init();

            return rcvm;
        }

        /// <summary>
        /// Zero-tare is offered only when the selected hardware code maps to the LCB type.
        /// </summary>
        public bool IsZeroTareSupported => IMUtilities.TypeFromCode(model.OpenedInstrument.SelectedHwCode.Code) ==
                                           HwType.LCB;

        private async Task Init()
        {
            // A new ParameterHelper is built on every call, so the decimal count is read when the
            // label is formatted, not fixed at startup.
            RoundedFormatter = x => x.ToString($"F{new ParameterHelper().GetCurrentDecimals()}");

            // From here ReadWeightForCalibration is called by the timer, and it writes into
            // CurrentChartPoint[0].
            await InstrumentManager.Ext.ConnectionTimers.Instance.StartRealCalibTimer(ReadWeightForCalibration);

            zeroMvv = pHelper.GetParameter(C.ZeroTareMvv)?.CurrentValue ?? 0;
            zeroWeight = pHelper.GetParameter(C.RealCalibrationZeroTareWeight)?.CurrentValue ?? 0;
            zeroManualWeight = 0;

            // A missing or zero possible full scale falls back to 10000, which keeps the line
            // through the full-scale point usable.
            theoFullScale = pHelper.GetParameter(C.RealCalibrationFullscalePossible)?.CurrentValue ?? 0;
            if (theoFullScale == 0)
            {
                theoFullScale = 10000;
            }
            // Unlike theoFullScale, a stored value of 0 is kept here; only a missing parameter
            // falls back to theoFullScale.
            residualFullScale = pHelper.GetParameter(C.RealCalibrationFullscale)?.CurrentValue ?? theoFullScale;

            // The parameter is scaled by one million, so 2.0 becomes 2000000, which is also the
            // value used when the parameter is missing; MvvFormatter divides by the same factor.
            mvvFullScale = pHelper.GetParameter(C.RealCalibrationMvvFullScale)?.CurrentValue * 1000000 ?? 2000000;

            // Plots each calibration point with its mvv value on X and its manual weight on Y,
            // rounded to the current decimals.
            var chartConfig = Mappers.Xy<RealCalibrationPoint>()
                .X(p => p.Mvv)
                .Y(p => Math.Round(p.ManualWeight, pHelper.GetCurrentDecimals()));
            Charting.For<RealCalibrationPoint>(chartConfig);

            // This assignment goes through the setter, so residualFullScale and the static lines
            // are computed from the stored points.
            CalibrationPoints = new ChartValues<RealCalibrationPoint>(model.CurrentRealCalibration);

            // Holds the single live point that the timer moves in place; it must keep exactly one
            // element.
            CurrentChartPoint = new ChartValues<ObservablePoint>
            {
                new ObservablePoint()
            };

            MvvFormatter = x => double.IsNaN(x) ? "" : (x / 1000000).ToString("0.00");
        }

        /// <summary>
        /// On each tick the live chart point and the stable flag follow the latest reading; a null
        /// reading raises ClosingRequest so the view can close.
        /// </summary>
        private async Task ReadWeightForCalibration()
        {
            var weight = await modbusHelper.ReadWeightAsync(model.OpenedInstrument);

            if (weight != null)
            {
                CurrentChartPoint[0].X = weight.Mvv;
                CurrentChartPoint[0].Y = weight.GrossDespiteError;
                
                CurrentWeight = weight;
                ReadStableWeight = weight.IsStable;
            }
            else
            {
                OnClosingRequest();
            }
        }

        /// <summary>
        /// Rebuilds the three guide lines from the points and from residualFullScale, so it must
        /// run after CalcRealFullScale. With no points all three are cleared; with one point only
        /// HighToLowLinearization is drawn; with two only the low and high segments; with three or
        /// more all three.
        /// </summary>
        private void UpdateStaticLines()
        {
            if (CalibrationPoints.Count == 0)
            {
                LowLinearization = new ChartValues<ObservablePoint>();
                HighLinearization = new ChartValues<ObservablePoint>();
                HighToLowLinearization = new ChartValues<ObservablePoint>();
                return;
            }

            double intercept;
            // With two or more points, the two lowest by mvv are passed to GetYInLine with X = 0;
            // with a single point, that point and the full-scale point (mvvFullScale,
            // residualFullScale) are used instead.
            if (CalibrationPoints.Count >= 2)
            {
                var lowHigh = CalibrationPoints.OrderBy(p => p.Mvv).Take(2).ToList();
                intercept = IMUtilities.GetYInLine(new ObservablePoint(lowHigh[0].Mvv, lowHigh[0].ManualWeight),
                                                   new ObservablePoint(lowHigh[1].Mvv, lowHigh[1].ManualWeight),
                                                   0);
            }
            else
            {
                intercept = IMUtilities.GetYInLine(
                    new ObservablePoint(CalibrationPoints[0].Mvv, CalibrationPoints[0].ManualWeight),
                    new ObservablePoint(mvvFullScale, residualFullScale),
                    0);
            }

            var from = new ObservablePoint(0, intercept);
            // A point below mvv 0 replaces the left end, so the line starts at the lowest point
            // rather than at the Y axis.
            if (CalibrationPoints.Min(p => p.Mvv) < 0)
            {
                from = new ObservablePoint(CalibrationPoints.Min(p => p.Mvv),
                                           CalibrationPoints.MinBy(p => p.Mvv).FirstOrDefault().ManualWeight);
            }

            var to = new ObservablePoint(mvvFullScale, residualFullScale);
            // Likewise, a point past mvvFullScale becomes the right end; MinBy and MaxBy are the
            // MoreLinq versions, hence the FirstOrDefault.
            if (CalibrationPoints.Max(p => p.Mvv) > mvvFullScale)
            {
                to = new ObservablePoint(CalibrationPoints.Max(p => p.Mvv),
                                         CalibrationPoints.MaxBy(p => p.Mvv).FirstOrDefault().ManualWeight);
            }

            var highToLowValues = new ChartValues<ObservablePoint>();
            if (CalibrationPoints.Count != 2)
            {
                highToLowValues.Add(from);
                highToLowValues.Add(to);
            }
            HighToLowLinearization = highToLowValues;

            if (CalibrationPoints.Count <= 1)
            {
                LowLinearization = new ChartValues<ObservablePoint>();
                HighLinearization = new ChartValues<ObservablePoint>();
                return;
            }

            var lowerValues = new ChartValues<ObservablePoint>();
            lowerValues.Add(from);
            // The low segment runs from the left end to the lowest point, and the high segment
            // below runs from the highest point to the right end.
            lowerValues.Add(new ObservablePoint(CalibrationPoints.Min(p => p.Mvv),
                                                CalibrationPoints.MinBy(p => p.Mvv).FirstOrDefault().ManualWeight));
            LowLinearization = lowerValues;

            var highValues = new ChartValues<ObservablePoint>();
            highValues.Add(new ObservablePoint(CalibrationPoints.Max(p => p.Mvv),
                                               CalibrationPoints.MaxBy(p => p.Mvv).FirstOrDefault().ManualWeight));
            highValues.Add(to);
            HighLinearization = highValues;
        }

        /// <summary>
        /// The point's position in the list is written to the CalibIndex register and then the
        /// delete command is sent. The local point is removed only if both succeed, and with fewer
        /// than two points the whole calibration is reset.
        /// </summary>
        public async Task RemovePoint(RealCalibrationPoint point)
        {
            if (point == null) throw new ArgumentNullException();

            if (CalibrationPoints.Count < 2)
            {
                await RemoveEveryPoint();
            }
            else
            {
                ushort[] args = { (ushort)CalibrationPoints.IndexOf(point) };
                var res = await modbusHelper.WriteMultipleRegistersAsync(model.OpenedInstrument.Serialport,
                                                                         model.OpenedInstrument.Regs.CalibIndex, 1, args);
                if (res != ModbusError.NoError)
                {
                    return;
                }

                var commCR = await ManageCommand(model.OpenedInstrument.Comms.COM_DelPointCalib, true);
                if (!commCR)
                {
                    return;
                }

                CalibrationPoints.Remove(point);
                // Remove alone does not raise notifications, so assigning the collection to itself
                // runs the setter and recalculates the lines.
                CalibrationPoints = CalibrationPoints;
            }

            SomethingChanged = true;
        }

        /// <summary>
        /// After the reset command succeeds, only the point flagged Zero is kept locally.
        /// </summary>
        public async Task RemoveEveryPoint()
        {
            var commCR = await ManageCommand(model.OpenedInstrument.Comms.COM_ResetCalib, true);

            if (!commCR)
            {
                return;
            }

            CalibrationPoints = new ChartValues<RealCalibrationPoint>(new List<RealCalibrationPoint>
            {
                CalibrationPoints.FirstOrDefault(p => p.Zero)
            });
            SomethingChanged = true;
        }

        /// <summary>
        /// Returns PointsFull or PointAlreadyExists without talking to the instrument. Otherwise
        /// the weight is written to CalibWeight, the add command is sent, and the point is added
        /// with the current mvv and gross reading.
        /// </summary>
        public async Task<CalibErrors> InsertCurrentPoint(double manualWeight)
        {
            if (CalibrationPoints.Count >= model.RealCalibrationMaxPoints) return CalibErrors.PointsFull;
            if (CalibrationPoints.Any(p => p.Mvv == CurrentWeight.Mvv && p.ManualWeight == manualWeight)) return CalibErrors.PointAlreadyExists;

            var globalPrecision = Math.Pow(10, pHelper.GetCurrentDecimals());

            // The weight is scaled to an integer by the current decimals: 12.5 with 2 decimals
            // gives 1250. int.Parse throws OverflowException for values outside the int range.
            var intWeight = manualWeight * globalPrecision;
            var strWeight = Math.Round(intWeight).ToString(CultureInfo.InvariantCulture).Replace(".", string.Empty);
            var intVersion = int.Parse(strWeight, CultureInfo.InvariantCulture);

            // Split into high and low 16-bit words: 100000 gives {1, 34464}. A negative value such
            // as -1 gives {0xFFFF, 0xFFFF} because the shift is arithmetic.
            ushort[] args = { (ushort)(intVersion >> 16), (ushort)(intVersion & 0xffff) };
            
            var res = await modbusHelper.WriteMultipleRegistersAsync(model.OpenedInstrument.Serialport,
                                                                     model.OpenedInstrument.Regs.CalibWeight, 2, args);
            if (res != ModbusError.NoError)
            {
                return CalibErrors.ModbusRefused;
            }
            
            var commCR = await ManageCommand(model.OpenedInstrument.Comms.COM_AddPointCalib, true);
            if (!commCR)
            {
                return CalibErrors.ModbusRefused;
            }

            realCalibrationStarted = true;

            var newPoint = new RealCalibrationPoint(CurrentWeight.Mvv, false, CurrentWeight.GrossDespiteError, manualWeight);
            
            CalibrationPoints.Add(newPoint);
            // The list is re-sorted by mvv so that list indexes, which RemovePoint sends to the
            // instrument, follow mvv order.
            CalibrationPoints = new ChartValues<RealCalibrationPoint>(CalibrationPoints.OrderBy(p => p.Mvv));
            SomethingChanged = true;

            return CalibErrors.NoError;
        }

        /// <summary>
        /// Asks for confirmation first; the dialog text and icon depend on realCalibrationStarted.
        /// Then the reset command and command 100 are sent, and the method stops at the first
        /// failure.
        /// </summary>
        public async Task SetCurrentZeroPoint()
        {
            var confirm = IMUtilities.ShowMessage(realCalibrationStarted ? Warnings.I051 : Warnings.I046,
                                                  Warnings.I015,
                                                  Messages.SetZero,
                                                  Messages.Cancel,
                                                  null,
                                                  realCalibrationStarted ? MessageBoxImage.Warning : MessageBoxImage.Question);

            if (confirm == MessageBoxResult.No)
            {
                return;
            }

            if (!await ManageCommand(model.OpenedInstrument.Comms.COM_ResetCalib, true))
            {
                return;
            }

            if (!await ManageCommand(100, true))
            {
                return;
            }

            // The zero weight is moved along the line through the old zero (zeroMvv, zeroWeight)
            // and the theoretical full scale (mvvFullScale, theoFullScale), evaluated at the
            // current mvv.
            zeroWeight = IMUtilities.GetYInLine(
                new ObservablePoint(zeroMvv, zeroWeight),
                new ObservablePoint(mvvFullScale, theoFullScale),
                CurrentWeight.Mvv);

            if (zeroManualWeight != 0)
            {
                zeroWeight = zeroWeight - zeroManualWeight;
                zeroManualWeight = 0;
            }

            zeroMvv = CurrentWeight.Mvv;
            
            // The zero point is stored with both gross and manual weight 0 at the current mvv.
            var zeroPoint = new RealCalibrationPoint(zeroMvv, true, 0, 0);

            // When the calibration is started, the zero becomes the only point; otherwise only the
            // old zero is replaced and the other points are kept in mvv order.
            if (realCalibrationStarted)
            {
                CalibrationPoints = new ChartValues<RealCalibrationPoint> { zeroPoint };
            }
            else
            {
                CalibrationPoints.Remove(CalibrationPoints.FirstOrDefault(p => p.Zero));
                CalibrationPoints.Add(zeroPoint);
                CalibrationPoints = new ChartValues<RealCalibrationPoint>(CalibrationPoints.OrderBy(p => p.Mvv));
            }

            SomethingChanged = true;
        }

        /// <summary>
        /// The weight is scaled and split into two words exactly as in InsertCurrentPoint. It is
        /// written to register 50 and followed by command 6044. A value that does not fit in an int
        /// returns ModbusRefused before anything is sent.
        /// </summary>
        public async Task<CalibErrors> MoveZeroPoint(double zeroWeight)
        {
            var globalPrecision = Math.Pow(10, pHelper.GetCurrentDecimals());

            var intWeight = zeroWeight * globalPrecision;
            var strWeight = Math.Round(intWeight).ToString(CultureInfo.InvariantCulture).Replace(".", string.Empty);

            if (int.TryParse(strWeight, out var intVersion))
            {
                var args = new ushort[] { (ushort)(intVersion >> 16), (ushort)(intVersion & 0xffff) };

                // BusyWindow is cleared again on each return after this point, including the two
                // failure paths.
                BusyWindow = true;

                var instrument = model.OpenedInstrument;

                var res = await modbusHelper.WriteMultipleRegistersAsync(instrument.Serialport, 50, 2, args);

                if (res != ModbusError.NoError)
                {
                    BusyWindow = false;
                    return CalibErrors.ModbusRefused;
                }

                // A pause of 100 ms separates the register write from the command.
                await Task.Delay(100);

                var commCr = await modbusHelper.SendCommandAsync(instrument.Serialport, 6044, true,
                                                                 instrument.Regs.Echo, 60000, 50);

                if (commCr.Error != ModbusError.NoError)
                {
                    BusyWindow = false;
                    return CalibErrors.ModbusRefused;
                }

                var zeroPoint = CalibrationPoints.FirstOrDefault(p => p.Zero);
                if (zeroPoint != null)
                {
                    // Only the field is updated; the parameter has the same name. The zero point
                    // stores the negated weight, so moving zero by 5 puts it at -5. Without a zero
                    // point the fields are left unchanged.
                    this.zeroWeight = zeroWeight;
                    zeroPoint.ManualWeight = -zeroWeight;

                    CalibrationPoints = new ChartValues<RealCalibrationPoint>(CalibrationPoints.OrderBy(p => p.Mvv));
                }
            }
            else
            {
                return CalibErrors.ModbusRefused;
            }

            BusyWindow = false;
            SomethingChanged = true;

            return CalibErrors.NoError;
        }

        /// <summary>
        /// With two or more points, the line through the two highest points by mvv is evaluated at
        /// mvvFullScale and rounded to the current decimals. Otherwise the value is the theoretical
        /// full scale minus the zero weight: 10000 - 250 = 9750.
        /// </summary>
        public void CalcRealFullScale()
        {
            double yInLine;
            if (CalibrationPoints.Count > 1)
            {
                var b = CalibrationPoints.OrderByDescending(p => p.Mvv).Take(2).ToList();
                yInLine = IMUtilities.GetYInLine(new ObservablePoint(b[0].Mvv, b[0].ManualWeight),
                                                 new ObservablePoint(b[1].Mvv, b[1].ManualWeight),
                                                 mvvFullScale);

                residualFullScale = Math.Round(yInLine, pHelper.GetCurrentDecimals());
                return;
            }

            residualFullScale = theoFullScale - zeroWeight;
        }

        /// <summary>
        /// Sends one command with echo checking and keeps BusyWindow set while it runs. On a Modbus
        /// error it shows the command number and error details and returns false, so callers can
        /// stop without changing local points.
        /// </summary>
        private async Task<bool> ManageCommand(ushort cmd, bool usesEcho)
        {
            var allOk = true;
            
            BusyWindow = true;
            var res = await modbusHelper.SendCommandAsync(model.OpenedInstrument.Serialport, cmd,
                                                          usesEcho, model.OpenedInstrument.Regs.Echo, 
                                                          60000, 
                                                          50);
            if (res.Error != ModbusError.NoError)
            {
                IMUtilities.ShowMessageError(string.Format(Warnings.E037, cmd) + Environment.NewLine + ConstantsGetters.ModbusErrorVerbose(res.Error) + Environment.NewLine + Environment.NewLine + res.Error);
                allOk = false;
            }
            BusyWindow = false;

            return allOk;
        }

        /// <summary>
        /// Changing stability also refreshes CanAddPoint and StableLabel, which are derived from
        /// it.
        /// </summary>
        public bool ReadStableWeight
        {
            get => readStableWeight;
            set
            {
                readStableWeight = value;
                OnPropertyChanged(nameof(ReadStableWeight));
                OnPropertyChanged(nameof(CanAddPoint));
                OnPropertyChanged(nameof(StableLabel));
            }
        }

        /// <summary>
        /// On legal instruments a point can be added only from a stable reading; otherwise adding
        /// is always allowed.
        /// </summary>
        public bool CanAddPoint => model.OpenedInstrument.SelectedIsLegal ? ReadStableWeight : true;
        public string StableLabel => ReadStableWeight ? Messages.Stable : Messages.Unstable;
        public Func<double, string> RoundedFormatter { get; set; }

        public Weight CurrentWeight
        {
            get => currentWeight;
            set
            {
                currentWeight = value;
                OnPropertyChanged(nameof(CurrentWeight));
                OnPropertyChanged(nameof(CurrentWeightLabel));
                OnPropertyChanged(nameof(CurrentUom));
            }
        }
        public string CurrentWeightLabel
        {
            get
            {
                if (CurrentWeight == null) return string.Empty;

                // An error or a missing value shows the E020 text; otherwise the weight is shown
                // with two decimals and the short unit.
                return CurrentWeight.IsError || !CurrentWeight.CurrentWeight.HasValue ?
                       Warnings.E020 :
                       $"{CurrentWeight.CurrentWeight.Value:N2} {CurrentWeight.UdmShort}";
            }
        }
        /// <summary>
        /// With no reading yet, the lifted comparison yields false.
        /// </summary>
        public bool IsMvvOverflow => CurrentWeight?.Mvv > mvvFullScale;
        public string CurrentUom => CurrentWeight != null ? CurrentWeight.UdmLong : string.Empty;
        public ChartValues<ObservablePoint> HighToLowLinearization
        {
            get => highToLowLinearization;
            set
            {
                highToLowLinearization = value;
                OnPropertyChanged(nameof(HighToLowLinearization));
            }
        }
        public ChartValues<ObservablePoint> HighLinearization
        {
            get => highLinearization;
            set
            {
                highLinearization = value;
                OnPropertyChanged(nameof(HighLinearization));
            }
        }
        public ChartValues<ObservablePoint> LowLinearization
        {
            get => lowLinearization;
            set
            {
                lowLinearization = value;
                OnPropertyChanged(nameof(LowLinearization));
            }
        }
        public ChartValues<ObservablePoint> CurrentChartPoint
        {
            get => currentChartPoint;
            set
            {
                currentChartPoint = value;
                OnPropertyChanged(nameof(CurrentChartPoint));
            }
        }

        /// <summary>
        /// The setter runs the full-scale calculation before the lines, because UpdateStaticLines
        /// reads residualFullScale. It also notifies CalibrationPointsList, which is only refreshed
        /// through this setter.
        /// </summary>
        public ChartValues<RealCalibrationPoint> CalibrationPoints
        {
            get => calibrationPoints;
            set
            {
                calibrationPoints = value;

                CalcRealFullScale();
                UpdateStaticLines();

                OnPropertyChanged(nameof(CalibrationPoints));
                OnPropertyChanged(nameof(CalibrationPointsList));
            }
        }
        /// <summary>
        /// Builds a new sorted copy on every read.
        /// </summary>
        public List<RealCalibrationPoint> CalibrationPointsList => CalibrationPoints.OrderBy(p => p.Mvv).ToList();
        
        public Func<double, string> MvvFormatter
        {
            get => mvvFormatter;
            set
            {
                mvvFormatter = value;
                OnPropertyChanged(nameof(MvvFormatter));
            }
        }
        
        public bool BusyWindow
        {
            get => busyWindow;
            set
            {
                busyWindow = value;
                OnPropertyChanged(nameof(BusyWindow));
            }
        }

        /// <summary>
        /// Has no change notification; it is set to true after every edit that succeeds on the
        /// instrument.
        /// </summary>
        public bool SomethingChanged { get; set; }

        public event EventHandler ClosingRequest;
        protected void OnClosingRequest()
        {
            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }

        #region Backing fields

        private bool readStableWeight;
        private Weight currentWeight;
        private ChartValues<ObservablePoint> highToLowLinearization;
        private ChartValues<ObservablePoint> highLinearization;
        private ChartValues<ObservablePoint> lowLinearization;
        private ChartValues<ObservablePoint> currentChartPoint;
        private ChartValues<RealCalibrationPoint> calibrationPoints;
        private Func<double, string> mvvFormatter;
        private bool busyWindow;
        /// <summary>
        /// Together with zeroWeight this is the current zero: the mvv and weight that
        /// SetCurrentZeroPoint uses as one end of its line.
        /// </summary>
        private double zeroMvv;
        private double zeroWeight;
        /// <summary>
        /// Subtracted from the recomputed zero weight in SetCurrentZeroPoint and then reset to 0.
        /// </summary>
        private double zeroManualWeight;
        private double theoFullScale; //fondo scala del dinamometro
        private double residualFullScale; //fondo scala del dinamometro al netto della tara zero
        /// <summary>
        /// Stored scaled by one million, the same scale as the point mvv values it is compared
        /// with.
        /// </summary>
        private double mvvFullScale;

        #endregion
    }

}
