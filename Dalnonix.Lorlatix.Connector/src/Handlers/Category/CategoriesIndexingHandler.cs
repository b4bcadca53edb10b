/*
 * Runs the category indexing pipeline once for each catalog that CatalogService returns. Before
 * each catalog it checks ShouldStop and stores the catalog on the shared context. It then builds a
 * fresh CategoryIndexingCommand<T> from that context and runs every pipe on it in ascending Order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Category
{
    public class CategoriesIndexingHandler<T> : IndexingHandlerBase
        where T : EPiServer.Commerce.Catalog.ContentTypes.NodeContent
    {
        private readonly IEnumerable<IPipe<CategoryIndexingCommand<T>>> _pipeline;
        private readonly CatalogService _catalogService;
        public override string Name => "Categories Indexing";
        public CategoriesIndexingHandler(IEnumerable<IPipe<CategoryIndexingCommand<T>>> pipeline, CatalogService catalogService)
        {
            if (!pipeline.Any())
            {
                throw new ArgumentException("No pipes have been registered for categories indexing", nameof(pipeline));
            }

            _pipeline = pipeline;
            _catalogService = catalogService;
        }

        public override void Execute(IIndexingContext context)
        {
            foreach (var catalog in _catalogService.GetCatalogs())
            {
                // ShouldStop is checked only between catalogs, so a stop request does not
                // interrupt pipes that are already working on the current catalog.
                if (context.ShouldStop.Invoke())
                {
                    return;
                }

                // The catalog is set on the shared context before the command is built from it.
                // After Execute returns, the context still holds the last catalog processed.
                context.Catalog = catalog;
                var command = new CategoryIndexingCommand<T>(context);
                foreach (var action in _pipeline.OrderBy(x => x.Order))
                {
                    action.Execute(command);
                }
            }
        }
    }
}
