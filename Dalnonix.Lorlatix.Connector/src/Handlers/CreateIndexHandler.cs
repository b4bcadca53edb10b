/*
 * Creates a new remote index through the index client, passing the configured index suffix, and
 * stores the returned name in the shared context. Handlers later in the chain that read
 * context.IndexName then act on this new index.
 */
using System;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Connector.Configuration;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Handlers
{
    public class CreateIndexHandler : IndexingHandlerBase
    {
        private readonly IndexClient _client;

        public override string Name
        {
            get
            {
                return "Create Index";
            }
        }

        public CreateIndexHandler(IndexClient client)
        {
            _client = client;
        }
        public override void Execute(IIndexingContext context)
        {
            var newIndex = _client.CreateIndex(new CreateIndexRequest()
            {
                Suffix = context.Settings.IndexSuffix
            }, context.Settings);
            // Replaces any name set earlier, so only handlers that run after this one see the new
            // index.
            context.IndexName = newIndex;
        }
    }
}
