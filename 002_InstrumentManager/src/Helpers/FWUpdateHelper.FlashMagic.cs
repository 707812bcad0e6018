/*
 * Flashes instrument firmware by one of two routes: launching an external Flash Magic executable
 * against a serial port, or sending the binary directly over XModem. Run_FlashMagic checks that
 * the tool and the file exist and prepares the instrument. For one hardware type that means a
 * Modbus command; for the others it is a boot request awaited on a shared wait handle. It then
 * closes the port and starts the tool from a BackgroundWorker whose handlers live elsewhere.
 * Update_Firmware reads the file, sizes the progress range in KiB and starts an XModem worker once
 * a fresh set-up reports Idle. Both routes report failure through status text, the progress error
 * flag and a clean-up call.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;
using InstrumentManager.Models;
using XModemProtocol;

namespace InstrumentManager.Helpers
{
    internal partial class FWUpdateHelper
    {
        private async Task<int> Run_FlashMagic(string fileName, SerialPort port)
        {
            // result is never reassigned, so every return gives -1; completion is reported through
            // the worker handlers rather than through this value.
            int result = -1;
            progress.FwProgressValue = 1.0;
            progress.ProgressMin = 0L;
            // 0x80000 is 524288, and 524288 / 1024 gives 512, so the bar runs from 0 to 512 and
            // FMPreviousAddress starts at that top value.
            progress.ProgressMax = Convert.ToInt32("80000", 16) / 1024;
            FMPreviousAddress = progress.ProgressMax;
            string fmPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlashMagic", "FM.exe");
            string fileN = fileName;
            FileInfo fileInfo = new FileInfo(fmPath);
            if (!fileInfo.Exists || !File.Exists(fileN))
            {
                // The message depends on which check failed: if the tool exists, the firmware file
                // must be the missing one.
                AddStatusText(fileInfo.Exists ? "FWUPDATE: Firmware file NOT FOUND!" : "FWUPDATE: Flash Magic NOT FOUND!");
                progress.ProgressError = true;
                await ExitFlashing();
                return -1;
            }
            string port_name = port.PortName;
            if (IMUtilities.TypeFromCode(instrument.SelectedHwCode.Code) == HwType.LCB)
            {
                AddStatusText("FWUPDATE: Log into the instrument");
                // This branch changes no port name; after sending the command it waits a fixed 10
                // seconds before going on.
                await modbusHelper.SendCommandAsync(instrument.Serialport, 1207, false, 0, 60000, 50);
                await Task.Delay(10000);
            }
            else
            {
                AddStatusText("Booting instrument into ISP Mode, please power cycle the instrument now...");
                BootRequestEventArgs bootArgs = new BootRequestEventArgs();
                // RequestBoot runs unawaited, and WaitOne blocks this thread until the shared
                // handle is signalled, so bootArgs is read only after that.
                Task.Run(() => RequestBoot(bootArgs));
                mre.WaitOne();
                if (bootArgs.status == BootRequestEventArgs.RequestStatus.REFUSED)
                {
                    AddStatusText("FWUPDATE: Boot request refused");
                    progress.ProgressError = true;
                    await FinalizeUpdate(null);
                    return result;
                }
                AddStatusText("Now flashing the instrument's processor....");
                // A port named in the boot reply overrides the instrument's own port; null or
                // empty keeps the original.
                if (!string.IsNullOrEmpty(bootArgs.RS232))
                {
                    port_name = bootArgs.RS232;
                }
                AddStatusText("FWUPDATE: Using port " + port_name);
            }
            // The port is closed before the tool starts, so this process no longer holds it when
            // its name is passed on.
            await ModbusHelper.ClosePort(port);
            procedureAborted = false;
            // The arguments are -reset, the controller, the port, the baud rate, then the file
            // path in quotes so that spaces survive.
            string argsV12 = string.Format("-reset {0} {1} {2} \"{3}\"", new object[]
            {
                instrument.UC,
                port_name,
                updateBaud,
                fileN
            });
            flashMagicProcess = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = fileInfo.FullName;
            startInfo.Arguments = argsV12;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            flashMagicProcess.StartInfo = startInfo;
            BackgroundWorker flashMagicExecutor = new BackgroundWorker();
            flashMagicExecutor.WorkerReportsProgress = true;
            flashMagicExecutor.DoWork += FlashMagicExecutor_DoWork;
            flashMagicExecutor.RunWorkerCompleted += FlashMagicExecutor_RunWorkerCompleted;
            AddStatusText("FWUPDATE: Flashmagic executing");
            flashMagicExecutor.RunWorkerAsync();
            // This returns at once while the worker is still running the tool.
            return result;
        }

        private async Task Update_Firmware(SerialPort port, string fileName)
        {
            Exception error = null;
            try
            {
                port.BaudRate = updateBaud;
                byte[] fw_binary_data = File.ReadAllBytes(fileName);
                // Integer division truncates, so a 1500-byte file gives a maximum of 1.
                progress.ProgressMax = fw_binary_data.Length / 1024;
                progress.FwProgressValue = 0.0;
                // The worker is started only once the new xmodem reports Idle, so a running
                // transfer is never cancelled; any other state cancels the set-up and sets it up again.
                while (true)
                {
                    SetupXModem(port, fw_binary_data);
                    if (xmodem.State == XModemStates.Idle)
                    {
                        SetupXModemWorker(port).RunWorkerAsync();
                        break;
                    }
                    xmodem.CancelOperation();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            // Failures from reading the file or setting up XModem arrive here, and clean-up is
            // awaited outside the catch block.
            if (error != null)
            {
                AddStatusText("FWUPDATE: Firmware update failed:" + Environment.NewLine + error.Message + Environment.NewLine + ((error.InnerException != null) ? error.InnerException.Message : null));
                progress.ProgressError = true;
                await ExitFlashing();
            }
        }
    }
}
