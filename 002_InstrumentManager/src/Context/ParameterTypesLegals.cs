/*
 * Link row keyed by ParameterTypeID and LegalParameterID together, with one navigation to a
 * ParameterTypes row and one to a Parameters row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class ParameterTypesLegals
    {
        [Key]
        [Column(Order = 0)]
        public long ParameterTypeID { get; set; }

        [Key]
        [Column(Order = 1)]
        public long LegalParameterID { get; set; }

        public virtual ParameterTypes ParameterType { get; set; }

        public virtual Parameters Parameter { get; set; }
    }
}
