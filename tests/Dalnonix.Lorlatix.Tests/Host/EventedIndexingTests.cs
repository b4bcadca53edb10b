/*
 * Makes content, relation, price and inventory changes through the shared host's services and
 * checks which rows land in the queue table. Expect clears the queue, runs one change and compares
 * the expected rows, sorted ordinally, with HostFixture.Queued. Row order is therefore ignored,
 * but every repeat counts. The helpers create pages and catalog content with unique codes, and
 * Entries builds one catalog shape with shared variants. Setting changes go through the fixture,
 * which restores them; the extended listener is restarted when its settings are read only at
 * start.
 */
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Initialization;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using Mediachase.Commerce;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.InventoryService;
using Mediachase.Commerce.Pricing;
using Xunit;

namespace Dalnonix.Lorlatix.Tests.Host;

/// <summary>
/// Changes made through the host's APIs reach the connector's listeners, which the initialization engine
/// registered and started, and become rows in the PostgreSQL queue table.
/// </summary>
[Collection("Host")]
public class EventedIndexingTests
{
    private readonly HostFixture _host;
    private readonly IContentRepository _content;

    public EventedIndexingTests(HostFixture host)
    {
        _host = host;
        _content = host.Get<IContentRepository>();
    }

    /// <summary>
    /// Uses the same "eventtype action id" form as HostFixture.Row, so expected and queued strings
    /// compare directly.
    /// </summary>
    private static string Row(string eventType, string action, ContentReference link) => $"{eventType} {action} {link.ID}";

    /// <summary>Runs the change on an empty queue and checks the rows it queued (as a set with repeats).</summary>
    private void Expect(Action change, params string[] rows)
    {
        // Clearing first keeps rows queued while the test built its content from being counted.
        _host.ClearQueue();
        change();
        // Both sides are sorted ordinally and duplicates are kept, so a row queued twice must be
        // listed twice.
        Assert.Equal(rows.Order(StringComparer.Ordinal), _host.Queued());
    }

    private ContentReference Page(string name, ContentReference parent = null) => _content.Save(new PageData { Name = name, ParentLink = parent });

    /// <summary>
    /// Format "N" gives 32 hex digits, and the first 8 make the entry code unique across tests that
    /// reuse a name.
    /// </summary>
    private ContentReference Catalog<T>(ContentReference parent, string name) where T : CatalogContentBase, new() =>
        _content.Save(new T { Name = name, Code = name + "-" + Guid.NewGuid().ToString("N")[..8], ParentLink = parent });

    /// <summary>
    /// Saving the loaded content again raises the save events that the listeners turn into queue
    /// rows.
    /// </summary>
    private void Republish<T>(ContentReference link, Action<T> change = null) where T : ContentData
    {
        var content = _content.Get<T>(link);
        change?.Invoke(content);
        _content.Save(content);
    }

    /// <summary>
    /// Prices and inventory are keyed by entry code rather than by content link.
    /// </summary>
    private string Code(ContentReference link) => _content.Get<CatalogContentBase>(link).Code;

    /// <summary>A catalog with a node holding a product (variants v1, v2), a bundle and a package (each with v1).</summary>
    private (ContentReference node, ContentReference product, ContentReference v1, ContentReference v2, ContentReference bundle, ContentReference package) Entries()
    {
        // v1 sits in the product, the bundle and the package, while v2 is only in the product, so
        // each change's fan-out can be told apart.
        var node = Catalog<NodeContent>(Catalog<CatalogContent>(null, "catalog"), "node");
        var (product, v1, v2) = (Catalog<ProductContent>(node, "product"), Catalog<VariationContent>(node, "v1"), Catalog<VariationContent>(node, "v2"));
        var (bundle, package) = (Catalog<BundleContent>(node, "bundle"), Catalog<PackageContent>(node, "package"));
        _host.Get<IRelationRepository>().UpdateRelations([
            new ProductVariation { Parent = product, Child = v1 }, new ProductVariation { Parent = product, Child = v2 },
            new BundleEntry { Parent = bundle, Child = v1 }, new PackageEntry { Parent = package, Child = v1 }]);
        return (node, product, v1, v2, bundle, package);
    }

    [Fact]
    public void PagePublishQueuesThePageAndItsDescendants()
    {
        var start = Page("start");
        var child = Page("child", start);
        var grandchild = Page("grandchild", child);
        // This page is outside the start page's subtree and must not be queued.
        Page("elsewhere");

        Expect(() => Republish<PageData>(start), Row("page", "index", start), Row("page", "index", child), Row("page", "index", grandchild));
    }

