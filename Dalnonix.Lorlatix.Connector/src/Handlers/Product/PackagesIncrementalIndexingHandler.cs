/*
 * Incremental indexing handler for package content that relies on
 * EntriesIncrementalIndexingHandler<T> for all its work. Its EventType, Name and report label are
 * the only things that set it apart from the product and variant incremental handlers.
 */
using System.Collections.Generic;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public class PackagesIncrementalIndexingHandler<T> : EntriesIncrementalIndexingHandler<T>
        where T : PackageContent
    {
        protected override string EventType => "package";
        public override string Name => "Packages Indexing";

        public PackagesIncrementalIndexingHandler(
            IEnumerable<IPipe<EntryIncrementalIndexingCommand<T>>> pipeline,
            IContentRepository contentRepository,
            QueueItemRepository queueItemRepository)
            : base(pipeline, contentRepository, queueItemRepository)
        {
            // This label is assigned after the base constructor has run, so code in that
            // constructor cannot see it.
            ReadProductsReport = new Jobs.IndexingReport("`Read Packages` took ");
        }
    }
}
