/*
 * Runs after the connector's module. Once container configuration completes, it reads the
 * connector settings once to decide whether variants get a pipeline and chain handlers of their
 * own. It then registers pipelines for the site's content types and factories that build the full
 * and incremental indexing chains. Initialize and Uninitialize do nothing; all the work happens in
 * the configuration callback.
 */
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Handlers;
using Dalnonix.Lorlatix.Connector.Handlers.Category;
using Dalnonix.Lorlatix.Connector.Handlers.Page;
using Dalnonix.Lorlatix.Connector.Handlers.Product;
using Dalnonix.Lorlatix.Connector.Initialization;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using StructureMap;

namespace Lorlatix.Example;

/// <summary>
/// The site's start-up module: once the connector's services are in the container, registers the
/// pipelines for the site's content types and composes the full and incremental indexing chains.
/// </summary>
[InitializableModule]
[ModuleDependency(typeof(BasicLorlatixInitialization))]
public class SiteInitialization : IConfigurableModule
{
    /// <summary>
    /// Registration waits for ConfigurationComplete, so the settings provider registered by the
    /// connector can already be resolved.
    /// </summary>
    public void ConfigureContainer(ServiceConfigurationContext context) =>
        context.ConfigurationComplete += (_, e) => Register(e.StructureMap());

    public void Initialize(InitializationEngine context) { }

    public void Uninitialize(InitializationEngine context) { }

    /// <summary>Needs the connector's registrations (the settings provider) already in the container.</summary>
    public static void Register(IContainer container)
    {
        // The strategy is read once here, and both chain factories use the value captured at
        // start-up.
        var settings = container.GetInstance<ILorlatixSettingsProvider>().GetSettings();
        // Variants are their own documents only under SeparateDocuments; otherwise they go with their parents.
        var variants = settings.VariantIndexingStrategy == VariantIndexingStrategy.SeparateDocuments;

        container.AddLorlatixCategoryIndexing<Node>()
            .AddLorlatixProductIndexing<Product, Variant>()
            .AddLorlatixBundleIndexing<Bundle, Variant>()
            .AddLorlatixPackageIndexing<Package, Variant>()
            .AddLorlatixPageIndexing<Page>();
        // The variant pipeline is registered only in the same case that adds the variant handlers
        // to both chains.
        if (variants) container.AddLorlatixVariantIndexing<Variant>();

        // A new chain for every resolve (the job asks for one per language), with handlers of its own.
        container.Configure(x =>
        {
            // AlwaysUnique makes every resolve build a new chain; the container it is given comes
            // from the resolving context.
            x.For<IFullIndexingChain>().Use("full indexing chain", c => FullChain(c.GetInstance<IContainer>(), variants)).AlwaysUnique();
            x.For<IIncrementalIndexingChain>().Use("incremental indexing chain", c => IncrementalChain(c.GetInstance<IContainer>(), variants)).AlwaysUnique();
        });
    }

    private static IndexingChain FullChain(IContainer container, bool variants)
    {
        // Handlers are added in this order. When variants are separate documents, their handler
        // goes between products and bundles. Creating an index comes first, and making it current
        // and deleting the previous one come last.
        var chain = new IndexingChain(container)
            .AddHandler<CreateIndexHandler>()
            .AddHandler<CategoriesIndexingHandler<Node>>()
            .AddHandler<ProductsIndexingHandler<Product>>();
        if (variants) chain.AddHandler<VariantsIndexingHandler<Variant>>();
        return chain
            .AddHandler<BundlesIndexingHandler<Bundle>>()
            .AddHandler<PackagesIndexingHandler<Package>>()
            .AddHandler<PagesIndexingHandler<Page>>()
            .AddHandler<HierarchyRebuildHandler>()
            .AddHandler<RebuildIndexHandler>()
            .AddHandler<SetCurrentIndexHandler>()
            .AddHandler<DeletePreviousIndexHandler>();
    }

    private static IndexingChain IncrementalChain(IContainer container, bool variants)
    {
        // Starts from the current index rather than creating one. Each content kind's deletion
        // handler is added before its incremental handler, and the hierarchy rebuild follows the
        // category handlers.
        var chain = new IndexingChain(container)
            .AddHandler<GetCurrentIndexHandler>()
            .AddHandler<CategoriesCascadeIndexingHandler>()
            .AddHandler<CategoriesDeletionHandler>()
            .AddHandler<CategoriesIncrementalIndexingHandler<Node>>()
            .AddHandler<HierarchyRebuildHandler>()
            .AddHandler<EntriesDeletionHandler>()
            .AddHandler<ProductsIncrementalIndexingHandler<Product>>();
        if (variants) chain.AddHandler<VariantsIncrementalIndexingHandler<Variant>>();
        return chain
            .AddHandler<BundlesIncrementalIndexingHandler<Bundle>>()
            .AddHandler<PackagesIncrementalIndexingHandler<Package>>()
            .AddHandler<PagesDeletionHandler>()
            .AddHandler<PagesIncrementalIndexingHandler<Page>>()
            .AddHandler<RebuildIndexHandler>();
    }
}
