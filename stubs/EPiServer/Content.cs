// Stands in for the CMS host's API (EPiServer): the content loader/repository over one in-memory store, and content events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog.Events;

namespace EPiServer
{
    public partial interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContent;
        bool TryGet<T>(ContentReference contentLink, out T content) where T : IContent;
        bool TryGet<T>(ContentReference contentLink, CultureInfo language, out T content) where T : IContent;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContent;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language) where T : IContent;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language, int startIndex, int maxRows) where T : IContent;
        IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language);
        IEnumerable<IContent> GetAncestors(ContentReference contentLink);
        IEnumerable<ContentReference> GetDescendents(ContentReference contentLink);
    }

    public partial interface IContentRepository : IContentLoader
    {
        T GetDefault<T>(ContentReference parentLink) where T : IContent, new();
        /// <summary>Publishes the content (new when its ContentLink is empty) and returns its link.</summary>
        ContentReference Save(IContent content);
        void Move(ContentReference contentLink, ContentReference destination);
        /// <summary>CMS content goes to the wastebasket (IsDeleted) unless forceDelete; catalog content is removed.</summary>
        void Delete(ContentReference contentLink, bool forceDelete);
    }

    public interface IContentEvents
    {
        /// <summary>
        /// Only PublishingContent and MovedContent exist here; EPiServer's IContentEvents also has
        /// the published, moving, deleting and other content events.
        /// </summary>
        event EventHandler<ContentEventArgs> PublishingContent;
        event EventHandler<ContentEventArgs> MovedContent;
    }

    /// <summary>
    /// Has no CancelAction or CancelReason, so a listener cannot stop a publish or move as it can
    /// in EPiServer.
    /// </summary>
    public class ContentEventArgs : EventArgs
    {
        public ContentEventArgs(IContent content)
        {
            Content = content;
            ContentLink = content?.ContentLink;
        }

        public IContent Content { get; }
        public ContentReference ContentLink { get; }
    }

    public class ContentEvents : IContentEvents
    {
        public event EventHandler<ContentEventArgs> PublishingContent;
        public event EventHandler<ContentEventArgs> MovedContent;
        internal void RaisePublishing(object sender, IContent c) => PublishingContent?.Invoke(sender, new ContentEventArgs(c));
        internal void RaiseMoved(object sender, IContent c) => MovedContent?.Invoke(sender, new ContentEventArgs(c));
    }

    /// <summary>
    /// The one content store: pages, catalogs, nodes, entries (and any other IContent), one copy per content
    /// (language arguments are accepted and ignored), plus the catalog relations. Reads and saves hand out copies.
    /// IDs are unique over all content (catalog links only add the provider name); new ones start at 10.
    /// </summary>
    public partial class ContentRepository(ContentEvents events, CatalogEventBroadcaster catalogEvents) : IContentRepository
    {
        internal readonly object Gate = new();
        private readonly Dictionary<int, IContent> _items = new();
        internal readonly List<Relation> Relations = new();
        private int _nextId = 10;

        public ContentEvents Events { get; } = events;
        public CatalogEventBroadcaster CatalogEvents { get; } = catalogEvents;

        internal static IContent Copy(IContent c) => c is ContentData d ? d.CreateWritableClone() : c;

        /// <summary>The stored copy (not a clone) or null; callers in this assembly must not change it.</summary>
        internal IContent Find(ContentReference link)
        {
            if (ContentReference.IsNullOrEmpty(link)) return null;
            lock (Gate)
                return _items.TryGetValue(link.ID, out var c) && c.ContentLink.ProviderName == link.ProviderName ? c : null;
        }

        internal List<IContent> All()
        {
            lock (Gate) return _items.Values.OrderBy(c => c.ContentLink.ID).ToList();
        }

        public T Get<T>(ContentReference contentLink) where T : IContent =>
            TryGet(contentLink, out T content) ? content : throw new KeyNotFoundException($"No content {contentLink} of type {typeof(T).Name}.");

        public bool TryGet<T>(ContentReference contentLink, out T content) where T : IContent
        {
            var found = Find(contentLink);
            content = found is T ? (T)Copy(found) : default;
            return found is T;
        }

        public bool TryGet<T>(ContentReference contentLink, CultureInfo language, out T content) where T : IContent => TryGet(contentLink, out content);

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContent
        {
            List<IContent> children;
            lock (Gate)
            {
                // Children by ParentLink, then content linked in by node-entry and node relations (as the catalog lists them).
                children = All().Where(c => c.ParentLink == contentLink).ToList();
                children.AddRange(Relations.Where(r => r is NodeEntryRelation or NodeRelation && r.Parent.CompareToIgnoreWorkID(contentLink))
                    .Select(r => Find(r.Child)).Where(c => c != null && !children.Contains(c)));
            }
            return children.OfType<T>().Select(c => (T)Copy(c)).ToList();
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language) where T : IContent => GetChildren<T>(contentLink);

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language, int startIndex, int maxRows) where T : IContent =>
            GetChildren<T>(contentLink).Skip(startIndex).Take(maxRows).ToList();

        public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language) =>
            contentLinks.Select(Find).Where(c => c != null).Select(Copy).ToList();

        public IEnumerable<IContent> GetAncestors(ContentReference contentLink)
        {
            var result = new List<IContent>();
            for (var c = Find(contentLink); c != null && result.Count < 1000; )
            {
                c = Find(c.ParentLink);
                if (c != null) result.Add(Copy(c));
            }
            return result;
        }

        public IEnumerable<ContentReference> GetDescendents(ContentReference contentLink)
        {
            var all = All();
            var result = new List<ContentReference>();
            var parents = new Queue<ContentReference>(new[] { contentLink });
            while (parents.Count > 0)
            {
                var parent = parents.Dequeue();
                foreach (var child in all.Where(c => c.ParentLink == parent && !result.Contains(c.ContentLink)))
                {
                    result.Add(child.ContentLink);
                    parents.Enqueue(child.ContentLink);
                }
            }
            return result;
        }

        /// <summary>
        /// Sets only ParentLink; EPiServer's GetDefault also gives the new content its content
        /// type, language and default property values.
        /// </summary>
        public T GetDefault<T>(ContentReference parentLink) where T : IContent, new() => new T { ParentLink = parentLink };

        /// <summary>
        /// Takes no SaveAction or AccessLevel and always publishes without checking access rights;
        /// EPiServer's Save takes both, and the link it returns names the saved version, while the
        /// link returned here always has WorkID 0.
        /// </summary>
        public ContentReference Save(IContent content)
        {
            var catalog = content is CatalogContentBase;
            var provider = catalog ? CatalogContentBase.ContentProviderName : null;
            lock (Gate)
            {
                var id = content.ContentLink?.ID ?? 0;
                if (id == 0) id = _nextId++;
                else if (id < 10) throw new ArgumentException($"Content IDs below 10 are reserved ({content.ContentLink}).");
                else if (_items.TryGetValue(id, out var other) && other.ContentLink.ProviderName != provider)
                    throw new InvalidOperationException($"ID {id} is already used by {other.ContentLink}: catalog and CMS content never share IDs.");
                _nextId = Math.Max(_nextId, id + 1);
                content.ContentLink = new ContentReference(id, 0, provider);

                var parent = content.ParentLink;
                if (ContentReference.IsNullOrEmpty(parent)) parent = catalog ? Mediachase.Commerce.Catalog.ReferenceConverter.RootLink : content is PageData ? ContentReference.RootPage : parent;
                else if (catalog) parent = new ContentReference(parent.ID, 0, provider);
                content.ParentLink = parent;

                if (content is ContentData data) data.RouteSegment ??= data.Name?.Trim().ToLowerInvariant().Replace(' ', '-');
                if (content is CatalogContentBase cc && cc.CatalogId == 0)
                    cc.CatalogId = content is CatalogContent ? id : FindCatalogId(parent);

                // New content is stored first (as if created before it is published), so listeners always find a stored copy.
                if (!_items.ContainsKey(id)) _items[id] = Copy(content);
            }

            var copy = Copy(content);
            // Only PublishingContent is raised, and nothing follows once the store holds the new
            // copy; EPiServer also raises PublishedContent after the content is published.
            Events.RaisePublishing(this, copy);
            lock (Gate) _items[copy.ContentLink.ID] = copy;

            if (content is EntryContentBase entry)
                CatalogEvents.RaiseEntryUpdated(this, new EntryEventArgs(new[] { new EntryChange(ChangeType.Update, entry.ContentLink.ID, entry.CatalogId) }));
            else if (content is NodeContent node)
                CatalogEvents.RaiseNodeUpdated(this, new NodeEventArgs(new[] { new NodeChange(ChangeType.Update, node.ContentLink.ID, node.CatalogId) }));
            return content.ContentLink;
        }

        internal int FindCatalogId(ContentReference link)
        {
            for (var c = Find(link); c != null; c = Find(c.ParentLink))
                if (c is CatalogContent) return c.ContentLink.ID;
            return 0;
        }

        /// <summary>
        /// Raises MovedContent but no MovingContent and takes no AccessLevel, unlike EPiServer's
        /// Move, which raises MovingContent first.
        /// </summary>
        public void Move(ContentReference contentLink, ContentReference destination)
        {
            var moved = Copy(Find(contentLink) ?? throw new KeyNotFoundException($"No content {contentLink}."));
            moved.ParentLink = moved is CatalogContentBase ? new ContentReference(destination.ID, 0, CatalogContentBase.ContentProviderName) : destination;
            lock (Gate) _items[moved.ContentLink.ID] = Copy(moved);
            Events.RaiseMoved(this, moved);

            if (moved is EntryContentBase)
                CatalogEvents.RaiseRelationUpdated(this, new RelationEventArgs(nodeEntryRelationChanges: new[] { new NodeEntryRelationChange(ChangeType.Update, moved.ContentLink.ID, moved.ParentLink.ID) }));
            else if (moved is NodeContent node)
                CatalogEvents.RaiseNodeUpdated(this, new NodeEventArgs(new[] { new NodeChange(ChangeType.Update, node.ContentLink.ID, node.CatalogId) }));
        }

        /// <summary>
        /// EPiServer's Delete removes the content for good, with MoveToWastebasket as its separate
        /// call for the wastebasket, and uses forceDelete only to allow deleting content that other
        /// content still references.
        /// </summary>
        public void Delete(ContentReference contentLink, bool forceDelete)
        {
            var target = Find(contentLink) ?? throw new KeyNotFoundException($"No content {contentLink}.");
            var subtree = GetDescendents(contentLink).Prepend(target.ContentLink).Select(Find).ToList();
            if (target is CatalogContentBase || forceDelete)
            {
                lock (Gate)
                {
                    foreach (var c in subtree) _items.Remove(c.ContentLink.ID);
                    Relations.RemoveAll(r => subtree.Any(c => c.ContentLink == r.Parent || c.ContentLink == r.Child));
                }
                var nodes = subtree.OfType<NodeContent>().Select(n => new NodeChange(ChangeType.Delete, n.ContentLink.ID, n.CatalogId)).ToList();
                var entries = subtree.OfType<EntryContentBase>().Select(e => new EntryChange(ChangeType.Delete, e.ContentLink.ID, e.CatalogId)).ToList();
                if (entries.Count > 0) CatalogEvents.RaiseEntryUpdated(this, new EntryEventArgs(entries));
                if (nodes.Count > 0) CatalogEvents.RaiseNodeUpdated(this, new NodeEventArgs(nodes));
                return;
            }

            // To the wastebasket: the content moves there, and it and everything below it is marked deleted.
            lock (Gate)
                foreach (var c in subtree)
                {
                    var copy = Copy(c);
                    copy.IsDeleted = true;
                    if (c == target) copy.ParentLink = ContentReference.WasteBasket;
                    _items[copy.ContentLink.ID] = copy;
                }
            Events.RaiseMoved(this, Copy(Find(contentLink)));
        }
    }
}
