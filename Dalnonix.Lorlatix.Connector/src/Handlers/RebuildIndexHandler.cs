/*
 * Asks the index client to rebuild the index named in the context. An earlier handler must have
 * set context.IndexName, and nothing beyond the base timing entry is reported.
 */
using System;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Connector.Configuration;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Handlers
{
    public class RebuildIndexHandler : IndexingHandlerBase
    {
        private readonly IndexClient _client;

        public override string Name
        {
            get
            {
                return "Rebuild Index";
            }
        }

        public RebuildIndexHandler(IndexClient client)
        {
            _client = client;
        }
        public override void Execute(IIndexingContext context)
        {
            _client.RebuildIndex(new LorlatixBaseRequest
            {
                IndexName = context.IndexName
            }, context.Settings);
        }
    }
}
