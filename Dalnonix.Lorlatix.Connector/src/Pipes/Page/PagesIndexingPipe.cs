/*
 * Sends transformed page items to the remote index in batches, sums the per-batch response
 * summaries and shows them in a report tree. The constructor builds one parent report with
 * succeeded, warnings and failed children. Execute registers the parent once, calls the client and
 * ProcessResponse for each batch, then rewrites the messages from the totals. Summary, ignored
 * fields and flags live on the instance, so totals grow across every Execute on the same pipe. It
 * runs at order 500, after earlier pipes have filled OutputEntry.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Logging;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Models.Responses;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Jobs;
using Dalnonix.Lorlatix.Connector.Pipes.Page.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Page
{
    public class PagesIndexingPipe<T> : IPipe<IPageIndexingCommand<T>> where T : global::EPiServer.Core.PageData
    {
        private readonly ItemClient _client;

        public int Order => 500;

        public string Name => "Create Items (Pages)";

        private const string SuccessStatus = "Success";
        private const string WarningStatus = "Warning";

        private readonly ILogger _logger = LogManager.GetLogger();
        private IndexingReport PipeReport { get; }
        private IndexingReport FailedItemsReport { get; }
        private IndexingReport WarningsItemsReport { get; }
        private IndexingReport SuccessItemsReport { get; }
        private IndexingReport IgnoredFieldsReport { get; }

        /// <summary>
        /// These flags make sure each report is attached only once, even though Execute and
        /// UpdateReportMessages run many times.
        /// </summary>
        private bool WasPipeReportAdded { get; set; }
        private bool WasIgnoredFieldsReportAdded { get; set; }

        private List<string> IgnoredFields { get; set; }
        private IndexItemsSummary ResponseSummary { get; set; }

        public PagesIndexingPipe(ItemClient client)
        {
            _client = client;
            IgnoredFields = new List<string>();
            ResponseSummary = new IndexItemsSummary();

            PipeReport = new IndexingReport("Items Total: 0");

            SuccessItemsReport = new IndexingReport("Items Succeeded: 0");
            PipeReport.Details.Add(SuccessItemsReport);

            WarningsItemsReport = new IndexingReport("Items Warnings: 0");
            PipeReport.Details.Add(WarningsItemsReport);

            FailedItemsReport = new IndexingReport("Items Failed: 0");
            PipeReport.Details.Add(FailedItemsReport);

            // This report is kept out of PipeReport until some ignored field is seen.
            IgnoredFieldsReport = new IndexingReport("Ignored Fields: ");
        }

        public void Execute(IPageIndexingCommand<T> command)
        {
            var context = command.Context;

            if (!WasPipeReportAdded)
            {
                WasPipeReportAdded = true;
                context.AddDetailsToReport(PipeReport);
            }

            var batchesCounter = 0;
            var apiLimit = context.Settings.ItemIndexingApiLimit;
            var indexingEntries = command.Entries;
            var totalCount = indexingEntries.Count;

            // With a limit of 50 and 120 entries, three requests send 50, 50 and 20 items. Zero
            // entries send nothing, but the messages are still refreshed.
            while (apiLimit * batchesCounter < totalCount)
            {
                var items = indexingEntries
                    .Skip(batchesCounter * apiLimit).Take(apiLimit)
                    .Select(x => x.OutputEntry);

                var response = _client.IndexItems(new ItemIndexRequest
                {
                    IndexName = command.Context.IndexName,
                    Items = items
                }, context.Settings);

                ProcessResponse(response, context);
                batchesCounter++;
            }

            UpdateReportMessages();
        }

        private void ProcessResponse(IndexItemsResponse response, IIndexingContext context)
        {
            // The summary is added before the status check, so batches with a Success status are
            // counted too.
            ResponseSummary += response.Summary;

            // When the batch status is Success, no items are logged and no ignored fields are
            // gathered.
            if (response.Status == SuccessStatus)
            {
                return;
            }

            // Log failed items
            var failedItems = response.Items
                .Where(x => x.Status != SuccessStatus && x.Status != WarningStatus);
            // Any status other than Success or Warning counts as a failure and is logged with the
            // item and the service message.
            foreach (var item in failedItems)
            {
                _logger.Error($"Failed to index item {item.Item} with the following message: `{item.Message}`");
            }

            // Ignored fields are collected only when the settings ask for them; the failures above
            // are logged either way.
            if (!context.Settings.ShouldPrintIgnoredFields)
            {
                return;
            }

            // Update ignored fields
            var ignoredFieldsFromItems = response.Items
                .Where(x => x.Status == WarningStatus)
                .SelectMany(x => x.IgnoredFields?.Fields.Keys ?? Enumerable.Empty<string>())
                .Distinct()
                .ToList();
            // Field names come from the IgnoredFields keys of warning items; an item without
            // IgnoredFields adds nothing.
            IgnoredFields.AddRange(ignoredFieldsFromItems);

            // Fields ignored on child items of warning items go into the same flat list, so the
            // report does not tell top-level and child fields apart.
            var ignoredFieldsFromChildItems = response.Items
                .Where(x => x.Status == WarningStatus)
                .SelectMany(x => x.IgnoredChildItems.SelectMany(y => y.Fields.Keys))
                .Distinct()
                .ToList();
            IgnoredFields.AddRange(ignoredFieldsFromChildItems);

            // Removes duplicates across both sources and earlier batches; for example, a field
            // ignored in two batches appears once.
            IgnoredFields = IgnoredFields.Distinct().ToList();
        }

        private void UpdateReportMessages()
        {
            PipeReport.Message = $"Items Total: {ResponseSummary.Total}";
            SuccessItemsReport.Message = $"Items Succeeded: {ResponseSummary.Succeeded}";
            WarningsItemsReport.Message = $"Items Warnings: {ResponseSummary.Warnings}";
            FailedItemsReport.Message = $"Items Failed: {ResponseSummary.Failed}";

            // With no ignored fields the sub-report stays detached, so no empty "Ignored Fields:"
            // line appears.
            if (!IgnoredFields.Any())
            {
                return;
            }

            if (!WasIgnoredFieldsReportAdded)
            {
                PipeReport.Details.Add(IgnoredFieldsReport);
                WasIgnoredFieldsReportAdded = true;
            }

            // The details are rebuilt from the whole list each time, with one child report per
            // field name.
            IgnoredFieldsReport.Details = IgnoredFields
                .Select(x => new IndexingReport(x))
                .ToList();
        }
    }
}
