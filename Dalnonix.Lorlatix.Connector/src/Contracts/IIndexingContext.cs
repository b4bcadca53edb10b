/*
 * Declares the mutable state one chain run passes between its handlers and pipes: target index,
 * settings, catalog, language, timing, stop check and reports.
 */
using System;
using System.Globalization;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Jobs;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// State shared by the handlers and pipes of one chain run.
    /// </summary>
    public interface IIndexingContext
    {
        string IndexName { get; set; }
        LorlatixSettings Settings { get; set; }
        IndexingProgressWatcher ProgressWatcher { get; set; }
        IndexingReport FullReport { get; }
        IndexingReport CurrentHandlerReport { get; set; }
        /// <summary>
        /// Pipes call it to learn whether the run should stop; as a delegate it gives the state at
        /// the moment of the call.
        /// </summary>
        Func<bool> ShouldStop { get; set; }
        CatalogContent Catalog { get; set; }
        CultureInfo Language { get; set; }
        DateTime StartTime { get; set; }

        void AddDetailsToReport(string message);
        void AddDetailsToReport(IndexingReport report);
    }
}
