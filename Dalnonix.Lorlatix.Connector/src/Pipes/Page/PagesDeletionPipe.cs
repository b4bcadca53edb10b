/*
 * Deletes queued pages from the remote item index in batches sized by the item API limit, and
 * keeps a running deletion count in one report. The report object is registered with the context
 * only on the first Execute; after that only its message changes, so a pipe instance reused for
 * several commands shows one growing total. QueueItems must be filled by an earlier pipe.
 */
using System.Linq;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core.Extensions;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes.Page.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Page
{
    public class PagesDeletionPipe : IPipe<PageDeletionCommand>
    {
        private readonly ItemClient _client;

        public int Order => 500;

        public string Name => "Delete Items (Pages)";

        private IndexingReport PipeReport { get; }

        /// <summary>
        /// Keeps the same report from being added twice when Execute runs more than once.
        /// </summary>
        private bool WasReportAdded { get; set; }

        private int ItemsDeletedCount { get; set; }

        public PagesDeletionPipe(ItemClient client)
        {
            _client = client;
            PipeReport = new IndexingReport("Items deleted: 0");
        }

        public void Execute(PageDeletionCommand command)
        {
            var context = command.Context;

            if (!WasReportAdded)
            {
                WasReportAdded = true;
                context.AddDetailsToReport(PipeReport);
            }

            var batchesCounter = 0;
            var apiLimit = context.Settings.ItemIndexingApiLimit;
            var totalCount = command.QueueItems.Count;

            // A limit of 50 with 120 items gives three requests of 50, 50 and 20 IDs.
            while (apiLimit * batchesCounter < totalCount)
            {
                // IDs come from the same GetLorlatixID extension that the transformer uses for
                // item IDs, so they address the indexed items.
                var ids = command.QueueItems
                    .Skip(batchesCounter * apiLimit).Take(apiLimit)
                    .Select(x => x.ItemReference.GetLorlatixID());

                _client.DeleteItems(new DeleteItemsRequest
                {
                    IndexName = command.Context.IndexName,
                    Ids = ids
                }, context.Settings);
                batchesCounter++;
            }

            // For example, commands of 30 and 20 items in turn leave "Items deleted: 50".
            ItemsDeletedCount += totalCount;
            PipeReport.Message = $"Items deleted: {ItemsDeletedCount}";
        }
    }
}
