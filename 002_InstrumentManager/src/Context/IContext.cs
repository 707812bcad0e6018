/*
 * Maps the instrument-configuration schema (instruments, options, parameters, tabs, programs,
 * legals, hardware codes, LCD messages and the Wps/Fc filter tables) onto Entity Framework 6 sets
 * through one DbContext. Callers query and save through the DbSet properties, and OnModelCreating
 * supplies the relationships, foreign keys, table and column names and non-Unicode columns that
 * naming conventions alone would not produce. EF6 builds the model from OnModelCreating once per
 * context type and caches it, so a change there affects every later instance. Nearly every
 * required relationship turns off cascading delete, so dependent rows must be removed before their
 * parent.
 */
using System.Data.Entity;

namespace InstrumentManager.Context
{
    /// <summary>
    /// Each instance is a unit of work with its own change tracker; saved changes reach the
    /// database only through SaveChanges.
    /// </summary>
    public class IContext : DbContext
    {
        /// <summary>
        /// The string returned by Module.rh goes to the DbContext base constructor, which EF6 reads
        /// as either a connection string or the name of one in configuration.
        /// </summary>
        public IContext()
            : base(Module.rh<string>(-2070969618))
        {
        }

        /// <summary>
        /// DbContext fills every DbSet property that has a public setter when it is constructed;
        /// the properties are virtual so a derived type or test double can replace them.
        /// </summary>
        public virtual DbSet<Charsets> Charsets { get; set; }
        public virtual DbSet<HWCodes> HWCodes { get; set; }
        public virtual DbSet<InstrumentHWCode> InstrumentHWCode { get; set; }
        public virtual DbSet<InstrumentLegals> InstrumentLegals { get; set; }
        public virtual DbSet<InstrumentOptions> InstrumentOptions { get; set; }
        public virtual DbSet<InstrumentPrograms> InstrumentPrograms { get; set; }
        public virtual DbSet<Instruments> Instruments { get; set; }
        public virtual DbSet<InstrumentTabs> InstrumentTabs { get; set; }
        /// <summary>
        /// The property name is plural while the entity type is singular; code elsewhere refers to
        /// the property name as it stands.
        /// </summary>
        public virtual DbSet<InstrumentsLcdmessage> InstrumentsLcdmessages { get; set; }
        public virtual DbSet<Lcdmessages> Lcdmessages { get; set; }
        public virtual DbSet<Legals> Legals { get; set; }
        public virtual DbSet<OptionHWCodes> OptionHWCodes { get; set; }
        public virtual DbSet<OptionInfluence> OptionInfluence { get; set; }
        public virtual DbSet<OptionLegals> OptionLegals { get; set; }
        public virtual DbSet<OptionPrograms> OptionPrograms { get; set; }
        public virtual DbSet<Options> Options { get; set; }
        public virtual DbSet<ParameterEnabled> ParameterEnabled { get; set; }
        public virtual DbSet<ParameterHWCodes> ParameterHWCodes { get; set; }
        public virtual DbSet<ParameterLegals> ParameterLegals { get; set; }
        public virtual DbSet<ParameterOptions> ParameterOptions { get; set; }
        public virtual DbSet<ParameterPrograms> ParameterPrograms { get; set; }
        public virtual DbSet<Parameters> Parameters { get; set; }
        public virtual DbSet<ParameterTypes> ParameterTypes { get; set; }
        public virtual DbSet<ParameterTypesLegals> ParameterTypesLegals { get; set; }
        public virtual DbSet<Programs> Programs { get; set; }
        public virtual DbSet<TabParameters> TabParameters { get; set; }
        public virtual DbSet<Tabs> Tabs { get; set; }
        /// <summary>
        /// Listed like the other sets; its table name is set in OnModelCreating.
        /// </summary>
        public virtual DbSet<DBVersion> DBVersion { get; set; }
        public virtual DbSet<WpsFcMatch> WpsFcMatches { get; set; }
        public virtual DbSet<WpsFilter> WpsFilters { get; set; }
        public virtual DbSet<Fcfilter> Fcfilters { get; set; }

