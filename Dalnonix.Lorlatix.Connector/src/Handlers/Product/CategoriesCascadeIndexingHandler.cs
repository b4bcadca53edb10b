/*
 * Expands queued category cascade requests into per-entry indexing requests. It reads
 * "hierarchycascade" items with action "index", filtered by the job start time, and keeps one per
 * item reference. For each remaining node it reads every entry below it in pages and queues an
 * "index" item for that entry. It also queues the entry's product variants and its bundle and
 * package members that are variations. Only after every node has been expanded are the fetched
 * cascade items deleted.
 */
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public class CategoriesCascadeIndexingHandler : IndexingHandlerBase
    {
        private readonly QueueItemRepository _queueItemRepository;
        private readonly CatalogService _catalogService;
        /// <summary>
        /// Used directly to add the new queue items and to remove the cascade items; changes are
        /// saved in batches by CreateIndexingEvents and once more at the end of Execute.
        /// </summary>
        private readonly LorlatixDbContext _dbContext;
        private readonly IContentRepository _contentRepository;
        public override string Name => "Products Cascade Indexing";

        public CategoriesCascadeIndexingHandler(QueueItemRepository queueItemRepository, CatalogService catalogService, LorlatixDbContext dbContext, IContentRepository contentRepository)
        {
            _queueItemRepository = queueItemRepository;
            _catalogService = catalogService;
            _dbContext = dbContext;
            _contentRepository = contentRepository;
        }

        public override void Execute(IIndexingContext context)
        {
            // The start time is passed to the repository, which decides which timestamps qualify.
            var queueItems = _queueItemRepository.GetQueueItems("hierarchycascade", "index", context.StartTime);

            // Nothing to expand, so nothing is added, deleted or saved.
            if (!queueItems.Any())
            {
                return;
            }

            var batchSize = context.Settings.ContentReadPageSize;

            // Duplicate requests for the same node, such as three saves of one category, collapse
            // to the first one, so that subtree is read only once.
            var uniqueQueueItems = queueItems.GroupBy(x => x.ItemReference).Select(x => x.ToList().First());

            foreach (var queueItem in uniqueQueueItems)
            {
                // Returns before the cascade items are removed, so unprocessed requests stay
                // queued. Entry items already saved for earlier nodes remain.
                if (context.ShouldStop())
                {
                    return;
                }

                // Reads the entries below the node in pages of the configured read size.
                var catalogContents = _catalogService.GetCatalogContentRecursive<EntryContentBase>(queueItem.ItemReference, context.Language, batchSize, false);
                CreateIndexingEvents(catalogContents, queueItem, batchSize);
            }

            // Removes every fetched cascade item, duplicates included, because it deletes
            // queueItems rather than the unique set.
            _dbContext.QueueItems.RemoveRange(queueItems);
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Adds one queue item per entry plus items for its children, counting additions so changes
        /// are saved about every batchSize items. The product, bundle and package helpers increase
        /// the same counter through ref.
        /// </summary>
        private void CreateIndexingEvents(IEnumerable<EntryContentBase> catalogContents, IndexingQueueItem queueItem, int batchSize)
        {
            int index = 1;
            foreach (var catalogContent in catalogContents)
            {
                var eventType = GetEventType(catalogContent);
                // The entry item keeps the cascade request's timestamp; the child items added by
                // the helpers set no Timestamp.
                _dbContext.QueueItems.Add(new IndexingQueueItem()
                {
                    ItemReference = catalogContent.ContentLink,
                    Action = "index",
                    Timestamp = queueItem.Timestamp,
                    EventType = eventType
                });
                index++;

                if (eventType == "product")
                {
                    var productContent = catalogContent as ProductContent;
                    CreateProductIndexingEvents(productContent, ref index);
                }

                if (eventType == "bundle")
                {
                    var bundleContent = catalogContent as BundleContent;
                    CreateBundleIndexingEvents(bundleContent, ref index);
                }

                if (eventType == "package")
                {
                    var packageContent = catalogContent as PackageContent;
                    CreatePackageIndexingEvents(packageContent, ref index);
                }

                // The counter starts at 1 and is reset to 0, so the first save comes after
                // batchSize minus 1 items and later saves after batchSize. A product with many
                // variants can overshoot before this check: with batchSize 100, 1 + 1 + 150
                // variants gives 152 and triggers a single save.
                if (index >= batchSize)
                {
                    _dbContext.SaveChanges();
                    index = 0;
                }
            }

            // Saves whatever is left after the last full batch.
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Maps the content type to the event type used on queue items. Any other entry type
        /// throws, which ends Execute before the cascade items are removed.
        /// </summary>
        private string GetEventType(EntryContentBase catalogContent)
        {
            if (catalogContent is ProductContent)
            {
                return "product";
            }

            if (catalogContent is VariationContent)
            {
                return "variant";
            }

            if (catalogContent is BundleContent)
            {
                return "bundle";
            }

            if (catalogContent is PackageContent)
            {
                return "package";
            }

            throw new ArgumentException("Unknown type for catalog content with code: " + catalogContent.Code);
        }

        private void CreateProductIndexingEvents(ProductContent productContent, ref int index)
        {
            // Queues each variant link with event type "variant" without loading the variant.
            var variants = productContent.GetVariants();
            foreach (var variantContentLink in variants)
            {
                _dbContext.QueueItems.Add(new IndexingQueueItem()
                {
                    Action = "index",
                    EventType = "variant",
                    ItemReference = variantContentLink
                });
                index++;
            }
        }

        private void CreateBundleIndexingEvents(BundleContent bundleContent, ref int index)
        {
            var entries = bundleContent.GetEntries();
            foreach (var entryContentLink in entries)
            {
                VariationContent variation;
                // Only members that load as VariationContent are queued; any other member is
                // skipped and not counted.
                if (_contentRepository.TryGet(entryContentLink, out variation))
                {
                    _dbContext.QueueItems.Add(new IndexingQueueItem()
                    {
                        Action = "index",
                        EventType = "variant",
                        ItemReference = entryContentLink
                    });
                    index++;
                }
            }
        }

        /// <summary>
        /// Same rule as for bundles: only package members that load as VariationContent are queued
        /// as "variant" items.
        /// </summary>
        private void CreatePackageIndexingEvents(PackageContent packageContent, ref int index)
        {
            var entries = packageContent.GetEntries();
            foreach (var entryContentLink in entries)
            {
                VariationContent variation;
                if (_contentRepository.TryGet(entryContentLink, out variation))
                {
                    _dbContext.QueueItems.Add(new IndexingQueueItem()
                    {
                        Action = "index",
                        EventType = "variant",
                        ItemReference = entryContentLink
                    });
                    index++;
                }
            }
        }
    }
}
