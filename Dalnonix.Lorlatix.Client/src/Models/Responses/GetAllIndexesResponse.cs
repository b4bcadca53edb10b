/*
 * Lists index names, with Message carrying any text the service returns.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Responses
{
    public class GetAllIndexesResponse
    {
        public List<string> IndexNames { get; set; }
        public string Message { get; set; }
    }
}
