using System.Configuration;
using System.Reflection;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Initialization;
using EntityFramework6.Npgsql;
using EPiServer.Framework.Initialization;
using LorlatixService;
using Microsoft.AspNetCore.Builder;
using StructureMap;
using Xunit;

namespace Dalnonix.Lorlatix.Tests.Host;

/// <summary>Tests that start the host (settings, database, static service locator) share one fixture and run one at a time.</summary>
[CollectionDefinition("Host")]
public sealed class HostCollection : ICollectionFixture<HostFixture>;

/// <summary>
/// The host's start-up as a site does it: the EF6 provider registered, the stand-in service started in-process on a free
/// loopback port (engines en-us and sv-se), the connector's environment settings pointed at it in the test config, then
/// the initialization engine run over the connector's assembly (and any given here), so its modules register their
/// services and its listeners subscribe. The queue table is the PostgreSQL one named by LORLATIX_DB.
/// To start the host with a site's modules too, subclass it: <c>class SiteFixture() : HostFixture(typeof(SiteInitialization).Assembly)</c>.
/// </summary>
public class HostFixture : IAsyncLifetime
{
    private static readonly string[] Environments =
        ["DashboardEnvironment", "SearchEnvironment", "IndexingEnvironment", "TrackingEnvironment", "RecommendationsEnvironment"];

    private readonly Assembly[] _assemblies;
    private readonly Dictionary<string, string> _original = new();
    private WebApplication _service;

    public HostFixture() : this([]) { }

    protected HostFixture(params Assembly[] extraAssemblies) =>
        _assemblies = extraAssemblies.Prepend(typeof(BasicLorlatixInitialization).Assembly).ToArray();

    public InitializationEngine Engine { get; private set; }
    public IContainer Container => Engine.Container;
    /// <summary>The stand-in service's base URL, which every environment setting names.</summary>
    public string ServiceUrl { get; private set; }

    public T Get<T>() => Container.GetInstance<T>();

    public async Task InitializeAsync()
    {
        NpgsqlEfConfiguration.Register();
        _service = ServiceApp.Create(["--urls", "http://127.0.0.1:0",
            "--engine", "en-us:key-en:track-en", "--engine", "sv-se:key-sv:track-sv"]);
        await _service.StartAsync();
        ServiceUrl = _service.Urls.First();
        foreach (var name in Environments) SetSetting("Lorlatix:" + name, ServiceUrl);

        Engine = new InitializationEngine(_assemblies);
        BeforeInitialize(Engine);
        Engine.Initialize();
        ClearQueue();
    }

    /// <summary>Runs after the host's own services exist and before any module does: e.g. to load the host's data.</summary>
    protected virtual void BeforeInitialize(InitializationEngine engine) { }

    public async Task DisposeAsync()
    {
        Engine?.Uninitialize();
        foreach (var (key, value) in _original) Write(key, value);
        if (_service == null) return;
        await _service.StopAsync();
        await _service.DisposeAsync();
    }

    /// <summary>Sets one appSettings value (null removes it) in the test config at run time; the fixture restores every one at the end.</summary>
    public void SetSetting(string key, string value)
    {
        _original.TryAdd(key, ConfigurationManager.AppSettings[key]);
        Write(key, value);
    }

    /// <summary>SetSetting until the result is disposed, then the value before.</summary>
    public IDisposable Setting(string key, string value)
    {
        var before = ConfigurationManager.AppSettings[key];
        SetSetting(key, value);
        return new Restore(() => SetSetting(key, before));
    }

    private static void Write(string key, string value)
    {
        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        config.AppSettings.Settings.Remove(key);
        if (value != null) config.AppSettings.Settings.Add(key, value);
        config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection("appSettings");
    }

    /// <summary>Empties the queue table.</summary>
    public void ClearQueue()
    {
        using var db = Get<LorlatixDbContext>();
        db.Database.ExecuteSqlCommand("DELETE FROM hawk.\"IndexingQueue\"");
    }

    /// <summary>Every queued row, oldest first, read through the connector's context.</summary>
    public List<IndexingQueueItem> QueuedRows()
    {
        using var db = Get<LorlatixDbContext>();
        return db.QueueItems.OrderBy(x => x.Timestamp).ToList();
    }

    /// <summary>The queued rows as "eventtype action id" (id of the content link), sorted, for comparing as a set.</summary>
    public string[] Queued() => QueuedRows().Select(Row).Order(StringComparer.Ordinal).ToArray();

    public static string Row(IndexingQueueItem x) => $"{x.EventType} {x.Action} {x.ItemReference.ID}";

    private sealed class Restore(Action restore) : IDisposable
    {
        public void Dispose() => restore();
    }
}
