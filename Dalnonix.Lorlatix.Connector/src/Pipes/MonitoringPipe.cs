using System.Diagnostics;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Jobs;

namespace Dalnonix.Lorlatix.Connector.Pipes
{
    /// <summary>
    /// Decorates every registered pipe: it keeps the inner pipe's Order and Name, tells the progress
    /// watcher which pipe runs, and keeps one report line per pipe with the total time it took.
    /// </summary>
    public class MonitoringPipe<T> : IPipe<T>
    {
        private readonly IPipe<T> _pipe;

        public int Order => _pipe.Order;

        public string Name => _pipe.Name;

        private IndexingReport PipeReport { get; }

        private bool WasReportAdded { get; set; }

        private long TotalTicks { get; set; }

        public MonitoringPipe(IPipe<T> pipe)
        {
            _pipe = pipe;
            PipeReport = new IndexingReport();
        }

        public void Execute(T command)
        {
            var context = (command as IPipeCommand)?.Context;
            context?.ProgressWatcher?.UpdateMessage(Name);

            // The report entry is added once; later commands only update its time.
            if (context != null && !WasReportAdded)
            {
                WasReportAdded = true;
                context.AddDetailsToReport(PipeReport);
            }

            var watch = Stopwatch.StartNew();
            _pipe.Execute(command);
            watch.Stop();

            TotalTicks += watch.ElapsedTicks;
            PipeReport.Message = "`" + Name + "` took " + StatusFormatter.FormatTicks(TotalTicks);
        }
    }
}
