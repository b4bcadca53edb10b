/*
 * Full search request built on BaseSearchRequest that adds paging, sorting, facet selection and
 * variant options.
 */
using System.Collections.Generic;
using Dalnonix.Lorlatix.Client.Models.Search;

namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    public class SearchRequest : BaseSearchRequest
    {
        public string CustomUrl { get; set; }
        public int PageNo { get; set; }
        public int MaxPerPage { get; set; }
        public string SortBy { get; set; }
        public string SortingSetCode { get; set; }
        public string SearchWithin { get; set; }
        /// <summary>
        /// Maps each facet key to an array of its chosen values, so one facet can hold several
        /// selections.
        /// </summary>
        public Dictionary<string, string[]> FacetSelections { get; set; }
        public string[] FacetOverride { get; set; }
        public string ExplainDocId { get; set; }
        public bool Is100CoverageTurnedOn { get; set; }
        /// <summary>
        /// VariantSearchConfig.Default() sets CountFacetHitOnChild to true and MaxPerPage to 300.
        /// </summary>
        public VariantSearchConfig Variant { get; set; }
    }
}
