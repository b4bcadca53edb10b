/*
 * Handles page deletions taken from the queue. It reads the page deletion queue items for the
 * run's start time and times that read. It puts the items on a PageDeletionCommand and runs every
 * deletion pipe in ascending Order. The read duration is appended to a report that was added to
 * the context before its message was complete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes.Page.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Page
{
    public class PagesDeletionHandler : IndexingHandlerBase
    {
        private readonly IndexingReport _readPagesReport;
        private readonly IEnumerable<IPipe<PageDeletionCommand>> _pipeline;
        private readonly QueueItemRepository _queueItemRepository;
        public override string Name => "Pages Deletion";

        public PagesDeletionHandler(IEnumerable<IPipe<PageDeletionCommand>> pipeline,
            QueueItemRepository queueItemRepository)
        {
            if (!pipeline.Any())
            {
                throw new ArgumentException("No pipes have been registered for page deletion", nameof(pipeline));
            }

            _pipeline = pipeline;
            _queueItemRepository = queueItemRepository;
            // The report is created once per handler instance, so a second Execute on the same
            // instance appends another duration to the same message.
            _readPagesReport = new IndexingReport("`Read pages` took ");
        }

        public override void Execute(IIndexingContext context)
        {
            var command = new PageDeletionCommand(context);
            command.Context.AddDetailsToReport(_readPagesReport);
            var watch = new Stopwatch();
            watch.Start();
            var queueItems = _queueItemRepository.GetQueueItems("page", "delete", context.StartTime);
            watch.Stop();
            _readPagesReport.Message += StatusFormatter.FormatTicks(watch.ElapsedTicks);
            // All queue items go into one command. Unlike incremental page indexing, there is no
            // batching and no ShouldStop check.
            command.QueueItems = queueItems;

            foreach (var action in _pipeline.OrderBy(x => x.Order))
            {
                action.Execute(command);
            }
        }
    }
}
