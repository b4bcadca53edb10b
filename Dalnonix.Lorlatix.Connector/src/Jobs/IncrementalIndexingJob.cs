/*
 * Runs one incremental indexing chain for each configured engine language, unless the full
 * indexing job is running. It looks up the scheduled job whose type name matches FullIndexingJob
 * and returns early if that job is running. Otherwise it resolves an IIncrementalIndexingChain for
 * each language and gives it the culture, that culture's settings and one start time shared by all
 * languages. Each chain's result is wrapped in start and end markers and appended to a single
 * report. A stop set through Stop ends the loop after the current language, and ClearItems runs
 * only after all languages finish.
 */
using EPiServer.Logging;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using System;
using System.Linq;
using System.Globalization;
using System.Text;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Contracts;
using EPiServer.DataAbstraction;
using StructureMap;
using Dalnonix.Lorlatix.Connector.Core;
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Connector.Jobs
{
    [ScheduledPlugIn(GUID = "5B4716E8-B6E7-4948-81CC-E8EF28087CF9", DisplayName = "[Lorlatix] Incremental Indexing Job", Description = "Iterates through the latest changes for cms and/or catalog content and sends the updated data into Lorlatix", SortIndex = -99)]
    public class IncrementalIndexingJob : ScheduledJobBase
    {
        private readonly IScheduledJobRepository _scheduledJobRepository;
        private readonly ILorlatixSettingsProvider _settingsProvider;
        private readonly ILogger _logger = LogManager.GetLogger();
        private readonly IContainer _container;
        private readonly QueueItemRepository _queueItemRepository;

        private bool HasStopped { get; set; }

        public IncrementalIndexingJob(IScheduledJobRepository scheduledJobRepository, ILorlatixSettingsProvider settingsProvider, IContainer container, QueueItemRepository queueItemRepository)
        {
            _scheduledJobRepository = scheduledJobRepository;
            _settingsProvider = settingsProvider;
            _container = container;
            _queueItemRepository = queueItemRepository;

            IsStoppable = true;
        }

        public override string Execute()
        {
            // Matching is by the full type name. If no such job is registered, the result is null
            // and the incremental run proceeds.
            var fullIndexJob = _scheduledJobRepository.List().FirstOrDefault(j => j.TypeName == typeof(FullIndexingJob).FullName);
            if (fullIndexJob != null && fullIndexJob.IsRunning)
            {
                // Returns before building any report, so no chain runs, nothing is logged and the
                // queue is not cleared while a full run is active.
                return "FullIndexingJob is running.";
            }

            var sb = new StringBuilder();
            var allLanguages = _settingsProvider.GetAllEngineLanguages();
            // Captured once, so every chain's context and the final ClearItems call agree on the
            // same cut-off instant.
            var startTime = DateTime.UtcNow;

            foreach (var language in allLanguages)
            {
                var chain = _container.GetInstance<IIncrementalIndexingChain>();
                var culture = new CultureInfo(language);
                chain.Context.Language = culture;
                chain.Context.Settings = _settingsProvider.GetSettings(culture);
                chain.Context.StartTime = startTime;

                sb.Append(StatusFormatter.FormatLanguageIndexingStart(culture));

                // The lambda lets the chain poll HasStopped while it runs; OnStatusChanged
                // forwards its progress messages to the scheduler.
                var result = chain.ExecuteChain(OnStatusChanged, () => HasStopped);

                sb.Append(result);

                sb.Append(StatusFormatter.FormatLanguageIndexingEnd(culture));

                // Checked only after a language's chain returns, so the current language finishes
                // before the partial report is logged and returned.
                if (HasStopped)
                {
                    var report = sb.ToString();
                    _logger.Information(report);
                    return report;
                }
            }

            // Skipped on a stopped run, so queued items remain for the next run.
            _queueItemRepository.ClearItems(in startTime);
            var finalReport = sb.ToString();
            _logger.Information(finalReport);
            return finalReport;
        }

        public override void Stop()
        {
            HasStopped = true;
        }
    }
}
