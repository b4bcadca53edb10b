/*
 * Autocomplete result typed by the caller's document classes. TProduct flows into
 * ProductAutocomplete and TContent into ContentAutocomplete, and each of these wraps an ItemResult
 * whose Document has that type. Categories and Popular are untyped AutocompleteItem lists, and the
 * counts and section headings sit beside the lists.
 */
using System.Collections.Generic;
using Dalnonix.Lorlatix.Client.Models.Search.Autocomplete;

namespace Dalnonix.Lorlatix.Client.Models.Responses
{
    public class AutocompleteResponse<TProduct, TContent>
    {
        public int Count { get; set; }

        public int ContentCount { get; set; }

        public int ProductCount { get; set; }

        public List<AutocompleteItem> Categories { get; set; }

        public List<ProductAutocomplete<TProduct>> Products { get; set; }

        public List<ContentAutocomplete<TContent>> Content { get; set; }

        public List<AutocompleteItem> Popular { get; set; }

        public string SearchWebsiteUrl { get; set; }

        public string KeywordField { get; set; }

        public string CategoryHeading { get; set; }

        public string ContentHeading { get; set; }

        public string ProductHeading { get; set; }

        public string PopularHeading { get; set; }

        public string ViewAllButtonLabel { get; set; }
    }
}
