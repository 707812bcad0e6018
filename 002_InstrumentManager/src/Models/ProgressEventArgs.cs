using System;

namespace InstrumentManager.Models
{
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Only CurrentValue is set here. Maximum and CurrentPercentage stay 0 until assigned, and
        /// the percentage is never derived from the other two.
        /// </summary>
        public ProgressEventArgs(double current)
        {
            CurrentValue = current;
        }

        /// <summary>
        /// Gets or Sets the maximum value of the operation.
        /// </summary>
        /// <value>
        /// The current progress maximum value.
        /// </value>
        public double Maximum { get; set; }
        /// <summary>
        /// Gets or Sets the current percentage of the operation.
        /// </summary>
        /// <value>
        /// The current progress percentage.
        /// </value>
        public double CurrentPercentage { get; set; }
        /// <summary>
        /// Gets or sets the current value of the operation.
        /// </summary>
        /// <value>
        /// The current progress value.
        /// </value>
        public double CurrentValue { get; set; }
    }
}
