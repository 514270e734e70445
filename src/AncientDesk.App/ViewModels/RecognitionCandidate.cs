/*
 * Turns a coin type and a similarity score into display-ready text and a thumbnail path for one
 * match suggestion.
 */
using System;
using System.Linq;
using AncientDesk.App.Services;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Recognition;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

/// <summary>Ein Treffer-Vorschlag für die Zuordnung.</summary>
public class RecognitionCandidate
{
    public Guid CoinTypeId { get; }
    public string Title { get; }
    public string Subtitle { get; }
    public string? ThumbnailPath { get; }
    public double Similarity { get; }
    public string SimilarityText { get; }

    public RecognitionCandidate(CoinType t, double similarity)
    {
        CoinTypeId = t.Id;
        Title = string.IsNullOrWhiteSpace(t.Authority) ? L.T("CceTypeFallback") : t.AuthorityLocalized;
        // Blank parts are dropped, so a denomination and a date range with no mint give two parts
        // joined by a single dash.
        Subtitle = string.Join(" — ", new[] { t.DenominationLocalized, t.Mint, CoinFormat.DateRange(t.DateFrom, t.DateTo) }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        // The obverse image is preferred, then whichever image comes first; with no images the
        // path is null.
        var img = t.Images.FirstOrDefault(i => i.Side == Core.ImageSide.Obverse) ?? t.Images.FirstOrDefault();
        ThumbnailPath = img?.LocalPath;
        Similarity = similarity;
        // Math.Round rounds midpoints to even, e.g. 0.875 gives 87.5 and shows 88 %.
        SimilarityText = $"{Math.Round(similarity * 100)} %";
    }
}
