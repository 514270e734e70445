/*
 * Immutable pair of a saved image's local path and its SHA-256 hash.
 */
namespace AncientDesk.Core.Images;

public record StoredImage(string LocalPath, string Sha256);
