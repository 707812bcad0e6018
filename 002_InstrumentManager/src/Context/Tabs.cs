using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace InstrumentManager.Context
{
    public class Tabs
    {
        public Tabs()
        {
            this.InstrumentTabs = new HashSet<InstrumentTabs>();
            this.TabParameters = new HashSet<TabParameters>();
        }

        public long Id { get; set; }

        [Required]
        [StringLength(int.MaxValue)]
        public string Name { get; set; }

        public long Index { get; set; }

        /// <summary>
        /// Type name of the tab's custom upload service, or null for a plain tab.
        /// </summary>
        [StringLength(int.MaxValue)]
        public string CustomUploadInterface { get; set; }

        public virtual ICollection<InstrumentTabs> InstrumentTabs { get; set; }

        public virtual ICollection<TabParameters> TabParameters { get; set; }
    }
}
