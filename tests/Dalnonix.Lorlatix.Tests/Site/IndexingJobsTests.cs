/*
 * Tests the full and incremental indexing jobs of the example site by running them through the
 * host's scheduler and reading the results back by search. Each test first changes site data with
 * Change so the queue holds rows, then runs jobs and compares queue rows, current index names,
 * index lists and searched items per language against snapshots taken before. The fixture's During
 * hook fires once inside a full job, after the products are pushed, and lets a test stop that job
 * or start the incremental job while it runs. Each class shares one fixture across its tests, so
 * indexes and queue rows made by one test are still there for the next.
 */
using System.Text.RegularExpressions;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Connector.Jobs;
using Xunit;

namespace Dalnonix.Lorlatix.Tests.Site;

/// <summary>The full indexing job of the example site, run through the host's scheduler.</summary>
public class FullIndexingJobTests(SiteFixture site) : IClassFixture<SiteFixture>
{
    /// <summary>
    /// One publish of the Home page, used only to put rows into the queue so a test can check
    /// whether a job clears them or leaves them.
    /// </summary>
    internal const string PublishHome = """[{ "op": "publish", "item": { "type": "page", "id": 30, "name": "Home" } }]""";

    /// <summary>
    /// Rows of a freshly built index in the ordinal order Rows returns: catalog ids carry the
    /// suffix and page ids are bare, and '2' sorts before '3', so every catalog row comes before
    /// every page row.
    /// </summary>
    internal static readonly string[] SampleRows =
    [
        "20__CatalogContent product Trailhead Tent", "21__CatalogContent variant Trailhead Tent Green 2P",
        "22__CatalogContent variant Trailhead Tent Orange 4P", "23__CatalogContent product Granite Hiking Boot",
        "24__CatalogContent variant Granite Boot Brown 42", "25__CatalogContent variant Granite Boot Black 44",
        "26__CatalogContent bundle Weekend Camp Bundle", "27__CatalogContent package Summit Starter Package",
        "30 page Home", "31 page About Us", "32 page Camping Guide",
    ];

    /// <summary>
    /// Keeps each step name in order and with repeats, e.g. "Executing `Create Index`" gives
    /// "Create Index"; steps repeat once per language, so a full run needs Distinct while a stopped
    /// run does not.
    /// </summary>
    private static string[] Steps(string message) => Regex.Matches(message, "Executing `([^`]+)`").Select(m => m.Groups[1].Value).ToArray();

    [Fact]
    public void FullJobMakesANewCurrentIndexPerLanguageDeletesThePreviousOneAndClearsTheQueue()
    {
        site.Change(PublishHome);
        Assert.NotEmpty(site.Queued());

        var message = site.Run<FullIndexingJob>();

        Assert.Empty(site.Queued());
        // Snapshot of each language's current index after the first run, compared after the second
        // run.
        var first = SiteFixture.Languages.ToDictionary(l => l, site.Current);
        foreach (var language in SiteFixture.Languages)
        {
            Assert.StartsWith(language + "-", first[language]);
            Assert.EndsWith("-test", first[language]);
            Assert.Contains("Current index is: " + first[language], message);

            var items = site.Items(language);
            Assert.Equal(SampleRows, SiteFixture.Rows(items));
            Assert.Equal(["1 category", "11 Tents", "12 Footwear", "13 Family Tents"], site.Categories(language));
            Assert.Equal(["13", "11"], items["20__CatalogContent"].Category);
            Assert.Equal("Nordlys", items["20__CatalogContent"].GetValue<string>("Brand"));
            var green = items["21__CatalogContent"];
            Assert.Equal(("Green", 199m, 2090m, 12m), (green.GetValue<string>("Color"), green.GetValue<decimal>("Price_US_USD"),
                green.GetValue<decimal>("Price_SE_SEK"), green.GetValue<decimal>("Inventory_main")));
            var black = items["25__CatalogContent"];
            Assert.Equal(["US"], black.Markets);
            // The black variant is sold only in the US market, so it has no SEK price attribute at
            // all rather than a zero one.
            Assert.False(black.Attributes.ContainsKey("Price_SE_SEK"));
            var package = items["27__CatalogContent"];
            Assert.Equal((449m, 2m), (package.GetValue<decimal>("Price_US_USD"), package.GetValue<decimal>("Inventory_main")));
            // Keyword and facet narrow the two boot variants to the brown one; the result's keys
            // are doc ids.
            Assert.Equal(["24__CatalogContent"], site.Items(language, keyword: "boot", facets: new() { ["Color"] = ["Brown"] }).Keys);
        }
        // The new index is filled and its hierarchy rebuilt before it becomes current, and the
        // previous index is deleted last.
        Assert.Equal(["Create Index", "Categories Indexing", "Products Indexing", "Variants Indexing", "Bundles Indexing", "Packages Indexing",
            "Pages Indexing", "Hierarchy Rebuild", "Rebuild Index", "Set Current Index", "Delete Previous Index"], Steps(message).Distinct());

        message = site.Run<FullIndexingJob>();

        foreach (var language in SiteFixture.Languages)
        {
            var second = site.Current(language);
            Assert.NotEqual(first[language], second);
            // Exactly one index remains, so the earlier current index was deleted rather than kept
            // beside the new one.
            Assert.Equal([second], site.Indexes(language));
            Assert.Contains("Index deleted: " + first[language], message);
            Assert.Equal(SampleRows, SiteFixture.Rows(site.Items(language)));
        }
    }

