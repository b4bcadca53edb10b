using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Pipes;
using Dalnonix.Lorlatix.Client.Models;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// Page command: the pages read for indexing, each with its content item.
    /// </summary>
    public interface IPageIndexingCommand<T> : IPipeCommand where T : global::EPiServer.Core.PageData
    {
        List<ContentToIndex<T, LorlatixContentItem>> Entries { get; set; }
    }
}
