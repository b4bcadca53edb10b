/*
 * First category pipe (Order 100). It loads every node below the context's catalog in the
 * context's language. It replaces command.Entries with new entries that hold only the input node,
 * for later pipes to map and send.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.ServiceLocation;
using System.Collections.Generic;
using System.Linq;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category
{
    public class CategoriesReaderPipe<T> : IPipe<ICategoryIndexingCommand<T>> where T : NodeContent
    {
        private readonly IContentRepository _contentRepository;

        public int Order => 100;
        public string Name => "Read Categories";
        
        public CategoriesReaderPipe(IContentRepository contentRepository)
        {
            _contentRepository = contentRepository;
        }

        public void Execute(ICategoryIndexingCommand<T> command)
        {
            var ctx = command.Context;
            command.Entries = LoadNodes(ctx.Catalog.ContentLink, ctx.Language).Select(x => new ContentToIndex<T, Client.Models.Hierarchy>(x)).ToList();
        }

        private List<T> LoadNodes(ContentReference parentReference, System.Globalization.CultureInfo language)
        {
            // Children whose ParentLink, ignoring version, points to a different node are dropped,
            // so each node is collected only under its own parent.
            List<T> categories = _contentRepository
                .GetChildren<T>(parentReference, language)
                .Where(x => x.ParentLink.CompareToIgnoreWorkID(parentReference))
                .ToList();

            // A node with no children ends the recursion here.
            if (!categories.Any())
            {
                return categories;
            }

            var subItems = new List<T>();
            foreach (var node in categories)
            {
                subItems.AddRange(LoadNodes(node.ContentLink, language));
            }

            // Direct children come first and their descendants after them. A catalog with A (child
            // A1) and B gives [A, B, A1].
            categories.AddRange(subItems);
            return categories;
        }
    }
}
