using AncientDesk.Core.Entities;

namespace AncientDesk.Core.Trays;

/// <summary>
/// Trays are grids of rows by columns; coins sit at positions within them.
/// </summary>
public interface ITrayService
{
    Task<IReadOnlyList<Tray>> GetAllAsync(CancellationToken ct = default);
    /// <summary>Creates a tray.</summary>
    Task<Guid> CreateAsync(string name, int rows, int columns, string? location, CancellationToken ct = default);
    /// <summary>
    /// Changes name and location only; the grid size and placed coins stay as they are.
    /// </summary>
    Task RenameAsync(Guid id, string name, string? location, CancellationToken ct = default);
    /// <summary>
    /// Deletes a tray.
    /// </summary>
    Task DeleteAsync(Guid id, CancellationToken ct = default);

    Task<IReadOnlyList<CollectionCoin>> GetTrayCoinsAsync(Guid trayId, CancellationToken ct = default);
    /// <summary>
    /// Coins not placed in any tray.
    /// </summary>
    Task<IReadOnlyList<CollectionCoin>> GetUnassignedAsync(CancellationToken ct = default);

    /// <summary>Places the coin at the given position of the target tray.</summary>
    Task AssignAsync(Guid coinId, Guid trayId, int position, CancellationToken ct = default);
    /// <summary>Removes the coin from its tray (collection itself untouched).</summary>
    Task UnassignAsync(Guid coinId, CancellationToken ct = default);
}
