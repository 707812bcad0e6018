/*
 * Link row tying an option to a program number, keyed by both columns; it has a navigation only to
 * Options.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class OptionPrograms
    {
        [Key]
        [Column(Order = 0)]
        public long OptionId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long ProgramId { get; set; }

        public virtual Options Options { get; set; }
    }
}
