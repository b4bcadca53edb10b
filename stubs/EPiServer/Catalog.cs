// Stands in for the e-commerce host's catalog API (EPiServer.Commerce / Mediachase.Commerce.Catalog): catalog content,
// relations, reference conversion and catalog change events, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Catalog.Events;
using StructureMap;

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    /// <summary>Catalog content: its links carry the provider name "CatalogContent"; its ID is also its catalog object id.</summary>
    public abstract class CatalogContentBase : ContentData
    {
        public const string ContentProviderName = "CatalogContent";
        public string Code { get; set; }
        public string DisplayName { get; set; }
        /// <summary>Set on save from the catalog above when 0.</summary>
        public int CatalogId { get; set; }
    }

    public class CatalogContent : CatalogContentBase { }

    public class NodeContent : CatalogContentBase { }

    public abstract class EntryContentBase : CatalogContentBase
    {
        /// <summary>Market ids the entry is NOT sold in.</summary>
        public IList<string> MarketFilter { get; set; } = new List<string>();
        public IList<CommerceMedia> CommerceMediaCollection { get; set; } = new List<CommerceMedia>();

        public override ContentData CreateWritableClone()
        {
            var clone = (EntryContentBase)base.CreateWritableClone();
            clone.MarketFilter = MarketFilter?.ToList();
            clone.CommerceMediaCollection = CommerceMediaCollection?.Select(m => m.Clone()).ToList();
            return clone;
        }

        private static IRelationRepository Relations => ServiceLocator.Current.GetInstance<IRelationRepository>();
        protected IEnumerable<ContentReference> ChildEntries<T>() where T : EntryRelation => Relations.GetChildren<T>(ContentLink).Select(r => r.Child).ToList();
        protected IEnumerable<ContentReference> ParentEntries<T>() where T : EntryRelation => Relations.GetParents<T>(ContentLink).Select(r => r.Parent).ToList();
    }

    public class ProductContent : EntryContentBase
    {
        public IEnumerable<ContentReference> GetVariants() => ChildEntries<ProductVariation>();
    }

    public class VariationContent : EntryContentBase
    {
        public IEnumerable<ContentReference> GetParentProducts() => ParentEntries<ProductVariation>();
        public IEnumerable<ContentReference> GetParentBundles() => ParentEntries<BundleEntry>();
        public IEnumerable<ContentReference> GetParentPackages() => ParentEntries<PackageEntry>();
    }

    public class BundleContent : EntryContentBase
    {
        public IEnumerable<ContentReference> GetEntries() => ChildEntries<BundleEntry>();
    }

    public class PackageContent : EntryContentBase
    {
        public IEnumerable<ContentReference> GetEntries() => ChildEntries<PackageEntry>();
    }
}

namespace EPiServer.Commerce.SpecializedProperties
{
    public class CommerceMedia
    {
        public ContentReference AssetLink { get; set; }
        public string AssetType { get; set; }
        public string GroupName { get; set; }
        public int SortOrder { get; set; }
        public CommerceMedia Clone() => (CommerceMedia)MemberwiseClone();
    }
}

namespace EPiServer.Commerce.Catalog.Linking
{
    public abstract class Relation
    {
        public ContentReference Parent { get; set; }
        public ContentReference Child { get; set; }
        public int SortOrder { get; set; }
    }

    /// <summary>A node linked under another node besides its own parent.</summary>
    public class NodeRelation : Relation { }

    /// <summary>An entry in a node. The primary one is the entry's ParentLink (listed, not stored); stored ones are extra links.</summary>
    public class NodeEntryRelation : Relation
    {
        public bool IsPrimary { get; set; }
    }

    public abstract class EntryRelation : Relation
    {
        public decimal Quantity { get; set; } = 1;
    }

    public class ProductVariation : EntryRelation { }
    public class BundleEntry : EntryRelation { }
    public class PackageEntry : EntryRelation { }

    public interface IRelationRepository
    {
        IEnumerable<T> GetParents<T>(ContentReference childLink) where T : Relation;
        IEnumerable<T> GetChildren<T>(ContentReference parentLink) where T : Relation;
        /// <summary>Adds or replaces (same kind, parent and child) and raises RelationUpdated with Update changes.</summary>
        void UpdateRelations(IEnumerable<Relation> relations);
        /// <summary>Removes and raises RelationUpdated with Delete changes.</summary>
        void RemoveRelations(IEnumerable<Relation> relations);
    }

    public class RelationRepository(ContentRepository contents) : IRelationRepository
    {
        /// <summary>
        /// The primary node-entry relations of the given children (listed, not stored), then the stored relations that
        /// pass the filter and are not one of those primary ones.
        /// </summary>
        private List<T> Listed<T>(IEnumerable<IContent> children, Func<Relation, bool> stored) where T : Relation
        {
            lock (contents.Gate)
            {
                var primary = children.OfType<EntryContentBase>().Where(e => contents.Find(e.ParentLink) is NodeContent)
                    .Select(e => new NodeEntryRelation { Parent = e.ParentLink, Child = e.ContentLink, IsPrimary = true }).ToList();
                var keys = primary.Select(p => (p.Parent, p.Child)).ToHashSet();
                return primary.Concat<Relation>(contents.Relations.Where(r => stored(r) && !(r is NodeEntryRelation && keys.Contains((r.Parent, r.Child)))))
                    .OfType<T>().ToList();
            }
        }

        private static bool Same(Relation a, Relation b) => a.GetType() == b.GetType() && a.Parent == b.Parent && a.Child == b.Child;

        public IEnumerable<T> GetParents<T>(ContentReference childLink) where T : Relation =>
            Listed<T>([contents.Find(childLink)], r => r.Child.CompareToIgnoreWorkID(childLink));