    [Fact]
    public void AStopBetweenStepsEndsTheJobLeavingTheCurrentIndexesAndTheQueue()
    {
        site.Run<FullIndexingJob>();
        var current = SiteFixture.Languages.ToDictionary(l => l, site.Current);
        var before = site.Indexes("en-us");
        site.Change(PublishHome);
        var queued = site.Queued();
        var stopped = false;
        // The hook fires while the first language's products are pushed and asks the scheduler to
        // stop the running job.
        site.During = () => stopped = site.Stop<FullIndexingJob>();

        var message = site.Run<FullIndexingJob>();

        // Stopped while pushing the products of the first language: that step ends, no later step or language runs.
        Assert.True(stopped);
        // No Distinct here: each step appears once, proving only the first language started.
        Assert.Equal(["Create Index", "Categories Indexing", "Products Indexing"], Steps(message));
        Assert.Contains("Job stopped.", message);
        Assert.DoesNotContain("Swedish", message);
        Assert.Equal(queued, site.Queued());
        Assert.Equal(current, SiteFixture.Languages.ToDictionary(l => l, site.Current));
        // The partly built index stays but is not made current; it holds only the products pushed
        // before the stop.
        var made = Assert.Single(site.Indexes("en-us").Except(before));
        Assert.Equal(["20__CatalogContent product Trailhead Tent", "23__CatalogContent product Granite Hiking Boot"], SiteFixture.Rows(site.Items("en-us", made)));

        // Removes that partial index so the class's shared fixture again holds only the current
        // index per language, as the other test expects.
        site.Get<IndexClient>().DeleteIndex(new LorlatixBaseRequest { IndexName = made }, site.Settings("en-us"));
    }
}

/// <summary>The incremental indexing job of the example site, after changes made through the host's APIs.</summary>
public class IncrementalIndexingJobTests(SiteFixture site) : IClassFixture<SiteFixture>
{
    [Fact]
    public void IncrementalJobAppliesTheQueueToTheCurrentIndexesAndDoesNothingWhileTheFullJobRuns()
    {
        site.Change(FullIndexingJobTests.PublishHome);
        var queued = site.Queued();
        string skipped = null;
        string[] queuedMeanwhile = null;
        // The incremental job run during the full job returns a message at once and leaves the
        // queue exactly as it was.
        site.During = () => (skipped, queuedMeanwhile) = (site.Run<IncrementalIndexingJob>(), site.Queued());
        site.Run<FullIndexingJob>();
        Assert.Equal("FullIndexingJob is running.", skipped);
        Assert.Equal(queued, queuedMeanwhile);
        var current = SiteFixture.Languages.ToDictionary(l => l, site.Current);

        // Renames a product and a node (with a new route code), changes one price, deletes a
        // variant and a page, and adds a page under Home.
        site.Change("""
            [
              { "op": "publish", "item": { "type": "product", "id": 23, "parent": 12, "code": "P-BOOT", "name": "Granite Trail Boot", "brand": "Fjellgang" } },
              { "op": "publish", "item": { "type": "node", "id": 13, "parent": 11, "code": "family-tents", "name": "Group Tents" } },
              { "op": "price", "price": { "code": "V-TENT-GREEN-2P", "market": "US", "amount": 179, "currency": "USD" } },
              { "op": "delete", "id": 25 },
              { "op": "publish", "item": { "type": "page", "id": 33, "parent": 30, "name": "Spring Sale" } },
              { "op": "delete", "id": 31 }
            ]
            """);
        // Queue row ids before the run, so rows added by the run itself can be told apart.
        var rows = site.QueuedRows().Select(r => r.Id).ToList();
        Assert.NotEmpty(rows);

        site.Run<IncrementalIndexingJob>();

        // Every row queued before the run is gone (the rows the node's cascade queues while it runs wait for the next run).
        Assert.Empty(site.QueuedRows().Select(r => r.Id).Intersect(rows));
        foreach (var language in SiteFixture.Languages)
        {
            // The incremental job updates the current index in place: its name does not change.
            Assert.Equal(current[language], site.Current(language));
            var items = site.Items(language);
            // The expected rows drop the two deleted items, rename the product, add the new page
            // and are re-sorted ordinally to match Rows.
            Assert.Equal(FullIndexingJobTests.SampleRows.Except(["25__CatalogContent variant Granite Boot Black 44", "31 page About Us"])
                .Select(r => r.Replace("Granite Hiking Boot", "Granite Trail Boot")).Append("33 page Spring Sale").Order(StringComparer.Ordinal), SiteFixture.Rows(items));
            Assert.Equal(179m, items["21__CatalogContent"].GetValue<decimal>("Price_US_USD"));
            // The node's new route segment is cascaded to the entries under it.
            Assert.Contains("/group-tents/", items["20__CatalogContent"].Url[0]);
            Assert.Contains("13 Group Tents", site.Categories(language));
        }

        // This run applies the rows the node's cascade queued during the previous run, e.g. the
        // URL of variant 22.
        site.Run<IncrementalIndexingJob>();

        Assert.Empty(site.Queued());
        Assert.All(SiteFixture.Languages, l => Assert.Contains("/group-tents/", site.Items(l)["22__CatalogContent"].Url[0]));
    }
}
