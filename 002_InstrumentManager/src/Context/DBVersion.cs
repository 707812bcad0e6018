using System.ComponentModel.DataAnnotations;

namespace InstrumentManager.Context
{
    public class DBVersion
    {
        [Key]
        [StringLength(int.MaxValue)]
        public string VersionString { get; set; }

        /// <summary>
        /// Must equal the Client of custom-conf.json, or the start-up stops.
        /// </summary>
        [Required]
        [StringLength(int.MaxValue)]
        public string Custom { get; set; }
    }
}
