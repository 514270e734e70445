/*
 * Tests the catalogue service over a seeded set of fifteen coin types supplied by the Stores
 * helper: counting and paging, filters, distinct lists and search suggestions, grouping of related
 * types, detail loading, and edits to types and their images. Each call builds a new service over
 * a new catalogue context from the same stores, so reads after a write go through a separate
 * context and see what was saved. Expected counts and names follow from the seeded data.
 */
using AncientDesk.Core;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Entities;
using AncientDesk.Services.Catalogue;
using AncientDesk.Services.Search;
using AncientDesk.Tests.Data;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace AncientDesk.Tests.Services;

public class CatalogueServiceTests
{
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets its own stores and writes do
    /// not carry over.
    /// </summary>
    private readonly Stores _stores = new();
    private CatalogueService Service() => new(_stores.Catalog());

    [Fact]
    public async Task Count_and_pages_cover_the_catalogue_without_overlap()
    {
        var service = Service();
        Assert.Equal(15, await service.CountAsync());
        var first = await service.GetPageAsync(0, 10);
        var second = await service.GetPageAsync(10, 10);
        Assert.Equal(10, first.Count);
        Assert.Equal(5, second.Count);
        // Offset 10 with size 10 returns the last five types and shares no id with the first page.
        Assert.Empty(first.Select(t => t.Id).Intersect(second.Select(t => t.Id)));
        // Paged types come with both of their images loaded.
        Assert.All(first.Concat(second), t => Assert.Equal(2, t.Images.Count));
        // "All" in the page-size picker asks for int.MaxValue.
        Assert.Equal(15, (await service.GetPageAsync(0, int.MaxValue)).Count);
    }

    /// <summary>
    /// Each case sets one filter field and pairs it with the number of seeded types it should
    /// match.
    /// </summary>
    public static TheoryData<CatalogueFilter, int> Filters => new()
    {
        { new(Culture: CoinCulture.Gaulish), 4 },
        { new(Material: "Or"), 2 },
        { new(Denomination: "Denier"), 3 },
        { new(Authority: "Auguste"), 2 },
        // A tribe picked in the authority list: Dumnorix's quinaire and the anonymous one.
        { new(Authority: "Éduens"), 2 },
        { new(Period: "Gauloises"), 4 },
        // Roman Republican culture, plus the Athenian tetradrachm dated before 27 BC.
        { new(Period: "République romaine"), 3 },
        { new(Period: "Haut-Empire"), 4 },
        { new(Period: "Bas-Empire"), 3 },
    };

    [Theory, MemberData(nameof(Filters))]
    public async Task Each_filter_counts_and_pages_the_same_types(CatalogueFilter filter, int expected)
    {
        var service = Service();
        Assert.Equal(expected, await service.CountAsync(filter));
        // Page size 100 exceeds every expected count, so the page length must equal the count.
        Assert.Equal(expected, (await service.GetPageAsync(0, 100, filter)).Count);
    }

    [Fact]
    public async Task Distinct_lists_and_suggestions_are_sorted_without_blanks_or_repeats()
    {
        var service = Service();
        // Materials come sorted, e.g. Or before Orichalque, with duplicates and blanks dropped.
        Assert.Equal(["Argent", "Billon", "Bronze", "Or", "Orichalque", "Potin"], await service.GetMaterialsAsync());
        Assert.Equal(["Auguste", "Constance II", "Constantin Ier", "Hadrien", "République romaine", "Trajan"],
            await service.GetRomanAuthoritiesAsync());
        Assert.Equal(["Arvernes", "Éduens", "Séquanes"], await service.GetGaulishTribesAsync());
        Assert.Equal(10, (await service.GetDenominationsAsync()).Count);
        Assert.Equal(11, (await service.GetAuthoritiesAsync()).Count);

        var suggestions = await service.GetSearchSuggestionsAsync();
        Assert.Equal(suggestions.Count, suggestions.Distinct().Count());
        // Suggestions draw on several fields at once, and every listed value must be present among
        // them.
        Assert.Superset(new HashSet<string> { "Éduens", "Lyon", "Denier", "Trajan" }, suggestions.ToHashSet());
    }

