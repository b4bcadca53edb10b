using System.Globalization;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    public interface ISitemapFetchService
    {
        /// <summary>
        /// Downloads the language's sitemap files and stores them as media.
        /// </summary>
        SitemapFetchResult FetchSitemap(CultureInfo language);
    }
}
