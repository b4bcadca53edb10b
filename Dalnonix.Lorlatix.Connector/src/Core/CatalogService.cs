/*
 * Reads a Commerce catalog tree through the content loader and relation repository. GetCatalogs
 * lists the catalogs under the catalog root. GetCatalogContentRecursive walks nodes depth-first
 * and streams content of a requested type, fetching children page by page through
 * LoadChildrenBatched. GetAllCategories collects the nodes an entry sits under: its direct
 * node-entry relations, then each node's ancestors and node-to-node relations via
 * GetNodesRecursive. Results are either lazy sequences or plain lists, and duplicates are not
 * removed.
 */
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dalnonix.Lorlatix.Connector.Core;

public class CatalogService
{
    private readonly IContentLoader _contentLoader;
    private readonly IRelationRepository _relationRepository;
    private readonly ReferenceConverter _referenceConverter;

    public CatalogService(IContentLoader contentLoader, IRelationRepository relationRepository, ReferenceConverter referenceConverter)
    {
        _contentLoader = contentLoader;
        _relationRepository = relationRepository;
        _referenceConverter = referenceConverter;
    }

    internal IEnumerable<CatalogContent> GetCatalogs()
    {
        return _contentLoader.GetChildren<CatalogContent>(_referenceConverter.GetRootLink());
    }

    /// <summary>
    /// Lazy depth-first walk: for each child node, that node's subtree is yielded first, then the
    /// TContent children of parentLink itself. Example: a root with node A holding item a1, plus
    /// item r1 directly under the root, yields a1 before r1. When TContent is NodeContent, each
    /// node appears after its own descendants.
    /// </summary>
    internal IEnumerable<TContent> GetCatalogContentRecursive<TContent>(ContentReference parentLink,
        CultureInfo defaultCulture, int readPageSize, bool includeOnlyDirectChildren = true) where TContent : IContent
    {
        var nodeContents = LoadChildrenBatched<NodeContent>(parentLink, defaultCulture, readPageSize, includeOnlyDirectChildren);

        foreach (var node in nodeContents)
        {
            foreach (var item in GetCatalogContentRecursive<TContent>(node.ContentLink, defaultCulture, readPageSize, includeOnlyDirectChildren))
            {
                yield return item;
            }
        }

        var contents = LoadChildrenBatched<TContent>(parentLink, defaultCulture, readPageSize, includeOnlyDirectChildren);

        foreach (var content in contents)
        {
            yield return content;
        }
    }

    /// <summary>
    /// Returns a list of all nodes related to this entry
    /// </summary>
    /// <param name="entryReference">Entry reference</param>
    /// <returns>A list of all nodes related to this entry</returns>
    internal List<ContentReference> GetAllCategories(ContentReference entryReference)
    {
        // Direct parent nodes come first, and the loop then appends each parent's ancestor and
        // related nodes, so a node reached by two paths appears twice.
        var relations = _relationRepository.GetParents<NodeEntryRelation>(entryReference).ToList();
        var parentCategories = relations.Select(x => x.Parent).ToList();
        foreach (var categoryReference in relations.Select(x => x.Parent))
        {
            parentCategories.AddRange(GetNodesRecursive(categoryReference));
        }

        return parentCategories;
    }

    private List<ContentReference> GetNodesRecursive(ContentReference child)
    {
        // Ancestors are filtered to nodes, which leaves out the catalog and the root. Each
        // ancestor's node relations are also followed recursively.
        var parentNodes = _contentLoader.GetAncestors(child).OfType<NodeContent>().ToList();
        var nodes = parentNodes.Select(x => x.ContentLink).ToList();

        foreach (var nodeContent in parentNodes)
        {
            foreach (var nodeRelation in _relationRepository.GetParents<NodeRelation>(nodeContent.ContentLink).ToList())
            {
                nodes.Add(nodeRelation.Parent);
                nodes.AddRange(GetNodesRecursive(nodeRelation.Parent));
            }
        }

        // The starting node's own node relations are followed last: each parent is added and then
        // expanded.
        var relations = _relationRepository.GetParents<NodeRelation>(child).ToList();
        if (!relations.Any())
        {
            return nodes;
        }

        foreach (var relation in relations)
        {
            nodes.Add(relation.Parent);
            nodes.AddRange(GetNodesRecursive(relation.Parent));
        }

        return nodes;
    }

    private IEnumerable<TContent> LoadChildrenBatched<TContent>(ContentReference parentLink, CultureInfo defaultCulture,
        int readPageSize, bool includeOnlyDirectChildren) where TContent : IContent
    {
        var start = 0;

        // Pages by offset. With readPageSize 100 the calls ask for items 0-99, 100-199 and so on,
        // and the loop stops at the first empty page. Filtering happens after a page is read, so a
        // page can yield fewer items without ending the loop.
        while (true)
        {
            var children = _contentLoader.GetChildren<TContent>(parentLink, defaultCulture, start, readPageSize);

            if (!children.Any())
            {
                break;
            }

            foreach (var content in children)
            {
                // With includeOnlyDirectChildren, items whose ParentLink differs from parentLink,
                // ignoring work ID, are skipped.
                if (!includeOnlyDirectChildren || parentLink.CompareToIgnoreWorkID(content.ParentLink))
                {
                    yield return content;
                }
            }

            start += readPageSize;
        }
    }
}
