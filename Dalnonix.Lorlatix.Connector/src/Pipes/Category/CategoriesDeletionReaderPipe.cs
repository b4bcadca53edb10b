/*
 * Loads the queue items recorded for hierarchy deletions, passing the context's start time, and
 * stores them on the command so the deletion pipe (order 500) can send them in batches; it runs
 * first, at order 100.
 */
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category
{
    public class CategoriesDeletionReaderPipe : IPipe<CategoryDeletionCommand>
    {
        private readonly QueueItemRepository _queueItemRepository;
        public int Order => 100;
        public string Name => "Read Categories";

        public CategoriesDeletionReaderPipe(QueueItemRepository queueItemRepository)
        {
            _queueItemRepository = queueItemRepository;
        }

        public void Execute(CategoryDeletionCommand command)
        {
            var queueItems = _queueItemRepository.GetQueueItems("hierarchy", "delete", command.Context.StartTime);

            command.QueueItems = queueItems;
        }
    }
}
