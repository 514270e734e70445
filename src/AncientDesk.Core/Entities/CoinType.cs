/*
 * Describes a catalogue coin type imported from an outside source, with wish-list fields and child
 * references, identifiers, images and owned coins. Stored description fields hold French text.
 * Unmapped computed properties choose between that text and an English rendering each time they
 * are read. The choice goes through the static IsEnglishProvider, which every instance shares.
 * English text is only built when the record came from OCRE or CRRO and has an original
 * description. BuildEnglishDisplay assembles one sentence from material, denomination, authority,
 * mint and dates, then adds one paragraph per coin side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AncientDesk.Core.Entities;

public class CoinType
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string? ExternalId { get; set; }

    public string? SourceName { get; set; }

    public string? SourceUrl { get; set; }

    public DateTime ImportedAt { get; set; } = DateTime.UtcNow;

    public CoinCulture Culture { get; set; }

    public string? Authority { get; set; }

    public string? Ruler { get; set; }

    public string? Tribe { get; set; }

    /// <summary>
    /// Years are signed. The date formatting below reads negatives as BC and zero or positives as
    /// AD, so -44 becomes 44 BC.
    /// </summary>
    public int? DateFrom { get; set; }

    public int? DateTo { get; set; }

    public string? Denomination { get; set; }

    public string? Material { get; set; }

    public string? Mint { get; set; }

    public string? Region { get; set; }

    public string? TypeFormat { get; set; }

    public decimal? WeightGrams { get; set; }

    public decimal? DiameterMm { get; set; }

    public int? AxisHours { get; set; }

    public string? ObverseLegend { get; set; }

    public string? ReverseLegend { get; set; }

    public string? ObverseDescription { get; set; }

    public string? ReverseDescription { get; set; }

    public string? OriginalDescription { get; set; }

    public string? FrenchDisplayDescription { get; set; }

    public string? ReferencePrimary { get; set; }

    public string? RicReference { get; set; }

    public string? CrawfordReference { get; set; }

    public string? NomismaAuthorityUri { get; set; }

    public string? NomismaMintUri { get; set; }

    public string? NomismaDenominationUri { get; set; }

    public string? Notes { get; set; }

    public bool IsWanted { get; set; }

    public string? WantedNotes { get; set; }

    public decimal? TargetPrice { get; set; }

    public int? WantedPriority { get; set; }

    public DateTime? SourceUpdatedAt { get; set; }

    /// <summary>
    /// Must return <c>true</c> when the UI is output in English.
    /// </summary>
    public static Func<bool>? IsEnglishProvider { get; set; }

    /// <summary>
    /// A null provider counts as French. The provider is called on every read, so a language switch
    /// shows up without reloading entities.
    /// </summary>
    private static bool UseEnglish => IsEnglishProvider?.Invoke() == true;

    /// <summary>
    /// True when the record carries an English original description from OCRE or CRRO.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public bool HasEnglishSource =>
        !string.IsNullOrWhiteSpace(OriginalDescription)
        && (string.Equals(SourceName, "OCRE", StringComparison.OrdinalIgnoreCase)
            || string.Equals(SourceName, "CRRO", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// NotMapped keeps these computed values out of the database mapping. The HasEnglishSource
    /// guard ensures OriginalDescription is non-blank before EnglishPart dereferences it.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? ObverseDescriptionEnglish =>
        HasEnglishSource ? EnglishPart(0) : null;

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? ReverseDescriptionEnglish =>
        HasEnglishSource ? EnglishPart(1) : null;

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? AuthorityLocalized => CatalogTerms.Authority(Authority);

    /// <summary>
    /// Tribe goes through the same authority lookup as Authority.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? TribeLocalized => CatalogTerms.Authority(Tribe);

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? DenominationLocalized => CatalogTerms.Denomination(Denomination);

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? MaterialLocalized => CatalogTerms.Material(Material);

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? RegionLocalized => CatalogTerms.Region(Region);

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? CultureLocalized => CatalogTerms.Culture(Culture);

    /// <summary>
    /// In English mode, the English obverse half is used when it is non-empty. Otherwise, and
    /// always in French mode, the stored ObverseDescription is returned.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? ObverseDescriptionLocalized =>
        UseEnglish ? ObverseDescriptionEnglish is { Length: > 0 } e ? e : ObverseDescription : ObverseDescription;

    /// <summary>
    /// Same fallback as the obverse, using the second half of the English original.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? ReverseDescriptionLocalized =>
        UseEnglish ? ReverseDescriptionEnglish is { Length: > 0 } e ? e : ReverseDescription : ReverseDescription;

    /// <summary>
    /// Returns the stored French display text unless the UI is English and the record has an
    /// English source. In that case the sentence is rebuilt on every read from the current fields.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string? DisplayDescriptionLocalized =>
        !UseEnglish || !HasEnglishSource
            ? FrenchDisplayDescription
            : BuildEnglishDisplay();

    // The English original holds "obverse / reverse"; take one side of it.
    private string? EnglishPart(int index)
    {
        // Splitting into at most two parts keeps any later " / " inside the reverse text, and
        // TrimEntries strips surrounding spaces. For "Laureate head / Victory", index 0 gives
        // "Laureate head" and index 1 gives "Victory".
        var parts = OriginalDescription!.Split(" / ", 2, StringSplitOptions.TrimEntries);
        // A missing index yields null, for example index 1 when there is no separator. So does a
        // part that is empty after trimming. The localized properties treat null as no English
        // text.
        return index < parts.Length && parts[index].Length > 0 ? parts[index] : null;
    }

    private string BuildEnglishDisplay()
    {
        // Each chunk uses the English term when the lookup returns one, else the stored value. The
        // denomination is lowercased, so raw values Silver and Denarius with no English term give
        // the lead "Silver denarius".
        string[] chunks =
        {
            CatalogTerms.MaterialEnglish(Material) ?? Material,
            (CatalogTerms.DenominationEnglish(Denomination) ?? Denomination)?.ToLowerInvariant(),
        };
        var lead = string.Join(" ", chunks.Where(s => !string.IsNullOrWhiteSpace(s)));
        // With both chunks blank the lead falls back to "Coin", so the capitalisation below never
        // indexes an empty string.
        if (lead.Length == 0)
        {
            lead = "Coin";
        }
        lead = char.ToUpperInvariant(lead[0]) + lead[1..];

        var authority = CatalogTerms.AuthorityEnglish(Authority) ?? Authority;
        // Adds the article only for this exact Republican authority text, giving "of the Roman
        // Republic".
        if (Culture == CoinCulture.RomanRepublican && authority == "Roman Republic")
        {
            authority = "the Roman Republic";
        }

        var sb = new System.Text.StringBuilder(lead);
        if (!string.IsNullOrWhiteSpace(authority))
        {
            sb.Append(" of ").Append(authority);
        }
        if (!string.IsNullOrWhiteSpace(Mint))
        {
            sb.Append(", struck at ").Append(Mint);
        }
        // After a mint, the date follows with a space, as in "struck at Rome in 44 BC". Without a
        // mint it gets its own ", struck ", as in "Silver denarius, struck in 44 BC".
        var dates = EnglishDate(DateFrom, DateTo);
        if (dates.Length > 0)
        {
            sb.Append(string.IsNullOrWhiteSpace(Mint) ? ", struck " : " ").Append(dates);
        }
        sb.Append('.');

        // Each side becomes its own paragraph after the summary sentence and is skipped when it
        // has neither a legend nor an English description.
        AppendSide(sb, "Obverse", ObverseLegend, ObverseDescriptionEnglish);
        AppendSide(sb, "Reverse", ReverseLegend, ReverseDescriptionEnglish);
        return sb.ToString();
    }

    private static void AppendSide(
        System.Text.StringBuilder sb, string label, string? legend, string? description)
    {
        if (string.IsNullOrWhiteSpace(legend) && string.IsNullOrWhiteSpace(description))
        {
            return;
        }
        // A blank line separates each side from the text before it.
        sb.Append("\n\n").Append(label).Append(':');
        if (!string.IsNullOrWhiteSpace(legend))
        {
            sb.Append(" “").Append(legend).Append("”.");
        }
        if (!string.IsNullOrWhiteSpace(description))
        {
            // Trailing periods are trimmed before one is added, so "Victory standing." does not
            // end with two.
            sb.Append(' ').Append(description.TrimEnd('.')).Append('.');
        }
    }

    private static string EnglishDate(int? from, int? to)
    {
        // With no dates at all the result is an empty string, and the caller leaves the date
        // clause out.
        if (!from.HasValue && !to.HasValue)
        {
            return "";
        }
        // A single known year, or equal bounds, prints one year: (-44, null) gives "in 44 BC".
        if (!from.HasValue || !to.HasValue || from == to)
        {
            return $"in {Year(from ?? to!.Value)}";
        }
        // Bounds in the same era share one suffix or prefix: (-46, -45) gives "between 46 and 45
        // BC", and (14, 37) gives "between AD 14 and 37".
        if ((from is < 0) == (to is < 0))
        {
            return from is < 0
                ? $"between {-from!.Value} and {-to!.Value} BC"
                : $"between AD {from} and {to}";
        }
        // Bounds across eras label each year separately: (-4, 6) gives "between 4 BC and AD 6".
        return $"between {Year(from ?? to!.Value)} and {Year(to ?? from!.Value)}";
    }

    /// <summary>
    /// Zero counts as AD, so 0 prints "AD 0".
    /// </summary>
    internal static string Year(int value) => value < 0 ? $"{-value} BC" : $"AD {value}";

    /// <summary>
    /// Child collections start empty, so code can add to a new instance without null checks.
    /// </summary>
    public List<ExternalIdentifier> ExternalIdentifiers { get; set; } = new();

    public List<CoinReference> References { get; set; } = new();

    public List<ImageAsset> Images { get; set; } = new();

    public List<CollectionCoin> Coins { get; set; } = new();
}