    [Fact]
    public async Task Related_types_and_group_count_follow_authority_or_tribe()
    {
        var service = Service();
        var denier = _stores.Type("RIC I² 207");
        // The type itself is excluded, so the denier's only related type is the quinaire, while
        // the group count of 2 includes both.
        var related = await service.GetRelatedTypesAsync(denier.Id, denier.Culture, denier.Authority, denier.Tribe);
        Assert.Equal("Quinaire", Assert.Single(related).Denomination);
        Assert.Equal(2, await service.CountGroupAsync(denier.Culture, denier.Authority, denier.Tribe));

        // Gaulish types group by tribe: Dumnorix's quinaire finds the anonymous Aeduan one.
        var dumnorix = _stores.Type("LT 5055");
        related = await service.GetRelatedTypesAsync(dumnorix.Id, dumnorix.Culture, dumnorix.Authority, dumnorix.Tribe);
        Assert.Equal("LT 5138", Assert.Single(related).ReferencePrimary);
        Assert.Equal(2, await service.CountGroupAsync(dumnorix.Culture, dumnorix.Authority, dumnorix.Tribe));
        // Guid.Empty matches no member, so both are candidates, and limit 1 caps the result at
        // one.
        Assert.Single(await service.GetRelatedTypesAsync(Guid.Empty, dumnorix.Culture, dumnorix.Authority, dumnorix.Tribe, limit: 1));
    }

    [Fact]
    public async Task GetById_loads_images_references_and_identifiers()
    {
        var service = Service();
        var t = await service.GetByIdAsync(_stores.Type("RIC I² 207").Id);
        Assert.NotNull(t);
        Assert.Equal(2, t.Images.Count);
        Assert.Equal(2, t.References.Count);
        Assert.Equal("ric.1(2).aug.207", Assert.Single(t.ExternalIdentifiers).Value);
        // An unknown id returns null.
        Assert.Null(await service.GetByIdAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task Update_copies_the_edited_fields_and_keeps_the_rest()
    {
        var id = _stores.Type("RIC I² 207").Id;
        // The editor sends a new CoinType with only the fields it edits.
        await Service().UpdateTypeAsync(new CoinType { Id = id, Authority = "Auguste", Mint = "Lugdunum", Denomination = "Denier", DateFrom = -2 });

        var t = (await Service().GetByIdAsync(id))!;
        Assert.Equal("Lugdunum", t.Mint);
        Assert.Null(t.Material);
        Assert.Equal(CoinCulture.RomanImperial, t.Culture);
        Assert.Equal("OCRE", t.SourceName);
        Assert.Equal("Auguste", t.Ruler);
        Assert.Equal(2, t.Images.Count);
        // Searching the new mint finds the type, so its search entry follows the edit.
        Assert.Equal(id, Assert.Single(await new CoinSearchService(_stores.Catalog()).SearchCoinTypesAsync("lugdu")).Id);
    }

    [Fact]
    public async Task Setting_a_type_image_replaces_only_that_side()
    {
        var type = _stores.Type("RIC II 569");
        // Only the obverse is replaced; the reverse keeps its original image row and id.
        await Service().SetTypeImageAsync(type.Id, ImageSide.Obverse,
            new ImageAsset { LocalPath = "/photos/mine.jpg", IsUserOwned = true, Source = "Utilisateur" });

        var images = (await Service().GetByIdAsync(type.Id))!.Images;
        Assert.Equal(2, images.Count);
        Assert.Equal("/photos/mine.jpg", Assert.Single(images, i => i.Side == ImageSide.Obverse).LocalPath);
        Assert.Equal(type.Images.Single(i => i.Side == ImageSide.Reverse).Id, Assert.Single(images, i => i.Side == ImageSide.Reverse).Id);
    }

    [Fact]
    public async Task Deleting_a_type_removes_its_images_references_and_index_entry()
    {
        var id = _stores.Type("RIC I² 207").Id;
        await Service().DeleteTypeAsync(id);

        Assert.Null(await Service().GetByIdAsync(id));
        Assert.Equal(14, await Service().CountAsync());
        using var db = _stores.Catalog();
        Assert.False(await db.ImageAssets.AnyAsync(i => i.CoinTypeId == id));
        Assert.False(await db.CoinReferences.AnyAsync(r => r.CoinTypeId == id));
        // A search for its mint no longer returns the type, so its index entry is gone.
        Assert.DoesNotContain(await new CoinSearchService(_stores.Catalog()).SearchCoinTypesAsync("lyon"), t => t.Id == id);
    }
}
