/*
 * Link row pairing an instrument with a tab; InstrumentId first and TabId second form the
 * composite key, so each pair is stored once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class InstrumentTabs
    {
        [Key]
        [Column(Order = 0)]
        public long InstrumentId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long TabId { get; set; }

        public virtual Instruments Instruments { get; set; }

        public virtual Tabs Tabs { get; set; }
    }
}
