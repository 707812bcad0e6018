/*
 * Entity pairing a label string with a numeric value for one instrument, reached through
 * InstrumentId, and linked to a set of WpsFcMatch records.
 */
using System.Collections.Generic;

namespace InstrumentManager.Context
{
    public class Fcfilter
    {
        public Fcfilter()
        {
            // Starting with an empty set lets callers add matches without a null check.
            WpsFcMatches = new HashSet<WpsFcMatch>();
        }

        public long Id { get; set; }
        public string LabelValue { get; set; }
        public long FwValue { get; set; }
        public long InstrumentId { get; set; }

        public virtual Instruments Instrument { get; set; }
        public virtual ICollection<WpsFcMatch> WpsFcMatches { get; set; }
    }
}
