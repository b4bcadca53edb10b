using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    /// <summary>
    /// The Ids are HierarchyId values.
    /// </summary>
    public class HierarchyDeleteRequest : LorlatixBaseRequest
    {
        /// <summary>
        /// The collection of IDs to be deleted from the index.
        /// </summary>
        public IEnumerable<string> Ids { get; set; }
    }
}
