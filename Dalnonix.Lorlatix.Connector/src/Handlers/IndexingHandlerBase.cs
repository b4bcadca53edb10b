/*
 * Base of a chain of handlers. Handle shows the step name in the progress watcher, gives the
 * context a fresh report, times Execute and records that time in the full report. It then passes
 * the same context to NextHandler unless a stop was requested. If Execute throws, the timing entry
 * is not added and no later handler runs.
 */
using System.Diagnostics;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Jobs;

namespace Dalnonix.Lorlatix.Connector.Handlers
{
    public abstract class IndexingHandlerBase : IIndexingHandler
    {
        /// <summary>
        /// Defaults to a no-op handler, so the last link ends the chain without a null check.
        /// </summary>
        public IIndexingHandler NextHandler { get; set; } = new NullIndexingHandler();

        public virtual void Handle(IIndexingContext context)
        {
            context.ProgressWatcher.UpdateMessage(Name);

            var report = new IndexingReport();
            context.CurrentHandlerReport = report;

            var sw = new Stopwatch();
            sw.Start();
            Execute(context);
            sw.Stop();
            report.Message = "Executing `" + Name + "` took " + StatusFormatter.FormatTicks(sw.ElapsedTicks);
            context.FullReport.Details.Add(report);

            if (!context.ShouldStop())
            {
                NextHandler.Handle(context);
            }
            else
            {
                // Remaining handlers are skipped, and only this stop entry records why.
                context.FullReport.Details.Add(new IndexingReport("Job stopped."));
            }
        }
        public abstract string Name { get; }

        public abstract void Execute(IIndexingContext context);
    }
}
