/*
 * DbContext for the profile database, exposing the two entity sets. OnModelCreating stores most
 * text columns as non-Unicode, and the Notes columns are left out of that. It also wires the
 * one-to-many link from a profile to its configurations.
 */
using System.Data.Common;
using System.Data.Entity;

namespace InstrumentManager.ProfileDb
{
    public class ProfileContext : DbContext
    {
        /// <summary>
        /// The "name=" form makes EF look up a connection string called Profiles in the application
        /// config, and it throws if none is found.
        /// </summary>
        public ProfileContext()
            : base("name=Profiles")
        {
        }

        public virtual DbSet<Configurations> Configurations { get; set; }
        public virtual DbSet<Profiles> Profiles { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Configurations>()
                .Property(e => e.Name)
                .IsUnicode(false);

            modelBuilder.Entity<Configurations>()
                .Property(e => e.Instrument)
                .IsUnicode(false);

            modelBuilder.Entity<Configurations>()
                .Property(e => e.FW)
                .IsUnicode(false);

            modelBuilder.Entity<Configurations>()
                .Property(e => e.Program)
                .IsUnicode(false);

            modelBuilder.Entity<Configurations>()
                .Property(e => e.Legal)
                .IsUnicode(false);

            modelBuilder.Entity<Configurations>()
                .Property(e => e.FilePath)
                .IsUnicode(false);

            modelBuilder.Entity<Profiles>()
                .Property(e => e.Name)
                .IsUnicode(false);

            modelBuilder.Entity<Profiles>()
                .Property(e => e.Img)
                .IsUnicode(false);

            // Each configuration must point to an existing profile through ProfileId. Cascade
            // delete is off, so a profile that still has configurations can't be deleted until
            // those configurations are removed first.
            modelBuilder.Entity<Profiles>()
                .HasMany(e => e.Configurations)
                .WithRequired(e => e.Profiles)
                .HasForeignKey(e => e.ProfileId)
                .WillCascadeOnDelete(false);
        }
    }
}
