/*
 * Product autocomplete entry that does not derive from AutocompleteItem, so it declares its own
 * Url and name fields. The typed document sits in Results.
 */
namespace Dalnonix.Lorlatix.Client.Models.Search.Autocomplete
{
    public class ProductAutocomplete<TProduct>
    {
        public string ProductName { get; set; }
        public string Sku { get; set; }
        public Thumb Thumb { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
        public string Html { get; set; }
        public ItemResult<TProduct> Results { get; set; }
    }
}
