/*
 * Prepares and starts a firmware flashing run for one instrument. It stores the instrument and
 * file, chooses update or restore mode from the instrument's recovery flag, resets the shared
 * progress object and hooks the sectors manager's progress events. It then stops the connection
 * timers and writes header status lines. In update mode it checks the serial connection; in
 * restore mode it reloads the saved step and restore file. Finally it hands over to
 * StartFlashingProcess.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading.Tasks;
using InstrumentManager.Ext;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using Newtonsoft.Json;
using Serilog;

namespace InstrumentManager.Helpers
{
    internal partial class FWUpdateHelper
    { 
       /// <summary>
       /// Assigns the shared fields before awaiting StartFlashingProcess. A failed connection check
       /// leaves through ExitFlashing and never reaches it.
       /// </summary>
       private async Task InitUpdate(Instrument instrument, string flashFwFile)
        {
            this.instrument = instrument;
            fwFilePath = flashFwFile;
            updateMode = instrument.IsRecovery ? UpdateMode.RESTORE : UpdateMode.UPDATE;
            progress = new FlashProgress(progressHandler)
            {
                FwUpdateStep = FlashProgress.FlashProcessSteps.Idle,
                ProgressError = false,
                PreventClosing = true,
                IsRunning = true,
                FwProgressValue = 0,
                ProgressMax = 100,
                StatusText = System.String.Empty
            };
            updateBaud = 115200; // default update baud rate
            // Subscribed before flashing starts so that progress from the sectors manager reaches
            // this helper's handlers.
            sectorsManager.ProgressChangedRequest += OnProgressUpdate;
            sectorsManager.MinorProgressChangedRequest += OnMinorProgressUpdate;

            // Awaited so that the timers are stopped before the connection check and flashing
            // begin.
            await ConnectionTimers.Instance.StopTimers();

            if (updateMode == UpdateMode.UPDATE)
            {
                AddStatusText($"{Module.rj<string>(638496879)}{DateTime.Now}");
            }
            else
            {
                AddStatusText($"{Module.rh<string>(-1916977556)}{DateTime.Now}");
            }

            AddStatusText(
                string.Format(Module.rk<string>(663220919), instrument.Name, instrument.SelectedFwVersion, instrument.SerialNumber));
            AddStatusText($"{Module.rh<string>(-321342141)}{new FileInfo(flashFwFile).Name}");
            startingHwCode = instrument.SelectedHwCode;
            startingApproval = instrument.SelectedApproval;

            // In update mode the starting firmware range and port are recorded in
            // DownloadedSectors, then the connection is checked. On failure the error flag is set
            // and ExitFlashing ends the run.
            if (updateMode != UpdateMode.RESTORE)
            {
                instrument.DownloadedSectors.StartingFwFamilyVersion = new VersionRange(instrument.FirmwareFrom, instrument.FirmwareTo);
                instrument.DownloadedSectors.FWPortName = instrument.Serialport.PortName;

                bool result = await modbusHelper.CheckConnection(instrument.Serialport);
                if (!result)
                {
                    AddStatusText(Warnings.E052);
                    progress.ProgressError = true;
                    AddStatusText(Module.rh<string>(-1511886747));
                    await ExitFlashing();
                    return;
                }
            }
            else
            {
                // Restore resumes from the step stored in DownloadedSectors, and a copy of it is
                // kept in savedFlashProcessStep.
                FlashProcessStep = instrument.DownloadedSectors.UpdateStep;
                savedFlashProcessStep = FlashProcessStep;

                RestoreFilePath = instrument.RecoveryFilePath;
                // Without fast update the baud rate drops from the default 115200 to 9600.
                if (!instrument.DownloadedSectors.AttemptFastUpdate)
                {
                    attemptFastUpdate = false;
                    updateBaud = 9600;
                    AddStatusText(Module.rg<string>(-349814840));
                }
            }

            AddStatusText($"{Module.rk<string>(2071855608)}{instrument.Serialport.PortName}");
            progress.InfoStatusText = Warnings.FW021;
            AddStatusText(Module.rg<string>(1196679134));

            // Reached after a passed connection check or in restore mode.
            await StartFlashingProcess();
        }
    }
}
