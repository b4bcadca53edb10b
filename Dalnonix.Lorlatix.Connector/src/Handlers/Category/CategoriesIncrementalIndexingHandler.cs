/*
 * Runs incremental category indexing for node content type T. It builds one
 * CategoryIncrementalIndexingCommand<T> from the context and passes it to each registered pipe in
 * ascending Order. Unlike the full category handler, it makes no per-catalog pass and never checks
 * ShouldStop itself.
 */
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Lorlatix.Connector.Handlers.Category
{
    public class CategoriesIncrementalIndexingHandler<T> : IndexingHandlerBase
        where T : NodeContent
    {
        private readonly IEnumerable<IPipe<CategoryIncrementalIndexingCommand<T>>> _pipeline;
        public override string Name => "Categories Indexing";

        public CategoriesIncrementalIndexingHandler(
            IEnumerable<IPipe<CategoryIncrementalIndexingCommand<T>>> pipeline)
        {
            // An empty pipe set is rejected at construction, because Execute would otherwise have
            // nothing to run.
            if (!pipeline.Any())
            {
                throw new ArgumentException("No pipes have been registered for categories indexing", nameof(pipeline));
            }

            _pipeline = pipeline;
        }

        public override void Execute(IIndexingContext context)
        {
            var command = new CategoryIncrementalIndexingCommand<T>(context);

            foreach (var action in _pipeline.OrderBy(x => x.Order))
            {
                action.Execute(command);
            }
        }
    }
}
