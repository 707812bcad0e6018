/*
 * Entity row for one parameter: its name, display texts, unit, default value, bounds, grouping and
 * flags. Many navigation collections reach its options, visibility rules, hardware codes,
 * approvals, programs, types and tabs, as well as other parameters. A bound is either a fixed
 * MinVal or MaxVal, or the id of another parameter in MinPar or MaxPar. The constructor fills each
 * of the twelve collections with an empty HashSet, so links can be added to a new object straight
 * away.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace InstrumentManager.Context
{
    public class Parameters
    {
        public Parameters()
        {
            this.Options = new HashSet<Options>();
            this.ParameterEnabled = new HashSet<ParameterEnabled>();
            this.ParameterEnabled1 = new HashSet<ParameterEnabled>();
            this.ParameterHWCodes = new HashSet<ParameterHWCodes>();
            this.ParameterLegals = new HashSet<ParameterLegals>();
            this.ParameterOptions = new HashSet<ParameterOptions>();
            this.ParameterPrograms = new HashSet<ParameterPrograms>();
            this.ParameterTypes = new HashSet<ParameterTypes>();
            this.ParameterTypesLegals = new HashSet<ParameterTypesLegals>();
            this.TabParameters = new HashSet<TabParameters>();
            this.Parameters1 = new HashSet<Parameters>();
            this.Parameters11 = new HashSet<Parameters>();
        }

        public long Id { get; set; }

        [Required]
        [StringLength(int.MaxValue)]
        public string Name { get; set; }

        [StringLength(int.MaxValue)]
        public string Comment { get; set; }

        [StringLength(int.MaxValue)]
        public string SevenSegment { get; set; }

        [StringLength(int.MaxValue)]
        public string UnitOfMeasurement { get; set; }

        /// <summary>
        /// DefaultVal can never be null, while both fixed bounds are nullable doubles.
        /// </summary>
        public double DefaultVal { get; set; }

        public double? MinVal { get; set; }

        public double? MaxVal { get; set; }

        /// <summary>
        /// Id of the parameter whose value is this one's lower bound, used when MinVal is null.
        /// </summary>
        public long? MinPar { get; set; }

        /// <summary>
        /// Nullable parameter id that sits beside MaxVal the way MinPar sits beside MinVal.
        /// </summary>
        public long? MaxPar { get; set; }

        [StringLength(int.MaxValue)]
        public string GroupName { get; set; }

        public long? GroupIndex { get; set; }

        /// <summary>
        /// IsHidden and IsReadOnly are longs, unlike the bool IsProtected beside them and the bool
        /// Instruments.IsHidden, so code must compare them with numbers.
        /// </summary>
        public long IsHidden { get; set; }

        public long IsReadOnly { get; set; }

        public bool IsProtected { get; set; }

        public virtual ICollection<Options> Options { get; set; }

        /// <summary>
        /// Two collections of the same row type, matching ParameterEnabled's two navigations,
        /// Parameters and Parameters1. A parameter can be both the one whose visibility a row sets
        /// and the one whose value a row tests.
        /// </summary>
        public virtual ICollection<ParameterEnabled> ParameterEnabled { get; set; }

        public virtual ICollection<ParameterEnabled> ParameterEnabled1 { get; set; }

        public virtual ICollection<ParameterHWCodes> ParameterHWCodes { get; set; }

        public virtual ICollection<ParameterLegals> ParameterLegals { get; set; }

        public virtual ICollection<ParameterOptions> ParameterOptions { get; set; }

        public virtual ICollection<ParameterPrograms> ParameterPrograms { get; set; }

        public virtual ICollection<ParameterTypes> ParameterTypes { get; set; }

        public virtual ICollection<ParameterTypesLegals> ParameterTypesLegals { get; set; }

        public virtual ICollection<TabParameters> TabParameters { get; set; }

        /// <summary>
        /// Self-references: Parameters2 and Parameters3 each point at one other parameter, and the
        /// collections Parameters1 and Parameters11 gather the parameters that point back through
        /// them.
        /// </summary>
        public virtual ICollection<Parameters> Parameters1 { get; set; }

        public virtual Parameters Parameters2 { get; set; }

        public virtual ICollection<Parameters> Parameters11 { get; set; }

        public virtual Parameters Parameters3 { get; set; }
    }
}
