/*
 * Removes at most one older index per run. It lists all indexes and, when there is more than one,
 * looks up the current index. It then deletes the first listed index that is not current and whose
 * name ends with the configured suffix, writing its name to the report.
 */
using System;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Connector.Configuration;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Handlers
{
    public class DeletePreviousIndexHandler : IndexingHandlerBase
    {
        private readonly IndexClient _client;

        public override string Name
        {
            get
            {
                return "Delete Previous Index";
            }
        }

        public DeletePreviousIndexHandler(IndexClient client)
        {
            _client = client;
        }
        public override void Execute(IIndexingContext context)
        {
            var indexes = _client.GetAllIndexes(context.Settings);

            // With one index or none there is nothing older to remove, so the current-index lookup
            // is skipped.
            if (indexes.Count > 1)
            {
                var currentIndex = _client.GetCurrentIndex(context.Settings);

                foreach (var index in indexes)
                {
                    // Case-insensitive comparison, so the live index is skipped even if the listed
                    // name differs from it only in letter case.
                    if (!currentIndex.Equals(index, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only indexes carrying this configuration's suffix are candidates; this
                        // check is case-sensitive.
                        if (index.EndsWith(context.Settings.IndexSuffix))
                        {
                            _client.DeleteIndex(new LorlatixBaseRequest
                            {
                                IndexName = index
                            }, context.Settings);

                            context.AddDetailsToReport("Index deleted: " + index);
                            // For example, with current index A and older indexes B and C, only
                            // whichever of B or C is listed first is deleted.
                            break;
                        }
                    }
                }
            }
        }

    }
}
