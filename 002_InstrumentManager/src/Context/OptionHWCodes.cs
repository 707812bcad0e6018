/*
 * Link row tying an option to a hardware code, keyed by both columns; it has a navigation only to
 * Options, with none to HWCodes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class OptionHWCodes
    {
        [Key]
        [Column(Order = 0)]
        public long OptionId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long HWCode { get; set; }

        public virtual Options Options { get; set; }
    }
}
