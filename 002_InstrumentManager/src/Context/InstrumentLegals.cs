/*
 * Link row pairing an instrument with a legal approval code; InstrumentId and the string LegalId
 * together form the key, so a pair appears at most once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class InstrumentLegals
    {
        [Key]
        [Column(Order = 0)]
        public long InstrumentId { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(int.MaxValue)]
        public string LegalId { get; set; }

        public virtual Instruments Instruments { get; set; }

        public virtual Legals Legals { get; set; }
    }
}
