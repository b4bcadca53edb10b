/*
 * Incremental indexing for bundle entries. The shared incremental base reads queued items whose
 * event type is "bundle" and feeds the loaded bundles through the registered pipes. This class
 * only supplies the event type, the display name and the report label.
 */
using System.Collections.Generic;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public class BundlesIncrementalIndexingHandler<T> : EntriesIncrementalIndexingHandler<T> where T : BundleContent
    {
        protected override string EventType => "bundle";

        public override string Name => "Bundles Indexing";

        public BundlesIncrementalIndexingHandler(IEnumerable<IPipe<EntryIncrementalIndexingCommand<T>>> pipeline, IContentRepository contentRepository, QueueItemRepository queueItemRepository) : base(pipeline, contentRepository, queueItemRepository)
        {
            // The base appends the summed read time to this message, giving "`Read Bundles` took "
            // followed by the formatted time.
            ReadProductsReport = new IndexingReport("`Read Bundles` took ");
        }
    }
}
