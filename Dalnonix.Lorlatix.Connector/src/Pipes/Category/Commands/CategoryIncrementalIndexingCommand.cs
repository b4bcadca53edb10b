/*
 * Carries state between the category pipes in an incremental run. Context is fixed at
 * construction. Entries and QueueItems are settable, and both start null until a pipe or caller
 * assigns them.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category.Commands
{
    public class CategoryIncrementalIndexingCommand<T> : ICategoryIndexingCommand<T>, IPipeIncrementalCommand where T : NodeContent
    {
        public List<ContentToIndex<T, Client.Models.Hierarchy>> Entries { get; set; }
        public IIndexingContext Context { get; }
        public List<IndexingQueueItem> QueueItems { get; set; }

        public CategoryIncrementalIndexingCommand(IIndexingContext context)
        {
            Context = context;
        }
    }
}
