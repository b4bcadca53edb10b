/*
 * Carries the name of the index that the create call produced.
 */
namespace Dalnonix.Lorlatix.Client.Models.Responses
{
    public class CreateIndexResponse
    {
        public string IndexName { get; set; }
    }
}
