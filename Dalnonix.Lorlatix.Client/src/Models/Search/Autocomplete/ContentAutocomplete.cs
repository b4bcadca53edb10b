/*
 * Content autocomplete entry that inherits Value, Url and RawValue and adds HTML, a thumbnail and
 * a typed document result.
 */
using Dalnonix.Lorlatix.Client.Models.Search;

namespace Dalnonix.Lorlatix.Client.Models.Search.Autocomplete
{
    public class ContentAutocomplete<TContent> : AutocompleteItem
    {
        public string Html { get; set; }
        public Thumb Thumb { get; set; }
        public ItemResult<TContent> Results { get; set; }
    }
}
