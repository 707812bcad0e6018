/*
 * Entity for one profile row, owning zero or more Configurations through the relationship mapped
 * in ProfileContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace InstrumentManager.ProfileDb
{
    public class Profiles
    {
        public Profiles()
        {
            // Starting with an empty set lets code add configurations to a new profile without a
            // null check before it is saved.
            this.Configurations = new HashSet<Configurations>();
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        [StringLength(150)]
        public string Img { get; set; }

        [StringLength(int.MaxValue)]
        public string Notes { get; set; } //notes

        public DateTime Added { get; set; }

        public virtual ICollection<Configurations> Configurations { get; set; }
    }
}
