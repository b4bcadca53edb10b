/*
 * Builds the example host: it registers the Npgsql EF6 provider and creates the initialization
 * engine over the connector's assembly and this one. It then fills the container's services with
 * markets, content, relations, prices, stock, orders and menu items from JSON, and only then
 * initializes the modules. ApplyChanges replays a JSON array of operations through the same
 * repositories after the modules are running. The private records at the end give the JSON shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Dalnonix.Lorlatix.Connector.Initialization;
using EntityFramework6.Npgsql;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Commerce.Order;
using EPiServer.Core;
using EPiServer.Framework.Initialization;
using EPiServer.Shell.Navigation;
using Mediachase.Commerce;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.InventoryService;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Pricing;
using StructureMap;

namespace Lorlatix.Example;

/// <summary>
/// Starts the host stand-in as the site does, loads its data from JSON and applies JSON changes
/// through the host's APIs (so the host raises its events).
/// </summary>
public static class SiteData
{
    /// <summary>
    /// Shared by Load and ApplyChanges, so JSON property names match record parameters regardless
    /// of case.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// The host over the connector and this site: the EF6 provider registered, the data loaded before the
    /// modules start (so nothing is queued), then the modules initialized.
    /// </summary>
    public static InitializationEngine StartHost(string dataJson)
    {
        NpgsqlEfConfiguration.Register();
        var engine = new InitializationEngine(typeof(BasicLorlatixInitialization).Assembly, typeof(SiteData).Assembly);
        Load(engine.Container, dataJson);
        engine.Initialize();
        return engine;
    }

    public static void Load(IContainer container, string json)
    {
        var data = JsonSerializer.Deserialize<Data>(json, Json);
        var markets = container.GetInstance<IMarketService>();
        // Each top-level array may be missing from the JSON; ?? [] turns a missing array into
        // nothing to load.
        foreach (var m in data.Markets ?? []) markets.CreateMarket(new Market { MarketId = new MarketId(m.Id), MarketName = m.Name });
        var contents = container.GetInstance<IContentRepository>();
        // Content is saved before the relations, prices and stock that refer to entries by id or
        // code.
        foreach (var item in data.Content ?? []) contents.Save(ToContent(item));
        container.GetInstance<IRelationRepository>().UpdateRelations((data.Relations ?? []).Select(ToRelation));
        foreach (var p in data.Prices ?? []) SetPrice(container, p);
        container.GetInstance<IInventoryService>().Save((data.Inventory ?? []).Select(ToStock));
        var orders = container.GetInstance<IOrderRepository>();
        // Created is set relative to the load time in UTC, so DaysAgo 3 dates an order three days
        // back. Each order must have Lines, because unlike the top-level arrays it has no empty
        // fallback.
        foreach (var o in data.Orders ?? [])
            orders.Save(new PurchaseOrder
            {
                OrderGroupId = o.Id, CustomerId = o.Customer, Created = DateTime.UtcNow.AddDays(-o.DaysAgo),
                MarketId = new MarketId(o.Market), Currency = o.Currency,
                LineItems = o.Lines.Select(l => new LineItem { Code = l.Code, Quantity = l.Quantity, PlacedPrice = l.Price }).ToList(),
            });
        var menu = (data.Menu ?? []).Select(m => new MenuItem(m.Path, m.Text)).ToList();
        // Add registers the site's provider alongside any IMenuProvider already in the container,
        // rather than replacing it.
        container.Configure(x => x.For<IMenuProvider>().Add(new SiteMenuProvider(menu)));
    }

    /// <summary>Applies the changes in order; returns each change's JSON.</summary>
    public static List<string> ApplyChanges(IContainer container, string json)
    {
        var done = new List<string>();
        var contents = container.GetInstance<IContentRepository>();
        // Each element is deserialized on its own, so its raw JSON can be returned. Changes apply
        // one at a time in array order. An unknown op throws midway and leaves the earlier changes
        // applied.
        foreach (var element in JsonDocument.Parse(json).RootElement.EnumerateArray())
        {
            var c = element.Deserialize<Change>(Json);
            switch (c.Op)
            {
                case "publish": contents.Save(ToContent(c.Item)); break;
                case "move": contents.Move(LinkOf(contents, c.Id), LinkOf(contents, c.To)); break;
                case "delete": contents.Delete(LinkOf(contents, c.Id), false); break;
                case "price": SetPrice(container, c.Price); break;
                case "inventory": container.GetInstance<IInventoryService>().Save([ToStock(c.Stock)]); break;
                // This guarded case must stay above the plain relation case, which would otherwise
                // take removals as updates.
                case "relation" when c.Remove: container.GetInstance<IRelationRepository>().RemoveRelations([ToRelation(c.Relation)]); break;
                case "relation": container.GetInstance<IRelationRepository>().UpdateRelations([ToRelation(c.Relation)]); break;
                default: throw new ArgumentException($"Unknown change '{c.Op}'.");
            }
            done.Add(element.GetRawText());
        }
        return done;
    }

    private static IContent ToContent(Item x)
    {
        ContentData content = x.Type switch
        {
            "catalog" => new CatalogContent(),
            "node" => new Node(),
            "product" => new Product { Brand = x.Brand },
            "variant" => new Variant { Color = x.Color, Size = x.Size },
            "bundle" => new Bundle(),
            "package" => new Package(),
            "page" => new Page(),
            _ => throw new ArgumentException($"Unknown content type '{x.Type}'."),
        };
        // Parent 0: the catalog root for catalog content, the root page for pages.
        content.ContentLink = new ContentReference(x.Id);
        // The links carry only the id, with no provider name.
        content.ParentLink = new ContentReference(x.Parent);
        content.Name = x.Name;
        // Catalog content gets Code from the data, and DisplayName copies Name.
        if (content is CatalogContentBase catalog) (catalog.Code, catalog.DisplayName) = (x.Code, x.Name);
        // A missing NotIn gives an empty filter, so the entry is excluded from no market.
        if (content is EntryContentBase entry) entry.MarketFilter = x.NotIn?.ToList() ?? [];
        return content;
    }

    private static Relation ToRelation(Link x)
    {
        Relation relation = x.Type switch
        {
            "variant" => new ProductVariation(),
            "bundle" => new BundleEntry(),
            "package" => new PackageEntry(),
            "node-entry" => new NodeEntryRelation(),
            "node-node" => new NodeRelation(),
            _ => throw new ArgumentException($"Unknown relation type '{x.Type}'."),
        };
        (relation.Parent, relation.Child) = (new ContentReference(x.Parent), new ContentReference(x.Child));
        return relation;
    }

    /// <summary>Sets one price of an entry (by market and currency), keeping its others.</summary>
    private static void SetPrice(IContainer container, Price x)
    {
        var prices = container.GetInstance<IPriceService>();
        var key = new CatalogKey(x.Code);
        // Keeps every price for another market or another currency and drops the one matching
        // both, so setting the same market and currency twice leaves one price. Example: with
        // US/USD 10 and US/EUR 9 stored, setting US/USD 12 leaves US/EUR 9 and US/USD 12.
        var others = prices.GetCatalogEntryPrices([key]).Where(p => p.MarketId.Value != x.Market || p.UnitPrice.Currency != x.Currency);
        prices.SetCatalogEntryPrices(key, others.Append(new PriceValue { CatalogKey = key, MarketId = new MarketId(x.Market), UnitPrice = new Money(x.Amount, x.Currency) }).ToList());
    }

    /// <summary>
    /// The quantity becomes the purchase-available quantity of that code in that warehouse.
    /// </summary>
    private static InventoryRecord ToStock(Stock x) => new() { CatalogEntryCode = x.Code, WarehouseCode = x.Warehouse, PurchaseAvailableQuantity = x.Quantity };

    /// <summary>Catalog content and CMS content never share IDs, so an ID names one of them.</summary>
    private static ContentReference LinkOf(IContentLoader contents, int id)
    {
        // The catalog provider's link is tried first. If no catalog content has that id, the plain
        // link is returned without checking that it exists.
        var catalog = new ContentReference(id, CatalogContentBase.ContentProviderName);
        return contents.TryGet<IContent>(catalog, out _) ? catalog : new ContentReference(id);
    }

    private record Data(Item[] Content, Link[] Relations, MarketItem[] Markets, Price[] Prices, Stock[] Inventory, Order[] Orders, MenuEntry[] Menu);
    private record Item(string Type, int Id, int Parent, string Code, string Name, string Brand, string Color, string Size, string[] NotIn);
    private record Link(string Type, int Parent, int Child);
    private record MarketItem(string Id, string Name);
    private record Price(string Code, string Market, decimal Amount, string Currency);
    private record Stock(string Code, string Warehouse, decimal Quantity);
    private record Order(int Id, Guid Customer, string Market, string Currency, int DaysAgo, OrderLine[] Lines);
    private record OrderLine(string Code, decimal Quantity, decimal Price);
    private record MenuEntry(string Path, string Text);
    /// <summary>
    /// Which fields are read depends on Op: Item for publish, Id and To for move, Id for delete,
    /// Price, Stock, or Relation plus Remove for relation.
    /// </summary>
    private record Change(string Op, int Id, int To, Item Item, Price Price, Stock Stock, Link Relation, bool Remove);
}
