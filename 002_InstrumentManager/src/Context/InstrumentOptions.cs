/*
 * Link row pairing an instrument with an option; InstrumentId first and OptionId second form the
 * composite key, so each pair stays unique.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class InstrumentOptions
    {
        [Key]
        [Column(Order = 0)]
        public long InstrumentId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long OptionId { get; set; }

        public virtual Instruments Instruments { get; set; }

        public virtual Options Options { get; set; }
    }
}
