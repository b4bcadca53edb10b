/*
 * Declares how catalog and content events become queue entries, with one AddEntryChangesToQueue
 * overload per kind of change and one that takes entry codes directly.
 */
using System.Collections.Generic;
using EPiServer.Core;
using Mediachase.Commerce.Catalog.Events;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// Puts content and catalog changes into the indexing queue.
    /// </summary>
    public interface IIndexingQueueClient
    {
        void AddEntryChangesToQueue(IEnumerable<EntryChange> changes);
        void AddEntryChangesToQueue(IEnumerable<EntryRelationChange> changes);
        void AddEntryChangesToQueue(IEnumerable<NodeEntryRelationChange> changes);
        void AddEntryChangesToQueue(IEnumerable<string> entryCodes);
        void AddNodeChangesToQueue(IEnumerable<NodeChange> changes);
        void AddNodeCascadingEventToQueue(ContentReference contentLink);
        /// <summary>
        /// The event type records whether the content was published, moved or deleted.
        /// </summary>
        void AddContentChangesToQueue(ContentReference contentLink, ContentEventType eventType);
    }
}
