namespace InstrumentManager
{
    /// <summary>
    /// A class, not a namespace, so that InstrumentManager.Resources.Strings and the plain
    /// Resources.X used inside InstrumentManager.* both resolve here.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Brush keys (used through nameof).
        /// </summary>
        public const string Dimensions = "Dimensions";
        public const string PrintBalancing = "PrintBalancing";

        /// <summary>
        /// Shown before a time is known, in the form of IMUtilities.GetMinutes.
        /// </summary>
        public const string InitialFormat = "00:00";

        public const string SelectedInstrumentString = "SelectedInstrumentString";

        public const string LogSwitchingBaud = "LogSwitchingBaud";

        public static class Strings
        {
            public const string LogFormat = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {SourceContext} {Message:lj}{NewLine}{Exception}";
            public const string LogDateFormat = "yyyy-MM-dd HH:mm:ss";
        }
    }
}
