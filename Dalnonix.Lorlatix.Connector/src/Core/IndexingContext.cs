/*
 * Holds the state shared by all handlers in one indexing run: settings, the stop check, the
 * progress watcher and the reports. Details go into CurrentHandlerReport, which must be set before
 * either AddDetailsToReport overload is called; its Details list is created on first use.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Jobs;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dalnonix.Lorlatix.Connector.Core
{
    public class IndexingContext : IIndexingContext
    {
        public string IndexName { get; set; }
        public LorlatixSettings Settings { get; set; }
        public IndexingProgressWatcher ProgressWatcher { get; set; }
        public IndexingReport FullReport { get; }
        public IndexingReport CurrentHandlerReport { get; set; }
        public Func<bool> ShouldStop { get; set; }

        /// <summary>
        /// Explicit interface implementations: these three can be reached only through an
        /// IIndexingContext reference, not through IndexingContext itself.
        /// </summary>
        CatalogContent IIndexingContext.Catalog { get; set; }
        CultureInfo IIndexingContext.Language { get; set; }
        DateTime IIndexingContext.StartTime { get; set; }

        public IndexingContext()
        {
            // FullReport is created once here and cannot be replaced afterwards.
            FullReport = new IndexingReport("Indexing complete:");
        }

        public void AddDetailsToReport(string message)
        {
            if (CurrentHandlerReport.Details == null)
            {
                CurrentHandlerReport.Details = new List<IndexingReport>();
            }

            CurrentHandlerReport.Details.Add(new IndexingReport(message));
        }

        public void AddDetailsToReport(IndexingReport report)
        {
            if (CurrentHandlerReport.Details == null)
            {
                CurrentHandlerReport.Details = new List<IndexingReport>();
            }

            CurrentHandlerReport.Details.Add(report);
        }
    }
}
