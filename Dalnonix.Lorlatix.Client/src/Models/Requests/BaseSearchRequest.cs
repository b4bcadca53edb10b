/*
 * Holds the fields shared by search and autocomplete requests. The two JsonIgnore properties stay
 * on the object for client code but are left out of the serialized request body.
 */
using Newtonsoft.Json;
using System.Globalization;
using Dalnonix.Lorlatix.Client.Models.Search;

namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    public abstract class BaseSearchRequest
    {
        public string ClientGuid { get; set; }
        public string Keyword { get; set; }
        public string IndexName { get; set; }
        public string[] FieldOverride { get; set; }
        public ClientData ClientData { get; set; }
        public bool IsInPreview { get; set; }
        public string Query { get; set; }

        [JsonIgnore]
        public CultureInfo Language { get; set; }

        /// <summary>
        /// Nullable, so an unset value can be told apart from an explicit false.
        /// </summary>
        [JsonIgnore]
        public bool? IsTrackingEnabled { get; set; }
    }
}
