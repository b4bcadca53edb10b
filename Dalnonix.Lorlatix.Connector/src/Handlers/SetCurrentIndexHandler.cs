/*
 * Makes the index named in the context the current one through the index client, then writes that
 * name to the report. Placed after index creation, it switches the live index to the new one, and
 * a later previous-index deletion then compares against that index.
 */
using System;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Connector.Configuration;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Handlers
{
    public class SetCurrentIndexHandler : IndexingHandlerBase
    {
        private readonly IndexClient _client;

        public override string Name
        {
            get
            {
                return "Set Current Index";
            }
        }

        public SetCurrentIndexHandler(IndexClient client)
        {
            _client = client;
        }
        public override void Execute(IIndexingContext context)
        {
            _client.SetCurrentIndex(new LorlatixBaseRequest()
            {
                IndexName = context.IndexName
            }, context.Settings);
            context.AddDetailsToReport("Current index is: " + context.IndexName);

        }
    }
}
