/*
 * Tests the order export and sitemap fetch jobs, which write their output into the host's media,
 * and the admin menu's hiding of find items. Jobs run through the scheduler; their files are read
 * by folder path with Files and checked line by line or, for sitemaps, against the URLs of the
 * searched index items. The sitemap test runs a full indexing job first so the indexes hold items
 * to compare.
 */
using System.Globalization;
using System.Xml.Linq;
using Dalnonix.Lorlatix.Connector.Jobs;
using EPiServer.Shell.Navigation;
using Xunit;

namespace Dalnonix.Lorlatix.Tests.Site;

/// <summary>The example site's order export and sitemap fetch into the host's media, and its admin menu.</summary>
public class SiteJobsTests(SiteFixture site) : IClassFixture<SiteFixture>
{
    /// <summary>The file's lines with the column at the position (the date) left out.</summary>
    private static string[] Lines(string file, int skip = -1) =>
        file.TrimEnd('\n').Split('\n').Select(l => string.Join("\t", l.Split('\t').Where((_, i) => i != skip))).ToArray();

    /// <summary>
    /// The message starts with the counts and the failing order's id; its error text after that is
    /// not checked.
    /// </summary>
    [Fact]
    public void OrderExportStoresTheOrdersOfTheLast30DaysAsMediaAndCountsTheFailingOne()
    {
        var message = site.Run<OrderDataExportJob>();

        Assert.StartsWith("Job complete. Number of exported orders: 2.<br>Number of failed orders: 1.<br>Errors: Order 1003: ", message);
        var files = site.Files("Lorlatix", "Orders");
        Assert.Equal(["order_items.txt", "orders.txt"], files.Keys.Order(StringComparer.Ordinal));
        // Oldest first; the date column (when the data was loaded, less the order's age) is checked apart.
        Assert.Equal([
            "order_id\tcustomer_id\tcurrency\ttotal",
            "1002\ta3d4e5f6-1b2c-4d3e-8f9a-0b1c2d3e4f02\tSEK\t4690",
            "1001\t6f1c2a9e-0b7d-4c31-9a55-2e8f1d3c4b01\tUSD\t497"], Lines(files["orders.txt"], 2));
        // Skip(1) drops the header; column 2 is the date, parsed and rounded to whole days of age.
        var dates = files["orders.txt"].TrimEnd('\n').Split('\n').Skip(1).Select(l => DateTime.Parse(l.Split('\t')[2]));
        // Ages 5 then 2 confirm the rows are oldest first.
        Assert.Equal([5, 2], dates.Select(d => (int)Math.Round((DateTime.UtcNow - d).TotalDays)));
        Assert.Equal([
            "order_id\tcode\tquantity\tprice",
            "1002\tK-SUMMIT\t1\t4690",
            "1001\tV-TENT-GREEN-2P\t1\t199",
            "1001\tV-BOOT-BROWN-42\t2\t149"], Lines(files["order_items.txt"]));
    }

    [Fact]
    public void SitemapFetchStoresEachLanguagesFilesAsMedia()
    {
        site.Run<FullIndexingJob>();

        var message = site.Run<SitemapFetchJob>();

        // Each language's sitemap engine downloads two files, in language order.
        Assert.Equal("Job done.<br>Sitemap engine: en-us<br>Number of files downloaded: 2<br>Sitemap engine: sv-se<br>Number of files downloaded: 2<br>", message);
        foreach (var language in SiteFixture.Languages)
        {
            var files = site.Files("Lorlatix", "Sitemap", language);
            Assert.Equal(["sitemap-content.xml", "sitemap-product.xml"], files.Keys.Order(StringComparer.Ordinal));
            // Matching on LocalName finds the loc elements whatever XML namespace the sitemap
            // uses.
            string[] Locations(string file) => XDocument.Parse(files[file]).Descendants().Where(e => e.Name.LocalName == "loc").Select(e => e.Value).Order(StringComparer.Ordinal).ToArray();
            // Splits the index items into pages (true) and catalog items (false) to compare with
            // the content and product sitemaps.
            var urls = site.Items(language).Values.GroupBy(i => i.ItemType[0] == "page")
                .ToDictionary(g => g.Key, g => g.Select(i => i.Url[0]).Order(StringComparer.Ordinal).ToArray());
            Assert.Equal(8, urls[false].Length);
            Assert.Equal(urls[false], Locations("sitemap-product.xml"));
            Assert.Equal(urls[true], Locations("sitemap-content.xml"));
            // Page URLs carry the culture name, e.g. /en-us/about-us/.
            Assert.Contains($"/{new CultureInfo(language).Name}/about-us/", urls[true]);
        }
    }

    [Fact]
    public void AdminMenuHidesTheFindItemsOnlyWhenTheSettingIsOn()
    {
        // Menu paths under /global, down to a depth of 10.
        string[] Menu() => site.Get<MenuAssembler>().GetMenuItems("/global", 10).Select(i => i.Path).ToArray();

        Assert.Equal(["/global/cms", "/global/cms/edit", "/global/commerce"], Menu());
        // With the setting off the find items appear; the next assertion checks they are hidden
        // again once the using block ends.
        using (site.Setting("Lorlatix:HideFindAdminScreens", "false"))
            Assert.Equal(["/global/cms", "/global/cms/edit", "/global/commerce", "/global/find", "/global/find/overview", "/global/find/boosting"], Menu());
        Assert.Equal(["/global/cms", "/global/cms/edit", "/global/commerce"], Menu());
    }
}
