/*
 * Gets the language's sitemap URL from SitemapClient, downloads the zip into memory, and hands
 * each XML entry's bytes to the sitemap media repository. Download and archive errors propagate;
 * an error while reading or saving one entry is recorded and the next entry still runs.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Core
{
    /// <summary>
    /// Downloads a language's sitemap zip from the service and stores each XML file in it as media.
    /// </summary>
    public class SitemapFetchService : ISitemapFetchService
    {
        private readonly SitemapClient _sitemapClient;
        private readonly ISitemapMediaRepository _mediaRepository;

        public SitemapFetchService(SitemapClient sitemapClient, ISitemapMediaRepository mediaRepository)
        {
            _sitemapClient = sitemapClient;
            _mediaRepository = mediaRepository;
        }

        public SitemapFetchResult FetchSitemap(CultureInfo language)
        {
            var result = new SitemapFetchResult();
            var zipFile = _sitemapClient.GetSitemapZipFile(_sitemapClient.GetSitemapUrl(language));

            using (var archive = new ZipArchive(new MemoryStream(zipFile)))
            {
                foreach (var entry in archive.Entries)
                {
                    // Name is the entry's file name without its folder path, so folder entries,
                    // whose Name is empty, are skipped, and XML files of the same name in
                    // different folders are saved to the same media item.
                    if (!entry.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    try
                    {
                        using (var content = new MemoryStream())
                        {
                            entry.Open().CopyTo(content);
                            _mediaRepository.SaveFile(language, entry.Name, content.ToArray());
                        }
                        // Counted only after the save returns.
                        result.FilesDownloaded++;
                    }
                    catch (Exception e)
                    {
                        result.Errors.Add($"{entry.Name}: {e.Message}");
                    }
                }
            }

            return result;
        }
    }
}
