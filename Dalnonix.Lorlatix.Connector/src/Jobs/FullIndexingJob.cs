/*
 * Runs one full-indexing chain for each configured engine language and returns the combined status
 * text. For each language it resolves an IFullIndexingChain and fills its context with the
 * culture, that culture's settings and a start time shared by the whole run. It then appends a
 * start marker, the chain's result and an end marker to one StringBuilder. Stop only sets
 * HasStopped, which the chain can poll and which the loop checks after each language. ClearItems
 * runs only when every language has finished.
 */
using EPiServer.Logging;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using System;
using System.Globalization;
using System.Text;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Contracts;
using StructureMap;
using Dalnonix.Lorlatix.Connector.Core;
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Connector.Jobs
{
    [ScheduledPlugIn(GUID = "8AB5FAB7-AC7C-4993-9C3E-D72A375A8CB0", DisplayName = "[Lorlatix] Full Indexing Job", Description = "Iterates through the available content (cms and/or catalog content) and sends the data into Lorlatix", SortIndex = -100)]
    public class FullIndexingJob : ScheduledJobBase
    {
        private readonly IContainer _container;
        private readonly ILorlatixSettingsProvider _settingsProvider;
        private readonly ILogger _logger = LogManager.GetLogger();
        private readonly QueueItemRepository _queueItemRepository;

        private bool HasStopped { get; set; }

        public FullIndexingJob(IContainer container, ILorlatixSettingsProvider settingsProvider, QueueItemRepository queueItemRepository)
        {
            _container = container;
            _settingsProvider = settingsProvider;
            _queueItemRepository = queueItemRepository;

            IsStoppable = true;
        }
        
        public override string Execute()
        {
            var sb = new StringBuilder();
            List<string> allLanguages = _settingsProvider.GetAllEngineLanguages();
            // Taken once before the loop, so every language's context and the final ClearItems
            // call use the same instant.
            var startTime = DateTime.UtcNow;

            foreach (var language in allLanguages)
            {
                var chain = _container.GetInstance<IFullIndexingChain>();
                var culture = new CultureInfo(language);
                chain.Context.Language = culture;
                chain.Context.Settings = _settingsProvider.GetSettings(culture);
                chain.Context.StartTime = startTime;

                sb.Append(StatusFormatter.FormatLanguageIndexingStart(culture));

                // OnStatusChanged lets the chain push progress messages to the scheduler while it
                // runs, and the lambda lets it read HasStopped mid-run, since Stop sets nothing
                // else.
                var result = chain.ExecuteChain(OnStatusChanged, () => HasStopped);

                sb.Append(result);

                sb.Append(StatusFormatter.FormatLanguageIndexingEnd(culture));

                // A stop is noticed here only after the current language's chain returns; the
                // remaining languages are skipped and the partial report is logged and returned.
                if (HasStopped)
                {
                    var report = sb.ToString();
                    _logger.Information(report);
                    return report;
                }
            }

            // Reached only on an unstopped run, so a stopped job leaves the queue untouched for a
            // later run.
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
