/*
 * Maps a catalog-only EF Core model: coin types with their images, catalogue references, external
 * identifiers and source records. Collection coins, trays, valuations and provenance are not
 * exposed. Its CoinType and ImageAsset settings largely mirror AncientDeskDbContext, but the
 * navigations toward collection coins are ignored.
 */
using AncientDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Data;

public class CatalogDbContext(DbContextOptions<CatalogDbContext> options) : DbContext(options)
{
    public DbSet<CoinType>           CoinTypes           => Set<CoinType>();
    public DbSet<ImageAsset>         ImageAssets         => Set<ImageAsset>();
    public DbSet<CoinReference>      CoinReferences      => Set<CoinReference>();
    public DbSet<ExternalIdentifier> ExternalIdentifiers => Set<ExternalIdentifier>();
    public DbSet<SourceRecord>       SourceRecords       => Set<SourceRecord>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        base.OnModelCreating(b);

        b.Entity<CoinType>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Authority).HasMaxLength(200);
            e.Property(x => x.Ruler).HasMaxLength(200);
            e.Property(x => x.Tribe).HasMaxLength(200);
            e.Property(x => x.Denomination).HasMaxLength(120);
            e.Property(x => x.Material).HasMaxLength(80);
            e.Property(x => x.Mint).HasMaxLength(120);
            e.Property(x => x.TargetPrice).HasPrecision(18, 2);
            // Weight and diameter precision are configured on CoinType only in this context, and
            // this model has no IsWanted index.
            e.Property(x => x.WeightGrams).HasPrecision(10, 3);
            e.Property(x => x.DiameterMm).HasPrecision(10, 2);
            e.HasIndex(x => x.Culture);
            e.HasIndex(x => x.Authority);
            e.HasIndex(x => x.Mint);
            e.HasIndex(x => x.ExternalId);
            // Ignoring Coins stops EF Core from reaching CollectionCoin through this navigation
            // when it builds the model.
            e.Ignore(x => x.Coins);
        });

        b.Entity<ImageAsset>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.LocalPath).HasMaxLength(500);
            e.HasIndex(x => x.CoinTypeId);
            // The image's CollectionCoin navigation is ignored in the same way. Only the CoinType
            // link is configured, and deleting a coin type cascades to its images.
            e.Ignore(x => x.CollectionCoin);
            e.HasOne(x => x.CoinType).WithMany(t => t.Images).HasForeignKey(x => x.CoinTypeId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<CoinReference>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Catalogue).HasMaxLength(60);
            e.Property(x => x.Reference).HasMaxLength(120);
            // Reference and identifier rows are removed with their coin type, and their composite
            // indexes are not unique.
            e.HasIndex(x => new { x.Catalogue, x.Reference });
            e.HasOne(x => x.CoinType).WithMany(t => t.References).HasForeignKey(x => x.CoinTypeId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<ExternalIdentifier>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Scheme).HasMaxLength(60);
            e.Property(x => x.Value).HasMaxLength(200);
            e.HasIndex(x => new { x.Scheme, x.Value });
            e.HasOne(x => x.CoinType).WithMany(t => t.ExternalIdentifiers).HasForeignKey(x => x.CoinTypeId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<SourceRecord>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Provider).HasMaxLength(60);
            // This index supports looking up a source record by provider and external id. It does
            // not stop the same pair from being stored twice.
            e.HasIndex(x => new { x.Provider, x.ExternalId });
        });
    }
}
