/*
 * Describes one channel's distribution state at a moment in time, with its active and error flags,
 * percentage and mV/V value; identity rests on the channel number alone.
 */
using System;
using InstrumentManager.Models;

namespace InstrumentManager.Windows
{
    public class DistributionModel
    {
        public DistributionModel(int channel, DateTime time)
        {
            Channel = channel;
            Time = time;
        }

        public int Channel { get; }

        public bool IsActive { get; set; }
        
        public bool IsError { get; set; }

        public DateTime Time { get; }

        public double Percentage { get; set; }

        public double ChannelMvv { get; set; }

        /// <summary>
        /// Only Channel is compared, so two models for the same channel at different times are
        /// equal, and a set or dictionary keeps one per channel.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DistributionModel model && Channel == model.Channel;
        }

        public override int GetHashCode()
        {
            return Channel.GetHashCode();
        }
    }
}
