/*
 * Link row tying a parameter to an option; ParameterId first and OptionId second form the
 * composite key, so each pair is stored once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class ParameterOptions
    {
        [Key]
        [Column(Order = 0)]
        public long ParameterId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long OptionId { get; set; }

        public virtual Parameters Parameters { get; set; }

        public virtual Options Options { get; set; }
    }
}
