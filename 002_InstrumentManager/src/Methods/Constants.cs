namespace InstrumentManager.Methods
{
    /// <summary>
    /// Names of the parameters the parser fills from the instrument's identity and options.
    /// </summary>
    public static class Constants
    {
        public static class Parameter
        {
            public const string HwCodeFromParameter = "HWCD";
            public const string SecondaryFirmwareVersionParameter = "FWVR";
            public const string PrimaryFirmwareVersionString = ".";
            public const string MainProgram = "PROG";
            public const string FieldbusParameter = "FBUS";
        }

        public static class Parameters
        {
            public const string MetrologicalParameters = "METR";
            public const string MagneteForceValue = "MAGN";
        }

        public static class Tags
        {
            /// <summary>
            /// Four ASCII characters ending a configuration file, before its CRC.
            /// </summary>
            public const string SmartSuiteTag = "SSCF";
        }
    }
}
