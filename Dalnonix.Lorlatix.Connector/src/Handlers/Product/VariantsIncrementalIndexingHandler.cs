/*
 * Incremental indexing handler for variation content. It is identical to the product and package
 * incremental handlers except for its type constraint, EventType, Name and report label, and
 * EntriesIncrementalIndexingHandler<T> does the work.
 */
using System.Collections.Generic;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public class VariantsIncrementalIndexingHandler<T> : EntriesIncrementalIndexingHandler<T>
        where T : VariationContent
    {
        protected override string EventType => "variant";
        public override string Name => "Variants Indexing";

        public VariantsIncrementalIndexingHandler(
            IEnumerable<IPipe<EntryIncrementalIndexingCommand<T>>> pipeline,
            IContentRepository contentRepository,
            QueueItemRepository queueItemRepository)
            : base(pipeline, contentRepository, queueItemRepository)
        {
            // This is assigned only after the base constructor completes, so the base cannot use
            // this label during construction.
            ReadProductsReport = new Jobs.IndexingReport("`Read Variants` took ");
        }
    }
}
