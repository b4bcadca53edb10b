/*
 * Looks up the index the service reports as current and stores its name in the context as
 * IndexName, so later handlers in the chain work on the existing live index. The name is also
 * written to the report.
 */
using System;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Connector.Configuration;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Handlers
{
    public class GetCurrentIndexHandler : IndexingHandlerBase
    {
        private readonly IndexClient _client;

        public override string Name
        {
            get
            {
                return "Get Current Index";
            }
        }

        public GetCurrentIndexHandler(IndexClient client)
        {
            _client = client;
        }
        public override void Execute(IIndexingContext context)
        {
            var index = _client.GetCurrentIndex(context.Settings);
            // Overwrites any name set earlier in the chain.
            context.IndexName = index;
            context.AddDetailsToReport("Current index is: " + context.IndexName);
        }
    }
}
