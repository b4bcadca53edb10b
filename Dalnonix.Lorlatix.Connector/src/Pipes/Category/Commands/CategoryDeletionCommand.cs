using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category.Commands
{
    /// <summary>
    /// Carries the queued category deletions between the reader and the deletion pipe.
    /// Carries no Entries; only the queued items drive deletion.
    /// </summary>
    public class CategoryDeletionCommand : IPipeCommand, IPipeIncrementalCommand
    {
        public IIndexingContext Context { get; }
        public List<IndexingQueueItem> QueueItems { get; set; }

        public CategoryDeletionCommand(IIndexingContext context)
        {
            Context = context;
        }
    }
}
