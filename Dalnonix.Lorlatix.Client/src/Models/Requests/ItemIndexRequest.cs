using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    /// <summary>
    /// Serialized using each item's runtime type, so the product and content fields and the It
    /// discriminator are kept.
    /// </summary>
    public class ItemIndexRequest : LorlatixBaseRequest
    {
        /// <summary>
        /// The collection of item objects, in this case, content or product to be indexed. 
        /// </summary>
        public IEnumerable<LorlatixBaseItem> Items { get; set; }
    }
}
