/*
 * Serialises four per-formula value sectors into byte arrays and sends each one to the instrument
 * through WriteRawDataToInstrument, each under its own numeric target. Every method first adds
 * stepProgress to the shared currentProgress. Then, only when its collection is non-null, it packs
 * each item's CurrentIntValue in BitConverter's machine byte order, awaits the write and reports
 * progress. A skipped sector still advances currentProgress, so the next reported value includes
 * it.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Serilog;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using System.Windows;

namespace InstrumentManager.Services
{
    partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
    {
        private async Task UploadFormulasLento()
        {
            int selectedProgram;
            byte[] finalFormula;

            currentProgress += stepProgress;
            selectedProgram = Instrument.SelectedProgram.Value;

            //Settore Lento
            if (Lento != null)
            {
                // Sized from the list itself, two bytes per value, so three items give six bytes.
                finalFormula = new byte[2 * Lento.Count];
                var i = 0;
                foreach (var item in Lento)
                {
                    // The short cast keeps only the low 16 bits, so values outside -32768..32767
                    // wrap.
                    Buffer.BlockCopy(BitConverter.GetBytes((short)item.CurrentIntValue), 0, finalFormula, i, 2); i += 2;
                }

                await WriteRawDataToInstrument(1134, finalFormula);
                OnProgressChangedRequest(currentProgress);
            }
        }

        private async Task UploadFormulasQtaTotaleCarico()
        {
            byte[] finalFormula;

            currentProgress += stepProgress;

            //Settore OPZWQ
            if (OPZWQMC_qtaTotaleCarico != null)
            {
                // Sized by numberOfFormulas, not by the list: more items than that makes BlockCopy
                // throw, and fewer leave trailing zero bytes.
                finalFormula = new byte[4 * numberOfFormulas];
                var i = 0;
                foreach (var item in OPZWQMC_qtaTotaleCarico)
                {
                    // Full four-byte int per formula, unlike the two-byte Lento and Tolleranza
                    // sectors.
                    Buffer.BlockCopy(BitConverter.GetBytes(item.CurrentIntValue), 0, finalFormula, i, 4); i += 4;
                }

                await WriteRawDataToInstrument(1136, finalFormula);
                OnProgressChangedRequest(currentProgress);
            }
        }

        private async Task UploadFormulasScaricoParziale()
        {
            byte[] finalFormula;

            currentProgress += stepProgress;

            //Settore OPZWSCA
            if (OPZWSCARP_scaricoParzialeFC != null)
            {
                finalFormula = new byte[4 * numberOfFormulas];
                var i = 0;
                foreach (var item in OPZWSCARP_scaricoParzialeFC)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(item.CurrentIntValue), 0, finalFormula, i, 4); i += 4;
                }

                await WriteRawDataToInstrument(1138, finalFormula);
                OnProgressChangedRequest(currentProgress);
            }
        }

        private async Task UploadFormulasTolleranza()
        {
            byte[] finalFormula;

            currentProgress += stepProgress;

            //Settore Tolleranza
            if (Tolleranza != null)
            {
                // Two bytes per formula, so 10 formulas give 20 bytes, with the same truncating
                // short cast below.
                finalFormula = new byte[2 * numberOfFormulas];
                var i = 0;
                foreach (var item in Tolleranza)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes((short)item.CurrentIntValue), 0, finalFormula, i, 2); i += 2;
                }

                await WriteRawDataToInstrument(1132, finalFormula);
                OnProgressChangedRequest(currentProgress);
            }
        }
    }
}
