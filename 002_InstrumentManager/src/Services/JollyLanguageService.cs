/*
 * Manages the translated LCD message texts of an instrument. It loads the message list from the
 * database, shows it in an editable grid with a charset selector and an on-screen character
 * keyboard, and reads or writes the texts and the charset over Modbus. Download and Upload both
 * pause the connection timers, send command 1128 to read the device's charset registers and
 * command 1144 to locate the message area. They then move that area in 256-byte blocks, with each
 * message held in a fixed 17-byte slot in list order. The messages list, ActiveCharset and the
 * ReadValues snapshot are shared by all members, and GetParameters or RenderParameters must run
 * before members that iterate messages without loading it.
 */
#pragma warning disable CS0618 // Type or member is obsolete

using InstrumentManager.Context;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using InstrumentManager.Services.Data;
using InstrumentManager.UControls;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Label = System.Windows.Controls.Label;
using ModbusError = InstrumentManager.Models.Constants.Collections.ModbusError;

namespace InstrumentManager.Services
{
    internal partial class JollyLanguageService : ICustomUploadInterface, ICustomTabParameters
    {
        /// <summary>
        /// Cached message rows, one per database LCD message ordered by Id; null until
        /// GetParameters loads them, and set back to null by ResetParameters.
        /// </summary>
        private List<JollyMessage> messages;
        /// <summary>
        /// Snapshot of message texts keyed by message Id, taken at the last download, upload, load
        /// or save; CheckForManualChanges compares the grid against it to drive the edited icon.
        /// </summary>
        private Dictionary<int, string> ReadValues = new Dictionary<int, string>();

        private readonly ApplicationModel model = ApplicationModel.Instance;
        private readonly ModbusHelper modbus = new ModbusHelper();
        private Popup keyboardPopUp;
        private DataGrid grid;
        /// <summary>
        /// Charset whose encoding turns message text into device bytes; set from the device id in
        /// Download, from the combo box in RenderParameters and EditCharsetButton_Click, and from
        /// saved data in UpdateCurrentValues.
        /// </summary>
        private Charsets ActiveCharset;
        private ComboBox encodingCtrl;
        private VectorIcon editedIcon;
        private VectorIcon downloadIcon;
        /// <summary>
        /// True while the charset combo box is unlocked for editing; toggled at the end of each
        /// EditCharsetButton_Click that is not cancelled.
        /// </summary>
        private bool EditingCharset = false;
        /// <summary>
        /// Set only after a complete Download; SetParametersValue without data applies ReadValues
        /// only when this is true.
        /// </summary>
        private bool downloadSuccessful;
        private DateTime? DownloadDateTime;
        private DateTime? UploadDateTime;
        private Instrument instrument;

        /// <summary>
        /// Database id of the charset used when the id reported by the device has no row in the
        /// Charsets table.
        /// </summary>
        private const int DB_ID_WESTERN_EUROPE_CHARSET = 1;
        /// <summary>
        /// Code page passed to Encoding.GetEncoding in Download when no ActiveCharset is available.
        /// </summary>
        private const int WESTERN_EUROPE_ENCODING = 28591;

        public bool AutoUpload => false;

        public bool AutoDownload => false;

        /// <summary>
        /// Returns the explicitly assigned instrument if there is one, otherwise whatever
        /// instrument the application model has open at the time of the call.
        /// </summary>
        public Instrument Instrument
        {
            get
            {
                if (instrument != null) return instrument;
                else return model.OpenedInstrument;
            }
            set => instrument = value;
        }

        public event EventHandler MinorProgressChangedRequest;

        /// <summary>
        /// Raises MinorProgressChangedRequest with the value wrapped in ProgressEventArgs; nothing
        /// happens if no handler is attached.
        /// </summary>
        public void OnMinorProgressChangedRequest(double val)
        {
            MinorProgressChangedRequest?.Invoke(this, new ProgressEventArgs(val));
        }

        public event EventHandler ProgressChangedRequest;

        /// <summary>
        /// Raises ProgressChangedRequest; Download and Upload call it with percentages from 0 to
        /// 100.
        /// </summary>
        public void OnProgressChangedRequest(double value)
        {
            ProgressChangedRequest?.Invoke(this, new ProgressEventArgs(value));
        }

        public bool AnyParameterError() => false;

        public bool AnyValueChanged() => false;

        public void SaveParameters() { }

        /// <summary>
        /// Returns true as soon as any message with an entry in ReadValues has a UserMessage
        /// different from that entry; messages without an entry are skipped, and a null list or
        /// snapshot counts as unchanged.
        /// </summary>
        private bool CheckForManualChanges()
        {
            if (ReadValues == null) return false;
            if (messages == null) return false;

            var anyChange = false;
            foreach (var m in messages)
            {
                // Ids missing from the snapshot cannot be compared, so they never count as edits.
                if (!ReadValues.TryGetValue((int)m.Message.Id, out var currentValue)) continue;
                if (currentValue.Equals(m.UserMessage)) continue;

                anyChange = true;
            }

            return anyChange;
        }

