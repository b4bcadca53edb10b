/*
 * Links a user id to a visitor and visit. JsonIgnore keeps Language out of the JSON body.
 */
using Newtonsoft.Json;
using System.Globalization;

namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    public class LoginTrackingRequest
    {
        public string UserId { get; set; }

        public string VisitorId { get; set; }

        public string VisitId { get; set; }

        [JsonIgnore]
        public CultureInfo Language { get; set; }
    }
}
