using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Pipes;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// Category command: the nodes read for indexing, each with its hierarchy item.
    /// </summary>
    public interface ICategoryIndexingCommand<T> : IPipeCommand where T : NodeContent
    {
        List<ContentToIndex<T, Client.Models.Hierarchy>> Entries { get; set; }
    }
}
