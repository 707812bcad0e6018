/*
 * Link row tying an option to a legal approval code held as a string, keyed by both columns; it
 * has a navigation only to Options.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class OptionLegals
    {
        [Key]
        [Column(Order = 0)]
        public long OptionId { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(int.MaxValue)]
        public string LegalId { get; set; }

        public virtual Options Options { get; set; }
    }
}
