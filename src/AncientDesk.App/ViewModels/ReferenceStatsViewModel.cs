/*
 * Declares a record that pairs a label with a count and a bar percentage, and a fixed list of coin
 * denomination names.
 */
using AncientDesk.App.Services;
using AncientDesk.Core.Entities;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

public record TopAuthorityItem(string Label, int Count, double BarPercent);

public static class DenominationCatalog
{
    /// <summary>
    /// The readonly field fixes only the array reference, so its elements can still be reassigned.
    /// </summary>
    public static readonly string[] All =
    {
        "Aureus", "Solidus", "Trémissis", "Denier", "Quinaire", "Antoninien", "Silique", "Miliarensis",
        "Sesterce", "Dupondius", "As", "Semis", "Quadrans", "Follis", "Nummus", "Centenionalis",
        "Tétradrachme", "Didrachme", "Drachme", "Obole", "Litra", "Statère", "Quart de statère",
        "Bronze", "Potin",
    };
}
