/*
 * Full indexing of bundle entries across every catalog, done by the shared entry-indexing base.
 * This class only supplies the name and the read-time report label.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public class BundlesIndexingHandler<T> : EntriesIndexingHandler<T> where T : BundleContent
    {
        public override string Name => "Bundles Indexing";

        public BundlesIndexingHandler(IEnumerable<IPipe<EntryIndexingCommand<T>>> pipeline, CatalogService catalogService) : base(pipeline, catalogService)
        {
            // The base attaches this report in Execute, so it must be assigned here before the
            // handler runs.
            ReadProductsReport = new IndexingReport("`Read Bundles` took ");
        }
    }
}
