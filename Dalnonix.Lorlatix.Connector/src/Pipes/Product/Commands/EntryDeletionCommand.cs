/*
 * Carries the indexing context, fixed at construction, and a settable list of queue items for
 * deletion. QueueItems stays null until a caller assigns it.
 */
using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product.Commands
{
    public class EntryDeletionCommand : IPipeIncrementalCommand
    {
        public IIndexingContext Context { get; }
        public List<IndexingQueueItem> QueueItems { get; set; }
        
        public EntryDeletionCommand(IIndexingContext context)
        {
            Context = context;
        }
    }
}
