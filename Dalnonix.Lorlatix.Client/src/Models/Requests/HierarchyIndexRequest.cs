using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    /// <summary>
    /// A parent must be resolvable from its ParentHierarchyId within the hierarchy set. A root uses
    /// null or its own id.
    /// </summary>
    public class HierarchyIndexRequest : LorlatixBaseRequest
    {
        /// <summary>
        /// The collection of <code>Hierarchy</code> objects to ship across to the backend.
        /// </summary>
        public IEnumerable<Hierarchy> Hierarchies { get; set; }
    }
}
