/*
 * Second category pipe (Order 200). It maps each node in Entries to a Hierarchy whose id and
 * parent id are content IDs, so parent links match other entries' HierarchyId values.
 */
using EPiServer.Core;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Client.Models;
using System;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category
{
    public class CategoriesTransformerPipe<T> : IPipe<ICategoryIndexingCommand<T>> where T : NodeContent
    {
        public int Order => 200;
        public string Name => "Map Categories to Hierarchies";

        public void Execute(ICategoryIndexingCommand<T> command)
        {
            foreach (var categoryToIndex in command.Entries)
            {
                var category = categoryToIndex.InputEntry;
                // Active means either no StopPublish or a StopPublish still in the future,
                // compared in UTC. Every mapped category gets SortOrder 1.
                categoryToIndex.OutputEntry = new Hierarchy
                {
                    Name = category.DisplayName ?? category.Name, 
                    HierarchyId = category.ContentLink.ID.ToString(),
                    IsActive = !category.StopPublish.HasValue || category.StopPublish.Value.ToUniversalTime() > DateTime.UtcNow,
                    SortOrder = 1
                };

                // Without a parent link, ParentHierarchyId stays null. Top-level categories get
                // the catalog's ID, which CategoriesRootPipe later rewrites to "1".
                if (!ContentReference.IsNullOrEmpty(category.ParentLink))
                {
                    categoryToIndex.OutputEntry.ParentHierarchyId = category.ParentLink.ID.ToString();
                }
            }
        }
    }
}
