/*
 * Link row pairing an instrument with a hardware code; the two key columns together form the
 * primary key, so each pair can be stored only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class InstrumentHWCode
    {
        [Key]
        [Column(Order = 0)]
        public long InstrumentId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long HWCode { get; set; }

        public virtual Instruments Instruments { get; set; }

        public virtual HWCodes HWCodes { get; set; }
    }
}
