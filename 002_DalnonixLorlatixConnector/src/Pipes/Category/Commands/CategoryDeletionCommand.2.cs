using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category.Commands
{
    /// <summary>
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
