/*
 * Reads the queued hierarchy index requests for the run's start time and turns them into content
 * entries for the later pipes. The raw queue items stay on the command. Entries gets one
 * ContentToIndex for each distinct content reference that loads as T. References that are missing
 * or of another type are skipped without notice.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category
{
    public class CategoriesIncrementalReaderPipe<T> : IPipe<CategoryIncrementalIndexingCommand<T>> where T : NodeContent
    {
        private readonly IContentRepository _contentRepository;
        private readonly QueueItemRepository _queueItemRepository;

        public int Order => 100;
        public string Name => "Read Categories";

        public CategoriesIncrementalReaderPipe(IContentRepository contentRepository, QueueItemRepository queueItemRepository)
        {
            _contentRepository = contentRepository;
            _queueItemRepository = queueItemRepository;
        }

        public void Execute(CategoryIncrementalIndexingCommand<T> command)
        {
            var queueItems = _queueItemRepository.GetQueueItems("hierarchy", "index", command.Context.StartTime);
            command.QueueItems = queueItems;
            // The queue count is only an upper bound, since duplicates and failed loads make the
            // list shorter.
            command.Entries = new List<ContentToIndex<T, Hierarchy>>(queueItems.Count);
            // Grouping by reference removes duplicates, so an item queued twice is loaded and
            // indexed once.
            var contentReferences = queueItems
                .GroupBy(x => x.ItemReference)
                .Select(x => x.Key)
                .ToList();

            foreach (var reference in contentReferences)
            {
                if (_contentRepository.TryGet<T>(reference, out var node))
                {
                    command.Entries.Add(new ContentToIndex<T, Hierarchy>(node));
                }
            }
        }
    }
}
