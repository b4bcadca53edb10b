/*
 * Exercises each client job end to end. The index, item and hierarchy clients take the fixture's
 * settings on every call, while the search, recommendations, login-tracking and sitemap clients
 * are built from the fixture's provider. Most tests first make a fresh index through Index,
 * optionally filling it and making it current. Searches that name no IndexName, recommendations
 * and sitemaps use whichever index was made current last, so tests that rely on it call
 * Index(true, ...) themselves right before asking.
 */
using System.Globalization;
using System.IO.Compression;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Recommendations;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Utils;
using Xunit;

namespace Dalnonix.Lorlatix.Tests;

/// <summary>One test per client job, each through the real client class against the stand-in service.</summary>
public class ClientJobsTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test reads its settings from
    /// the shared fixture here. Index, item and hierarchy calls must be given these settings
    /// explicitly.
    /// </summary>
    private readonly LorlatixSettings _settings = service.Settings();
    private readonly IndexClient _indexes = new();
    private readonly ItemClient _items = new();

    /// <summary>
    /// Every product gets a color attribute so that facet tests can filter on it. Code is "sku-"
    /// plus the id, which the search and autocomplete assertions check for.
    /// </summary>
    private static LorlatixProductItem Product(string id, string name, string color) => new()
    {
        Id = [id], Name = [name], DisplayName = [name], Code = ["sku-" + id], Url = ["/p/" + id],
        Attributes = { ["color"] = new[] { color } }
    };

    private static LorlatixContentItem Page(string id, string name) => new() { Id = [id], Name = [name], Url = ["/c/" + id] };

    private static ItemIndexRequest Batch(string index, params LorlatixBaseItem[] items) => new() { IndexName = index, Items = items };

    /// <summary>A new index holding the items; made current when asked.</summary>
    private string Index(bool current, params LorlatixBaseItem[] items)
    {
        var name = _indexes.CreateIndex(new CreateIndexRequest { Suffix = "-test" }, _settings);
        if (items.Length > 0) _items.IndexItems(Batch(name, items), _settings);
        if (current) _indexes.SetCurrentIndex(new LorlatixBaseRequest { IndexName = name }, _settings);
        return name;
    }

    private SearchClient Search => new(service.Provider);

    [Fact]
    public void IndexLifecycle()
    {
        // The suffix "_life" must come back at the end of the generated name, which the next
        // assertion checks.
        var name = _indexes.CreateIndex(new CreateIndexRequest { Suffix = "_life" }, _settings);
        Assert.EndsWith("_life", name);
        _indexes.SetCurrentIndex(new LorlatixBaseRequest { IndexName = name }, _settings);
        Assert.Equal(name, _indexes.GetCurrentIndex(_settings));
        Assert.Contains(name, _indexes.GetAllIndexes(_settings));
        // RebuildIndex is only expected not to throw; its answer is not checked.
        _indexes.RebuildIndex(new LorlatixBaseRequest { IndexName = name }, _settings);
        _indexes.DeleteIndex(new LorlatixBaseRequest { IndexName = name }, _settings);
        Assert.DoesNotContain(name, _indexes.GetAllIndexes(_settings));
    }

    [Fact]
    public void IndexAndDeleteItems()
    {
        var name = Index(false);
        var shoe = Product("i1", "Item shoe", "red");
        shoe.Attributes["specs"] = new { weight = 2 };
        // specs and box are objects rather than values or lists of values, so each is expected
        // back as ignored: specs on the item and box on its one child, while size is kept.
        shoe.ChildAttributes.Add(new LorlatixChildAttribute { Attributes = { ["size"] = new[] { "M" }, ["box"] = new { w = 1 } } });

        // The third item has no Id and fails. The batch then reads Total 3, Succeeded 1 (the
        // page), Failed 1 and Warnings 1 (the shoe). A single failure makes the overall Status
        // Error even though the other two items were stored.
        var response = _items.IndexItems(Batch(name, shoe, Page("i2", "Item page"), new LorlatixContentItem()), _settings);

        Assert.Equal("Error", response.Status);
        Assert.Equal((3, 1, 1, 1), (response.Summary.Total, response.Summary.Succeeded, response.Summary.Failed, response.Summary.Warnings));
        Assert.Equal(["Warning", "Success", "Error"], response.Items.Select(i => i.Status));
        Assert.Equal("i1", response.Items[0].Item);
        Assert.Equal(["specs"], response.Items[0].IgnoredFields.Fields.Keys);
        Assert.Equal(["box"], response.Items[0].IgnoredChildItems.Single().Fields.Keys);
        // The page had only flat fields, so its ignored-field map is expected to be empty rather
        // than null.
        Assert.Empty(response.Items[1].IgnoredFields.Fields);

        _items.DeleteItems(new DeleteItemsRequest { IndexName = name, Ids = ["i1"] }, _settings);
        // Keyword "item" matches both "Item shoe" and "Item page", so after i1 is deleted only i2
        // should remain. The content item type is used because i2 is a page.
        var left = Search.Search<LorlatixContentItem>(new SearchRequest { IndexName = name, Keyword = "item" });
        Assert.Equal(["i2"], left.Results.Select(r => r.DocId));
    }

    [Fact]
    public void HierarchyUpsertRebuildDelete()
    {
        var name = Index(false);
        var hierarchy = new HierarchyClient();
        hierarchy.HierarchyUpsert(new HierarchyIndexRequest
        {
            IndexName = name,
            Hierarchies = [new() { HierarchyId = "h1", Name = "Boots" }, new() { HierarchyId = "h2", Name = "Winter boots", ParentHierarchyId = "h1" }]
        }, _settings);
        hierarchy.HierarchyRebuild(new LorlatixBaseRequest { IndexName = name }, _settings);
        // Categories match hierarchy names that contain the keyword, so both "Boots" and "Winter
        // boots" count before h2 is deleted.
        Assert.Equal(2, Search.Autocomplete<LorlatixProductItem, LorlatixContentItem>(new AutocompleteRequest { IndexName = name, Keyword = "boots" }).Categories.Count);

        hierarchy.HierarchyDelete(new HierarchyDeleteRequest { IndexName = name, Ids = ["h2"] }, _settings);
        var left = Search.Autocomplete<LorlatixProductItem, LorlatixContentItem>(new AutocompleteRequest { IndexName = name, Keyword = "boots" });
        Assert.Equal(["h1"], left.Categories.Select(c => c.RawValue));
    }

    [Fact]
    public async Task SearchPagesFiltersAndTypesResults()
    {
        // Three products contain a word starting with shoe, counting "Shoe laces", and the Sandals
        // page does not, so the keyword matches three items.
        Index(true, Product("s1", "Trail shoe", "red"), Product("s2", "Road shoe", "blue"), Product("s3", "Shoe laces", "red"), Page("s4", "Sandals"));

        // The upper-case keyword checks that matching ignores case. With MaxPerPage 2 the three
        // hits give NofPages (3 + 2 - 1) / 2 = 2, with two results on page 1 and one on page 2.
        var first = Search.Search<LorlatixProductItem>(new SearchRequest { Keyword = "SHOE", PageNo = 1, MaxPerPage = 2, IsTrackingEnabled = false });
        var second = await Search.SearchAsync<LorlatixProductItem>(new SearchRequest { Keyword = "shoe", PageNo = 2, MaxPerPage = 2 });
        // Only s1 and s3 are red, so the facet narrows the three shoe hits to those two. Their
        // order is not fixed, which is why the assertion sorts them with Order().
        var red = await Search.SearchAsync<LorlatixProductItem>(new SearchRequest
        {
            Keyword = "shoe", FacetSelections = new() { ["color"] = ["red"] }, Language = new CultureInfo("en-us")
        });

        Assert.Equal((3, 2, 2), (first.Pagination.NofResults, first.Pagination.NofPages, first.Results.Count));
        Assert.Single(second.Results);
        Assert.Equal(3, first.Results.Concat(second.Results).Select(r => r.DocId).Distinct().Count());
        Assert.Equal(["s1", "s3"], red.Results.Select(r => r.DocId).Order());
        Assert.All(red.Results, r => Assert.Equal("red", r.Document.GetValue<string>("color")));
        Assert.Equal(["sku-s1"], red.Results.Single(r => r.DocId == "s1").Document.Code);
    }

    [Fact]
    public async Task AutocompleteSplitsProductsAndContent()
    {
        // Keyword "rain" hits the jacket product and the care guide page but not "Returns", so
        // each list holds exactly one entry.
        Index(true, Product("a1", "Rain jacket", "yellow"), Page("a2", "Rain care guide"), Page("a3", "Returns"));
        var request = new AutocompleteRequest { Keyword = "rain", ProductCount = 5 };

        // The sync and async calls are held to the same assertions by looping over both responses.
        foreach (var response in new[] { Search.Autocomplete<LorlatixProductItem, LorlatixContentItem>(request),
                     await Search.AutocompleteAsync<LorlatixProductItem, LorlatixContentItem>(request) })
        {
            Assert.Equal(("Rain jacket", "sku-a1"), (response.Products.Single().ProductName, response.Products.Single().Sku));
            Assert.Equal(["Rain care guide"], response.Content.Single().Results.Document.Name);
            Assert.Equal((1, 1), (response.ProductCount, response.ContentCount));
        }
    }

    [Fact]
    public async Task RecommendationsSingleAndBulk()
    {
        Index(true, Product("r1", "Hat", "red"), Product("r2", "Scarf", "red"), Page("r3", "Hat care"));
        var client = new RecommendationsClient(service.Provider);
        // ContextProperties names r1, so r1 is left out and r2 is the only product left. The r3
        // page never appears, since only products are recommended.
        var single = new RecommendationWidgetsRequest
        {
            WidgetUids = [new WidgetUid { WidgetGuid = "w1" }], ContextProperties = new() { ["uniqueid"] = "r1" }
        };
        var bulk = new RecommendationBulkWidgetsRequest { Widgets = [new Widget { WidgetGuid = "w1" }, new Widget { WidgetGuid = "w2", UniqueId = "r2" }] };

        foreach (var response in new[] { client.GetWidgetItems(single), await client.GetWidgetItemsAsync(single) })
        {
            Assert.True(response.IsSuccess);
            Assert.Equal(["r2"], response.WidgetItems.Single().RecommendationItems.Select(i => i.Id));
        }
        // Only w1's items are checked. With no context, w1 gets both products in index order, r1
        // then r2.
        foreach (var response in new[] { client.GetBulkWidgetItems(bulk), await client.GetBulkWidgetItemsAsync(bulk) })
        {
            Assert.Equal(["w1", "w2"], response.WidgetItems.Select(w => w.WidgetGuid));
            Assert.Equal(["r1", "r2"], response.WidgetItems[0].RecommendationItems.Select(i => i.Id));
        }
    }

    [Fact]
    public async Task LoginTracking()
    {
        var client = new LoginTrackingClient(service.Provider);
        // Tracking needs both UserId and VisitorId, while VisitId is optional. The third call
        // leaves VisitorId out and must fail with LorlatixException.
        client.TrackLogin(new LoginTrackingRequest { UserId = "u1", VisitorId = "v1", VisitId = "s1" });
        await client.TrackLoginAsync(new LoginTrackingRequest { UserId = "u1", VisitorId = "v1", Language = new CultureInfo("sv-se") });
        await Assert.ThrowsAsync<LorlatixException>(() => client.TrackLoginAsync(new LoginTrackingRequest { UserId = "u1" }));
    }

    [Fact]
    public async Task SitemapUrlThenZip()
    {
        Index(true, Product("m1", "Map", "red"), Page("m2", "About"));
        var client = new SitemapClient(service.Provider);

        // The URL must start at the fixture's base address, so the zip downloads in the loop go
        // back to the same service.
        var url = client.GetSitemapUrl(new CultureInfo("en-us"));
        Assert.StartsWith(service.BaseUrl, url);
        Assert.Equal(url, await client.GetSitemapUrlAsync(new CultureInfo("en-us")));
        foreach (var bytes in new[] { client.GetSitemapZipFile(url), await client.GetSitemapZipFileAsync(url) })
        {
            using var zip = new ZipArchive(new MemoryStream(bytes));
            var xml = zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd()).ToList();
            // Two entries are expected, one per item type (product and content), and each lists
            // its items' Url values as loc elements.
            Assert.Equal(2, xml.Count);
            Assert.Contains(xml, x => x.Contains("<loc>/p/m1</loc>"));
            Assert.Contains(xml, x => x.Contains("<loc>/c/m2</loc>"));
        }
    }

    [Fact]
    public void ItemHelpersOnServiceDocuments()
    {
        // The child's size attribute is a plain list of values, so it is kept and can be read back
        // later through the child.
        var boot = Product("h1", "Helper boot", "green");
        boot.ChildAttributes.Add(new LorlatixChildAttribute { Attributes = { ["size"] = new[] { "42", "43" } } });
        var name = Index(false);

        // The summaries of two batches are added with +. The boot gives 1 success, then the second
        // batch gives 1 success and 1 failure for the item without an Id, totalling 3, 2, 1 and 0.
        var summary = _items.IndexItems(Batch(name, boot), _settings).Summary
                      + _items.IndexItems(Batch(name, Page("h2", "Helper page"), new LorlatixContentItem()), _settings).Summary;
        // Both keyword words must match, and only the boot has "helper" and "boot", so Single
        // holds.
        var doc = Search.Search<LorlatixProductItem>(new SearchRequest { IndexName = name, Keyword = "helper boot" }).Results.Single().Document;

        Assert.Equal((3, 2, 1, 0), (summary.Total, summary.Succeeded, summary.Failed, summary.Warnings));
        Assert.Equal("green", doc.GetValue<string>("color"));
        // The lookup key "SIZE" is upper case while the attribute was stored as size, so GetValue
        // is expected to match names regardless of case.
        Assert.Equal("42", doc.ChildAttributes.Single().GetValue<string>("SIZE"));
        // Also checks that ParseVariantIndexingStrategy accepts the camel-case spelling of the
        // enum name.
        Assert.Equal(VariantIndexingStrategy.VariantAsChildOfParent, "variantAsChildOfParent".ParseVariantIndexingStrategy());
    }
}
