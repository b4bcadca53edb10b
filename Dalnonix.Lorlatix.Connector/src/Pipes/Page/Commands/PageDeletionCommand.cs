/*
 * Carries a run's context and the queued page deletions read for it; it implements only
 * IPipeIncrementalCommand.
 */
using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;

namespace Dalnonix.Lorlatix.Connector.Pipes.Page.Commands
{
    public class PageDeletionCommand : IPipeIncrementalCommand
    {
        public IIndexingContext Context { get; }
        public List<IndexingQueueItem> QueueItems { get; set; }

        public PageDeletionCommand(IIndexingContext context)
        {
            Context = context;
        }
    }
}
