/*
 * Lets the user re-enter a nine-digit number for an already identified Modbus device and writes
 * two parts of it to the device over its serial port. The constructor keeps the chosen
 * ModbusIdentity, whose port name, baud rate and original hardware code the write handler relies
 * on. The write handler splits the number, checks it against that identity, opens a port and
 * writes two registers in turn, closing the port on every path once it has opened. The close
 * handler usually just closes the window, but for one configured client it can show a message
 * instead.
 */
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;

using System;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace InstrumentManager.Windows
{
    public partial class RestoreSerialNumberWindow : Window
    {
        private ModbusIdentity SelectedIdentity { get; }
        private readonly ModbusHelper modbusHelper = new ModbusHelper();

        public RestoreSerialNumberWindow(ModbusIdentity selectedIdentity)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against the window itself.
            DataContext = this;

            SelectedIdentity = selectedIdentity;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (ApplicationModel.Instance.CustomClient.Equals("LANTEVIA"))
            {
                var dateTime = DateTime.Now;
                // Example: at 14:00 on day 10, hourLeft is 10 and dayLeft is 21, and both are
                // padded to two digits for the message.
                var hourLeft = 24 - dateTime.Hour;
                var dayLeft = 31 - dateTime.Day;

                var fromDate = dateTime.Subtract(TimeSpan.FromDays(1));
                var toDate = dateTime.AddDays(1);

                // Only the left-hand modifier keys count; if any one of them is up, execution
                // falls through to Close.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) &&
                    Keyboard.IsKeyDown(Key.LeftAlt) &&
                    Keyboard.IsKeyDown(Key.LeftShift))
                {
                    IMUtilities.ShowMessage(string.Format("เหลือเวลาใช้สิทธิ์อีก {0} ชั่วโมง {1} วัน ข้อมูลที่ใช้สิทธิ์ได้ {2} {3}:00~ {4} {5}:00" +
                        " เป็นความผิดตามรัฐธรรมนูญ ห้ามมิให้มีการกระทำดังกล่าว",
                        hourLeft.ToString().PadLeft(2, '0'), dayLeft.ToString().PadLeft(2, '0'), fromDate.ToString("dd/MM/yyyy"), fromDate.Hour,
                        toDate.ToString("dd/MM/yyyy"), toDate.Hour));

                    return;
                }
            }

            Close();
        }

        private async void WriteButton_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(SerialTextBox.Text, out var serial))
            {
                return;
            }

            // Example: 123456789 gives Log10 of about 8.09, plus 1 truncates to 9, so it passes.
            var serialCountDigit = (int)(Math.Log10(serial) + 1);

            if (serialCountDigit != 9)
            {
                IMUtilities.ShowMessageError(Messages.Error);
                return;
            }

            // Example: 123456789 splits into hwCode 123, swCode 45 ((12345) % 100) and serialCode
            // 6789.
            var hwCode = (ushort)(serial / 1000000);
            var swCode = (ushort)((serial / 10000) % 100);
            var serialCode = (ushort)(serial % 10000);

            // The hardware part must match the device's original code, so only the software and
            // serial parts are written.
            if (hwCode != SelectedIdentity.OriginalHwCode)
            {
                IMUtilities.ShowMessageError(Messages.Error);
                return;
            }

            var port = SerialPortFactory.CreateSerialPort(SelectedIdentity.PortName);
            port.BaudRate = SelectedIdentity.BaudRate;

            // If the port does not open, the handler ends without a message.
            if (await modbusHelper.Open(port, false))
            {
                var error = await modbusHelper.WriteMultipleRegistersAsync(port, 108, 1, new ushort[] { swCode }, 3);

                if (error != ModbusError.None)
                {
                    IMUtilities.ShowMessageError(Messages.Error);
                    await ModbusHelper.ClosePort(port);

                    return;
                }

                // The device gets half a second between the two register writes.
                await Task.Delay(500);

                error = await modbusHelper.WriteMultipleRegistersAsync(port, 109, 1, new ushort[] { serialCode }, 3);

                // Success is reported only after the port is closed.
                if (error == ModbusError.None)
                {
                    await ModbusHelper.ClosePort(port);
                    IMUtilities.ShowMessage(Warnings.I026);
                }
                else
                {
                    IMUtilities.ShowMessageError(Messages.Error);
                    await ModbusHelper.ClosePort(port);
                }
            }
        }
    }
}
