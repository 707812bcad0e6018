/*
 * Flashes firmware by handing a file to an external loader process over a serial port, once the
 * instrument accepts a boot request. LaunchFlashingProcess frees the port, resets the shared
 * progress state, builds the loader command line from the port name, updateBaud and the file, and
 * subscribes to the process's exit and output events. PerformUpdateBOSSA then checks
 * progress.ProgressError. A failed fast attempt is retried once at 9600 baud through
 * StartFlashingProcess, and every other outcome ends in ExitFlashing.
 */
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Logger = Serilog.Log;
using System.Linq;
using System.IO.Ports;

namespace InstrumentManager.Helpers
{
    internal partial class FWUpdateHelper
    {
        /// Launches the loader process with the input file.
        public async Task LaunchFlashingProcess(SerialPort port, string fileName)
        {
            // The port is closed so the loader, which receives only its name, can open it itself.
            await ModbusHelper.ClosePort(port);

            // The run starts out marked as failed, and PerformUpdateBOSSA treats a value still
            // true as a failed run.
            progress.ProgressError = true;
            partTimeSpan = TimeSpan.Zero;
            progress.ProgressBps = 0;
            progress.ProgressMin = 0;
            // The progress range is the file size in bytes, for example 0 to 262144 for a 256 KiB
            // image.
            progress.ProgressMax = new FileInfo(fileName).Length;

            var loaderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Module.ri<string>(-2003310985), Module.rh<string>(-1541036638));
            atmelLoaderArguments = string.Concat(new[] { Module.rj<string>(-1456632917),
            port.PortName, Module.rk<string>(-1154739737), updateBaud.ToString(), Module.rg<string>(487491596), fileName,
            Module.rk<string>(279161987)});

            var startInfo = new ProcessStartInfo();
            startInfo.FileName = loaderPath;
            startInfo.Arguments = atmelLoaderArguments;
            // Redirecting output and error requires UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardInput = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            try
            {
                AddStatusText(Module.rj<string>(-77148177));

                var bootArgs = new BootRequestEventArgs();

                // This task is not awaited. The boot request runs in the background while this
                // thread blocks on mre, and bootArgs.status is read only after that wait returns.
                Task.Run(new Action(() => RequestBoot(bootArgs)));

                mre.WaitOne();

                if (bootArgs.status == BootRequestEventArgs.RequestStatus.REFUSED)
                {
                    AddStatusText(Module.ri<string>(-1717208994));
                    // A refused boot ends through FinalizeUpdate, whereas the exceptions below end
                    // through ExitFlashing.
                    await FinalizeUpdate();
                }
                else
                {
                    AddStatusText(Module.rh<string>(451446979));
                    procedureAborted = false;
                    AddStatusText(Module.rh<string>(-2041218194));

                    progress.FwUpdateStep = FlashProgress.FlashProcessSteps.Flashing;
                    SaveRestoreProcedure();

                    atloaderProcess = Process.Start(startInfo);
                    // Without this, the Exited handler is never raised. The method returns while
                    // the loader is still running.
                    atloaderProcess.EnableRaisingEvents = true;
                    atloaderProcess.Exited += UpdateViaAtmelLoader_Exited;
                    atloaderProcess.OutputDataReceived += UpdateViaAtmelLoader_OutputDataReceived;
                    atloaderProcess.ErrorDataReceived += UpdateViaAtmelLoader_OnError;
                    // Output and error events fire only after asynchronous reading has begun.
                    atloaderProcess.BeginOutputReadLine();
                    atloaderProcess.BeginErrorReadLine();

                    AddStatusText(Module.rg<string>(1074580284));
                }
            }
            catch (FileNotFoundException)
            {
                AddStatusText(Module.rj<string>(838191202));

                await ExitFlashing();
            }
            catch (Exception ex)
            {
                // If there is no inner exception, the message ends with an empty line.
                AddStatusText(Module.rj<string>(-1633654812) + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.Message + Environment.NewLine + ex.InnerException?.Message);
                await ExitFlashing();
            }
        }

        /// Retries a failed fast update at the slow baud rate; otherwise ends the flashing.
        public async void PerformUpdateBOSSA()
        {
            if (progress.ProgressError)
            {
                if (attemptFastUpdate)
                {
                    AddStatusText(Module.rg<string>(-2139694695));
                    AddStatusText(Module.rg<string>(-602468045));

                    // attemptFastUpdate is cleared here, so a second failure at 9600 baud falls
                    // through to the error branch and ExitFlashing.
                    updateBaud = 9600;
                    attemptFastUpdate = false;

                    instrument.DownloadedSectors.AttemptFastUpdate = attemptFastUpdate;
                    progress.ProgressError = false;
                    await StartFlashingProcess();
                    return;
                }

                progress.ProgressError = true;
                AddStatusText(Module.rk<string>(-1112628012));
            }

            await ExitFlashing();
        }
    }
}
