/*
 * Watches CMS content events and queues index updates for the changes it cares about. Moving or
 * deleting a catalog node queues a cascading node refresh. Publishing an entry queues an update
 * only when its media list differs from the stored version, and publishing a node cascades only
 * when its route segment changes. Pages are queued as content changes on both events. Handlers are
 * attached in Initialize and detached in Uninitialize.
 */
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.SpecializedProperties;
using Mediachase.Commerce.Catalog.Events;
using ChangeType = Mediachase.Commerce.Catalog.Events.ChangeType;

namespace Dalnonix.Lorlatix.Connector.Initialization
{
    [InitializableModule]
    [ModuleDependency(typeof(BasicLorlatixInitialization))]
    public class LorlatixContentEventListener : IInitializableModule
    {
        IContentEvents _eventRegistry;

        private IContentLoader _contentLoader;
	
        private IIndexingQueueClient _indexingQueueClient;

        public void Initialize(InitializationEngine context)
        {
            _eventRegistry = context.Locate.Advanced.GetInstance<IContentEvents>();
            _contentLoader = context.Locate.Advanced.GetInstance<IContentLoader>();
            _indexingQueueClient = context.Locate.Advanced.GetInstance<IIndexingQueueClient>();

            _eventRegistry.MovedContent += OnMovedContent;  //Moves, renames, and deletes
            _eventRegistry.PublishingContent += OnPublishingContent; //Publish or update
        }

        public void Uninitialize(InitializationEngine context)
        {
            _eventRegistry.MovedContent -= OnMovedContent;
            _eventRegistry.PublishingContent -= OnPublishingContent;
        }

        private void OnMovedContent(object sender, ContentEventArgs e)
        {
            if (e.Content is NodeContent)
            {
                _indexingQueueClient.AddNodeCascadingEventToQueue(e.Content.ContentLink);
            }

            //This is a Lorlatix Content refresh
            if (!(e.Content is PageData content)) return;

            // IsDeleted separates a move to the trash from an ordinary move or rename, so the
            // queue receives Delete rather than Move.
            _indexingQueueClient.AddContentChangesToQueue(content.ContentLink, content.IsDeleted ? ContentEventType.Delete : ContentEventType.Move);
        }

        private void OnPublishingContent(object sender, ContentEventArgs e)
        {
            if (e.Content is EntryContentBase entryContent)
            {
                // PublishingContent runs before the new version is stored, so loading the link
                // without a version returns the stored entry to compare against the incoming one.
                _contentLoader.TryGet<EntryContentBase>(e.Content.ContentLink.ToReferenceWithoutVersion(), out var originalEntry);
                // With no stored version there is nothing to compare, so the handler returns and
                // queues nothing.
                if (originalEntry == null)
                {
                    return;
                }

                var mediaCollectionOriginal = originalEntry.CommerceMediaCollection;
                var mediaCollectionNew      = entryContent.CommerceMediaCollection;

                if (mediaCollectionOriginal == null && mediaCollectionNew == null)
                {
                    return;
                }

                bool needsUpdate = false;
                if (mediaCollectionOriginal == null || mediaCollectionNew == null)
                {
                    needsUpdate = true;
                }
                else if (mediaCollectionOriginal.Count != mediaCollectionNew.Count)
                {
                    needsUpdate = true;
                }
                else
                {
                    // Items are paired by index, so a reorder counts as a change. For example,
                    // original [A, B] against new [B, A] fails on the first pair and sets
                    // needsUpdate.
                    for (int i = 0; i < mediaCollectionOriginal.Count; i++)
                    {
                        if (CompareMediaMetadata(mediaCollectionOriginal[i], mediaCollectionNew[i]) == false)
                        {
                            needsUpdate = true;
                            break;
                        }
                    }
                }

                if (needsUpdate)
                {
                    // Only media differences requeue the entry here; other field changes made on
                    // publish are not queued by this handler.
                    _indexingQueueClient.AddEntryChangesToQueue(new List<EntryChange>()
                    {
                        new EntryChange(ChangeType.Update, e.ContentLink.ID, entryContent.CatalogId)
                    });
                }
            }
            else if(e.Content is NodeContent nodeContent)
            {
                // Get, unlike TryGet above, throws if the node can't be loaded.
                var originalNode = _contentLoader.Get<NodeContent>(nodeContent.ContentLink.ToReferenceWithoutVersion());
                // A new route segment changes the URL of the node and of everything under it, so
                // the whole subtree is queued.
                if (nodeContent.RouteSegment != originalNode.RouteSegment)
                {
                    _indexingQueueClient.AddNodeCascadingEventToQueue(nodeContent.ContentLink);
                }
            }

            //This is a Lorlatix Content refresh
            if (!(e.Content is PageData content)) return;

            _indexingQueueClient.AddContentChangesToQueue(content.ContentLink, ContentEventType.Publish);
        }

        /// <summary>
        /// Returns false at the first differing field among group name, sort order, asset link and
        /// asset type; other media properties are not compared.
        /// </summary>
        private static bool CompareMediaMetadata(CommerceMedia original, CommerceMedia current)
        {
            if (original.GroupName != current.GroupName) return false;
            if (original.SortOrder != current.SortOrder) return false;
            if (!original.AssetLink.Equals(current.AssetLink)) return false;
            if (original.AssetType != current.AssetType) return false;
            return true;
        }
    }
}
