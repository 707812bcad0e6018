/*
 * Entity Framework entity for one stored configuration that belongs to a profile. ProfileId holds
 * the owning profile's key, which ProfileContext maps as a required foreign key behind the
 * Profiles navigation property. The Required and StringLength attributes set the column limits,
 * and EF validation checks them on save.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace InstrumentManager.ProfileDb
{
    public class Configurations
    {
        /// <summary>
        /// The database assigns Id on insert, so a new object keeps 0 here until SaveChanges fills
        /// it in.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public long ProfileId { get; set; }

        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        [Required]
        [StringLength(150)]
        public string Instrument { get; set; }

        public long HWCode { get; set; }

        [Required]
        [StringLength(10)]
        public string FW { get; set; }

        [Required]
        [StringLength(150)]
        public string Program { get; set; }

        [Required]
        [StringLength(150)]
        public string Legal { get; set; }

        public DateTime Added { get; set; }

        public DateTime LastEdit { get; set; }

        [Required]
        [StringLength(260)]
        public string FilePath { get; set; } //path to file

        /// <summary>
        /// Without Required, Notes may be null, and int.MaxValue puts no practical cap on its
        /// length.
        /// </summary>
        [StringLength(int.MaxValue)]
        public string Notes { get; set; } //notes

        public virtual Profiles Profiles { get; set; }
    }
}
