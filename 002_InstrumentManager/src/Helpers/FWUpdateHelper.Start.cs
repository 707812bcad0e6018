using InstrumentManager.Models;
using InstrumentManager.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading.Tasks;

namespace InstrumentManager.Helpers
{
    partial class FWUpdateHelper
    {
        private async Task StartFirmwareUpdate()
        {
            progress.FwUpdateStep = FlashProgress.FlashProcessSteps.Update;

            #region Exit bootloader & go live
            // Beyond step 2 this call only leaves flashing mode; no update route is chosen or
            // started.
            if (FlashProcessStep > FlashProgress.FlashProcessSteps.Flashing)
            {
                await ExitFlashing();
                return;
            }
            #endregion

            #region Start FW update
            // A running stopwatch is reused so elapsed time carries across repeated calls.
            if (watch == null || !watch.IsRunning)
            {
                watch = Stopwatch.StartNew();
                progress.WatchTimer = watch;
            }
            progress.InfoStatusText = Warnings.FW021;
            #endregion

            // Case-insensitive substring match, so fwPostfix anywhere in UC picks the self update,
            // and it wins over the exact "XMODEM_UC" check.
            if (instrument.UC.IndexOf(fwPostfix, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                #region Try self FW update
                AddStatusText("Self firmware update selected.");
                progress.ProgressIndeterminate = false;
                // Only adds a status line; the upload runs whether or not the port is open.
                if (modbusHelper.IsOpen(instrument.Serialport))
                {
                    AddStatusText("Instrument port is open, uploading firmware.");
                }
                await UpdateViaAtmelLoader(instrument.Serialport, fwFilePath);
                #endregion
            }
#if false
            else if (instrument.UC == "XMODEM_UC")
            {
                #region Try USB FW update
                AddStatusText("XModem1K update selected.");
                progress.ProgressIndeterminate = false;
                AddStatusText("Waiting for boot request...");

                BootRequestEventArgs bootArgs = new BootRequestEventArgs();
                void onBootRequested(object s, BootRequestEventArgs e)
                {
                    bootArgs = e;
                    mre.Set();
                }

                // The handler is attached on a worker thread that also waits on mre, so it
                // detaches once the boot request sets mre.
                Task.Run(() =>
                {
                    if (fwUpdateHelper != null)
                        fwUpdateHelper.BootRequested += onBootRequested;
                    mre.WaitOne();
                    if (fwUpdateHelper != null)
                        fwUpdateHelper.BootRequested -= onBootRequested;
                });
                // Blocks this thread until onBootRequested sets mre; bootArgs then holds that
                // event's arguments.
                mre.WaitOne();

                // Only REFUSED stops here; any other status goes on to the upload.
                if (bootArgs.status == BootRequestEventArgs.RequestStatus.REFUSED)
                {
                    AddStatusText("FW component updaded failed :-(");
                    progress.ProgressError = true;
                    await FinalizeUpdate(null);
                    return;
                }

                AddStatusText("Firmware update started...");
                procedureAborted = false;
                AddStatusText($"Failed firmware update over {instrument.Serialport.PortName}" + ". Trying via other update methods!");
                await UpdateViaXModem1K(instrument.Serialport, fwFilePath);
                #endregion
            }
            else
            {
                #region Try FlashMagic update
                AddStatusText("FlashMagic update selected.");
                progress.ProgressIndeterminate = false;
                await UpdateViaFlashMagic(instrument.Serialport, fwFilePath);
                #endregion
            }
#endif
        }
    }
}
