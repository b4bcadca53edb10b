using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Pipes;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Client.Models;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// Entry command: the catalog entries read for indexing, each with its product item.
    /// </summary>
    public interface IEntryIndexingCommand<T> : IPipeCommand where T : EntryContentBase
    {
        List<ContentToIndex<T, LorlatixProductItem>> Entries { get; set; }
    }
}