        /// <summary>
        /// Builds one ComparedParameter per entry of the first dictionary, after the user confirms
        /// the comparison in a dialog. Both arguments must be Dictionary&lt;int, string&gt;;
        /// otherwise, or on a null argument or a declined dialog, the empty list is returned. Every
        /// key of the first dictionary is looked up in the second and in messages, so both must
        /// contain it.
        /// </summary>
        public ObservableCollection<ComparedParameter> Compare(object Conf1, object Conf2)
        {
            var retList = new ObservableCollection<ComparedParameter>();

            if (Conf1 == null) return retList;
            if (Conf2 == null) return retList;

            if (!(Conf1 is Dictionary<int, string>)) return retList;
            if (!(Conf2 is Dictionary<int, string>)) return retList;

            if (IMUtilities.ShowMessage(Messages.JollyLanguageCompareMessage, Messages.Compare, Messages.Yes, Messages.No, null) != MessageBoxResult.Yes) return retList;

            var reg1 = Conf1 as Dictionary<int, string>;
            var reg2 = Conf2 as Dictionary<int, string>;

            foreach (var value in reg1)
            {
                // Value1 and Value2 are string hash codes, so equal texts give equal values; the
                // readable texts go into Display1 and Display2.
                var newCompare = new ComparedParameter
                {
                    TabName = Messages.tab_JollyLanguage,
                    GroupName = Groups.Messages,
                    ParameterName = messages.First(m => m.Message.Id == value.Key).Message.English,
                    Value1 = value.Value.GetHashCode(),
                    Display1 = value.Value,

                    Value2 = reg2[value.Key].GetHashCode(),
                    Display2 = reg2[value.Key]
                };
                retList.Add(newCompare);
            }
            return retList;
        }

        /// <summary>
        /// Reads every message text and the device charset. On any Modbus failure Exit restarts the
        /// timers, clears the busy flag and returns false, leaving ReadValues and
        /// downloadSuccessful as they were before the call started (downloadSuccessful already
        /// reset to false).
        /// </summary>
        public async Task<bool> Download(bool isInit = false)
        {
            downloadSuccessful = false;
            var readValues = new Dictionary<int, string>();

            model.IsMainWindowBusy = true;
            // Connection timers are stopped for the whole exchange and the returned handle is
            // needed to restart the same ones later.
            var activeTimer = await ConnectionTimers.Instance.StopTimers();

            // Command 1128 must succeed before registers 50 to 53 are read, as the same registers
            // are read again after command 1144 with a different meaning.
            var commandResult = await modbus.SendCommandAsync(Instrument.Serialport, 1128, true, Instrument.Regs.Echo, 5000, 50);
            if (commandResult.Error != ModbusError.Success)
            {
                return await Exit(activeTimer);
            }

            var activeCharsetInt = new ushort[4];
            var readCharsetReg = await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 50, 4, activeCharsetInt);
            if (readCharsetReg != ModbusError.Success)
            {
                return await Exit(activeTimer);
            }

            // The fourth register holds the charset id; Upload also uses the first two as a block
            // address and the third as a block count.
            int deviceCharsetId = activeCharsetInt[3];

            using (var context = new IContext())
            {
                // The database is queried only when the device's charset differs from the cached
                // one; an unknown id falls back to the Western Europe row.
                if (ActiveCharset == null || ActiveCharset.Id != deviceCharsetId)
                {
                    var charset = context.Charsets.FirstOrDefault(x => x.Id == deviceCharsetId);
                    if (charset == null)
                        ActiveCharset = context.Charsets.FirstOrDefault(x => x.Id == DB_ID_WESTERN_EUROPE_CHARSET);
                    else
                        ActiveCharset = charset;

                    // The combo box exists only after RenderParameters, so the UI is synchronised
                    // only in that case, and CreatePopupKeyboard runs again to match the new
                    // charset.
                    if (encodingCtrl != null)
                    {
                        encodingCtrl.SelectedValue = ActiveCharset;
                        CreatePopupKeyboard();
                    }
                }
            }

            commandResult = await modbus.SendCommandAsync(Instrument.Serialport, 1144, true, Instrument.Regs.Echo, 5000, 50);
            if (commandResult.Error != ModbusError.Success)
            {
                return await Exit(activeTimer);
            }

            var messageArea = new ushort[3];
            var readResult = await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 50, 3, messageArea);
            if (readResult != ModbusError.Success)
            {
                return await Exit(activeTimer);
            }

            // The area address is a 32-bit value split across two registers, high word first; for
            // example registers 1 and 0x0200 give 0x10200.
            var messagesAddress = (messageArea[0] << 16) + messageArea[1];
            int messagesLength = messageArea[2];
            var response = new byte[256];
            var deviceBytes = new List<byte>();
            var encoding = ActiveCharset != null
                ? Encoding.GetEncoding((int)ActiveCharset.EncodingCode)
                : Encoding.GetEncoding(WESTERN_EUROPE_ENCODING);

