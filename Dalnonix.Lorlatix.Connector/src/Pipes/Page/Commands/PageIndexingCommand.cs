/*
 * Command for a full page run: carries the context and the entries that the page pipes fill and
 * read, without any queue items.
 */
using System.Collections.Generic;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Pipes.Page.Commands
{
    public class PageIndexingCommand<T> : IPageIndexingCommand<T> where T : global::EPiServer.Core.PageData
    {
        public IIndexingContext Context { get; }
        public List<ContentToIndex<T, LorlatixContentItem>> Entries { get; set; }
        

        public PageIndexingCommand(IIndexingContext context)
        {
            Context = context;
        }
    }
}
