/*
 * Reads weight, I/O flags and per-channel loads from the opened instrument over Modbus and exposes
 * them as bindable LiveCharts data: a rolling weight-over-time line, stability and setpoint axis
 * sections, and per-channel load bars on multichannel instruments. Create awaits Init, which sets
 * scale values, starts a 2-second setpoint timer and hands ReadWeightTick to the shared dashboard
 * timer. Each weight tick stores CurrentWeight, appends a chart point and refreshes the I/O and
 * channel data. More than five failed reads in a row disconnect the instrument and raise
 * ClosingRequest. UpdateSetpointsTick redraws the setpoint lines when UpdateSetPoints is set or
 * the custom setpoint list changes.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using InstrumentManager.Services;
using InstrumentManager.Windows;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace InstrumentManager.ViewModels {

    /// <summary>
    /// The main dashboard of the application that allows to talk to the connected instrument.
    /// </summary>
    public class DashboardViewModel : ObservableObject {

        /// <summary>
        /// Sets the time window: AxisMin is now minus 28 s and AxisMax is now plus 1 s. It also
        /// caps the point buffer at (28 + 3) * 3 = 93 points.
        /// </summary>
        private static readonly int SECONDS_OF_X_SPAN = 28; // This is the number really showed.

        #region Fields and Properties

        public ApplicationModel Model { get; } = ApplicationModel.Instance;

        //State Vars
        private double mvvFullScale;
        /// <summary>
        /// Full-scale weight that sets the top of the Y range. yThreshold is one twentieth of it
        /// and serves as the Y step and as padding above and below the data.
        /// </summary>
        private double maxWeight;
        private double yThreshold;
        /// <summary>
        /// Starts false, so the first stable reading while DashStab is on adds a green stability
        /// section.
        /// </summary>
        private bool lastWeightWasStable;
        /// <summary>
        /// Count of consecutive failed weight reads. ReadWeightTick resets it to 0 on every
        /// successful read.
        /// </summary>
        private int FailedReads;
        private readonly ModbusHelper modbusHelper = new ModbusHelper();
        private readonly ParameterHelper parameterHelper = new ParameterHelper();
        /// <summary>
        /// Pending-redraw flag. UpdateSetpointsTick acts on it only while IsSetpointsVisible is
        /// true, so a request made while hidden waits until the setpoints are shown.
        /// </summary>
        public bool UpdateSetPoints;
        public bool IsSetpointsVisible;
        public bool IsMultichannel => Model.OpenedInstrument.IsMultichannel;
        /// <summary>
        /// Runs UpdateSetpointsTick every 2000 ms once Init assigns TickTask and starts it.
        /// </summary>
        public AsyncTimer updateSetpointsTimer = new AsyncTimer(TimeSpan.FromMilliseconds(2000), false);
        private readonly ConnectionTimers timers = ConnectionTimers.Instance;
        /// <summary>
        /// Holds the last list returned by SetpointsUploadService.ActiveSetpoints. It starts as an
        /// empty collection, so the Equals call in UpdateSetpointsTick and the loop in
        /// DrawSetpointsOnChart never see null.
        /// </summary>
        private IEnumerable<Parameter> currentWClassSetPoints = new ObservableCollection<Parameter>();

        /// <summary>
        /// Instantiate a new DashboardViewModel.
        /// </summary>
        /// <returns>A new DashboardViewModel instance</returns>
        public static async Task<DashboardViewModel> Create() {
            // The constructor is private and Init is asynchronous, so callers obtain a ready
            // instance only through this factory.
            DashboardViewModel result = new DashboardViewModel();
            await result.Init();
            return result;
        }

        private DashboardViewModel() { }

        private async Task Init() {
            // INIT Values
            CurrentWeight = new Weight();
            // SetupLiveChart replaces this collection again. Assigning it here makes it non-null
            // for the setpoint timer started just below.
            SetpointSections = new SectionsCollection();

            // The full-scale parameter value is scaled by 1,000,000, so a value of 2 gives
            // 2,000,000. When the parameter is absent the result falls back to 2,000,000.
            // CurrentPercentage divides by this value.
            mvvFullScale = parameterHelper.GetParameter(Constants.RMV_FullScale_Parameter)?.CurrentValue * 1000000 ?? 2000000;

            maxWeight = parameterHelper.GetCurrentMax();

            // Maxweight contingency
            if (maxWeight.DoubleEquals(0)) {
                // When the current max is zero, the full-scale setpoint weight is used instead,
                // and 10000 is the final fallback.
                maxWeight = parameterHelper.GetParameter(Constants.Setpoint_FS_Weight_CParameter)?.CurrentValue ?? 10000;
                if (maxWeight.DoubleEquals(0)) {
                    maxWeight = 10000;
                }
            }

            // Example: a maxWeight of 10000 gives a yThreshold of 500, which is also used as the Y
            // axis step.
            yThreshold = maxWeight / 20.0;
            AxisYStep = yThreshold;

            // The setpoint timer starts before the chart collections exist. Its first tick only
            // runs after the 2000 ms interval.
            updateSetpointsTimer.TickTask = UpdateSetpointsTick;
            updateSetpointsTimer.Start();

            // Must be true before the dashboard timer starts, otherwise ReadWeightTick returns
            // without reading.
            IsReadingWeight = true;

            // SetupLiveChart is async void, so Init continues without waiting for the channel
            // status read. Weight ticks can run before the active flags are known.
            SetupLiveChart();

            // Registers ReadWeightTick as the callback of the shared dashboard timer, which drives
            // all weight, I/O and channel reads.
            await timers.StartDashboardTimer(ReadWeightTick);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void SetupLiveChart() {

            // Init collection
            StabilitySections = new SectionsCollection();
            // The first section is a reference line at weight 0. DrawSetpointsOnChart later
            // replaces the whole collection.
            SetpointSections = new SectionsCollection();

            SetpointSections.Add(new AxisSection() {
                Value = 0,
                Stroke = Application.Current.Resources["StabilityFlat"] as SolidColorBrush,
                StrokeThickness = 1
            });

            WeightPoints = new ChartValues<DateWeightModel>();

            // X is the sample time in ticks, so the axis limits, step and formatters below all
            // work in ticks.
            var config = Mappers.Xy<DateWeightModel>()
                            .X(p => p.Date.Ticks)   //x is the point in time
                            .Y(p => p.Weight);

            // Registers this mapper globally for DateWeightModel, so series of that type need no
            // mapper of their own.
            Charting.For<DateWeightModel>(config);

            // Turns an axis value in ticks back into a DateTime and shows only minutes and
            // seconds, for example "04:27".
            DateTimeFormatter = value => {
                var datetime = new System.DateTime((long)value);
                return datetime.ToString("mm:ss");
            };

            WeightAxisFormatter = value => value.ToString("N2");

            PercentageFormatter = FormatPercentage;

            // A step of one second in ticks gives one X label per second. AxisUnit tells the axis
            // that its unit is seconds.
            AxisStep = TimeSpan.FromSeconds(1).Ticks;
            AxisUnit = TimeSpan.TicksPerSecond; //lets the axis know that we are plotting seconds

            // Sets the initial window so the axis is valid before the first point arrives.
            SetAxisLimits(DateTime.Now);

            // Each bar sits at its channel index and takes its height from GetChannelLoad. Error
            // channels are filled red.
            HistoMapper = Mappers.Xy<DistributionModel>()
                            .X(p => p.Channel)
                            .Y(GetChannelLoad)
                            .Fill(p => !p.IsError ? Application.Current.Resources["PrintFont"] : Brushes.Red);

            ChannelStatus = new ObservableCollection<ChannelListItem>();

            // Ids are 0-based and match indexes into ChannelStatus; names are 1-based. Example: Id
            // 0 becomes "Channel 1". Nothing is added when ChannelNumber is 0.
            for (int i = 0; i < ChannelNumber; i++) {
                ChannelStatus.Add(new ChannelListItem() {
                    Id = i,
                    Name = string.Format("{0} {1}", Messages.Channel, i + 1),
                    IsActive = false
                });
            }

            // Adds 1 so the bar labels match the 1-based channel names.
            ChannelFormatter = value => string.Format("{0}", value + 1);
            LoadPercentageFormatter = FormatLoadPercentage;

            DistributionValues8 = new ChartValues<DistributionModel>();
            DistributionValues16 = new ChartValues<DistributionModel>();

            // Only multichannel instruments report per-channel active flags.
            if (IsMultichannel) {
                await ReadChannelStatusAsync();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FormatPercentage(double value) {
            // Shows the value with one decimal and a percent sign, so 12.34 becomes "12.3 %" in
            // the current culture. While the weight is in error it shows "---".
            return !CurrentWeight.IsError ? value.ToString("N1") + " %" : "---";
        }

        /// <summary>
        /// Error channels return a fixed 50 so their red bar stays visible. Inactive channels
        /// return 0. When the overall weight is in error, active channels also return 50 instead of
        /// their own percentage.
        /// </summary>
        private double GetChannelLoad(DistributionModel p) {
            if (p.IsError) {
                return 50;
            }

            if (!p.IsActive) {
                return 0;
            }

            return CurrentWeight.IsError ? 50 : p.Percentage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FormatLoadPercentage(ChartPoint value) {
            // The X value is the channel index, which equals the position in ChannelStatus because
            // Ids were added in order from 0.
            if (ChannelStatus[(int)value.X].IsError) {
                return Warnings.E.ToUpper() ?? "";
            }

            if (ChannelStatus[(int)value.X].IsActive) {
                return string.Format("{0:N1} %", value.Y);
            }

            // Inactive and error-free channels are labelled with a leading space and the
            // upper-cased Off text.
            return " " + Combos.Off.ToUpper();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<bool> ReadChannelStatusAsync() {

            // A single status register carries at most 8 channel flags, so a 16-channel instrument
            // is read as two groups of 8.
            ushort channelGroupCount = (ushort)ChannelNumber;

            if (ChannelNumber == 16) {
                channelGroupCount = 8;
            }

            // First a group
            bool result = await ReadChannelsStatus(157, 0, channelGroupCount);

            // Channels 8–15 come from register 158, and the result is AND-ed so either failure
            // counts as a failure.
            if (ChannelNumber == 16) {
                // Then the second
                result &= await ReadChannelsStatus(158, 8, channelGroupCount);
            }

            // The first group may already have been updated when the second read fails.
            if (!result) {
                InstrumentManager.Helpers.IMUtilities.ShowMessageError(Warnings.E041);
                return false;
            }

            // Items change in place, so the collection property is re-announced to refresh
            // bindings.
            OnPropertyChanged(nameof(ChannelStatus));

            return true;
        }

        /// <summary>
        /// Reads one register and maps its high byte to channel flags. For channelStatusIndex 0, a
        /// register value of 0x0500 sets bits 8 and 10, so channels 0 and 2 become active.
        /// </summary>
        private async Task<bool> ReadChannelsStatus(ushort channelsStatusRegister, int channelStatusIndex, ushort channelGroupCount) {

            ushort[] channelsStatus = new ushort[1];

            ModbusError result = await modbusHelper.ReadMultipleRegistersAsync(Model.OpenedInstrument.Serialport, channelsStatusRegister, 1, channelsStatus);

            if (result != ModbusError.NoError) {
                return false;
            }

            int bit = 0;

            for (int i = channelStatusIndex; i < channelGroupCount + channelStatusIndex; i++) {
                // Precondition: ChannelStatus holds an item with this Id; FirstOrDefault would
                // otherwise return null.
                ChannelListItem channelListItem = ChannelStatus.FirstOrDefault(p => p.Id == i);

                // The shift amount is 8 + bit, because + binds tighter than >>, so bit 0 of the
                // group is register bit 8.
                channelListItem.IsActive = ((channelsStatus[0] >> 8 + bit) & 1) == 1;

                bit++;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawSetpointsOnChart() {

            IEnumerable<Parameter> setpoints;

            // W-class instruments with custom setpoints that are not legacy take their setpoints
            // from the upload service. All others use the shown parameters whose names start with
            // "Setpoint".
            int code = Model.OpenedInstrument.SelectedHwCode.Code;

            if (code.TypeFromCode() == HwType.Wxxx && InstrumentManager.Helpers.IMUtilities.HasCustomSetpoints(code) && !Model.OpenedInstrument.IsLegacy) {
                setpoints = currentWClassSetPoints;
            } else {
                setpoints = parameterHelper.ParameterList.Where(p => p.Name.StartsWith("Setpoint") && p.IsCurrentlyShown).ToList();
            }

            // A fresh collection replaces the bound one, and the setter notifies the chart.
            SetpointSections = new SectionsCollection();

            for (int i = 0; i < setpoints.Count(); i++) {

                Parameter setpoint = setpoints.ElementAt(i);

                // Zero-valued setpoints are skipped at their own decimal precision. The index i
                // still advances, so the enable and type lookups stay aligned with the list
                // position.
                if (setpoint.CurrentValue.DoubleEquals(0, setpoint.Decimals)) {
                    continue;
                }

                // The enable and type parameters are found by appending the setpoint's position in
                // the list to the id prefix, so their numbering must match that order.
                double? enabled = parameterHelper.GetParameter(Constants.Setpoint_S_Enable_CParameterId + i.ToString())?.CurrentValue;
                double? setpointType = parameterHelper.GetParameter(Constants.Setpoint_S_Type_CParameterId + i.ToString())?.CurrentValue;

                // Alias of SetpointSections; sections added here appear on the chart directly.
                SectionsCollection sections = SetpointSections;

                // Lower Threshold
                if (setpointType == null || setpointType.Value.DoubleEquals(0) || setpointType.Value.DoubleEquals(2)) {
                    AxisSection newAxis = new AxisSection {
                        Value = -setpoint.CurrentValue + ((enabled == 0 && currentWeight.IsNet)
                                        ? -currentWeight.Gross.Value + currentWeight.Net.Value
                                        : 0),
                        Stroke = Application.Current.Resources[nameof(Resources.Dimensions)] as SolidColorBrush,
                        StrokeThickness = 1,
                        Opacity = 0.6
                    };

                    // Each drawn setpoint contributes up to two sections, one for the lower line
                    // and one for the upper.
                    sections.Add(newAxis);
                }

                // Upper Threshold
                if (setpointType == null || setpointType.Value == 0 || setpointType.Value == 1) {
                    // Types 0 and 1, or a missing type, draw the upper line. With the same example
                    // of setpoint 1000, gross 1200 and net 1000, it sits at 800. A null enabled
                    // value compares unequal to 0, so it gets no shift.
                    AxisSection newAxis = new AxisSection {
                        Value = setpoint.CurrentValue + ((enabled == 0 && currentWeight.IsNet)
                                         ? -currentWeight.Gross.Value + currentWeight.Net.Value
                                         : 0),
                        Stroke = Application.Current.Resources[nameof(Resources.PrintBalancing)] as SolidColorBrush,
                        StrokeThickness = 1,
                        Opacity = 0.6
                    };

                    // With type 0, both lines end up in the collection.
                    sections.Add(newAxis);
                }
            }
        }

        /// <summary>
        /// Empties the bound collection in place, so the chart drops the lines before
        /// DrawSetpointsOnChart assigns a new collection.
        /// </summary>
        public void EraseSetpointsOnChart() {
            if (SetpointSections != null) {
                while (SetpointSections.Count > 0) {
                    SetpointSections.Clear();
                }
            }
        }

        /// <summary>
        /// Does nothing while the dashboard is frozen, so a frozen dashboard adds no failed reads.
        /// </summary>
        private async Task ReadWeightTick() {
            if (!IsReadingWeight) {
                return;
            }

            // Only the main weight read decides success. Failures of the I/O or channel reads do
            // not count.
            if (await ReadAndAnalyzeWeight()) {
                FailedReads = 0;
            } else {
                FailedReads++;
            }

            // The sixth consecutive failure disconnects, stops all timers, shows the error and
            // asks the owner to close this view model.
            if (FailedReads > 5) {
                await ConnectionHelper.Disconnect(true, true);
                await timers.StopTimers();

                InstrumentManager.Helpers.IMUtilities.ShowMessageError(Warnings.E005);
                OnClosingRequest();
            }
        }

        /// <summary>
        /// While the setpoints are hidden, the tick only marks a pending redraw.
        /// </summary>
        private async Task UpdateSetpointsTick() {
            if (!IsSetpointsVisible) {
                UpdateSetPoints = true;
                return;
            }

            IEnumerable<Parameter> newCWClassSetPoints = null;

            int code = Model.OpenedInstrument.SelectedHwCode.Code;

            // Setpoints on chart
            if (code.TypeFromCode() == HwType.Wxxx && InstrumentManager.Helpers.IMUtilities.HasCustomSetpoints(code) && !Model.OpenedInstrument.IsLegacy) {
                // Uses the first shown tab that has a custom upload interface, and only when that
                // interface is a SetpointsUploadService.
                if ((Model.OpenedInstrument.Tabs.FirstOrDefault(p => p.CustomUploadInterface != null && p.ShouldBeShown)?.CustomUploadInterface) is SetpointsUploadService setpointsUploadService) {
                    newCWClassSetPoints = await setpointsUploadService.ActiveSetpoints();
                }
            }

            // A different list replaces the stored one and triggers a redraw. A null result keeps
            // the previous list.
            if (newCWClassSetPoints != null && !currentWClassSetPoints.Equals(newCWClassSetPoints)) {
                currentWClassSetPoints = newCWClassSetPoints;
                UpdateSetPoints = true;
            }

            // The flag is cleared before the redraw, so each request produces exactly one
            // erase-and-draw.
            if (UpdateSetPoints) {
                UpdateSetPoints = false;
                EraseSetpointsOnChart();
                DrawSetpointsOnChart();
            }
        }

        /// <summary>
        /// Freezing stops the timers and adds a NaN point, which leaves a gap in the line. The flag
        /// is flipped only after the timer call returns.
        /// </summary>
        public async Task ToggleTimerStatus() {
            if (IsReadingWeight) {
                await timers.StopTimers();

                AddChartPoint(DateTime.Now, null);
            } else {
                await timers.StartDashboardTimer(null);
            }

            IsReadingWeight = !IsReadingWeight;
        }

        #endregion


        /// <summary>
        /// A null weight is the only case that returns false, and it counts toward the failed-read
        /// limit.
        /// </summary>
        private async Task<bool> ReadAndAnalyzeWeight() {
            Weight weight = await modbusHelper.ReadWeightAsync(Model.OpenedInstrument, true, Settings.Default.Dashe10);

            if (weight == null) {
                return false;
            }

            // Setting CurrentWeight also announces the thresholds and the percentage that depend
            // on it.
            CurrentWeight = weight;

            AddChartPoint(DateTime.Now, CurrentWeight);

            // Panel Input / Output
            bool[] inStatus = new bool[16];
            // ReadInOutAsync fills the 16 input and 16 output flags. They are then published as
            // new lists so the bindings refresh.
            bool[] outStatus = new bool[16];

            await modbusHelper.ReadInOutAsync(Model.OpenedInstrument, inStatus, outStatus);

            InStatus = inStatus.ToList();
            OutStatus = outStatus.ToList();

            // Channel weight and status
            if (IsMultichannel) {
                // Same grouping as ReadChannelStatusAsync: up to 8 channels per read, in two
                // groups when there are 16.
                ushort channelGroupCount = (ushort)ChannelNumber;

                if (ChannelNumber == 16) {
                    channelGroupCount = 8;
                }

                // When the overall weight is in error, per-channel values come through a
                // command-based read that also reports which channels are in error. Otherwise the
                // signed percentage registers 287 and 320 are read.
                if (CurrentWeight.IsError) {
                    await GetWeightPercentagesError(channelGroupCount, 0, DistributionValues8);

                    if (ChannelNumber == 16) {
                        await GetWeightPercentagesError(channelGroupCount, 8, DistributionValues16);
                    }
                } else {
                    await GetWeightPercentages(channelGroupCount, 0, 287, DistributionValues8);

                    if (ChannelNumber == 16) {
                        await GetWeightPercentages(channelGroupCount, 8, 320, DistributionValues16);
                    }
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddChartPoint(DateTime now, Weight weight) {
            double value;

            if (weight == null) {
                value = double.NaN;
            } else {
                // With DashStab enabled, each change of stability adds a vertical marker at the
                // sample time: green when it became stable, red when it became unstable.
                if (Settings.Default.DashStab && lastWeightWasStable != weight.IsStable) {
                    StabilitySections.Add(new AxisSection {
                        Value = now.Ticks,
                        Stroke = new SolidColorBrush(weight.IsStable ? Colors.Green : Colors.Red),
                        StrokeThickness = 1.5,
                        Opacity = 0.7
                    });

                    lastWeightWasStable = weight.IsStable;
                }

                // An error reading or a missing value repeats the last plotted value so the line
                // stays flat. It is NaN when there is no earlier point.
                if (weight.IsError || !weight.CurrentWeight.HasValue) {
                    value = WeightPoints.Count == 0 ? double.NaN : WeightPoints[WeightPoints.Count - 1].Weight;
                } else {
                    value = weight.CurrentWeight.Value;
                }
            }

            // The X window moves with each new point.
            WeightPoints.Add(new DateWeightModel() { Date = now, Weight = value });
            SetAxisLimits(now);

            // Above 93 points, the oldest point is dropped, so the buffer holds at most 93 points.
            if (WeightPoints.Count > (SECONDS_OF_X_SPAN + 3) * 3) {
                WeightPoints.RemoveAt(0);
            }

            // The Y limits depend on WeightPoints, so they are re-announced after every change.
            OnPropertyChanged(nameof(ZeroThreshold));
            OnPropertyChanged(nameof(FullScaleThreshold));
        }

        private void SetAxisLimits(DateTime now) {
            // Example: at 12:00:30 the axis runs from 12:00:02 to 12:00:31, expressed in ticks.
            AxisMax = now.Ticks + TimeSpan.FromSeconds(1).Ticks;
            AxisMin = now.Ticks - TimeSpan.FromSeconds(SECONDS_OF_X_SPAN).Ticks;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task GetWeightPercentages(ushort channelGroupCount, ushort channelStatusIndex, ushort startRegister, ChartValues<DistributionModel> chartValues) {

            // One register per channel in this group, read starting at startRegister.
            ushort[] ChannelsWeight = new ushort[channelGroupCount];

            ModbusError result = await modbusHelper.ReadMultipleRegistersAsync(Model.OpenedInstrument.Serialport, startRegister, channelGroupCount, ChannelsWeight);

            if (result != ModbusError.NoError) {
                return;
            }

            DateTime now = DateTime.Now;

            ushort j = channelStatusIndex;

            List<DistributionModel> newDistributionValues = new List<DistributionModel>();

            for (int i = 0; i < channelGroupCount; i++) {
                // The raw register value is read as signed tenths of a percent. Example: 523 gives
                // 52.3, and 0xFFF6 gives -1.0.
                DistributionModel distributionModel = new DistributionModel(j, now) {
                    IsActive = ChannelStatus.FirstOrDefault(p => p.Id == i + channelStatusIndex).IsActive,
                    IsError = false,
                    Percentage = ((short)ChannelsWeight[i]) / 10.0
                };

                j++;

                newDistributionValues.Add(distributionModel);
            }

            // IndexOf uses DistributionModel equality to find an existing entry to replace.
            // Entries not found are appended, so the first call fills the collection.
            foreach (DistributionModel p in newDistributionValues) {
                int index = chartValues.IndexOf(p);

                if (index > -1) {
                    if (chartValues.Count > index) {
                        chartValues[index] = p;
                    }
                } else {
                    chartValues.Add(p);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task GetWeightPercentagesError(ushort channelGroupCount, ushort channelStatusIndex, ChartValues<DistributionModel> chartValues) {

            // A channel-percentage command is sent first, and its results are then read from
            // register 385 plus the group offset (385 for channels 0–7, 393 for 8–15).
            CommandResult result = await modbusHelper.SendCommandAsync(Model.OpenedInstrument.Serialport, CommandRegister.ReadChannelPercWithNoZero, false, 0, 60000, 50);

            if (result.Error != ModbusError.NoError) {
                return;
            }

            List<ushort> ChannelsWeight = new List<ushort>();
            ushort[] tempChannelsWeight = new ushort[channelGroupCount];

            ModbusError result2 = await modbusHelper.ReadMultipleRegistersAsync(Model.OpenedInstrument.Serialport, (ushort)(385 + channelStatusIndex), channelGroupCount, tempChannelsWeight);

            if (result2 != ModbusError.NoError) {
                return;
            }

            ChannelsWeight.AddRange(tempChannelsWeight);

            DateTime now = DateTime.Now;

            ushort j = channelStatusIndex;

            List<DistributionModel> newDistributionValues = new List<DistributionModel>();

            for (int i = 0; i < channelGroupCount; i++) {
                // These values are unsigned. The value 9998 marks a channel in error, and
                // GetChannelLoad then draws it at a fixed 50.
                DistributionModel distributionModel = new DistributionModel(j, now) {
                    IsActive = ChannelStatus.FirstOrDefault(p => p.Id == i + channelStatusIndex).IsActive,
                    IsError = ChannelsWeight[i] == 9998,
                    Percentage = ((double)ChannelsWeight[i]) / 10.0
                };

                j++;

                newDistributionValues.Add(distributionModel);
            }

            foreach (DistributionModel p in newDistributionValues) {
                int index = chartValues.IndexOf(p);

                if (index > -1) {
                    if (chartValues.Count > index) {
                        chartValues[index] = p;
                    }
                } else {
                    chartValues.Add(p);
                }
            }
        }

        /// <summary>
        /// Lowest plotted weight, never above 0, minus the padding. Example: a minimum of -200 with
        /// yThreshold 500 gives -700. All-positive data gives -500.
        /// </summary>
        public double ZeroThreshold => Math.Min((WeightPoints.Any(p => !double.IsNaN(p.Weight)) ? WeightPoints.Where(p => !double.IsNaN(p.Weight)).Min(p => p.Weight) : 0), 0) - yThreshold;

        /// <summary>
        /// Highest plotted weight, never below maxWeight, plus the padding. Example: maxWeight
        /// 10000 and a peak of 10300 give 10800. A peak of 4000 gives 10500.
        /// </summary>
        public double FullScaleThreshold => Math.Max((WeightPoints.Any(p => !double.IsNaN(p.Weight)) ? WeightPoints.Max(p => p.Weight) : maxWeight), maxWeight) + yThreshold;

        public double AxisYStep { get; set; }


        public Weight CurrentWeight {
            get => currentWeight;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                // The threshold and percentage properties read CurrentWeight, so they are
                // announced together with it.
                currentWeight = value;

                OnPropertyChanged(nameof(CurrentWeight));
                OnPropertyChanged(nameof(ZeroThreshold));
                OnPropertyChanged(nameof(FullScaleThreshold));
                OnPropertyChanged(nameof(CurrentPercentage));
            }
        }

        private Weight currentWeight;

        /// <summary>
        /// Mvv as a share of mvvFullScale, rounded to one decimal. Example: 500000 against 2000000
        /// gives 25.0. It is 0 before any weight exists.
        /// </summary>
        public double CurrentPercentage => (CurrentWeight != null) ? Math.Round(100 * CurrentWeight.Mvv / mvvFullScale, 1) : 0;

        public Brush ChartLineColor {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (Brush)Application.Current.FindResource(CurrentWeight.IsError ? "DisabledForeground" : "PrintFont");
        }

        public bool IsReadingWeight {
            get => isReadingWeight;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                // FreezeLabel depends on this flag, so it is announced with it.
                isReadingWeight = value;

                OnPropertyChanged(nameof(FreezeLabel));
                OnPropertyChanged(nameof(IsReadingWeight));
            }
        }

        private bool isReadingWeight;

        public string FreezeLabel => IsReadingWeight ? Messages.DashFreeze : Messages.DashRead;

        public ChartValues<DateWeightModel> WeightPoints {
            get => weightPoints;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                weightPoints = value;
                OnPropertyChanged(nameof(WeightPoints));
            }
        }

        private ChartValues<DateWeightModel> weightPoints;

        public Func<double, string> DateTimeFormatter {
            get => dateTimeFormatter;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                dateTimeFormatter = value;
                OnPropertyChanged(nameof(DateTimeFormatter));
            }
        }

        private Func<double, string> dateTimeFormatter;

        public Func<double, string> WeightAxisFormatter {
            get => weightAxisFormatter;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                weightAxisFormatter = value;
                OnPropertyChanged(nameof(WeightAxisFormatter));
            }
        }

        private Func<double, string> weightAxisFormatter;

        public Func<double, string> PercentageFormatter {
            get => percentageFormatter;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                percentageFormatter = value;
                OnPropertyChanged(nameof(PercentageFormatter));
            }
        }

        private Func<double, string> percentageFormatter;

        /// <summary>
        /// The collection is replaced on every redraw, so the setter notifies the chart of the new
        /// instance.
        /// </summary>
        public SectionsCollection SetpointSections {
            get => setpointSections;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                setpointSections = value;
                OnPropertyChanged(nameof(SetpointSections));
            }
        }

        private SectionsCollection setpointSections;

        public SectionsCollection StabilitySections {
            get => stabilitySections;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                stabilitySections = value;
                OnPropertyChanged(nameof(StabilitySections));
            }
        }

        private SectionsCollection stabilitySections;

        public double AxisStep {
            get => axisStep;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                axisStep = value;
                OnPropertyChanged(nameof(AxisStep));
            }
        }

        private double axisStep;

        public double AxisUnit {
            get => axisUnit;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                axisUnit = value;
                OnPropertyChanged(nameof(AxisUnit));
            }
        }

        private double axisUnit;

        public double AxisMin {
            get => axisMin;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                axisMin = value;
                OnPropertyChanged(nameof(AxisMin));
            }
        }

        private double axisMin;

        public double AxisMax {
            get => axisMax;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                axisMax = value;
                OnPropertyChanged(nameof(AxisMax));
            }
        }

        private double axisMax;

        public CartesianMapper<DistributionModel> HistoMapper { get; set; }

        public Func<ChartPoint, string> LoadPercentageFormatter { get; set; }

        public Func<double, string> ChannelFormatter { get; set; }

        /// <summary>
        /// Bars for channels 0–7, or for all channels when there are 8 or fewer.
        /// </summary>
        public ChartValues<DistributionModel> DistributionValues8 {
            get => distributionValues8;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                distributionValues8 = value;
                OnPropertyChanged(nameof(DistributionValues8));
            }
        }

        private ChartValues<DistributionModel> distributionValues8;

        /// <summary>
        /// Bars for channels 8–15; only filled when ChannelNumber is 16.
        /// </summary>
        public ChartValues<DistributionModel> DistributionValues16 {
            get => distributionValues16;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                distributionValues16 = value;
                OnPropertyChanged(nameof(DistributionValues16));
            }
        }

        private ChartValues<DistributionModel> distributionValues16;

        public bool Is16Channels => ChannelNumber == 16;

        public ObservableCollection<ChannelListItem> ChannelStatus {
            get => channelStatus;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                channelStatus = value;
                OnPropertyChanged(nameof(ChannelStatus));
            }
        }

        private ObservableCollection<ChannelListItem> channelStatus;

        /// <summary>
        /// Evaluates to 0 when no instrument or hardware code is selected, which leaves
        /// ChannelStatus empty and skips all group reads.
        /// </summary>
        public int ChannelNumber => (Model.OpenedInstrument != null &&
                    Model.OpenedInstrument.SelectedHwCode != null)
                    ? Model.OpenedInstrument.SelectedHwCode.Code.ChannelsNumberFromCode(Model.OpenedInstrument)
                    : 0;

        public bool AnyInOut { get; set; }

        public List<bool> InStatus {
            get => inStatus;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                inStatus = value;
                OnPropertyChanged(nameof(InStatus));
            }
        }

        private List<bool> inStatus;

        public List<bool> OutStatus {
            get => outStatus;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                outStatus = value;
                OnPropertyChanged(nameof(OutStatus));
            }
        }

        private List<bool> outStatus;

        /// <summary>
        /// Event triggered to request the closing of the ViewModel.
        /// </summary>
        public event EventHandler ClosingRequest;

        /// <summary>
        /// Raised by ReadWeightTick after repeated read failures, once the connection is closed.
        /// </summary>
        protected void OnClosingRequest() {
            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }
    }
}
