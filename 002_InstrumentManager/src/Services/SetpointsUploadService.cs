/*
 * Holds twelve classes of five setpoints each as Parameter objects and moves them between the
 * instrument and the UI over Modbus. GetParameters builds the grid lazily, and every other method
 * reads or updates that same shared list. Download and Upload follow the same sequence: pause the
 * connection polling timers, mark the main window busy, send command 1140 and read the acquisition
 * base address from registers 50 and 51, then transfer one 256-byte block per class. After
 * transfer they restore the timers and clear the busy flag. Downloaded raw integers are kept in
 * readValues for a later SetParametersValue. RenderParameters remembers its panel so that later
 * value changes can refresh the visible controls.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using InstrumentManager.Services.Data;
using InstrumentManager.UControls;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using EO = System.EventHandler;
using FW = System.Windows.FontWeights;

namespace InstrumentManager.Services
{
    public class SetpointsUploadService : ICustomUploadInterface, ICustomTabParameters
    {
        /// <summary>
        /// Count of setpoint classes; it also sets how many 256-byte blocks Download reads and
        /// Upload writes.
        /// </summary>
        private const int numberOfClasses = 12;

        /// <summary>
        /// Setpoints per class, and so the number of 8-byte slots used at the start of each class
        /// block.
        /// </summary>
        private const int numberOfSetpoints = 5;
        private readonly ModbusHelper modbus = new ModbusHelper();
        private readonly ApplicationModel model = ApplicationModel.Instance;
        private readonly ParameterBodyguard parameterBodyguard = new ParameterBodyguard();
        /// <summary>
        /// Outer index is the class (0 to 11) and inner index is the setpoint (0 to 4). It is null
        /// until GetParameters runs and again after ResetParameters. GetParametersValueForCompare
        /// and ActiveSetpoints expect it to be built already.
        /// </summary>
        private List<ObservableCollection<Parameter>> Parameters;
        /// <summary>
        /// Raw integer setpoints from the last Download, keyed by class index, with five entries
        /// per class.
        /// </summary>
        private Dictionary<int, List<int>> readValues = new Dictionary<int, List<int>>();
        /// <summary>
        /// Set by RenderParameters so ForceRefreshPanel can push new values into the controls;
        /// while it is null, refreshing does nothing.
        /// </summary>
        private Panel panel;
        /// <summary>
        /// Cleared at the start of every Download and set only after all twelve blocks are read, so
        /// SetParametersValue never applies a partial read.
        /// </summary>
        private bool downloadSuccessful;
        private Instrument instrument;

        public Instrument Instrument
        {
            get
            {
                // An explicitly assigned instrument wins; otherwise the currently opened
                // instrument from the application model is used.
                return instrument ?? model.OpenedInstrument;
            }
            set
            {
                instrument = value;
            }
        }



        public bool AutoUpload => true;

        public bool AutoDownload => true;

        public object GetParameters()
        {
            if (Parameters == null)
            {
                Parameters = new List<ObservableCollection<Parameter>>();
                // i runs over classes 1 to 12 and n counts every setpoint across all classes, from
                // 1 to 60, for TabID. For example, class 2 setpoint 3 gets n = 5 + 3 = 8 and the
                // seven-segment label "SP3.2".
                for (int i = 1, n = 1; i < numberOfClasses + 1; i++)
                {
                    var row = new ObservableCollection<Parameter>();
                    for (int j = 1; j < numberOfSetpoints + 1; j++, n++)
                    {
                        // Passes the backing field rather than the Instrument property, so the
                        // fallback to the opened instrument does not apply here.
                        var para = new Parameter(instrument)
                        {
                            Name = string.Format(Messages.SetPointParaName, j),
                            Comment = string.Format(Messages.SetPointParaName, j),
                            SevenSegment = string.Format("SP{0}.{1}", j, i),
                            TypeNumber = 100,
                            DefaultVal = 0,
                            Min = 0.ToString(),
                            Max = null,
                            GroupName = string.Format(Messages.ClassName, i),
                            GroupIndex = j,
                            Hidden = false,
                            ReadOnly = false,
                            Protected = false,
                            IsVisible = true,
                            IsCurrentlyShown = true,
                            TabID = n,
                            IsIp = IpState.No
                        };

                        row.Add(para);
                    }
                    Parameters.Add(row);
                }
            }

            return Parameters;
        }

        /// <summary>
        /// Takes values from the supplied SetpointsData if one is given. Otherwise it uses the last
        /// downloaded values, but only when that download completed; if neither source is available
        /// it leaves the parameters unchanged.
        /// </summary>
        public void SetParametersValue(IServiceData data = null)
        {
            object values;
            if (data != null)
            {
                values = ((SetpointsData)data).SetPoints;
            }
            else if (downloadSuccessful)
            {
                values = readValues;
            }
            else
            {
                return;
            }

            UpdateCurrentValues(values as Dictionary<int, List<int>>);
        }

        /// <summary>
        /// Reads holding register 36 while polling is paused and turns the instrument's 1-based
        /// class number into a 0-based index. For example, a register value of 3 gives index 2. If
        /// the read fails, the method returns 0.
        /// </summary>
        public async Task<int> ActiveClass()
        {
            var activeClass = 0;
            var res = new ushort[1];

            var activeTimer = await ConnectionTimers.Instance.StopTimers();
            var error = await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 36, 1, res);
            await ConnectionTimers.Instance.StartTimer(activeTimer);
            if (error == ModbusError.NoError)
            {
                // A register value of 0 would give -1 here.
                activeClass = Convert.ToInt32(res[0] - 1);
            }
            return activeClass;
        }

        /// <summary>
        /// Uses the active class index to pick one class row out of Parameters.
        /// </summary>
        public async Task<ObservableCollection<Parameter>> ActiveSetpoints()
        {
            var activeTab = await ActiveClass();
            return Parameters.ElementAt(activeTab);
        }


        /// <summary>
        /// When isInit is true, values are read and stored but not pushed into the parameters, so a
        /// later SetParametersValue can apply them. Every failure returns false through Exit and
        /// leaves downloadSuccessful false.
        /// </summary>
        public async Task<bool> Download(bool isInit = false)
        {
            downloadSuccessful = false;
            var activeTimer = await ConnectionTimers.Instance.StopTimers();

            model.IsMainWindowBusy = true;
            // A fresh dictionary means a failed earlier attempt cannot leave stale classes behind.
            readValues = new Dictionary<int, List<int>>();

            for (int i = 0; i < numberOfClasses; i++)
            {
                List<int> setpoints = new List<int>();
                // One 256-byte buffer holds a single class block.
                byte[] dataBuffer = new byte[256];
                // Command 1140 and the base address read are repeated before every class, not once
                // per download.
                if ((await modbus.SendCommandAsync(Instrument.Serialport, 1140, true, Instrument.Regs.Echo, 5000)).Error != ModbusError.NoError)
                {
                    return await Exit(activeTimer);
                }

                ushort[] res = new ushort[3];
                if (await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 50, 3, res) != ModbusError.NoError)
                {
                    return await Exit(activeTimer);
                }
                // Combines two 16-bit registers, high word first. For example, 1 and 512 give
                // 65536 + 512 = 66048.
                int acqAddress = res[0] * 65536 + res[1];

                // Block number is (base + 256 * class) / 256. With base 66048, class 0 reads block
                // 258 and class 1 reads block 259.
                if (await modbus.ReadStreamingAsync(Instrument.Serialport, (ushort)((acqAddress + (256 * i)) / 256), dataBuffer) != ModbusError.NoError)
                {
                    Log.ForContext<SetpointsUploadService>().Error("Failed to read setpoints");
                    return await Exit(activeTimer);
                }

                // Each setpoint sits in an 8-byte slot with its 32-bit value in the second half,
                // at offset 8j + 4. Setpoint 2, for example, is in bytes 20 to 23, read in the
                // platform's byte order.
                for (int j = 0; j < 5; j++)
                {
                    int acqDat = BitConverter.ToInt32(dataBuffer, (j * 8) + 4);
                    setpoints.Add(acqDat);
                }

                readValues.Add(i, setpoints);
                // Reports i * 100 / 12 after each class, so the last report during the loop is
                // about 91.7.
                OnProgressChangedRequest(i * 100d / 12);
            }

            if (!isInit)
                UpdateCurrentValues(readValues);

            // The success path restores timers and the busy flag itself, matching what Exit does
            // on failure.
            await ConnectionTimers.Instance.StartTimer(activeTimer);
            model.IsMainWindowBusy = false;
            downloadSuccessful = true;
            return true;
        }

        /// <summary>
        /// Common failure exit: restores the saved timer state and clears the busy flag, then
        /// returns false so the callers can return its result directly.
        /// </summary>
        private async Task<bool> Exit(ConnectionTimers.Timers activeTimer)
        {
            await ConnectionTimers.Instance.StartTimer(activeTimer);
            model.IsMainWindowBusy = false;
            return false;
        }

        /// <summary>
        /// Builds the image of twelve 256-byte class blocks in memory, then writes them block by
        /// block to the same addresses Download reads. It stops at the first failed write.
        /// </summary>
        public async Task<bool> Upload()
        {
            model.IsMainWindowBusy = true;
            var activeTimer = await ConnectionTimers.Instance.StopTimers(); // Stop polling and save to restore after method call

            if ((await modbus.SendCommandAsync(Instrument.Serialport, 1140, true, Instrument.Regs.Echo, 5000)).Error != ModbusError.NoError)
            {
                return await Exit(activeTimer);
            }

            ushort[] regs = new ushort[3];
            if (await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 50, 3, regs) != ModbusError.NoError)
            {
                return await Exit(activeTimer);
            }
            int acqAddress = regs[0] * 65536 + regs[1];

            // 8192 bytes is room for 32 blocks of 256, but only the first twelve blocks are sent.
            byte[] dataBuffer = new byte[8192];
            int bytesWritten = 0;

            // Prefills 32 slots of 8 bytes per class block, 12 × 256 = 3072 bytes, writing the
            // slot number 1 to 32 into each slot's first byte.
            for (int i = 0; i < numberOfClasses; i++)
            {
                for (int index = 1; index <= 32; index++)
                {
                    // Copies only the first byte of the int's bytes, which on a little-endian
                    // machine is its low byte.
                    Buffer.BlockCopy(BitConverter.GetBytes(index), 0, dataBuffer, bytesWritten, 1);
                    bytesWritten += 8;
                }
            }

            // Starting at 4 puts each value in the second half of its slot, the same offset
            // Download reads from.
            bytesWritten = 4;
            var pos = 1;

            // GetParameters builds default parameters if none exist yet, so uploading before any
            // download sends zeros.
            var allValues = GetParameters() as List<ObservableCollection<Parameter>>;
            foreach (var param in allValues)
            {
                foreach (var item in param)
                {
                    // The value's four bytes fill the second half of the slot, leaving the slot
                    // number in the first half.
                    Buffer.BlockCopy(BitConverter.GetBytes(item.CurrentIntValue), 0, dataBuffer, bytesWritten, 4);
                    bytesWritten += 8;
                }
                // Jumps to the value half of slot 0 in the next class block. After class 0 this is
                // 260; class 2 starts at 516.
                bytesWritten = 256 * pos + 4;
                pos++;
            }

            byte[] byteArray;
            bytesWritten = 0;

            for (int i = 0; i < numberOfClasses; i++)
            {
                // Block i is bytes 256 * i to 256 * i + 255 of the image.
                byteArray = dataBuffer.Skip(bytesWritten).Take(256).ToArray();

                var res = await modbus.WriteStreamingAsync(Instrument.Serialport, (ushort)((acqAddress + (256 * i)) / 256), byteArray);
                bytesWritten += 256;

                if (res != ModbusError.NoError)
                {
                    Log.ForContext<SetpointsUploadService>().Error("D003 FAILED to confirm writing setpoints");
                    return await Exit(activeTimer);
                }

                OnProgressChangedRequest(i * 100d / 12);
            }

            await ConnectionTimers.Instance.StartTimer(activeTimer);  // Restore previous state
            model.IsMainWindowBusy = false;

            return true;
        }

        /// <summary>
        /// Each class becomes one collapsible group of parameter controls titled with its group
        /// name. The panel is stored for later refreshes.
        /// </summary>
        public void RenderParameters(Panel panel, bool refresh = false)
        {
            this.panel = panel;
            foreach (var group in GetParameters() as List<ObservableCollection<Parameter>>)
            {
                List<UserControl> userControls = new List<UserControl>();
                using (var enumerator = group.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        InstrumentManager.UControls.GenericParameterControl generic = new InstrumentManager.UControls.GenericParameterControl(enumerator.Current);
                        // Input is filtered as it is typed by a static handler and checked again
                        // when focus leaves by the instance handler.
                        generic.Control.AddHandler(UIElement.PreviewTextInputEvent, new TextCompositionEventHandler(ParameterBodyguard.TextBox_PreviewTextInput));
                        generic.Control.AddHandler(UIElement.LostKeyboardFocusEvent, new RoutedEventHandler(parameterBodyguard.TextBox_LostFocus));
                        userControls.Add(generic);
                    }
                }

                CollapsableControlGroup collapsable = new CollapsableControlGroup(userControls, group.First()?.GroupName);
                panel.Children.Add(collapsable);
            }
        }

        /// <summary>
        /// Walks classes in order, with i as the class key and j as the setpoint position, and
        /// scales each raw integer by the parameter's decimals. For example, a raw 1234 with 2
        /// decimals becomes 12.34.
        /// </summary>
        private void UpdateCurrentValues(Dictionary<int, List<int>> readValues)
        {
            int i = 0;
            int j = 0;
            foreach (var group in ((List<ObservableCollection<Parameter>>)GetParameters()))
            {
                using (var enumerator = group.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var item = enumerator.Current;
                        var tmp = new List<int>();
                        // Dictionary keys are class indexes 0 to 11, and list positions are
                        // setpoints 0 to 4. A class missing from the data keeps its values.
                        if (!readValues.TryGetValue(i, out tmp))
                            break;
                        // Each class list must hold at least five entries, or ElementAt throws
                        // ArgumentOutOfRangeException.
                        var value = (double)tmp.ElementAt(j);
                        item.SetCurrentValue(value / Math.Pow(10, item.Decimals), true);
                        j += 1;
                    }
                }
                // j is reset for every class because setpoint positions restart at 0 in each list.
                i += 1;
                j = 0;
            }

            // Without this, the controls already on screen would keep showing their old values.
            ForceRefreshPanel();
        }

        /// <summary>
        /// Only CollapsableControlGroup children are refreshed; before RenderParameters has run,
        /// the method does nothing.
        /// </summary>
        private void ForceRefreshPanel()
        {
            if (panel != null)
            {
                foreach (var child in panel.Children)
                {
                    var collapsable = child as CollapsableControlGroup;
                    if (collapsable != null)
                        collapsable.RefreshEditedValue();
                }
            }
        }

        /// <summary>
        /// The next GetParameters call rebuilds all sixty parameters with default values.
        /// </summary>
        public void ResetParameters()
        {
            Parameters = null;
        }

        /// <summary>
        /// Snapshots the current raw integer values in the same shape Download produces. It returns
        /// an empty dictionary when the parameters have not been built.
        /// </summary>
        public IServiceData GetParametersValue()
        {
            var dict = new Dictionary<int, List<int>>();
            if (Parameters != null)
            {
                foreach (var group in Parameters)
                {
                    var setpoints = new List<int>();
                    foreach (Parameter item in group)
                    {
                        setpoints.Add(item.CurrentIntValue);
                    }
                    // IndexOf finds the group by its position in the list, so the key matches the
                    // class index 0 to 11.
                    dict.Add(Parameters.IndexOf(group), setpoints);
                }
            }

            return new SetpointsData(dict);
        }

        /// <summary>
        /// Same shape as GetParametersValue but with scaled double values, which is the form
        /// Compare accepts.
        /// </summary>
        public object GetParametersValueForCompare()
        {
            Dictionary<int, List<double>> dict = new Dictionary<int, List<double>>();

            foreach (var group in Parameters)
            {
                var setpoints = new List<double>();
                foreach (Parameter item in group)
                {
                    setpoints.Add(item.CurrentValue);
                }
                dict.Add(Parameters.IndexOf(group), setpoints);
            }
            return dict;
        }

        /// <summary>
        /// DefaultVal is 0 for every setpoint built by GetParameters.
        /// </summary>
        public void ResetParametersValueToDefault()
        {
            foreach (var group in GetParameters() as List<ObservableCollection<Parameter>>)
            {
                foreach (var item in group)
                {
                    item.CurrentValue = item.DefaultVal;
                }
            }

            ForceRefreshPanel();
        }

        /// <summary>
        /// Produces a two-column flow table: a bold title row spanning both columns, a bold heading
        /// row the first time each group name appears, and one row per setpoint with its verbose
        /// name and displayed value.
        /// </summary>
        public Table PrintParameters(double fontSize)
        {
            Table table = new Table
            {
                CellSpacing = 0,
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Black
            };
            table.Columns.Add(new TableColumn() { Width = GridLength.Auto });
            table.Columns.Add(new TableColumn());

            TableRow currentRow;
            TableRowGroup currentGroup = new TableRowGroup();
            currentGroup.Rows.Add(new TableRow());
            currentRow = currentGroup.Rows[0];
            table.RowGroups.Add(currentGroup);

            TableCell tableCell = new TableCell(new Paragraph(new Run(Messages.SetPointsTabName)))
            {
                ColumnSpan = 2,
                Padding = new Thickness(5, 3, 5, 3),
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = Brushes.Black,
                FontSize = fontSize + 2,
                FontWeight = FW.Bold,
                Background = Brushes.LightGray
            };

            currentRow.Cells.Add(tableCell);

            var groupNames = new List<string>();

            foreach (var param in GetParameters() as List<ObservableCollection<Parameter>>)
            {
                foreach (Parameter p in param)
                {
                    // groupNames tracks the raw group names, so each heading is printed once even
                    // when a name does not resolve to text.
                    if (!groupNames.Contains(p.GroupName))
                    {
                        string groupName = IMUtilities.ResxOrDefault(p.GroupName, typeof(Groups));
                        groupNames.Add(p.GroupName);

                        // A group whose resource lookup yields empty text gets no heading row, but
                        // its setpoint rows are still printed.
                        if (!String.IsNullOrEmpty(groupName))
                        {
                            currentGroup = new TableRowGroup();
                            currentRow = new TableRow();
                            tableCell = new TableCell(new Paragraph(new Run(groupName)));
                            tableCell.ColumnSpan = 2;
                            tableCell.Padding = new Thickness(5, 3, 5, 3);
                            tableCell.BorderThickness = new Thickness(0, 0, 0, 0.5);
                            tableCell.BorderBrush = Brushes.Black;
                            tableCell.FontSize = fontSize;
                            tableCell.FontWeight = FW.Bold;
                            currentRow.Cells.Add(tableCell);
                            currentGroup.Rows.Add(currentRow);
                            table.RowGroups.Add(currentGroup);
                        }
                    }

                    currentRow = new TableRow();

                    var tableCell2 = new TableCell(new Paragraph(new Run(IMUtilities.GetParameterVerbose(p))))
                    {
                        Padding = new Thickness(25, 2, 5, 2),
                        BorderThickness = new Thickness(0, 0, 0, 0.5),
                        BorderBrush = Brushes.Black
                    };

                    var tableCell3 = new TableCell(new Paragraph(new Run(p.LabelValue)))
                    {
                        Padding = new Thickness(5, 2, 5, 2),
                        BorderThickness = new Thickness(0, 0, 0, 0.5),
                        BorderBrush = Brushes.Black
                    };

                    currentRow.FontSize = fontSize;
                    currentRow.Cells.Add(tableCell2);
                    currentRow.Cells.Add(tableCell3);
                    // Each setpoint row goes into its own row group appended after the heading.
                    currentGroup = new TableRowGroup();
                    currentGroup.Rows.Add(currentRow);
                    table.RowGroups.Add(currentGroup);
                }
            }

            return table;
        }

        /// <summary>
        /// True if at least one setpoint currently holds a value marked as incorrect.
        /// </summary>
        public bool AnyParameterError()
        {
            bool anyError = false;
            if (Parameters != null)
            {
                foreach (var group in Parameters)
                {
                    if (group.Any(p => p.CorrectValue == false))
                    {
                        anyError = true;
                    }
                }
            }

            return anyError;
        }

        public void SetParameterUom(string uom)
        {
            if (Parameters != null)
            {
                foreach (var param in Parameters)
                {
                    foreach (Parameter p in param)
                    {
                        p.UnitOfMeasurement = uom;
                    }
                }
            }
        }

        /// <summary>
        /// A setpoint counts as changed only if its current value differs from the original at its
        /// own precision and the value is marked correct. Invalid edits alone therefore report no
        /// change.
        /// </summary>
        public bool AnyValueChanged()
        {
            bool isDiff = false;
            if (Parameters != null)
            {
                foreach (var group in Parameters)
                {
                    if (group.Any(p => IMUtilities.DoubleEquals(p.CurrentValue, p.OriginalValue, p.Decimals) == false && p.CorrectValue == true))
                    {
                        isDiff = true;
                    }
                }
            }

            return isDiff;
        }

        /// <summary>
        /// Each parameter's SaveParameter runs in turn; nothing happens while the parameters are
        /// unbuilt.
        /// </summary>
        public void SaveParameters()
        {
            if (Parameters != null)
            {
                foreach (var group in Parameters)
                {
                    foreach (Parameter vm in group)
                    {
                        vm.SaveParameter();
                    }
                }
            }
        }

        /// <summary>
        /// Produces one row per setpoint when both inputs are the dictionaries from
        /// GetParametersValueForCompare; otherwise it returns an empty list. Rows follow the first
        /// dictionary's keys, and the second dictionary must contain each of those keys with lists
        /// at least as long, or the lookup throws.
        /// </summary>
        public ObservableCollection<ComparedParameter> Compare(object Conf1, object Conf2)
        {
            var list = new ObservableCollection<ComparedParameter>();
            if (Conf1 != null && Conf2 != null && Conf1 is Dictionary<int, List<double>> && Conf2 is Dictionary<int, List<double>>)
            {
                Dictionary<int, List<double>> d1 = Conf1 as Dictionary<int, List<double>>, d2 = Conf2 as Dictionary<int, List<double>>;
                foreach (var it in d1)
                {
                    for (int i = 0; i < it.Value.Count; i++)
                    {
                        ComparedParameter param = new ComparedParameter
                        {
                            TabName = Messages.tab_SetPoints,
                            GroupName = string.Format(Messages.ClassName, it.Key + 1),
                            ParameterName = string.Format(Messages.SetPointParaName, i + 1),
                            Value1 = it.Value.ElementAt(i),
                            Display1 = it.Value.ElementAt(i).ToString(),
                            Value2 = d2[it.Key].ElementAt(i),
                            Display2 = d2[it.Key].ElementAt(i).ToString()
                        };

                        list.Add(param);
                    }
                }
            }
            return list;
        }

        public void PopulateServicePanel(StackPanel servicePanel)
        {
        }


        #region PROGRESS Events

        public event EO ProgressChangedRequest;

        /// <summary>
        /// Raised after each class block with a percentage. The arguments travel as
        /// ProgressEventArgs through a plain EventHandler, so subscribers must cast them.
        /// </summary>
        public void OnProgressChangedRequest(double value)
        {
            ProgressChangedRequest?.Invoke(this, new ProgressEventArgs(value));
        }

        public event EO MinorProgressChangedRequest;

        public void OnMinorProgressChangedRequest(double val)
        {
            MinorProgressChangedRequest?.Invoke(this, new ProgressEventArgs(val));
        }
        #endregion
    }
}
