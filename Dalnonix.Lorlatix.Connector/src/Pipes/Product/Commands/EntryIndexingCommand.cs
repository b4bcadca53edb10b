/*
 * Command for full indexing of entries of type T. It holds a context fixed at construction and a
 * settable list pairing each input entry with its output product item; the list is null until
 * assigned.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product.Commands
{
    public class EntryIndexingCommand<T> : IEntryIndexingCommand<T>
        where T : EntryContentBase
    {
        public IIndexingContext Context { get; }
        public List<ContentToIndex<T, LorlatixProductItem>> Entries { get; set; }

        public EntryIndexingCommand(IIndexingContext context)
        {
            Context = context;
        }
    }
}
