using System;
using System.Collections.Generic;

namespace AncientDesk.Core.Entities;

/// <summary>
/// A labelled grid of positions holding collection coins.
/// </summary>
public class Tray
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Rows and Columns default to a 5×5 grid of 25 positions.
    /// </summary>
    public int Rows { get; set; } = 5;

    public int Columns { get; set; } = 5;

    /// <summary>Free-text location where this tray lives physically (e.g. "Drawer 1, left"). Optional.</summary>
    public string? PhysicalLocation { get; set; }

    /// <summary>Optional named look for this tray. Null = no colour.</summary>
    public string? ColorStyle { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Collection coins whose TrayId refers to this tray.
    /// </summary>
    public List<CollectionCoin> Coins { get; set; } = new();
}