        /// <summary>
        /// Each chain configures one relationship from its principal side, naming the collection,
        /// the required or optional back-reference and the foreign-key property. Reordering the
        /// chains does not change the model, but a relationship configured twice must agree on both
        /// sides.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder) {

            // Registers Charsets with conventions only; no keys, columns or relationships are
            // overridden for it.
            modelBuilder.Entity<Charsets>();

            // WillCascadeOnDelete(false) overrides EF6's default of cascading deletes on required
            // relationships, so deleting a Parameters row leaves its ParameterOptions rows for the
            // caller to remove first.
            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.ParameterOptions)
                .WithRequired(e => e.Parameters)
                .HasForeignKey(e => e.ParameterId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Tabs>()
                .HasMany(e => e.TabParameters)
                .WithRequired(e => e.Tabs)
                .HasForeignKey(e => e.TabId)
                .WillCascadeOnDelete(false);

            // IsUnicode(false) maps the property to a non-Unicode string column, so characters
            // outside the column's code page are not kept.
            modelBuilder.Entity<Options>()
                .Property(e => e.Name)
                .IsUnicode(false);

            modelBuilder.Entity<Options>()
                .HasMany(e => e.InstrumentOptions)
                .WithRequired(e => e.Options)
                .HasForeignKey(e => e.OptionId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Options>()
                .HasMany(e => e.OptionHWCodes)
                .WithRequired(e => e.Options)
                .HasForeignKey(e => e.OptionId)
                .WillCascadeOnDelete(false);

            // Relationship configured from the dependent side; the same Instruments–WpsFilters
            // link is configured again from Instruments further down with cascading turned off,
            // and the two must stay in step.
            modelBuilder.Entity<WpsFilter>()
                .ToTable(Module.rh<string>(1455029095))
                .HasRequired(e => e.Instrument)
                .WithMany(e => e.WpsFilters)
                .HasForeignKey(e => e.InstrumentId);

            modelBuilder.Entity<Instruments>()
                .HasMany(e => e.InstrumentHWCode)
                .WithRequired(e => e.Instruments)
                .HasForeignKey(e => e.InstrumentId)
                .WillCascadeOnDelete(false);

            // HWCodes has two dependent collections keyed by different properties:
            // ParameterHWCodes through HWCodeCode here, InstrumentHWCode through HWCode below.
            modelBuilder.Entity<HWCodes>()
                .HasMany(e => e.ParameterHWCodes)
                .WithRequired(e => e.HWCodes)
                .HasForeignKey(e => e.HWCodeCode)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Options>()
                .HasMany(e => e.OptionInfluence)
                .WithRequired(e => e.Options)
                .HasForeignKey(e => e.OptionId)
                .WillCascadeOnDelete(false);

            // WpsFcMatch is a link entity with two required parents: this chain ties it to its Wps
            // through WpsId, and a later chain ties it to its Fc through FcId.
            modelBuilder.Entity<WpsFcMatch>()
                .ToTable(Module.rj<string>(-919106716))
                .HasRequired(e => e.Wps)
                .WithMany(e => e.WpsFcMatches)
                .HasForeignKey(e => e.WpsId);

            // HasColumnName maps FcId to the column name returned by the Module call, in place of
            // the default that matches the property name.
            modelBuilder.Entity<WpsFcMatch>()
                .ToTable(Module.rj<string>(-919106716))
                .Property(e => e.FcId)
                .HasColumnName(Module.rk<string>(-1170318563));

            // Every Options row needs a linked parameter through LinkedParameterId; Options also
            // keeps its own ParameterOptions collection, a separate relationship.
            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.Options)
                .WithRequired(e => e.Parameters)
                .HasForeignKey(e => e.LinkedParameterId)
                .WillCascadeOnDelete(false);

            // ParameterEnabled references Parameters twice, through IfParameter here and
            // ParameterId further down. Because both links join the same two types, each needs its
            // navigation pair named explicitly, or EF cannot tell which key belongs to which
            // navigation.
            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.ParameterEnabled)
                .WithRequired(e => e.Parameters)
                .HasForeignKey(e => e.IfParameter)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Instruments>()
                .HasMany(e => e.Fcfilters)
                .WithRequired(e => e.Instrument)
                .HasForeignKey(e => e.InstrumentId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Legals>()
                .HasMany(e => e.InstrumentLegals)
                .WithRequired(e => e.Legals)
                .HasForeignKey(e => e.LegalId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<HWCodes>()
                .HasMany(e => e.InstrumentHWCode)
                .WithRequired(e => e.HWCodes)
                .HasForeignKey(e => e.HWCode)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Tabs>()
                .HasMany(e => e.InstrumentTabs)
                .WithRequired(e => e.Tabs)
                .HasForeignKey(e => e.TabId)
                .WillCascadeOnDelete(false);

            // Second link from ParameterEnabled to Parameters, paired through the numbered
            // navigations ParameterEnabled1 and Parameters1 so it does not merge with the
            // IfParameter link.
            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.ParameterEnabled1)
                .WithRequired(e => e.Parameters1)
                .HasForeignKey(e => e.ParameterId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.ParameterHWCodes)
                .WithRequired(e => e.Parameters)
                .HasForeignKey(e => e.ParameterId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.ParameterLegals)
                .WithRequired(e => e.Parameters)
                .HasForeignKey(e => e.ParameterId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Programs>()
                .HasMany(e => e.InstrumentPrograms)
                .WithRequired(e => e.Programs)
                .HasForeignKey(e => e.ProgramId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Programs>()
                .HasMany(e => e.ParameterPrograms)
                .WithRequired(e => e.Programs)
                .HasForeignKey(e => e.ProgramId)
                .WillCascadeOnDelete(false);

            // The Fc side of WpsFcMatch, matching the collection Fc.WpsFcMatches to the FcId key.
            modelBuilder.Entity<WpsFcMatch>()
                .ToTable(Module.rg<string>(-1294744573))
                .HasRequired(e => e.Fc)
                .WithMany(e => e.WpsFcMatches)
                .HasForeignKey(e => e.FcId);

            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.ParameterPrograms)
                .WithRequired(e => e.Parameters)
                .HasForeignKey(e => e.ParameterId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Options>()
                .HasMany(e => e.ParameterOptions)
                .WithRequired(e => e.Options)
                .HasForeignKey(e => e.OptionId)
                .WillCascadeOnDelete(false);

            // Maps IdInstrument to a column name returned by the Module call; the relationship
            // that uses this key is configured from Instruments.
            modelBuilder.Entity<InstrumentsLcdmessage>()
                .ToTable(Module.rk<string>(278743382))
                .Property(e => e.IdInstrument)
                .HasColumnName(Module.ri<string>(-1807065067));

            modelBuilder.Entity<Legals>()
                .HasMany(e => e.ParameterLegals)
                .WithRequired(e => e.Legals)
                .HasForeignKey(e => e.LegalId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.ParameterTypes)
                .WithRequired(e => e.Parameters)
                .HasForeignKey(e => e.ParameterId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.TabParameters)
                .WithRequired(e => e.Parameters)
                .HasForeignKey(e => e.ParameterId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<ParameterTypes>()
                .Property(e => e.Type)
                .IsUnicode(false);

            modelBuilder.Entity<Instruments>()
                .HasMany(e => e.InstrumentLegals)
                .WithRequired(e => e.Instruments)
                .HasForeignKey(e => e.InstrumentId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Instruments>()
                .HasMany(e => e.InstrumentOptions)
                .WithRequired(e => e.Instruments)
                .HasForeignKey(e => e.InstrumentId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Instruments>()
                .HasMany(e => e.InstrumentPrograms)
                .WithRequired(e => e.Instruments)
                .HasForeignKey(e => e.InstrumentId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Instruments>()
                .HasMany(e => e.InstrumentTabs)
                .WithRequired(e => e.Instruments)
                .HasForeignKey(e => e.InstrumentId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Options>()
                .HasMany(e => e.OptionPrograms)
                .WithRequired(e => e.Options)
                .HasForeignKey(e => e.OptionId)
                .WillCascadeOnDelete(false);

            // The foreign key is LegalParameterID and the back-reference is the singular
            // Parameter, unlike the plural navigation names used elsewhere.
            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.ParameterTypesLegals)
                .WithRequired(e => e.Parameter)
                .HasForeignKey(e => e.LegalParameterID)
                .WillCascadeOnDelete(false);

            // Self-reference: a Parameters row may name another parameter through MaxPar.
            // WithOptional makes the key nullable, and EF6 does not cascade deletes on optional
            // relationships by convention.
            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.Parameters1)
                .WithOptional(e => e.Parameters2)
                .HasForeignKey(e => e.MaxPar);

            // Second self-reference, through MinPar, with its own navigation pair (Parameters11
            // and Parameters3) so it stays separate from the MaxPar link.
            modelBuilder.Entity<Parameters>()
                .HasMany(e => e.Parameters11)
                .WithOptional(e => e.Parameters3)
                .HasForeignKey(e => e.MinPar);

            // IdInstrument and IdMessage make InstrumentsLcdmessage a link between Instruments and
            // Lcdmessages; neither parent's delete cascades into it.
            modelBuilder.Entity<Instruments>()
                .HasMany(e => e.InstrumentsLcdmessages)
                .WithRequired(e => e.IdInstrumentNavigation)
                .HasForeignKey(e => e.IdInstrument)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Instruments>()
                .HasMany(e => e.WpsFilters)
                .WithRequired(e => e.Instrument)
                .HasForeignKey(e => e.InstrumentId)
                .WillCascadeOnDelete(false);

            // The only relationship here that cascades: deleting a ParameterTypes row also deletes
            // its ParameterTypesLegals rows, in the database and among tracked entities.
            modelBuilder.Entity<ParameterTypes>()
                .HasMany(e => e.ParameterTypesLegals)
                .WithRequired(e => e.ParameterType)
                .HasForeignKey(e => e.ParameterTypeID)
                .WillCascadeOnDelete(true);

            // Maps IdMessage to a column name returned by the Module call; the Lcdmessages
            // relationship that uses it follows.
            modelBuilder.Entity<InstrumentsLcdmessage>()
                .ToTable(Module.rj<string>(2119428754))
                .Property(e => e.IdMessage)
                .HasColumnName(Module.rj<string>(-960124354));

            modelBuilder.Entity<Lcdmessages>()
                .HasMany(e => e.InstrumentsLcdmessages)
                .WithRequired(e => e.IdMessageNavigation)
                .HasForeignKey(e => e.IdMessage)
                .WillCascadeOnDelete(false);

            // ComboDisplay, like Type above, is stored as a non-Unicode column.
            modelBuilder.Entity<ParameterTypes>()
                .Property(e => e.ComboDisplay)
                .IsUnicode(false);

            modelBuilder.Entity<Options>()
                .HasMany(e => e.OptionLegals)
                .WithRequired(e => e.Options)
                .HasForeignKey(e => e.OptionId)
                .WillCascadeOnDelete(false);

            // FWFrom and FWTo are both non-Unicode columns on Instruments.
            modelBuilder.Entity<Instruments>()
                .Property(e => e.FWFrom)
                .IsUnicode(false);

            modelBuilder.Entity<Instruments>()
                .Property(e => e.FWTo)
                .IsUnicode(false);

            // Dependent-side configuration of Instruments–Fcfilters; the same relationship is
            // configured from Instruments earlier with cascading turned off.
            modelBuilder.Entity<Fcfilter>()
                .ToTable(Module.ri<string>(-1515016230))
                .HasRequired(e => e.Instrument)
                .WithMany(e => e.Fcfilters)
                .HasForeignKey(e => e.InstrumentId);

            // Maps DBVersion to the table named by the Module call and stores Custom as
            // non-Unicode.
            modelBuilder.Entity<DBVersion>()
                .ToTable(Module.rg<string>(167194351))
                .Property(e => e.Custom)
                .IsUnicode(false);

            // Maps WpsId to a column name returned by the Module call, alongside the FcId mapping
            // configured earlier for the same entity.
            modelBuilder.Entity<WpsFcMatch>()
                .ToTable(Module.rk<string>(-1165265156))
                .Property(e => e.WpsId)
                .HasColumnName(Module.rk<string>(261898692));
        }
    }
}
