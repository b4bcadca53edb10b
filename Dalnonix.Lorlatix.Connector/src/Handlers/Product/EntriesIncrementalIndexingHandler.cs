/*
 * Base for incremental entry indexing. It reads queue items of the subclass's event type with
 * action "index" and splits them into pages of ContentReadPageSize. For each page it loads the
 * referenced content in the context language, keeps only items of type T, and runs every pipe in
 * ascending Order. One command is reused, with its QueueItems and Entries replaced on each page.
 * Time spent fetching and loading, but not running pipes, is summed into ReadProductsReport.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes;
using Dalnonix.Lorlatix.Connector.Pipes.Product;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public abstract class EntriesIncrementalIndexingHandler<T> : IndexingHandlerBase where T : EntryContentBase
    {
        private readonly IEnumerable<IPipe<EntryIncrementalIndexingCommand<T>>> _pipeline;
        private readonly IContentRepository _contentRepository;
        private readonly QueueItemRepository _queueItemRepository;
        /// <summary>
        /// Queue event type this handler picks up, for example "bundle".
        /// </summary>
        protected abstract string EventType { get; }
        /// <summary>
        /// Must be assigned by the subclass constructor; Execute attaches it to the context and
        /// appends the read time to its message.
        /// </summary>
        protected IndexingReport ReadProductsReport { get; set; }

        protected EntriesIncrementalIndexingHandler(IEnumerable<IPipe<EntryIncrementalIndexingCommand<T>>> pipeline, IContentRepository contentRepository, QueueItemRepository queueItemRepository)
        {
            // Fails at construction when no pipes are registered for T.
            if (!pipeline.Any())
            {
                throw new ArgumentException(string.Format("No pipes have been registered for '{0}' indexing", typeof(T)),
                                            nameof(pipeline));
            }

            _pipeline = pipeline;
            _contentRepository = contentRepository;
            _queueItemRepository = queueItemRepository;
        }

        public override void Execute(IIndexingContext context)
        {
            var command = new EntryIncrementalIndexingCommand<T>(context);
            command.Context.AddDetailsToReport(ReadProductsReport);
            var batchSize = command.Context.Settings.ContentReadPageSize;

            var sw = new Stopwatch();
            sw.Start();
            var queueItems = _queueItemRepository.GetQueueItems(EventType, "index", context.StartTime);

            long timeTicks = 0L;

            // Worked example: 250 items with a page size of 100 give i = 0, 1, 2 with pages of
            // 100, 100 and 50. The loop ends at i = 3 because 300 is not below 250. With no items,
            // the pipes never run and zero time is reported.
            for (int i = 0; i * batchSize < queueItems.Count; i++)
            {

                // Checked before each page, so a stop leaves the remaining pages unprocessed.
                if (context.ShouldStop())
                {
                    break;
                }

                var queueItemsSubset = queueItems.Skip(i * batchSize).Take(batchSize).ToList();
                // Duplicate references load once, so QueueItems can hold more items than there are
                // Entries.
                var contentLinks = queueItemsSubset
                    .GroupBy(x => x.ItemReference)
                    .Select(x => x.Key)
                    .ToList();

                // Content that is not of type T is dropped, so Entries may be shorter than the
                // page.
                var entries = _contentRepository.GetItems(contentLinks, context.Language).OfType<T>().ToList();

                command.QueueItems = queueItemsSubset;
                command.Entries = entries.Select(x => new ContentToIndex<T, LorlatixProductItem>(x)).ToList();
                // The first interval includes the repository fetch; later intervals cover only
                // loading.
                sw.Stop();
                timeTicks += sw.ElapsedTicks;

                foreach (var pipe in _pipeline.OrderBy(x => x.Order))
                {
                    pipe.Execute(command);
                }

                // Restarted after the pipes, so pipe time is excluded from the read total.
                sw.Restart();
            }

            ReadProductsReport.Message += StatusFormatter.FormatTicks(timeTicks);
        }
    }
}
