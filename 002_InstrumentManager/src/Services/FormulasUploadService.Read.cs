/*
 * Reads formula data from the instrument over Modbus into formulasReadValues and the other
 * read-value fields. UploadAsync pauses the connection timers, sends command 1140, then reads
 * three registers whose first two form a 32-bit base address. It then streams one 256-byte block
 * per program, turns each block into (short, int) pairs, and calls the Download_ readers in a
 * fixed order. Unless isInit is set, it passes every read set to UpdateCurrentValues. A failed
 * Modbus step returns through Exit with the stopped timers.
 */
namespace InstrumentManager.Services
{
    using static InstrumentManager.Ext.ConnectionTimers;
    using InstrumentManager.Helpers;
    using InstrumentManager.Interfaces;
    using InstrumentManager.Models;
    using static InstrumentManager.Models.Constants.Collections;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Service class for upload formulas on supported instruments.
    /// </summary>
    internal partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
    {
        public async Task<bool> UploadAsync(bool isInit)
        {
            // downloadSuccessful is set true only at the very end, so any early Exit leaves it
            // false.
            this.downloadSuccessful = false;

            this.model.IsMainWindowBusy = true;

            this.currentProgress = 0;
            this.formulasReadValues = new Dictionary<int, List<Tuple<int, int>>>();

            // The returned timers go to Exit on failure and to StartTimer on success.
            var timers = await Ext.ConnectionTimers.Instance.StopTimers();

            var commandResult = await this.modbus.SendCommandAsync(this.Instrument.Serialport, 1140, true, this.Instrument.Regs.Echo, 5000, 50);

            if (commandResult.Error != ModbusError.NoError)
            {
                return await this.Exit(timers);
            }

            var scaleInfo = new ushort[3];

            var response = await this.modbus.ReadMultipleRegistersAsync(this.Instrument.Serialport, 50, 3, scaleInfo, 0);

            if (response != ModbusError.NoError)
            {
                return await this.Exit(timers);
            }

            // The high word comes first: registers 0x0001 and 0x2000 give 65536 + 8192 = 73728.
            int address = scaleInfo[0] * 65536 + scaleInfo[1];

            // The bound is inclusive, so numberOfFormulas + 1 blocks are read, keyed 0 through
            // numberOfFormulas.
            for (int program = 0; program <= this.numberOfFormulas; program++)
            {
                var buffer = new byte[256];

                // This is the block index: address 73728 with program 2 gives (73728 + 512) / 256
                // = 290, truncated to ushort.
                response = await this.modbus.ReadStreamingAsync(this.Instrument.Serialport, (ushort)((address + 256 * program) / 256), buffer);

                if (response != ModbusError.NoError)
                {
                    Serilog.Log.ForContext<FormulasUploadService>().Error("UploadAsync called");

                    return await this.Exit(timers);
                }

                var parameters = new List<Tuple<int, int>>();

                // Each 8-byte record yields bytes 0–1 as a short and bytes 4–7 as an int, in the
                // machine's byte order. Bytes 2–3 are skipped, giving 32 pairs per block.
                for (int i = 0; i < buffer.Length; i += 8)
                {
                    short first = BitConverter.ToInt16(buffer, i);

                    int second = BitConverter.ToInt32(buffer, i + 4);

                    parameters.Add(new Tuple<int, int>(first, second));
                }

                this.formulasReadValues.Add(program, parameters);

                // This phase covers 0–50 percent: with numberOfFormulas 10, program 5 reports 25.
                this.currentProgress = program * 50d / this.numberOfFormulas;
                this.OnProgressChangedRequest(this.currentProgress);
            }

            this.stepProgress = 10;

            this.GetParameters();

            await this.Download_Tolleranza();

            await this.Download_Volo();

            await this.Download_Lento();

            await this.Download_OPZWQMC();

            await this.Download_OPZWSCARP();

            if (!isInit)
            {
                this.UpdateCurrentValues(this.formulasReadValues, this.tolleranzaReadValues, this.voloReadValues, this.lentoReadValues, this.OPZWQMC_readValues, this.OPZWSCARP_readValues);
            }

            await Ext.ConnectionTimers.Instance.StartTimer(timers);

            this.model.IsMainWindowBusy = false;

            this.downloadSuccessful = true;

            return true;
        }

        private async Task Download_Lento()
        {
            // Progress grows before the early returns, so a skipped or failed read still consumes
            // its step without reporting it.
            this.currentProgress = this.currentProgress + this.stepProgress;

            int program = this.Instrument.SelectedProgram.Value;

            // The read is skipped when Lento is null and the selected program is 15, 16 or 17.
            if (this.Lento == null && program > 14 && program < 18)
            {
                return;
            }

            int step = 2;

            var data = await this.ReadRawDataFromInstrument(1134);

            if (data == null)
            {
                return;
            }

            this.lentoReadValues = new List<double>();

            for (int i = 0; i < data.Length; i += step)
            {
                short value = BitConverter.ToInt16(data, i);

                this.lentoReadValues.Add(value);
            }

            this.OnProgressChangedRequest(this.currentProgress);
        }
    }
}
