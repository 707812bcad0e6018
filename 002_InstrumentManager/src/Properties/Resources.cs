namespace InstrumentManager.Properties
{
    public static class Resources
    {
        public const string Mvv = "Mvv";

        /// <summary>
        /// Name under which CalibrationFromCertificateWindow registers its calibration chart.
        /// </summary>
        public const string CalibrationChart = "RealCalibPlot";

        /// <summary>
        /// Property of TypeComboItem that is compared with the parameter value.
        /// </summary>
        public const string String1 = "Value";

        public const string Local1 = "Local1";
        public const string Local2 = "Local2";
        public const string Local660 = "Local660";
        public const string Local880 = "Local880";
    }
}