            // Reads messagesLength / 256 + 1 blocks, so a length of 600 reads blocks 0, 1 and 2
            // (768 bytes); the block index passed to ReadStreamingAsync is the byte address
            // divided by 256.
            for (var repeat = 0; repeat <= messagesLength / 256; repeat++)
            {
                var streamResult = await modbus.ReadStreamingAsync(Instrument.Serialport, (ushort)((messagesAddress + 256 * repeat) / 256), response);
                // Progress goes from 0 to 99 across the blocks; with three blocks it reports 0, 49
                // and 99, and Math.Max avoids dividing by zero when fewer than 256 bytes are read.
                OnProgressChangedRequest(repeat * 99 / Math.Max(1, messagesLength / 256));

                if (streamResult != ModbusError.Success)
                    return await Exit(activeTimer);
                // The same 256-byte buffer is reused for each read and its contents are copied
                // into deviceBytes before the next read.
                deviceBytes.AddRange(response);
            }

            // ------ Build results -----------
            var startPos = 0;
            // GetParameters keeps the cached list if there is one, so messages are matched to
            // slots by list order: message i takes bytes 17*i to 17*i+16, and trailing NUL padding
            // is trimmed.
            foreach (var message in GetParameters() as List<JollyMessage>)
            {
                message.UserMessage = encoding.GetString(deviceBytes.Skip(startPos).Take(17).ToArray()).Trim('\0');
                readValues.Add((int)message.Message.Id, message.UserMessage);
                startPos += 17;
            }

            // The new snapshot replaces ReadValues only after every slot is decoded, so edit
            // detection compares against the device contents.
            ReadValues = readValues;
            OnProgressChangedRequest(100);

            await ConnectionTimers.Instance.StartTimer(activeTimer);
            downloadSuccessful = true;

            if (downloadIcon != null)
                downloadIcon.Visibility = Visibility.Visible;
            // Clearing the upload time lets UpdateDownloadIcon show the download time in the
            // tooltip.
            UploadDateTime = null;
            DownloadDateTime = DateTime.Now;
            UpdateDownloadIcon();
            UpdateEditIcon();

            model.IsMainWindowBusy = false;

