/*
 * Asks the hierarchy client to rebuild the hierarchy of the index named in the context. An earlier
 * handler must have set context.IndexName, for example by creating a new index or reading the
 * current one.
 */
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Connector.Configuration;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Handlers
{
    public class HierarchyRebuildHandler : IndexingHandlerBase
    {
        private readonly HierarchyClient _client;

        public override string Name
        {
            get
            {
                return "Hierarchy Rebuild";
            }
        }

        public HierarchyRebuildHandler(HierarchyClient client)
        {
            _client = client;
        }
        public override void Execute(IIndexingContext context)
        {
            // Records no result of its own; the base class adds only the timing entry.
            _client.HierarchyRebuild(new LorlatixBaseRequest()
            {
                IndexName = context.IndexName
            }, context.Settings);
        }
    }
}
