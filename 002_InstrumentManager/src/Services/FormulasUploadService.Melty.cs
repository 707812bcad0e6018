/*
 * Each of the four reader methods advances the shared progress counter, checks whether its option
 * applies, then reads one raw block from the instrument by number and splits it into fixed-width
 * integers. They store those integers as doubles in list fields that the rest of the partial class
 * holds. Blocks 1136 and 1138 are split into 4-byte values, and blocks 1132 and 1142 into 2-byte
 * values. A progress event is raised only when a block was actually read. RestartActiveTimer
 * restarts a connection timer and clears the window's busy flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using InstrumentManager.Ext;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.ViewModels;
using Serilog;
using InstrumentManager.Helpers;

namespace InstrumentManager.Services
{
    partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
    {
        public async Task meltysetconfiguration()
        {
            // Progress is added even if the block is skipped or the read returns null, so the next
            // reported value still includes this step.
            this.currentProgress += this.stepProgress;
            // The read runs if the flag is set, if option Id 5 is selected, or if a total-load
            // quantity is present.
            if (OPZWQMC || Instrument.SelectedOpzs.Any(o => o.Id == 5) || OPZWQMC_qtaTotaleCarico != null)
            {
                int size = 4;
                byte[] r = await ReadRawDataFromInstrument(1136);
                if (r != null)
                {
                    int i = 0;
                    // The list is replaced rather than cleared, so values from an earlier read
                    // never remain in it.
                    OPZWQMC_readValues = new List<double>();
                    // The loop expects r.Length to be a multiple of 4. For an 8-byte block, values
                    // are read at offsets 0 and 4, giving two entries; a trailing partial chunk
                    // makes ToInt32 throw.
                    while (i < r.Length)
                    {
                        int scale = BitConverter.ToInt32(r, i);
                        OPZWQMC_readValues.Add(scale);

                        i += size;
                    }
                    // The event is raised only after a successful read. A skipped step only moves
                    // the counter.
                    OnProgressChangedRequest(this.currentProgress);
                }
            }
        }


        public async Task meltyRead()
        {
            this.currentProgress += this.stepProgress;
            // The partial-discharge block is read if its flag is set or a value is assigned.
            if (OPZWSCARP || OPZWSCARP_scaricoParzialeFC != null)
            {
                int size = 4;
                byte[] r = await ReadRawDataFromInstrument(1138);
                if (r != null)
                {
                    int i = 0;
                    int sec = 0;

                    OPZWSCARP_readValues = new List<double>();
                    while (i < r.Length)
                    {

                        sec = BitConverter.ToInt32(r, i);
                        OPZWSCARP_readValues.Add(sec);

                        i += size;
                    }
                    OnProgressChangedRequest(this.currentProgress);
                }
            }
        }

        public async Task MelyScaricoComp()
        {
            this.currentProgress += this.stepProgress;
            if (Tolleranza != null)
            {
                // Tolerance values are 16-bit, so each value covers two bytes. A 6-byte block
                // yields three entries.
                int size = 2;
                byte[] r = await ReadRawDataFromInstrument(1132);
                if (r != null)
                {
                    int i = 0;
                    short p = 0;
                    tolleranzaReadValues = new List<double>();
                    while (i < r.Length)
                    {

                        p = BitConverter.ToInt16(r, i);
                        tolleranzaReadValues.Add(p);

                        i += size;
                    }
                    OnProgressChangedRequest(this.currentProgress);
                }
            }
        }

        public async Task MeltySilColdStartTankVolo()
        {
            this.currentProgress += this.stepProgress;
            if (Volo != null)
            {
                // This is the same 2-byte parsing as the tolerance read, applied to block 1142.
                int size = 2;
                byte[] r = await ReadRawDataFromInstrument(1142);
                if (r != null)
                {
                    int i = 0;
                    short p = 0;
                    voloReadValues = new List<double>();
                    while (i < r.Length)
                    {

                        p = BitConverter.ToInt16(r, i);
                        voloReadValues.Add(p);

                        i += size;
                    }
                    OnProgressChangedRequest(this.currentProgress);
                }
            }
        }

        private async Task<bool> RestartActiveTimer(ConnectionTimers.Timers activeTimer)
        {
            await ConnectionTimers.Instance.StartTimer(activeTimer);
            // Clearing the busy flag frees the main window again, and this happens only after the
            // timer has started.
            model.IsMainWindowBusy = false;
            // It always returns false.
            return false;
        }
    }
}