            return true;
        }

        /// <summary>
        /// Shared failure path: restarts the timers stopped at the start of the exchange, clears
        /// the busy flag and yields false for the caller to return.
        /// </summary>
        private async Task<bool> Exit(ConnectionTimers.Timers activeTimer)
        {
            await ConnectionTimers.Instance.StartTimer(activeTimer);
            model.IsMainWindowBusy = false;
            return false;
        }

        /// <summary>
        /// Loads the message list from the database once, with each UserMessage starting as the
        /// English text, and rebuilds ReadValues from the current texts on every call.
        /// </summary>
        public object GetParameters()
        {
            if (messages == null)
                using (var context = new IContext())
                    messages = context.Lcdmessages.OrderBy(m => m.Id).Select(m => new JollyMessage
                    {
                        Message = m,
                        UserMessage = m.English
                    }).ToList();

            ReadValues = new Dictionary<int, string>();
            foreach (var message in messages)
            {
                ReadValues.Add((int)message.Message.Id, message.UserMessage);
            }

            return messages;
        }

        /// <summary>
        /// Produces the data to save: the active charset id and only those messages whose text is
        /// non-empty and differs from the English default. ReadValues is reset to all current
        /// texts, so the edited icon is hidden afterwards. ActiveCharset must be set.
        /// </summary>
        public IServiceData GetParametersValue()
        {
            ReadValues.Clear();
            var paramDictionnary = new Dictionary<int, string>();
            if (messages != null)
            {
                foreach (var message in messages.Where(m => !string.IsNullOrEmpty(m.UserMessage) && !m.UserMessage.Equals(m.Message.English)))
                {
                    paramDictionnary.Add((int)message.Message.Id, message.UserMessage);
                }

                foreach (var message in messages)
                {
                    ReadValues.Add((int)message.Message.Id, message.UserMessage);
                }
            }

            UpdateEditIcon();

            return new JollyLangData((int)ActiveCharset.Id, paramDictionnary);
        }

        /// <summary>
        /// Returns every message text keyed by Id, loading the list first if needed; Compare
        /// expects this dictionary shape.
        /// </summary>
        public object GetParametersValueForCompare()
        {
            var paramDictionnary = new Dictionary<int, string>();

            if (messages == null) GetParameters();

            foreach (var message in messages)
            {
                paramDictionnary.Add((int)message.Message.Id, message.UserMessage);
            }

            return paramDictionnary;
        }

        /// <summary>
        /// Builds a two-column FlowDocument table with a title row, a group row and one row per
        /// message (English text and translation) after the user confirms; a declined dialog yields
        /// an empty table.
        /// </summary>
        public Table PrintParameters(double fontSize)
        {
            Table table = null;

            if (IMUtilities.ShowMessage(Messages.JollyLanguagePrintMessage, Messages.Print, Messages.Yes, Messages.No, null) == MessageBoxResult.Yes)
            {
                table = new Table()
                {
                    CellSpacing = 0,
                    BorderThickness = new Thickness(1),
                    BorderBrush = System.Windows.Media.Brushes.Black
                };

                // The first column sizes to the English names and the second takes the remaining
                // width.
                table.Columns.Add(new TableColumn()
                {
                    Width = GridLength.Auto
                });
                table.Columns.Add(new TableColumn());

                var groupTitleRow = new TableRow();
                groupTitleRow.Cells.Add(new TableCell(new Paragraph(new Run(Messages.tab_JollyLanguage)))
                {
                    ColumnSpan = 2,
                    Padding = new Thickness(5, 3, 5, 3),
                    BorderThickness = new Thickness(0, 0, 0, 0.5),
                    BorderBrush = System.Windows.Media.Brushes.Black,
                    FontSize = fontSize + 2,
                    FontWeight = FontWeights.Bold,
                    Background = System.Windows.Media.Brushes.LightGray
                });
                var titleRowGroup = new TableRowGroup();
                titleRowGroup.Rows.Add(groupTitleRow);
                table.RowGroups.Add(titleRowGroup);

                string verboseGroupName = IMUtilities.ResxOrDefault(Groups.Messages, typeof(Groups));
                PrintGroup(fontSize, table, verboseGroupName);

                foreach (var message in messages)
                {
                    PrintParameterValue(message.Message.English, message.UserMessage, fontSize, table);
                }
            }
            else
            {
                table = new Table();
            }

            return table;
        }

        /// <summary>
        /// Adds a bold row spanning both columns, in its own row group, for the group heading.
        /// </summary>
        private static void PrintGroup(double fontSize, Table table, string groupVerboseName)
        {
            var tableRow = new TableRow();
            tableRow.Cells.Add(new TableCell(new Paragraph(new Run(groupVerboseName)))
            {
                ColumnSpan = 2,
                Padding = new Thickness(5, 3, 5, 3),
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = System.Windows.Media.Brushes.Black,
                FontSize = fontSize,
                FontWeight = FontWeights.Bold
            });

            var rowGroup = new TableRowGroup();
            rowGroup.Rows.Add(tableRow);
            table.RowGroups.Add(rowGroup);
        }

        /// <summary>
        /// Adds one row with the parameter name, indented by 25 units, and its value, each row in
        /// its own row group.
        /// </summary>
        private void PrintParameterValue(string parameterName, string value, double fontSize, Table table)
        {
            var parameterNameCell = new TableCell(new Paragraph(new Run(parameterName)))
            {
                Padding = new Thickness(25, 2, 5, 2),
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = System.Windows.Media.Brushes.Black
            };
            var valueNameCell = new TableCell(new Paragraph(new Run(value)))
            {
                Padding = new Thickness(5, 2, 5, 2),
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = System.Windows.Media.Brushes.Black
            };

            var dataRow = new TableRow()
            {
                FontSize = fontSize
            };

            dataRow.Cells.Add(parameterNameCell);
            dataRow.Cells.Add(valueNameCell);

            var rowGroup = new TableRowGroup();
            rowGroup.Rows.Add(dataRow);
            table.RowGroups.Add(rowGroup);
        }

        /// <summary>
        /// Builds the charset banner and the message grid inside panel. panel.Parent must be a
        /// ScrollViewer, because the cast below is unchecked. ActiveCharset is reset to the first
        /// charset in the table each time this runs.
        /// </summary>
        public void RenderParameters(Panel panel, bool refresh = false)
        {
            if (messages == null)
                GetParameters();

            var bannerCtrl1 = new GroupBannerControl()
            {
                GroupName = Groups.Messages
            };
            var charsetPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(10, 5, 10, 5)
            };

            encodingCtrl = new ComboBox();
            charsetPanel.Children.Add(encodingCtrl);
            encodingCtrl.Margin = new Thickness(0, 0, 15, 0);
            encodingCtrl.DisplayMemberPath = "Name";
            // The combo box stays locked until EditCharsetButton_Click unlocks it, so the charset
            // cannot change while the grid holds text.
            encodingCtrl.IsEnabled = false;
            using (var context = new IContext())
            {
                encodingCtrl.ItemsSource = context.Charsets.ToList();
                encodingCtrl.SelectedValue = context.Charsets.First();
            }
            ActiveCharset = (Charsets)encodingCtrl.SelectedValue;

            var editBtn = new Button();
            charsetPanel.Children.Add(editBtn);
            editBtn.VerticalAlignment = VerticalAlignment.Center;
            editBtn.HorizontalAlignment = HorizontalAlignment.Center;
            editBtn.Content = Messages.EditEncoding;
            editBtn.Click += EditCharsetButton_Click;

            bannerCtrl1.Grid.Children.Add(charsetPanel);
            panel.Children.Add(bannerCtrl1);

            var bannerCtrl2 = new GroupBannerControl()
            {
                GroupName = "Format & Translation",
            };
            // The grid binds directly to the cached JollyMessage objects, so edits change
            // UserMessage in place.
            grid = CreateDataGrid(messages);

            var parameterColumn = new DataGridTextColumn();
            parameterColumn.Header = Combos.EN;
            parameterColumn.Binding = new System.Windows.Data.Binding("Message.English");
            parameterColumn.IsReadOnly = true;
            grid.Columns.Add(parameterColumn);

            var lenColumn = new DataGridTextColumn();
            lenColumn.Header = Messages.MaxLenght;
            lenColumn.Binding = new System.Windows.Data.Binding("Message.MaxLen");
            lenColumn.IsReadOnly = true;
            grid.Columns.Add(lenColumn);

            // TwoWay binding with PropertyChanged updates UserMessage on every keystroke, and the
            // TextBox MaxLength is bound to the message's MaxLen so typing cannot exceed it.
            var valueColumn = new DataGridTextColumn();
            valueColumn.Header = Messages.Translation;
            valueColumn.Binding = new System.Windows.Data.Binding("UserMessage")
            {
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };
            valueColumn.Width = new DataGridLength(2, DataGridLengthUnitType.Star);
            valueColumn.FontSize = 15;
            var style2 = new Style(typeof(TextBox));
            style2.Setters.Add(new Setter(TextBox.MaxLengthProperty, new System.Windows.Data.Binding("Message.MaxLen")));
            valueColumn.EditingElementStyle = style2;

            grid.Columns.Add(valueColumn);

            bannerCtrl2.Grid.Children.Add(grid);
            panel.Children.Add(bannerCtrl2);

            var scrollViewer = (ScrollViewer)panel.Parent;
            // PreviewMouseDown on the scroll viewer lets Panel_MouseDown close the keyboard when
            // the user clicks outside the grid.
            scrollViewer.PreviewMouseDown += Panel_MouseDown;
            CreatePopupKeyboard();

            panel.IsEnabled = true;
        }

        /// <summary>
        /// Adds the edited and downloaded status icons to the service panel; both start hidden and
        /// are later updated by UpdateEditIcon and by Download.
        /// </summary>
        public void PopulateServicePanel(StackPanel servicePanel)
        {
            editedIcon = new VectorIcon()
            {
                IconGeometry = (Geometry)System.Windows.Application.Current.Resources["IconToolbarEdit"],
                Margin = new Thickness(30, 0, 0, 0),
                Height = 30,
                Background = (Brush)System.Windows.Application.Current.Resources["IconToolbarForeground"],
                Padding = new Thickness(0, 6, 0, 6),
                Visibility = Visibility.Hidden,
                BorderBrush = System.Windows.Media.Brushes.Gray,
                ToolTip = Messages.JollyTooltip
            };
            downloadIcon = new VectorIcon()
            {
                IconGeometry = (Geometry)System.Windows.Application.Current.Resources["IconToolbarDownload"],
                Margin = new Thickness(15, 0, 0, 0),
                Height = 30,
                Background = (Brush)System.Windows.Application.Current.Resources["IconToolbarForeground"],
                Padding = new Thickness(0, 6, 0, 6),
                Visibility = Visibility.Hidden,
                BorderBrush = System.Windows.Media.Brushes.Gray
            };
            servicePanel.Children.Add(editedIcon);
            servicePanel.Children.Add(downloadIcon);
        }

        /// <summary>
        /// Toggles charset editing. The first click, once confirmed, unlocks the combo box and
        /// locks the grid. The second click locks the combo box again, and if another charset was
        /// chosen it becomes active, every message returns to its English default and
        /// CreatePopupKeyboard runs again.
        /// </summary>
        private void EditCharsetButton_Click(object sender, RoutedEventArgs e)
        {
            if (!EditingCharset)
            {
                if (IMUtilities.ShowMessage(Messages.CharsetChange, Groups.Messages, Messages.Yes, Messages.No, null)
                            != MessageBoxResult.Yes)
                {
                    return;
                }

                encodingCtrl.IsEnabled = true;
                grid.IsEnabled = false;
                (sender as Button).Content = Messages.Save;
            }
            else
            {
                encodingCtrl.IsEnabled = false;
                grid.IsEnabled = true;
                (sender as Button).Content = Messages.EditEncoding;

                // Reference comparison of the selected item with the active charset; picking the
                // same item leaves all texts untouched.
                if (encodingCtrl.SelectedItem != ActiveCharset)
                {
                    ActiveCharset = (Charsets)encodingCtrl.SelectedItem;
                    ResetParametersValueToDefault();
                    CreatePopupKeyboard();
                }
            }

            EditingCharset = !EditingCharset;
        }

        /// <summary>
        /// Closes the open keyboard only when the click's original source is a ScrollViewer (the
        /// empty area around the grid), then commits the pending edit and clears focus and
        /// selection.
        /// </summary>
        private void Panel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (keyboardPopUp != null && keyboardPopUp.IsOpen && e.OriginalSource != keyboardPopUp
                && e.OriginalSource.GetType().ToString() == "System.Windows.Controls.ScrollViewer")
            {
                keyboardPopUp.IsOpen = false;
                grid.CommitEdit();
                Keyboard.ClearFocus();
                grid.UnselectAll();
            }
        }

        /// <summary>
        /// Inserts the clicked keyboard character at the caret of the translation cell being
        /// edited. It relies on the selection holding at least three cells with the third being the
        /// translation column, as built by RenderParameters. Nothing is inserted once the text has
        /// reached MaxLength, but focus still returns to the text box.
        /// </summary>
        private void CharButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            if (grid != null && button != null)
            {
                var currentDataGrid = grid.SelectedCells[2];
                var currentTextBox = (TextBox)currentDataGrid.Column.GetCellContent(currentDataGrid.Item);
                var caretIndex = currentTextBox.SelectionStart;

                var maxLen = currentTextBox.MaxLength;

                if (currentTextBox.Text.Length < maxLen)
                {
                    currentTextBox.Text = currentTextBox.Text.Insert(caretIndex, (string)button.Content);

                    // Pushes the new text to UserMessage at once, so the edit icon and later
                    // uploads see it.
                    var curBinding = currentTextBox.GetBindingExpression(TextBox.TextProperty);
                    curBinding.UpdateSource();

                    // Moves the caret past the inserted character so repeated clicks type in
                    // order.
                    caretIndex++;
                    currentTextBox.SelectionStart = caretIndex;
                }

                Keyboard.Focus(currentTextBox);
            }
        }

        /// <summary>
        /// Creates the styled grid with fixed rows and columns and wires the handlers that open the
        /// keyboard, guard edit ending and start editing on selection.
        /// </summary>
        private DataGrid CreateDataGrid(IEnumerable<JollyMessage> itemsSource)
        {
            var retGrid = new FormulaDataGrid
            {
                Style = System.Windows.Application.Current.Resources["Standard.DataGrid"] as Style
            };

            retGrid.PreparingCellForEdit += Grid_PreparingCellForEdit;
            retGrid.CellEditEnding += DatagridLostFocus;
            retGrid.SelectionChanged += DataGridCell_Selected;
            retGrid.AutoGenerateColumns = false;
            retGrid.CanUserAddRows = false;
            retGrid.CanUserDeleteRows = false;
            retGrid.CanUserReorderColumns = false;
            retGrid.Focusable = true;
            retGrid.ItemsSource = itemsSource;
            return retGrid;
        }

        /// <summary>
        /// While the keyboard is open, ending the edit is cancelled so clicks on keyboard buttons
        /// do not close the cell; otherwise the edited icon is refreshed.
        /// </summary>
        private void DatagridLostFocus(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (keyboardPopUp == null || !keyboardPopUp.IsOpen)
            {
                UpdateEditIcon();
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Shows the edited icon when CheckForManualChanges finds a difference from ReadValues;
        /// does nothing before PopulateServicePanel creates the icon.
        /// </summary>
        private void UpdateEditIcon()
        {
            if (editedIcon == null) return;

            if (CheckForManualChanges())
            {
                editedIcon.Visibility = Visibility.Visible;
            }
            else
            {
                editedIcon.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sets the tooltip to the latest transfer time; Download and Upload each clear the other
        /// timestamp, so only one branch normally applies, and the upload text wins if both are
        /// set.
        /// </summary>
        private void UpdateDownloadIcon()
        {
            if (downloadIcon == null) return;

            if (DownloadDateTime != null)
            {
                downloadIcon.ToolTip = Messages.DataDownloaded + "-" + DownloadDateTime?.ToString("yyyy.MM.dd - HH:mm:ss");
            }

            if (UploadDateTime != null)
            {
                downloadIcon.ToolTip = Messages.DataUploaded + "-" + UploadDateTime?.ToString("yyyy.MM.dd - HH:mm:ss");
            }
        }

        /// <summary>
        /// Anchors the keyboard popup to the cell being edited and opens it, then puts the caret at
        /// the end of the existing text.
        /// </summary>
        private void Grid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            if (keyboardPopUp != null)
            {
                var dataGrid = (DataGrid)sender;
                var editingRow = e.Row.GetIndex();
                var column = e.Column.DisplayIndex;

                var cell = GetCell(dataGrid, editingRow, column);

                keyboardPopUp.PlacementTarget = cell;
                keyboardPopUp.IsOpen = true;
            }

            var textBox = (TextBox)e.EditingElement;

            if (textBox != null)
            {
                textBox.CaretIndex = textBox.Text.Length;
            }
        }

        /// <summary>
        /// Returns the cell at the given row and column index, or null if the row cannot be
        /// realised; a virtualised cell triggers one scroll into view and a second lookup, which
        /// can still return null.
        /// </summary>
        public static DataGridCell GetCell(DataGrid grid, int row, int column)
        {
            DataGridRow rowContainer = GetRow(grid, row);

            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);

                // try to get the cell but it may possibly be virtualized
                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                if (cell == null)
                {
                    // now try to bring into view and retreive the cell
                    grid.ScrollIntoView(rowContainer, grid.Columns[column]);
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
                return cell;
            }
            return null;
        }

        /// <summary>
        /// Looks up the row container and, if virtualisation has not created it, scrolls the item
        /// into view and forces a layout pass so the container exists for the second lookup.
        /// </summary>
        public static DataGridRow GetRow(DataGrid dataGrid, int idx)
        {
            var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(idx);
            if (row == null)
            {
                // may be virtualized, bring into view and try again
                dataGrid.ScrollIntoView(dataGrid.Items[idx]);
                dataGrid.UpdateLayout();

                row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(idx);
            }

            return row;
        }

        /// <summary>
        /// Depth-first search of the visual tree returning the first descendant of type T, or the
        /// default value if none exists.
        /// </summary>
        private static T GetVisualChild<T>(System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            T child = default(T);
            int numVisuals = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                var v = (System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Starts editing as soon as a row is selected, so typing or keyboard clicks go straight
        /// into the translation cell; the same third-cell assumption as CharButton_Click applies.
        /// </summary>
        private void DataGridCell_Selected(object sender, RoutedEventArgs e)
        {
            var dataGrid = (DataGrid)sender;
            if (dataGrid.SelectedCells.Count <= 0) return;

            var currentDataGrid = dataGrid.SelectedCells[2];
            var currentTextBox = currentDataGrid.Column.GetCellContent(currentDataGrid.Item);

            if (currentTextBox != null)
            {
                ((DataGridCell)currentTextBox.Parent).Focus();
                dataGrid.BeginEdit();
            }
        }

        /// <summary>
        /// Drops the cached messages and charset, so the next GetParameters reloads from the
        /// database and the next Download queries the charset again.
        /// </summary>
        public void ResetParameters()
        {
            messages = null;
            ActiveCharset = null;
        }

        /// <summary>
        /// Restores every message to its English text and updates the edited icon; messages must
        /// already be loaded.
        /// </summary>
        public void ResetParametersValueToDefault()
        {
            foreach (var message in messages)
            {
                message.UserMessage = message.Message.English;
            }

            UpdateEditIcon();
        }

        /// <summary>
        /// Applies saved data when given, including its charset; without data it applies the last
        /// downloaded ReadValues, but only after a complete Download, and otherwise does nothing.
        /// </summary>
        public void SetParametersValue(IServiceData data = null)
        {
            object paramDict;
            int? readCharset = null;
            if (data == null && downloadSuccessful)
            {
                paramDict = ReadValues;
            }
            else if (data != null)
            {
                paramDict = ((JollyLangData)data).UserMessages;
                readCharset = ((JollyLangData)data).ActiveEncoding;
            }
            else
            {
                return;
            }

            UpdateCurrentValues(paramDict as Dictionary<int, string>, readCharset);
        }

        /// <summary>
        /// Makes readValues the new snapshot and copies each value into the message with the same
        /// Id; keys without a matching message are ignored. A charset id not found in the table
        /// leaves ActiveCharset null.
        /// </summary>
        private void UpdateCurrentValues(Dictionary<int, string> readValues, int? activeCharset = null)
        {
            if (activeCharset != null)
            {
                using (var context = new IContext())
                {
                    ActiveCharset = context.Charsets.FirstOrDefault(c => c.Id == activeCharset);
                }
            }

            ReadValues = readValues;
            foreach (var newMessage in readValues)
            {
                var message = messages.FirstOrDefault(m => m.Message.Id == newMessage.Key);
                if (message != null)
                {
                    message.UserMessage = newMessage.Value;
                }
            }

            UpdateEditIcon();
        }

        public void SetParameterUom(string uom)
        { }

        /// <summary>
        /// Writes the charset and all messages to the device. The charset file is sent only when
        /// the device reports a different charset id. The message area is read first and the
        /// encoded messages overwrite its start, so bytes after the last slot in the final block
        /// are written back unchanged. Any failure restarts the timers and returns false.
        /// </summary>
        public async Task<bool> Upload()
        {
            model.IsMainWindowBusy = true;

            var activeTimer = await ConnectionTimers.Instance.StopTimers();

            var commandResult = await modbus.SendCommandAsync(Instrument.Serialport, 1128, true, Instrument.Regs.Echo, 5000, 50);
            if (commandResult.Error != ModbusError.Success)
            {
                return await Exit(activeTimer);
            }

            var activeCharsetInt = new ushort[4];
            var readCharsetReg = await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 50, 4, activeCharsetInt);
            if (readCharsetReg != ModbusError.Success)
            {
                return await Exit(activeTimer);
            }

            int deviceCharsetId = activeCharsetInt[3];
            if (ActiveCharset.Id != deviceCharsetId)
            {
                // Same register layout as in Download: a 32-bit block address split high word
                // first, then a block count, then the charset id.
                var charsetAddress = (activeCharsetInt[0] << 16) + activeCharsetInt[1];
                var charsetBlocks = activeCharsetInt[2];

                var filename = Path.Combine(Paths.Charsets, ActiveCharset.Filename);
                if (!File.Exists(filename))
                {
                    Log.ForContext<JollyLanguageService>().Error($"{filename} Not found");
                    IMUtilities.ShowMessageError(Warnings.CharsetNotFound);
                    return await Exit(activeTimer);
                }

                // Sends the file in charsetBlocks blocks of 256 bytes; a block read past the end
                // of the file keeps zeros in its unread bytes.
                using (var stream = File.OpenRead(filename))
                for (var repeat = 0; repeat < charsetBlocks; repeat++)
                {
                    var block = new byte[256];
                    stream.Read(block, 0, block.Length);

                    var writeResult = await modbus.WriteStreamingAsync(Instrument.Serialport, (ushort)((charsetAddress + 256 * repeat) / 256), block);
                    if (writeResult != ModbusError.Success)
                    {
                        Log.ForContext<JollyLanguageService>().Error("Error uploading charset");
                        IMUtilities.ShowMessageError(Warnings.ErrorUploadingCharset);
                        return await Exit(activeTimer);
                    }
                }

                // Register 78 is written with the new charset id only after every charset block
                // has been sent successfully.
                var result = await modbus.WriteMultipleRegistersAsync(Instrument.Serialport, 78, 1, new ushort[] { (ushort)ActiveCharset.Id }, 3);
                if (result != ModbusError.Success)
                {
                    Log.ForContext<JollyLanguageService>().Error("Error writing Charset register");
                    IMUtilities.ShowMessageError(Warnings.ErrorUploadingCharset);
                    return await Exit(activeTimer);
                }
            }

            commandResult = await modbus.SendCommandAsync(Instrument.Serialport, 1144, true, Instrument.Regs.Echo, 5000, 50);
            if (commandResult.Error != ModbusError.Success)
            {
                return await Exit(activeTimer);
            }

            var messageArea = new ushort[3];
            var readResult = await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 50, 3, messageArea);
            if (readResult != ModbusError.Success)
            {
                return await Exit(activeTimer);
            }

            var messagesAddress = (messageArea[0] << 16) + messageArea[1];
            int messagesLength = messageArea[2];
            var response = new byte[256];
            var deviceBytes = new List<byte>();

            // Reading the current area takes progress from 0 to 50, and writing takes it from 50
            // to 100.
            for (var repeat = 0; repeat <= messagesLength / 256; repeat++)
            {
                OnProgressChangedRequest(repeat * 50 / Math.Max(1, messagesLength / 256));

                var streamResult = await modbus.ReadStreamingAsync(Instrument.Serialport, (ushort)((messagesAddress + 256 * repeat) / 256), response);
                if (streamResult != ModbusError.Success)
                    return await Exit(activeTimer);
                deviceBytes.AddRange(response);
            }

            ReadValues.Clear();
            var encoding = Encoding.GetEncoding((int)ActiveCharset.EncodingCode);
            var messageBytes = new List<byte>();

            foreach (var message in messages)
            {
                // Each message is padded with NULs to 17 characters, which gives a 17-byte slot
                // only for texts of at most 17 characters in an encoding with one byte per
                // character; the snapshot is rebuilt from the same texts.
                messageBytes.AddRange(encoding.GetBytes(message.UserMessage.PadRight(17, '\0')));
                ReadValues.Add((int)message.Message.Id, message.UserMessage);
            }

            var position = 0;
            foreach (var value in messageBytes)
            {
                // Slot bytes overwrite deviceBytes from index 0 in list order, which matches the
                // layout Download decodes.
                deviceBytes[position] = value;
                position++;
            }

            // Writes back the same number of blocks that were read, at the same block indices, 256
            // bytes from deviceBytes per block.
            for (var repeat = 0; repeat <= messagesLength / 256; repeat++)
            {
                OnProgressChangedRequest(50 + repeat * 50 / Math.Max(1, messagesLength / 256));

                var writeResult = await modbus.WriteStreamingAsync(Instrument.Serialport, (ushort)((messagesAddress + 256 * repeat) / 256), deviceBytes.Skip(256 * repeat).Take(256).ToArray());
                if (writeResult != ModbusError.Success)
                {
                    Log.ForContext<JollyLanguageService>().Error("Error uploading messages");
                    IMUtilities.ShowMessageError(Warnings.ErrorUploadingCharset);
                    return await Exit(activeTimer);
                }
            }

            await ConnectionTimers.Instance.StartTimer(activeTimer);

            model.IsMainWindowBusy = false;
            DownloadDateTime = null;
            UploadDateTime = DateTime.Now;
            UpdateDownloadIcon();
            UpdateEditIcon();

            return true;
        }

        /// <summary>
        /// Row model for the grid: the database message plus its editable translation, raising
        /// PropertyChanged so the grid and keyboard edits stay in sync.
        /// </summary>
        private class JollyMessage : ObservableObject
        {
            private Lcdmessages message;
            private string userMessage;

            public Lcdmessages Message
            {
                get => message;
                set
                {
                    message = value;
                    OnPropertyChanged("Message");
                }
            }

            public string UserMessage
            {
                get => userMessage;
                set
                {
                    userMessage = value;
                    OnPropertyChanged("UserMessage");
                }
            }

            public JollyMessage()
            { }

            public JollyMessage(Lcdmessages message)
            {
                this.Message = message;
            }

            public JollyMessage(Lcdmessages message, string userMessage)
            {
                this.Message = message;
                this.UserMessage = userMessage;
            }
        }
    }
}
