/*
 * Adds autocomplete options to the shared request fields inherited from BaseSearchRequest.
 */
namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    public class AutocompleteRequest : BaseSearchRequest
    {
        public string Type { get; set; }

        public int ProductCount { get; set; }

        public bool DisplayFullResponse { get; set; }
    }
}
