/*
 * Base for full entry indexing. It walks every catalog from the catalog service and reads all
 * entries of type T beneath each one recursively. Every full page of ContentReadPageSize entries,
 * and the last partial page of each catalog, goes through each pipe in ascending Order. One
 * command is reused across pages and catalogs. A single stopwatch times only reading: ProcessBatch
 * stops it before the pipes run and callers restart it, and the summed ticks are appended to
 * ReadProductsReport.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes;
using Dalnonix.Lorlatix.Connector.Pipes.Product;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Product
{
    public abstract class EntriesIndexingHandler<T> : IndexingHandlerBase where T : EntryContentBase
    {
        private readonly IEnumerable<IPipe<EntryIndexingCommand<T>>> _pipeline;
        private readonly CatalogService _catalogService;
        /// <summary>
        /// Must be assigned by the subclass constructor; Execute attaches it and appends the read
        /// time.
        /// </summary>
        protected IndexingReport ReadProductsReport { get; set; }

        protected EntriesIndexingHandler(IEnumerable<IPipe<EntryIndexingCommand<T>>> pipeline, CatalogService catalogService)
        {
            // Fails at construction when no pipes are registered for T.
            if (!pipeline.Any())
            {
                throw new ArgumentException(string.Format("No pipes have been registered for '{0}' indexing", typeof(T)), nameof(pipeline));
            }

            _pipeline = pipeline;
            _catalogService = catalogService;
        }

        public override void Execute(IIndexingContext context)
        {
            long timeTicks = 0L;
            var watch = new Stopwatch();
            var command = new EntryIndexingCommand<T>(context);
            command.Context.AddDetailsToReport(ReadProductsReport);
            // Started once; ProcessBatch stops it and ProcessCatalog restarts it around each pipe
            // run.
            watch.Start();

            foreach (var catalog in _catalogService.GetCatalogs())
            {
                // Stop is checked per catalog here and per entry in ProcessCatalog.
                if (context.ShouldStop())
                {
                    break;
                }
                // ProcessCatalog reads the root link of the walk from context.Catalog, so it must
                // be set first.
                context.Catalog = catalog;
                timeTicks += ProcessCatalog(context, command, watch);
            }

            ReadProductsReport.Message += StatusFormatter.FormatTicks(timeTicks);
        }

        private long ProcessCatalog(IIndexingContext context, EntryIndexingCommand<T> command, Stopwatch watch)
        {
            long timeTicks = 0L;
            var processed = 0;
            List<T> entriesToProcess = new List<T>();
            int batchSize = command.Context.Settings.ContentReadPageSize;

            // Entries are streamed, and a page is sent as soon as it reaches batchSize.
            foreach (T entry in _catalogService.GetCatalogContentRecursive<T>(context.Catalog.ContentLink, context.Language, batchSize, true))
            {
                // The entries collected so far on this page are not sent to the pipes.
                if (context.ShouldStop())
                {
                    return timeTicks;
                }
                entriesToProcess.Add(entry);
                // Example: batchSize 100 and 250 entries give pages of 100 and 100 here, then 50
                // after the loop. The progress message shows 100 and then 200; the final 50 are
                // not counted in it.
                if (entriesToProcess.Count == batchSize)
                {
                    timeTicks = ProcessBatch(command, entriesToProcess, watch, timeTicks);
                    entriesToProcess = new List<T>();
                    processed += batchSize;
                    context.ProgressWatcher.UpdateMessage($"{Name} - processed entries: {processed}");
                    // Restarted so the next page's reading is timed without the pipe time.
                    watch.Restart();
                }
            }

            if (entriesToProcess.Any())
            {
                // Sends the last partial page; if no entries were found, the pipes are not run at
                // all. The watch is restarted so the next catalog's reading is timed afresh.
                timeTicks = ProcessBatch(command, entriesToProcess, watch, timeTicks);
                watch.Restart();
            }

            return timeTicks;
        }

        /// <summary>
        /// Adds the reading time since the last restart to the running total and then runs the
        /// pipes. The watch stays stopped, so the caller must restart it.
        /// </summary>
        private long ProcessBatch(EntryIndexingCommand<T> command, List<T> entriesToProcess, Stopwatch watch, long timeTicks)
        {
            // Replaces the previous page's entries on the shared command.
            command.Entries = entriesToProcess.Select(x => new ContentToIndex<T, LorlatixProductItem>(x)).ToList();

            watch.Stop();
            timeTicks += watch.ElapsedTicks;
            foreach (var pipe in _pipeline.OrderBy(x => x.Order))
            {
                pipe.Execute(command);
            }

            return timeTicks;
        }
    }
}
