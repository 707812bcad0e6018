/*
 * Carries the flash-update progress object to event handlers through a read-only property.
 */
using System;

namespace InstrumentManager.Models
{
    public class FlashUpdateProgressEventArgs : EventArgs
    {
        public FlashUpdateProgressEventArgs(FlashProgress progress)
        {
            Progress = progress;
        }

        public FlashProgress Progress { get; }
    }
}
