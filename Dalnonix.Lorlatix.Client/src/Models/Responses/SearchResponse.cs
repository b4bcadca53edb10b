/*
 * Search result typed by the caller's document class T, which flows into each ItemResult in
 * Results and into the featured items and page content blocks. Facets, sorting, pagination,
 * selections and merchandising describe the result page. Redirect, when present, carries a
 * location and target.
 */
using System.Collections.Generic;
using Dalnonix.Lorlatix.Client.Models.Search;

namespace Dalnonix.Lorlatix.Client.Models.Responses
{
    public class SearchResponse<T>
    {
        public bool Success { get; set; }
        public Pagination Pagination { get; set; }
        public string Keyword { get; set; }
        public List<ItemResult<T>> Results { get; set; }
        public List<FacetGroup> Facets { get; set; }
        public List<VisitorTarget> VisitorTargets { get; set; }
        public Sorting Sorting { get; set; }
        public string AdjustedKeyword { get; set; }
        public List<string> DidYouMean { get; set; }
        public int SearchDuration { get; set; }
        public SearchRedirect Redirect { get; set; }
        public FeaturedItems<T> FeaturedItems { get; set; }
        public Dictionary<string, Selection> Selections { get; set; }
        public Merchandising Merchandising { get; set; }
        public List<PageContent<T>> PageContent { get; set; }
    }
}
