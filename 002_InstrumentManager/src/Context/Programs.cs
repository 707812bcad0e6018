/*
 * Program entry keyed by its Code. DatabaseGenerated None means the database never assigns the
 * key, so the code must be set before saving. For example, two new rows both left at 0 would try
 * the same key. Two empty link collections reach the instruments and parameters that use the
 * program.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class Programs
    {
        public Programs()
        {
            this.InstrumentPrograms = new HashSet<InstrumentPrograms>();
            this.ParameterPrograms = new HashSet<ParameterPrograms>();
        }

        /// <summary>
        /// The program number the instrument reports; the link tables' ProgramId holds it.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Code { get; set; }

        public virtual ICollection<InstrumentPrograms> InstrumentPrograms { get; set; }

        public virtual ICollection<ParameterPrograms> ParameterPrograms { get; set; }
    }
}
