/*
 * Deletes queued categories from the remote hierarchy index in batches sized by the hierarchy API
 * limit, then adds the total to the run report. It runs at order 500, after the reader pipe (order
 * 100) has filled the command's QueueItems, which must be set before Execute runs.
 */
using System.Linq;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category
{
    public class CategoriesDeletionPipe : IPipe<CategoryDeletionCommand>
    {
        private readonly HierarchyClient _client;

        public int Order => 500;

        public string Name => "Delete Hierarchy";

        public CategoriesDeletionPipe(HierarchyClient client)
        {
            _client = client;
        }

        public void Execute(CategoryDeletionCommand command)
        {
            var batchesCounter = 0;
            var context = command.Context;
            var apiLimit = context.Settings.HierarchyIndexingApiLimit;
            var totalCount = command.QueueItems.Count;

            // With a limit of 100 and 250 items, batches 0, 1 and 2 send 100, 100 and 50 IDs; an
            // empty queue sends nothing. The limit must be positive for the loop to advance.
            while (apiLimit * batchesCounter < totalCount)
            {
                var ids = command.QueueItems
                    .Skip(batchesCounter * apiLimit).Take(apiLimit)
                    .Select(x => x.ItemReference.ID.ToString());

                _client.HierarchyDelete(new HierarchyDeleteRequest
                    {
                        Ids = ids,
                        IndexName = context.IndexName
                    }, context.Settings);

                batchesCounter++;
            }

            // This is the number of queued items, duplicates included, not a count confirmed by
            // the service.
            context.AddDetailsToReport($"Categories deleted: {totalCount}");
        }
    }
}
