/*
 * Redirect location and link target returned with a search response.
 */
namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class SearchRedirect
    {
        public string Location { get; set; }
        public string Target { get; set; }
    }
}
