/*
 * Holds the per-group formula parameters and the link between them and the instrument, for a class
 * that serves as both upload target and parameter tab. Download passes its init flag to
 * UploadAsync, and Upload returns the result of Execute. Each parameter group has a Download_
 * helper that awaits a read routine, a Set method that loads raw read values into that group, and
 * an Upload_ helper that writes the group back. The upload helpers share the currentProgress and
 * stepProgress fields, and Upload_Volo reports progress through OnProgressChangedRequest.
 */
using InstrumentManager.Ext;
using InstrumentManager.Interfaces;
using InstrumentManager.Models;
using InstrumentManager.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.Services
{
    partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
    {

        List<ObservableCollection<FormulaParameter>> Parameters;
        private Panel panel;

        /// <summary>
        /// Running progress total. It grows by stepProgress for each upload step that advances it
        /// and is passed to OnProgressChangedRequest.
        /// </summary>
        private double currentProgress;
        private int stepProgress;


        ObservableCollection<Parameter> OPZWQMC_qtaTotaleCarico;
        ObservableCollection<Parameter> OPZWSCARP_scaricoParzialeFC;
        ObservableCollection<Parameter> Tolleranza;
        ObservableCollection<Parameter> Volo;
        ObservableCollection<Parameter> Lento;
        private Instrument instrument;

        public Task<bool> Download(bool isInit = false)
        {
            return UploadAsync(isInit);
        }

        int formulaProductStep = 0;
        int maxFormulaProductStep = 30;
        bool passiVariabili = false;

        bool OPZWSCARI = false;

        bool OPZWQMC = false;
        bool OPZWSCARP = false;

        bool downloadSuccessful;

        /// <summary>
        /// Returns the explicitly assigned instrument, or falls back to model.OpenedInstrument
        /// while none has been set.
        /// </summary>
        public Instrument Instrument { get => instrument == null ? model.OpenedInstrument : instrument; set => instrument = value; }
        public bool AutoUpload => true;
        public bool AutoDownload => true;

        /// <summary>
        /// Returns whatever RestartActiveTimer reports for the given timer, so callers leaving an
        /// operation get that timer's restart result.
        /// </summary>
        async Task<bool> Exit(ConnectionTimers.Timers activeTimer)
        {
            return await RestartActiveTimer(activeTimer);
        }

        private async Task Download_Volo()
        {
            // Download NEW Values
            await MeltySilColdStartTankVolo();
        }


        /// <summary>
        /// Scales raw readings into the Volo parameters in collection order. An empty list leaves
        /// every parameter untouched. If the list is shorter than the collection,
        /// ElementAtOrDefault returns 0, so the trailing parameters are set to 0. Extra readings
        /// are ignored.
        /// </summary>
        void SetVolo(List<double> readValues)
        {
            int i = 0;

            if (readValues.Count > 0)
                foreach (Parameter parameter in Volo)
                {
                    // Divides by 10 to the parameter's Decimals, turning an integer reading into a
                    // decimal value. For example, a reading of 1250 with Decimals 2 becomes 12.5.
                    parameter.SetCurrentValue(readValues.ElementAtOrDefault(i) / Math.Pow(10, parameter.Decimals), true);
                    i++;
                }
        }

        void SetLento(List<double> readValues)
        {
            int i = 0;

            if (readValues.Count > 0)
                foreach (Parameter parameter in Lento)
                {
                    parameter.SetCurrentValue(readValues.ElementAtOrDefault(i) / Math.Pow(10, parameter.Decimals), true);
                    i++;
                }
        }

        private async Task Download_OPZWQMC()
        {
            // Download NEW Values
            await meltysetconfiguration();
        }

        /// <summary>
        /// Same scaling rule as SetVolo, applied to the total-load quantity group. SetLento,
        /// SetOPZWSCARP and SetTolleranza follow the same pattern for their own groups.
        /// </summary>
        void SetOPZWQMC(List<double> readValues)
        {
            int i = 0;

            if (readValues.Count > 0)
                foreach (Parameter parameter in OPZWQMC_qtaTotaleCarico)
                {
                    parameter.SetCurrentValue(readValues.ElementAtOrDefault(i) / Math.Pow(10, parameter.Decimals), true);
                    i++;
                }
        }

        private async Task Download_OPZWSCARP()
        {
            // Download NEW Values
            await meltyRead();
        }

        void SetOPZWSCARP(List<double> readValues)
        {
            int i = 0;

            if (readValues.Count > 0)
                foreach (Parameter parameter in OPZWSCARP_scaricoParzialeFC)
                {
                    parameter.SetCurrentValue(readValues.ElementAtOrDefault(i) / Math.Pow(10, parameter.Decimals), true);
                    i++;
                }
        }

        private async Task Download_Tolleranza()
        {
            // Download NEW Values
            await MelyScaricoComp();
        }

        void SetTolleranza(List<double> readValues)
        {
            int i = 0;

            if (readValues.Count > 0)
                foreach (Parameter parameter in Tolleranza)
                {
                    parameter.SetCurrentValue(readValues.ElementAtOrDefault(i) / Math.Pow(10, parameter.Decimals), true);
                    i++;
                }
        }

        public async Task<bool> Upload()
        {
            return await Execute();
        }

        private async Task Upload_OPZWQMC()
        {
            // Upload new values to the instrument
            await UploadFormulasQtaTotaleCarico();
        }

        private async Task Upload_OPZWSCARP()
        {
            // Upload new values to the instrument
            await UploadFormulasScaricoParziale();
        }

        private async Task Upload_Tolleranza()
        {
            // Upload new values to the instrument
            await UploadFormulasTolleranza();
        }

        /// <summary>
        /// Unlike the other upload helpers, this one writes directly and advances progress itself.
        /// The progress step is added before the write and reported only after the write completes.
        /// </summary>
        private async Task Upload_Volo()
        {
            // Upload new values to the instrument
            currentProgress += stepProgress;
            // Casts each parameter's integer value to short and packs it into 2 bytes in the
            // machine's byte order. The bytes are concatenated in collection order and written
            // starting at register 1142, so three parameters produce 6 bytes. Values outside the
            // short range keep only their low 16 bits.
            await WriteRawDataToInstrument(1142, Volo.SelectMany(p => BitConverter.GetBytes((short)p.CurrentIntValue)).ToArray());
            OnProgressChangedRequest(currentProgress);
        }

        private async Task Upload_Lento()
        {
            // Upload new values to the instrument
            await UploadFormulasLento();
        }
    }
}
