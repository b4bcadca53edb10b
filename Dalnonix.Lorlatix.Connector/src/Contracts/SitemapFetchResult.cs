/*
 * Files stored by one sitemap fetch, plus one error text per failed file.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    public class SitemapFetchResult
    {
        public int FilesDownloaded { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
    }
}
