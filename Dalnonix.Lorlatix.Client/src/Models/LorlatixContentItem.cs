using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models
{
    /// <summary>
    /// Represents a content type being indexed.  The Attributes property can be populated with any additional properties you wish to index.
    /// </summary>
    /// <example>
    /// var item = new LorlatixContentItem();
    /// item.Attributes["text_content"] = "some text to search on";
    /// </example>
    public class LorlatixContentItem : LorlatixBaseItem
    {
        /// <summary>
        /// The item-type discriminator sent with every item. Derived types must return a fixed
        /// value for the backend to classify the document.
        /// </summary>
        public override string It => "content";

        /// <summary>
        /// The site ID of the indexed item.  If using Dalnonix as the CMS and contains more than 1 site, this should be your SiteGuid.
        /// </summary>
        public List<string> SiteId { get; set; }
    }
}
