using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    /// <summary>
    /// Fills the item's Category with the hierarchy ids of every node the entry belongs to, each
    /// once.
    /// </summary>
    public class EntriesCategoryPipe<T> : IPipe<IEntryIndexingCommand<T>> where T : EntryContentBase
    {
        private readonly CatalogService _catalogService;

        public int Order => 350;

        public string Name => "Categories (Entries)";

        public EntriesCategoryPipe(CatalogService catalogService)
        {
            _catalogService = catalogService;
        }

        public void Execute(IEntryIndexingCommand<T> command)
        {
            foreach (var entry in command.Entries)
            {
                // Hierarchy ids are the nodes' content ids, as the category transformer sets them.
                entry.OutputEntry.Category = _catalogService.GetAllCategories(entry.InputEntry.ContentLink)
                    .Select(x => x.ID.ToString())
                    .Distinct()
                    .ToList();
            }
        }
    }
}
