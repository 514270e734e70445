/*
 * Tests the coin-type search over the catalogue: accent- and case-insensitive prefix matching,
 * paging, the English-interface top-up, and how empty or syntax-laden queries are handled. Each
 * call builds a fresh service from _stores.Catalog(). The English test changes a static provider,
 * so it must put it back afterwards.
 */
using AncientDesk.Core;
using AncientDesk.Core.Entities;
using AncientDesk.Services.Search;
using AncientDesk.Tests.Data;
using Xunit;

namespace AncientDesk.Tests.Services;

public class CoinSearchServiceTests
{
    private readonly Stores _stores = new();
    /// <summary>
    /// A new service for every call, so no service instance is reused between assertions.
    /// </summary>
    private CoinSearchService Service() => new(_stores.Catalog());

    [Fact]
    public async Task French_search_is_a_prefix_match_that_ignores_accents()
    {
        // "edu quin" gives two hits, each with the tribe "Éduens": each word is taken as a prefix,
        // and "edu" reaches "Éduens" with the accent and case ignored.
        var hits = await Service().SearchCoinTypesAsync("edu quin");
        Assert.Equal(2, hits.Count);
        Assert.All(hits, t => Assert.Equal("Éduens", t.Tribe));
        Assert.All(hits, t => Assert.Equal(2, t.Images.Count));
        Assert.Equal("Vercingétorix", Assert.Single(await Service().SearchCoinTypesAsync("VERCING")).Authority);
        // Paging goes through the index: the second page of one-hit pages.
        Assert.Single(await Service().SearchCoinTypesAsync("edu", limit: 1, offset: 1));
    }

    [Fact]
    public async Task English_interface_tops_up_the_first_page_with_English_terms()
    {
        Assert.Empty(await Service().SearchCoinTypesAsync("aedui"));
        // The provider is static and shared by the whole process, hence the finally that resets it
        // to null. Without that reset, later tests would also search with English terms.
        CoinType.IsEnglishProvider = () => true;
        try
        {
            Assert.Equal(2, (await Service().SearchCoinTypesAsync("aedui")).Count);
            // English originals are searched for OCRE/CRRO records: Caesar's elephant denarius.
            Assert.Equal("RRC 443/1", Assert.Single(await Service().SearchCoinTypesAsync("elephant")).ReferencePrimary);
            // Offset 50 returns nothing for "aedui", so English terms add hits only on the first
            // page.
            Assert.Empty(await Service().SearchCoinTypesAsync("aedui", offset: 50));
            // A displayed English material goes back to its stored French value, fineness included.
            Assert.Equal("Or 87,5‰", CatalogTerms.MaterialFromDisplay(CatalogTerms.Material("Or 87,5‰")));
        }
        finally
        {
            CoinType.IsEnglishProvider = null;
        }
    }

    [Theory]
    [InlineData(null)]
    [InlineData("\"*() -:^")]
    public async Task A_query_with_nothing_searchable_returns_nothing(string? query)
    {
        Assert.Empty(await Service().SearchCoinTypesAsync(query));
    }

    [Fact]
    public async Task Search_syntax_typed_by_the_user_is_taken_as_words()
    {
        // Quotes, OR and NOT are taken as plain words, so this query finds nothing. With
        // "(denier)" the parentheses are dropped and three types match.
        Assert.Empty(await Service().SearchCoinTypesAsync("denier OR NOT \"sesterce"));
        Assert.Equal(3, (await Service().SearchCoinTypesAsync("(denier)")).Count);
    }
}
