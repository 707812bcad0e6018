/*
 * Drives a multichannel instrument view over Modbus. LoadModel sets up the chart mappers and label
 * formatters and builds one ChannelListItem per channel, with the channel count taken from the
 * opened instrument's hardware code. It then reads which channels are active and starts a periodic
 * timer. Each tick reads per-channel load percentages and mV/V values, merges them into
 * DistributionValues, rescales the mV/V axis and refreshes LastWeight. Read failures show an error
 * and raise ClosingRequest. The equalization methods flag channels in ChannelStatus, and
 * SetEqualizationMode writes the mode while the shared timers are paused.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Windows;
using LiveCharts;
using LiveCharts.Configurations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace InstrumentManager.ViewModels
{
    public class MultichannelViewModel : ObservableObject
    {
        private ObservableCollection<ChannelListItem> _channelStatus;
        private ChartValues<DistributionModel> _distributionValues;
        private double _maxAxisMvv;

        private readonly ModbusHelper modbusHelper = new ModbusHelper();

        private Weight _lastWeight;
        private bool isDiagnosticsActive;
        private bool _isBusy;

        /// <summary>
        /// Shared application singleton that gives access to the opened instrument and its serial
        /// port.
        /// </summary>
        private readonly ApplicationModel Model = ApplicationModel.Instance;

        /// <summary>
        /// Yields 0 when no instrument or hardware code is selected, so LoadModel then creates no
        /// channel items and every per-channel loop runs zero times.
        /// </summary>
        public int ChannelNumber
        {
            get
            {
                if (Model.OpenedInstrument != null && Model.OpenedInstrument.SelectedHwCode != null)
                    return IMUtilities.ChannelsNumberFromCode(Model.OpenedInstrument.SelectedHwCode.Code, Model.OpenedInstrument);
                return 0;
            }
        }
        public ObservableCollection<ChannelListItem> ChannelStatus { get => _channelStatus; set { _channelStatus = value; OnPropertyChanged("ChannelStatus"); } }

        public int ActiveChannelNumber
        {
            get
            {
                // Counted from the items' IsActive flags, so it is only meaningful after LoadModel
                // has filled ChannelStatus; ReadChannelStatusAsync raises its change notification
                // by hand.
                return ChannelStatus.Count(p => p.IsActive);
            }
        }
        public ChartValues<DistributionModel> DistributionValues
        {
            get => _distributionValues;
            set
            {
                _distributionValues = value;
                OnPropertyChanged("DistributionValues");
            }
        }

        public CartesianMapper<DistributionModel> HistoMapper { get; set; }

        public CartesianMapper<DistributionModel> MvvMapper { get; set; }

        public double MvvAxisMax { get => _maxAxisMvv; set { _maxAxisMvv = value; OnPropertyChanged("MvvAxisMax"); } }

        public Func<ChartPoint, string> LoadPercentageFormatter { get; set; }
        public Func<ChartPoint, string> MvvFormatter { get; set; }
        public Func<ChartPoint, string> ChannelEqualizationFormatter { get; set; }
        public Func<double, string> PercentageFormatter { get; set; }
        public Func<double, string> ChannelFormatter { get; set; }

        /// <summary>
        /// IsLastWeightStable and IsLastWeightError are derived from LastWeight, so their change
        /// notifications are raised here too.
        /// </summary>
        public Weight LastWeight { get => _lastWeight; set { _lastWeight = value; OnPropertyChanged("LastWeight"); OnPropertyChanged("IsLastWeightStable"); OnPropertyChanged("IsLastWeightError"); } }

        public bool IsLastWeightStable
        {
            get
            {
                return LastWeight != null ? LastWeight.IsStable : false;
            }
        }

        public bool IsLastWeightError
        {
            get
            {
                return LastWeight != null ? LastWeight.IsError : false;
            }
        }

        public bool IsDiagnosticsActive { get => isDiagnosticsActive; set { isDiagnosticsActive = value; OnPropertyChanged("IsDiagnosticsActive"); OnPropertyChanged("DiagLabel"); } }

        public string DiagLabel
        {
            get
            {
                return isDiagnosticsActive ? "Diagnostica On" : "Diagnostica Off";
            }
        }

        public bool IsBusy { get => _isBusy; set { _isBusy = value; OnPropertyChanged("IsBusy"); } }

        /// <summary>
        /// True only for multichannel instruments whose firmware is 1.9.0 or later, for example
        /// 1.9.0 or 2.0.0 but not 1.8.5.
        /// </summary>
        public bool MultipleEQModesAvailable
        {
            get
            {
                if (Model.OpenedInstrument.IsMultichannel)
                    return Model.OpenedInstrument.FirmwareFrom >= new Version(1, 9, 0);
                return false;
            }
        }

        public MultichannelViewModel()
        {
        }

        public event EventHandler ClosingRequest;

        protected void OnClosingRequest()
        {
            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Used as the histogram Y value: while the last weight reports an error every bar drops to
        /// zero instead of showing stale percentages.
        /// </summary>
        private double GetHistoPercentage(DistributionModel p)
        {
            return IsLastWeightError ? 0.0 : p.Percentage;
        }

        private double GetMvvValue(DistributionModel p)
        {
            return IsLastWeightError ? 0.0 : p.ChannelMvv;
        }

        /// <summary>
        /// The point's X is the channel index, which also indexes _channelStatus; inactive channels
        /// get an empty label.
        /// </summary>
        private string GetLoadPercentageLabel(ChartPoint value)
        {
            return _channelStatus[(int)value.X].IsActive ? $"{value.Y}%" : "";
        }
        private string GetMvvNumberLabel(ChartPoint value)
        {
            // Raw mV/V values are scaled by 1000 for display, so 1500 is shown as 1.5.
            return _channelStatus[(int)value.X].IsActive ? $"{value.Y / 1000.0}" : "";
        }

        private string GetChannelEqualizationLabel(ChartPoint value)
        {
            // Channel index 0 is labelled "Gruppo 1".
            return _channelStatus[(int)value.X].IsActive ? "Gruppo " + (value.X + 1) : "";
        }

        /// <summary>
        /// A 16-channel instrument reports status in two registers, 157 for channels 0-7 and 158
        /// for channels 8-15. Any other count reads only register 157 with one bit per channel.
        /// Both reads must succeed, otherwise error E041 is shown.
        /// </summary>
        private async Task<bool> ReadChannelStatusAsync()
        {
            ushort channelGroupCount = (ushort)ChannelNumber;
            if (ChannelNumber == 16)
                channelGroupCount = 8;

            bool status = await ReadChannelsStatus(157, 0, channelGroupCount);
            if (ChannelNumber == 16)
                status &= await ReadChannelsStatus(158, 8, channelGroupCount);

            if (status)
            {
                OnPropertyChanged("ActiveChannelNumber");
                return true;
            }

            IMUtilities.ShowMessageError(Properties.Warnings.E041);
            return false;
        }

        private async Task<bool> ReadChannelsStatus(ushort channelsStatusRegister, int channelStatusIndex, ushort channelGroupCount)
        {
            bool status = true;

            var registers = new ushort[1];
            var readResult = await modbusHelper.ReadMultipleRegistersAsync(Model.OpenedInstrument.Serialport, channelsStatusRegister, 1, registers, 3);

            if (readResult != ModbusError.Ok)
                return false;

            for (int i = 0; i < channelGroupCount; i++)
            {
                // Channel i of the group is active when bit 8+i of the register is set. For
                // example, 0x0300 sets bits 8 and 9, marking the first two channels of the group
                // active.
                ChannelStatus.FirstOrDefault(p => p.Id == i + channelStatusIndex).IsActive = (registers[0] >> (8 + i) & 1) == 1;
            }

            return status;
        }

        /// <summary>
        /// The order matters: ChannelStatus must exist before the status read, because that read
        /// updates existing items. DistributionValues must exist before the timer starts, because
        /// the handler appends into it.
        /// </summary>
        public async Task LoadModel()
        {
            HistoMapper = Mappers.Xy<DistributionModel>()
                .X(p => (double)p.Channel)
                .Y(GetHistoPercentage)
                .Fill(p => IMColors.GetCoolColor(p.Channel, 176));

            MvvMapper = Mappers.Xy<DistributionModel>()
                .X(p => (double)p.Channel)
                .Y(GetMvvValue)
                .Stroke(p => IMColors.GetCoolColor(p.Channel, 240))
                .Fill(p => IMColors.GetCoolColor(p.Channel, 240));

            LoadPercentageFormatter = GetLoadPercentageLabel;
            MvvFormatter = GetMvvNumberLabel;
            ChannelEqualizationFormatter = GetChannelEqualizationLabel;
            PercentageFormatter = value => $"{value}%";
            ChannelFormatter = value => (value + 1).ToString();

            ChannelStatus = new ObservableCollection<ChannelListItem>();
            for (int i = 0; i < ChannelNumber; i++)
            {
                ChannelStatus.Add(new ChannelListItem { Id = i, Name = $"{Properties.Messages.Channel} {i + 1}", IsActive = false });
            }

            // When the status read fails the view is asked to close, the timer is never started
            // and DistributionValues stays unset.
            if (!await ReadChannelStatusAsync())
            {
                OnClosingRequest();
                return;
            }

            DistributionValues = new ChartValues<DistributionModel>();

            await ConnectionTimers.Instance.StartMultichannelTimer(new Func<Task>(TimerHandler));
        }

        private async Task TimerHandler()
        {
            ushort channelGroupCount = (ushort)ChannelNumber;
            if (ChannelNumber == 16)
                channelGroupCount = 8;

            // Load percentages start at register 287 and mV/V at 295 for the first group. For a
            // 16-channel instrument the second group starts at 320 and 328.
            bool status = await GetWeightMVVPercentages(channelGroupCount, 287, 295, DistributionValues, 0);
            if (ChannelNumber == 16)
                status &= await GetWeightMVVPercentages(channelGroupCount, 320, 328, DistributionValues, 8);

            // After a failure the tick still goes on to rescale the axis and read the weight.
            if (!status)
            {
                IMUtilities.ShowMessageError(Properties.Warnings.E041);
                OnClosingRequest();
            }

            // The axis keeps 2000 above the highest mV/V, with a floor of 4000. For example, a
            // peak of 3000 gives 5000, while a peak of 1500 gives 3500, raised to 4000.
            MvvAxisMax = Math.Max(DistributionValues.Count > 0 ? DistributionValues.Max(p => p.ChannelMvv) + 2000 : 0, 4000);

            var weight = await modbusHelper.ReadWeightAsync(Model.OpenedInstrument, false, false);
            // A null read keeps the previous weight, so the stable and error flags do not flicker.
            if (weight != null)
                LastWeight = weight;
        }

        private async Task<bool> GetWeightMVVPercentages(ushort channelGroupCount, ushort startWeightRegister, ushort startMVVRegister,
            ChartValues<DistributionModel> chartValues, int channelStatusIndex)
        {
            // One timestamp is shared by every point built from this group.
            var stop = DateTime.Now;

            //Read data from modbus
            var registerValues = new ushort[channelGroupCount];
            var readResult = await modbusHelper.ReadMultipleRegistersAsync(Model.OpenedInstrument.Serialport, startWeightRegister, channelGroupCount, registerValues, 3);
            if (readResult != ModbusError.Ok)
                return false;
            // The same buffer is reused for the mV/V read, so the weights are copied into a list
            // before it is overwritten.
            var correct = registerValues.ToList();

            readResult = await modbusHelper.ReadMultipleRegistersAsync(Model.OpenedInstrument.Serialport, startMVVRegister, channelGroupCount, registerValues, 3);
            if (readResult != ModbusError.Ok)
                return false;
            var correctMvv = registerValues.ToList();

            var tempValuesList = new List<DistributionModel>();

            var i = channelStatusIndex;
            for (int j = 0; j < channelGroupCount; j++)
            {
                // Register words are reinterpreted as signed 16-bit values, and percentages arrive
                // in tenths. For example, 523 becomes 52.3 and 0xFFF6 becomes -1.0.
                var temp = new DistributionModel(i, stop)
                {
                    IsActive = ChannelStatus.FirstOrDefault(p => p.Id == j + channelStatusIndex).IsActive,
                    Percentage = (short)correct[j] / 10.0,
                    ChannelMvv = (short)correctMvv[j]
                };

                tempValuesList.Add(temp);

                i++;
            }

            foreach (var item in tempValuesList)
            {
                // Whether an existing point is found depends on DistributionModel's equality. A
                // match is replaced in place so the chart updates the bar; otherwise the point is
                // appended.
                int index = chartValues.IndexOf(item);
                if (index <= -1)
                    chartValues.Add(item);
                else if (chartValues.Count > index)
                    chartValues[index] = item;
            }

            return true;
        }

        /// <summary>
        /// When all is set, every channel gets the status first. Then the channels with the highest
        /// mV/V get it too: one channel, or two in AXIS mode. ElementAt picks by list position,
        /// which matches the channel number because LoadModel creates the items in Id order.
        /// </summary>
        public void SetEqualizedChannel(bool all, bool status, UControls.EqualizationMode selectedEqualizationMode)
        {
            if (all)
            {
                foreach (var item in ChannelStatus)
                {
                    item.IsEqualized = status;
                }
            }

            var n = 1;
            if (selectedEqualizationMode == UControls.EqualizationMode.AXIS)
                n = 2;

            var temp = DistributionValues.OrderByDescending(p => p.ChannelMvv).Take(n).ToList();
            foreach (var item in temp)
            {
                var cs = ChannelStatus.ElementAt(item.Channel);
                if (cs != null)
                    cs.IsEqualized = status;
            }
            // Reassigning the same collection only raises PropertyChanged so bindings re-read the
            // items' flags.
            ChannelStatus = ChannelStatus;
        }

        /// <summary>
        /// The timers are stopped so their polling does not share the serial port with these
        /// writes. Two registers are written from 50, the first always 0 and the second the mode
        /// value, and then command 6741 is sent. The stopped timers are restarted on every return
        /// path.
        /// </summary>
        internal async Task<bool> SetEqualizationMode(UControls.EqualizationMode selectedEqualizationMode)
        {
            //Stop timers before changing equalization
            var stoppedTimers = await ConnectionTimers.Instance.StopTimers();

            //Setting equalization mode
            ushort[] values = new ushort[2];
            values[0] = 0;
            values[1] = (ushort)selectedEqualizationMode;
            var result = await modbusHelper.WriteMultipleRegistersAsync(Model.OpenedInstrument.Serialport, 50, 2, values, 3);

            if (result != ModbusError.Ok)
            {
                await ConnectionTimers.Instance.StartTimer(stoppedTimers);
                return false;
            }

            if (!await CommandsHelper.ManageCommand(Model.OpenedInstrument, 6741, true))
            {
                await ConnectionTimers.Instance.StartTimer(stoppedTimers);
                return false;
            }

            //Resume timers
            await ConnectionTimers.Instance.StartTimer(stoppedTimers);

            return true;
        }
    }
}
