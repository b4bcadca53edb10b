/*
 * Reports progress from a background task. Every 1800 ms it passes the latest message, if it is
 * not blank, to the callback until stopped. The same message is sent again on every tick until
 * UpdateMessage replaces it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Lorlatix.Connector.Core
{
    public class IndexingProgressWatcher
    {
        private const int ReportInterval = 1800;

        private Action<string> Action { get; }

        private Task WatcherTask { get; set; }
        private string LastMessageReceived { get; set; }
        private bool ShouldRun { get; set; } = true;

        public IndexingProgressWatcher(Action<string> action)
        {
            Action = action;
        }

        public void UpdateMessage(string message)
        {
            LastMessageReceived = message;
        }

        public void StartProgressMonitoring()
        {
            ShouldRun = true;
            WatcherTask = Task.Run(Run);
        }

        /// <summary>
        /// ShouldRun is checked only after each sleep, so Wait can block for up to one interval
        /// before the task ends.
        /// </summary>
        public void StopProgressMonitoring()
        {
            ShouldRun = false;
            if (WatcherTask != null)
            {
                WatcherTask.Wait();
                WatcherTask.Dispose();
            }
        }

        private void Run()
        {
            do
            {
                if (!string.IsNullOrWhiteSpace(LastMessageReceived))
                {
                    Action.Invoke(LastMessageReceived);
                }

                Thread.Sleep(ReportInterval);
            } while (ShouldRun);
        }
    }

}
