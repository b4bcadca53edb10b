/*
 * Registers indexing pipelines for categories, catalog entries and pages in a StructureMap
 * container, with one extension method per content kind. Each Add method fills two pipe lists for
 * its content type T, one for the full-indexing command and one for the incremental-indexing
 * command, and resets a shared deletion command so that it holds one set of deletion pipes. Each
 * Extend method appends a custom pipe to both lists of the same T, so it belongs after the
 * matching Add call. The entry methods read LorlatixSettings through GetLorlatixSettings while
 * registering, and the price and inventory flags and the variant strategy decide which extra pipes
 * are added.
 */
using StructureMap;
using System;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Pipes.Category;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Product;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;
using EPiServer.ServiceLocation;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Pipes.Page;
using Dalnonix.Lorlatix.Connector.Pipes.Page.Commands;
using EPiServer.Core;

namespace Dalnonix.Lorlatix.Connector.Initialization
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// The full and incremental category lists differ only in their first pipe,
        /// CategoriesReaderPipe versus CategoriesIncrementalReaderPipe. The transformer, root and
        /// indexing pipes follow in the same order in both lists. Unlike the deletion list, the
        /// generic command lists are never cleared, so each call appends to them again.
        /// </summary>
        public static IContainer AddLorlatixCategoryIndexing<T>(this IContainer container) where T : NodeContent
        {
            container.Configure(config =>
            {
                config.For<IPipe<CategoryIndexingCommand<T>>>().Add<CategoriesReaderPipe<T>>();
                config.For<IPipe<CategoryIndexingCommand<T>>>().Add<CategoriesTransformerPipe<T>>();
                config.For<IPipe<CategoryIndexingCommand<T>>>().Add<CategoriesRootPipe<T>>();
                config.For<IPipe<CategoryIndexingCommand<T>>>().Add<CategoriesIndexingPipe<T>>();
                config.For<IPipe<CategoryIncrementalIndexingCommand<T>>>().Add<CategoriesIncrementalReaderPipe<T>>();
                config.For<IPipe<CategoryIncrementalIndexingCommand<T>>>().Add<CategoriesTransformerPipe<T>>();
                config.For<IPipe<CategoryIncrementalIndexingCommand<T>>>().Add<CategoriesRootPipe<T>>();
                config.For<IPipe<CategoryIncrementalIndexingCommand<T>>>().Add<CategoriesIndexingPipe<T>>();
                // All category types share one non-generic CategoryDeletionCommand pipeline, so it
                // is cleared first and holds one reader and one deletion pipe however often this runs.
                config.For<IPipe<CategoryDeletionCommand>>().ClearAll();
                config.For<IPipe<CategoryDeletionCommand>>().Add<CategoriesDeletionReaderPipe>();
                config.For<IPipe<CategoryDeletionCommand>>().Add<CategoriesDeletionPipe>();
            });
            // Every method here returns the container it was given, so registrations can be
            // chained in one expression.
            return container;
        }

        /// <summary>
        /// Appends a custom step V to both the full and incremental category pipelines of T.
        /// Because it is added after the built-in steps, call it after AddLorlatixCategoryIndexing so
        /// V comes after the indexing step in registration order.
        /// </summary>
        public static IContainer ExtendCategoryIndexing<T, V>(this IContainer container)
            where T : NodeContent
            where V : class, IPipe<ICategoryIndexingCommand<T>>
        {
            // V is constrained to the shared ICategoryIndexingCommand<T> interface, which lets one
            // pipe type be registered for both the full and the incremental command.
            container.Configure(config =>
            {
                config.For<IPipe<CategoryIndexingCommand<T>>>().Add<V>();
                config.For<IPipe<CategoryIncrementalIndexingCommand<T>>>().Add<V>();
            });
            return container;
        }

        /// <summary>
        /// Builds the product pipelines in this order: transformer, decorated properties, category,
        /// indexing. At most one variant pipe over V then follows, chosen by the configured
        /// strategy. V is the variation type that the variant pipes work with; it is not registered
        /// by itself.
        /// </summary>
        public static IContainer AddLorlatixProductIndexing<T, V>(this IContainer container)
            where T : ProductContent
            where V: VariationContent
        {
            // Settings are read once, before Configure runs, and the lambda captures the strategy.
            // A later change to the settings does not alter pipes that are already registered
            // until this method runs again.
            var lorlatixSettings = GetLorlatixSettings(container);
            var variantIndexingStrategy = lorlatixSettings.VariantIndexingStrategy;
            container.Configure(config =>
            {
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesTransformerPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesDecoratedPropertiesPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesCategoryPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesIndexingPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesTransformerPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesDecoratedPropertiesPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesCategoryPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesIndexingPipe<T>>();
                // EntryDeletionCommand is not generic, so the product, variant, bundle and package
                // methods all share it. Each of them clears it before adding EntriesDeletionPipe,
                // which leaves a single deletion pipe however many entry types are registered.
                config.For<IPipe<EntryDeletionCommand>>().ClearAll();
                config.For<IPipe<EntryDeletionCommand>>().Add<EntriesDeletionPipe>();

                // The two strategy checks exclude each other, so at most one variant pipe is
                // added, and it is appended after EntriesIndexingPipe. Any other strategy value
                // adds neither pipe, and the product is indexed without variant data.
                if(variantIndexingStrategy == VariantIndexingStrategy.VariantAttributesRollUp)
                {
                    config.For<IPipe<EntryIndexingCommand<T>>>().Add<ProductVariantsPropertiesPipe<T, V>>();
                    config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<ProductVariantsPropertiesPipe<T, V>>();
                }

                if(variantIndexingStrategy == VariantIndexingStrategy.VariantAsChildOfParent)
                {
                    config.For<IPipe<EntryIndexingCommand<T>>>().Add<ProductVariantsChildrenPipe<T, V>>();
                    config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<ProductVariantsChildrenPipe<T, V>>();
                }
            });

            return container;
        }

        /// <summary>
        /// Adds V to the end of both product lists for T. Calling this before
        /// AddLorlatixProductIndexing would place V ahead of the built-in pipes in registration
        /// order.
        /// </summary>
        public static IContainer ExtendProductIndexing<T, V>(this IContainer container)
            where T : ProductContent
            where V : class, IPipe<IEntryIndexingCommand<T>>
        {
            container.Configure(config =>
            {
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<V>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<V>();
            });
            return container;
        }

        /// <summary>
        /// Variants get the same four base pipes as products, with optional price and inventory
        /// pipes in place of any variant-strategy pipe.
        /// </summary>
        public static IContainer AddLorlatixVariantIndexing<T>(this IContainer container) where T : VariationContent
        {
            var lorlatixSettings = GetLorlatixSettings(container);
            var enableLorlatixPriceIndexing = lorlatixSettings.EnablePriceIndexing;
            var enableLorlatixInventoryIndexing = lorlatixSettings.EnableInventoryIndexing;
            var variantIndexingStrategy = lorlatixSettings.VariantIndexingStrategy;
            // The check runs before Configure, so when it throws, nothing has been registered for
            // T and the deletion list is left as it was.
            if (variantIndexingStrategy == VariantIndexingStrategy.VariantAttributesRollUp || variantIndexingStrategy == VariantIndexingStrategy.VariantAsChildOfParent)
            {
                throw new NotSupportedException("Lorlatix Variant Indexing is not available for " +
                                                $"'{variantIndexingStrategy}' indexing strategy");
            }
            container.Configure(config =>
            {
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesTransformerPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesDecoratedPropertiesPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesCategoryPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesIndexingPipe<T>>();

                // The price pipe goes after the indexing pipe, and the inventory pipe after that.
                // For example, with both flags true the full list for T holds six pipes:
                // transformer, decorated properties, category, indexing, price, inventory. With
                // both flags false it holds the first four.
                if (enableLorlatixPriceIndexing)
                {
                    config.For<IPipe<EntryIndexingCommand<T>>>().Add<VariantPriceIndexingPipe<T>>();
                }

                if (enableLorlatixInventoryIndexing)
                {
                    config.For<IPipe<EntryIndexingCommand<T>>>().Add<VariantInventoryIndexingPipe<T>>();
                }

                // The incremental list repeats the full list, including the same flag checks, so
                // both commands run the same steps for a variant.
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesTransformerPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesDecoratedPropertiesPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesCategoryPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesIndexingPipe<T>>();

                if (enableLorlatixPriceIndexing)
                {
                    config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<VariantPriceIndexingPipe<T>>();
                }

                if (enableLorlatixInventoryIndexing)
                {
                    config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<VariantInventoryIndexingPipe<T>>();
                }

                config.For<IPipe<EntryDeletionCommand>>().ClearAll();
                config.For<IPipe<EntryDeletionCommand>>().Add<EntriesDeletionPipe>();
            });

            return container;
        }

        /// <summary>
        /// Adds V after whatever AddLorlatixVariantIndexing registered, which means V follows the
        /// price and inventory pipes when those flags are on.
        /// </summary>
        public static IContainer ExtendVariantIndexing<T, V>(this IContainer container)
            where T : VariationContent
            where V : class, IPipe<IEntryIndexingCommand<T>>
        {
            container.Configure(config =>
            {
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<V>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<V>();
            });
            return container;
        }

        /// <summary>
        /// Bundle counterpart of AddLorlatixProductIndexing, with the same choice between variant
        /// properties and variant children.
        /// </summary>
        public static IContainer AddLorlatixBundleIndexing<T, V>(this IContainer container) 
            where T : BundleContent
            where V : VariationContent
        {
            // Unlike the package method, this one never reads the price or inventory flags, so
            // bundles get no price or inventory pipes at all.
            var lorlatixSettings = GetLorlatixSettings(container);
            var variantIndexingStrategy = lorlatixSettings.VariantIndexingStrategy;
            container.Configure(config =>
            {
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesTransformerPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesDecoratedPropertiesPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesCategoryPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesIndexingPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesTransformerPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesDecoratedPropertiesPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesCategoryPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesIndexingPipe<T>>();
                config.For<IPipe<EntryDeletionCommand>>().ClearAll();
                config.For<IPipe<EntryDeletionCommand>>().Add<EntriesDeletionPipe>();

                // As with products, only one of the two bundle variant pipes can be added, after
                // the deletion registration but into the indexing lists. It therefore comes after
                // EntriesIndexingPipe.
                if (variantIndexingStrategy == VariantIndexingStrategy.VariantAttributesRollUp)
                {
                    config.For<IPipe<EntryIndexingCommand<T>>>().Add<BundleVariantsPropertiesPipe<T, V>>();
                    config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<BundleVariantsPropertiesPipe<T, V>>();
                }

                if (variantIndexingStrategy == VariantIndexingStrategy.VariantAsChildOfParent)
                {
                    config.For<IPipe<EntryIndexingCommand<T>>>().Add<BundleVariantsChildrenPipe<T, V>>();
                    config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<BundleVariantsChildrenPipe<T, V>>();
                }
            });

            return container;
        }

        /// <summary>
        /// V goes after any bundle variant pipe that AddLorlatixBundleIndexing registered, provided
        /// that call came first.
        /// </summary>
        public static IContainer ExtendBundleIndexing<T, V>(this IContainer container)
            where T : BundleContent
            where V : class, IPipe<IEntryIndexingCommand<T>>
        {
            container.Configure(config =>
            {
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<V>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<V>();
            });
            return container;
        }

        /// <summary>
        /// Combines the variant method's price and inventory flags with the product method's
        /// variant strategy, and throws for neither strategy.
        /// </summary>
        public static IContainer AddLorlatixPackageIndexing<T, V>(this IContainer container) 
            where T : PackageContent 
            where V: VariationContent
        {
            var lorlatixSettings = GetLorlatixSettings(container);
            var enableLorlatixPriceIndexing = lorlatixSettings.EnablePriceIndexing;
            var enableLorlatixInventoryIndexing = lorlatixSettings.EnableInventoryIndexing;
            var variantIndexingStrategy = lorlatixSettings.VariantIndexingStrategy;
            container.Configure(config =>
            {
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesTransformerPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesDecoratedPropertiesPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesCategoryPipe<T>>();
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<EntriesIndexingPipe<T>>();

                // For example, with both flags true and the strategy VariantAsChildOfParent, the
                // full list for T holds seven pipes: transformer, decorated properties, category,
                // indexing, package price, package inventory, and then package variants children.
                if (enableLorlatixPriceIndexing)
                {
                    config.For<IPipe<EntryIndexingCommand<T>>>().Add<PackagePriceIndexingPipe<T>>();
                }

                if (enableLorlatixInventoryIndexing)
                {
                    config.For<IPipe<EntryIndexingCommand<T>>>().Add<PackageInventoryIndexingPipe<T>>();
                }

                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesTransformerPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesDecoratedPropertiesPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesCategoryPipe<T>>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<EntriesIndexingPipe<T>>();

                if (enableLorlatixPriceIndexing)
                {
                    config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<PackagePriceIndexingPipe<T>>();
                }

                if (enableLorlatixInventoryIndexing)
                {
                    config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<PackageInventoryIndexingPipe<T>>();
                }

                config.For<IPipe<EntryDeletionCommand>>().ClearAll();
                config.For<IPipe<EntryDeletionCommand>>().Add<EntriesDeletionPipe>();

                // These strategy pipes are registered after the price and inventory pipes and
                // after the deletion reset, so within each list they are the last built-in step.
                if (variantIndexingStrategy == VariantIndexingStrategy.VariantAttributesRollUp)
                {
                    config.For<IPipe<EntryIndexingCommand<T>>>().Add<PackageVariantsPropertiesPipe<T, V>>();
                    config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<PackageVariantsPropertiesPipe<T, V>>();
                }

                if (variantIndexingStrategy == VariantIndexingStrategy.VariantAsChildOfParent)
                {
                    config.For<IPipe<EntryIndexingCommand<T>>>().Add<PackageVariantsChildrenPipe<T, V>>();
                    config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<PackageVariantsChildrenPipe<T, V>>();
                }
            });

            return container;
        }

        /// <summary>
        /// V follows every built-in package pipe in both lists, including the optional price,
        /// inventory and variant-strategy pipes.
        /// </summary>
        public static IContainer ExtendPackageIndexing<T, V>(this IContainer container)
            where T : PackageContent
            where V : class, IPipe<IEntryIndexingCommand<T>>
        {
            container.Configure(config =>
            {
                config.For<IPipe<EntryIndexingCommand<T>>>().Add<V>();
                config.For<IPipe<EntryIncrementalIndexingCommand<T>>>().Add<V>();
            });
            return container;
        }

        /// <summary>
        /// Pages have three pipes per list and, unlike categories, no reader pipe. No settings are
        /// read, so the page pipelines never depend on the price flags or the variant strategy.
        /// </summary>
        public static IContainer AddLorlatixPageIndexing<T>(this IContainer container) where T : PageData
        {
            container.Configure(config =>
            {
                config.For<IPipe<PageIndexingCommand<T>>>().Add<PagesTransformerPipe<T>>();
                config.For<IPipe<PageIndexingCommand<T>>>().Add<PagesDecoratedPropertiesPipe<T>>();
                config.For<IPipe<PageIndexingCommand<T>>>().Add<PagesIndexingPipe<T>>();
                config.For<IPipe<PageIncrementalIndexingCommand<T>>>().Add<PagesTransformerPipe<T>>();
                config.For<IPipe<PageIncrementalIndexingCommand<T>>>().Add<PagesDecoratedPropertiesPipe<T>>();
                config.For<IPipe<PageIncrementalIndexingCommand<T>>>().Add<PagesIndexingPipe<T>>();
                // PageDeletionCommand is shared by every page type T, so it is cleared and
                // refilled with PagesDeletionPipe on each call, the same way as the category and
                // entry deletion lists.
                config.For<IPipe<PageDeletionCommand>>().ClearAll();
                config.For<IPipe<PageDeletionCommand>>().Add<PagesDeletionPipe>();
            });
            return container;
        }

        /// <summary>
        /// Adds V to both page lists for T, after the decorated-properties and indexing pipes when
        /// AddLorlatixPageIndexing was called first.
        /// </summary>
        public static IContainer ExtendPageIndexing<T, V>(this IContainer container)
            where T : PageData
            where V : class, IPipe<IPageIndexingCommand<T>>
        {
            container.Configure(config =>
            {
                config.For<IPipe<PageIndexingCommand<T>>>().Add<V>();
                config.For<IPipe<PageIncrementalIndexingCommand<T>>>().Add<V>();
            });
            return container;
        }

        /// <summary>
        /// Resolves the settings provider from the container being configured, so
        /// ILorlatixSettingsProvider must already be registered before any method that reads settings
        /// is called.
        /// </summary>
        private static LorlatixSettings GetLorlatixSettings(IContainer container)
        {
            // Settings are fetched anew on each call, so every Add method that needs them resolves
            // the provider and reads the settings that are current at that point in registration.
            var lorlatixSettingsProvider = container.GetInstance<ILorlatixSettingsProvider>();
            return lorlatixSettingsProvider.GetSettings();
        }
    }
}
