/*
 * Link row placing a parameter on a tab; TabId first and ParameterId second form the composite
 * key, so each parameter appears on a given tab at most once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class TabParameters
    {
        [Key]
        [Column(Order = 0)]
        public long TabId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long ParameterId { get; set; }

        public virtual Tabs Tabs { get; set; }

        public virtual Parameters Parameters { get; set; }
    }
}
