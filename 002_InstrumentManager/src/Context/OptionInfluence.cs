/*
 * Row pairing an option with another option id, InfOptionId, and carrying an AppliedValue for that
 * pair. The pair is the key, and only the option side has a navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class OptionInfluence
    {
        [Key]
        [Column(Order = 0)]
        public long OptionId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long InfOptionId { get; set; }

        public long AppliedValue { get; set; }

        public virtual Options Options { get; set; }
    }
}
