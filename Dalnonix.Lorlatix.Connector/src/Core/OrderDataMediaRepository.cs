/*
 * Saves order export files under Lorlatix > Orders through the base repository, so a new export
 * replaces the files of the same name.
 */
using EPiServer;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Core
{
    public class OrderDataMediaRepository : LorlatixMediaRepository, IOrderDataMediaRepository
    {
        public OrderDataMediaRepository(IContentRepository contentRepository) : base(contentRepository)
        {
        }

        public void SaveFile(string fileName, byte[] content)
        {
            SaveFile(fileName, content, "Lorlatix", "Orders");
        }
    }
}
