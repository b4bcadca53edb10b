/*
 * Id and name of a visitor target in a search response.
 */
namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class VisitorTarget
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
