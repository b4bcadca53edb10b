/*
 * Incremental page indexing driven by the queue. It reads the page index queue items for the run's
 * start time and splits them into batches of ContentReadPageSize. For each batch it loads the
 * referenced content in the context language and runs every pipe in ascending Order. A single
 * command is reused, and its QueueItems and Entries are replaced for each batch.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes;
using Dalnonix.Lorlatix.Connector.Pipes.Page.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dalnonix.Lorlatix.Connector.Handlers.Page
{
    public class PagesIncrementalIndexingHandler<T> : IndexingHandlerBase
        where T : PageData
    {
        private readonly IndexingReport _readPagesReport;
        private readonly IEnumerable<IPipe<PageIncrementalIndexingCommand<T>>> _pipeline;
        private readonly IContentRepository _contentRepository;
        private readonly QueueItemRepository _queueItemRepository;
        public override string Name => "Pages Indexing";

        public PagesIncrementalIndexingHandler(
            IEnumerable<IPipe<PageIncrementalIndexingCommand<T>>> pipeline,
            IContentRepository contentRepository,
            QueueItemRepository queueItemRepository)
        {
            if (!pipeline.Any())
            {
                throw new ArgumentException($"No pipes have been registered for '{typeof(T)}' indexing", nameof(pipeline));
            }

            _pipeline = pipeline;
            _contentRepository = contentRepository;
            _queueItemRepository = queueItemRepository;
            _readPagesReport = new IndexingReport("`Read pages` took ");
        }

        public override void Execute(IIndexingContext context)
        {
            var command = new PageIncrementalIndexingCommand<T>(context);
            command.Context.AddDetailsToReport(_readPagesReport);
            var readPageSize = command.Context.Settings.ContentReadPageSize;

            var watch = new Stopwatch();
            watch.Start();
            var queueItems = _queueItemRepository.GetQueueItems("page", "index", context.StartTime);
            long timeTicks = 0;
            // Batch i covers items from i*size up to (i+1)*size. With 250 items and a size of 100,
            // the batches hold 100, 100 and 50 items. ShouldStop is checked before each batch,
            // never inside one.
            for (int i = 0; i * readPageSize < queueItems.Count; i++)
            {
                if (context.ShouldStop.Invoke())
                {
                    break;
                }

                var queueItemsBatch = queueItems.Skip(i * readPageSize).Take(readPageSize).ToList();
                // Duplicate queue items for the same content collapse to one reference, so each
                // piece of content loads once per batch while QueueItems still holds every item.
                var contentLinks = queueItemsBatch.GroupBy(x => x.ItemReference).Select(x => x.Key).ToList();
                // Content that is not of type T is dropped here, so Entries can be shorter than
                // the batch.
                var contents = _contentRepository.GetItems(contentLinks, context.Language).OfType<T>().ToList();
                command.QueueItems = queueItemsBatch;
                command.Entries = contents.Select(x => new ContentToIndex<T, Client.Models.LorlatixContentItem>(x)).ToList();
                // The watch is stopped before the pipes run and restarted after them, so timeTicks
                // counts only queue and content reading.
                watch.Stop();
                timeTicks += watch.ElapsedTicks;
                foreach (var action in _pipeline.OrderBy(x => x.Order))
                {
                    action.Execute(command);
                }

                watch.Restart();
            }

            _readPagesReport.Message += StatusFormatter.FormatTicks(timeTicks);
        }
    }
}
