namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class VariantSearchConfig
    {
        /// <summary>
        /// Defines the maximum number of results to return.
        /// </summary>
        public int MaxPerPage { get; set; }
        
        /// <summary>
        /// When on, hits on child attribute(s) count towards the parent item's facet count.
        /// </summary>
        public bool CountFacetHitOnChild { get; set; }

        /// <summary>
        /// Returns a new instance on each call, so callers can change it without affecting other
        /// requests. Here MaxPerPage is 300 and child hits count toward parent facet counts.
        /// </summary>
        public static VariantSearchConfig Default()
        {
            return new VariantSearchConfig
            {
                CountFacetHitOnChild = true,
                MaxPerPage = 300
            };
        }
    }
}
