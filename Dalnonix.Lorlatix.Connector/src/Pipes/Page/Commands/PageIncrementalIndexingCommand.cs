/*
 * Holds the context, the page entries to transform and index, and the raw queue items for an
 * incremental page run, so pipes that take IPageIndexingCommand<T> serve this run too.
 */
using System.Collections.Generic;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;

namespace Dalnonix.Lorlatix.Connector.Pipes.Page.Commands
{
    public class PageIncrementalIndexingCommand<T> : IPageIndexingCommand<T>, IPipeIncrementalCommand where T : global::EPiServer.Core.PageData
    {
        public IIndexingContext Context { get; }
        public List<ContentToIndex<T, LorlatixContentItem>> Entries { get; set; }
        public List<IndexingQueueItem> QueueItems { get; set; }

        public PageIncrementalIndexingCommand(IIndexingContext context)
        {
            Context = context;
        }
    }
}
