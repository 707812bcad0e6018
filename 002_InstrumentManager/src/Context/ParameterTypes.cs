using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace InstrumentManager.Context
{
    public class ParameterTypes
    {
        public ParameterTypes()
        {
            this.ParameterTypesLegals = new HashSet<ParameterTypesLegals>();
        }

        public long Id { get; set; }

        public long ParameterId { get; set; }

        /// <summary>
        /// Text holding a number: the decimals (below 100) or a type code such as 105 for a combo.
        /// </summary>
        [Required]
        [StringLength(int.MaxValue)]
        public string Type { get; set; }

        public int? FwValue { get; set; }

        [StringLength(int.MaxValue)]
        public string ComboDisplay { get; set; }

        public bool IsProtected { get; set; }

        public virtual Parameters Parameters { get; set; }

        public virtual ICollection<ParameterTypesLegals> ParameterTypesLegals { get; set; }
    }
}
