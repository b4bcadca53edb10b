using System.Globalization;
using Dalnonix.Lorlatix.Client.Utils;
using LorlatixService;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Dalnonix.Lorlatix.Tests;

/// <summary>
/// Starts the stand-in service in-process on a free loopback port with the engines en-us and sv-se,
/// and stops it when the test class is done.
/// </summary>
public sealed class ServiceFixture : IAsyncLifetime
{
    private WebApplication _app;

    public string BaseUrl { get; private set; }

    public TestSettingsProvider Provider => new(BaseUrl);

    public LorlatixSettings Settings(string language = "en-us") => Provider.GetSettings(new CultureInfo(language));

    public async Task InitializeAsync()
    {
        _app = ServiceApp.Create(["--urls", "http://127.0.0.1:0",
            "--engine", "en-us:key-en:track-en", "--engine", "sv-se:key-sv:track-sv"]);
        await _app.StartAsync();
        BaseUrl = _app.Urls.First();
    }

    public async Task DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}

/// <summary>Settings for en-us (the default) and sv-se whose environments all point at one base URL.</summary>
public sealed class TestSettingsProvider(string baseUrl) : ILorlatixSettingsProvider
{
    public LorlatixSettings GetSettings(CultureInfo culture = null)
    {
        var language = culture?.Name.ToLowerInvariant() == "sv-se" ? "sv" : "en";
        return new LorlatixSettings
        {
            EngineName = language, ApiKey = "key-" + language, TrackingKey = "track-" + language,
            DashboardEnvironment = baseUrl, SearchEnvironment = baseUrl, IndexingEnvironment = baseUrl,
            TrackingEnvironment = baseUrl, RecommendationsEnvironment = baseUrl,
            IndexSuffix = "-test", ContentReadPageSize = 50, ItemIndexingApiLimit = 100, HierarchyIndexingApiLimit = 100
        };
    }

    public List<string> GetAllEngineLanguages() => ["en-us", "sv-se"];
}
