/*
 * Turns catalog and content events into rows of the indexing queue table. Each public method
 * returns at once when evented indexing is disabled in settings. Otherwise it resolves each
 * changed item to a content link, adds one or more IndexingQueueItem rows to the shared db
 * context, and writes them with a single SaveChanges at the end. Entry changes fan out through
 * ProcessEntry to related products, variants, bundles and packages. Node changes become hierarchy
 * rows, and page events become page rows for the content and all its descendants. Rows are not
 * de-duplicated.
 */
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Contracts;
using System;
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Connector.Core
{
    public class IndexingQueueClient : IIndexingQueueClient
    {
        private readonly IContentRepository _contentRepository;
        private readonly ReferenceConverter _referenceConverter;
        private readonly ILorlatixSettingsProvider _settingsProvider;
        /// <summary>
        /// Rows added by the Process helpers stay pending in this context until a public method
        /// calls SaveChanges.
        /// </summary>
        private readonly LorlatixDbContext _dbContext;

        public IndexingQueueClient(IContentRepository contentRepository,
            ReferenceConverter referenceConverter,
            ILorlatixSettingsProvider settingsProvider,
            LorlatixDbContext dbContext)
        {
            _contentRepository = contentRepository;
            _referenceConverter = referenceConverter;
            _settingsProvider = settingsProvider;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Update re-indexes the entry and its relatives through ProcessEntry. Delete queues only a
        /// delete row with event type entry, without loading the content. Other change types add
        /// nothing.
        /// </summary>
        public virtual void AddEntryChangesToQueue(IEnumerable<Mediachase.Commerce.Catalog.Events.EntryChange> changes)
        {
            if (!_settingsProvider.GetSettings().EventedIndexingEnabled)
            {
                return;
            }

            foreach (var change in changes)
            {
                // The entry ID from the event is turned into a catalog-entry content link before
                // anything is queued.
                var contentLink = _referenceConverter.GetContentLink(change.EntryId, CatalogContentType.CatalogEntry);

                switch (change.ChangeType)
                {
                    case Mediachase.Commerce.Catalog.Events.ChangeType.Update:
                        ProcessEntry(contentLink);
                        break;
                    case Mediachase.Commerce.Catalog.Events.ChangeType.Delete:
                        _dbContext.QueueItems.Add(new IndexingQueueItem { ItemReference = contentLink, Action = "delete", EventType = "entry" });
                        break;
                }
            }

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// A relation change is queued by its child entry, so the child and its containing
        /// products, bundles or packages are re-indexed.
        /// </summary>
        public virtual void AddEntryChangesToQueue(IEnumerable<Mediachase.Commerce.Catalog.Events.EntryRelationChange> changes)
        {
            if (!_settingsProvider.GetSettings().EventedIndexingEnabled)
            {
                return;
            }

            foreach (var change in changes)
            {
                var contentLink = _referenceConverter.GetContentLink(change.ChildEntryId, CatalogContentType.CatalogEntry);
                ProcessEntry(contentLink);
            }

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// An entry whose node placement changed is re-indexed through the same fan-out as an
        /// updated entry.
        /// </summary>
        public virtual void AddEntryChangesToQueue(IEnumerable<Mediachase.Commerce.Catalog.Events.NodeEntryRelationChange> changes)
        {
            if (!_settingsProvider.GetSettings().EventedIndexingEnabled)
            {
                return;
            }

            foreach (var change in changes)
            {
                var contentLink = _referenceConverter.GetContentLink(change.EntryId, CatalogContentType.CatalogEntry);
                ProcessEntry(contentLink);
            }

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Entries are looked up by code here instead of by ID, and the same fan-out follows.
        /// </summary>
        public virtual void AddEntryChangesToQueue(IEnumerable<string> entryCodes)
        {
            if (!_settingsProvider.GetSettings().EventedIndexingEnabled)
            {
                return;
            }

            foreach (var entryCode in entryCodes)
            {
                var contentLink = _referenceConverter.GetContentLink(entryCode, CatalogContentType.CatalogEntry);
                ProcessEntry(contentLink);
            }

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Entries that can no longer be loaded are skipped. Loaded entries of a type other than
        /// the four listed queue nothing.
        /// </summary>
        private void ProcessEntry(ContentReference contentLink)
        {
            if (!_contentRepository.TryGet<EntryContentBase>(contentLink, out var content))
            {
                return;
            }

            switch (content)
            {
                case ProductContent productContent:
                    ProcessProduct(productContent);
                    break;
                case VariationContent variationContent:
                    ProcessVariant(variationContent);
                    break;
                case BundleContent bundleContent:
                    ProcessBundle(bundleContent);
                    break;
                case PackageContent packageContent:
                    ProcessPackage(packageContent);
                    break;
            }
        }

        /// <summary>
        /// Queues the product and each of its variants. Example: a product with three variants adds
        /// four index rows.
        /// </summary>
        private void ProcessProduct(ProductContent productContent)
        {
            _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "product", ItemReference = productContent.ContentLink });

            // update each variation
            var variationLinks = productContent.GetVariants();

            foreach (var variationLink in variationLinks)
            {
                _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "variant", ItemReference = variationLink });
            }
        }

        /// <summary>
        /// Queues the variant plus every product, bundle and package that contains it. Example: a
        /// variant in two products and one bundle adds four rows.
        /// </summary>
        private void ProcessVariant(VariationContent variationContent)
        {
            _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "variant", ItemReference = variationContent.ContentLink });

            // update each product
            var parentProductLinks = variationContent.GetParentProducts();

            foreach (var parentProductLink in parentProductLinks)
            {
                _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "product", ItemReference = parentProductLink });
            }

            // update each bundle
            var parentBundleLinks = variationContent.GetParentBundles();

            foreach (var parentBundleLink in parentBundleLinks)
            {
                _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "bundle", ItemReference = parentBundleLink });
            }

            // update each package
            var parentPackageLinks = variationContent.GetParentPackages();

            foreach (var parentPackageLink in parentPackageLinks)
            {
                _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "package", ItemReference = parentPackageLink });
            }
        }

        /// <summary>
        /// Queues the bundle and only those members that load as variations; other member types are
        /// not queued.
        /// </summary>
        private void ProcessBundle(BundleContent bundleContent)
        {
            _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "bundle", ItemReference = bundleContent.ContentLink });
            var bundleEntries = bundleContent.GetEntries();

            foreach (var bundleEntry in bundleEntries)
            {
                if (_contentRepository.TryGet<VariationContent>(bundleEntry, out _))
                {
                    _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "variant", ItemReference = bundleEntry });
                }
            }
        }

        /// <summary>
        /// Same rule as for bundles: the package itself and its variation members.
        /// </summary>
        private void ProcessPackage(PackageContent packageContent)
        {
            _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "package", ItemReference = packageContent.ContentLink });
            var packageEntries = packageContent.GetEntries();

            foreach (var packageEntry in packageEntries)
            {
                if (_contentRepository.TryGet<VariationContent>(packageEntry, out _))
                {
                    _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "variant", ItemReference = packageEntry });
                }
            }
        }

        /// <summary>
        /// Node changes become hierarchy rows. None is skipped, Update maps to index, and any other
        /// change type maps to delete.
        /// </summary>
        public virtual void AddNodeChangesToQueue(IEnumerable<Mediachase.Commerce.Catalog.Events.NodeChange> changes)
        {
            if (!_settingsProvider.GetSettings().EventedIndexingEnabled)
            {
                return;
            }

            foreach (var change in changes)
            {
                if (change.ChangeType == Mediachase.Commerce.Catalog.Events.ChangeType.None)
                {
                    continue;
                }

                var contentLink = _referenceConverter.GetContentLink(change.NodeId, CatalogContentType.CatalogNode);

                _dbContext.QueueItems.Add(new IndexingQueueItem { Action = change.ChangeType == Mediachase.Commerce.Catalog.Events.ChangeType.Update ? "index" : "delete", EventType = "hierarchy", ItemReference = contentLink });
            }

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Queues a single hierarchycascade index row for the given link, with no fan-out here.
        /// </summary>
        public virtual void AddNodeCascadingEventToQueue(ContentReference contentLink)
        {
            if (!_settingsProvider.GetSettings().EventedIndexingEnabled)
            {
                return;
            }

            _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "hierarchycascade", ItemReference = contentLink });
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Publish and Move queue index rows, and Delete queues delete rows. Other event types add
        /// nothing, although SaveChanges still runs.
        /// </summary>
        public virtual void AddContentChangesToQueue(ContentReference contentLink, ContentEventType eventType)
        {
            if (!_settingsProvider.GetSettings().EventedIndexingEnabled)
            {
                return;
            }

            switch (eventType)
            {
                case ContentEventType.Publish:
                    ProcessPublishedContent(contentLink);
                    break;
                case ContentEventType.Move:
                    ProcessMovedContent(contentLink);
                    break;
                case ContentEventType.Delete:
                    ProcessDeletedContent(contentLink);
                    break;
            }

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Queues the content first and then every descendant the repository returns, one page row
        /// each. Example: a page with two children and one grandchild adds four rows.
        /// </summary>
        private void ProcessPublishedContent(ContentReference contentLink)
        {
            var publishedContentAndDescendents =_contentRepository.GetDescendents(contentLink);

            _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "page", ItemReference = contentLink });
            foreach (var item in publishedContentAndDescendents)
            {
                _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "page", ItemReference = item });
            }
        }

        /// <summary>
        /// Works the same way as publishing: a move re-indexes the moved content and all its
        /// descendants, whose position changed with it.
        /// </summary>
        private void ProcessMovedContent(ContentReference contentLink)
        {
            var movedContentAndDescendents = _contentRepository.GetDescendents(contentLink);

            _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "page", ItemReference = contentLink });
            foreach (var item in movedContentAndDescendents)
            {
                _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "index", EventType = "page", ItemReference = item });
            }
        }

        /// <summary>
        /// Queues delete rows for the content and for whatever descendants the repository still
        /// returns when this runs.
        /// </summary>
        private void ProcessDeletedContent(ContentReference contentLink)
        {
            var deletedContentAndDescendents = _contentRepository.GetDescendents(contentLink);

            _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "delete", EventType = "page", ItemReference = contentLink });
            foreach (var item in deletedContentAndDescendents)
            {
                _dbContext.QueueItems.Add(new IndexingQueueItem { Action = "delete", EventType = "page", ItemReference = item });
            }
        }
    }
}
