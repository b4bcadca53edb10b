/*
 * Forwards Commerce catalog change notifications to the indexing queue. Entry, node and relation
 * updates become queued entry changes or node cascading events. Every handler catches and logs any
 * exception, so a failing queue doesn't surface in the catalog operation that raised the event.
 */
using EPiServer.Logging;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Catalog.Events;
using Dalnonix.Lorlatix.Connector.Contracts;
using System;
using System.Linq;

namespace Dalnonix.Lorlatix.Connector.Initialization
{
    public class LorlatixCatalogEventListener : CatalogEventListenerBase
    {
        private readonly ILogger _logger = LogManager.GetLogger();

        private readonly IIndexingQueueClient _indexingQueueClient;
        private readonly ReferenceConverter _referenceConverter;

        /// <summary>
        /// Dependencies arrive by constructor injection; BasicLorlatixInitialization registers this
        /// class as the CatalogEventListenerBase implementation.
        /// </summary>
        public LorlatixCatalogEventListener(IIndexingQueueClient indexingQueueClient, ReferenceConverter referenceConverter)
        {
            _indexingQueueClient = indexingQueueClient;
            _referenceConverter = referenceConverter;
        }

        public override void EntryUpdated(object source, EntryEventArgs args)
        {
            try
            {
                _indexingQueueClient.AddEntryChangesToQueue(args.Changes);
            }
            catch (Exception exception)
            {
                // After logging, the handler returns normally and the event is considered handled.
                _logger.Error(exception.Message, exception);
            }
        }

        public override void NodeUpdated(object source, NodeEventArgs args)
        {
            try
            {
                _indexingQueueClient.AddNodeChangesToQueue(args.Changes);
            }
            catch (Exception exception)
            {
                _logger.Error(exception.Message, exception);
            }
        }

        public override void RelationUpdated(object source, RelationEventArgs args)
        {
            try
            {
                // Queue calls run in order, so an exception partway through leaves the earlier
                // changes queued and skips the rest, including any later node cascades.
                _indexingQueueClient.AddEntryChangesToQueue(args.EntryRelationChanges);
                // Duplicate node-entry relation changes are collapsed to one per entry id and
                // change type, keeping the first. For example, entry 42 reported with the same
                // change type under two nodes is queued once.
                var nodeEntryRelationChanges = args.NodeEntryRelationChanges
                    .GroupBy(x => new { x.EntryId, x.ChangeType })
                    .Select(x => x.First());

                _indexingQueueClient.AddEntryChangesToQueue(nodeEntryRelationChanges);
                foreach (var nodeChange in args.NodeRelationChanges)
                {
                    // Converts the changed (child) node's id into a content reference; the node change
                    // is then queued as a cascading event so the node's descendants are refreshed as
                    // well.
                    var reference = _referenceConverter.GetContentLink(nodeChange.ChildNodeId, CatalogContentType.CatalogNode, 0);

                    _indexingQueueClient.AddNodeCascadingEventToQueue(reference);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception.Message, exception);
            }
        }
    }
}
