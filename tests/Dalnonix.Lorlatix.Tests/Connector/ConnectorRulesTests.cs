/*
 * Starts the host's initialization engine over the connector assembly and swaps in a settings
 * provider that fixes the variant strategy. It then checks which pipes the AddLorlatix*Indexing
 * extensions register and in what order they run. Further tests cover settings read from config,
 * the roll-up pipe, content IDs and tick formatting. Each engine replaces the static
 * ServiceLocator, so Dispose puts back the one captured when the test instance was built.
 * ColorVariant supplies the decorated property that the roll-up test reads.
 */
using System.Diagnostics;
using System.Globalization;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Configuration;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Core.Extensions;
using Dalnonix.Lorlatix.Connector.Initialization;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;
using Dalnonix.Lorlatix.Connector.Pipes.Product;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;
using Dalnonix.Lorlatix.Connector.Utils;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using StructureMap;
using Xunit;

namespace Dalnonix.Lorlatix.Tests;

/// <summary>
/// A variation with a single property marked IncludeInLorlatix, so the roll-up pipe has one
/// attribute to gather.
/// </summary>
public class ColorVariant : VariationContent
{
    [IncludeInLorlatix]
    public string Color { get; set; }
}

/// <summary>
/// The rules the connector's jobs rest on. Host engines are made here, so these run in the host
/// collection, one at a time with the other host tests, and give the host's locator back after.
/// </summary>
[Collection("Host")]
public class ConnectorRulesTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this captures the locator before that test
    /// creates any engine.
    /// </summary>
    private readonly IServiceLocator _locator = ServiceLocator.Current;

    public void Dispose() => ServiceLocator.SetLocator(_locator);

    /// <summary>
    /// Builds a new settings object on each call, with price and inventory indexing on and only
    /// en-us as an engine language.
    /// </summary>
    private sealed class StrategySettings(VariantIndexingStrategy strategy) : ILorlatixSettingsProvider
    {
        public LorlatixSettings GetSettings(CultureInfo culture = null) =>
            new() { VariantIndexingStrategy = strategy, EnablePriceIndexing = true, EnableInventoryIndexing = true, DbConnectionStringName = "EPiServerDB" };

        public List<string> GetAllEngineLanguages() => ["en-us"];
    }

    /// <summary>The host started with the connector's modules, its settings then set to the strategy.</summary>
    private static IContainer Configured(VariantIndexingStrategy strategy)
    {
        // The engine is configured after Initialize, so this registration replaces the one the
        // modules made, and later resolutions get StrategySettings.
        var engine = new InitializationEngine(typeof(BasicLorlatixInitialization).Assembly);
        engine.Initialize();
        engine.Container.Configure(x => x.For<ILorlatixSettingsProvider>().Use(new StrategySettings(strategy)));
        return engine.Container;
    }

    /// <summary>
    /// Sorting by Order gives the sequence in which the pipes are expected to run, reported by
    /// name.
    /// </summary>
    private static List<string> RunOrder<TCommand>(IContainer container) =>
        container.GetAllInstances<IPipe<TCommand>>().OrderBy(x => x.Order).Select(x => x.Name).ToList();

    [Theory]
    [InlineData(VariantIndexingStrategy.SeparateDocuments, null)]
    [InlineData(VariantIndexingStrategy.VariantAttributesRollUp, "Variant Properties (from Product)")]
    [InlineData(VariantIndexingStrategy.VariantAsChildOfParent, "Variant as child of Product")]
    public void ProductPipelinesFollowTheVariantStrategy(VariantIndexingStrategy strategy, string variantPipe)
    {
        // Under SeparateDocuments the variant pipe is null and is filtered out, leaving four
        // pipes. Under either parent strategy its pipe becomes the second of five.
        var container = Configured(strategy).AddLorlatixProductIndexing<ProductContent, VariationContent>();

        var expected = new[] { "Transformer (Entries)", variantPipe, "Decorated Properties (Entries)", "Categories (Entries)", "Create Items (Entries)" }
            .Where(x => x != null).ToList();
        // Full and incremental indexing of products must get the same pipeline.
        Assert.Equal(expected, RunOrder<EntryIndexingCommand<ProductContent>>(container));
        Assert.Equal(expected, RunOrder<EntryIncrementalIndexingCommand<ProductContent>>(container));
    }

    [Theory]
    [InlineData(VariantIndexingStrategy.VariantAttributesRollUp)]
    [InlineData(VariantIndexingStrategy.VariantAsChildOfParent)]
    public void VariantIndexingIsRefusedUnderTheParentStrategies(VariantIndexingStrategy strategy)
    {
        // The refusal happens when variant indexing is registered, not when it runs.
        Assert.Throws<NotSupportedException>(() => Configured(strategy).AddLorlatixVariantIndexing<VariationContent>());
    }

    [Fact]
    public void PipesAreMonitoredAndSharedDeletionPipelinesHoldEachPipeOnce()
    {
        // Category indexing is added twice, and several entry types each add deletion support; the
        // asserts below show each shared pipe ends up registered once.
        var container = Configured(VariantIndexingStrategy.SeparateDocuments)
            .AddLorlatixCategoryIndexing<NodeContent>()
            .AddLorlatixCategoryIndexing<NodeContent>()
            .AddLorlatixProductIndexing<ProductContent, VariationContent>()
            .AddLorlatixVariantIndexing<VariationContent>()
            .AddLorlatixBundleIndexing<BundleContent, VariationContent>()
            .AddLorlatixPackageIndexing<PackageContent, VariationContent>();

        var variantPipes = container.GetAllInstances<IPipe<EntryIndexingCommand<VariationContent>>>();
        // Every registered variant pipe is wrapped in MonitoringPipe.
        Assert.All(variantPipes, x => Assert.IsType<MonitoringPipe<EntryIndexingCommand<VariationContent>>>(x));
        // The six Order values are compared after sorting, so registration order does not matter.
        Assert.Equal([200, 300, 350, 400, 500, 600], variantPipes.Select(x => x.Order).Order());

        // Product, variant, bundle and package indexing all share a single entry deletion pipe.
        var deletion = Assert.Single(container.GetAllInstances<IPipe<EntryDeletionCommand>>());
        Assert.Equal("Delete Items (Entries)", deletion.Name);
        // Despite the double category registration, category deletion has just these two pipes, in
        // this order.
        Assert.Equal(["Read Categories", "Delete Hierarchy"], RunOrder<CategoryDeletionCommand>(container));
    }

    [Fact]
    public void SettingsProviderReadsDefaultsAndLanguageOverrides()
    {
        var provider = new LorlatixSettingsProvider();

        // The default values come from the test config: API key "key-en", page size 2,
        // SeparateDocuments.
        var defaults = provider.GetSettings();
        Assert.Equal(("key-en", 2, VariantIndexingStrategy.SeparateDocuments), (defaults.ApiKey, defaults.ContentReadPageSize, defaults.VariantIndexingStrategy));

        var swedish = provider.GetSettings(new CultureInfo("sv-se"));
        // sv-se overrides the keys and index suffix, while the strategy falls back to the default.
        Assert.Equal(("key-sv", "track-sv", "test", VariantIndexingStrategy.SeparateDocuments),
            (swedish.ApiKey, swedish.TrackingKey, swedish.IndexSuffix, swedish.VariantIndexingStrategy));
        // en-us has no overrides of its own, so it reads the default key.
        Assert.Equal("key-en", provider.GetSettings(new CultureInfo("en-us")).ApiKey);
        Assert.Equal(["en-us", "sv-se"], provider.GetAllEngineLanguages());
    }

    [Fact]
    public void RollUpPipeCollapsesRepeatedVariantValues()
    {
        var engine = new InitializationEngine();
        var contents = engine.Container.GetInstance<IContentRepository>();
        var node = contents.Save(new NodeContent { ParentLink = contents.Save(new CatalogContent { Name = "Catalog" }), Name = "Shoes" });
        var product = new ProductContent { ParentLink = node, Name = "Boot", Code = "boot" };
        contents.Save(product);
        var relations = engine.Container.GetInstance<IRelationRepository>();
        // Red appears twice; the Guid in each code keeps the three variants' codes distinct.
        foreach (var color in new[] { "Red", "Blue", "Red" })
        {
            var variant = contents.Save(new ColorVariant { ParentLink = node, Name = "Boot " + color, Code = "boot-" + color + Guid.NewGuid(), Color = color });
            // Each variant is linked to the product through a ProductVariation relation, so the
            // pipe can find it from the product.
            relations.UpdateRelations([new ProductVariation { Parent = product.ContentLink, Child = variant }]);
        }

        var mappers = new OutputFieldValueMapperFactory([new OutputFieldValueMapper(), new OptiOutputFieldValueMapper()]);
        var pipe = new ProductVariantsPropertiesPipe<ProductContent, ColorVariant>(contents, mappers);
        IIndexingContext context = new IndexingContext();
        context.Language = new CultureInfo("en-us");
        // OutputEntry starts empty so that only the pipe fills its Attributes.
        var item = new ContentToIndex<ProductContent, LorlatixProductItem>(product) { OutputEntry = new LorlatixProductItem() };
        pipe.Execute(new EntryIndexingCommand<ProductContent>(context) { Entries = [item] });

        // Red, Blue, Red becomes Red, Blue: repeats are dropped, first-seen order is kept, and the
        // values are held as List<object>.
        Assert.Equal(["Red", "Blue"], (List<object>)item.OutputEntry.Attributes["Color"]);
    }

    [Fact]
    public void LorlatixIdIsOnePerContentAndKeepsPagesAndCatalogApart()
    {
        // A reference with version 4 gets the same ID as one without, while the catalog provider's
        // reference with the same number gets a different ID.
        Assert.Equal(new ContentReference(12).GetLorlatixID(), new ContentReference(12, 4).GetLorlatixID());
        Assert.NotEqual(new ContentReference(12).GetLorlatixID(), new ContentReference(12, CatalogContentBase.ContentProviderName).GetLorlatixID());
    }

    [Fact]
    public void ReportedTimesReadStopwatchTicks()
    {
        // Stopwatch.Frequency × 3 / 2 ticks is 1.5 seconds, shown as
        // hours:minutes:seconds:milliseconds, which confirms the input is read as Stopwatch ticks.
        Assert.Equal("00:00:01:500", StatusFormatter.FormatTicks(Stopwatch.Frequency * 3 / 2));
    }
}
