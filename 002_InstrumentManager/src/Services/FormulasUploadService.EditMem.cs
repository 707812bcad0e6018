/*
 * Sends a command to the instrument over Modbus and waits for its echo, then reads three registers
 * that describe a memory region: a 32-bit start address and a byte count. It then fetches that
 * region in 256-byte blocks and returns the bytes, or null if any step fails.
 */
using System;
using System.Threading.Tasks;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using Serilog;

namespace InstrumentManager.Services;
/// <summary>
/// Провайдер для отправки файла прошивок на приборы, через интерфейс ICustomUploadInterface
/// </summary>
internal partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
{
    private async Task<byte[]> EditMem(ushort command)
    {
        var mk = await modbus.SendCommandAsync(Instrument.Serialport, command, true, Instrument.Regs.Echo, 5000, 50);

        if (mk.Error != ModbusError.Ok)
            return null;

        ushort[] ureg = new ushort[3];

        var aWaiterModbusError =
            await modbus.ReadMultipleRegistersAsync(Instrument.Serialport, 50, 3, ureg, 0);

        if (aWaiterModbusError != ModbusError.Ok)
            return null;

        // Registers 0 and 1 form the address high word first, so 0x0001 and 0x0105 give 0x10105.
        uint startMemAdr = (uint)((ureg[0] << 16) | ureg[1]);
        // This is the position inside the first 256-byte block, so 0x10105 gives 5.
        var offset = (int)(startMemAdr & 255);
        ushort bytesCount = ureg[2];

        // The block count covers the offset plus the data, so 300 bytes at offset 5 need
        // ceil(305/256) = 2 blocks.
        var s = (int)Math.Ceiling((bytesCount + offset) / 256d);
        byte[] memory = new byte[bytesCount]; // контейнер для данных, считанных из памяти

        var remaining = (int)bytesCount;
        var destIndex = 0;
        var num = 0;
        while (num < s)
        {
            var segment = new byte[256];

            // The block number is the address divided by 256, truncated to ushort.
            var waiter = await modbus.ReadStreamingAsync(Instrument.Serialport,
                (ushort)((startMemAdr + num * 256L) / 256L), segment);

            if (waiter != ModbusError.Ok)
            {
                Log.ForContext<FormulasUploadService>().Error(
                    Module.rh<string>(1542267429));
                return null;
            }

            // In the example, the first block yields 251 bytes from offset 5. The offset is then
            // reset, so the second block yields the remaining 49 bytes from 0.
            var reqByteCount = remaining + offset <= 256
                ? remaining
                : 256 - offset;

            Array.Copy(segment, offset, memory, destIndex, reqByteCount);
            destIndex += reqByteCount;
            remaining -= reqByteCount;
            offset = 0;
            num++;
        }

        return memory;
    }
}
