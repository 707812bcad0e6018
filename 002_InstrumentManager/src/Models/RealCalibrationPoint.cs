/*
 * Holds one calibration point: a raw Mvv reading, whether it is the zero point, and its original
 * and manually entered weights.
 */
namespace InstrumentManager.Models
{
    public sealed class RealCalibrationPoint
    {
        public double Mvv { get; set; }

        /// <summary>
        /// Mvv 1234567 scales to 1.234567 and prints to four significant digits as "1.235".
        /// </summary>
        public string MvvLabel => (this.Mvv / 1000000).ToString("G4");

        public double ManualWeight { get; set; }

        /// <summary>
        /// Zero points show "n.c." instead of a weight.
        /// </summary>
        public string ManualWeightLabel => !this.Zero ? this.ManualWeight.ToString() : "n.c.";

        public double? OriginalWeight { get; set; }

        public bool Zero { get; set; }

        public RealCalibrationPoint(double mvv, bool zero, double? originalWeight, double manualWeight)
        {
            this.Mvv = mvv;
            this.Zero = zero;
            this.OriginalWeight = originalWeight;
            this.ManualWeight = manualWeight;
        }
    }
}
