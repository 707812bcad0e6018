/*
 * Parameter-name constants for calibration zero, tare and full-scale values; each value equals its
 * own identifier, so nameof of a member yields the same string.
 */
namespace InstrumentManager.Properties
{
    /// <summary>
    /// Parameter names.
    /// </summary>
    public static class C
    {
        public const string ZeroTareMvv = "ZeroTareMvv";
        public const string RealCalibrationZeroTareWeight = "RealCalibrationZeroTareWeight";
        public const string RealCalibrationFullscalePossible = "RealCalibrationFullscalePossible";
        public const string RealCalibrationFullscale = "RealCalibrationFullscale";
        public const string RealCalibrationMvvFullScale = "RealCalibrationMvvFullScale";
    }
}
