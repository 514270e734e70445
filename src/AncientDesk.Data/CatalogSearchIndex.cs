using Microsoft.Data.Sqlite;

namespace AncientDesk.Data;

/// <summary>
/// The full-text table CoinTypeSearch that CoinSearchService queries (MATCH, ORDER BY rank). FTS5
/// is needed for the rank column; remove_diacritics folds accents, so "edu*" finds "Éduens".
/// </summary>
public static class CatalogSearchIndex
{
    // The stored French fields; CoinTypeId keeps CoinTypes.Id as EF writes it, for Guid.Parse.
    private const string Columns =
        "Authority, Ruler, Tribe, Denomination, Material, Mint, Region, ObverseLegend, ReverseLegend, " +
        "ObverseDescription, ReverseDescription, FrenchDisplayDescription, ReferencePrimary, RicReference, CrawfordReference";

    /// <summary>
    /// Creates the table when missing and fills it from CoinTypes while it is empty; the triggers
    /// (the names DbSplitMigrator drops) keep it current on every later insert, delete and update.
    /// </summary>
    public static void EnsureCreated(string catalogDatabasePath)
    {
        using var cn = new SqliteConnection($"Data Source={catalogDatabasePath}");
        cn.Open();
        using var tx = cn.BeginTransaction();
        Exec(cn, tx, $"CREATE VIRTUAL TABLE IF NOT EXISTS CoinTypeSearch USING fts5(CoinTypeId UNINDEXED, {Columns}, tokenize='unicode61 remove_diacritics 2')");
        Exec(cn, tx, $"INSERT INTO CoinTypeSearch (CoinTypeId, {Columns}) SELECT Id, {Columns} FROM CoinTypes WHERE NOT EXISTS (SELECT 1 FROM CoinTypeSearch)");
        var insert = $"INSERT INTO CoinTypeSearch (CoinTypeId, {Columns}) VALUES (new.Id, {New()});";
        Exec(cn, tx, $"CREATE TRIGGER IF NOT EXISTS CoinTypes_ai AFTER INSERT ON CoinTypes BEGIN {insert} END");
        Exec(cn, tx, "CREATE TRIGGER IF NOT EXISTS CoinTypes_ad AFTER DELETE ON CoinTypes BEGIN DELETE FROM CoinTypeSearch WHERE CoinTypeId = old.Id; END");
        Exec(cn, tx, $"CREATE TRIGGER IF NOT EXISTS CoinTypes_au AFTER UPDATE ON CoinTypes BEGIN DELETE FROM CoinTypeSearch WHERE CoinTypeId = old.Id; {insert} END");
        tx.Commit();
    }

    private static string New() => string.Join(", ", Columns.Split(", ").Select(c => "new." + c));

    private static void Exec(SqliteConnection cn, SqliteTransaction tx, string sql)
    {
        using var cmd = cn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }
}
