/*
 * Pairs a single weight value with a date, as a plain mutable record.
 */
using Serilog;
using System;

namespace InstrumentManager.ViewModels
{
    public class DateWeightModel
    {

        public DateTime Date { get; set; }
        public double Weight { get; set; }
    }
}
