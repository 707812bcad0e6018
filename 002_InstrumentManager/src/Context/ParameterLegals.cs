/*
 * Link row tying a parameter to a legal approval code; ParameterId and the string LegalId together
 * form the key, so each pair appears once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class ParameterLegals
    {
        [Key]
        [Column(Order = 0)]
        public long ParameterId { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(int.MaxValue)]
        public string LegalId { get; set; }

        public virtual Parameters Parameters { get; set; }

        public virtual Legals Legals { get; set; }
    }
}
