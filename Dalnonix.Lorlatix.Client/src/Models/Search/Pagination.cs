/*
 * Paging state of a search result. Items lists page-size options, not pages: each PaginationOption
 * has a PageSize and flags for selected and default.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class Pagination
    {
        public int NofResults { get; set; }
        public int CurrentPage { get; set; }
        public int MaxPerPage { get; set; }
        /// <summary>
        /// Comes from the service, because nothing here computes it from NofResults.
        /// </summary>
        public int NofPages { get; set; }
        public List<PaginationOption> Items { get; set; }
        public bool IsShowFirstLink { get; set; }
        public bool IsShowLastLink { get; set; }
        public int NumberOfPageLinks { get; set; }
    }

    public class PaginationOption
    {
        public string Label { get; set; }
        public int PageSize { get; set; }
        public bool Selected { get; set; }
        public bool Default { get; set; }
    }
}
