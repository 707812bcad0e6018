using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace InstrumentManager.Context
{
    public class Legals
    {
        public Legals()
        {
            this.InstrumentLegals = new HashSet<InstrumentLegals>();
            this.ParameterLegals = new HashSet<ParameterLegals>();
        }

        /// <summary>
        /// The approval code, as in Constants.Collections.ExistingApprovalStates; the link tables'
        /// LegalId holds it.
        /// </summary>
        [Key]
        [StringLength(int.MaxValue)]
        public string Legal { get; set; }

        public virtual ICollection<InstrumentLegals> InstrumentLegals { get; set; }

        public virtual ICollection<ParameterLegals> ParameterLegals { get; set; }
    }
}
