using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Core;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// A command of an incremental run, which also carries the queue items it was made from.
    /// </summary>
    public interface IPipeIncrementalCommand : IPipeCommand
    {
        List<IndexingQueueItem> QueueItems { get; set; }
    }
}
