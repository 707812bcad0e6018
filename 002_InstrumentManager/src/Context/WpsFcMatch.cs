/*
 * Link row matching one WpsFilter with one Fcfilter; WpsId and FcId together form the key, so each
 * pair is stored once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InstrumentManager.Context
{
    public class WpsFcMatch
    {
        [Key]
        [Column(Order = 0)]
        public long WpsId { get; set; }

        [Key]
        [Column(Order = 1)]
        public long FcId { get; set; }

        public virtual WpsFilter Wps { get; set; }

        public virtual Fcfilter Fc { get; set; }
    }
}
