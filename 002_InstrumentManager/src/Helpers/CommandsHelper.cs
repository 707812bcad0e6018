using System;
using System.Threading.Tasks;
using InstrumentManager.Ext;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using Constants = InstrumentManager.Models.Constants;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using Serilog;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Groups the numeric command codes sent to instruments with helpers that send a command
    /// through ModbusHelper and that poll an instrument until it answers again after a restart.
    /// </summary>
    public static class CommandsHelper
    {
        /// <summary>
        /// Command codes, passed as the command argument to ManageCommand or ManageCommandSimple.
        /// </summary>
        public const ushort Net = 0x07;
        public const ushort SemiAutomaticZero = 0x08;
        public const ushort Gross = 0x09;
        public const ushort KUnlock = 0x13;
        public const ushort KBlock = 0x14;
        public const ushort SetZero = 0x64;
        [Obsolete("Il comando è ora dichiarato nel database per ogni famiglia di dispositivi")]
        public const ushort SaveRCPoint = 0x65;
        public const ushort SetWeightCalCertificate = 0x67;
        [Obsolete("Il comando è ora dichiarato nel database per ogni famiglia di dispositivi")]
        public const ushort ResetRealCalibration = 0x68;
        [Obsolete("Il comando è ora dichiarato nel database per ogni famiglia di dispositivi")]
        public const ushort RemoveRCPoint = 0x69;
        public const ushort SetMvvCalCertificate = 0x6c;
        public const ushort AddCalPointCertificate = 0x6d;
        public const ushort AddCalZeroPointCertificate = 0x70;
        public const ushort SendPasswordUser = 0x78;
        public const ushort SendPassword = 0x79;
        public const ushort GetSector = 0x2bc;
        public const ushort FactoryReset = 0x2bd;
        public const ushort FinalizeSettings = 0x2be;
        // Equalizzazione
        public const ushort DeleteEqualization = 0x179E;
        public const ushort StartEqualization = 0x17A0;
        public const ushort SetEqualizationMode = 0x1A55;
        public const ushort ReadEqualizationMode = 0x1A56;
        public const ushort SetEqualizationPoint = 0x17A2;
        public const ushort EndEqualization = 0x17A4;
        public const ushort MultichannelsStateCommand = 0x17BA;
        public const ushort StartScanChannels = 0x17C6;
        public const ushort ScanChannels = 0x17C8;
        public const ushort ResetAfterScan = 0x17CA;
        public const ushort CancelAndSearchChannels = 0x17CE;
        public const ushort ActivateAutoChannels = 0x17EC;
        public const ushort Restart = 0x270F;
        public const ushort GetEE_Formule = 0x474;
        public const ushort Get_Tolleranza = 0x46C;
        public const ushort Get_Lento = 0x46E;
        public const ushort Get_TotaleFormula = 0x470;
        public const ushort Get_SetScarico = 0x472;
        public const ushort Get_Volo = 0x476;
        public const ushort Get_PrinterHeaders = 0x466;
        public const ushort Get_JollyCharset = 0x468;
        public const ushort Get_JollyMessages = 0x478;
        public const ushort Set_Program = 0x4B1;
        public const ushort Set_Tsim = 0x179C;

        private static readonly ApplicationModel model = ApplicationModel.Instance;
        private static readonly ModbusIdentityMethods identityMethods = new ModbusIdentityMethods(null);

        /// <summary>
        /// Sends the command with a fixed 60-second timeout and 50 ms inner delay, using the
        /// instrument's Echo register. The result becomes true only for ModbusError.Ok, and no
        /// message is shown to the user.
        /// </summary>
        public static async Task<bool> ManageCommand(Instrument instrument, ushort command, bool usesEcho)
        {
            var modbusHelper = new ModbusHelper();
            var res = await modbusHelper.SendCommandAsync(instrument.Serialport,
                                                          command,
                                                          usesEcho,
                                                          instrument.Regs.Echo,
                                                          timeoutMilliseconds : 60000,
                                                          innerDelay : 50);
            return res.Error == ModbusError.Ok;
        }

        /// <summary>
        /// Does the same send as ManageCommand but with an adjustable timeout and delay. It returns
        /// the whole CommandResult so callers can read the error code themselves.
        /// </summary>
        public static async Task<CommandResult> ManageCommandSimple(Instrument instrument, ushort command,
                                                                    bool usesEcho = true,
                                                                    bool silent = false,
                                                                    int timeoutMilliseconds = 60000,
                                                                    int innerDelay = 50)
        {
            var modbusHelper = new ModbusHelper();
            var commandRes = await modbusHelper.SendCommandAsync(instrument.Serialport,
                                                                 command,
                                                                 usesEcho,
                                                                 instrument.Regs.Echo,
                                                                 timeoutMilliseconds : timeoutMilliseconds,
                                                                 innerDelay : innerDelay);
            // Unless silent is set, a failed command shows an error message built from warning
            // E030, the verbose error text and the raw error name. The result is returned in
            // either case.
            if (commandRes.Error != ModbusError.Ok && !silent)
                IMUtilities.ShowMessageError(Warnings.E030 + Environment.NewLine +
                                             commandRes.Error.ModbusErrorVerbose() + Environment.NewLine +
                                             Environment.NewLine + nameof(ModbusError) +
                                             commandRes.Error);

            return commandRes;
        }

        /// <summary>
        /// Polls the instrument until it returns a readable identity or the time window ends, and
        /// returns null on timeout. The window is 30000 ms plus msToWaitBeforeConnecting, and no
        /// reads are attempted until that delay has passed.
        /// </summary>
        public static async Task<ModbusIdentity> WaitForReboot(Instrument instrument, IProgress<long> progress, int msToWaitBeforeConnecting = 0)
        {
            var msToWait = 30000L + msToWaitBeforeConnecting;
            ModbusIdentity resIdentity = null;
            var logger = Log.ForContext(typeof(CommandsHelper));
            logger.Information("Inizio attesa del riavvio del dispositivo");
            var modbusHelper = new ModbusHelper();
            // Polling starts from the first listed baud rate. When the method returns, the port
            // keeps whichever rate was set last.
            var Baud = Constants.Collections.BaudRates[0];
            instrument.Serialport.BaudRate = Baud;
            var timeNow = DateTime.Now;
            var timeElapsed = 0.0;
            
            do
            {
                timeElapsed = (DateTime.Now - timeNow).TotalMilliseconds;

                // Progress is a percentage of the whole window. With msToWaitBeforeConnecting =
                // 5000 the window is 35000 ms, so 17500 ms elapsed reports 50. Elapsed time is
                // sampled before the delay, so the value can reach 100 or more only on the final
                // pass.
                progress?.Report((long)(timeElapsed * 100D / msToWait));

                // Spaces the polls about 150 ms apart, on top of the time each read takes.
                await Task.Delay(150);
                
                if (timeElapsed >= msToWaitBeforeConnecting)
                {
                    ushort[] regs;
                    // Instruments with HasSystemReady are probed at register 0xA2. Other
                    // instruments are probed at register 0, where only a successful reply matters.
                    var resReadStatus = await modbusHelper.ReadMultipleRegistersAsync(instrument.Serialport,
                                                                                         instrument.HasSystemReady ? (ushort)0xA2 : (ushort)0, 
                                                                                         1,
                                                                                         regs = new ushort[1]);

                    if (resReadStatus == ModbusError.Ok)
                    {
                        // For HasSystemReady instruments the identity is read only while bit 1 of
                        // the status register is clear. For other instruments any successful reply
                        // is enough. A null identity keeps the loop going.
                        if (!instrument.HasSystemReady || (regs[0] & 0b10) != 0b10)
                        {
                            resIdentity = await identityMethods.ReadIdentityProcedure(instrument.Serialport);
                        }
                    }
                    else
                    {
                        // A failed read moves to the next baud rate and wraps to the first after
                        // the last. Each rate in the list is therefore tried in turn until one
                        // answers or the window ends.
                        Baud = Constants.Collections.BaudRates.NextOfCyclic(Baud);
                        instrument.Serialport.BaudRate = Baud;
                    }
                }

                // Leaves as soon as an identity has been read, without waiting for the rest of the
                // window.
                if (resIdentity != null) break;
            }
            while (!(timeElapsed >= msToWait));

            // Null here means no identity was obtained within the window at any of the rates
            // tried.
            return resIdentity;
        }
    }
}