    [Fact]
    public void PageMoveQueuesTheSubtreeForIndexingAndDeleteQueuesDeletes()
    {
        var child = Page("child", Page("start"));
        var grandchild = Page("grandchild", child);
        var other = Page("other");

        // Moving queues index rows for the moved page and its descendants, and deleting queues
        // delete rows for the same subtree.
        Expect(() => _content.Move(child, other), Row("page", "index", child), Row("page", "index", grandchild));
        Expect(() => _content.Delete(child, false), Row("page", "delete", child), Row("page", "delete", grandchild));
    }

    [Fact]
    public void EntryChangesQueueTheEntryAndItsRelatedEntries()
    {
        var (_, product, v1, v2, bundle, package) = Entries();
        string[] productRows = [Row("product", "index", product), Row("variant", "index", v1), Row("variant", "index", v2)];

        Expect(() => Republish<ProductContent>(product), productRows);
        // Republishing v1 queues every entry that contains it: the product, the bundle and the
        // package.
        Expect(() => Republish<VariationContent>(v1),
            Row("variant", "index", v1), Row("product", "index", product), Row("bundle", "index", bundle), Row("package", "index", package));
        Expect(() => Republish<BundleContent>(bundle), Row("bundle", "index", bundle), Row("variant", "index", v1));
        Expect(() => Republish<PackageContent>(package), Row("package", "index", package), Row("variant", "index", v1));
        // A media change is also queued by the content listener, so the product's rows come twice.
        Expect(() => Republish<ProductContent>(product, p => p.CommerceMediaCollection.Add(new CommerceMedia { AssetLink = new ContentReference(4), GroupName = "main" })),
            [.. productRows, .. productRows]);
        // Deleting a variant queues a single "entry" delete row and no rows for the entries that
        // contained it.
        Expect(() => _content.Delete(v2, true), Row("entry", "delete", v2));
    }

    [Fact]
    public void NodeChangesAndMovesQueueHierarchyRows()
    {
        var catalog = Catalog<CatalogContent>(null, "catalog");
        var node = Catalog<NodeContent>(catalog, "node");
        var child = Catalog<NodeContent>(node, "child");
        var other = Catalog<NodeContent>(catalog, "other");

        // A plain republish queues only the node. After a route segment change a cascade row is
        // added, and a move queues both rows for the moved node.
        Expect(() => Republish<NodeContent>(node), Row("hierarchy", "index", node));
        Expect(() => Republish<NodeContent>(node, n => n.RouteSegment = "renamed"), Row("hierarchy", "index", node), Row("hierarchycascade", "index", node));
        Expect(() => _content.Move(child, other), Row("hierarchy", "index", child), Row("hierarchycascade", "index", child));
        // Deleting a node queues one hierarchy delete row and no cascade.
        Expect(() => _content.Delete(child, true), Row("hierarchy", "delete", child));
    }

    [Fact]
    public void RelationChangesQueueTheEntriesAndNodes()
    {
        var (node, product, v1, v2, bundle, package) = Entries();
        var relations = _host.Get<IRelationRepository>();
        // The new nodes are created under the same catalog as the node.
        var catalog = _content.Get<NodeContent>(node).ParentLink;
        var (second, third) = (Catalog<NodeContent>(catalog, "second"), Catalog<NodeContent>(catalog, "third"));
        var v3 = Catalog<VariationContent>(node, "v3");

        // Linking v3 queues v3 and its product, but not the product's other variants.
        Expect(() => relations.UpdateRelations([new ProductVariation { Parent = product, Child = v3 }]),
            Row("variant", "index", v3), Row("product", "index", product));
        // The product linked into two nodes at once is queued once.
        Expect(() => relations.UpdateRelations([new NodeEntryRelation { Parent = second, Child = product }, new NodeEntryRelation { Parent = third, Child = product }]),
            Row("product", "index", product), Row("variant", "index", v1), Row("variant", "index", v2), Row("variant", "index", v3));
        // Removing v1 from the bundle queues v1 and the entries that still contain it; the bundle
        // itself is not queued.
        Expect(() => relations.RemoveRelations([new BundleEntry { Parent = bundle, Child = v1 }]),
            Row("variant", "index", v1), Row("product", "index", product), Row("package", "index", package));
        // A node linked under another node queues a cascade from the moved (child) node.
        Expect(() => relations.UpdateRelations([new NodeRelation { Parent = second, Child = third }]), Row("hierarchycascade", "index", third));
    }

