using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    /// <summary>
    /// A null Ids serializes as null, and an empty sequence deletes nothing.
    /// </summary>
    public class DeleteItemsRequest : LorlatixBaseRequest
    {
        /// <summary>
        /// The collection of IDs to be deleted from the index.
        /// </summary>
        public IEnumerable<string> Ids { get; set; }
    }
}
