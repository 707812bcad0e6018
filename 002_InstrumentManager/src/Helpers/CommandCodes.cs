namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Commands written to the command register besides those in CommandsHelper.
    /// </summary>
    public enum CommandName
    {
        /// <summary>
        /// The instrument measures the current of each load cell of its group (auto measure).
        /// </summary>
        READ_CURRENTS = 0x17D4
    }

    public static class CommandRegister
    {
        /// <summary>
        /// Puts each channel's load percentage, not zeroed, in the swap area from register 385.
        /// </summary>
        public const ushort ReadChannelPercWithNoZero = 0x17D2;
    }

    /// <summary>
    /// Command results as their numbers; SucceedForData is ModbusError.Ok.
    /// </summary>
    public enum CommandError
    {
        SucceedForData = 0
    }
}
