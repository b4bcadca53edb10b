/*
 * Holds the visit, visitor and client fields common to recommendation requests.
 */
using Newtonsoft.Json;
using System.Globalization;

namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    public class BaseRecommendationRequest
    {
        public string VisitId { get; set; }

        public string VisitorId { get; set; }

        public string ClientGuid { get; set; }

        public bool EnablePreview { get; set; }

        /// <summary>
        /// JsonIgnore keeps Language out of the serialized body.
        /// </summary>
        [JsonIgnore]
        public CultureInfo Language { get; set; }
    }
}
