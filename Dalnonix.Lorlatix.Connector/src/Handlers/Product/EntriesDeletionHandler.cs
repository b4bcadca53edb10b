/*
 * Handles queued entry deletions. It fetches "entry" items with action "delete", filtered by the
 * job start time, and times that read into a report attached to the context. It then runs every
 * registered deletion pipe in ascending Order on a single command carrying those items. The pipes
 * do the removal; this handler only reads and dispatches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EPiServer;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public class EntriesDeletionHandler : IndexingHandlerBase
    {
        /// <summary>
        /// Its message is completed with the read time after the fetch.
        /// </summary>
        private readonly IndexingReport _readProductsReport;
        private readonly IEnumerable<IPipe<EntryDeletionCommand>> _pipeline;
        private readonly QueueItemRepository _queueItemRepository;

        public override string Name => "Entries Deletion";
        private string EventType => "entry";

        public EntriesDeletionHandler(IEnumerable<IPipe<EntryDeletionCommand>> pipeline, QueueItemRepository queueItemRepository)
         {
             // Fails when the handler is built if no pipes exist, instead of running a job that
             // would do nothing.
             if (!pipeline.Any())
             {
                 throw new ArgumentException("No pipes have been registered for entry deletion", "pipeline");
             }

             _pipeline = pipeline;
             _queueItemRepository = queueItemRepository;
             _readProductsReport = new IndexingReport("`Read entries` took ");
         }

         public override void Execute(IIndexingContext context)
         {
            var command = new EntryDeletionCommand(context);
            // Attached before the read and completed afterwards.
            command.Context.AddDetailsToReport(_readProductsReport);

            var watch = new Stopwatch();
            watch.Start();
            var queueItems = _queueItemRepository.GetQueueItems(EventType, "delete", context.StartTime);
            watch.Stop();

            _readProductsReport.Message += StatusFormatter.FormatTicks(watch.ElapsedTicks);

            command.QueueItems = queueItems;

            // Pipes run even when no items were found, so each must cope with an empty list.
            foreach (var pipe in _pipeline.OrderBy(x => x.Order))
            {
                pipe.Execute(command);
            }
         }
    }
}
