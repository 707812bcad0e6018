/*
 * Edits, prints and transfers an instrument printer's four header lines and three footer lines
 * over Modbus. The text is held in two parallel seven-slot stores: printerRows, a list of strings,
 * and rowsTextBoxes, the editors built by RenderParameters. UpdateInternalValues copies the
 * editors into the list, and UpdateCurrentValues copies the list into the editors. Download and
 * Upload each stop the connection timers, send a command, read a 32-bit address from registers,
 * and then read the 256-byte block at that address divided by 256, where each line takes 24
 * Latin-1 bytes. Upload writes the block back with the edited lines patched in.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Services.Data;
using InstrumentManager.UControls;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace InstrumentManager.Services
{
    /// <summary>
    /// In printerRows, rowsTextBoxes and the device block alike, slots 0 to 3 hold header lines and
    /// slots 4 to 6 hold footer lines.
    /// </summary>
    internal class PrinterHeaderService : ICustomUploadInterface, ICustomTabParameters
    {
        /// <summary>
        /// Shared application singleton that supplies the opened instrument, the busy flag and the
        /// real-time sync refresh.
        /// </summary>
        readonly ApplicationModel model = ApplicationModel.Instance;
        readonly ModbusHelper modbus = new ModbusHelper();
        /// <summary>
        /// Width in bytes of one line slot in the device block, so seven slots occupy bytes 0 to
        /// 167 of the 256-byte block.
        /// </summary>
        private const int MAX_HEADER_COLUMNS = 24;
        private const int MAX_FOOTER_COLUMNS = 24;
        private const int HEADERS_COUNT = 4;
        private const int FOOTERS_COUNT = 3;

        /// <summary>
        /// Working copy of the seven lines. GetParameters creates it lazily, Download or
        /// SetParametersValue replace it, and UpdateInternalValues overwrites it slot by slot from
        /// the editors.
        /// </summary>
        private List<string> printerRows;
        /// <summary>
        /// Editors created by RenderParameters in slot order. The field stays null until the first
        /// render.
        /// </summary>
        private List<TextBox> rowsTextBoxes;
        /// <summary>
        /// Set only when the last Download decoded the whole block, and it gates
        /// SetParametersValue(null).
        /// </summary>
        private bool downloadSuccessful;
        public bool AutoUpload { get => true; }
        public bool AutoDownload { get => true; }

        private Instrument instrument;
        /// <summary>
        /// Falls back to the application's opened instrument while no instrument has been assigned.
        /// </summary>
        public Instrument Instrument { get => instrument is object ? instrument : model.OpenedInstrument; set => instrument = value; }

        public bool AnyParameterError()
        {
            return false;
        }

        /// <summary>
        /// Compares each editor with the printerRows slot of the same index and stops at the first
        /// difference. UpdateInternalValues copies the editors into printerRows, so after
        /// GetParametersValue, PrintParameters or Upload this returns false until the text is
        /// edited again.
        /// </summary>
        public bool AnyValueChanged()
        {
            if (rowsTextBoxes == null)
            {
                return false;
            }

            var index = 0;
            bool res = false;

            foreach (var item in rowsTextBoxes)
            {
                if (!item.Text.Equals(printerRows[index]))
                {
                    res = true;
                    break;
                }
                index++;
            }
            return res;
        }

        /// <summary>
        /// Writes the seven stored lines (HEADERS_COUNT + 3) back into the editors, which discards
        /// any unsynced typing. It needs RenderParameters to have run first.
        /// </summary>
        public void SaveParameters()
        {
            for (int i = 0; i < HEADERS_COUNT + 3; i++)
            {
                rowsTextBoxes[i].Text = printerRows[i];
            }
        }


        public System.Collections.ObjectModel.ObservableCollection<ComparedParameter> Compare(object Conf1, object Conf2)
        {
            System.Collections.ObjectModel.ObservableCollection<InstrumentManager.Models.ComparedParameter> comparedParameters = new System.Collections.ObjectModel.ObservableCollection<ComparedParameter>();
            // Missing or non-dictionary configurations yield an empty list instead of an
            // exception.
            if (Conf1 is null || Conf2 is null)
            {
                return comparedParameters;
            }
            if (!(Conf1 is System.Collections.Generic.Dictionary<string, string>) || !(Conf2 is System.Collections.Generic.Dictionary<string, string>))
            {
                return comparedParameters;
            }
            System.Collections.Generic.Dictionary<string, string> dictConf1 = Conf1 as System.Collections.Generic.Dictionary<string, string>;
            System.Collections.Generic.Dictionary<string, string> dictConf2 = Conf2 as System.Collections.Generic.Dictionary<string, string>;
            int parametersProgressiveNumber = 1;

            // Keys of the first dictionary drive the loop, so each of them must also exist in the
            // second, or the indexer throws KeyNotFoundException.
            foreach (var pair in dictConf1)
            {
                // GroupName drops the last two characters of the key, which are the
                // space-and-digit or underscore-and-digit suffix built by
                // GetParametersValueForCompare. Values are compared through string hash codes,
                // while the text itself is what gets displayed.
                comparedParameters.Add(new ComparedParameter()
                {
                    TabName = InstrumentManager.Properties.Messages.tab_Printer,
                    GroupName = pair.Key.Substring(0, pair.Key.Length - 2),
                    ParameterName = pair.Key,
                    Value1 = pair.Value.GetHashCode(),
                    Display1 = pair.Value,
                    Value2 = dictConf2[pair.Key].GetHashCode(),
                    Display2 = dictConf2[pair.Key]
                });
                parametersProgressiveNumber++;
            }

            return comparedParameters;
        }

        public object GetParameters()
        {
            // Lazily creates seven empty lines. The same list instance is returned and later
            // changed in place, so callers see later edits.
            if (printerRows == null)
            {
                printerRows = new List<string> { };
                for (int i = 0; i < HEADERS_COUNT + FOOTERS_COUNT; i++)
                {
                    printerRows.Add("");
                }
            }
            return printerRows;
        }

        public IServiceData GetParametersValue()
        {
            // Pulls the editors into printerRows first so the result includes unsynced typing. The
            // PrinterData receives the same list reference.
            UpdateInternalValues();
            return new PrinterData() { PrinterHeadersFooters = printerRows };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetParametersValueForCompare()
        {
            Dictionary<string, string> res = new Dictionary<string, string>();

            if (printerRows == null)
            {
                GetParameters();
            }

            // Header keys end in a space and a 1-based number, and footer keys in an underscore
            // and a number. Compare relies on that suffix being exactly two characters, which
            // holds while both counts stay below 10.
            for (int i = 0; i < HEADERS_COUNT; i++)
            {
                res.Add($"{Properties.Groups.header} {i + 1}", printerRows[i]);
            }

            for (int i = 1; i <= FOOTERS_COUNT; i++)
            {
                // i runs from 1 to 3, so i + 3 selects slots 4 to 6.
                res.Add($"{Properties.Groups.footer}_{i}", printerRows[i + 3]);
            }


            return res;
        }


        public event System.EventHandler MinorProgressChangedRequest;

        public void OnMinorProgressChangedRequest(double val)
        {
            MinorProgressChangedRequest?.Invoke(this, new ProgressEventArgs(val));
        }

        public event System.EventHandler ProgressChangedRequest;

        public void OnProgressChangedRequest(double value)
        {
            ProgressChangedRequest?.Invoke(this, new ProgressEventArgs(value));
        }

        public System.Windows.Documents.Table PrintParameters(double fontSize)
        {
            // Syncs printerRows from the editors. The value cells below still read the editors
            // directly, so RenderParameters must have run before printing.
            UpdateInternalValues();

            var gridTable = new System.Windows.Documents.Table()
            {
                CellSpacing = 0,
                BorderThickness = new System.Windows.Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.Black
            };
            gridTable.Columns.Add(new TableColumn() { Width = GridLength.Auto });
            gridTable.Columns.Add(new TableColumn());

            var row = new TableRow();
            // The title row spans both columns, on a grey background, two points larger than the
            // body text.
            row.Cells.Add(new TableCell(new Paragraph(new System.Windows.Documents.Run(Properties.Messages.tab_Printer)))
            {
                ColumnSpan = 2,
                Padding = new System.Windows.Thickness(5, 3, 5, 3),
                BorderThickness = new System.Windows.Thickness(0, 0, 0, 0.5),
                BorderBrush = System.Windows.Media.Brushes.Black,
                FontSize = fontSize + 2,
                FontWeight = System.Windows.FontWeights.Bold,
                Background = System.Windows.Media.Brushes.LightGray
            });

            var headersGroup = new TableRowGroup();
            headersGroup.Rows.Add(row);
            gridTable.RowGroups.Add(headersGroup);

            PrintGroup(fontSize, gridTable, Properties.Groups.header);

            // index continues from the header loop into the footer loop, covering slots 0 to 6,
            // while progressiveNumber restarts so the footer lines are labelled 1 to 3.
            int progressiveNumber = 1;
            int index = 0;
            for (; index < 4; index++)
            {
                PrintParameterValue(index, progressiveNumber, $"{Properties.Messages.Riga}", fontSize, gridTable);
                progressiveNumber++;
            }

            PrintGroup(fontSize, gridTable, Properties.Groups.footer);
            progressiveNumber = 1;
            for (; index < 7; index++)
            {
                PrintParameterValue(index, progressiveNumber, $"{Properties.Messages.Riga}", fontSize, gridTable);
                progressiveNumber++;
            }

            return gridTable;
        }

        /// <summary>
        /// Adds a bold full-width row naming a group. Every row gets its own TableRowGroup, so
        /// groups and lines appear in the order the calls are made.
        /// </summary>
        private static void PrintGroup(double fontSize, Table table, string groupVerboseName)
        {
            var row = new TableRow();
            var cells = row.Cells;
            var cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(groupVerboseName)))
            {
                ColumnSpan = 2,
                Padding = new System.Windows.Thickness(5, 3, 5, 3),
                BorderThickness = new System.Windows.Thickness(0, 0, 0, 0.5),
                BorderBrush = System.Windows.Media.Brushes.Black,
                FontSize = fontSize,
                FontWeight = System.Windows.FontWeights.Bold
            };
            cells.Add(cell);

            var headersGroup = new TableRowGroup();
            headersGroup.Rows.Add(row);
            table.RowGroups.Add(headersGroup);
        }

        /// <summary>
        /// Adds one two-column row: the label with its 1-based number, indented by 25, next to the
        /// current text of editor elementIndex.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrintParameterValue(int elementIndex, int rowNumber, string parameterName, double fontSize, Table table)
        {
            var cell1 = new TableCell(new Paragraph(new System.Windows.Documents.Run($"{parameterName} {rowNumber}")))
            {
                Padding = new System.Windows.Thickness(25, 2, 5, 2),
                BorderThickness = new System.Windows.Thickness(0, 0, 0, 0.5),
                BorderBrush = System.Windows.Media.Brushes.Black,

            };
            var cell2 = new TableCell(new Paragraph(new System.Windows.Documents.Run($"{rowsTextBoxes[elementIndex].Text}")))
            {
                Padding = new System.Windows.Thickness(5, 2, 5, 2),
                BorderThickness = new System.Windows.Thickness(0, 0, 0, 0.5),
                BorderBrush = System.Windows.Media.Brushes.Black,
            };

            TableRow row = new TableRow()
            {
                FontSize = fontSize,
            };
            row.Cells.Add(cell1);
            row.Cells.Add(cell2);

            TableRowGroup group = new TableRowGroup();
            group.Rows.Add(row);

            table.RowGroups.Add(group);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenderParameters(Panel panel, bool refresh = false)
        {
            {
                // Ensures seven slots exist before the editors read printerRows[r].
                if (printerRows == null)
                {
                    GetParameters();
                }

                GroupBannerControl printerGroup = new GroupBannerControl
                {
                    GroupName = Properties.Messages.tab_Printer,
                };
                panel.Children.Add(printerGroup);

                // Each render replaces the previous editors, so later reads and writes reach only
                // the most recently rendered text boxes.
                rowsTextBoxes = new List<TextBox>();
                GroupBannerControl headerGroup = new GroupBannerControl
                {
                    GroupName = Properties.Groups.header,
                };
                panel.Children.Add(headerGroup);

                for (int r = 0; r < 4; r++)
                {
                    StackPanel panelDock = new StackPanel()
                    {
                        Orientation = Orientation.Horizontal
                    };
                    Label label = new Label()
                    {
                        Content = $"{Properties.Messages.Riga} {r + 1}:"
                    };

                    panelDock.Children.Add(label);
                    // MaxLength 23 keeps typed lines one character short of the 24-byte slot, so
                    // Upload's padding leaves at least one trailing space. Text assigned in code
                    // is not limited by MaxLength.
                    TextBox textBox = new TextBox
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        MinWidth = 200,
                        MaxLength = 23,
                    };
                    // Leaving an editor calls the model's RefreshRealTimeSyncExpired, as
                    // ResetParametersValueToDefault also does.
                    textBox.LostKeyboardFocus += HeaderTextBox_LostKeyboardFocus;
                    textBox.Text = printerRows[r];
                    rowsTextBoxes.Add(textBox);
                    panelDock.Children.Add(textBox);

                    headerGroup.Grid.Children.Add(panelDock);
                }

                GroupBannerControl paperRollGroup = new GroupBannerControl()
                {
                    GroupName = Properties.Groups.footer,
                };
                panel.Children.Add(paperRollGroup);

                // Footer editors fill slots 4 to 6, and r - 3 labels them 1 to 3.
                for (int r = 4; r < 7; r++)
                {
                    StackPanel panelDock = new StackPanel()
                    {
                        Orientation = Orientation.Horizontal
                    };
                    Label label = new Label()
                    {
                        Content = $"{Properties.Messages.Riga} {r - 3}:"
                    };

                    panelDock.Children.Add(label);

                    TextBox textBox = new TextBox
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        MinWidth = 200,
                        MaxLength = 23
                    };
                    textBox.LostKeyboardFocus += HeaderTextBox_LostKeyboardFocus;
                    textBox.Text = printerRows[r];
                    rowsTextBoxes.Add(textBox);
                    panelDock.Children.Add(textBox);

                    paperRollGroup.Grid.Children.Add(panelDock);
                }
            }
        }

        private void HeaderTextBox_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            model.RefreshRealTimeSyncExpired();
        }

        public void ResetParameters()
        {
            // Dropping the list makes the next GetParameters or RenderParameters call start from
            // seven empty lines.
            printerRows = null;
        }

        public void ResetParametersValueToDefault()
        {
            // Blanks only the editors. printerRows keeps its old lines until UpdateInternalValues
            // runs, so AnyValueChanged reports the difference.
            for (int i = 0; i < HEADERS_COUNT + FOOTERS_COUNT; i++)
            {
                rowsTextBoxes[i].Text = "";
            }
            model.RefreshRealTimeSyncExpired();
        }

        public void SetParametersValue(IServiceData data = null)
        {
            List<string> rowsData;
            // With no data, the stored lines are reapplied to the editors, but only after a
            // successful Download. Data of any type other than PrinterData is ignored.
            if (data == null)
            {
                rowsData = printerRows;
                if (!downloadSuccessful)
                {
                    return;
                }
            }
            else
            {
                PrinterData pd = data as PrinterData;
                if (pd != null)
                {
                    rowsData = pd.PrinterHeadersFooters;
                }
                else
                {
                    return;
                }
            }

            UpdateCurrentValues(rowsData);
        }

        public void SetParameterUom(string uom)
        {

        }

        /// <summary>
        /// Adopts the given list itself as printerRows, then fills the editors by position. The
        /// list must not hold more entries than there are editors.
        /// </summary>
        private void UpdateCurrentValues(List<string> printerRows)
        {
            this.printerRows = printerRows;
            if (rowsTextBoxes == null)
            {
                return;
            }

            {
                int index = 0;
                foreach (var item in printerRows)
                {
                    rowsTextBoxes[index].Text = item;
                    index++;
                }
            }
        }

        /// <summary>
        /// Copies each editor's text into the slot of the same index, so printerRows must exist
        /// with at least as many slots as there are editors.
        /// </summary>
        private void UpdateInternalValues()
        {
            if (rowsTextBoxes == null)
            {
                return;
            }
            int index = 0;
            foreach (var item in rowsTextBoxes)
            {
                printerRows[index] = item.Text;
                index++;
            }
        }


        /// <summary>
        /// Shared failure path: it clears the busy flag, restarts the timer that was stopped, and
        /// returns false so Download and Upload report failure.
        /// </summary>
        private async Task<bool> Exit(InstrumentManager.Ext.ConnectionTimers.Timers activeTimer)
        {
            bool ret = false;

            model.IsMainWindowBusy = false;

            await ConnectionTimers.Instance.StartTimer(activeTimer);

            return ret;
        }

        public async Task<bool> Download(bool isInit = false)
        {
            // Cleared first, so a failed attempt also blocks SetParametersValue(null).
            downloadSuccessful = false;

            // Timers stay stopped for the whole transfer, and the returned timer is restarted on
            // every return path, through Exit or directly.
            var activeTimer = await ConnectionTimers.Instance.StopTimers();
            model.IsMainWindowBusy = true;

            var result = await modbus.SendCommandAsync(Instrument.Serialport, 1126, true, Instrument.Regs.Echo, 5000, 50);
            if (result.Error != 0)
            {
                return await Exit(activeTimer);
            }

            var receivedData = new ushort[3];
            // Reads three registers from 0x32, of which only the first two are used, combined high
            // word first into a 32-bit address. For example, 0x0001 and 0x0200 give 65536 + 512 =
            // 66048.
            var error = await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 0x32, 3, receivedData, 0);
            if (error != 0)
            {
                Log.ForContext<PrinterHeaderService>().Error(Properties.Messages.log_ErrorReadingRegisters);
                return await Exit(activeTimer);
            }

            int address = (receivedData[0] << 16) + receivedData[1];

            // Code page 28591 is ISO-8859-1, which maps each character to a single byte, so a
            // 24-character line fills exactly one 24-byte slot.
            var encoder = Encoding.GetEncoding(28591);
            List<string> rows = new List<string>();
            byte[] buffer = new byte[256];
            // The block number is the address divided by 256 and cast to ushort, so 66048 / 256 =
            // 258. Any remainder is dropped.
            error = await modbus.ReadStreamingAsync(Instrument.Serialport, (ushort)(address / 256), buffer);
            if (error != 0)
            {
                return await Exit(activeTimer);
            }
            int i = 0;
            // Line k is read from bytes k * 24 to k * 24 + 23 (offsets 0, 24, …, 144) and trimmed,
            // so Upload's padding spaces disappear. A decoding exception leaves that line empty.
            for (; i < 4; i++)
            {
                try
                {
                    rows.Add(encoder.GetString(buffer, i * 24, 24).Trim());
                }
                catch (Exception)
                {
                    rows.Add("");
                }
            }
            int j = 4;
            for (; j < 7; j++)
            {
                try
                {
                    rows.Add(encoder.GetString(buffer, j * 24, 24).Trim());
                }
                catch (Exception)
                {
                    rows.Add("");
                }
            }

            model.IsMainWindowBusy = false;
            downloadSuccessful = true;
            printerRows = rows;
            {
                // During initialisation the lines are only stored, not pushed into the editors.
                if (!isInit)
                    UpdateCurrentValues(rows);
            }

            await ConnectionTimers.Instance.StartTimer(activeTimer);
            return true;
        }

        public async Task<bool> Upload()
        {
            // Takes the current editor text into printerRows before encoding it.
            UpdateInternalValues();

            var activeTimer = await ConnectionTimers.Instance.StopTimers();
            model.IsMainWindowBusy = true;

            var result = await modbus.SendCommandAsync(Instrument.Serialport, 1126, true, Instrument.Regs.Echo, 5000, 50);
            if (result.Error != 0)
            {
                return await Exit(activeTimer);
            }

            var receivedData = new ushort[3];
            var error = await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 0x32, 3, receivedData, 0);
            if (error != 0)
            {
                Log.ForContext<FormulasUploadService>().Error(Properties.Messages.log_ErrorWritingRegisters);
                return await Exit(activeTimer);
            }
            int address = (receivedData[0] << 16) + receivedData[1];

            byte[] data = new byte[256];
            // The block is read before writing, so bytes 168 to 255, beyond the seven slots, are
            // sent back unchanged.
            error = await modbus.ReadStreamingAsync(Instrument.Serialport, (ushort)(address / 256), data);
            if (error != 0)
            {
                return await Exit(activeTimer);
            }
            var encoder = Encoding.GetEncoding(28591);

            if (error == 0)
            {
                for (int i = 0; i < HEADERS_COUNT; i++)
                {
                    string param = printerRows[i];
                    // Padding to 24 and then copying exactly 24 bytes space-fills short lines and
                    // truncates longer ones. For example, "ABC" becomes "ABC" plus 21 spaces at
                    // bytes 0 to 23. If encoding throws, the slot is filled with spaces.
                    param = param.PadRight(MAX_HEADER_COLUMNS, ' ');
                    byte[] buffer;
                    try
                    {
                        buffer = encoder.GetBytes(param);
                    }
                    catch (Exception)
                    {
                        buffer = new byte[MAX_HEADER_COLUMNS];
                        for (int j = 0; j < MAX_HEADER_COLUMNS; j++)
                        {
                            buffer[j] = (byte)' ';
                        }
                    }
                    Array.Copy(buffer, 0, data, i * MAX_HEADER_COLUMNS, MAX_HEADER_COLUMNS);
                }

                // Footer lines continue at slot 4, so their bytes start at offset 96.
                for (int i = 4; i < HEADERS_COUNT + FOOTERS_COUNT; i++)
                {
                    string param = printerRows[i];
                    param = param.PadRight(MAX_HEADER_COLUMNS, ' ');
                    byte[] buffer;
                    try
                    {
                        buffer = encoder.GetBytes(param);
                    }
                    catch (Exception)
                    {
                        buffer = new byte[MAX_HEADER_COLUMNS];
                        for (int j = 0; j < MAX_HEADER_COLUMNS; j++)
                        {
                            buffer[j] = (byte)' ';
                        }
                    }
                    Array.Copy(buffer, 0, data, i * MAX_HEADER_COLUMNS, MAX_HEADER_COLUMNS);
                }
            }

            // Writes the whole 256-byte block back to the block number it was read from.
            error = await modbus.WriteStreamingAsync(Instrument.Serialport, (ushort)(address / 256), data);
            if (error != 0)
            {
                return await Exit(activeTimer);
            }

            // On success the timer is restarted before the busy flag is cleared, the reverse of
            // Download's order.
            await ConnectionTimers.Instance.StartTimer(activeTimer);
            model.IsMainWindowBusy = false;
            return true;
        }

        public void PopulateServicePanel(StackPanel servicePanel)
        {

        }
    }
}
