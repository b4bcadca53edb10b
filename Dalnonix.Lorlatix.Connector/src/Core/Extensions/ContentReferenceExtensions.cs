using EPiServer.Core;

namespace Dalnonix.Lorlatix.Connector.Core.Extensions
{
    public static class ContentReferenceExtensions
    {
        /// <summary>
        /// The item's id in the index: the link without its version, so every version of a content
        /// item has the same id; the provider part of catalog links keeps them apart from pages.
        /// </summary>
        public static string GetLorlatixID(this ContentReference contentLink)
        {
            return contentLink.ToReferenceWithoutVersion().ToString();
        }
    }
}