    [Fact]
    public void PriceAndInventoryUpdatesAreQueuedOnlyWhenTheirIndexingWasOnAtStart()
    {
        var (_, product, v1, v2, bundle, package) = Entries();
        var prices = _host.Get<IPriceService>();
        var inventory = _host.Get<IInventoryService>();
        // Price sets one USD price for v1 in the DEFAULT market; Stock saves inventory for the
        // product's code.
        void Price() => prices.SetCatalogEntryPrices(new CatalogKey(Code(v1)),
            [new PriceValue { CatalogKey = new CatalogKey(Code(v1)), MarketId = new MarketId("DEFAULT"), UnitPrice = new Money(10m, "USD") }]);
        void Stock() => inventory.Save([new InventoryRecord { CatalogEntryCode = Code(product), WarehouseCode = "main", PurchaseAvailableQuantity = 3 }]);

        // A price change on v1 fans out like a republish of v1, and a stock change on the product
        // fans out like a republish of the product.
        Expect(Price, Row("variant", "index", v1), Row("product", "index", product), Row("bundle", "index", bundle), Row("package", "index", package));
        Expect(Stock, Row("product", "index", product), Row("variant", "index", v1), Row("variant", "index", v2));

        // The listener reads both settings when it starts: started again with them off, it does not subscribe.
        var listener = _host.Engine.Modules.OfType<LorlatixExtendedEventListener>().Single();
        // Uninitialize comes before the settings change and Initialize after it, so the listener
        // reads the new values when it subscribes.
        void Restart(string enabled)
        {
            listener.Uninitialize(_host.Engine);
            _host.SetSetting("Lorlatix:EnablePriceIndexing", enabled);
            _host.SetSetting("Lorlatix:EnableInventoryIndexing", enabled);
            listener.Initialize(_host.Engine);
        }
        Restart("false");
        // The finally block switches both settings back on, so later tests in the shared host
        // still see price and inventory rows.
        try
        {
            // Expect with no rows asserts the queue stays empty.
            Expect(() => { Price(); Stock(); });
        }
        finally
        {
            Restart("true");
        }
    }

    [Fact]
    public void NothingIsQueuedWhileEventedIndexingIsOff()
    {
        var (node, product, v1, _, _, _) = Entries();
        var page = Page("page");
        // The previous value is restored when the using block ends, after the single Expect that
        // covers every kind of change.
        using (_host.Setting("Lorlatix:EventedIndexingEnabled", "false"))
            Expect(() =>
            {
                Republish<PageData>(page);
                _content.Move(page, Page("other"));
                _content.Delete(page, false);
                Republish<ProductContent>(product, p => p.CommerceMediaCollection.Add(new CommerceMedia { AssetLink = new ContentReference(4) }));
                Republish<NodeContent>(node, n => n.RouteSegment = "renamed");
                _host.Get<IRelationRepository>().UpdateRelations([new NodeEntryRelation { Parent = node, Child = v1 }]);
                _host.Get<IPriceService>().SetCatalogEntryPrices(new CatalogKey(Code(v1)), []);
                _content.Delete(product, true);
            });
    }

    [Fact]
    public void QueueItemRepositoryReadsRowsByTypeActionAndTimeOldestFirstAndClearsUpToTheTime()
    {
        var (first, second, deleted, later) = (Page("first"), Page("second"), Page("deleted"), Page("later"));
        var (_, product, _, _, _, _) = Entries();
        // The queue is cleared only after all the pages and entries exist, so their creation rows
        // are not read below.
        _host.ClearQueue();
        Republish<PageData>(second);
        // The sleeps keep timestamps apart: "second" is older than "first", and the cutoff falls
        // after the product row but before "later".
        Thread.Sleep(5);
        Republish<PageData>(first);
        _content.Delete(deleted, false);
        Republish<ProductContent>(product);
        Thread.Sleep(5);
        var time = DateTime.UtcNow;
        Thread.Sleep(5);
        Republish<PageData>(later);

        var repository = _host.Get<QueueItemRepository>();
        // Rows are filtered by type, action and time and returned oldest first, so "second",
        // republished earlier, comes before "first".
        Assert.Equal([Row("page", "index", second), Row("page", "index", first)], repository.GetQueueItems("page", "index", time).Select(HostFixture.Row));
        Assert.Equal([Row("page", "delete", deleted)], repository.GetQueueItems("page", "delete", time).Select(HostFixture.Row));
        Assert.Equal([Row("product", "index", product)], repository.GetQueueItems("product", "index", time).Select(HostFixture.Row));

        // Clearing up to the cutoff leaves only the row queued after it.
        repository.ClearItems(time);
        Assert.Equal([Row("page", "index", later)], _host.Queued());
    }
}
