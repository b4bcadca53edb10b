/*
 * Carries state between the category pipes in a full run. Context is fixed at construction, and
 * Entries stays null until a pipe such as CategoriesReaderPipe assigns it.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using System.Collections.Generic;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category.Commands
{
    public class CategoryIndexingCommand<T> : ICategoryIndexingCommand<T> where T : NodeContent
    {
        public List<ContentToIndex<T, Client.Models.Hierarchy>> Entries { get; set; }
        public IIndexingContext Context { get; }

        public CategoryIndexingCommand(IIndexingContext context)
        {
            Context = context;
        }
    }
}
