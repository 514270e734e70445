/*
 * Tests the wishlist and tray services over the user store, and the start-up step that copies
 * catalogue IsWanted flags into the user's wishlist. Trays go through a full cycle: creation with
 * out-of-range sizes brought into range, renaming, placing an owned coin, removing it, and
 * deleting the tray, which frees the coins it still held.
 */
using AncientDesk.App.Bootstrap;
using AncientDesk.Core;
using AncientDesk.Core.Entities;
using AncientDesk.Services.Catalogue;
using AncientDesk.Services.Collection;
using AncientDesk.Services.Trays;
using AncientDesk.Infrastructure;
using AncientDesk.Tests.Data;
using Xunit;

namespace AncientDesk.Tests.Services;

public class WishlistAndTrayServiceTests
{
    private readonly Stores _stores = new();

    [Fact]
    public async Task Wishlist_adds_a_type_once_and_removes_it()
    {
        var wishlist = new WishlistService(_stores.User(), _stores.Catalog());
        var type = _stores.Type("LT 3775");
        await wishlist.SetWantedAsync(type.Id, true);
        // Setting the same type as wanted twice must leave a single entry, which Assert.Single
        // checks below.
        await wishlist.SetWantedAsync(type.Id, true);

        Assert.True(await wishlist.IsWantedAsync(type.Id));
        Assert.Equal(type.Id, Assert.Single(await wishlist.GetWantedIdsAsync()));
        Assert.Equal(2, Assert.Single(await wishlist.GetWantedAsync()).Images.Count);

        await wishlist.SetWantedAsync(type.Id, false);
        Assert.Empty(await wishlist.GetWantedAsync());
    }

    [Fact]
    public async Task Start_up_copies_the_catalogues_wanted_types_once_so_a_removed_one_stays_removed()
    {
        var paths = new AppPaths();
        // The first Initialize runs before the catalogue flag is set, and the second copies LT
        // 3775 into the wishlist. The third runs after the user removed it and must not add it
        // back.
        AppDatabaseInitializer.Initialize(paths);
        using (var catalog = _stores.Catalog())
        {
            catalog.CoinTypes.Single(t => t.ReferencePrimary == "LT 3775").IsWanted = true;
            catalog.SaveChanges();
        }
        AppDatabaseInitializer.Initialize(paths);
        var wishlist = new WishlistService(_stores.User(), _stores.Catalog());
        await wishlist.SetWantedAsync(Assert.Single(await wishlist.GetWantedIdsAsync()), false);

        AppDatabaseInitializer.Initialize(paths);
        Assert.Empty(await wishlist.GetWantedIdsAsync());
    }

    [Fact]
    public async Task Trays_are_created_renamed_filled_emptied_and_deleted()
    {
        TrayService Trays() => new(_stores.User(), _stores.Resolver());
        var collection = new CollectionService(_stores.User(), _stores.Resolver());
        var type = _stores.Type("SB 140");
        var coin = await collection.AddAsync(new CollectionCoin { CoinTypeId = type.Id, InventoryNumber = "AD-0001" });
        // The sold coin AD-0002 is in no tray, yet GetUnassignedAsync never offers it.
        await collection.AddAsync(new CollectionCoin { InventoryNumber = "AD-0002", Status = CoinStatus.Sold });

        // A blank name, zero rows and 25 columns come back as "Nouveau plateau", 1 row and 20
        // columns.
        var id = await Trays().CreateAsync("  ", 0, 25, "Armoire");
        var tray = Assert.Single(await Trays().GetAllAsync());
        Assert.Equal(("Nouveau plateau", 1, 20), (tray.Name, tray.Rows, tray.Columns));

        // A blank name keeps the current one; a blank location clears it.
        await Trays().RenameAsync(id, "Byzance", " ");
        await Trays().RenameAsync(id, "", null);
        tray = Assert.Single(await Trays().GetAllAsync());
        Assert.Equal(("Byzance", null), (tray.Name, tray.PhysicalLocation));

        // Only owned coins outside a tray are offered.
        Assert.Equal(coin, Assert.Single(await Trays().GetUnassignedAsync()).Id);
        // Position 3 is stored as given, and the placed coin comes back with its catalogue type
        // loaded.
        await Trays().AssignAsync(coin, id, 3);
        var placed = Assert.Single(await Trays().GetTrayCoinsAsync(id));
        Assert.Equal((3, "Justinien Ier"), (placed.TrayPosition, placed.CoinType!.Authority));
        Assert.Empty(await Trays().GetUnassignedAsync());

        await Trays().UnassignAsync(coin);
        Assert.Empty(await Trays().GetTrayCoinsAsync(id));

        await Trays().AssignAsync(coin, id, 1);
        // Deleting the tray while it still holds the coin frees the coin: TrayId and TrayPosition
        // go back to null, and the coin is offered again.
        await Trays().DeleteAsync(id);
        Assert.Empty(await Trays().GetAllAsync());
        var freed = Assert.Single(await Trays().GetUnassignedAsync());
        Assert.Equal((null, null), (freed.TrayId, freed.TrayPosition));
    }
}
