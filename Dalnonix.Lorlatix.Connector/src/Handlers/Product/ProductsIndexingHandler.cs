/*
 * Full indexing handler for product content. It hands its pipes and CatalogService to
 * EntriesIndexingHandler<T> and adds only a Name and its report label.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;
using Dalnonix.Lorlatix.Connector.Utils;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public class ProductsIndexingHandler<T> : EntriesIndexingHandler<T>
        where T : ProductContent
    {
        public override string Name => "Products Indexing";
        public ProductsIndexingHandler(IEnumerable<IPipe<EntryIndexingCommand<T>>> pipeline, CatalogService catalogService)
            : base(pipeline, catalogService)
        {
            // The base constructor has already run by the time this label is assigned.
            ReadProductsReport = new Jobs.IndexingReport("`Read Products` took ");
        }
    }
}
