/*
 * Saves sitemap files under Lorlatix > Sitemap > one folder per language, named by the lowercased
 * culture name, so sv-SE files go to "sv-se".
 */
using System.Globalization;
using EPiServer;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Core
{
    public class SitemapMediaRepository : LorlatixMediaRepository, ISitemapMediaRepository
    {
        public SitemapMediaRepository(IContentRepository contentRepository) : base(contentRepository)
        {
        }

        public void SaveFile(CultureInfo language, string fileName, byte[] content)
        {
            SaveFile(fileName, content, "Lorlatix", "Sitemap", language.Name.ToLowerInvariant());
        }
    }
}
