/*
 * Incremental indexing handler for product content. Apart from the ProductContent constraint, its
 * EventType, Name and report label, it matches the package and variant incremental handlers and
 * leaves all work to EntriesIncrementalIndexingHandler<T>.
 */
using System.Collections.Generic;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;
using Dalnonix.Lorlatix.Connector.Utils;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public class ProductsIncrementalIndexingHandler<T> : EntriesIncrementalIndexingHandler<T>
        where T : ProductContent
    {
        protected override string EventType => "product";
        public override string Name => "Products Indexing";

        public ProductsIncrementalIndexingHandler(
            IEnumerable<IPipe<EntryIncrementalIndexingCommand<T>>> pipeline,
            IContentRepository contentRepository,
            QueueItemRepository queueItemRepository)
            : base(pipeline, contentRepository, queueItemRepository)
        {
            // Replaces the report label after the base constructor has completed, so the base
            // constructor never sees this value.
            ReadProductsReport = new Jobs.IndexingReport("`Read Products` took ");
        }
    }
}
