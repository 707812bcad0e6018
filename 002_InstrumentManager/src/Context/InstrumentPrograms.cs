/*
 * Link row pairing an instrument with a program; ProgramId holds a program Code, and the two
 * columns together form the key, so a pair is stored once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class InstrumentPrograms
    {
        [Key]
        [Column(Order = 0)]
        public long InstrumentId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long ProgramId { get; set; }

        public virtual Instruments Instruments { get; set; }

        public virtual Programs Programs { get; set; }
    }
}
