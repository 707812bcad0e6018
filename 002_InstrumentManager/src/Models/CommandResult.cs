using static InstrumentManager.Models.Constants.Collections;

namespace InstrumentManager.Models
{
    /// <summary>
    /// Result returned by the ModbusSerial.SendMessage method.
    /// </summary>
    public class CommandResult
    {
        /// <summary>
        /// Initializes a new instance of the CommandResult class with the respective
        /// error code and echo value.
        /// </summary>
        /// <param name="error">Error response code from the device.</param>
        /// <param name="echo">Echo of the command (normaly the functionId).</param>
        public CommandResult(ModbusError error, int echo)
        {
            // Both values are stored as passed, with no check that the echo matches the command
            // sent. Both stay settable afterwards.
            Error = error;
            Echo = echo;
        }

        /// <summary>
        /// Gets or sets the Modbus response code (error code).
        /// </summary>
        /// <value>
        /// The Modbus error number.
        /// </value>
        public ModbusError Error { get; set; }

        /// <summary>
        /// Gets or Sets the echo value (Normally the FunctionId of issued command).
        /// </summary>
        /// <value>
        /// The echo of the command.
        /// </value>
        public int Echo { get; set; }
    }
}
