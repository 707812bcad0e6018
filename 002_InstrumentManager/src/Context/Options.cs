/*
 * Entity row for one option: a required Name, optional Notes, the id of one linked parameter
 * together with the value that parameter takes, and collections reaching the option's link tables
 * for instruments, hardware codes, influences, approvals, programs and parameters. The constructor
 * gives each of the six collections an empty HashSet, so new links can be added at once.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace InstrumentManager.Context
{
    public class Options
    {
        public Options()
        {
            this.InstrumentOptions = new HashSet<InstrumentOptions>();
            this.OptionHWCodes = new HashSet<OptionHWCodes>();
            this.OptionInfluence = new HashSet<OptionInfluence>();
            this.OptionLegals = new HashSet<OptionLegals>();
            this.OptionPrograms = new HashSet<OptionPrograms>();
            this.ParameterOptions = new HashSet<ParameterOptions>();
        }

        public long Id { get; set; }

        [Required]
        [StringLength(int.MaxValue)]
        public string Name { get; set; }

        [StringLength(int.MaxValue)]
        public string Notes { get; set; }

        /// <summary>
        /// A non-nullable long, so every option row carries a linked parameter id; a freshly
        /// constructed option holds 0 until this is set.
        /// </summary>
        public long LinkedParameterId { get; set; }

        /// <summary>
        /// The value the linked parameter takes when the option is selected.
        /// </summary>
        public long ActiveValue { get; set; }

        public virtual Parameters Parameters { get; set; }

        public virtual ICollection<InstrumentOptions> InstrumentOptions { get; set; }

        public virtual ICollection<OptionHWCodes> OptionHWCodes { get; set; }

        public virtual ICollection<OptionInfluence> OptionInfluence { get; set; }

        public virtual ICollection<OptionLegals> OptionLegals { get; set; }

        public virtual ICollection<OptionPrograms> OptionPrograms { get; set; }

        /// <summary>
        /// A second route to parameters, through the ParameterOptions link table, separate from the
        /// single linked parameter above.
        /// </summary>
        public virtual ICollection<ParameterOptions> ParameterOptions { get; set; }
    }
}
