/*
 * Fetches sitemap files for each configured engine language through ISitemapFetchService and
 * builds an HTML status text from <br>-separated lines. Each language is handled inside its own
 * try block, so an exception for one language is logged and reported while the loop goes on to the
 * next. Successful results are formatted by FormatLanguageResponse, which adds the download count
 * and any reported errors. The response always begins with "Job done." because that line is
 * written before any language is tried.
 */
using EPiServer.Logging;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using System;
using System.Linq;
using System.Text;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;

namespace Dalnonix.Lorlatix.Connector.Jobs
{
    [ScheduledPlugIn(GUID = "F1FA145D-882A-45AE-B3E3-619BC5AB4640", DisplayName = "[Lorlatix] Sitemap Fetch Job",
                     Description = "Fetches the Sitemap XML files generated in the Lorlatix dashboard. The files can be found in the CMS interface > Edit > Media (right-pane menu) > Lorlatix > Sitemap folder. A sub-folder is present there for every configured language/engine.",
                     SortIndex = -97)]
    public class SitemapFetchJob : ScheduledJobBase
    {
        private readonly ISitemapFetchService _sitemapFetchService;
        private readonly ILorlatixSettingsProvider _settingsProvider;
        private readonly ILogger _logger = LogManager.GetLogger();

        public SitemapFetchJob(ISitemapFetchService sitemapFetchService, ILorlatixSettingsProvider settingsProvider)
        {
            _sitemapFetchService = sitemapFetchService;
            _settingsProvider = settingsProvider;
        }

        public override string Execute()
        {
            var response = new StringBuilder();
            // Written first and unconditionally, so the text reads "Job done." even when every
            // language fails.
            response.Append("Job done.<br>");

            foreach (var language in _settingsProvider.GetAllEngineLanguages())
            {
                // The try sits inside the loop, so a bad culture name or a failing fetch for one
                // language doesn't stop the others.
                try
                {
                    // An unknown culture name throws here and ends up in the catch as an error
                    // line for that language.
                    var culture = new System.Globalization.CultureInfo(language);
                    SitemapFetchResult result = _sitemapFetchService.FetchSitemap(culture);

                    response.Append(FormatLanguageResponse(language, result));
                }
                catch (Exception e)
                {
                    var error = $"An error occurred for Sitemap engine " + language + ": " + e.Message + "<br>";
                    response.Append(error);

                    _logger.Error(e.Message, e);
                }
            }

            return response.ToString();
        }

        private string FormatLanguageResponse(string languageName, SitemapFetchResult result)
        {
            // The language and download count always appear. Errors returned in the result, as
            // opposed to thrown ones, are added only when there are any.
            var languageResponse = $"Sitemap engine: " + languageName + "<br>" +
                                   $"Number of files downloaded: {result.FilesDownloaded}<br>";

            if (result.Errors.Any())
            {
                // For example, two errors give "Errors (2) : a<br>b<br>". The same text is logged,
                // so the log gets the <br> tags too.
                var errors = $"Errors ({result.Errors.Count}) : {string.Join("<br>", result.Errors)}<br>";
                languageResponse = languageResponse + errors;
                _logger.Error(errors);
            }

            return languageResponse;
        }
    }
}
