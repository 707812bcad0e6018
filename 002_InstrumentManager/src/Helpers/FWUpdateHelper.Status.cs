using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using InstrumentManager.Ext;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using Serilog;

namespace InstrumentManager.Helpers
{
	partial class FWUpdateHelper
	{
#if false
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateViaFlashMagic_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			// Data is null once the output stream closes.
			if (!string.IsNullOrEmpty(e.Data))
			{
				if (e.Data.IndexOf("Address:", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					if (e.Data.IndexOf("Address:", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						int currentPosition = Convert.ToInt32(e.Data.Substring(e.Data.IndexOf("Address:", StringComparison.OrdinalIgnoreCase) + "Address:".Length, 10).Trim(), 16);
						// Remaining kilobytes turned into progress: ProgressMax 256 and address
						// 65536 give (262144 - 65536) / 1024 = 192.
						progress.FwProgressValue = (int)(progress.ProgressMax * 1024L - currentPosition) / 1024;
						// A stopwatch not yet started gives no interval to measure a rate against.
						if (watch.Elapsed != TimeSpan.Zero)
						{
							TimeSpan span = watch.Elapsed - partTimeSpan;
							// Bytes per millisecond since the previous address line. It is
							// positive only while the address decreases.
							progress.ProgressBps = (FMPreviousAddress - currentPosition) / span.TotalMilliseconds;
							progress.FwUpdateStep = FlashProgress.FlashProcessSteps.Flashing;
							SaveRestoreProcedure();
						}
						FMPreviousAddress = currentPosition;
						partTimeSpan = watch.Elapsed;
					}
					AddStatusText("Flash Magic : " + e.Data);
				}
				else
				{
					if (e.Data.IndexOf("Error", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						AddStatusText("Flash Magic :" + e.Data);
					}
				}
				// Every non-empty line overwrites this flag, so it ends false only when the last
				// line seen contains "Successfully completed".
				progress.ProgressError = e.Data.IndexOf("Successfully completed", StringComparison.OrdinalIgnoreCase) < 0;
			}
		}
#endif

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddStatusText(string t)
		{
			if (!string.IsNullOrEmpty(t))
			{
				// The suffix is added only when missing, so it is never doubled.
				progress.StatusText = t + (t.EndsWith("STATUS_SUFFIX") ? "" : "STATUS_SUFFIX") + Environment.NewLine;
				Log.ForContext<FWUpdateHelper>().Information("Sending " + instrument.Serialport?.PortName + " >>>> " + t);
			}
		}

		private void AddAlertMessage(string t)
		{
			while (!string.IsNullOrEmpty(t))
			{
				progress.UserAlertMessage = t;
				EventHandler eventHandler = AlertUserEventHandler;
				if (eventHandler != null)
				{
					eventHandler(this, new FlashUpdateProgressEventArgs(progress));
				}
				// Cleared after notifying, so later progress events do not repeat the alert.
				progress.UserAlertMessage = string.Empty;
				break;
			}
		}

		public void AbortProcess()
		{
			cts.Cancel();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void KillFlashTasks()
		{
			// Each stop has its own try, so one failure does not skip the others.
			if (this.atloaderProcess != null && !this.atloaderProcess.HasExited)
			{
				try
				{
					this.atloaderProcess.Kill();
				}
				catch (Exception ex)
				{
					Log.ForContext<FWUpdateHelper>().Error("Problem trying to kill AtLoader process, details... " + ex.Message);
				}
			}
			if (this.flashMagicProcess != null && !this.flashMagicProcess.HasExited)
			{
				try
				{
					this.flashMagicProcess.Kill();
				}
				catch (Exception ex)
				{
					Log.ForContext<FWUpdateHelper>().Error("Problem trying to kill FlashMagic process, details... " + ex.Message);
				}
			}
#if false
			if (this.xmodem != null)
			{
				try
				{
					this.xmodem.CancelOperation();
				}
				catch (Exception ex)
				{
					Log.ForContext<FWUpdateHelper>().Error("Problem trying to abort Xmodem upload, details... " + ex.Message);
				}
			}
#endif
		}
	}
}
