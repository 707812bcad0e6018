using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using InstrumentManager.Properties;
using InstrumentManager.Ext;
using Serilog;
using InstrumentManager.Models;
using Constants = InstrumentManager.Models.Constants;
using static InstrumentManager.Models.Constants;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Methods;
using System.Threading;
using System.Linq;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// The helper holds no port of its own. Every operation takes the SerialPort to use, and the
    /// identity methods get this instance to talk through.
    /// </summary>
    public sealed class ModbusHelper
    {
        private readonly ModbusIdentityMethods identityMethods;

        public ModbusHelper()
        {
            identityMethods = new ModbusIdentityMethods(this);
        }

        #region Identity Methods

        /// <summary>
        /// Checks all the available serial ports for modbus identities, 
        /// and populates the ModbusIdentityCollection with compatible instruments
        /// </summary>
        public async Task<bool> SearchForSerialIdentities(ObservableCollection<ModbusIdentity> scannedIdentities, IProgress<double> currentProgress = null)
        {
            var availablePorts = SerialPortFactory.GetSerialPorts();

            //Set the current progress to 0
            var progress = 0.0;
            currentProgress?.Report(progress);

            List<int> bauds;
            // A saved baud rate of 0 means scan every rate in BaudRates. Any other value restricts
            // the scan to that single rate.
            if (Settings.Default.SPBaudRate != 0)
                bauds = new List<int> { Settings.Default.SPBaudRate };
            else
                bauds = BaudRates;

            Log.ForContext<ConnectionHelper>().Information("Available ports: {Ps}, Baud Rates: {Bs}", availablePorts, bauds);

            var found = false;

            // Each port is opened once and then probed at every baud by changing BaudRate on the
            // open port.
            foreach (var portName in availablePorts)
            {
                //Create a serial port
                var port = SerialPortFactory.CreateSerialPort(portName);

                //Open the serial port
                if (!await Open(port))
                    continue;

                //Test for each baud
                foreach (var baud in bauds)
                {
                    //Set the new baud rate
                    port.BaudRate = baud;

                    var identity = await identityMethods.ReadIdentityProcedure(port);

                    //Increment progress by 100/(NumberOfAvailablePorts * NumberOfBaudRates)
                    progress += 100.0 / (availablePorts.Length * bauds.Count);
                    currentProgress?.Report(progress);

                    if (identity != null)
                    {
                        // Error identities are still added to the list, but they do not set found.
                        scannedIdentities.Add(identity);

                        //If the identity is a ModbusError, assume nothing was found
                        if (!identity.IsModbusError)
                        {
                            found = true;

                            //Read the main IP address of instruments that have one
                            if (InstrumentIP.TryGetValue(identity.HwCode, out var ipRegister))
                            {
                                var ip = new ushort[2];
                                if (await ReadMultipleRegistersAsync(port, (ushort)ipRegister, 2, ip, 3) == ModbusError.Ok)
                                    identity.MainIPAddress = IMUtilities.AbcdToIp(ip[0], ip[1]);
                            }
                        }
                    }
                }

                await ClosePort(port);
            }

            //Set the progress to 0
            currentProgress?.Report(0);
            return found;
        }

        #endregion

        #region Port Handling

        /// <returns>Flag whether the port is opened.</returns>
        public bool IsOpen(SerialPort Sp) => Sp.IsOpen;

        /// <summary>
        /// Handles the opening of the serial port in a separate, abortable, thread.
        /// </summary>
        /// <param name="Sp">The port to be opened.</param>
        public async Task<bool> Open(SerialPort Sp, bool savePortInSettings = false)
        {
            if (Sp.IsOpen)
                return true;

            try
            {
                var cts = new CancellationTokenSource();

                var task = Task.Run(() => OpenCom(Sp, cts), cts.Token);

                // Open is given 5 seconds. After that the token is cancelled, which aborts the
                // thread stuck in OpenCom, and the port counts as not opened.
                if (await Task.WhenAny(task, Task.Delay(5000)) == task)
                {
                    await task;

                    //Update settings with most recent port.
                    if (savePortInSettings)
                    {
                        Settings.Default.CPort = Sp.PortName;
                        Settings.Default.Save();
                    }

                    return true;
                }
                else
                {
                    //Abort the thread
                    cts.Cancel();
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SafeKillPort(SerialPort Sp)
        {
            if (Sp != null && !Sp.IsOpen)
            {
                Log.ForContext<ModbusHelper>().Verbose($"{Sp.PortName}{nameof(SafeKillPort)}");
                Sp = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenCom(SerialPort Sp, CancellationTokenSource cts)
        {
            try
            {
                // Cancelling the token aborts this worker thread, which is the only way to get out
                // of a Sp.Open call that is blocking. The registration is disposed as soon as Open
                // returns, so a late cancel cannot abort the pool thread afterwards.
                using (cts.Token.Register(Thread.CurrentThread.Abort))
                    Sp.Open();
            }
            catch (ThreadAbortException e)
            {
                Log.ForContext<ModbusHelper>().Warning($"{Sp.PortName}{nameof(OpenCom)}{nameof(ThreadAbortException)}{e.Message}");
            }
            catch (Exception e)
            {
                Log.ForContext<ModbusHelper>().Warning($"{Sp.PortName}{nameof(OpenCom)}{nameof(Exception)}{e.Message}");
                throw;
            }
        }

        /// <summary>
        /// Handles the closing of the serial port in a separate, abortable, thread.
        /// </summary>
        /// <param name="Sp">The port to be closed.</param>
        public static async Task ClosePort(SerialPort Sp)
        {
            var cts = new CancellationTokenSource();

            var task = Task.Run(() => CloseSerial(Sp, cts), cts.Token);

            // Closing is given 2 seconds. After that the closing thread is aborted through the
            // token, and nothing is reported to the caller.
            if (await Task.WhenAny(task, Task.Delay(2000)) == task)
                await task;
            else
                cts.Cancel();
        }

        /// <summary>
        /// Handles the closing of the serial port in a separate, abortable, thread.
        /// </summary>
        /// <param name="Sp">The port to be closed.</param>
        /// <param name="cts">CancellationToken to Register, and Abort the thread.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CloseSerial(SerialPort Sp, CancellationTokenSource cts)
        {
            if (Sp != null && Sp.IsOpen)
            {
                try
                {
                    using (cts.Token.Register(Thread.CurrentThread.Abort))
                    {
                        Sp.DiscardOutBuffer();
                        // Both buffers are discarded before closing so that pending bytes do not
                        // hold up the close.
                        Sp.DiscardInBuffer();
                        Sp.Close();
                    }
                }
                catch (ThreadAbortException e)
                {
                    Log.ForContext<ModbusHelper>().Warning($"{Sp.PortName}{nameof(CloseSerial)}{nameof(ThreadAbortException)}{e.Message}");
                }
                catch (Exception e)
                {
                    Log.ForContext<ModbusHelper>().Error($"{Sp.PortName}{nameof(CloseSerial)}{nameof(Exception)}{e.Message}");
                }
            }
        }

        /// <summary>
        /// Tests whether the port can be opened
        /// </summary>
        /// <returns>Boolean flag stating whether the opening was successful.</returns>
        public async Task<bool> CheckConnection(SerialPort Sp)
        {
            // One register at address 0 is read. Any reply other than Ok counts as no connection.
            var status = await ReadMultipleRegistersAsync(Sp, 0, 1, new ushort[1]);
            if (status == ModbusError.Ok)
                return true;
            else
                return false;
        }

        #endregion

        #region Modbus functions; read a single value (code is written to protect against coding mistakes!)

        /// <summary>
        /// Read multiple registers from the serial port.
        /// </summary>
        /// <param name="registers">Number of registers to read</param>
        /// <param name="start">Starting register number (+4 for input registers)</param>
        /// <param name="values">Returned read values (client must allocate space for them)</param>
        /// <param name="attempts">Number of repeated communication attempts on communication or CRC errors</param>
        /// <returns></returns>
        public async Task<ModbusError> ReadMultipleRegistersAsync(SerialPort Sp, ushort start, ushort registers, ushort[] values, int attempts = 3)
        {
            //Build the outgoing message
            byte[] message = BuildMessage(Settings.Default.SPAddress, 3, start, registers, null, null);

            //Expected response message has the length of 5 bytes + double of the requested registers
            byte[] response = new byte[5 + 2 * registers];

            //Get the response from the port (and compare its address and CRC)
            var error = await GenericModbusHandler(Sp, message, 3, response);

            //Repeat the communication attempts on communication and CRC errors
            while ((error == ModbusError.CRC || error == ModbusError.Com) && attempts > 0)
            {
                error = await GenericModbusHandler(Sp, message, 3, response);
                attempts--;

                Log.ForContext<ModbusHelper>().Error($"Exception thrown last serial operation - {100 * attempts}");
                await Task.Delay(100 * attempts);
            }

            //Reading of the registers
            if (error == ModbusError.Ok)
            {
                // (response.Length - 5) / 2 equals registers, so values must hold at least that
                // many entries. Each register is big-endian: MSB first, then LSB.
                for (int i = 0; i < (response.Length - 5) / 2; i++)
                {
                    values[i] = (ushort)(response[2 * i + 3] << 8);     //MSB
                    values[i] += response[2 * i + 4];                   //LSB
                }

                return ModbusError.Ok;
            }

            return error;
        }

        /// <summary>
        /// Write multiple registers to the serial port.
        /// </summary>
        /// <param name="registers">Number of registers to write</param>
        /// <param name="start">Starting register number</param>
        /// <param name="writeValues">Values to be written</param>
        /// <param name="attempts">Number of communication attempts</param>
        public async Task<ModbusError> WriteMultipleRegistersAsync(SerialPort Sp, ushort start, ushort registers, ushort[] writeValues, int attempts = 3)
        {
            var error = ModbusError.Ok;

            //Build the outgoing message
            byte[] message = BuildMessage(Settings.Default.SPAddress, 16, start, registers, null, writeValues);

            //Expected response: address, function, start register, number of registers and CRC
            byte[] response = new byte[8];

            // Unlike the read, attempts here is the total number of tries, and there is no delay
            // between them.
            for (int attempt = 0; attempt < attempts; attempt++)
            {
                //Get the response from the port (and compare its address and CRC)
                error = await GenericModbusHandler(Sp, message, 16, response);

                if (error == ModbusError.Ok)
                {
                    //The instrument must confirm the number of written registers
                    if ((response[4] << 8) + response[5] != registers)
                        return ModbusError.WrongRegisters;

                    return ModbusError.Ok;
                }
            }

            return error;
        }

        /// <summary>
        /// StreamingReads are CommandByte based commands.
        /// Read the configuration page, as stored in the corresponding instrument firmware.
        /// </summary>
        /// <param name="buffer">Byte array of size 256, which will be filled with the streamed data.</param>
        /// <param name="Sp">SerialPort to read from</param>
        public async Task<ModbusError> ReadStreamingAsync(SerialPort Sp, ushort startPage, byte[] buffer)
        {
            //Starts with no error, if there's no issue overall during the process, this method will return this error code.
            ModbusError error;
            int attempts = 3;

            byte[] message = BuildMessage(Settings.Default.SPAddress, 35, startPage, 0, null, null);

            byte[] response = new byte[262];

            //Start the communication attempts
            do
            {
                //Get the response from the port (and compare its address and CRC)
                error = await GenericModbusHandler(Sp, message, 35, response);

                if (error != ModbusError.Ok)
                {
                    Log.ForContext<ModbusHelper>().Warning("Exception thrown last serial operation - {Error} in attempt {Attempts}", error, attempts);
                    {
                        attempts--;
                        Log.ForContext<ModbusHelper>().Verbose($"Attempting in {100 * attempts}ms.");
                        await Task.Delay(100 * attempts);
                    }
                }

            } while (error != ModbusError.Ok && attempts > 0);

            if (error == ModbusError.Ok)
            {
                // The 262-byte reply is 4 header bytes, 256 page bytes and 2 CRC bytes. Only the
                // 256 page bytes are copied out, so buffer must hold at least 256.
                Array.Copy(response, 4, buffer, 0, 256);
            }

            return error;
        }

        /// <summary>
        /// Creates a request message, and sends it to the instrument via GenericModbusHandler
        /// Return Codes: ModbusError.Ok if configuration page writes to instrument successfully.
        ///               ModbusError.PortClosed, ModbusError.RequestTimeout, ModbusError.Com, ModbusError.CRC,
        ///               ModbusError.WrongAddress, ModbusError.WrongFunction, ModbusError.InternalError, ModbusError.EEPROMError
        /// </summary>
        /// <param name="configurationPage">Byte array of length 256, sent to the instrument.</param>
        public async Task<ModbusError> WriteStreamingAsync(SerialPort Sp, ushort startPage, byte[] configurationPage)
        {
            ModbusError error;
            int attempts = 3;
            var response = new byte[6];

            //Build the outgoing message
            int originalTimeout = Sp.ReadTimeout;
            int originalWriteTimeout = Sp.WriteTimeout;
            // Writing a whole page gets 5-second timeouts for every try. They are put back before
            // returning.
            Sp.WriteTimeout = 5000;
            Sp.ReadTimeout = 5000;

            var message = BuildMessage(Settings.Default.SPAddress, 36, startPage, 0, configurationPage, null);

            //Get the response from the port (and compare its address and CRC)
            error = await GenericModbusHandler(Sp, message, 36, response);

            // There is a first try plus up to 3 retries, with the same shrinking delays as the
            // reads.
            while (error != ModbusError.Ok && attempts > 0)
            {
                Log.ForContext<ModbusHelper>().Warning($"{nameof(WriteStreamingAsync)} {error} -> using attempt {{Attempts}}", attempts);

                error = await GenericModbusHandler(Sp, message, 36, response);

                attempts--;
                Log.ForContext<ModbusHelper>().Verbose($"{Sp.PortName}: Attempting in {100 * attempts}ms.");
                await Task.Delay(100 * attempts);
            }

            Sp.WriteTimeout = originalWriteTimeout;
            Sp.ReadTimeout = originalTimeout;

            return error;
        }

        #endregion

        #region Command based functions (write)

        /// <summary>
        /// Issues a command to the Serialport and checks if it was successfully received.
        /// If an error occurs, the modbus error type is updated and set
        /// If the command wasn't received at the timeoutMilliseconds it'll abort and will set the modbus error type, CmdTimeout
        /// </summary>
        /// <param name="command">Command to send</param>
        /// <param name="Sp">Serialport to send the command</param>
        /// <param name="timeoutMilliseconds">Time in ms idle to stop trying to</param>
        /// <param name="innerDelay">Time in ms to wait before verifying the operation status</param>
        /// <returns></returns>
        private async Task<CommandResult> SendCommandProcedureAsync(SerialPort Sp, ushort command, bool usesEcho, ushort echoRegister, int timeoutMilliseconds, int delay = 50)
        {
            // Adding 40001 logs the echo register in the usual 1-based holding-register numbering.
            Log.ForContext<ModbusHelper>().Verbose("{Cmd}, {Echo}", command.ToString(), usesEcho ? echoRegister + 40001 : 0);

            //Issue the command
            var writeError = await WriteMultipleRegistersAsync(Sp, 5, 1, new ushort[1] { command }, 3);

            if (!usesEcho || writeError != ModbusError.Ok)
                return new CommandResult(writeError, 0);

            ushort[] _echo = new ushort[1];

            //After issueing the command , wait a little before polling the echo
            await Task.Delay(delay);

            //Read the state
            var error = await ReadMultipleRegistersAsync(Sp, echoRegister, 1, _echo, 3);
            Log.ForContext<ModbusHelper>().Verbose("Command {Cmd}, Echo {Echo} -> Has been issued", command, _echo[0]);

            //Start the timout counter
            var CommandTimeoutCounter = Stopwatch.StartNew();

            //While the command is waiting or being processed, keep polling
            while (error == ModbusError.Ok && (_echo[0] == 0 || _echo[0] == 1) && CommandTimeoutCounter.ElapsedMilliseconds <= timeoutMilliseconds)
            {
                await Task.Delay(200);

                error = await ReadMultipleRegistersAsync(Sp, echoRegister, 1, _echo, 3);
                Log.ForContext<ModbusHelper>().Verbose("Command {Cmd}, Echo {Echo} -> Being processed", command, _echo[0]);
            }

            CommandTimeoutCounter.Stop();
            Log.ForContext<ModbusHelper>().Verbose("Command {Cmd}, Echo {Echo} -> Done", command, _echo[0]);

            var echo = _echo[0];

            if (error != ModbusError.Ok)
                return new CommandResult(error, echo);

            //If it wasn't received...
            if (CommandTimeoutCounter.ElapsedMilliseconds > timeoutMilliseconds)
                return new CommandResult(ModbusError.CmdTimeout, echo);

            // Echo values: the command itself means done, 4 maps to Metric, and 65535 or 65533 map
            // to CommandError. Anything else is Unknown.
            if (echo == command)
                return new CommandResult(ModbusError.Ok, echo);
            else if (echo == 4)
                return new CommandResult(ModbusError.Metric, echo);
            else if (echo == 65535)
                return new CommandResult(ModbusError.CommandError, echo);
            else if (echo == 65533)
                return new CommandResult(ModbusError.CommandError, echo);

            return new CommandResult(ModbusError.Unknown, echo);
        }

        /// <summary>
        /// Issues a command to the Serialport and checks if it was successfully received.
        /// If an error occurs, the modbus error type is updated and set
        /// If the command wasn't received at the timeoutMilliseconds it'll abort and will set the modbus error type, CmdTimeout
        /// </summary>
        /// <param name="command">Command to send</param>
        /// <param name="Sp">Serialport to send the command</param>
        /// <param name="timeoutMilliseconds">Time in ms idle to stop trying to</param>
        /// <param name="innerDelay">Time in ms to wait before verifying the operation status</param>
        /// <returns></returns>
        public async Task<CommandResult> SendCommandAsync(SerialPort Sp, ushort command, bool usesEcho, ushort echoRegister = 0, int timeoutMilliseconds = 60000, int innerDelay = 50)
        {
            return await SendCommandProcedureAsync(Sp, command, usesEcho, echoRegister, timeoutMilliseconds, innerDelay);
        }

        #endregion

        #region Higher level functions
        public async Task<Weight> ReadWeightAsync(Instrument selectedInstrument, bool readMvv = true, bool reade10 = false)
        {
            ushort[] msg = new ushort[8];
            ushort[] msgE10 = new ushort[4];
            ushort[] msgMvv = new ushort[2];
            // 0xFC7F clears bits 7, 8 and 9 of the status word. This is done only when the e10
            // weight is read.
            ushort stt2Clear = 0xFC7F;
            // Weight reads make a single try with no retry, so one failed exchange returns null.
            var ret = await ReadMultipleRegistersAsync(selectedInstrument.Serialport, 6, 8, msg, 0);
            if (ret != ModbusError.Ok) return null;
            if (reade10)
            {
                ret = await ReadMultipleRegistersAsync(selectedInstrument.Serialport, selectedInstrument.Regs.Weighte10, 4, msgE10, 0);
                if (ret != ModbusError.Ok) return null;
            }

            if (readMvv)
            {
                ret = await ReadMultipleRegistersAsync(selectedInstrument.Serialport, selectedInstrument.Regs.Mvv, 2, msgMvv, 0);
                if (ret != ModbusError.Ok) return null;
            }

            // StatusReg2 stays 0 unless the instrument type is LCB.
            var stt2 = new ushort[1];
            if (IMUtilities.TypeFromCode(selectedInstrument.SelectedHwCode.Code) == HwType.LCB)
            {
                ret = await ReadMultipleRegistersAsync(selectedInstrument.Serialport, 0xA2, 1, stt2, 0);
                if (ret != ModbusError.Ok) return null;
            }

            // The low byte of register 7 in the block is a decimals index, and the high byte is
            // the unit of measure.
            int wDecs = msg[7] & 0xFF;

            return new Weight
            {
                IntGross = reade10 ? (msgE10[0] << 16) + msgE10[1] : (msg[1] << 16) + msg[2],
                IntNet = reade10 ? (msgE10[2] << 16) + msgE10[3] : (msg[3] << 16) + msg[4],
                Decimals = reade10 ? NumberOfDecimals.ValueOrDefault(wDecs, 0) + 1 : NumberOfDecimals.ValueOrDefault(wDecs, 0),
                Udm = msg[7] >> 8,
                StatusReg = reade10 ? (ushort)(msg[0] & stt2Clear) : msg[0],
                StatusReg2 = stt2[0],
                Mvv = readMvv ? (msgMvv[0] << 16) + msgMvv[1] : 0
            };
        }

        public async Task ReadInOutAsync(Instrument selectedInstrument, bool[] inputs, bool[] outputs)
        {
            ushort[] msg = new ushort[2];

            var response = await ReadMultipleRegistersAsync(selectedInstrument.Serialport, selectedInstrument.Regs.InOut, 2, msg);

            if (response != ModbusError.Ok) return;

            // Both arrays need at least 16 elements. If the read fails they are left unchanged.
            for (int i = 0; i < 16; i++)
            {
                inputs[i] = (msg[0] & (1 << i)) != 0;
                outputs[i] = (msg[1] & (1 << i)) != 0;
            }
        }

        public async Task<long> ReadSoftwareCode(SerialPort port, ushort swCodeRegister)
        {
            // The result of this write is not checked. Only the read below decides the outcome.
            await WriteMultipleRegistersAsync(port, 99, 1, new ushort[] { 1 }, 1);

            ushort[] swCode = new ushort[1];

            var status = await ReadMultipleRegistersAsync(port, swCodeRegister, 1, swCode, 3);
            if (status != ModbusError.Ok)
                return -1;

            // -1 marks a failure, because a valid code is in the range 0 to 65535.
            return swCode[0];
        }
        #endregion

        #region Authentication and Helper Functions


        /// <summary>
        /// The unlock sequence must run in this order: reset the user password, send command 120,
        /// read the seed, write the password derived from it, send command 121, then read back. A
        /// non-zero read-back means metrological access was refused.
        /// </summary>
        public async Task<ModbusError> AuthenticateAsync(Instrument selectedInstrument)
        {
            //Stop the timers, and prevent relogin issues.
            var timers = await ConnectionTimers.Instance.StopTimers();

            try
            {
                //Reset the user password
                var hasErrors = await WriteMultipleRegistersAsync(selectedInstrument.Serialport, selectedInstrument.Regs.PwdUser, 1, new ushort[] { 1 }, 3);
                if (hasErrors != ModbusError.Ok)
                    return hasErrors;

                var result = await SendCommandAsync(selectedInstrument.Serialport, 120, true, selectedInstrument.Regs.Echo, 60000, 50);
                if (result.Error != ModbusError.Ok)
                    return result.Error;

                var response = new ushort[1];

                //Read the unlock seed
                hasErrors = await ReadMultipleRegistersAsync(selectedInstrument.Serialport, selectedInstrument.Regs.PwdSeed, 1, response, 3);
                if (hasErrors != ModbusError.Ok)
                    return hasErrors;

                var seed = new ushort[1] { (ushort)PasswordHelper.Instance.GetMetricPassword(1, response[0]) };

                //Write the unlock password
                hasErrors = await WriteMultipleRegistersAsync(selectedInstrument.Serialport, selectedInstrument.Regs.PwdUser, 1, seed, 3);
                if (hasErrors != ModbusError.Ok)
                    return hasErrors;

                //Check for the validation command
                result = await SendCommandAsync(selectedInstrument.Serialport, 121, true, selectedInstrument.Regs.Echo, 60000, 300);
                if (result.Error != ModbusError.Ok)
                    return result.Error;

                //Read back the user password state
                hasErrors = await ReadMultipleRegistersAsync(selectedInstrument.Serialport, selectedInstrument.Regs.PwdUser, 1, response, 3);
                if (hasErrors != ModbusError.Ok)
                    return hasErrors;

                return response[0] != 0 ? ModbusError.Metric : ModbusError.Ok;
            }
            finally
            {
                await ConnectionTimers.Instance.StartTimer(timers);
            }
        }

        #endregion

        #region Message Handling

        /// <summary>
        /// Sends a message to the instrument, reads its response and validates CRC, address and function.
        /// </summary>
        /// <param name="response">Buffer that receives the validated response; its length is the expected response length.</param>
        private async Task<ModbusError> GenericModbusHandler(SerialPort Sp, byte[] message, int function, byte[] response)
        {
            if (!Sp.IsOpen)
                return ModbusError.PortClosed;

            //Purge the buffers
            Sp.DiscardOutBuffer();
            Sp.DiscardInBuffer();

            byte[] received;

            try
            {
                await AsyncSerialPort.WriteAsync(Sp, message);
                // Exactly response.Length bytes are requested. That length is the fixed size
                // expected for a successful reply to this function.
                received = await GetResponseAsync(Sp, response.Length);
            }
            catch (TimeoutException)
            {
                Log.ForContext<ModbusHelper>().Verbose("Request timeout on " + Sp.PortName + ".");
                return ModbusError.RequestTimeout;
            }
            catch (Exception e)
            {
                Log.ForContext<ModbusHelper>().Error(e, "Serial communication failed.");
                return ModbusError.Com;
            }

            if (received == null)
                return ModbusError.Com;

            if (!CheckMessageCRC(received))
                return ModbusError.CRC;

            // Every reply must come from the address in Settings.Default.SPAddress, the same
            // address used to build each request.
            if (received[0] != Settings.Default.SPAddress)
                return ModbusError.WrongAddress;

            if (received[1] == (function | 128))
                return ModbusError.InternalError;

            // Function byte 170 is reported as an EEPROM error before the function-mismatch check
            // runs.
            if (received[1] == 170)
                return ModbusError.EEPROMError;

            if (received[1] != function)
                return ModbusError.WrongFunction;

            // The caller's response buffer must be at least as long as the received frame.
            Array.Copy(received, response, received.Length);
            return ModbusError.Ok;
        }

        private async Task<byte[]> GetResponseAsync(SerialPort Sp, int length)
        {
            return await AsyncSerialPort.ReadAsync(Sp, length);
        }

        /// <summary>
        /// Builds a modbus request message, including its CRC.
        /// </summary>
        public static byte[] BuildMessage(byte address, byte func, ushort start, ushort registers = 0, byte[] data = null, ushort[] regData = null)
        {
            // Frame lengths include the two CRC bytes. Code 3 is 8 bytes: address, function,
            // start, count and CRC. Code 16 with 1 register is 7 + 2 + 2 = 11 bytes. Code 35 is 6
            // bytes. Code 36 is 4 header bytes + 256 data + 1 marker + 2 CRC = 263 bytes.
            int length;
            if (func == 3)
                length = 8;
            else if (func == 16)
                length = 7 + 2 * registers + 2;
            else if (func == 35)
                length = 6;
            else if (func == 36)
                length = 263;
            else
                length = 0;

            byte[] message = new byte[length];

            //Header: address, function and starting register (or page)
            message[0] = address;
            message[1] = func;
            message[2] = (byte)(start >> 8);
            message[3] = (byte)start;

            if (func == 3 || func == 16)
            {
                message[4] = (byte)(registers >> 8);
                message[5] = (byte)registers;
            }

            if (func == 16)
            {
                message[6] = (byte)(registers * 2);

                if (regData != null)
                {
                    for (int i = 0; i < regData.Length; i++)
                    {
                        message[7 + i * 2] = (byte)(regData[i] >> 8);           //MSB
                        message[7 + i * 2 + 1] = (byte)(regData[i] & 255);      //LSB
                    }
                }
            }

            if (func == 36)
            {
                if (data != null)
                    data.CopyTo(message, 4);

                // The marker byte sits between the 256 data bytes and the CRC, at index 260 of the
                // 263-byte frame.
                message[message.Length - 3] = 88;
            }

            // The CRC is computed over the whole array while its last two bytes are still zero,
            // and CheckMessageCRC passes a full received frame the same way, so building and
            // checking must keep this same convention.
            var crc = CalcHelper.CalcCRC_CCITT(message);
            message[message.Length - 2] = crc[0];
            message[message.Length - 1] = crc[1];

            return message;
        }

        private bool CheckMessageCRC(byte[] message)
        {
            byte[] crc = CalcHelper.CalcCRC_CCITT(message);

            return crc[0] == message[message.Length - 2] && crc[1] == message[message.Length - 1];
        }

        #endregion

        /// <summary>
        /// Writes data into the area a command opens: registers 50-52 give its address and size,
        /// and each 256-byte page it touches is read, overlaid and written back.
        /// </summary>
        public async Task<ModbusError> SendFunction(SerialPort Sp, ushort command, byte[] data, ushort echoRegister)
        {
            var error = (await SendCommandAsync(Sp, command, true, echoRegister, 5000)).Error;
            var area = new ushort[3];
            if (error == ModbusError.Ok)
                error = await ReadMultipleRegistersAsync(Sp, 50, 3, area);

            int address = (area[0] << 16) + area[1];
            var page = new byte[256];
            for (int pos = 0, count; error == ModbusError.Ok && pos < Math.Min(data.Length, area[2]); pos += count)
            {
                count = Math.Min(256 - (address + pos) % 256, Math.Min(data.Length, area[2]) - pos);
                error = await ReadStreamingAsync(Sp, (ushort)((address + pos) / 256), page);
                Array.Copy(data, pos, page, (address + pos) % 256, count);
                if (error == ModbusError.Ok)
                    error = await WriteStreamingAsync(Sp, (ushort)((address + pos) / 256), page);
            }

            return error;
        }

    }
}
