/*
 * Immutable record for a tray: id, name, location, info text, and row and column counts.
 */
namespace AncientDesk.App.ViewModels;

public record TrayItem(Guid Id, string Name, string Location, string Info, int Rows, int Columns);
