/*
 * Full indexing handler for variation content, built on EntriesIndexingHandler<T> like the product
 * and package handlers, with only its own Name and report label.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public class VariantsIndexingHandler<T> : EntriesIndexingHandler<T>
        where T : VariationContent
    {
        public override string Name => "Variants Indexing";

        public VariantsIndexingHandler(IEnumerable<IPipe<EntryIndexingCommand<T>>> pipeline, CatalogService catalogService) 
            : base(pipeline, catalogService)
        {
            // Set after the base constructor has run, so it is not visible during base
            // construction.
            ReadProductsReport = new Jobs.IndexingReport("`Read Variants` took ");
        }
    }
}
