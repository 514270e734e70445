/*
 * Tests the user collection service: adding coins linked to catalogue types, editing, deleting,
 * replacing provenance, suggesting inventory numbers, and the CSV export built on the service.
 * Each test gets its own Stores. Service() builds a fresh service from _stores.User() and
 * _stores.Resolver() on every call, so each result comes from what was saved and not from one
 * instance's memory.
 */
using System.Text;
using AncientDesk.Core;
using AncientDesk.Core.Entities;
using AncientDesk.Services.Collection;
using AncientDesk.Services.Export;
using AncientDesk.App.ViewModels;
using AncientDesk.Tests.Data;
using Xunit;

namespace AncientDesk.Tests.Services;

public class CollectionServiceTests
{
    private readonly Stores _stores = new();
    private CollectionService Service() => new(_stores.User(), _stores.Resolver());

    [Fact]
    public async Task Added_coins_come_back_with_their_catalogue_type_and_images()
    {
        var type = _stores.Type("RIC I² 207");
        var id = await Service().AddAsync(new CollectionCoin { CoinTypeId = type.Id, InventoryNumber = "AD-0001" });
        // A random type id matches no catalogue type. GetAllAsync must still return this coin,
        // with a null CoinType, rather than dropping it.
        var orphan = await Service().AddAsync(new CollectionCoin { CoinTypeId = Guid.NewGuid(), InventoryNumber = "AD-0002" });

        var coin = await Service().GetByIdAsync(id);
        Assert.Equal("Auguste", coin!.CoinType!.Authority);
        Assert.Equal(2, coin.CoinType.Images.Count);
        var all = await Service().GetAllAsync();
        Assert.Equal(2, all.Count);
        Assert.Null(all.Single(c => c.Id == orphan).CoinType);
    }

    [Fact]
    public async Task Update_keeps_every_edited_field_legends_included()
    {
        var id = await Service().AddAsync(new CollectionCoin { InventoryNumber = "AD-0001" });
        // Every edited field is sent in one update, legends included; the reads below show none of
        // them is lost on save.
        await Service().UpdateAsync(new CollectionCoin
        {
            Id = id, InventoryNumber = "AD-0001", Grade = "TTB", ObverseLegend = "CAESAR AVGVSTVS", ReverseLegend = "C L CAESARES",
        });

        var coin = (await Service().GetByIdAsync(id))!;
        Assert.Equal("TTB", coin.Grade);
        Assert.Equal("CAESAR AVGVSTVS", coin.ObverseLegend);
        Assert.Equal("C L CAESARES", coin.ReverseLegend);
    }

    [Fact]
    public async Task Delete_removes_the_coin()
    {
        var id = await Service().AddAsync(new CollectionCoin { InventoryNumber = "AD-0001" });
        await Service().DeleteAsync(id);
        Assert.Null(await Service().GetByIdAsync(id));
        Assert.Empty(await Service().GetAllAsync());
    }

    [Fact]
    public async Task Provenance_is_replaced_as_a_whole_and_reordered()
    {
        var id = await Service().AddAsync(new CollectionCoin { InventoryNumber = "AD-0001" });
        // The first call stores two events. The second replaces them with one, which shows that
        // the old set is discarded and not merged. Order is renumbered from zero, so the given 3
        // comes back as 0.
        await Service().SetProvenanceAsync(id, [new() { Seller = "A", Order = 7 }, new() { Seller = "B" }]);
        await Service().SetProvenanceAsync(id, [new() { Seller = "C", Order = 3, EventType = ProvenanceEventType.Auction }]);

        var events = (await Service().GetByIdAsync(id))!.ProvenanceEvents;
        var only = Assert.Single(events);
        Assert.Equal(("C", 0, ProvenanceEventType.Auction), (only.Seller, only.Order, only.EventType));
        // The one coin, which now has an event, is the one GetWithProvenanceAsync lists.
        Assert.Equal(id, Assert.Single(await Service().GetWithProvenanceAsync()).Id);
    }

    [Fact]
    public async Task Inventory_number_follows_the_coin_count()
    {
        // With no coins the suggestion is AD-0001, and after one coin it is AD-0002: the count
        // plus one, padded to four digits.
        Assert.Equal("AD-0001", await Service().SuggestInventoryNumberAsync());
        await Service().AddAsync(new CollectionCoin { InventoryNumber = "AD-0001" });
        Assert.Equal("AD-0002", await Service().SuggestInventoryNumberAsync());
    }

    [Fact]
    public async Task Csv_export_writes_the_coins_own_values_then_its_types()
    {
        var type = _stores.Type("RIC I² 207");
        // The coin's own Authority "Octave" is what gets exported. Denomination, mint and metal
        // ("Denier", "Lyon", "Argent") come from the linked type, and the date columns -2 and 4
        // come from its DateFrom and DateTo.
        await Service().AddAsync(new CollectionCoin { CoinTypeId = type.Id, InventoryNumber = "AD-0001", Authority = "Octave", WeightGrams = 3.82m, DateText = CoinFormat.DateRange(type.DateFrom, type.DateTo) });
        await Service().AddAsync(new CollectionCoin { InventoryNumber = "AD-0002", Authority = "Inconnue", Material = "Bronze", DateText = "IIe s. av. J.-C." });
        var path = Path.Combine(Path.GetDirectoryName(_stores.UserPath)!, "export.csv");

        await new CsvExportService(Service()).ExportCollectionCsvAsync(path);

        // The file begins with the UTF-8 byte order mark, which is checked on its first three
        // bytes.
        Assert.Equal(new UTF8Encoding(true).GetPreamble(), File.ReadAllBytes(path)[..3]);
        var lines = File.ReadAllLines(path);
        Assert.StartsWith("Inventaire,Autorite,Denomination,Atelier,DateDe,DateA,Metal,", lines[0]);
        Assert.Contains(lines, l => l.StartsWith("\"AD-0001\",\"Octave\",\"Denier\",\"Lyon\",-2,4,\"Argent\",3.82,"));
        // For the coin without a type, denomination and mint are empty. DateDe holds its free text
        // "IIe s. av. J.-C." and DateA stays empty.
        Assert.Contains(lines, l => l.StartsWith("\"AD-0002\",\"Inconnue\",,,\"IIe s. av. J.-C.\",,\"Bronze\","));
    }
}
