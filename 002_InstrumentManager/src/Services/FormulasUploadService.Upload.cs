/*
 * Uploads formula parameters to an instrument over Modbus while the connection timers are paused.
 * Execute asks the instrument for its formula area, builds the base address from registers, and
 * reads every 256-byte formula page into one buffer. It then writes each parameter's product index
 * and value into that buffer, writes all pages back, and runs the further uploads in sequence. A
 * failing Modbus step returns through Exit with the stopped timers. An exception restarts the
 * timers, clears the busy flag and rethrows.
 */
using static InstrumentManager.Ext.ConnectionTimers;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using static InstrumentManager.Models.Constants.Collections;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace InstrumentManager.Services
{
    partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
    {
        public async Task<bool> Execute()
        {
            model.IsMainWindowBusy = true;
            currentProgress = 0;

            ushort[] values = new ushort[3];

            // The returned timers are kept so that every exit path can restart them.
            Timers timer = await InstrumentManager.Ext.ConnectionTimers.Instance.StopTimers();
            try
            {
                if ((await modbus.SendCommandAsync(Instrument.Serialport, Helpers.CommandsHelper.GetEE_Formule, true, Instrument.Regs.Echo, 5000)).Error
                    != ModbusError.Ok) return await Exit(timer);

                if (await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 50, 3, values)
                    != ModbusError.Ok) return await Exit(timer);

                // The base address comes from two registers. For example, 1 and 512 give 65536 + 512 =
                // 66048.
                int address = values[0] * 65536 + values[1];
                byte[] buffer = new byte[256 * numberOfFormulas]; // tutte le formule messe in fila

                int j = 0;

                while (j < numberOfFormulas)
                {
                    byte[] received = new byte[256];
                    // Pages are addressed in 256-byte units. With base 66048, page 1 is (66048 +
                    // 256) / 256 = 259.
                    if (await modbus.ReadStreamingAsync(Instrument.Serialport, (ushort)((address + 256 * j) / 256), received)
                        != ModbusError.Ok)
                    {
                        Log.ForContext<FormulasUploadService>().Error(Module.ri<String>(1793873162));
                        return await Exit(timer);
                    }

                    // All pages are read first, so bytes that no parameter covers are written back
                    // unchanged.
                    Buffer.BlockCopy(received, 0, buffer, 256 * j, 256);
                    // Reading fills progress from 0 to 25. With 4 formulas, j = 2 gives 12.5.
                    currentProgress = j * 25d / numberOfFormulas;
                    OnProgressChangedRequest(currentProgress);
                    received = null;
                    j = j + 1;
                }

                // Each parameter takes 8 bytes, with the product index at offset - 4 and the value
                // at offset. The first parameter lands at bytes 0 to 7 and the second at 8 to 15.
                int offset = 4;
                int formula = 1;

                foreach (var parameterList in GetParameters() as List<ObservableCollection<FormulaParameter>>)
                {
                    foreach (var parameter in parameterList)
                    {
                        Buffer.BlockCopy(BitConverter.GetBytes(parameter.ProductIndex), 0, buffer, offset - 4, 4);
                        Buffer.BlockCopy(BitConverter.GetBytes(parameter.CurrentIntValue), 0, buffer, offset, 4);
                        offset += 8;
                    }
                    // The next list starts at its own page, so formula 2 starts at byte 256. A
                    // list stays inside its page only if it has at most 32 parameters.
                    offset = 256 * formula + 4;
                    formula++;
                }

                offset = 0;
                j = 0;

                while (j < numberOfFormulas)
                {
                    byte[] toSend = buffer.Skip(offset).Take(256).ToArray();
                    ModbusError result = await modbus.WriteStreamingAsync(Instrument.Serialport, (ushort)((address + 256 * j) / 256), toSend);
                    offset += 256;
                    if (result != ModbusError.Ok)
                    {
                        Log.ForContext<FormulasUploadService>().Error(Module.ri<String>(-586654871));
                        return await Exit(timer);
                    }

                    // Writing fills progress from 25 to 50. With 4 formulas, j = 2 gives 37.5.
                    currentProgress = 25d + j * 25d / numberOfFormulas;
                    OnProgressChangedRequest(currentProgress);
                    j = j + 1;
                }

                stepProgress = 10;

                await Upload_Lento();

                await Upload_Volo();

                await Upload_Tolleranza();

                await Upload_OPZWQMC();

                await Upload_OPZWSCARP();

                await InstrumentManager.Ext.ConnectionTimers.Instance.StartTimer(timer);

                model.IsMainWindowBusy = false;
                return true;
            }
            catch
            {
                await InstrumentManager.Ext.ConnectionTimers.Instance.StartTimer(timer);
                model.IsMainWindowBusy = false;
                throw;
            }
        }
    }
}
