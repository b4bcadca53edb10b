namespace Dalnonix.Lorlatix.Client.Models
{
    /// <summary>
    /// Represents a node in hierarchy data. 
    /// </summary>
    public class Hierarchy
    {
        /// <summary>
        /// A unique identifier for this hierarchy.
        /// </summary>
        public string HierarchyId { get; set; }

        /// <summary>
        /// The value of this hierarchy item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The parent hierarchy id of this item. If this is the root item or the only item in the hierarchy set this to null or
        /// to the same value as this items <code>HierarchyId</code>.
        /// </summary>
        public string ParentHierarchyId { get; set; }

        /// <summary>
        /// <code>true</code> if this hierarchy item is to be included in the various responses, <code>false</code> if it should be excluded.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// A positive integer used to control the ordering of siblings within a hierarchical structure.
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// Any additional data you wish to be sent to Autocomplete/NGS responses built for general consumption.
        /// </summary>
        public string Custom { get; set; }
    }
}
