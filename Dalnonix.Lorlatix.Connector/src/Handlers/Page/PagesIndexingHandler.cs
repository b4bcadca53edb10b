/*
 * Full page indexing for page type T. LoadContent lazily yields every non-deleted page of the
 * matching content type, and Execute collects these pages into batches of ContentReadPageSize.
 * ProcessBatch places each batch on one reused command as Entries and runs every pipe in ascending
 * Order. Because loading is lazy, content reads happen while Execute enumerates. The shared
 * stopwatch is paused only during pipe work, so the reported time covers reading and batching.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes;
using Dalnonix.Lorlatix.Connector.Pipes.Page.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using EPiServer;

namespace Dalnonix.Lorlatix.Connector.Handlers.Page
{
    public class PagesIndexingHandler<T> : IndexingHandlerBase
        where T : PageData
    {
        private readonly IEnumerable<IPipe<PageIndexingCommand<T>>> _pipeline;
        private readonly IContentTypeRepository _contentTypeRepository;
        private readonly IContentModelUsage _contentModelUsage;
        private readonly IContentLoader _contentLoader;
        public override string Name => "Pages Indexing";
        private IndexingReport ReadPagesReport { get; }

        public PagesIndexingHandler(IEnumerable<IPipe<PageIndexingCommand<T>>> pipeline,
             IContentTypeRepository contentTypeRepository,
             IContentModelUsage contentModelUsage,
             IContentLoader contentLoader)
        {
            if (!pipeline.Any())
            {
                throw new ArgumentException($"No pipes have been registered for '{typeof(T)}' indexing", nameof(pipeline));
            }

            _pipeline = pipeline;
            _contentTypeRepository = contentTypeRepository;
            _contentModelUsage = contentModelUsage;
            _contentLoader = contentLoader;
            ReadPagesReport = new IndexingReport($"`Read Pages {typeof(T).Name}` took ");
        }

        public override void Execute(IIndexingContext context)
        {
            long timeTicks = 0;
            var watch = new Stopwatch();
            var command = new PageIndexingCommand<T>(context);
            command.Context.AddDetailsToReport(ReadPagesReport);
            watch.Start();

            var processedPages = 0;
            var entriesToProcess = new List<T>();
            var readPageSize = command.Context.Settings.ContentReadPageSize;
            // ShouldStop is checked before each page is added. After a stop, the pages already
            // collected are still sent through the pipes below.
            foreach (var page in LoadContent(context.Language, readPageSize))
            {
                if (context.ShouldStop.Invoke())
                {
                    break;
                }

                entriesToProcess.Add(page);

                if (entriesToProcess.Count == readPageSize)
                {
                    timeTicks = ProcessBatch(command, entriesToProcess, watch, timeTicks);
                    entriesToProcess = new List<T>();
                    // The progress count advances by whole batches only. With a size of 100 and
                    // 250 pages, it reports 100 and then 200. The last 50 pages are processed
                    // after the loop without a progress update.
                    processedPages += readPageSize;
                    context.ProgressWatcher.UpdateMessage($"{Name} - processed entries: {processedPages}");
                    watch.Restart();
                }
            }

            if (entriesToProcess.Any())
            {
                timeTicks = ProcessBatch(command, entriesToProcess, watch, timeTicks);
            }

            ReadPagesReport.Message += StatusFormatter.FormatTicks(timeTicks);
        }

        /// <summary>
        /// Stops the watch and adds its elapsed ticks before the pipes run, then returns the new
        /// total. The caller restarts the watch, and it is left stopped after the final batch.
        /// </summary>
        private long ProcessBatch(PageIndexingCommand<T> command, List<T> entriesToProcess, Stopwatch watch, long timeTicks)
        {
            command.Entries = entriesToProcess.Select(x => new ContentToIndex<T, Client.Models.LorlatixContentItem>(x)).ToList();
            watch.Stop();
            timeTicks += watch.ElapsedTicks;
            foreach (var action in _pipeline.OrderBy(x => x.Order))
            {
                action.Execute(command);
            }

            return timeTicks;
        }

        private IEnumerable<T> LoadContent(CultureInfo language, int readPageSize)
        {
            // FirstOrDefault picks a single content type whose model is T, derives from T, or
            // implements T when T is an interface. If no type matches, nothing is yielded.
            var type = _contentTypeRepository.List().FirstOrDefault(p => p.ModelType != null
                    && (p.ModelType.IsSubclassOf(typeof(T))
                        || p.ModelType == typeof(T)
                        || (typeof(T).IsInterface && typeof(T).IsAssignableFrom(p.ModelType))));

            if (type == null)
            {
                yield break;
            }

            // Versions are stripped and duplicates removed, so content with several versions is
            // loaded only once.
            var references = _contentModelUsage.ListContentOfContentType(type)
                .Select(x => x.ContentLink.ToReferenceWithoutVersion()).Distinct().ToList();

            if (!references.Any())
            {
                yield break;
            }

            var start = 0;
            while (start < references.Count)
            {
                // Slices advance by readPageSize; for example, 230 references give slices starting
                // at 0, 100 and 200. Deleted items and items not of type T are filtered out, so a
                // slice can yield fewer pages than its size.
                var contentReferences = references.Skip(start).Take(readPageSize);
                var resultContent = _contentLoader.GetItems(contentReferences, language)
                    .OfType<T>().Where(x => !x.IsDeleted);
                foreach (var item in resultContent)
                {
                    yield return item;
                }

                start += readPageSize;
            }
        }
    }
}
