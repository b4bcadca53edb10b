/*
 * Command for incremental indexing of entries of type T. It carries the context fixed at
 * construction plus settable entry and queue item lists, each null until assigned. Pipes iterate
 * Entries directly, so it must be set before they run.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product.Commands
{
    public class EntryIncrementalIndexingCommand<T> : IEntryIndexingCommand<T>, IPipeIncrementalCommand
        where T : EntryContentBase
    {
        public IIndexingContext Context { get; }
        public List<ContentToIndex<T, LorlatixProductItem>> Entries { get; set; }
        public List<IndexingQueueItem> QueueItems { get; set; }

        public EntryIncrementalIndexingCommand(IIndexingContext context)
        {
            Context = context;
        }
    }
}
