/*
 * Last category pipe (Order 500). It sends the mapped hierarchies to the hierarchy client in
 * batches no larger than HierarchyIndexingApiLimit, then adds the total to the report.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using System.Linq;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;
using Dalnonix.Lorlatix.Client;

namespace Dalnonix.Lorlatix.Connector.Pipes.Category
{
    public class CategoriesIndexingPipe<T> : IPipe<ICategoryIndexingCommand<T>> where T : NodeContent
    {
        private readonly HierarchyClient _client;

        public int Order => 500;
        public string Name => "Create Hierarchy";

        public CategoriesIndexingPipe(HierarchyClient client)
        {
            _client = client;
        }

        public void Execute(ICategoryIndexingCommand<T> command)
        {
            int itemIter = 0;

            var ctx = command.Context;
            var apiLimit = ctx.Settings.HierarchyIndexingApiLimit;
            var entries = command.Entries;
            var entriesCount = entries.Count;

            // With a limit of 100 and 250 entries, passes 0, 1 and 2 send 100, 100 and 50 items,
            // and the loop ends once 300 ≥ 250. An empty list sends nothing and reports 0.
            while (apiLimit * itemIter < entriesCount)
            {
                // Each pass skips from the start of the list to reach its batch, using the pass
                // counter as the offset.
                var itemsSlice = entries.Skip(itemIter * apiLimit)
                    .Take(apiLimit)
                    .Select(x => x.OutputEntry);

                _client.HierarchyUpsert(new Client.Models.Requests.HierarchyIndexRequest()
                {
                    Hierarchies = itemsSlice,
                    IndexName = ctx.IndexName
                }, ctx.Settings);

                // The count is taken before itemIter++, so it shows the items sent before this
                // batch; the first batch shows 0 / 250.
                ctx.ProgressWatcher.UpdateMessage($"{Name} - processed hierarchies: {apiLimit * itemIter} / {entriesCount}");
                itemIter++;
            }

            ctx.AddDetailsToReport($"Categories indexed: {entriesCount}");
        }
    }
}