        public IEnumerable<T> GetChildren<T>(ContentReference parentLink) where T : Relation =>
            Listed<T>(contents.Find(parentLink) is NodeContent ? contents.All().Where(c => parentLink.CompareToIgnoreWorkID(c.ParentLink)) : [],
                r => r.Parent.CompareToIgnoreWorkID(parentLink));

        public void UpdateRelations(IEnumerable<Relation> relations) => Change(relations, ChangeType.Update);

        public void RemoveRelations(IEnumerable<Relation> relations) => Change(relations, ChangeType.Delete);

        private void Change(IEnumerable<Relation> relations, ChangeType type)
        {
            var list = relations.ToList();
            lock (contents.Gate)
                foreach (var r in list)
                {
                    r.Parent = new ContentReference(r.Parent.ID, 0, CatalogContentBase.ContentProviderName);
                    r.Child = new ContentReference(r.Child.ID, 0, CatalogContentBase.ContentProviderName);
                    contents.Relations.RemoveAll(x => Same(x, r));
                    if (type == ChangeType.Update) contents.Relations.Add(r);
                }
            contents.CatalogEvents.RaiseRelationUpdated(this, new RelationEventArgs(
                list.OfType<EntryRelation>().Select(r => new EntryRelationChange(type, r.Parent.ID, r.Child.ID)).ToList(),
                list.OfType<NodeEntryRelation>().Select(r => new NodeEntryRelationChange(type, r.Child.ID, r.Parent.ID)).ToList(),
                list.OfType<NodeRelation>().Select(r => new NodeRelationChange(type, r.Child.ID, r.Parent.ID)).ToList()));
        }
    }
}

namespace Mediachase.Commerce.Catalog
{
    public enum CatalogContentType { Catalog, CatalogNode, CatalogEntry }

    public record CatalogKey(string CatalogEntryCode);

    /// <summary>Catalog object ids are the content IDs, so links are computed (they need not exist); codes are looked up.</summary>
    public class ReferenceConverter(ContentRepository contents)
    {
        public static readonly ContentReference RootLink = new(3, 0, CatalogContentBase.ContentProviderName);

        public ContentReference GetRootLink() => RootLink;

        /// <summary>
        /// Here contentType is ignored and the link's id is the object id itself for catalogs,
        /// nodes and entries alike. The real ReferenceConverter encodes the content type into the
        /// link's id.
        /// </summary>
        public ContentReference GetContentLink(int objectId, CatalogContentType contentType, int versionId = 0) =>
            new(objectId, versionId, CatalogContentBase.ContentProviderName);

        public ContentReference GetContentLink(string code, CatalogContentType contentType) =>
            contents.All().OfType<CatalogContentBase>().FirstOrDefault(c => c.Code == code && contentType switch
            {
                CatalogContentType.CatalogEntry => c is EntryContentBase,
                CatalogContentType.CatalogNode => c is NodeContent,
                _ => c is CatalogContent,
            })?.ContentLink ?? ContentReference.EmptyReference;
    }
}

namespace Mediachase.Commerce.Catalog.Events
{
    /// <summary>What a catalog change did.</summary>
    public enum ChangeType { None, Update, Delete }

    public record EntryChange(ChangeType ChangeType, int EntryId, int CatalogId);
    public record NodeChange(ChangeType ChangeType, int NodeId, int CatalogId);
    public record EntryRelationChange(ChangeType ChangeType, int ParentEntryId, int ChildEntryId);
    public record NodeEntryRelationChange(ChangeType ChangeType, int EntryId, int NodeId);
    public record NodeRelationChange(ChangeType ChangeType, int ChildNodeId, int ParentNodeId);

    public class EntryEventArgs(IEnumerable<EntryChange> changes) : EventArgs
    {
        public IEnumerable<EntryChange> Changes { get; } = changes;
    }

    public class NodeEventArgs(IEnumerable<NodeChange> changes) : EventArgs
    {
        public IEnumerable<NodeChange> Changes { get; } = changes;
    }

    public class RelationEventArgs(IEnumerable<EntryRelationChange> entryRelationChanges = null,
        IEnumerable<NodeEntryRelationChange> nodeEntryRelationChanges = null, IEnumerable<NodeRelationChange> nodeRelationChanges = null) : EventArgs
    {
        public IEnumerable<EntryRelationChange> EntryRelationChanges { get; } = entryRelationChanges ?? [];
        public IEnumerable<NodeEntryRelationChange> NodeEntryRelationChanges { get; } = nodeEntryRelationChanges ?? [];
        public IEnumerable<NodeRelationChange> NodeRelationChanges { get; } = nodeRelationChanges ?? [];
    }

    public abstract class CatalogEventListenerBase
    {
        public virtual void EntryUpdated(object source, EntryEventArgs args) { }
        public virtual void NodeUpdated(object source, NodeEventArgs args) { }
        public virtual void RelationUpdated(object source, RelationEventArgs args) { }
    }

    /// <summary>Calls every CatalogEventListenerBase registered in the container (resolved at each call).</summary>
    public class CatalogEventBroadcaster(IContainer container)
    {
        private IEnumerable<CatalogEventListenerBase> Listeners => container.GetAllInstances<CatalogEventListenerBase>();
        public void RaiseEntryUpdated(object source, EntryEventArgs args) { foreach (var l in Listeners) l.EntryUpdated(source, args); }
        public void RaiseNodeUpdated(object source, NodeEventArgs args) { foreach (var l in Listeners) l.NodeUpdated(source, args); }
        public void RaiseRelationUpdated(object source, RelationEventArgs args) { foreach (var l in Listeners) l.RelationUpdated(source, args); }
    }
}
