/*
 * Maps the full desk database for EF Core: coin types, the coins held in the collection, their
 * images, references, identifiers, provenance, valuations and trays, plus source records. The
 * entity sets feed LINQ queries, and OnModelCreating fixes column lengths, decimal precision,
 * lookup indexes and what happens to dependent rows when a parent is deleted.
 */
using AncientDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Data;

public class AncientDeskDbContext(DbContextOptions<AncientDeskDbContext> options) : DbContext(options)
{
    /// <summary>
    /// Each property calls Set&lt;T&gt;() when read instead of holding a stored DbSet, so the
    /// getters never return null while the context is alive.
    /// </summary>
    public DbSet<CoinType>           CoinTypes           => Set<CoinType>();
    public DbSet<CollectionCoin>     CollectionCoins     => Set<CollectionCoin>();
    public DbSet<ImageAsset>         ImageAssets         => Set<ImageAsset>();
    public DbSet<SourceRecord>       SourceRecords       => Set<SourceRecord>();
    public DbSet<ValuationEntry>     ValuationEntries    => Set<ValuationEntry>();
    public DbSet<CoinReference>      CoinReferences      => Set<CoinReference>();
    public DbSet<ExternalIdentifier> ExternalIdentifiers => Set<ExternalIdentifier>();
    public DbSet<ProvenanceEvent>    ProvenanceEvents    => Set<ProvenanceEvent>();
    public DbSet<Tray>               Trays               => Set<Tray>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        // The base configuration runs first, and the explicit settings below are layered on top of
        // it.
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
            // Money columns use precision 18 and scale 2, which allows up to 16 digits before the
            // point and 2 after, as in 1250.00.
            e.Property(x => x.TargetPrice).HasPrecision(18, 2);
            // None of these indexes is marked unique, so several coin types may share a Culture,
            // Mint or ExternalId value.
            e.HasIndex(x => x.Culture);
            e.HasIndex(x => x.Authority);
            e.HasIndex(x => x.Mint);
            e.HasIndex(x => x.ExternalId);
            e.HasIndex(x => x.IsWanted);
        });

        b.Entity<CollectionCoin>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.InventoryNumber).HasMaxLength(60);
            // Scale 3 keeps weights to the milligram, as in 17.245 grams, with at most 7 digits
            // before the point.
            e.Property(x => x.WeightGrams).HasPrecision(10, 3);
            e.Property(x => x.DiameterMm).HasPrecision(10, 2);
            e.Property(x => x.PurchasePrice).HasPrecision(18, 2);
            e.Property(x => x.EstimatedValue).HasPrecision(18, 2);
            e.HasIndex(x => x.Status);
            e.HasIndex(x => x.InventoryNumber);
            // Deleting a coin type or a tray does not delete its coins. Their CoinTypeId or TrayId
            // is set to null instead, so both foreign keys must be nullable.
            e.HasOne(x => x.CoinType).WithMany(t => t.Coins).HasForeignKey(x => x.CoinTypeId).OnDelete(DeleteBehavior.SetNull);
            e.HasOne(x => x.Tray).WithMany(t => t.Coins).HasForeignKey(x => x.TrayId).OnDelete(DeleteBehavior.SetNull);
        });

        b.Entity<ImageAsset>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.LocalPath).HasMaxLength(500);
            e.HasIndex(x => x.CoinTypeId);
            e.HasIndex(x => x.CollectionCoinId);
            // An image can belong to a coin type or to a collection coin, and deleting either
            // parent removes its images as well.
            e.HasOne(x => x.CoinType).WithMany(t => t.Images).HasForeignKey(x => x.CoinTypeId).OnDelete(DeleteBehavior.Cascade);
            e.HasOne(x => x.CollectionCoin).WithMany(c => c.Images).HasForeignKey(x => x.CollectionCoinId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<CoinReference>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Catalogue).HasMaxLength(60);
            e.Property(x => x.Reference).HasMaxLength(120);
            // This composite index supports lookups by catalogue plus reference. It is not unique,
            // so the same pair can appear on several rows.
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

        b.Entity<ProvenanceEvent>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Price).HasPrecision(18, 2);
            e.HasIndex(x => x.CollectionCoinId);
            // Provenance and valuation rows each belong to one collection coin and are deleted
            // together with it.
            e.HasOne(x => x.CollectionCoin).WithMany(c => c.ProvenanceEvents).HasForeignKey(x => x.CollectionCoinId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<ValuationEntry>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Amount).HasPrecision(18, 2);
            e.HasIndex(x => x.CollectionCoinId);
            e.HasOne(x => x.CollectionCoin).WithMany(c => c.Valuations).HasForeignKey(x => x.CollectionCoinId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<Tray>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Name).HasMaxLength(120);
        });

        b.Entity<SourceRecord>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Provider).HasMaxLength(60);
            // Source records have no relationship configured here. The Provider plus ExternalId
            // index serves lookups by both values and does not prevent duplicates.
            e.HasIndex(x => new { x.Provider, x.ExternalId });
        });
    }
}
