/*
 * Logs one record fetched from an outside provider: its external id and URL, licence, the path of
 * the saved raw payload, that payload's SHA-256 hash and a UTC retrieval time.
 */
using System;

namespace AncientDesk.Core.Entities;

public class SourceRecord
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Provider { get; set; } = string.Empty;

    public string ExternalId { get; set; } = string.Empty;

    public string RecordUrl { get; set; } = string.Empty;

    public string License { get; set; } = string.Empty;

    public string? LicenseUrl { get; set; }

    public string RawPayloadPath { get; set; } = string.Empty;

    public string PayloadSha256 { get; set; } = string.Empty;

    public DateTime RetrievedAt { get; set; } = DateTime.UtcNow;
}
