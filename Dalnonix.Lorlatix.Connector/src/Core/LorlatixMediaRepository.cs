using System.Linq;
using EPiServer;
using EPiServer.Core;

namespace Dalnonix.Lorlatix.Connector.Core
{
    /// <summary>
    /// Stores files as media in folders under the host's global assets, making the folders when
    /// they are missing and replacing a file of the same name.
    /// </summary>
    public abstract class LorlatixMediaRepository
    {
        private readonly IContentRepository _contentRepository;

        protected LorlatixMediaRepository(IContentRepository contentRepository)
        {
            _contentRepository = contentRepository;
        }

        protected void SaveFile(string fileName, byte[] content, params string[] folderPath)
        {
            var folder = folderPath.Aggregate(ContentReference.GlobalBlockFolder, GetOrCreateFolder);
            var media = _contentRepository.GetChildren<MediaData>(folder).FirstOrDefault(x => x.Name == fileName)
                        ?? new MediaData { ParentLink = folder, Name = fileName };
            media.BinaryData = content;
            _contentRepository.Save(media);
        }

        private ContentReference GetOrCreateFolder(ContentReference parent, string name)
        {
            return _contentRepository.GetChildren<ContentFolder>(parent).FirstOrDefault(x => x.Name == name)?.ContentLink
                   ?? _contentRepository.Save(new ContentFolder { ParentLink = parent, Name = name });
        }
    }
}
