/*
 * Reads and writes an instrument's flash memory over Modbus, in sectors of 16 pages of 256 bytes
 * each. Writing sends each sector of a dictionary page by page. It stops a sector early once a
 * page's tag data shows that nothing more follows. Reading either takes sector 0 as a whole, or
 * asks the instrument which sector holds each parameter and reads every such sector once, parsing
 * its 8-byte tag entries. Progress is raised as raw values through two events, with -1 and -2 as
 * markers, and the static helpers at the end turn those values into running totals.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using InstrumentManager.Ext;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Every instance uses the same static Modbus helper, so instances differ only in who
    /// subscribes to their events.
    /// </summary>
    public class SectorsManager
    {
        private static readonly ModbusHelper modbusHelper = new ModbusHelper();

        /// <summary>
        /// Carries the coarse progress value: -1 at the start of a full read or write, then a
        /// per-sector amount.
        /// </summary>
        public event EventHandler ProgressChangedRequest;

        protected void OnProgressChangedRequest(double value)
        {
            ProgressChangedRequest?.Invoke(this, new ProgressEventArgs(value));
        }

        /// <summary>
        /// Carries page-level progress: -1 and -2 as markers, otherwise a page amount or a page
        /// count.
        /// </summary>
        public event EventHandler MinorProgressChangedRequest;

        protected void OnMinorProgressChangedRequest(double val)
        {
            MinorProgressChangedRequest?.Invoke(this, new ProgressEventArgs(val));
        }

        public async Task<ModbusError> WriteFullMemoryAsync(Instrument instrument, Dictionary<int, List<byte>> sectors)
        {
            // Sends -1 first; GetProgressPercentage maps a value of -1 to 0.
            OnProgressChangedRequest(-1);
            foreach (KeyValuePair<int, List<byte>> kvp in sectors)
            {
                ModbusError err = await WriteSectorAsync(instrument, kvp.Key, kvp.Value.ToArray());
                // Writing stops at the first sector that fails, and that sector's code is
                // returned. Sectors written before it are not undone.
                if (err != ModbusError.Ok)
                {
                    Log.ForContext<SectorsManager>().Error($"sector {kvp.Key}, res {err}");
                    return err;
                }

                // Passes the sector's byte count as the progress value, so GetProgressPercentage
                // scales it by 100 divided by the parameter count.
                OnProgressChangedRequest(kvp.Value.Count);
            }
            return ModbusError.Ok;
        }

        private async Task<ModbusError> WriteSectorAsync(Instrument instrument, int index, byte[] data)
        {
            // 4096 bytes is 16 pages of 256, the most one sector can hold.
            if (data.Length > 4096)
                return ModbusError.Unknown;

            // Stays null until a page holding the over tag is found. After that it counts how many
            // more pages must still be written.
            int? tbl = null;
            OnMinorProgressChangedRequest(-1);

            for (int j = 0; j < 16; j++)
            {
                // Short data gives short or empty pages. For example, 1000 bytes gives three pages
                // of 256, one page of 232, and empty pages after that.
                byte[] block = data.Skip(0x100 * j).Take(0x100).ToArray();

                // The page address is the sector index times 16 plus the page number, so sector 2,
                // page 5 goes to address 37.
                ModbusError err = await modbusHelper.WriteStreamingAsync(instrument.Serialport, (ushort)((index * 16) + j), block);
                if (err != ModbusError.Ok)
                {
                    Log.ForContext<SectorsManager>().Error("something wrong!!");
                    ShowError(err);
                    // Any write error is first shown to the user, then returned as Com whatever
                    // its own code was.
                    return ModbusError.Com;
                }

                if (tbl.HasValue)
                {
                    // Each extra page written lowers the count by one, and the loop ends when it
                    // reaches zero. A count of 1 therefore writes exactly one page after the
                    // tagged page.
                    if (--tbl == 0)
                        break;
                }
                else if (block.IndexOfArray(Tags.OverBytes) >= 0)
                {
                    int menu = block.IndexOfArray(Tags.MenuBytes);

                    // If a page has the over tag but no menu tag, writing ends after that page.
                    if (menu < 0)
                        break;

                    // Reads the four bytes after the 4-byte menu tag as the entries length, in the
                    // machine's byte order.
                    int entriesLength = BitConverter.ToInt32(block, menu + 4);

                    if (entriesLength <= block.Length - menu - 8)
                        break;

                    int rem = entriesLength - (block.Length - menu - 8);
                    // Example: a menu tag at offset 200 of a 256-byte page gives 256 - 200 - 8 =
                    // 48. A length of 300 leaves rem 252, so tbl = floor(252 / 256) + 1 = 1 and
                    // exactly one more page is written.
                    tbl = (int)Math.Floor(rem / (double)block.Length) + 1;
                }

                OnMinorProgressChangedRequest(256);
            }

            // -2 closes the sector; GetMinorProgressPercentage maps it to 0.
            OnMinorProgressChangedRequest(-2);
            return ModbusError.Ok;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowError(ModbusError errCode)
        {
            string errorMessage;
            // An Ok code shows nothing, so calls that pass Ok have no visible effect.
            if (errCode != ModbusError.Ok)
            {
                errorMessage = Warnings.E009 + Environment.NewLine;
                // The message joins a resource text, the enum name with the error code, and a
                // longer description of the code.
                errorMessage += Warnings.E + nameof(ModbusError) + errCode + Environment.NewLine;
                errorMessage += ConstantsGetters.ModbusErrorVerbose(errCode);
                IMUtilities.ShowMessageError(errorMessage);
            }
        }

        /// <summary>
        /// Sends command 700, writes the first four ASCII characters of parName into 106-107,
        /// first character in the high byte ("ABCD" gives 0x4142, 0x4344), then reads 106-107 back.
        /// Names shorter than four characters throw on indexing.
        /// </summary>
        private async Task<int> GetParameterSector(Instrument instrument, string parName)
        {
            const ushort regToRead = 106;

            ushort[] res = new ushort[2];

            const ushort data = 700;

            await modbusHelper.SendCommandAsync(instrument.Serialport, data, true, instrument.Regs.Echo, 60000, 50);
            await Task.Delay(100);

            byte[] sector = System.Text.Encoding.ASCII.GetBytes(parName);

            ushort[] regData = { (ushort)((sector[0] << 8) + sector[1]), (ushort)((sector[2] << 8) + sector[3]) };

            await modbusHelper.WriteMultipleRegistersAsync(instrument.Serialport, regToRead, 2, regData, 3);
            await Task.Delay(100);

            // The sector index is the second register as the instrument answers the name.
            await modbusHelper.ReadMultipleRegistersAsync(instrument.Serialport, regToRead, 2, res, 3);
            return res[1];
        }

        #region read

        /// <summary>
        ///     Reads all sectors from the instrument's memory by the DLL scenario.
        /// </summary>
        /// <param name="connectedInstrument">The instrument connected.</param>
        /// <param name="isLegacy">Determines how to read each sector. True if it is a FlashROM image.</param>
        public async Task<SectorsCollection> ReadFullMemoryAsync(Instrument connectedInstrument, bool isLegacy)
        {
            SectorsCollection res;

            OnProgressChangedRequest(-1);

            if (isLegacy)
            {
                // The legacy path reads sector 0 alone and parses no tags.
                res = await ReadRomSecretAsync(connectedInstrument);
            }
            else
            {
                res = await ReadAllSectorsAsync(connectedInstrument);
            }

            return res;
        }

        private async Task<SectorsCollection> ReadRomSecretAsync(Instrument connectedInstrument)
        {
            List<byte> data = await ReadSectorAsync(connectedInstrument, 0, false, true);

            // A failed read gives null. Otherwise the result is a collection flagged true that
            // holds the single raw sector with index 0.
            return data != null
                       ? new SectorsCollection(true)
                         {
                             Sectors = { new Sector { Index = 0, RawBytes = data } }
                         }
                       : null;
        }

        /// <summary>
        ///     Reads all sectors of the instrument's flash memory from a 'classic' MSK driven instrument.
        /// </summary>
        /// <param name="instrument">The connected instrument.</param>
        /// <returns>the collection of all read sectors.</returns>
        private async Task<SectorsCollection> ReadAllSectorsAsync(Instrument instrument)
        {
            // take the formula's parameteres
            SectorsCollection md = new SectorsCollection(false);
            List<Parameter> mainParList = ParameterHelper.GetParameterFunctionalListFromInstrument(instrument);

            Log.ForContext<SectorsManager>().Verbose(BaseStrings.F0InstrumentParameters, mainParList.Count);
            foreach (Parameter par in mainParList)
            {
                // A parameter already found among any read sector's tags is skipped, so no sector
                // is fetched twice for it.
                if (md.Sectors.Any(p => p.Tags.ContainsKey(par.Name)))
                    //ignore
                    continue;

                int missingSectorIndex = await GetParameterSector(instrument, par.Name);

                if (missingSectorIndex == -2)
                    return null;

                Log.ForContext<SectorsManager>().Verbose(BaseStrings.Parity0_ReceivedImageForParameter_1_InSector_2, par.Name, missingSectorIndex);

                // The Add below cannot meet a duplicate key, because names already present in any
                // sector's tags were skipped above.
                if (md.Sectors.Any(p => p.Index == missingSectorIndex))
                {
                    // sector already read without the parameter: present it with default value
                    md.Sectors.First(p => p.Index == missingSectorIndex).Tags.Add(par.Name, (int)par.DefaultVal);
                    continue;
                }

                // An answer of 255 skips the parameter: nothing is read for it and it gets no tag.
                if (missingSectorIndex == 255)
                    continue;

                // Reading stops after the first page that holds the over tag, so the sector may be
                // shorter than 4096 bytes.
                List<byte> data = await ReadSectorAsync(instrument, missingSectorIndex, true, instrument.IsOnePaged);

                // One failed sector throws away everything read so far, and the method returns
                // null.
                if (data == null)
                {
                    // error exit
                    md = null;
                    break;
                }

                Sector sector = new Sector { Index = missingSectorIndex, RawBytes = data };

                Dictionary<string, int> md1 = GetTagsFromBytes(data.ToList());
                if (!md1.ContainsKey(par.Name))
                    // required a parameter which is absent: present it with default value
                    md1.Add(par.Name, (int)par.DefaultVal);
                sector.Tags = md1;

                md.Sectors.Add(sector);

                // Progress grows by the number of tags parsed from the new sector.
                OnProgressChangedRequest(sector.Tags.Count);
            }

            return md;
        }

        /// <summary>
        ///     Reads a number of 16-bit blocks from the instrument starting from specified sector.
        /// </summary>
        /// <param name="instrument">Instrument's object.</param>
        /// <param name="startingIndex">The starting index to be read.</param>
        /// <param name="count">The number of 16-bit blocks in the flash.</param>
        /// <returns>
        ///     <remarks>List of <see cref="byte" /> with new memory image.</remarks>
        /// </returns>
        public async Task<List<byte>> ReadRawSectorsAsync(Instrument instrument, int startingIndex, int count)
        {
            // count is a number of sectors. A sector that fails to read makes the whole result null.
            List<byte> res = new List<byte>();
            // count is a number of whole sectors. Each one adds 4096 bytes, because these reads
            // never stop at the over tag.
            for (int i = 0; i < count; i++)
            {
                List<byte> sector = await ReadSectorAsync(instrument, startingIndex + i, false, false);
                if (sector == null)
                    return null;
                res.AddRange(sector);
            }

            return res;
        }

        private async Task<List<byte>> ReadSectorAsync(Instrument instrument, int startIndex, bool stopAtOver, bool readingOnlyOnePage)
        {
            const int pagesPerBlock = 16;
            const int blockSize = 0x100;
            List<byte> res = new List<byte>();
            for (int i = 0; i < pagesPerBlock; i++)
            {
                // Pages are read in order at address startIndex times 16 plus i.
                byte[] pageContent = await ReadPageAsync(instrument, startIndex * pagesPerBlock + i).ConfigureAwait(false);
                // ReadPageAsync always fills a 256-byte buffer, so in practice a null page is the
                // only thing that fails here.
                if (pageContent != null && pageContent.Length == blockSize)
                {
                    res.AddRange(pageContent);
                }
                else
                {
                    return null;
                }

                if (stopAtOver)
                {
                    // The page that holds the over tag is kept, and later pages are not read. The
                    // result is always a whole number of pages.
                    int overIndex = pageContent.IndexOfArray(Tags.OverBytes);
                    if (overIndex >= 0)
                    {
                        break;
                    }
                }

                // Reports pages read so far (1 to 16). The page that ends the loop early does not
                // report.
                OnMinorProgressChangedRequest(i + 1);
            }

            return res;
        }

        private async Task<byte[]> ReadPageAsync(Instrument instrument, int pageIndex)
        {
            const int retryTimeout = 100; // ms
            const ushort regStart = 0x1000;

            byte[] data = new byte[0x100];

            // wait for instrument response
            ModbusError err;
            // Polls until a read succeeds. Unauthorized, NoData and Com end the read at once with
            // null. Any other error is retried every 100 ms with no limit on the number of tries.
            while ((err = await modbusHelper.ReadStreamingAsync(instrument.Serialport, (ushort)(regStart + pageIndex), data)) != ModbusError.Ok)
            {
                if (err == ModbusError.Unauthorized)
                {
                    OnMinorProgressChangedRequest(-1);
                    return null;
                }

                if (err == ModbusError.NoData)
                {
                    OnMinorProgressChangedRequest(-2);
                    return null;
                }

                if (err == ModbusError.Com)
                {
                    OnMinorProgressChangedRequest(-1);
                    return null;
                }

                await Task.Delay(retryTimeout);
            }

            // receive response
            await Task.Delay(retryTimeout);

            // After the first success the page is read again and the second answer overwrites the
            // buffer. Only this second read is checked and returned.
            err = await modbusHelper.ReadStreamingAsync(instrument.Serialport, (ushort)(regStart + pageIndex), data);

            if (err != ModbusError.Ok)
            {
                ShowError(err);
                return null;
            }

            const byte secretGood1 = 0x87;
            const byte secretGood2 = 0;

            if (data.Length == 0)
                Log.ForContext<SectorsManager>().Error("sector python err");

            // The first page of each sector must hold the expected values at offsets 0 and 5.
            // Otherwise the page is rejected, which makes the whole sector read return null.
            if (pageIndex % 16 == 0 && (data[0] != secretGood1 || data[5] != secretGood2))
            {
                ShowError(ModbusError.BadResponse);
                return null;
            }

            if (pageIndex % 16 == 0)
            {
                // The first page of a sector must also contain the menu tag.
                bool isItemMetadataPresent = data.IndexOfArray(Tags.MenuBytes) >= 0;
                if (!isItemMetadataPresent)
                {
                    ShowError(ModbusError.BadResponse);
                    return null;
                }
            }

            ShowError(ModbusError.Ok);
            Log.ForContext<SectorsManager>().Verbose(BaseStrings.Page_X16_Ok, pageIndex / 16);
            return data;
        }

        #endregion

        #region static methods

        /// <summary>
        /// Parses 8-byte entries: four bytes of tag text in the default encoding, then a 4-byte
        /// integer. Parsing stops at the menu tag, and when a tag repeats, its first value is kept.
        /// </summary>
        public static Dictionary<string, int> GetTagsFromBytes(List<byte> data)
        {
            string tag;
            int value;
            Dictionary<string, int> tags = new Dictionary<string, int>();

            // The loop stops while at least 8 bytes remain, so the last full entry is never
            // parsed. With 16 bytes only the entry at offset 0 is read. With 8 bytes or fewer,
            // including an empty list, the result is an empty dictionary.
            for (int i = 0; i < data.Count - 8; i += 8)
            {
                tag = System.Text.Encoding.Default.GetString(data.Skip(i).Take(4).ToArray());
                value = BitConverter.ToInt32(data.ToArray(), i + 4);

                if (tag == Tags.MenuBytesString)
                    break;

                if (!tags.ContainsKey(tag))
                    tags.Add(tag, value);
            }

            return tags;
        }

        #endregion

        /// <summary>
        /// Adds val times 100 divided by the parameter count to sum, using 100 when the count is 0,
        /// and caps the result at 100. With 20 parameters, sum 30 and val 4, the result is 30 + 20
        /// = 50. With val 20 it would be 130, so 100 is returned. A val of -1 gives 0, and a null
        /// instrument gives 0.
        /// </summary>
        public static double GetProgressPercentage(Instrument instrument, double val, double sum)
        {
            if (instrument == null)
                return 0;

            double start = val;
            int count = instrument.ParametersCount;
            int n = count != 0 ? count : 100;

            double res = sum + (start * 100 / n);

            return Math.Min(start == -1 ? 0 : res, 100);
        }

        /// <summary>
        /// -1 maps to 4096 and -2 to 0. Any other value is added to the running sum, so a sum of
        /// 512 with val 256 gives 768.
        /// </summary>
        public static double GetMinorProgressPercentage(double val, double sum)
        {
            switch (val)
            {
                case -1:
                    return 4096;
                case -2:
                    return 0;
                default:
                    return sum + val;
            }
        }
    }
}
