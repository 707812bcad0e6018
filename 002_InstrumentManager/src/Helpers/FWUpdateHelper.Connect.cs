/*
 * Reconnects to the instrument. It shows a busy progress state and opens the serial port if it is
 * closed. It then waits for the device to report its Modbus identity, logs the reported baud rate
 * and pauses before returning that identity. Two private enums give the baud rates and the update
 * modes.
 */
using System;
using System.Threading.Tasks;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;
using Serilog;

namespace InstrumentManager.Helpers
{
    internal partial class FWUpdateHelper
    {
        private async Task<ModbusIdentity> ConnectWithBaudIndex()
        {
            progress.InfoStatusText = Warnings.FW030;

            AddStatusText("STATUS_TEXT_PLACEHOLDER");
            progress.FwProgressValue = 20;

            progress.ProgressIndeterminate = true;
            progress.FwProgressValue = 0;

            if (!instrument.Serialport.IsOpen)
                await modbusHelper.Open(instrument.Serialport, false);

            // Tlb hardware gets a wait value of 12000 and other types get 2000. Progress reported
            // during the wait is cast to int before it is stored.
            ModbusIdentity identity = await CommandsHelper.WaitForReboot(instrument,
                new Progress<long>(val => progress.FwProgressValue = (int)val),
                instrument.Type == HwType.Tlb ? 12000 : 2000);

            progress.ProgressIndeterminate = false;

            // A null identity means none came back, so the caller gets null. The bar has already
            // been switched back to determinate mode.
            if (identity == null) return null;

            AddStatusText(Resources.LogSwitchingBaud + identity.BaudRate);

            await Task.Delay(1500);

            return identity;
        }

        [Flags]
        private enum UpdateBaudValues
        {
            SLOW = 9_600,
            FAST = 115_200
        }

        private enum UpdateMode
        {
            UPDATE = 0,
            RESTORE = 1
        }
    }
}
