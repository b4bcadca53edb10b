using System.Globalization;
using System.Text;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;
using Dalnonix.Lorlatix.Tests.Host;
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework.Initialization;
using EPiServer.Scheduler;
using Lorlatix.Example;
using Xunit;

// The host tests and the site tests (each class with a host of its own) share the settings file, the queue table
// and the static service locator, so no two test collections run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalnonix.Lorlatix.Tests.Site;

/// <summary>
/// The example site as it runs: the host started over the connector's and the site's modules with the site's data
/// (example/sample-data.json, copied to the output) loaded before the modules start, the stand-in service in-process
/// and the PostgreSQL queue. One step of the full job (after the products are pushed) runs <see cref="During"/> once,
/// to act while that job runs.
/// </summary>
public sealed class SiteFixture() : HostFixture(typeof(SiteInitialization).Assembly)
{
    public static readonly string[] Languages = ["en-us", "sv-se"];

    private readonly Hook _hook = new();

    /// <summary>Runs once, in the next full job, when the products of its first language are pushed.</summary>
    public Action During { set => _hook.Action = value; }

    protected override void BeforeInitialize(InitializationEngine engine)
    {
        SiteData.Load(engine.Container, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-data.json")));
        engine.Container.Configure(x => x.For<IPipe<EntryIndexingCommand<Product>>>().Add(_hook));
    }

    /// <summary>Runs the job through the host's scheduler, as the example does, and returns its message.</summary>
    public string Run<TJob>() where TJob : ScheduledJobBase => Get<ScheduledJobRunner>().Run<TJob>();

    public bool Stop<TJob>() where TJob : ScheduledJobBase => Get<ScheduledJobRunner>().Stop(typeof(TJob));

    /// <summary>Applies changes through the host's APIs, as the example does.</summary>
    public void Change(string json) => SiteData.ApplyChanges(Container, json);

    public LorlatixSettings Settings(string language) => Get<ILorlatixSettingsProvider>().GetSettings(new CultureInfo(language));

    public string Current(string language) => Get<IndexClient>().GetCurrentIndex(Settings(language));

    public List<string> Indexes(string language) => Get<IndexClient>().GetAllIndexes(Settings(language));

    /// <summary>The items of the index (the current one when none is named) found by the keyword and facets, by id.</summary>
    public Dictionary<string, LorlatixProductItem> Items(string language, string index = null, string keyword = "", Dictionary<string, string[]> facets = null) =>
        Get<SearchClient>().Search<LorlatixProductItem>(new SearchRequest
        {
            Language = new CultureInfo(language), IndexName = index, Keyword = keyword, FacetSelections = facets, PageNo = 1, MaxPerPage = 100
        }).Results.ToDictionary(r => r.DocId, r => r.Document);

    /// <summary>The items as "id type name", sorted.</summary>
    public static string[] Rows(Dictionary<string, LorlatixProductItem> items) =>
        items.Values.Select(i => $"{i.Id[0]} {i.ItemType[0]} {i.Name[0]}").Order(StringComparer.Ordinal).ToArray();

    /// <summary>The hierarchy of the current index as "id name", sorted (autocomplete lists the matching categories).</summary>
    public string[] Categories(string language) =>
        Get<SearchClient>().Autocomplete<LorlatixProductItem, LorlatixContentItem>(new AutocompleteRequest { Language = new CultureInfo(language), Keyword = "", ProductCount = 100 })
            .Categories.Select(c => $"{c.RawValue} {c.Value}").Order(StringComparer.Ordinal).ToArray();

    /// <summary>The media files in the folder under the global assets folder (by folder names), name to text.</summary>
    public Dictionary<string, string> Files(params string[] folders)
    {
        var contents = Get<IContentLoader>();
        var folder = folders.Aggregate(ContentReference.GlobalBlockFolder, (at, name) => contents.GetChildren<ContentFolder>(at).Single(f => f.Name == name).ContentLink);
        return contents.GetChildren<MediaData>(folder).ToDictionary(m => m.Name, m => Encoding.UTF8.GetString(m.BinaryData));
    }

    private sealed class Hook : IPipe<object>
    {
        public Action Action;
        public int Order => int.MaxValue;
        public string Name => "Test hook";
        public void Execute(object command) => Interlocked.Exchange(ref Action, null)?.Invoke();
    }
}
