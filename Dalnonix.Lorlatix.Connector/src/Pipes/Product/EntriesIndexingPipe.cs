/*
 * Sends already transformed catalog entries to the item indexing API in chunks and keeps running
 * totals for the job report. Execute slices command.Entries into requests of at most
 * ItemIndexingApiLimit items and passes each response to ProcessResponse. ProcessResponse adds to
 * a shared summary, logs failed items and, if the settings ask for it, collects ignored field
 * names. UpdateReportMessages then rewrites the report messages from these totals. The report
 * tree, summary and ignored-field list live on the pipe instance, so they keep accumulating across
 * Execute calls on the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Logging;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Models.Responses;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    /// <summary>
    /// Sends entries to hawk.
    /// </summary>
    public class EntriesIndexingPipe<T> : IPipe<IEntryIndexingCommand<T>> where T : EntryContentBase
    {
        public int Order => 600;
        public string Name => "Create Items (Entries)";

        private readonly ILogger _logger = LogManager.GetLogger();
        private readonly ItemClient _client;

        /// <summary>
        /// Response and item statuses are compared to these with case-sensitive equality, and any
        /// item status other than these two is logged as a failure.
        /// </summary>
        private const string SuccessStatus = "Success";
        private const string WarningStatus = "Warning";

        /// <summary>
        /// Root of the report tree: the succeeded, warnings and failed reports are its children,
        /// and the ignored-fields report is attached later, only once a field name has been
        /// collected.
        /// </summary>
        private IndexingReport PipeReport { get; }

        private IndexingReport FailedItemsReport { get; }

        private IndexingReport WarningsItemsReport { get; }
        private IndexingReport SuccessItemsReport { get; }
        private IndexingReport IgnoredFieldsReport { get; }

        /// <summary>
        /// Ensures PipeReport is handed to the context only once per pipe instance, even if Execute
        /// runs several times.
        /// </summary>
        private bool WasPipeReportAdded { get; set; }

        private bool WasIgnoredFieldsReportAdded { get; set; }

        /// <summary>
        /// Holds distinct ignored field names from every response this instance has processed.
        /// </summary>
        private List<string> IgnoredFields { get; set; }

        /// <summary>
        /// Starts empty and grows with each response summary; it is never reset, so the report
        /// shows totals over all calls.
        /// </summary>
        private IndexItemsSummary ResponseSummary { get; set; } = new IndexItemsSummary();

        public EntriesIndexingPipe(ItemClient client)
        {
            _client = client;
            IgnoredFields = new List<string>();

            PipeReport = new IndexingReport("Items Total: 0");

            SuccessItemsReport = new IndexingReport("Items Succeeded: 0");
            PipeReport.Details.Add(SuccessItemsReport);

            WarningsItemsReport = new IndexingReport("Items Warnings: 0");
            PipeReport.Details.Add(WarningsItemsReport);

            FailedItemsReport = new IndexingReport("Items Failed: 0");
            PipeReport.Details.Add(FailedItemsReport);

            // This report is not attached here; UpdateReportMessages adds it only when ignored
            // fields exist.
            IgnoredFieldsReport = new IndexingReport("Ignored Fields: ");
        }

        public void Execute(IEntryIndexingCommand<T> command)
        {
            IIndexingContext context = command.Context;
            if (!WasPipeReportAdded)
            {
                WasPipeReportAdded = true;
                context.AddDetailsToReport(PipeReport);
            }

            int skipper = 0;
            int chunkSize = context.Settings.ItemIndexingApiLimit;
            List<ContentToIndex<T, LorlatixProductItem>> entries = command.Entries;
            int total = entries.Count;

            // With 250 entries and a limit of 100, skipper 0, 1 and 2 send entries 0–99, 100–199
            // and 200–249; at skipper 3, 300 ≥ 250 ends the loop. An empty list sends no request
            // at all.
            while (chunkSize * skipper < total)
            {
                IEnumerable<LorlatixProductItem> entriesToSend = entries
                    .Skip(skipper * chunkSize)
                    .Take(chunkSize)
                    .Select(x => x.OutputEntry);
                IndexItemsResponse response = _client.IndexItems(
                    new ItemIndexRequest
                    {
                        IndexName = command.Context.IndexName,
                        Items = entriesToSend
                    },
                    context.Settings);

                // Called for every chunk, so the summary and ignored fields include every request.
                ProcessResponse(response, context);
                skipper++;
            }

            // Runs once after all chunks, even when no request was sent.
            UpdateReportMessages();
        }

        private void ProcessResponse(IndexItemsResponse response, IIndexingContext context)
        {
            // The summary is added before the status check, so fully successful chunks still count
            // toward the totals.
            ResponseSummary += response.Summary;
            // A Success status skips the error logging and the ignored-field collection.
            if (response.Status == SuccessStatus)
            {
                return;
            }

            IEnumerable<ItemResponse> failedItems = response.Items
                .Where(x => x.Status != SuccessStatus && x.Status != WarningStatus);
            foreach (ItemResponse failedItem in failedItems)
            {
                _logger.Error($"Failed to index item {failedItem.Item} with the following message: `{failedItem.Message}`");
            }

            if (!context.Settings.ShouldPrintIgnoredFields)
            {
                return;
            }

            // Only items with Warning status are checked; a missing IgnoredFields becomes an empty
            // sequence.
            List<string> ignoredFields = response.Items
                .Where(x => x.Status == WarningStatus)
                .SelectMany(x => x.IgnoredFields?.Fields.Keys ?? Enumerable.Empty<string>())
                .Distinct()
                .ToList();
            IgnoredFields.AddRange(ignoredFields);

            // Field names from ignored child items go into the same list as top-level field names.
            List<string> ignoreFieldsFromChildItems = response.Items
                .Where(x => x.Status == WarningStatus)
                .SelectMany(x => x.IgnoredChildItems.SelectMany(y => y.Fields.Keys))
                .Distinct()
                .ToList();
            IgnoredFields.AddRange(ignoreFieldsFromChildItems);

            // Merging across chunks can bring duplicates back, so the whole list is deduplicated
            // again.
            IgnoredFields = IgnoredFields.Distinct().ToList();
        }

        private void UpdateReportMessages()
        {
            // The messages are overwritten with the cumulative counts, replacing the zeros set in
            // the constructor.
            PipeReport.Message = $"Items Total: {ResponseSummary.Total}";
            SuccessItemsReport.Message = $"Items Succeeded: {ResponseSummary.Succeeded}";
            WarningsItemsReport.Message = $"Items Warnings: {ResponseSummary.Warnings}";
            FailedItemsReport.Message = $"Items Failed: {ResponseSummary.Failed}";

            if (IgnoredFields.Any())
            {
                if (!WasIgnoredFieldsReportAdded)
                {
                    PipeReport.Details.Add(IgnoredFieldsReport);
                    WasIgnoredFieldsReportAdded = true;
                }

                // Replaces the children on every update, with one report per distinct ignored
                // field name.
                IgnoredFieldsReport.Details = IgnoredFields
                    .Select(x => new IndexingReport(x))
                    .ToList();
            }
        }
    }
}
