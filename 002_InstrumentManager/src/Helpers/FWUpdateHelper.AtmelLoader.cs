using System;
using System.IO.Ports;
using System.Threading.Tasks;
using InstrumentManager.Models;

namespace InstrumentManager.Helpers
{
    partial class FWUpdateHelper
    {
        /// <summary>
        /// An instrument whose microcontroller (Instruments.uC) contains this text is flashed through the AtmelLoader.
        /// </summary>
        private const string fwPostfix = "AVR";

        private void progressHandler(object sender, EventArgs e) => ProgressChangedRequest?.Invoke(this, e);

        private void OnProgressUpdate(object sender, EventArgs e) => progress.FwProgressValue = ((ProgressEventArgs)e).CurrentValue;

        private void OnMinorProgressUpdate(object sender, EventArgs e) => progress.FwMinorProgressValue = ((ProgressEventArgs)e).CurrentValue;

        /// <summary>
        /// The view model writes its answer into bootArgs, then sets mre.
        /// </summary>
        private void RequestBoot(BootRequestEventArgs bootArgs) => BootRequestEventHandler?.Invoke(this, bootArgs);

        /// <summary>
        /// Returns once the loader has ended; its Exited handler goes on with the result.
        /// </summary>
        private async Task UpdateViaAtmelLoader(SerialPort port, string fileName)
        {
            await LaunchFlashingProcess(port, fileName);
            atloaderProcess?.WaitForExit();
        }

        /// <summary>
        /// After a flash without error the instrument is restarted (reboot request, answered through mre)
        /// and must answer with its identity; a restore then writes the saved configuration back, and the
        /// update is finished.
        /// </summary>
        private async Task ExitFlashing()
        {
            if (!progress.ProgressError)
            {
                progress.FwUpdateStep = FlashProgress.FlashProcessSteps.Wait;
                RebootRequestEventHandler?.Invoke(this, new BootRequestEventArgs());
                mre.WaitOne();
                progress.ProgressError = await ConnectWithBaudIndex() == null;
                if (!progress.ProgressError && updateMode == UpdateMode.RESTORE)
                    progress.ProgressError = await RestoreFunctions.UploadIdentity(instrument, instrument, true, sectorsManager) != Constants.Collections.ModbusError.Ok;
            }

            await FinalizeUpdate(RestoreFilePath != null);
        }
    }
}
