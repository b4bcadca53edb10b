using System.Globalization;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    public interface ISitemapMediaRepository
    {
        /// <summary>
        /// Stores the file as media in the Lorlatix > Sitemap > language folder, replacing one of
        /// the same name.
        /// </summary>
        void SaveFile(CultureInfo language, string fileName, byte[] content);
    }
}
