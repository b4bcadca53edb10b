/*
 * Checks how the client turns failed calls into LorlatixException, reads answers and builds
 * request headers. Some tests call the shared service with a wrong key or an unknown index name.
 * Others point the client at a one-request HttpListener through AnswerOnce, which serves a fixed
 * JSON body and hands back the headers the client sent. FixedProvider gives the search client one
 * settings object for every culture. The last tests read item attributes and parse strategy names
 * without any network call.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Utils;
using Newtonsoft.Json;
using Xunit;

namespace Dalnonix.Lorlatix.Tests;

/// <summary>The client's rules: errors, the empty index list, blank names, the tracking header, item helpers.</summary>
public class ClientRulesTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    /// <summary>Answers one request on a free loopback port with a JSON body; returns the request's headers.</summary>
    private static WebHeaderCollection AnswerOnce(string json, Action<string> call)
    {
        // Port 0 lets the operating system pick a free loopback port; its number is read and the
        // socket released so HttpListener can bind the same port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}";
        free.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(url + "/");
        listener.Start();
        // GetContext blocks until a request arrives, so it runs on a background task while the
        // test thread makes the client call.
        var served = Task.Run(() =>
        {
            var context = listener.GetContext();
            // The headers are copied into a new collection so they can still be returned after the
            // response is closed.
            var headers = new WebHeaderCollection { context.Request.Headers };
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(json));
            context.Response.Close();
            return headers;
        });
        call(url);
        // Result waits for the handler to finish and rethrows any handler exception wrapped in an
        // AggregateException.
        return served.Result;
    }

    [Fact]
    public void NonSuccessBecomesLorlatixExceptionWithResponseText()
    {
        // The wrong key goes into both ApiKey and TrackingKey; the other cases use unchanged
        // settings, so their failures come from the unknown index name or the missing UserId.
        var wrongKey = service.Settings();
        wrongKey.ApiKey = wrongKey.TrackingKey = "wrong";
        var settings = service.Settings();
        // Each case pairs a call with text that must appear in the exception message, which shows
        // the service's response text is carried through.
        var cases = new (Action Call, string Text)[]
        {
            (() => new IndexClient().CreateIndex(new CreateIndexRequest { Suffix = "-x" }, wrongKey), "X-LorlaTix-ApiKey"),
            (() => new IndexClient().SetCurrentIndex(new LorlatixBaseRequest { IndexName = "no-such-index" }, settings), "'no-such-index' does not exist"),
            (() => new ItemClient().IndexItems(new ItemIndexRequest { IndexName = "no-such-index", Items = [] }, settings), "'no-such-index' does not exist"),
            (() => new ItemClient().DeleteItems(new DeleteItemsRequest { IndexName = "no-such-index", Ids = ["1"] }, settings), "'no-such-index' does not exist"),
            (() => new HierarchyClient().HierarchyRebuild(new LorlatixBaseRequest { IndexName = "no-such-index" }, settings), "'no-such-index' does not exist"),
            (() => new SearchClient(new FixedProvider(wrongKey)).Search<LorlatixProductItem>(new SearchRequest()), "Unknown ClientGuid"),
            (() => new LoginTrackingClient(service.Provider).TrackLogin(new LoginTrackingRequest { VisitorId = "v" }), "needs UserId and VisitorId")
        };
        // Assert.Throws requires exactly LorlatixException, not a derived type.
        foreach (var (call, text) in cases)
            Assert.Contains(text, Assert.Throws<LorlatixException>(call).Message);
    }

    [Fact]
    public void GetAllIndexesAnswered400GivesEmptyList()
    {
        var client = new IndexClient();
        var settings = service.Settings("sv-se");
        // Creating an index first means the loop deletes at least one, so the final call runs
        // against an engine that has had all of its indexes removed.
        client.CreateIndex(new CreateIndexRequest { Suffix = "-sv" }, settings);
        foreach (var name in client.GetAllIndexes(settings))
            client.DeleteIndex(new LorlatixBaseRequest { IndexName = name }, settings);
        // Per the test name, the service answers 400 when no index is left, and the client returns
        // an empty list instead of throwing.
        Assert.Empty(client.GetAllIndexes(settings));
    }

    /// <summary>
    /// Three answers must each fail: an empty name, a whitespace-only name, and no IndexName
    /// property at all.
    /// </summary>
    [Theory]
    [InlineData("{\"IndexName\":\"\"}")]
    [InlineData("{\"IndexName\":\"  \"}")]
    [InlineData("{}")]
    public void CreateAnsweredWithBlankNameFails(string json) =>
        AnswerOnce(json, url => Assert.Throws<LorlatixException>(() =>
            new IndexClient().CreateIndex(new CreateIndexRequest { Suffix = "-x" }, new LorlatixSettings { IndexingEnvironment = url, ApiKey = "k" })));

    /// <summary>
    /// A non-null IsTrackingEnabled on the request wins: true sends "False" even with the setting
    /// on, and false sends "True" even with it off. A null value falls back to the IgnoreTracking
    /// setting.
    /// </summary>
    [Theory]
    [InlineData(true, true, "False")]
    [InlineData(false, false, "True")]
    [InlineData(null, true, "True")]
    [InlineData(null, false, "False")]
    public void IgnoreTrackingHeaderFollowsRequestThenSetting(bool? trackingEnabled, bool ignoreSetting, string header)
    {
        var headers = AnswerOnce("{\"Success\":true}", url =>
        {
            // The settings come from TestSettingsProvider given the listener's URL, and then
            // IgnoreTracking is overwritten for the case.
            var provider = new TestSettingsProvider(url);
            var settings = provider.GetSettings();
            settings.IgnoreTracking = ignoreSetting;
            var client = new SearchClient(new FixedProvider(settings));
            Assert.True(client.Search<LorlatixProductItem>(new SearchRequest { Keyword = "x", IsTrackingEnabled = trackingEnabled }).Success);
        });
        // The header is compared as text, in the "True"/"False" form that bool values print as.
        Assert.Equal(header, headers["X-LorlaTix-IgnoreTracking"]);
    }

    /// <summary>
    /// The same instance is returned for every culture, so any change made to the settings before
    /// the call is what the client sees.
    /// </summary>
    private sealed class FixedProvider(LorlatixSettings settings) : ILorlatixSettingsProvider
    {
        public LorlatixSettings GetSettings(System.Globalization.CultureInfo culture = null) => settings;
        public List<string> GetAllEngineLanguages() => [settings.EngineName];
    }

    /// <summary>
    /// An array value yields its first element, while a plain string value or a missing key yields
    /// null.
    /// </summary>
    [Theory]
    [InlineData("{\"color\":[\"red\",\"blue\"]}", "red")]
    [InlineData("{\"color\":\"red\"}", null)]
    [InlineData("{}", null)]
    public void GetValueReadsTheFirstOfAJsonArrayOnly(string json, string expected)
    {
        Assert.Equal(expected, JsonConvert.DeserializeObject<LorlatixProductItem>(json).GetValue<string>("color"));
        // The key is given in upper case here, so the child attribute's lookup must find "color"
        // regardless of case.
        Assert.Equal(expected, JsonConvert.DeserializeObject<LorlatixChildAttribute>(json).GetValue<string>("COLOR"));
    }

    [Theory]
    [InlineData("separatedocuments", VariantIndexingStrategy.SeparateDocuments)]
    [InlineData("VARIANTATTRIBUTESROLLUP", VariantIndexingStrategy.VariantAttributesRollUp)]
    public void ParseVariantIndexingStrategyIgnoresCase(string text, VariantIndexingStrategy expected) =>
        Assert.Equal(expected, text.ParseVariantIndexingStrategy());

    /// <summary>
    /// Text that names no strategy, an empty string and null all throw NotSupportedException.
    /// </summary>
    [Theory]
    [InlineData("WithinParent")]
    [InlineData("")]
    [InlineData(null)]
    public void ParseVariantIndexingStrategyRejectsUnknownText(string text) =>
        Assert.Throws<NotSupportedException>(() => text.ParseVariantIndexingStrategy());
}
