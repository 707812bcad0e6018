/*
 * Filter entry tied to one instrument through InstrumentId, with a label, a firmware value and
 * links to Fcfilter rows. It carries no data annotations, unlike the other entities here.
 */
using System.Collections.Generic;

namespace InstrumentManager.Context
{
    public class WpsFilter
    {
        public WpsFilter()
        {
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
