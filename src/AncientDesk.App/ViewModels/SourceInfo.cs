/*
 * An immutable record holding a source's name, license and URL.
 */
namespace AncientDesk.App.ViewModels;

public record SourceInfo(string Name, string License, string Url);
