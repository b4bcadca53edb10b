/*
 * A plain autocomplete entry that ContentAutocomplete extends with HTML, a thumbnail and a
 * document.
 */
namespace Dalnonix.Lorlatix.Client.Models.Search.Autocomplete
{
    public class AutocompleteItem
    {
        public string Value { get; set; }
        public string Url { get; set; }
        public string RawValue { get; set; }
    }
}
