/*
 * Request body for creating an index, carrying only Suffix.
 */
namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    public class CreateIndexRequest
    {
        public string Suffix { get; set; }
    }
}
