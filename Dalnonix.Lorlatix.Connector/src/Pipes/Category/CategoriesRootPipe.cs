using EPiServer.Commerce.Catalog.ContentTypes;
using System.Collections.Generic;
using System.Linq;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;
using Dalnonix.Lorlatix.Connector.Core;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category
{
    public class CategoriesRootPipe<T> : IPipe<ICategoryIndexingCommand<T>> where T : NodeContent
    {
        private readonly CatalogService _catalogService;

        public int Order => 300;
        public string Name => "Add Categories Root";

        public CategoriesRootPipe(CatalogService catalogService)
        {
            _catalogService = catalogService;
        }

        /// <summary>
        /// Runs after the transformer (Order 200), so OutputEntry and ParentHierarchyId are already
        /// set on every entry.
        /// </summary>
        public void Execute(ICategoryIndexingCommand<T> command)
        {
            if (command.Context.Catalog != null)
            {
                InsertTopLevelHierarchy(command);
                UpdateHierarchiesInFullIndexing(command);
            }
            else
            {
                //in incremental indexing there is no single catalog in the context,
                //so we get all catalogs and check every category if it has any catalog as its parent
                //and in case it has one - we move it under ID 1 (the one we insert in 'InsertTopLevelHierarchy')
                UpdateHierarchiesInIncrementalIndexing(command);
            }
        }
        
        /// <summary>
        /// Inserted at index 0 so the root hierarchy is in the first slice sent, before any child
        /// that points at ID "1". Its InputEntry is null, so later steps must not read it.
        /// </summary>
        private void InsertTopLevelHierarchy(ICategoryIndexingCommand<T> command)
        {
            command.Entries.Insert(0, new ContentToIndex<T, Client.Models.Hierarchy>(null)
            {
                OutputEntry = new Client.Models.Hierarchy
                {
                    Name = "category",
                    HierarchyId = "1",
                    SortOrder = 0,
                    IsActive = true,
                    ParentHierarchyId = "0"
                }
            });
        }

        private void UpdateHierarchiesInFullIndexing(ICategoryIndexingCommand<T> command)
        {
            // Categories directly under the catalog carry the catalog's content ID as parent;
            // those are re-parented to the synthetic root.
            var catalogContentId = command.Context.Catalog.ContentLink.ID.ToString();

            // Also visits the inserted root, whose parent "0" never equals a content ID string, so
            // it stays unchanged.
            foreach (var item in command.Entries)
            {
                //make the first content a child of our top level item - 'category' (with hierarchyId = 1)
                if (item.OutputEntry.ParentHierarchyId == catalogContentId)
                {
                    item.OutputEntry.ParentHierarchyId = "1";
                }
            } 
        }

        private void UpdateHierarchiesInIncrementalIndexing(ICategoryIndexingCommand<T> command)
        {
            // No root entry is inserted here; the root sent in a full run is assumed to already
            // exist in the index.
            List<string> catalogsContentIds = _catalogService.GetCatalogs().Select(x => x.ContentLink.ID.ToString()).ToList();

            foreach (var item in command.Entries)
            {
                //make the catalogsContentIds a child of our top level item - 'category' (with hierarchyId = 1)
                if (catalogsContentIds.Contains(item.OutputEntry.ParentHierarchyId))
                {
                    item.OutputEntry.ParentHierarchyId = "1";
                }
            }
        }
    }
}
