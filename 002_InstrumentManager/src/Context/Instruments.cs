/*
 * Entity row for one instrument: its name, a firmware range kept as the text bounds FWFrom and
 * FWTo, visibility and legacy flags, a microcontroller string, and a set of register and command
 * numbers. Navigation collections reach the link tables for hardware codes, approvals, options,
 * programs, tabs and LCD messages, and also the filter rows. The constructor fills each collection
 * with an empty HashSet, so links can be added to a new instance without null checks.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace InstrumentManager.Context
{
    public class Instruments
    {
        public Instruments()
        {
            this.InstrumentHWCode = new HashSet<InstrumentHWCode>();
            this.InstrumentLegals = new HashSet<InstrumentLegals>();
            this.InstrumentOptions = new HashSet<InstrumentOptions>();
            this.InstrumentPrograms = new HashSet<InstrumentPrograms>();
            this.InstrumentTabs = new HashSet<InstrumentTabs>();
            this.InstrumentsLcdmessages = new HashSet<InstrumentsLcdmessage>();
            this.WpsFilters = new HashSet<WpsFilter>();
            this.Fcfilters = new HashSet<Fcfilter>();
        }

        public long Id { get; set; }

        /// <summary>
        /// Required makes EF validation reject a null or empty Name on save, while
        /// StringLength(int.MaxValue) sets no practical length limit; FWFrom and FWTo follow the
        /// same rule.
        /// </summary>
        [Required]
        [StringLength(int.MaxValue)]
        public string Name { get; set; }

        [Required]
        [StringLength(int.MaxValue)]
        public string FWFrom { get; set; }

        [Required]
        [StringLength(int.MaxValue)]
        public string FWTo { get; set; }

        public bool IsHidden { get; set; }

        /// <summary>
        /// IsLegacy is a long, not a bool like IsHidden above, so code must compare it with a
        /// number instead of testing it as a flag.
        /// </summary>
        public long IsLegacy { get; set; }

        /// <summary>
        /// Not marked Required, so uC can be null on a stored row.
        /// </summary>
        [StringLength(int.MaxValue)]
        public string uC { get; set; }

        public long REG_FlagMetrico { get; set; }

        public long REG_InOut { get; set; }

        public long REG_Mvv { get; set; }

        public long REG_CalibPointIndex { get; set; }

        public long REG_CalibWeight { get; set; }

        public long REG_PwdSeed { get; set; }

        public long REG_PwdUser { get; set; }

        public long REG_Echo { get; set; }

        public long REG_weighte10 { get; set; }

        public long COM_AddPointCalib { get; set; }

        public long COM_DelPointCalib { get; set; }

        public long COM_ResetCalib { get; set; }

        /// <summary>
        /// The collections are virtual, so EF can load them lazily when it creates proxies.
        /// </summary>
        public virtual ICollection<InstrumentHWCode> InstrumentHWCode { get; set; }

        public virtual ICollection<InstrumentLegals> InstrumentLegals { get; set; }

        public virtual ICollection<InstrumentOptions> InstrumentOptions { get; set; }

        public virtual ICollection<InstrumentPrograms> InstrumentPrograms { get; set; }

        public virtual ICollection<InstrumentTabs> InstrumentTabs { get; set; }

        public virtual ICollection<InstrumentsLcdmessage> InstrumentsLcdmessages { get; set; }

        public virtual ICollection<WpsFilter> WpsFilters { get; set; }

        public virtual ICollection<Fcfilter> Fcfilters { get; set; }
    }
}
