/*
 * Link row tying a parameter to a program number; ParameterId and ProgramId together form the key,
 * so each pair is stored once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class ParameterPrograms
    {
        [Key]
        [Column(Order = 0)]
        public long ParameterId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long ProgramId { get; set; }

        public virtual Parameters Parameters { get; set; }

        public virtual Programs Programs { get; set; }
    }
}
